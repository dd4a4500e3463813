/*
 * Options for a paper fold: envelope and postage, print flags, handling of undelivered mail and
 * TreatAR, archiving, logo, return envelope reference and document paper options. Each integer
 * flag pairs with a Specified property, so 0 leaves the element out, and null strings or objects
 * are omitted too. Unlike the digital options, it adds TreatAR and ReturnEnvelopeRef and has no
 * deposit title or description.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class FoldOptionPaper
    {
        public FoldOptionPaper()
        {
        }
        
        [XmlElement]
        public string EnvelopeType { get; set; }


        [XmlElement]
        public string EnvelopeWindowType { get; set; }


        [XmlElement]
        public string PostageClass { get; set; }


        /// <summary>
        /// Any non-zero value, negative included, is written; only 0 suppresses the element.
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
        public int TreatAR { get; set; }

        public bool TreatARSpecified => TreatAR != 0;


        [XmlElement]
        public DigitalArchiving DigitalArchiving { get; set; }


        [XmlElement]
        public int UseFlyLeaf { get; set; }

        public bool UseFlyLeafSpecified => UseFlyLeaf != 0;


        [XmlElement]
        public string LogoRef { get; set; }


        [XmlElement]
        public string ReturnEnvelopeRef { get; set; }

        [XmlElement]
        public DocumentOptionPaper DocumentOption { get; set; }
    }
}
