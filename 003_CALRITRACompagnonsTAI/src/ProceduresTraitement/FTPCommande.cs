namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// The values are explicit from 0 to 5; 0 (TransfererFichier) is the default when nothing is
    /// set.
    /// </summary>
    public enum FTPCommande
    {
        /// <summary>
        /// Transférer fichier sur un FTP
        /// </summary>
        TransfererFichier = 0,

        /// <summary>
        /// Télécharger fichier sur un FTP
        /// </summary>
        TelechargerFichier = 1,

        /// <summary>
        /// Supprimer fichier sur un FTP
        /// </summary>
        SupprimerFichier = 2,

        /// <summary>
        /// Renommer fichier sur un FTP
        /// </summary>
        RenommerFichier = 3,

        /// <summary>
        /// Créer dossier sur un FTP
        /// </summary>
        CreerDossier = 4,

        /// <summary>
        /// Supprimer dosiser sur un FTP
        /// </summary>
        SupprimerDossier = 5
    }
}
