/*
 * Gives, once per batch, the email address of the user who sent the print job, looked up among the
 * engine's authorized users. The address stays pending until ValiderCalcul confirms it.
 */
using System.Xml.Serialization;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class VariablePrintingUserEmail : Variable
    {
        private string valeur = "";
        private string valeurCalculee = "";

        public VariablePrintingUserEmail()
        {
            nom = "Email de l'utilisateur de l'impression";
            nature = NatureVariable.Systeme;
            type = TypeVariable.Texte;
            numeroOrdre = 0;
        }

        public override object Valeur
        {
            get { return valeur; }
        }

        public override object ValeurCalculee
        {
            get { return valeurCalculee; }
        }

        public override TimeOfAssessmentVariable TimeOfAssessment
        {
            get { return TimeOfAssessmentVariable.Batch; }
        }

        /// <summary>
        /// An unknown user gives empty text, and appending "" also turns a null email into empty
        /// text.
        /// </summary>
        public override void Calculer(Page page)
        {
            valeurCalculee = (Moteur.AuthorizedUsers.Exists(page.TravailImpression.Utilisateur) ? Moteur.AuthorizedUsers[page.TravailImpression.Utilisateur].Email : "") + "";
        }

        public override void ValiderCalcul()
        {
            // Always confirms the result, so a batch from an unknown user clears the previous
            // address.
            valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            valeur = "";
        }
    }
}
