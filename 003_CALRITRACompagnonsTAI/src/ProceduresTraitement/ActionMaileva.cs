/*
 * Builds and sends one postal or digital mail request from the action's settings. Executer
 * resolves each setting through procedureTraitement.RemplacerVariables and builds a Campaign with
 * one Request holding a sender, a recipient, one option set and some notifications. It checks the
 * option combinations, then counts the pages of every listed PDF with the native dynapdf.dll and
 * fills folds up to a sheet cap. SendRequest uploads each fold over FTP: the documents, the XML
 * description and a control file, which is renamed from .tmp to .cou last. When NomBaseJournal is
 * set, RequestLocked and Log read and write a MAILEVA table; SauverDefinition, ChargerDefinition
 * and Clone carry the settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using CALRITRA.Compagnons.TAI.Localization;
using CALRITRA.Compagnons.TAI.MailevaPJS;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Action of nature NatureAction.Maileva. Nearly every string setting is a template: Executer
    /// resolves it through procedureTraitement.RemplacerVariables each time it reads it. So the
    /// values stored by SauverDefinition are unresolved text, and a value can differ from one run
    /// to the next.
    /// </summary>
    public class ActionMaileva : Action
    {
        #region Constantes
        /// <summary>
        /// Column names of the DataRow that SauverDefinition writes and ChargerDefinition reads.
        /// Each one must match a column of the stored definition table, and SauverDefinition and
        /// ChargerDefinition must use the same constant for a setting. Renaming a value breaks the
        /// loading of definitions that are already saved.
        /// </summary>
        private const string colonneNomServeurFTP = "nomServeurFTP";
        private const string colonneCodeClient = "codeClient";
        private const string colonneMotPasseClient = "motPasseClient";
        private const string colonneDocuments = "documents";
        private const string colonneReferenceDemande = "referenceDemande";
        private const string colonneTypeCompteRendu = "typeCompteRendu";
        private const string colonneDestinataireComptesRendus = "destinataireComptesRendus";
        private const string colonneDestinataireNPAI = "destinataireNPAI";
        private const string colonnePreuvesDepotLR = "preuvesDepotLR";
        private const string colonneDestinatairePreuvesDepotLR = "destinatairePreuvesDepotLR";
        private const string colonneReduireImpression = "reduireImpression";
        private const string colonneArchivage = "archivage";
        private const string colonneDureeConsultationArchives = "dureeConsultationArchives";
        private const string colonneDureeArchivageCD = "dureeArchivageCD";
        private const string colonneFormatEnveloppe = "formatEnveloppe";
        private const string colonneTypeEnveloppeC6 = "typeEnveloppeC6";
        private const string colonneAffranchissement = "affranchissement";
        private const string colonneImpressionLogo = "impressionLogo";
        private const string colonneReferenceLogo = "referenceLogo";
        private const string colonneImpressionAdresseExpediteur = "impressionAdresseExpediteur";
        private const string colonneImpressionRectoVerso = "impressionRectoVerso";
        private const string colonneImpressionCouleur = "impressionCouleur";
        private const string colonnePagePorteAdresseC6 = "pagePorteAdresseC6";
        private const string colonneTraitementNPAI = "traitementNPAI";
        private const string colonneImpressionReferenceDestinataire = "impressionReferenceDestinataire";
        private const string colonneExpediteurAdresse1 = "expediteurAdresse1";
        private const string colonneExpediteurAdresse2 = "expediteurAdresse2";
        private const string colonneExpediteurAdresse3 = "expediteurAdresse3";
        private const string colonneExpediteurAdresse4 = "expediteurAdresse4";
        private const string colonneExpediteurAdresse5 = "expediteurAdresse5";
        private const string colonneExpediteurAdresse6 = "expediteurAdresse6";
        private const string colonneExpediteurAdresse7 = "expediteurAdresse7";
        private const string colonneExpediteurCodePays = "expediteurCodePays";
        private const string colonneDestinataireAdresse1 = "destinataireAdresse1";
        private const string colonneDestinataireAdresse2 = "destinataireAdresse2";
        private const string colonneDestinataireAdresse3 = "destinataireAdresse3";
        private const string colonneDestinataireAdresse4 = "destinataireAdresse4";
        private const string colonneDestinataireAdresse5 = "destinataireAdresse5";
        private const string colonneDestinataireAdresse6 = "destinataireAdresse6";
        private const string colonneDestinataireAdresse7 = "destinataireAdresse7";
        private const string colonneDestinataireCodePays = "destinataireCodePays";
        private const string colonneReferenceDestinataire = "referenceDestinataire";
        /// <summary>
        /// Read back by ChargerDefinition with a direct bool cast, as is
        /// colonneControlerUniciteDemande, so this column must hold a non-null boolean.
        /// </summary>
        private const string colonneMultiPlis = "multiPlis";
        private const string colonneNomBaseJournal = "nomBaseJournal";
        private const string colonneGestionElectroniqueAR = "gestionElectroniqueAR";
        private const string colonneInsertionEnveloppeRetour = "insertionEnveloppeRetour";
        private const string colonneReferenceEnveloppeRetour = "referenceEnveloppeRetour";
        private const string colonneRestitutionEnvoi = "restitutionEnvoi";
        private const string colonneDateProduction = "dateProduction";
        private const string colonneNomOperation = "nomOperation";
        private const string colonneControlerUniciteDemande = "controlerUniciteDemande";
        /// <summary>
        /// Holds the numeric value of MediaType, written as a short by SauverDefinition and turned
        /// back into the enum by ChargerDefinition only when the column is not null.
        /// </summary>
        private const string colonneMedia = "media";
        private const string colonneTypeDepotDigiposte = "typeDepotDigiposte";
        private const string colonneTitreDepotDigiposte = "titreDepotDigiposte";
        private const string colonneDescriptionDepotDigiposte = "descriptionDepotDigiposte";
        private const string colonneDureeArchivageDigiposte = "dureeArchivageDigiposte";
        private const string colonneIdDestinataireDigiposte = "idDestinataireDigiposte";
        private const string colonnePrenomDestinataireDigiposte = "prenomDestinataireDigiposte";
        private const string colonneNomDestinataireDigiposte = "nomDestinataireDigiposte";
        /// <summary>
        /// Paired with the property AutoriserSupressionEnveloppeRetour, whose name differs from
        /// this column's name; both SauverDefinition and ChargerDefinition rely on this pairing.
        /// </summary>
        private const string colonneSuppressionEnveloppeRetour = "suppressionEnveloppeRetour";
        private const string colonneAjustementAffranchissement = "ajustementAffranchissement";
        private const string colonneAdresseFactureIdentifiant = "adresseFactureIdentifiant";
        private const string colonneAdresseFactureEmail = "adresseFactureEmail";
        private const string colonneAdresseFactureNumeroFacture = "adresseFactureNumeroFacture";
        private const string colonneAdresseFactureModeEnvoi = "adresseFactureModeEnvoi";
        private const string colonneAdresseFactureMontantHorsTaxe = "adresseFactureMontantHorsTaxe";
        private const string colonneAdresseFactureMontantTotal = "adresseFactureMontantTotal";
        private const string colonneAdresseFactureMontantNetAPayer = "adresseFactureMontantNetAPayer";
        private const string colonneAdresseFactureCodeServiceExecutant = "adresseFactureCodeServiceExecutant";
        private const string colonneAdresseFactureNumeroEngagementJuridique = "adresseFactureNumeroEngagementJuridique";
        private const string colonneAdresseFactureNumeroFactureReference = "adresseFactureNumeroFactureReference";
        private const string colonneAdresseFactureRaisonSocialeDestinataire = "adresseFactureRaisonSocialeDestinataire";
        private const string colonneAdresseFactureSiretDestinataire = "adresseFactureSiretDestinataire";
        private const string colonneAdresseFactureDateFacture = "adresseFactureDateFacture";
        private const string colonneAdresseFactureTypeFacture = "adresseFactureTypeFacture";
        private const string colonneAdresseFactureTypeMarche = "adresseFactureTypeMarche";
        private const string colonneAdresseFactureSiretValidateur = "adresseFactureSiretValidateur";
        private const string colonneAdresseFactureRaisonSocialeValidateur = "adresseFactureRaisonSocialeValidateur";
        private const string colonneAdresseFactureCodePaysValidateur = "adresseFactureCodePaysValidateur";
        private const string colonneAdresseFactureSiretAffactureur = "adresseFactureSiretAffactureur";
        private const string colonneAdresseFactureRaisonSocialeAffactureur = "adresseFactureRaisonSocialeAffactureur";
        private const string colonneAdresseFactureCodePaysAffactureur = "adresseFactureCodePaysAffactureur";
        private const string colonneOptionFactureIntituleEmailEmetteur = "optionFactureIntituleEmailEmetteur";
        private const string colonneOptionFactureEmailRetour = "optionFactureEmailRetour";
        private const string colonneOptionFacturePiedPageFactures = "optionFacturePiedPageFactures";
        private const string colonneOptionFactureObjetEmail = "optionFactureObjetEmail";
        private const string colonneOptionFactureNumeroTVA = "optionFactureNumeroTVA";
        private const string colonneOptionFactureSiretEmetteur = "optionFactureSiretEmetteur";
        private const string colonneOptionFactureRaisonSocialeEmetteur = "optionFactureRaisonSocialeEmetteur";
        private const string colonneOptionFactureCodePaysEmetteur = "optionFactureCodePaysEmetteur";
        private const string colonneOptionFactureTypePaiementEmetteur = "optionFactureTypePaiementEmetteur";
        #endregion

        #region Méthodes natives

        // DynaPDF GDI Library
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern IntPtr pdfNewPDF();
        /// <summary>
        /// Executer calls these native functions in a fixed order for each PDF: pdfNewPDF,
        /// pdfSetLicenseKey, pdfOpenImportFile, pdfGetInPageCount, pdfCloseImportFile, then
        /// pdfDeletePDF. The handle returned by pdfNewPDF is passed to each call and must end with
        /// pdfDeletePDF. This import marshals the key string as ANSI.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        static extern int pdfSetLicenseKey(IntPtr IPDF, string Value);
        /// <summary>
        /// The file name is marshalled as Unicode, so paths outside the ANSI code page reach the
        /// library intact. Executer passes 0 and an empty password, and it treats any nonzero
        /// return as an open failure.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        static extern int pdfOpenImportFile(IntPtr IPDF, string FileName, int PwdType, string Password);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfCloseImportFile(IntPtr IPDF);
        /// <summary>
        /// Page count of the file opened by pdfOpenImportFile. Executer treats any value below 1 as
        /// a read failure and throws.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfGetInPageCount(IntPtr IPDF);
        /// <summary>
        /// Releases the native instance. Executer treats a return of 0 as failure, both right after
        /// each file and in its finally block.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfDeletePDF(IntPtr IPDF);

        #endregion

        #region Attributs

        private struct Document
        {
            public string NomFichier;
            public long TailleFichier;
            public int Pages;
            public int Feuilles;
        }

        #endregion

        #region Propriétés publiques

        /// <summary>
        /// Chooses between the paper request and the digital variant. Papier is the default because
        /// it is the enum's zero value and an auto-property of enum type starts at zero.
        /// </summary>
        public MediaType Media { get; set; }
        public string NomServeurFTP { get; set; } = "";
        public string CodeClient { get; set; } = "";
        public string MotPasseClient { get; set; } = "";
        /// <summary>
        /// One path or wildcard pattern per line, split on _lineBreak with empty entries dropped.
        /// Every resolved entry must lead to an existing file ending in PDF, or Executer throws.
        /// </summary>
        public string Documents { get; set; } = "";
        public string NomOperation { get; set; } = "";
        /// <summary>
        /// Its resolved value becomes the campaign TrackId, the key that RequestLocked checks, and
        /// the request TrackId unless reports go by FTP (see closeFold).
        /// </summary>
        public string ReferenceDemande { get; set; } = "";
        /// <summary>
        /// Executer only looks at how the resolved value starts and ends. An ending of JT1, as in
        /// this default, gives a TXT report and anything else gives XML. A value starting with FTP
        /// and ending with JA1 sends the report by the FTP protocol instead of by e-mail.
        /// </summary>
        public string TypeCompteRendu { get; set; } = "MSG_JT1";
        public string DestinataireComptesRendus { get; set; } = "";
        public string DestinataireNPAI { get; set; } = "";
        public string DestinatairePreuvesDepotLR { get; set; } = "";
        /// <summary>
        /// Yes/no settings like this one are kept as strings so they can hold variables. After
        /// resolution, GetMailevaBooleanValue maps them to 1, 0 or -1, and -1 usually leaves the
        /// matching request option unset. For LRE postage this flag must not resolve to no.
        /// </summary>
        public string PreuvesDepotLR { get; set; } = "NON";
        /// <summary>
        /// Resolved to 1 or 0 and given as Shrink to every document; an unrecognized value gives 0.
        /// </summary>
        public string ReduireImpression { get; set; } = "OUI";
        public string Archivage { get; set; } = "NON";
        /// <summary>
        /// Copied as text into DigitalArchiving.Online only when Archivage resolves to yes.
        /// DureeArchivageCD goes to DigitalArchiving.Standard under the same condition. Both are
        /// then journaled as PeriodOnLine and PeriodCD.
        /// </summary>
        public short DureeConsultationArchives { get; set; }
        public short DureeArchivageCD { get; set; }
        /// <summary>
        /// AUTO leaves the envelope type unset. C6 lowers the per-fold sheet cap from 30 to 4,
        /// turns off the default flyleaf and lets TypeEnveloppeC6 apply on paper requests.
        /// Comparisons are case-sensitive, except in the flyleaf test passed to closeFold, which
        /// upper-cases the value first.
        /// </summary>
        public string FormatEnveloppe { get; set; } = "AUTO";
        public string TypeEnveloppeC6 { get; set; } = "AUTO";
        /// <summary>
        /// Must resolve to one of the postage classes listed in Executer, or the run stops. LRE and
        /// LRE_AR add checks and a proof-of-deposit notification. closeFold may switch
        /// LETTRE_GRAND_COMPTE to STANDARD and ECOPLI_GRAND_COMPTE to SLOW for a given fold.
        /// </summary>
        public string Affranchissement { get; set; } = "STANDARD";
        public string ImpressionLogo { get; set; } = "NON";
        public string ReferenceLogo { get; set; } = "";
        public string ImpressionAdresseExpediteur { get; set; } = "NON";
        public string ImpressionRectoVerso { get; set; } = "NON";
        public string ImpressionCouleur { get; set; } = "NON";
        public string PagePorteAdresseC6 { get; set; } = "NON";
        public string TraitementNPAI { get; set; } = "NON";
        public string ImpressionReferenceDestinataire { get; set; } = "NON";
        /// <summary>
        /// Name of an entry in Moteur.SourcesDonnees. Any non-blank value enables journaling
        /// through AllowLogging, and RequestLocked and Log throw if the name is not a known data
        /// source.
        /// </summary>
        public string NomBaseJournal { get; set; } = "";
        public string GestionElectroniqueAR { get; set; } = "NON";
        public string InsertionEnveloppeRetour { get; set; } = "NON";
        public string ReferenceEnveloppeRetour { get; set; } = "";
        public string RestitutionEnvoi { get; set; } = "NON";
        public string DateProduction { get; set; } = "";
        /// <summary>
        /// Each party has seven address fields. Fields 1 to 6 become address lines and field 7 is
        /// the country name. Field 1 may also hold a whole multi-line address, which
        /// DefineTargetAddress splits when fields 2 to 6 are empty.
        /// </summary>
        public string ExpediteurAdresse1 { get; set; } = "";
        public string ExpediteurAdresse2 { get; set; } = "";
        public string ExpediteurAdresse3 { get; set; } = "";
        public string ExpediteurAdresse4 { get; set; } = "";
        public string ExpediteurAdresse5 { get; set; } = "";
        public string ExpediteurAdresse6 { get; set; } = "";
        public string ExpediteurAdresse7 { get; set; } = "";
        public string ExpediteurCodePays { get; set; } = "";
        /// <summary>
        /// Resolved into the recipient's TrackId and journaled as RecipientID.
        /// </summary>
        public string ReferenceDestinataire { get; set; } = "";
        public string DestinataireAdresse1 { get; set; } = "";
        public string DestinataireAdresse2 { get; set; } = "";
        public string DestinataireAdresse3 { get; set; } = "";
        public string DestinataireAdresse4 { get; set; } = "";
        public string DestinataireAdresse5 { get; set; } = "";
        public string DestinataireAdresse6 { get; set; } = "";
        public string DestinataireAdresse7 { get; set; } = "";
        public string DestinataireCodePays { get; set; } = "";
        public string TitreDepotDigiposte { get; set; } = "";
        public string DescriptionDepotDigiposte { get; set; } = "";
        /// <summary>
        /// Written as text into the digital option's archiving duration. ChargerDefinition replaces
        /// this default of 12 only when its column is not null.
        /// </summary>
        public int DureeArchivageDigiposte { get; set; } = 12;
        public string TypeDepotDigiposte { get; set; } = "";
        /// <summary>
        /// Identifier, first and last name of the digital recipient, each truncated to 38
        /// characters. First and last name must not be blank when Media is Digiposte.
        /// </summary>
        public string IdDestinataireDigiposte { get; set; } = "";
        public string PrenomDestinataireDigiposte { get; set; } = "";
        public string NomDestinataireDigiposte { get; set; } = "";
        /// <summary>
        /// When true, a document that would overflow the current fold closes and uploads that fold,
        /// then starts a new one. When false the overflow throws ActionMaileva_FoldCapacityOverflow
        /// and nothing is sent.
        /// </summary>
        public bool MultiPlis { get; set; }
        /// <summary>
        /// With journaling on, a run whose resolved reference already has a row with LockedRequest
        /// = 1 is rejected. Log also writes 1 in that column for every new row while this flag is
        /// set.
        /// </summary>
        public bool ControlerUniciteDemande { get; set; }
        /// <summary>
        /// Used only when a return envelope is inserted and the value is recognized. It then sets
        /// RemoveInvalidReturnEnvelope on the paper option.
        /// </summary>
        public string AutoriserSupressionEnveloppeRetour { get; set; } = "NON";
        public string AjustementAffranchissement { get; set; } = "NON";
        public string AdresseFactureIdentifiant { get; set; } = "";
        public string AdresseFactureEmail { get; set; } = "";
        public string AdresseFactureNumeroFacture { get; set; } = "";
        /// <summary>
        /// A non-blank resolved value attaches an invoice address to the recipient and gives the
        /// paper request the INVOICE subtype. EMAIL and CHORUS, compared without case, each make
        /// further fields mandatory.
        /// </summary>
        public string AdresseFactureModeEnvoi { get; set; } = "";
        public string AdresseFactureMontantHorsTaxe { get; set; } = "";
        public string AdresseFactureMontantTotal { get; set; } = "";
        public string AdresseFactureMontantNetAPayer { get; set; } = "";
        public string AdresseFactureCodeServiceExecutant { get; set; } = "";
        public string AdresseFactureNumeroEngagementJuridique { get; set; } = "";
        public string AdresseFactureNumeroFactureReference { get; set; } = "";
        public string AdresseFactureRaisonSocialeDestinataire { get; set; } = "";
        public string AdresseFactureSiretDestinataire { get; set; } = "";
        public string AdresseFactureDateFacture { get; set; } = "";
        public string AdresseFactureTypeFacture { get; set; } = "";
        public string AdresseFactureTypeMarche { get; set; } = "";
        public string AdresseFactureSiretValidateur { get; set; } = "";
        public string AdresseFactureRaisonSocialeValidateur { get; set; } = "";
        public string AdresseFactureCodePaysValidateur { get; set; } = "";
        public string AdresseFactureSiretAffactureur { get; set; } = "";
        public string AdresseFactureRaisonSocialeAffactureur { get; set; } = "";
        public string AdresseFactureCodePaysAffactureur { get; set; } = "";
        /// <summary>
        /// Issuer settings for the invoice option, read only when the recipient has an invoice
        /// address. In CHORUS mode the TVA number, SIRET, company name and payment type are
        /// mandatory.
        /// </summary>
        public string OptionFactureIntituleEmailEmetteur { get; set; } = "";
        public string OptionFactureEmailRetour { get; set; } = "";
        public string OptionFacturePiedPageFactures { get; set; } = "";
        public string OptionFactureObjetEmail { get; set; } = "";
        public string OptionFactureNumeroTVA { get; set; } = "";
        public string OptionFactureSiretEmetteur { get; set; } = "";
        public string OptionFactureRaisonSocialeEmetteur { get; set; } = "";
        public string OptionFactureCodePaysEmetteur { get; set; } = "";
        public string OptionFactureTypePaiementEmetteur { get; set; } = "";

        /// <summary>
        /// Journaling and the uniqueness check both depend on this; a blank journal name turns off
        /// every database access in Executer.
        /// </summary>
        private bool AllowLogging => !string.IsNullOrWhiteSpace(NomBaseJournal);

        /// <summary>
        /// The numeric values are what SauverDefinition stores in the media column, so changing
        /// them would remap saved definitions.
        /// </summary>
        public enum MediaType : int
        {
            Papier = 0,
            Digiposte = 1
        }

        #endregion

        /// <summary>
        /// Every other setting starts from its property initializer, so a new action is a paper
        /// request with STANDARD postage and most options set to NON.
        /// </summary>
        public ActionMaileva()
        {
            Nature = NatureAction.Maileva;
        }

        // obsolete
        [Obsolete("Remplacée par la méthode GetMailevaBooleanValue retournant un int pour correspondre au format de Maileva.")]
        private string GetMailevaStringBooleanValue(string valeur)
        {
            switch (valeur.ToUpper())
                {
                    case "YES":
                        return "YES";
                    case "NO":
                        return "NO";
                    case "OUI":
                        return "YES";
                    case "NON":
                        return "NO";
                    case "O":
                        return "YES";
                    case "N":
                        return "NO";
                    default:
                        return "";
                }
        }

        // remplace GetMailevaStringBooleanValue
        // retourne -1 au lieu d'une string vide si la valeur n'est pas reconnue
        private int GetMailevaBooleanValue(string value)
        {
            // Upper-cases first, so 'oui', 'Oui' and 'OUI' all give 1, and 'n' gives 0. An empty
            // string or any other text gives -1, which callers read as "not given". The value must
            // not be null, since ToUpper is called on it.
            switch (value.ToUpper())
            {
                case "YES":
                    return 1;
                case "NO":
                    return 0;
                case "OUI":
                    return 1;
                case "NON":
                    return 0;
                case "O":
                    return 1;
                case "N":
                    return 0;
                default:
                    return -1;
            }
        }

        private bool? GetBooleanValue(string value)
        {
            switch (value)
            {
                case "OUI":
                case "YES":
                case "O":
                case "Y":
                    return true;
                case "NON":
                case "NO":
                case "N":
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the PaperAddress of the sender or the recipient. It resolves the seven fields and
        /// the country code, normalizes the postcode-and-city line and, when needed, splits a
        /// multi-line first field. It then derives the country name or code from the other one,
        /// validates the result and truncates the lines. For the recipient with an invoice sending
        /// mode it also attaches a validated InvoiceAddress. Any missing or invalid part throws
        /// ActionMailevaException.
        /// </summary>
        private PaperAddress DefineTargetAddress(string address1, string address2,
                            string address3, string address4, string address5, string address6, string address7,
                            string codePays, bool isRecipient, Regex regPCCity)
        {
            // Trim runs before Split, so leading or trailing line breaks do not create empty first
            // or last lines. Only the first line goes into adresse[0]; the other lines are used
            // below only when fields 2 to 6 are all blank.
            string[] adresseLignes = procedureTraitement.RemplacerVariables(address1).Trim().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            // Six slots map to AddressLine1 to AddressLine6. The seventh field is handled apart as
            // the country.
            string[] adresse = new string[6];            
            adresse[0] = adresseLignes.Length > 0 ? adresseLignes[0].Trim() : "";
            adresse[1] = procedureTraitement.RemplacerVariables(address2).Trim();
            adresse[2] = procedureTraitement.RemplacerVariables(address3).Trim();
            adresse[3] = procedureTraitement.RemplacerVariables(address4).Trim();
            adresse[4] = procedureTraitement.RemplacerVariables(address5).Trim();
            adresse[5] = procedureTraitement.RemplacerVariables(address6).Trim();

            // The postcode is normalized even when it comes from a separate sixth field. With the
            // pattern built in Executer, '75 001 Paris' gives pc '75 001' and city 'Paris', stored
            // as '75001 Paris'. A line without a match stays as typed.
            var zipTown = regPCCity.Match(adresse[5]);
            if (zipTown.Success)
            {
                adresse[5] = zipTown.Groups["pc"].Value.Replace(" ", "") + " " + zipTown.Groups["city"].Value;
            }

            // Country name and ISO code are resolved separately; either one can be derived from
            // the other below.
            string pays = procedureTraitement.RemplacerVariables(address7).Trim();
            string codeIsoPays = procedureTraitement.RemplacerVariables(codePays).Trim();

            // Si le pays et le code ne sont pas renseignés alors on considère que c'est FRANCE
            if (string.IsNullOrEmpty(pays))
            {
                // With neither name nor code, FRANCE is assumed. With only a code, the name is
                // looked up from it through AddressParserDoli.TryGetCountry.
                if (string.IsNullOrEmpty(codeIsoPays))
                    pays = "FRANCE";
                else
                    AddressParserDoli.TryGetCountry(codeIsoPays, out pays);
            }

            // Fallback for a whole address typed into the first field. It applies only when that
            // field has several lines and fields 2 to 6 are empty, so adresse[5] did not match the
            // postcode pattern above.
            if (adresseLignes.Length > 1 && adresse[1].Trim() == "" && adresse[2].Trim() == "" && adresse[3].Trim() == "" && adresse[4].Trim() == "" && adresse[5].Trim() == "")
            {
	            // on a qu'une ligne d'adresse
	            bool findZipCity = false;
	            // Scans from the last line upward, so the lowest postcode-and-city line wins.
	            // Example with lines [Name, Street, 75001 Paris, FRANCE]: i=2 matches, adresse[5]
	            // becomes '75001 Paris', pays becomes 'FRANCE', and j=1 copies 'Street' into
	            // adresse[1].
	            for (int i = adresseLignes.Length-1; i >=0; i--)
	            {
		            if (regPCCity.IsMatch(adresseLignes[i].Trim()))
		            {
                        Match zipTownLigne = regPCCity.Match(adresseLignes[i].Trim());
                        adresse[5] = zipTownLigne.Groups["pc"].Value.Replace(" ", "") + " " + zipTownLigne.Groups["city"].Value;

			            // les lignes avant sont des infos supplémentaires
			            // le premier est déjà dans la première ligne

			            // la ligne suivante est le pays
			            if (i < adresseLignes.Length-1)
			            {
                            pays = adresseLignes[i + 1].Trim();
                        }

			            // Lines between the name and the postcode line fill slots 1 to i-1 in
			            // order; the name is already in slot 0.
			            for (int j = 1; j < i; j++)
                        {
                            adresse[j] = adresseLignes[j].Trim();
                        }

			            findZipCity = true;
			            break;
		            }
	            }

                // Without any postcode line, the middle lines fill slots from 1 and the last line
                // is taken as the country. With fewer than seven lines adresse[5] stays empty, so
                // the check below throws.
                if(!findZipCity)
                {
		            for (int i = 1; i < (adresseLignes.Length-1); i++)
		            {
			            adresse[i] = adresseLignes[i].Trim();
		            }

			            pays = adresseLignes[adresseLignes.Length-1].Trim();
	            }
            }

            // A name line, a postcode-and-city line and a country are all required. The message
            // says whether the sender or the recipient failed.
            if (adresse[0].Trim() == "" || adresse[5].Trim() == "" || pays == "")
            {
                if(isRecipient)
                    throw new ActionMailevaException(Messages.ActionMaileva_UnknownRecipientAddress);
                else
                    throw new ActionMailevaException(Messages.ActionMaileva_UnknownSenderAddress);
            }

            // The ISO code is derived from the country name only when no code was given. A given
            // code is kept as is and not compared with the name.
            if (string.IsNullOrWhiteSpace(codeIsoPays))
                AddressParserDoli.TryGetCountryCode(pays, out codeIsoPays);

            if (string.IsNullOrEmpty(codeIsoPays))
                throw new ActionMailevaException(GetMessage_MissingRequiredData("Le code pays " + (isRecipient ? "du destinataire" : "de l'expéditeur")));

            // Whether given or derived, the code must be one AddressParserDoli knows. Otherwise
            // the message names the code and the party.
            if (!AddressParserDoli.ContainsCountryCode(codeIsoPays))
                throw new ActionMailevaException(GetMessage_InvalidCountryCode(codeIsoPays, isRecipient ? "Destinataire" : "Expéditeur"));

            var paperAddress = new PaperAddress();
            // Every line is cut to 38 characters through Helpers.SafeSubstring. The journal's
            // address columns use the same width.
            paperAddress.AddressLines.AddressLine1 = Helpers.SafeSubstring(adresse[0], 0, 38);
            paperAddress.AddressLines.AddressLine2 = Helpers.SafeSubstring(adresse[1], 0, 38);
            paperAddress.AddressLines.AddressLine3 = Helpers.SafeSubstring(adresse[2], 0, 38);
            paperAddress.AddressLines.AddressLine4 = Helpers.SafeSubstring(adresse[3], 0, 38);
            paperAddress.AddressLines.AddressLine5 = Helpers.SafeSubstring(adresse[4], 0, 38);
            paperAddress.AddressLines.AddressLine6 = Helpers.SafeSubstring(adresse[5], 0, 38);
            paperAddress.Country = pays;
            paperAddress.CountryCode = codeIsoPays;

            // On ne peut pas avoir d'adresse de facturation pour le destinataire si le mode d'envoi n'est pas renseigné
            string modeEnvoi = procedureTraitement.RemplacerVariables(AdresseFactureModeEnvoi);
            // Only the recipient gets an invoice address; the sender call skips the whole block
            // even when a sending mode is set.
            if (isRecipient && !string.IsNullOrWhiteSpace(modeEnvoi))
            {
                string codePaysValidateur = procedureTraitement.RemplacerVariables(AdresseFactureCodePaysValidateur).Trim();
                string codePaysAffactureur = procedureTraitement.RemplacerVariables(AdresseFactureCodePaysAffactureur).Trim();

                // Validator and factor country codes are optional, but when given they must be
                // known codes; otherwise this throws before any other invoice check.
                if (!string.IsNullOrEmpty(codePaysValidateur) && !AddressParserDoli.ContainsCountryCode(codePaysValidateur))
                    throw new ActionMailevaException(GetMessage_InvalidCountryCode(codePaysValidateur, "Validateur"));

                if (!string.IsNullOrEmpty(codePaysAffactureur) && !AddressParserDoli.ContainsCountryCode(codePaysAffactureur))
                    throw new ActionMailevaException(GetMessage_InvalidCountryCode(codePaysAffactureur, "Affactureur"));

                // vérification des champs requis
                string email = procedureTraitement.RemplacerVariables(AdresseFactureEmail).Trim();
                // Reference number and company names are cut to 255 characters and SIRETs to 14,
                // before the mandatory checks. So the checks see the truncated values.
                string referenceNumeroFacture = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureNumeroFactureReference).Trim(), 0, 255);
                string raisonSocialeDestinataire = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureRaisonSocialeDestinataire).Trim(), 0, 255);
                string siretDestinataire = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureSiretDestinataire).Trim(), 0, 14);
                string typeFacture = procedureTraitement.RemplacerVariables(AdresseFactureTypeFacture).Trim();
                string typeMarche = procedureTraitement.RemplacerVariables(AdresseFactureTypeMarche).Trim();
                string siretValidateur = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureSiretValidateur).Trim(), 0, 14);
                string raisonSocialeValidateur = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureRaisonSocialeValidateur).Trim(), 0, 255);
                // A comma is turned into a dot before parsing with the invariant culture, so
                // '1234,50' and '1234.50' both give 1234.50. The two flags record whether each
                // amount parsed; CHORUS mode requires both.
                bool isMontantHTDefined = decimal.TryParse(procedureTraitement.RemplacerVariables(AdresseFactureMontantHorsTaxe).Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal montantHT);
                bool isMontantTTCDefined = decimal.TryParse(procedureTraitement.RemplacerVariables(AdresseFactureMontantTotal).Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal montantTTC);

                // Email
                if (modeEnvoi.Equals("EMAIL", StringComparison.OrdinalIgnoreCase))
                {
                    // EMAIL mode needs only a non-empty e-mail address; every other invoice field
                    // stays optional.
                    if (string.IsNullOrEmpty(email))
                    {
                        throw new ActionMailevaException(GetMessage_MissingRequiredData("L'adresse email du destinataire de la facture"));
                    }
                }
                // Chorus Pro
                else if (modeEnvoi.Equals("CHORUS", StringComparison.OrdinalIgnoreCase))
                {
                    // CHORUS mode requires, in this order: a parsed HT amount, a parsed TTC
                    // amount, a reference number for CREDIT invoices, the recipient's company name
                    // and SIRET, and the invoice type. The first missing item decides the message.
                    if (!isMontantHTDefined)
                    {
                        throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le montant HT"));
                    }
                    if (!isMontantTTCDefined)
                    {
                        throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le montant TTC"));
                    }
                    // The reference invoice number is required only when the invoice type is
                    // CREDIT, compared without case. An empty type is caught by the later check
                    // instead.
                    if (string.IsNullOrEmpty(referenceNumeroFacture) && typeFacture.Equals("CREDIT", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ActionMailevaException(Messages.ActionMaileva_MissingChorusReferenceInvoiceNumber);
                    }
                    if (string.IsNullOrEmpty(raisonSocialeDestinataire))
                    {
                        throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("La raison sociale du destinataire"));
                    }
                    if (string.IsNullOrEmpty(siretDestinataire))
                    {
                        throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le SIRET du destinataire"));
                    }
                    if (string.IsNullOrEmpty(typeFacture))
                    {
                        throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le type de facture"));
                    }

                    // Subcontracting and co-contracting markets also need the validator's SIRET,
                    // company name and country code; other market types leave them optional.
                    if (typeMarche.Equals("SUBCONTRACTING", StringComparison.OrdinalIgnoreCase) || typeMarche.Equals("CO_CONTRACTING", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(siretValidateur))
                        {
                            throw new ActionMailevaException(GetMessage_MissingChorusContractRequiredData("Le SIRET du validateur"));
                        }
                        if (string.IsNullOrEmpty(raisonSocialeValidateur))
                        {
                            throw new ActionMailevaException(GetMessage_MissingChorusContractRequiredData("La raison sociale du validateur"));
                        }
                        if (string.IsNullOrEmpty(codePaysValidateur))
                        {
                            throw new ActionMailevaException(GetMessage_MissingChorusContractRequiredData("Le code pays du validateur"));
                        }
                    }
                }

                // The other fields are cut as well: 110 characters for the department code, 50 for
                // the legal commitment number, 14 for the factor SIRET and 255 for names and
                // numbers. The sending mode is kept as resolved, without Trim.
                paperAddress.InvoiceAddress = new InvoiceAddress
                {
                    Identifier = procedureTraitement.RemplacerVariables(AdresseFactureIdentifiant).Trim(),
                    Email = email,
                    InvoiceNumber = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureNumeroFacture).Trim(), 0, 255),
                    SendingMode = modeEnvoi,
                    RecipientDepartmentCode = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureCodeServiceExecutant).Trim(), 0, 110),
                    LegalCommitmentNumber = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureNumeroEngagementJuridique).Trim(), 0, 50),
                    ReferenceInvoiceNumber = referenceNumeroFacture,
                    RecipientCompanyName = raisonSocialeDestinataire,
                    RecipientSiret = siretDestinataire,
                    InvoiceType = typeFacture,
                    MarketType = typeMarche,
                    ApproverSiret = siretValidateur,
                    ApproverCompanyName = raisonSocialeValidateur,
                    ApproverCountryCode = codePaysValidateur,
                    FactorSiret = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureSiretAffactureur).Trim(), 0, 14),
                    FactorCompanyName = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(AdresseFactureRaisonSocialeAffactureur).Trim(), 0, 255),
                    FactorCountryCode = codePaysAffactureur,
                };

                // Each amount is set only when it parsed, so in EMAIL or other modes an unparsable
                // amount leaves the property unassigned instead of failing.
                if (isMontantHTDefined)
                {
                    paperAddress.InvoiceAddress.AmountWithoutTax = montantHT;
                }
                if (isMontantTTCDefined)
                {
                    paperAddress.InvoiceAddress.TotalAmount = montantTTC;
                }

                // Calcul du montant de taxe si les montants HT et TTC sont positifs
                if (montantHT > 0 && montantTTC > 0)
                {
                    // Tax is derived only when both amounts are positive: HT 100 and TTC 120 give
                    // a TaxAmount of 20. An amount that failed to parse is 0 after TryParse, so it
                    // skips this step.
                    paperAddress.InvoiceAddress.TaxAmount = montantTTC - montantHT;
                }

                // Montant net à payer
                if(decimal.TryParse(procedureTraitement.RemplacerVariables(AdresseFactureMontantNetAPayer).Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal montantNetAPayer))
                {
                    // The net payable amount is optional in every mode and parsed like the other
                    // amounts, comma or dot.
                    paperAddress.InvoiceAddress.NetPayableAmount = montantNetAPayer;
                }

                // Date facture
                if (DateTime.TryParse(procedureTraitement.RemplacerVariables(AdresseFactureDateFacture), out DateTime dateFacture))
                {
                    // The invoice date is parsed with the current culture's formats. A value that
                    // does not parse leaves InvoiceDate unassigned rather than raising an error.
                    paperAddress.InvoiceAddress.InvoiceDate = dateFacture;
                }
            }
            return paperAddress;
        }

        /// <summary>
        /// These four helpers fill a Messages resource format; target names the code's party
        /// (Destinataire, Expéditeur, Validateur, Affactureur, Émetteur) or the missing item.
        /// </summary>
        private string GetMessage_InvalidCountryCode(string countryCode, string target)
        {
            return string.Format(Messages.ActionMaileva_InvalidCountryCode, countryCode, target);
        }

        private string GetMessage_MissingChorusRequiredData(string target)
        {
            return string.Format(Messages.ActionMaileva_MissingChorusRequiredData, target);
        }

        private string GetMessage_MissingChorusContractRequiredData(string target)
        {
            return string.Format(Messages.ActionMaileva_MissingChorusContractRequiredData, target);
        }

        private string GetMessage_MissingRequiredData(string target)
        {
            return string.Format(Messages.ActionMaileva_MissingRequiredData, target);
        }

        /// <summary>
        /// Builds and sends the request. The order is: FTP account, lock check, campaign and both
        /// addresses, postage class, media options, notifications, fold and flyleaf settings,
        /// option compatibility checks, then the document loop. The loop may upload intermediate
        /// folds, and the last fold is closed and uploaded at the end. Any failure before an upload
        /// leaves nothing sent.
        /// </summary>
        public override void Executer(List<Page> document)
        {
            var campaign = new Campaign();
            Request rq = null;
            Sender sender = null;
            Recipient recipient = null;
            RequestOptionPaper optionPaper = null;
            RequestOptionDigital optionDigital = null;
            CALRITRA.Compagnons.TAI.MailevaPJS.Fold fold = null;
            // Counts the folds sent in one run. It is appended to requestId to give each upload
            // its own file names and journal ID, and, with FTP reports, each fold its own TrackId.
            int foldNumber = 1;
            string affranchissement = "";
            // Declared outside the try so the finally block can release a native instance that an
            // exception left open between pdfNewPDF and pdfDeletePDF.
            IntPtr dynaPdfInstance = IntPtr.Zero;

            // Stops before anything is built when NomServeurFTP is not a configured FTP account;
            // SendRequest repeats the same check.
            if (!Moteur.ServeursFTP.ContainsKey(NomServeurFTP))
            {
                throw new ActionMailevaException(Messages.ActionMaileva_UnknownFTPAccount);
            }

            // Thirty-two hex digits without dashes (format N). The first fold uploads as this id
            // followed by 1, the second by 2, and so on.
            string requestId = Guid.NewGuid().ToString("N");

            string reference = procedureTraitement.RemplacerVariables(ReferenceDemande);

            try
            {
                // The uniqueness check runs only with journaling on and ControlerUniciteDemande
                // set. Thanks to short-circuit evaluation, no database is opened otherwise.
                if (AllowLogging && ControlerUniciteDemande && RequestLocked(reference))
                {
                    throw new ActionMailevaException(string.Format(Messages.ActionMaileva_RequestAlreadySent, reference));
                }

                campaign.Name = procedureTraitement.RemplacerVariables(NomOperation);
                // The campaign name is cut to 15 characters, the width of the NameBatch column
                // where Log journals it.
                if (campaign.Name.Length > 15)
                {
                    campaign.Name = campaign.Name.Substring(0, 15);
                }
                campaign.TrackId = reference;
                campaign.User.Login = procedureTraitement.RemplacerVariables(CodeClient);
                campaign.User.Password = procedureTraitement.RemplacerVariables(MotPasseClient);

                rq = new Request();
                campaign.Requests.Add(rq);
                // Both Papier and Digiposte produce a request; only Papier is sent with media type
                // PAPER, which Log also tests to choose which recipient fields to journal.
                rq.MediaType = (Media == MediaType.Papier ? "PAPER" : "DIGITAL");

                // Récupération de la date à compiler via les variables
                if (DateTime.TryParseExact(procedureTraitement.RemplacerVariables(DateProduction), "dd/MM/yyyy HH:mm:ss",
                    CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal, out DateTime dtd))
                {
                    // Only a value in exactly dd/MM/yyyy HH:mm:ss is used. It is read as local
                    // time, converted to UTC and formatted again in the same pattern, so 10:00:00
                    // at UTC+1 becomes 09:00:00. Any other value leaves ProductionDate unchanged.
                    rq.ProductionDate += dtd.ToString("dd/MM/yyyy HH:mm:ss");
                }

                // Postcode means five or more digits or spaces, then one whitespace, then the
                // city; the pattern is not anchored. '75 001 Paris' gives pc '75 001' and city
                // 'Paris', which DefineTargetAddress rewrites as '75001 Paris'.
                Regex regPCCity = new Regex(@"(?<pc>[\d\s]{5,})\s(?<city>.*)");

                // One sender and one recipient, both with Id '1'. The fold below refers to them
                // through SenderId and RecipientId, and closeFold and Log read them at index 0.
                sender = new Sender();
                sender.Id = "1";
                rq.Senders.Add(sender);
                // The sender address is built and validated before the recipient's, so a bad
                // sender address is reported first.
                sender.PaperAddress = DefineTargetAddress(ExpediteurAdresse1, ExpediteurAdresse2, ExpediteurAdresse3, ExpediteurAdresse4, ExpediteurAdresse5, ExpediteurAdresse6, ExpediteurAdresse7, ExpediteurCodePays, false, regPCCity);

                recipient = new Recipient();
                recipient.Id = "1";
                recipient.TrackId = procedureTraitement.RemplacerVariables(ReferenceDestinataire);
                rq.RecipientsContainer.Recipients.Add(recipient);

                // Both media need a paper address for the recipient, and so do the invoice and
                // journaling steps. Digiposte adds a digital address whose first and last names
                // are mandatory.
                if (Media == MediaType.Papier || Media == MediaType.Digiposte)
                {
                    recipient.PaperAddress = DefineTargetAddress(DestinataireAdresse1, DestinataireAdresse2, DestinataireAdresse3, DestinataireAdresse4, DestinataireAdresse5, DestinataireAdresse6, DestinataireAdresse7, DestinataireCodePays, true, regPCCity);
                    if (Media == MediaType.Digiposte)
                    {
                        recipient.DigitalAddress = new DigitalAddress();
                        recipient.DigitalAddress.Identifier = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(IdDestinataireDigiposte), 0, 38);
                        recipient.DigitalAddress.FirstName = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(PrenomDestinataireDigiposte), 0, 38);
                        recipient.DigitalAddress.LastName = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(NomDestinataireDigiposte), 0, 38);
                        if (string.IsNullOrWhiteSpace(recipient.DigitalAddress.FirstName) || string.IsNullOrWhiteSpace(recipient.DigitalAddress.LastName))
                            throw new ActionMailevaException(Messages.ActionMaileva_UnknownDigiposteRecipient);
                    }
                }

                // Resolved once here and used for the fold options and closeFold. The LRE checks
                // further down resolve Affranchissement again.
                affranchissement = procedureTraitement.RemplacerVariables(Affranchissement);

                // Matching is exact and case-sensitive, so 'standard' in lower case is rejected.
                var allowedPostageClasses = new List<string>()
                {
                    "STANDARD",
                    "LETTRE_GRAND_COMPTE",
                    "SLOW",
                    "ECOPLI_GRAND_COMPTE",
                    "LRE",
                    "LRE_AR",
                    "LETTRE_VERTE",
                };

                if (!(allowedPostageClasses.Contains(affranchissement)))
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_InvalidPostageClass);
                }

                // The paper branch adds the only RequestOption of the request, with the FoldOption
                // values the journal and closeFold read back.
                if (Media == MediaType.Papier)
                {
                    optionPaper = new RequestOptionPaper();
                    rq.Options.Add(new RequestOption() { PaperOption = optionPaper });

                    // Return envelope insertion and its removal rule are paper-only settings and
                    // are not applied to the digital branch.
                    int insertionEnveloppeRetour = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(InsertionEnveloppeRetour));
                    int removeInvalidReturnEnvelope = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(AutoriserSupressionEnveloppeRetour));

                    // RemoveInvalidReturnEnvelope seulement valable si une enveloppe de retour est insérée
                    if (insertionEnveloppeRetour == 1 && removeInvalidReturnEnvelope != -1)
                    {
                        optionPaper.RemoveInvalidReturnEnvelope = removeInvalidReturnEnvelope;
                    }

                    // The stamp adjustment is written only when recognized, 1 or 0; otherwise the
                    // option keeps its default.
                    int adjustStamp = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(AjustementAffranchissement));

                    if (adjustStamp != -1)
                    {
                        optionPaper.StampAdjust = adjustStamp;
                    }

                    // AUTO leaves EnvelopeType unset, and Log then journals an empty
                    // FormatEnvelope.
                    if (procedureTraitement.RemplacerVariables(FormatEnveloppe) != "AUTO")
                    {
                        optionPaper.FoldOption.EnvelopeType = procedureTraitement.RemplacerVariables(FormatEnveloppe);
                    }

                    // The C6 window type applies only with an explicit C6 format on paper. The
                    // digital branch below sets it whenever it is not AUTO.
                    if (procedureTraitement.RemplacerVariables(FormatEnveloppe) == "C6" && procedureTraitement.RemplacerVariables(TypeEnveloppeC6) != "AUTO")
                    {
                        optionPaper.FoldOption.EnvelopeWindowType = procedureTraitement.RemplacerVariables(TypeEnveloppeC6);
                    }

                    optionPaper.FoldOption.PostageClass = affranchissement;

                    // Pattern for the options below: each yes/no setting is resolved and mapped,
                    // and only a recognized value (1 or 0) is written, so an unknown value keeps
                    // the FoldOption default.
                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionCouleur)) != -1)
                    {
                        optionPaper.FoldOption.FoldPrintColor = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionCouleur));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur)) != -1)
                    {
                        optionPaper.FoldOption.PrintSenderAddress = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionReferenceDestinataire)) != -1)
                    {
                        optionPaper.FoldOption.PrintRecipTrackId = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionReferenceDestinataire));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI)) != -1)
                    {
                        optionPaper.FoldOption.TreatUndeliveredMail = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(GestionElectroniqueAR)) != -1)
                    {
                        optionPaper.FoldOption.TreatAR = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(GestionElectroniqueAR));
                    }

                    // Archiving is added only on an explicit yes. Both durations are copied as
                    // text, and Log journals them in PeriodOnLine and PeriodCD.
                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(Archivage)) == 1)
                    {
                        optionPaper.FoldOption.DigitalArchiving = new DigitalArchiving();
                        optionPaper.FoldOption.DigitalArchiving.Online = DureeConsultationArchives.ToString();
                        optionPaper.FoldOption.DigitalArchiving.Standard = DureeArchivageCD.ToString();
                    }

                    // closeFold later overwrites UseFlyLeaf for each fold, so this value only
                    // matters through the forcing test before the document loop.
                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PagePorteAdresseC6)) != -1)
                    {
                        optionPaper.FoldOption.UseFlyLeaf = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PagePorteAdresseC6));
                    }

                    // The logo reference is sent when ImpressionLogo is recognized, yes or no, and
                    // a reference is given. Log journals PrintLogo as 1 whenever LogoRef is not
                    // empty.
                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionLogo)) != -1 && procedureTraitement.RemplacerVariables(ReferenceLogo) != "")
                    {
                        optionPaper.FoldOption.LogoRef = procedureTraitement.RemplacerVariables(ReferenceLogo);
                    }

                    // With a return envelope, an empty or blank reference becomes DEFAULT; any
                    // other value is sent as resolved, without Trim.
                    if (insertionEnveloppeRetour == 1)
                    {
                        if (procedureTraitement.RemplacerVariables(ReferenceEnveloppeRetour).Trim() == "")
                        {
                            optionPaper.FoldOption.ReturnEnvelopeRef = "DEFAULT";
                        }
                        else
                        {
                            optionPaper.FoldOption.ReturnEnvelopeRef = procedureTraitement.RemplacerVariables(ReferenceEnveloppeRetour);
                        }
                    }



                    // The duplex option object exists only when the setting is recognized. Log
                    // then journals Duplex as 0 when it is missing.
                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionRectoVerso)) != -1)
                    {
                        optionPaper.FoldOption.DocumentOption = new DocumentOptionPaper();
                        optionPaper.FoldOption.DocumentOption.PrintDuplex = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionRectoVerso));                        
                    }

                    // Runs only when DefineTargetAddress attached an invoice address, which needs
                    // a non-blank sending mode. The request then gets the INVOICE subtype and an
                    // InvoiceOptionPaper.
                    if (recipient.PaperAddress != null && recipient.PaperAddress.InvoiceAddress != null && !string.IsNullOrWhiteSpace(recipient.PaperAddress.InvoiceAddress.SendingMode))
                    {
                        // The issuer country is optional but must be a known code when given; it
                        // is used as resolved, without Trim.
                        string countryPayer = procedureTraitement.RemplacerVariables(OptionFactureCodePaysEmetteur);
                        if (!string.IsNullOrEmpty(countryPayer) && !AddressParserDoli.ContainsCountryCode(countryPayer))
                            throw new ActionMailevaException(GetMessage_InvalidCountryCode(countryPayer, "Émetteur"));

                        string numeroTVA = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFactureNumeroTVA).Trim(), 0, 13);
                        string siretEmetteur = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFactureSiretEmetteur).Trim(), 0, 14);
                        string raisonSocialeEmetteur = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFactureRaisonSocialeEmetteur).Trim(), 0, 255);
                        string typePaiementEmetteur = procedureTraitement.RemplacerVariables(OptionFactureTypePaiementEmetteur).Trim();

                        // CHORUS mode requires the issuer's TVA number, SIRET, company name and
                        // payment type. EMAIL mode leaves them all optional.
                        if (recipient.PaperAddress.InvoiceAddress.SendingMode.Equals("CHORUS", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(numeroTVA))
                            {
                                throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le numéro de TVA intra-communautaire de l'émetteur"));
                            }
                            if (string.IsNullOrEmpty(siretEmetteur))
                            {
                                throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le SIRET de l'émetteur"));
                            }
                            if (string.IsNullOrEmpty(raisonSocialeEmetteur))
                            {
                                throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("La raison sociale de l'émetteur"));
                            }
                            if (string.IsNullOrEmpty(typePaiementEmetteur))
                            {
                                throw new ActionMailevaException(GetMessage_MissingChorusRequiredData("Le type de paiement de l'émetteur"));
                            }
                        }

                        rq.MediaSubType = "INVOICE";

                        // UseAddressBook is always false here. The e-mail fields are cut to 50 and
                        // 80 characters, footer and subject to 255.
                        optionPaper.InvoiceOption = new InvoiceOptionPaper
                        {
                            UseAddressBook = false,
                            EmailFrom = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFactureIntituleEmailEmetteur).Trim(), 0, 50),
                            EmailReply = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFactureEmailRetour).Trim(), 0, 80),
                            EmailFooter = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFacturePiedPageFactures).Trim(), 0, 255),
                            MsgObject = Helpers.SafeSubstring(procedureTraitement.RemplacerVariables(OptionFactureObjetEmail).Trim(), 0, 255),
                            SenderTaxNumber = numeroTVA,
                            SenderSiret = siretEmetteur,
                            SenderCompanyName = raisonSocialeEmetteur,
                            SenderCountryCode = countryPayer,
                            SenderPaymentType = typePaiementEmetteur
                        };
                    }
                }

                // Mirrors most paper options on RequestOptionDigital and adds the deposit type,
                // title, description and archiving duration. Return envelope, stamp adjustment,
                // acknowledgement handling and the invoice option are not applied here.
                if (Media == MediaType.Digiposte)
                {
                    optionDigital = new RequestOptionDigital();
                    rq.Options.Add(new RequestOption() { DigitalOption = optionDigital });
                    // The duration is sent as the text of the integer, e.g. '12' for the default.
                    optionDigital.DigitalArchiving = DureeArchivageDigiposte.ToString();

                    string typeDepot = procedureTraitement.RemplacerVariables(TypeDepotDigiposte);
                    if (typeDepot != "")
                    {
                        // The deposit type is cut to 32 characters, the title to 50 and the
                        // description to 64, each only when not empty.
                        optionDigital.DepositType = Helpers.SafeSubstring(typeDepot, 0, 32);
                    }

                    if (procedureTraitement.RemplacerVariables(FormatEnveloppe) != "AUTO")
                    {
                        optionDigital.FoldOption.EnvelopeType = procedureTraitement.RemplacerVariables(FormatEnveloppe);
                    }

                    // Unlike the paper branch, the window type is set even when the format is not
                    // C6.
                    if (procedureTraitement.RemplacerVariables(TypeEnveloppeC6) != "AUTO")
                    {
                        optionDigital.FoldOption.EnvelopeWindowType = procedureTraitement.RemplacerVariables(TypeEnveloppeC6);
                    }

                    optionDigital.FoldOption.PostageClass = affranchissement;

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionCouleur)) != -1)
                    {
                        optionDigital.FoldOption.FoldPrintColor = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionCouleur));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur)) != -1)
                    {
                        optionDigital.FoldOption.PrintSenderAddress = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionReferenceDestinataire)) != -1)
                    {
                        optionDigital.FoldOption.PrintRecipTrackId = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionReferenceDestinataire));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI)) != -1)
                    {
                        optionDigital.FoldOption.TreatUndeliveredMail = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(Archivage)) == 1)
                    {
                        optionDigital.FoldOption.DigitalArchiving = new DigitalArchiving();
                        optionDigital.FoldOption.DigitalArchiving.Online = DureeConsultationArchives.ToString();
                        optionDigital.FoldOption.DigitalArchiving.Standard = DureeArchivageCD.ToString();
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PagePorteAdresseC6)) != -1)
                    {
                        optionDigital.FoldOption.UseFlyLeaf = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PagePorteAdresseC6));
                    }

                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionLogo)) != -1 && procedureTraitement.RemplacerVariables(ReferenceLogo) != "")
                    {
                        optionDigital.FoldOption.LogoRef = procedureTraitement.RemplacerVariables(ReferenceLogo);
                    }



                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionRectoVerso)) != -1)
                    {
                        optionDigital.FoldOption.DocumentOption = new DocumentOptionPaper();
                        optionDigital.FoldOption.DocumentOption.PrintDuplex = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionRectoVerso));
                    }

                    string titreDepot = procedureTraitement.RemplacerVariables(TitreDepotDigiposte);
                    if (titreDepot != "")
                    {
                        optionDigital.FoldOption.DepositTitle = Helpers.SafeSubstring(titreDepot, 0, 50);
                    }

                    string messageDepot = procedureTraitement.RemplacerVariables(DescriptionDepotDigiposte);
                    if (messageDepot != "")
                    {
                        optionDigital.FoldOption.DepositDescription = Helpers.SafeSubstring(messageDepot, 0, 64);
                    }
                }





                    // The first notification is the report. closeFold reads
                    // Notifications[0].Protocols[0] to choose the TrackId, so this one must stay
                    // first.
                    Notification notification = new Notification();
                rq.Notifications.Add(notification);
                notification.Protocols.Add(new Protocol());
                // The default MSG_JT1 ends with JT1 and gives TXT; the comparison is made on the
                // upper-cased value.
                if (procedureTraitement.RemplacerVariables(TypeCompteRendu).ToUpper().EndsWith("JT1"))
                {
                    notification.Format = "TXT";
                }
                else
                {
                    notification.Format = "XML";
                }
                // Only a type starting with FTP and ending with JA1 uses the FTP protocol. Every
                // other type sends the report by e-mail to DestinataireComptesRendus.
                if (procedureTraitement.RemplacerVariables(TypeCompteRendu).ToUpper().StartsWith("FTP") && procedureTraitement.RemplacerVariables(TypeCompteRendu).ToUpper().EndsWith("JA1"))
                {
                    notification.Protocols[0].Ftp = new FtpNotificationProtocol();
                }
                else
                {
                    notification.Protocols[0].Email = procedureTraitement.RemplacerVariables(DestinataireComptesRendus);
                }
                // A second notification of type PND goes out only when undelivered-mail handling
                // resolves to yes and an address is given.
                if ((GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI)) == 1) && (procedureTraitement.RemplacerVariables(DestinataireNPAI) != ""))
                {
                    notification = new Notification();
                    rq.Notifications.Add(notification);
                    notification.Protocols.Add(new Protocol());
                    notification.Type = "PND";
                    notification.Format = "TXT";
                    notification.Protocols[0].Email = procedureTraitement.RemplacerVariables(DestinataireNPAI);
                }

                // A proof-of-deposit notification of type LRE is added only for LRE or LRE_AR
                // postage with the flag set and an address given. The check below rejects LRE when
                // the flag resolves to no or the address is blank.
                if (
                    (procedureTraitement.RemplacerVariables(Affranchissement) == "LRE" || procedureTraitement.RemplacerVariables(Affranchissement) == "LRE_AR")
                    && (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PreuvesDepotLR)) == 1)
                    && (procedureTraitement.RemplacerVariables(DestinatairePreuvesDepotLR) != ""))
                {
                    notification = new Notification();
                    rq.Notifications.Add(notification);
                    notification.Protocols.Add(new Protocol());
                    notification.Type = "LRE";
                    notification.Format = "TXT";
                    notification.Protocols[0].Email = procedureTraitement.RemplacerVariables(DestinatairePreuvesDepotLR);
                }

                // A single fold ties sender '1' and recipient '1' to the listed documents.
                // MultiPlis reuses the same object and clears its list between uploads.
                fold = new CALRITRA.Compagnons.TAI.MailevaPJS.Fold();
                fold.Id = "1";
                fold.SenderId = "1";
                fold.RecipientId = "1";
                fold.Documents = new List<DocInFold>();
                rq.Folds.Add(fold);

                // Sheet cap per fold: 30, or 4 when the resolved format is exactly C6.
                int maxSheetCount = 30;

                if (procedureTraitement.RemplacerVariables(FormatEnveloppe) == "C6")
                {
                    maxSheetCount = 4;
                }

                // The flyleaf is on by default for the 30-sheet cap and off for C6.
                bool useFlyLeaf = (maxSheetCount == 30 ? true : false);

                bool forceFlyLeaf = false;

                // Any of these forces a flyleaf. PagePorteAdresseC6 counts unless it is recognized
                // as no, so an unrecognized value (-1) forces it too. Forcing also stops closeFold
                // from dropping the flyleaf for short AUTO folds.
                if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionReferenceDestinataire)) == 1
                    || GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur)) == 1
                    || GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionLogo)) == 1
                    || GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PagePorteAdresseC6)) != 0)
                {
                    useFlyLeaf = true;
                    forceFlyLeaf = true;
                }

                // These option checks run after notifications are built but before any PDF is
                // opened or anything is sent, so a rejected combination leaves nothing uploaded.
                if ((procedureTraitement.RemplacerVariables(Affranchissement) == "LRE" || procedureTraitement.RemplacerVariables(Affranchissement) == "LRE_AR")
                    && GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI)) == 1)
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_LREIncompatibleWithPND);
                }

                // LRE and LRE_AR are rejected when PreuvesDepotLR resolves to no or its recipient
                // address is blank.
                if (procedureTraitement.RemplacerVariables(Affranchissement) == "LRE" || procedureTraitement.RemplacerVariables(Affranchissement) == "LRE_AR")
                {
                    if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(PreuvesDepotLR)) == 0
                        || string.IsNullOrWhiteSpace(procedureTraitement.RemplacerVariables(DestinatairePreuvesDepotLR)))
                    {
                        throw new ActionMailevaException(Messages.ActionMaileva_LRENotificationNeeded);
                    }
                }

                if ((procedureTraitement.RemplacerVariables(Affranchissement) == "LRE" || procedureTraitement.RemplacerVariables(Affranchissement) == "LRE_AR") && procedureTraitement.RemplacerVariables(TypeEnveloppeC6) == "DBL")
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_LREIncompatibleWithC6DBL);
                }

                if ((procedureTraitement.RemplacerVariables(Affranchissement) == "LRE" || procedureTraitement.RemplacerVariables(Affranchissement) == "LRE_AR") && GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur)) == 1)
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_LREIncompatibleWithPrintSenderAddress);
                }

                // Undelivered-mail handling cannot be combined with the DBL C6 window type or with
                // printing the sender address; each case has its own message.
                if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI)) == 1 && procedureTraitement.RemplacerVariables(TypeEnveloppeC6) == "DBL")
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_PNDIncompatibleWithC6DBL);
                }

                if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(TraitementNPAI)) == 1 && GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionAdresseExpediteur)) == 1)
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_PNDIncompatibleWithPrintSenderAddress);
                }

                // sheetCount totals the current fold's sheets. documentIndex numbers its documents
                // from 1, and both are reset when MultiPlis starts a new fold.
                int sheetCount = 0;
                int documentIndex = 1;
                int shrink = 0;
                // Shrink is 1 or 0 when recognized and 0 otherwise, and the same value goes to
                // every document.
                if (GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ReduireImpression)) != -1)
                {
                    shrink = GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ReduireImpression));
                }
                
                // Each resolved line is either a wildcard pattern or a single path; empty lines
                // are skipped by the split.
                foreach (string ligne in procedureTraitement.RemplacerVariables(Documents).Split(new string[] { _lineBreak }, StringSplitOptions.RemoveEmptyEntries))
                {
                    List<string> noms = new List<string>();
                    // A line with * or ? is split into directory and file-name pattern for
                    // Directory.GetFiles. Any failure there, such as a missing directory, becomes
                    // an ActionMailevaException with the same message. A pattern that matches
                    // nothing adds no file.
                    if (ligne.Contains("*") || ligne.Contains("?"))
                    {
                        try
                        {
                            noms.AddRange(Directory.GetFiles(Path.GetDirectoryName(ligne), Path.GetFileName(ligne)));
                        }
                        catch (Exception e)
                        {
                            throw new ActionMailevaException(e.Message);
                        }
                    }
                    else
                    {
                        if (ligne != "")
                        {
                            // A plain name goes through Moteur.ValidateFileName before use.
                            noms.Add(Moteur.ValidateFileName(ligne));
                        }
                    }

                    foreach (string nom in noms)
                    {
                        // Only existing files whose names end in PDF, in any case, are accepted.
                        // Any other entry, including a missing file, stops the run with
                        // ActionMaileva_UnsupportedDocumentType.
                        if (File.Exists(nom) && nom.EndsWith("PDF", StringComparison.OrdinalIgnoreCase))
                        {
                            // Instancie la DLL
                            dynaPdfInstance = pdfNewPDF();

                            // A zero handle is reported with the out-of-memory message and nothing
                            // is opened.
                            if (dynaPdfInstance.Equals(IntPtr.Zero))
                            {
                                throw new ActionMailevaException(Messages.ActionMaileva_PDFLibraryOutOfMemory);
                            }

                            // Saisie de la clef de licence
                            pdfSetLicenseKey(dynaPdfInstance, Helpers.GetDynaPDF());

                            // Ouverture du fichier PDF
                            if (pdfOpenImportFile(dynaPdfInstance, nom, 0, "") != 0)
                            {
                                throw new ActionMailevaException(string.Format(Messages.ActionMaileva_OpeningPDFFileFailed, nom));
                            }

                            // Lecture du nombre de pages du fichier PDF ouvert
                            int nombrePages = pdfGetInPageCount(dynaPdfInstance);

                            // A file that opened but reports fewer than one page stops the run;
                            // the finally block then releases the instance.
                            if (nombrePages < 1)
                            {
                                throw new ActionMailevaException(string.Format(Messages.ActionMaileva_GettingPDFFilePageCountFailed, nom));
                            }

                            // Fermeture du fichier PDF
                            pdfCloseImportFile(dynaPdfInstance);

                            // Quitte la DLL
                            if (pdfDeletePDF(dynaPdfInstance) == 0)
                            {
                                throw new ActionMailevaException(Messages.ActionMaileva_ClosingPDFLibraryFailed);
                            }
                            // Supprime l'instance : déclaré comme supprimé pour contourner l'erreur "Quitter la DLL" suivante
                            dynaPdfInstance = IntPtr.Zero;

                            // Calcul du nombre de feuilles
                            int nombreFeuilles = ((GetMailevaBooleanValue(procedureTraitement.RemplacerVariables(ImpressionRectoVerso)) == 1) ? (nombrePages / 2 + nombrePages % 2) : nombrePages);

                            // With duplex, sheets are the pages halved and rounded up, so 7 pages
                            // give 3 + 1 = 4 sheets; otherwise one sheet per page. A single
                            // document above the cap can never fit, so it fails even with
                            // MultiPlis.
                            if (nombreFeuilles > maxSheetCount)
                            {
                                throw new ActionMailevaException(string.Format(Messages.ActionMaileva_DocumentFoldCapacityOverflow, nom, maxSheetCount.ToString()));
                            }

                            // Example: cap 30 with 25 sheets already in the fold, and a 10-sheet
                            // document would make 35. With MultiPlis the current fold is closed
                            // and uploaded first. The counters and both document lists are then
                            // cleared, so the new document opens the next fold.
                            if (sheetCount + nombreFeuilles > maxSheetCount)
                            {
                                if (MultiPlis)
                                {
                                    // The flyleaf is dropped only when the format is AUTO in any
                                    // case, the fold has at most 4 sheets and nothing forced it.
                                    // For example AUTO with 3 sheets and no forcing gives 0;
                                    // otherwise useFlyLeaf applies.
                                    closeFold(requestId, reference, rq, foldNumber, affranchissement, sheetCount, (procedureTraitement.RemplacerVariables(FormatEnveloppe).ToUpper() == "AUTO" && sheetCount <= 4 && !forceFlyLeaf ? false : useFlyLeaf));
                                    // The lambda captures foldNumber, but SendRequest calls it
                                    // before returning, so it journals under the current fold's
                                    // id. The row is written before the control file is renamed to
                                    // .cou.
                                    SendRequest(campaign, NomServeurFTP, requestId + foldNumber, () =>
                                    {
                                        if (AllowLogging)
                                        {
                                            Log(requestId + foldNumber, campaign);
                                        }
                                    });

                                    // The next upload's file names, journal id and, with FTP
                                    // reports, TrackId use the incremented number.
                                    foldNumber++;
                                    documentIndex = 1;
                                    sheetCount = 0;
                                    // Both lists must be cleared together: the request lists the
                                    // document data and the fold refers to it by id, so leftovers
                                    // would resend earlier files.
                                    rq.DocumentData.Documents.Clear();
                                    fold.Documents.Clear();
                                }
                                else
                                {
                                    throw new ActionMailevaException(Messages.ActionMaileva_FoldCapacityOverflow);
                                }
                            }

                            sheetCount += nombreFeuilles;

                            // Ids are three-digit, e.g. '001' then '002'. Size is measured
                            // locally, and Uri keeps the local path until SendRequest replaces it
                            // with the remote name.
                            rq.DocumentData.Documents.Add(new CALRITRA.Compagnons.TAI.MailevaPJS.Document() { Id = documentIndex.ToString("000"), PageCount = nombrePages, SheetCount = nombreFeuilles, Size = (new FileInfo(nom).Length), Shrink = shrink, Content = new DocumentContent() { Uri = nom } });

                            // For Digiposte, the first document of each fold gets one merge field
                            // on page 1 with fixed font and position values.
                            if (Media == MediaType.Digiposte && documentIndex == 1)
                            {
                                // Index 0 is the document just added, since documentIndex == 1
                                // means the list was empty before this iteration.
                                rq.DocumentData.Documents[0].MergeFields = new List<MergeField>();
                                rq.DocumentData.Documents[0].MergeFields.Add(new MergeField()
                                {
                                    FontBold = 1,
                                    FontColor = "#000000",
                                    FontItalic = 1,
                                    FontName = "Arial",
                                    FontSize = 12,
                                    FontUnderline = 0,
                                    Halign = "CENTER",
                                    Orientation = 0,
                                    PageNumber = 1,
                                    PosUnit = "CM",
                                    PosX = 12.34f,
                                    PosY = 7.9f
                                });
                                // The content is filled automatically with the value named
                                // DIGITAL_SECURITY_CODE rather than with text from the settings.
                                rq.DocumentData.Documents[0].MergeFields[0].Content.Automatic = "DIGITAL_SECURITY_CODE";
                            }

                            // The fold refers to the document by the same three-digit id given to
                            // its data entry.
                            fold.Documents.Add(new DocInFold() { DocumentId = documentIndex.ToString("000") });

                            documentIndex++;
                        }
                        else
                        {
                            throw new ActionMailevaException(Messages.ActionMaileva_UnsupportedDocumentType);
                        }
                    }
                }

                // Reached only when no file at all was added. With MultiPlis the last fold always
                // holds at least the document that overflowed the previous one.
                if (rq.DocumentData.Documents.Count == 0)
                {
                    throw new ActionMailevaException(Messages.ActionMaileva_NoDocumentFound);
                }

                // The last fold is closed with the same flyleaf rule as the intermediate ones and
                // uploaded under requestId followed by its fold number.
                closeFold(requestId, reference, rq, foldNumber, affranchissement, sheetCount, (procedureTraitement.RemplacerVariables(FormatEnveloppe).ToUpper() == "AUTO" && sheetCount <= 4 && !forceFlyLeaf ? false : useFlyLeaf));

                SendRequest(campaign, NomServeurFTP, requestId + foldNumber, () =>
                {
                    if (AllowLogging)
                    {
                        Log(requestId + foldNumber, campaign);
                    }
                });

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Releases an instance that an exception left open. After a normal pdfDeletePDF
                // the handle is already zero, so the same instance is not deleted twice.
                if (!dynaPdfInstance.Equals(IntPtr.Zero) && pdfDeletePDF(dynaPdfInstance) == 0)
                {
                    throw new ActionMailevaException("Suppression de l'instance PDF impossible.");
                }
            }
        }

        /// <summary>
        /// Sets the per-fold fields just before an upload: TrackId, postage class downgrades and
        /// the flyleaf flag. It reads Options[0], Notifications[0] and the first recipient, so
        /// Executer must have added them first.
        /// </summary>
        private void closeFold(string requestId, string requestReference, Request request, int foldNumber, string postageClass, int sheetCount, bool useFlyLeaf)
        {
            // En cas d'atelier FTP, on ajoute un indice au numéro de demande
            if (request.Notifications[0].Protocols[0].Ftp != null)
            {
                // With FTP reports each fold gets its own TrackId, e.g. the request id followed by
                // 2 for the second fold. Otherwise every fold carries the configured reference.
                request.TrackId = requestId + foldNumber;
            }
            else
            {
                // Sinon on fournit la référence renseignée
                request.TrackId = requestReference;
            }

            // The request holds exactly one option, either paper or digital, so one of rqop and
            // rqod is null.
            RequestOption rqo = request.Options[0] as RequestOption;
            RequestOptionPaper rqop = rqo.PaperOption;
            RequestOptionDigital rqod = rqo.DigitalOption;
            Recipient recipient = request.RecipientsContainer.Recipients[0];

            // Forcer le passage en standard (ou en lent pour l'Ecopli grand compte) lorsque le nombre de feuilles dépasse 4 ou lorsque le pays n'est pas la France

            if (rqop != null)
            {
                // Only paper requests are switched. LETTRE_GRAND_COMPTE becomes STANDARD and
                // ECOPLI_GRAND_COMPTE becomes SLOW when the fold has more than 4 sheets or the
                // recipient's code is not FR. The test uses postageClass, the value validated in
                // Executer.
                if (postageClass == "LETTRE_GRAND_COMPTE")
                {
                    // A 5-sheet fold to FR and a 1-sheet fold to BE both switch; a 4-sheet fold to
                    // FR keeps the class.
                    if (sheetCount > 4 || recipient.PaperAddress.CountryCode != "FR")
                    {
                        rqop.FoldOption.PostageClass = "STANDARD";
                    }
                }
                if (postageClass == "ECOPLI_GRAND_COMPTE")
                {
                    if (sheetCount > 4 || recipient.PaperAddress.CountryCode != "FR")
                    {
                        rqop.FoldOption.PostageClass = "SLOW";
                    }
                }
            }
            // Overwrites the UseFlyLeaf value set earlier from PagePorteAdresseC6 with the
            // per-fold decision made in Executer.
            if (rqop != null)
            {
                rqop.FoldOption.UseFlyLeaf = (useFlyLeaf ? 1 : 0);
            }
            if (rqod != null)
            {
                rqod.FoldOption.UseFlyLeaf = (useFlyLeaf ? 1 : 0);
            }
        }

        /// <summary>
        /// Looks up the FTPClient of a configured server and delegates. It throws
        /// ArgumentNullException for a null campaign or a blank server name, and
        /// ActionMailevaException for an unknown one.
        /// </summary>
        public static void SendRequest(Campaign campaign, string ftpServerName, string requestId, System.Action beforeFinalize)
        {
            if (campaign == null)
            {
                throw new ArgumentNullException("campaign");
            }

            if (string.IsNullOrWhiteSpace(ftpServerName))
            {
                throw new ArgumentNullException("ftpServerName");
            }

            FTPClient ftpClient = null;
            if (!Moteur.ServeursFTP.ContainsKey(ftpServerName))
            {
                throw new ActionMailevaException(Messages.ActionMaileva_UnknownFTPAccount);
            }
            ftpClient = Moteur.ServeursFTP[ftpServerName].FTPClient;

            SendRequest(campaign, ftpClient, requestId, beforeFinalize);
        }

        /// <summary>
        /// Uploads the first request of the campaign in order: each document as
        /// &lt;requestId&gt;.001, .002 and so on, then the XML description under the next number. A
        /// control text listing the client id, file count and sizes follows as
        /// &lt;requestId&gt;.tmp. beforeFinalize runs before the rename to .cou, and the client is
        /// closed even on failure.
        /// </summary>
        public static void SendRequest(Campaign campaign, FTPClient ftpClient, string requestId, System.Action beforeFinalize)
        {
            if (campaign == null)
            {
                throw new ArgumentNullException("campaign");
            }

            if (ftpClient == null)
            {
                throw new ArgumentNullException("ftpClient");
            }

            try
            {
                ftpClient.Open();

                // Envoyer les documents
                string pjs = "CLIENT_ID=" + campaign.User.Login + Environment.NewLine +
                            "NB_FILE=" + (campaign.Requests[0].DocumentData.Documents.Count + 1) + Environment.NewLine +
                            "GATEWAY=PAPER" + Environment.NewLine;

                int i = 1;
                foreach (CALRITRA.Compagnons.TAI.MailevaPJS.Document document in campaign.Requests[0].DocumentData.Documents)
                {
                    string uri = document.Content.Uri;
                    // A local file that disappeared since Executer measured it throws here; files
                    // uploaded before it stay on the server, but no control file is sent.
                    if (!File.Exists(uri))
                    {
                        throw new FileNotFoundException(uri);
                    }

                    // Uri is replaced with the remote name before ToXml, so the description refers
                    // to uploaded names rather than local paths. The size listed is the one
                    // measured in Executer.
                    document.Content.Uri = requestId + "." + i.ToString("000");
                    pjs += "FILE_SIZE_" + i + "=" + document.Size + Environment.NewLine;

                    // Envoi du document
                    ftpClient.SendFile(uri, document.Content.Uri);

                    i++;
                }
                try
                {
                    // Envoi du fichier de description du lot
                    using (MemoryStream stream = campaign.ToXml())
                    {
                        // The XML is built after every Uri was rewritten, and its length is
                        // measured on that stream.
                        pjs += "FILE_SIZE_" + i + "=" + stream.Length + Environment.NewLine;
                        ftpClient.SendStream(stream, requestId + "." + i.ToString("000"));
                        i++;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                // Sent last, under .tmp. It is renamed only after beforeFinalize returns, so an
                // exception in the callback leaves the upload under the .tmp name.
                using (MemoryStream stream = new MemoryStream(Encoding.GetEncoding(28591).GetBytes(pjs)))
                {
                    // Envoi du fichier de pilotage
                    ftpClient.SendStream(stream, requestId + ".tmp");

                    // A null callback is allowed and simply skipped.
                    if (beforeFinalize != null)
                    {
                        beforeFinalize();
                    }

                    // Validation du traitement en renommant le fichier temporaire en un fichier en attente de traitement
                    ftpClient.RenameFile(requestId + ".tmp", requestId + ".cou");
                }
            }
            finally
            {
                if (ftpClient != null)
                {
                    ftpClient.Close();
                }
            }
        }

        /// <summary>
        /// Writes every setting under its column constant after the base class writes its own. The
        /// password goes through Cryptage.Proteger, which ChargerDefinition reverses with
        /// Cryptage.Deproteger. Adding a property needs a line here, in ChargerDefinition and in
        /// Clone.
        /// </summary>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            // Format d gives the numeric text of the enum, e.g. '1' for Digiposte, parsed into a
            // short for the column.
            destination[colonneMedia] = short.Parse(Media.ToString("d"));
            destination[colonneNomServeurFTP] = NomServeurFTP;
            destination[colonneCodeClient] = CodeClient;
            destination[colonneMotPasseClient] = Cryptage.Proteger(MotPasseClient);
            destination[colonneDocuments] = Documents;
            destination[colonneNomOperation] = NomOperation;
            destination[colonneReferenceDemande] = ReferenceDemande;
            destination[colonneTypeCompteRendu] = TypeCompteRendu;
            destination[colonneDestinataireComptesRendus] = DestinataireComptesRendus;
            destination[colonneDestinataireNPAI] = DestinataireNPAI;
            destination[colonnePreuvesDepotLR] = PreuvesDepotLR;
            destination[colonneDestinatairePreuvesDepotLR] = DestinatairePreuvesDepotLR;
            destination[colonneReduireImpression] = ReduireImpression;
            destination[colonneArchivage] = Archivage;
            destination[colonneDureeConsultationArchives] = DureeConsultationArchives;
            destination[colonneDureeArchivageCD] = DureeArchivageCD;
            destination[colonneFormatEnveloppe] = FormatEnveloppe;
            destination[colonneTypeEnveloppeC6] = TypeEnveloppeC6;
            destination[colonneAffranchissement] = Affranchissement;
            destination[colonneImpressionLogo] = ImpressionLogo;
            destination[colonneReferenceLogo] = ReferenceLogo;
            destination[colonneImpressionAdresseExpediteur] = ImpressionAdresseExpediteur;
            destination[colonneImpressionRectoVerso] = ImpressionRectoVerso;
            destination[colonneImpressionCouleur] = ImpressionCouleur;
            destination[colonnePagePorteAdresseC6] = PagePorteAdresseC6;
            destination[colonneTraitementNPAI] = TraitementNPAI;
            destination[colonneImpressionReferenceDestinataire] = ImpressionReferenceDestinataire;
            destination[colonneExpediteurAdresse1] = ExpediteurAdresse1;
            destination[colonneExpediteurAdresse2] = ExpediteurAdresse2;
            destination[colonneExpediteurAdresse3] = ExpediteurAdresse3;
            destination[colonneExpediteurAdresse4] = ExpediteurAdresse4;
            destination[colonneExpediteurAdresse5] = ExpediteurAdresse5;
            destination[colonneExpediteurAdresse6] = ExpediteurAdresse6;
            destination[colonneExpediteurAdresse7] = ExpediteurAdresse7;
            destination[colonneExpediteurCodePays] = ExpediteurCodePays;
            destination[colonneDestinataireAdresse1] = DestinataireAdresse1;
            destination[colonneDestinataireAdresse2] = DestinataireAdresse2;
            destination[colonneDestinataireAdresse3] = DestinataireAdresse3;
            destination[colonneDestinataireAdresse4] = DestinataireAdresse4;
            destination[colonneDestinataireAdresse5] = DestinataireAdresse5;
            destination[colonneDestinataireAdresse6] = DestinataireAdresse6;
            destination[colonneDestinataireAdresse7] = DestinataireAdresse7;
            destination[colonneDestinataireCodePays] = DestinataireCodePays;
            destination[colonneReferenceDestinataire] = ReferenceDestinataire;
            destination[colonneMultiPlis] = MultiPlis;
            destination[colonneNomBaseJournal] = NomBaseJournal;
            destination[colonneGestionElectroniqueAR] = GestionElectroniqueAR;
            destination[colonneInsertionEnveloppeRetour] = InsertionEnveloppeRetour;
            destination[colonneReferenceEnveloppeRetour] = ReferenceEnveloppeRetour;
            destination[colonneControlerUniciteDemande] = ControlerUniciteDemande;
            destination[colonneRestitutionEnvoi] = RestitutionEnvoi;
            destination[colonneDateProduction] = DateProduction;
            destination[colonneTypeDepotDigiposte] = TypeDepotDigiposte;
            destination[colonneTitreDepotDigiposte] = TitreDepotDigiposte;
            destination[colonneDescriptionDepotDigiposte] = DescriptionDepotDigiposte;
            destination[colonneDureeArchivageDigiposte] = DureeArchivageDigiposte;
            destination[colonneIdDestinataireDigiposte] = IdDestinataireDigiposte;
            destination[colonnePrenomDestinataireDigiposte] = PrenomDestinataireDigiposte;
            destination[colonneNomDestinataireDigiposte] = NomDestinataireDigiposte;
            destination[colonneAjustementAffranchissement] = AjustementAffranchissement;
            destination[colonneSuppressionEnveloppeRetour] = AutoriserSupressionEnveloppeRetour;
            destination[colonneAdresseFactureIdentifiant] = AdresseFactureIdentifiant;
            destination[colonneAdresseFactureEmail] = AdresseFactureEmail;
            destination[colonneAdresseFactureNumeroFacture] = AdresseFactureNumeroFacture;
            destination[colonneAdresseFactureModeEnvoi] = AdresseFactureModeEnvoi;
            destination[colonneAdresseFactureMontantHorsTaxe] = AdresseFactureMontantHorsTaxe;
            destination[colonneAdresseFactureMontantTotal] = AdresseFactureMontantTotal;
            destination[colonneAdresseFactureMontantNetAPayer] = AdresseFactureMontantNetAPayer;
            destination[colonneAdresseFactureCodeServiceExecutant] = AdresseFactureCodeServiceExecutant;
            destination[colonneAdresseFactureNumeroEngagementJuridique] = AdresseFactureNumeroEngagementJuridique;
            destination[colonneAdresseFactureNumeroFactureReference] = AdresseFactureNumeroFactureReference;
            destination[colonneAdresseFactureRaisonSocialeDestinataire] = AdresseFactureRaisonSocialeDestinataire;
            destination[colonneAdresseFactureSiretDestinataire] = AdresseFactureSiretDestinataire;
            destination[colonneAdresseFactureDateFacture] = AdresseFactureDateFacture;
            destination[colonneAdresseFactureTypeFacture] = AdresseFactureTypeFacture;
            destination[colonneAdresseFactureTypeMarche] = AdresseFactureTypeMarche;
            destination[colonneAdresseFactureSiretValidateur] = AdresseFactureSiretValidateur;
            destination[colonneAdresseFactureRaisonSocialeValidateur] = AdresseFactureRaisonSocialeValidateur;
            destination[colonneAdresseFactureCodePaysValidateur] = AdresseFactureCodePaysValidateur;
            destination[colonneAdresseFactureSiretAffactureur] = AdresseFactureSiretAffactureur;
            destination[colonneAdresseFactureRaisonSocialeAffactureur] = AdresseFactureRaisonSocialeAffactureur;
            destination[colonneAdresseFactureCodePaysAffactureur] = AdresseFactureCodePaysAffactureur;
            destination[colonneOptionFactureIntituleEmailEmetteur] = OptionFactureIntituleEmailEmetteur;
            destination[colonneOptionFactureEmailRetour] = OptionFactureEmailRetour;
            destination[colonneOptionFacturePiedPageFactures] = OptionFacturePiedPageFactures;
            destination[colonneOptionFactureObjetEmail] = OptionFactureObjetEmail;
            destination[colonneOptionFactureNumeroTVA] = OptionFactureNumeroTVA;
            destination[colonneOptionFactureSiretEmetteur] = OptionFactureSiretEmetteur;
            destination[colonneOptionFactureRaisonSocialeEmetteur] = OptionFactureRaisonSocialeEmetteur;
            destination[colonneOptionFactureCodePaysEmetteur] = OptionFactureCodePaysEmetteur;
            destination[colonneOptionFactureTypePaiementEmetteur] = OptionFactureTypePaiementEmetteur;
        }

        /// <summary>
        /// Reverse of SauverDefinition. string.Concat turns DBNull into an empty string, so a null
        /// text column gives '' rather than the property initializer. The columns passed to
        /// GetValueOrDefault are given NON as their default instead. The direct casts require
        /// non-null values of the exact type.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            // A null media column keeps the current Media, which is Papier on a new action.
            if (!source.IsNull(colonneMedia))
            {
                Media = (MediaType)Enum.ToObject(typeof(MediaType), source[colonneMedia]);
            }

            NomServeurFTP = string.Concat(source[colonneNomServeurFTP]);
            CodeClient = string.Concat(source[colonneCodeClient]);
            MotPasseClient = Cryptage.Deproteger(string.Concat(source[colonneMotPasseClient]));
            Documents = string.Concat(source[colonneDocuments]);
            NomOperation = string.Concat(source[colonneNomOperation]);
            ReferenceDemande = string.Concat(source[colonneReferenceDemande]);
            TypeCompteRendu = string.Concat(source[colonneTypeCompteRendu]);
            DestinataireComptesRendus = string.Concat(source[colonneDestinataireComptesRendus]);
            DestinataireNPAI = string.Concat(source[colonneDestinataireNPAI]);
            PreuvesDepotLR = GetValueOrDefault(string.Concat(source[colonnePreuvesDepotLR]), "NON");
            DestinatairePreuvesDepotLR = string.Concat(source[colonneDestinatairePreuvesDepotLR]);
            ReduireImpression = string.Concat(source[colonneReduireImpression]);
            Archivage = string.Concat(source[colonneArchivage]);
            // The durations are cast directly to short, so these columns must hold non-null
            // smallint-compatible values.
            DureeConsultationArchives = (short)source[colonneDureeConsultationArchives];
            DureeArchivageCD = (short)source[colonneDureeArchivageCD];
            FormatEnveloppe = string.Concat(source[colonneFormatEnveloppe]);
            TypeEnveloppeC6 = string.Concat(source[colonneTypeEnveloppeC6]);
            Affranchissement = string.Concat(source[colonneAffranchissement]);
            ImpressionLogo = string.Concat(source[colonneImpressionLogo]);
            ReferenceLogo = string.Concat(source[colonneReferenceLogo]);
            ImpressionAdresseExpediteur = string.Concat(source[colonneImpressionAdresseExpediteur]);
            ImpressionRectoVerso = string.Concat(source[colonneImpressionRectoVerso]);
            ImpressionCouleur = string.Concat(source[colonneImpressionCouleur]);
            PagePorteAdresseC6 = string.Concat(source[colonnePagePorteAdresseC6]);
            TraitementNPAI = string.Concat(source[colonneTraitementNPAI]);
            ImpressionReferenceDestinataire = string.Concat(source[colonneImpressionReferenceDestinataire]);
            ExpediteurAdresse1 = string.Concat(source[colonneExpediteurAdresse1]);
            ExpediteurAdresse2 = string.Concat(source[colonneExpediteurAdresse2]);
            ExpediteurAdresse3 = string.Concat(source[colonneExpediteurAdresse3]);
            ExpediteurAdresse4 = string.Concat(source[colonneExpediteurAdresse4]);
            ExpediteurAdresse5 = string.Concat(source[colonneExpediteurAdresse5]);
            ExpediteurAdresse6 = string.Concat(source[colonneExpediteurAdresse6]);
            ExpediteurAdresse7 = string.Concat(source[colonneExpediteurAdresse7]);
            ExpediteurCodePays = string.Concat(source[colonneExpediteurCodePays]);
            DestinataireAdresse1 = string.Concat(source[colonneDestinataireAdresse1]);
            DestinataireAdresse2 = string.Concat(source[colonneDestinataireAdresse2]);
            DestinataireAdresse3 = string.Concat(source[colonneDestinataireAdresse3]);
            DestinataireAdresse4 = string.Concat(source[colonneDestinataireAdresse4]);
            DestinataireAdresse5 = string.Concat(source[colonneDestinataireAdresse5]);
            DestinataireAdresse6 = string.Concat(source[colonneDestinataireAdresse6]);
            DestinataireAdresse7 = string.Concat(source[colonneDestinataireAdresse7]);
            DestinataireCodePays = string.Concat(source[colonneDestinataireCodePays]);
            ReferenceDestinataire = string.Concat(source[colonneReferenceDestinataire]);
            MultiPlis = (bool)source[colonneMultiPlis];
            NomBaseJournal = string.Concat(source[colonneNomBaseJournal]);
            GestionElectroniqueAR = GetValueOrDefault(string.Concat(source[colonneGestionElectroniqueAR]), "NON");
            InsertionEnveloppeRetour = GetValueOrDefault(string.Concat(source[colonneInsertionEnveloppeRetour]), "NON");
            ReferenceEnveloppeRetour = string.Concat(source[colonneReferenceEnveloppeRetour]);
            ControlerUniciteDemande = (bool)source[colonneControlerUniciteDemande];
            RestitutionEnvoi = GetValueOrDefault(string.Concat(source[colonneRestitutionEnvoi]), "NON");
            DateProduction = string.Concat(source[colonneDateProduction]);
            TypeDepotDigiposte = string.Concat(source[colonneTypeDepotDigiposte]);
            TitreDepotDigiposte = string.Concat(source[colonneTitreDepotDigiposte]);
            DescriptionDepotDigiposte = string.Concat(source[colonneDescriptionDepotDigiposte]);

            // A null duration keeps the current value, 12 on a new action. The short read from the
            // column is widened to the int property.
            if (!source.IsNull(colonneDureeArchivageDigiposte))
            {
                DureeArchivageDigiposte = (short)source[colonneDureeArchivageDigiposte];
            }

            IdDestinataireDigiposte = string.Concat(source[colonneIdDestinataireDigiposte]);
            PrenomDestinataireDigiposte = string.Concat(source[colonnePrenomDestinataireDigiposte]);
            NomDestinataireDigiposte = string.Concat(source[colonneNomDestinataireDigiposte]);
            AutoriserSupressionEnveloppeRetour = GetValueOrDefault(string.Concat(source[colonneSuppressionEnveloppeRetour]), "NON");
            AjustementAffranchissement = GetValueOrDefault(string.Concat(source[colonneAjustementAffranchissement]), "NON");

            AdresseFactureIdentifiant = string.Concat(source[colonneAdresseFactureIdentifiant]);
            AdresseFactureEmail = string.Concat(source[colonneAdresseFactureEmail]);
            AdresseFactureNumeroFacture = string.Concat(source[colonneAdresseFactureNumeroFacture]);
            AdresseFactureModeEnvoi = string.Concat(source[colonneAdresseFactureModeEnvoi]);
            AdresseFactureMontantHorsTaxe = string.Concat(source[colonneAdresseFactureMontantHorsTaxe]);
            AdresseFactureMontantTotal = string.Concat(source[colonneAdresseFactureMontantTotal]);
            AdresseFactureMontantNetAPayer = string.Concat(source[colonneAdresseFactureMontantNetAPayer]);
            AdresseFactureCodeServiceExecutant = string.Concat(source[colonneAdresseFactureCodeServiceExecutant]);
            AdresseFactureNumeroEngagementJuridique = string.Concat(source[colonneAdresseFactureNumeroEngagementJuridique]);
            AdresseFactureNumeroFactureReference = string.Concat(source[colonneAdresseFactureNumeroFactureReference]);
            AdresseFactureRaisonSocialeDestinataire = string.Concat(source[colonneAdresseFactureRaisonSocialeDestinataire]);
            AdresseFactureSiretDestinataire = string.Concat(source[colonneAdresseFactureSiretDestinataire]);
            AdresseFactureDateFacture = string.Concat(source[colonneAdresseFactureDateFacture]);
            AdresseFactureTypeFacture = string.Concat(source[colonneAdresseFactureTypeFacture]);
            AdresseFactureTypeMarche = string.Concat(source[colonneAdresseFactureTypeMarche]);
            AdresseFactureSiretValidateur = string.Concat(source[colonneAdresseFactureSiretValidateur]);
            AdresseFactureRaisonSocialeValidateur = string.Concat(source[colonneAdresseFactureRaisonSocialeValidateur]);
            AdresseFactureCodePaysValidateur = string.Concat(source[colonneAdresseFactureCodePaysValidateur]);
            AdresseFactureSiretAffactureur = string.Concat(source[colonneAdresseFactureSiretAffactureur]);
            AdresseFactureRaisonSocialeAffactureur = string.Concat(source[colonneAdresseFactureRaisonSocialeAffactureur]);
            AdresseFactureCodePaysAffactureur = string.Concat(source[colonneAdresseFactureCodePaysAffactureur]);
            OptionFactureIntituleEmailEmetteur = string.Concat(source[colonneOptionFactureIntituleEmailEmetteur]);
            OptionFactureEmailRetour = string.Concat(source[colonneOptionFactureEmailRetour]);
            OptionFacturePiedPageFactures = string.Concat(source[colonneOptionFacturePiedPageFactures]);
            OptionFactureObjetEmail = string.Concat(source[colonneOptionFactureObjetEmail]);
            OptionFactureNumeroTVA = string.Concat(source[colonneOptionFactureNumeroTVA]);
            OptionFactureSiretEmetteur = string.Concat(source[colonneOptionFactureSiretEmetteur]);
            OptionFactureRaisonSocialeEmetteur = string.Concat(source[colonneOptionFactureRaisonSocialeEmetteur]);
            OptionFactureCodePaysEmetteur = string.Concat(source[colonneOptionFactureCodePaysEmetteur]);
            OptionFactureTypePaiementEmetteur = string.Concat(source[colonneOptionFactureTypePaiementEmetteur]);

        }

        /// <summary>
        /// Copies every setting onto the object returned by base.Clone. A property missing from
        /// this list would keep its initializer value in the clone.
        /// </summary>
        public override object Clone()
        {
            ActionMaileva action = (ActionMaileva)base.Clone();
            action.Media = Media;
            action.NomServeurFTP = NomServeurFTP;
            action.CodeClient = CodeClient;
            action.MotPasseClient = MotPasseClient;
            action.Documents = Documents;
            action.NomOperation = NomOperation;
            action.ReferenceDemande = ReferenceDemande;
            action.TypeCompteRendu = TypeCompteRendu;
            action.DestinataireComptesRendus = DestinataireComptesRendus;
            action.DestinataireNPAI = DestinataireNPAI;
            action.PreuvesDepotLR = PreuvesDepotLR;
            action.DestinatairePreuvesDepotLR = DestinatairePreuvesDepotLR;
            action.ReduireImpression = ReduireImpression;
            action.Archivage = Archivage;
            action.DureeConsultationArchives = DureeConsultationArchives;
            action.DureeArchivageCD = DureeArchivageCD;
            action.FormatEnveloppe = FormatEnveloppe;
            action.TypeEnveloppeC6 = TypeEnveloppeC6;
            action.Affranchissement = Affranchissement;
            action.ImpressionLogo = ImpressionLogo;
            action.ReferenceLogo = ReferenceLogo;
            action.ImpressionAdresseExpediteur = ImpressionAdresseExpediteur;
            action.ImpressionRectoVerso = ImpressionRectoVerso;
            action.ImpressionCouleur = ImpressionCouleur;
            action.PagePorteAdresseC6 = PagePorteAdresseC6;
            action.TraitementNPAI = TraitementNPAI;
            action.ImpressionReferenceDestinataire = ImpressionReferenceDestinataire;
            action.ExpediteurAdresse1 = ExpediteurAdresse1;
            action.ExpediteurAdresse2 = ExpediteurAdresse2;
            action.ExpediteurAdresse3 = ExpediteurAdresse3;
            action.ExpediteurAdresse4 = ExpediteurAdresse4;
            action.ExpediteurAdresse5 = ExpediteurAdresse5;
            action.ExpediteurAdresse6 = ExpediteurAdresse6;
            action.ExpediteurAdresse7 = ExpediteurAdresse7;
            action.ExpediteurCodePays = ExpediteurCodePays;
            action.DestinataireAdresse1 = DestinataireAdresse1;
            action.DestinataireAdresse2 = DestinataireAdresse2;
            action.DestinataireAdresse3 = DestinataireAdresse3;
            action.DestinataireAdresse4 = DestinataireAdresse4;
            action.DestinataireAdresse5 = DestinataireAdresse5;
            action.DestinataireAdresse6 = DestinataireAdresse6;
            action.DestinataireAdresse7 = DestinataireAdresse7;
            action.DestinataireCodePays = DestinataireCodePays;
            action.ReferenceDestinataire = ReferenceDestinataire;
            action.MultiPlis = MultiPlis;
            action.NomBaseJournal = NomBaseJournal;
            action.ControlerUniciteDemande = ControlerUniciteDemande;
            action.GestionElectroniqueAR = GestionElectroniqueAR;
            action.InsertionEnveloppeRetour = InsertionEnveloppeRetour;
            action.AutoriserSupressionEnveloppeRetour = AutoriserSupressionEnveloppeRetour;
            action.ReferenceEnveloppeRetour = ReferenceEnveloppeRetour;
            action.RestitutionEnvoi = RestitutionEnvoi;
            action.DateProduction = DateProduction;
            action.TypeDepotDigiposte = TypeDepotDigiposte;
            action.TitreDepotDigiposte = TitreDepotDigiposte;
            action.DescriptionDepotDigiposte = DescriptionDepotDigiposte;
            action.DureeArchivageDigiposte = DureeArchivageDigiposte;
            action.IdDestinataireDigiposte = IdDestinataireDigiposte;
            action.PrenomDestinataireDigiposte = PrenomDestinataireDigiposte;
            action.NomDestinataireDigiposte = NomDestinataireDigiposte;
            action.AjustementAffranchissement = AjustementAffranchissement;
            action.AdresseFactureIdentifiant = AdresseFactureIdentifiant;
            action.AdresseFactureEmail = AdresseFactureEmail;
            action.AdresseFactureNumeroFacture = AdresseFactureNumeroFacture;
            action.AdresseFactureModeEnvoi = AdresseFactureModeEnvoi;
            action.AdresseFactureMontantHorsTaxe = AdresseFactureMontantHorsTaxe;
            action.AdresseFactureMontantTotal = AdresseFactureMontantTotal;
            action.AdresseFactureMontantNetAPayer = AdresseFactureMontantNetAPayer;
            action.AdresseFactureCodeServiceExecutant = AdresseFactureCodeServiceExecutant;
            action.AdresseFactureNumeroEngagementJuridique = AdresseFactureNumeroEngagementJuridique;
            action.AdresseFactureNumeroFactureReference = AdresseFactureNumeroFactureReference;
            action.AdresseFactureRaisonSocialeDestinataire = AdresseFactureRaisonSocialeDestinataire;
            action.AdresseFactureSiretDestinataire = AdresseFactureSiretDestinataire;
            action.AdresseFactureDateFacture = AdresseFactureDateFacture;
            action.AdresseFactureTypeFacture = AdresseFactureTypeFacture;
            action.AdresseFactureTypeMarche = AdresseFactureTypeMarche;
            action.AdresseFactureSiretValidateur = AdresseFactureSiretValidateur;
            action.AdresseFactureRaisonSocialeValidateur = AdresseFactureRaisonSocialeValidateur;
            action.AdresseFactureCodePaysValidateur = AdresseFactureCodePaysValidateur;
            action.AdresseFactureSiretAffactureur = AdresseFactureSiretAffactureur;
            action.AdresseFactureRaisonSocialeAffactureur = AdresseFactureRaisonSocialeAffactureur;
            action.AdresseFactureCodePaysAffactureur = AdresseFactureCodePaysAffactureur;
            action.OptionFactureIntituleEmailEmetteur = OptionFactureIntituleEmailEmetteur;
            action.OptionFactureEmailRetour = OptionFactureEmailRetour;
            action.OptionFacturePiedPageFactures = OptionFacturePiedPageFactures;
            action.OptionFactureObjetEmail = OptionFactureObjetEmail;
            action.OptionFactureNumeroTVA = OptionFactureNumeroTVA;
            action.OptionFactureSiretEmetteur = OptionFactureSiretEmetteur;
            action.OptionFactureRaisonSocialeEmetteur = OptionFactureRaisonSocialeEmetteur;
            action.OptionFactureCodePaysEmetteur = OptionFactureCodePaysEmetteur;
            action.OptionFactureTypePaiementEmetteur = OptionFactureTypePaiementEmetteur;

            return action;
        }

        /// <summary>
        /// Reads the connection's TABLES schema and looks for a row whose TABLE_NAME is exactly
        /// MAILEVA. The connection is closed whether or not the lookup succeeds.
        /// </summary>
        public static bool LogTableExist(SourceDonnees dataBase)
        {
            DbConnection connection = dataBase.Connexion();
            bool result = false;
            try
            {
                connection.Open();

                if((connection.GetSchema("TABLES")).Select("TABLE_NAME = 'MAILEVA'").Length != 0)
                {
                    result = true;
                }
            }
            finally
            {

                if (connection != null)
                {
                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the MAILEVA journal table and indexes on Reference, IDMaileva, DateRequest and
        /// DateOK. The DDL depends on the provider: SQL Server native or through SQLOLEDB, Oracle
        /// native or through MSDAORA, or Jet through OLE DB. Any other provider throws
        /// InvalidDataException before anything is created. The column list matches the INSERTs in
        /// Log and log.
        /// </summary>
        public static void CreateLogTable(SourceDonnees dataBase)
        {
            DbConnection connection = dataBase.Connexion();
            DbCommand command = null;
            try
            {
                connection.Open();
                command = connection.CreateCommand();

                if (dataBase.Fournisseur == SourceDonneesFournisseur.SQLServer || (dataBase.Fournisseur == SourceDonneesFournisseur.OLEDB && connection.ConnectionString.Contains("SQLOLEDB")))
                {
                    // SQL Server runs the SET options, the table and the four indexes as one
                    // batch. ID is the clustered primary key, so a second row with the same
                    // request id is rejected.
                    command.CommandText = "SET ANSI_NULLS ON\n"
                                        + "SET QUOTED_IDENTIFIER ON\n"
                                        + "SET ANSI_PADDING ON\n"
                                        + "CREATE TABLE MAILEVA (\n"
                                        + "   ID [varchar](35),\n"
                                        + "   IDMaileva [varchar](35),\n"
                                        + "   DateRequest [datetime],\n"
                                        + "   ClientID [varchar](50),\n"
                                        + "   NameBatch [varchar](15),\n"
                                        + "   Reference [varchar](38),\n"
                                        + "   LockedRequest [tinyint],\n"
                                        + "   Archiving [tinyint],\n"
                                        + "   PeriodOnLine [smallint],\n"
                                        + "   PeriodCD [smallint],\n"
                                        + "   FormatEnvelope [varchar](4),\n"
                                        + "   TypeEnvelopeC6 [varchar](4),\n"
                                        + "   Postage [varchar](20),\n"
                                        + "   PrintLogo [tinyint],\n"
                                        + "   LogoID [varchar](50),\n"
                                        + "   PrintSender [tinyint],\n"
                                        + "   Duplex [tinyint],\n"
                                        + "   Color [tinyint],\n"
                                        + "   InsertC6AdressPage [tinyint],\n"
                                        + "   NPAI [tinyint],\n"
                                        + "   PrintRecipientID [tinyint],\n"
                                        + "   SenderAdress1 [varchar](38),\n"
                                        + "   RecipientAdress1 [varchar](38),\n"
                                        + "   RecipientAdress2 [varchar](38),\n"
                                        + "   RecipientAdress3 [varchar](38),\n"
                                        + "   RecipientAdress4 [varchar](38),\n"
                                        + "   RecipientAdress5 [varchar](38),\n"
                                        + "   RecipientAdress6 [varchar](38),\n"
                                        + "   RecipientAdress7 [varchar](38),\n"
                                        + "   RecipientCountryCode [varchar](2),\n"
                                        + "   RecipientID [varchar](32),\n"
                                        + "   NumberDocuments [smallint],\n"
                                        + "   NumberSheets [smallint],\n"
                                        + "   NumberPages [smallint],\n"
                                        + "   Error [varchar](255),\n"
                                        + "   Status [varchar](3),\n"
                                        + "   DateOK [datetime]\n"
                                        + "CONSTRAINT [PK_MAILEVA] PRIMARY KEY CLUSTERED \n"
                                        + "(\n"
                                        + "    [ID] ASC\n"
                                        + ") ON [PRIMARY]\n"
                                        + ") ON [PRIMARY]\n"
                                        + "CREATE NONCLUSTERED INDEX IX_Reference ON MAILEVA (Reference ASC) ON [PRIMARY]\n"
                                        + "CREATE NONCLUSTERED INDEX IX_IDMaileva ON MAILEVA (IDMaileva ASC) ON [PRIMARY]\n"
                                        + "CREATE NONCLUSTERED INDEX IX_DateRequest ON MAILEVA (DateRequest ASC) ON [PRIMARY]\n"
                                        + "CREATE NONCLUSTERED INDEX IX_DateOK ON MAILEVA (DateOK ASC) ON [PRIMARY]";

                    command.ExecuteNonQuery();
                }
                else if (dataBase.Fournisseur == SourceDonneesFournisseur.Oracle || (dataBase.Fournisseur == SourceDonneesFournisseur.OLEDB && connection.ConnectionString.Contains("MSDAORA")))
                {
                    // Oracle takes one statement per command, so the table and each index are
                    // executed separately. Flags use NUMBER(1) and durations and counts NUMBER(2).
                    command.CommandText = "CREATE TABLE MAILEVA ("
                                        + "ID VARCHAR(35),"
                                        + "IDMaileva VARCHAR(35),"
                                        + "DateRequest DATE,"
                                        + "ClientID VARCHAR(50),"
                                        + "NameBatch VARCHAR(15),"
                                        + "Reference VARCHAR(38),"
                                        + "LockedRequest NUMBER(1),"
                                        + "Archiving NUMBER(1),"
                                        + "PeriodOnLine NUMBER(2),"
                                        + "PeriodCD NUMBER(2),"
                                        + "FormatEnvelope VARCHAR(4),"
                                        + "TypeEnvelopeC6 VARCHAR(4),"
                                        + "Postage VARCHAR(20),"
                                        + "PrintLogo NUMBER(1),"
                                        + "LogoID VARCHAR(50),"
                                        + "PrintSender NUMBER(1),"
                                        + "Duplex NUMBER(1),"
                                        + "Color NUMBER(1),"
                                        + "InsertC6AdressPage NUMBER(1),"
                                        + "NPAI NUMBER(1),"
                                        + "PrintRecipientID NUMBER(1),"
                                        + "SenderAdress1 VARCHAR(38),"
                                        + "RecipientAdress1 VARCHAR(38),"
                                        + "RecipientAdress2 VARCHAR(38),"
                                        + "RecipientAdress3 VARCHAR(38),"
                                        + "RecipientAdress4 VARCHAR(38),"
                                        + "RecipientAdress5 VARCHAR(38),"
                                        + "RecipientAdress6 VARCHAR(38),"
                                        + "RecipientAdress7 VARCHAR(38),"
                                        + "RecipientCountryCode VARCHAR(2),"
                                        + "RecipientID VARCHAR(32),"
                                        + "NumberDocuments NUMBER(2),"
                                        + "NumberSheets NUMBER(2),"
                                        + "NumberPages NUMBER(2),"
                                        + "Error VARCHAR(255),"
                                        + "Status VARCHAR(3),"
                                        + "DateOK DATE,"
                                        + "CONSTRAINT PK_MAILEVA PRIMARY KEY(ID))";

                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_Reference ON MAILEVA (Reference)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_IDMaileva ON MAILEVA (IDMaileva)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_DateRequest ON MAILEVA (DateRequest)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_DateOK ON MAILEVA (DateOK)";
                    command.ExecuteNonQuery();
                }
                else if (dataBase.Fournisseur == SourceDonneesFournisseur.OLEDB && connection.ConnectionString.Contains("Microsoft.Jet"))
                {
                    // Jet declares the primary key inline and takes one statement per command,
                    // like Oracle.
                    command.CommandText = "CREATE TABLE MAILEVA ("
                                        + "ID TEXT(35) CONSTRAINT PK_MAILEVA PRIMARY KEY,"
                                        + "IDMaileva TEXT(35),"
                                        + "DateRequest DATETIME,"
                                        + "ClientID TEXT(50),"
                                        + "NameBatch TEXT(15),"
                                        + "Reference TEXT(38),"
                                        + "LockedRequest TINYINT,"
                                        + "Archiving TINYINT,"
                                        + "PeriodOnLine SMALLINT,"
                                        + "PeriodCD SMALLINT,"
                                        + "FormatEnvelope TEXT(4),"
                                        + "TypeEnvelopeC6 TEXT(4),"
                                        + "Postage TEXT(20),"
                                        + "PrintLogo TINYINT,"
                                        + "LogoID TEXT(50),"
                                        + "PrintSender TINYINT,"
                                        + "Duplex TINYINT,"
                                        + "Color TINYINT,"
                                        + "InsertC6AdressPage TINYINT,"
                                        + "NPAI TINYINT,"
                                        + "PrintRecipientID TINYINT,"
                                        + "SenderAdress1 TEXT(38),"
                                        + "RecipientAdress1 TEXT(38),"
                                        + "RecipientAdress2 TEXT(38),"
                                        + "RecipientAdress3 TEXT(38),"
                                        + "RecipientAdress4 TEXT(38),"
                                        + "RecipientAdress5 TEXT(38),"
                                        + "RecipientAdress6 TEXT(38),"
                                        + "RecipientAdress7 TEXT(38),"
                                        + "RecipientCountryCode TEXT(2),"
                                        + "RecipientID TEXT(32),"
                                        + "NumberDocuments SMALLINT,"
                                        + "NumberSheets SMALLINT,"
                                        + "NumberPages SMALLINT,"
                                        + "Error TEXT(255),"
                                        + "Status TEXT(3),"
                                        + "DateOK DATETIME)";

                    command.ExecuteNonQuery();
                    command.CommandText = "CREATE INDEX IX_Reference ON MAILEVA (Reference ASC)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_IDMaileva ON MAILEVA (IDMaileva ASC)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_DateRequest ON MAILEVA (DateRequest ASC)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE INDEX IX_DateOK ON MAILEVA (DateOK ASC)";
                    command.ExecuteNonQuery();
                }
                else
                {
                    throw new System.IO.InvalidDataException();
                }
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// True when a row has this reference and LockedRequest = 1. Single quotes are doubled to
        /// stay within the SQL literal, so l'agence becomes l''agence. No match makes ExecuteScalar
        /// return null and the result stays false.
        /// </summary>
        private bool RequestLocked(string reference)
        {
            bool result = false;

            if (!Moteur.SourcesDonnees.ContainsKey(NomBaseJournal))
            {
                throw new Exception("Base de données <" + NomBaseJournal + "> inconnue.");
            }

            DbConnection connection = Moteur.SourcesDonnees[NomBaseJournal].Connexion();
            DbCommand command = null;
            try
            {
                connection.Open();
                command = connection.CreateCommand();
                command.CommandText = "SELECT 1 FROM MAILEVA WHERE Reference = '" + reference.Replace("'", "''") + "' AND LockedRequest = 1";
                if (command.ExecuteScalar() != null)
                {
                    result = true;
                }
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the same journal row as Log, but reads the values from key=value text through
        /// GetStringValuePJS and GetBooleanValuePJS. The document, sheet and page counts are passed
        /// in by the caller.
        /// </summary>
        private void log(string id, string dataPJS, int numberDocuments, int numberSheets, int numberPages)
        {
            if (!Moteur.SourcesDonnees.ContainsKey(NomBaseJournal))
            {
                throw new Exception("Base de données <" + NomBaseJournal + "> inconnue.");
            }

            DbConnection connection = Moteur.SourcesDonnees[NomBaseJournal].Connexion();
            DbCommand command = null;
            try
            {
                connection.Open();
                command = connection.CreateCommand();

                // DUREE_ONLINE and DUREE_CD fall back to 0 when absent or not an integer. Text
                // values have their single quotes doubled, and flags become 1 only for the exact
                // text YES.
                command.CommandText = "INSERT INTO MAILEVA" +
                                       "(ID, " +
                                       "DateRequest, " +
                                       "ClientID, " +
                                       "NameBatch, " +
                                       "Reference, " +
                                       "LockedRequest, " +
                                       "Archiving, " +
                                       "PeriodOnLine, " +
                                       "PeriodCD, " +
                                       "FormatEnvelope, " +
                                       "TypeEnvelopeC6, " +
                                       "Postage, " +
                                       "PrintLogo, " +
                                       "LogoID, " +
                                       "PrintSender, " +
                                       "Duplex, " +
                                       "Color, " +
                                       "InsertC6AdressPage, " +
                                       "NPAI, " +
                                       "PrintRecipientID, " +
                                       "SenderAdress1, " +
                                       "RecipientAdress1, " +
                                       "RecipientAdress2, " +
                                       "RecipientAdress3, " +
                                       "RecipientAdress4, " +
                                       "RecipientAdress5, " +
                                       "RecipientAdress6, " +
                                       "RecipientAdress7, " +
                                       "RecipientCountryCode, " +
                                       "RecipientID, " +
                                       "NumberDocuments, " +
                                       "NumberSheets, " +
                                       "NumberPages, " +
                                       "Error, " +
                                       "Status, " +
                                       "DateOK) " +
                                       "VALUES " +
                                       "('" +
                                       id + "'," +
                                       GetFormatedDateForDataBase(Moteur.SourcesDonnees[NomBaseJournal], connection, DateTime.Now) + ",'" +
                                       GetStringValuePJS(dataPJS, "", "CLIENT_ID", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "", "NAME_BATCH", "").Replace("'", "''") + "','" +
                                       procedureTraitement.RemplacerVariables(ReferenceDemande).Replace("'", "''") + "'," +
                                       (ControlerUniciteDemande ? "1" : "0") + "," +
                                       GetBooleanValuePJS(dataPJS, "", "ARCHIVAGE") + "," +
                                       (int.TryParse(GetStringValuePJS(dataPJS, "", "DUREE_ONLINE", "0"), out int dureeOnline) ? dureeOnline : 0) + "," +
                                       (int.TryParse(GetStringValuePJS(dataPJS, "", "DUREE_CD", "0"), out int dureeCD) ? dureeCD : 0) + ",'" +
                                       GetStringValuePJS(dataPJS, "", "PENVELOP", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "", "PENV_WINDOW", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "", "PSTAMP", "").Replace("'", "''") + "'," +
                                       GetBooleanValuePJS(dataPJS, "", "PTEMPLATE_R") + ",'" +
                                       GetStringValuePJS(dataPJS, "", "PLOGO_ID", "").Replace("'", "''") + "'," +
                                       GetBooleanValuePJS(dataPJS, "", "PORIG_R") + "," +
                                       GetBooleanValuePJS(dataPJS, "", "PBOTH_SIDED") + "," +
                                       GetBooleanValuePJS(dataPJS, "", "PCOLOR_P") + "," +
                                       GetBooleanValuePJS(dataPJS, "", "PNEW_PGS") + "," +
                                       GetBooleanValuePJS(dataPJS, "", "PNPAI") + "," +
                                       GetBooleanValuePJS(dataPJS, "", "PRINT_CLIENT_GID") + ",'" +
                                       GetStringValuePJS(dataPJS, "SENDER", "PID1", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID1", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID2", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID3", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID4", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID5", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID6", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "PID7", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "CT", "").Replace("'", "''") + "','" +
                                       GetStringValuePJS(dataPJS, "RECIP_1", "CLIENT_GID", "").Replace("'", "''") + "'," +
                                       numberDocuments + "," +
                                       numberSheets + "," +
                                       numberPages + ",'','', " +
                                       GetFormatedDateForDataBase(Moteur.SourcesDonnees[NomBaseJournal], connection, new DateTime(1900, 1, 1, 0, 0, 0)) + ")";
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Inserts one MAILEVA row per uploaded fold. Values come from the built campaign rather
        /// than from the settings, so they reflect truncation, downgrades and the fold's flyleaf.
        /// Error and Status are written empty, and DateOK gets the fixed date built in the last
        /// value.
        /// </summary>
        private void Log(string id, Campaign campaign)
        {
            if (!Moteur.SourcesDonnees.ContainsKey(NomBaseJournal))
            {
                throw new Exception("Base de données <" + NomBaseJournal + "> inconnue.");
            }

            DbConnection connection = Moteur.SourcesDonnees[NomBaseJournal].Connexion();
            DbCommand command = null;
            // Executer adds exactly one option per request, so Options[0] is either the paper or
            // the digital option and the other reference is null.
            RequestOption rqo = campaign.Requests[0].Options[0] as RequestOption;
            RequestOptionPaper rqop = rqo.PaperOption;
            RequestOptionDigital rqod = rqo.DigitalOption;
            try
            {
                connection.Open();
                command = connection.CreateCommand();

                command.CommandText = "INSERT INTO MAILEVA" +
                                        "(ID, " +
                                        "DateRequest, " +
                                        "ClientID, " +
                                        "NameBatch, " +
                                        "Reference, " +
                                        "LockedRequest, " +
                                        "Archiving, " +
                                        "PeriodOnLine, " +
                                        "PeriodCD, " +
                                        "FormatEnvelope, " +
                                        "TypeEnvelopeC6, " +
                                        "Postage, " +
                                        "PrintLogo, " +
                                        "LogoID, " +
                                        "PrintSender, " +
                                        "Duplex, " +
                                        "Color, " +
                                        "InsertC6AdressPage, " +
                                        "NPAI, " +
                                        "PrintRecipientID, " +
                                        "SenderAdress1, " +
                                        "RecipientAdress1, " +
                                        "RecipientAdress2, " +
                                        "RecipientAdress3, " +
                                        "RecipientAdress4, " +
                                        "RecipientAdress5, " +
                                        "RecipientAdress6, " +
                                        "RecipientAdress7, " +
                                        "RecipientCountryCode, " +
                                        "RecipientID, " +
                                        "NumberDocuments, " +
                                        "NumberSheets, " +
                                        "NumberPages, " +
                                        "Error, " +
                                        "Status, " +
                                        "DateOK) " +
                                        "VALUES " +
                                        "('" +
                                        id + "'," +
                                        GetFormatedDateForDataBase(Moteur.SourcesDonnees[NomBaseJournal], connection, DateTime.Now) + ",'" +
                                        campaign.User.Login.Replace("'", "''") + "','" +
                                        campaign.Name.Replace("'", "''") + "','" +
                                        procedureTraitement.RemplacerVariables(ReferenceDemande).Replace("'", "''") + "'," +
                                        (ControlerUniciteDemande ? "1" : "0") + ",";
                // Archiving is journaled as 1 when either option carries DigitalArchiving, which
                // Executer adds only when Archivage resolves to yes.
                if ((rqop != null && rqop.FoldOption.DigitalArchiving != null)
                    || (rqod != null && rqod.FoldOption.DigitalArchiving != null)
                    )
                {
                    command.CommandText += "1,";
                }
                else
                {
                    command.CommandText += "0,";
                }
                // The durations are the strings copied in Executer and are inserted unquoted into
                // numeric columns, or 0 without archiving. The following values come from the
                // paper option when present, else from the digital one. string.Concat turns an
                // unset EnvelopeType, window type, postage or LogoRef into empty text, and
                // PrintLogo is 1 whenever LogoRef is not empty.
                command.CommandText += (rqop != null && rqop.FoldOption.DigitalArchiving != null
                                        ? rqop.FoldOption.DigitalArchiving.Online
                                        : (rqod != null && rqod.FoldOption.DigitalArchiving != null)
                                            ? rqod.FoldOption.DigitalArchiving.Online
                                            : "0") + "," +
                                        (rqop != null && rqop.FoldOption.DigitalArchiving != null
                                        ? rqop.FoldOption.DigitalArchiving.Standard
                                        : (rqod != null && rqod.FoldOption.DigitalArchiving != null)
                                            ? rqod.FoldOption.DigitalArchiving.Standard
                                            : "0") + ",'" +

                                        string.Concat(rqop != null ? rqop.FoldOption.EnvelopeType : rqod.FoldOption.EnvelopeType).Replace("'", "''") + "','" +
                                        string.Concat(rqop != null ? rqop.FoldOption.EnvelopeWindowType : rqod.FoldOption.EnvelopeWindowType).Replace("'", "''") + "','" +
                                        string.Concat(rqop != null ? rqop.FoldOption.PostageClass : rqod.FoldOption.PostageClass).Replace("'", "''") + "'," +

                                        (string.Concat(rqop != null ? rqop.FoldOption.LogoRef : rqod.FoldOption.LogoRef) != "" ? "1" : "0") + ",'" +
                                        string.Concat(rqop != null ? rqop.FoldOption.LogoRef : rqod.FoldOption.LogoRef).Replace("'", "''") + "'," +

                                        (rqop != null ? rqop.FoldOption.PrintSenderAddress : rqod.FoldOption.PrintSenderAddress) + "," +
                                        (rqop != null ? (rqop.FoldOption.DocumentOption != null ? rqop.FoldOption.DocumentOption.PrintDuplex : 0) : (rqod.FoldOption.DocumentOption != null ? rqod.FoldOption.DocumentOption.PrintDuplex : 0)) + "," +

                                        (rqop != null ? rqop.FoldOption.FoldPrintColor : rqod.FoldOption.FoldPrintColor) + "," +
                                        (rqop != null ? rqop.FoldOption.UseFlyLeaf : rqod.FoldOption.UseFlyLeaf) + "," +
                                        (rqop != null ? rqop.FoldOption.TreatUndeliveredMail : rqod.FoldOption.TreatUndeliveredMail) + "," +
                                        (rqop != null ? rqop.FoldOption.PrintRecipTrackId : rqod.FoldOption.PrintRecipTrackId) + ",'" +
                                        campaign.Requests[0].Senders[0].PaperAddress.AddressLines.AddressLine1.Replace("'", "''") + "',";
                if (campaign.Requests[0].MediaType == "PAPER")
                {
                    command.CommandText += "'" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.AddressLines.AddressLine1.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.AddressLines.AddressLine2.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.AddressLines.AddressLine3.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.AddressLines.AddressLine4.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.AddressLines.AddressLine5.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.AddressLines.AddressLine6.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.Country.Replace("'", "''") + "','" +
                                        string.Concat(campaign.Requests[0].RecipientsContainer.Recipients[0].PaperAddress.CountryCode).Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].TrackId.Replace("'", "''") + "',";
                }
                else
                {
                    command.CommandText += "'" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].DigitalAddress.Identifier.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].DigitalAddress.FirstName.Replace("'", "''") + "','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].DigitalAddress.LastName.Replace("'", "''") + "','','','','','','" +
                                        campaign.Requests[0].RecipientsContainer.Recipients[0].TrackId.Replace("'", "''") + "',";
                }
                // Counts cover only the current fold, since Executer clears the document list
                // between uploads. Sheets and pages are summed over its documents.
                command.CommandText += campaign.Requests[0].DocumentData.Documents.Count + ",";

                command.CommandText += campaign.Requests[0].DocumentData.Documents.Sum((CALRITRA.Compagnons.TAI.MailevaPJS.Document d) => d.SheetCount) + ",";

                command.CommandText += campaign.Requests[0].DocumentData.Documents.Sum((CALRITRA.Compagnons.TAI.MailevaPJS.Document d) => d.PageCount) + ",'','', " +
                                        GetFormatedDateForDataBase(Moteur.SourcesDonnees[NomBaseJournal], connection, new DateTime(1900, 1, 1, 0, 0, 0)) + ")";
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Reads a value from key=value text. It finds [section] when one is given, then the first
        /// 'key=' from there, and returns the text up to the next Environment.NewLine. With
        /// CLIENT_ID=42 followed by a newline, key CLIENT_ID gives '42'. A missing key, or a value
        /// with no newline after it, gives defaultValue.
        /// </summary>
        private string GetStringValuePJS(string dataPJS, string section, string key, string defaultValue)
        {
            int offset = 0;
            if (section != "")
            {
                offset = dataPJS.IndexOf("[" + section + "]");
            }

            offset = dataPJS.IndexOf(key + "=", offset);

            if (offset == -1)
            {
                return defaultValue;
            }
            else
            {
                offset += key.Length + 1;
                int valeurFin = dataPJS.IndexOf(Environment.NewLine, offset);
                if (valeurFin == -1)
                {
                    return defaultValue;
                }
                else
                {
                    return dataPJS.Substring(offset, valeurFin - offset);
                }
            }
        }

        /// <summary>
        /// Only the exact text YES gives '1'. Lower-case 'yes', 'OUI' or a missing key all give
        /// '0'.
        /// </summary>
        private string GetBooleanValuePJS(string dataPJS, string section, string key)
        {
            if (GetStringValuePJS(dataPJS, section, key, "") == "YES")
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Returns a date literal in the provider's syntax: ISO with T for SQL Server, TO_DATE for
        /// Oracle, #MM/dd/yyyy# for Jet, an ODBC {ts} escape, otherwise the default ToString in
        /// quotes. The provider tests match those in CreateLogTable, so a table created there gets
        /// the matching syntax.
        /// </summary>
        private string GetFormatedDateForDataBase(SourceDonnees dataBase, DbConnection connection, DateTime date)
        {
            if (dataBase.Fournisseur == SourceDonneesFournisseur.SQLServer || (dataBase.Fournisseur == SourceDonneesFournisseur.OLEDB && connection.ConnectionString.Contains("SQLOLEDB")))
            {
                return "'" + date.ToString("yyyy-MM-ddTHH:mm:ss") + "'";
            }
            else if (dataBase.Fournisseur == SourceDonneesFournisseur.Oracle || (dataBase.Fournisseur == SourceDonneesFournisseur.OLEDB && connection.ConnectionString.Contains("MSDAORA")))
            {
                return "TO_DATE('" + date.ToString("dd-MM-yyyy HH:mm:ss") + "','dd-mm-yyyy HH24:MI:SS')";
            }
            else if (dataBase.Fournisseur == SourceDonneesFournisseur.OLEDB && connection.ConnectionString.Contains("Microsoft.Jet"))
            {
                return "#" + date.ToString("MM/dd/yyyy HH:mm:ss") + "#";
            }
            else if (dataBase.Fournisseur == SourceDonneesFournisseur.ODBC)
            {
                return "{ts '" + date.ToString("yyyy-MM-dd HH:mm:ss") + "'}";
            }
            else
            {
                return "'" + date.ToString() + "'";
            }
        }

        /// <summary>
        /// Fixed display name, the same for every instance whatever its settings.
        /// </summary>
        override public string ToString()
        {
            return "Action Maileva";
        }
    }
}
