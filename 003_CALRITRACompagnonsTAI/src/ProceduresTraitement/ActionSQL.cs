using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Action SQL.
    /// </summary>
    public class ActionSQL : Action
    {
        private const string colonneNomSourceDonnees = "nomSourceDonnees";
        private const string colonneInstructionSQL = "instructionSQL";

        /// <summary>
        /// Nom d'identification de la source de données.
        /// </summary>
        private string nomSourceDonnees = "";

        /// <summary>
        /// Instruction SQL à exécuter sur la source de données.
        /// </summary>
        private string instructionSQL = "";

        /// <summary>
        /// Constructeur.
        /// </summary>
        public ActionSQL() : base()
        {
            // Base Clone recreates the action from this nature, which is how a copy stays an
            // ActionSQL.
            nature = NatureAction.SQL;
        }

        /// <summary>
        /// Représente la valeur de cet objet sous la forme d'un objet <see cref="Type">String</see>.
        /// </summary>
        /// <returns>Une <see cref="Type">String</see> qui représente la valeur de cet objet <see cref="Type">Object</see>.</returns>
        public override string ToString()
        {
            return "Action SQL";
        }

        /// <summary>
        /// Nom d'identification de la source de données.
        /// </summary>
        public string NomSourceDonnees
        {
            get { return nomSourceDonnees; }
            set { nomSourceDonnees = value; }
        }

        /// <summary>
        /// Instruction SQL à exécuter sur la source de données.
        /// </summary>
        public string InstructionSQL
        {
            get { return instructionSQL; }
            set { instructionSQL = value; }
        }

        /// <summary>
        /// Exécution de l'action.
        /// </summary>
        /// <param name="document">Document à traiter.</param>
        public override void Executer(List<Page> document)
        {
            // An unknown name throws before any connection is created.
            if (!Moteur.SourcesDonnees.ContainsKey(nomSourceDonnees))
                throw new ActionSQLException("Le nom d'itentification de la source de données est inconnu.");
            // Each execution opens its own connection, runs one command and closes it in the
            // finally block.
            DbConnection connexion = Moteur.SourcesDonnees[nomSourceDonnees].Connexion();
            DbCommand commande = null;
            try
            {
                connexion.Open();
                commande = connexion.CreateCommand();
                // Variables are substituted into the statement text, which is then run with
                // ExecuteNonQuery; any rows it returns are not read.
                commande.CommandText = procedureTraitement.RemplacerVariables(instructionSQL);
                commande.ExecuteNonQuery();
            }
            finally
            {
                if (commande != null)
                    commande.Dispose();
                if (connexion != null)
                {
                    connexion.Close();
                    connexion.Dispose();
                }
            }

            // Reported only on success. A failure propagates after cleanup without this message.
            OnExecuteInProgress("Instruction SQL exécutée sur la source de données <" + nomSourceDonnees + ">.");
        }

        /// <summary>
        /// Sérialise la définition de l'action.
        /// </summary>
        /// <param name="destination">Conteneur pour la sérialisation.</param>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            destination[colonneNomSourceDonnees] = nomSourceDonnees;
            destination[colonneInstructionSQL] = instructionSQL;
        }

        /// <summary>
        /// Désérialise la définition de l'action.
        /// </summary>
        /// <param name="source">Conteneur pour la désérialisation.</param>
        public override void ChargerDefinition(DataRow source)
        {
            // DBNull columns load as empty strings.
            base.ChargerDefinition(source);
            nomSourceDonnees = source[colonneNomSourceDonnees] + "";
            instructionSQL = source[colonneInstructionSQL] + "";
        }

        /// <summary>
        /// Retourne une copie de cette instance.
        /// </summary>
        /// <returns>Copie créée.</returns>
        public override object Clone()
        {
            // Both fields must be copied here because base Clone only copies the common ones.
            ActionSQL clone = (ActionSQL)base.Clone();
            clone.nomSourceDonnees = nomSourceDonnees;
            clone.instructionSQL = instructionSQL;
            return clone;
        }
    }
}
