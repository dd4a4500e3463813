using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    /// <summary>
    /// Invoice settings for a paper request. The strings are omitted when blank.
    /// </summary>
    public class InvoiceOptionPaper
    {
        /// <summary>
        /// When set to true we use the emailFrom, emailReply and emailFooter stored in the address book.
        /// </summary>
        [XmlElement]
        public bool UseAddressBook { get; set; }

        /// <summary>
        /// Email of sender.
        /// </summary>
        [XmlElement]
        public string EmailFrom { get; set; }

        /// <summary>
        /// Email for recipient replies.
        /// </summary>
        [XmlElement]
        public string EmailReply { get; set; }

        /// <summary>
        /// General terms and conditions applicable for online invoices.
        /// </summary>
        [XmlElement]
        public string EmailFooter { get; set; }

        /// <summary>
        /// Email subject.
        /// </summary>
        [XmlElement]
        public string MsgObject { get; set; }

        /// <summary>
        /// Issuing company VAT number.
        /// </summary>
        [XmlElement]
        public string SenderTaxNumber { get; set; }

        /// <summary>
        /// Issuing company SIRET number
        /// </summary>
        [XmlElement]
        public string SenderSiret { get; set; }

        /// <summary>
        /// Issuing company name
        /// </summary>
        [XmlElement]
        public string SenderCompanyName { get; set; }

        /// <summary>
        /// ISO 3166 code of the country in which the company is located.
        /// </summary>
        [XmlElement]
        public string SenderCountryCode { get; set; }

        /// <summary>
        /// Accepted payment type for online invoicing.
        /// </summary>
        [XmlElement]
        public string SenderPaymentType { get; set; }

        /// <summary>
        /// UseAddressBook has no ShouldSerialize method, so it is always written, including as
        /// false.
        /// </summary>
        public InvoiceOptionPaper()
        {
        }

        public bool ShouldSerializeEmailFrom()
        {
            return !string.IsNullOrWhiteSpace(EmailFrom);
        }

        public bool ShouldSerializeEmailReply()
        {
            return !string.IsNullOrWhiteSpace(EmailReply);
        }

        public bool ShouldSerializeEmailFooter()
        {
            return !string.IsNullOrWhiteSpace(EmailFooter);
        }

        public bool ShouldSerializeMsgObject()
        {
            return !string.IsNullOrWhiteSpace(MsgObject);
        }

        public bool ShouldSerializeSenderTaxNumber()
        {
            return !string.IsNullOrWhiteSpace(SenderTaxNumber);
        }

        public bool ShouldSerializeSenderSiret()
        {
            return !string.IsNullOrWhiteSpace(SenderSiret);
        }

        public bool ShouldSerializeSenderCompanyName()
        {
            return !string.IsNullOrWhiteSpace(SenderCompanyName);
        }

        public bool ShouldSerializeSenderCountryCode()
        {
            return !string.IsNullOrWhiteSpace(SenderCountryCode);
        }

        public bool ShouldSerializeSenderPaymentType()
        {
            return !string.IsNullOrWhiteSpace(SenderPaymentType);
        }
    }
}
