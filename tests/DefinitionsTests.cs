/*
 * Checks that definitions survive a save and a reload unchanged: a processing procedure, an SMTP
 * server, a data source, an FTP server and the users file. Each one is written through its
 * SauverDefinition, read back through ChargerDefinition and then written again or compared field
 * by field. The last fact saves an engine configuration and a "Procédures" folder of definitions.
 * It then checks that Moteur.Initialiser rebuilds the static Moteur state from them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CALRITRA.Compagnons.TAI.ProceduresTraitement;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class DefinitionsTests
    {
        /// <summary>
        /// Runs the given save method into a memory stream and decodes the result as UTF-8. It then
        /// removes every empty self-closing element, together with the whitespace before it. For
        /// example, "\r\n    &lt;Objet /&gt;" disappears. The text saved before and after a reload
        /// can then be compared as plain strings.
        /// </summary>
        private static string xml(Action<Stream> sauver)
        {
            using (MemoryStream flux = new MemoryStream())
            {
                sauver(flux);
                // An empty text and a missing one are the same value: both load as "".
                return System.Text.RegularExpressions.Regex.Replace(Encoding.UTF8.GetString(flux.ToArray()), @"\s*<\w+ />", "");
            }
        }

        /// <summary>
        /// Wraps a text in a UTF-8 stream, the form that ChargerDefinition reads.
        /// </summary>
        private static MemoryStream flux(string texte)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(texte));
        }

        [Fact]
        public void UneProcedureDeToutesLesNaturesEstRelueALIdentique()
        {
            ProcedureTraitement procedure = new ProcedureTraitement();
            procedure.Description = "Factures clients";
            procedure.Password = "s3cret";
            // Creates one variable of each nature except Systeme, named "V" followed by the
            // nature, such as "VConstante". The condition added below refers to that name.
            foreach (NatureVariable nature in Enum.GetValues(typeof(NatureVariable)).Cast<NatureVariable>().Where(n => n != NatureVariable.Systeme))
                procedure.CreerVariable(nature, "V" + nature);
            // Creates one action of each nature, in the order the enum declares them. The check on
            // relue.Actions relies on that order.
            foreach (NatureAction nature in Enum.GetValues(typeof(NatureAction)))
                procedure.CreerAction(nature).Description = "A" + nature;
            procedure.Conditions.Add(new Condition(procedure) { OperandeGauche = "VConstante", Operateur = OperateurConditionnel.Egal, OperandeDroite = new object[] { "X" } });
            ActionMaileva maileva = (ActionMaileva)procedure.Actions.Single(a => a.Nature == NatureAction.Maileva);
            maileva.InsertionEnveloppeRetour = maileva.GestionElectroniqueAR = "OUI";
            maileva.ReferenceEnveloppeRetour = "ENV-1";

            // The same saved text is both the input of the reload and the expected output of the
            // second save.
            string sauvee = xml(procedure.SauverDefinition);
            ProcedureTraitement relue = new ProcedureTraitement();
            relue.ChargerDefinition(flux(sauvee), "Factures");

            Assert.Equal(sauvee, xml(relue.SauverDefinition));
            // The password is absent from the saved text, yet the reload gives it back. It is
            // therefore stored in another form and restored by ChargerDefinition.
            Assert.DoesNotContain("s3cret", sauvee);
            Assert.Equal("s3cret", relue.Password);
            // Requires the actions to come back in their saved order, one per nature.
            Assert.Equal(Enum.GetNames(typeof(NatureAction)), relue.Actions.Select(a => a.Nature.ToString()));
            Assert.Equal("VConstante", relue.Conditions.Single().OperandeGauche);
            ActionMaileva mailevaRelue = (ActionMaileva)relue.Actions.Single(a => a.Nature == NatureAction.Maileva);
            Assert.Equal(new[] { "OUI", "OUI", "ENV-1" }, new[] { mailevaRelue.InsertionEnveloppeRetour, mailevaRelue.GestionElectroniqueAR, mailevaRelue.ReferenceEnveloppeRetour });
        }

        [Fact]
        public void LesServeursSourcesEtUtilisateursSontRelusALIdentique()
        {
            ServeurSMTP smtp = new ServeurSMTP { Nom = "Mail", Serveur = "127.0.0.1", Port = 2525, Utilisateur = "u", MotPasse = "p", ChiffrerConnexion = true };
            ServeurSMTP smtpRelu = new ServeurSMTP();
            smtpRelu.ChargerDefinition(flux(xml(smtp.SauverDefinition)), "Mail");
            // Fields are compared through object arrays, so each expected value must have the same
            // boxed type as the property, such as int for Port and bool for ChiffrerConnexion.
            Assert.Equal(new object[] { "Mail", "127.0.0.1", 2525, "u", "p", true }, new object[] { smtpRelu.Nom, smtpRelu.Serveur, smtpRelu.Port, smtpRelu.Utilisateur, smtpRelu.MotPasse, smtpRelu.ChiffrerConnexion });

            SourceDonnees source = new SourceDonnees { Nom = "Base", Fournisseur = SourceDonneesFournisseur.ODBC, ChaineConnexion = "DSN=tai" };
            SourceDonnees sourceRelue = new SourceDonnees();
            sourceRelue.ChargerDefinition(flux(xml(source.SauverDefinition)), "Base");
            Assert.Equal(new object[] { "Base", SourceDonneesFournisseur.ODBC, "DSN=tai" }, new object[] { sourceRelue.Nom, sourceRelue.Fournisseur, sourceRelue.ChaineConnexion });

            ServeurFTP ftp = new ServeurFTP { Nom = "Depot", Serveur = "127.0.0.1", Port = 2121, TlsExplicite = true, Utilisateur = "u", MotPasse = "p", ModePassif = false,
                TimeOut = 30, Tentatives = 3, ServeurProxy = "proxy", PortProxy = 8080, UtilisateurProxy = "pu", MotPasseProxy = "pp", Journaliser = true };
            string ftpSauve = xml(ftp.SauverDefinition);
            ServeurFTP ftpRelu = new ServeurFTP();
            ftpRelu.ChargerDefinition(flux(ftpSauve), "Depot");
            Assert.Equal(ftpSauve, xml(ftpRelu.SauverDefinition));
            // Tentatives is compared as (short)3 because it is boxed as a short. An int 3 would
            // not be equal inside the object array.
            Assert.Equal(new object[] { "p", "pp", (short)3, false }, new object[] { ftpRelu.MotPasse, ftpRelu.MotPasseProxy, ftpRelu.Tentatives, ftpRelu.ModePassif });

            // The users file is written in a fresh folder from the test helper.
            string fichierUtilisateurs = Path.Combine(Travaux.NouveauDossier(), "users");
            Users utilisateurs = new Users();
            utilisateurs.Add(new User { Name = "Jean Dupont", WindowsAccount = "JDUPONT", Email = "jd@example.org" });
            utilisateurs.Save(fichierUtilisateurs);
            // The Windows account name does not appear in clear in the saved users file.
            Assert.DoesNotContain("JDUPONT", File.ReadAllText(fichierUtilisateurs));
            Users relus = new Users();
            relus.Load(fichierUtilisateurs);
            // The user saved as "JDUPONT" is found under "jdupont", so the lookup ignores case.
            Assert.Equal("jd@example.org", relus["jdupont"].Email);
        }

        [Fact]
        public void LeMoteurSInitialiseDepuisUnDossierDeDefinitions()
        {
            string dossier = Travaux.NouveauDossier();
            string configuration = Path.Combine(dossier, "CompagnonTAI.conf");
            Moteur.Dossier = dossier;
            Moteur.NomServeurSMTPAlertes = "Mail";
            Moteur.ActualPrinting = ActualPrintingMode.NoProcedurePerformed;
            // The configuration is saved, and then the static values are changed. The assertions
            // after Initialiser can only pass if it reads them back from the file.
            Moteur.SauverConfiguration(configuration);
            Moteur.Dossier = "ailleurs";
            Moteur.NomServeurSMTPAlertes = "";

            // Definitions are read from the "Procédures" subfolder of the configured folder. Each
            // kind has its own extension: .ptai, .smtp, .sd, .ftp, and a file named users.
            string procedures = Path.Combine(dossier, "Procédures");
            Directory.CreateDirectory(procedures);
            ProcedureTraitement procedure = new ProcedureTraitement();
            procedure.CreerVariable(NatureVariable.Constante, "Client");
            procedure.SauverDefinition(procedures + "\\Factures.ptai");
            new ServeurSMTP { Nom = "Mail", Serveur = "127.0.0.1" }.SauverDefinition(procedures + "\\Mail.smtp");
            new SourceDonnees { Nom = "Base", ChaineConnexion = "DSN=tai" }.SauverDefinition(procedures + "\\Base.sd");
            new ServeurFTP { Nom = "Depot", Serveur = "127.0.0.1" }.SauverDefinition(procedures + "\\Depot.ftp");
            Users utilisateurs = new Users();
            utilisateurs.Add("JDUPONT");
            utilisateurs.Save(procedures + "\\users");

            Moteur.Initialiser(configuration);

            Assert.Equal(dossier, Moteur.Dossier);
            Assert.Equal("Mail", Moteur.NomServeurSMTPAlertes);
            Assert.Equal(ActualPrintingMode.NoProcedurePerformed, Moteur.ActualPrinting);
            // A procedure is keyed by its file name without the extension, so Factures.ptai gives
            // "Factures".
            Assert.Equal(new[] { "Factures" }, Moteur.ProceduresTraitement.Keys);
            Assert.True(Moteur.ProceduresTraitement["Factures"].Variables.ContainsKey("Client"));
            Assert.Equal(new[] { "Mail" }, Moteur.ServeursSMTP.Keys);
            Assert.Equal(new[] { "Base" }, Moteur.SourcesDonnees.Keys);
            Assert.Equal(new[] { "Depot" }, Moteur.ServeursFTP.Keys);
            Assert.True(Moteur.AuthorizedUsers.Exists("jdupont"));
            Assert.Equal(0, Moteur.MaximumAuthorizedUsers);
        }
    }
}
