/*
 * Wraps an SMS phone number as a single XML element.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class SmsAddress
    {
        [XmlElement]
        public string SmsNumber { get; set; }

        public SmsAddress()
        {
        }
    }
}
