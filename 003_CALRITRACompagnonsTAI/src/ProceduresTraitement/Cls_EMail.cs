namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Types possibles d'un mail
    /// </summary>
    public enum EMailTypeContenu
    {
        /// <summary>
        /// Mail de type texte
        /// </summary>
        Texte,

        /// <summary>
        /// Mail de type html
        /// </summary>
        HTML
    }

    /// <summary>
    /// Options d'utilisation d'un émetteur de mail Outlook
    /// </summary>
    public enum EmailOutlookOption
    {
        /// <summary>
        /// With no explicit values, Send = 0 is the default, so an unset option sends the mail
        /// instead of displaying or saving it.
        /// </summary>
        Send,
        Display,
        Save
    }

    /// <summary>
    /// Type d'émetteur de mail.
    /// </summary>
    public enum EmailSenderType
    {
        /// <summary>
        /// SMTP provider
        /// </summary>
        SMTPServer = 0,

        /// <summary>
        /// Fournisseur MS Outlook
        /// </summary>
        Outllook = 1,

        /// <summary>
        /// Associal selon abonnement du client
        /// </summary>
        MailClient = 2
    }
}
