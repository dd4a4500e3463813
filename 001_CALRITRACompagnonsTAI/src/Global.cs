using System;
using System.IO;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Valeurs communes du poste client.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Configuration de l'utilisateur, chargée au démarrage.
        /// </summary>
        public static Configuration Configuration { get; set; }

        /// <summary>
        /// Nom de l'application (source du journal des événements).
        /// </summary>
        public static string ApplicationName
        {
            get { return "CompagnonTAI"; }
        }

        public static string ApplicationTitle
        {
            get { return "Compagnon T.A.I."; }
        }

        /// <summary>
        /// Compte de l'utilisateur qui a lancé l'application (DOMAINE\utilisateur).
        /// </summary>
        public static string UserApplicationLauncher
        {
            get { return Environment.UserDomainName + @"\" + Environment.UserName; }
        }

        /// <summary>
        /// Dossier des données communes de l'application.
        /// </summary>
        public static string CommonApplicationData
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALRITRA", "Compagnon TAI"); }
        }

        /// <summary>
        /// Dossier où l'imprimante TAI dépose les travaux d'impression de l'utilisateur.
        /// </summary>
        public static string PrintsFolder
        {
            get { return Path.Combine(CommonApplicationData, "Impressions", Environment.UserName); }
        }

        public static bool AnimateDialogs
        {
            get { return true; }
        }
    }
}
