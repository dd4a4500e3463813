/*
 * Holds a login and password, with an AuthType attribute that a new instance sets to PLAINTEXT.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class User
    {
        [XmlAttribute]
        public string AuthType { get; set; }

        [XmlElement]
        public string Login { get; set; }

        [XmlElement]
        public string Password { get; set; }

        public User()
        {
            AuthType = "PLAINTEXT";
        }
    }
}
