/*
 * Groups request-level options per medium, paper, digital and SMS, each with its own fold option.
 * Paper and digital options are in the specific schema namespace, the SMS option in the default
 * one.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class RequestOption
    {
        [XmlElement(Namespace = "http://www.maileva.fr/MailevaSpecificSchema")]
        public RequestOptionPaper PaperOption { get; set; }

        [XmlElement(Namespace = "http://www.maileva.fr/MailevaSpecificSchema")]
        public RequestOptionDigital DigitalOption { get; set; }

        [XmlElement]
        public RequestOptionSms SmsOption { get; set; }

        public RequestOption()
        {
        }
    }

    public class RequestOptionDigital
    {
        [XmlElement]
        public FoldOptionDigital FoldOption { get; set; }

        /// <summary>
        /// DigitalArchiving and DepositType have no attribute but still serialize as elements,
        /// omitted while null.
        /// </summary>
        public string DigitalArchiving { get; set; }

        public string DepositType { get; set; }

        public RequestOptionDigital()
        {
            FoldOption = new FoldOptionDigital();
        }
    }

    public class RequestOptionPaper
    {
        /// <summary>
        /// Unlike MergeField, these int members have no Specified companion, so a value of 0 is
        /// still written.
        /// </summary>
        [XmlElement]
        public int RemoveInvalidReturnEnvelope { get; set; }

        [XmlElement]
        public FoldOptionPaper FoldOption { get; set; }

        [XmlElement]
        public int StampAdjust { get; set; }

        [XmlElement]
        public InvoiceOptionPaper InvoiceOption { get; set; }

        public RequestOptionPaper()
        {
            // Each medium creates its fold option up front, so FoldOption is always written;
            // InvoiceOption stays null and is omitted.
            FoldOption = new FoldOptionPaper();
        }
    }

    public class RequestOptionSms
    {
        [XmlElement]
        public FoldOptionSms FoldOption { get; set; }

        public RequestOptionSms()
        {
            FoldOption = new FoldOptionSms();
        }
    }
}
