/*
 * Gives stapling offsets from the first and last page; an offset of 0 is treated as unset and
 * omitted through its Specified property.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class StaplingDetails
    {
        [XmlElement]
        public int FirstPageOffset { get; set; }
        public bool FirstPageOffsetSpecified { get { return FirstPageOffset != 0; } }

        [XmlElement]
        public int LastPageOffset { get; set; }
        public bool LastPageOffsetSpecified { get { return LastPageOffset != 0; } }

        public StaplingDetails()
        {
        }
    }
}
