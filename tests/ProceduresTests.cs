using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using CALRITRA.Compagnons.TAI.ProceduresTraitement;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, job and
    /// procedure. The static Moteur settings set here are still shared by all tests.
    /// </summary>
    public class ProceduresTests
    {
        private readonly string dossier = Travaux.NouveauDossier();
        private readonly TravailImpression travail;
        private readonly ProcedureTraitement procedure = new ProcedureTraitement();

        /// <summary>
        /// The job files are written before TravailImpression reads them, so the job variables
        /// asserted later take their values from these arguments. "Base" is the only data source
        /// name the SQL tests can resolve.
        /// </summary>
        public ProceduresTests()
        {
            Travaux.EcrireInf(dossier, "JOB", nom: "Facture 42", signature: "SIG-9", utilisateur: "jdupont");
            Travaux.EcrireSpool(dossier, "JOB");
            travail = new TravailImpression(dossier, "JOB");
            Moteur.SourcesDonnees = new SortedList<string, SourceDonnees>
            {
                { "Base", new SourceDonnees { Nom = "Base", Fournisseur = SourceDonneesFournisseur.ODBC, ChaineConnexion = Travaux.ChaineODBC } }
            };
        }

        private Page page(params SortieTexte[] textes)
        {
            return Travaux.Page(travail, 1, textes);
        }

        /// <summary>
        /// Calculer only leaves a pending result, and ValiderCalcul makes it the Valeur. The break
        /// test depends on the gap between the two.
        /// </summary>
        private Variable calculer(Variable variable, Page page)
        {
            variable.Calculer(page);
            variable.ValiderCalcul();
            return variable;
        }

        /// <summary>
        /// Each statement opens its own connection; it is used to reset tables before a test runs.
        /// </summary>
        private static void sql(string instruction)
        {
            using (OdbcConnection connexion = new OdbcConnection(Travaux.ChaineODBC))
            {
                connexion.Open();
                using (OdbcCommand commande = new OdbcCommand(instruction, connexion))
                    commande.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Several right operands act as alternatives: the condition holds if any one of them
        /// matches.
        /// </summary>
        private bool condition(string variable, OperateurConditionnel operateur, params object[] valeurs)
        {
            return new Condition(procedure) { OperandeGauche = variable, Operateur = operateur, OperandeDroite = valeurs }.Evaluer(false);
        }

        [Fact]
        public void LesVariablesDuTravailEtLaSortieTexteSontCalculees()
        {
            // The user list is replaced so the job's Windows account matches a user; the e-mail
            // variable comes from that match.
            Moteur.AuthorizedUsers = new Users();
            Moteur.AuthorizedUsers.Add(new User { Name = "Jean", WindowsAccount = "jdupont", Email = "jd@example.org" });
            // With these settings the value is read from "= 1500,50", the text after the criterion
            // on the same line. Reading starts at its 3rd character, which drops "= " and gives
            // "1500,50".
            VariableSortieTexte total = (VariableSortieTexte)procedure.CreerVariable(NatureVariable.SortieTexte, "Total");
            total.CritereTexte = "TOTAL";
            total.ValeurPosition = 1;
            total.ValeurCaractere = 3;
            // "Facture" is on another line (y 50 against 300), so it is never taken as the value.
            Page p = page(new PrintedText(100, 50, "Facture"), new PrintedText(100, 300, "TOTAL"), new PrintedText(900, 300, "= 1500,50"));

            // The built-in job variables exist as soon as the procedure does, and they need
            // calculating like any other.
            foreach (Variable v in procedure.Variables.Values)
                calculer(v, p);

            Assert.Equal("1500,50", procedure.Variables["Total"].Valeur);
            Assert.Equal("Facture 42", procedure.Variables["Nom de l'impression"].Valeur);
            Assert.Equal("SIG-9", procedure.Variables["Signature de l'impression"].Valeur);
            Assert.Equal("jdupont", procedure.Variables["Utilisateur de l'impression"].Valeur);
            Assert.Equal("JOB", procedure.Variables["Numéro d'identification unique de l'impression"].Valeur);
            Assert.Equal("jd@example.org", procedure.Variables["Email de l'utilisateur de l'impression"].Valeur);
            Assert.Equal(travail.DateHeure, procedure.Variables["Date/heure de l'impression"].Valeur);
            // The GUID is written as 32 lowercase hex digits with no hyphens.
            Assert.Matches("^[0-9a-f]{32}$", (string)procedure.Variables["Numéro d'identification unique (GUID)"].Valeur);
            Assert.Equal("Total : 1500,50 pour Facture 42", procedure.RemplacerVariables("Total : {Total} pour {Nom de l'impression}"));
        }

        [Fact]
        public void LaSortieTexteSansCritereTrouveNeChangePasSaValeur()
        {
            VariableSortieTexte total = (VariableSortieTexte)procedure.CreerVariable(NatureVariable.SortieTexte, "Total");
            total.CritereTexte = "TOTAL";
            calculer(total, page(new PrintedText(100, 300, "TOTAL 12")));
            // "Sous-total" does not contain "TOTAL" in that case, so nothing matches. The pending
            // value is null and the earlier Valeur stays.
            calculer(total, page(new PrintedText(100, 300, "Sous-total")));
            Assert.Null(total.ValeurCalculee);
            Assert.Equal("TOTAL 12", total.Valeur);
            // With true the substitution gives "" here, even though Valeur still holds "TOTAL 12".
            Assert.Equal("", procedure.RemplacerVariables("{Total}", true));
        }

        [Fact]
        public void LesTextesImprimesSontSelectionnesParZone()
        {
            VariablePrintedTexts reference = (VariablePrintedTexts)procedure.CreerVariable(NatureVariable.PrintedTexts, "Référence");
            // The rectangle keeps the text at x 10 and drops the one at x 800.
            reference.Selections.Add(new SelectionPrintedTexts { BoundingRectangle = new System.Drawing.Rectangle(0, 0, 500, 100), ValueToAddAtBegining = "REF-" });
            calculer(reference, page(new PrintedText(10, 10, "A12", 50, 20), new PrintedText(800, 10, "hors zone", 50, 20)));
            Assert.Equal("REF-A12", reference.Valeur);
            // A text narrower than its character count is joined to the previous one by one link.
            calculer(reference, page(new PrintedText(10, 10, "A12", 50, 20), new PrintedText(90, 10, "B345", 3, 20)));
            Assert.Equal("REF-A12 B345", reference.Valeur);
        }

        [Fact]
        public void LeDictionnaireTexteRenvoieLesValeursDeLaCle()
        {
            string fichier = Path.Combine(dossier, "clients.txt");
            // Two keys differ only by case, so IgnoreCase has something to show.
            File.WriteAllLines(fichier, new[] { "ACME=Paris", "acme=Lyon", "Globex=Nantes" });
            VariableDictionaryTextFile ville = (VariableDictionaryTextFile)procedure.CreerVariable(NatureVariable.DictionaryTextFile, "Ville");
            ville.TextFileName = fichier;
            ville.KeyValueSeparator = "=";
            ville.Key = "ACME";
            ville.ResultsSeparator = ";";
            ville.SearchMethod = VariableDictionaryTextFile.SearchMethods.All;
            // Matching is case-sensitive by default, so only "ACME=Paris" is found. A null page
            // works because this variable does not read the page.
            Assert.Equal("Paris", calculer(ville, null).Valeur);
            ville.IgnoreCase = true;
            // With All, every match is joined with ResultsSeparator.
            Assert.Equal("Paris;Lyon", calculer(ville, null).Valeur);
            ville.SearchMethod = VariableDictionaryTextFile.SearchMethods.Last;
            ville.SearchOperator = VariableDictionaryTextFile.SearchOperators.StartsWith;
            ville.Key = "glo";
            // IgnoreCase is still on, so "glo" starts "Globex"; Last keeps only the final match.
            Assert.Equal("Nantes", calculer(ville, null).Valeur);
        }

        [Fact]
        public void LesConditionsComparentTexteNombresEtDates()
        {
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME Corp";
            VariableSQL montant = (VariableSQL)procedure.CreerVariable(NatureVariable.SQL, "Montant");
            montant.Type = TypeVariable.Numerique;
            montant.NomSourceDonnees = "Base";
            montant.RequeteSQL = "SELECT 1500.50::numeric";
            VariableSQL echeance = (VariableSQL)procedure.CreerVariable(NatureVariable.SQL, "Echéance");
            echeance.Type = TypeVariable.DateHeure;
            echeance.NomSourceDonnees = "Base";
            echeance.RequeteSQL = "SELECT DATE '2026-12-14'";
            calculer(montant, null);
            calculer(echeance, null);

            Assert.True(condition("Client", OperateurConditionnel.Egal, "ACME Corp"));
            Assert.True(condition("Client", OperateurConditionnel.Different, "Globex"));
            Assert.True(condition("Client", OperateurConditionnel.CommencePar, "Globex", "ACME"));
            Assert.True(condition("Client", OperateurConditionnel.TerminePar, "Corp"));
            Assert.True(condition("Client", OperateurConditionnel.Contient, "E C"));
            // Contient is case-sensitive.
            Assert.False(condition("Client", OperateurConditionnel.Contient, "acme"));
            // An unknown variable name makes the condition false instead of throwing.
            Assert.False(condition("Inconnue", OperateurConditionnel.Egal, "ACME Corp"));

            Assert.True(condition("Montant", OperateurConditionnel.Superieur, 1000m));
            Assert.True(condition("Montant", OperateurConditionnel.InferieurOuEgal, 1500.50m));
            Assert.False(condition("Montant", OperateurConditionnel.Inferieur, 1500.50m));
            // The second alternative matches: 1500.50 >= 1500.5.
            Assert.True(condition("Montant", OperateurConditionnel.SuperieurOuEgal, 2000m, 1500.5m));
            // A numeric variable is not equal to a string, even one with the same digits.
            Assert.False(condition("Montant", OperateurConditionnel.Egal, "1500.50"));

            Assert.True(condition("Echéance", OperateurConditionnel.Egal, new DateTime(2026, 12, 14)));
            Assert.True(condition("Echéance", OperateurConditionnel.Inferieur, new DateTime(2027, 1, 1)));
            Assert.False(condition("Echéance", OperateurConditionnel.Superieur, new DateTime(2027, 1, 1)));

            // Typed text outputs read their text in their culture and input format.
            VariableSortieTexte total = (VariableSortieTexte)procedure.CreerVariable(NatureVariable.SortieTexte, "Total");
            // The criterion has a trailing space. Its 6 characters come before character 7, so
            // "TOTAL 1234,56" gives "1234,56", which fr-FR reads with a decimal comma.
            total.CritereTexte = "TOTAL ";
            total.ValeurCaractere = 7;
            total.Type = TypeVariable.Numerique;
            total.CultureInputFormat = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
            VariableSortieTexte date = (VariableSortieTexte)procedure.CreerVariable(NatureVariable.SortieTexte, "Date");
            // "LE " is 3 characters long, so character 4 is where the dd/MM/yyyy text starts.
            date.CritereTexte = "LE ";
            date.ValeurCaractere = 4;
            date.Type = TypeVariable.DateHeure;
            date.InputFormat = "dd/MM/yyyy";
            Page p = page(new PrintedText(100, 300, "TOTAL 1234,56"), new PrintedText(100, 400, "LE 14/12/2026"));
            calculer(total, p);
            calculer(date, p);
            Assert.True(condition("Total", OperateurConditionnel.Superieur, 1000m));
            Assert.True(condition("Date", OperateurConditionnel.Inferieur, new DateTime(2027, 1, 1)));
            // "^F2" applies a .NET format string in the current culture, so the expected text is
            // built the same way.
            Assert.Equal(1234.56m.ToString("F2"), procedure.RemplacerVariables("{Total^F2}"));

            // Values survive a save and reload of the procedure whatever the machine's culture.
            List<Condition> conditions = new List<Condition>
            {
                new Condition(procedure) { OperandeGauche = "Total", Operateur = OperateurConditionnel.Egal, OperandeDroite = new object[] { 12.5m } },
                new Condition(procedure) { OperandeGauche = "Date", Operateur = OperateurConditionnel.Inferieur, OperandeDroite = new object[] { new DateTime(2030, 1, 31) } }
            };
            List<Condition> relues = new List<Condition>();
            Condition.DeserialiserConditions(Condition.SerialiserConditions(conditions), procedure, relues);
            Assert.Equal(new object[] { 12.5m }, relues[0].OperandeDroite);
            Assert.Equal(new object[] { new DateTime(2030, 1, 31) }, relues[1].OperandeDroite);
        }

        [Fact]
        public void PlusieursConditionsEtLesRupturesSontEvalueesEtRelues()
        {
            VariableSortieTexte client = (VariableSortieTexte)procedure.CreerVariable(NatureVariable.SortieTexte, "Client");
            client.CritereLigne = 1;
            client.CriterePosition = 1;
            List<Condition> conditions = new List<Condition>
            {
                new Condition(procedure) { OperandeGauche = "Client", Operateur = OperateurConditionnel.CommencePar, OperandeDroite = new object[] { "AC", "GL" } },
                new Condition(procedure) { OperandeGauche = "Client", Operateur = OperateurConditionnel.Change, OperandeDroite = new object[] { "" } },
                new Condition(procedure) { OperandeGauche = "Client", Operateur = OperateurConditionnel.Different, OperandeDroite = new object[] { "ACME" } }
            };
            string serialisees = Condition.SerialiserConditions(conditions);
            // The alternatives of one condition are joined by "ou" and the conditions by "et".
            // Change is written with an empty right operand. The round trip below has to give back
            // this exact text.
            Assert.Equal("((Client CommencePar AC) ou (Client CommencePar GL)) et ((Client Change )) et ((Client Different ACME))", serialisees);
            List<Condition> relues = new List<Condition>();
            Condition.DeserialiserConditions(serialisees, procedure, relues);
            Assert.Equal(serialisees, Condition.SerialiserConditions(relues));

            // "ACME SA" is validated and "GLOBEX" is left pending. Change holds because the two
            // differ. With true, GLOBEX is tested; without it, the validated value is.
            calculer(client, page(new PrintedText(10, 10, "ACME SA")));
            client.Calculer(page(new PrintedText(10, 10, "GLOBEX")));
            Assert.True(Condition.EvaluerConditionsRupture(relues));
            Assert.True(Condition.EvaluerConditions(relues, true));
            Assert.True(Condition.EvaluerConditions(relues));
            // The pending value equals the validated one again, so there is no break.
            client.Calculer(page(new PrintedText(10, 10, "ACME SA")));
            Assert.False(Condition.EvaluerConditionsRupture(relues));
            client.ValiderCalcul();
            // "INITECH" starts with neither AC nor GL. The result is false only because true tests
            // the pending value; the validated "ACME SA" would pass.
            client.Calculer(page(new PrintedText(10, 10, "INITECH")));
            Assert.False(Condition.EvaluerConditions(relues, true));

            // An empty text gives no conditions and also clears the list passed in.
            Condition.DeserialiserConditions("", procedure, relues);
            Assert.Empty(relues);
        }

        [Fact]
        public void LesActionsFichierTexteEtGererFichierTraitentLeDocument()
        {
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME";
            string sortie = Travaux.Windows(Path.Combine(dossier, "sortie"));
            ActionFichierTexte texte = (ActionFichierTexte)procedure.CreerAction(NatureAction.FichierTexte);
            texte.Destination = sortie + @"\{Client}.txt";
            texte.Texte = "Client {Client};";
            // Nothing in the test creates the output folder, so the action has to create it.
            texte.Executer(new List<Page>());
            // Ajouter appends instead of replacing, which is why the text appears twice with no
            // separator.
            texte.Ajouter = true;
            texte.Executer(new List<Page>());
            string fichier = Path.Combine(dossier, "sortie", "ACME.txt");
            Assert.Equal("Client ACME;Client ACME;", File.ReadAllText(fichier));

            ActionGererFichier gerer = (ActionGererFichier)procedure.CreerAction(NatureAction.GererFichier);
            gerer.Fichier = sortie + @"\{Client}.txt";
            gerer.CopierVers = sortie + @"\copie.txt";
            // Empty operations are skipped, so clearing each one keeps every run to the operation
            // under test.
            gerer.Executer(new List<Page>());
            gerer.CopierVers = "";
            // A bare name renames the file inside its own folder.
            gerer.RenommerEn = "renomme.txt";
            gerer.Executer(new List<Page>());
            gerer.RenommerEn = "";
            // The wildcard moves every .txt file, and the trailing separator marks the destination
            // as a folder.
            gerer.Fichier = sortie + @"\*.txt";
            gerer.DeplacerVers = sortie + @"\archive\";
            gerer.Executer(new List<Page>());
            Assert.Equal(new[] { "copie.txt", "renomme.txt" }, Directory.GetFiles(Path.Combine(dossier, "sortie", "archive")).Select(Path.GetFileName).OrderBy(n => n));
            gerer.DeplacerVers = "";
            gerer.Fichier = sortie + @"\archive\copie.txt";
            gerer.Supprimer = true;
            gerer.Executer(new List<Page>());
            Assert.Equal(new[] { "renomme.txt" }, Directory.GetFiles(Path.Combine(dossier, "sortie", "archive")).Select(Path.GetFileName));
            // Rename then move in one action: the move takes the renamed file, into a folder named
            // without a final separator.
            gerer.Supprimer = false;
            gerer.Fichier = sortie + @"\archive\renomme.txt";
            gerer.RenommerEn = "final.txt";
            gerer.DeplacerVers = sortie;
            gerer.Executer(new List<Page>());
            Assert.True(File.Exists(Path.Combine(dossier, "sortie", "final.txt")));
            gerer.RenommerEn = gerer.DeplacerVers = "";
            gerer.Fichier = sortie + @"\absent.txt";
            gerer.Supprimer = false;
            gerer.CopierVers = sortie + @"\x.txt";
            // A missing source file raises an IOException instead of being skipped.
            Assert.ThrowsAny<IOException>(() => gerer.Executer(new List<Page>()));
        }

        [Fact]
        public void LActionSQLModifieLaBaseAvecLesVariables()
        {
            // The table is recreated so the sum only sees the row this test inserts.
            sql("DROP TABLE IF EXISTS factures; CREATE TABLE factures (client varchar(20), montant numeric)");
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME";
            ActionSQL action = (ActionSQL)procedure.CreerAction(NatureAction.SQL);
            action.NomSourceDonnees = "Base";
            action.InstructionSQL = "INSERT INTO factures VALUES ('{Client}', 12.5)";
            action.Executer(new List<Page>());
            VariableSQL total = (VariableSQL)procedure.CreerVariable(NatureVariable.SQL, "Total");
            total.NomSourceDonnees = "Base";
            total.RequeteSQL = "SELECT sum(montant) FROM factures WHERE client = '{Client}'";
            Assert.Equal(12.5m, Convert.ToDecimal(calculer(total, null).Valeur));

            action.NomSourceDonnees = "Inconnue";
            // An unknown source name raises ActionSQLException for an action and VariableException
            // for a variable.
            Assert.Throws<ActionSQLException>(() => action.Executer(new List<Page>()));
            total.NomSourceDonnees = "Inconnue";
            Assert.Throws<VariableException>(() => total.Calculer(null));
        }

        [Fact]
        public void LActionCodeNetCompileEtExecuteDuCSharp()
        {
            ((VariableConstante)procedure.CreerVariable(NatureVariable.Constante, "Client")).Constante = "ACME";
            string fichier = Path.Combine(dossier, "code.txt");
            ActionDotNetCode action = (ActionDotNetCode)procedure.CreerAction(NatureAction.DotNetCode);
            List<string> messages = new List<string>();
            action.ExecuteInProgress += messages.Add;
            // The code derives from DotNetCode and overrides Run. Procedure and LogInformation
            // come from that base, and the logged messages reach ExecuteInProgress.
            action.SourceCode = "public class Code : CALRITRA.Compagnons.TAI.ProceduresTraitement.DotNetCode { public override void Run() { System.IO.File.WriteAllText(@\"" + fichier + "\", Procedure.RemplacerVariables(\"{Client}\")); LogInformation(\"fait\"); } }";
            action.Executer(new List<Page>());
            Assert.Equal("ACME", File.ReadAllText(fichier));
            Assert.Contains("fait", messages);

            action.CodeType = DotNetCodeType.CSharp;
            action.SourceCode = "public class Code { void Run() { erreur } }";
            // A compile error is reported with its line number.
            Assert.StartsWith("La compilation a échoué :" + Environment.NewLine + "Ligne 1 :", Assert.Throws<ActionDotNetCodeException>(() => action.Executer(new List<Page>())).Message);
            action.SourceCode = "public class Code { }";
            // The code compiles, but no class deriving from DotNetCode is found.
            Assert.Equal("Impossible de trouver la classe", Assert.Throws<ActionDotNetCodeException>(() => action.Executer(new List<Page>())).Message);
        }
    }
}
