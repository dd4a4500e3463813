/*
 * Groups a postal address for XML: its lines, country name, country code and optional invoice
 * data.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class PaperAddress
    {
        [XmlElement]
        public AddressLines AddressLines { get; set; }

        [XmlElement]
        public string Country { get; set; }

        [XmlElement]
        public string CountryCode { get; set; }

        [XmlElement]
        public InvoiceAddress InvoiceAddress { get; set; }

        public PaperAddress()
        {
			// AddressLines starts non-null, so callers can set its members without creating it
			// first.
			this.AddressLines = new AddressLines();
        }
    }
}
