/*
 * Writes a value as element text tagged with a string Ref attribute, omitted while null.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class ValueWithRef
    {
        [XmlAttribute]
        public string Ref { get; set; }

        [XmlText]
        public string Value { get; set; }

        public ValueWithRef()
        {
        }
    }
}
