/*
 * Writes a value as element text tagged by an integer Order attribute, written even when 0.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class ValueWithOrder
    {
        [XmlAttribute]
        public int Order { get; set; }

        [XmlText]
        public string Value { get; set; }

        public ValueWithOrder()
        {
        }
    }
}
