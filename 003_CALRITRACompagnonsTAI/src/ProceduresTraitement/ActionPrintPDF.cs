/*
 * Prints one or more PDF files on a Windows printer, optionally stamping text and images onto
 * every page first. Executer picks the printer and page selection from the action's settings, or
 * asks the user once per run through OnInteractionRequested and keeps the answer in userPrinter
 * for later documents. It expands the file list, and for each file either opens it directly with
 * PDFRender4NET or, when stamps exist, rebuilds it in memory through the imported dynapdf
 * functions and opens that buffer instead. It then builds a page-range string and prints.
 * SauverDefinition, ChargerDefinition and Clone persist and copy the settings together with the
 * list of Tampon stamps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

using System.Runtime.InteropServices;
using O2S.Components.PDFRender4NET;
using O2S.Components.PDFRender4NET.Printing;

using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionPrintPDF : Action
    {
        #region Importation des fonctions dynapdf (dynapdf.dll)
        /// <summary>
        /// Every native import below binds to this DLL name, which is resolved at the first call,
        /// so the library must be loadable from the process search path when a stamped file is
        /// printed.
        /// </summary>
        protected const string dynapdfDLL = "dynapdf.dll";

        /// <summary>
        /// Returns the instance handle passed to every other call; IntPtr.Zero means creation
        /// failed, which Executer reports as lack of memory.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern IntPtr pdfNewPDF();
        /// <summary>
        /// Ansi marshalling: the key string is passed as single-byte characters, unlike the W
        /// functions, which take Unicode.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfSetLicenseKey(IntPtr IPDF, string Value);

        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfDeletePDF(IntPtr IPDF);

        /// <summary>
        /// An empty output name is used in Executer so the document is built in memory and later
        /// read back with pdfGetBuffer.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Unicode)]
        private static extern int pdfCreateNewPDFW(IntPtr IPDF, string OutPDF);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfAppend(IntPtr IPDF);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfEndPage(IntPtr IPDF);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfSetOrientation(IntPtr IPDF, int Value);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfSetPageCoords(IntPtr IPDF, int PageCoords);

        /// <summary>
        /// Returns a template handle, or a negative value on failure; Executer stores the handle
        /// and places it later with pdfPlaceTemplate.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfBeginTemplate(IntPtr IPDF, double Width, double Height);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfEndTemplate(IntPtr IPDF);

        [DllImport(dynapdfDLL, CharSet = CharSet.Unicode)]
        private static extern int pdfSetFontW(IntPtr IPDF, string Name, int Style, double Size, int Embed, int CP);

        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfSetTextDrawMode(IntPtr IPDF, int Mode);

        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfSetFillColor(IntPtr IPDF, int Color);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfSetStrokeColor(IntPtr IPDF, int Color);

        [DllImport(dynapdfDLL, CharSet = CharSet.Unicode)]
        private static extern int pdfWriteAngleTextW(IntPtr IPDF, string AText, double Angle, double PosX, double PosY, double Radius, double YOrigin);

        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfInsertImageEx(IntPtr IPDF, double PosX, double PosY, double ScaleWidth, double ScaleHeight, string AFile, int Index);

        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfPlaceTemplate(IntPtr IPDF, int TmplHandle, double PosX, double PosY, double ScaleWidth, double ScaleHeight);

        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfSetColorSpace(IntPtr IPDF, int ColorSpace);

        /// <summary>
        /// Executer treats a non-zero result from this call as failure, whereas most of the other
        /// calls here signal failure with 0.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfOpenImportFile(IntPtr IPDF, string FileName, TPwdType PwdType, string Password);
        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfCloseImportFile(IntPtr IPDF);
        [DllImport(dynapdfDLL, CharSet = CharSet.Unicode)]
        private static extern int pdfSetImportFlags(IntPtr IPDF, TImportFlags Flags);

        [DllImport(dynapdfDLL, CharSet = CharSet.Auto)]
        private static extern int pdfFreePDF(IntPtr IPDF);
        /// <summary>
        /// Returns a pointer into memory owned by the native instance and writes its length into
        /// BufSize; the data must be copied out before pdfFreePDF or pdfDeletePDF runs.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern IntPtr pdfGetBuffer(IntPtr IPDF, ref int BufSize);

        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfGetInPageCount(IntPtr IPDF);
        /// <summary>
        /// Fills the caller's rectangle for the given 1-based page of the open import file.
        /// </summary>
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfGetInBBox(IntPtr IPDF, int PageNum, TPageBoundary Boundary, ref TPDFRect BBox);
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfSetBBox(IntPtr IPDF, TPageBoundary Boundary, double LeftX, double LeftY, double RightX, double RightY);
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfImportPageEx(IntPtr IPDF, int PageNum, double ScaleX, double ScaleY);
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfGetInOrientation(IntPtr IPDF, int PageNum);
        [DllImport(dynapdfDLL, CharSet = CharSet.Ansi)]
        private static extern int pdfCloseFile(IntPtr IPDF);


        /// <summary>
        /// Which kind of password pdfOpenImportFile receives; Executer always passes the owner
        /// variant with the user-entered password.
        /// </summary>
        public enum TPwdType
        {
            ptOpen = 0,
            ptOwner = 1
        }

        /// <summary>
        /// Bit flags combined with OR for pdfSetImportFlags; the uint base lets the high bit of
        /// ifImportAsPage fit. Executer combines ifImportAll with ifImportAsPage.
        /// </summary>
        private enum TImportFlags : uint
        {
            ifImportAll = 0x0ffffffe,
            ifContentOnly = 0,
            ifNoContent = 0x00000001,
            ifImportAsPage = 0x80000000,
            ifCatalogAction = 0x00000002,
            ifPageActions = 0x00000004,
            ifBookmarks = 0x00000008,
            ifArticles = 0x00000010,
            ifPageLabels = 0x00000020,
            ifThumbs = 0x00000040,
            ifTranspGroups = 0x00000080,
            ifSeparationInfo = 0x00000100,
            ifBoxColorInfo = 0x00000200,
            ifStructureTree = 0x00000400,
            ifTransition = 0x00000800,
            ifSearchIndex = 0x00001000,
            ifJavaScript = 0x00002000,
            ifJSActions = 0x00004000,
            ifDocInfo = 0x00008000,
            ifEmbeddedFiles = 0x00200000,
            ifFileCollections = 0x00400000,
            ifAllAnnots = 0x009fe000,
            ifFreeText = 0x00010000,
            ifTextAnnot = 0x00020000,
            ifLink = 0x00040000,
            ifStamp = 0x00080000,
            if3DAnnot = 0x00100000,
            ifOtherAnnots = 0x00800000,
            ifFormFields = 0x01000000,
            ifPrepareForPDFA = 0x10000000,
            ifEnumFonts = 0x20000000,
            ifAllPageObjects = 0x40000000
        }

        /// <summary>
        /// Selects which page box pdfGetInBBox and pdfSetBBox read or write; only the media box is
        /// used here.
        /// </summary>
        public enum TPageBoundary
        {
            pbArtBox = 0,
            pbBleedBox = 1,
            pbCropBox = 2,
            pbTrimBox = 3,
            pbMediaBox = 4
        }

        /// <summary>
        /// Passed by ref to native code, so the field order Left, Bottom, Right, Top is the memory
        /// layout the DLL fills and must not be reordered.
        /// </summary>
        public struct TPDFRect
        {
            public double Left;
            public double Bottom;
            public double Right;
            public double Top;
        };
        #endregion

        /// <summary>
        /// Keys of the userPrinter dictionary exchanged with the interaction handler: printer name,
        /// devmode bytes, the three page flags and the free range text.
        /// </summary>
        private const string keyPrinterName = "PrinterName";
        private const string keyPrintProperties = "PrintProperties";
        private const string keyFirstPage = "FirstPage";
        private const string keyOtherPages = "OtherPages";
        private const string keyLastPage = "LastPage";
        private const string keyPages = "Pages";
        /// <summary>
        /// Holds the last answer from the user's printer dialog between Executer calls on this
        /// instance; it is cleared on FirstRun, so the dialog is shown at most once per run unless
        /// the printer comes back empty.
        /// </summary>
        private Dictionary<string, Object> userPrinter = new Dictionary<string, Object>();

        /// <summary>
        /// Names of the stamp table and of the data-row columns read and written by
        /// SauverDefinition and ChargerDefinition.
        /// </summary>
        private const string tableTampon = "tampon";
        private const string colonneIdProcedure = "idProcedure";
        private const string colonneIdAction = "idAction";
        private const string columnPDFFileName = "pdfFileName";
        private const string columnUserPassord = "userPassword";
        private const string columnPrinterName = "printerName";
        private const string columnDevMode = "devmode";
        private const string columnPrintRanges = "printRanges";
        private const string columnPrintFirstPage = "printFirstPage";
        private const string columnPrintOtherPages = "printOtherPages";
        private const string columnPrintLastPage = "printLastPage";
        private const string columnPageScaling = "pageScaling";
        private const string columnAutoRotate = "autoRotate";

        /// <summary>
        /// Configured values. Strings may contain variables that
        /// procedureTraitement.RemplacerVariables substitutes at execution time; pdfFileName may
        /// list several files separated by _lineBreak.
        /// </summary>
        private string pdfFileName = "";
        private string userPassword = "";
        private string printerName = "";
        /// <summary>
        /// Raw printer devmode bytes applied through SetHdevmode; null or empty leaves the
        /// printer's default settings.
        /// </summary>
        private byte[] devmode = null;
        private string printRanges = "";
        private bool printFirstPage = true;
        private bool printOtherPages = true;
        private bool printLastPage = true;
        /// <summary>
        /// Mapped onto the PDFRender4NET PageScaling value in Executer; a value not covered by the
        /// switch leaves the library's default.
        /// </summary>
        private PrintPDFPageScaling pageScaling;
        private bool autoRotate = true;

        /// <summary>
        /// Stamps applied to printed pages; a non-empty list switches Executer to the in-memory
        /// rebuild path.
        /// </summary>
        private List<Tampon> stamps = new List<Tampon>();

        public ActionPrintPDF()
        {
                Nature = NatureAction.PrintPDF;
        }

        public override string ToString()
        {
            return "Action Imprimer PDF";
        }

        /// <summary>
        /// Always reported as a printing action.
        /// </summary>
        public override bool PrintingAction
        {
            get
            {
                return true;
            }
        }

        public string PDFFileName
        {
            get { return pdfFileName; }
            set { pdfFileName = value; }
        }

        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

        public string PrinterName
        {
            get { return printerName; }
            set { printerName = value; }
        }

        public byte[] DevMode
        {
            get { return devmode; }
            set { devmode = value; }
        }

        public string PrintRanges
        {
            get { return printRanges; }
            set { printRanges = value; }
        }

        public bool PrintFirstPage
        {
            get { return printFirstPage; }
            set { printFirstPage = value; }
        }

        public bool PrintOtherPages
        {
            get { return printOtherPages; }
            set { printOtherPages = value; }
        }

        public bool PrintLastPage
        {
            get { return printLastPage; }
            set { printLastPage = value; }
        }

        public PrintPDFPageScaling PageScaling
        {
            get { return pageScaling; }
            set { pageScaling = value; }
        }

        public bool AutoRotate
        {
            get { return autoRotate; }
            set { autoRotate = value; }
        }

        public List<Tampon> Stamps
        {
            get { return stamps; }
        }

        /// <summary>
        /// Converts tenths of a millimetre to PDF points (254 tenths = 1 inch = 72 points) rounded
        /// to 2 decimals; for example 100 gives 100 / 254 * 72 = 28.346…, rounded to 28.35.
        /// </summary>
        private double tenthMM_Points(int valeur)
        {
            return Math.Round(valeur / 254.0 * 72.0, 2);
        }

        /// <summary>
        /// Prints every file resolved from PDFFileName. State shared across files: printer and page
        /// choices are resolved once before the loop, while the native handle, the PDFRender4NET
        /// document and the memory stream are created per file and released in the finally block if
        /// an exception interrupts the loop.
        /// </summary>
        public override void Executer(List<Page> document)
        {
            byte[] buffer;
            PDFFile pdf = null;
            IntPtr prnInfo = IntPtr.Zero;
            IntPtr PDF = IntPtr.Zero;
            MemoryStream ms = null;
            string varPrinterName = "";

                
                // Local copies let the printer dialog override the configured values for this call
                // without changing the persisted fields.
                byte[] varDevMode = devmode;

                bool varPrintFirstPage = printFirstPage;
                bool varPrintOtherPages = printOtherPages;
                bool varPrintLastPage = printLastPage;
                // Ranges are substituted here and again just before printing, so ranges typed in
                // the dialog also get their variables replaced.
                string varPrintRanges = procedureTraitement.RemplacerVariables(printRanges).Trim();
                try
                {
                    // Stays false until at least one file has actually been sent to the printer.
                    printingPerformed = false;
                    //Détermination de l'imprimante
                    varPrinterName = procedureTraitement.RemplacerVariables(printerName);
                    // An empty printer name after substitution means the user must choose a
                    // printer; a configured name skips the dialog entirely and uses the configured
                    // devmode and page flags.
                    if ( varPrinterName == "")
                    {
                        if (FirstRun == true)
                        {
                            userPrinter.Clear();
                        }

                        // The dialog is requested when there is no stored answer or the stored
                        // printer name is empty; otherwise the previous answer is reused for this
                        // document.
                        if (userPrinter.Count == 0 ||
                            !userPrinter.ContainsKey(ActionPrintPDF.keyPrinterName) ||
                            Convert.ToString(userPrinter[ActionPrintPDF.keyPrinterName]) == "")
                        {
                            //Initialiser ou prendre les dernières valeurs

                                if (userPrinter.ContainsKey(ActionPrintPDF.keyPrinterName))
                                    userPrinter[ActionPrintPDF.keyPrinterName] = "";
                                else
                                    userPrinter.Add(ActionPrintPDF.keyPrinterName, "");

                                if (userPrinter.ContainsKey(ActionPrintPDF.keyPrintProperties))
                                    userPrinter[ActionPrintPDF.keyPrintProperties] = null;
                                else
                                    userPrinter.Add(ActionPrintPDF.keyPrintProperties, null);

                                if (userPrinter.ContainsKey(ActionPrintPDF.keyFirstPage))
                                    userPrinter[ActionPrintPDF.keyFirstPage] = true;
                                else
                                    userPrinter.Add(ActionPrintPDF.keyFirstPage, true);

                                if (userPrinter.ContainsKey(ActionPrintPDF.keyOtherPages))
                                    userPrinter[ActionPrintPDF.keyOtherPages] = true;
                                else
                                    userPrinter.Add(ActionPrintPDF.keyOtherPages, true);

                                if (userPrinter.ContainsKey(ActionPrintPDF.keyLastPage))
                                    userPrinter[ActionPrintPDF.keyLastPage] = true;
                                else
                                    userPrinter.Add(ActionPrintPDF.keyLastPage, true);

                                if (userPrinter.ContainsKey(ActionPrintPDF.keyPages))
                                    userPrinter[ActionPrintPDF.keyPages] = "";
                                else
                                    userPrinter.Add(ActionPrintPDF.keyPages, "");

                            // The handler fills userPrinter in place; each cancel result is turned
                            // into an exception that stops the action, document, procedure or
                            // print job at the matching level, so nothing below runs.
                            switch (OnInteractionRequested(userPrinter))
                            {
                                case ProcedureTraitement.InteractionRequestResult.Ok:
                                    varPrinterName = Convert.ToString(userPrinter[ActionPrintPDF.keyPrinterName]);
                                    varDevMode = (byte[])userPrinter[ActionPrintPDF.keyPrintProperties];

                                        varPrintFirstPage = Convert.ToBoolean(userPrinter[ActionPrintPDF.keyFirstPage]);
                                        varPrintOtherPages = Convert.ToBoolean(userPrinter[ActionPrintPDF.keyOtherPages]);
                                        varPrintLastPage = Convert.ToBoolean(userPrinter[ActionPrintPDF.keyLastPage]);
                                        varPrintRanges = Convert.ToString(userPrinter[ActionPrintPDF.keyPages]);
                                        // Explicit ranges entered by the user replace the
                                        // first/other/last flags; with all three cleared, only the
                                        // typed ranges are printed.
                                        if (varPrintRanges.Trim() != "")
                                        {
                                            varPrintFirstPage = false;
                                            varPrintOtherPages = false;
                                            varPrintLastPage = false;
                                        }
                                    break;
                                case ProcedureTraitement.InteractionRequestResult.NoReply:
                                case ProcedureTraitement.InteractionRequestResult.CancelAction:
                                    throw new AbortedActionException();
                                case ProcedureTraitement.InteractionRequestResult.CancelDocument:
                                    throw new AbortedDocumentException();
                                case ProcedureTraitement.InteractionRequestResult.CancelProcedure:
                                    throw new AbortedProcedureException();
                                case ProcedureTraitement.InteractionRequestResult.CancelPrintJob:
                                    throw new AbortedPrintJobException();
                            }
                        }
                        else
                        {
                            //recuperer les paramètres de l'imprimantes
                            varPrinterName = Convert.ToString(userPrinter[ActionPrintPDF.keyPrinterName]);
                            // Same reading as in the Ok case, from the answer kept from an earlier
                            // document, including the rule that typed ranges switch off the three
                            // flags.
                            varDevMode = (byte[])userPrinter[ActionPrintPDF.keyPrintProperties];
                                varPrintFirstPage = Convert.ToBoolean(userPrinter[ActionPrintPDF.keyFirstPage]);
                                varPrintOtherPages = Convert.ToBoolean(userPrinter[ActionPrintPDF.keyOtherPages]);
                                varPrintLastPage = Convert.ToBoolean(userPrinter[ActionPrintPDF.keyLastPage]);
                               varPrintRanges = Convert.ToString(userPrinter[ActionPrintPDF.keyPages]);
                                if (varPrintRanges.Trim() != "")
                                {
                                    varPrintFirstPage = false;
                                    varPrintOtherPages = false;
                                    varPrintLastPage = false;
                                }
                        }
                    }

                List<string> fichiers = new List<string>();

                // Splits the substituted file list on line breaks, dropping empty entries; each
                // entry is either a wildcard pattern or a single path.
                string[] PDFFichiers = procedureTraitement.RemplacerVariables(pdfFileName).Split(new string[] { _lineBreak }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string f in PDFFichiers)
                    {
                        // Patterns are expanded with Directory.GetFiles in the entry's directory;
                        // if the directory is missing or the pattern is invalid, the exception is
                        // swallowed and that entry contributes no file.
                        if (f.Contains("*") || f.Contains("?"))
                        {
                            try
                            {
                                fichiers.AddRange(System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(f), System.IO.Path.GetFileName(f)));
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else if (f != "")
                            fichiers.Add(Moteur.ValidateFileName(f));
                    }

                    // The password is used to open the file in either path: through dynapdf when
                    // stamping, or PDFRender4NET otherwise.
                    string password = procedureTraitement.RemplacerVariables(userPassword).Trim();

                    //Execution des impressions
                    foreach (string fichier in fichiers)
                    {

                        // Stamp path: a new in-memory PDF is built page by page from the source
                        // file, with stamp templates placed behind and/or over each imported page,
                        // and the result is printed from a memory stream.
                        if (stamps.Count > 0)
                        {
                            PDF = ActionPrintPDF.pdfNewPDF();

                            if (PDF.Equals(IntPtr.Zero) == true)
                            {
                                throw new ActionPrintPDFException("Pas assez de mémoire.");
                            }

                            // The return value is not checked; a license problem would show up
                            // only through later calls.
                            ActionPrintPDF.pdfSetLicenseKey(PDF, Helpers.GetDynaPDF());

                            if (ActionPrintPDF.pdfSetPageCoords(PDF, 1) == 0)
                            {
                                throw new ActionPrintPDFException("Erreur durant le changement de l'origine des coordonnées.");
                            }
                            if (ActionPrintPDF.pdfSetColorSpace(PDF, 0) == 0)
                            {
                                throw new ActionPrintPDFException("Erreur durant le changement de l'espace des couleurs.");
                            }

                            if (ActionPrintPDF.pdfCreateNewPDFW(PDF, "") == 0)
                            {
                                throw new ActionPrintPDFException("Erreur lors de la création du nouveau document pdf en mémoire.");
                            }

                            // Opens the source file for import; both the page count and the
                            // per-page boxes below are read from it.
                            if (ActionPrintPDF.pdfOpenImportFile(PDF, fichier, TPwdType.ptOwner, password) != 0)
                            {
                                throw new ActionPrintPDFException("Erreur durant l'ouverture du document PDF <" + fichier + ">.");
                            }

                            // Import settings must be set before pages are imported with
                            // pdfImportPageEx.
                            if (ActionPrintPDF.pdfSetImportFlags(PDF, TImportFlags.ifImportAll | TImportFlags.ifImportAsPage) == 0)
                            {
                                throw new ActionPrintPDFException("Erreur durant la définition des attributs d'importation d'un document PDF <" + fichier + ">.");
                            }

                            // Source page numbers are 1-based, which is why the loop runs from 1
                            // to nombrePage inclusive.
                            int nombrePage = ActionPrintPDF.pdfGetInPageCount(PDF);
                            // Templates are created once per file, on its first page, and reused
                            // on every later page.
                            int[] templatesTampon = null;
                            for (int numeroPage = 1; numeroPage <= nombrePage; numeroPage++)
                            {
                                TPDFRect dimensionPage = new TPDFRect();
                                if (ActionPrintPDF.pdfGetInBBox(PDF, numeroPage, TPageBoundary.pbMediaBox, ref dimensionPage) == 0)
                                {
                                    throw new ActionPrintPDFException("Erreur durant la détermination de la dimension de la page à importer <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }

                                int orientationPage = ActionPrintPDF.pdfGetInOrientation(PDF, numeroPage);
                                if (orientationPage < 0)
                                {
                                    throw new ActionPrintPDFException("Erreur durant la détermination de l'orientation de la page à importer <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }

                                // Each source page becomes a new output page that copies the
                                // source page's orientation and media box before any content is
                                // drawn on it.
                                if (ActionPrintPDF.pdfAppend(PDF) == 0)
                                {
                                    throw new ActionPrintPDFException("Erreur durant l'ajout d'une nouvelle page <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }

                                if (ActionPrintPDF.pdfSetOrientation(PDF, orientationPage) == 0)
                                {
                                    throw new ActionPrintPDFException("Erreur durant la définition de l'orientation de la page <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }
                                if (ActionPrintPDF.pdfSetBBox(PDF, TPageBoundary.pbMediaBox, dimensionPage.Left, dimensionPage.Top, dimensionPage.Right, dimensionPage.Bottom) == 0)
                                {
                                    throw new ActionPrintPDFException("Erreur durant la définition de la dimension de la page <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }

                                // Templates are sized from the first page's media box; for example
                                // a box from 0,0 to 595,842 gives a 595 x 842 template, even if
                                // later pages differ.
                                if (templatesTampon == null)
                                {
                                    templatesTampon = new int[stamps.Count];
                                    int index = 0;
                                    int modele;
                                    foreach (Tampon tampon in stamps)
                                    {
                                        // One template per stamp, stored at the same index as the
                                        // stamp in the list; the placement loops rely on this
                                        // alignment, which is why they advance index for every
                                        // stamp, placed or not.
                                        templatesTampon[index++] = modele = ActionPrintPDF.pdfBeginTemplate(PDF,
                                             dimensionPage.Right - dimensionPage.Left,
                                             dimensionPage.Top - dimensionPage.Bottom);
                                        if (modele < 0)
                                        {
                                            throw new ActionPrintPDFException("Erreur durant la création d'un modèle <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                        }
                                        if (tampon.Texte != "")
                                        {
                                            // Enum values are turned into their numeric value
                                            // through the decimal string format "d" before being
                                            // passed to the native call.
                                            if (ActionPrintPDF.pdfSetFontW(PDF, tampon.TextePolice, int.Parse(tampon.TexteStylePolice.ToString("d")),
                                                tampon.TexteTaillePolice, 1, 39) < 0)//39 ACP
                                            {
                                                throw new ActionPrintPDFException("Erreur durant la définition de la police de caractère <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }

                                            if (ActionPrintPDF.pdfSetTextDrawMode(PDF, int.Parse(tampon.TexteStyle.ToString("d"))) == 0)
                                            {
                                                throw new ActionPrintPDFException("Erreur durant la définition du style du texte <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }

                                            // Color.FromArgb gives the stamp's ARGB value; it is
                                            // repacked as B*65536 + G*256 + R, dropping alpha. For
                                            // example pure red (R 255, G 0, B 0) gives 255, and
                                            // pure blue gives 16711680.
                                            Color couleur = Color.FromArgb(tampon.TexteCouleurFond);
                                            int iCouleur = (couleur.B * 65536) + (couleur.G * 256) + couleur.R;
                                            if (ActionPrintPDF.pdfSetFillColor(PDF, iCouleur) == 0)
                                            {
                                                throw new ActionPrintPDFException("Erreur durant la définition de la couleur de remplissage <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }

                                            couleur = Color.FromArgb(tampon.TexteCouleur);
                                            iCouleur = (couleur.B * 65536) + (couleur.G * 256) + couleur.R;
                                            if (ActionPrintPDF.pdfSetStrokeColor(PDF, iCouleur) == 0)
                                            {
                                                throw new ActionPrintPDFException("Erreur durant la définition de la couleur des traits <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }

                                            // Stamp text goes through variable substitution, so
                                            // each file gets its own values; positions are
                                            // converted from tenths of a millimetre to points.
                                            if (ActionPrintPDF.pdfWriteAngleTextW(PDF, procedureTraitement.RemplacerVariables(tampon.Texte),
                                                    tampon.TexteOrientation, tenthMM_Points(tampon.TexteX), tenthMM_Points(tampon.TexteY), 0, 0) == 0)
                                            {
                                                throw new ActionPrintPDFException("Erreur durant l'affichage d'un texte <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }
                                        }
                                        if (tampon.Image != "")
                                        {
                                            // The image path is also substituted; position and
                                            // size are converted the same way as the text
                                            // coordinates.
                                            if (ActionPrintPDF.pdfInsertImageEx(PDF, tenthMM_Points(tampon.ImageX), tenthMM_Points(tampon.ImageY), tenthMM_Points(tampon.ImageLargeur), tenthMM_Points(tampon.ImageHauteur), procedureTraitement.RemplacerVariables(tampon.Image), 1) < 0)
                                            {
                                                throw new ActionPrintPDFException("Erreur durant l'insertion d'une image <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }
                                        }
                                        // The template must be closed before the next one begins
                                        // or a page is drawn on.
                                        if (ActionPrintPDF.pdfEndTemplate(PDF) == 0)
                                        {
                                            throw new ActionPrintPDFException("Erreur durant la finalisation d'un modèle <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                        }
                                    }
                                }
                                if (stamps.Count > 0)
                                {
                                    int index = 0;
                                    foreach (Tampon tampon in stamps)
                                    {
                                        // Background stamps (PremierPlan false) are placed before
                                        // the page content is imported, so the imported page is
                                        // drawn over them; TesterNumeroPage decides whether the
                                        // stamp applies to this page given the total page count.
                                        if (tampon.PremierPlan == false && tampon.TesterNumeroPage(numeroPage, nombrePage))
                                        {
                                            if (ActionPrintPDF.pdfPlaceTemplate(PDF, templatesTampon[index], 0, 0, 0, 0) == 0)
                                            {
                                                throw new ActionPDFException("Erreur durant le positionnement d'un tampon <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }
                                        }
                                        index++;
                                    }
                                }

                                // Draws the source page onto the current output page at scale 1,
                                // 1; here a non-zero result counts as failure.
                                if (ActionPrintPDF.pdfImportPageEx(PDF, numeroPage, 1, 1) != 0)
                                {
                                    throw new ActionPrintPDFException("Erreur durant le chargement de la page en mémoire <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }

                                if (stamps.Count > 0)
                                {
                                    int index = 0;
                                    foreach (Tampon tampon in stamps)
                                    {
                                        // Foreground stamps are placed after the imported content,
                                        // so they appear on top of it.
                                        if (tampon.PremierPlan == true && tampon.TesterNumeroPage(numeroPage, nombrePage))
                                        {
                                            if (ActionPrintPDF.pdfPlaceTemplate(PDF, templatesTampon[index], 0, 0, 0, 0) == 0)
                                            {
                                                throw new ActionPrintPDFException("Erreur durant le positionnement d'un tampon <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                            }
                                        }
                                        index++;
                                    }
                                }

                                if (ActionPrintPDF.pdfEndPage(PDF) == 0)
                                {
                                    throw new ActionPDFException("Erreur durant la fermeture d'une nouvelle page dans le document PDF <" + fichier + " (" + numeroPage.ToString() + ")>.");
                                }

                            }
                            // Import and output files are closed before the buffer is read, so the
                            // buffer holds the finished document.
                            ActionPrintPDF.pdfCloseImportFile(PDF);
                            ActionPrintPDF.pdfCloseFile(PDF);

                            // pdfGetBuffer reports the size through iTemp; a zero size or null
                            // pointer means there is nothing to print.
                            int iTemp = 0;
                            IntPtr src = ActionPrintPDF.pdfGetBuffer(PDF, ref iTemp);
                            if (iTemp == 0 || src == IntPtr.Zero)
                            {
                                throw new ActionPrintPDFException("Impossible d'obtenir les données en mémoire du PDF <" + fichier + ">.");
                            }
                            // The bytes are copied into a managed array because the native memory
                            // disappears when the instance is freed on the next lines.
                            buffer = new byte[iTemp];
                            Marshal.Copy(src, buffer, 0, iTemp);
                            ms = new MemoryStream(buffer);

                            ActionPrintPDF.pdfFreePDF(PDF);

                            if (ActionPrintPDF.pdfDeletePDF(PDF) == 0)
                            {
                                throw new ActionPDFException("Suppression de l'instance PDF impossible.");
                            }
                            // Clearing the handle keeps the finally block from freeing and
                            // deleting this instance a second time.
                            PDF = IntPtr.Zero;

                            // The stamped document is opened without a password, since it was
                            // rebuilt from the already opened source.
                            pdf = PDFFile.Open(ms);
                        }

                        // Direct path: the file is opened as is; the password bytes use the system
                        // default encoding.
                        if (stamps.Count == 0)
                        {
                            if (password != "")
                            {
                                pdf = PDFFile.Open(fichier, Encoding.Default.GetBytes(password));
                            }
                            else
                            {
                                pdf = PDFFile.Open(fichier);
                            }
                        }
                        pdf.SerialNumber = "YOUR-PDFRENDER4NET-SERIAL-NUMBER";
                        PrinterSettings settings = new PrinterSettings();
                        settings.PrinterName = varPrinterName;

                        // The devmode bytes are copied into unmanaged global memory for
                        // SetHdevmode; the block is freed after the print call.
                        if (varDevMode != null && varDevMode.Length > 0)
                        {
                            prnInfo = Marshal.AllocHGlobal(varDevMode.Length);
                            Marshal.Copy(varDevMode, 0, prnInfo, varDevMode.Length);
                            settings.SetHdevmode(prnInfo);
                        }

                        PDFPrintSettings printerSettings = new PDFPrintSettings(settings);
                        switch (pageScaling)
                        {
                            case PrintPDFPageScaling.None:
                                printerSettings.PageScaling = O2S.Components.PDFRender4NET.Printing.PageScaling.None;
                                break;
                            case PrintPDFPageScaling.FitToPrinterMargins:
                                printerSettings.PageScaling = O2S.Components.PDFRender4NET.Printing.PageScaling.FitToPrinterMargins;
                                break;
                            case PrintPDFPageScaling.ReduceToPrintMargins:
                                printerSettings.PageScaling = O2S.Components.PDFRender4NET.Printing.PageScaling.ReduceToPrintMargins;
                                break;
                        }
                        // AutoRotate and page scaling come from the configured fields, not from
                        // the dialog's answer.
                        printerSettings.AutoRotate = autoRotate;

                        // The final range string is built from free ranges plus the flags. For
                        // example, with 5 pages, no ranges and all three flags set, it becomes
                        // "1", then "1,2-4", then "1,2-4,5".
                        string pagesAImprimer = procedureTraitement.RemplacerVariables(varPrintRanges).Trim();

                        // An open-ended range is closed with the page count; for example "3-" on a
                        // 7-page file becomes "3-7".
                        if (pagesAImprimer != "" && pagesAImprimer.EndsWith("-"))
                            pagesAImprimer += pdf.PageCount;

                        if (varPrintFirstPage)
                            pagesAImprimer = "1" + (pagesAImprimer == "" ? "" : "," + pagesAImprimer);

                        // Middle pages exist only when there are at least 3 pages; a single middle
                        // page is written as "2" instead of a range.
                        if (varPrintOtherPages && pdf.PageCount > 2)
                        {
                            if (pdf.PageCount == 3)
                            {
                                //on suppose que si il y'a 3 pages, on ajoute la page 2
                                pagesAImprimer += (pagesAImprimer == "" ? "" : ",") + "2";
                            }
                            else
                            {
                                pagesAImprimer += (pagesAImprimer == "" ? "" : ",") + "2-" + (pdf.PageCount - 1);
                            }
                        }

                        // With a single page and the first-page flag on, page 1 is already listed,
                        // so the last page is not added again; for example a 1-page file gives
                        // "1", not "1,1".
                        if (varPrintLastPage)
                            if (pdf.PageCount > 1 || varPrintFirstPage != true)
                                pagesAImprimer += (pagesAImprimer == "" ? "" : ",") + pdf.PageCount;

                        // An empty string leaves PrintRanges unset, so the library's default range
                        // applies.
                        if (pagesAImprimer != "")
                            printerSettings.PrintRanges = pagesAImprimer;

                        pdf.Print(printerSettings);

                        OnExecuteInProgress("Impression (" + fichier + " sur " + settings.PrinterName + ").");
                        // The devmode block is released once the print call returns, and the
                        // handle is reset so the next file allocates its own.
                        if (prnInfo != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(prnInfo);
                            prnInfo = IntPtr.Zero;
                        }


                        pdf.Dispose();
                        pdf = null;
                        if (ms != null)
                        {
                            ms.Close();
                            ms = null;
                        }
                        // Set after each successful file, so a failure on a later file still
                        // leaves it true if an earlier one printed.
                        printingPerformed = true;
                    }
                }
                finally
                {
                    // Runs on success or on any exception, including the cancel exceptions thrown
                    // by the dialog handling; it releases the native instance only if one is still
                    // open, plus the current document and stream.
                    if (PDF.Equals(IntPtr.Zero) == false)
                    {
                        ActionPrintPDF.pdfFreePDF(PDF);
                        if (ActionPrintPDF.pdfDeletePDF(PDF) == 0)
                        {
                            throw new ActionPDFException("Suppression de l'instance PDF impossible.");
                        }
                    }
                    if (pdf != null)
                    {
                        pdf.Dispose();
                    }
                    if (ms != null)
                    {
                        ms.Close();
                    }
                }
            
        }

        /// <summary>
        /// Writes the settings to the action's row, and each stamp as a new row of the tampon table
        /// carrying the same procedure and action ids so ChargerDefinition can find them again.
        /// </summary>
        public override void SauverDefinition(System.Data.DataRow destination)
        {
            base.SauverDefinition(destination);
            destination[ActionPrintPDF.columnPDFFileName] = pdfFileName;
            // The password is stored only in the form returned by Cryptage.Proteger and is read
            // back with Cryptage.Deproteger.
            destination[ActionPrintPDF.columnUserPassord] = Cryptage.Proteger(userPassword);
            destination[ActionPrintPDF.columnPrinterName] = printerName;
            // A null devmode leaves the column untouched, so it keeps whatever value the row
            // already had.
            if (devmode != null)
            {
                destination[ActionPrintPDF.columnDevMode] = devmode;
            }
            destination[ActionPrintPDF.columnPrintRanges] = printRanges;
            destination[ActionPrintPDF.columnPrintFirstPage] = printFirstPage;
            destination[ActionPrintPDF.columnPrintOtherPages] = printOtherPages;
            destination[ActionPrintPDF.columnPrintLastPage] = printLastPage;
            // The scaling enum is stored as its numeric value, via the "d" format, in a short
            // column.
            destination[ActionPrintPDF.columnPageScaling] = short.Parse(pageScaling.ToString("d"));
            destination[ActionPrintPDF.columnAutoRotate] = autoRotate;
            foreach (Tampon tampon in stamps)
            {
                DataRow ligne = destination.Table.DataSet.Tables[ActionPrintPDF.tableTampon].NewRow();
                ligne[ActionPrintPDF.colonneIdProcedure] = destination[ActionPrintPDF.colonneIdProcedure];
                ligne[ActionPrintPDF.colonneIdAction] = destination[ActionPrintPDF.colonneIdAction];
                tampon.SauverDefinition(ligne);
                destination.Table.DataSet.Tables[ActionPrintPDF.tableTampon].Rows.Add(ligne);
            }
        }
        /// <summary>
        /// Reads the settings back from a row written by SauverDefinition; the boolean columns are
        /// cast directly, so they must hold booleans and not DBNull.
        /// </summary>
        public override void ChargerDefinition(System.Data.DataRow source)
        {
            base.ChargerDefinition(source);
            pdfFileName = Convert.ToString(source[ActionPrintPDF.columnPDFFileName]);
            userPassword = Cryptage.Deproteger(Convert.ToString(source[ActionPrintPDF.columnUserPassord]));
            printerName = Convert.ToString(source[ActionPrintPDF.columnPrinterName]);
            // A null column means no stored printer properties, and the default printer settings
            // are used.
            if (source.IsNull(ActionPrintPDF.columnDevMode))
            {
                devmode = null;
            }
            else
            {
                devmode = (byte[])source[ActionPrintPDF.columnDevMode];
            }
            printRanges = Convert.ToString(source[ActionPrintPDF.columnPrintRanges]);
            printFirstPage = (bool)source[ActionPrintPDF.columnPrintFirstPage];
            printOtherPages = (bool)source[ActionPrintPDF.columnPrintOtherPages];
            printLastPage = (bool)source[ActionPrintPDF.columnPrintLastPage];
            // Enum.ToObject turns the stored number back into the enum without checking that the
            // value is defined.
            pageScaling =(PrintPDFPageScaling)Enum.ToObject(typeof(PrintPDFPageScaling), source[ActionPrintPDF.columnPageScaling]);
            autoRotate = (bool)source[ActionPrintPDF.columnAutoRotate];
            
            // Stamps are rebuilt from the tampon rows whose procedure and action ids equal this
            // row's, replacing any already loaded.
            stamps.Clear();
            foreach (DataRow ligne in source.Table.DataSet.Tables[ActionPrintPDF.tableTampon].Select(ActionPrintPDF.colonneIdProcedure + " = " + source[ActionPrintPDF.colonneIdProcedure].ToString() + " and " + ActionPrintPDF.colonneIdAction + " = " + source[ActionPrintPDF.colonneIdAction].ToString()))
            {
                Tampon tampon = new Tampon();
                tampon.ChargerDefinition(ligne);
                stamps.Add(tampon);
            }
            stamps.TrimExcess();
        }
        /// <summary>
        /// Copies the action with its own devmode array and freshly cloned stamps, so editing the
        /// copy does not affect the original; userPrinter is not copied here.
        /// </summary>
        public override Object Clone()
        {
            ActionPrintPDF resultat = (ActionPrintPDF)base.Clone();
            resultat.pdfFileName = pdfFileName;
            resultat.userPassword = userPassword;
            resultat.printerName = printerName;
            if (devmode == null)
            {
                resultat.devmode = null;
            }
            else
            {
                resultat.devmode = new byte[devmode.Length];
                devmode.CopyTo(resultat.devmode, 0);
            }
            resultat.printRanges = printRanges;
            resultat.printFirstPage = printFirstPage;
            resultat.printOtherPages = printOtherPages;
            resultat.printLastPage = printLastPage;
            resultat.pageScaling = pageScaling;
            resultat.autoRotate = autoRotate;

            resultat.stamps = new List<Tampon>();
            foreach (Tampon tampon in stamps)
            {
                resultat.stamps.Add((Tampon)tampon.Clone());
            }
            resultat.stamps.TrimExcess();
            return resultat;
        }
    }
}
