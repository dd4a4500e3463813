/*
 * Applies file operations (delete, rename, move, copy) to one file or to every file matching a
 * wildcard pattern, as an action step of a processing procedure. Executer resolves variables in
 * the path through the owning procedure, runs the chosen operations in a fixed order on each file,
 * and records renamed, moved and copied paths with StoreLastUpdatedFile. Only the last operation's
 * message is reported through OnExecuteInProgress. SauverDefinition and ChargerDefinition write
 * and read the settings to and from a DataRow, using the column names declared below.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionGererFichier : Action
    {
        public ActionGererFichier()
        {
            Nature = NatureAction.GererFichier;
        }

        public override string ToString()
        {
            return "Action Gérer un fichier";
        }

        /// <summary>
        /// Path of the target file, or a pattern containing * or ?; variables are resolved only
        /// when Executer runs.
        /// </summary>
        private string fichier = "";
        public string Fichier
        {
            get { return fichier; }
            set { fichier = value; }
        }

        private bool supprimer = false;
        public bool Supprimer
        {
            get { return supprimer; }
            set { supprimer = value; }
        }

        private string renommerEn = "";
        public string RenommerEn
        {
            get { return renommerEn; }
            set { renommerEn = value; }
        }

        private string deplacerVers = "";
        public string DeplacerVers
        {
            get { return deplacerVers; }
            set { deplacerVers = value; }
        }

        private string copierVers = "";
        public string CopierVers
        {
            get { return copierVers; }
            set { copierVers = value; }
        }

        /// <summary>
        /// The document pages are not used. Each file goes through delete, rename, move, then copy,
        /// in that order, and each enabled step acts on the path left by the one before it.
        /// </summary>
        public override void Executer(List<Page> document)
        {
            String resultat = "";
            string var;

            try
            {
                List<string> ListeFichiers = new List<string>();
                var = procedureTraitement.RemplacerVariables(fichier);
                // A pattern is split into folder and file mask, so "C:\In\*.pdf" lists every .pdf
                // directly in C:\In.
                if (var.Contains("*") || var.Contains("?"))
                {
                    try
                    {
                        // Any failure here, such as a missing folder, is swallowed and leaves the
                        // list empty, which ends with the "Aucun traitement généré." message.
                        ListeFichiers.AddRange(Directory.GetFiles(Path.GetDirectoryName(var), Path.GetFileName(var)));
                    }
                    catch { }
                }
                else { ListeFichiers.Add(var); }

                foreach (string f in ListeFichiers)
                {
                    // Tracks where the file currently sits, so that a move after a rename takes
                    // the renamed file.
                    string chemin = f;
                    if (supprimer)
                    {
                        File.Delete(Moteur.ValidateFileName(f));
                        resultat = "Fichier <" + f + "> supprimé.";
                    }

                    if (renommerEn.Trim() != "")
                    {
                        // RenommerEn gives only a new name; the file stays in its current folder.
                        string s = Moteur.ValidateFileName(this.procedureTraitement.RemplacerVariables(renommerEn));
                        File.Move(chemin, Path.GetDirectoryName(chemin) + "\\" + s);
                        chemin = Path.GetDirectoryName(chemin) + "\\" + s;
                        procedureTraitement.StoreLastUpdatedFile(chemin);
                        resultat = "Fichier <" + f + "> renommé en <" + s + ">.";
                    }

                    if (deplacerVers.Trim() != "")
                    {
                        string s = Moteur.ValidateFileName(this.procedureTraitement.RemplacerVariables(deplacerVers));
                        // The destination folder is created before the move if it does not exist.
                        string dossier = Path.GetFileName(s) == "" ? s : Path.GetDirectoryName(s);
                        if (!string.IsNullOrEmpty(dossier) && !Directory.Exists(dossier))
                            Directory.CreateDirectory(dossier);
                        // When the destination names a folder, the file keeps its name: with
                        // "C:\Arch" as an existing folder and chemin "C:\In\a.pdf", s becomes
                        // "C:\Arch\a.pdf".
                        if (Path.GetFileName(s) == "" || Directory.Exists(s))
                            s = s + "\\" + Path.GetFileName(chemin);

                        File.Move(chemin, s);
                        chemin = s;
                        procedureTraitement.StoreLastUpdatedFile(s);
                        resultat = "Fichier <" + f + "> déplacé vers <" + s + ">.";
                    }

                    if (copierVers.Trim() != "")
                    {
                        string s = Moteur.ValidateFileName(this.procedureTraitement.RemplacerVariables(copierVers));
                        // File.Copy without the overwrite flag throws IOException if s already
                        // exists; the copy does not change chemin.
                        File.Copy(chemin, s);
                        procedureTraitement.StoreLastUpdatedFile(s);
                        resultat = "Fichier <" + f + "> copié vers <" + s + ">.";
                    }
                }
            }
            catch(IOException exception)
            {
                throw exception;
            }
            catch (UnauthorizedAccessException exception)
            {
                throw exception;
            }

            // resultat stays empty when no file was listed or no operation is enabled.
            if (resultat == "")
            {
                this.OnExecuteInProgress("Aucun traitement généré.");
                return;
            }

            this.OnExecuteInProgress(resultat);
        }

        /// <summary>
        /// Column names shared by SauverDefinition and ChargerDefinition; the DataRow must contain
        /// each of them.
        /// </summary>
        private const string colonneIdProcedure = "idProcedure";
        private const string colonneIdAction = "idAction";
        private const string colonneFichier = "fichier";
        private const string colonneSupprimer = "supprimer";
        private const string colonneRenommerEn = "renommerEn";
        private const string colonneDeplacerVers = "deplacerVers";
        private const string colonneCopierVers = "copierVers";

        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            destination[colonneFichier] = fichier;
            destination[colonneSupprimer] = supprimer;
            destination[colonneRenommerEn] = renommerEn;
            destination[colonneDeplacerVers] = deplacerVers;
            destination[colonneCopierVers] = copierVers;
        }

        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);
            // Concatenating with "" turns a DBNull value into an empty string.
            fichier = "" + source[colonneFichier];
            // Unlike the strings, this cast needs a real boolean in the column and throws on
            // DBNull.
            supprimer = (bool)source[colonneSupprimer];
            renommerEn = "" + source[colonneRenommerEn];
            deplacerVers = "" + source[colonneDeplacerVers];
            copierVers = "" + source[colonneCopierVers];
        }

        public override object Clone()
        {
            // The base class produces the copy; the lines below then set this action's settings on
            // it.
            ActionGererFichier copie = (ActionGererFichier)base.Clone();
            copie.fichier = fichier;
            copie.supprimer = supprimer;
            copie.renommerEn = renommerEn;
            copie.deplacerVers = deplacerVers;
            return copie;
        }
    }
}
