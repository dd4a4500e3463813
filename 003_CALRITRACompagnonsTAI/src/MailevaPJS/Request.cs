/*
 * Root of a mailing request written as XML: media attributes, recipients, senders, document data,
 * options, folds, notifications and a production date. The constructor creates every child object
 * and list, so a new request yields empty elements instead of missing ones.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class Request
    {
        [XmlAttribute]
        public string MediaType { get; set; }

        [XmlAttribute]
        public string MediaSubType { get; set; }

        [XmlAttribute]
        public string TrackId { get; set; }

        [XmlElement("Recipients")]
        public RecipientsContainer RecipientsContainer { get; set; }

        [XmlArray]
        public List<Sender> Senders { get; set; }

        [XmlElement]
        public DocumentData DocumentData { get; set; }

        /// <summary>
        /// Options holds objects of three types; XmlArrayItem writes RequestOption under its own
        /// name and the other two as DocumentOptions and PageOptions, and any other type makes
        /// serialization throw.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(typeof(RequestOption))]
        [XmlArrayItem(typeof(DocumentOption), ElementName = "DocumentOptions")]
        [XmlArrayItem(typeof(PageOption), ElementName = "PageOptions")]
        public List<object> Options { get; set; }

        [XmlArray]
        public List<Fold> Folds { get; set; }

        [XmlArray]
        public List<Notification> Notifications { get; set; }

        [XmlElement]
        public string ProductionDate { get; set; }

        public Request()
        {
            // MediaType defaults to PAPER; MediaSubType is left null.
            MediaType = "PAPER";
            RecipientsContainer = new RecipientsContainer();
            Senders = new List<Sender>();
            DocumentData = new DocumentData();
            Options = new List<object>();
            Folds = new List<Fold>();
            Notifications = new List<Notification>();
        }

        /// <summary>
        /// A null, empty or whitespace subtype is left out of the XML.
        /// </summary>
        public bool ShouldSerializeMediaSubType()
        {
            return !string.IsNullOrWhiteSpace(MediaSubType);
        }
    }
}
