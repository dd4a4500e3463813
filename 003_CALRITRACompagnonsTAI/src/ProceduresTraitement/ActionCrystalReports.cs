/*
 * Runs a Crystal Reports report as one step of a processing procedure: it loads the report file,
 * applies database logon and parameter values, then prints it, exports it to a file, or both.
 * Executer resolves every configured string through procedureTraitement.RemplacerVariables before
 * use, so the same action can produce different outputs for different documents. Loaded reports
 * are kept in a static pool shared by all instances and keyed by resolved report path, so later
 * executions reuse the open report and reconnect only when the resolved connection values change.
 * SauverDefinition and ChargerDefinition map the configuration to and from a DataRow, with report
 * parameters in a separate child table.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;


using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using static CALRITRA.Compagnons.TAI.ProcedureTraitement;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Actions de l'outil Crystal Report Printer.
    /// </summary>
    public class ActionCrystalReports : Action
    {
        /// <summary>
        /// Keys of the userPrinter dictionary that is passed to OnInteractionRequested, through
        /// which the user picks a printer, its DevMode bytes and page choices.
        /// </summary>
        const string keyPrinterName = "PrinterName";
        const string keyPrintProperties = "PrintProperties";
        const string keyFirstPage = "FirstPage";
        const string keyOtherPages = "OtherPages";
        const string keyLastPage = "LastPage";
        const string keyPages = "Pages";
        
        // Noms de colonnes
        const string colonneEtat = "etat";
        const string colonneServeur = "serveur";
        const string colonneBaseDonnees = "baseDonnees";
        const string colonneUtilisateur = "utilisateur";
        const string colonneMotPasse = "motPasse";
        /// <summary>
        /// Child table holding one row per report parameter, linked to the action row by
        /// idProcedure and idAction.
        /// </summary>
        const string tableParametre = "parametreCrystalReports";
        const string colonneNom = "nom";
        const string colonneValeurs = "valeurs";
        const string colonneImprimer = "imprimer";
        const string colonneImprimante = "imprimante";
        const string colonneCopies = "copies";
        const string colonneOrientationPapier = "orientationPapier";
        const string colonneTaillePapier = "taillePapier";
        const string colonneSourcePapier = "sourcePapier";
        const string colonneRectoVerso = "rectoVerso";
        const string colonneExporter = "exporter";
        const string colonneFormatExportation = "formatExportation";
        const string colonneDestinationExportation = "destinationExportation";
        const string colonneIdProcedure = "idProcedure";
        const string colonneIdAction = "idAction";
        
        /// <summary>
        /// Static cache of opened reports, keyed by the resolved report path and shared by every
        /// ActionCrystalReports instance. Each entry holds five items: [0] the ReportDocument, then
        /// [1] server, [2] database, [3] user and [4] password last applied to it. New entries
        /// start with four empty strings, meaning no logon has been applied yet.
        /// </summary>
        static SortedList<string, List<object>> reportsPool = new SortedList<string, List<object>>();

        /// <summary>
        /// Printer choice made by the user when no printer is configured. It persists across
        /// executions of this instance, so the user is asked once per run rather than once per
        /// document.
        /// </summary>
        Dictionary<string, object> userPrinter = new Dictionary<string, object>();
        string etat = "";
        string serveur = "";
        string baseDonnees = "";
        string utilisateur = "";
        string motPasse = "";
        /// <summary>
        /// Report parameter name mapped to its raw values; each value may contain variables that
        /// are resolved only at execution time.
        /// </summary>
        SortedList<string, List<string>> parametres = new SortedList<string, List<string>>();
        bool imprimer = true;
        string imprimante = "";
        int copies = 1;
        PaperOrientation orientationPapier;
        PaperSize taillePapier;
        /// <summary>
        /// Auto, like the Default members of the other print enums, is treated by Executer as keep
        /// the report's own setting.
        /// </summary>
        PaperSource sourcePapier = PaperSource.Auto;
        PrinterDuplex rectoVerso;
        bool exporter = false;
        ExportFormatType formatExportation = ExportFormatType.PortableDocFormat;
        string destinationExportation = "";
        
        public ActionCrystalReports()
        {
            nature = NatureAction.CrystalReports;
        }

        /// <summary>
        /// Obtient une représentation de l'objet sous forme de texte.
        /// </summary>
        /// <returns>Retourne une chaîne de caractères qui représente l'objet actuel.</returns>
        public override string ToString()
        {
            return "Action Crystal Reports";
        }

        /// <summary>
        /// Accesseur en lecture seule, vrai si l'action doit réaliser son impression, faux sinon.
        /// </summary>
        public override bool PrintingAction { get { return Imprimer; } }

        /// <summary>
        /// Contient le nom du fichier de l'état.
        /// </summary>
        public string Etat
        {
            get { return etat; }
            set { etat = value; }
        }

        /// <summary>
        /// Contient l'adresse du serveur.
        /// </summary>
        public string Serveur
        {
            get { return serveur; }
            set { serveur = value; }
        }

        /// <summary>
        /// Contient le nom de la base de données.
        /// </summary>
        public string BaseDonnees
        {
            get { return baseDonnees; }
            set { baseDonnees = value; }
        }

        /// <summary>
        /// Contient le nom de l'utilisateur.
        /// </summary>
        public string Utilisateur
        {
            get { return utilisateur; }
            set { utilisateur = value; }
        }

        /// <summary>
        /// Contient le mot de passe.
        /// </summary>
        public string MotPasse
        {
            get { return motPasse; }
            set { motPasse = value; }
        }

        /// <summary>
        /// Accesseur en lecture seule, contient la liste des paramètres de l'état.
        /// </summary>
        public SortedList<string, List<string>> Parametres
        {
            get { return parametres; }
        }

        /// <summary>
        /// Contient la valeur du boolean si l'état doit être imprimé.
        /// </summary>
        public bool Imprimer
        {
            get { return imprimer; }
            set { imprimer = value; }
        }

        /// <summary>
        /// Contient le nom de l'imprimante de sortie.
        /// </summary>
        public string Imprimante
        {
            get { return imprimante; }
            set { imprimante = value; }
        }

        /// <summary>
        /// Contient le nombre de copies imprimées.
        /// </summary>
        public int Copies
        {
            get { return copies; }
            set { copies = value; }
        }

        /// <summary>
        /// Contient l'orientation du papier imprimé.
        /// </summary>
        public PaperOrientation OrientationPapier
        {
            get { return orientationPapier; }
            set { orientationPapier = value; }
        }

        /// <summary>
        /// Contient la taille du papier imprimé.
        /// </summary>
        public PaperSize TaillePapier
        {
            get { return taillePapier; }
            set { taillePapier = value; }
        }

        /// <summary>
        /// Contient la source des papiers de l'imprimante de sortie.
        /// </summary>
        public PaperSource SourcePapier
        {
            get { return sourcePapier; }
            set { sourcePapier = value; }
        }

        /// <summary>
        /// Contient le boolean indiquant si l'impression est recto-verso.
        /// </summary>
        public PrinterDuplex RectoVerso
        {
            get { return rectoVerso; }
            set { rectoVerso = value; }
        }

        /// <summary>
        /// Contient la valeur du boolean indiquant si l'état doit être exporté.
        /// </summary>
        public bool Exporter
        {
            get { return exporter; }
            set { exporter = value; }
        }

        /// <summary>
        /// Contient le format dans lequel l'état doit être exporté.
        /// </summary>
        public ExportFormatType FormatExportation
        {
            get { return formatExportation; }
            set { formatExportation = value; }
        }

        /// <summary>
        /// Contient le chemin du fichier de sortie.
        /// </summary>
        public string DestinationExportation
        {
            get { return destinationExportation; }
            set { destinationExportation = value; }
        }

        /// <summary>
        /// Execute l'action.
        /// </summary>
        /// <param name="document">Tableau à 3 dimensions du document en cours de traitement contenant les données du document.</param>
        public override void Executer(List<Page> document)
        {
            ReportDocument rpt = null;
            // Cleared first so a run that throws before PrintToPrinter returns never reports that
            // printing happened.
            printingPerformed = false;

            // Connection values are resolved and trimmed so they compare exactly against the
            // strings stored in the pool entry.
            string serveurCourant = procedureTraitement.RemplacerVariables(this.serveur).Trim();
            string baseDonneesCourante = procedureTraitement.RemplacerVariables(this.baseDonnees).Trim();
            string utilisateurCourant = procedureTraitement.RemplacerVariables(this.utilisateur).Trim();
            string motPasseCourant = procedureTraitement.RemplacerVariables(this.motPasse).Trim();
            
            // The resolved path is not trimmed; it serves both as the pool key and as the file
            // given to ReportDocument.Load.
            string etatCourant = this.ProcedureTraitement.RemplacerVariables(this.Etat);

            // Retrouver dans le pool le rapport en cours d'utilisation
            if (reportsPool.ContainsKey(etatCourant))
            {
                // A pooled report is reused only if its stored connection values equal the current
                // ones; otherwise it is closed, disposed and dropped so that it gets reloaded.
                rpt = (ReportDocument)reportsPool[etatCourant][0];

                // Vérification des paramètres de connexion
                if (serveurCourant != reportsPool[etatCourant][1].ToString() || baseDonneesCourante != reportsPool[etatCourant][2].ToString() || utilisateurCourant != reportsPool[etatCourant][3].ToString() || motPasseCourant != reportsPool[etatCourant][4].ToString())
                {
                    // Il diffère donc nous supprimons la précédente version de l'état du pool.
                    rpt.Close();
                    rpt.Dispose();
                    rpt = null;

                    // After removal rpt is null, so the load branch below creates a fresh entry
                    // whose empty connection values force a new logon.
                    reportsPool.Remove(etatCourant);
                }
                else
                {
                    // Same report and same connection: the cached document is reused as is,
                    // including its earlier logon.
                    OnExecuteInProgress("Obtention de l'état depuis le cache.");

                    // Il est identique, nous le récupérons donc depuis le pool
                    rpt = (ReportDocument)reportsPool[etatCourant][0];
                }
            }

            // Ouvrir le fichier de l'état s'il n'est pas déjà présent dans le pool
            if (rpt == null)
            {
                OnExecuteInProgress("Chargement de l'état.");
                rpt = new ReportDocument();
                rpt.Load(etatCourant);

                // Reports loaded for the first time are pooled with empty connection values, which
                // the comparison further down treats as not yet connected.
                reportsPool.Add(etatCourant, new List<object>() { rpt, "", "", "", "" });
            }

            // Vérification de la nécessitée d'actualiser les données
            if (rpt.HasSavedData)
            {
                OnExecuteInProgress("Actualisation des données.");
                // A report saved with data would otherwise print the stored data; Refresh makes it
                // query the data source again.
                rpt.Refresh();
            }

            // Vérification de la nécessitée de modifier les paramètres de connexion
            if (serveurCourant != "" || baseDonneesCourante != "" || utilisateurCourant != "" || motPasseCourant != "")
            {
                // Vérification du pool en cas de modification des données
                if (serveurCourant != reportsPool[etatCourant][1].ToString() || baseDonneesCourante != reportsPool[etatCourant][2].ToString() || utilisateurCourant != reportsPool[etatCourant][3].ToString() || motPasseCourant != reportsPool[etatCourant][4].ToString())
                {
                    OnExecuteInProgress("Connexion à la source de données.");
                    // Logon is applied only when at least one connection value is non-empty and
                    // differs from the pool entry. Example: first run with server SRV1 finds "" in
                    // the entry, connects and stores SRV1, so a second run with SRV1 skips this
                    // step. When all four values are empty, the report keeps the logon saved in
                    // the file.
                    connecterEtatCrystalReports(rpt, serveurCourant, baseDonneesCourante, utilisateurCourant, motPasseCourant);

                    // Recording the applied values is what lets later executions skip
                    // reconnecting.
                    reportsPool[etatCourant][1] = serveurCourant;
                    reportsPool[etatCourant][2] = baseDonneesCourante;
                    reportsPool[etatCourant][3] = utilisateurCourant;
                    reportsPool[etatCourant][4] = motPasseCourant;
                }
            }

            // Ecriture des paramètres
            OnExecuteInProgress("Définition des paramètres.");
            foreach (KeyValuePair<string, List<string>> kvp in parametres)
            {
                // A parameter with no values is skipped and keeps whatever current value the
                // pooled report already holds.
                if (kvp.Value.Count == 0)
                    continue;

                // Values from every entry in the list are added to a new collection, which lets a
                // multi-value parameter receive several discrete values and none of an earlier
                // document's, as the pool keeps the report.
                ParameterValues pvValeurs = new ParameterValues();

                foreach (string valeur in kvp.Value)
                {
                    string valeurCourante = procedureTraitement.RemplacerVariables(valeur);

                    ParameterDiscreteValue pdvValeur = new ParameterDiscreteValue();

                    // The report's declared kind for the parameter decides how the resolved text
                    // is converted before it is applied.
                    ParameterValueKind pvType = rpt.DataDefinition.ParameterFields[kvp.Key].ParameterValueKind;
                    switch (pvType)
                    {
                        case ParameterValueKind.BooleanParameter:
                            // Case-insensitive match against the accepted true spellings; any
                            // other text, including an empty string, becomes false. Example: "oui"
                            // becomes "OUI" and yields true, "non" yields false.
                            switch (valeurCourante.ToUpper())
                            {
                                case "T":
                                case "1":
                                case "TRUE":
                                case "OUI":
                                case "O":
                                case "YES":
                                case "Y":
                                case "V":
                                case "VRAI":
                                    pdvValeur.Value = true;
                                    break;

                                default:
                                    pdvValeur.Value = false;
                                    break;
                            }
                            break;

                        case ParameterValueKind.DateParameter:
                        case ParameterValueKind.DateTimeParameter:
                        case ParameterValueKind.TimeParameter:
                            // Parsed with the current culture; text that cannot be parsed throws
                            // FormatException and stops the action.
                            pdvValeur.Value = DateTime.Parse(valeurCourante);
                            break;

                        case ParameterValueKind.NumberParameter:
                        case ParameterValueKind.CurrencyParameter:
                            // Parsed with the current culture; an empty or non-numeric value
                            // throws FormatException.
                            pdvValeur.Value = Double.Parse(valeurCourante);
                            break;

                        default:
                            pdvValeur.Value = valeurCourante;
                            break;
                    }

                    pvValeurs.Add(pdvValeur);
                }

                // The whole set of discrete values replaces the parameter's current values in one
                // call.
                rpt.DataDefinition.ParameterFields[kvp.Key].ApplyCurrentValues(pvValeurs);
            }

            if (imprimer)
            {
                // An empty resolved printer name is the trigger for asking the user to choose a
                // printer.
                string printerName = procedureTraitement.RemplacerVariables(Imprimante);
                byte[] devMode = null;
                if (printerName == "")
                {
                    // FirstRun clears the saved choice so the user is asked again at the start of
                    // each run.
                    if (FirstRun)
                    {
                        userPrinter.Clear();
                    }
                    // Prompting happens only when no usable printer name is stored; otherwise the
                    // else branch reuses the earlier choice with its DevMode bytes.
                    if (userPrinter.Count == 0 || !userPrinter.ContainsKey(keyPrinterName) || string.Concat(userPrinter[keyPrinterName]) == "")
                    {
                        if (userPrinter.ContainsKey(keyPrinterName))
                        {
                            userPrinter[keyPrinterName] = "";
                        }
                        else
                        {
                            userPrinter.Add(keyPrinterName, "");
                        }
                        if (userPrinter.ContainsKey(keyPrintProperties))
                        {
                            userPrinter[keyPrintProperties] = null;
                        }
                        else
                        {
                            userPrinter.Add(keyPrintProperties, null);
                        }
                        if (userPrinter.ContainsKey(keyFirstPage))
                        {
                            userPrinter[keyFirstPage] = true;
                        }
                        else
                        {
                            userPrinter.Add(keyFirstPage, true);
                        }
                        if (userPrinter.ContainsKey(keyOtherPages))
                        {
                            userPrinter[keyOtherPages] = true;
                        }
                        else
                        {
                            userPrinter.Add(keyOtherPages, true);
                        }
                        if (userPrinter.ContainsKey(keyLastPage))
                        {
                            userPrinter[keyLastPage] = true;
                        }
                        else
                        {
                            userPrinter.Add(keyLastPage, true);
                        }
                        if (userPrinter.ContainsKey(keyPages))
                        {
                            userPrinter[keyPages] = "";
                        }
                        else
                        {
                            userPrinter.Add(keyPages, "");
                        }
                        // Before prompting, every key is reset to its default (empty name, no
                        // DevMode, all page groups selected, no page list) so the handler starts
                        // from a known state.
                        switch (OnInteractionRequested(this.userPrinter))
                        {
                            case InteractionRequestResult.Ok:
                                // On Ok the chosen name and DevMode bytes drive the rest of the
                                // print; the DevMode, when present, overrides orientation and copy
                                // count below.
                                printerName = string.Concat(userPrinter[keyPrinterName]);
                                devMode = (byte[])userPrinter[keyPrintProperties];
                                bool firstPage = Convert.ToBoolean(userPrinter[keyFirstPage]);
                                bool otherPages = Convert.ToBoolean(userPrinter[keyOtherPages]);
                                bool lastPage = Convert.ToBoolean(userPrinter[keyLastPage]);
                                bool firstLastPages = (string.Concat(userPrinter[keyPages]).Trim() == "") ? false : true;
                                break;

                            // No reply is handled like cancelling the action. The other results
                            // raise exceptions of wider scope: the whole document, the procedure,
                            // or the print job.
                            case InteractionRequestResult.CancelAction:
                            case InteractionRequestResult.NoReply:
                                throw new AbortedActionException();

                            case InteractionRequestResult.CancelDocument:
                                throw new AbortedDocumentException();

                            case InteractionRequestResult.CancelProcedure:
                                throw new AbortedProcedureException();

                            case InteractionRequestResult.CancelPrintJob:
                                throw new AbortedPrintJobException();

                            // Any other result leaves printerName empty and printing continues
                            // with that name.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        printerName = string.Concat(userPrinter[keyPrinterName]);
                        devMode = (byte[])userPrinter[keyPrintProperties];
                        bool firstPage = Convert.ToBoolean(userPrinter[keyFirstPage]);
                        bool otherPages = Convert.ToBoolean(userPrinter[keyOtherPages]);
                        bool lastPage = Convert.ToBoolean(userPrinter[keyLastPage]);
                        bool firstLastPages = (string.Concat(userPrinter[keyPages]).Trim() == "") ? false : true;
                    }

                }

                // Set on every execution because the pooled report keeps the printer set by the
                // previous one.
                rpt.PrintOptions.PrinterName = printerName;

                // With DevMode bytes, PrinterHelper.GetOrientationFromDevMode returning true means
                // Portrait and false means Landscape; without them the configured orientation is
                // used.
                PaperOrientation paperOrientation = (devMode != null) ? PrinterHelper.GetOrientationFromDevMode(devMode) ? PaperOrientation.Portrait : PaperOrientation.Landscape : orientationPapier;
                // The default orientation means keep the report's own setting, and an unchanged
                // value is not written again.
                if (rpt.PrintOptions.PaperOrientation != paperOrientation && paperOrientation != PaperOrientation.DefaultPaperOrientation)
                {
                    rpt.PrintOptions.PaperOrientation = paperOrientation;
                }

                // Size, source and duplex are written only when set to something other than their
                // Default or Auto member, so the report's own settings otherwise stay in effect.
                if (this.taillePapier != PaperSize.DefaultPaperSize)
                {
                    rpt.PrintOptions.PaperSize = this.taillePapier;
                }

                if (this.sourcePapier != PaperSource.Auto)
                {
                    rpt.PrintOptions.PaperSource = this.sourcePapier;
                }

                if (this.rectoVerso != PrinterDuplex.Default)
                {
                    rpt.PrintOptions.PrinterDuplex = this.rectoVerso;
                }
                OnExecuteInProgress("Impression (" + rpt.PrintOptions.PrinterName + " - " + this.copies + " copie(s)).");
                // The copy count comes from the DevMode when the user chose a printer, else from
                // Copies; collation is off and pages 0 through 999999 are requested.
                rpt.PrintToPrinter((devMode != null) ? PrinterHelper.GetCopiesFromDevMode(devMode) : copies, false, 0, 999999);
                // Set only after PrintToPrinter returns, so PrintingAction-based callers see false
                // if printing threw.
                printingPerformed = true;
            }

            if (exporter)
            {
                // The export path is resolved, then passed through Moteur.ValidateFileName before
                // it is used.
                string destination = Moteur.ValidateFileName(procedureTraitement.RemplacerVariables(destinationExportation));
                OnExecuteInProgress("Exportation.");
                OnExecuteInProgress("Fichier : " + destination);
                FileInfo fi = new FileInfo(destination);
                // The folder is created only when neither the file nor its folder exists, so
                // ExportToDisk has a place to write.
                if (!fi.Exists && !fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }
                rpt.ExportToDisk(formatExportation, destination);
                // The exported path is recorded with the procedure once ExportToDisk has returned.
                procedureTraitement.StoreLastUpdatedFile(destination);
            }
        }

        /// <summary>
        /// Applies the given server, database and credentials to every table of the report and
        /// recurses into each subreport, so subreports query the same source as the main report.
        /// </summary>
        void connecterEtatCrystalReports(ReportDocument rptX, string serveur, string baseDonnees, string utilisateur, string motPasse)
        {
            foreach (Table myTable in rptX.Database.Tables)
            {
                TableLogOnInfo myTableLogonInfo = myTable.LogOnInfo;

                myTableLogonInfo.ConnectionInfo.ServerName = serveur;
                myTableLogonInfo.ConnectionInfo.DatabaseName = baseDonnees;

                // A null UserID is replaced with an empty string before logon is applied.
                if (myTableLogonInfo.ConnectionInfo.UserID == null)
                    myTableLogonInfo.ConnectionInfo.UserID = "";

                // An empty user keeps the table's existing user and password; a password is
                // applied only together with a non-empty user.
                if (utilisateur != "")
                {
                    myTableLogonInfo.ConnectionInfo.UserID = utilisateur;
                    if (motPasse != "")
                    {
                        myTableLogonInfo.ConnectionInfo.Password = motPasse;
                    }
                }

                myTable.ApplyLogOnInfo(myTableLogonInfo);

                // Tables whose location starts with Command are skipped; every other table has its
                // location written back after the new logon has been applied.
                if (!myTable.Location.StartsWith("Command"))
                    myTable.Location = myTable.Location;
            }

            //obtain sub report objects
            foreach (ReportObject rptObj in rptX.ReportDefinition.ReportObjects)
            {
                // Only objects whose exact type is SubreportObject are opened by name and
                // processed recursively with the same connection values.
                if (rptObj.GetType() == typeof(SubreportObject))
                    connecterEtatCrystalReports(((SubreportObject)rptObj).OpenSubreport(((SubreportObject)rptObj).SubreportName), serveur, baseDonnees, utilisateur, motPasse);
            }
        }

        /// <summary>
        /// Writes the configuration into the action's row and appends one row per parameter to the
        /// parametreCrystalReports table of the same DataSet; the base call runs first so the base
        /// class can fill its own columns.
        /// </summary>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);

            destination[colonneEtat] = this.Etat;
            destination[colonneServeur] = this.Serveur;
            destination[colonneBaseDonnees] = this.BaseDonnees;
            destination[colonneUtilisateur] = this.Utilisateur;
            // The password goes through Cryptage.Proteger before storage; ChargerDefinition
            // reverses it with Cryptage.Deproteger.
            destination[colonneMotPasse] = Cryptage.Proteger(this.MotPasse);

            foreach (KeyValuePair<string, List<string>> parametre in parametres)
            {
                // Each parameter row copies idProcedure and idAction from the action row, which
                // must therefore already be set when this runs.
                DataRow ligne = destination.Table.DataSet.Tables[tableParametre].NewRow();

                ligne[colonneIdProcedure] = destination[colonneIdProcedure];
                ligne[colonneIdAction] = destination[colonneIdAction];
                ligne[colonneNom] = parametre.Key;
                string valeurs = "";
                foreach (string valeur in parametre.Value)
                {
                    // Values are joined with a NUL character. Example: ["A", "B"] gives "A\0B". A
                    // leading empty value adds no separator, so ["", "B"] gives "B".
                    valeurs += (valeurs == "" ? "" : "\0") + valeur;
                }
                ligne[colonneValeurs] = valeurs;

                destination.Table.DataSet.Tables[tableParametre].Rows.Add(ligne);
            }
            destination[colonneImprimer] = this.Imprimer;
            destination[colonneImprimante] = this.Imprimante;
            destination[colonneCopies] = this.Copies;
            // Enums are stored as Int16 through their numeric string form; a member whose value is
            // outside the Int16 range would make Int16.Parse throw OverflowException.
            destination[colonneOrientationPapier] = Int16.Parse(this.OrientationPapier.ToString("d"));
            destination[colonneTaillePapier] = Int16.Parse(this.TaillePapier.ToString("d"));
            destination[colonneSourcePapier] = Int16.Parse(this.SourcePapier.ToString("d"));
            destination[colonneRectoVerso] = Int16.Parse(this.RectoVerso.ToString("d"));
            destination[colonneExporter] = this.Exporter;
            destination[colonneFormatExportation] = Int16.Parse(this.FormatExportation.ToString("d"));
            destination[colonneDestinationExportation] = this.DestinationExportation;
        }

        /// <summary>
        /// Rebuilds the configuration from a row and from the parameter rows matching its
        /// idProcedure and idAction. The unboxing casts of the imprimer, copies and exporter
        /// columns need those columns to hold exactly bool, int and bool; a DBNull throws
        /// InvalidCastException.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            this.Etat = source[colonneEtat].ToString();
            this.Serveur = source[colonneServeur].ToString();
            this.BaseDonnees = source[colonneBaseDonnees].ToString();
            this.Utilisateur = source[colonneUtilisateur].ToString();
            this.MotPasse = Cryptage.Deproteger(source[colonneMotPasse].ToString());
            parametres.Clear();
            // The filter is built by concatenating the two id values as text, so they must be
            // plain numbers for the Select expression to parse.
            foreach (DataRow ligne in source.Table.DataSet.Tables[tableParametre].Select("idProcedure = " + source[colonneIdProcedure].ToString() + " and idAction = " + source[colonneIdAction].ToString()))
            {
                // Rows with an empty name are ignored; a name that appears twice makes
                // SortedList.Add throw ArgumentException.
                if (ligne[colonneNom].ToString() == "")
                    continue;
                parametres.Add(ligne[colonneNom].ToString(), new List<string>());
                // Splitting on NUL with RemoveEmptyEntries drops empty values, so ["", "B"] saved
                // as "B" reloads as ["B"].
                foreach (string valeur in ligne[colonneValeurs].ToString().Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    parametres[ligne[colonneNom].ToString()].Add(valeur);
                }
            }
            parametres.TrimExcess();
            this.Imprimer = (bool)source[colonneImprimer];
            this.Imprimante = source[colonneImprimante].ToString();
            this.Copies = (int)source[colonneCopies];
            // Enum.ToObject accepts the stored number even if it matches no named member.
            this.OrientationPapier = (PaperOrientation)Enum.ToObject(typeof(PaperOrientation), source[colonneOrientationPapier]);
            this.TaillePapier = (PaperSize)Enum.ToObject(typeof(PaperSize), source[colonneTaillePapier]);
            this.SourcePapier = (PaperSource)Enum.ToObject(typeof(PaperSource), source[colonneSourcePapier]);
            this.RectoVerso = (PrinterDuplex)Enum.ToObject(typeof(PrinterDuplex), source[colonneRectoVerso]);
            this.Exporter = (bool)source[colonneExporter];
            this.FormatExportation = (ExportFormatType)Enum.ToObject(typeof(ExportFormatType), source[colonneFormatExportation]);
            this.DestinationExportation = source[colonneDestinationExportation].ToString();
        }

        /// <summary>
        /// Copies every configuration field into the object returned by base.Clone.
        /// </summary>
        public override object Clone()
        {
            ActionCrystalReports nouvelleAction = (ActionCrystalReports)base.Clone();
            
            nouvelleAction.etat = this.etat;
            nouvelleAction.serveur = this.serveur;
            nouvelleAction.baseDonnees = this.baseDonnees;
            nouvelleAction.utilisateur = this.utilisateur;
            nouvelleAction.motPasse = this.motPasse;
            // The clone's parameter list is emptied and then refilled entry by entry; each value
            // list is added as the same List<string> instance, not a new one.
            nouvelleAction.parametres.Clear();
            foreach (KeyValuePair<string, List<string>> parametre in parametres)
            {
                nouvelleAction.parametres.Add(parametre.Key, parametre.Value);
            }
            nouvelleAction.imprimer = this.imprimer;
            nouvelleAction.imprimante = this.imprimante;
            nouvelleAction.copies = this.copies;
            nouvelleAction.orientationPapier = this.orientationPapier;
            nouvelleAction.taillePapier = this.taillePapier;
            nouvelleAction.sourcePapier = this.sourcePapier;
            nouvelleAction.rectoVerso = this.rectoVerso;
            nouvelleAction.exporter = this.exporter;
            nouvelleAction.formatExportation = this.formatExportation;
            nouvelleAction.destinationExportation = this.destinationExportation;

            return nouvelleAction;
        }
    }
}
