/*
 * Turns a set of PDF files into one LOGIDOC document entry. Executer expands the action's
 * templated settings through procedureTraitement.RemplacerVariables and counts each PDF's pages
 * with the native DynaPDF functions. It then validates the options and splits the recipient
 * address, appends a document with its annexes to an ISO-8859-1 XML job file in a per-run working
 * folder, copies the PDFs beside it and registers that folder once in
 * procedureTraitement.LOGIDOCBatches. The nested FichierXML classes map the job file through
 * XmlSerializer, and Charger reloads an existing file, so repeated executions into the same folder
 * accumulate documents. SauverDefinition, ChargerDefinition and Clone carry the raw, unexpanded
 * settings through DataRow storage and copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI
{
	namespace ProceduresTraitement
	{
		/// <summary>
		/// Action préparant un lot de documents pour le service LOGIDOC.
		/// </summary>
		public class ActionLOGIDOC : Action
		{

			#region Librairie DynaPDF

			/// <summary>
			/// Native DynaPDF entry points, used by Executer only to read a page count. The
			/// sequence is: create an instance, set the licence key, open the file for import, read
			/// the count, close the import and delete the instance.
			/// </summary>
			[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
			static extern IntPtr pdfNewPDF();

			/// <summary>
			/// Receives the key returned by Helpers.GetDynaPDF(); Executer does not inspect the
			/// result of this call.
			/// </summary>
			[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
			static extern Int32 pdfSetLicenseKey(IntPtr IPDF, String Value);

			/// <summary>
			/// Unicode marshalling lets paths with non-ANSI characters reach the library. Executer
			/// passes password type 0 with an empty password and treats any non-zero result as a
			/// failure to open the file.
			/// </summary>
			[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
			static extern Int32 pdfOpenImportFile(IntPtr IPDF, String FileName, Int32 PwdType, String Password);

			[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
			static extern Int32 pdfCloseImportFile(IntPtr IPDF);

			/// <summary>
			/// Executer treats a result below 1 as an error, so a PDF whose pages cannot be counted
			/// aborts the whole action.
			/// </summary>
			[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
			static extern Int32 pdfGetInPageCount(IntPtr IPDF);

			/// <summary>
			/// Executer treats a result of 0 as failure. After a successful delete it resets its
			/// handle to IntPtr.Zero, so the finally block does not delete the same instance a
			/// second time.
			/// </summary>
			[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
			static extern Int32 pdfDeletePDF(IntPtr IPDF);

			#endregion

			#region Propriétés

			/// <summary>
			/// Column names of the DataRow used by SauverDefinition and ChargerDefinition. Each
			/// maps one-to-one to the field with the same stem, so renaming a constant changes the
			/// stored schema and stops older rows from loading into that field.
			/// </summary>
			private const string colonneIdentifiantDocument = "identifiantDocument";
			private const string colonneNomRequete = "nomRequete";
			private const string colonneIdentifiantDestinataire = "identifiantDestinataire";
			private const string colonneCompteCreateur = "compteCreateur";
			private const string colonneIdentifiantModele = "identifiantModele";
			private const string colonneFiliere = "filiere";
			private const string colonneWorkflow = "workflow";
			private const string colonneAffranchissement = "affranchissement";
			private const string colonneImpressionRectoVerso = "impressionRectoVerso";
			private const string colonneImpressionCouleur = "impressionCouleur";
			private const string colonneFormatEnveloppe = "formatEnveloppe";
			private const string colonneIdentifiantFondPage = "identifiantFondPage";
			private const string colonneArchivage = "archivage";
			private const string colonneRestitutionGED = "restitutionGED";
			private const string colonneInformationLibre1 = "informationLibre1";
			private const string colonneInformationLibre2 = "informationLibre2";
			private const string colonneInformationLibre3 = "informationLibre3";
			private const string colonneInformationLibre4 = "informationLibre4";
			private const string colonneDestinataireAdresse1 = "destinataireAdresse1";
			private const string colonneDestinataireAdresse2 = "destinataireAdresse2";
			private const string colonneDestinataireAdresse3 = "destinataireAdresse3";
			private const string colonneDestinataireAdresse4 = "destinataireAdresse4";
			private const string colonneDestinataireAdresse5 = "destinataireAdresse5";
			private const string colonneDestinataireAdresse6 = "destinataireAdresse6";
			private const string colonneDestinataireAdresse7 = "destinataireAdresse7";
			private const string colonneDestinataireCodePays = "destinataireCodePays";
			private const string colonneDestinataireEmail = "destinataireEmail";
			private const string colonneDocuments = "documents";

			/// <summary>
			/// Batch-level settings: they are not written into the XML job file but end up in the
			/// LotDocuments entry registered for the working folder.
			/// </summary>
			private const string colonneProgrammeLOGIDOC = "programmeLOGIDOC";
			private const string colonneDossierTravail = "dossierTravail";
			private const string colonneEspacePublication = "espacePublication";
			private const string colonneMode = "mode";

			/// <summary>
			/// Raw settings as entered, possibly containing variables. Executer expands each one
			/// through RemplacerVariables before use and never writes the expanded value back, so
			/// the same action can run again with different variable values.
			/// </summary>
			private string identifiantDocument = "";
			private string nomRequete = "";
			private string identifiantDestinataire = "";
			private string compteCreateur = "";
			private string identifiantModele = "";
			/// <summary>
			/// The non-empty defaults here (POSTE, NO, AUTO, 0, 0) already pass Executer's option
			/// checks. By contrast, affranchissement, impressionRectoVerso and impressionCouleur
			/// start empty, so a POSTE action throws until those three are set.
			/// </summary>
			private string filiere = "POSTE";
			private string workflow = "NO";
			private string affranchissement = "";
			private string impressionRectoVerso = "";
			private string impressionCouleur = "";
			private string formatEnveloppe = "AUTO";
			private string identifiantFondPage = "";
			private string archivage = "0";
			private string restitutionGED = "0";
			private string informationLibre1 = "";
			private string informationLibre2 = "";
			private string informationLibre3 = "";
			private string informationLibre4 = "";
			private string destinataireAdresse1 = "";
			private string destinataireAdresse2 = "";
			private string destinataireAdresse3 = "";
			private string destinataireAdresse4 = "";
			private string destinataireAdresse5 = "";
			private string destinataireAdresse6 = "";
			private string destinataireAdresse7 = "";
			private string destinataireCodePays = "";
			private string destinataireEmail = "";
			/// <summary>
			/// Source list with one file path or wildcard pattern per entry, separated by
			/// _lineBreak. The first PDF found becomes the main document and every later one an
			/// annex.
			/// </summary>
			private string documents = "";
			/// <summary>
			/// When empty after expansion, Executer falls back to LOGIDOC\LOGIDOC.exe under
			/// Application.StartupPath.
			/// </summary>
			private string programmeLOGIDOC = "";
			private string mode = "";
			private string espacePublication = "";
			private string dossierTravail = "";

			#endregion

			/// <summary>
			/// Per-PDF record built while scanning sources. Nom is the source path, NomCible the
			/// name used in the working folder and the XML, and Taille the length in bytes. Pages
			/// is the DynaPDF count, Feuilles the sheet count derived from the recto/verso setting,
			/// and AnnexePersonnalisee marks files whose path is not written literally in the
			/// documents setting.
			/// </summary>
			struct Fichier
			{
				public string Nom;
				public string NomCible;
				public long Taille;
				public int Pages;
				public int Feuilles;
				public bool AnnexePersonnalisee;
			}

			/// <summary>
			/// One entry per distinct working folder in procedureTraitement.LOGIDOCBatches. It
			/// holds the executable path, publication space and mode that Executer resolved when it
			/// first registered that folder; the folder path is stored without its trailing
			/// backslash.
			/// </summary>
			public class LotDocuments
			{
				public LotDocuments()
				{
				}

				public string ProgrammeLOGIDOC
				{
					get; set;
				}

				public string DossierTravail
				{
					get; set;
				}

				public string EspacePublication
				{
					get; set;
				}

				public string Mode
				{
					get; set;
				}
			}

			#region Constructeur

			public ActionLOGIDOC()
				: base()
			{
				Nature = NatureAction.LOGIDOC;
			}

			#endregion

			#region Description

			public override string ToString()
			{
				return "Action LOGIDOC-Solutions";
			}

			#endregion

			#region Identification du document

			/// <summary>
			/// Like every property of this action, this only stores or returns the raw template
			/// text. No validation happens until Executer expands and checks the value, so an
			/// invalid entry is accepted here and only fails at execution.
			/// </summary>
			public string IdentifiantDocument
			{
				get
				{
					return identifiantDocument;
				}
				set
				{
					identifiantDocument = value;
				}
			}

			#endregion

			#region Nom de la requête print2mail

			/// <summary>
			/// When non-empty after expansion, this adds a sub-folder under the run folder, and
			/// that sub-folder's name also becomes the name of the XML job file.
			/// </summary>
			public string NomRequete
			{
				get
				{
					return nomRequete;
				}
				set
				{
					nomRequete = value;
				}
			}

			#endregion

			#region Identification unique du destinataire

			public string IdentifiantDestinataire
			{
				get
				{
					return identifiantDestinataire;
				}
				set
				{
					identifiantDestinataire = value;
				}
			}

			#endregion

			#region Compte créateur

			public string CompteCreateur
			{
				get
				{
					return compteCreateur;
				}
				set
				{
					compteCreateur = value;
				}
			}

			#endregion

			#region Identifiant du modèle pré-paramétré

			public string IdentifiantModele
			{
				get
				{
					return identifiantModele;
				}
				set
				{
					identifiantModele = value;
				}
			}

			#endregion

			#region Filière de génération des documents

			/// <summary>
			/// Executer upper-cases the expanded value and accepts only POSTE or DEMAT. Only POSTE
			/// triggers the postage, duplex, colour and envelope checks.
			/// </summary>
			public string Filiere
			{
				get
				{
					return filiere;
				}
				set
				{
					filiere = value;
				}
			}

			#endregion

			#region Workflow

			/// <summary>
			/// Executer trims this value but does not change its case, so the comparison against NO
			/// and Validate is case-sensitive.
			/// </summary>
			public string Workflow
			{
				get
				{
					return workflow;
				}
				set
				{
					workflow = value;
				}
			}

			#endregion

			#region Mode d'affranchissement

			public string Affranchissement
			{
				get
				{
					return affranchissement;
				}
				set
				{
					affranchissement = value;
				}
			}

			#endregion

			#region Mode impression recto/verso

			/// <summary>
			/// Read twice by Executer. While scanning PDFs, an upper-cased R halves the sheet
			/// count, rounding up. For POSTE, the value must then be R or RV.
			/// </summary>
			public string ImpressionRectoVerso
			{
				get
				{
					return impressionRectoVerso;
				}
				set
				{
					impressionRectoVerso = value;
				}
			}

			#endregion

			#region Mode impression couleur/Noir et Blanc

			public string ImpressionCouleur
			{
				get
				{
					return impressionCouleur;
				}
				set
				{
					impressionCouleur = value;
				}
			}

			#endregion

			#region Format enveloppe

			public string FormatEnveloppe
			{
				get
				{
					return formatEnveloppe;
				}
				set
				{
					formatEnveloppe = value;
				}
			}

			#endregion

			#region Identifiant du fond de page

			public string IdentifiantFondPage
			{
				get
				{
					return identifiantFondPage;
				}
				set
				{
					identifiantFondPage = value;
				}
			}

			#endregion

			#region Archivage

			/// <summary>
			/// Must expand to exactly 0, 3, 5 or 10, otherwise Executer throws.
			/// </summary>
			public string Archivage
			{
				get
				{
					return archivage;
				}
				set
				{
					archivage = value;
				}
			}

			#endregion

			#region Restitution GED

			public string RestitutionGED
			{
				get
				{
					return restitutionGED;
				}
				set
				{
					restitutionGED = value;
				}
			}

			#endregion

			#region Information libre 1

			public string InformationLibre1
			{
				get
				{
					return informationLibre1;
				}
				set
				{
					informationLibre1 = value;
				}
			}

			#endregion

			#region Information libre 2

			public string InformationLibre2
			{
				get
				{
					return informationLibre2;
				}
				set
				{
					informationLibre2 = value;
				}
			}

			#endregion

			#region Information libre 3

			public string InformationLibre3
			{
				get
				{
					return informationLibre3;
				}
				set
				{
					informationLibre3 = value;
				}
			}

			#endregion

			#region Information libre 4

			public string InformationLibre4
			{
				get
				{
					return informationLibre4;
				}
				set
				{
					informationLibre4 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 1

			/// <summary>
			/// May hold a whole multi-line address. When settings 2 to 6 are empty, Executer splits
			/// it on Environment.NewLine and distributes its lines itself.
			/// </summary>
			public string DestinataireAdresse1
			{
				get
				{
					return destinataireAdresse1;
				}
				set
				{
					destinataireAdresse1 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 2

			public string DestinataireAdresse2
			{
				get
				{
					return destinataireAdresse2;
				}
				set
				{
					destinataireAdresse2 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 3

			public string DestinataireAdresse3
			{
				get
				{
					return destinataireAdresse3;
				}
				set
				{
					destinataireAdresse3 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 4

			public string DestinataireAdresse4
			{
				get
				{
					return destinataireAdresse4;
				}
				set
				{
					destinataireAdresse4 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 5

			public string DestinataireAdresse5
			{
				get
				{
					return destinataireAdresse5;
				}
				set
				{
					destinataireAdresse5 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 6

			public string DestinataireAdresse6
			{
				get
				{
					return destinataireAdresse6;
				}
				set
				{
					destinataireAdresse6 = value;
				}
			}

			#endregion

			#region Destinataire Ligne 7

			/// <summary>
			/// Default country line. A country found inside a multi-line DestinataireAdresse1
			/// overrides it.
			/// </summary>
			public string DestinataireAdresse7
			{
				get
				{
					return destinataireAdresse7;
				}
				set
				{
					destinataireAdresse7 = value;
				}
			}

			#endregion

			#region Destinataire Code pays

			/// <summary>
			/// When this expands to nothing, Executer derives the code by looking the country up in
			/// CodesPays.
			/// </summary>
			public string DestinataireCodePays
			{
				get
				{
					return destinataireCodePays;
				}
				set
				{
					destinataireCodePays = value;
				}
			}

			#endregion

			#region Destinataire courriel

			public string DestinataireEmail
			{
				get
				{
					return destinataireEmail;
				}
				set
				{
					destinataireEmail = value;
				}
			}

			#endregion

			#region Documents

			public string Documents
			{
				get
				{
					return documents;
				}
				set
				{
					documents = value;
				}
			}

			#endregion

			#region Programme LOGIDOC

			public string ProgrammeLOGIDOC
			{
				get
				{
					return programmeLOGIDOC;
				}
				set
				{
					programmeLOGIDOC = value;
				}
			}

			#endregion

			#region Mode

			public string Mode
			{
				get
				{
					return mode;
				}
				set
				{
					mode = value;
				}
			}

			#endregion

			#region Espace de publication

			public string EspacePublication
			{
				get
				{
					return espacePublication;
				}
				set
				{
					espacePublication = value;
				}
			}

			#endregion

			#region Répertoire de travail

			/// <summary>
			/// Base folder for job files. When empty it means Moteur.Dossier plus LOGIDOC. Executer
			/// appends the run identifier and the request name beneath it.
			/// </summary>
			public string DossierTravail
			{
				get
				{
					return dossierTravail;
				}
				set
				{
					dossierTravail = value;
				}
			}

			#endregion

			#region Execution

			/// <summary>
			/// Builds one document entry for the current run. The order matters: it first scans and
			/// measures the PDFs, then validates every setting, and only after all checks pass does
			/// it copy files and save the XML. A thrown exception therefore leaves the job file on
			/// disk as it was.
			/// </summary>
			public override void Executer(List<TravauxImpression.Page> document)
			{
				// The local dossierTravail shadows the field. From here on the method builds the
				// resolved path in the local and leaves the configured value untouched.
				string dossierTravail = procedureTraitement.RemplacerVariables(this.dossierTravail).Trim();
				// An empty base falls back to the engine folder, and any other base is given a
				// trailing backslash, so the sub-folder names below are always appended after a
				// separator.
				if (dossierTravail == "")
				{
					dossierTravail = Moteur.Dossier + @"\LOGIDOC\";
				}
				else if (!dossierTravail.EndsWith(@"\"))
				{
					dossierTravail += @"\";
				}
				// Each run gets its own sub-folder named by the expanded unique-processing-id
				// variable; for example, base D:\Travail\ and id 42 give D:\Travail\42\.
				dossierTravail += procedureTraitement.RemplacerVariables("{Numéro d'identification unique du traitement}" + @"\");

				string nomRequete = procedureTraitement.RemplacerVariables(this.nomRequete).Trim();
				// With request name Factures the path becomes D:\Travail\42\Factures\. Actions
				// that share a request name within one run therefore share a folder and a job
				// file.
				if (nomRequete != "")
				{
					dossierTravail += nomRequete + @"\";
				}

				dossierTravail = Moteur.ValidateFileName(dossierTravail);

				// CreateDirectory also creates any parent folders that do not exist yet, such as
				// the run folder on the first execution.
				if (!Directory.Exists(dossierTravail))
				{
					Directory.CreateDirectory(dossierTravail);
				}

				// The job file is named after the innermost folder, e.g.
				// D:\Travail\42\Factures\Factures.xml, or 42.xml when no request name is set.
				string nomFichierXML = dossierTravail + new DirectoryInfo(dossierTravail).Name + ".xml";

				// This path is not used here; it is only recorded in the LotDocuments entry at the
				// end.
				string programmeLOGIDOC = procedureTraitement.RemplacerVariables(this.programmeLOGIDOC).Trim();
				if (programmeLOGIDOC == "")
				{
					programmeLOGIDOC = Application.StartupPath + @"\LOGIDOC\LOGIDOC.exe";
				}

				// Only t, q and p are kept after lower-casing; an empty or unknown value becomes p
				// without any error.
				string espacePublication = procedureTraitement.RemplacerVariables(this.espacePublication).Trim().ToLower();
				if (espacePublication != "t" && espacePublication != "q" && espacePublication != "p")
				{
					espacePublication = "p";
				}

				// Only SIMPLE and AGRAPH are kept after upper-casing; anything else, including an
				// empty value, becomes SIMPLE.
				string mode = procedureTraitement.RemplacerVariables(this.mode).Trim().ToUpper();
				if (mode != "SIMPLE" && mode != "AGRAPH")
				{
					mode = "SIMPLE";
				}

				// Charger returns the existing job file when there is one, so each execution into
				// the same folder adds one more document to it.
				FichierXML fichierXML = FichierXML.Charger(nomFichierXML);

				// The next document's number is one past the count already in the file,
				// zero-padded to nine digits. With three existing documents it is 000000004, which
				// then prefixes the generated file names.
				string identifiantFichier = (fichierXML.Documents.Count + 1).ToString("000000000");

				bool formatC6 = procedureTraitement.RemplacerVariables(formatEnveloppe) == "C6";

				// Holds the current DynaPDF instance. It is non-zero only while a file is being
				// measured, which is exactly what the finally block tests.
				IntPtr hPDF = IntPtr.Zero;

				// Filled in discovery order: index 0 is the main document and the rest become
				// annexes in that order.
				List<Fichier> fichiers = new List<Fichier>();
				int total = 0;
				try
				{
					// Each non-empty entry of the expanded documents setting is either a wildcard
					// pattern or a single file path.
					foreach (string sourceFolder in procedureTraitement.RemplacerVariables(documents).Split(new[] { _lineBreak }, StringSplitOptions.RemoveEmptyEntries))
					{

						List<string> checkFiles = new List<string>();

						// A pattern such as D:\Sources\*.pdf is split into folder and file mask
						// for Directory.GetFiles. Any exception, for example from a folder that
						// does not exist, is swallowed, and the entry then yields no files.
						if (sourceFolder.Contains("*") || sourceFolder.Contains("?"))
						{
							try
							{
								checkFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(sourceFolder), Path.GetFileName(sourceFolder)));
							}
							catch
							{
							}
						}
						else if (sourceFolder != "")
						{
							checkFiles.Add(Moteur.ValidateFileName(sourceFolder));
						}

						foreach (string checkFile in checkFiles)
						{
							// Files that do not exist are skipped without error, so a wrong path
							// only shows up if it leaves the list empty.
							if (File.Exists(checkFile))
							{
								// The test is on the upper-cased name's ending, so .pdf and .PDF
								// are both accepted. Any other existing file aborts the action
								// with an exception.
								if (checkFile.ToUpper().EndsWith("PDF"))
								{
									// A fresh instance is created for each file and deleted before
									// the next file is measured.
									hPDF = pdfNewPDF();
									if (hPDF.Equals(IntPtr.Zero))
									{
										throw new ActionMailevaException("Pas assez de mémoire.");
									}
									pdfSetLicenseKey(hPDF, Helpers.GetDynaPDF());
									if (pdfOpenImportFile(hPDF, checkFile, 0, "") != 0)
									{
										throw new ActionMailevaException(@"Erreur durant l'ouverture du document pdf <" + checkFile + ">.");
									}
									// Read after a successful open; the import is closed and the
									// instance deleted only once the count has been checked.
									int pages = pdfGetInPageCount(hPDF);
									if (pages < 1)
									{
										throw new ActionMailevaException(@"Erreur durant l'obtention du nombre de pages du document pdf <" + checkFile + ">.");
									}
									pdfCloseImportFile(hPDF);

									if (pdfDeletePDF(hPDF) == 0)
									{
										throw new ActionMailevaException("Suppression de l'instance PDF impossible.");
									}
									hPDF = IntPtr.Zero;

									// When the expanded recto/verso setting equals R in any case,
									// sheets are pages/2 + pages%2, i.e. rounded up. For example,
									// 5 pages give 2 + 1 = 3 sheets. Any other value keeps one
									// sheet per page.
									int sheets = procedureTraitement.RemplacerVariables(impressionRectoVerso).ToUpper() == "R" ? pages / 2 + pages % 2 : pages;

									total += sheets;

									bool annexePersonnalisee = false;
									// The first file is never a custom annex. A later file is one
									// when its path does not appear literally in the unexpanded
									// documents setting, which is the case for files reached
									// through a wildcard pattern.
									if (fichiers.Count > 0 && !documents.Contains(checkFile))
									{
										annexePersonnalisee = true;
									}

									FileInfo f = new FileInfo(checkFile);

									string nomDocumentFichierXML = f.Name;
									// The main document and custom annexes get generated names,
									// e.g. 000000004-001.pdf for the first file and
									// 000000004-003.pdf for a third. Other annexes keep their
									// original file name. The count is read before Add, so the
									// suffix is the file's one-based position.
									if (fichiers.Count == 0 | annexePersonnalisee)
									{
										nomDocumentFichierXML = identifiantFichier + "-" + (fichiers.Count + 1).ToString("000") + f.Extension;
									}
									fichiers.Add(new Fichier() { Nom = checkFile, NomCible = nomDocumentFichierXML, Taille = f.Length, Pages = pages, Feuilles = sheets, AnnexePersonnalisee = annexePersonnalisee });
								}
								else
								{
									throw new ActionMailevaException("Seuls les documents PDF peuvent être transmis au service LOGIDOC par ce connecteur.");
								}
							}
						}
					}
				}
				finally
				{
					// A non-zero handle reaches this point only when an exception left an instance
					// open; a normal pass has already reset it to IntPtr.Zero.
					if (!hPDF.Equals(IntPtr.Zero) && pdfDeletePDF(hPDF) == 0)
					{
						throw new ActionMailevaException(@"Suppression de l'instance PDF impossible.");
					}
				}

				// An empty result covers a blank setting, unmatched patterns and paths that do not
				// exist alike.
				if (fichiers.Count == 0)
				{
					throw new ActionLOGIDOCException("Aucun fichiers à transmettre.");
				}

				// The server name in the job header is cut to 128 characters and rewritten on
				// every execution, including for documents loaded from an existing file.
				fichierXML.NomServeur = (System.Environment.MachineName.Length > 128 ? System.Environment.MachineName.Substring(0, 128) : System.Environment.MachineName);

				FichierXMLDocument fichierXMLDocument = new FichierXMLDocument();

				// Required, and at most 255 characters after trimming.
				fichierXMLDocument.IdentifiantDocument = procedureTraitement.RemplacerVariables(this.identifiantDocument).Trim();
				if (fichierXMLDocument.IdentifiantDocument == "" || fichierXMLDocument.IdentifiantDocument.Length > 255)
				{
					throw new ActionLOGIDOCException("L'identification unique du document n'est pas défini ou dépasse 255 caractères.");
				}

				// Takes the first procedure variable whose exact runtime type is
				// VariableNumeroImpression. Subclasses do not match, because the types are
				// compared for equality rather than tested with is.
				Variable v = (from v1 in procedureTraitement.Variables.Values where v1.GetType() == typeof(VariableNumeroImpression) select v1).FirstOrDefault();
				if (v == null)
				{
					throw new ActionLOGIDOCException("Définition impossible de l'identifiant de la requête d'impression.");
				}
				// The variable's value is converted with ToString and then limited to 128
				// characters.
				fichierXMLDocument.IdentifiantRequete = v.Valeur.ToString();
				if (fichierXMLDocument.IdentifiantRequete.Length > 128)
				{
					throw new ActionLOGIDOCException("L'identifiant de la requête d'impression dépasse 128 caractères.");
				}

				// The machine name is cut to 64 characters here, unlike the 128 allowed in the job
				// header.
				fichierXMLDocument.IdentifiantOrdinateur = (System.Environment.MachineName.Length > 64 ? System.Environment.MachineName.Substring(0, 64) : System.Environment.MachineName);

				fichierXMLDocument.IdentifiantDestinataire = procedureTraitement.RemplacerVariables(this.identifiantDestinataire).Trim();
				// Required, and at most 64 characters after trimming.
				if (fichierXMLDocument.IdentifiantDestinataire == "" || fichierXMLDocument.IdentifiantDestinataire.Length > 64)
				{
					throw new ActionLOGIDOCException("L'identifiant unique du destinataire n'est pas défini ou dépasse 64 caractères.");
				}

				// Size and page count describe the main document only; annexes carry their own
				// figures in their annex entries.
				fichierXMLDocument.TailleFichier = fichiers[0].Taille.ToString();

				fichierXMLDocument.NombrePages = fichiers[0].Pages.ToString();

				fichierXMLDocument.CompteCreateur = procedureTraitement.RemplacerVariables(this.compteCreateur).Trim();
				// Required, and at most 64 characters after trimming.
				if (fichierXMLDocument.CompteCreateur == "" || fichierXMLDocument.CompteCreateur.Length > 64)
				{
					throw new ActionLOGIDOCException("Le compte de connexion au portail n'est pas défini ou dépasse 64 caractères.");
				}

				fichierXMLDocument.IdentifiantModele = procedureTraitement.RemplacerVariables(this.identifiantModele).Trim();
				// Optional, but when set it may be at most 10 characters.
				if (fichierXMLDocument.IdentifiantModele != "" && fichierXMLDocument.IdentifiantModele.Length > 10)
				{
					throw new ActionLOGIDOCException("L'identification du modèle pré-paramétré à utiliser dépasse 10 caractères.");
				}

				fichierXMLDocument.Fichier = fichiers[0].NomCible;

				// The document is added before its options are filled. This works because the list
				// holds a reference to the object and the file is only saved after all the checks
				// below.
				fichierXML.Documents.Add(fichierXMLDocument);

				// Upper-cased, so poste is accepted. DEMAT skips the block below, leaving postage,
				// duplex, colour and envelope as empty attributes.
				fichierXMLDocument.Options.Filiere = procedureTraitement.RemplacerVariables(this.filiere).Trim().ToUpper();
				if (!new List<string>(new[] { "POSTE", "DEMAT" }).Contains(fichierXMLDocument.Options.Filiere))
				{
					throw new ActionLOGIDOCException("La filière de diffusion n'est pas définie ou correctement définie.");
				}

				// Only trimmed, so the comparison with NO and Validate is case-sensitive.
				fichierXMLDocument.Options.Workflow = procedureTraitement.RemplacerVariables(this.workflow).Trim();
				if (!new List<string>(new[] { "NO", "Validate" }).Contains(fichierXMLDocument.Options.Workflow))
				{
					throw new ActionLOGIDOCException("Le workflow n'est pas défini ou correctement défini.");
				}

				if (fichierXMLDocument.Options.Filiere == "POSTE")
				{
					fichierXMLDocument.Options.Affranchissement = procedureTraitement.RemplacerVariables(this.affranchissement).Trim();
					// Compared case-sensitively, including the spaces inside R1 sans AR and R1
					// avec AR.
					if (!new List<string>(new[] { "Ecopli", "Lettre", "R1 sans AR", "R1 avec AR" }).Contains(fichierXMLDocument.Options.Affranchissement))
					{
						throw new ActionLOGIDOCException("Le mode d'affranchissement n'est pas défini ou correctement défini.");
					}

					// Upper-cased before the check, so r and rv pass and are written as R and RV.
					fichierXMLDocument.Options.ImpressionRectoVerso = procedureTraitement.RemplacerVariables(this.impressionRectoVerso).Trim().ToUpper();
					if (!new List<string>(new[] { "R", "RV" }).Contains(fichierXMLDocument.Options.ImpressionRectoVerso))
					{
						throw new ActionLOGIDOCException("Le mode d'impression rect/verso n'est pas défini ou correctement défini.");
					}

					fichierXMLDocument.Options.ImpressionCouleur = procedureTraitement.RemplacerVariables(this.impressionCouleur).Trim();
					if (!new List<string>(new[] { "0", "1" }).Contains(fichierXMLDocument.Options.ImpressionCouleur))
					{
						throw new ActionLOGIDOCException("Le mode d'impression couleur n'est pas défini ou correctement défini.");
					}

					fichierXMLDocument.Options.ImpressionCouleur = procedureTraitement.RemplacerVariables(this.impressionCouleur).Trim();
					if (!new List<string>(new[] { "0", "1" }).Contains(fichierXMLDocument.Options.ImpressionCouleur))
					{
						throw new ActionLOGIDOCException("Le mode d'impression couleur n'est pas défini ou correctement défini.");
					}

					// Upper-cased, so auto passes and is written as AUTO.
					fichierXMLDocument.Options.FormatEnveloppe = procedureTraitement.RemplacerVariables(this.formatEnveloppe).Trim().ToUpper();
					if (!new List<string>(new[] { "C5", "C6", "AUTO" }).Contains(fichierXMLDocument.Options.FormatEnveloppe))
					{
						throw new ActionLOGIDOCException("Le format de l'enveloppe n'est pas défini ou correctement défini.");
					}
				}

				fichierXMLDocument.Options.IdentifiantFondPage = procedureTraitement.RemplacerVariables(this.identifiantFondPage).Trim();
				// Optional, and at most 10 characters when set.
				if (fichierXMLDocument.Options.IdentifiantFondPage != "" && fichierXMLDocument.Options.IdentifiantFondPage.Length > 10)
				{
					throw new ActionLOGIDOCException("L'identification du fond de page à utiliser dépasse 10 caractères.");
				}

				// Only 0, 3, 5 and 10 pass; upper-casing has no effect on these digits.
				fichierXMLDocument.Options.Archivage = procedureTraitement.RemplacerVariables(this.archivage).Trim().ToUpper();
				if (!new List<string>(new[] { "0", "3", "5", "10" }).Contains(fichierXMLDocument.Options.Archivage))
				{
					throw new ActionLOGIDOCException("La durée d'archivage n'est pas définie ou correctement définie.");
				}

				fichierXMLDocument.Options.RestitutionGED = procedureTraitement.RemplacerVariables(this.restitutionGED).Trim().ToUpper();
				if (!new List<string>(new[] { "0", "1" }).Contains(fichierXMLDocument.Options.RestitutionGED))
				{
					throw new ActionLOGIDOCException("Le mode de restitution GED n'est pas défini ou correctement défini.");
				}

				// Free information is expanded but not trimmed, so surrounding spaces are kept in
				// the XML.
				fichierXMLDocument.Options.InformationLibre1 = procedureTraitement.RemplacerVariables(this.informationLibre1);

				fichierXMLDocument.Options.InformationLibre2 = procedureTraitement.RemplacerVariables(this.informationLibre2);

				fichierXMLDocument.Options.InformationLibre3 = procedureTraitement.RemplacerVariables(this.informationLibre3);

				fichierXMLDocument.Options.InformationLibre4 = procedureTraitement.RemplacerVariables(this.informationLibre4);

				// The e-mail address is written whatever the channel, and its format is not
				// checked.
				fichierXMLDocument.Options.Courriel.Destinataire = this.procedureTraitement.RemplacerVariables(this.destinataireEmail).Trim();

				// The first address setting is split on Environment.NewLine with empty entries
				// kept, so blank lines keep their positions; each line is then trimmed.
				string[] lignesAdresse = procedureTraitement.RemplacerVariables(this.destinataireAdresse1).Split(new[] { System.Environment.NewLine }, StringSplitOptions.None);
				for (int i = 0; i < lignesAdresse.Length; i++)
				{
					lignesAdresse[i] = lignesAdresse[i].Trim();
				}

				string[] lignes = new string[6];
				lignes[0] = "";
				// Split always returns at least one element, so slot 0 always receives the first
				// line, possibly empty.
				if (lignesAdresse.Length > 0)
				{
					lignes[0] = lignesAdresse[0];
				}
				lignes[1] = procedureTraitement.RemplacerVariables(this.destinataireAdresse2).Trim();
				lignes[2] = procedureTraitement.RemplacerVariables(this.destinataireAdresse3).Trim();
				lignes[3] = procedureTraitement.RemplacerVariables(this.destinataireAdresse4).Trim();
				lignes[4] = procedureTraitement.RemplacerVariables(this.destinataireAdresse5).Trim();
				lignes[5] = procedureTraitement.RemplacerVariables(this.destinataireAdresse6).Trim();

				// The seventh setting is the default country, which the parsing below may
				// override.
				string pays = procedureTraitement.RemplacerVariables(this.destinataireAdresse7).Trim();

				// Automatic distribution happens only when the first setting spans several lines
				// and settings 2 to 6 are all empty. Otherwise the explicit settings are used as
				// they are.
				if (lignesAdresse.Length > 1 && lignes[1] == "" && lignes[2] == "" && lignes[3] == "" && lignes[4] == "" && lignes[5] == "")
				{
					// Matches a line containing five digits followed by whitespace, such as 75001
					// PARIS. The search runs upwards, so the lowest such line wins.
					Regex expression = new Regex(@"\d{5}\s.*");
					bool affected = false;
					// With lines Name / 12 rue X / 75001 PARIS / FRANCE, i=3 fails and i=2
					// matches. Slot 5 becomes 75001 PARIS, the postal code 75001 and the country
					// FRANCE, taken from the next line, and slot 1 receives 12 rue X.
					for (int i = lignesAdresse.Length - 1; i >= 0; i--)
					{
						if (expression.IsMatch(lignesAdresse[i]))
						{
							lignes[5] = lignesAdresse[i];
							// CodePostal is set only here. Otherwise it stays null and
							// XmlSerializer leaves the ZipCode attribute out.
							fichierXMLDocument.Options.CodePostal = lignes[5].Substring(0, 5);
							// The line right after the postal line, when present and non-empty, is
							// taken as the country.
							if (i < lignesAdresse.Length - 1 && lignesAdresse[i + 1] != "")
							{
								pays = lignesAdresse[i + 1];
							}
							// Lines between the first line and the postal line are copied into the
							// slots with the same index.
							for (int j = 1; j < i && j < 6; j++)
							{
								lignes[j] = lignesAdresse[j];
							}
							affected = true;
							break;
						}
					}
					if (!affected)
					{
						for (int i = 1; i < lignesAdresse.Length - 1 && i < 6; i++)
						{
							lignes[i] = lignesAdresse[i];
						}
						for (int i = lignesAdresse.Length - 1; i >= 0; i--)
						{
							if (lignesAdresse[i] != "")
							{
								if (!CodesPays.ContainsKey(lignesAdresse[i].ToUpper()))
								{
									// An unknown last line leaves the default country from the
									// seventh setting in place.
									break;
								}
								pays = lignesAdresse[i];
								break;
							}
						}
					}
				}

				// Upper-cased so that the FRANCE test and the CodesPays lookup below match the
				// table's upper-case keys.
				pays = pays.ToUpper();

				if (lignes[0] == "" || lignes[5] == "" && pays == "FRANCE" || pays == "")
				{
					throw new ActionLOGIDOCException("La première ligne d'adresse, le code postal et la ville, ou le pays du destinataire ne sont pas définis.");
				}

				fichierXMLDocument.Options.Adresse.Ligne1 = lignes[0];
				fichierXMLDocument.Options.Adresse.Ligne2 = lignes[1];
				fichierXMLDocument.Options.Adresse.Ligne3 = lignes[2];
				fichierXMLDocument.Options.Adresse.Ligne4 = lignes[3];
				fichierXMLDocument.Options.Adresse.Ligne5 = lignes[4];
				fichierXMLDocument.Options.Adresse.Ligne6 = lignes[5];
				fichierXMLDocument.Options.Adresse.Ligne7 = pays;

				// An explicit country code wins; otherwise the table is consulted. Entries whose
				// value is empty, such as GRANDE-BRETAGNE, leave the code empty and make the next
				// check throw.
				fichierXMLDocument.Options.CodePays = procedureTraitement.RemplacerVariables(this.destinataireCodePays).Trim();
				if (fichierXMLDocument.Options.CodePays == "" && CodesPays.ContainsKey(pays))
				{
					fichierXMLDocument.Options.CodePays = (string)CodesPays[pays];
				}
				if (fichierXMLDocument.Options.CodePays == "")
				{
					throw new ActionLOGIDOCException("Le code pays du destinataire n'est pas défini.");
				}

				// Files after the first become annexes of the document just added, which is the
				// last one in the list. Each annex's type reflects its custom-annex flag.
				for (int i = 1; i < fichiers.Count; i++)
				{
					fichierXML.Documents[fichierXML.Documents.Count - 1].Annexes.Fichiers.Add(new FichierXMLAnnexe() { Fichier = fichiers[i].NomCible, TailleFichier = fichiers[i].Taille.ToString(), NombrePages = fichiers[i].Pages.ToString(), Type = fichiers[i].AnnexePersonnalisee ? "annexe_personnalisee" : "annexe" });
				}

				// Copies are made only after every check has passed. A target that already exists
				// is left in place, so File.Copy is never asked to replace a file.
				foreach (Fichier fichier in fichiers)
				{
					if (!File.Exists(dossierTravail + fichier.NomCible))
					{
						File.Copy(fichier.Nom, dossierTravail + fichier.NomCible);
					}
				}

				// Rewrites the whole job file, including the documents loaded by Charger.
				fichierXML.Sauver(nomFichierXML);

				// Drops the trailing backslash so the batch entry holds a plain folder path, e.g.
				// D:\Travail\42\Factures.
				if (dossierTravail.Length > 1)
				{
					dossierTravail = dossierTravail.Substring(0, dossierTravail.Length - 1);
				}

				// Registers each folder once per procedure. A later execution into the same folder
				// still adds its document to the XML, but keeps the executable, space and mode
				// from the first registration.
				if (!procedureTraitement.LOGIDOCBatches.Exists(delegate (LotDocuments ld) { return ld.DossierTravail == dossierTravail; }))
				{
					procedureTraitement.LOGIDOCBatches.Add(new LotDocuments() { DossierTravail = dossierTravail, ProgrammeLOGIDOC = programmeLOGIDOC, EspacePublication = espacePublication, Mode = mode });
				}
			}

			#endregion

			#region Sauvegarde de la définition

			/// <summary>
			/// Writes each raw, unexpanded setting into its column after the base class has written
			/// the common ones. The DataRow indexer throws if a column named by the constants is
			/// absent.
			/// </summary>
			public override void SauverDefinition(DataRow destination)
			{
				base.SauverDefinition(destination);

				destination[colonneIdentifiantDocument] = identifiantDocument;
				destination[colonneNomRequete] = nomRequete;
				destination[colonneIdentifiantDestinataire] = identifiantDestinataire;
				destination[colonneCompteCreateur] = compteCreateur;
				destination[colonneIdentifiantModele] = identifiantModele;
				destination[colonneFiliere] = filiere;
				destination[colonneWorkflow] = workflow;
				destination[colonneAffranchissement] = affranchissement;
				destination[colonneImpressionRectoVerso] = impressionRectoVerso;
				destination[colonneImpressionCouleur] = impressionCouleur;
				destination[colonneFormatEnveloppe] = formatEnveloppe;
				destination[colonneIdentifiantFondPage] = identifiantFondPage;
				destination[colonneArchivage] = archivage;
				destination[colonneRestitutionGED] = restitutionGED;
				destination[colonneInformationLibre1] = informationLibre1;
				destination[colonneInformationLibre2] = informationLibre2;
				destination[colonneInformationLibre3] = informationLibre3;
				destination[colonneInformationLibre4] = informationLibre4;
				destination[colonneDestinataireAdresse1] = destinataireAdresse1;
				destination[colonneDestinataireAdresse2] = destinataireAdresse2;
				destination[colonneDestinataireAdresse3] = destinataireAdresse3;
				destination[colonneDestinataireAdresse4] = destinataireAdresse4;
				destination[colonneDestinataireAdresse5] = destinataireAdresse5;
				destination[colonneDestinataireAdresse6] = destinataireAdresse6;
				destination[colonneDestinataireAdresse7] = destinataireAdresse7;
				destination[colonneDestinataireCodePays] = destinataireCodePays;
				destination[colonneDestinataireEmail] = destinataireEmail;
				destination[colonneDocuments] = documents;
				destination[colonneProgrammeLOGIDOC] = programmeLOGIDOC;
				destination[colonneDossierTravail] = dossierTravail;
				destination[colonneEspacePublication] = espacePublication;
				destination[colonneMode] = mode;
			}

			#endregion

			#region Chargement de la définition

			public override void ChargerDefinition(DataRow source)
			{
				base.ChargerDefinition(source);

				// string.Concat turns null or DBNull into an empty string, so a missing value
				// becomes an empty string rather than the field's default. For example, an empty
				// filiere column replaces POSTE with an empty string, which Executer then rejects.
				identifiantDocument = string.Concat(source[colonneIdentifiantDocument]);
				nomRequete = string.Concat(source[colonneNomRequete]);
				identifiantDestinataire = string.Concat(source[colonneIdentifiantDestinataire]);
				compteCreateur = string.Concat(source[colonneCompteCreateur]);
				identifiantModele = string.Concat(source[colonneIdentifiantModele]);
				filiere = string.Concat(source[colonneFiliere]);
				workflow = string.Concat(source[colonneWorkflow]);
				affranchissement = string.Concat(source[colonneAffranchissement]);
				impressionRectoVerso = string.Concat(source[colonneImpressionRectoVerso]);
				impressionCouleur = string.Concat(source[colonneImpressionCouleur]);
				formatEnveloppe = string.Concat(source[colonneFormatEnveloppe]);
				identifiantFondPage = string.Concat(source[colonneIdentifiantFondPage]);
				archivage = string.Concat(source[colonneArchivage]);
				restitutionGED = string.Concat(source[colonneRestitutionGED]);
				informationLibre1 = string.Concat(source[colonneInformationLibre1]);
				informationLibre2 = string.Concat(source[colonneInformationLibre2]);
				informationLibre3 = string.Concat(source[colonneInformationLibre3]);
				informationLibre4 = string.Concat(source[colonneInformationLibre4]);
				destinataireAdresse1 = string.Concat(source[colonneDestinataireAdresse1]);
				destinataireAdresse2 = string.Concat(source[colonneDestinataireAdresse2]);
				destinataireAdresse3 = string.Concat(source[colonneDestinataireAdresse3]);
				destinataireAdresse4 = string.Concat(source[colonneDestinataireAdresse4]);
				destinataireAdresse5 = string.Concat(source[colonneDestinataireAdresse5]);
				destinataireAdresse6 = string.Concat(source[colonneDestinataireAdresse6]);
				destinataireAdresse7 = string.Concat(source[colonneDestinataireAdresse7]);
				destinataireCodePays = string.Concat(source[colonneDestinataireCodePays]);
				destinataireEmail = string.Concat(source[colonneDestinataireEmail]);
				documents = string.Concat(source[colonneDocuments]);
				programmeLOGIDOC = string.Concat(source[colonneProgrammeLOGIDOC]);
				dossierTravail = string.Concat(source[colonneDossierTravail]);
				espacePublication = string.Concat(source[colonneEspacePublication]);
				mode = string.Concat(source[colonneMode]);
			}

			#endregion

			#region Clone

			public override Object Clone()
			{
				// The cast relies on base.Clone returning an ActionLOGIDOC. The settings are then
				// copied one by one; since strings are immutable, sharing the references is
				// enough.
				ActionLOGIDOC my = (ActionLOGIDOC)base.Clone();

				my.identifiantDocument = identifiantDocument;
				my.nomRequete = nomRequete;
				my.identifiantDestinataire = identifiantDestinataire;
				my.compteCreateur = compteCreateur;
				my.identifiantModele = identifiantModele;
				my.filiere = filiere;
				my.workflow = workflow;
				my.affranchissement = affranchissement;
				my.impressionRectoVerso = impressionRectoVerso;
				my.impressionCouleur = impressionCouleur;
				my.formatEnveloppe = formatEnveloppe;
				my.archivage = archivage;
				my.restitutionGED = restitutionGED;
				my.informationLibre1 = informationLibre1;
				my.informationLibre2 = informationLibre2;
				my.informationLibre3 = informationLibre3;
				my.informationLibre4 = informationLibre4;
				my.destinataireAdresse1 = destinataireAdresse1;
				my.destinataireAdresse2 = destinataireAdresse2;
				my.destinataireAdresse3 = destinataireAdresse3;
				my.destinataireAdresse4 = destinataireAdresse4;
				my.destinataireAdresse5 = destinataireAdresse5;
				my.destinataireAdresse6 = destinataireAdresse6;
				my.destinataireAdresse7 = destinataireAdresse7;
				my.destinataireCodePays = destinataireCodePays;
				my.destinataireEmail = destinataireEmail;
				my.documents = documents;
				my.programmeLOGIDOC = programmeLOGIDOC;
				my.dossierTravail = dossierTravail;
				my.espacePublication = espacePublication;
				my.mode = mode;

				return my;
			}

			#endregion

			#region Codes pays

			/// <summary>
			/// Maps upper-case French country names to two-letter codes. Accented and unaccented
			/// spellings and official long forms are separate keys, because the Hashtable lookup is
			/// an exact, case-sensitive match on the upper-cased text. Names mapped to an empty
			/// string count as having no code. The same keys decide whether the last address line
			/// is taken as a country.
			/// </summary>
			private static Hashtable CodesPays = new Hashtable()
			{
				{ "AFGHANISTAN", "AF" },
				{ "AFRIQUE DU SUD", "ZA" },
				{ "ALAND", "AX" },
				{ "ALAND, ILES", "AX" },
				{ "ÅLAND, ÎLES", "AX" },
				{ "ALBANIE", "AL" },
				{ "ALGÉRIE", "DZ" },
				{ "ALGERIE", "DZ" },
				{ "ALLEMAGNE", "DE" },
				{ "ANDORRE", "AD" },
				{ "ANGLETERRE", "" },
				{ "ANGOLA", "AO" },
				{ "ANGUILLA", "AI" },
				{ "ANTARCTIQUE", "AQ" },
				{ "ANTIGUA ET BARBUDA", "AG" },
				{ "ANTIGUA-ET-BARBUDA", "AG" },
				{ "ARABIE SAOUDITE", "SA" },
				{ "ARGENTINE", "AR" },
				{ "ARMENIE", "AM" },
				{ "ARMÉNIE", "AM" },
				{ "ARUBA", "AW" },
				{ "AUSTRALIE", "AU" },
				{ "AUTRICHE", "AT" },
				{ "AZERBAIDJAN", "AZ" },
				{ "AZERBAÏDJAN", "AZ" },
				{ "BAHAMAS", "BS" },
				{ "BAHREÏN", "BH" },
				{ "BAHREIN", "BH" },
				{ "BANGLADESH", "BD" },
				{ "BARBADE", "BB" },
				{ "BELARUS", "BY" },
				{ "BÉLARUS", "BY" },
				{ "BELGIQUE", "BE" },
				{ "BELIZE", "BZ" },
				{ "BENIN", "BJ" },
				{ "BÉNIN", "BJ" },
				{ "BERMUDES", "BM" },
				{ "BHOUTAN", "BT" },
				{ "BOLIVIE", "BO" },
				{ "BOLIVIE, L'ÉTAT PLURINATIONAL DE", "BO" },
				{ "BONAIRE", "BQ" },
				{ "BONAIRE, SAINT-EUSTACHE ET SABA", "BQ" },
				{ "BOSNIE HERZEGOVINE", "BA" },
				{ "BOSNIE-HERZÉGOVINE", "BA" },
				{ "BOTSWANA", "BW" },
				{ "BOUVET", "BV" },
				{ "BOUVET, ILE", "BV" },
				{ "BOUVET, ÎLE", "BV" },
				{ "BRESIL", "BR" },
				{ "BRÉSIL", "BR" },
				{ "BRUNEI", "BN" },
				{ "BRUNÉI", "BN" },
				{ "BRUNEI DARUSSALAM", "BN" },
				{ "BRUNÉI DARUSSALAM", "BN" },
				{ "BULGARIE", "BG" },
				{ "BURKINA FASO", "BF" },
				{ "BURUNDI", "BI" },
				{ "CAÏMANES, ÎLES", "KY" },
				{ "CAMBODGE", "KH" },
				{ "CAMEROUN", "CM" },
				{ "CANADA", "CA" },
				{ "CAP-VERT", "CV" },
				{ "CAP VERT", "CV" },
				{ "CENTRAFRICAINE", "CF" },
				{ "CENTRAFRICAINE, RÉPUBLIQUE", "CF" },
				{ "CHILI", "CL" },
				{ "CHINE", "CN" },
				{ "CHRISTMAS", "CX" },
				{ "CHRISTMAS, ÎLE", "CX" },
				{ "CHYPRE", "CY" },
				{ "COCOS (KEELING), ÎLES", "CC" },
				{ "COLOMBIE", "CO" },
				{ "COMORES", "KM" },
				{ "CONGO", "CG" },
				{ "CONGO, LA RÉPUBLIQUE DÉMOCRATIQUE DU", "CD" },
				{ "COOK", "CK" },
				{ "COOK, ÎLES", "CK" },
				{ "CORÉE", "KR" },
				{ "CORÉE, RÉPUBLIQUE DE", "KR" },
				{ "CORÉE, RÉPUBLIQUE POPULAIRE DÉMOCRATIQUE DE", "KP" },
				{ "COSTA RICA", "CR" },
				{ "CÔTE D'IVOIRE", "CI" },
				{ "COTE D IVOIRE", "CI" },
				{ "CROATIE", "HR" },
				{ "CUBA", "CU" },
				{ "CURAÇAO", "CW" },
				{ "CURACAO", "CW" },
				{ "DANEMARK", "DK" },
				{ "DJIBOUTI", "DJ" },
				{ "DOMINIQUE", "DM" },
				{ "DOMINICAINE, RÉPUBLIQUE", "DO" },
				{ "ÉGYPTE", "EG" },
				{ "EGYPTE", "EG" },
				{ "EL SALVADOR", "SV" },
				{ "ÉMIRATS ARABES UNIS", "AE" },
				{ "ÉQUATEUR", "EC" },
				{ "ÉRYTHRÉE", "ER" },
				{ "ESPAGNE", "ES" },
				{ "ESTONIE", "EE" },
				{ "ÉTATS-UNIS", "US" },
				{ "ÉTATS UNIS", "US" },
				{ "ETATS-UNIS", "US" },
				{ "ETATS UNIS", "US" },
				{ "ÉTHIOPIE", "ET" },
				{ "FALKLAND", "FK" },
				{ "FALKLAND, ÎLES (MALVINAS)", "FK" },
				{ "FÉROÉ", "FO" },
				{ "FÉROÉ, ÎLES", "FO" },
				{ "FIDJI", "FJ" },
				{ "FINLANDE", "FI" },
				{ "FRANCE", "FR" },
				{ "GABON", "GA" },
				{ "GAMBIE", "GM" },
				{ "GÉORGIE", "GE" },
				{ "GÉORGIE DU SUD ET LES ÎLES SANDWICH DU SUD", "GS" },
				{ "GHANA", "GH" },
				{ "GIBRALTAR", "GI" },
				{ "GRANDE-BRETAGNE", "" },
				{ "GRANDE BRETAGNE", "" },
				{ "GRÈCE", "GR" },
				{ "GRECE", "GR" },
				{ "GRENADE", "GD" },
				{ "GROENLAND", "GL" },
				{ "GUADELOUPE", "GP" },
				{ "GUAM", "GU" },
				{ "GUATEMALA", "GT" },
				{ "GUERNESEY", "GG" },
				{ "GUINÉE", "GN" },
				{ "GUINÉE-BISSAU", "GW" },
				{ "GUINÉE ÉQUATORIALE", "GQ" },
				{ "GUYANA", "GY" },
				{ "GUYANE FRANÇAISE", "GF" },
				{ "HAÏTI", "HT" },
				{ "HEARD ET MC DONALD, ÎLES", "HM" },
				{ "HEARD, ÎLE ET MCDONALD, ÎLES", "HM" },
				{ "HONDURAS", "HN" },
				{ "HONG-KONG", "HK" },
				{ "HONGRIE", "HU" },
				{ "ILE BOUVET", "BV" },
				{ "ILE CHRISTMAS", "CX" },
				{ "ÎLE DE MAN", "IM" },
				{ "ILE NORFOLK", "NF" },
				{ "ILES ALAND", "AX" },
				{ "ILES CAIMANES", "KY" },
				{ "ILES COCOS", "CC" },
				{ "ILES COCOS (KEELING)", "CC" },
				{ "ILES COOK", "CK" },
				{ "ILES FALKLAND", "FK" },
				{ "ILES FEROE", "FO" },
				{ "ILES HEARD", "HM" },
				{ "ILES KEELING", "" },
				{ "ILES MARIANNES DU NORD", "MP" },
				{ "ILES MARSHALL", "MH" },
				{ "ILES MCDONALD", "" },
				{ "ILES SALOMON", "" },
				{ "ILES TURKS", "TC" },
				{ "ILES TURKS ET CAIQUES", "TC" },
				{ "ÎLES MINEURES ÉLOIGNÉES DES ÉTATS-UNIS", "UM" },
				{ "ÎLES VIERGES BRITANNIQUES", "VG" },
				{ "ÎLES VIERGES DES ÉTATS-UNIS", "VI" },
				{ "INDE", "IN" },
				{ "INDONÉSIE", "ID" },
				{ "INDONESIE", "ID" },
				{ "IRAN", "IR" },
				{ "IRAN, RÉPUBLIQUE ISLAMIQUE D'", "IR" },
				{ "IRAQ", "IQ" },
				{ "IRLANDE", "IE" },
				{ "ISLANDE", "IS" },
				{ "ISRAËL", "IL" },
				{ "ITALIE", "IT" },
				{ "JAMAÏQUE", "JM" },
				{ "JAPON", "JP" },
				{ "JORDANIE", "JO" },
				{ "KAZAKHSTAN", "KZ" },
				{ "KENYA", "KE" },
				{ "KIRGHIZISTAN", "KG" },
				{ "KIRIBATI", "KI" },
				{ "KOWEÏT", "KW" },
				{ "KOWEIT", "KW" },
				{ "LA REPUBLIQUE DEMOCRATIQUE DU CONGO", "CD" },
				{ "LAOS", "LA" },
				{ "LAO", "LA" },
				{ "LAO, RÉPUBLIQUE DÉMOCRATIQUE POPULAIRE", "LA" },
				{ "LESOTHO", "LS" },
				{ "LETTONIE", "LV" },
				{ "LIBAN", "LB" },
				{ "LIBÉRIA", "LR" },
				{ "LIBYE", "LY" },
				{ "LIBYENNE, JAMAHIRIYA ARABE", "LY" },
				{ "LIECHTENSTEIN", "LI" },
				{ "LITUANIE", "LT" },
				{ "LUXEMBOURG", "LU" },
				{ "MACAO", "MO" },
				{ "MACÉDOINE, L'EX-RÉPUBLIQUE YOUGOSLAVE DE", "MK" },
				{ "MACÉDOINE", "MK" },
				{ "MADAGASCAR", "MG" },
				{ "MALAISIE", "MY" },
				{ "MALAWI", "MW" },
				{ "MALDIVES", "MV" },
				{ "MALI", "ML" },
				{ "MALTE", "MT" },
				{ "MARIANNES DU NORD, ÎLES", "MP" },
				{ "MARIANNES SEPTENTRIONALES", "MP" },
				{ "MAROC", "MA" },
				{ "MARSHALL", "MH" },
				{ "MARTINIQUE", "MQ" },
				{ "MAURICE", "MU" },
				{ "MAURITANIE", "MR" },
				{ "MAYOTTE", "YT" },
				{ "MEXIQUE", "MX" },
				{ "MICRONÉSIE", "FM" },
				{ "MICRONÉSIE, ÉTATS FÉDÉRÉS DE", "FM" },
				{ "MOLDAVIE", "MD" },
				{ "MOLDOVA, RÉPUBLIQUE DE", "MD" },
				{ "MONACO", "MC" },
				{ "MONTÉNÉGRO", "ME" },
				{ "MONGOLIE", "MN" },
				{ "MONTSERRAT", "MS" },
				{ "MOZAMBIQUE", "MZ" },
				{ "MYANMAR", "MM" },
				{ "NAMIBIE", "NA" },
				{ "NAURU", "NR" },
				{ "NÉPAL", "NP" },
				{ "NICARAGUA", "NI" },
				{ "NIGER", "NE" },
				{ "NIGÉRIA", "NG" },
				{ "NIOUÉ", "NU" },
				{ "NIUÉ", "NU" },
				{ "NORFOLK, ÎLE", "NF" },
				{ "NORVÈGE", "NO" },
				{ "NORVEGE", "NO" },
				{ "NOUVELLE-CALÉDONIE", "NC" },
				{ "NOUVELLE-ZÉLANDE", "NZ" },
				{ "OCÉAN INDIEN", "IO" },
				{ "OCÉAN INDIEN, TERRITOIRE BRITANNIQUE DE L'", "IO" },
				{ "OMAN", "OM" },
				{ "OUGANDA", "UG" },
				{ "OUZBÉKISTAN", "UZ" },
				{ "PAKISTAN", "PK" },
				{ "PALAOS", "PW" },
				{ "PALESTINE", "PS" },
				{ "PALESTINIEN OCCUPÉ, TERRITOIRE", "PS" },
				{ "PANAMA", "PA" },
				{ "PAPOUASIE-NOUVELLE-GUINÉE", "PG" },
				{ "PARAGUAY", "PY" },
				{ "PAYS-BAS", "NL" },
				{ "PAYS BAS", "NL" },
				{ "PÉROU", "PE" },
				{ "PHILIPPINES", "PH" },
				{ "PITCAIRN", "PN" },
				{ "POLOGNE", "PL" },
				{ "POLYNÉSIE FRANÇAISE", "PF" },
				{ "PORTO RICO", "PR" },
				{ "PORTUGAL", "PT" },
				{ "QATAR", "QA" },
				{ "REPUBLIQUE CENTRAFRICAINE", "CF" },
				{ "REPUBLIQUE DE COREE", "KR" },
				{ "REPUBLIQUE DE MOLDOVA", "MD" },
				{ "REPUBLIQUE DEMOCRATIQUE POPULAIRE DU LAO", "LA" },
				{ "REPUBLIQUE DOMINICAINE", "DO" },
				{ "REPUBLIQUE DU CONGO", "CG" },
				{ "REPUBLIQUE ISLAMIQUE D IRAN", "IR" },
				{ "REPUBLIQUE TCHEQUE", "CZ" },
				{ "RÉPUBLIQUE TCHÈQUE", "CZ" },
				{ "RÉUNION", "RE" },
				{ "ROUMANIE", "RO" },
				{ "ROYAUME-UNI", "GB" },
				{ "ROYAUME UNI", "GB" },
				{ "RUSSIE", "RU" },
				{ "RWANDA", "RW" },
				{ "SAHARA OCCIDENTAL", "EH" },
				{ "SAINT-BARTHÉLEMY", "BL" },
				{ "SAINTE-HÉLÈNE", "SH" },
				{ "SAINTE-HÉLÈNE, ASCENSION ET TRISTAN DA CUNHA", "SH" },
				{ "SAINTE-LUCIE", "LC" },
				{ "SAINT-KITTS-ET-NEVIS", "KN" },
				{ "SAINT-MARIN", "SM" },
				{ "SAINT-MARTIN (PARTIE NÉERLANDAISE)", "SX" },
				{ "SAINT-MARTIN (PARTIE FRANÇAISE)", "MF" },
				{ "SAINT-PIERRE-ET-MIQUELON", "PM" },
				{ "SAINT PIERRE ET MIQUELON", "PM" },
				{ "SAINT-SIÈGE", "VA" },
				{ "SAINT-SIÈGE (ÉTAT DE LA CITÉ DU VATICAN)", "VA" },
				{ "SAINT-VINCENT-ET-LES GRENADINES", "VC" },
				{ "SALOMON", "SB" },
				{ "SAMOA", "WS" },
				{ "SAMOA AMÉRICAINES", "AS" },
				{ "SAO TOMÉ-ET-PRINCIPE", "ST" },
				{ "SÉNÉGAL", "SN" },
				{ "SERBIE", "RS" },
				{ "SEYCHELLES", "SC" },
				{ "SIERRA LEONE", "SL" },
				{ "SINGAPOUR", "SG" },
				{ "SLOVAQUIE", "SK" },
				{ "SLOVÉNIE", "SI" },
				{ "SOMALIE", "SO" },
				{ "SOUDAN", "SD" },
				{ "SRI LANKA", "LK" },
				{ "SUÈDE", "SE" },
				{ "SUEDE", "SE" },
				{ "SUISSE", "CH" },
				{ "SURINAME", "SR" },
				{ "SVALBARD ET ÎLE JAN MAYEN", "SJ" },
				{ "SWAZILAND", "SZ" },
				{ "SYRIE", "SY" },
				{ "SYRIENNE, RÉPUBLIQUE ARABE", "SY" },
				{ "TADJIKISTAN", "TJ" },
				{ "TAÏWAN", "TW" },
				{ "TAIWAN", "TW" },
				{ "TAÏWAN, PROVINCE DE CHINE", "TW" },
				{ "TANZANIE", "TZ" },
				{ "TANZANIE, RÉPUBLIQUE-UNIE DE", "TZ" },
				{ "TCHAD", "TD" },
				{ "TCHÈQUE", "CZ" },
				{ "TCHÈQUE, RÉPUBLIQUE", "CZ" },
				{ "TCHEQUE, RÉPUBLIQUE", "CZ" },
				{ "TERRES AUSTRALES FRANÇAISES", "TF" },
				{ "TERRITOIRE PALESTINIEN OCCUPE", "PS" },
				{ "THAÏLANDE", "TH" },
				{ "TIMOR-LESTE", "TL" },
				{ "TOGO", "TG" },
				{ "TOKÉLAOU", "TK" },
				{ "TOKELAU", "TK" },
				{ "TONGA", "TO" },
				{ "TRINITÉ-ET-TOBAGO", "TT" },
				{ "TUNISIE", "TN" },
				{ "TURKMÉNISTAN", "TM" },
				{ "TURKS ET CAÏQUES", "TC" },
				{ "TURKS ET CAÏQUES, ÎLES", "TC" },
				{ "TURQUIE", "TR" },
				{ "TUVALU", "TV" },
				{ "UKRAINE", "UA" },
				{ "URUGUAY", "UY" },
				{ "USA", "US" },
				{ "U.S.A.", "US" },
				{ "VANUATU", "VU" },
				{ "VATICAN", "VA" },
				{ "VENEZUELA", "VE" },
				{ "VENEZUELA, RÉPUBLIQUE BOLIVARIENNE DU", "VE" },
				{ "VIET NAM", "VN" },
				{ "WALLIS ET FUTUNA", "WF" },
				{ "YÉMEN", "YE" },
				{ "ZAMBIE", "ZM" },
				{ "ZIMBABWE", "ZW" }
			};

			#endregion

			#region Classe pour générer le fichier xml

			/// <summary>
			/// Fichier d'échange LOGIDOC
			/// </summary>
			[XmlRoot("job")]
			public class FichierXML
			{
				/// <summary>
				/// Constructeur
				/// </summary>
				public FichierXML()
				{
					// XmlSerializer also runs this constructor before reading a file, so these
					// defaults are replaced by any attribute present in the loaded job. A new file
					// gets its creation time in dd/MM/yyyy HH:mm:ss format.
					this.IdentificationFichier = "";
					this.Date = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
					this.Type = "Création";
					this.Version = "1.4";
					// A new job starts with an empty, non-null list, which Executer counts and
					// appends to straight away.
					this.Documents = new List<FichierXMLDocument>();
				}

				/// <summary>
				/// Identification unique du fichier
				/// </summary>
				[XmlAttribute("JobMsn")]
				public string IdentificationFichier
				{
					get; set;
				}

				/// <summary>
				/// Nom du fichier XML
				/// </summary>
				[XmlAttribute("JobPath")]
				public string NomFichierXML
				{
					// Charger overwrites this with the bare file name after every load, so any
					// stored JobPath value is replaced.
					get;
					set;
				}

				/// <summary>
				/// Nom du serveur générant le fichier
				/// </summary>
				[XmlAttribute("ServerName")]
				public string NomServeur
				{
					get; set;
				}

				/// <summary>
				/// Date génération du fichier
				/// </summary>
				[XmlAttribute("JobDate")]
				public string Date
				{
					get; set;
				}

				/// <summary>
				/// Type du fichier
				/// </summary>
				[XmlAttribute("Type")]
				public string Type
				{
					get; set;
				}

				/// <summary>
				/// Version du fichier
				/// </summary>
				[XmlAttribute("Version")]
				public string Version
				{
					get; set;
				}

				/// <summary>
				/// Documents principaux
				/// </summary>
				[XmlElement("document")]
				public List<FichierXMLDocument> Documents
				{
					get; set;
				}

				/// <summary>
				/// Charger un fichier au format xml
				/// </summary>
				/// <param name="nomFichier">Nom du fichier xml</param>
				/// <returns>Le fichier  au format LOGIDOC</returns>
				public static FichierXML Charger(string nomFichier)
				{
					// A missing file yields a new, empty job. An existing one is read as
					// ISO-8859-1, the same encoding Sauver writes, and malformed XML makes
					// Deserialize throw out of this method.
					StreamReader lecteur = null;
					FichierXML fichier = null;
					if (File.Exists(nomFichier))
					{
						try
						{
							lecteur = new StreamReader(nomFichier, Encoding.GetEncoding("ISO-8859-1"));
							fichier = new XmlSerializer(typeof(FichierXML)).Deserialize(lecteur) as FichierXML;
							lecteur.Close();
						}
						finally
						{
							if (lecteur != null)
							{
								lecteur.Close();
							}
						}
					}
					else
					{
						fichier = new FichierXML();
					}

					// Set on both paths, so a new job and a reloaded job both carry the current
					// file name.
					fichier.NomFichierXML = new FileInfo(nomFichier).Name;

					return fichier;
				}

				/// <summary>
				/// Sauvegader le fichier xml
				/// </summary>
				/// <param name="nomFichier">Nom du fichier xml</param>
				public void Sauver(string nomFichier)
				{
					StreamWriter editeur = null;
					try
					{
						// Passing false overwrites rather than appends, so the file always holds
						// exactly one serialized job. The finally block closes the writer even if
						// serialization throws.
						editeur = new StreamWriter(nomFichier, false, Encoding.GetEncoding("ISO-8859-1"));
						new XmlSerializer(typeof(FichierXML)).Serialize(editeur, this);
					}
					finally
					{
						if (editeur != null)
						{
							editeur.Close();
						}
					}
				}
			}

			/// <summary>
			/// Document d'un fichier xml LOGIDOC
			/// </summary>
			public class FichierXMLDocument
			{
				/// <summary>
				/// Empty-string defaults mean unset attributes are written as empty rather than
				/// left out. Options and Annexes are created here so Executer can fill them
				/// directly.
				/// </summary>
				public FichierXMLDocument()
				{
					this.IdentifiantDocument = "";
					this.IdentifiantRequete = "";
					this.IdentifiantDestinataire = "";
					this.TailleFichier = "";
					this.NombrePages = "";
					this.CompteCreateur = "";
					this.IdentifiantModele = "";
					this.Fichier = "";
					this.Options = new FichierXmlOptions();
					this.Annexes = new FichierXMLAnnexes();
				}

				/// <summary>
				/// Identifiant du document
				/// </summary>
				[XmlAttribute("IdDoc")]
				public string IdentifiantDocument
				{
					get; set;
				}

				/// <summary>
				/// Identifiant de la requête d'impression
				/// </summary>
				[XmlAttribute("DocMsn")]
				public string IdentifiantRequete
				{
					get; set;
				}

				/// <summary>
				/// Nom de l'ordinateur ayant généré le fichier xml
				/// </summary>
				[XmlAttribute("ComputerName")]
				public string IdentifiantOrdinateur
				{
					get; set;
				}

				/// <summary>
				/// Identifiant du destinataire du fichier
				/// </summary>
				[XmlAttribute("IdDest")]
				public string IdentifiantDestinataire
				{
					get; set;
				}

				/// <summary>
				/// Taille du fichier pdf
				/// </summary>
				[XmlAttribute("Size")]
				public string TailleFichier
				{
					get; set;
				}
				
				/// <summary>
				/// Nombre de pages du fichier PDF
				/// </summary>
				[XmlAttribute("NbPages")]
				public string NombrePages
				{
					get; set;
				}

				/// <summary>
				/// Compte du fichier créateur
				/// </summary>
				[XmlAttribute("Creator")]
				public string CompteCreateur
				{
					get; set;
				}

				/// <summary>
				/// Identifiant du modèle prédéfini
				/// </summary>
				[XmlAttribute("Modele_Name")]
				public string IdentifiantModele
				{
					get; set;
				}

				/// <summary>
				/// Nom du fichier PDF
				/// </summary>
				[XmlAttribute("DocName")]
				public string Fichier
				{
					get; set;
				}

				/// <summary>
				/// Options du document principal pour LOGIDOC
				/// </summary>
				[XmlElement("options")]
				public FichierXmlOptions Options
				{
					get; set;
				}

				/// <summary>
				/// Documents annexes
				/// </summary>
				[XmlElement("annexes")]
				public FichierXMLAnnexes Annexes
				{
					get; set;
				}

			}

			/// <summary>
			/// Options d'un document principal pour LOGIDOC
			/// </summary>
			public class FichierXmlOptions
			{
				/// <summary>
				/// For a new object every option except CodePostal starts as an empty string, so
				/// only ZipCode can be missing from the serialized options element. Courriel and
				/// Adresse are created here for Executer to fill.
				/// </summary>
				public FichierXmlOptions()
				{
					this.Filiere = "";
					this.Workflow = "";
					this.Affranchissement = "";
					this.ImpressionRectoVerso = "";
					this.ImpressionCouleur = "";
					this.FormatEnveloppe = "";
					this.IdentifiantFondPage = "";
					this.Archivage = "";
					this.RestitutionGED = "";
					this.CodePays = "";
					this.CodePays = "";
					this.InformationLibre0 = "";
					this.InformationLibre1 = "";
					this.InformationLibre2 = "";
					this.InformationLibre3 = "";
					this.InformationLibre4 = "";
					this.Courriel = new FichierXMLCourriel();
					this.Adresse = new FichierXMLAdresse();
				}

				/// <summary>
				/// Type de filière
				/// </summary>
				[XmlAttribute("Filiere")]
				public string Filiere
				{
					get; set;
				}

				/// <summary>
				/// Utilisation du workflow
				/// </summary>
				[XmlAttribute("Workflow")]
				public string Workflow
				{
					get; set;
				}

				/// <summary>
				/// Type d'envoi POSTE
				/// </summary>
				[XmlAttribute("Urgency")]
				public string Affranchissement
				{
					get; set;
				}

				/// <summary>
				/// Mode d'impression du document
				/// </summary>
				[XmlAttribute("Recto")]
				public string ImpressionRectoVerso
				{
					get; set;
				}

				/// <summary>
				/// Couleur d'impression du document
				/// </summary>
				[XmlAttribute("Color")]
				public string ImpressionCouleur
				{
					get; set;
				}

				/// <summary>
				/// Format enveloppe pour le type POSTE
				/// </summary>
				[XmlAttribute("Wrap")]
				public string FormatEnveloppe
				{
					get; set;
				}

				/// <summary>
				/// Identifiant de la fond de page pour le document
				/// </summary>
				[XmlAttribute("FDP")]
				public string IdentifiantFondPage
				{
					get; set;
				}

				/// <summary>
				/// Archivage envois
				/// </summary>
				[XmlAttribute("Archiving")]
				public string Archivage
				{
					get; set;
				}

				/// <summary>
				/// Code restitution GED
				/// </summary>
				[XmlAttribute("GED")]
				public string RestitutionGED
				{
					get; set;
				}

				/// <summary>
				/// Code postal du destinataire
				/// </summary>
				[XmlAttribute("ZipCode")]
				public string CodePostal
				{
					get; set;
				}

				/// <summary>
				/// Code pays du destinataire
				/// </summary>
				[XmlAttribute("CountryCode")]
				public string CodePays
				{
					get; set;
				}

				/// <summary>
				/// Information libre 0
				/// </summary>
				[XmlAttribute("Filler1")]
				public string InformationLibre0
				{
					// Executer fills InformationLibre1 to 4, which serialize as Filler2 to
					// Filler5. This one, Filler1, keeps its empty default for documents built
					// there.
					get; set;
				}

				/// <summary>
				/// Information libre 1
				/// </summary>
				[XmlAttribute("Filler2")]
				public string InformationLibre1
				{
					get; set;
				}

				/// <summary>
				/// Information libre 2
				/// </summary>
				[XmlAttribute("Filler3")]
				public string InformationLibre2
				{
					get; set;
				}

				/// <summary>
				/// Information libre 3
				/// </summary>
				[XmlAttribute("Filler4")]
				public string InformationLibre3
				{
					get; set;
				}

				/// <summary>
				/// Information libre 4
				/// </summary>
				[XmlAttribute("Filler5")]
				public string InformationLibre4
				{
					get; set;
				}

				/// <summary>
				/// Courriel
				/// </summary>
				[XmlElement("courriel")]
				public FichierXMLCourriel Courriel
				{
					get; set;
				}

				/// <summary>
				/// Adresse
				/// </summary>
				[XmlElement("adresse")]
				public FichierXMLAdresse Adresse
				{
					get; set;
				}
			}
			
			/// <summary>
			/// Informations du courriel pour le type DEMAT
			/// </summary>
			public class FichierXMLCourriel
			{
				/// <summary>
				/// For documents built by Executer only Destinataire is filled. The copy,
				/// blind-copy, subject and message attributes are written with these empty
				/// defaults.
				/// </summary>
				public FichierXMLCourriel()
				{
					this.Destinataire = "";
					this.CopieA = "";
					this.CopieCacheeA = "";
					this.Objet = "";
					this.Message = "";
				}

				/// <summary>
				/// Courriel du destinataire
				/// </summary>
				[XmlAttribute("MailDest")]
				public string Destinataire
				{
					get; set;
				}

				/// <summary>
				/// Liste des courriels en copie à
				/// </summary>
				[XmlAttribute("MailCC")]
				public string CopieA
				{
					get; set;
				}

				/// <summary>
				/// Liste des courriels en copie cachée
				/// </summary>
				[XmlAttribute("MailCCI")]
				public string CopieCacheeA
				{
					get; set;
				}

				/// <summary>
				/// Objet du courriel
				/// </summary>
				[XmlAttribute("MailObject")]
				public string Objet
				{
					get; set;
				}

				/// <summary>
				/// Message du courriel
				/// </summary>
				[XmlAttribute("MailFiller")]
				public string Message
				{
					get; set;
				}

			}

			/// <summary>
			/// Adresse du destinataire pour le type POSTE
			/// </summary>
			public class FichierXMLAdresse
			{
				/// <summary>
				/// Executer assigns all seven lines, with Ligne7 holding the upper-cased country.
				/// </summary>
				public FichierXMLAdresse()
				{
					this.Ligne1 = "";
					this.Ligne2 = "";
					this.Ligne3 = "";
					this.Ligne4 = "";
					this.Ligne5 = "";
					this.Ligne6 = "";
					this.Ligne7 = "";
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 1
				/// </summary>
				[XmlAttribute("Ligne1")]
				public string Ligne1
				{
					get; set;
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 2
				/// </summary>
				[XmlAttribute("Ligne2")]
				public string Ligne2
				{
					get; set;
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 3
				/// </summary>
				[XmlAttribute("Ligne3")]
				public string Ligne3
				{
					get; set;
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 4
				/// </summary>
				[XmlAttribute("Ligne4")]
				public string Ligne4
				{
					get; set;
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 5
				/// </summary>
				[XmlAttribute("Ligne5")]
				public string Ligne5
				{
					get; set;
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 6
				/// </summary>
				[XmlAttribute("Ligne6")]
				public string Ligne6
				{
					get; set;
				}

				/// <summary>
				/// Adresse du destinataire pour le type POSTE - Ligne 7
				/// </summary>
				[XmlAttribute("Ligne7")]
				public string Ligne7
				{
					get; set;
				}
			}

			/// <summary>
			/// Liste des documents pdf
			/// </summary>
			public class FichierXMLAnnexes
			{
				/// <summary>
				/// Serialized as repeated annexe elements inside the annexes element. The list
				/// starts empty, so a document without annexes still writes an empty annexes
				/// element.
				/// </summary>
				public FichierXMLAnnexes()
				{
					this.Fichiers = new List<FichierXMLAnnexe>();
				}

				/// <summary>
				/// Liste de fichiers
				/// </summary>
				[XmlElement("annexe")]
				public List<FichierXMLAnnexe> Fichiers
				{
					get; set;
				}
			}

			/// <summary>
			/// Classe d'un document annexe d'un fichier xml LOGIDOC
			/// </summary>
			public class FichierXMLAnnexe
			{
				public FichierXMLAnnexe()
				{
					this.Fichier = "";
					// Executer sets Type to annexe_personnalisee for files flagged as custom
					// annexes and keeps annexe otherwise; it leaves Prefixe empty.
					this.Type = "annexe";
					this.Prefixe = "";
					this.TailleFichier = "";
					this.NombrePages = "";
				}

				/// <summary>
				/// Nom du fichier PDF de l'annexe
				/// </summary>
				[XmlAttribute("file")]
				public string Fichier
				{
					get; set;
				}

				/// <summary>
				/// Type d'éditique de l'annexe
				/// </summary>
				[XmlAttribute("type")]
				public string Type
				{
					get; set;
				}

				/// <summary>
				/// Code pagination en l'annexe et le document principal
				/// </summary>
				[XmlAttribute("pref")]
				public string Prefixe
				{
					get; set;
				}

				/// <summary>
				/// Taille du fichier PDF de l'annexe
				/// </summary>
				[XmlAttribute("Size")]
				public string TailleFichier
				{
					get; set;
				}

				/// <summary>
				/// Nombre de pages du fichierde l'annexe
				/// </summary>
				[XmlAttribute("NbPages")]
				public string NombrePages
				{
					get; set;
				}
			}

			#endregion
		}
	}
}
