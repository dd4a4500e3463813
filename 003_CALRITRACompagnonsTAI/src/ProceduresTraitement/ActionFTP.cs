/*
 * Runs one FTP operation as a step of a processing procedure against a server selected by name in
 * Moteur.ServeursFTP. Executer opens that server's client, performs the configured command with
 * parametre1 and parametre2 resolved through procedureTraitement.RemplacerVariables, and always
 * closes the client afterwards. SauverDefinition, ChargerDefinition and Clone copy the five
 * settings to and from a DataRow or a new instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Actions de l'outil FTP Transfer.
    /// </summary>
    public class ActionFTP : Action
    {
        // Noms de colonnes
        const string colonneNomServeurFTP = "nomServeurFTP";
        const string colonneCommande = "commande";
        const string colonneParametre1 = "parametre1";
        const string colonneParametre2 = "parametre2";
        const string colonneRemplacer = "remplacer";

        /// <summary>
        /// Selects the operation; how parametre1 and parametre2 are used depends on it, and
        /// remplacer matters only for downloads.
        /// </summary>
        FTPCommande commande;
        bool remplacer;
        string nomServeurFTP = "";
        string parametre1 = "";
        string parametre2 = "";

        public ActionFTP()
        {
            nature = NatureAction.FTP;
        }

        /// <summary>
        /// Obtient une représentation de l'objet sous forme de texte.
        /// </summary>
        /// <returns>Retourne une chaîne de caractères qui représente l'objet actuel.</returns>
        public override string ToString()
        {
            return "Action FTP";
        }
        
        /// <summary>
        /// Contient le nom du serveur FTP.
        /// </summary>
        public string NomServeurFTP
        {
            get { return nomServeurFTP; }
            set { nomServeurFTP = value; }
        }
        
        /// <summary>
        /// Contient le commande exécutée.
        /// </summary>
        public FTPCommande Commande
        {
            get { return commande; }
            set { commande = value; }
        }
        
        /// <summary>
        /// Contient le premier paramètre de la commande.
        /// </summary>
        public string Parametre1
        {
            get { return parametre1; }
            set { parametre1 = value; }
        }
        
        /// <summary>
        /// Contient le second paramètre de la commande.
        /// </summary>
        public string Parametre2
        {
            get { return parametre2; }
            set { parametre2 = value; }
        }
        
        public bool Remplacer
        {
            get { return remplacer; }
            set { remplacer = value; }
        }
        
        /// <summary>
        /// Execute l'action.
        /// </summary>
        /// <param name="document">Tableau à 3 dimensions du document en cours de traitement contenant les données du document.</param>
        public override void Executer(List<Page> document)
        {
            // The server name is checked before anything is opened, so an unknown name raises
            // ActionFTPException without touching any connection.
            if (!Moteur.ServeursFTP.ContainsKey(nomServeurFTP))
            {
                throw new ActionFTPException("Le nom d'itentification du serveur FTP est inconnu.");
            }
            // The client belongs to the shared server entry, not to this action.
            FTPClient clientFTP = Moteur.ServeursFTP[nomServeurFTP].FTPClient;
            // Open sits inside the try, so Close runs whether the open, the command or neither
            // fails.
            try
            {
                clientFTP.Open();
                switch (commande)
                {
                    case FTPCommande.TransfererFichier:
                        // Upload: parametre1 is the local source, passed through
                        // Moteur.ValidateFileName, and parametre2 is the remote destination.
                        clientFTP.SendFile(Moteur.ValidateFileName(procedureTraitement.RemplacerVariables(parametre1)), procedureTraitement.RemplacerVariables(parametre2));
                        break;
                    
                    case FTPCommande.TelechargerFichier:
                        // Download: parametre1 is the remote source and parametre2 the local
                        // destination; remplacer is passed to ReceiveFile along with them.
                        clientFTP.ReceiveFile(
                            procedureTraitement.RemplacerVariables(parametre1),
                            Moteur.ValidateFileName(procedureTraitement.RemplacerVariables(parametre2)),
                            remplacer);
                        // The local path is resolved and validated again with the same calls, then
                        // recorded with the procedure as its last updated file.
                        procedureTraitement.StoreLastUpdatedFile(Moteur.ValidateFileName(procedureTraitement.RemplacerVariables(parametre2)));
                        break;
                    
                    case FTPCommande.SupprimerFichier:
                        clientFTP.DeleteFile(procedureTraitement.RemplacerVariables(parametre1));
                        break;
                    
                    case FTPCommande.RenommerFichier:
                        clientFTP.RenameFile(procedureTraitement.RemplacerVariables(parametre1), procedureTraitement.RemplacerVariables(parametre2));
                        break;
                    
                    case FTPCommande.CreerDossier:
                        // Creating a folder that already exists is skipped, as is deleting one
                        // that does not exist.
                        if (!clientFTP.FolderExists(procedureTraitement.RemplacerVariables(parametre1)))
                        {
                            clientFTP.CreateFolder(procedureTraitement.RemplacerVariables(parametre1));
                        }
                        break;
                    
                    case FTPCommande.SupprimerDossier:
                        if (clientFTP.FolderExists(procedureTraitement.RemplacerVariables(parametre1)))
                        {
                            clientFTP.DeleteFolder(procedureTraitement.RemplacerVariables(parametre1));
                        }
                        break;
                }
            }
            finally
            {
                // Runs after every command, including after a thrown exception.
                clientFTP.Close();
            }
        }
        
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
                        
            destination[colonneNomServeurFTP] = this.NomServeurFTP;
            // The command is stored as its Int16 number through the enum's numeric string form.
            destination[colonneCommande] = Int16.Parse(this.Commande.ToString("d"));
            destination[colonneParametre1] = this.Parametre1;
            destination[colonneParametre2] = this.Parametre2;
            destination[colonneRemplacer] = this.Remplacer;
        }
        
        /// <summary>
        /// The remplacer column is unboxed straight to bool, so a DBNull there throws
        /// InvalidCastException; the command number is converted with Enum.ToObject.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            this.NomServeurFTP = source[colonneNomServeurFTP].ToString();
            this.Commande = (FTPCommande)Enum.ToObject(typeof(FTPCommande), source[colonneCommande]);
            this.Parametre1 = source[colonneParametre1].ToString();
            this.Parametre2 = source[colonneParametre2].ToString();
            this.Remplacer = (bool)source[colonneRemplacer];
        }

        /// <summary>
        /// Copies the five settings into the object returned by base.Clone.
        /// </summary>
        public override object Clone()
        {
            ActionFTP nouvelleAction = (ActionFTP)base.Clone();
            
            nouvelleAction.nomServeurFTP = this.nomServeurFTP;
            nouvelleAction.commande = this.commande;
            nouvelleAction.parametre1 = this.parametre1;
            nouvelleAction.parametre2 = this.parametre2;
            nouvelleAction.remplacer = this.remplacer;

            return nouvelleAction;
        }
    }
}
