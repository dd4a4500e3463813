/*
 * Describes one fold: id and track id attributes, recipient and sender references, the documents
 * it holds and its merge values. Documents is written as a Documents wrapper with one Document
 * element per DocInFold.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class Fold
    {
        public Fold()
        {
        }


        [XmlAttribute]
        public string Id { get; set; }


        [XmlAttribute]
        public string TrackId { get; set; }

        [XmlElement]
        public string RecipientId { get; set; }

        [XmlElement]
        public string SenderId { get; set; }

        [XmlArray]
        [XmlArrayItem("Document")]
        public List<DocInFold> Documents { get; set; }

        [XmlArray]
        public List<MergeValue> MergeValues { get; set; }
    }
}
