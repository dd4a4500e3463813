/*
 * Holds up to six postal address lines, each written by XmlSerializer as its own child element
 * named after the property; a line left null is omitted from the XML.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class AddressLines
    {
        public AddressLines()
        {
        }

        [XmlElement]
        public string AddressLine1 { get; set; }


        [XmlElement]
        public string AddressLine2 { get; set; }


        [XmlElement]
        public string AddressLine3 { get; set; }


        [XmlElement]
        public string AddressLine4 { get; set; }


        [XmlElement]
        public string AddressLine5 { get; set; }


        [XmlElement]
        public string AddressLine6 { get; set; }
    }
}
