/*
 * Tests the web service actions against a local HTTP listener. The listener hands each request to
 * a function that returns a status and a body, and it records the requests in Recues. The facts
 * cover the DoLI sending action (TEDD) with an API key and with an account login, and the
 * Contralia transaction client. They also cover the Crystal Reports action, which writes its
 * result as an XML export, and the SharePoint action with a missing source folder. The constructor
 * gives each instance a constant Client = "ACME" that fills each {Client} placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALRITRA.Compagnons.TAI.ProceduresTraitement;
using CALRITRA.Compagnons.TAI.ProceduresTraitement.Actions.TEDD;
using CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class ServicesWebTests
    {
        private readonly string dossier = Travaux.NouveauDossier();
        private readonly ProcedureTraitement procedure = new ProcedureTraitement();
        private readonly List<Page> document = new List<Page>();

        public ServicesWebTests()
        {
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME";
        }

        /// <summary>
        /// Always status 200. Any failure tested here is therefore read from the body, not from the
        /// HTTP status.
        /// </summary>
        private static KeyValuePair<int, string> reponse(string corps)
        {
            return new KeyValuePair<int, string>(200, corps);
        }

        /// <summary>The DoLI service: it knows one sender, no draft sending, and gives ids.</summary>
        private static KeyValuePair<int, string> doli(HttpEcoute.Requete requete)
        {
            // Drops the first path segment. For "/api/sender/GetSenders", IndexOf('/', 1) is 4, so
            // the switch sees "sender/GetSenders".
            switch (requete.Chemin.Substring(requete.Chemin.IndexOf('/', 1) + 1))
            {
                case "account/authenticate": return reponse("\"jeton-compte\"");
                // The only sender has id 7. CreateSending must carry it.
                case "sender/GetSenders": return reponse("{\"items\":[{\"id\":7}]}");
                // No existing sending is returned, so a new one is created.
                case "sending/GetSendings": return reponse("{\"items\":[]}");
                case "sending/CreateSending": return reponse("\"ENVOI-1\"");
                case "sending/UploadDocuments": return reponse("[11]");
                // Two envelopes are returned, which leads to one ConfirmEnvelope call for each.
                case "sending/GetEnvelopes": return reponse("{\"items\":[{\"id\":21},{\"id\":22}]}");
                // Every other call, such as AddEnvelopes or SaveSending, is answered with success.
                default: return reponse("{\"success\":true}");
            }
        }

        private ActionTEDD tedd(HttpEcoute service)
        {
            File.WriteAllText(Path.Combine(dossier, "bulletin.pdf"), "%PDF-1.4 bulletin");
            ActionTEDD action = (ActionTEDD)procedure.CreerAction(NatureAction.TEDD);
            // The listener address is followed by "api", so every recorded path starts with
            // "/api/".
            action.WebServiceUrl = service.Adresse + "api";
            action.WebServiceAuthType = AuthType.APIKey;
            action.WebServiceAuthToken = "cle-api";
            action.SenderCode = "RH";
            action.SendingType = SendingType.Payslip;
            // The caption contains {Client} and is expected as "Paie ACME" in the CreateSending
            // body.
            action.SendingCaption = "Paie {Client}";
            action.SendingPeriod = "01/12/2026";
            action.RecipientIdentifier = "MAT-42";
            action.RecipientFirstName = "Jean";
            action.RecipientLastName = "Dupont";
            action.RecipientEmail = "jd@example.org";
            action.RecipientAddressLine1 = "M. Jean Dupont";
            action.RecipientAddressLine4 = "1 rue de la Paix";
            action.RecipientAddressLine6 = "75001 PARIS";
            action.RecipientCountry = "FRANCE";
            action.DocumentPath = Path.Combine(dossier, "bulletin.pdf");
            return action;
        }

        [Fact]
        public void LActionTEDDDeposeLEnvoiSurLeServiceDoLI()
        {
            using (HttpEcoute service = new HttpEcoute(doli))
            {
                ActionTEDD action = tedd(service);
                action.SendingsAutoApproval = true;
                action.Executer(document);

                string[] appels = service.Recues.Select(r => r.Chemin).ToArray();
                // This is the exact order of calls. There is no account/authenticate call, because
                // the API key is sent directly as the Bearer token (see the next check).
                Assert.Equal(new[] { "/api/sender/GetSenders", "/api/sending/GetSendings", "/api/sending/CreateSending", "/api/sending/UploadDocuments", "/api/sending/AddEnvelopes", "/api/sending/SaveSending", "/api/sending/GetEnvelopes", "/api/sending/ConfirmEnvelope", "/api/sending/ConfirmEnvelope" }, appels);
                Assert.All(service.Recues, r => Assert.Contains("Bearer cle-api", r.Entetes));
                // Recues[2] is CreateSending. The caption is resolved, and SenderId comes from the
                // GetSenders answer.
                Assert.Contains("\"Name\":\"Paie ACME\"", service.Recues[2].Corps);
                Assert.Contains("\"SenderId\":7", service.Recues[2].Corps);
                // Recues[3] is UploadDocuments. The sending id from CreateSending goes in the
                // query string, and the PDF content goes in the body.
                Assert.Contains("sendingId=ENVOI-1", service.Recues[3].Requete_);
                Assert.Contains("%PDF-1.4 bulletin", service.Recues[3].Corps);
                // Recues[4] is AddEnvelopes. It carries the recipient fields and DocumentId 11
                // from the upload answer.
                string enveloppe = service.Recues[4].Corps;
                Assert.Contains("\"Identifier\":\"MAT-42\"", enveloppe);
                Assert.Contains("\"LastName\":\"Dupont\"", enveloppe);
                Assert.Contains("\"DocumentId\":11", enveloppe);
                Assert.Contains("PARIS", enveloppe);
                // Recues[8] is the last ConfirmEnvelope, for the second envelope id, 22.
                Assert.Contains("\"Id\":22", service.Recues[8].Corps);
            }
        }

        [Fact]
        public void LActionTEDDSAuthentifieParCompteEtSignaleUnEmetteurInconnu()
        {
            // Answers GetSenders with an empty list and all other calls like doli. The sender code
            // "RH" then matches no sender.
            using (HttpEcoute service = new HttpEcoute(r => r.Chemin.EndsWith("GetSenders") ? reponse("{\"items\":[]}") : doli(r)))
            {
                ActionTEDD action = tedd(service);
                action.WebServiceAuthType = AuthType.Account;
                action.WebServiceAuthLogin = "admin";
                action.WebServiceAuthPassword = "secret";
                // The message is searched in ToString(), which also includes the inner exceptions.
                Exception erreur = Assert.ThrowsAny<Exception>(() => action.Executer(document));
                Assert.Contains("Compte émetteur inconnu", erreur.ToString());
                Assert.Equal("/api/account/authenticate", service.Recues[0].Chemin);
                Assert.Contains("\"UserNameOrEmailAddress\":\"admin\"", service.Recues[0].Corps);
                // The token returned by account/authenticate is used as the Bearer token of the
                // next call.
                Assert.Contains("Bearer jeton-compte", service.Recues[1].Entetes);
            }
        }

        [Fact]
        public void ContraliaSeConnecteEtConduitUneTransaction()
        {
            // Counts login attempts. The first gets "Identifiants incorrects" and later ones get
            // "Bienvenue", both with status 200, so Login must judge the body.
            int connexions = 0;
            using (HttpEcoute service = new HttpEcoute(r =>
            {
                if (r.Chemin.EndsWith("j_spring_security_check"))
                    return reponse(++connexions == 1 ? "Identifiants incorrects" : "Bienvenue");
                // BeginTransaction must return the id read from this XML answer.
                if (r.Chemin.EndsWith("/transactions"))
                    return reponse("<transaction id='T-77'/>");
                // The closing call answers with a JSON error. TerminateTransaction must throw an
                // Exception carrying its msg.
                if (r.Chemin.EndsWith("/cloture"))
                    return reponse("{\"erreur\":{\"msg\":\"Transaction incomplete\"}}");
                // Any other call gets this status XML, which GetTransactionStatus returns
                // unchanged.
                return reponse("<transaction statut='OUVERTE'/>");
            }))
            {
                // The base address is passed without its trailing slash.
                Contralia contralia = new Contralia(service.Adresse.TrimEnd('/'), "user", "secret");
                Assert.Equal("Failed to log to Contralia", Assert.Throws<Exception>(() => contralia.Login()).Message);
                contralia.Login();
                // Recues[1] is the second, successful login. Its form body carries the password.
                Assert.Contains("j_password=secret", service.Recues[1].Corps);

                string transaction = contralia.BeginTransaction("OFFRE", "DISTRIB", "REF-1", new Dictionary<string, string> { { "client", "ACME" } }, "op", 1, true);
                Assert.Equal("T-77", transaction);
                Assert.Contains("referenceFournisseur=REF-1", service.Recues.Last().Corps);
                Assert.Equal("<transaction statut='OUVERTE'/>", contralia.GetTransactionStatus());
                contralia.InviteToSign("S1", "https://ok", "https://ko", 3, "Votre offre", "Signez");
                // The mail subject is URL-encoded, with its space written as %20.
                Assert.Contains("&mailsubject=Votre%20offre&", service.Recues.Last().Corps);
                Assert.Equal("Transaction incomplete", Assert.Throws<Exception>(() => contralia.TerminateTransaction()).Message);
                // A blank address made only of a space is refused with ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => new Contralia(" ", "user", "secret"));
            }
        }

        [Fact]
        public void LEtatCrystalReportsRecoitParametresConnexionEtImprimante()
        {
            string etat = Path.Combine(dossier, "facture.rpt");
            // An XML description of the report: four typed parameters, one table and a subreport
            // with its own table.
            File.WriteAllText(etat, "<Report><Parameter Name='Montant' Kind='NumberParameter'/><Parameter Name='Paye' Kind='BooleanParameter'/><Parameter Name='Echeance' Kind='DateParameter'/><Parameter Name='Client' Kind='StringParameter'/>"
                + "<Table Name='Factures'/><Subreport Name='Detail'><Table Name='Lignes'/></Subreport></Report>");
            ActionCrystalReports action = (ActionCrystalReports)procedure.CreerAction(NatureAction.CrystalReports);
            action.Etat = etat;
            action.Serveur = "srv";
            action.BaseDonnees = "compta";
            action.Utilisateur = "u";
            action.MotPasse = "p";
            // The values are strings, converted by the parameter's kind. For example, "125"
            // becomes Double 125 and "Oui" becomes Boolean True.
            action.Parametres.Add("Montant", new List<string> { "125" });
            action.Parametres.Add("Paye", new List<string> { "Oui" });
            action.Parametres.Add("Echeance", new List<string> { "2026-12-14" });
            // Two values for one parameter. The first one holds a placeholder that becomes ACME.
            action.Parametres.Add("Client", new List<string> { "{Client}", "Globex" });
            action.Imprimer = true;
            action.Exporter = true;
            // The export path contains {Client}, so the first run writes export\ACME.xml.
            action.DestinationExportation = Travaux.Windows(Path.Combine(dossier, "export")) + @"\{Client}.xml";
            // The user chooses a printer whose saved settings are landscape, 3 copies (DEVMODEW).
            byte[] devmode = new byte[220];
            // In the DEVMODEW layout, offset 76 is dmOrientation, where 2 means landscape. Offset
            // 86 is dmCopies.
            devmode[76] = 2;
            devmode[86] = 3;
            // Answers the action's interaction request as a user choosing a printer would.
            // Returning Ok lets the action go on.
            procedure.InteractionRequested += (p, travail, de, a, act, parametres) =>
            {
                parametres["PrinterName"] = "Comptabilité";
                parametres["PrintProperties"] = devmode;
                return ProcedureTraitement.InteractionRequestResult.Ok;
            };

            action.Executer(document);

            System.Xml.Linq.XElement rapport = System.Xml.Linq.XElement.Load(Path.Combine(dossier, "export", "ACME.xml"));
            // The first field, 3, is the copy count taken from the settings bytes.
            Assert.Equal("3;False;0;999999", (string)rapport.Attribute("Printed"));
            System.Xml.Linq.XElement options = rapport.Element("PrintOptions");
            Assert.Equal(new[] { "Comptabilité", "Landscape" }, new[] { (string)options.Attribute("PrinterName"), (string)options.Attribute("PaperOrientation") });
            // Reads the values of the named parameter as "Type:value" strings.
            Func<string, string[]> valeurs = nom => rapport.Elements("Parameter").Single(e => (string)e.Attribute("Name") == nom).Elements("Value").Select(v => v.Attribute("Type").Value + ":" + v.Value).ToArray();
            Assert.Equal(new[] { "Double:125" }, valeurs("Montant"));
            Assert.Equal(new[] { "Boolean:True" }, valeurs("Paye"));
            // Only the type of the date value is checked, not its text.
            Assert.Equal("DateTime", valeurs("Echeance").Single().Split(':')[0]);
            Assert.Equal(new[] { "String:ACME", "String:Globex" }, valeurs("Client"));
            // Every table, including the one in the subreport, gets the same server, database,
            // user and password. The count of 2 on the next line shows that the subreport table
            // was reached.
            Assert.All(rapport.Descendants("Table"), t => Assert.Equal(new[] { "srv", "compta", "u", "p" }, new[] { "Server", "Database", "User", "Password" }.Select(a => (string)t.Attribute(a))));
            Assert.Equal(2, rapport.Descendants("Table").Count());

            // The pool keeps the report: the next document's export holds its own values only.
            ((VariableConstante)procedure.Variables["Client"]).Constante = "Initech";
            // The second run writes Initech.xml. Its Client values must not keep ACME from the
            // first run.
            action.Executer(document);
            rapport = System.Xml.Linq.XElement.Load(Path.Combine(dossier, "export", "Initech.xml"));
            Assert.Equal(new[] { "String:Initech", "String:Globex" }, valeurs("Client"));
        }

        [Fact]
        public void LActionSharePointPasseOuArreteSurUneSourceIllisibleSelonSilentlyFail()
        {
            ActionSPO action = (ActionSPO)procedure.CreerAction(NatureAction.SPO);
            action.TenantID = action.ClientID = action.ClientSecret = action.DriveID = "x";
            action.FileDirection = SPOFileDirection.Upload;
            action.DriveFilePath = "Documents";
            // A source folder that does not exist: no file to send, and nothing reaches the network.
            action.LocalFilePath = Travaux.Windows(Path.Combine(dossier, "absent")) + @"\*.pdf";
            // Without SilentlyFail, the missing folder throws DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => action.Executer(document));
            List<string> messages = new List<string>();
            // Collects the progress messages that the action raises.
            action.ExecuteInProgress += messages.Add;
            action.SilentlyFail = true;
            action.Executer(document);
            // With SilentlyFail set, the same case gives a warning as the first message instead of
            // an exception. It ends with an empty file list.
            Assert.StartsWith("[WARN] ", messages[0]);
            Assert.Equal("Fichier(s) : ", messages.Last());
            // A drive listing that holds a file over 2 GB.
            Assert.Equal(3000000000L, SerializableObject.Deserialize<DriveItemCollection>("{\"value\":[{\"name\":\"archives.zip\",\"size\":3000000000}]}").Value[0].Size);
        }
    }
}
