using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    /// <summary>
    /// Models a request's recipients: a container holding the list, and each recipient with Id and
    /// TrackId attributes plus paper, SMS or digital addresses.
    /// </summary>
    public class RecipientsContainer
    {
        /// <summary>
        /// XmlArray("Internal") renames the wrapping element, so the list appears as Internal
        /// inside the Recipients element.
        /// </summary>
        [XmlArray("Internal")]
        public List<Recipient> Recipients { get; set; }

        public RecipientsContainer()
        {
            // The list starts empty rather than null, so recipients can be added at once.
            Recipients = new List<Recipient>();
        }
    }

    public class Recipient
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string TrackId { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public PaperAddress PaperAddress { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public SmsAddress SmsAddress { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public DigitalAddress DigitalAddress { get; set; }

        public Recipient()
        {
        }
    }
}
