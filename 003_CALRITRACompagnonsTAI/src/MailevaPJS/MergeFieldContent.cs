/*
 * Holds a merge field's content as three optional strings; XmlSerializer omits each one left null.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class MergeFieldContent
    {
        [XmlElement]
        public string Value { get; set; }

        [XmlElement]
        public string Id { get; set; }

        [XmlElement]
        public string Automatic { get; set; }

        public MergeFieldContent()
        {
        }
    }
}
