/*
 * Tests the mail and FTP work of the engine against local servers. The SMTP listener records every
 * message it receives in Recues, and the FTP server stores files under its own folder. xUnit
 * builds a new instance for each fact, so each one gets a fresh listener, working folder and
 * procedure. Dispose stops the listener. The constructor sets the static Moteur state: the only
 * known SMTP server is "Mail", which points at the listener. It also sets the alert sender and
 * recipients and a constant Client = "ACME" that fills each {Client} placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CALRITRA.Compagnons.TAI.ProceduresTraitement;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class MessagerieFTPTests : IDisposable
    {
        private readonly SmtpEcoute smtp = new SmtpEcoute();
        private readonly string dossier = Travaux.NouveauDossier();
        private readonly ProcedureTraitement procedure = new ProcedureTraitement();
        /// <summary>
        /// An empty document is passed to every action, so the placeholder values come from the
        /// procedure's variables.
        /// </summary>
        private readonly List<Page> document = new List<Page>();

        public MessagerieFTPTests()
        {
            // The whole list is replaced, so any name other than "Mail", such as "Inconnu", is an
            // unknown server.
            Moteur.ServeursSMTP = new SortedList<string, ServeurSMTP> { { "Mail", new ServeurSMTP { Nom = "Mail", Serveur = "127.0.0.1", Port = smtp.Port, Utilisateur = "" } } };
            Moteur.ExpediteurAlertes = "tai@example.org";
            Moteur.DestinatairesAlertes = "admin@example.org";
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME";
        }

        public void Dispose()
        {
            smtp.Dispose();
        }

        /// <summary>The message data, with each part sent in base64 decoded after it.</summary>
        private static string texte(SmtpEcoute.Courriel courriel)
        {
            StringBuilder resultat = new StringBuilder(courriel.Donnees);
            // Splits the data at each blank line and keeps only the part before the first "--" of
            // each block, which drops a trailing MIME boundary. Each block is then decoded as
            // base64 if it can be.
            foreach (string bloc in System.Text.RegularExpressions.Regex.Split(courriel.Donnees, @"\r?\n\r?\n"))
            {
                // Header blocks and plain text are not valid base64 and throw FormatException, so
                // they are skipped. Decoded parts are appended after the raw data, so one Contains
                // call checks both forms.
                try { resultat.Append(Encoding.UTF8.GetString(Convert.FromBase64String(bloc.Split(new[] { "--" }, StringSplitOptions.None)[0]))); }
                catch (FormatException) { }
            }
            return resultat.ToString();
        }

        [Fact]
        public void LActionEMailEnvoieParSMTPAvecSesDestinatairesEtSesPiecesJointes()
        {
            // The file is named after the resolved placeholder, because the attachment pattern
            // below is "{Client}.pdf".
            File.WriteAllText(Path.Combine(dossier, "ACME.pdf"), "%PDF-1.4 facture");
            ActionEMail action = (ActionEMail)procedure.CreerAction(NatureAction.EMail);
            action.NomServeur = "Mail";
            action.Expediteur = "factures@example.org";
            // Addresses are separated by ';', and {Client} becomes ACME in the first one.
            action.Destinataire = "{Client}@example.org;compta@example.org";
            action.CC = "cc@example.org";
            action.CCC = "bcc@example.org";
            action.Objet = "Facture {Client}";
            action.Message = "Bonjour {Client}";
            action.FichiersJoints = Travaux.Windows(dossier) + @"\{Client}.pdf";
            action.ConfirmationLecture = true;

            action.Executer(document);

            SmtpEcoute.Courriel courriel = smtp.Recus.Single();
            // The envelope lists every recipient in order: the two To addresses, then CC, then
            // BCC.
            Assert.Equal(new[] { "ACME@example.org", "compta@example.org", "cc@example.org", "bcc@example.org" }, courriel.Pour);
            Assert.Contains("factures@example.org", courriel.De);
            Assert.Contains("Subject: Facture ACME", courriel.Donnees);
            // ConfirmationLecture adds a read-receipt header addressed to the sender.
            Assert.Contains("Disposition-Notification-To: factures@example.org", courriel.Donnees);
            Assert.Contains("ACME.pdf", courriel.Donnees);
            // The blind copy address is in the envelope only, never in the message data.
            Assert.DoesNotContain("bcc@example.org", courriel.Donnees);
            Assert.Contains("Bonjour ACME", texte(courriel));
        }

        [Fact]
        public void LActionEMailSignaleUnServeurInconnuEtLesAdressesIncorrectes()
        {
            ActionEMail action = (ActionEMail)procedure.CreerAction(NatureAction.EMail);
            action.NomServeur = "Inconnu";
            // An unknown server name throws before any message is sent. The Single() check below
            // shows that only one mail arrives in this fact.
            Assert.Throws<ActionEMailException>(() => action.Executer(document));

            action.NomServeur = "Mail";
            action.Expediteur = "factures@example.org";
            action.Destinataire = "pas une adresse";
            action.Objet = "Facture";
            action.Message = "Bonjour";
            action.NotifierAdressesIncorrectes = true;
            // An address that cannot be parsed throws FormatException. Because
            // NotifierAdressesIncorrectes is set, a notice naming the bad address is first sent to
            // the sender.
            Assert.Throws<FormatException>(() => action.Executer(document));
            SmtpEcoute.Courriel retour = smtp.Recus.Single();
            Assert.Equal(new[] { "factures@example.org" }, retour.Pour);
            Assert.Contains("pas une adresse", texte(retour));
        }

        [Fact]
        public void LesAlertesEtLAvisDeFinDeTraitementSontEnvoyes()
        {
            // The inner exception's message, "Disque plein", comes first in the expected body. The
            // body lists the messages from the innermost exception outwards, joined by <BR>.
            Exception erreur = new InvalidOperationException("Action impossible", new IOException("Disque plein"));
            // The recipients are split on ';'. Each variable pair is written as "name = value" in
            // the body.
            Moteur.TransmettreAlerte("Mail", "admin@example.org;support@example.org", erreur, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Client", "ACME") });
            SmtpEcoute.Courriel alerte = smtp.Recus.Single();
            Assert.Equal(new[] { "admin@example.org", "support@example.org" }, alerte.Pour);
            Assert.Contains("Compagnon T.A.I. - Erreur", alerte.Donnees);
            string corps = texte(alerte);
            Assert.Contains("Disque plein<BR>Action impossible", corps);
            Assert.Contains("Client = ACME", corps);
            // The body also names the type of the inner exception.
            Assert.Contains("System.IO.IOException", corps);

            using (TravailImpression travail = Travaux.Ouvrir(dossier, "JOB"))
            {
                procedure.NotifierDocumentsTraites = true;
                procedure.DestinatairesNotificationsDocumentsTraites = "{Client}@example.org";
                Moteur.NomServeurSMTPAlertes = "Mail";
                // With 0 documents processed no notice is sent, and only the earlier alert is
                // still recorded.
                Moteur.EnvoyerAlerte(procedure, travail, 0);
                Assert.Single(smtp.Recus);
                // With 3 documents, the end-of-processing notice goes to the procedure's own
                // recipients, with {Client} resolved.
                Moteur.EnvoyerAlerte(procedure, travail, 3);
                SmtpEcoute.Courriel avis = smtp.Recus.Last();
                Assert.Equal(new[] { "ACME@example.org" }, avis.Pour);
                Assert.Contains("Compagnon T.A.I. - Fin de traitement", avis.Donnees);
                Assert.Contains("Nombre de documents trait", texte(avis));
            }
            // An unknown server name makes TransmettreMessage send nothing and throw nothing, so
            // the count stays at 2.
            Moteur.TransmettreMessage("Inconnu", "admin@example.org", "Objet", "Texte", null);
            Assert.Equal(2, smtp.Recus.Count);
        }

        [Fact]
        public void LActionFTPExecuteChaqueCommandeSurLeServeur()
        {
            // A local FTP server that accepts this user and password and keeps its files under
            // serveur.Dossier.
            using (FtpServeur serveur = new FtpServeur("tai", "secret"))
            {
                Moteur.ServeursFTP = new SortedList<string, ServeurFTP> { { "Depot", new ServeurFTP { Nom = "Depot", Serveur = "127.0.0.1", Port = serveur.Port, Utilisateur = "tai", MotPasse = "secret", ModePassif = true, TimeOut = 10, Tentatives = 1 } } };
                File.WriteAllText(Path.Combine(dossier, "ACME.txt"), "contenu");
                ActionFTP action = (ActionFTP)procedure.CreerAction(NatureAction.FTP);
                action.NomServeurFTP = "Depot";
                // Reuses the same action for each step: it sets the command and its two
                // parameters, then executes.
                Action<FTPCommande, string, string> executer = (commande, p1, p2) =>
                {
                    action.Commande = commande;
                    action.Parametre1 = p1;
                    action.Parametre2 = p2;
                    action.Executer(document);
                };

                executer(FTPCommande.CreerDossier, "entree", "");
                Assert.True(Directory.Exists(Path.Combine(serveur.Dossier, "entree")));
                // The local source and the remote target both contain {Client}, so "ACME.txt" is
                // sent as "entree/ACME.txt".
                executer(FTPCommande.TransfererFichier, Travaux.Windows(dossier) + @"\{Client}.txt", "entree/{Client}.txt");
                Assert.Equal("contenu", File.ReadAllText(Path.Combine(serveur.Dossier, "entree", "ACME.txt")));
                // The second parameter is the new name; the file stays in the same remote folder.
                executer(FTPCommande.RenommerFichier, "entree/ACME.txt", "facture.txt");
                executer(FTPCommande.TelechargerFichier, "entree/facture.txt", Travaux.Windows(dossier) + @"\recu.txt");
                Assert.Equal("contenu", File.ReadAllText(Path.Combine(dossier, "recu.txt")));
                executer(FTPCommande.SupprimerFichier, "entree/facture.txt", "");
                Assert.Empty(Directory.GetFiles(Path.Combine(serveur.Dossier, "entree")));
                // An absolute remote path ("/entree") is accepted here, and a relative one
                // ("sortie") in the next steps.
                executer(FTPCommande.SupprimerDossier, "/entree", "");
                Assert.False(Directory.Exists(Path.Combine(serveur.Dossier, "entree")));
                executer(FTPCommande.CreerDossier, "sortie", "");
                executer(FTPCommande.SupprimerDossier, "sortie", "");
                Assert.False(Directory.Exists(Path.Combine(serveur.Dossier, "sortie")));

                // Two files sent under the same relative folder in one connection.
                FTPClient connexion = Moteur.ServeursFTP["Depot"].FTPClient;
                // Open and Close frame two transfers on the same connection.
                connexion.Open();
                connexion.SendFile(Path.Combine(dossier, "ACME.txt"), "sortie/a.txt");
                connexion.SendFile(Path.Combine(dossier, "ACME.txt"), "sortie/b.txt");
                connexion.Close();
                // The names are sorted because Directory.GetFiles gives no set order.
                Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(Path.Combine(serveur.Dossier, "sortie")).Select(Path.GetFileName).OrderBy(n => n));
                // The FTPClient obtained after this change uses the wrong password, so Open fails.
                Moteur.ServeursFTP["Depot"].MotPasse = "faux";
                Assert.ThrowsAny<Exception>(() => Moteur.ServeursFTP["Depot"].FTPClient.Open());
                action.NomServeurFTP = "Inconnu";
                // An FTP server name that is not in Moteur.ServeursFTP gives ActionFTPException.
                Assert.Throws<ActionFTPException>(() => action.Executer(document));
            }
        }
    }
}
