/*
 * Defines a variable whose value is the scalar returned by a SQL query run on one of the engine's
 * named data sources. Its definition, the source name and the query text, is saved to and loaded
 * from a DataRow and copied on Clone. Calculer substitutes other variables into the query, runs it
 * and keeps the result pending. ValiderCalcul then commits it, and Reinitialiser clears the
 * committed value.
 */
using System.Data;
using System.Data.Common;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class VariableSQL : Variable
    {
        private object valeur;
        private object valeurCalculee;

        private const string colonneNomSourceDonnees = "nomSourceDonnees";
        private string nomSourceDonnees = "";
        private const string colonneRequeteSQL = "requeteSQL";
        private string requeteSQL = "";

        public VariableSQL():base()
        {
            nature = NatureVariable.SQL;
        }

        public string NomSourceDonnees
        {
            get
            {
                return nomSourceDonnees;
            }

            set
            {
                nomSourceDonnees = value;
            }
        }

        public string RequeteSQL
        {
            get
            {
                return requeteSQL;
            }

            set
            {
                requeteSQL = value;
            }
        }

        public override object Valeur
        {
            get
            {
                // A null value is shown as an empty string, so this getter never returns null.
                if (valeur != null)
                    return valeur;
                else
                    return "";
            }
        }

        public override object ValeurCalculee
        {
            get
            {
                if (valeurCalculee != null)
                    return valeurCalculee;
                else
                    return "";
            }
        }

        public override bool UseVariable(Variable variable)
        {
            // Finds a dependency by looking for the other variable's name in braces: a variable
            // named Total is used when the query contains {Total}. The match is case-sensitive.
            return requeteSQL.Contains("{"+ variable.Nom + "}");
        }

        public override void Calculer(TravauxImpression.Page page)
        {
            // Clearing first means that a failed lookup or a failed query leaves no pending
            // result, so the next ValiderCalcul keeps the previous value.
            valeurCalculee = null;

            if (!Moteur.SourcesDonnees.ContainsKey(nomSourceDonnees))
                throw new VariableException("Le nom d'itentification de la source de données est inconnu.");

            DbConnection maConnexion = null;
            DbCommand maCommande = null;

            try
            {
                maConnexion = Moteur.SourcesDonnees[nomSourceDonnees].Connexion();

                maConnexion.Open();

                maCommande = maConnexion.CreateCommand();

                // Placeholders are replaced before execution. The flag tells the replacement
                // whether this variable is assessed per page.
                maCommande.CommandText = ProcedureTraitement.RemplacerVariables(requeteSQL,TimeOfAssessment==TimeOfAssessmentVariable.Page);
                // ExecuteScalar returns the first column of the first row. When no row comes back
                // it returns null, and the previous value is kept on validation.
                valeurCalculee = maCommande.ExecuteScalar();
            }
            finally
            {
                // The null checks cover an exception thrown before the command or connection was
                // assigned. This cleanup runs whether or not the query succeeded.
                if (maCommande != null)
                    maCommande.Dispose();
                if (maConnexion != null)
                {
                    maConnexion.Close();
                    maConnexion.Dispose();
                }
            }
        }

        public override void ValiderCalcul()
        {
            if (valeurCalculee != null)
                valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            valeur = null;
        }

        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);

            destination[colonneNomSourceDonnees] = nomSourceDonnees;
            destination[colonneRequeteSQL] = requeteSQL;
        }

        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            // Concatenating with an empty string turns a null or DBNull cell into an empty string.
            nomSourceDonnees = "" + source[colonneNomSourceDonnees];
            requeteSQL = "" + source[colonneRequeteSQL];
        }

        public override object Clone()
        {
            VariableSQL clone;

            // The source name and query are set explicitly on the copy made by the base class.
            clone = (VariableSQL)base.Clone();

            clone.nomSourceDonnees = nomSourceDonnees;
            clone.requeteSQL = requeteSQL;

            return clone;
        }

    }
}
