/*
 * Exposes a system text variable whose value is a new random Guid on each calculation. Calculer
 * puts a Guid in a pending slot and ValiderCalcul commits it. Reinitialiser clears only the
 * committed value.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    class VariableGUID : Variable
    {
        private TimeOfAssessmentVariable timeOfAssessment;

        private Guid valeur = Guid.Empty;
        private Guid valeurCalculee = Guid.Empty;

        public VariableGUID()
        {
            nom = "Numéro d'identification unique (GUID)";
            nature = NatureVariable.Systeme;
            type = TypeVariable.Texte;
            numeroOrdre = 0;
        }

        /// <summary>
        /// Both values are given as 32 hexadecimal digits with no hyphens, the "N" format.
        /// </summary>
        public override object Valeur => valeur.ToString("N");

        public override object ValeurCalculee => valeurCalculee.ToString("N");

        public override TimeOfAssessmentVariable TimeOfAssessment
        {
            // Unlike the print-job system variables, this assessment time is stored and can be
            // set.
            get => timeOfAssessment;
            set
            {
                timeOfAssessment = value;
            }
        }

        public override void Calculer(TravauxImpression.Page page)
        {
            // Each call gives a different Guid, so calculating twice before validating discards
            // the first.
            valeurCalculee = Guid.NewGuid();
        }

        public override void ValiderCalcul()
        {
            valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            valeur = Guid.Empty;
        }
    }
}
