using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    /// <summary>
    /// Describes one notification: its type as an attribute, plus a format and a list of delivery
    /// protocols in the specific schema namespace.
    /// </summary>
    public class Notification
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/MailevaSpecificSchema")]
        public string Format { get; set; }

        [XmlArray(Namespace = "http://www.maileva.fr/MailevaSpecificSchema")]
        public List<Protocol> Protocols { get; set; }

        public Notification()
        {
            // These defaults make a new notification serialize with Type GENERAL and an empty
            // Protocols element.
            Type = "GENERAL";
            Protocols = new List<Protocol>();
        }
    }
}
