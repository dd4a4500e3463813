using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CALRITRA.Compagnons.TAI.ProceduresTraitement;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class MailevaLOGIDOCTests
    {
        private readonly string dossier = Travaux.NouveauDossier();
        private readonly ProcedureTraitement procedure = new ProcedureTraitement();
        private readonly List<Page> document = new List<Page>();

        public MailevaLOGIDOCTests()
        {
            TravailImpression travail = Travaux.Ouvrir(dossier, "JOB");
            for (int i = 1; i <= 3; i++)
                document.Add(new Page(i, new byte[44], new List<SortieTexte>(), travail, travail.Parametres));
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME";
            // The documents are PDF files written by the PDF action.
            ActionPDF pdf = (ActionPDF)procedure.CreerAction(NatureAction.PDF);
            pdf.Destination = Travaux.Windows(Path.Combine(dossier, "{Client}.pdf"));
            pdf.Executer(document);
            procedure.Actions.Remove(pdf);
        }

        private ActionMaileva maileva(string serveur)
        {
            ActionMaileva action = (ActionMaileva)procedure.CreerAction(NatureAction.Maileva);
            action.NomServeurFTP = serveur;
            action.CodeClient = "CLIENT42";
            action.MotPasseClient = "secret";
            action.NomOperation = "Factures {Client}";
            action.ReferenceDemande = "REF-{Client}";
            action.Affranchissement = "STANDARD";
            action.FormatEnveloppe = "AUTO";
            action.TypeEnveloppeC6 = "AUTO";
            action.ExpediteurAdresse1 = "CALRITRA";
            action.ExpediteurAdresse6 = "75001 PARIS";
            action.ExpediteurCodePays = "FR";
            action.DestinataireAdresse1 = "{Client}";
            action.DestinataireAdresse4 = "1 rue de la Paix";
            action.DestinataireAdresse6 = "69 001 LYON";
            action.DestinataireCodePays = "FR";
            action.Documents = Travaux.Windows(Path.Combine(dossier, "{Client}.pdf"));
            return action;
        }

        [Fact]
        public void LActionMailevaDeposeLaDemandeSurLeServeurFTP()
        {
            using (FtpServeur serveur = new FtpServeur("maileva", "secret"))
            {
                Moteur.ServeursFTP = new SortedList<string, ServeurFTP> { { "Maileva", new ServeurFTP { Nom = "Maileva", Serveur = "127.0.0.1", Port = serveur.Port, Utilisateur = "maileva", MotPasse = "secret", TimeOut = 10, Tentatives = 1 } } };

                // Invoice amounts written with a dot or a comma, on a machine whose decimal separator is a dot.
                ActionMaileva action = maileva("Maileva");
                action.AdresseFactureModeEnvoi = "EMAIL";
                action.AdresseFactureEmail = "compta@acme.fr";
                action.AdresseFactureMontantHorsTaxe = "100.50";
                action.AdresseFactureMontantTotal = "120,60";
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                try
                {
                    action.Executer(document);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                string[] fichiers = Directory.GetFiles(serveur.Dossier).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                Assert.Equal(3, fichiers.Length);
                string demande = Path.GetFileNameWithoutExtension(fichiers[0]);
                Assert.Equal(new[] { demande + ".001", demande + ".002", demande + ".cou" }, fichiers);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dossier, "ACME.pdf")), File.ReadAllBytes(Path.Combine(serveur.Dossier, demande + ".001")));
                string xml = File.ReadAllText(Path.Combine(serveur.Dossier, demande + ".002"));
                Assert.Contains("CLIENT42", xml);
                Assert.Contains("Factures ACME", xml);
                Assert.Contains("69001 LYON", xml);
                Assert.Contains("STANDARD", xml);
                Assert.Contains(demande + ".001", xml);
                Assert.Contains(">100.50<", xml);
                Assert.Contains(">120.60<", xml);
                Assert.Contains(">20.10<", xml);
                string pjs = File.ReadAllText(Path.Combine(serveur.Dossier, demande + ".cou"));
                Assert.Contains("CLIENT_ID=CLIENT42", pjs);
                Assert.Contains("NB_FILE=2", pjs);
                Assert.Contains("FILE_SIZE_1=" + new FileInfo(Path.Combine(dossier, "ACME.pdf")).Length, pjs);
            }
        }

        [Fact]
        public void LActionMailevaRefuseUneDemandeIncomplete()
        {
            Moteur.ServeursFTP = new SortedList<string, ServeurFTP>();
            Assert.Equal("Le compte FTP n'existe pas", Assert.Throws<ActionMailevaException>(() => maileva("Inconnu").Executer(document)).Message);
            Moteur.ServeursFTP.Add("Maileva", new ServeurFTP { Nom = "Maileva", Serveur = "127.0.0.1", Port = 1 });
            ActionMaileva action = maileva("Maileva");
            action.Affranchissement = "PIGEON";
            Assert.Equal("Classe d'affranchissement invalide", Assert.Throws<ActionMailevaException>(() => action.Executer(document)).Message);
            // A C6 fold holds 4 sheets: a 5-page document printed on one side is refused.
            ActionPDF pdf = (ActionPDF)procedure.CreerAction(NatureAction.PDF);
            pdf.Destination = Travaux.Windows(Path.Combine(dossier, "{Client}-5.pdf"));
            pdf.Executer(document.Concat(document.Take(2)).ToList());
            action = maileva("Maileva");
            action.FormatEnveloppe = "C6";
            action.Documents = pdf.Destination;
            Assert.StartsWith("La capacité de formation des plis a été dépassée : le document", Assert.Throws<ActionMailevaException>(() => action.Executer(document)).Message);
            action = maileva("Maileva");
            action.Documents = Travaux.Windows(Path.Combine(dossier, "absent.pdf"));
            Assert.StartsWith("Type de document non pris en charge", Assert.Throws<ActionMailevaException>(() => action.Executer(document)).Message);
        }

        [Fact]
        public void LActionLOGIDOCPrepareLeLotEtLeTransmetAuProgramme()
        {
            string programme = Path.Combine(dossier, "logidoc.sh");
            File.WriteAllText(programme, "#!/bin/sh\nprintf '%s\\n' \"$*\" > \"$(dirname \"$0\")/arguments.txt\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + programme).WaitForExit();
            ActionLOGIDOC action = (ActionLOGIDOC)procedure.CreerAction(NatureAction.LOGIDOC);
            action.DossierTravail = Travaux.Windows(Path.Combine(dossier, "lots"));
            action.NomRequete = "{Client}";
            action.IdentifiantDocument = "DOC-{Client}";
            action.Documents = Travaux.Windows(Path.Combine(dossier, "{Client}.pdf"));
            action.ProgrammeLOGIDOC = programme;
            action.IdentifiantDestinataire = "CLI-{Client}";
            action.CompteCreateur = "tai";
            action.Filiere = "DEMAT";
            action.Workflow = "NO";
            action.Archivage = "0";
            action.RestitutionGED = "0";
            action.DestinataireAdresse1 = "{Client}";
            action.DestinataireAdresse6 = "69001 LYON";
            action.DestinataireAdresse7 = "FRANCE";
            action.DestinataireCodePays = "FR";
            procedure.Variables[ProcedureTraitement.VariableBatchId].Calculer(document[0]);
            procedure.Variables[ProcedureTraitement.VariableBatchId].ValiderCalcul();

            action.Executer(document);

            ActionLOGIDOC.LotDocuments lot = procedure.LOGIDOCBatches.Single();
            string travail = Path.Combine(dossier, "lots", (string)procedure.Variables[ProcedureTraitement.VariableBatchId].Valeur, "ACME");
            string xml = File.ReadAllText(Path.Combine(travail, "ACME.xml"));
            Assert.Contains("DOC-ACME", xml);
            string cible = Directory.GetFiles(travail, "*.pdf").Single();
            Assert.Contains(Path.GetFileName(cible), xml);

            typeof(ProcedureTraitement).GetMethod("processLOGIDOCBatches", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(procedure, new object[] { null });
            Assert.Equal("SIMPLE " + lot.DossierTravail + " -p", File.ReadAllText(Path.Combine(dossier, "arguments.txt")).Trim());
        }
    }
}
