/*
 * Defines three system variables that each copy one property of the print job that owns the
 * current page: its date and time, its name and its signature. Each one reports
 * TimeOfAssessmentVariable.Batch, and that value cannot be set. They all follow the same cycle.
 * Calculer reads the job into a pending value and ValiderCalcul commits it. Reinitialiser returns
 * the committed value to its initial default and leaves the pending one as it is.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    class VariableDateHeureImpression : Variable
    {
        /// <summary>
        /// Both fields start at the same fixed date, which Reinitialiser restores.
        /// </summary>
        private DateTime valeur = new DateTime(2000, 1, 1, 0, 0, 0);
        private DateTime valeurCalculee = new DateTime(2000, 1, 1, 0, 0, 0);

        public VariableDateHeureImpression()
        {
            nom = "Date/heure de l'impression";
            nature = NatureVariable.Systeme;
            type = TypeVariable.DateHeure;
            numeroOrdre = 0;
        }

        public override object Valeur => valeur;
        public override object ValeurCalculee => valeurCalculee;
        public override TimeOfAssessmentVariable TimeOfAssessment => TimeOfAssessmentVariable.Batch;

        public override void Calculer(TravauxImpression.Page page)
        {
            // Needs a non-null page and print job. A null page throws before anything is stored.
            valeurCalculee = page.TravailImpression.DateHeure;
        }

        public override void ValiderCalcul()
        {
            valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            valeur = new DateTime(2000, 1, 1, 0, 0, 0);
        }
    }

    class VariableNomImpression : Variable
    {
        private string valeur = "";
        private string valeurCalculee = "";

        public VariableNomImpression()
        {
            nom = "Nom de l'impression";
            nature = NatureVariable.Systeme;
            type = TypeVariable.Texte;
            numeroOrdre = 0;
        }

        public override object Valeur => valeur;
        public override object ValeurCalculee => valeurCalculee;
        public override TimeOfAssessmentVariable TimeOfAssessment => TimeOfAssessmentVariable.Batch;

        public override void Calculer(TravauxImpression.Page page)
        {
            // The name is taken as it is. If the job's name is null, Valeur returns null after
            // validation, unlike the empty-string default.
            valeurCalculee = page.TravailImpression.Nom;
        }

        public override void ValiderCalcul()
        {
            valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            valeur = "";
        }
    }

    class VariableSignatureImpression : Variable
    {
        private string valeur = "";
        private string valeurCalculee = "";

        public VariableSignatureImpression()
        {
            nom = "Signature de l'impression";
            nature = NatureVariable.Systeme;
            type = TypeVariable.Texte;
            numeroOrdre = 0;
        }

        public override object Valeur => valeur;
        public override object ValeurCalculee => valeurCalculee;
        public override TimeOfAssessmentVariable TimeOfAssessment => TimeOfAssessmentVariable.Batch;

        public override void Calculer(TravauxImpression.Page page)
        {
            // As with the name, a null signature is passed through unchanged.
            valeurCalculee = page.TravailImpression.Signature;
        }

        public override void ValiderCalcul()
        {
            valeur = valeurCalculee;
        }

        public override void Reinitialiser()
        {
            // Resetting to an empty string matches the field initializer, so after a reset Valeur
            // reads as it does on a new instance.
            valeur = "";
        }
    }
}
