/*
 * Runs one job through the server program's processing step, with the engine configured in a fresh
 * temporary folder. The test expects a job whose user is not authorised to be reported on standard
 * error as "number : message". It also expects the job to leave the reception folder and be kept
 * in the Erreurs folder with its error text and its .inf header.
 */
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
            // The configuration is saved from the static settings above and then read back by
            // Initialiser from the same path, so the reception folder asked for next belongs to
            // this test's folder.
            Moteur.SauverConfiguration(configuration);
            Moteur.Initialiser(configuration);
            string reception = Moteur.DossierReception;
            Travaux.EcrireInf(reception, "JOB");
            Travaux.EcrireSpool(reception, "JOB");

            // The server program prints a job's failure and goes on.
            StringWriter sortie = new StringWriter();
            TextWriter erreurs = Console.Error;
            // Standard error is captured because the failure is printed there, not thrown.
            Console.SetError(sortie);
            try
            {
                Serveur.Program.Traiter("JOB");
            }
            finally
            {
                // Restored in finally so that a throwing Traiter does not leave later tests
                // writing into this StringWriter.
                Console.SetError(erreurs);
            }

            // Trim drops the line break that ends the printed line.
            Assert.Equal("JOB : Utilisateur non autorisé à utiliser les services de TAI.", sortie.ToString().Trim());
            Assert.Empty(Directory.GetFiles(reception));
            string erreur = Assert.Single(Directory.GetFiles(Path.Combine(dossier, "Erreurs"), "*" + Moteur.ExtensionFichierErreur));
            Assert.Contains("Utilisateur non autorisé", File.ReadAllText(erreur));
            // The error file and the job's .inf share one base name, so only the extension
            // differs.
            Assert.True(File.Exists(Path.ChangeExtension(erreur, ".inf")));
        }
    }
}
