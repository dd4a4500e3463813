/*
 * Carries an identifier plus first and last name as three XML child elements; any left null are
 * omitted.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DigitalAddress
    {
        public DigitalAddress()
        {
        }

        [XmlElement]
        public string Identifier { get; set; }


        [XmlElement]
        public string FirstName { get; set; }


        [XmlElement]
        public string LastName { get; set; }
    }
}
