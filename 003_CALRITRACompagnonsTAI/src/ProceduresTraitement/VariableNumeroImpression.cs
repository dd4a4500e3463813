/*
 * Holds the print job number as a text system variable; it is taken once per batch and stays
 * pending until ValiderCalcul confirms it.
 */
using System.Xml.Serialization;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// System variable holding the job's unique identifier, taken from the job number and evaluated
    /// once per batch.
    /// </summary>
    public class VariableNumeroImpression : Variable
    {
        private string valeur = "";
        private string valeurCalculee = "";

        /// <summary>
        /// Sets a fixed display name, text type and order number 0.
        /// </summary>
        public VariableNumeroImpression()
        {
            nom = "Numéro d'identification unique de l'impression";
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
        /// Takes the number of the page's print job; the page's own content is not read.
        /// </summary>
        public override void Calculer(Page page)
        {
            valeurCalculee = page.TravailImpression.Numero;
        }

        /// <summary>
        /// Confirms the result even when it is empty, unlike the variables that keep their old
        /// value on a null result.
        /// </summary>
        public override void ValiderCalcul()
        {
            valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            valeur = "";
        }
    }
}
