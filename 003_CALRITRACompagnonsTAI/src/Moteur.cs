/*
 * Holds the program's settings and loaded definitions in static fields and runs print jobs through
 * them. The lower-case instance properties forward to those static fields, so XmlSerializer can
 * write the settings to the configuration file and read them back. Initialiser loads that file
 * first, then the procedure, SMTP, data-source and FTP definitions from the procedures folder,
 * then the user list and the licensed user count. TraiterTravailImpression runs each selected
 * active procedure on a job while handling its error and end events. It then deletes the job or
 * parks it, and sends HTML mail alerts through the loaded SMTP servers.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Mail;
using System.ComponentModel;
using System.Linq;
using Xceed.Ftp;
using System.Security.Principal;

using Nito.AsyncEx;

using CALRITRA.Utilities;

namespace CALRITRA.Compagnons.TAI
{
	/// <summary>
	/// Serialized with the root element "Configuration"; only the public instance properties are
	/// written, because XmlSerializer ignores static members.
	/// </summary>
	[XmlRoot(ElementName="Configuration")]
	public class Moteur
	{
		/// <summary>
		/// Shared by every call: cleared at the start of each job and set by
		/// procedure_ProcedureError to stop the remaining procedures of that job.
		/// </summary>
		static bool					abortTreatment;
		
		/// <summary>
		/// The serializer needs a parameterless constructor; an instance holds no state of its own,
		/// since every property reads or writes a static field.
		/// </summary>
		public Moteur()
		{}
		
		#region Propriétés communes (sauvées en configuration locale)

		public static bool	UserInteractive
		{
			get
			{
				// False whenever the command line contains "CompagnonTAI-CS", even when the
				// process runs in an interactive session.
				return (!Environment.CommandLine.Contains("CompagnonTAI-CS") && Environment.UserInteractive);
			}
		}

		// Propriétés "techniques"
		
		//--> données sauvées en configuration

		public static string		Dossier = @"C:\Compagnon TAI";
		
		//--> données calculées
		
		private static string 		dossierReception = "";
		public static string 		DossierReception
		{
			get
			{
				// The cached path is rebuilt whenever Dossier has changed since the last read, so
				// a new base folder from the configuration takes effect on the next access.
				if (dossierReception != Moteur.Dossier + @"\Réception")
				{
					try
					{
						dossierReception = Moteur.Dossier + @"\Réception";
						
						// Reading the property again here finds the cache already set, so it
						// returns at once instead of recursing.
						if (!Directory.Exists(Moteur.DossierReception))
						{
							Directory.CreateDirectory(Moteur.DossierReception);
						}
					}
					catch {}
				}
				return dossierReception;
			}
		}
		
		private static string 		dossierProcedures = "";
		public static string 		DossierProcedures
		{
			get
			{
				// Same lazy scheme as DossierReception: recompute on a change of Dossier, create
				// the folder, swallow errors.
				if (dossierProcedures != Moteur.Dossier + @"\Procédures")
				{
					try
					{
						dossierProcedures = Moteur.Dossier + @"\Procédures";
						
						if (!Directory.Exists(Moteur.DossierProcedures))
						{
							Directory.CreateDirectory(Moteur.DossierProcedures);
						}
					}
					catch {}
				}
				return dossierProcedures;
			}
		}
		
		private static string 		dossierTemporaire = "";
		public static string 		DossierTemporaire
		{
			get
			{
				// Same lazy scheme; jobs that no procedure handled are moved into this folder.
				if (dossierTemporaire != Moteur.Dossier + @"\Temporaire")
				{
					try
					{
						dossierTemporaire = Moteur.Dossier + @"\Temporaire";
						
						if (!Directory.Exists(Moteur.DossierTemporaire))
						{
							Directory.CreateDirectory(Moteur.DossierTemporaire);
						}
					}
					catch {}
				}
				return dossierTemporaire;
			}
		}

		private static string 		dossierModeles = "";
		public static string 		DossierModeles
		{
			get
			{
				if (dossierModeles != Moteur.Dossier + @"\Modèles")
				{
					try
					{
						dossierModeles = Moteur.Dossier + @"\Modèles";
						
						if (!Directory.Exists(Moteur.DossierModeles))
						{
							Directory.CreateDirectory(Moteur.DossierModeles);
						}
					}
					catch {}
				}
				return dossierModeles;
			}
		}
		
		private static string 		dossierErreurs = "";
		public static string 		DossierErreurs
		{
			get
			{
				// Same lazy scheme; it only builds the path and creates the folder.
				if (dossierErreurs != Moteur.Dossier + @"\Erreurs")
				{
					try
					{
						dossierErreurs = Moteur.Dossier + @"\Erreurs";
						
						if (!Directory.Exists(Moteur.DossierErreurs))
						{
							Directory.CreateDirectory(Moteur.DossierErreurs);
						}
					}
					catch {}
				}
				return dossierErreurs;
			}
		}

		// Propriétés "comptables"
			
		//--> données sauvées en configuration
		
		public string dossier
		{
			// Setting this while loading the configuration changes the base of every derived
			// folder above.
			get { return Moteur.Dossier; }
			set { Moteur.Dossier = value; }
		}
		
		public static string 		NomMachineServeur = ".";
		
		/// <summary>
		/// XmlSerializer omits this element when the value equals ".", and a missing element leaves
		/// the static default in place on load.
		/// </summary>
		[DefaultValue(".")]
		public string nomMachineServeur
		{
			get { return Moteur.NomMachineServeur; }
			set { Moteur.NomMachineServeur = value; }
		}

		public static int 			PortServiceReception = 29000;

		public int portServiceReception
		{
			get { return Moteur.PortServiceReception; }
			set { Moteur.PortServiceReception = value; }
		}

		public static int 			ConnexionsServiceReception = 100;

		public int connexionsServiceReception
		{
			get { return Moteur.ConnexionsServiceReception; }
			set { Moteur.ConnexionsServiceReception = value; }
		}

		public static short 		TailleDossierTemporaire = 10;

		public short tailleDossierTemporaire
		{
			get { return Moteur.TailleDossierTemporaire; }
			set { Moteur.TailleDossierTemporaire = value; }
		}

		// Alertes
		
		public static string		NomServeurSMTPAlertes = "";

		public string nomServeurSMTPAlertes
		{
			get { return Moteur.NomServeurSMTPAlertes; }
			set { Moteur.NomServeurSMTPAlertes = value; }
		}
		
		public static string		ExpediteurAlertes = "";
		
		public string expediteurAlertes
		{
			get { return Moteur.ExpediteurAlertes; }
			set { Moteur.ExpediteurAlertes = value; }
		}
		
		public static string		DestinatairesAlertes = "";
		
		public string destinatairesAlertes
		{
			get { return Moteur.DestinatairesAlertes; }
			set { Moteur.DestinatairesAlertes = value; }
		}
						
		public static string		DestinatairesAlertesDocumentsNonTraites = "";
		
		public string destinatairesAlertesDocumentsNonTraites
		{
			get { return Moteur.DestinatairesAlertesDocumentsNonTraites; }
			set { Moteur.DestinatairesAlertesDocumentsNonTraites = value; }
		}

		// Proxy
		
		public static string		ProxyUtilisateur = "";
		
		public string proxyUtilisateur
		{
			get { return Moteur.ProxyUtilisateur; }
			set { Moteur.ProxyUtilisateur = value; }
		}

		public static string		ProxyDomaine = "";
		
		public string proxyDomaine
		{
			get { return Moteur.ProxyDomaine; }
			set { Moteur.ProxyDomaine = value; }
		}

		public static string		ProxyMotPasse = "";
		
		public string proxyMotPasse
		{
			// The file receives the protected form produced by Cryptage.Proteger, while the static
			// field keeps the clear value; loading reverses this through Deproteger.
			get { return Cryptage.Proteger(Moteur.ProxyMotPasse); }
			set { Moteur.ProxyMotPasse = Cryptage.Deproteger(value); }
		}
		
		// Security context

		public static DateTime InitializedAt = new DateTime(1900, 1, 1);
		
		public static string		SecurityContextAccount = "";
		
		public string securityContextUser
		{
			get { return Moteur.SecurityContextAccount; }
			set { Moteur.SecurityContextAccount = value; }
		}

		public static string		SecurityContextPassword = "";
		
		public string securityContextPassword
		{
			get { return Moteur.SecurityContextPassword; }
			set { Moteur.SecurityContextPassword = value; }
		}
		
		// Printing
		
		public static ActualPrintingMode ActualPrinting = ActualPrintingMode.Never;

		public ActualPrintingMode actualPrinting
		{
			get { return Moteur.ActualPrinting; }
			set { Moteur.ActualPrinting = value; }
		}

		public static UnprocessedPrintingInformationStrategy UnprocessedPrintingInformationStrategy = UnprocessedPrintingInformationStrategy.None;
		
		public UnprocessedPrintingInformationStrategy unprocessedPrintingInformationStrategy
		{
			get { return Moteur.UnprocessedPrintingInformationStrategy; }
			set { Moteur.UnprocessedPrintingInformationStrategy = value; }
		}

		public static string UnprocessedPrintingInformationMessage = "";
		
		public string unprocessedPrintingInformationMessage
		{
			get { return Moteur.UnprocessedPrintingInformationMessage; }
			set { Moteur.UnprocessedPrintingInformationMessage = value; }
		}
		
		#endregion

		#region Propriétés de configuration

		public static string 		NomFichierConfiguration
		{
			get
			{
				// Quotes are stripped and everything from the last backslash on is replaced.
				// Example: "\"C:\Prog\TAI.exe\"" gives C:\Prog\TAI.exe and then
				// C:\Prog\CompagnonTAI.conf. A command line with no backslash makes Remove(-1)
				// throw ArgumentOutOfRangeException.
				string nomFichier = Environment.CommandLine.Replace("\"", "");

				return nomFichier.Remove(nomFichier.LastIndexOf('\\'))+@"\CompagnonTAI.conf";
			}
		}
		
		public static void SauverConfiguration()
		{
			SauverConfiguration(NomFichierConfiguration);
		}
		
		public static void SauverConfiguration(string nomFichier)
		{
			TextWriter 	writer 	= null;
			
			try
			{
				// A fresh instance is serialized, so its getters read the current static values
				// and the file mirrors them.
				XmlSerializer	serializer 	= new XmlSerializer(typeof (Moteur));
	    	
				// StreamWriter overwrites an existing file.
				writer = new StreamWriter(nomFichier);

				serializer.Serialize(writer, new Moteur());
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
		
					writer.Dispose();
				}
			}
		}
		
		public static void ChargerConfiguration()
		{
			ChargerConfiguration(NomFichierConfiguration);
		}
		
		public static void ChargerConfiguration(string nomFichier)
		{
			FileStream 	fichier  	= null;
			
			try
			{
				FileInfo infoFichier = new FileInfo(nomFichier);
				
				// With no file, nothing is changed and the static defaults stay in force.
				if (infoFichier.Exists)
				{
					XmlSerializer	serializer 		= new XmlSerializer(typeof (Moteur));
					Moteur			configuration	= new Moteur();
		
					fichier = infoFichier.OpenRead();
		
					// The returned object is not kept: deserialization calls the property setters,
					// and those store each value into the static fields.
					serializer.Deserialize(fichier);
				}
			}
			finally
			{
				if (fichier != null)
				{
					fichier.Close();
		
					fichier.Dispose();
				}
			}
		}
		
		public static void Initialiser()
		{
			Initialiser(NomFichierConfiguration);
		}
		
		public static void Initialiser(string nomFichier)
		{
			// The configuration must come first, because it sets Dossier, and the folder of every
			// definition loaded next derives from Dossier.
			ChargerConfiguration(nomFichier);

			ChargerProceduresTraitement();

			ChargerServeursSMTP();
			
			ChargerSourcesDonnees();
			
			ChargerServeursFTP();

			LoadAuthorizedUsers();
			
			// Only reached when every load succeeded; an exception in any step leaves the previous
			// timestamp.
			InitializedAt = DateTime.Now;
		}

	#endregion
	
	#region Propriétés communes (non sauvées en configuration locale)

		public static string 		ExtensionFichierProcedureTraitement
		{
			get { return ".ptai"; }
		}
		
		/// <summary>
		/// Keyed by procedure name with the default string comparer, so jobs run procedures in name
		/// order; null until ChargerProceduresTraitement runs.
		/// </summary>
		public static SortedList<string, ProcedureTraitement>	ProceduresTraitement = null;
		
		public static void ChargerProceduresTraitement()
		{
			// Charger les définitions des procédures de traitement
			
			string[] nomFichiersProceduresTraitement = Directory.GetFiles(DossierProcedures, "*"+ExtensionFichierProcedureTraitement, SearchOption.TopDirectoryOnly);
		
			// Reloading clears the existing list, so the collection object stays the same for
			// anyone holding a reference.
			if (ProceduresTraitement == null)
			{
				ProceduresTraitement = new SortedList<string, ProcedureTraitement>(nomFichiersProceduresTraitement.Length);
			}
			else
			{
				ProceduresTraitement.Clear();
			}

			bool evaluationMode = false;	// true : le document peut bien être considéré comme traité même si une procédure a levé une exception
											// false : le document sera déplacé vers le dossier des erreurs si une procédure lève une exception
			
			foreach (string nomFichierProcedureTraitement in nomFichiersProceduresTraitement)
			{
				ProcedureTraitement procedureTraitement = new ProcedureTraitement();
				
				procedureTraitement.ChargerDefinition(nomFichierProcedureTraitement);
				
				procedureTraitement.ModeEvaluation = evaluationMode;
			
				// A second file with an existing name makes Add throw ArgumentException, leaving
				// the list filled only with the files read before it.
				ProceduresTraitement.Add(procedureTraitement.Nom, procedureTraitement);
			}

			ProceduresTraitement.TrimExcess();
		}
		
		public static void TraiterTravailImpression(string dossier, string numero)
		{
			TravailImpression travail = null;
			ProcedureTraitement procedure = null;
			
			try
			{
				try
				{
					// An IOException while opening the job abandons it silently, without any alert
					// or error file.
					travail = new TravailImpression(dossier, numero);           
				}
				catch(IOException)
				{
						if(travail != null)
							travail.Dispose();

						return;
				}

				// Licence rule: a limit of 0 rejects every job. Otherwise an unknown user is
				// rejected once the registered count reaches the limit. Example: limit 5 with 5
				// users registered lets known users through and rejects a sixth.
				if (MaximumAuthorizedUsers == 0 || (!AuthorizedUsers.Exists(travail.Utilisateur.ToUpper()) && AuthorizedUsers.Values.Count >= Moteur.MaximumAuthorizedUsers))
				{
					throw new Exception("Utilisateur non autorisé à utiliser les services de TAI.");
				}

				// A user who passed the check and is not yet listed is registered and the list is
				// written at once, so it counts toward the limit from now on.
				if (!AuthorizedUsers.Exists(travail.Utilisateur))
				{
					AuthorizedUsers.Add(new User { Name = travail.Utilisateur, WindowsAccount = travail.Utilisateur });
					SaveAuthroizedUsers();
				}

				bool succes = false;

				abortTreatment = false;
				
				// Index access over Values follows the sorted name order.
				for (int n=0;n<ProceduresTraitement.Values.Count;n++)
				{
					procedure = ProceduresTraitement.Values[n];

					if (procedure.Active)
					{
						// An empty target list means every active procedure applies to the job.
						if (travail.ProceduresCibles.Count == 0 || travail.ProceduresCibles.Contains(procedure.Nom))
						{
							// The handlers are attached only for the duration of this procedure's
							// run, so each procedure reports to the engine only while it processes
							// this job.
							procedure.ProcedureError 	+= new ProcedureTraitement.ProcedureErrorEventHandler (procedure_ProcedureError);
							procedure.DocumentError 	+= new ProcedureTraitement.DocumentErrorEventHandler(procedure_DocumentError);
							procedure.ActionError 		+= new ProcedureTraitement.ActionErrorEventHandler   (procedure_ActionError  );
							procedure.ProcedureEnded 	+= new ProcedureTraitement.ProcedureEndedEventHandler(procedure_ProcedureEnded);
							
							// One procedure reporting success is enough for the job to count as
							// processed, even if others fail.
							if (procedure.Executer(travail))
							{
								succes = true;
							}

							if (abortTreatment)
							{
								break;
							}
							
							procedure.ProcedureEnded 	-= new ProcedureTraitement.ProcedureEndedEventHandler(procedure_ProcedureEnded);
							procedure.ActionError 		-= new ProcedureTraitement.ActionErrorEventHandler   (procedure_ActionError  );
							procedure.ProcedureError 	-= new ProcedureTraitement.ProcedureErrorEventHandler (procedure_ProcedureError);
							procedure.DocumentError 	-= new ProcedureTraitement.DocumentErrorEventHandler(procedure_DocumentError);
						}
					}

					procedure = null;

					// The job is rewound after every entry, including inactive or skipped ones, so
					// the next procedure reads it from the start.
					travail.AllerAuDebut();
				}

				if (succes)
				{
					travail.Supprimer();
				}
				else
				{
					// An unprocessed job is kept in the temporary folder rather than deleted, and
					// a mail is sent only when both an SMTP server name and recipients are set.
					travail.Deplacer(Moteur.DossierTemporaire);

					// Prévenir que le document est resté non traité

					if (Moteur.NomServeurSMTPAlertes != "" && Moteur.DestinatairesAlertesDocumentsNonTraites != "")
					{
						String message = "Le document <"+travail.Nom+"> imprimé le "+travail.DateHeure.ToString("dd/MM/yy HH:mm:ss")+
							" par "+travail.Utilisateur+" n'a pas été traité.";

						Moteur.TransmettreMessage(	Moteur.NomServeurSMTPAlertes, Moteur.DestinatairesAlertesDocumentsNonTraites,
													"Document non traité", message, null);
					}
				}
			}
			catch (Exception erreur)
			{
				if (travail != null)
				{
					// procedure is the one that was running when the exception occurred, or null
					// if the failure came before or between procedures; the job is then logged as
					// an error and deleted.
					travail.ToError(procedure, erreur, null, 0, 0);
					
					travail.Supprimer();
				}

				if (Moteur.NomServeurSMTPAlertes != "")
				{
					if (procedure != null)
					{
						// A procedure's own recipients override the global ones when they are not
						// empty.
						Moteur.TransmettreAlerte(	Moteur.NomServeurSMTPAlertes, 
													(procedure.DestinatairesAlertes == "" ? Moteur.DestinatairesAlertes : procedure.DestinatairesAlertes),
													erreur, null);
					}
					else
					{
						Moteur.TransmettreAlerte(	Moteur.NomServeurSMTPAlertes, Moteur.DestinatairesAlertes,
													erreur, null);
					}
				}
				
				// TransmettreAlerte swallows its own failures, so this rethrow is always reached
				// and the caller sees the error.
				throw erreur;
			}
			finally
			{
				if (travail != null)
				{
					travail.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Action failures only trigger a mail, and only when the procedure asks for alerts; no
		/// error file is written here.
		/// </summary>
		private static void procedure_ActionError(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action, 
												  Exception exception, List<KeyValuePair<string, string>> variables)
		{
			if (Moteur.NomServeurSMTPAlertes != "" && procedure.Alerter)
			{
				Moteur.TransmettreAlerte(	Moteur.NomServeurSMTPAlertes, 
											(procedure.DestinatairesAlertes == "" ? DestinatairesAlertes : procedure.DestinatairesAlertes),
											exception, variables);
			}
		}

		/// <summary>
		/// Document failures produce an error entry for the failing page range, with no mail.
		/// </summary>
		private static void procedure_DocumentError(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Exception exception, List<KeyValuePair<string, string>> variables)
		{
			printJob.ToError(procedure, exception, variables, pageFrom, pageTo);
		}

		private static void procedure_ProcedureError(ProcedureTraitement procedure, TravailImpression printJob, Exception exception, List<KeyValuePair<string, string>> variables, int documents)
		{
			// A whole-page error entry, with pages 0 to 0, is written before any mail.
			printJob.ToError(procedure, exception, variables, 0, 0);
			
			if (Moteur.NomServeurSMTPAlertes != "" && procedure.Alerter)
			{
				Moteur.TransmettreAlerte(	Moteur.NomServeurSMTPAlertes, 
											(procedure.DestinatairesAlertes == "" ? Moteur.DestinatairesAlertes : procedure.DestinatairesAlertes),
											exception, variables);
			}

			// Exact type comparison: an exception derived from OutOfMemoryException does not set
			// the abort flag.
			if (exception.GetType() == typeof(OutOfMemoryException))
			{
				// Plus de mémoire disponible : pas la peine de continuer à traiter les procédures.
				
				abortTreatment = true;
			}
		}

		private static void procedure_ProcedureEnded(ProcedureTraitement procedure, TravailImpression printJob, int documents)
		{
			EnvoyerAlerte(procedure, printJob, documents);
		}
			
		public static void EnvoyerAlerte(ProcedureTraitement procedure, TravailImpression printJob, int documents)
		{
			// Recipients may contain procedure variables, which are substituted before the
			// emptiness test.
			String	destinataires = procedure.RemplacerVariables(procedure.DestinatairesNotificationsDocumentsTraites).Trim();
			
			// The notice goes out only when mail is configured, the procedure asks for it, and at
			// least one document was produced.
			if (Moteur.NomServeurSMTPAlertes != "" && procedure.NotifierDocumentsTraites && documents > 0 && destinataires != "")
			{
				String message = "Procédure : "+procedure.Nom+Environment.NewLine+
					"Travail dimpression : "+printJob.Nom+" du "+printJob.DateHeure.ToString("dd/MM/yyyy HH:mm:ss")+
					" (utilisateur : "+printJob.Utilisateur+" "+(printJob.Signature != "" ? ", signature : "+printJob.Signature : ").")+
					Environment.NewLine+"Nombre de documents traités : "+documents;

				Moteur.TransmettreMessage(Moteur.NomServeurSMTPAlertes, destinataires, "Fin de traitement", message, null);
			}
		}
		
		public static void TransmettreAlerte(	String nomServeurSMTP, String destinataires, 
												Exception erreur, List<KeyValuePair<string, string>> variables	)
		{
			// An unknown server name drops the alert silently. ServeursSMTP must already be
			// loaded; before ChargerServeursSMTP it is null and this lookup throws.
			if (!Moteur.ServeursSMTP.ContainsKey(nomServeurSMTP))
			{
				return;
			}

			SmtpClient  connexionSMTP   = Moteur.ServeursSMTP[nomServeurSMTP].CreateSmtpClient();
			
			MailMessage message = null;
			
			try
			{
				message = new MailMessage();

				// An empty or malformed sender makes MailAddress throw, and the catch below
				// absorbs it, so no mail is sent.
				message.From   = new MailAddress(Moteur.ExpediteurAlertes);
				message.Sender = new MailAddress(Moteur.ExpediteurAlertes);

				// Recipients are separated by ';' and empty parts are skipped. Example:
				// "a@x;;b@y;" yields two addresses.
				foreach (String destinataire in destinataires.Split(';'))
				{
					if (destinataire != "")
					{
						message.To.Add(destinataire);
					}
				}
					
				message.Priority = System.Net.Mail.MailPriority.High;			// MailPriority.[ Normal | High | Low ]
				message.Subject  = "Compagnon T.A.I. - Erreur";
				
				String erreurString = erreur.Message;
				
				// Inner messages are prepended, so the innermost comes first. Example: A wrapping
				// B wrapping C gives "C", "B", "A" on separate lines.
				for (Exception e = erreur.InnerException; e != null; e = e.InnerException)
				{
					erreurString = e.Message+Environment.NewLine+erreurString;
				}
				
				String variablesString = "";

				if (variables != null)
				{
					foreach (KeyValuePair<string, string> variable in variables)
					{
						variablesString += variable.Key+" = "+variable.Value+Environment.NewLine;
					}
				}
				
				// Source and exception type come from the first inner exception when there is one,
				// while the stack trace is always the outer one.
				message.Body = 	"<B>Message : </B>"+erreurString+Environment.NewLine+
								"<B>Source : </B>"+(erreur.InnerException != null ? erreur.InnerException.Source : erreur.Source)+Environment.NewLine+
								"<B>Exception : </B>"+(erreur.InnerException != null ? erreur.InnerException.GetType().ToString() : erreur.GetType().ToString())+Environment.NewLine+
								"<B>Pile des appels : </B>"+Environment.NewLine+erreur.StackTrace+Environment.NewLine+
								"<B>Variables : </B>"+Environment.NewLine+variablesString;

				// The body is sent as HTML, so line breaks must become <BR> tags to show.
				message.Body = message.Body.Replace(Environment.NewLine, "<BR>");
	
				message.SubjectEncoding = Encoding.Default;
				message.BodyEncoding    = Encoding.Default;
				message.IsBodyHtml      = true;

				connexionSMTP.Send(message);
			}
			catch {}
			finally
			{
				if (message != null)
				{
					message.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Same delivery rules as TransmettreAlerte: unknown server, bad addresses or send failures
		/// end silently.
		/// </summary>
		public static void TransmettreMessage(	String nomServeurSMTP, String destinataires, 
												String objet, String message, List<KeyValuePair<string, string>> variables)
		{
			if (!Moteur.ServeursSMTP.ContainsKey(nomServeurSMTP))
			{
				return;
			}

			SmtpClient  connexionSMTP   = Moteur.ServeursSMTP[nomServeurSMTP].CreateSmtpClient();
			
			MailMessage courriel = null;
			
			try
			{
				courriel = new MailMessage();

				courriel.From   = new MailAddress(Moteur.ExpediteurAlertes);
				courriel.Sender = new MailAddress(Moteur.ExpediteurAlertes);

				foreach (String destinataire in destinataires.Split(';'))
				{
					if (destinataire != "")
					{
						courriel.To.Add(destinataire);
					}
				}
					
				courriel.Priority = System.Net.Mail.MailPriority.High;			// MailPriority.[ Normal | High | Low ]
				courriel.Subject  = "Compagnon T.A.I. - "+objet;
				
				String variablesString = "";

				if (variables != null)
				{
					foreach (KeyValuePair<string, string> variable in variables)
					{
						variablesString += variable.Key+" = "+variable.Value+Environment.NewLine;
					}
				}
				
				// The variables section is appended only when at least one variable was given.
				courriel.Body = 	message+Environment.NewLine+
								(variablesString == "" ? "" : "<B>Variables : </B>"+Environment.NewLine+variablesString);

				courriel.Body = courriel.Body.Replace(Environment.NewLine, "<BR>");
	
				courriel.SubjectEncoding = Encoding.Default;
				courriel.BodyEncoding    = Encoding.Default;
				courriel.IsBodyHtml      = true;

				connexionSMTP.Send(courriel);
			}
			catch {}
			finally
			{
				if (courriel != null)
				{
					courriel.Dispose();
				}
			}
		}

		public static string ExtensionFichierErreur
		{
			get { return ".err"; }
		}
		
		public static string ExtensionFichierServeurSMTP
		{
			get { return ".smtp"; }
		}
		
		public static SortedList<string, ServeurSMTP>	ServeursSMTP = null;
		
		public static void ChargerServeursSMTP()
		{
			// Charger les définitions des serveurs SMTP
			
			string[] nomFichierSMTP = Directory.GetFiles(DossierProcedures, "*"+ExtensionFichierServeurSMTP, SearchOption.TopDirectoryOnly);
		
			if (ServeursSMTP == null)
			{
				ServeursSMTP = new SortedList<string, ServeurSMTP>(nomFichierSMTP.Length);
			}
			else
			{
				ServeursSMTP.Clear();
			}

			foreach (string fichierSMTP in nomFichierSMTP)
			{
				ServeurSMTP smtp = new ServeurSMTP();
				
				smtp.ChargerDefinition(fichierSMTP);
			
				ServeursSMTP.Add(smtp.Nom, smtp);
			}

			ServeursSMTP.TrimExcess();
		}
		
		public static string ExtensionFichierSourceDonnees
		{
			get { return ".sd"; }
		}
		
		public static SortedList<string, SourceDonnees>	SourcesDonnees = null;
		
		public static void ChargerSourcesDonnees()
		{
			// Charger les définitions des sources de données
			
			string[] nomFichierSourcesDonnees = Directory.GetFiles(DossierProcedures, "*"+ExtensionFichierSourceDonnees, SearchOption.TopDirectoryOnly);
		
			if (SourcesDonnees == null)
			{
				SourcesDonnees = new SortedList<string, SourceDonnees>(nomFichierSourcesDonnees.Length);
			}
			else
			{
				SourcesDonnees.Clear();
			}

			foreach (string fichierSourcesDonnees in nomFichierSourcesDonnees)
			{
				SourceDonnees sourceDonnees = new SourceDonnees();
				
				sourceDonnees.ChargerDefinition(fichierSourcesDonnees);

				SourcesDonnees.Add(sourceDonnees.Nom, sourceDonnees);
			}

			SourcesDonnees.TrimExcess();
		}
		
		public static string ExtensionFichierServeurFTP
		{
			get { return ".ftp"; }
		}
		
		public static SortedList<string, ServeurFTP>	ServeursFTP = null;
		
		public static void ChargerServeursFTP()
		{
			// Charger les définitions des serveurs FTP
			
			string[] nomFichierFTP = Directory.GetFiles(DossierProcedures, "*"+ExtensionFichierServeurFTP, SearchOption.TopDirectoryOnly);
		
			if (ServeursFTP == null)
			{
				ServeursFTP = new SortedList<string, ServeurFTP>(nomFichierFTP.Length);
			}
			else
			{
				ServeursFTP.Clear();
			}

			foreach (string fichierFTP in nomFichierFTP)
			{
				ServeurFTP ftp = new ServeurFTP();
				
				ftp.ChargerDefinition(fichierFTP);
			
				ServeursFTP.Add(ftp.Nom, ftp);
			}

			ServeursFTP.TrimExcess();
		}
		
		public static string ValidateFileName(string fileName)
		{
			// The backslash is not in this set, so folder separators survive; the colon is removed
			// and only a drive prefix is restored below.
			string invalidChars = "/*?:\"<>|"+"\t"+"\0"+"\x8";
			
			string validatedFileName = fileName;
			
			foreach (char invalidChar in invalidChars.ToCharArray())
			{
				validatedFileName = validatedFileName.Replace(invalidChar.ToString(), "");
			}
				
			// Example: "C:\a?b:c.txt" becomes "C\abc.txt" after removal, then "C:" plus "\abc.txt"
			// gives "C:\abc.txt". For "a:" the cleaned name has length 1, so "a" is returned.
			if (fileName.Length > 1 && fileName[1] == ':' && validatedFileName.Length > 1)
			{
				validatedFileName = fileName.Substring(0, 2)+validatedFileName.Substring(1);
			}
			
			return validatedFileName;
		}

		/// <summary>
		/// Filled from the "users" file in the procedures folder; TraiterTravailImpression adds new
		/// users and saves it back.
		/// </summary>
		public static Users AuthorizedUsers = new Users();
		/// <summary>
		/// Stays 0, which blocks every job, until ReadMaximumAuthorizedUsers reads a valid licence.
		/// </summary>
		public static int MaximumAuthorizedUsers = 0;

		public static void LoadAuthorizedUsers()
		{
			Moteur.AuthorizedUsers.Load(Moteur.DossierProcedures+@"\users");
			ReadMaximumAuthorizedUsers();
		}

		public static void SaveAuthroizedUsers()
		{
			Moteur.AuthorizedUsers.Save(Moteur.DossierProcedures+@"\users");
		}

		public static void ReadMaximumAuthorizedUsers()
		{
			// The licence is always read from the local path before the BASE module is checked.
			if (CALRITRA.Utilities.ProductModules.LicenceFilePathStrategy != eLicenseFilePathStrategy.LicenceFileLocalPath)
			{
				CALRITRA.Utilities.ProductModules.LicenceFilePathStrategy = eLicenseFilePathStrategy.LicenceFileLocalPath;
			}

			ModuleLicense licenceBASE = ProductModules.Instance.GetModuleByCode("BASE");

			licenceBASE.ApplicationLicensingClient.VerifyLicense();
			
			// A licence error sets the limit to 0, so every later job is refused until the licence
			// is read again.
			if (licenceBASE.ApplicationLicensingClient.Status == eLicenseStatus.Error)
			{
				Moteur.MaximumAuthorizedUsers = 0;
				return;
			}

			Moteur.MaximumAuthorizedUsers = licenceBASE.ApplicationLicensingClient.PermanentUsersCount;
		}

	#endregion
	}
	
	/// <summary>
	/// Four exception types share one message, telling the user that the operation was interrupted;
	/// their type says which level was cut short: job, procedure, document or action.
	/// </summary>
	public class AbortedPrintJobException : Exception
	{
		public AbortedPrintJobException() : base("Opération interrompue par l'utilisateur.")
		{
		}
	}
	
	public class AbortedProcedureException : Exception
	{
		public AbortedProcedureException() : base("Opération interrompue par l'utilisateur.")
		{
		}
	}

	public class AbortedDocumentException : Exception
	{
		public AbortedDocumentException() : base("Opération interrompue par l'utilisateur.")
		{
		}
	}
	
	public class AbortedActionException : Exception
	{
		public AbortedActionException() : base("Opération interrompue par l'utilisateur.")
		{
		}
	}
}
