/*
 * Holds a Uri and a Value element plus an encoding attribute, whose lowercase property name
 * becomes the attribute name.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DocumentContent
    {
        public DocumentContent()
        {
        }

        [XmlAttribute]
        public string encoding { get; set; }


        [XmlElement]
        public string Uri { get; set; }


        [XmlElement]
        public string Value { get; set; }
    }
}
