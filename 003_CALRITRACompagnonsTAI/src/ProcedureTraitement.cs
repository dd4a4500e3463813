/*
 * Runs a configured procedure over a print job, and saves or loads the procedure's definition as
 * XML. Executer reads the pages from TravailImpression and computes variables at batch, page and
 * document level. It splits the page stream into documents whenever the break conditions fire and
 * hands each document to processDocument, which runs the active actions in order. Every stage
 * reports through events, and the ErrorOccurred handlers return an ErrorResult that chooses
 * between retrying, aborting or carrying on. RemplacerVariables expands {name} or {name^format}
 * placeholders from the shared variable list. After the page loop, LOGIDOC batches collected in
 * LOGIDOCBatches are sent by running an external program.
 */
using CALRITRA.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CALRITRA.Compagnons.TAI
{
	public class ProcedureTraitement
	{
		#region variables
		/// <summary>
		/// Matches a placeholder: an opening brace whose next character is not a brace, then any
		/// characters up to the first closing brace, as in "{Date^dd/MM/yyyy}". The callbacks use
		/// the whole match text, not the named group.
		/// </summary>
		private static Regex rgxVariables = new Regex(@"(?<variable>({[^{])[^}]*})", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		/// <summary>
		/// Table and column names of the procedure XML schema loaded from the embedded
		/// ProcedureTraitement.xsd. tableVariable and tableAction are prefixes completed with a
		/// Nature name, giving for example "variable" followed by the nature.
		/// </summary>
		private const string tableProcedure = "procedure";
		private const string tableVariable = "variable";
		private const string tableAction = "action";
		private const string tableCritereNomTravailImpression = "critereNomTravailImpression";
		private const string colonneId = "id";
		private const string colonneIdProcedure = "idProcedure";
		private const string colonneIdAction = "idAction";
		private const string colonneIdVariable = "idVariable";
		private const string colonneNature = "nature";
		private const string colonneNom = "nom";
		private const string colonneDescription = "description";
		private const string colonneNomTravailImpressionModele = "nomTravailImpressionModele";
		private const string colonneIndiceGlyphEspace = "indiceGlyphEspace";
		private const string colonneValeur = "valeur";
		private const string colonneActive = "active";
		private const string colonneConditions = "conditions";
		private const string colonneAlerter = "alerter";
		private const string colonneDestinatairesAlertes = "destinatairesAlertes";
		private const string colonneNotifierDocumentsTraites = "notifierDocumentsTraites";
		private const string colonneDestinatairesNotificationsDocumentsTraites = "destinatairesNotificationsDocumentsTraites";
		private const string colonnePassword = "password";

		/// <summary>
		/// Name given to the first VariableGUID in initialiserVariablesSystemes. That variable is
		/// computed once per pass, so every document of one Executer call shares its value.
		/// </summary>
		public const string VariableBatchId = "Numéro d'identification unique du traitement";
		private string nom = "";
		private string description = "";
		private string nomTravailImpressionModele = "";
		private int indiceGlyphEspace = 3;
		private bool active = true;
		private bool alerter = false;
		private string destinatairesAlertes = "";
		private bool notifierDocumentsTraites = false;
		private string destinatairesNotificationsDocumentsTraites = "";
		private string password = "";
		/// <summary>
		/// Keyed by variable name, so names are unique and enumeration is alphabetical. Use
		/// VariablesOrdonnees when NumeroOrdre order matters, as calculation and saving do.
		/// </summary>
		private SortedList<string, ProceduresTraitement.Variable> variables
			= new SortedList<string, ProceduresTraitement.Variable>();
		/// <summary>
		/// Executed in list order. ChargerDefinition sorts it by IdAction, and SauverDefinition
		/// writes it back with ids 1, 2, 3 in that same order.
		/// </summary>
		private List<ProceduresTraitement.Action> actions
			= new List<ProceduresTraitement.Action>();
		private List<ProceduresTraitement.Condition> conditions
			= new List<ProceduresTraitement.Condition>();
		private bool modeEvaluation = false;
		/// <summary>
		/// Cleared at the start of each pass of Executer and sent by processLOGIDOCBatches once all
		/// pages are done. This class only clears and reads it; entries are added from outside.
		/// </summary>
		public List<ProceduresTraitement.ActionLOGIDOC.LotDocuments> LOGIDOCBatches
			= new List<ProceduresTraitement.ActionLOGIDOC.LotDocuments>();

		//OJO// Variables utiles pour les variables système
		private TravailImpression currentPrintJob = null;
		/// <summary>
		/// Page range of the document being processed, passed to the document and action events.
		/// processDocument sets both values and resets them to 0 in its finally block, so they are
		/// 0 outside a document.
		/// </summary>
		private int currentPageFrom = 0;
		private int currentPageTo = 0;
		/// <summary>
		/// Keys of the two system VariableConstante entries. Their values are set by
		/// StoreLastUpdatedFile and defineLastActionResult and can be read through
		/// RemplacerVariables like any other variable.
		/// </summary>
		private const string lastUpdatedFileVariableName = "Dernier fichier créé ou modifié";
		private const string lastActionResult = "Résultat de l'action précédente";
		#endregion

		#region constructeurs
		/// <summary>
		/// ChargerDefinition(DataSet) clears the list and runs the same initialisation again, so
		/// the system variables also exist after a load.
		/// </summary>
		public ProcedureTraitement()
		{
			//OJO// Initialiser les variable système en premier, afin qu'en cas d'erreur de chargement,
			//		les variables créateur-impression et signature-impression soient disponibles
			initialiserVariablesSystemes();
		}
		#endregion

		#region propriétés
		public string Nom
		{
			get { return nom; }
			set { nom = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public string NomTravailImpressionModele
		{
			get { return nomTravailImpressionModele; }
			set { nomTravailImpressionModele = value; }
		}

		public int IndiceGlyphEspace
		{
			get { return indiceGlyphEspace; }
			set { indiceGlyphEspace = value; }
		}

		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public bool Alerter
		{
			get { return alerter; }
			set { alerter = value; }
		}

		/// <summary>
		/// Both recipient getters return trimmed text, while the setters and SauverDefinition keep
		/// the raw value.
		/// </summary>
		public string DestinatairesAlertes
		{
			get { return destinatairesAlertes.Trim(); }
			set { destinatairesAlertes = value; }
		}

		public bool NotifierDocumentsTraites
		{
			get { return notifierDocumentsTraites; }
			set { notifierDocumentsTraites = value; }
		}

		public string DestinatairesNotificationsDocumentsTraites
		{
			get { return destinatairesNotificationsDocumentsTraites.Trim(); }
			set { destinatairesNotificationsDocumentsTraites = value; }
		}


		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Exposes the live list. Adding entries directly bypasses CreerVariable's empty-name and
		/// duplicate-name checks and its order numbering.
		/// </summary>
		public SortedList<string, ProceduresTraitement.Variable> Variables
		{
			get { return variables; }
		}

		/// <summary>
		/// Copies the values and sorts the copy by NumeroOrdre with Array.Sort(keys, items). That
		/// sort is not stable, so variables sharing a number have no guaranteed relative order.
		/// Each access rebuilds and sorts the array again. The two system constants with order 0
		/// come before any variable numbered by CreerVariable, which starts at 3.
		/// </summary>
		public IEnumerable<ProceduresTraitement.Variable> VariablesOrdonnees
		{
			get
			{
				ProceduresTraitement.Variable[] varTable = new ProceduresTraitement.Variable[variables.Count];
				variables.Values.CopyTo(varTable, 0);

				int[] nosOrdre = new int[variables.Count];
				int i = 0;
				foreach (ProceduresTraitement.Variable variable in varTable)
				{
					nosOrdre[i++] = variable.NumeroOrdre;
				}
				Array.Sort(nosOrdre, varTable);

				foreach (var oVariable in varTable)
				{
					yield return oVariable;
				}
			}
		}

		public List<ProceduresTraitement.Action> Actions
		{
			get { return actions; }
		}

		/// <summary>
		/// The setter replaces the whole list; Executer and ChargerDefinition work on whichever
		/// list is current.
		/// </summary>
		public List<ProceduresTraitement.Condition> Conditions
		{
			get { return conditions; }
			set { conditions = value; }
		}

		public bool ModeEvaluation
		{
			get { return this.modeEvaluation; }
			set { this.modeEvaluation = value; }
		}

		/// <summary>
		/// True only when no variable has the SortieTexte nature. Executer reads it once per pass
		/// and passes it to LirePage.
		/// </summary>
		public bool SplitTextOut
		{
			get { return Variables.Values.Count(v => v.Nature == ProceduresTraitement.NatureVariable.SortieTexte) == 0; }
		}

		/// <summary>
		/// Builds the variable by reflection from the class named Variable plus the nature name, so
		/// each nature needs a class of that exact name in this assembly. An empty name or an
		/// existing name, system names included, throws ArgumentException. When the new instance
		/// has NumeroOrdre -1, it gets 3 plus the count of variables already numbered above 2. For
		/// example, with existing orders 0, 0, 3 and 4 it receives 5.
		/// </summary>
		public ProceduresTraitement.Variable CreerVariable(ProceduresTraitement.NatureVariable nature, string nom)
		{
			if (nom == "")
				throw new ArgumentException("Le nom de la variable ne peut pas être vide.");
			if (variables.ContainsKey(nom))
				throw new ArgumentException("Le nom spécifié pour la variable existe déjà.");

			ProceduresTraitement.Variable variable = (ProceduresTraitement.Variable)Assembly.GetExecutingAssembly().CreateInstance("CALRITRA.Compagnons.TAI.ProceduresTraitement.Variable" + nature.ToString());
			variable.ProcedureTraitement = this;
			variable.Nom = nom;
			if (variable.NumeroOrdre == -1)
			{
				short numeroOrdre = 3;
				foreach (ProceduresTraitement.Variable existante in variables.Values)
				{
					if (existante.NumeroOrdre > 2)
						numeroOrdre++;
				}
				variable.NumeroOrdre = numeroOrdre;
			}
			variables.Add(nom, variable);
			return variable;
		}

		/// <summary>
		/// Creates the action by reflection from the class named Action plus the nature name and
		/// appends it. It therefore runs after every existing action until the list is sorted
		/// again.
		/// </summary>
		public ProceduresTraitement.Action CreerAction(ProceduresTraitement.NatureAction nature)
		{
			ProceduresTraitement.Action action = (ProceduresTraitement.Action)Assembly.GetExecutingAssembly().CreateInstance("CALRITRA.Compagnons.TAI.ProceduresTraitement.Action" + nature.ToString());
			action.ProcedureTraitement = this;
			actions.Add(action);
			return action;
		}

		/// <summary>
		/// Every raiser checks for subscribers first, so raising with none attached does nothing.
		/// The print job argument is currentPrintJob, which is null outside Executer.
		/// </summary>
		public event ProcedureBeginsEventHandler ProcedureBegins;
		protected void OnProcedureBegins()
		{
			if (ProcedureBegins != null)
				ProcedureBegins(this, currentPrintJob);
		}

		public event ProcedureInProgressEventHandler ProcedureInProgress;
		protected void OnProcedureInProgress(string message)
		{
			if (ProcedureInProgress != null)
				ProcedureInProgress(this, currentPrintJob, message);
		}

		public event ProcedureEndedEventHandler ProcedureEnded;
		protected void OnProcedureEnded(int documents)
		{
			if (ProcedureEnded != null)
				ProcedureEnded(this, currentPrintJob, documents);
		}

		public event ProcedureErrorEventHandler ProcedureError;
		public event ProcedureErrorOccurredEventHandler ProcedureErrorOccurred;
		/// <summary>
		/// Raises the notification event first, then the deciding one. With several subscribers on
		/// ProcedureErrorOccurred, only the last one's return value counts. With none, the result
		/// is None, so the pass simply ends without a retry.
		/// </summary>
		protected ErrorResult OnProcedureError(
			Exception exception
			, List<KeyValuePair<string, string>> variables
			, int documents
			)
		{
			ErrorResult result = ErrorResult.None;

			if (ProcedureError != null)
				ProcedureError(this, currentPrintJob, exception, variables, documents);
			if (ProcedureErrorOccurred != null)
				result = ProcedureErrorOccurred(this, currentPrintJob, exception, variables, documents);

			return result;
		}

		public event NewPageEventHandler NewPage;
		protected void OnNewPage(int page, List<KeyValuePair<string, string>> variables)
		{
			if (NewPage != null)
				NewPage(this, currentPrintJob, page, variables);
		}

		public event NewDocumentEventHandler NewDocument;
		protected void OnNewDocument(List<KeyValuePair<string, string>> variables)
		{
			if (NewDocument != null)
				NewDocument(this, currentPrintJob, currentPageFrom, currentPageTo, variables);
		}

		public event DocumentProcessedEventHandler DocumentProcessed;
		protected void OnDocumentProcessed(List<KeyValuePair<string, string>> variables)
		{
			if (DocumentProcessed != null)
				DocumentProcessed(this, currentPrintJob, currentPageFrom, currentPageTo, variables);
		}

		public event DocumentErrorEventHandler DocumentError;
		public event DocumentErrorOccurredEventHandler DocumentErrorOccurred;
		/// <summary>
		/// Same pattern as OnProcedureError, adding the current document's page range to both
		/// events.
		/// </summary>
		protected ErrorResult OnDocumentError(Exception exception, List<KeyValuePair<string, string>> variables)
		{
			ErrorResult result = ErrorResult.None;

			if (DocumentError != null)
				DocumentError(this, currentPrintJob, currentPageFrom, currentPageTo, exception, variables);
			if (DocumentErrorOccurred != null)
				result = DocumentErrorOccurred(this, currentPrintJob, currentPageFrom, currentPageTo, exception, variables);

			return result;
		}

		public event ActionsBeginEventHandler ActionsBegin;
		protected void OnActionsBegin(List<KeyValuePair<string, string>> variables)
		{
			if (ActionsBegin != null)
				ActionsBegin(this, currentPrintJob, currentPageFrom, currentPageTo, variables);
		}

		public event ActionBeginsEventHandler ActionBegins;
		protected void OnActionBegins(Compagnons.TAI.ProceduresTraitement.Action action, List<KeyValuePair<string, string>> variables)
		{
			if (ActionBegins != null)
				ActionBegins(this, currentPrintJob, currentPageFrom, currentPageTo, action, variables);
		}

		public event ActionEndedEventHandler ActionEnded;
		protected void OnActionEnded(Compagnons.TAI.ProceduresTraitement.Action action)
		{
			if (ActionEnded != null)
				ActionEnded(this, currentPrintJob, currentPageFrom, currentPageTo, action);
		}

		public event ActionInProgressEventHandler ActionInProgress;
		protected void OnActionInProgress(Compagnons.TAI.ProceduresTraitement.Action action, string message)
		{
			if (ActionInProgress != null)
				ActionInProgress(this, currentPrintJob, currentPageFrom, currentPageTo, action, message);
		}

		public event ActionErrorEventHandler ActionError;
		public event ActionErrorOccurredEventHandler ActionErrorOccurred;
		/// <summary>
		/// Same pattern for one action. processDocument treats None differently from Ignore when
		/// the action's HandlingError is Stop.
		/// </summary>
		protected ErrorResult OnActionError(Compagnons.TAI.ProceduresTraitement.Action action, Exception exception, List<KeyValuePair<string, string>> variables)
		{
			ErrorResult result = ErrorResult.None;

			if (ActionError != null)
				ActionError(this, currentPrintJob, currentPageFrom, currentPageTo, action, exception, variables);
			if (ActionErrorOccurred != null)
				result = ActionErrorOccurred(this, currentPrintJob, currentPageFrom, currentPageTo, action, exception, variables);

			return result;
		}

		public event InteractionRequestedEventHandler InteractionRequested;
		/// <summary>
		/// Internal so actions can ask the host for input; with no subscriber the answer is Ok.
		/// </summary>
		internal InteractionRequestResult OnInteractionRequested(Compagnons.TAI.ProceduresTraitement.Action action, Dictionary<string, object> parameters)
		{
			InteractionRequestResult result = InteractionRequestResult.Ok;
			if (InteractionRequested != null)
				result = InteractionRequested(this, currentPrintJob, currentPageFrom, currentPageTo, action, parameters);
			return result;
		}

		public event CancellationQuestionedEventHandler CancellationQuestioned;
		/// <summary>
		/// Returns false when nobody subscribes. It is checked before each page and before each
		/// action, and a true answer ends the whole print job through AbortedPrintJobException.
		/// </summary>
		protected bool isCancellationRequested()
		{
			return CancellationQuestioned != null && CancellationQuestioned();
		}
		#endregion

		#region méthodes
		/// <summary>
		/// Returns false at once for an inactive procedure, without raising any event. Otherwise it
		/// returns true only if the last pass processed at least one document that passed the
		/// general conditions. The first loop reads the pages and may restart the whole pass after
		/// an error; the second sends the LOGIDOC batches and may resend them.
		/// </summary>
		public bool Executer(TravailImpression travailImpression)
		{
			if (!active)
				return false;

			currentPrintJob = travailImpression;

			//P// Le lancement de la procédure peut engendrer des erreurs.
			//		Si c'est le cas, la procédure peut éventuellement être relancée,
			//		ce qui se fait par la boucle do...while.
			bool retry;
			// Documents counted in the current pass; reset to 0 on every retry.
			int documents;
			do
			{
				retry = false;
				documents = 0;
				List<Compagnons.TAI.TravauxImpression.Page> _document = null;
				Compagnons.TAI.TravauxImpression.Page page = null;
				// Reset on each pass: batch variables will be computed again, and LOGIDOC batches
				// collected by an earlier failed pass are dropped.
				bool splitTextOut = SplitTextOut;
				bool batchLevelVariablesCalculated = false;
				LOGIDOCBatches.Clear();
				OnProcedureBegins();
				try
				{
					_document = new List<Compagnons.TAI.TravauxImpression.Page>();

					//P// ReInitialiser les variables
					foreach (ProceduresTraitement.Variable variable in variables.Values)
					{
						// Every variable, batch level included, starts blank. The two system
						// constants are reset to an empty file name and to Succès.
						variable.Reinitialiser();
					}
					StoreLastUpdatedFile("");
					defineLastActionResult(true, null);

					//P// Préparer les actions
					foreach (ProceduresTraitement.Action action in actions)
					{
						// FirstRun stays true for an action until its first normal execution in
						// this pass.
						action.FirstRun = true;
					}

					// LirePage returns null at the end of the job, which ends the loop.
					while ((page = travailImpression.LirePage(splitTextOut)) != null)
					{
						//P// K.O.
						if (isCancellationRequested())
							throw new AbortedPrintJobException();

						// A PagesCiblesDe of 0 means no range, and PagesCiblesA is then ignored.
						// Otherwise pages before PagesCiblesDe are skipped, and the first page
						// after PagesCiblesA ends the reading. For example, with 3 and 5, pages 1
						// and 2 are skipped, pages 3 to 5 are used, and page 6 stops the loop.
						if (travailImpression.PagesCiblesDe == 0
							|| travailImpression.PagesCiblesDe <= page.Numero
							)
						{
							if (travailImpression.PagesCiblesDe != 0
								&& travailImpression.PagesCiblesA < page.Numero
								)
							{
								break;
							}

							//P// Séparation document
							if (!batchLevelVariablesCalculated)
							{
								// Batch variables are computed and validated once, from the first
								// page in range. They keep that value for the whole pass because
								// the break resets below skip them.
								foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
								{
									if (variable.TimeOfAssessment == ProceduresTraitement.TimeOfAssessmentVariable.Batch)
									{
										variable.Calculer(page);
										variable.ValiderCalcul();
									}
								}
								batchLevelVariablesCalculated = true;
							}

							// Page variables are only computed here. They are validated after the
							// break test and after the page is added, so EvaluerConditionsRupture
							// runs while the new values are computed but not yet validated.
							foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
							{
								if (variable.TimeOfAssessment == ProceduresTraitement.TimeOfAssessmentVariable.Page)
								{
									variable.Calculer(page);
								}
							}

							// A break closes the pages collected so far as one document, which is
							// processed only if the general conditions hold. When nothing has been
							// collected yet, as on the first page in range, a break only resets
							// the variables.
							if (ProceduresTraitement.Condition.EvaluerConditionsRupture(conditions))
							{
								if (_document.Count > 0)
								{
									//P// Traitement des conditions - Généralités
									if (
										ProceduresTraitement.Condition.EvaluerConditions(conditions) &&
										processDocument(_document)
										)
									{
										documents++;
									}
									_document.Clear();
								}

								//OJO// Réinitialisation des variables de rupture
								foreach (ProceduresTraitement.Variable variable in variables.Values)
								{
									// Resets every non-batch variable, including the page
									// variables just computed for the current page.
									if (variable.TimeOfAssessment != ProceduresTraitement.TimeOfAssessmentVariable.Batch)
										variable.Reinitialiser();
								}
							}


							// The page is added after any break handling, so it always goes into
							// the document that starts or continues here.
							_document.Add(page);



							//
							// Événement NewPage
							//
							var variablesEvenement = new List<KeyValuePair<string, string>>();	// Pour événement NewPage, va contenir le valeur de toutes les variables du traitement.
							// Validates the page variables and raises NewPage with their validated
							// values, in NumeroOrdre order; null values become empty strings.
							foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
							{
								if (variable.TimeOfAssessment == ProceduresTraitement.TimeOfAssessmentVariable.Page)
								{
									variable.ValiderCalcul();
									variablesEvenement.Add(new KeyValuePair<string, string>(variable.Nom, variable.Valeur == null ? "" : variable.Valeur.ToString()));
								}
							}
							OnNewPage(page.Numero, variablesEvenement);
						}
					}

					// The pages left after the last break form the final document and go through
					// the same condition check.
					if (_document.Count > 0)
					{
						//P// Traitement des conditions - Généralités
						if (
							ProceduresTraitement.Condition.EvaluerConditions(conditions) &&
							processDocument(_document)
							)
						{
							documents++;
						}
					}
				}
				//P// K.O. du document courant
				catch (AbortedProcedureException) { }
				//P// K.O. du lot
				catch (AbortedPrintJobException) { throw; }
				//P// Toute autre erreur
				catch (Exception ex)
				{
					// An AbortedProcedureException ends the pass quietly, keeping the documents
					// counted so far. For any other error, the page variables are reported with
					// their computed values rather than the validated ones. Retry rewinds the
					// print job and restarts the pass, Abort ends the print job, and None keeps
					// the count and goes on to ProcedureEnded.
					var variablesEvenement = new List<KeyValuePair<string, string>>();
					foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
					{
						if (variable.TimeOfAssessment == ProceduresTraitement.TimeOfAssessmentVariable.Page)
						{
							variablesEvenement.Add(new KeyValuePair<string, string>(variable.Nom, variable.ValeurCalculee == null ? "" : variable.ValeurCalculee.ToString()));
						}
					}
					switch (OnProcedureError(ex, variablesEvenement, documents))
					{
						case ErrorResult.Retry:
							retry = true;
							travailImpression.AllerAuDebut();
							break;

						case ErrorResult.Abort:
							throw new AbortedPrintJobException();

						case ErrorResult.None:
						default:
							break;
					}
				}
				// Raised after every pass, including passes that are then retried, so subscribers
				// may see it several times for one call.
				OnProcedureEnded(documents);
			}
			//AGU// Rechargement du document source
			while (retry);

			// A retry here resends every batch in LOGIDOCBatches, including any sent before the
			// failure. Errors at this stage are reported with an empty variable list.
			do
			{
				retry = false;
				try
				{
					processLOGIDOCBatches(travailImpression);
				}
				catch (Exception ex)
				{
					switch (OnProcedureError(ex, new List<KeyValuePair<string, string>>(), documents))
					{
						case ErrorResult.Retry:
							retry = true;
							break;

						case ErrorResult.Abort:
							throw new AbortedPrintJobException();

						case ErrorResult.None:
						default:
							break;
					}
				}
			}
			while (retry);

			// Not reached when AbortedPrintJobException escapes; in that case currentPrintJob
			// keeps the last job.
			currentPrintJob = null;

			return documents > 0;
		}

		/// <summary>
		/// Runs the actions over one document and returns true when it finishes without an
		/// AbortedDocumentException. The list must hold at least one page. The first page supplies
		/// the start page, and the last page supplies the end page and the page used for document
		/// variables. A document-level Retry reruns everything, recomputing document variables and
		/// repeating actions that already succeeded.
		/// </summary>
		private bool processDocument(List<Compagnons.TAI.TravauxImpression.Page> document)
		{
			bool documentProcessed;
			bool retry;
			do
			{
				documentProcessed = false;
				retry = false;

				//P// Nécessaire d'avoir cette variable à ce niveau pour pouvoir retirer le handler avant de relancer une action
				ProceduresTraitement.Action.ExecuteInProgressEventHandler executeInProgressDelegate = null;

				TravailImpression oTravailImpression = document[0].TravailImpression;
				int fromPageNo = document[0].Numero;
				int toPageNo = document[document.Count - 1].Numero;

				var variablesEvenement = new List<KeyValuePair<string, string>>();

				//P// Calculer les variables de périmètre Document
				StoreLastUpdatedFile("");
				// Each document starts with an empty last-file value and a Succès last result.
				// NewDocument receives only page-level values, because document variables are not
				// computed yet.
				defineLastActionResult(true, null);
				storeVariablesForEvents(variablesEvenement, ProceduresTraitement.TimeOfAssessmentVariable.Page);
				try
				{
					currentPageFrom = fromPageNo;
					currentPageTo = toPageNo;
					OnNewDocument(variablesEvenement);
					foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
					{
						if (variable.TimeOfAssessment == ProceduresTraitement.TimeOfAssessmentVariable.Document)
						{
							// Document variables are computed from the last page of the document
							// and validated at once, then appended to the event values.
							variable.Calculer(document[document.Count - 1]);
							variable.ValiderCalcul();
						}
					}
					storeVariablesForEvents(variablesEvenement, ProceduresTraitement.TimeOfAssessmentVariable.Document);
					OnActionsBegin(variablesEvenement);

					// Set by AbortedDocumentException. It stops the remaining actions and keeps
					// the document from being counted, although DocumentProcessed is still raised.
					bool abortDocument = false;
					foreach (ProceduresTraitement.Action action in actions)
					{
						//P// K.O.
						if (isCancellationRequested())
							throw new AbortedPrintJobException();

						// Inactive actions are skipped without touching the last action result. An
						// active action whose conditions fail sets that result to Succès without
						// running.
						if (action.Active)
						{
							if (ProceduresTraitement.Condition.EvaluerConditions(action.Conditions))
							{
								bool retryAction;
								do
								{
									retryAction = false;
									// Il se peut que l'action ne connaîsse pas l'événement suivant (à cause de la construction dynamique ou d'une erreur),
									// alors on déclare un delégate anonyme
									executeInProgressDelegate = delegate (string message)
									{
										OnActionInProgress(action, message);
									};
									action.ExecuteInProgress += executeInProgressDelegate;

									OnActionBegins(action, variablesEvenement);
									try
									{
										// FirstRun is cleared, the last result set to Succès and
										// ActionEnded raised only when Executer returns normally.
										// An AbortedActionException skips all three and moves to
										// the next action without any error event.
										try { action.Executer(document); action.FirstRun = false; defineLastActionResult(true, null); OnActionEnded(action); }
										catch (AbortedActionException) { }
										catch (AbortedDocumentException) { abortDocument = true; }
										catch (AbortedProcedureException) { throw; }
										catch (AbortedPrintJobException) { throw; }
										catch (Exception ex)
										{
											// The error message goes into the last-result
											// variable. The event receives the current validated
											// values of page and document variables.
											defineLastActionResult(false, ex);
											variablesEvenement.Clear();
											storeVariablesForEvents(variablesEvenement, ProceduresTraitement.TimeOfAssessmentVariable.Page);
											storeVariablesForEvents(variablesEvenement, ProceduresTraitement.TimeOfAssessmentVariable.Document);
											switch (OnActionError(action, ex, variablesEvenement))
											{
												case ErrorResult.Retry:
													retryAction = true;
													break;

												case ErrorResult.Abort:
													throw new AbortedPrintJobException();

												case ErrorResult.None: //AGU// Pas de question sur l'erreur
													// With no decision from the host, an action set to
													// Stop rethrows the original exception. It leaves
													// through the finally block and reaches the outer
													// catch as a document error.
													if (action.HandlingError == ProceduresTraitement.HandlingActionError.Stop)
														throw;
													break;

												case ErrorResult.Ignore: //AGU// L'application est déjà prévenue du traitement à effectuer en cas d'erreur pour l'action courante (son paramétrage le stipule)
												default:
													break;
											}
										}
									}
									finally
									{
										action.ExecuteInProgress -= executeInProgressDelegate;
										executeInProgressDelegate = null;
									}
								}
								while (retryAction);
							}
							else
							{
								defineLastActionResult(true, null);
							}

							// Refreshed after each active action, so the next ActionBegins and the
							// final DocumentProcessed see values changed by earlier actions.
							variablesEvenement.Clear();
							storeVariablesForEvents(variablesEvenement, ProceduresTraitement.TimeOfAssessmentVariable.Page);
							storeVariablesForEvents(variablesEvenement, ProceduresTraitement.TimeOfAssessmentVariable.Document);
						}

						if (abortDocument)
							break;
					}

					OnDocumentProcessed(variablesEvenement);
					if (!abortDocument)
						documentProcessed = true;
				}
				catch (AbortedProcedureException) { throw; }
				catch (AbortedPrintJobException) { throw; }
				catch (Exception ex)
				{
					// Retry reruns the whole document from the start, and Abort ends the print
					// job. None returns false for this document, and Executer goes on with the
					// next pages.
					switch (OnDocumentError(ex, variablesEvenement))
					{
						case ErrorResult.Retry:
							retry = true;
							break;

						case ErrorResult.Abort:
							throw new AbortedPrintJobException();

						case ErrorResult.None:
						default:
							break;
					}
				}
				finally
				{
					// Runs on every exit, including rethrown aborts, so the range is 0 to 0 until
					// the next document sets it.
					currentPageFrom = 0;
					currentPageTo = 0;
				}
			}
			while (retry);
			return documentProcessed;
		}

		/// <summary>
		/// Appends, without clearing, the validated values of variables with the given timing, in
		/// NumeroOrdre order; null values become empty strings. Callers clear the list first when
		/// they want a fresh snapshot.
		/// </summary>
		private void storeVariablesForEvents(List<KeyValuePair<string, string>> variables, ProceduresTraitement.TimeOfAssessmentVariable timeOfAssessment)
		{
			foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
			{
				if (variable.TimeOfAssessment == timeOfAssessment)
				{
					variables.Add(new KeyValuePair<string, string>(variable.Nom, variable.Valeur == null ? "" : variable.Valeur.ToString()));
				}
			}
		}

		public string RemplacerVariables(string source)
		{
			return RemplacerVariables(source, false);
		}

		/// <summary>
		/// avecValeurCalculee chooses computed values over validated ones. After substitution,
		/// every remaining "{{" becomes "{". Unknown names and null values give an empty string, so
		/// "Lot {Inconnu}" becomes "Lot ".
		/// </summary>
		public string RemplacerVariables(string source, bool avecValeurCalculee)
		{
			string result;

			if (avecValeurCalculee)
				result = rgxVariables.Replace(source, remplacerVariable1);
			else
				result = rgxVariables.Replace(source, remplacerVariable2);

			return result
				.Replace(@"{{", @"{")
				;
		}

		/// <summary>
		/// Strips all braces, then splits at the first "^": "{Date^dd/MM/yyyy}" gives the name Date
		/// and the format dd/MM/yyyy, while "{Date^}" gives an empty format and plain ToString. The
		/// format is applied through the value's ToString(string) overload, found by reflection, as
		/// declared by DateTime and the numeric types.
		/// </summary>
		private string remplacerVariable1(Match m)
		{
			string variableName = m.ToString().Replace("{", "").Replace("}", "");
			string format = "";

			//Ugly hack. Better to code a tokenizer, but demands more time.
			if (variableName.Contains("^"))
			{
				format = variableName;
				variableName = variableName.Substring(0, variableName.IndexOf("^"));
				if (format.IndexOf("^") + 1 < format.Length)
					format = format.Substring(format.IndexOf("^") + 1);
				else
					format = "";
			}

			if (variables.ContainsKey(variableName))
			{
				if (variables[variableName].ValeurCalculee == null)
					return "";
				else if (format != "")
				{
					return (string)variables[variableName].ValeurCalculee.GetType().GetMethod("ToString", new Type[] { typeof(string) }).Invoke(variables[variableName].ValeurCalculee, new object[] { format });
				}
				else
					return variables[variableName].ValeurCalculee.ToString();
			}

			return "";
		}

		/// <summary>
		/// Same parsing as remplacerVariable1, reading the validated Valeur instead of
		/// ValeurCalculee.
		/// </summary>
		private string remplacerVariable2(Match m)
		{
			string variableName = m.ToString().Replace("{", "").Replace("}", "");
			string format = "";

			//Ugly hack. Better to code a tokenizer, but demands more time.
			if (variableName.Contains("^"))
			{
				format = variableName;
				variableName = variableName.Substring(0, variableName.IndexOf("^"));
				if (format.IndexOf("^") + 1 < format.Length)
					format = format.Substring(format.IndexOf("^") + 1);
				else
					format = "";
			}

			if (variables.ContainsKey(variableName))
			{
				if (variables[variableName].Valeur == null)
					return "";
				else if (format != "")
				{
					return (string)variables[variableName].Valeur.GetType().GetMethod("ToString", new Type[] { typeof(string) }).Invoke(variables[variableName].Valeur, new object[] { format });
				}
				else
					return variables[variableName].Valeur.ToString();
			}

			return "";
		}

		/// <summary>
		/// Called from the constructor, and again from ChargerDefinition after the list is cleared.
		/// Names come from each class's defaults, except for the batch id and the two constants. A
		/// name already in the list makes SortedList.Add throw ArgumentException.
		/// </summary>
		private void initialiserVariablesSystemes()
		{
			ProceduresTraitement.Variable variable;

			// This VariableGUID gets the VariableBatchId name and Batch timing, so it is computed
			// once per pass; the one added further down keeps its class defaults.
			ProceduresTraitement.VariableGUID variableGUIDRun = new ProceduresTraitement.VariableGUID();
			variableGUIDRun.ProcedureTraitement = this;
			variableGUIDRun.TimeOfAssessment = ProceduresTraitement.TimeOfAssessmentVariable.Batch;
			variableGUIDRun.Nom = VariableBatchId;
			variables.Add(variableGUIDRun.Nom, variableGUIDRun);

			variable = new ProceduresTraitement.VariableNumeroImpression();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariableNomImpression();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariableUtilisateurImpression();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariablePrintingUserEmail();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariableDateHeureImpression();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariableSignatureImpression();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariableGUID();
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);


			// The Systeme nature keeps these two constants out of saved definitions. Order 0 puts
			// them before the variables numbered by CreerVariable.
			variable = new ProceduresTraitement.VariableConstante();
			variable.Nom = lastUpdatedFileVariableName;
			variable.Nature = ProceduresTraitement.NatureVariable.Systeme;
			variable.Type = ProceduresTraitement.TypeVariable.Texte;
			variable.NumeroOrdre = 0;
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);

			variable = new ProceduresTraitement.VariableConstante();
			variable.Nom = lastActionResult;
			variable.Nature = ProceduresTraitement.NatureVariable.Systeme;
			variable.Type = ProceduresTraitement.TypeVariable.Texte;
			variable.NumeroOrdre = 0;
			variable.ProcedureTraitement = this;
			variables.Add(variable.Nom, variable);
		}

		/// <summary>
		/// Public so code outside this class can record the file it just wrote. It does nothing
		/// when the variable is absent. Executer and processDocument reset the value to an empty
		/// string at each pass and each document.
		/// </summary>
		public void StoreLastUpdatedFile(string fileName)
		{
			if (Variables.ContainsKey(lastUpdatedFileVariableName))
				((ProceduresTraitement.VariableConstante)Variables[lastUpdatedFileVariableName]).Constante = fileName;
		}

		/// <summary>
		/// ex is read only when result is false and must then be non-null; a failure sets the text
		/// to "Erreur : " followed by the exception message.
		/// </summary>
		private void defineLastActionResult(bool result, Exception ex)
		{
			if (Variables.ContainsKey(lastActionResult))
				((ProceduresTraitement.VariableConstante)Variables[lastActionResult]).Constante = result ? "Succès" : "Erreur : " + ex.Message;
		}

		/// <summary>
		/// Writes into the procedures folder under the procedure name plus the engine's extension,
		/// so nom must already be set, for instance by ChargerDefinition or the Nom property.
		/// </summary>
		public void SauverDefinition()
		{
			SauverDefinition(Moteur.DossierProcedures + @"\" + nom + Moteur.ExtensionFichierProcedureTraitement);
		}

		/// <summary>
		/// The file and stream overloads build a fresh DataSet, fill it through
		/// SauverDefinition(DataSet), and dispose it even when writing fails.
		/// </summary>
		public void SauverDefinition(string nomFichier)
		{
			DataSet definition = null;
			try
			{
				definition = new DataSet();
				SauverDefinition(definition);
				definition.WriteXml(nomFichier);
			}
			finally
			{
				if (definition != null)
					definition.Dispose();
			}
		}

		public void SauverDefinition(Stream stream)
		{
			DataSet definition = null;
			try
			{
				definition = new DataSet();
				SauverDefinition(definition);
				definition.WriteXml(stream);
			}
			finally
			{
				if (definition != null)
					definition.Dispose();
			}
		}


		/// <summary>
		/// Loads the embedded schema first, which supplies the procedure, variable and action
		/// tables named after each nature. The procedure row always gets id 1, and the name itself
		/// is not stored; it comes from the file name on load. The password is written through
		/// Cryptage.Proteger and the conditions as serialised text.
		/// </summary>
		public void SauverDefinition(DataSet definition)
		{
			//P// Nécessaire pour que les DateTimes soient chargés correctement en TZ UTC (sinon, bug d'arrondi de 24H)
			definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + @".ProceduresTraitement.ProcedureTraitement.xsd"));

			DataRow rowProcedure = definition.Tables[tableProcedure].NewRow();
			rowProcedure[colonneId] = 1;
			rowProcedure[colonneDescription] = description;
			rowProcedure[colonneNomTravailImpressionModele] = nomTravailImpressionModele;
			rowProcedure[colonneIndiceGlyphEspace] = indiceGlyphEspace;
			rowProcedure[colonneActive] = active;
			rowProcedure[colonneAlerter] = alerter;
			rowProcedure[colonneDestinatairesAlertes] = destinatairesAlertes;
			rowProcedure[colonneNotifierDocumentsTraites] = notifierDocumentsTraites;
			rowProcedure[colonneDestinatairesNotificationsDocumentsTraites] = destinatairesNotificationsDocumentsTraites;
			rowProcedure[colonnePassword] = Cryptage.Proteger(password);
			rowProcedure[colonneConditions] = ProceduresTraitement.Condition.SerialiserConditions(conditions);
			definition.Tables[tableProcedure].Rows.Add(rowProcedure);

			//P// Variables
			short numeroVariable = 1;
			// Only non-system variables are saved, numbered from 1 in NumeroOrdre order; each
			// variable fills its own row.
			foreach (ProceduresTraitement.Variable variable in VariablesOrdonnees)
			{
				if (variable.Nature != ProceduresTraitement.NatureVariable.Systeme)
				{
					DataRow rowVariable = definition.Tables[tableVariable + variable.Nature.ToString()].NewRow();
					rowVariable[colonneIdProcedure] = rowProcedure[colonneId];
					rowVariable[colonneIdVariable] = numeroVariable++;
					variable.SauverDefinition(rowVariable);
					definition.Tables[tableVariable + variable.Nature.ToString()].Rows.Add(rowVariable);
				}
			}

			//P// Actions
			short numeroAction = 1;
			// Actions are numbered from 1 in list order. ChargerDefinition sorts on these ids,
			// which keeps the execution order across a save and a load.
			foreach (ProceduresTraitement.Action action in actions)
			{
				DataRow rowAction = definition.Tables[tableAction + action.Nature.ToString()].NewRow();
				rowAction[colonneIdProcedure] = rowProcedure[colonneId];
				rowAction[colonneIdAction] = numeroAction++;
				action.SauverDefinition(rowAction);
				definition.Tables[tableAction + action.Nature.ToString()].Rows.Add(rowAction);
			}

			// Marks all added rows as unchanged before the caller writes the XML.
			definition.AcceptChanges();
		}

		/// <summary>
		/// Takes the procedure name from the file name: the part after the last backslash or
		/// directory separator, minus its last extension. For example, "C:\Procs\Facture.v2.xml"
		/// gives "Facture.v2". The schema is read before the data.
		/// </summary>
		public void ChargerDefinition(string nomFichier)
		{
			DataSet definition = null;
			try
			{
				definition = new DataSet();
				//P// Nécessaire pour que les DateTimes soient chargés correctement en TZ UTC (sinon, bug d'arrondi de 24H)
				definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + @".ProceduresTraitement.ProcedureTraitement.xsd"));
				definition.ReadXml(nomFichier);
				nom = nomFichier.Substring(nomFichier.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1);
				if (nom.Contains("."))
					nom = nom.Remove(nom.LastIndexOf("."));
				ChargerDefinition(definition);
			}
			finally
			{
				if (definition != null)
					definition.Dispose();
			}
		}

		/// <summary>
		/// Same as the file overload, with the name supplied by the caller instead of derived from
		/// a path.
		/// </summary>
		public void ChargerDefinition(Stream stream, string nom)
		{
			DataSet definition = null;
			try
			{
				definition = new DataSet();
				//P// Nécessaire pour que les DateTimes soient chargés correctement en TZ UTC (sinon, bug d'arrondi de 24H)
				definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + @".ProceduresTraitement.ProcedureTraitement.xsd"));
				definition.ReadXml(stream);
				this.nom = nom;
				ChargerDefinition(definition);
			}
			finally
			{
				if (definition != null)
					definition.Dispose();
			}
		}

		/// <summary>
		/// Reads only the first procedure row. Optional columns holding DBNull leave the current
		/// field values in place, but active has no such check and must be present. Conditions,
		/// variables and actions are rebuilt from scratch, with the system variables added first.
		/// </summary>
		public void ChargerDefinition(DataSet definition)
		{
			DataRow rowProcedure = definition.Tables[tableProcedure].Rows[0];
			description = rowProcedure[colonneDescription] + "";
			nomTravailImpressionModele = rowProcedure[colonneNomTravailImpressionModele] + "";
			if (rowProcedure[colonneIndiceGlyphEspace] != DBNull.Value)
				indiceGlyphEspace = (int)rowProcedure[colonneIndiceGlyphEspace];
			active = (bool)rowProcedure[colonneActive];
			if (rowProcedure[colonneAlerter] != DBNull.Value)
				alerter = (bool)rowProcedure[colonneAlerter];
			destinatairesAlertes = rowProcedure[colonneDestinatairesAlertes] + "";
			if (rowProcedure[colonneNotifierDocumentsTraites] != DBNull.Value)
				notifierDocumentsTraites = (bool)rowProcedure[colonneNotifierDocumentsTraites];
			destinatairesNotificationsDocumentsTraites = rowProcedure[colonneDestinatairesNotificationsDocumentsTraites] + "";
			password = Cryptage.Deproteger(rowProcedure[colonnePassword] + "");

			// Cleared before the variables are read, because loading a variable with the legacy
			// Critere flag adds a condition to this list.
			conditions.Clear();

			variables.Clear();
			initialiserVariablesSystemes();
			//P// Variables
			foreach (DataTable table in definition.Tables)
			{
				if (table.TableName.StartsWith(tableVariable))
				{
					// Rows are filtered by the procedure id. CreerVariable throws when a saved
					// name matches a system variable or an earlier row.
					foreach (DataRow rowVariable in definition.Tables[table.TableName].Select("idProcedure = " + rowProcedure[colonneId].ToString()))
					{
						ProceduresTraitement.Variable variable = CreerVariable(
							(ProceduresTraitement.NatureVariable)Enum.Parse(typeof(ProceduresTraitement.NatureVariable), (string)rowVariable[colonneNature])
							, (string)rowVariable[colonneNom]
							);
						variable.ChargerDefinition(rowVariable);
						// A variable saved with the Critere flag becomes a Change condition on
						// that variable with an empty right operand. The flag is then cleared, so
						// a later save no longer writes it.
						if (variable.Critere)
						{
							var conditionCritereDepreciee = new ProceduresTraitement.Condition(this);
							conditionCritereDepreciee.OperandeGauche = variable.Nom;
							conditionCritereDepreciee.Operateur = ProceduresTraitement.OperateurConditionnel.Change;
							conditionCritereDepreciee.OperandeDroite = new object[] { "" };
							conditions.Add(conditionCritereDepreciee);

							variable.Critere = false;
						}
					}
					variables.TrimExcess();
				}
			}

			//P// Actions
			actions.Clear();
			foreach (DataTable table in definition.Tables)
			{
				if (table.TableName.StartsWith(tableAction))
				{
					foreach (DataRow rowAction in definition.Tables[table.TableName].Select("idProcedure = " + rowProcedure[colonneId].ToString()))
					{
						ProceduresTraitement.Action action = CreerAction(
							(ProceduresTraitement.NatureAction)Enum.Parse(typeof(ProceduresTraitement.NatureAction), (string)rowAction[colonneNature])
							);
						action.ChargerDefinition(rowAction);
						// The id is cast to short, matching the numbering written by
						// SauverDefinition, and drives the sort below.
						action.IdAction = (short)rowAction[colonneIdAction];
					}
				}
			}
			if (actions.Count > 0)
			{
				actions.TrimExcess();
				// Restores the saved order, since actions are read table by table per nature
				// rather than in execution order.
				actions.Sort((x, y) => (x.IdAction - y.IdAction));
			}

			//P// Critère imp
			List<string> criteresDesTasOrdures = new List<string>();
			// Legacy print job name criteria become a single Contient condition on "Nom de
			// l'impression" listing every saved value. It is added only when at least one row
			// exists, and before the stored conditions are deserialised into the same list.
			foreach (DataRow rowCritereNomTravailImpression in definition.Tables[tableCritereNomTravailImpression].Select("idProcedure = " + rowProcedure[colonneId].ToString()))
			{
				criteresDesTasOrdures.Add(rowCritereNomTravailImpression[colonneValeur] + "");
			}
			if (criteresDesTasOrdures.Count > 0)
			{
				var conditionCritereDepreciee = new ProceduresTraitement.Condition(this);
				conditionCritereDepreciee.OperandeGauche = "Nom de l'impression";
				conditionCritereDepreciee.Operateur = ProceduresTraitement.OperateurConditionnel.Contient;
				conditionCritereDepreciee.OperandeDroite = criteresDesTasOrdures.ToArray();
				conditions.Add(conditionCritereDepreciee);
			}

			//P// Conditions
			ProceduresTraitement.Condition.DeserialiserConditions(rowProcedure[colonneConditions] + "", this, conditions);
		}

		/// <summary>
		/// Runs the LOGIDOC program once per batch, in list order, waiting for each run to exit
		/// before starting the next. A start failure propagates to Executer, which reports it as a
		/// procedure error. The exit code only selects the message sent through
		/// ProcedureInProgress; an unlisted code gives an empty text and throws nothing.
		/// </summary>
		private void processLOGIDOCBatches(TravailImpression printJob)
		{
			foreach (ProceduresTraitement.ActionLOGIDOC.LotDocuments batch in LOGIDOCBatches)
			{
				OnProcedureInProgress("Début de l'opération de communication LOGIDOC : <" + batch.ProgrammeLOGIDOC + " " + batch.Mode + "\"" + batch.DossierTravail + " -" + batch.EspacePublication + "\">.");

				// The arguments are the mode, the quoted work folder, and the publication space
				// after a dash, and the program's own folder is the working directory.
				// UseShellExecute must be false for CreateNoWindow to take effect.
				ProcessStartInfo startInfo = new ProcessStartInfo(batch.ProgrammeLOGIDOC, batch.Mode + " \"" + batch.DossierTravail + "\" -" + batch.EspacePublication);
				startInfo.WorkingDirectory = new FileInfo(batch.ProgrammeLOGIDOC).DirectoryName;
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				startInfo.UseShellExecute = false;

				Process process = new Process() { StartInfo = startInfo };
				process.Start();
				process.WaitForExit();

				string logidocResult = "";
				switch (process.ExitCode)
				{
					case 0: logidocResult = "Transfert Ok"; break;
					case 255: logidocResult = "Erreur inconnue"; break;
					case 1: logidocResult = "Erreur d'initialisation"; break;
					case 2: logidocResult = "Utilisation incorrecte"; break;
					case 3: logidocResult = "Dossier introuvable"; break;
					case 4: logidocResult = "Dossier invalide"; break;
					case 5: logidocResult = "Erreur durant le traitement"; break;
					case 6: logidocResult = "Erreur durant la création de l'archive"; break;
					case 7: logidocResult = "Erreur durant le cryptage de l'archive"; break;
					case 8: logidocResult = "Erreur durant le transfert"; break;
				}

				// Deletes the work folder, then each parent in turn while it is empty. It stops at
				// the first folder holding files or subfolders, or at the root. A missing folder
				// is skipped and its parent checked. Any error ends the cleanup silently.
				try
				{
					//P// Suppression des dossiers de travail vides, en remontant l'arborescence
					var logidocWorkDirectory = batch.DossierTravail;
					while (logidocWorkDirectory != "")
					{
						var directoryInfo = new DirectoryInfo(logidocWorkDirectory);
						if (directoryInfo.Exists)
						{
							if (directoryInfo.GetFiles().Length > 0 || directoryInfo.GetDirectories().Length > 0)
								break;
							else
								System.IO.Directory.Delete(logidocWorkDirectory);
						}
						if (directoryInfo.Parent == null)
							break;

						logidocWorkDirectory = directoryInfo.Parent.FullName;
					}
				}
				catch { }

				OnProcedureInProgress("Fin de l'opération de communication LOGIDOC avec le résultat : " + logidocResult + ".");
			}
		}
		#endregion

		#region délégués
		/// <summary>
		/// Signatures of the events above. The ErrorOccurred variants return an ErrorResult that
		/// the raising method acts on, and the CancellationQuestioned handler returns true to
		/// cancel.
		/// </summary>
		public delegate void ActionBeginsEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Compagnons.TAI.ProceduresTraitement.Action action, List<KeyValuePair<string, string>> variables);
		public delegate void ActionEndedEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Compagnons.TAI.ProceduresTraitement.Action action);
		public delegate void ActionErrorEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Compagnons.TAI.ProceduresTraitement.Action action, Exception exception, List<KeyValuePair<string, string>> variables);
		public delegate ErrorResult ActionErrorOccurredEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Compagnons.TAI.ProceduresTraitement.Action action, Exception exception, List<KeyValuePair<string, string>> variables);
		public delegate void ActionInProgressEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Compagnons.TAI.ProceduresTraitement.Action action, string message);
		public delegate void ActionsBeginEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, List<KeyValuePair<string, string>> variables);
		public delegate bool CancellationQuestionedEventHandler();
		public delegate void DocumentErrorEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Exception exception, List<KeyValuePair<string, string>> variables);
		public delegate ErrorResult DocumentErrorOccurredEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Exception exception, List<KeyValuePair<string, string>> variables);
		public delegate void DocumentProcessedEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, List<KeyValuePair<string, string>> variables);
		public delegate InteractionRequestResult InteractionRequestedEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Compagnons.TAI.ProceduresTraitement.Action action, Dictionary<string, object> parameters);
		public delegate void NewDocumentEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, List<KeyValuePair<string, string>> variables);
		public delegate void NewPageEventHandler(ProcedureTraitement procedure, TravailImpression PrintJob, int page, List<KeyValuePair<string, string>> variables);
		public delegate void ProcedureBeginsEventHandler(ProcedureTraitement procedure, TravailImpression printJob);
		public delegate void ProcedureEndedEventHandler(ProcedureTraitement procedure, TravailImpression printJob, int documents);
		public delegate void ProcedureErrorEventHandler(ProcedureTraitement procedure, TravailImpression printJob, Exception exception, List<KeyValuePair<string, string>> variables, int documents);
		public delegate ErrorResult ProcedureErrorOccurredEventHandler(ProcedureTraitement procedure, TravailImpression printJob, Exception exception, List<KeyValuePair<string, string>> variables, int documents);
		public delegate void ProcedureInProgressEventHandler(ProcedureTraitement procedure, TravailImpression printJob, string message);

		/// <summary>
		/// Ignore and None differ only in processDocument's action handler, where None rethrows for
		/// an action set to Stop. Elsewhere, anything other than Retry or Abort means carry on.
		/// </summary>
		public enum ErrorResult
		{
			None = 0,
			Retry = 1,
			Ignore = 2,
			Abort = 4,
		}

		/// <summary>
		/// Returned by OnInteractionRequested, which gives Ok when no host subscribes; this class
		/// passes the value back without acting on it.
		/// </summary>
		public enum InteractionRequestResult
		{
			Ok = 0,
			CancelAction = 1,
			CancelDocument = 2,
			CancelProcedure = 3,
			CancelPrintJob = 4,
			NoReply = 5,
		}
		#endregion
	}
}
