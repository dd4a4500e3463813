/*
 * Paper printing options: duplex and staple flags, written only when non-zero, and a nested page
 * option. With both flags at 0 and PageOption null, the element is written empty.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DocumentOptionPaper
    {
        public DocumentOptionPaper()
        {
        }

        [XmlElement]
        public int PrintDuplex { get; set; }

        public bool PrintDuplexSpecified => PrintDuplex != 0;


        [XmlElement]
        public PageOptionPaper PageOption { get; set; }


        [XmlElement]
        public int Staple { get; set; }

        public bool StapleSpecified => Staple != 0;
    }
}
