/*
 * Identifies a sender by an Id attribute with a paper or SMS address, both in the common schema
 * namespace.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class Sender
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public PaperAddress PaperAddress { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public SmsAddress SmsAddress { get; set; }

        public Sender()
        {
        }
    }
}
