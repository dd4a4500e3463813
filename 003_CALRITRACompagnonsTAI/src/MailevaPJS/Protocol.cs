/*
 * Defines how a notification is delivered: an email address, an FTP login and folder, or a partner
 * and Idf pair.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class Protocol
    {
        [XmlElement]
        public string Email { get; set; }

        [XmlElement]
        public FtpNotificationProtocol Ftp { get; set; }

        [XmlElement]
        public CFtNotificationProtocol Cft { get; set; }

        /// <summary>
        /// No member is initialised, so a new Protocol serializes as an empty element until one of
        /// the three is set.
        /// </summary>
        public Protocol()
        {
        }
    }

    public class FtpNotificationProtocol
    {
        [XmlElement]
        public string Login { get; set; }

        [XmlElement]
        public string Folder { get; set; }

        public FtpNotificationProtocol()
        {
        }
    }

    public class CFtNotificationProtocol
    {
        [XmlElement]
        public string Partner { get; set; }

        [XmlElement]
        public string Idf { get; set; }

        public CFtNotificationProtocol()
        {
        }
    }
}
