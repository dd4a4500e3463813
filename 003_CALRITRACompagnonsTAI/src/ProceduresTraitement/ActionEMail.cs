using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using System.Diagnostics;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Action E-Mail.
    /// </summary>
    public class ActionEMail : Action
    {
        /// <summary>
        /// Column names shared by SauverDefinition and ChargerDefinition; they must match the
        /// stored definitions.
        /// </summary>
        private const string colonneSenderType = "senderType";
        private const string colonneOutlookOption = "outlookOption";
        private const string colonneNomServeur = "nomServeur";
        private const string colonneExpediteur = "expediteur";
        private const string colonneDestinataire = "destinataire";
        private const string colonneCC = "cc";
        private const string colonneCCC = "ccc";
        private const string colonneImportance = "importance";
        private const string colonneAccuseReception = "accuseReception";
        private const string colonneConfirmationLecture = "confirmationLecture";
        private const string colonneObjet = "objet";
        private const string colonneMessage = "message";
        private const string colonneTypeContenu = "typeContenu";
        private const string colonneFichiersJoints = "fichiersJoints";
        private const string colonneEncodage = "encodage";
        private const string colonneNotifierAdressesIncorrectes = "notifierAdressesIncorrectes";

        /// <summary>
        /// Source de l'envoi.
        /// </summary>
        private EmailSenderType senderType;

        /// <summary>
        /// Option d'affichage pour l'envoi par Outlook.
        /// </summary>
        private EmailOutlookOption outlookOption = EmailOutlookOption.Display;

        /// <summary>
        /// Nom d'identification du serveur SMTP.
        /// </summary>
        private string nomServeur = "";

        /// <summary>
        /// Adresse de l'expéditeur.
        /// </summary>
        private string expediteur = "";

        /// <summary>
        /// Adresses des destinataires, séparées par ';'.
        /// </summary>
        private string destinataire = "";

        /// <summary>
        /// Adresses des destinataires pour l'envoi en copie, séparées par ';'.
        /// </summary>
        private string cc = "";

        /// <summary>
        /// Adresses des destinataires pour l'envoi en copie cachée, séparées par ';'.
        /// </summary>
        private string ccc = "";

        /// <summary>
        /// Niveau d'importance du message.
        /// </summary>
        private MailPriority importance;

        /// <summary>
        /// Flag indiquant si l'envoi doit demander à l'expéditeur l'envoi d'un message récapitulant les remises auprès des destinataires, ou des anomalies qui ont pu se produire.
        /// </summary>
        private bool accuseReception;

        /// <summary>
        /// Flag indiquant si l'envoi doit demander au(x) destinataire(s) un message de réponse sur les dates et heures de remise et de lecture du message.
        /// </summary>
        private bool confirmationLecture;

        /// <summary>
        /// Objet du message.
        /// </summary>
        private string objet = "";

        /// <summary>
        /// Corps du message.
        /// </summary>
        private string message = "";

        /// <summary>
        /// Type du corps du message.
        /// </summary>
        private EMailTypeContenu typeContenu;

        /// <summary>
        /// Chemins des fichiers joints (séparés par des retours chariot).
        /// </summary>
        private string fichiersJoints = "";

        /// <summary>
        /// Encodage utilisé pour les caractères accentués dans le corps du message.
        /// </summary>
        private int encodage;

        /// <summary>
        /// Indique si un message doit être envoyé à l'expéditeur quand une des adresses du destinataire ou des copies est incorrecte.
        /// </summary>
        private bool notifierAdressesIncorrectes = true;


        #region Constructeur

        /// <summary>
        /// Constructeur.
        /// </summary>
        public ActionEMail() : base()
        {
            // Base Clone recreates the action from this nature, which is how a copy stays an
            // ActionEMail.
            Nature = NatureAction.EMail;
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Représente la valeur de cet objet sous la forme d'un objet <see cref="Type">String</see>.
        /// </summary>
        /// <returns>Une <see cref="Type">String</see> qui représente la valeur de cet objet <see cref="Type">Object</see>.</returns>
        public override string ToString()
        {
            return "Action E-Mail";
        }

        /// <summary>
        /// Source de l'envoi.
        /// </summary>
        public EmailSenderType SenderType
        {
            get { return senderType; }
            set { senderType = value; }
        }

        /// <summary>
        /// Option d'affichage pour l'envoi par Outlook.
        /// </summary>
        public EmailOutlookOption OutlookOption
        {
            get { return outlookOption; }
            set { outlookOption = value; }
        }

        /// <summary>
        /// Nom d'identification du serveur SMTP.
        /// </summary>
        public string NomServeur
        {
            get { return nomServeur; }
            set { nomServeur = value; }
        }

        /// <summary>
        /// Adresse de l'expéditeur.
        /// </summary>
        public string Expediteur
        {
            get { return expediteur; }
            set { expediteur = value; }
        }

        /// <summary>
        /// Adresses des destinataires.
        /// </summary>
        public string Destinataire
        {
            get { return destinataire; }
            set { destinataire = value; }
        }

        /// <summary>
        /// Adresses des destinataires pour l'envoi en copie.
        /// </summary>
        public string CC
        {
            get { return cc; }
            set { cc = value; }
        }

        /// <summary>
        /// Adresses des destinataires pour l'envoi en copie cachée.
        /// </summary>
        public string CCC
        {
            get { return ccc; }
            set { ccc = value; }
        }

        /// <summary>
        /// Niveau d'importance du message.
        /// </summary>
        public MailPriority Importance
        {
            get { return importance; }
            set { importance = value; }
        }

        /// <summary>
        /// Flag indiquant si l'envoi doit demander à l'expéditeur l'envoi d'un message récapitulant les remises auprès des destinataires, ou des anomalies qui ont pu se produire.
        /// </summary>
        public bool AccuseReception
        {
            get { return accuseReception; }
            set { accuseReception = value; }
        }

        /// <summary>
        /// Flag indiquant si l'envoi doit demander au(x) destinataire(s) un message de réponse sur les dates et heures de remise et de lecture du message.
        /// </summary>
        public bool ConfirmationLecture
        {
            get { return confirmationLecture; }
            set { confirmationLecture = value; }
        }

        /// <summary>
        /// Objet du message.
        /// </summary>
        public string Objet
        {
            get { return objet; }
            set { objet = value; }
        }

        /// <summary>
        /// Corps du message.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Type du corps du message.
        /// </summary>
        public EMailTypeContenu TypeContenu
        {
            get { return typeContenu; }
            set { typeContenu = value; }
        }

        /// <summary>
        /// Chemins des fichiers joints (séparés par des retours chariot).
        /// </summary>
        public string FichiersJoints
        {
            get { return fichiersJoints; }
            set { fichiersJoints = value; }
        }

        /// <summary>
        /// Encodage utilisé pour les caractères accentués dans le corps du message.
        /// </summary>
        public int Encodage
        {
            get { return encodage; }
            set { encodage = value; }
        }

        /// <summary>
        /// Indique si un message doit être envoyé à l'expéditeur quand une des adresses du destinataire ou des copies est incorrecte.
        /// </summary>
        public bool NotifierAdressesIncorrectes
        {
            get { return notifierAdressesIncorrectes; }
            set { notifierAdressesIncorrectes = value; }
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Exécution de l'action.
        /// </summary>
        /// <param name="document">Document à traiter.</param>
        public override void Executer(List<Page> document)
        {
            // A sender type not listed here sends nothing and raises no error.
            switch (senderType)
            {
                case EmailSenderType.SMTPServer:
                    sendBySMTP();
                    break;
                case EmailSenderType.Outllook:
                    sendByOutlook();
                    break;
                case EmailSenderType.MailClient:
                    sendByMailClient();
                    break;
            }
        }

        /// <summary>
        /// Envoi de mail via un serveur SMTP.
        /// </summary>
        private void sendBySMTP()
        {
            // Checked before anything is built, so this path has nothing to dispose.
            if (!Moteur.ServeursSMTP.ContainsKey(nomServeur))
                throw new ActionEMailException("Le nom d'identification du serveur SMTP est inconnu.");
            SmtpClient smtp = Moteur.ServeursSMTP[nomServeur].CreateSmtpClient();
            MailMessage mail = null;
            try
            {
                mail = new MailMessage();
                // The substituted sender fills both From and Sender. An empty or malformed result
                // throws FormatException, which the catch below handles like a bad recipient.
                mail.From = new MailAddress(procedureTraitement.RemplacerVariables(expediteur));
                mail.Sender = new MailAddress(procedureTraitement.RemplacerVariables(expediteur));
                mail.Subject = procedureTraitement.RemplacerVariables(objet);
                mail.Body = procedureTraitement.RemplacerVariables(message);
                // 0 keeps the MailMessage default encodings. Any other value is a code page number
                // applied to both subject and body, and an unknown number makes GetEncoding throw.
                if (encodage != 0)
                {
                    Encoding enc = Encoding.GetEncoding(encodage);
                    mail.SubjectEncoding = enc;
                    mail.BodyEncoding = enc;
                }
                mail.IsBodyHtml = typeContenu == EMailTypeContenu.HTML;
                // Plain-text bodies have each Environment.NewLine turned into a lone "\r", e.g.
                // "a\r\nb" becomes "a\rb". The failure notice below uses the same separator.
                if (!mail.IsBodyHtml)
                    mail.Body = mail.Body.Replace(Environment.NewLine, "\r");

                // On sépare les modèles de chemins placés sur des lignes distinctes
                foreach (string pattern in procedureTraitement.RemplacerVariables(fichiersJoints).Split(new string[] { _lineBreak }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each line of the attachment setting is either a wildcard pattern expanded in
                    // its folder or a single path. Only files that exist at send time are
                    // attached; others are skipped silently. Names ending in "PDF" in any case are
                    // sent as application/pdf, all others as application/octet-stream.
                    List<string> filesPaths = new List<string>();
                    // On regarde s'il n'y a pas des Wildcards dans le nom du fichier, les caractères * et ? (cf. LikeOperator.LikeString pour explications)
                    if (pattern.Contains(@"*") || pattern.Contains(@"?"))
                    {
                        try
                        {
                            // Directory errors are swallowed, so a missing folder just adds no
                            // attachment.
                            filesPaths.AddRange(Directory.GetFiles(Path.GetDirectoryName(pattern), Path.GetFileName(pattern)));
                        }
                        catch { }
                    }
                    else if (pattern != "")
                        filesPaths.Add(Moteur.ValidateFileName(pattern));
                    // On ajoute chaque fichier joint
                    foreach (string filePath in filesPaths)
                        if (File.Exists(filePath))
                            if (filePath.ToUpper().EndsWith("PDF"))
                                mail.Attachments.Add(new Attachment(filePath, "application/pdf"));
                            else
                                mail.Attachments.Add(new Attachment(filePath, "application/octet-stream"));
                }

                // On sépare les noms placés dans les paramètres destinataire, cc et ccc, séparés par des ';'
                foreach (string address in procedureTraitement.RemplacerVariables(destinataire).Split(';'))
                    if (address != "")
                        mail.To.Add(address);
                // CC and BCC follow the same rule as To: addresses separated by ';', with empty
                // pieces skipped. For example "a@x;;b@x;" gives two addresses.
                foreach (string address in procedureTraitement.RemplacerVariables(cc).Split(';'))
                    if (address != "")
                        mail.CC.Add(address);
                foreach (string address in procedureTraitement.RemplacerVariables(ccc).Split(';'))
                    if (address != "")
                        mail.Bcc.Add(address);

                mail.Priority = importance;

                // Asks for a delivery notice on success only, and adds a Return-Receipt-To header
                // with the sender in angle brackets.
                if (accuseReception)
                {
                    mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
                    mail.Headers.Add("Return-Receipt-To", "<" + procedureTraitement.RemplacerVariables(expediteur) + ">");
                }

                // The read receipt goes through a header addressed to the sender, written without
                // angle brackets.
                if (confirmationLecture)
                    mail.Headers.Add("Disposition-Notification-To", procedureTraitement.RemplacerVariables(expediteur));

                smtp.Send(mail);
            }
            catch (Exception ex)
            {
                // Only an exception of exactly type FormatException, not a subclass, triggers the
                // notice. The message is resent to the sender alone, listing the configured To, Cc
                // and Bcc addresses above the original body. Any failure while sending the notice
                // is swallowed.
                if (typeof(FormatException).Equals(ex.GetType()) && notifierAdressesIncorrectes)
                    try
                    {
                        // If the sender address itself is malformed, adding it throws here and no
                        // notice is sent.
                        mail.To.Clear();
                        mail.To.Add(procedureTraitement.RemplacerVariables(expediteur));
                        mail.CC.Clear();
                        mail.Bcc.Clear();
                        string messageOriginal = mail.Body;
                        // The separator follows the body type: "<br />" for HTML, "\r" for plain
                        // text.
                        mail.Body = "Une ou plusieurs adresses ne sont pas reconnues comme des adresses de messagerie, et ne permettent pas l'envoi du message." + (mail.IsBodyHtml ? "<br />" : "\r");
                        mail.Body += "A : " + (mail.IsBodyHtml ? "<br />" : "\r");
                        foreach (string address in procedureTraitement.RemplacerVariables(destinataire).Split(';'))
                            if (address != "")
                                mail.Body += "  - " + address + (mail.IsBodyHtml ? "<br />" : "\r");
                        mail.Body += "Cc : " + (mail.IsBodyHtml ? "<br />" : "\r");
                        foreach (string address in procedureTraitement.RemplacerVariables(cc).Split(';'))
                            if (address != "")
                                mail.Body += "  - " + address + (mail.IsBodyHtml ? "<br />" : "\r");
                        mail.Body += "Cci : " + (mail.IsBodyHtml ? "<br />" : "\r");
                        foreach (string address in procedureTraitement.RemplacerVariables(ccc).Split(';'))
                            if (address != "")
                                mail.Body += "  - " + address + (mail.IsBodyHtml ? "<br />" : "\r");
                        mail.Body += (mail.IsBodyHtml ? "<br />" : "\r") + messageOriginal;
                        smtp.Send(mail);
                    }
                    catch { }
                // The original exception always reaches the caller, even after a successful
                // notice.
                throw ex;
            }
            finally
            {
                // Attachments hold open file streams, so they are disposed explicitly along with
                // the message.
                if (mail != null)
                {
                    foreach (Attachment attachment in mail.Attachments)
                        attachment.Dispose();
                    mail.Dispose();
                }
            }
        }

        /// <summary>
        /// Envoi de mail via Microsoft Outlook.
        /// </summary>
        private void sendByOutlook()
        {
            Outlook.Application outlook = null;
            Outlook.MailItem mailItem = null;
            try
            {
                // A running OUTLOOK process is reused. Otherwise a new instance is created through
                // COM and logged on to MAPI with an empty profile name and password.
                if (Process.GetProcessesByName("OUTLOOK").GetLength(0) > 0)
                    outlook = Marshal.GetActiveObject("Outlook.Application") as Outlook.Application;
                else
                {
                    outlook = (Outlook.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                    ((Outlook._NameSpace)outlook.GetNamespace("MAPI")).Logon("", "", Type.Missing, Type.Missing);
                }
                // Cast with as, so a non-mail item leaves mailItem null and the next access
                // throws.
                mailItem = outlook.CreateItem(Outlook.OlItemType.olMailItem) as Outlook.MailItem;

                // On tente de trouver l'adresse de l'expéditeur sur une des messageries configurées dans Outlook
                DefineSender(ref mailItem);

                mailItem.Subject = procedureTraitement.RemplacerVariables(objet);
                // The plain body is set first. For HTML, HTMLBody is then filled from the same
                // substituted template.
                mailItem.Body = procedureTraitement.RemplacerVariables(message);
                // A code page number; 0 keeps Outlook's default.
                if (encodage != 0)
                    mailItem.InternetCodepage = encodage;
                mailItem.BodyFormat = (typeContenu == EMailTypeContenu.HTML ? Outlook.OlBodyFormat.olFormatHTML : Outlook.OlBodyFormat.olFormatPlain);
                if (typeContenu == EMailTypeContenu.HTML)
                    mailItem.HTMLBody = procedureTraitement.RemplacerVariables(message);

                // On sépare les modèles de chemins placés sur des lignes distinctes
                foreach (string pattern in procedureTraitement.RemplacerVariables(fichiersJoints).Split(new string[] { _lineBreak }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Same attachment rule as the SMTP path, except that no content type is given.
                    // Only existing files are added.
                    List<string> filesPaths = new List<string>();
                    // On regarde s'il n'y a pas des Wildcards dans le nom du fichier, les caractères * et ? (cf. LikeOperator.LikeString pour explications)
                    if (pattern.Contains(@"*") || pattern.Contains(@"?"))
                    {
                        try
                        {
                            filesPaths.AddRange(Directory.GetFiles(Path.GetDirectoryName(pattern), Path.GetFileName(pattern)));
                        }
                        catch { }
                    }
                    else if (pattern != "")
                        filesPaths.Add(Moteur.ValidateFileName(pattern));
                    // On ajoute chaque fichier joint
                    foreach (string filePath in filesPaths)
                        if (File.Exists(filePath))
                            mailItem.Attachments.Add(filePath, Type.Missing, Type.Missing, Type.Missing);
                }

                // On sépare les noms placés dans les paramètres destinataire, cc et ccc, séparés par des ';'
                foreach (string address in procedureTraitement.RemplacerVariables(destinataire).Split(';'))
                    if (address != "")
                        mailItem.Recipients.Add(address).Type = (int)Outlook.OlMailRecipientType.olTo;
                // Each address becomes a Recipient typed To, CC or BCC; empty pieces are skipped.
                foreach (string address in procedureTraitement.RemplacerVariables(cc).Split(';'))
                    if (address != "")
                        mailItem.Recipients.Add(address).Type = (int)Outlook.OlMailRecipientType.olCC;
                foreach (string address in procedureTraitement.RemplacerVariables(ccc).Split(';'))
                    if (address != "")
                        mailItem.Recipients.Add(address).Type = (int)Outlook.OlMailRecipientType.olBCC;

                // Any other MailPriority value leaves Outlook's default importance.
                switch (importance)
                {
                    case MailPriority.Normal:
                        mailItem.Importance = Outlook.OlImportance.olImportanceNormal;
                        break;
                    case MailPriority.Low:
                        mailItem.Importance = Outlook.OlImportance.olImportanceLow;
                        break;
                    case MailPriority.High:
                        mailItem.Importance = Outlook.OlImportance.olImportanceHigh;
                        break;
                }

                if (accuseReception)
                    mailItem.OriginatorDeliveryReportRequested = true;

                if (confirmationLecture)
                    mailItem.ReadReceiptRequested = true;

                // Display opens the compose window, Save stores the item without sending it, and
                // Send sends it. Any other option does none of these.
                switch (outlookOption)
                {
                    case EmailOutlookOption.Display:
                        // Affichage : Utilisation de Display
                        ((Outlook._MailItem)mailItem).Display(Type.Missing);
                        break;
                    case EmailOutlookOption.Save:
                        // Enregistrement : Utilisation de Save
                        mailItem.Save();
                        break;
                    case EmailOutlookOption.Send:
                        // Envoi : Utilisation de Send
                        mailItem.Send();
                        break;
                }
            }
            finally
            {
                // Only the local references are cleared. The Outlook instance, including one
                // started above, is left running.
                if (mailItem != null)
                    mailItem = null;
                if (outlook != null)
                    outlook = null;
            }
        }

        /// <summary>
        /// Envoi (ouverture de fenêtre de composition) de mail via le client défini par défaut sur le poste.
        /// </summary>
        private void sendByMailClient()
        {
            // This mode only uses the To addresses; CC, BCC, importance and receipts are not
            // passed to the mail client.
            List<string> tosAdresses = new List<string>();
            foreach (string address in procedureTraitement.RemplacerVariables(destinataire).Split(';'))
                if (address != "")
                    tosAdresses.Add(address);

            string subject, body, attachment;
            subject = procedureTraitement.RemplacerVariables(objet);
            body = procedureTraitement.RemplacerVariables(message);
            attachment = "";

            // On sépare les modèles de chemins placés sur des lignes distinctes
            foreach (string pattern in procedureTraitement.RemplacerVariables(fichiersJoints).Split(new string[] { _lineBreak }, StringSplitOptions.RemoveEmptyEntries))
            {
                List<string> filesPaths = new List<string>();
                // On regarde s'il n'y a pas des Wildcards dans le nom du fichier, les caractères * et ? (cf. LikeOperator.LikeString pour explications)
                if (pattern.Contains(@"*") || pattern.Contains(@"?"))
                {
                    try
                    {
                        filesPaths.AddRange(Directory.GetFiles(Path.GetDirectoryName(pattern), Path.GetFileName(pattern)));
                    }
                    catch { }
                }
                else if (pattern != "")
                    filesPaths.Add(Moteur.ValidateFileName(pattern));
                // Only the first resolved file is kept, and unlike the other modes its existence
                // is not checked.
                if (filesPaths.Count > 0)
                {
                    attachment = filesPaths[0];
                    break;
                }
            }

            // Subject and body are percent-encoded, e.g. "Facture 12" becomes "Facture%2012". The
            // recipients, joined with ';', and the attachment path are inserted as they are.
            System.Diagnostics.Process.Start("mailto:" + String.Join(";", tosAdresses) + "?subject=" + Uri.EscapeDataString(subject ?? "") + "&body=" + Uri.EscapeDataString(body ?? "") + "&Attachment='" + attachment + "'");
        }

        /// <summary>
        /// Tente de trouver dans les configurations d'Outlook l'adresse de l'expéditeur.
        /// </summary>
        /// <param name="mailItem">Mail à envoyer.</param>
        private void DefineSender(ref Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            // The raw setting is tested for emptiness before substitution. Addresses are compared
            // in lower case. With no matching account, Outlook's current sending account stays in
            // place.
            if (!String.IsNullOrEmpty(expediteur))
            {
                // Parse account settings to see if we can find the sender email in there. If so, the mail will be sent using said account.
                string senderEmail = procedureTraitement.RemplacerVariables(expediteur).ToLower();
                Microsoft.Office.Interop.Outlook.Account outlookAccount = null;

                foreach (Microsoft.Office.Interop.Outlook.Account account in mailItem.Application.Session.Accounts)
                    if (account.SmtpAddress.ToLower() == senderEmail)
                    {
                        outlookAccount = account;
                        break;
                    }

                if (outlookAccount != null)
                    mailItem.SendUsingAccount = outlookAccount;
            }
        }

        /// <summary>
        /// Sérialise la définition de l'action.
        /// </summary>
        /// <param name="destination">Conteneur pour la sérialisation.</param>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            // Enums are stored as short numbers; booleans and the code page are stored as they
            // are.
            destination[colonneSenderType] = short.Parse(senderType.ToString("d"));
            destination[colonneOutlookOption] = short.Parse(outlookOption.ToString("d"));
            destination[colonneNomServeur] = nomServeur;
            destination[colonneExpediteur] = expediteur;
            destination[colonneDestinataire] = destinataire;
            destination[colonneCC] = cc;
            destination[colonneCCC] = ccc;
            destination[colonneImportance] = short.Parse(importance.ToString("d"));
            destination[colonneAccuseReception] = accuseReception;
            destination[colonneConfirmationLecture] = confirmationLecture;
            destination[colonneObjet] = objet;
            destination[colonneMessage] = message;
            destination[colonneTypeContenu] = short.Parse(typeContenu.ToString("d"));
            destination[colonneFichiersJoints] = fichiersJoints;
            destination[colonneEncodage] = encodage;
            destination[colonneNotifierAdressesIncorrectes] = notifierAdressesIncorrectes;
        }

        /// <summary>
        /// Désérialise la définition de l'action.
        /// </summary>
        /// <param name="source">Conteneur pour la désérialisation.</param>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            // Premier(e) Version/Patch.
            if (source[colonneSenderType] != DBNull.Value)
                senderType = (EmailSenderType)Enum.ToObject(typeof(EmailSenderType), source[colonneSenderType]);

            // Deuxième(e) Version/Patch.
            if (source[colonneOutlookOption] != DBNull.Value)
                outlookOption = (EmailOutlookOption)Enum.ToObject(typeof(EmailOutlookOption), source[colonneOutlookOption]);

            // String columns tolerate DBNull through + "" and load as empty.
            nomServeur = source[colonneNomServeur] + "";
            expediteur = source[colonneExpediteur] + "";
            destinataire = source[colonneDestinataire] + "";
            cc = source[colonneCC] + "";
            ccc = source[colonneCCC] + "";
            // Importance, content type and the two booleans that follow have no DBNull guard, so
            // the row must carry these values. Enum.ToObject throws on DBNull, and so does
            // unboxing to Boolean.
            importance = (MailPriority)Enum.ToObject(typeof(MailPriority), source[colonneImportance]);
            accuseReception = (Boolean)source[colonneAccuseReception];
            confirmationLecture = (Boolean)source[colonneConfirmationLecture];
            objet = source[colonneObjet] + "";
            message = source[colonneMessage] + "";
            typeContenu = (EMailTypeContenu)Enum.ToObject(typeof(EMailTypeContenu), source[colonneTypeContenu]);
            fichiersJoints = source[colonneFichiersJoints] + "";

            // Deuxième(e) Version/Patch.
            if (source[colonneEncodage] != DBNull.Value)
                encodage = (int)source[colonneEncodage];

            // Troisième(e) Version/Patch.
            notifierAdressesIncorrectes = (Boolean)source[colonneNotifierAdressesIncorrectes];
        }

        /// <summary>
        /// Retourne une copie de cette instance.
        /// </summary>
        /// <returns>Copie créée.</returns>
        public override object Clone()
        {
            // The cast relies on the factory returning an ActionEMail for the EMail nature. Every
            // field is copied here, so a new field must be added too.
            ActionEMail clone = (ActionEMail)base.Clone();
            clone.senderType = senderType;
            clone.outlookOption = outlookOption;
            clone.nomServeur = nomServeur;
            clone.expediteur = expediteur;
            clone.destinataire = destinataire;
            clone.cc = cc;
            clone.ccc = ccc;
            clone.importance = importance;
            clone.accuseReception = accuseReception;
            clone.confirmationLecture = confirmationLecture;
            clone.objet = objet;
            clone.message = message;
            clone.typeContenu = typeContenu;
            clone.fichiersJoints = fichiersJoints;
            clone.encodage = encodage;
            clone.notifierAdressesIncorrectes = notifierAdressesIncorrectes;
            return clone;
        }

        #endregion
    }
}
