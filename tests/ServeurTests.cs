using System;
using System.IO;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class ServeurTests
    {
        [Fact]
        public void LaLicenceRefuseeEnvoieLeTravailAuxErreurs()
        {
            string dossier = Travaux.NouveauDossier();
            string configuration = Path.Combine(dossier, "CompagnonTAI.conf");
            Moteur.Dossier = dossier;
            Moteur.NomServeurSMTPAlertes = "";
            Moteur.SauverConfiguration(configuration);
            Moteur.Initialiser(configuration);
            string reception = Moteur.DossierReception;
            Travaux.EcrireInf(reception, "JOB");
            Travaux.EcrireSpool(reception, "JOB");

            Exception refus = Assert.ThrowsAny<Exception>(() => Moteur.TraiterTravailImpression(reception, "JOB"));

            Assert.Equal("Utilisateur non autorisé à utiliser les services de TAI.", refus.Message);
            Assert.Empty(Directory.GetFiles(reception));
            string erreur = Assert.Single(Directory.GetFiles(Path.Combine(dossier, "Erreurs"), "*" + Moteur.ExtensionFichierErreur));
            Assert.Contains("Utilisateur non autorisé", File.ReadAllText(erreur));
            Assert.True(File.Exists(Path.ChangeExtension(erreur, ".inf")));
        }
    }
}
