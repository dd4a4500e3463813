/*
 * Defines the WCF contract for reading the server's configuration and checking a user's usage
 * rights, the data contract that configuration travels in, and a client that forwards each call
 * unchanged to its channel. GetConfigurationTimestamp returns only a DateTime, while
 * GetConfiguration brings the whole payload, which carries its own Timestamp.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace CALRITRA.Compagnons.TAI.ServerService
{
    /// <summary>
    /// Configuration fournie par le service du serveur : notifications, contexte de sécurité et
    /// définitions (compressées en GZip) des procédures, serveurs SMTP, sources de données et serveurs FTP.
    /// </summary>
    [DataContract(Namespace = "http://calritra.fr/tai/serverservice")]
    public class ServerConfiguration
    {
        [DataMember] public string NotificationsSMTPServerName { get; set; }
        [DataMember] public string NotificationsFrom { get; set; }
        [DataMember] public string NotificationsTo { get; set; }
        [DataMember] public string SecurityContextAccount { get; set; }
        [DataMember] public string SecurityContextPassword { get; set; }
        [DataMember] public ActualPrintingMode ActualPrinting { get; set; }
        /// <summary>
        /// A list of name and byte-array pairs rather than a dictionary, so the contract itself
        /// does not stop two entries sharing a name; decompressing the bytes is left to the
        /// receiver.
        /// </summary>
        [DataMember] public List<KeyValuePair<string, byte[]>> Procedures { get; set; }
        [DataMember] public List<KeyValuePair<string, byte[]>> SMTPServers { get; set; }
        [DataMember] public List<KeyValuePair<string, byte[]>> DataSources { get; set; }
        [DataMember] public List<KeyValuePair<string, byte[]>> FTPServers { get; set; }
        [DataMember] public DateTime Timestamp { get; set; }
    }

    [ServiceContract(Namespace = "http://calritra.fr/tai/serverservice")]
    public interface IServerService
    {
        [OperationContract]
        DateTime GetConfigurationTimestamp();

        [OperationContract]
        ServerConfiguration GetConfiguration();

        [OperationContract]
        bool VerifyUsageRights(string user);
    }

    /// <summary>
    /// Client WCF du service du serveur.
    /// </summary>
    public class ServerServiceClient : ClientBase<IServerService>, IServerService
    {
        /// <summary>
        /// The name selects an endpoint from the client section of the application configuration;
        /// ClientBase throws if no endpoint has that name.
        /// </summary>
        public ServerServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public DateTime GetConfigurationTimestamp()
        {
            // ClientBase creates the channel on first use; a fault or communication error on the
            // call comes out of this method as an exception.
            return Channel.GetConfigurationTimestamp();
        }

        public ServerConfiguration GetConfiguration()
        {
            return Channel.GetConfiguration();
        }

        public bool VerifyUsageRights(string user)
        {
            return Channel.VerifyUsageRights(user);
        }
    }
}
