using System;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    /// <summary>
    /// Invoice data attached to a paper address. Every member except InvoiceType and SendingMode is
    /// written only when it holds a value.
    /// </summary>
    public class InvoiceAddress
    {
        /// <summary>
        /// The invoice SIRET
        /// </summary>
        [XmlElement]
        public string Identifier { get; set; }

        /// <summary>
        /// The email used on Chorus
        /// </summary>
        [XmlElement]
        public string Email { get; set; }

        /// <summary>
        /// The invoice number
        /// </summary>
        [XmlElement]
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// Sending Mode for invoice.
        /// </summary>
        [XmlElement]
        public string SendingMode { get; set; }

        /// <summary>
        /// Amount of the invoice without VAT in euro.
        /// If omitted, must be calculated.
        /// </summary>
        [XmlElement]
        public decimal? AmountWithoutTax { get; set; }

        /// <summary>
        /// VAT amount of the invoice.
        /// If omitted, must be calculated.
        /// </summary>
        [XmlElement]
        public decimal? TaxAmount { get; set; }

        /// <summary>
        /// Total amount of the invoice.
        /// If omitted, must be calculated.
        /// </summary>
        [XmlElement]
        public decimal? TotalAmount { get; set; }

        /// <summary>
        /// The amount the recipient must pay.
        /// If omitted, must be calculated.
        /// </summary>
        [XmlElement]
        public decimal? NetPayableAmount { get; set; }

        /// <summary>
        /// The service to which the invoice must be sent on Chorus.
        /// </summary>
        [XmlElement]
        public string RecipientDepartmentCode { get; set; }

        /// <summary>
        /// The Chorus legal commitment number.
        /// </summary>
        [XmlElement]
        public string LegalCommitmentNumber { get; set; }

        /// <summary>
        /// Facultative, only if the invoice is a credit note.
        /// </summary>
        [XmlElement]
        public string ReferenceInvoiceNumber { get; set; }

        /// <summary>
        /// The recipient's company name.
        /// </summary>
        [XmlElement]
        public string RecipientCompanyName { get; set; }

        /// <summary>
        /// Optional. The recipient's SIRET number.
        /// </summary>
        [XmlElement]
        public string RecipientSiret { get; set; }

        /// <summary>
        /// Optional. Can be used on the Chorus website to search invoices sent by date.
        /// </summary>
        [XmlElement]
        public DateTime? InvoiceDate { get; set; }

        /// <summary>
        /// Optional. For extended free fields
        /// </summary>
        [XmlElement]
        public string InvoiceType { get; set; }


        /// <summary>
        /// Optional. For extended additional free fields.
        /// </summary>
        [XmlElement]
        public string MarketType { get; set; }

        /// <summary>
        /// Approver's SIRET number. Mandatory for a Z12 delegated sender
        /// </summary>
        [XmlElement]
        public string ApproverSiret { get; set; }

        /// <summary>
        /// Approver's company name.Facultatif :si renseigné,
        /// une proposition de valeurs spécifiques existera.
        /// Attention: pour Z12 délégué, mandatory.
        /// </summary>
        [XmlElement]
        public string ApproverCompanyName { get; set; }

        /// <summary>
        /// Approver's country code. Facultatif : si renseigné,
        /// une proposition de valeurs spécifiques existera.
        /// Attention: pour Z12 délégué, mandatory si le pays n'est pas la France.
        /// </summary>
        [XmlElement]
        public string ApproverCountryCode { get; set; }

        /// <summary>
        /// Factor's SIRET number. Only for Z12 delegated sender
        /// </summary>
        [XmlElement]
        public string FactorSiret { get; set; }

        /// <summary>
        /// Factor's company name.Facultatif :si renseigné,
        /// une proposition de valeurs spécifiques existera.
        /// Attention: pour Z12 délégué, mandatory.
        /// </summary>
        [XmlElement]
        public string FactorCompanyName { get; set; }

        /// <summary>
        /// Factor's country code. Facultatif : si renseigné,
        /// une proposition de valeurs spécifiques existera.
        /// Attention: pour Z12 délégué, mandatory si le pays n'est pas la France.
        /// </summary>
        [XmlElement]
        public string FactorCountryCode { get; set; }
        
        /// <summary>
        /// The public parameterless constructor is required by XmlSerializer.
        /// </summary>
        public InvoiceAddress()
        {
        }

        /// <summary>
        /// The XmlSerializer calls each ShouldSerializeX method and leaves out element X when it
        /// returns false. Null, empty and whitespace-only strings are therefore never written.
        /// </summary>
        public bool ShouldSerializeIdentifier()
        {
            return !string.IsNullOrWhiteSpace(Identifier);
        }

        public bool ShouldSerializeEmail()
        {
            return !string.IsNullOrWhiteSpace(Email);
        }

        public bool ShouldSerializeInvoiceNumber()
        {
            return !string.IsNullOrWhiteSpace(InvoiceNumber);
        }

        /// <summary>
        /// Nullable amounts are omitted only when null. An explicit zero is still written as 0.
        /// </summary>
        public bool ShouldSerializeAmountWithoutTax()
        {
            return AmountWithoutTax.HasValue;
        }

        public bool ShouldSerializeTaxAmount()
        {
            return TaxAmount.HasValue;
        }

        public bool ShouldSerializeTotalAmount()
        {
            return TotalAmount.HasValue;
        }

        public bool ShouldSerializeNetPayableAmount()
        {
            return NetPayableAmount.HasValue;
        }

        public bool ShouldSerializeRecipientDepartmentCode()
        {
            return !string.IsNullOrWhiteSpace(RecipientDepartmentCode);
        }

        public bool ShouldSerializeLegalCommitmentNumber()
        {
            return !string.IsNullOrWhiteSpace(LegalCommitmentNumber);
        }

        public bool ShouldSerializeReferenceInvoiceNumber()
        {
            return !string.IsNullOrWhiteSpace(ReferenceInvoiceNumber);
        }

        public bool ShouldSerializeRecipientCompanyName()
        {
            return !string.IsNullOrWhiteSpace(RecipientCompanyName);
        }

        public bool ShouldSerializeRecipientSiret()
        {
            return !string.IsNullOrWhiteSpace(RecipientSiret);
        }

        /// <summary>
        /// InvoiceType has no ShouldSerialize method, so it is written even when empty. A null
        /// value is simply skipped by the serializer.
        /// </summary>
        public bool ShouldSerializeInvoiceDate()
        {
            return InvoiceDate.HasValue;
        }

        public bool ShouldSerializeMarketType()
        {
            return !string.IsNullOrWhiteSpace(MarketType);
        }

        public bool ShouldSerializeApproverSiret()
        {
            return !string.IsNullOrWhiteSpace(ApproverSiret);
        }

        public bool ShouldSerializeApproverCompanyName()
        {
            return !string.IsNullOrWhiteSpace(ApproverCompanyName);
        }

        public bool ShouldSerializeApproverCountryCode()
        {
            return !string.IsNullOrWhiteSpace(ApproverCountryCode);
        }

        public bool ShouldSerializeFactorSiret()
        {
            return !string.IsNullOrWhiteSpace(FactorSiret);
        }

        public bool ShouldSerializeFactorCompanyName()
        {
            return !string.IsNullOrWhiteSpace(FactorCompanyName);
        }

        public bool ShouldSerializeFactorCountryCode()
        {
            return !string.IsNullOrWhiteSpace(FactorCountryCode);
        }
    }
}
