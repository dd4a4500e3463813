/*
 * Options for a digital fold, written as child elements: envelope and postage strings, five
 * integer flags, archiving, a logo reference and document paper options. Each integer flag has a
 * Specified companion, so a value of 0 leaves its element out of the XML, while any other value is
 * written.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class FoldOptionDigital
    {
        public FoldOptionDigital()
        {
        }

        [XmlElement]
        public string EnvelopeType { get; set; }


        [XmlElement]
        public string EnvelopeWindowType { get; set; }


        [XmlElement]
        public string PostageClass { get; set; }


        /// <summary>
        /// A negative value still counts as specified and is written, since the test is only != 0.
        /// </summary>
        [XmlElement]
        public int FoldPrintColor { get; set; }

        public bool FoldPrintColorSpecified => FoldPrintColor != 0;


        [XmlElement]
        public int PrintSenderAddress { get; set; }

        public bool PrintSenderAddressSpecified => PrintSenderAddress != 0;


        [XmlElement]
        public int PrintRecipTrackId { get; set; }

        public bool PrintRecipTrackIdSpecified => PrintRecipTrackId != 0;


        [XmlElement]
        public int TreatUndeliveredMail { get; set; }

        public bool TreatUndeliveredMailSpecified => TreatUndeliveredMail != 0;


        [XmlElement]
        public DigitalArchiving DigitalArchiving { get; set; }


        [XmlElement]
        public int UseFlyLeaf { get; set; }

        public bool UseFlyLeafSpecified => UseFlyLeaf != 0;


        [XmlElement]
        public string LogoRef { get; set; }


        [XmlElement]
        public DocumentOptionPaper DocumentOption { get; set; }


        /// <summary>
        /// These two carry no attribute, yet XmlSerializer still writes public read/write
        /// properties as elements by default and skips them when null.
        /// </summary>
        public string DepositTitle { get; set; }
        public string DepositDescription { get; set; }
    }
}
