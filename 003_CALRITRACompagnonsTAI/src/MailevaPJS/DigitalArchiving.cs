/*
 * Holds two string options, Standard and Online, written as child elements and omitted when null.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DigitalArchiving
    {
        public DigitalArchiving()
        {
        }

        [XmlElement]
        public string Standard { get; set; }


        [XmlElement]
        public string Online { get; set; }
    }
}
