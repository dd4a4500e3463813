/*
 * Checks that TravailImpression reads a job from the .inf header and the .emf spool file written
 * by the test helpers. It also checks the message it throws when either file is missing.
 */
using System.IO;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class TravailImpressionTests
    {
        [Fact]
        public void OuvreUnTravailDepuisSonInfEtSonSpool()
        {
            string dossier = Travaux.NouveauDossier();
            // Ouvrir writes both files with the helper's default values, so the expected name,
            // signature, user, copies and page range below are those defaults.
            using (TravailImpression travail = Travaux.Ouvrir(dossier, "JOB1", "Factures", "Relances"))
            {
                Assert.Equal(FormatTravailImpression.EMF, travail.Format);
                Assert.Equal("Facture 42", travail.Nom);
                Assert.Equal("SIG", travail.Signature);
                Assert.Equal("jdupont", travail.Utilisateur);
                // The procedure names are written as a NUL-separated UTF-16 list and must come
                // back in the same order.
                Assert.Equal(new[] { "Factures", "Relances" }, travail.ProceduresCibles);
                Assert.Equal(1, travail.PagesCiblesDe);
                Assert.Equal(3, travail.PagesCiblesA);
                Assert.Equal(2, travail.Parametres.Copies);
                Assert.Equal(TravauxImpression.OrientationImpression.Portrait, travail.Parametres.Orientation);
                // The spool file holds only its header, so there is no page to read.
                Assert.Null(travail.LirePage());
            }
        }

        [Fact]
        public void RefuseUnTravailSansInfOuSansSpool()
        {
            string dossier = Travaux.NouveauDossier();
            // With neither file present, the message names the .inf, so the .inf is looked for
            // first. Writing only the .inf then makes the .emf the missing one.
            Assert.Equal("Fichier d'informations (.inf) introuvable.", Assert.Throws<TravailImpressionException>(() => new TravailImpression(dossier, "ABSENT")).Message);
            Travaux.EcrireInf(dossier, "SANSEMF");
            Assert.Equal("Fichier des données (.emf) introuvable.", Assert.Throws<TravailImpressionException>(() => new TravailImpression(dossier, "SANSEMF")).Message);
        }
    }
}
