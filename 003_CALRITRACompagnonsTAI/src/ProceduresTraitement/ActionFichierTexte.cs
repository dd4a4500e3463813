using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Fichier texte de peu d'importance car gestion par PCL/Autoscript et l'envoi directe à l'impression
    /// </summary>
    /// <since>2004-06-27</since>
    public class ActionFichierTexte : Action
    {
        // Définition des noms des colonnes
        private const string colonneIdProcedure = "idProcedure";
        private const string colonneIdAction = "idAction";
        private const string colonneDestination = "destination";
        private const string colonneEncodage = "encodage";
        private const string colonneTexte = "texte";
        private const string colonneAjouter = "ajouter";

        // Variables internes
        private string destination = "";
        private int encodage;
        private string texte = "";
        private bool ajouter = false; // Ecraser les fichiers

        // ---/ Constructeur

        public ActionFichierTexte()
        {
            Nature = NatureAction.FichierTexte;    // Surcharge la nature de l'action
        } // ActionFichierTexte()


        // ---/ Représentation de l'action sous forme textuelle

        public override string ToString()
        {
            return "Action Fichier texte";
        } // toString()


        /// <summary>
        /// Destination
        /// </summary>
        public string Destination
        {
            get { return destination; }
            set { destination = value; }
        } // Destination
        /// <summary>
        /// Encodage du fichier
        /// </summary>
        public int Encodage
        {
            get { return encodage; }
            set { encodage = value; }
        } // Encodage
        /// <summary>
        /// Texte
        /// </summary>
        public string Texte
        {
            get { return texte; }
            set { texte = value; }
        } // Texte
        public bool Ajouter
        {
            get { return ajouter; }
            set { ajouter = value; }
        } // Ajouter

        // ---/ Méthode dérivée de Action.cs

        /// <summary>
        /// Exécuter l'action
        /// </summary>
        public override void Executer(List<Page> document)
        {
            StreamWriter fichier = null;
            // The path is resolved once, before the directory is created and the file is opened.
            string destinationLocale = Moteur.ValidateFileName(this.procedureTraitement.RemplacerVariables(destination));
            try
            {
                // Créer le répertoire de destination s'il n'existe pas
                FileInfo f = new FileInfo(destinationLocale);
                if (!f.Directory.Exists)
                {
                    f.Directory.Create();
                }
                // Ouvrir le fichier texte pour écriture
                if (encodage == 0)
                {
                    // Utilise l'encodage par défaut
                    fichier = new StreamWriter(destinationLocale, ajouter);
                }
                else
                {
                    fichier = new StreamWriter(destinationLocale, ajouter, Encoding.GetEncoding(encodage));
                }
                // Ecrire le texte dans le fichier
                fichier.Write(this.procedureTraitement.RemplacerVariables(texte));
                fichier.Flush();
                this.procedureTraitement.StoreLastUpdatedFile(destinationLocale);
            }
            finally
            {
                // The writer is released even when writing fails, so the file is not left locked.
                if (fichier != null)
                {
                    fichier.Close();
                    fichier.Dispose();
                }
            }
            // Gestion de l'interface
            OnExecuteInProgress("Fichier : " + destinationLocale);
        } // Executer()


        // Sauvegarder l'action dans une ligne de la table des actions

        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            destination[colonneDestination] = this.destination;
            destination[colonneEncodage] = encodage;
            destination[colonneTexte] = texte;
            destination[colonneAjouter] = ajouter;
        }


        // Charger l'action depuis une ligne de la table des actions

        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);
            destination = "" + source[colonneDestination];
            // The column must hold an Int32, or the unboxing cast throws.
            encodage = (int)source[colonneEncodage];
            texte = "" + source[colonneTexte];
            // Older rows may lack this value. DBNull keeps the default false, which means
            // overwrite.
            if(source[colonneAjouter]!=System.DBNull.Value)
            {
                ajouter = (bool)source[colonneAjouter];
            }
        }

        /// <summary>
        /// Must copy every field kept by SauverDefinition.
        /// </summary>
        public override object Clone()
        {
            ActionFichierTexte action = (ActionFichierTexte)base.Clone();

            action.destination=destination;
            action.encodage=encodage;
            action.texte=texte;
            action.ajouter=ajouter;

            return action;
        }
    }
}
