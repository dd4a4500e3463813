using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Fusion de pages PDF
    /// </summary>
    /// <since>2011-02-25</since>
	public class ActionFusionPDF : Action
	{
        // Définition des noms des colonnes
        private const string colonneFichierPDF1="fichierPDF1";
        private const string colonneMotPasseFichierPDF1 = "motPassefichierPDF1";
        private const string colonneFichierPDF2 = "fichierPDF2";
        private const string colonneMotPasseFichierPDF2 = "motPasseFichierPDF2";
        private const string colonnePageDestination = "pageDestination";
        private const string colonneDestination = "destination";
        private const string colonneFichierCertificat = "fichierCertificat";
        private const string colonneMotPasseCertificat = "motPasseCertificat";
        private const string colonneMotifSignature = "motifSignature";
        private const string colonneLieuSignature = "lieuSignature";
        // Description du cryptage du PDF
        private const string colonneCryptage = "cryptage";
        private const string colonneMotPasseUtilisateur = "motPasseUtilisateur";
        private const string colonneMotPasseGestionnaire = "motPasseGestionnaire";
        private const string colonneInterdireCryptageMetaDonnees = "interdireCryptageMetaDonnees";
        private const string colonneInterdireImpression = "interdireImpression";
        private const string colonneInterdireModification = "interdireModification";
        private const string colonneInterdireCopie = "interdireCopie";
        private const string colonneInterdireAjout = "interdireAjout";
        private const string colonneInterdireRemplissageChamps = "interdireRemplissageChamps";
        private const string colonneInterdireExtraction = "interdireExtraction";
        private const string colonneInterdireAssemblage = "interdireAssemblage";
        private const string colonneInterdireImpressionHauteResolution = "interdireImpressionHauteResolution";

        // Variables internes
        private string fichierPDF1 = "";
        private string motPasseFichierPDF1 = "";
        private string fichierPDF2 = "";
        private string motPasseFichierPDF2 = "";
        private short pageDestination;
        private string destination="";
        private string fichierCertificat="";
        private string motPasseCertificat="";
        private string motifSignature="";
        private string lieuSignature="";
        private PDFCryptage cryptage = PDFCryptage.Aucun;
        private string motPasseUtilisateur="";
        private string motPasseGestionnaire="";
        private bool interdireImpression = false;
        private bool interdireCryptageMetaDonnees = true;
        private bool interdireModification=true;
        private bool interdireCopie=true;
        private bool interdireAjout=true;
        private bool interdireRemplissageChamps=true;
        private bool interdireExtraction = false;
        private bool interdireAssemblage=true;
        private bool interdireImpressionHauteResolution=true;

        // ---/ Constructeur
        public ActionFusionPDF()
        {
            Nature = NatureAction.FusionPDF;    // Surcharge la nature de l'action
        }

        // ---/ Représentation de l'action sous forme textuelle
        public override string ToString()
        {
            return "Action Fusion PDF";
        }

        // ---/ Accesseurs/Mutateurs
        public string FichierPDF1
        {
            get { return fichierPDF1; }
            set { fichierPDF1 = value; }
        }
        public string MotPasseFichierPDF1
        {
            get { return motPasseFichierPDF1; }
            set { motPasseFichierPDF1 = value; }
        }
        public string FichierPDF2
        {
            get { return fichierPDF2; }
            set { fichierPDF2 = value; }
        }
        public string MotPasseFichierPDF2
        {
            get { return motPasseFichierPDF2; }
            set { motPasseFichierPDF2 = value; }
        }
        /// <summary>
        /// Page où est insérée d'autre document PDF.
        /// </summary>
        /// <remarks>si pageDestination=0 alors nouveau document est placé à la fin.</remarks>
        /// <remarks>si pageDestination≥1 alors nouveau document est placé avant la page donnée.</remarks>
        public short PageDestination
        {
            get { return pageDestination; }
            set { pageDestination = value; }
        }
        /// <summary>
        /// Chemin et/ou nom du fichier PDF généré après fusion des 2 fichiers PDF.
        /// </summary>
        public string Destination
        {
            get { return destination; }
            set { destination = value; }
        }
        /// <summary>
        /// Fichier certificat numérique
        /// </summary>
        public string FichierCertificat
        {
            get { return fichierCertificat; }
            set { fichierCertificat = value; }
        }
        /// <summary>
        /// Mot de passe du certificat numérique
        /// </summary>
        public string MotPasseCertificat
        {
            get { return motPasseCertificat; }
            set { motPasseCertificat = value; }
        }
        /// <summary>
        /// Motif de signature
        /// </summary>
        public string MotifSignature
        {
            get { return motifSignature; }
            set { motifSignature = value; }
        }
        /// <summary>
        /// Lieu de signature
        /// </summary>
        public string LieuSignature
        {
            get { return lieuSignature; }
            set { lieuSignature = value; }
        }

        // ---/ Cryptage du fichier PDF
        /// <summary>
        /// Cryptage du fichier PDF généré
        /// </summary>
        public PDFCryptage Cryptage
        {
            get { return cryptage; }
            set { cryptage = value; }
        }
        /// <summary>
        /// Mot de passe pour l'utilisateur
        /// </summary>
        public string MotPasseUtilisateur
        {
            get { return motPasseUtilisateur; }
            set { motPasseUtilisateur = value; }
        }
        /// <summary>
        /// Mot de passe pour le propriétaire du document
        /// </summary>
        public string MotPasseGestionnaire
        {
            get { return motPasseGestionnaire; }
            set { motPasseGestionnaire = value; }
        }
        /// <summary>
        /// Interdire l'impression
        /// </summary>
        public bool InterdireImpression
        {
            get { return interdireImpression; }
            set { interdireImpression = value; }
        }
        /// <summary>
        /// Interdire les modifications du document
        /// </summary>
        public bool InterdireModification
        {
            get { return interdireModification; }
            set { interdireModification = value; }
        }
        /// <summary>
        /// Interdire la copie du document
        /// </summary>
        public bool InterdireCopie
        {
            get { return interdireCopie; }
            set { interdireCopie = value; }
        }
        /// <summary>
        /// Interdire l'ajout au document
        /// </summary>
        public bool InterdireAjout
        {
            get { return interdireAjout; }
            set { interdireAjout = value; }
        }
        /// <summary>
        /// Interdit toutes les actions de remplissage de champs dynamiques
        /// </summary>
        public bool InterdireRemplissageChamps
        {
            get { return interdireRemplissageChamps; }
            set { interdireRemplissageChamps = value; }
        }
        /// <summary>
        /// Interdire l'extraction
        /// </summary>
        public bool InterdireExtraction
        {
            get { return interdireExtraction; }
            set { interdireExtraction = value; }
        }
        /// <summary>
        /// Interdire l'assemblage
        /// </summary>
        public bool InterdireAssemblage
        {
            get { return interdireAssemblage; }
            set { interdireAssemblage = value; }
        }
        /// <summary>
        /// Interdit l'impression haute résolution
        /// </summary>
        public bool InterdireImpressionHauteResolution
        {
            get { return interdireImpressionHauteResolution; }
            set { interdireImpressionHauteResolution = value; }
        }
        /// <summary>
        /// Interdit le cryptage des métadonnées
        /// </summary>
        public bool InterdireCryptageMetaDonnees
        {
            get { return interdireCryptageMetaDonnees; }
            set { interdireCryptageMetaDonnees = value; }
        }
        /// <summary>
        /// Type de password
        /// </summary>
        public enum TPwdType
        {
            ptOpen = 0,
            ptOwner = 1
        }
		/// <summary>
		/// Options d'importation du PDF
		/// </summary>
		[FlagsAttribute]
		private enum TImportFlags : uint
        {
            // Predefined presets
            ifImportAll			    = 0x0FFFFFFE,	// import everything but no fonts and the page-related stuff
            ifContentOnly		    = 0x00000000,	// just the document content
            ifNoContent			    = 0x00000001,	// don't import document content (example: GUIDs only)

            // Behaviour controls
            ifImportAsPage		    = 0x80000000,	// disable char/line spacing controls (to be set by default at the moment)

            // Document data
            ifCatalogAction		    = 0x00000002,	// document catalog level actions
            ifPageActions		    = 0x00000004,	// all kinds of pages related actions 
            ifBookmarks			    = 0x00000008,	// Required for PDF/A conversion
            ifArticles			    = 0x00000010,
            ifPageLabels		    = 0x00000020,	// Required for PDF/A conversion
            ifThumbs			    = 0x00000040,	// Required for PDF/A conversion
            ifTranspGroups		    = 0x00000080,	// Required for PDF/A conversion
            ifSeparationInfo	    = 0x00000100,
            ifBoxColorInfo		    = 0x00000200,
            ifStructureTree		    = 0x00000400,	// Tag tree
            ifTransition		    = 0x00000800,	// Transition effects are to be pages can be a security risk
            ifSearchIndex		    = 0x00001000,
            ifJavaScript		    = 0x00002000,	// If script is detected a warning is shown
            ifJSActions			    = 0x00004000,	// Script attached to field objects and calculation order array
            ifDocInfo			    = 0x00008000,	// Doc 4.0 Attribute Glossary(was Title, Author, Subject, Keywords)
            ifEmbeddedFiles		    = 0x00200000,
            ifFileCollections	    = 0x00400000,

            // Annotations 
            ifAllAnnots			    = 0x009f0000,	// Required for PDF/A conversion
            ifFreeText			    = 0x00010000,
            ifTextAnnot			    = 0x00020000,	// no actions!
            ifLink				    = 0x00040000,	// no actions!
            ifStamp				    = 0x00080000,
            if3DAnnot			    = 0x00100000,
            ifOtherAnnots		    = 0x00800000,

            // Form fields
            ifFormFields		    = 0x01000000,
            ifPrepareForPDFA	    = 0x10000000,	// Things that must be changed for PDF/A, might collide with embedded font imp.
            ifEnumFonts			    = 0x20000000,
            ifAllPageObjects	    = 0x40000000,	// Only works when embedded fonts are used!	
		}

        /// <summary>
        /// Native DynaPDF entry points. Each call takes the instance handle from pdfNewPDF, and
        /// most return 0 on failure. The import functions signal errors with other values, checked
        /// where they are called.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern IntPtr pdfNewPDF();
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        static extern int pdfSetLicenseKey(IntPtr IPDF, string Value);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfDeletePDF(IntPtr IPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        static extern int pdfCreateNewPDFW(IntPtr IPDF, string OutPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        static extern int pdfOpenOutputFileW(IntPtr IPDF, string OutPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfCloseFile(IntPtr IPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        static extern int pdfCloseFileEx(IntPtr IPDF, string OpenPwd, string OwnerPwd, int KeyLen, int Restrict);
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        static extern int pdfCloseAndSignFile(IntPtr IPDF, string CertFile,
                        string Password, string Reason, string Location);
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        static extern int pdfCloseAndSignFileEx(IntPtr IPDF, string OpenPwd, string OwnerPwd,
                        int KeyLen, int Restrict, string CertFile,
                        string Password, string Reason, string Location);
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        static extern int pdfOpenImportFile(IntPtr IPDF, string FileName, TPwdType PwdType, string Password);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfCloseImportFile(IntPtr IPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        static extern int pdfSetImportFlags(IntPtr IPDF, TImportFlags Flags);
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        static extern int pdfImportPDFFile(IntPtr IPDF, int DestPage, double ScaleX, double ScaleY);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern IntPtr pdfGetErrorMessage(IntPtr IPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfFreePDF(IntPtr IPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfGetInPDFVersion(IntPtr IPDF);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfSetPDFVersion(IntPtr IPDF, int Version);
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        static extern int pdfSetDocInfoW(IntPtr IPDF, int DInfo, string Value);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfMovePage(IntPtr IPDF, int Source, int Dest);
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        static extern int pdfGetInPageCount(IntPtr IPDF);

		/// <summary>
		/// Exécuter l'action
		/// </summary>
		public override void Executer(List<Page> document)
		{
			IntPtr IPDF = IntPtr.Zero;
            string destinationLocale = "";
			try
			{
				// Créer un document
				IPDF = pdfNewPDF();
				if (IPDF.Equals(IntPtr.Zero))
				{
					throw new ActionFusionPDFException("Pas assez de mémoire.");
				}
				pdfSetLicenseKey(IPDF,Helpers.GetDynaPDF());
				if (pdfCreateNewPDFW(IPDF, null)==0)
				{
					throw new ActionFusionPDFException("Erreur lors de la création du nouveau document pdf en mémoire.");
				}
				string pdfSource1name = Moteur.ValidateFileName(this.procedureTraitement.RemplacerVariables(fichierPDF1));
				if (pdfOpenImportFile(IPDF, pdfSource1name, 
					TPwdType.ptOwner, this.procedureTraitement.RemplacerVariables(motPasseFichierPDF1))!=0)
				{
                    throw new ActionFusionPDFException("Erreur durant l'ouverture du document PDF <" + pdfSource1name + ">.");
				}
				// Everything is imported except fonts and page-related data (ifImportAll), and
				// ifImportAsPage is added on top. The same flags stay in force for every later
				// source file.
				if (pdfSetImportFlags(IPDF, TImportFlags.ifImportAll | TImportFlags.ifImportAsPage)==0)
				{
					throw new ActionFusionPDFException("Erreur durant la définition des attributs d'importation du premier document PDF.");
				}
				// The first file is imported at page 1. The return value is treated as the number
				// of pages in the result from here on, and every later page position is computed
				// from it.
				int intPageNumber = pdfImportPDFFile(IPDF, 1, 1, 1);
				if (intPageNumber<0)
				{
                    throw new ActionFusionPDFException("Erreur durant l'importation du document PDF <" + pdfSource1name + ">.");
				}
				// The version is read while the first file is still open as the import source. The
				// result is then written in the same PDF version as that first file.
				int PDFFileVersion = pdfGetInPDFVersion(IPDF);
				pdfCloseImportFile(IPDF);
				if (pdfSetPDFVersion(IPDF, PDFFileVersion)==0)
				{
					throw new ActionFusionPDFException("Erreur durant la définition de la version du document PDF résultat.");
				}
				if (pdfSetDocInfoW(IPDF, 3, "CoMPAGNoN T.A.I.")==0)
				{
					throw new ActionFusionPDFException("Erreur durant la définition de l'application de création du document.");
				}
				// Décomposer la variable fichierPDF2 en multiple ligne
				List<string> fichiersPDF2 = new List<string>();
				// fichierPDF2 may hold several lines after variable substitution, split on
				// Environment.NewLine. Blank lines are dropped, so an empty value gives no extra
				// file.
				foreach (string line in this.procedureTraitement.RemplacerVariables(fichierPDF2)
                              .Split(new string[] { Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries))
				{
					// Si motif
					if (line.Contains("*") || line.Contains("?"))
					{
						try
						{
							fichiersPDF2.AddRange(Directory.GetFiles(Path.GetDirectoryName(line), Path.GetFileName(line)));
						}
						catch
						{ }

					}
					// Sinon, un fichier donc l'existance sera vérifié plus loin
					else
					{
						// Plain names are kept even if the file does not exist. They still count
						// in fichiersPDF2.Count further down.
						fichiersPDF2.Add(line);
					}
				}
				foreach (string pdfSourceName in fichiersPDF2)
				{
					// Regarder si le fichier source existe
					string s = Moteur.ValidateFileName(pdfSourceName);
					// Missing files are skipped without error, leaving the result unchanged for
					// that name.
					if (System.IO.File.Exists(s))
					{
						if (pdfOpenImportFile(IPDF, s, 
							TPwdType.ptOwner, this.procedureTraitement.RemplacerVariables(motPasseFichierPDF2))!=0)
						{
                            throw new ActionFusionPDFException("Erreur durant l'ouverture du document PDF <" + s + ">.");
						}
						// Number of pages in the source now being imported. Existing pages are
						// shifted by this amount to make room before the insertion.
						int pageSizePDFImport2 = pdfGetInPageCount(IPDF);
						// -1 with a one-page source inserts that page before every page of the
						// document. The walk goes from the last page to the first, so positions
						// not yet handled are never shifted. Example: A B C gives A B X C, then A
						// X B X C, then X A X B X C.
						if (pageDestination==-1 && pageSizePDFImport2==1)
						{
							for (int pageParcours=intPageNumber;pageParcours>0;pageParcours--)
							{
								// Décaler les pages de 'pageSizePDFImport2' au millieu du document finale
								for (int pageDecallage=intPageNumber;pageDecallage>=pageParcours;pageDecallage--)
								{
									if (pdfMovePage(IPDF, pageDecallage, pageDecallage + pageSizePDFImport2) == 0)
									{
										throw new ActionFusionPDFException("Erreur durant le déplacement d'une page au sein du document PDF résultat.");
									}
								}
								if (pdfImportPDFFile(IPDF,pageParcours,1,1)<0)
								{
									throw new ActionFusionPDFException("Erreur durant l'importation du document PDF <" + s + ">.");
								}
								intPageNumber+=pageSizePDFImport2;
							}
						}
						else if (pageDestination==-2 && pageSizePDFImport2==1)
						{
							int pageParcours=intPageNumber+1;
							while (pageParcours>1)
							{
								if (pdfImportPDFFile(IPDF,pageParcours,1,1)<0)
								{
									throw new ActionFusionPDFException("Erreur durant l'importation du document PDF <" + s + ">.");
								}
								intPageNumber+=pageSizePDFImport2;
								pageParcours--;
								// Décaler les pages de 'pageSizePDFImport2' au millieu du document finale
								if (pageParcours>1)
								{
									for (int pageDecallage=intPageNumber;pageDecallage>=pageParcours;pageDecallage--)
									{
										if (pdfMovePage(IPDF, pageDecallage, pageDecallage + pageSizePDFImport2) == 0)
										{
											throw new ActionFusionPDFException("Erreur durant le déplacement d'une page au sein du document PDF résultat.");
										}
									}
								}
							}
						}
						else if (pageDestination==0)
						{
							// Placer les pages du PDF source à la fin du document PDF résultat
							intPageNumber = pdfImportPDFFile(IPDF, intPageNumber+1, 1, 1);
						}
						else if (pageDestination>intPageNumber)
						{
							// Placer les pages du PDF source à la fin si limite supérieure
							intPageNumber = pdfImportPDFFile(IPDF, pageDestination, 1, 1);
						}
						else
						{
							// Décaler les pages de 'pageSizePDFImport2' au millieu du document finale
							for (int pageDecallage=intPageNumber;pageDecallage>=pageDestination;pageDecallage--)
							{
								if (pdfMovePage(IPDF, pageDecallage, pageDecallage + pageSizePDFImport2) == 0)
								{
									throw new ActionFusionPDFException("Erreur durant le déplacement d'une page au sein du document PDF résultat.");
								}
							}
							if (pdfImportPDFFile(IPDF,pageDestination,1,1)<0)
							{
								throw new ActionFusionPDFException("Erreur durant l'importation du document PDF <" + s + ">.");
							}
							intPageNumber+=pageSizePDFImport2;
						}
						// The result of the imports that set the page count directly is checked
						// here.
						if (intPageNumber<0)
						{
                            throw new ActionFusionPDFException("Erreur durant l'importation du document PDF <" + s + ">.");
						}
						// Each source is closed before the next one is opened, because only one
						// import file is open at a time.
						pdfCloseImportFile(IPDF);
					}
				} // for(s in fichiersPDF2
				// The destination path has variables filled in and is validated like the sources.
				destinationLocale = Moteur.ValidateFileName(this.procedureTraitement.RemplacerVariables(destination));
                // Si des fichiers PDF sont à fusionner ou si la destination diffère de la source
                if (fichiersPDF2.Count > 0 || destinationLocale != pdfSource1name)
                {
                    // Any existing destination is deleted first, so the output never merges with
                    // an old file. The missing parent directory is created otherwise.
                    FileInfo f = new FileInfo(destinationLocale);
                    if (f.Exists)
                    {
                        f.Delete();
                    }
                    else if (!f.Directory.Exists)
                    {
                        f.Directory.Create();
                    }
                    if (pdfOpenOutputFileW(IPDF, destinationLocale) == 0)
                    {
                        throw new ActionFusionPDFException("Erreur durant la définition de l'emplacment du fichier PDF <" + destinationLocale + ">.");
                    }
                    // The output must already be set with pdfOpenOutputFileW. The close call
                    // writes the file, either plain or encrypted.
                    if (cryptage == PDFCryptage.Aucun)
                    {
                        if (pdfCloseFile(IPDF) == 0)
                        {
                            throw new ActionFusionPDFException("Erreur durant l'enregistrement du fichier PDF <" + destinationLocale + ">.");
                        }
                    }
                    else
                    {
                        // Restriction mask built as a sum of independent bits (4, 8, 16, 32, 256,
                        // 512, 1024, 2048, 4096). Example: InterdireImpression and InterdireCopie
                        // alone give 4 + 16 = 20.
                        int keyRight = 0;
                        if (interdireImpression)
                        {
                            keyRight += 4;
                        }
                        if (interdireModification)
                        {
                            keyRight += 8;
                        }
                        if (interdireCopie)
                        {
                            keyRight += 16;
                        }
                        if (interdireAjout)
                        {
                            keyRight += 32;
                        }
                        if ((int)cryptage != 0 && interdireRemplissageChamps)
                        {
                            keyRight += 256;
                        }
                        // Like the neighbouring flags, bit 512 is added when interdireExtraction
                        // is true.
                        if ((int)cryptage != 0 && interdireExtraction)
                        {
                            keyRight += 512;
                        }
                        if ((int)cryptage != 0 && interdireAssemblage)
                        {
                            keyRight += 1024;
                        }
                        if ((int)cryptage != 0 && interdireImpressionHauteResolution)
                        {
                            keyRight += 2048;
                        }
                        if ((int)cryptage != 0 && interdireCryptageMetaDonnees)
                        {
                            keyRight += 4096;
                        }
                        // The key length is the numeric value of the PDFCryptage member, read
                        // through ToString("d"). Both passwords have variables substituted before
                        // use.
                        if (pdfCloseFileEx(IPDF,
                            this.procedureTraitement.RemplacerVariables(motPasseUtilisateur),
                            this.procedureTraitement.RemplacerVariables(motPasseGestionnaire),
                            Int32.Parse(cryptage.ToString("d")),
                            keyRight) == 0)
                        {
                            throw new ActionFusionPDFException("Erreur durant l'enregistrement avec cryptage du fichier PDF <" + destinationLocale + ">.");
                        }
                    }

                    // Si un certificat numérique est définie
                    if (fichierCertificat != "")
                    {
                        // Apposer le certificat numérique sur le document PDF résultant
                        X509Certificate2 certificat = new X509Certificate2(
                             fichierCertificat,
                             this.procedureTraitement.RemplacerVariables(motPasseCertificat),
                             X509KeyStorageFlags.MachineKeySet);
                        // Préparation du fichier PDF à signer
                        SignLib.Pdf.PdfSignature signature = new SignLib.Pdf.PdfSignature("YOUR_SIGNLIB_SERIAL_NUMBER");
                        // An encrypted output can only be reopened with the owner password that
                        // was just applied. It is passed only when one was given.
                        if (this.Cryptage != PDFCryptage.Aucun && !String.IsNullOrEmpty(this.procedureTraitement.RemplacerVariables(this.motPasseGestionnaire)))
                        {
                            signature.DocumentProperties.Password = this.procedureTraitement.RemplacerVariables(this.motPasseGestionnaire);
                        }
                        signature.LoadPdfDocument(destinationLocale);
                        signature.DigitalSignatureCertificate = certificat;
                        signature.SigningReason = this.procedureTraitement.RemplacerVariables(motifSignature);
                        signature.SigningLocation = this.procedureTraitement.RemplacerVariables(lieuSignature);
                        // The signature is invisible and hashed with SHA-256.
                        signature.VisibleSignature = false;
                        signature.HashAlgorithm = SignLib.HashAlgorithm.SHA256;
                        // Application de la signature sur le fichier PDF
                        File.WriteAllBytes(destinationLocale, signature.ApplyDigitalSignature());
                    }
                } // if fichierPDF2.Count > 0 || destination != fichierPDF1
                // Recorded even when no file was written, so it may point to a path that was not
                // produced.
                this.procedureTraitement.StoreLastUpdatedFile(destinationLocale);
            } // try
            catch (ActionFusionPDFException ex)
			{
				// The message from DynaPDF, if any, is appended to the local message on a new
				// line. Only ActionFusionPDFException is enriched; other exceptions pass through
				// unchanged.
				string message = ex.Message;
				IntPtr ips = pdfGetErrorMessage(IPDF);
				if (!ips.Equals(IntPtr.Zero))
				{
					message += _lineBreak + Marshal.PtrToStringAnsi(ips);
				}
				throw new ActionFusionPDFException(message);
			}
			finally
			{
				// Libérer la mémoire utilisée par l'instance courante
				if (!IPDF.Equals(IntPtr.Zero))
				{
					pdfFreePDF(IPDF);
					if (pdfDeletePDF(IPDF) == 0)
					{
						throw new ActionFusionPDFException("Suppression de l'instance PDF impossible.");
					}
				}
			}
            // Gestion de l'interface
            OnExecuteInProgress("Fichier : " + destinationLocale);
        } // Executer()

        // ---/ Méthode dérivée de Action.cs
        // Sauvegarder l'action dans une ligne de la table des actions
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            destination[colonneFichierPDF1] = this.fichierPDF1;
            // Passwords are stored only through Cryptage.Proteger, and ChargerDefinition reverses
            // this with Deproteger. Both methods must list the same columns.
            destination[colonneMotPasseFichierPDF1] = CALRITRA.Compagnons.TAI.Cryptage.Proteger(this.motPasseFichierPDF1);
            destination[colonneFichierPDF2] = this.fichierPDF2;
            destination[colonneMotPasseFichierPDF2] = CALRITRA.Compagnons.TAI.Cryptage.Proteger(this.motPasseFichierPDF2);
            destination[colonnePageDestination] = this.pageDestination;
            destination[colonneDestination] = this.destination;
            destination[colonneFichierCertificat] = this.fichierCertificat;
            destination[colonneMotPasseCertificat] = CALRITRA.Compagnons.TAI.Cryptage.Proteger(this.motPasseCertificat);
            destination[colonneMotifSignature] = this.motifSignature;
            destination[colonneLieuSignature] = this.lieuSignature;
            // Sécurisation du document PDF
            destination[colonneCryptage] = Int16.Parse(this.cryptage.ToString("d"));
            destination[colonneMotPasseUtilisateur] = CALRITRA.Compagnons.TAI.Cryptage.Proteger(this.motPasseUtilisateur);
            destination[colonneMotPasseGestionnaire] = CALRITRA.Compagnons.TAI.Cryptage.Proteger(this.motPasseGestionnaire);
            destination[colonneInterdireCryptageMetaDonnees] = this.interdireCryptageMetaDonnees;
            destination[colonneInterdireImpression] = this.interdireImpression;
            destination[colonneInterdireModification] = this.interdireModification;
            destination[colonneInterdireCopie] = this.interdireCopie;
            destination[colonneInterdireAjout] = this.interdireAjout;
            destination[colonneInterdireRemplissageChamps] = this.interdireRemplissageChamps;
            destination[colonneInterdireExtraction] = this.interdireExtraction;
            destination[colonneInterdireAssemblage] = this.interdireAssemblage;
            destination[colonneInterdireImpressionHauteResolution] = this.interdireImpressionHauteResolution;
        } // sauverDefinition()

        // Charger l'action depuis une ligne de la table des actions
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);
            fichierPDF1 = "" + source[colonneFichierPDF1];
            motPasseFichierPDF1 = CALRITRA.Compagnons.TAI.Cryptage.Deproteger("" + source[colonneMotPasseFichierPDF1]);
            fichierPDF2 = "" + source[colonneFichierPDF2];
			motPasseFichierPDF2 = CALRITRA.Compagnons.TAI.Cryptage.Deproteger("" + source[colonneMotPasseFichierPDF2]);
			// The unboxing cast requires the column to hold an Int16. Any other type or DBNull
			// throws.
			pageDestination = (short)source[colonnePageDestination];
            destination = "" + source[colonneDestination];
            fichierCertificat = "" + source[colonneFichierCertificat];
            motPasseCertificat = CALRITRA.Compagnons.TAI.Cryptage.Deproteger("" + source[colonneMotPasseCertificat]);
            motifSignature = "" + source[colonneMotifSignature];
            lieuSignature = "" + source[colonneLieuSignature];
            // Sécurisation du document PDF
            cryptage = (PDFCryptage)Enum.ToObject(typeof(PDFCryptage), source[colonneCryptage]);
            motPasseUtilisateur = CALRITRA.Compagnons.TAI.Cryptage.Deproteger("" + source[colonneMotPasseUtilisateur]);
            motPasseGestionnaire = CALRITRA.Compagnons.TAI.Cryptage.Deproteger("" + source[colonneMotPasseGestionnaire]);
            // These casts throw on DBNull, so every flag column must be filled.
            interdireCryptageMetaDonnees = (bool)source[colonneInterdireCryptageMetaDonnees];
            interdireImpression = (bool)source[colonneInterdireImpression];
            interdireModification = (bool)source[colonneInterdireModification];
            interdireCopie = (bool)source[colonneInterdireCopie];
            interdireAjout = (bool)source[colonneInterdireAjout];
            interdireRemplissageChamps = (bool)source[colonneInterdireRemplissageChamps];
            interdireExtraction = (bool)source[colonneInterdireExtraction];
            interdireAssemblage = (bool)source[colonneInterdireAssemblage];
            interdireImpressionHauteResolution = (bool)source[colonneInterdireImpressionHauteResolution];
        } // chargerDefinition()

        /// <summary>
        /// Every field must be copied here. A new field also needs SauverDefinition and
        /// ChargerDefinition, or it is lost on copy or reload.
        /// </summary>
        public override object Clone()
        {
            ActionFusionPDF action = (ActionFusionPDF)base.Clone();

            action.fichierPDF1=fichierPDF1;
            action.motPasseFichierPDF1=motPasseFichierPDF1;
            action.fichierPDF2=fichierPDF2;
            action.motPasseFichierPDF2=motPasseFichierPDF2;
            action.pageDestination=pageDestination;
            action.destination=destination;
            action.fichierCertificat=fichierCertificat;
            action.motPasseCertificat=motPasseCertificat;
            action.motifSignature=motifSignature;
            action.lieuSignature=lieuSignature;
            action.cryptage=cryptage;
            action.motPasseUtilisateur=motPasseUtilisateur;
            action.motPasseGestionnaire=motPasseGestionnaire;
            action.interdireImpression=interdireImpression;
            action.interdireModification=interdireModification;
            action.interdireCopie=interdireCopie;
            action.interdireAjout=interdireAjout;
            action.interdireRemplissageChamps=interdireRemplissageChamps;
            action.interdireExtraction=interdireExtraction;
            action.interdireAssemblage=interdireAssemblage;
            action.interdireCryptageMetaDonnees=interdireCryptageMetaDonnees;

            return action;
        }
	} // class ActionFusionPDF : Action
}
