/*
 * Sends a document to a remote web API as a payslip, invoice or contract sending, with an optional
 * confirmation step. The configuration lives in string properties. ChargerDefinition loads them
 * from a DataRow, SauverDefinition writes them back, and each value is passed through
 * procedureTraitement.RemplacerVariables and trimmed only at the moment it is used. Executer runs
 * ExecuteAsync synchronously, and ExecuteAsync branches on SendingType. Each branch builds an
 * authenticated Client, resolves the sender, obtains a sending id, uploads the main document and
 * then the other documents, adds one envelope that references every uploaded document id, and
 * saves the sending. The order is required because uploads need the sending id and the envelope
 * needs the document ids. A failed lookup raises ActionTEDDException and stops the remaining
 * steps.
 */
using Abp.Application.Services.Dto;
using CALRITRA.Compagnons.TAI.ProceduresTraitement.Actions.TEDD;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using IDooWA.DoLI.Addresses.Dto;
using IDooWA.DoLI.Dto;
using IDooWA.DoLI.Recipients;
using IDooWA.DoLI.Sendings.Dto;
using IDooWA.DoLI.Senders.Dto;
using IDooWA.DoLI.Signing.Dto;
using IDooWA.DoLI.WebApiClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SendingStatus = IDooWA.DoLI.Sendings.SendingStatus;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{

    /// <summary>
    /// Tâche de Traitement "Envoyer un Document électronique de démarche (TEDD)".
    /// </summary>
    public class ActionTEDD : Action
    {
        // *** ATTENTION !
        // On ne supprime JAMAIS une colonne ou une valeur d'énumération car cela décalerait les suivantes dans l'ordre par défaut.
        // On laisse la colonne ou l'énumération en place, mais on ne l'utilise plus.

        // Ces noms de colonnes sont ceux qui figurent dans...
        // ... la requête SelectProceduresTraitementActions
        // ... la requête InsertProceduresTraitementAction
        // Ils doivent correspondre avec ceux de la méthode ChargerDefinition

        private const string colonneWebServiceUrl = "webServiceUrl";
        private const string colonneWebServiceAuthType = "webServiceAuthType";
        private const string colonneWebServiceAuthLogin = "webServiceAuthLogin";
        private const string colonneWebServiceAuthPassword = "webServiceAuthPassword";
        private const string colonneWebServiceAuthToken = "webServiceAuthToken";
        private const string colonneSenderFilterField = "senderFilterField";
        private const string colonneSenderCode = "senderCode";
        private const string colonneSendingType = "sendingType";
        private const string colonneSendingCaption = "sendingCaption";
        private const string colonneSendingPeriod = "sendingPeriod";
        private const string colonneRecipientIdentifier = "recipientIdentifier";
        private const string colonneRecipientCaption = "recipientCaption";
        private const string colonneRecipientFirstName = "recipientFirstName";
        private const string colonneRecipientLastName = "recipientLastName";
        private const string colonneRecipientCompanyName = "recipientCompanyName";
        private const string colonneRecipientPhone = "recipientPhone";
        private const string colonneRecipientEmail = "recipientEmail";
        private const string colonneRecipientInfoEmails = "recipientInfoEmails";
        private const string colonneLanguageName = "languageName";
        private const string colonneRecipientAddressLine1 = "recipientAddressLine1";
        private const string colonneRecipientAddressLine2 = "recipientAddressLine2";
        private const string colonneRecipientAddressLine3 = "recipientAddressLine3";
        private const string colonneRecipientAddressLine4 = "recipientAddressLine4";
        private const string colonneRecipientAddressLine5 = "recipientAddressLine5";
        private const string colonneRecipientAddressLine6 = "recipientAddressLine6";
        private const string colonneRecipientCity = "recipientCity";
        private const string colonneRecipientCountry = "recipientCountry";
        private const string colonneDocumentPath = "documentPath";
        private const string colonneOptionalDocumentsPaths = "optionalDocumentsPaths";
        private const string colonneAttachmentsPaths = "attachmentsPaths";
        private const string colonneInvoiceNumber = "invoiceNumber";
        private const string colonneInvoiceDate = "invoiceDate";
        private const string colonneInvoiceTotalAmountTaxExcluded = "invoiceTotalAmountTaxExcluded";
        private const string colonneInvoiceTotalAmountTaxIncluded = "invoiceTotalAmountTaxIncluded";
        private const string colonneInvoiceNetPayableAmount = "invoiceNetPayableAmount";
        private const string colonneChorusRecipientSiret = "chorusRecipientSiret";
        private const string colonneChorusDepartmentCode = "chorusDepartmentCode";
        private const string colonneChorusLegalCommitmentNumber = "chorusLegalCommitmentNumber";
        private const string colonneChorusInvoiceReferenceNumber = "chorusInvoiceReferenceNumber";
        private const string colonneChorusContractType = "chorusContractType";
        private const string colonneChorusApproverSiret = "chorusApproverSiret";
        private const string colonneChorusApproverName = "chorusApproverName";
        private const string colonneChorusApproverCountryCode = "chorusApproverCountryCode";
        private const string colonneChorusFactorSiret = "chorusFactorSiret";
        private const string colonneChorusFactorName = "chorusFactorName";
        private const string colonneChorusFactorCountryCode = "chorusFactorCountryCode";
        private const string colonneWorkflowApproverConnexionName = "workflowApproverConnexionName";
        private const string colonneWorkflowSignatoryConnexionName = "workflowSignatoryConnexionName";
        private const string colonneWorkflowSignatureServiceName = "workflowSignatureServiceName";
        private const string colonneWorkflowLifeSpan = "workflowLifeSpan";
        private const string colonneWorkflowCustomMessage = "workflowCustomMessage";
        /// <summary>
        /// This column backs the property SendingsAutoApproval, whose name drops the Workflow
        /// prefix; the column, the property and the Load/Save/Clone lines must stay paired by hand.
        /// </summary>
        private const string colonneWorkflowSendingsAutoApproval = "workflowSendingsAutoApproval";
        private const string colonneWorkflowDemoEmail = "workflowDemoEmail";

        #region Propriétés configurables

        /// <summary>
        /// Base address of the web API. GetWebApiClient appends a trailing slash when it is missing
        /// and, for Account authentication, derives the tenancy name from its host.
        /// </summary>
        public string WebServiceUrl { get; set; } = "";
        /// <summary>
        /// Only AuthType.Account triggers login/password authentication; every other value
        /// authenticates with WebServiceAuthToken. ChargerDefinition passes AuthType.APIKey to
        /// ChargerColonne_Enum as the fallback value.
        /// </summary>
        public AuthType WebServiceAuthType { get; set; }
        public string WebServiceAuthLogin { get; set; } = "";
        public string WebServiceAuthPassword { get; set; } = "";
        public string WebServiceAuthToken { get; set; } = "";
        /// <summary>
        /// GetSenderId sends the enum member's name (ToString) as the filter field, so renaming a
        /// member changes the field queried remotely, and reordering members changes what stored
        /// short values mean.
        /// </summary>
        public SenderFilterField SenderFilterField { get; set; }
        public string SenderCode { get; set; } = "";
        /// <summary>
        /// Selects the ExecuteAsync branch and drives IsRecipientAPhysicalPerson. Payslip and
        /// Invoice share one path and Contract has its own; any other value makes Executer do
        /// nothing.
        /// </summary>
        public SendingType SendingType { get; set; }
        public string SendingCaption { get; set; } = "";
        /// <summary>
        /// Read only on the payslip/invoice path, and only when no matching draft sending exists.
        /// It is then parsed with DateTime.Parse into RelatedDate, so an unparseable resolved value
        /// throws FormatException there.
        /// </summary>
        public string SendingPeriod { get; set; } = "";
        public string RecipientIdentifier { get; set; } = "";
        /// <summary>
        /// On the invoice path this becomes the recipient Name. For payslips and contracts
        /// ParsePostalAddress uses it as the Civility, and the contract envelope also sends it as
        /// Civility.
        /// </summary>
        public string RecipientCaption { get; set; } = "";
        public string RecipientFirstName { get; set; } = "";
        public string RecipientLastName { get; set; } = "";
        public string RecipientCompanyName { get; set; } = "";
        public string RecipientPhone { get; set; } = "";
        public string RecipientEmail { get; set; } = "";
        /// <summary>
        /// Passed unchanged, after variable replacement, as ContactEmailAddresses of the contract
        /// envelope; the payslip/invoice path does not use it.
        /// </summary>
        public string RecipientInfoEmails { get; set; } = "";
        public string LanguageName { get; set; } = "";
        /// <summary>
        /// The address-line properties are not read directly by the send pipeline.
        /// ParsePostalAddress hands the whole action to AddressParserDoli.Parse, which returns the
        /// PostalAddress used for both paths.
        /// </summary>
        public string RecipientAddressLine1 { get; set; } = "";
        public string RecipientAddressLine2 { get; set; } = "";
        public string RecipientAddressLine3 { get; set; } = "";
        public string RecipientAddressLine4 { get; set; } = "";
        public string RecipientAddressLine5 { get; set; } = "";
        public string RecipientAddressLine6 { get; set; } = "";
        public string RecipientCountry { get; set; } = "";
        /// <summary>
        /// The main PDF, read fully into memory by UploadMainDocument with File.ReadAllBytes, so a
        /// missing file throws before any upload request is sent.
        /// </summary>
        public string DocumentPath { get; set; } = "";
        /// <summary>
        /// One entry per stored line. Each entry may expand into several files through
        /// GetFilesPaths. They are uploaded as Attachment on the payslip/invoice path and as
        /// Complementary on the contract path.
        /// </summary>
        public string[] OptionalDocumentsPaths { get; set; } = new string[0];
        /// <summary>
        /// Uploaded only on the contract path, as DocumentType.Attachment, after the optional
        /// documents.
        /// </summary>
        public string[] AttachmentsPaths { get; set; } = new string[0];
        /// <summary>
        /// The invoice values stay strings until sending. The date is parsed with DateTime.Parse
        /// and the amounts with float.Parse, both using the current culture.
        /// </summary>
        public string InvoiceNumber { get; set; } = "";
        public string InvoiceDate { get; set; } = "";
        public string InvoiceTotalAmountTaxExcluded { get; set; } = "";
        public string InvoiceTotalAmountTaxIncluded { get; set; } = "";
        public string InvoiceNetPayableAmount { get; set; } = "";
        /// <summary>
        /// Each Chorus value becomes an invoice envelope variable with its own fixed Id, and only
        /// when the resolved text is not blank.
        /// </summary>
        public string ChorusRecipientSiret { get; set; } = "";
        public string ChorusDepartmentCode { get; set; } = "";
        public string ChorusLegalCommitmentNumber { get; set; } = "";
        public string ChorusInvoiceReferenceNumber { get; set; } = "";
        public string ChorusContractType { get; set; } = "";
        public string ChorusApproverSiret { get; set; } = "";
        public string ChorusApproverName { get; set; } = "";
        public string ChorusApproverCountryCode { get; set; } = "";
        public string ChorusFactorSiret { get; set; } = "";
        public string ChorusFactorName { get; set; } = "";
        public string ChorusFactorCountryCode { get; set; } = "";
        /// <summary>
        /// The approver and signatory names are used as search keywords in GetSenderOperatorUserId,
        /// combined with a required permission name; the first matching operator wins.
        /// </summary>
        public string WorkflowApproverConnexionName { get; set; } = "";
        public string WorkflowSignatoryConnexionName { get; set; } = "";
        public string WorkflowSignatureServiceName { get; set; } = "";
        /// <summary>
        /// Number of days added to the current time for the contract RelatedDate; ParseLifeSpan
        /// replaces any missing, non-numeric or non-positive value with 100000.
        /// </summary>
        public string WorkflowLifeSpan { get; set; } = "";
        public string WorkflowCustomMessage { get; set; } = "";
        /// <summary>
        /// When true, after saving, every envelope of the sending that is waiting for sender
        /// confirmation is confirmed. This applies on both paths, and finding no such envelope
        /// throws.
        /// </summary>
        public bool SendingsAutoApproval { get; set; }
        /// <summary>
        /// Sent as DemoEmailAddress with each confirmation call; it is resolved again for every
        /// envelope.
        /// </summary>
        public string WorkflowDemoEmail { get; set; } = "";

        #endregion

        /// <summary>
        /// Sets Nature so the base Action machinery identifies this instance as a TEDD task.
        /// </summary>
        public ActionTEDD()
        {
            Nature = NatureAction.TEDD;
        }

        /// <summary>
        /// Exécute la tâche de traitement.
        /// </summary>
        /// <param name="document">Les pages d'un document TAI devant utilisées pour éxecuter la tâche de traitement.</param>
        public override void Executer(List<Page> document)
        {
            // Executer is synchronous, so the async pipeline is handed to AsyncUtil.RunSync; the
            // pages argument plays no part in the sending, because all input comes from the
            // configured paths.
            AsyncUtil.RunSync(() => ExecuteAsync());
        }

        /// <summary>
        /// Dispatches on the configured SendingType without a default branch, so an unexpected
        /// value completes silently without any remote call.
        /// </summary>
        private async Task ExecuteAsync()
        {
            if (SendingType == SendingType.Payslip || SendingType == SendingType.Invoice)
            {
                await ExecuteAsync_PayslipOrInvoice();
            }
            else if (SendingType == SendingType.Contract)
            {
                await ExecuteAsync_Contract();
            }
        }

        /// <summary>
        /// Payslip and invoice path: it reuses a draft sending with the same name or creates one,
        /// uploads the documents, adds one envelope with recipient, truncated address and (for
        /// invoices) typed variables, saves, then optionally confirms the envelopes.
        /// </summary>
        private async Task ExecuteAsync_PayslipOrInvoice()
        {
            // Starts as a payslip and switches both values for invoices. sendingTypeName becomes
            // the uploaded main file's name, giving "Bulletin.pdf" or "Facture.pdf".
            IDooWA.DoLI.Sendings.SendingType dooliSendingType = IDooWA.DoLI.Sendings.SendingType.PaySlip;
            string sendingTypeName = "Bulletin";
            if (SendingType == SendingType.Invoice)
            {
                dooliSendingType = IDooWA.DoLI.Sendings.SendingType.Invoice;
                sendingTypeName = "Facture";
            }

            var documentsIds = new List<int>();

            // The client is created and authenticated before the sender lookup, because every
            // later call reuses this same instance.
            var webApiClient = GetWebApiClient();
            var senderId = await GetSenderId(webApiClient, dooliSendingType);

            // *** 1. Renseigner l'adresse du destinataire
            var address = ParsePostalAddress();

            // *** 2. Créer ou mettre à jour un envoi

            // Récupération d'un envoi existant avec les mêmes paramètres (même nom, même émetteur, en brouillon)
            string sendingName = procedureTraitement.RemplacerVariables(SendingCaption).Trim();
            // Looks up at most one sending whose type equals this one, whose status is exactly
            // NotActivated (Bitwise.Equals) and whose Name equals the resolved caption. Repeated
            // runs with the same caption therefore add envelopes to the same draft instead of
            // creating new sendings.
            var existingSendings = await webApiClient
                .PostAsync<PagedResultDto<SendingListDto>>("sending", "GetSendings", new GetSendingsInput
                {
                    MaxResultCount = 1,
                    SkipCount = 0,
                    Types = new List<IDooWA.DoLI.Sendings.SendingType> { dooliSendingType },
                    Status = SendingStatus.NotActivated,
                    StatusBitwise = IDooWA.DoLI.Common.Bitwise.Equals,
                    Filter = new FilterInputDto
                    {
                        Field = "Name",
                        Operator = FilterInputDto.FilterOperator.Equals,
                        Value = sendingName
                    }
                }).ConfigureAwait(false);

            // Holds the sending id as a string in both branches, because the upload, envelope and
            // save calls all take it in that form.
            string sendingId;
            // No draft matched, so a new sending is created with the resolved caption, sender and
            // type. Otherwise the found item's Id is converted with ToString and reused, and
            // SendingPeriod is not parsed at all.
            if (existingSendings.Items.Count == 0)
            {
                // Pas d'envoi existant ; en créer un nouveau
                CreateSendingInput createSendingInput = new CreateSendingInput
                {
                    Name = sendingName,
                    SenderId = senderId,
                    Type = dooliSendingType,
                    RelatedDate = DateTime.Parse(procedureTraitement.RemplacerVariables(SendingPeriod).Trim())
                };
                if (SendingType == SendingType.Invoice)
                {
                    // Only invoices carry this fixed DocumentClassId; payslip sendings leave it
                    // unset.
                    createSendingInput.DocumentClassId = Guid.Parse("CBD5ECA2-862E-4B95-9912-E40A6667C5A4");
                }
                // CreateSending returns the new sending's id directly as a string, which the later
                // calls use.
                sendingId = await webApiClient.PostAsync<string>("sending", "CreateSending", createSendingInput).ConfigureAwait(false);
            }
            else
            {
                // Envoi existant pré-trouvé
                sendingId = existingSendings.Items[0].Id.ToString();
            }

            // *** 3. Uploader les documents (principal et complémentaires)
            documentsIds.Add(await UploadMainDocument(webApiClient, dooliSendingType, sendingTypeName, sendingId));
            // The main document is uploaded first, so its id is the first entry in documentsIds
            // and is listed first in the envelope's Documents. The optional documents follow in
            // upload-response order.
            documentsIds.AddRange(await UploadOtherDocuments(webApiClient, OptionalDocumentsPaths, IDooWA.DoLI.Sendings.DocumentType.Attachment, sendingId));

            // *** 4. Associer les dépôts avec l'envoi correspondant
            var listeTEDD = new List<EnvelopeInputDto>();
            // inputAdd keeps a reference to listeTEDD, so the envelope appended to that list
            // further down is included when AddEnvelopes is posted.
            var inputAdd = new AddEnvelopesInput {
                Envelopes = listeTEDD,
                SendingId = sendingId
            };

            // Stays empty for payslips; for invoices it collects the typed values attached to the
            // single envelope.
            var variables = new List<EnvelopeVariableInputDto>();

            string recipientName;
            RecipientType recipientType;
            // Invoices target an external recipient named by the resolved RecipientCaption.
            // Payslips target an internal person with an empty Name and no variables.
            if (SendingType == SendingType.Invoice)
            {
                // Facture
                recipientName = procedureTraitement.RemplacerVariables(RecipientCaption).Trim();
                recipientType = RecipientType.ExternalPerson;
                // Invoice number (Id 2) and invoice date (Id 5) are always added. The date goes
                // through DateTime.Parse, so a blank or unparseable InvoiceDate throws
                // FormatException, and "dd/MM/yyyy" is sent only as the variable's InputFormat.
                variables.Add(new EnvelopeVariableInputDto { Id = 2, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Text, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = procedureTraitement.RemplacerVariables(InvoiceNumber).Trim() });
                variables.Add(new EnvelopeVariableInputDto { Id = 5, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Date, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.Date, DateValue = DateTime.Parse(procedureTraitement.RemplacerVariables(InvoiceDate).Trim()), InputFormat = "dd/MM/yyyy" });
                string totalExcl = procedureTraitement.RemplacerVariables(InvoiceTotalAmountTaxExcluded).Trim();
                // The DTO is built inside a lambda, so float.Parse on the amount runs only if
                // Helpers.AddIfNotNullOrWhiteSpace invokes the factory; amounts 6, 7 and 8 all
                // follow this pattern with InputFormat "#,##0.00".
                Helpers.AddIfNotNullOrWhiteSpace(variables, totalExcl, () => new EnvelopeVariableInputDto { Id = 6, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Numeric, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.Double, FloatValue = float.Parse(totalExcl), InputFormat = "#,##0.00" });
                string totalIncl = procedureTraitement.RemplacerVariables(InvoiceTotalAmountTaxIncluded).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, totalIncl, () => new EnvelopeVariableInputDto { Id = 7, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Numeric, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.Double, FloatValue = float.Parse(totalIncl), InputFormat = "#,##0.00" });
                string netPayableAmount = procedureTraitement.RemplacerVariables(InvoiceNetPayableAmount).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, netPayableAmount, () => new EnvelopeVariableInputDto { Id = 8, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Numeric, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.Double, FloatValue = float.Parse(netPayableAmount), InputFormat = "#,##0.00" });
                string chorusRecipientSiret = procedureTraitement.RemplacerVariables(ChorusRecipientSiret).Trim();
                // The Chorus Ids do not follow property order: invoice reference 9, department
                // code 10, legal commitment 11, recipient SIRET 12, contract type 13, approver
                // SIRET/name/country 14/15/16, factor SIRET/name/country 17/18/19.
                Helpers.AddIfNotNullOrWhiteSpace(variables, chorusRecipientSiret, () => new EnvelopeVariableInputDto { Id = 12, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = chorusRecipientSiret });
                string chorusDepartmentCode = procedureTraitement.RemplacerVariables(ChorusDepartmentCode).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, chorusDepartmentCode, () => new EnvelopeVariableInputDto { Id = 10, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = chorusDepartmentCode });
                string legalCommitmentNumber = procedureTraitement.RemplacerVariables(ChorusLegalCommitmentNumber).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, legalCommitmentNumber, () => new EnvelopeVariableInputDto { Id = 11, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = legalCommitmentNumber });
                string invoiceReferenceNumber = procedureTraitement.RemplacerVariables(ChorusInvoiceReferenceNumber).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, invoiceReferenceNumber, () => new EnvelopeVariableInputDto { Id = 9, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = invoiceReferenceNumber });
                string contractType = procedureTraitement.RemplacerVariables(ChorusContractType).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, contractType, () => new EnvelopeVariableInputDto { Id = 13, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = contractType });
                string approverSiret = procedureTraitement.RemplacerVariables(ChorusApproverSiret).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, approverSiret, () => new EnvelopeVariableInputDto { Id = 14, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = approverSiret });
                string approverName = procedureTraitement.RemplacerVariables(ChorusApproverName).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, approverName, () => new EnvelopeVariableInputDto { Id = 15, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = approverName });
                string approverCountryCode = procedureTraitement.RemplacerVariables(ChorusApproverCountryCode).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, approverCountryCode, () => new EnvelopeVariableInputDto { Id = 16, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = approverCountryCode });
                string factorSiret = procedureTraitement.RemplacerVariables(ChorusFactorSiret).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, factorSiret, () => new EnvelopeVariableInputDto { Id = 17, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = factorSiret });
                string factorName = procedureTraitement.RemplacerVariables(ChorusFactorName).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, factorName, () => new EnvelopeVariableInputDto { Id = 18, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = factorName });
                string factorCountryCode = procedureTraitement.RemplacerVariables(ChorusFactorCountryCode).Trim();
                Helpers.AddIfNotNullOrWhiteSpace(variables, factorCountryCode, () => new EnvelopeVariableInputDto { Id = 19, Type = IDooWA.DoLI.DocumentLayouts.DocumentVariableType.Chorus, ValueType = IDooWA.DoLI.DocumentLayouts.DocumentValueType.String, StringValue = factorCountryCode });
            }
            else
            {
                // Bulletin
                recipientName = "";
                // Payslip recipients are InternalPerson; identity comes from the parsed address
                // (civility, first and last name) and from RecipientIdentifier.
                recipientType = RecipientType.InternalPerson;
            }

            // Exactly one envelope is built per run. The address fields go through
            // Helpers.SafeSubstring with caps of 128 for Title, 38 for each line and Country, 8
            // for PostCode and 30 for City, and Line1 may be the civility-plus-names line composed
            // in ParsePostalAddress.
            listeTEDD.Add(new IDooWA.DoLI.Sendings.Dto.EnvelopeInputDto
            {
                Recipient = new IDooWA.DoLI.Recipients.Dto.RecipientInputDto
                {
                    Civility = address.Civility,
                    PhoneNumber = procedureTraitement.RemplacerVariables(RecipientPhone).Trim(),
                    EmailAddress = procedureTraitement.RemplacerVariables(RecipientEmail).Trim(),
                    FirstName = address.FirstName,
                    Identifier = procedureTraitement.RemplacerVariables(RecipientIdentifier).Trim(),
                    LastName = address.LastName,
                    Name = recipientName,
                    Type = recipientType,
                    LanguageName = procedureTraitement.RemplacerVariables(LanguageName).Trim()
                },
                Address = new AddressInputDto() { 
                    Title = Helpers.SafeSubstring(address.Caption, 0, 128),
                    Line1 = Helpers.SafeSubstring(address.Line1, 0, 38),
                    Line2 = Helpers.SafeSubstring(address.Line2, 0, 38),
                    Line3 = Helpers.SafeSubstring(address.Line3, 0, 38),
                    Line4 = Helpers.SafeSubstring(address.Line4, 0, 38),
                    Line5 = Helpers.SafeSubstring(address.Line5, 0, 38),
                    PostCode = Helpers.SafeSubstring(address.PostCode, 0, 8),
                    City = Helpers.SafeSubstring(address.City, 0, 30),
                    Country = Helpers.SafeSubstring(address.Country, 0, 38)
                },
                Documents = new List<EnvelopeDocumentInputDto>(
                    documentsIds.Select(id => new IDooWA.DoLI.Sendings.Dto.EnvelopeDocumentInputDto
                    {
                        DocumentId = id,
                        PageFrom = 0,
                        PageTo = 0
                    })),
                Variables = variables,
            });

            // AddEnvelopes must run after the uploads, because the envelope only references
            // document ids. SaveSending follows so the sending is saved with the new envelope in
            // it.
            await webApiClient.PostAsync("sending", "AddEnvelopes", inputAdd).ConfigureAwait(false);

            await webApiClient.PostAsync("sending", "SaveSending", new SaveSendingInput { Id = sendingId }).ConfigureAwait(false);

            // Confirms every envelope id returned for this sending, not only the one just added;
            // an envelope left waiting by an earlier run on the same draft would be confirmed too.
            if (SendingsAutoApproval)
            {
                List<int> envelopesIds = await GetPayslipOrInvoiceEnvelopesIds(webApiClient, sendingId, SendingType);
                foreach (int envelopeId in envelopesIds)
                {
                    await ConfirmPayslipOrInvoiceEnvelope(webApiClient, envelopeId);
                }
            }
        }

        /// <summary>
        /// Contract path. The sender, approver, signatory and signing service are all resolved
        /// before the sending is created, so a missing one throws before anything is created or
        /// uploaded remotely.
        /// </summary>
        private async Task ExecuteAsync_Contract()
        {
            IDooWA.DoLI.Sendings.SendingType dooliSendingType = IDooWA.DoLI.Sendings.SendingType.Contract;
            string sendingTypeName = "Contrat";

            var documentsIds = new List<int>();

            var webApiClient = GetWebApiClient();

            int senderId = await GetSenderId(webApiClient, dooliSendingType);
            // The approver must hold the Approve permission and the signatory the Sign permission;
            // the same keywords could match different operators, since each lookup keeps only its
            // first result.
            long approverUserId = await GetSenderOperatorUserId(webApiClient, senderId, WorkflowApproverConnexionName, "Operations.Contracts.Approve");
            long signatoryUserId = await GetSenderOperatorUserId(webApiClient, senderId, WorkflowSignatoryConnexionName, "Operations.Contracts.Sign");
            // The signing service is looked up by keywords within this sender's services,
            // restricted to the Signing category.
            int signingServiceId = await GetSigningServiceId(webApiClient, WorkflowSignatureServiceName, senderId);

            // The contract sending is created or updated server-side in one call, so the
            // payslip/invoice draft search is not used here.
            string sendingId = await CreateOrUpdateContractSending(webApiClient, senderId);

            // For contracts UploadMainDocument keeps the file's own name instead of building
            // "Contrat.pdf"; sendingTypeName is passed but not used for the name.
            documentsIds.Add(await UploadMainDocument(webApiClient, dooliSendingType, sendingTypeName, sendingId));
            // Optional documents go up as Complementary and attachments as Attachment, in two
            // separate requests. Each call makes no request and returns an empty list when its
            // path array is empty.
            documentsIds.AddRange(await UploadOtherDocuments(webApiClient, OptionalDocumentsPaths, IDooWA.DoLI.Sendings.DocumentType.Complementary, sendingId));
            documentsIds.AddRange(await UploadOtherDocuments(webApiClient, AttachmentsPaths, IDooWA.DoLI.Sendings.DocumentType.Attachment, sendingId));

            // The envelope receives the resolved approver, signatory and signing service together
            // with every document id, main document first.
            await AddContractEnvelope(webApiClient, approverUserId, signatoryUserId, signingServiceId, sendingId, documentsIds);

            // Saved with FindPlaceholders set, after the envelope is added and before envelopes
            // are searched for confirmation.
            await SaveContractSending(webApiClient, sendingId);

            // Mirrors the payslip/invoice confirmation loop, but searches contract envelopes
            // requiring the Contracts.Prepare permission.
            if (SendingsAutoApproval)
            {
                List<int> envelopesIds = await GetContractEnvelopesIds(webApiClient, sendingId);
                foreach (int envelopeId in envelopesIds)
                {
                    await ConfirmContractEnvelope(webApiClient, envelopeId);
                }
            }
        }

        /// <summary>
        /// Builds a new authenticated Client on each call; both ExecuteAsync paths call it once and
        /// pass the instance to every helper.
        /// </summary>
        private Client GetWebApiClient()
        {
            string baseUrl = procedureTraitement.RemplacerVariables(WebServiceUrl).Trim();
            // The slash is appended once, so a resolved URL ending in "/api" becomes "/api/" and
            // one already ending in "/" is left unchanged.
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }

            var webApiClient = new Client { BaseUrl = baseUrl };
            // Account authentication needs a tenancy name taken from the URL host; any other
            // AuthType value authenticates with the resolved token alone.
            if (WebServiceAuthType == AuthType.Account)
            {
                // Derived from the already slash-terminated base URL; GetTenancyName returns null
                // for an IP host or for a host with two labels or fewer.
                string tenancyName = GetTenancyName(baseUrl);
                string userName = procedureTraitement.RemplacerVariables(WebServiceAuthLogin).Trim();
                string password = procedureTraitement.RemplacerVariables(WebServiceAuthPassword).Trim();
                webApiClient.Authenticate(tenancyName, userName, password);
            }
            else
            {
                webApiClient.Authenticate(procedureTraitement.RemplacerVariables(WebServiceAuthToken).Trim());
            }
            return webApiClient;
        }

        /// <summary>
        /// Returns the id of the first sender whose configured field equals the resolved SenderCode
        /// for the given sending type, or throws ActionTEDDException when none matches.
        /// </summary>
        private async Task<int> GetSenderId(Client webApiClient, IDooWA.DoLI.Sendings.SendingType sendingType)
        {
            // *** 1. Récupération de l'émetteur
            string senderCode = procedureTraitement.RemplacerVariables(SenderCode).Trim();
            // Field carries the SenderFilterField member name and Operator requires an exact
            // match, so partial codes find nothing.
            var filter = new FilterInputDto
            {
                Field = SenderFilterField.ToString(),
                Operator = FilterInputDto.FilterOperator.Equals,
                Value = senderCode
            };
            // MaxResultCount 1 means only the first match is ever fetched; when several senders
            // match, which one comes first is decided by the server.
            var input = new GetSendersInput
            {
                MaxResultCount = 1,
                SkipCount = 0,
                Filter = filter,
                SendingType = sendingType
            };
            var senders = await webApiClient.PostAsync<PagedResultDto<SenderListDto>>("sender", "GetSenders", input).ConfigureAwait(false);
            if (senders.Items.Count == 0)
            {
                throw new ActionTEDDException("Compte émetteur inconnu !");
            }
            return senders.Items[0].Id;
        }

        /// <summary>
        /// Resolves keywords (approver or signatory name), searches the sender's operators holding
        /// expectedPermission, and returns the first match's UserId; when nothing matches it throws
        /// with the permission name in the message.
        /// </summary>
        private async Task<long> GetSenderOperatorUserId(Client webApiClient, int senderId, string keywords, string expectedPermission)
        {
            // *** 1. Récupération de l'opérateur
            string recipientKeywords = procedureTraitement.RemplacerVariables(keywords).Trim();
            var getSenderOperatorInput = new GetSenderOperatorsInput
            {
                SenderId = senderId,
                SearchKeywords = recipientKeywords,
                OperatorPermissionName = expectedPermission
            };
            var senderOperators = await webApiClient.PostAsync<PagedResultDto<OperatorListDto>>("sender", "GetSenderOperators", getSenderOperatorInput).ConfigureAwait(false);
            if (senderOperators.Items.Count == 0)
            {
                throw new ActionTEDDException($"Opérateur avec la permission '{expectedPermission}' non trouvé !");
            }
            return senderOperators.Items[0].UserId;
        }

        /// <summary>
        /// Returns SendingsServiceId of the first Signing-category service matching the keywords
        /// for this sender, not an id of the list item itself; it throws when there is none.
        /// </summary>
        private async Task<int> GetSigningServiceId(Client webApiClient, string keywords, int senderId)
        {
            // *** 1. Récupération du service de signature
            string sendingServiceKeywords = procedureTraitement.RemplacerVariables(keywords).Trim();
            var getSenderServicesInput = new GetSenderServicesInput
            {
                SearchKeywords = sendingServiceKeywords,
                SenderId = senderId,
                Category = IDooWA.DoLI.SendingsServices.SendingServiceCategory.Signing
            };
            var senderServices = await webApiClient.PostAsync<PagedResultDto<SenderServiceListDto>>("sender", "GetSenderServices", getSenderServicesInput).ConfigureAwait(false);
            if (senderServices.Items.Count == 0)
            {
                throw new ActionTEDDException("Service de signature non trouvé !");
            }
            return senderServices.Items[0].SendingsServiceId;
        }

        /// <summary>
        /// RelatedDate is local now plus ParseLifeSpan days. With the 100000-day fallback that
        /// lands about 273 years ahead (100000 / 365.25). The call returns a Response wrapper whose
        /// Result holds the sending id.
        /// </summary>
        private async Task<string> CreateOrUpdateContractSending(Client webApiClient, int senderId)
        {

            string contractName = procedureTraitement.RemplacerVariables(SendingCaption).Trim();
            int lifeSpan = ParseLifeSpan();
            var createOrUpdateContractSendingInput = new CreateOrUpdateContractSendingInput
            {
                Name = contractName,
                RelatedDate = DateTime.Now.AddDays(lifeSpan),
                SenderId = senderId
            };
            var createOrUpdateContractSendingResponse = await webApiClient.PostAsync<IDooWA.DoLI.WebApiClient.Response<string>>("signing", "createOrUpdateContractSending", createOrUpdateContractSendingInput).ConfigureAwait(false);
            return createOrUpdateContractSendingResponse.Result;
        }

        /// <summary>
        /// Posts one PDF as multipart form data, named "document" with type "Main". It returns the
        /// first id of the response list, so the server's response must contain at least one id.
        /// </summary>
        private async Task<int> UploadMainDocument(Client webApiClient, IDooWA.DoLI.Sendings.SendingType sendingType, string sendingTypeName, string sendingId)
        {
            using (var content = new MultipartFormDataContent())
            {
                string documentPath = procedureTraitement.RemplacerVariables(DocumentPath).Trim();

                // Dans le cas d'un contrat, on utilise le nom de fichier de l'upload, sinon en contruit un nouveau
                string newFileName = sendingType == IDooWA.DoLI.Sendings.SendingType.Contract ? Path.GetFileName(documentPath) : sendingTypeName + ".pdf";
                var byteContent = new ByteArrayContent(File.ReadAllBytes(documentPath));
                // The content type is always application/pdf, whatever the file's real format or
                // extension.
                byteContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { Name = "document", FileName = newFileName };
                byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                content.Add(byteContent);
                var parameters = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string,string>("sendingId", sendingId),
                    new KeyValuePair<string,string>("type", "Main")
                };
                var response = await webApiClient.PostAsync<List<int>>("sending", "UploadDocuments", content, parameters).ConfigureAwait(false);
                return response[0];
            }
        }

        /// <summary>
        /// Sends all files for one document type in a single multipart request and returns the ids
        /// in response order. With an empty paths array no request is made and an empty list comes
        /// back.
        /// </summary>
        private async Task<List<int>> UploadOtherDocuments(Client webApiClient, string[] paths, IDooWA.DoLI.Sendings.DocumentType docType, string sendingId)
        {
            var documentsIds = new List<int>();
            // The DocumentType name is used both as the content-disposition type of each part and
            // as the "type" query parameter, so the two always agree.
            string contentDispositionName = Convert.ToString(docType);
            if (paths.Length > 0)
            {
                var transmittedFileNames = new List<string>();
                using (var content = new MultipartFormDataContent())
                {
                    for (int i = 0; i < paths.Length; i++)
                    {
                        // Each configured entry is resolved, then expanded by GetFilesPaths; each
                        // returned string is split again on newlines, so a resolved value spanning
                        // several lines yields several files.
                        string[] otherDocuments = GetFilesPaths(procedureTraitement.RemplacerVariables(paths[i]).Trim());
                        foreach (string otherDocuments_currentPath in otherDocuments)
                        {
                            var otherDocuments_currentPaths = otherDocuments_currentPath.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string newChildPath in otherDocuments_currentPaths)
                            {
                                string fileName = Path.GetFileName(newChildPath);
                                // The duplicate count is taken before the name is recorded and
                                // ignores case. For a.pdf, A.pdf, a.pdf the parts are named
                                // "a.pdf", "A (1).pdf", "a (2).pdf"; only the stored original
                                // names are counted, not the renamed ones.
                                int duplicateCount = transmittedFileNames.Count(fn => fn.Equals(fileName, System.StringComparison.OrdinalIgnoreCase));
                                transmittedFileNames.Add(fileName);
                                string transmittedFileName = duplicateCount == 0 ? fileName : $"{Path.GetFileNameWithoutExtension(newChildPath)} ({duplicateCount.ToString()}){Path.GetExtension(newChildPath)}";
                                // Every file is read fully into memory and added to the same
                                // content, so a missing file throws before the request is sent and
                                // nothing of that batch is uploaded.
                                var byteContent = new ByteArrayContent(File.ReadAllBytes(newChildPath));
                                byteContent.Headers.ContentDisposition = new ContentDispositionHeaderValue(contentDispositionName) { Name = "document", FileName = transmittedFileName };
                                byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                                content.Add(byteContent);
                            }
                        }
                    }
                    var parameters = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string,string>("sendingId", sendingId),
                        new KeyValuePair<string,string>("type", contentDispositionName)
                    };
                    // The posted request is awaited inside the using block, so the multipart
                    // content is disposed only after the upload completes.
                    documentsIds.AddRange(await webApiClient.PostAsync<List<int>>("sending", "UploadDocuments", content, parameters).ConfigureAwait(false));
                }
            }
            return documentsIds;
        }

        /// <summary>
        /// Adds the single contract envelope. Recipient values are resolved here, except civility
        /// and names, which ParsePostalAddress also applies to its own copy, and the address is
        /// passed without length caps or Title.
        /// </summary>
        private async Task AddContractEnvelope(Client webApiClient, long approverUserId, long signatoryUserId, int signingServiceId, string sendingId, List<int> documentsIds)
        {
            string recipientIdentifier = procedureTraitement.RemplacerVariables(RecipientIdentifier).Trim();
            string recipientCaption = procedureTraitement.RemplacerVariables(RecipientCaption).Trim();
            string recipientLastName = procedureTraitement.RemplacerVariables(RecipientLastName).Trim();
            string recipientFirstName = procedureTraitement.RemplacerVariables(RecipientFirstName).Trim();
            string recipientCompanyName = procedureTraitement.RemplacerVariables(RecipientCompanyName).Trim();
            string recipientPhone = procedureTraitement.RemplacerVariables(RecipientPhone).Trim();
            string recipientEmail = procedureTraitement.RemplacerVariables(RecipientEmail).Trim();
            string recipientInfoEmails = procedureTraitement.RemplacerVariables(RecipientInfoEmails).Trim();
            string languageName = procedureTraitement.RemplacerVariables(LanguageName).Trim();
            string customMessage = procedureTraitement.RemplacerVariables(WorkflowCustomMessage).Trim();

            // For contracts IsRecipientAPhysicalPerson is true, so the address returned here may
            // have Line1 replaced by the composed civility and names.
            var address = ParsePostalAddress();

            // Document order follows documentsIds: main document, then complementary documents,
            // then attachments.
            var documents = new List<IDooWA.DoLI.Sendings.Dto.EnvelopeDocumentInputDto>();
            foreach (var docId in documentsIds)
            {
                documents.Add(new IDooWA.DoLI.Sendings.Dto.EnvelopeDocumentInputDto
                {
                    DocumentId = docId,
                    PageFrom = 0,
                    PageTo = 0
                });
            }

            // The company name goes to Name and the caption to Civility. ControllerId receives the
            // approver and SignatoryId the signatory, and LeaveEnvelopeInDraft false asks the
            // service not to keep the envelope as a draft.
            var contractInput = new AddContractEnvelopeInput
            {
                SendingId = sendingId,
                Recipient = new IDooWA.DoLI.Recipients.Dto.RecipientInputDto
                {
                    Identifier = recipientIdentifier,
                    PhoneNumber = recipientPhone,
                    EmailAddress = recipientEmail,
                    Civility = recipientCaption,
                    LastName = recipientLastName,
                    FirstName = recipientFirstName,
                    Name = recipientCompanyName,
                    LanguageName = languageName
                },
                Address = new AddressInputDto
                {
                    Line1 = address.Line1,
                    Line2 = address.Line2,
                    Line3 = address.Line3,
                    Line4 = address.Line4,
                    Line5 = address.Line5,
                    PostCode = address.PostCode,
                    City = address.City,
                    Country = address.Country
                },
                Documents = documents,
                ControllerId = approverUserId,
                SignatoryId = signatoryUserId,
                PersonalizedMessage = customMessage,
                SelectedSigningServiceId = signingServiceId,
                ContactEmailAddresses = recipientInfoEmails,
                LeaveEnvelopeInDraft = false
            };
            // The Response wrapper is awaited but not inspected, so only an exception from the
            // client stops the flow here.
            await webApiClient.PostAsync<IDooWA.DoLI.WebApiClient.Response>("signing", "AddContractEnvelope", contractInput).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the contract sending with FindPlaceholders set to true; it runs after
        /// AddContractEnvelope so the saved sending includes the envelope.
        /// </summary>
        private async Task SaveContractSending(Client webApiClient, string sendingId)
        {
            var saveContractSendingInput = new SaveContractSendingInput { FindPlaceholders = true, Id = sendingId };
            await webApiClient.PostAsync("signing", "SaveContractSending", saveContractSendingInput).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists the ids of this sending's envelopes of the matching type that are waiting for
        /// sender confirmation, under the type's Prepare permission. It throws when the list is
        /// empty, with a payslip or invoice message.
        /// </summary>
        private async Task<List<int>> GetPayslipOrInvoiceEnvelopesIds(Client webApiClient, string sendingId, SendingType sendingType)
        {
            IDooWA.DoLI.Sendings.SendingType dooliSendingType = IDooWA.DoLI.Sendings.SendingType.PaySlip;
            string permissionName = "Operations.Payslips.Prepare";
            string notFoundErrorMessage = "Aucune enveloppe de bulletins trouvée avec l'ID d'envoi '{0}' !";
            // The comparison uses the local Actions.TEDD.SendingType enum, while dooliSendingType
            // holds the remote enum used in the search.
            if (sendingType == Actions.TEDD.SendingType.Invoice)
            {
                dooliSendingType = IDooWA.DoLI.Sendings.SendingType.Invoice;
                permissionName = "Operations.Invoices.Prepare";
                notFoundErrorMessage = "Aucune enveloppe de factures trouvée avec l'ID d'envoi '{0}' !";
            }
            var searchCriteria = new EnvelopesSearchCriteria
            {
                SendingsIds = new List<string> { sendingId },
                SendingTypes = new List<IDooWA.DoLI.Sendings.SendingType> { dooliSendingType },
                EnvelopeStatus = IDooWA.DoLI.Sendings.EnvelopeStatus.WaitingSenderConfirmation,
                OperatorUser = 0,
                OperatorPermissionName = permissionName
            };
            var response = await webApiClient.PostAsync<PagedResultDto<EnvelopeListDto>>("sending", "GetEnvelopes", searchCriteria).ConfigureAwait(false);
            if (response.Items.Count == 0)
            {
                // The message template's {0} placeholder receives the sending id through
                // string.Format.
                throw new ActionTEDDException(string.Format(notFoundErrorMessage, sendingId));
            }
            return response.Items.Select(i => i.Id).ToList();
        }

        /// <summary>
        /// Confirms one payslip or invoice envelope by id, sending the resolved WorkflowDemoEmail;
        /// the returned Response is not inspected.
        /// </summary>
        private async Task ConfirmPayslipOrInvoiceEnvelope(Client webApiClient, int envelopeId)
        {
            string demoEmail = procedureTraitement.RemplacerVariables(WorkflowDemoEmail).Trim();
            var confirmEnvelope = new ConfirmEnvelopeInput { Id = envelopeId, DemoEmailAddress = demoEmail };
            await webApiClient.PostAsync<IDooWA.DoLI.WebApiClient.Response>("sending", "ConfirmEnvelope", confirmEnvelope).ConfigureAwait(false);
        }

        /// <summary>
        /// Contract counterpart of GetPayslipOrInvoiceEnvelopesIds: it queries the signing endpoint
        /// for Contract envelopes waiting for sender confirmation under
        /// Operations.Contracts.Prepare and throws when none are found.
        /// </summary>
        private async Task<List<int>> GetContractEnvelopesIds(Client webApiClient, string sendingId)
        {
            var searchCriteria = new ContractEnvelopesSearchCriteria
            {
                SendingsIds = new List<string> { sendingId },
                SendingTypes = new List<IDooWA.DoLI.Sendings.SendingType> { IDooWA.DoLI.Sendings.SendingType.Contract },
                EnvelopeStatus = IDooWA.DoLI.Sendings.EnvelopeStatus.WaitingSenderConfirmation,
                OperatorUser = 0,
                OperatorPermissionName = "Operations.Contracts.Prepare"
            };
            var response = await webApiClient.PostAsync<PagedResultDto<ContractEnvelopeListDto>>("signing", "GetContractEnvelopes", searchCriteria).ConfigureAwait(false);
            if (response.Items.Count == 0)
            {
                throw new ActionTEDDException($"Aucune enveloppe de contrat trouvée avec l'ID d'envoi '{sendingId}' !");
            }
            return response.Items.Select(i => i.Id).ToList();
        }

        /// <summary>
        /// Confirms one contract envelope through the signing endpoint, with the same demo email
        /// handling as the payslip/invoice confirmation.
        /// </summary>
        private async Task ConfirmContractEnvelope(Client webApiClient, int envelopeId)
        {
            string demoEmail = procedureTraitement.RemplacerVariables(WorkflowDemoEmail).Trim();
            var confirmContractEnvelopeInput = new ConfirmContractEnvelopeInput { Id = envelopeId, DemoEmailAddress = demoEmail };
            await webApiClient.PostAsync<IDooWA.DoLI.WebApiClient.Response>("signing", "ConfirmContractEnvelope", confirmContractEnvelopeInput).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the host minus its last two labels, or null. Example: host "t1.api.lan" has
        /// three parts; the last dot is at 6, the previous one at 2, so "t1" is returned, while
        /// "a.b.api.lan" yields "a.b".
        /// </summary>
        private string GetTenancyName(string webServiceUrl)
        {
            var uri = new Uri(webServiceUrl);
            if (uri.HostNameType == UriHostNameType.Dns)
            {
                string host = uri.Host;
                string[] parts = host.Split('.');
                // Hosts with two labels or fewer, and non-DNS hosts such as IP addresses, skip
                // this block and fall through to null.
                if (parts.Length > 2)
                {
                    int position = host.LastIndexOf(".");
                    position = host.LastIndexOf(".", position - 1);
                    return host.Substring(0, position);
                }
            }
            return null;
        }

        /// <summary>
        /// Retourner l'adresse du destinataire parsée depuis les propriétés du bloc de traitement TEDD.
        /// </summary>
        private PostalAddress ParsePostalAddress()
        {
            // The parser receives the procedure and this whole action, and its result is validated
            // before any name override, so an invalid parsed address throws even if the name
            // properties are filled.
            AddressParserDoli addressParser = new AddressParserDoli(procedureTraitement);
            PostalAddress recipientAddress = addressParser.Parse(this);

            string errorMessage;
            // When IsInvalid reports a problem, its error message is appended on a new line of the
            // ActionTEDDException text.
            if (recipientAddress.IsInvalid(-1, out errorMessage))
            {
                throw new ActionTEDDException("L'adresse du destinataire ne semble pas valide." + Environment.NewLine + errorMessage);
            }

            // Si le destinataire est une personne physique, renseigner la première ligne de l'adresse postale
            if (IsRecipientAPhysicalPerson())
            {
                // Tracks whether at least one name property resolved to non-blank text; only then
                // is Line1 overwritten, otherwise the parser's Line1 is kept.
                bool recipientNameFilled = false;

                string recipientCaption = procedureTraitement.RemplacerVariables(RecipientCaption).Trim();
                if (!Helpers.IsNullOrWhiteSpace(recipientCaption))
                {
                    recipientAddress.Civility = recipientCaption;
                    recipientNameFilled = true;
                }

                string recipientLastName = procedureTraitement.RemplacerVariables(RecipientLastName).Trim();
                if (!Helpers.IsNullOrWhiteSpace(recipientLastName))
                {
                    recipientAddress.LastName = recipientLastName;
                    recipientNameFilled = true;
                }

                string recipientFirstName = procedureTraitement.RemplacerVariables(RecipientFirstName).Trim();
                if (!Helpers.IsNullOrWhiteSpace(recipientFirstName))
                {
                    recipientAddress.FirstName = recipientFirstName;
                    recipientNameFilled = true;
                }

                if (recipientNameFilled)
                {
                    // Non-overridden parts keep the parser's values. Example: caption "Mme", last
                    // name "LAST", first name "FIRST" gives "Mme LAST FIRST"; with a blank first
                    // name and no parsed one, the trailing space stays.
                    recipientAddress.Line1 = recipientAddress.Civility + " " + recipientAddress.LastName + " " + recipientAddress.FirstName;
                }
            }

            return recipientAddress;
        }

        /// <summary>
        /// Extrait la valeur de persistance de l'envoi depuis les propriétés du bloc de traitement TEDD.
        /// </summary>
        private int ParseLifeSpan()
        {
            // Resolves WorkflowLifeSpan as whole days. "30" gives 30, while "", "abc", "0", "-5"
            // and values beyond int range all give the 100000-day fallback.
            string lifeSpanString = procedureTraitement.RemplacerVariables(WorkflowLifeSpan).Trim();
            int lifeSpan = 0;
            int lifeSpanInt;
            if (int.TryParse(lifeSpanString, out lifeSpanInt))
            {
                lifeSpan = lifeSpanInt;
            }
            if (lifeSpan <= 0)
            {
                lifeSpan = 100_000;
            }
            return lifeSpan;
        }

        /// <summary>
        /// Indique si le type de l'envoi est bulletins de paie ou contrats.
        /// </summary>
        public bool IsRecipientAPhysicalPerson()
        {
            // Invoices are the only type treated as non-physical recipients, so they keep the
            // parser's Line1 and use RecipientCaption as Name instead.
            return SendingType == SendingType.Payslip || SendingType == SendingType.Contract;
        }

        /// <summary>
        /// Charge les paramètres particuliers de ce type de tâche de traitement.
        /// </summary>
        /// <param name="source">Source de lecture.</param>
        public override void ChargerDefinition(DataRow source)
        {
            // The base definition is loaded first. string.Concat(object) turns a DBNull or null
            // cell into an empty string, so text properties never end up null after loading.
            base.ChargerDefinition(source);

            WebServiceUrl = string.Concat(source[colonneWebServiceUrl]);
            WebServiceAuthType = ChargerColonne_Enum(source[colonneWebServiceAuthType], AuthType.APIKey);
            WebServiceAuthLogin = string.Concat(source[colonneWebServiceAuthLogin]);
            WebServiceAuthPassword = string.Concat(source[colonneWebServiceAuthPassword]);
            WebServiceAuthToken = string.Concat(source[colonneWebServiceAuthToken]);
            // Stored shorts are turned into enum values with Enum.ToObject, which accepts numbers
            // that match no defined member; such a SendingType makes ExecuteAsync do nothing.
            SenderFilterField = (SenderFilterField)Enum.ToObject(typeof(SenderFilterField), source[colonneSenderFilterField]);
            SenderCode = string.Concat(source[colonneSenderCode]);
            SendingType = (SendingType)Enum.ToObject(typeof(SendingType), source[colonneSendingType]);
            SendingCaption = string.Concat(source[colonneSendingCaption]);
            SendingPeriod = string.Concat(source[colonneSendingPeriod]);
            RecipientIdentifier = string.Concat(source[colonneRecipientIdentifier]);
            RecipientCaption = string.Concat(source[colonneRecipientCaption]);
            RecipientFirstName = string.Concat(source[colonneRecipientFirstName]);
            RecipientLastName = string.Concat(source[colonneRecipientLastName]);
            RecipientCompanyName = string.Concat(source[colonneRecipientCompanyName]);
            RecipientPhone = string.Concat(source[colonneRecipientPhone]);
            RecipientEmail = string.Concat(source[colonneRecipientEmail]);
            RecipientInfoEmails = string.Concat(source[colonneRecipientInfoEmails]);
            LanguageName = string.Concat(source[colonneLanguageName]);
            RecipientAddressLine1 = string.Concat(source[colonneRecipientAddressLine1]);
            RecipientAddressLine2 = string.Concat(source[colonneRecipientAddressLine2]);
            RecipientAddressLine3 = string.Concat(source[colonneRecipientAddressLine3]);
            RecipientAddressLine4 = string.Concat(source[colonneRecipientAddressLine4]);
            RecipientAddressLine5 = string.Concat(source[colonneRecipientAddressLine5]);
            RecipientAddressLine6 = string.Concat(source[colonneRecipientAddressLine6]);
            RecipientCountry = string.Concat(source[colonneRecipientCountry]);
            DocumentPath = string.Concat(source[colonneDocumentPath]);
            // Split on Environment.NewLine with empty entries removed, so blank lines vanish: a
            // stored "a", blank line, "b" loads as two paths, and saving writes them back without
            // the blank line.
            OptionalDocumentsPaths = string.Concat(source[colonneOptionalDocumentsPaths]).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            AttachmentsPaths = string.Concat(source[colonneAttachmentsPaths]).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            InvoiceNumber = string.Concat(source[colonneInvoiceNumber]);
            InvoiceDate = string.Concat(source[colonneInvoiceDate]);
            InvoiceTotalAmountTaxExcluded = string.Concat(source[colonneInvoiceTotalAmountTaxExcluded]);
            InvoiceTotalAmountTaxIncluded = string.Concat(source[colonneInvoiceTotalAmountTaxIncluded]);
            InvoiceNetPayableAmount = string.Concat(source[colonneInvoiceNetPayableAmount]);
            ChorusRecipientSiret = string.Concat(source[colonneChorusRecipientSiret]);
            ChorusDepartmentCode = string.Concat(source[colonneChorusDepartmentCode]);
            ChorusLegalCommitmentNumber = string.Concat(source[colonneChorusLegalCommitmentNumber]);
            ChorusInvoiceReferenceNumber = string.Concat(source[colonneChorusInvoiceReferenceNumber]);
            ChorusContractType = string.Concat(source[colonneChorusContractType]);
            ChorusApproverSiret = string.Concat(source[colonneChorusApproverSiret]);
            ChorusApproverName = string.Concat(source[colonneChorusApproverName]);
            ChorusApproverCountryCode = string.Concat(source[colonneChorusApproverCountryCode]);
            ChorusFactorSiret = string.Concat(source[colonneChorusFactorSiret]);
            ChorusFactorName = string.Concat(source[colonneChorusFactorName]);
            ChorusFactorCountryCode = string.Concat(source[colonneChorusFactorCountryCode]);
            WorkflowApproverConnexionName = string.Concat(source[colonneWorkflowApproverConnexionName]);
            WorkflowSignatoryConnexionName = string.Concat(source[colonneWorkflowSignatoryConnexionName]);
            WorkflowSignatureServiceName = string.Concat(source[colonneWorkflowSignatureServiceName]);
            WorkflowLifeSpan = string.Concat(source[colonneWorkflowLifeSpan]);
            WorkflowCustomMessage = string.Concat(source[colonneWorkflowCustomMessage]);
            // Unlike the other columns this boolean goes through ChargerColonne_Boolean, with
            // false passed for both extra arguments.
            SendingsAutoApproval = ChargerColonne_Boolean(source[colonneWorkflowSendingsAutoApproval], false, false);
            WorkflowDemoEmail = string.Concat(source[colonneWorkflowDemoEmail]);
        }

        /// <summary>
        /// Sauvegarde les paramètres particuliers de ce type de tâche de traitement.
        /// </summary>
        /// <param name="destination">Destination de sauvegarde.</param>
        public override void SauverDefinition(DataRow destination)
        {
            // Each column written here must use the same constant and storage type that
            // ChargerDefinition reads; the three enums are written as short so Enum.ToObject can
            // convert them back.
            base.SauverDefinition(destination);

            destination[colonneWebServiceUrl] = WebServiceUrl;
            destination[colonneWebServiceAuthType] = (short)WebServiceAuthType;
            destination[colonneWebServiceAuthLogin] = WebServiceAuthLogin;
            destination[colonneWebServiceAuthPassword] = WebServiceAuthPassword;
            destination[colonneWebServiceAuthToken] = WebServiceAuthToken;
            destination[colonneSenderFilterField] = (short)SenderFilterField;
            destination[colonneSenderCode] = SenderCode;
            destination[colonneSendingType] = (short)SendingType;
            destination[colonneSendingCaption] = SendingCaption;
            destination[colonneSendingPeriod] = SendingPeriod;
            destination[colonneRecipientIdentifier] = RecipientIdentifier;
            destination[colonneRecipientCaption] = RecipientCaption;
            destination[colonneRecipientFirstName] = RecipientFirstName;
            destination[colonneRecipientLastName] = RecipientLastName;
            destination[colonneRecipientCompanyName] = RecipientCompanyName;
            destination[colonneRecipientPhone] = RecipientPhone;
            destination[colonneRecipientEmail] = RecipientEmail;
            destination[colonneRecipientInfoEmails] = RecipientInfoEmails;
            destination[colonneLanguageName] = LanguageName;
            destination[colonneRecipientAddressLine1] = RecipientAddressLine1;
            destination[colonneRecipientAddressLine2] = RecipientAddressLine2;
            destination[colonneRecipientAddressLine3] = RecipientAddressLine3;
            destination[colonneRecipientAddressLine4] = RecipientAddressLine4;
            destination[colonneRecipientAddressLine5] = RecipientAddressLine5;
            destination[colonneRecipientAddressLine6] = RecipientAddressLine6;
            destination[colonneRecipientCountry] = RecipientCountry;
            destination[colonneDocumentPath] = DocumentPath;
            // The path arrays are joined with Environment.NewLine, the same separator
            // ChargerDefinition splits on, so they round-trip line by line.
            destination[colonneOptionalDocumentsPaths] = string.Join(Environment.NewLine, OptionalDocumentsPaths);
            destination[colonneAttachmentsPaths] = string.Join(Environment.NewLine, AttachmentsPaths);
            destination[colonneInvoiceNumber] = InvoiceNumber;
            destination[colonneInvoiceDate] = InvoiceDate;
            destination[colonneInvoiceTotalAmountTaxExcluded] = InvoiceTotalAmountTaxExcluded;
            destination[colonneInvoiceTotalAmountTaxIncluded] = InvoiceTotalAmountTaxIncluded;
            destination[colonneInvoiceNetPayableAmount] = InvoiceNetPayableAmount;
            destination[colonneChorusRecipientSiret] = ChorusRecipientSiret;
            destination[colonneChorusDepartmentCode] = ChorusDepartmentCode;
            destination[colonneChorusLegalCommitmentNumber] = ChorusLegalCommitmentNumber;
            destination[colonneChorusInvoiceReferenceNumber] = ChorusInvoiceReferenceNumber;
            destination[colonneChorusContractType] = ChorusContractType;
            destination[colonneChorusApproverSiret] = ChorusApproverSiret;
            destination[colonneChorusApproverName] = ChorusApproverName;
            destination[colonneChorusApproverCountryCode] = ChorusApproverCountryCode;
            destination[colonneChorusFactorSiret] = ChorusFactorSiret;
            destination[colonneChorusFactorName] = ChorusFactorName;
            destination[colonneChorusFactorCountryCode] = ChorusFactorCountryCode;
            destination[colonneWorkflowApproverConnexionName] = WorkflowApproverConnexionName;
            destination[colonneWorkflowSignatoryConnexionName] = WorkflowSignatoryConnexionName;
            destination[colonneWorkflowSignatureServiceName] = WorkflowSignatureServiceName;
            destination[colonneWorkflowLifeSpan] = WorkflowLifeSpan;
            destination[colonneWorkflowCustomMessage] = WorkflowCustomMessage;
            // Stored as a bool, and read back through ChargerColonne_Boolean in ChargerDefinition.
            destination[colonneWorkflowSendingsAutoApproval] = SendingsAutoApproval;
            destination[colonneWorkflowDemoEmail] = WorkflowDemoEmail;
        }

        /// <summary>
        /// Clone (deep copy) la tâche de traitement.
        /// </summary>
        /// <returns>Retourne un clone de cette tâche de traitement (deep copy).</returns>
        public override object Clone()
        {
            // Starts from the base clone and copies each configurable property onto it; a new
            // property has to be added here as well as in ChargerDefinition and SauverDefinition,
            // or clones and saved definitions lose it.
            ActionTEDD retour = (ActionTEDD)base.Clone();

            retour.WebServiceUrl = WebServiceUrl;
            retour.WebServiceAuthType = WebServiceAuthType;
            retour.WebServiceAuthLogin = WebServiceAuthLogin;
            retour.WebServiceAuthPassword = WebServiceAuthPassword;
            retour.WebServiceAuthToken = WebServiceAuthToken;
            retour.SenderFilterField = SenderFilterField;
            retour.SenderCode = SenderCode;
            retour.SendingType = SendingType;
            retour.SendingCaption = SendingCaption;
            retour.SendingPeriod = SendingPeriod;
            retour.RecipientIdentifier = RecipientIdentifier;
            retour.RecipientCaption = RecipientCaption;
            retour.RecipientFirstName = RecipientFirstName;
            retour.RecipientLastName = RecipientLastName;
            retour.RecipientCompanyName = RecipientCompanyName;
            retour.RecipientPhone = RecipientPhone;
            retour.RecipientEmail = RecipientEmail;
            retour.RecipientInfoEmails = RecipientInfoEmails;
            retour.LanguageName = LanguageName;
            retour.RecipientAddressLine1 = RecipientAddressLine1;
            retour.RecipientAddressLine2 = RecipientAddressLine2;
            retour.RecipientAddressLine3 = RecipientAddressLine3;
            retour.RecipientAddressLine4 = RecipientAddressLine4;
            retour.RecipientAddressLine5 = RecipientAddressLine5;
            retour.RecipientAddressLine6 = RecipientAddressLine6;
            retour.RecipientCountry = RecipientCountry;
            retour.DocumentPath = DocumentPath;
            retour.OptionalDocumentsPaths = OptionalDocumentsPaths;
            retour.AttachmentsPaths = AttachmentsPaths;
            retour.InvoiceNumber = InvoiceNumber;
            retour.InvoiceDate = InvoiceDate;
            retour.InvoiceTotalAmountTaxExcluded = InvoiceTotalAmountTaxExcluded;
            retour.InvoiceTotalAmountTaxIncluded = InvoiceTotalAmountTaxIncluded;
            retour.InvoiceNetPayableAmount = InvoiceNetPayableAmount;
            retour.ChorusRecipientSiret = ChorusRecipientSiret;
            retour.ChorusDepartmentCode = ChorusDepartmentCode;
            retour.ChorusLegalCommitmentNumber = ChorusLegalCommitmentNumber;
            retour.ChorusInvoiceReferenceNumber = ChorusInvoiceReferenceNumber;
            retour.ChorusContractType = ChorusContractType;
            retour.ChorusApproverSiret = ChorusApproverSiret;
            retour.ChorusApproverName = ChorusApproverName;
            retour.ChorusApproverCountryCode = ChorusApproverCountryCode;
            retour.ChorusFactorSiret = ChorusFactorSiret;
            retour.ChorusFactorName = ChorusFactorName;
            retour.ChorusFactorCountryCode = ChorusFactorCountryCode;
            retour.WorkflowApproverConnexionName = WorkflowApproverConnexionName;
            retour.WorkflowSignatoryConnexionName = WorkflowSignatoryConnexionName;
            retour.WorkflowSignatureServiceName = WorkflowSignatureServiceName;
            retour.WorkflowLifeSpan = WorkflowLifeSpan;
            retour.WorkflowCustomMessage = WorkflowCustomMessage;
            retour.SendingsAutoApproval = SendingsAutoApproval;
            retour.WorkflowDemoEmail = WorkflowDemoEmail;

            return retour;
        }

    }

}
