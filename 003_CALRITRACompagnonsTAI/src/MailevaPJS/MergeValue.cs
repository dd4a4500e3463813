/*
 * Wraps a merge value as either a ref-keyed or an order-keyed value, both in the common schema
 * namespace; a null member is omitted.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class MergeValue
    {
        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public ValueWithRef ValueWithRef { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/CommonSchema")]
        public ValueWithOrder ValueWithOrder { get; set; }

        public MergeValue()
        {
        }
    }
}
