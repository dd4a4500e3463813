/*
 * Prints a list of pages holding metafile data on a Windows printer through the spooler and GDI,
 * and can overlay image and text stamps. Executer passes a non-empty document to printDocument.
 * That method takes the printer name and page options from the configured fields, or from a user
 * prompt cached in userPrinter when the name resolves to empty. It then builds a DEVMODE block,
 * opens a printer device context and draws each selected page between StartPage and EndPage.
 * printStamp draws one stamp, before the page content for background stamps and after it for
 * foreground ones. SauverDefinition, ChargerDefinition and Clone carry the settings and stamps to
 * and from DataRows and between instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using InteractionRequestResult = CALRITRA.Compagnons.TAI.ProcedureTraitement.InteractionRequestResult;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Classe gérant l'action d'impression d'un document.
    /// </summary>
    public class ActionImprimer : Action
    {
        #region Gestion de l'impression de documents Windows - Code natif
        /// <summary>
        /// Native spooler and GDI entry points, with handles marshalled as int; callers treat a
        /// zero or negative return as failure when they pass it to raiseSystemException.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern int OpenPrinter([MarshalAs(UnmanagedType.LPTStr)] string pPrinterName, out int phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern int ClosePrinter(int hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrinter(int hPrinter, int level, IntPtr pPrinter, int cbBuf, ref int pcbNeeded);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int CreateDC([MarshalAs(UnmanagedType.LPTStr)] string lpDriverName, [MarshalAs(UnmanagedType.LPTStr)] string lpDeviceName, [MarshalAs(UnmanagedType.LPTStr)] string lpOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        private static extern int DeleteDC(int hDC);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int StartDoc(int hDC, ref DOCINFO lpdi);

        [DllImport("gdi32.dll")]
        private static extern int EndDoc(int hDC);

        [DllImport("gdi32.dll")]
        private static extern int StartPage(int hDC);

        [DllImport("gdi32.dll")]
        private static extern int EndPage(int hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(int hDC, int nIndex);

        /// <summary>
        /// Win32 DOCINFO passed to StartDoc; cbSize must hold the marshalled size of the structure
        /// before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOCINFO
        {
            internal int cbSize;
            [MarshalAs(UnmanagedType.LPTStr)] internal string lpszDocName;
            [MarshalAs(UnmanagedType.LPTStr)] internal string lpszOutput;
            [MarshalAs(UnmanagedType.LPTStr)] internal string lpszDataType;
            internal int fwType;
        }

        /// <summary>
        /// Indexes for GetDeviceCaps: LOGPIXELSX/Y give the device resolution in dots per inch, and
        /// PHYSICALOFFSETX/Y give the distance from the physical page edge to the printable area in
        /// device pixels.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const int PHYSICALOFFSETX = 112;
        private const int PHYSICALOFFSETY = 113;
        #endregion

        #region Variables locales
        /// <summary>
        /// May contain procedure variables, which are replaced at print time; if the result is
        /// empty, the user is asked for a printer.
        /// </summary>
        private string nomImprimante = "";
        /// <summary>
        /// Raw DEVMODE bytes for the printer; null means the printer's own defaults are used, with
        /// orientation and copies taken from the document's first page.
        /// </summary>
        private byte[] devmode = null;
        /// <summary>
        /// The three page flags choose the first page, the middle pages and the last page.
        /// </summary>
        private bool premierePage = true;
        private bool autresPages = true;
        private bool dernierePage = true;
        /// <summary>
        /// Comma-separated page numbers and ranges, such as "1,3-5,8-", where a range with no end
        /// runs to the last page.
        /// </summary>
        private string pages = "";
        /// <summary>
        /// Printer choice made by the user, kept between runs of this instance so that the prompt
        /// appears only once, until FirstRun clears it.
        /// </summary>
        private Dictionary<string, object> userPrinter = new Dictionary<string, object>();
        /// <summary>
        /// Stamps drawn on the printed pages; their images are loaded at the start of each print
        /// and disposed at its end.
        /// </summary>
        private List<Tampon> tampons = new List<Tampon>();
        #endregion

        #region Constantes de travail
        /// <summary>
        /// Keys shared with the interaction handler for the printer prompt and its answers.
        /// </summary>
        private const string keyPrinterName = "PrinterName";
        private const string keyPrintProperties = "PrintProperties";
        private const string keyFirstPage = "FirstPage";
        private const string keyOtherPages = "OtherPages";
        private const string keyLastPage = "LastPage";
        private const string keyPages = "Pages";
        /// <summary>
        /// Table and column names used to store the action and its stamps in the internal database.
        /// </summary>
        private const string tableTampon = "tampon";
        private const string colonneIdProcedure = "idProcedure";
        private const string colonneIdAction = "idAction";
        private const string colonneNomImprimante = "nomImprimante";
        private const string colonneDevMode = "devmode";
        private const string colonnePremierePage = "premierePage";
        private const string colonneAutresPages = "autresPages";
        private const string colonneDernierePage = "dernierePage";
        private const string colonnePages = "pages";
        #endregion

        /// <summary>
        /// Constructeur de la classe.
        /// </summary>
        public ActionImprimer()
        {
            Nature = NatureAction.Imprimer;
        }

        /// <summary>
        /// Renvoie la chaîne de caractères représentant l'instance.
        /// </summary>
        /// <returns>Chaîne de caractères de l'instance.</returns>
        public override string ToString()
        {
            return "Action Imprimer";
        }

        /// <summary>
        /// Propriété indiquant que l'action imprime sur un réceptacle d'impression ou non.
        /// </summary>
        /// <remarks>Action bloquée à true afin que les contrôles d'accès aux variables d'environnement de la procédure soit en lecture seule.</remarks>
        public override bool PrintingAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Propriété exposant le nom de l'imprimante sur laquelle imprimer.
        /// </summary>
        public string NomImprimante
        {
            get
            {
                return nomImprimante;
            }
            set
            {
                nomImprimante = value;
            }
        }

        /// <summary>
        /// Propriété exposant les propriétés de l'imprimante.
        /// </summary>
        public byte[] DevMode
        {
            get
            {
                // Arrays are reference types, so the caller and this instance share the same
                // bytes.
                return devmode;
            }
            set
            {
                devmode = value;
            }
        }

        /// <summary>
        /// Propriété exposant l'option d'impression de la première page.
        /// </summary>
        public bool PremierePage
        {
            get
            {
                return premierePage;
            }
            set
            {
                premierePage = value;
            }
        }

        /// <summary>
        /// Propriété exposant l'option d'impression des autres pages.
        /// </summary>
        public bool AutresPages
        {
            get
            {
                return autresPages;
            }
            set
            {
                autresPages = value;
            }
        }

        /// <summary>
        /// Propriété exposant l'option d'impression de la dernière page.
        /// </summary>
        public bool DernierePage
        {
            get
            {
                return dernierePage;
            }
            set
            {
                dernierePage = value;
            }
        }

        /// <summary>
        /// Propriété exposant les options d'impression de pages.
        /// </summary>
        public string Pages
        {
            get
            {
                return pages;
            }
            set
            {
                pages = value;
            }
        }

        /// <summary>
        /// Propriété exposant la collection des tampons.
        /// </summary>
        public List<Tampon> Tampons
        {
            get
            {
                // Returns the live list, so changes made by callers apply directly to this action.
                return tampons;
            }
        }

        /// <summary>
        /// Méthode virtuelle d'exécution de la désérialisation du document.
        /// </summary>
        /// <param name="document">Liste de pages composant le document à traiter.</param>
        public override void Executer(List<Page> document)
        {
            // An empty document prints nothing and reports no progress.
            if (document.Count == 0)
            {
                return;
            }
            printDocument(document);

            // The message uses the configured name after variable replacement, not a name chosen
            // at the prompt.
            OnExecuteInProgress("Document imprimé sur " + procedureTraitement.RemplacerVariables(nomImprimante) + ".");
        }

        /// <summary>
        /// Fonction d'impression d'un document non paginé selon les spécifications en cours.
        /// </summary>
        /// <param name="document">Liste de pages composant le document à traiter.</param>
        private void printDocument(List<Page> document)
        {
            // Every native handle, unmanaged block and GDI+ object is declared before the try, so
            // the finally block can release whatever exists when an exception is thrown.
            int hPrinter = 0;
            IntPtr pPrinter = IntPtr.Zero;
            IntPtr defmode = IntPtr.Zero;

            int hDC = 0;
            int docResult = 0;
            DOCINFO di = new DOCINFO();

            Graphics graphics = null;
            MemoryStream ms = null;
            Metafile metafile = null;

            float marginLeft = 0;
            float marginTop = 0;

            string nom = "";
            // Working copies of the settings; the prompt may override them for this run only and
            // never changes the stored fields.
            byte[] dm = devmode;
            bool p1 = premierePage;
            bool p2 = autresPages;
            bool pd = dernierePage;
            string pp = pages;

            try
            {
                // Stays false unless every selected page has been sent without an exception.
                printingPerformed = false;

                nom = procedureTraitement.RemplacerVariables(nomImprimante);
                if (nom == "")
                {
                    // On a first run the cache is emptied, which forces a fresh prompt.
                    if (FirstRun)
                    {
                        userPrinter.Clear();
                    }
                    // The prompt is needed when no printer name has been cached yet; every key is
                    // reset to its default so that the handler starts from a known state.
                    if (userPrinter.Count == 0 || !userPrinter.ContainsKey(keyPrinterName) || userPrinter[keyPrinterName] + "" == "")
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

                        // The handler fills userPrinter with the user's answers; each cancel
                        // result ends the run with its own exception, and CancelAction and NoReply
                        // both abort only this action.
                        switch (OnInteractionRequested(userPrinter))
                        {
                            case InteractionRequestResult.Ok:
                                nom = userPrinter[keyPrinterName] + "";
                                dm = (byte[])userPrinter[keyPrintProperties];
                                p1 = Convert.ToBoolean(userPrinter[keyFirstPage]);
                                p2 = Convert.ToBoolean(userPrinter[keyOtherPages]);
                                pd = Convert.ToBoolean(userPrinter[keyLastPage]);
                                pp = userPrinter[keyPages] + "";
                                // When the user types a page list, the three flags are cleared so
                                // that only the list selects pages.
                                if (pp.Trim() != "")
                                {
                                    p1 = false;
                                    p2 = false;
                                    pd = false;
                                }
                                break;

                            case InteractionRequestResult.CancelAction:
                            case InteractionRequestResult.NoReply:
                                throw new AbortedActionException();

                            case InteractionRequestResult.CancelDocument:
                                throw new AbortedDocumentException();

                            case InteractionRequestResult.CancelProcedure:
                                throw new AbortedProcedureException();

                            case InteractionRequestResult.CancelPrintJob:
                                throw new AbortedPrintJobException();
                        }
                    }
                    else
                    {
                        // A printer is already cached, so the earlier answers are reused without
                        // asking; as in the prompt path, a page list clears the flags.
                        nom = userPrinter[keyPrinterName] + "";
                        dm = (byte[])userPrinter[keyPrintProperties];
                        p1 = Convert.ToBoolean(userPrinter[keyFirstPage]);
                        p2 = Convert.ToBoolean(userPrinter[keyOtherPages]);
                        pd = Convert.ToBoolean(userPrinter[keyLastPage]);
                        pp = userPrinter[keyPages] + "";
                        if (pp.Trim() != "")
                        {
                            p1 = false;
                            p2 = false;
                            pd = false;
                        }
                    }
                }

                if (tampons.Count > 0)
                {
                    foreach (Tampon stamp in tampons)
                    {
                        // An empty image path means a text-only stamp; image paths may contain
                        // procedure variables.
                        if (stamp.Image != "")
                        {
                            stamp.ObjetAssocie = Image.FromFile(procedureTraitement.RemplacerVariables(stamp.Image));
                        }
                    }
                }

                OrientationImpression orientation = OrientationImpression.Portrait;
                // The stored DEVMODE is copied into unmanaged memory for CreateDC, and its
                // orientation decides landscape; in this case the document's own orientation and
                // copies are not applied.
                if (dm != null)
                {
                    defmode = Marshal.AllocCoTaskMem(dm.Length);
                    for (int i = 0; i < dm.Length; i++)
                    {
                        Marshal.WriteByte(defmode, i, dm[i]);
                    }
                    // The DEVMODE header holds a 32-character device name, then 12 bytes of
                    // fields, then dmOrientation, so the offset is 76 with 2-byte characters. The
                    // value 2 means landscape.
                    if (Marshal.ReadInt16(defmode, 32 * Marshal.SystemDefaultCharSize + 12) == 2)
                    {
                        orientation = OrientationImpression.Paysage;
                    }

                }
                else
                {
                    // No stored DEVMODE, so the printer's default one is fetched through
                    // GetPrinter level 8, whose result is a pointer to that DEVMODE.
                    raiseSystemException(OpenPrinter(nom, out hPrinter, IntPtr.Zero));
                    int cb = 0;
                    // This first call passes no buffer and only reports the required size in cb.
                    GetPrinter(hPrinter, 8, IntPtr.Zero, 0, ref cb);
                    pPrinter = Marshal.AllocCoTaskMem(cb);
                    raiseSystemException(GetPrinter(hPrinter, 8, pPrinter, cb, ref cb));
                    // The buffer holds the pointer followed by the data it points to, so cb minus
                    // one pointer is taken as the size of the DEVMODE to copy.
                    cb = cb - Marshal.SizeOf(typeof(IntPtr));
                    defmode = Marshal.AllocCoTaskMem(cb);
                    for (int i = 0; i < cb; i++)
                    {
                        // Each byte is read through the pointer stored at the start of the buffer,
                        // which gives a private copy that can be edited.
                        Marshal.WriteByte(defmode, i, Marshal.ReadByte(Marshal.ReadIntPtr(pPrinter), i));
                    }
                    Marshal.FreeCoTaskMem(pPrinter);
                    pPrinter = IntPtr.Zero;
                    ClosePrinter(hPrinter);
                    hPrinter = 0;

                    orientation = OrientationImpression.Portrait;
                    // Orientation comes from the first page: 1 is written for portrait and 2 for
                    // landscape, at the dmOrientation offset.
                    if (document[0].Parametres.Orientation == OrientationImpression.Portrait)
                    {
                        Marshal.WriteInt16(defmode, 32 * Marshal.SystemDefaultCharSize + 12, (Int16)1);
                    }
                    else
                    {
                        Marshal.WriteInt16(defmode, 32 * Marshal.SystemDefaultCharSize + 12, (Int16)2);
                        orientation = OrientationImpression.Paysage;
                    }
                    // Offset 22 past the device name is dmCopies, after dmOrientation,
                    // dmPaperSize, dmPaperLength, dmPaperWidth and dmScale at 2 bytes each.
                    Marshal.WriteInt16(defmode, 32 * Marshal.SystemDefaultCharSize + 22, document[0].Parametres.Copies);
                }

                // If the first CreateDC returns no device context, it is tried once more with the
                // same arguments before the print fails.
                hDC = CreateDC("WINSPOOL", nom, null, defmode);
                if (hDC == 0)
                {
                    hDC = CreateDC("WINSPOOL", nom, null, defmode);
                    if (hDC == 0)
                    {
                        throw new Exception("Impossible de créer le contexte de périphérique (CreateDC).");
                    }
                }

                // Converts the unprintable offset into hundredths of an inch, the unit used for
                // drawing. Example: 100 pixels at 600 dpi gives 16.67.
                marginLeft = (float)GetDeviceCaps(hDC, PHYSICALOFFSETX) / (float)GetDeviceCaps(hDC, LOGPIXELSX) * 100;
                marginTop = (float)GetDeviceCaps(hDC, PHYSICALOFFSETY) / (float)GetDeviceCaps(hDC, LOGPIXELSY) * 100;
                // In landscape the two offsets are exchanged before stamps use them.
                if (orientation == OrientationImpression.Paysage)
                {
                    float swap = marginLeft;
                    marginLeft = marginTop;
                    marginTop = swap;
                }

                // Null output and data type with fwType 0 send the job to the device the context
                // was created for; the job is named after the first page's print job.
                di.cbSize = Marshal.SizeOf<DOCINFO>(di);
                di.lpszDocName = document[0].TravailImpression.Nom;
                di.lpszOutput = null;
                di.lpszDataType = null;
                di.fwType = 0;
                docResult = StartDoc(hDC, ref di);
                raiseSystemException(docResult);
                // Pages are numbered from 1. A page prints if any rule selects it: page 1 through
                // its flag, the last page through its flag, middle pages through the middle-pages
                // flag, or the range list.
                for (int i = 1; i <= document.Count; i++)
                {
                    bool imprimerPage = false;
                    // A one-page document counts as both first and last, so either flag prints it.
                    if (i == 1)
                    {
                        if (p1 || (i == document.Count && pd))
                        {
                            imprimerPage = true;
                        }
                    }
                    // Example with 3 pages, p1 and pd true and p2 false: page 1 prints, page 2 is
                    // skipped, and page 3 prints.
                    if (i == document.Count && pd)
                    {
                        imprimerPage = true;
                    }
                    else if (p2 && i != 1 && i != document.Count)
                    {
                        imprimerPage = true;
                    }
                    else if (pp.Trim() != "")
                    {
                        // The range list is checked only when no flag has selected the page, so it
                        // can only add pages.
                        foreach (string group in pp.Split(','))
                        {
                            string[] numbers = group.Split('-');
                            if (numbers.Length > 0)
                            {
                                int start = 0;
                                // A start that is missing or not a number parses as 0, and the
                                // group is then ignored by the start > 0 test below.
                                int.TryParse(numbers[0], out start);
                                int end = start;
                                if (numbers.Length > 1)
                                {
                                    // "8-" gives an end of 999999, so it selects page 8 and every
                                    // later page. A single number "5" has end = start, and a
                                    // reversed range such as "5-3" selects nothing.
                                    if (numbers[1] == "")
                                    {
                                        end = 999999;
                                    }
                                    else
                                    {
                                        int.TryParse(numbers[1], out end);
                                    }
                                }
                                if (start > 0 && i >= start && i <= end)
                                {
                                    imprimerPage = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (imprimerPage)
                    {
                        // Pages that are not selected are never started, so they produce no output
                        // at all.
                        raiseSystemException(StartPage(hDC));
                        // The Graphics object is created for each printed page, after StartPage,
                        // and released before EndPage.
                        graphics = Graphics.FromHdc(new IntPtr(hDC));
                        // Background stamps are drawn first, so the page content covers them.
                        if (tampons.Count > 0)
                        {
                            foreach (Tampon stamp in tampons)
                            {
                                if (!stamp.PremierPlan && stamp.TesterNumeroPage(i, document.Count))
                                {
                                    printStamp(stamp, graphics, marginLeft, marginTop);
                                }
                            }
                        }
                        // Each page's data is loaded as a metafile from memory and drawn once,
                        // then released before the next page.
                        ms = new MemoryStream(document[i - 1].Donnees);
                        metafile = new Metafile(ms);
                        // Centres the metafile on the printable area, after converting its pixel
                        // size to hundredths of an inch. Example: a clip width of 800 and a width
                        // of 2000 px at 300 dpi (666.67) give lx = 66.67.
                        float lx = (graphics.VisibleClipBounds.Width - (metafile.Width / metafile.HorizontalResolution * 100)) / 2;
                        float ty = (graphics.VisibleClipBounds.Height - (metafile.Height / metafile.VerticalResolution * 100)) / 2;
                        graphics.DrawImage(metafile, lx, ty);
                        metafile.Dispose();
                        metafile = null;
                        ms.Close();
                        ms.Dispose();
                        ms = null;
                        // Foreground stamps are drawn after the content, so they appear on top of
                        // it.
                        if (tampons.Count > 0)
                        {
                            foreach (Tampon stamp in tampons)
                            {
                                if (stamp.PremierPlan && stamp.TesterNumeroPage(i, document.Count))
                                {
                                    printStamp(stamp, graphics, marginLeft, marginTop);
                                }
                            }
                        }
                        // The Graphics is released and set to null before EndPage, so that the
                        // finally block does not dispose it a second time.
                        graphics.Dispose();
                        graphics = null;
                        raiseSystemException(EndPage(hDC));
                    }
                }
                printingPerformed = true;
            }
            finally
            {
                // Cleanup runs in reverse dependency order: EndDoc is called only if StartDoc
                // succeeded, and only then is the device context deleted and the unmanaged DEVMODE
                // memory freed.
                if (hPrinter != 0)
                {
                    ClosePrinter(hPrinter);
                }
                if (metafile != null)
                {
                    metafile.Dispose();
                }
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                }
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                if (docResult != 0)
                {
                    EndDoc(hDC);
                }
                if (hDC != 0)
                {
                    DeleteDC(hDC);
                }
                if (pPrinter != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pPrinter);
                }
                if (defmode != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(defmode);
                }
                // Stamp bitmaps loaded for this run are disposed here, whether printing succeeded
                // or failed.
                if (tampons.Count > 0)
                {
                    foreach (Tampon stamp in tampons)
                    {
                        if (stamp.ObjetAssocie != null && stamp.ObjetAssocie is Bitmap)
                        {
                            ((Bitmap)stamp.ObjetAssocie).Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fonction de gestion des erreurs retournées par la couche système.
        /// </summary>
        /// <param name="result">Le résultat de l'appel système.</param>
        private void raiseSystemException(int result)
        {
            // Any zero or negative native result becomes an exception that includes the last Win32
            // error code.
            if (result <= 0)
            {
                throw new Exception("Erreur système n ° : " + Marshal.GetLastWin32Error().ToString());
            }
        }

        /// <summary>
        /// Fonction d'impression des tampons d'un document.
        /// </summary>
        /// <param name="stamp">Tampon à imprimer.</param>
        /// <param name="graphics">Contexte de périphérique associé au document.</param>
        /// <param name="marginX">Marge X induite par le pilote d'imprimante.</param>
        /// <param name="marginY">Marge Y induite par le pilote d'imprimante.</param>
        private void printStamp(Tampon stamp, Graphics graphics, float marginX, float marginY)
        {
            // Only Bitmap images are drawn. Dividing by 2.54 turns 254 stored units into 100
            // drawing units, and the printer margin is then subtracted: an ImageX of 254 with a
            // 16.67 margin is drawn at 83.33.
            if (stamp.ObjetAssocie != null && stamp.ObjetAssocie is Bitmap)
            {
                // A width or height of 0 means the bitmap's own pixel size is used, scaled by the
                // same 2.54 factor.
                graphics.DrawImage((Image)stamp.ObjetAssocie, stamp.ImageX / 2.54f - marginX, stamp.ImageY / 2.54f - marginY, (float)((stamp.ImageLargeur == 0 ? ((Image)stamp.ObjetAssocie).Width : stamp.ImageLargeur) / 2.54), (float)((stamp.ImageHauteur == 0 ? ((Image)stamp.ObjetAssocie).Height : stamp.ImageHauteur) / 2.54));
            }
            // Text is drawn after the image, so it overlaps it. Stamp text may contain procedure
            // variables.
            if (stamp.Texte != "")
            {
                if (stamp.TexteStyle == TamponStyleTexte.Normal)
                {
                    Font font = null;
                    Brush brush = null;
                    try
                    {
                        FontStyle style = FontStyle.Regular;
                        // Each font style flag of the stamp is mapped to the matching FontStyle
                        // bit.
                        if ((stamp.TexteStylePolice & TamponStylePolice.Barre) > 0)
                        {
                            style |= FontStyle.Strikeout;
                        }
                        if ((stamp.TexteStylePolice & TamponStylePolice.Gras) > 0)
                        {
                            style |= FontStyle.Bold;
                        }
                        if ((stamp.TexteStylePolice & TamponStylePolice.Italique) > 0)
                        {
                            style |= FontStyle.Italic;
                        }
                        if ((stamp.TexteStylePolice & TamponStylePolice.SousLigne) > 0)
                        {
                            style |= FontStyle.Underline;
                        }
                        font = new Font(stamp.TextePolice, stamp.TexteTaillePolice, style);
                        brush = new SolidBrush(Color.FromArgb(stamp.TexteCouleur));

                        // The origin is moved to the text position, so that the rotation below
                        // turns the text around its own anchor.
                        graphics.TranslateTransform((float)stamp.TexteX / 2.54f - marginX, (float)stamp.TexteY / 2.54f - marginY);
                        if (stamp.TexteOrientation != 0)
                        {
                            // GDI+ rotates clockwise, so 360 minus the angle turns the text
                            // counter-clockwise. Example: 90 gives 270, which turns the text a
                            // quarter turn counter-clockwise.
                            graphics.RotateTransform(360 - stamp.TexteOrientation);
                        }
                        // The caller's text rendering hint is saved and restored around
                        // DrawString.
                        TextRenderingHint renderingHint = graphics.TextRenderingHint;
                        graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        graphics.DrawString(procedureTraitement.RemplacerVariables(stamp.Texte), font, brush, 0f, 0f);
                        graphics.TextRenderingHint = renderingHint;
                        // The transform is cleared, so the next stamp starts again from the page
                        // origin.
                        graphics.ResetTransform();
                    }
                    finally
                    {
                        if (font != null)
                        {
                            font.Dispose();
                        }
                        if (brush != null)
                        {
                            brush.Dispose();
                        }
                    }
                }
                else
                {
                    GraphicsPath path = null;
                    Matrix m = null;
                    try
                    {
                        path = new GraphicsPath();
                        // Builds the same style as an int; the values 1, 2, 4 and 8 match
                        // FontStyle Bold, Italic, Underline and Strikeout.
                        int style = 0;
                        if ((stamp.TexteStylePolice & TamponStylePolice.Barre) > 0)
                        {
                            style += 8;
                        }
                        if ((stamp.TexteStylePolice & TamponStylePolice.Gras) > 0)
                        {
                            style += 1;
                        }
                        if ((stamp.TexteStylePolice & TamponStylePolice.Italique) > 0)
                        {
                            style += 2;
                        }
                        if ((stamp.TexteStylePolice & TamponStylePolice.SousLigne) > 0)
                        {
                            style += 4;
                        }
                        // The path origin is cast to whole units, and the rotation below turns the
                        // path around that same point.
                        Point origine = new Point((int)(stamp.TexteX / 2.54f - marginX), (int)(stamp.TexteY / 2.54f - marginY));
                        path.AddString(procedureTraitement.RemplacerVariables(stamp.Texte), new FontFamily(stamp.TextePolice), style, stamp.TexteTaillePolice, origine, StringFormat.GenericDefault);
                        if (stamp.TexteOrientation != 0)
                        {
                            m = new Matrix();
                            m.RotateAt(360 - stamp.TexteOrientation, origine);
                            path.Transform(m);
                        }
                        // Contour draws only the outline in the text colour; the other outlined
                        // style first fills the glyphs with the background colour and then
                        // outlines them.
                        if (stamp.TexteStyle == TamponStyleTexte.Contour)
                        {
                            graphics.DrawPath(new Pen(Color.FromArgb(stamp.TexteCouleur)), path);
                        }
                        else
                        {
                            graphics.FillPath(new SolidBrush(Color.FromArgb(stamp.TexteCouleurFond)), path);
                            graphics.DrawPath(new Pen(Color.FromArgb(stamp.TexteCouleur)), path);
                        }
                    }
                    finally
                    {
                        if (path != null)
                        {
                            path.Dispose();
                        }
                        if (m != null)
                        {
                            m.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Méthode de sauvegarde de la définition de l'action dans la base de données interne.
        /// </summary>
        /// <param name="destination">Enregistrement de destination dans la base de données interne.</param>
        public override void SauverDefinition(DataRow destination)
        {
            // The base class writes its own columns first; this method then adds the printing
            // settings.
            base.SauverDefinition(destination);

            destination[colonneNomImprimante] = nomImprimante;
            // A null DEVMODE leaves the column as it was in the row.
            if (devmode != null)
            {
                destination[colonneDevMode] = devmode;
            }
            destination[colonnePremierePage] = premierePage;
            destination[colonneAutresPages] = autresPages;
            destination[colonneDernierePage] = dernierePage;
            destination[colonnePages] = pages;

            // Each stamp becomes a new row in the stamp table, carrying this action's procedure
            // and action ids so that ChargerDefinition can find it again.
            foreach (Tampon stamp in tampons)
            {
                DataRow row = destination.Table.DataSet.Tables[tableTampon].NewRow();
                row[colonneIdProcedure] = destination[colonneIdProcedure];
                row[colonneIdAction] = destination[colonneIdAction];
                stamp.SauverDefinition(row);
                destination.Table.DataSet.Tables[tableTampon].Rows.Add(row);
            }
        }

        /// <summary>
        /// Méthode de chargement de la définition de l'action en provenance de la base de données interne.
        /// </summary>
        /// <param name="source">Enregistrement source de la base de données interne.</param>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            nomImprimante = source[colonneNomImprimante] + "";
            // A null DEVMODE column restores null, which means the printer defaults are used at
            // print time.
            if (source.IsNull(colonneDevMode))
            {
                devmode = null;
            }
            else
            {
                devmode = (byte[])source[colonneDevMode];
            }
            // The three flag columns must hold booleans; a null value makes these casts throw.
            premierePage = (bool)source[colonnePremierePage];
            autresPages = (bool)source[colonneAutresPages];
            dernierePage = (bool)source[colonneDernierePage];
            pages = source[colonnePages] + "";

            tampons.Clear();
            // Stamps are rebuilt from the rows whose procedure and action ids match this row, and
            // the filter is built from the two ids as text.
            DataRow[] rows = source.Table.DataSet.Tables[tableTampon].Select(colonneIdProcedure + " = " + source[colonneIdProcedure].ToString() + " and " + colonneIdAction + " = " + source[colonneIdAction].ToString());
            foreach (DataRow row in rows)
            {
                Tampon stamp = new Tampon();
                stamp.ChargerDefinition(row);
                tampons.Add(stamp);
            }
            // Frees the spare list capacity once all stamps are loaded.
            tampons.TrimExcess();
        }

        /// <summary>
        /// Méthode de duplication de l'instance.
        /// </summary>
        /// <returns>Instance dupliquée de l'objet.</returns>
        public override object Clone()
        {
            // The base class creates the instance; the fields specific to printing are then copied
            // here.
            ActionImprimer destination = (ActionImprimer)base.Clone();

            destination.nomImprimante = nomImprimante;
            if (devmode == null)
            {
                destination.devmode = null;
            }
            else
            {
                // The DEVMODE bytes are copied into a new array, so that changes to the clone do
                // not alter the original.
                destination.devmode = new byte[devmode.Length];
                devmode.CopyTo(destination.devmode, 0);
            }
            destination.premierePage = premierePage;
            destination.autresPages = autresPages;
            destination.dernierePage = dernierePage;
            destination.pages = pages;

            // A new list of cloned stamps is created, so that the copy and the original never
            // share stamps.
            destination.tampons = new List<Tampon>();
            foreach (Tampon stamp in tampons)
            {
                destination.tampons.Add((Tampon)stamp.Clone());
            }
            destination.tampons.TrimExcess();

            return destination;
        }
    }
}
