/*
 * Holds the Maileva settings of the client station as one shared MEF instance. The settings can
 * only be changed through SetServiceParameters, which replaces every one of them in a single call.
 * Until that call, all properties are null.
 */
using System.ComponentModel.Composition;
using CALRITRA.Compagnons.TAI.Interfaces;

namespace CALRITRA.Compagnons.TAI.Models
{
    /// <summary>
    /// Paramètres Maileva du poste client (dossier, compte, adresse de l'expéditeur, serveur FTP).
    /// </summary>
    [Export(typeof(IMailevaService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MailevaService : IMailevaService
    {
        public string Directory { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public string[] SenderAddressLines { get; private set; }
        public string SenderCountry { get; private set; }
        public string SenderCountryCode { get; private set; }
        public Models.IO.FTPServer FTPServer { get; private set; }

        public void SetServiceParameters(string directory, string user, string password,
            string senderAddressLine1, string senderAddressLine2, string senderAddressLine3,
            string senderAddressLine4, string senderAddressLine5, string senderAddressLine6,
            string senderCountry, string senderCountryCode, Models.IO.FTPServer ftpServer)
        {
            Directory = directory;
            User = user;
            Password = password;
            SenderAddressLines = new[] { senderAddressLine1, senderAddressLine2, senderAddressLine3, senderAddressLine4, senderAddressLine5, senderAddressLine6 };
            SenderCountry = senderCountry;
            SenderCountryCode = senderCountryCode;
            FTPServer = ftpServer;
        }
    }
}
