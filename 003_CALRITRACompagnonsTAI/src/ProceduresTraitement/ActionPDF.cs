/*
 * Turns the EMF pages of a print job into a PDF file through the native dynapdf.dll API, and can
 * then sign that file with SignLib. The action keeps its settings in fields that SauverDefinition
 * and ChargerDefinition map to columns of a DataRow. Its stamps are stored as child rows of the
 * "tampon" table, keyed by the procedure and action ids, and Clone copies the settings into a new
 * instance. Executer checks the input format, calls EMFVersPDF and hands the resulting path to the
 * owning procedure. EMFVersPDF configures one native handle in a fixed order, merges any existing
 * file according to the save mode, appends the selected pages with their stamps, writes the file
 * with or without encryption, and always frees the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.IO;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using SignLib.Pdf;
using SignLib;
using O2S.Components.PDFRender4NET;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Processing action that produces a PDF from a list of pages. Every native call takes the
    /// IntPtr handle created in EMFVersPDF, so all P/Invoke declarations below are only meaningful
    /// between pdfNewPDF and pdfDeletePDF in that method.
    /// </summary>
    public class ActionPDF:Action
    {
        /// <summary>
        /// Password kind for pdfOpenImportFile, marshalled as its int value. This action only
        /// passes ptOwner, together with the manager password after variable substitution.
        /// </summary>
        public enum TPwdType
        {
            ptOpen = 0,
            ptOwner = 1
        }
        /// <summary>
        /// Identifiers passed as Int32 to pdfSetDocInfoW. Value 1 has no member here, so the
        /// numbers must be kept as they are rather than renumbered.
        /// </summary>
        private enum TInfos
        {
            infoAuthor = 0,
            infoKeywords = 2,
            infoCreator = 3,
            infoSubject = 4,
            infoTitle = 5
        }
        /// <summary>
        /// Single viewer-preference ids sent one call at a time to pdfSetViewerPreferences with
        /// AddVal 0, each only when the matching display option is false.
        /// </summary>
        private enum TViewerPrefId
        {
            vpHideToolBar = 1,
            vpHideMenuBar = 2,
            vpHideWindowUI = 4,
            vpDisplayDocTitle = 32
        }
        /// <summary>
        /// Coordinate system choice for pdfSetPageCoords. Stamp positions and the metafile
        /// rectangle computed later are all expressed in the system selected here, so it is set
        /// before any page is appended.
        /// </summary>
        private enum TPageCoords
        {
            pcCartesian = 0,
            pcOldStyle = 1
        }
        /// <summary>
        /// Colour-space ids for pdfSetColorSpace. EMFVersPDF selects csBGRInv; colours sent to
        /// pdfSetFillColor and pdfSetStrokeColor are built in the $BBGGRR layout.
        /// </summary>
        private enum TColorSpace
        {
            csDeviceRGB = 0,
            csBGRInv = 3
        }
        /// <summary>
        /// Text rendering modes; the fixed label written in evaluation mode uses tmFillStroke,
        /// while stamps pass the numeric value of their own TexteStyle instead.
        /// </summary>
        private enum TTextDrawMode
        {
            tmNormal = 0,
            tmStroke = 1,
            tmFillStroke = 2
        }
        /// <summary>
        /// Bit flags combined with | and marshalled as uint to pdfSetImportFlags. The Ajouter
        /// branch uses ifImportAll | ifImportAsPage, the Inserer branch only ifImportAsPage.
        /// </summary>
        private enum TImportFlags : uint
        {
            /// <summary>
            /// 0x0FFFFFFE sets bits 1 to 27, so it covers every single flag below 0x10000000 except
            /// ifNoContent (bit 0), and none of the three top flags.
            /// </summary>
            ifImportAll = 0x0FFFFFFE,
            ifContentOnly = 0x0,
            ifNoContent = 0x1,
            ifImportAsPage = 0x80000000,
            ifCatalogAction = 0x2,
            ifPageActions = 0x4,
            ifBookmarks = 0x8,
            ifArticles = 0x10,
            ifPageLabels = 0x20,
            ifThumbs = 0x40,
            ifTranspGroups = 0x80,
            ifSeparationInfo = 0x100,
            ifBoxColorInfo = 0x200,
            ifStructureTree = 0x400,
            ifTransition = 0x800,
            ifSearchIndex = 0x1000,
            ifJavaScript = 0x2000,
            ifJSActions = 0x4000,
            ifDocInfo = 0x8000,
            ifEmbeddedFiles = 0x200000,
            ifFileCollections = 0x400000,
            /// <summary>
            /// Union of the annotation flags listed after it: 0x10000 + 0x20000 + 0x40000 + 0x80000
            /// + 0x100000 + 0x800000 = 0x9F0000.
            /// </summary>
            ifAllAnnots = 0x9F0000,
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
        /// Font style passed to pdfLoadFont and, as Int32, to pdfSetFontW. Flag bits sit in the low
        /// byte, the width values occupy bits 8 to 11 and the weight values the high bits, so at
        /// most one width and one weight can be or-ed with the flags.
        /// </summary>
        public enum TFStyle : uint
        {
            fsNone = 0x00000000,
            fsItalic = 0x00000001,
            fsUnderlined = 0x00000004,
            fsStriked = 0x00000008,
            fsVerticalMode = 0x00000010,

            fsUltraCondensed = 0x00000100,
            fsExtraCondensed = 0x00000200,
            fsCondensed = 0x00000300,
            fsSemiCondensed = 0x00000400,
            fsNormal = 0x00000500,
            fsSemiExpanded = 0x00000600,
            fsExpanded = 0x00000700,
            fsExtraExpanded = 0x00000800,
            fsUltraExpanded = 0x00000900,

            fsThin = 0x06400000,
            fsExtraLight = 0x0C800000,
            fsLight = 0x12C00000,
            fsRegular = 0x19000000,
            fsMedium = 0x1F400000,
            fsDemiBold = 0x25800000,
            fsBold = 0x2BC00000,
            fsExtraBold = 0x32000000,
            fsBlack = 0x38400000,
            fsUltraBlack = 0x3E800000
        }
        /// <summary>
        /// Members carry implicit values from 0 upward and are passed to the native library as
        /// ints, so inserting or reordering a member changes the code page that cpUnicode and every
        /// later entry send.
        /// </summary>
        public enum TCodepage
        {
            cp1250,
            cp1251,
            cp1252,
            cp1253,
            cp1254,
            cp1255,
            cp1256,
            cp1257,
            cp1258,
            cp8859_2,
            cp8859_3,
            cp8859_4,
            cp8859_5,
            cp8859_6,
            cp8859_7,
            cp8859_8,
            cp8859_9,
            cp8859_10,
            cp8859_13,
            cp8859_14,
            cp8859_15,
            cp8859_16,
            cpSymbol,
            cp437,
            cp737,
            cp775,
            cp850,
            cp852,
            cp855,
            cp857,
            cp860,
            cp861,
            cp862,
            cp863,
            cp864,
            cp865,
            cp866,
            cp869,
            cp874,
            cpUnicode,
            cpCJK_Big5_Uni,
            cpCJK_EUC_JP_Uni,
            cpCJK_EUC_KR_Uni,
            cpCJK_EUC_TW_Uni,
            cpCJK_GBK_Uni,
            cpCJK_GB12345_Uni,
            cpCJK_HZ_Uni,
            cpCJK_2022_CN_Uni,
            cpCJK_2022_JP_Uni,
            cpCJK_2022_KR_Uni,
            cpCJK_646_CN_Uni,
            cpCJK_646_JP_Uni,
            cpCJK_IR_165_Uni,
            cpCJK_932_Uni,
            cpCJK_949_Uni,
            cpCJK_950_Uni,
            cpCJK_JOHAB_Uni,
            cpShiftJIS,
            cpBig5,
            cpGB2312,
            cpWansung,
            cpJohab,
            cpMacRoman,
            cpAdobeStd,
            cpInternal,
            cpGlyphIndexes,
            cpPDFDocEnc,
            cpExtCMap,
            cpDingbats
        }
        
        /// <summary>
        /// Document information; the four strings go through procedureTraitement.RemplacerVariables
        /// when the PDF is built, so they may hold variables rather than final text.
        /// </summary>
        private PDFVersion versionPDF = PDFVersion.Version_1_4;
        private string auteur = "";
        private string titre = "";
        private string sujet = "";
        private string motsCles = "";

        /// <summary>
        /// Rendering options; each enum is sent to the native library as the number produced by
        /// ToString("d").
        /// </summary>
        private PDFProfondeurCouleurs profondeurCouleurs = PDFProfondeurCouleurs.Profondeur24bits;
        private PDFNiveauCompression niveauCompression = PDFNiveauCompression.Normal;
        private PDFTypeCompressionImages typeCompressionImages = PDFTypeCompressionImages.JPEG;
        private bool inclurePolices = true;
        /// <summary>
        /// Sent unchanged to pdfSetJPEGQuality; Int16 so that it round-trips through an Int16
        /// column in SauverDefinition and ChargerDefinition.
        /// </summary>
        private Int16 qualiteJPEG = 80;

        /// <summary>
        /// Viewer settings; modeConsultation has no initialiser, so a new action uses that enum's
        /// zero value.
        /// </summary>
        private PDFModeConsultation modeConsultation;
        private PDFDispositionPages dispositionPages = PDFDispositionPages.Continue;
        private bool afficherBarreOutils = true;
        private bool afficherBarreMenu = true;
        private bool afficherControlesFenetre = true;
        private bool afficherTitreDocument;
        private PDFZoom zoom = PDFZoom.PleineLargeur;

        /// <summary>
        /// Output path template and signature settings. An empty fichierCertificat means no
        /// signature step; passwords are kept in clear in memory and only pass through
        /// TAI.Cryptage.Proteger when written to a row.
        /// </summary>
        private string destination = "";
        private string fichierCertificat = "";
        private string motPasseCertificat = "";
        private string motifSignature = "";
        private string lieuSignature = "";
        private PDFCryptage cryptage = PDFCryptage.Aucun;
        private string motPasseUtilisateur = "";
        private string motPasseGestionnaire = "";

        /// <summary>
        /// Permission switches; they only influence the output when cryptage is not Aucun, where
        /// they become the restriction mask given to pdfCloseFileEx.
        /// </summary>
        private bool interdireCryptageMetaDonnees = true;
        private bool interdireImpression;
        private bool interdireModification = true;
        private bool interdireCopie = true;
        private bool interdireAjout = true;
        private bool interdireRemplissageChamps = true;
        private bool interdireExtraction;
        private bool interdireAssemblage = true;
        private bool interdireImpressionHauteResolution = true;
        /// <summary>
        /// When true, EMFVersPDF adds bit 0x00200000 to the metafile conversion flags.
        /// </summary>
        private bool masquerExterieurRectangle;
        /// <summary>
        /// Decides how an existing destination file is handled: Remplacer deletes it first, Ajouter
        /// imports it before the new pages, Inserer imports it after them.
        /// </summary>
        private PDFModeEnregistrement modeEnregistrement;

        /// <summary>
        /// Page selection: first, last and middle pages are chosen by flags, and pages holds extra
        /// ranges such as "2,4-" that are consulted only when the flags did not already select a
        /// page.
        /// </summary>
        private bool premierePage = true;
        private bool autresPages = true;
        private bool dernierePage = true;
        private string pages = "";

        /// <summary>
        /// Stamps; EMFVersPDF builds one native template per entry and matches them by position, so
        /// the list order must stay stable during a conversion.
        /// </summary>
        List<Tampon> tampons = new List<Tampon>();

        /// <summary>
        /// Name of the DataSet table holding one row per stamp, linked to the action row by
        /// idProcedure and idAction.
        /// </summary>
        private const string tableTampon = "tampon";

        /// <summary>
        /// Column names must match the DataTable schema exactly; SauverDefinition writes them and
        /// ChargerDefinition reads them back with casts that expect the same types.
        /// </summary>
        private const string colonneIdProcedure = "idProcedure";
        private const string colonneIdAction = "idAction";
        private const string colonneVersionPDF = "versionPDF";
        private const string colonneAuteur = "auteur";
        private const string colonneTitre = "titre";
        private const string colonneSujet = "sujet";
        private const string colonneMotsCles = "motsCles";

        private const string colonneProfondeurCouleurs = "profondeurCouleurs";
        private const string colonneNiveauCompression = "niveauCompression";
        private const string colonneTypeCompressionImages = "typeCompressionImages";
        private const string colonneInclurePolices = "inclurePolices";
        private const string colonneQualiteJPEG = "qualiteJPEG";

        private const string colonneModeConsultation = "modeConsultation";
        private const string colonneDispositionPages = "dispositionPages";
        private const string colonneAfficherBarreOutils = "afficherBarreOutils";
        private const string colonneAfficherBarreMenu = "afficherBarreMenu";
        private const string colonneAfficherControlesFenetre = "afficherControlesFenetre";
        private const string colonneAfficherTitreDocument = "afficherTitreDocument";
        private const string colonneZoom = "zoom";
        private const string colonneDestination = "destination";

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
        private const string colonneFichierCertificat = "fichierCertificat";
        private const string colonneMotPasseCertificat = "motPasseCertificat";
        private const string colonneMotifSignature = "motifSignature";
        private const string colonneLieuSignature = "lieuSignature";

        /// <summary>
        /// Unlike the other constants this column name starts with an upper-case letter; it is used
        /// as is in both save and load.
        /// </summary>
        private const string colonneMasquerExterieurRectangle = "MasquerExterieurRectangle";

        private const string colonneModeEnregistrement = "modeEnregistrement";

        private const string colonnePremierePage = "premierePage";
        private const string colonneAutresPages = "autresPages";
        private const string colonneDernierePage = "dernierePage";
        private const string colonnePages = "pages";

        /// <summary>
        /// Native entry points of dynapdf.dll. Functions with a W suffix take UTF-16 strings, while
        /// the Ansi declarations marshal strings such as file names and passwords as ANSI text.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern IntPtr pdfNewPDF();
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfSetLicenseKey(IntPtr IPDF, string Value);
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfDeletePDF(IntPtr IPDF);

        // Set the mode how pdfLib handles the error conditions
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetErrorMode(IntPtr IPDF, int ErrMode);

        // Return last error message
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern IntPtr pdfGetErrorMessage(IntPtr IPDF);

        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetPDFVersion(IntPtr IPDF, int Version);
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfSetDocInfoW(IntPtr IPDF, System.Int32 DInfo, [MarshalAs(UnmanagedType.LPWStr)] string Value);

        // Set color depth of an image if the image has no color depth
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetDefBitsPerPixel(IntPtr IPDF, int Value);

        // Set the compression level for streamed data
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetCompressionLevel(IntPtr IPDF, int CompressLevel);

        // Set the filter compression
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetCompressionFilter(IntPtr IPDF, int ComprFilter);

        // Sets the conversion flags. A mask with the bit flags must be passed.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetMetaConvFlags(IntPtr IPDF, int Flags);

        // Set JPEG quality for compression of color and gray scale images.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetJPEGQuality(IntPtr IPDF, int Value);

        // Page mode
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetPageMode(IntPtr IPDF, int Mode);

        // Page layout
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetPageLayout(IntPtr IPDF, int Layout);

        // Viewer preferences
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetViewerPreferences(IntPtr IPDF, int Value, int AddVal);

        // Creates a new PDF file
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfCreateNewPDFW(IntPtr IPDF, [MarshalAs(UnmanagedType.LPWStr)] string OutPDF);

        /// <summary>
        /// Starts a new page in the document held by the handle; pdfSetPageWidth and
        /// pdfSetPageHeight that follow it apply to that page, and pdfEndPage closes it.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfAppend(IntPtr IPDF);

        // Finalizes the current page
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfEndPage(IntPtr IPDF);

        // Sets the width of a new page in Value
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetPageWidth(IntPtr IPDF, double Value);

        // Sets the height of a new page in Value
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetPageHeight(IntPtr IPDF, double Value);

        // Orients the page in portrait or landscape.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetOrientation(IntPtr IPDF, int Value);

        // Define the cordinate system
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetPageCoords(IntPtr IPDF, int PageCoords);

        // Sets the physical dimenison for the placeable metafile given in units per inch
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetWMFPixelPerInch(IntPtr IPDF, int Value);

        // Copy the contents of a memory buffer containing an EMF or WMF. Insert the metafile
        // into the current PDF file
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfInsertMetafileEx(IntPtr IPDF, byte[] Buffer, int bufSize, double PosX, double PosY, double Width, double Height);

        // Insert an enhanced metafile from the specified enhanced metafile handle (EMF)
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfInsertMetafileFromHandle(IntPtr IPDF, IntPtr hEnhMetafile, double PosX, double PosY, double Width, double Height);

        // Closes the PDF file
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfCloseFile(IntPtr IPDF);

        /// <summary>
        /// Closes and writes the output with encryption: OpenPwd is the user password, OwnerPwd the
        /// manager password, KeyLen the numeric cryptage value and Restrict the permission mask.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfCloseFileEx(IntPtr IPDF, string OpenPwd, string OwnerPwd, int KeyLen, int Restrict);

        /// <summary>
        /// Signing variants of the close call; the signature in this file is applied afterwards
        /// with SignLib instead.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfCloseAndSignFile(IntPtr IPDF, string CertFile, string Password, [MarshalAs(UnmanagedType.LPStr)] string Reason, [MarshalAs(UnmanagedType.LPStr)] string Location);
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfCloseAndSignFileEx(IntPtr IPDF, string OpenPwd, string OwnerPwd, int KeyLen, int Restrict, string CertFile, string Password, [MarshalAs(UnmanagedType.LPStr)] string Reason, [MarshalAs(UnmanagedType.LPStr)] string Location);

        // Begins the definition of a template of size Width, Height.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfBeginTemplate(IntPtr IPDF, double Width, double Height);

        // Ends the definition of the current template and returns the template handle.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfEndTemplate(IntPtr IPDF);

        /// <summary>
        /// Selects the font for the following text calls; a negative result is treated as failure,
        /// unlike most other calls here, which fail on 0.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfSetFontW(IntPtr IPDF, [MarshalAs(UnmanagedType.LPWStr)] string Name, int Style, double Size, int Embed, int CP);

        // Set the current text drawing mode (tmFill, tmStroke or tmFillStroke)
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetTextDrawMode(IntPtr IPDF, int Mode);
        // Set the fill color to Color, used to draw filled ractangles and for other
        // drawing operations. The function accepts color values in the format $BBGGRR.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetFillColor(IntPtr IPDF, int Color);

        // Set the stroke color to Color, used to draw rectangles and for
        // other drawing operations. The function accepts color values in the format $BBGGRR.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetStrokeColor(IntPtr IPDF, int Color);

        // Writes a text from AText at position PosX, PosY rotated by Angle
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfWriteAngleTextW(IntPtr IPDF, [MarshalAs(UnmanagedType.LPWStr)] string AText, double Angle, double PosX, double PosY, double Radius, double YOrigin);

        // Inserts an image of the current page of size Width and Height at the point (PosX, PosY).
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfInsertImageEx(IntPtr IPDF, double PosX, double PosY, double ScaleWidth, double ScaleHeight, string AFile, int Index);

        // Draws the page template of the template handle at position PosX and PosY and in
        // the size of Width and Height.
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfPlaceTemplate(IntPtr IPDF, int TmplHandle, double PosX, double PosY, double ScaleWidth, double ScaleHeight);

        // Save the current graphic state
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSaveGraphicState(IntPtr IPDF);

        // Restore the graphic state
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfRestoreGraphicState(IntPtr IPDF);

        /// <summary>
        /// Chooses the colour space used by later colour calls; called once before the output file
        /// is created.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfSetColorSpace(IntPtr IPDF, int ColorSpace);

        // Reads the format and size of an image file
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfReadImageFormat2(IntPtr IPDF, string FileName, int Index, out int Width, out int Height, out int BitsPerPixel, out int UseZip);

        /// <summary>
        /// Opens an existing PDF for import; this code treats any non-zero result as failure, the
        /// opposite of most other checks.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfOpenImportFile(IntPtr IPDF, string FileName, TPwdType PwdType, string Password);

        /// <summary>
        /// Closes the import file opened by pdfOpenImportFile; its return value is not checked.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfCloseImportFile(IntPtr IPDF);

        // Set the flags which object type must be processed during the import
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfSetImportFlags(IntPtr IPDF, TImportFlags Flags);

        /// <summary>
        /// Imports the open file's pages starting at DestPage; a negative result is treated as
        /// failure.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfImportPDFFile(IntPtr IPDF, int DestPage, double ScaleX, double ScaleY);

        /// <summary>
        /// Called in the finally block before pdfDeletePDF to release the document data held by the
        /// handle.
        /// </summary>
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int pdfFreePDF(IntPtr IPDF);

        // Opens a file new file for output
        [DllImport("dynapdf.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int pdfOpenOutputFileW(IntPtr IPDF, [MarshalAs(UnmanagedType.LPWStr)] string OutPDF);

        // Adds a path which is searched to find a font
        [DllImport("dynapdf", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfAddFontSearchPath(IntPtr IPDF, string APath, int Recursive);

        // Loads a font from the byte array
        [DllImport("dynapdf", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int pdfLoadFont(IntPtr IPDF, byte[] Buffer, int BufSize, TFStyle Style, double Size, int Embed, TCodepage CP);

        #region ActionPDF

        /// <summary>
        /// Marks the instance as a PDF action so the shared Action code can tell the kind of action
        /// apart.
        /// </summary>
        public ActionPDF()
        {
            this.Nature = NatureAction.PDF;
        }

        public override string ToString()
        {
            return "Action PDF";
        }

        /// <summary>
        /// Version du PDF.
        /// </summary>
        public PDFVersion VersionPDF
        {
            get { return versionPDF; }
            set { versionPDF = value; }
        }
        /// <summary>
        /// Titre du document.
        /// </summary>
        public string Titre
        {
            get { return titre; }
            set { titre = value; }
        }
        /// <summary>
        /// Auteur du document.
        /// </summary>
        public string Auteur
        {
            get { return auteur; }
            set { auteur = value; }
        }
        /// <summary>
        /// Sujet du document.
        /// </summary>
        public string Sujet
        {
            get { return sujet; }
            set { sujet = value; }
        }
        /// <summary>
        /// Mots clés associés au document.
        /// </summary>
        public string MotsCles
        {
            get { return motsCles; }
            set { motsCles = value; }
        }

        /// <summary>
        /// Profondeur des couleurs des informations enregistrées par défaut.
        /// </summary>
        public PDFProfondeurCouleurs ProfondeurCouleurs
        {
            get { return profondeurCouleurs; }
            set { profondeurCouleurs = value; }
        }
        /// <summary>
        /// Niveau de compression des données enregistrées.
        /// </summary>
        public PDFNiveauCompression NiveauCompression
        {
            get { return niveauCompression; }
            set { niveauCompression = value; }
        }
        /// <summary>
        /// Type de compression des données graphiques.
        /// </summary>
        public PDFTypeCompressionImages TypeCompressionImages
        {
            get { return typeCompressionImages; }
            set { typeCompressionImages = value; }
        }
        /// <summary>
        /// Qualité de compression JPEG.
        /// </summary>
        public Int16 QualiteJPEG
        {
            get { return qualiteJPEG; }
            set { qualiteJPEG = value; }
        }
        /// <summary>
        /// Inclus les polices dans le document pour garantir la bonne restitution des caractères alphanumériques.
        /// </summary>
        public bool InclurePolices
        {
            get { return inclurePolices; }
            set { inclurePolices = value; }
        }

        /// <summary>
        /// Mode de consultation du document PDF.
        /// </summary>
        public PDFModeConsultation ModeConsultation
        {
            get { return modeConsultation; }
            set { modeConsultation = value; }
        }
        /// <summary>
        /// Disposition des pages du document lors de la consultation.
        /// </summary>
        public PDFDispositionPages DispositionPages
        {
            get { return dispositionPages; }
            set { dispositionPages = value; }
        }
        /// <summary>
        /// Afficher la barre d'outils dans le visualiseur de document.
        /// </summary>
        public bool AfficherBarreOutils
        {
            get { return afficherBarreOutils; }
            set { afficherBarreOutils = value; }
        }
        /// <summary>
        /// Afficher la barre de menu dans le visualiseur de document.
        /// </summary>
        public bool AfficherBarreMenu
        {
            get { return afficherBarreMenu; }
            set { afficherBarreMenu = value; }
        }
        /// <summary>
        /// Afficher les controles de la fenêtre dans le visualiseur du document.
        /// </summary>
        public bool AfficherControlesFenetre
        {
            get { return afficherControlesFenetre; }
            set { afficherControlesFenetre = value; }
        }
        /// <summary>
        /// Afficher le titre du document.
        /// </summary>
        public bool AfficherTitreDocument
        {
            get { return afficherTitreDocument; }
            set { afficherTitreDocument = value; }
        }
        /// <summary>
        /// Niveau de zoom affecté à l'affichage des pages du document.
        /// </summary>
        public PDFZoom Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }
        /// <summary>
        /// Destination du fichier PDF à générer.
        /// </summary>
        public string Destination
        {
            // The value may contain variables; EMFVersPDF expands it with RemplacerVariables and
            // then normalises it with Moteur.ValidateFileName.
            get { return destination; }
            set { destination = value; }
        }
        /// <summary>
        /// Mode en cas d'ajout des informations dans un fichier déjà existant.
        /// </summary>
        public PDFModeEnregistrement ModeEnregistrement
        {
            get { return modeEnregistrement; }
            set { modeEnregistrement = value; }
        }
        /// <summary>
        /// Chemin complet du fichier du certificat permettant la signature électronique.
        /// </summary>
        public string FichierCertificat
        {
            get { return fichierCertificat; }
            set { fichierCertificat = value; }
        }
        /// <summary>
        /// Mot de passe pour le certificat de signature electronique.
        /// </summary>
        public string MotPasseCertificat
        {
            get { return motPasseCertificat; }
            set { motPasseCertificat = value; }
        }
        /// <summary>
        /// Motif de la signature.
        /// </summary>
        public string MotifSignature
        {
            get { return motifSignature; }
            set { motifSignature = value; }
        }
        /// <summary>
        /// Lieu de la signature.
        /// </summary>
        public string LieuSignature
        {
            get { return lieuSignature; }
            set { lieuSignature = value; }
        }
        /// <summary>
        /// Mode de cryptage du document.
        /// </summary>
        public PDFCryptage Cryptage
        {
            get { return cryptage; }
            set { cryptage = value; }
        }
        /// <summary>
        /// Mot de passe de l'utilisateur.
        /// </summary>
        public string MotPasseUtilisateur
        {
            get { return motPasseUtilisateur; }
            set { motPasseUtilisateur = value; }
        }
        /// <summary>
        /// Mot de passe du gestionnaire.
        /// </summary>
        public string MotPasseGestionnaire
        {
            get { return motPasseGestionnaire; }
            set { motPasseGestionnaire = value; }
        }
        /// <summary>
        /// Interdire l'impression du document.
        /// </summary>
        public bool InterdireImpression
        {
            get { return interdireImpression; }
            set { interdireImpression = value; }
        }
        /// <summary>
        /// Interdire la modification du document.
        /// </summary>
        public bool InterdireModification
        {
            get { return interdireModification; }
            set { interdireModification = value; }
        }
        /// <summary>
        /// Interdire la copie du document.
        /// </summary>
        public bool InterdireCopie
        {
            get { return interdireCopie; }
            set { interdireCopie = value; }
        }
        /// <summary>
        /// Interdire l'ajout ou la modification d'éléments de texte.
        /// </summary>
        public bool InterdireAjout
        {
            get { return interdireAjout; }
            set { interdireAjout = value; }
        }
        /// <summary>
        /// Interdire le remplissage des champs du document PDF.
        /// </summary>
        public bool InterdireRemplissageChamps
        {
            get { return interdireRemplissageChamps; }
            set { interdireRemplissageChamps = value; }
        }
        /// <summary>
        /// Interdire l'extraction des données du document PDF.
        /// </summary>
        public bool InterdireExtraction
        {
            get { return interdireExtraction; }
            set { interdireExtraction = value; }
        }
        /// <summary>
        /// Interdire l'insertion, la suppression ou la rotation des pages.
        /// </summary>
        public bool InterdireAssemblage
        {
            get { return interdireAssemblage; }
            set { interdireAssemblage = value; }
        }
        /// <summary>
        /// Interdire l'impression à haute résolution.
        /// </summary>
        public bool InterdireImpressionHauteResolution
        {
            get { return interdireImpressionHauteResolution; }
            set { interdireImpressionHauteResolution = value; }
        }
        /// <summary>
        /// Appliquer le cryptage aux informations internes.
        /// </summary>
        public bool InterdireCryptageMetaDonnees
        {
            get { return interdireCryptageMetaDonnees; }
            set { interdireCryptageMetaDonnees = value; }
        }
        /// <summary>
        /// Liste des tampons.
        /// </summary>
        public List<Tampon> Tampons
        {
            // No setter: callers add or remove stamps on the returned list itself, and
            // ChargerDefinition and Clone refill or replace it.
            get { return tampons; }
        }
        /// <summary>
        /// Masquer l'extérieur des rectangles.
        /// </summary>
        public bool MasquerExterieurRectangle
        {
            get { return masquerExterieurRectangle; }
            set { masquerExterieurRectangle = value; }
        }
        /// <summary>
        /// Ajouter les informations sur la première page.
        /// </summary>
        public bool PremierePage
        {
            get { return premierePage; }
            set { premierePage = value; }
        }
        /// <summary>
        /// Ajouter les informations sur les autres pages.
        /// </summary>
        public bool AutresPages
        {
            get { return autresPages; }
            set { autresPages = value; }
        }
        /// <summary>
        /// Ajouter les informations sur la dernière page.
        /// </summary>
        public bool DernierePage
        {
            get { return dernierePage; }
            set { dernierePage = value; }
        }
        /// <summary>
        /// Ajouter les informations sur d'autres pages.
        /// </summary>
        public string Pages
        {
            // Comma-separated page numbers or ranges, for example "3,5-7,9-"; an open upper bound
            // means up to page 999999.
            get { return pages; }
            set { pages = value; }
        }
        #endregion
        #region Méthodes
        /// <summary>
        /// Runs the action on a whole print job: only the format of the first page is checked, and
        /// every page must be EMF data because EMFVersPDF parses it as a metafile.
        /// </summary>
        public override void Executer(List<Page> document)
        {
            string fichier;

            // document[0] is read without a count check, so an empty list throws before any PDF
            // work starts.
            if (document[0].TravailImpression.Format != TAI.FormatTravailImpression.EMF)
                throw new ActionPDFException("Le format de données <" + document[0].TravailImpression.Format.ToString() + "> n'est pas pris en charge par l'action.");

            // Builds and writes the PDF; on failure an ActionPDFException propagates and the
            // procedure is never told about a file.
            fichier = EMFVersPDF(document);

            // Records the produced path on the owning procedure so that later steps can find the
            // file that was just written.
            this.procedureTraitement.StoreLastUpdatedFile(fichier);

            // Reports the final path through the progress event.
            this.OnExecuteInProgress("Fichier : " + fichier);
        }
        /// <summary>
        /// Writes every setting into the action row and then one child row per stamp;
        /// base.SauverDefinition runs first so that the id columns copied into the stamp rows are
        /// already set.
        /// </summary>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);

            // Enums are stored as their numeric value: ToString("d") gives the number as text, for
            // instance "4", and Int16.Parse turns it back into a number for the column.
            destination[colonneVersionPDF] = Int16.Parse(versionPDF.ToString("d"));
            destination[colonneAuteur] = auteur;
            destination[colonneTitre] = titre;
            destination[colonneSujet] = sujet;
            destination[colonneMotsCles] = motsCles;

            destination[colonneProfondeurCouleurs] = Int16.Parse(profondeurCouleurs.ToString("d"));
            destination[colonneNiveauCompression] = Int16.Parse(niveauCompression.ToString("d"));
            destination[colonneTypeCompressionImages] = Int16.Parse(typeCompressionImages.ToString("d"));
            destination[colonneInclurePolices] = inclurePolices;
            destination[colonneQualiteJPEG] = Int16.Parse(qualiteJPEG.ToString("d"));

            destination[colonneModeConsultation] = Int16.Parse(modeConsultation.ToString("d"));
            destination[colonneDispositionPages] = Int16.Parse(dispositionPages.ToString("d"));
            destination[colonneAfficherBarreOutils] = afficherBarreOutils;
            destination[colonneAfficherBarreMenu] = afficherBarreMenu;
            destination[colonneAfficherControlesFenetre] = afficherControlesFenetre;
            destination[colonneZoom] = Int16.Parse(zoom.ToString("d"));
            destination[colonneAfficherTitreDocument] = afficherTitreDocument;
            destination[colonneDestination] = this.destination;
            destination[colonneFichierCertificat] = fichierCertificat;
            // Passwords are passed through TAI.Cryptage.Proteger before storage, and
            // ChargerDefinition reverses this with Deproteger.
            destination[colonneMotPasseCertificat] = TAI.Cryptage.Proteger(motPasseCertificat);
            destination[colonneMotifSignature] = motifSignature;
            destination[colonneLieuSignature] = lieuSignature;

            destination[colonneCryptage] = Int16.Parse(cryptage.ToString("d"));
            destination[colonneMotPasseUtilisateur] = TAI.Cryptage.Proteger(motPasseUtilisateur);
            destination[colonneMotPasseGestionnaire] = TAI.Cryptage.Proteger(motPasseGestionnaire);
            destination[colonneInterdireCryptageMetaDonnees] = interdireCryptageMetaDonnees;
            destination[colonneInterdireImpression] = interdireImpression;
            destination[colonneInterdireModification] = interdireModification;
            destination[colonneInterdireCopie] = interdireCopie;
            destination[colonneInterdireAjout] = interdireAjout;
            destination[colonneInterdireRemplissageChamps] = interdireRemplissageChamps;
            destination[colonneInterdireExtraction] = interdireExtraction;
            destination[colonneInterdireAssemblage] = interdireAssemblage;
            destination[colonneInterdireImpressionHauteResolution] = interdireImpressionHauteResolution;

            destination[colonneMasquerExterieurRectangle] = masquerExterieurRectangle;
            destination[colonneModeEnregistrement] = Int16.Parse(modeEnregistrement.ToString("d"));
            destination[colonnePremierePage] = premierePage;
            destination[colonneAutresPages] = autresPages;
            destination[colonneDernierePage] = dernierePage;
            destination[colonnePages] = pages;

            // Stamp rows are only added here, never removed, so saving the same action twice into
            // one DataSet creates duplicate stamp rows.
            foreach (Tampon t in tampons)
            {
                // The stamp table must exist in the same DataSet as the action row; otherwise the
                // table lookup returns null and NewRow fails.
                DataRow ligne = destination.Table.DataSet.Tables[tableTampon].NewRow();

                // Copying both ids links the stamp to this action, and ChargerDefinition selects
                // on exactly these two columns.
                ligne[colonneIdProcedure] = destination[colonneIdProcedure];
                ligne[colonneIdAction] = destination[colonneIdAction];

                t.SauverDefinition(ligne);

                destination.Table.DataSet.Tables[tableTampon].Rows.Add(ligne);
            }
        }
        /// <summary>
        /// Restores the settings from a row produced by SauverDefinition and then reloads the
        /// stamps attached to the same procedure and action ids.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            // Enum.ToObject accepts the stored number even when no enum member has that value, so
            // an unknown number is kept instead of causing an error.
            versionPDF = (PDFVersion)Enum.ToObject(typeof(PDFVersion), source[colonneVersionPDF]);
            auteur = source[colonneAuteur].ToString();
            titre = source[colonneTitre].ToString();
            sujet = source[colonneSujet].ToString();
            motsCles = source[colonneMotsCles].ToString();

            profondeurCouleurs = (PDFProfondeurCouleurs)Enum.ToObject(typeof(PDFProfondeurCouleurs), source[colonneProfondeurCouleurs]);
            niveauCompression = (PDFNiveauCompression)Enum.ToObject(typeof(PDFNiveauCompression), source[colonneNiveauCompression]);
            typeCompressionImages = (PDFTypeCompressionImages)Enum.ToObject(typeof(PDFTypeCompressionImages), source[colonneTypeCompressionImages]);
            // Direct (bool) and (Int16) casts throw InvalidCastException when the column holds
            // DBNull, so these columns must always be filled.
            inclurePolices = (bool)source[colonneInclurePolices];
            qualiteJPEG = (Int16)source[colonneQualiteJPEG];

            modeConsultation = (PDFModeConsultation)Enum.ToObject(typeof(PDFModeConsultation), source[colonneModeConsultation]);
            dispositionPages = (PDFDispositionPages)Enum.ToObject(typeof(PDFDispositionPages), source[colonneDispositionPages]);
            afficherBarreOutils = (bool)source[colonneAfficherBarreOutils];
            afficherBarreMenu = (bool)source[colonneAfficherBarreMenu];
            afficherControlesFenetre = (bool)source[colonneAfficherControlesFenetre];
            zoom = (PDFZoom)Enum.ToObject(typeof(PDFZoom), source[colonneZoom]);
            afficherTitreDocument = (bool)source[colonneAfficherTitreDocument];
            destination = source[colonneDestination].ToString();
            fichierCertificat = source[colonneFichierCertificat].ToString();
            // Reverses the protection applied in SauverDefinition, so the field holds the clear
            // password again.
            motPasseCertificat = TAI.Cryptage.Deproteger(source[colonneMotPasseCertificat].ToString());
            motifSignature = source[colonneMotifSignature].ToString();
            lieuSignature = source[colonneLieuSignature].ToString();

            cryptage = (PDFCryptage)Enum.ToObject(typeof(PDFCryptage), source[colonneCryptage]);
            motPasseUtilisateur = TAI.Cryptage.Deproteger(source[colonneMotPasseUtilisateur].ToString());
            motPasseGestionnaire = TAI.Cryptage.Deproteger(source[colonneMotPasseGestionnaire].ToString());
            interdireCryptageMetaDonnees = (bool)source[colonneInterdireCryptageMetaDonnees];
            interdireImpression = (bool)source[colonneInterdireImpression];
            interdireModification = (bool)source[colonneInterdireModification];
            interdireCopie = (bool)source[colonneInterdireCopie];
            interdireAjout = (bool)source[colonneInterdireAjout];
            interdireRemplissageChamps = (bool)source[colonneInterdireRemplissageChamps];
            interdireExtraction = (bool)source[colonneInterdireExtraction];
            interdireAssemblage = (bool)source[colonneInterdireAssemblage];
            interdireImpressionHauteResolution = (bool)source[colonneInterdireImpressionHauteResolution];

            // These four columns may be null; in that case the field keeps its current value,
            // which for a new instance is false for masquerExterieurRectangle and true for the
            // three page flags.
            if (source[colonneMasquerExterieurRectangle] != DBNull.Value)
                masquerExterieurRectangle = (bool)source[colonneMasquerExterieurRectangle];
            modeEnregistrement = (PDFModeEnregistrement)Enum.ToObject(typeof(PDFModeEnregistrement), source[colonneModeEnregistrement]);
            if (source[colonnePremierePage] != DBNull.Value)
                premierePage = (bool)source[colonnePremierePage];
            if (source[colonneAutresPages] != DBNull.Value)
                autresPages = (bool)source[colonneAutresPages];
            if (source[colonneDernierePage] != DBNull.Value)
                dernierePage = (bool)source[colonneDernierePage];
            // DBNull.ToString() returns an empty string, so a null pages column simply means no
            // extra ranges.
            pages = source[colonnePages].ToString();

            // Clearing first prevents stamps from a previous load staying in the list.
            tampons.Clear();
            // The filter is built by concatenating the raw id values, for example "idProcedure =
            // 12 and idAction = 3", so it relies on numeric ids that need no quoting.
            foreach (DataRow l in source.Table.DataSet.Tables[tableTampon].Select(colonneIdProcedure + " = " + source[colonneIdProcedure].ToString() + " and " + colonneIdAction + " = " + source[colonneIdAction].ToString()))
            {
                Tampon t = new Tampon();

                t.ChargerDefinition(l);

                tampons.Add(t);
            }
            // Trims spare capacity once the list has been filled.
            tampons.TrimExcess();
        }
        /// <summary>
        /// Prime sur la méthode original pour créer une copie de l'action.
        /// </summary>
        /// <returns>Copie de l'action.</returns>
        public override object Clone()
        {
            // Starts from the base copy and then assigns each PDF setting explicitly.
            ActionPDF copie = (ActionPDF)base.Clone();

            copie.versionPDF = versionPDF;
            copie.titre = titre;
            copie.auteur = auteur;
            copie.sujet = sujet;
            copie.motsCles = motsCles;

            copie.profondeurCouleurs = profondeurCouleurs;
            copie.niveauCompression = niveauCompression;
            copie.typeCompressionImages = typeCompressionImages;
            copie.qualiteJPEG = qualiteJPEG;
            copie.inclurePolices = inclurePolices;

            copie.modeConsultation = modeConsultation;
            copie.dispositionPages = dispositionPages;
            copie.afficherBarreOutils = afficherBarreOutils;
            copie.afficherBarreMenu = afficherBarreMenu;
            copie.afficherControlesFenetre = afficherControlesFenetre;
            copie.afficherTitreDocument = afficherTitreDocument;
            copie.zoom = zoom;
            copie.destination = destination;
            copie.fichierCertificat = fichierCertificat;
            copie.motPasseCertificat = motPasseCertificat;
            copie.motifSignature = motifSignature;
            copie.lieuSignature = lieuSignature;

            copie.cryptage = cryptage;
            copie.motPasseUtilisateur = motPasseUtilisateur;
            copie.motPasseGestionnaire = motPasseGestionnaire;
            copie.interdireImpression = interdireImpression;
            copie.interdireModification = interdireModification;
            copie.interdireCopie = interdireCopie;
            copie.interdireAjout = interdireAjout;
            copie.interdireRemplissageChamps = interdireRemplissageChamps;
            copie.interdireExtraction = interdireExtraction;
            copie.interdireAssemblage = interdireAssemblage;
            copie.interdireCryptageMetaDonnees = interdireCryptageMetaDonnees;

            copie.masquerExterieurRectangle = masquerExterieurRectangle;
            copie.modeEnregistrement = modeEnregistrement;
            copie.premierePage = premierePage;
            copie.autresPages = autresPages;
            copie.dernierePage = dernierePage;
            copie.pages = pages;

            // A new list with cloned stamps keeps the copy from sharing, and therefore changing,
            // the original's Tampon objects.
            copie.tampons = new List<Tampon>();
            foreach (Tampon t in tampons)
            {
                copie.tampons.Add((Tampon)t.Clone());
            }
            copie.tampons.TrimExcess();

            return copie;
        }
        #endregion
        #region Fonctions privées
        /// <summary>
        /// Builds the PDF for the given pages and returns the final file path. The native handle is
        /// configured first, then the pages are appended, and the file is only written when
        /// pdfOpenOutputFileW and the close call run at the end.
        /// </summary>
        private string EMFVersPDF(List<Page> document)
        {
            // Template handles, one per stamp at the same index, created lazily on the first page
            // that is actually output.
            Int32[] modeles = null;
            // Stays empty until the destination is resolved; it is also the value returned, so it
            // is set before any page work.
            string fichier = "";
            IntPtr imp;
            
            // A zero handle means the native library could not allocate an instance; nothing needs
            // freeing in that case, so the check comes before the try block.
            imp = pdfNewPDF();
            if (imp.Equals(IntPtr.Zero))
                throw new ActionPDFException("Pas assez de mémoire.");


            // The key comes from Helpers.GetDynaPDF and is set before any other configuration call
            // on the handle.
            pdfSetLicenseKey(imp, Helpers.GetDynaPDF());

            pdfSetErrorMode(imp, 0xFFFF);

            // Every failure inside is raised as ActionPDFException, so that the catch block can
            // append the library's own last error message.
            try
            {
                // The version enum is sent as its numeric value, obtained through ToString("d")
                // and parsed back to Int32.
                if (pdfSetPDFVersion(imp, Int32.Parse(versionPDF.ToString("d"))) == 0)
                    throw new ActionPDFException("Erreur durant la définition de la version PDF.");

                // Affecte les informations du document
                if (pdfSetDocInfoW(imp, (Int32)TInfos.infoTitle, procedureTraitement.RemplacerVariables(titre)) == 0)
                    throw new ActionPDFException("Erreur durant la définition du titre du document.");
                // Each document information field is expanded with RemplacerVariables before being
                // sent, and a failed call stops the whole conversion.
                if (pdfSetDocInfoW(imp, (Int32)TInfos.infoAuthor, procedureTraitement.RemplacerVariables(auteur)) == 0)
                    throw new ActionPDFException("Erreur durant la définition de l'auteur du document.");
                if (pdfSetDocInfoW(imp, (Int32)TInfos.infoSubject, procedureTraitement.RemplacerVariables(sujet)) == 0)
                    throw new ActionPDFException("Erreur durant la définition du sujet du document.");
                if (pdfSetDocInfoW(imp, (Int32)TInfos.infoKeywords, procedureTraitement.RemplacerVariables(motsCles)) == 0)
                    throw new ActionPDFException("Erreur durant la définition des mots clés du document.");
                // The creator field is a fixed string and is not taken from the settings.
                if (pdfSetDocInfoW(imp, (Int32)TInfos.infoCreator, @"CoMPAGNoN T.A.I.") == 0)
                    throw new ActionPDFException("Erreur durant la définition de l'application de création du document.");

                // Default bits per pixel come from profondeurCouleurs, sent as its numeric enum
                // value.
                if (pdfSetDefBitsPerPixel(imp, Int32.Parse(profondeurCouleurs.ToString("d"))) == 0)
                    throw new ActionPDFException("Erreur durant la définition du niveau de profondeur des couleurs.");

                // Indique le niveau de compression pour des données
                if (pdfSetCompressionLevel(imp, Int32.Parse(niveauCompression.ToString("d"))) == 0)
                    throw new ActionPDFException("Erreur durant la définition du niveau de compression.");

                // Change le filtre de compression des images
                if (pdfSetCompressionFilter(imp, Int32.Parse(typeCompressionImages.ToString("d"))) == 0)
                    throw new ActionPDFException("Erreur durant la définition du type de compression des images.");

                // Définie la qualité de la compression en JPEG
                if (pdfSetJPEGQuality(imp, qualiteJPEG) == 0)
                    throw new ActionPDFException("Erreur durant la définition de la qualité des images JPEG.");

                // Appliquer les options pour les données EMF
                int options = 0;
                // Conversion flags for the metafile data: bit 0x80 when fonts are not to be
                // embedded, bit 0x00200000 for masquerExterieurRectangle, and two bits that are
                // always added.
                if (!inclurePolices)
                    options |= 0x00000080;
                if (masquerExterieurRectangle)
                    options |= 0x00200000;
                options |= 0x02000000 | 0x00040000;      // Mode Impression
                // Because the two fixed bits are always or-ed in, options is always positive here
                // and pdfSetMetaConvFlags is always called.
                if (options > 0)
                {
                    if (pdfSetMetaConvFlags(imp, (Int32)options) == 0)
                        throw new ActionPDFException("Erreur durant la configuration du traitement des données EMF.");
                }

                // Définition de l'affichage du document
                if (pdfSetPageMode(imp, Int32.Parse(modeConsultation.ToString("d"))) == 0)
                    throw new ActionPDFException("Erreur durant la définition du mode de consultation du document.");
                // Page mode and layout are the numeric values of modeConsultation and
                // dispositionPages.
                if (pdfSetPageLayout(imp, Int32.Parse(dispositionPages.ToString("d"))) == 0)
                    throw new ActionPDFException("Erreur durant la définition de la disposition des pages du document.");
                // Each hidden element is a separate pdfSetViewerPreferences call; display options
                // left true send nothing, so the viewer's own defaults apply to them.
                if (!afficherBarreOutils)
                    if (pdfSetViewerPreferences(imp, (Int32)TViewerPrefId.vpHideToolBar, 0) == 0)
                        throw new ActionPDFException("Erreur durant la configuration de l'affichage de la barre d'outils du visualiseur.");
                if (!afficherBarreMenu)
                    if (pdfSetViewerPreferences(imp, (Int32)TViewerPrefId.vpHideMenuBar, 0) == 0)
                        throw new ActionPDFException("Erreur durant la configuration de l'affichage de la barre de menu du visualiseur.");
                if (!afficherControlesFenetre)
                    if (pdfSetViewerPreferences(imp, (Int32)TViewerPrefId.vpHideWindowUI, 0) == 0)
                        throw new ActionPDFException("Erreur durant la configuration de l'affichage des contrôles de la fenêtre du visualiseur.");
                if (!afficherTitreDocument)
                    if (pdfSetViewerPreferences(imp, (Int32)TViewerPrefId.vpDisplayDocTitle, 0) == 0)
                        throw new ActionPDFException("Erreur durant la configuration de l'affichage du titre du document par le visualiseur.");
                // The zoom enum's numeric value is sent as a viewer-preference id as well, so
                // PDFZoom values must match ids that this function accepts.
                if (pdfSetViewerPreferences(imp, Int32.Parse(zoom.ToString("d")), 0) == 0)
                    throw new ActionPDFException("Erreur durant la configuration du niveau de zoom.");

                // Change l'origine au coin inférieur gauche
                if (pdfSetPageCoords(imp, (Int32)TPageCoords.pcCartesian) == 0)
                    throw new ActionPDFException("Erreur durant le changement de l'origine des coordonnées.");

                // BGR-inverted colour space, set to go with the $BBGGRR colour values built for
                // the stamps.
                if (pdfSetColorSpace(imp, (Int32)TColorSpace.csBGRInv) == 0)
                    throw new ActionPDFException("Erreur durant le changement de l'espace des couleurs.");

                // The expanded destination is normalised by Moteur.ValidateFileName; the result is
                // also the path that the import, the output file and the signature step use.
                fichier = Moteur.ValidateFileName(procedureTraitement.RemplacerVariables(destination));
                FileInfo fi = new FileInfo(fichier);

                // In Remplacer mode an existing file is deleted before anything is written, so it
                // is gone even if the conversion later fails.
                if ((fi.Exists) && (modeEnregistrement == PDFModeEnregistrement.Remplacer))
                    fi.Delete();
                // Creates the missing folder only when the file does not exist; when the file does
                // exist its folder is known to be present.
                if ((!fi.Exists) && (!fi.Directory.Exists))
                    fi.Directory.Create();

                // A null file name makes the library build the document in memory; the real path
                // is only given later to pdfOpenOutputFileW.
                if (pdfCreateNewPDFW(imp, null) != 0)
                {
                    // si le fichier existe, les nouvelles pages sont ajoutées à sa suite
                    if ((fi.Exists) && (modeEnregistrement == PDFModeEnregistrement.Ajouter))
                    {
                        // on interprète le fichier final (qui existe déjà)
                        if (pdfOpenImportFile(imp, fichier, TPwdType.ptOwner, procedureTraitement.RemplacerVariables(motPasseGestionnaire)) != 0)
                            throw new ActionPDFException("Erreur durant l'ouverture du document PDF <" + fichier + ">.");
                        // ifImportAll | ifImportAsPage brings the old pages in with their content,
                        // so in Ajouter mode the new pages are appended after them.
                        if (pdfSetImportFlags(imp, TImportFlags.ifImportAll | TImportFlags.ifImportAsPage) == 0)
                            throw new ActionPDFException("Erreur durant la définition des attributs d'importation d'un document pdf.");
                        // Imports the existing pages at scale 1.0 starting at page 1, before any
                        // page from the job is added.
                        if (pdfImportPDFFile(imp, 1, 1.0, 1.0) < 0)
                            throw new ActionPDFException("Erreur durant l'importation du document PDF <" + fichier + ">.");
                        // The import file is closed before the new pages are built, because the
                        // same path is written again at the end.
                        pdfCloseImportFile(imp);
                    }

                    // charges les polices intégrées au document
                    foreach (string f in document[0].TravailImpression.FilesEmbeddedFonts)
                    {
                        // Fonts listed for the print job of the first page are loaded from disk;
                        // the embed argument is 1 or 0 from inclurePolices through
                        // Convert.ToInt32.
                        byte[] donnees = File.ReadAllBytes(f);
                        // Chargement de la police à partir d'un tableau
                        if (pdfLoadFont(imp, donnees, donnees.Length, TFStyle.fsNone, 1.0, Convert.ToInt32(inclurePolices), TCodepage.cpUnicode) < 0)
                            throw new ActionPDFException("Erreur durant le chargement de la police <" + f + ">.");
                    }

                    // numeroPage counts positions in the source document, including pages that end
                    // up skipped, and is also what the stamps test against.
                    int numeroPage = 1;
                    // création page par page
                    foreach (Page p in document)
                    {
                        bool pageImprimable = false;
                        
                        // The first matching branch wins. With 5 pages and all three flags false,
                        // pages "2,4-" selects page 2 from "2" and pages 4 and 5 from "4-". A
                        // one-page document is both first and last, so either flag selects it.
                        if ((numeroPage == 1) && (premierePage))
                            pageImprimable = true;
                        else if ((numeroPage == document.Count) && (dernierePage))
                            pageImprimable = true;
                        else if ((autresPages) && (numeroPage != 1) && (numeroPage != document.Count))
                            pageImprimable = true;
                        else if (pages.Trim() != "")
                        {
                            // Ranges are consulted only when none of the flag branches matched; a
                            // page already selected by a flag never reaches this parsing.
                            string[] intervalles = pages.Split(',');

                            for (int s = 0; s < intervalles.Length; s++)
                            {
                                // Split('-') gives one part for "3" and two for "3-7" or "4-";
                                // Int32.TryParse accepts surrounding spaces, so "2, 4" also works.
                                string[] bornes = intervalles[s].Split('-');
                                if (bornes.Length > 0)
                                {
                                    Int32 borneInf = 0;

                                    // A bound that fails to parse stays 0, and the borneInf > 0
                                    // test below then ignores that range.
                                    Int32.TryParse(bornes[0], out borneInf);

                                    Int32 borneSup = borneInf;
                                    if (bornes.Length > 1)
                                    {
                                        // An empty upper bound, as in "4-", means open-ended,
                                        // expressed as 999999.
                                        if (bornes[1] == "")
                                            borneSup = 999999;
                                        else
                                            Int32.TryParse(bornes[1], out borneSup);
                                    }

                                    // Stops at the first matching range, since one match is enough
                                    // to output the page.
                                    if ((borneInf > 0) && (numeroPage >= borneInf) && (numeroPage <= borneSup))
                                    {
                                        pageImprimable = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (pageImprimable)
                        {
                            // Each selected page is appended and later closed with pdfEndPage, so
                            // skipped pages leave no trace in the output.
                            if (pdfAppend(imp) == 0)
                                throw new ActionPDFException("Erreur durant l'ajout d'une nouvelle page dans le document PDF.");

                            // Affecte les dimensions de la page
                            double largeurImpression = dixiemeMM_Points(p.Parametres.Largeur);
                            // Page size comes from tenths of a millimetre: 2100 x 2970 gives
                            // 595.28 x 841.89 points.
                            double hauteurImpression = dixiemeMM_Points(p.Parametres.Hauteur);
                            // Width and height are swapped for landscape, so an A4 landscape page
                            // becomes 841.89 wide and 595.28 high.
                            if (p.Parametres.Orientation == OrientationImpression.Paysage)
                            {
                                double temp = largeurImpression;
                                largeurImpression = hauteurImpression;
                                hauteurImpression = temp;
                            }
                            // The size is set after pdfAppend, so it applies to the page just
                            // opened.
                            if (pdfSetPageWidth(imp, largeurImpression) == 0)
                                throw new ActionPDFException("Erreur durant la définition de la largeur de la page.");
                            if (pdfSetPageHeight(imp, hauteurImpression) == 0)
                                throw new ActionPDFException("Erreur durant la définition de la hauteur de la page.");

                            // Création des emplacements des modèles servant à rajouter les tampons
                            if ((tampons.Count != 0) && (modeles == null))
                            {
                                // Templates are built only once, sized to the first output page;
                                // later pages reuse them even if their size or orientation
                                // differs.
                                modeles = new Int32[tampons.Count];

                                int i = 0;
                                foreach (Tampon t in tampons)
                                {
                                    // Opens a template covering the whole page; the text and image
                                    // calls that follow draw into it until pdfEndTemplate.
                                    int modele = pdfBeginTemplate(imp, largeurImpression, hauteurImpression);
                                    // The handle is stored before its check so that the index
                                    // stays aligned with the stamp list.
                                    modeles[i++] = modele;
                                    
                                    if (modele < 0)
                                        throw new ActionPDFException("Erreur durant la création d'un modèle");
                                    
                                    // Text and image are both optional; a stamp with neither still
                                    // gets an empty template, which keeps the index alignment.
                                    if (t.Texte != "")
                                    {
                                        // The font is embedded (1) with the Unicode code page;
                                        // style and size come from the stamp.
                                        if (pdfSetFontW(imp, t.TextePolice, Int32.Parse(t.TexteStylePolice.ToString("d")), t.TexteTaillePolice, 1, (Int32)TCodepage.cpUnicode) < 0)
                                            throw new ActionPDFException("Erreur durant la définition de la police de caractère.");
                                        // The stamp's TexteStyle is sent as its numeric value, so
                                        // that enum must use the same numbers as TTextDrawMode.
                                        if (pdfSetTextDrawMode(imp, Int32.Parse(t.TexteStyle.ToString("d"))) == 0)
                                            throw new ActionPDFException("Erreur durant la définition du style du texte.");
                                        {
                                            Color c = Color.FromArgb(t.TexteCouleurFond);
                                            // Converts an ARGB colour to $BBGGRR: pure red, with
                                            // R=255, G=0 and B=0, gives 255, which is 0x0000FF,
                                            // and the alpha byte is dropped.
                                            int couleur = c.B * 65536 + c.G * 256 + c.R;
                                            if (pdfSetFillColor(imp, couleur) == 0)
                                                throw new ActionPDFException("Erreur durant la définition de la couleur de remplissage.");
                                        }
                                        {
                                            Color c = Color.FromArgb(t.TexteCouleur);
                                            int couleur = c.B * 65536 + c.G * 256 + c.R;
                                            if (pdfSetStrokeColor(imp, couleur) == 0)
                                                throw new ActionPDFException("Erreur durant la définition de la couleur des traits.");
                                        }
                                        // Stamp text is expanded with RemplacerVariables once,
                                        // when the template is built, so page-dependent values
                                        // keep the result computed for the first output page.
                                        if (pdfWriteAngleTextW(imp, procedureTraitement.RemplacerVariables(t.Texte), t.TexteOrientation, dixiemeMM_Points(t.TexteX), dixiemeMM_Points(t.TexteY), 0.0, 0.0) == 0)
                                            throw new ActionPDFException("Erreur durant l'affichage d'un texte.");
                                    }
                                    if (t.Image != "")
                                    {
                                        // Position and size are converted from tenths of a
                                        // millimetre to points, and the image path is expanded
                                        // with RemplacerVariables.
                                        if (pdfInsertImageEx(imp, dixiemeMM_Points(t.ImageX), dixiemeMM_Points(t.ImageY), dixiemeMM_Points(t.ImageLargeur), dixiemeMM_Points(t.ImageHauteur), procedureTraitement.RemplacerVariables(t.Image), 1) < 0)
                                            throw new ActionPDFException("Erreur durant l'insertion d'une image.");
                                    }

                                    // Closes the template; only then can it be placed on a page.
                                    if (pdfEndTemplate(imp) == 0)
                                        throw new ActionPDFException("Erreur durant la finalisation d'un modèle");
                                }
                            }

                            // Background pass: stamps with PremierPlan false are placed before the
                            // metafile, so the page content is drawn over them.
                            if (tampons.Count > 0)
                            {
                                int i = 0;
                                // affiche les tampons en dessous
                                foreach (Tampon t in tampons)
                                {
                                    // TesterNumeroPage gets the source page position and the total
                                    // page count, so selection rules refer to the original
                                    // numbering and not to the output numbering.
                                    if ((t.PremierPlan == false) && (t.TesterNumeroPage(numeroPage, document.Count)))
                                    {
                                        if (pdfPlaceTemplate(imp, modeles[i], 0.0, 0.0, 0.0, 0.0) == 0)
                                            throw new ActionPDFException("Erreur durant le positionnement d'un tampon.");
                                    }
                                    // i advances for every stamp, whether placed or not, so
                                    // modeles[i] always matches the current stamp.
                                    i++;
                                }
                            }

                            // insertion des images dans le document PDF
                            RectangleF rectangle = new RectangleF(0, 0, (float)largeurImpression, (float)hauteurImpression);
                            // The first four bytes are read as a little-endian Int32 record type;
                            // when it equals 1 the frame rectangle in the header replaces the
                            // default full-page rectangle.
                            if (((Int32)p.Donnees[0] + (Int32)p.Donnees[1] * 256 + (Int32)p.Donnees[2] * 65536 + (Int32)p.Donnees[3] * 16777216) == 1)
                            {
                                // Four little-endian Int32 values at offsets 24 to 39, used as
                                // left, top, right and bottom of the frame.
                                int bord1 = (Int32)p.Donnees[24] + (Int32)p.Donnees[25] * 256 + (Int32)p.Donnees[26] * 65536 + (Int32)p.Donnees[27] * 16777216;
                                int bord2 = (Int32)p.Donnees[28] + (Int32)p.Donnees[29] * 256 + (Int32)p.Donnees[30] * 65536 + (Int32)p.Donnees[31] * 16777216;
                                int bord3 = (Int32)p.Donnees[32] + (Int32)p.Donnees[33] * 256 + (Int32)p.Donnees[34] * 65536 + (Int32)p.Donnees[35] * 16777216;
                                int bord4 = (Int32)p.Donnees[36] + (Int32)p.Donnees[37] * 256 + (Int32)p.Donnees[38] * 65536 + (Int32)p.Donnees[39] * 16777216;

                                // Frame units are converted with /2540*72. A frame of
                                // 0,0,20000,28000 on an A4 page gives 566.93 x 793.70 points,
                                // centred at X 14.17 and Y 24.09.
                                rectangle.Width = (float)((bord3 - bord1) / 2540.0 * 72.0);
                                // Centring uses the page size computed above, so landscape pages
                                // centre on the swapped dimensions.
                                rectangle.X = (float)((largeurImpression - rectangle.Width) / 2.0);
                                rectangle.Height = (float)((bord4 - bord2) / 2540.0 * 72.0);
                                rectangle.Y = (float)((hauteurImpression - rectangle.Height) / 2.0);
                            }
                            if (pdfInsertMetafileEx(imp, p.Donnees, p.Donnees.Length, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height) == 0)
                                throw new ActionPDFException("Erreur durant la conversion des données EMF.");

                            // insertion du tampon sur les pages
                            if (tampons.Count > 0)
                            {
                                int i = 0;
                                // affiche les tampons au premier plan
                                foreach (Tampon t in tampons)
                                {
                                    if ((t.PremierPlan) && (t.TesterNumeroPage(numeroPage, document.Count)))
                                    {
                                        if (pdfPlaceTemplate(imp, modeles[i], 0.0, 0.0, 0.0, 0.0) == 0)
                                            throw new ActionPDFException("Erreur durant le positionnement d'un tampon.");
                                    }
                                    i++;
                                }
                            }

                            // In evaluation mode a fixed label is drawn over each output page; the
                            // graphic state is saved and restored around it so that font and
                            // colour changes do not leak.
                            if (procedureTraitement.ModeEvaluation)
                            {
                                // inscription de CoMPAGNoN T.A.I
                                if (pdfSaveGraphicState(imp) == 0)
                                    throw new ActionPDFException("Erreur durant la sauvegarde du contexte graphique.");
                                // Fixed Arial at size 78.75, embedded, with the Unicode code page.
                                if (pdfSetFontW(imp, "Arial", (Int32)TFStyle.fsNone, 78.75, 1, (Int32)TCodepage.cpUnicode) < 0)
                                    throw new ActionPDFException("Erreur durant la définition de la police de caractère.");
                                if (pdfSetTextDrawMode(imp, (Int32)TTextDrawMode.tmFillStroke) == 0)
                                    throw new ActionPDFException("Erreur durant la définition du style du texte.");
                                if (pdfSetStrokeColor(imp, 0x49BBE1) == 0)
                                    throw new ActionPDFException("Erreur durant la définition de la couleur des traits.");
                                // Position derives from the metafile rectangle: for a full A4
                                // rectangle at 0,0, X = (595.28-425)/2 = 85.14 and Y =
                                // 841.89-(841.89-680)/2 = 760.95, with the text rotated 55
                                // degrees.
                                if (pdfWriteAngleTextW(imp, "CoMPAGNoN T.A.I", 55, rectangle.X + (rectangle.Width - 425) / 2, rectangle.Height - (rectangle.Height + rectangle.Y - 680) / 2, 0.0, 0.0) == 0)
                                    throw new ActionPDFException("Erreur durant l'affichage d'un texte.");
                                if (pdfRestoreGraphicState(imp) == 0)
                                    throw new ActionPDFException("Erreur durant la restauration du contexte graphique.");
                            }
                            // Closes the page, which must happen before the next pdfAppend.
                            if (pdfEndPage(imp) == 0)
                                throw new ActionPDFException("Erreur durant la fermeture d'une nouvelle page dans le document PDF.");
                        }

                        // Incremented for every source page, selected or not.
                        numeroPage++;
                    }

                    // si le fichier existe, il doit être inséré à la suite du nouveau fichier
                    if ((fi.Exists) && (modeEnregistrement == PDFModeEnregistrement.Inserer))
                    {
                        //  on interprete le fichier final (qui existe déjà)
                        if (pdfOpenImportFile(imp, fichier, TPwdType.ptOwner, procedureTraitement.RemplacerVariables(motPasseGestionnaire)) != 0)
                            throw new ActionFusionPDFException("Erreur durant l'ouverture du document PDF <" + fichier + ">.");
                        // Inserer mode imports the existing file after the new pages, so its pages
                        // end up following them.
                        if (pdfSetImportFlags(imp, TImportFlags.ifImportAsPage) == 0)
                            throw new ActionFusionPDFException("Erreur durant la définition des attributs d'importation d'un document PDF.");
                        if (pdfImportPDFFile(imp, 1, 1.0, 1.0) < 0)
                            throw new ActionFusionPDFException("Erreur durant l'importation du document PDF <" + fichier + ">.");
                        pdfCloseImportFile(imp);
                    }

                    // Only now is the target path given; the document built in memory is written
                    // there by the close call that follows.
                    if (pdfOpenOutputFileW(imp, fichier) == 0)
                        throw new ActionPDFException("Erreur durant la définition de l'emplacement du fichier PDF <" + fichier + ">.");

                    // Without encryption a plain close writes the file; otherwise pdfCloseFileEx
                    // gets the passwords, key length and permission mask.
                    if (cryptage == PDFCryptage.Aucun)
                    {
                        if (pdfCloseFile(imp) == 0)
                            throw new ActionPDFException("Erreur durant l'enregistrement du fichier PDF <" + fichier + ">.");
                    }
                    else
                    {
                        // Permission mask: 0x4 printing, 0x8 modification, 0x10 copy, 0x20
                        // additions, then 0x100 to 0x1000 for fields, extraction, assembly,
                        // high-resolution printing and metadata. Forbidding only copy and assembly
                        // gives 0x10 | 0x400 = 0x410.
                        int restriction = 0;
                        if (interdireImpression)
                            restriction |= 0x00000004;
                        if (interdireModification)
                            restriction |= 0x00000008;
                        if (interdireCopie)
                            restriction |= 0x00000010;
                        if (interdireAjout)
                            restriction |= 0x00000020;
                        if ((cryptage != 0) && (interdireRemplissageChamps))
                            restriction |= 0x00000100;
                        // This bit is set when extraction is forbidden, like the other flags.
                        if ((cryptage != 0) && (interdireExtraction))
                            restriction |= 0x00000200;
                        if ((cryptage != 0) && (interdireAssemblage))
                            restriction |= 0x00000400;
                        if ((cryptage != 0) && (interdireImpressionHauteResolution))
                            restriction |= 0x00000800;
                        if ((cryptage != 0) && (interdireCryptageMetaDonnees))
                            restriction |= 0x00001000;
                        // Both passwords are expanded with RemplacerVariables, and the key length
                        // is the numeric value of the cryptage enum.
                        if (pdfCloseFileEx(imp, procedureTraitement.RemplacerVariables(motPasseUtilisateur), procedureTraitement.RemplacerVariables(motPasseGestionnaire), Int32.Parse(cryptage.ToString("d")), restriction) == 0)
                            throw new ActionPDFException("Erreur durant l'enregistrement avec cryptage du fichier PDF <" + fichier + ">.");
                    }
                    // Signing runs on the file already written to disk: it is reloaded, signed and
                    // written back to the same path.
                    if (fichierCertificat != "")
                    {
                        // The certificate path is used as stored, while its password is expanded
                        // with RemplacerVariables; the key is loaded into the machine key set.
                        X509Certificate2 certificat = new X509Certificate2(fichierCertificat, procedureTraitement.RemplacerVariables(motPasseCertificat), X509KeyStorageFlags.MachineKeySet);
                        PdfSignature signeur = new PdfSignature("YOUR_SIGNLIB_SERIAL");

                        // An encrypted file is opened with the manager password, and only when
                        // that password is non-empty after substitution.
                        if ((Cryptage != PDFCryptage.Aucun) && (!String.IsNullOrEmpty(procedureTraitement.RemplacerVariables(motPasseGestionnaire))))
                            signeur.DocumentProperties.Password = procedureTraitement.RemplacerVariables(motPasseGestionnaire);
                        signeur.LoadPdfDocument(fichier);
                        signeur.DigitalSignatureCertificate = certificat;
                        signeur.SigningReason = procedureTraitement.RemplacerVariables(motifSignature);
                        signeur.SigningLocation = procedureTraitement.RemplacerVariables(lieuSignature);
                        signeur.VisibleSignature = false;
                        // Invisible signature with a SHA-256 hash, using the expanded reason and
                        // location.
                        signeur.HashAlgorithm = HashAlgorithm.SHA256;
                        // Overwrites the unsigned file with the signed bytes returned by
                        // ApplyDigitalSignature.
                        File.WriteAllBytes(fichier, signeur.ApplyDigitalSignature());
                    }
                }
                else
                {
                    throw new ActionPDFException("Erreur lors de la création du nouveau document pdf en mémoire.");
                }
            }
            catch (ActionPDFException ex)
            {
                // Keeps the action's own message and adds the library's last error text, when
                // there is one, on a new line.
                string message = ex.Message;

                // The error text is read before the finally block frees the handle, since it
                // belongs to that handle.
                IntPtr erreur = pdfGetErrorMessage(imp);
                if (!erreur.Equals(IntPtr.Zero))
                    message += _lineBreak + Marshal.PtrToStringAnsi(erreur);

                // Rethrows as a new ActionPDFException holding the combined message; exceptions of
                // other types are not caught here and propagate unchanged.
                throw new ActionPDFException(message);
            }
            finally
            {
                // Runs on success and on failure, so the native instance is released whenever
                // pdfNewPDF succeeded.
                if (!imp.Equals(IntPtr.Zero))
                {
                    // Libération de l'espace mémoire
                    pdfFreePDF(imp);
                    // Deletion comes after pdfFreePDF; a failure here is reported as an exception
                    // from the finally block.
                    if (pdfDeletePDF(imp) == 0)
                        throw new ActionPDFException("Suppression de l'instance PDF impossible.");
                }
            }
            // Returns the normalised path, which Executer stores on the procedure.
            return fichier;
        }
        /// <summary>
        /// Converts tenths of a millimetre to PDF points, at 254 tenths per inch and 72 points per
        /// inch.
        /// </summary>
        private double dixiemeMM_Points(int valeur)
        {
            // Rounded to two decimals: 2100 gives 2100/254*72 = 595.2756, returned as 595.28.
            return Math.Round(((double)valeur / (double)254) * (double)72, 2);
        }
        #endregion
    }
}
