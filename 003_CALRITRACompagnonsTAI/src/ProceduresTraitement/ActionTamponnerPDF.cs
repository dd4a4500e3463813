/*
 * Stamps PDF files: for each input file it builds a new document in the native dynapdf library,
 * copies every page across and draws the configured stamps (text and/or image templates) under or
 * over each page, then writes the result to a destination path. Tamponner resolves the source and
 * destination strings through the procedure's variable replacement and walks each source line and
 * each file it expands to. For every page it calls pdfAppend and then InsererTampons, which places
 * the stamps, imports the page and ends it. The settings and the list of Tampon objects are saved
 * to and loaded from DataRows, with the stamps kept in a separate tampon table keyed by procedure
 * and action ids.
 */
using CALRITRA.Compagnons.TAI.TravauxImpression;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
	public class ActionTamponnerPDF : Action
	{
		// Définition des constantes.
		public enum TPwdType
		{
			/// <summary>
			/// Passed to pdfOpenImportFile to choose how the password is applied; Tamponner opens
			/// each input with ptOwner and a null password.
			/// </summary>
			ptOpen = 0x00000000,
			ptOwner = 0x00000001,
			ptForceRepair = 0x00000002,
			ptDontCopyBuf = 0x00000004
		}

		/// <summary>
		/// The values are consecutive indexes starting at 0, not Windows code page numbers.
		/// InsererTampons passes only cpUnicode, cast to Int32, as the last argument of
		/// pdfSetFontW.
		/// </summary>
		public enum TCodepage
		{
			cp1250 = 0x00000000,    // Central European (Windows)
			cp1251 = 0x00000001,    // Cyrillic (Windows)
			cp1252 = 0x00000002,    // Western (Windows)
			cp1253 = 0x00000003,    // Greek (Windows)
			cp1254 = 0x00000004,    // Turkish
			cp1255 = 0x00000005,    // Hebrew
			cp1256 = 0x00000006,    // Arabic
			cp1257 = 0x00000007,    // Baltic
			cp1258 = 0x00000008,    // Vietnam(Windows)
			cp8859_2 = 0x00000009,  // due to ISO 8859_2 standard
			cp8859_3 = 0x0000000A,  // due to ISO 8859_3 standard
			cp8859_4 = 0x0000000B,  // due to ISO 8859_4 standard
			cp8859_5 = 0x0000000C,  // due to ISO 8859_5 standard
			cp8859_6 = 0x0000000D,  // due to ISO 8859_6 standard
			cp8859_7 = 0x0000000E,  // due to ISO 8859_7 standard
			cp8859_8 = 0x0000000F,  // due to ISO 8859_8 standard
			cp8859_9 = 0x00000010,  // due to ISO 8859_9 standard
			cp8859_10 = 0x00000011, // due to ISO 8859_10
			cp8859_13 = 0x00000012, // due to ISO 8859_13
			cp8859_14 = 0x00000013, // due to ISO 8859_14
			cp8859_15 = 0x00000014, // due to ISO 8859_15
			cp8859_16 = 0x00000015, // due to ISO 8859_16
			cpSymbol = 0x00000016,  // Symbol characters
			cp437 = 0x00000017,   // Code Page 437
			cp737 = 0x00000018,   // Code Page 737 (Ancient Greek)
			cp775 = 0x00000019,   // Code Page 775 (Baltic Rim)
			cp850 = 0x0000001A,   // Code Page 850 (DOS Latin-1)
			cp852 = 0x0000001B,   // Code Page 852 (Latin-2)
			cp855 = 0x0000001C,   // Code Page 855 (Cyrillic)
			cp857 = 0x0000001D,   // Code Page 857 (IBM Turkish)
			cp860 = 0x0000001E,   // Code Page 860 (MS DOS Portuguese)
			cp861 = 0x0000001F,   // Code Page 861 (MS DOS Icelandic)
			cp862 = 0x00000020,   // Code Page 862 (Hebrew)
			cp863 = 0x00000021,   // Code Page 863 (MS DOS Canadian-French)
			cp864 = 0x00000022,   // Code Page 864 (Arabic)
			cp865 = 0x00000023,   // Code Page 865 (MS DOS Nordic)
			cp866 = 0x00000024,   // Code Page 866 (MS DOS Russian)
			cp869 = 0x00000025,   // Code Page 869 (IBM Modern Greek)
			cp874 = 0x00000026,   // Code Page 874 (Thai)
			cpUnicode = 0x00000027,     // Unicode
			cpCJK_Big5_Uni = 0x00000028,     // Chinese (from Unicode translation)
			cpCJK_EUC_JP_Uni = 0x00000029,   // Japanese (from Unicode translation)
			cpCJK_EUC_KR_Uni = 0x0000002A,   // Korean (from Unicode translation)
			cpCJK_EUC_TW_Uni = 0x0000002B,   // Chinese (from Unicode translation)
			cpCJK_GBK_Uni = 0x0000002C,      // Chinese (from Unicode translation)
			cpCJK_GB12345_Uni = 0x0000002D,  // Chinese (from Unicode translation)
			cpCJK_HZ_Uni = 0x0000002E,       // Chinese (from Unicode translation)
			cpCJK_2022_CN_Uni = 0x0000002F,  // Chinese (from Unicode translation)
			cpCJK_2022_JP_Uni = 0x00000030,  // Japanese (from Unicode translation)
			cpCJK_2022_KR_Uni = 0x00000031,  // Korean (from Unicode translation)
			cpCJK_646_CN_Uni = 0x00000032,   // Chinese (from Unicode translation)
			cpCJK_646_JP_Uni = 0x00000033,   // Japanese (from Unicode translation)
			cpCJK_IR_165_Uni = 0x00000034,   // Chinese (from Unicode translation)
			cpCJK_932_Uni = 0x00000035,      // Japanese (from Unicode translation)
			cpCJK_949_Uni = 0x00000036,      // Korean (from Unicode translation)
			cpCJK_950_Uni = 0x00000037,      // Chinese (from Unicode translation)
			cpCJK_JOHAB_Uni = 0x00000038,    // Korean (from Unicode translation)
			cpShiftJIS = 0x00000039,         // Japanese
			cpBig5 = 0x0000003A,            // Chinese
			cpGB2312 = 0x0000003B,          // Chinese
			cpWansung = 0x0000003C,         // Korean
			cpJohab = 0x0000003D,           // Korean
			cpMacRoman = 0x0000003E, // Mac OS Roman
			cpAdobeStd = 0x0000003F, // Adobe standard encoding
			cpInternal = 0x00000040, // as original character row from font file
			cpGlyphIndexes = 0x00000041, // font glyph indexes in hex ( for example <12AC>, <ffff> etc.)
			cpPDFDocEnc = 0x00000042, // as is
			cpExtCMap = 0x00000043, // a code is determined by a mapping from font file (you have to supply this table)
			cpDingbats = 0x00000044 // Dingbats chars
		}

		/// <summary>
		/// Appears only in the pdfLoadFont signature; the font style given to pdfSetFontW comes
		/// instead from Tampon.TexteStylePolice, converted to a plain Int32.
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
			fsUltraBlack = 0x3E800000,
		}

		/// <summary>
		/// ifImportAll is 0x0FFFFFFE, which already contains ifStructureTree (0x400), so the
		/// combination used in Tamponner works out to 0x8FFFFFFE: everything plus ifImportAsPage.
		/// </summary>
		private enum TImportFlags : uint
		{
			ifImportAll = 0x0FFFFFFE,   // Everything is included (Default)
			ifContentOnly = 0x00000000,
			ifNoContent = 0x00000001,   // Content isn't included
			ifImportAsPage = 0x80000000,   // Imports document as page, if The flags ifNoContent and ifBorderColor aren't defined
			ifCatalogAction = 0x00000002,   // Document Catalog Action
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
			ifAllAnnots = 0x009F0000,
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
		/// Native entry points of the dynapdf library. Each takes the instance handle from
		/// pdfNewPDF as its first argument. The callers in this class treat a return of 0, or a
		/// negative value for calls that return a handle or an index, as failure.
		/// </summary>
		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr pdfNewPDF();

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfSetLicenseKey(IntPtr IPDF, String Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfDeletePDF(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetErrorMode(IntPtr IPDF, int ErrMode);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr pdfGetErrorMessage(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetPDFVersion(IntPtr IPDF, int Version);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfSetDocInfoW(IntPtr IPDF, int DInfo, String Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetDefBitsPerPixel(IntPtr IPDF, int Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetCompressionLevel(IntPtr IPDF, int CompressLevel);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetCompressionFilter(IntPtr IPDF, int ComprFilter);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetMetaConvFlags(IntPtr IPDF, int Flags);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetJPEGQuality(IntPtr IPDF, int Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetPageMode(IntPtr IPDF, int Mode);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetPageLayout(IntPtr IPDF, int Layout);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetViewerPreferences(IntPtr IPDF, int Value, int AddVal);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfCreateNewPDF(IntPtr IPDF, String OutPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfCreateNewPDFW(IntPtr IPDF, String OutPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfAppend(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfEndPage(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetPageWidth(IntPtr IPDF, Double Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetPageHeight(IntPtr IPDF, Double Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetOrientation(IntPtr IPDF, int Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetPageCoords(IntPtr IPDF, int PageCoords);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetWMFPixelPerInch(IntPtr IPDF, int Value);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfInsertMetafileEx(IntPtr IPDF, [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] Buffer, int bufSize, Double PosX, Double PosY, Double Width, Double Height);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfInsertMetafileFromHandle(IntPtr IPDF, IntPtr hEnhMetafile, Double PosX, Double PosY, Double Width, Double Height);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfCloseFile(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfCloseFileEx(IntPtr IPDF, String OpenPwd, String OwnerPwd, int KeyLen, int Restrict);

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfCloseAndSignFile(IntPtr IPDF, String CertFile, String Password, String Reason, String Location);

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfCloseAndSignFileEx(IntPtr IPDF, String OpenPwd, String OwnerPwd, int KeyLen, int Restrict, String CertFile, String Password, String Reason, String Location);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfBeginTemplate(IntPtr IPDF, Double Width, Double Height);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfEndTemplate(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfSetFontW(IntPtr IPDF, String Name, int Style, Double Size, int Embed, int CP); //TCodepage

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetTextDrawMode(IntPtr IPDF, int Mode);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetFillColor(IntPtr IPDF, int Color);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetStrokeColor(IntPtr IPDF, int Color);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfWriteAngleTextW(IntPtr IPDF, String AText, Double Angle, Double PosX, Double PosY, Double Radius, Double YOrigin);

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfInsertImageEx(IntPtr IPDF, Double PosX, Double PosY, Double ScaleWidth, Double ScaleHeight, String AFile, int Index);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfPlaceTemplate(IntPtr IPDF, int TmplHandle, Double PosX, Double PosY, Double ScaleWidth, Double ScaleHeight);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSaveGraphicState(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfRestoreGraphicState(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfSetColorSpace(IntPtr IPDF, int ColorSpace);

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfReadImageFormat2(IntPtr IPDF, String FileName, int Index, out int Width, out int Height, out int BitsPerPixel, out int UseZip);

		[DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
		private static extern int pdfOpenImportFile(IntPtr IPDF, String FileName, TPwdType PwdType, String Password);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfCloseImportFile(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfSetImportFlags(IntPtr IPDF, TImportFlags Flags);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfImportPDFFile(IntPtr IPDF, int DestPage, Double ScaleX, Double ScaleY);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfFreePDF(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
		private static extern int pdfOpenOutputFileW(IntPtr IPDF, String OutPDF);

		/// <summary>
		/// Without an extension in the library name, Windows appends .dll when loading, so these
		/// two bind to the same library as the other declarations.
		/// </summary>
		[DllImport("dynapdf", CharSet = CharSet.Ansi)]
		private static extern int pdfAddFontSearchPath(IntPtr IPDF, String APath, int Recursive);

		[DllImport("dynapdf", CharSet = CharSet.Ansi)]
		private static extern int pdfLoadFont(IntPtr IPDF, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] [In] byte[] Buffer, int BufSize, TFStyle Style, Double Size, int Embed, TCodepage CP);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr pdfGetBuffer(IntPtr IPDF, out uint BufSize);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfGetInPageCount(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern Double pdfGetPageHeight(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern Double pdfGetPageWidth(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern bool pdfHaveOpenDoc(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern bool pdfImportDocInfo(IntPtr IPDF);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern bool pdfImportPageEx(IntPtr IPDF, int PageNum, Double ScaleX, Double ScaleY);

		[DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
		private static extern int pdfOpenOutputFile(IntPtr IPDF, String OutPDF);


		/// <summary>
		/// When true, it is passed to HandlePotentiallySilentException for every error caught
		/// during stamping.
		/// </summary>
		private bool silentlyFail;

		/// <summary>
		/// Table and column names used by SauverDefinition and ChargerDefinition; the stamps live
		/// in the tampon table, linked to the action row through idProcedure and idAction.
		/// </summary>
		private const String tableTampon = "tampon";
		private const String colonneIdProcedure = "idProcedure";
		private const String colonneIdAction = "idAction";
		private const String colonneVersionPDF = "versionPDF";
		private const String colonneSource = "source";
		private const String colonneDestination = "destination";
		private const String colonneSilentlyFail = "silentlyFail";

		/// <summary>
		/// Default for a new action; saved as its numeric value and restored from it.
		/// </summary>
		private PDFVersion versionPDF = PDFVersion.Version_1_4;
		/// <summary>
		/// After variable replacement, may hold several entries separated by line breaks, each of
		/// which GetFilesPaths expands into one or more input file paths.
		/// </summary>
		private String source = "";
		/// <summary>
		/// Either a .pdf file path, a folder that receives each file under its source name, or
		/// several lines matched one-to-one with the source lines.
		/// </summary>
		private String destination = "";
		private List<Tampon> tampons = new List<Tampon>();


		public ActionTamponnerPDF()
		{
			this.Nature = NatureAction.TamponnerPDF;
		}

		public override String ToString()
		{
			return "Action Tamponner PDF";
		}

		///////////////////////////////////////////////////////////////////////////////
		//
		// Gestion des propriétés de l'élément.
		//
		///////////////////////////////////////////////////////////////////////////////
		public PDFVersion VersionPDF
		{
			get { return this.versionPDF; }
			set { this.versionPDF = value; }
		}

		public String Source
		{
			get { return this.source; }
			set { this.source = value; }
		}

		public String Destination
		{
			get { return this.destination; }
			set { this.destination = value; }
		}

		public Boolean SilentlyFail
		{
			get { return this.silentlyFail; }
			set { this.silentlyFail = value; }
		}

		/// <summary>
		/// Returns the live list rather than a copy, so callers add or remove stamps directly;
		/// there is no setter.
		/// </summary>
		public List<Tampon> Tampons
		{
			get { return this.tampons; }
		}

		/// <summary>
		/// Stamps the files and hands the line-break-joined list of produced paths to the
		/// procedure; the string is empty when no file was written.
		/// </summary>
		public override void Executer(List<Page> document)
		{
			String fichiers = this.Tamponner(document);
			this.procedureTraitement.StoreLastUpdatedFile(fichiers);
			this.OnExecuteInProgress("Fichier(s) : " + fichiers);
		}


		/// <summary>
		/// Writes the scalar settings into the action row, then adds one row per stamp to the
		/// tampon table. Each stamp row copies idProcedure and idAction from the action row so that
		/// ChargerDefinition can select it back.
		/// </summary>
		public override void SauverDefinition(DataRow destination)
		{
			base.SauverDefinition(destination);

			// ToString("d") gives the enum's underlying number as text, which is then parsed to
			// Int16 for storage; a value outside the Int16 range would throw.
			destination[ActionTamponnerPDF.colonneVersionPDF] = Int16.Parse(this.versionPDF.ToString("d"));
			destination[ActionTamponnerPDF.colonneSource] = this.source;
			destination[ActionTamponnerPDF.colonneDestination] = this.destination;
			destination[ActionTamponnerPDF.colonneSilentlyFail] = this.silentlyFail;

			foreach (Tampon tampon in this.tampons)
			{
				DataRow nouvelleLigne = destination.Table.DataSet.Tables[tableTampon].NewRow();
				// The action row must already carry its ids, because they are copied into each
				// stamp row before Tampon.SauverDefinition fills the rest.
				nouvelleLigne[ActionTamponnerPDF.colonneIdProcedure] = destination[ActionTamponnerPDF.colonneIdProcedure];
				nouvelleLigne[ActionTamponnerPDF.colonneIdAction] = destination[ActionTamponnerPDF.colonneIdAction];
				tampon.SauverDefinition(nouvelleLigne);
				destination.Table.DataSet.Tables[tableTampon].Rows.Add(nouvelleLigne);
			}
		}

		/// <summary>
		/// Restores the settings and rebuilds the stamp list from the tampon rows whose idProcedure
		/// and idAction match this action row.
		/// </summary>
		public override void ChargerDefinition(DataRow source)
		{
			base.ChargerDefinition(source);

			this.versionPDF = (PDFVersion)Enum.ToObject(typeof(PDFVersion), source[ActionTamponnerPDF.colonneVersionPDF]);
			// String.Concat turns a DBNull or null column into an empty string instead of
			// throwing.
			this.source = String.Concat(source[ActionTamponnerPDF.colonneSource]);
			this.destination = String.Concat(source[ActionTamponnerPDF.colonneDestination]);
			// A direct cast, so a DBNull in this column throws InvalidCastException.
			this.silentlyFail = (Boolean)source[ActionTamponnerPDF.colonneSilentlyFail];

			// Cleared first so that loading twice does not duplicate stamps.
			this.tampons.Clear();
			// The filter is built from the raw id values, for example "idProcedure = 3 and
			// idAction = 5"; rows come back in the order that DataTable.Select returns.
			foreach (DataRow watermarkRow in source.Table.DataSet.Tables[tableTampon].Select("idProcedure = " + source[ActionTamponnerPDF.colonneIdProcedure].ToString() + " and idAction = " + source[ActionTamponnerPDF.colonneIdAction].ToString()))
			{
				Tampon tampon = new Tampon();
				tampon.ChargerDefinition(watermarkRow);
				this.tampons.Add(tampon);
			}
			this.tampons.TrimExcess();
		}

		/// <summary>
		/// Copies the settings and gives the clone a new list filled with clones of each stamp, so
		/// the clone and the original hold separate lists.
		/// </summary>
		public override object Clone()
		{
			ActionTamponnerPDF action = (ActionTamponnerPDF)base.Clone();

			action.versionPDF = this.versionPDF;
			action.source = this.source;
			action.destination = this.destination;
			action.silentlyFail = this.silentlyFail;

			action.tampons = new List<Tampon>();
			foreach (Tampon tampon in this.tampons)
			{
				action.tampons.Add((Tampon)tampon.Clone());
			}
			action.tampons.TrimExcess();
			return action;
		}

		/// <summary>
		/// Converts tenths of a millimetre to PDF points, rounded to two decimals. Example: 100 (10
		/// mm) gives 100 / 254 * 72 = 28.346..., rounded to 28.35.
		/// </summary>
		Double dixiemeMM_Points(int valeur)
		{
			//   1 point = 1/72 pouce = 0,3528 mm = 35,2778 dixièmes de mm.
			// dixièmesMM / 254 * 72 
			return Math.Round((Double)valeur / 254 * 72, 2);
		}

		/// <summary>
		/// Returns the paths written, joined with _lineBreak. There are three catch levels (whole
		/// action, one source line, one file), each handing the exception to
		/// HandlePotentiallySilentException with silentlyFail. Whether later files still run after
		/// an error therefore depends on that method.
		/// </summary>
		public String Tamponner(List<Page> document)
		{
			List<String> fichiersTamponnes = new List<string>();

			try
			{
				// Analyse des paramètres de définitions de l'action.
				String sourceDecode = this.procedureTraitement.RemplacerVariables(this.source).Trim();
				// Both strings are resolved once, before the loops, so every file shares the same
				// resolved destination.
				String destinationDecode = this.procedureTraitement.RemplacerVariables(this.destination).Trim();

				// Définition du watermark.
				IntPtr pdf = IntPtr.Zero;

				// Récupération des entrées (multiples).
				IList<String> sourcesDecode = SplitOnLineBreak(sourceDecode);
				// iSource is also passed down to InsererTampons, where it picks the matching line
				// of a multi-line image path.
				for (int iSource = 0; iSource < sourcesDecode.Count; iSource++)
				{
					try
					{
						// A single source line may name several files; each one gets its own
						// library instance and output.
						String[] fichiers = GetFilesPaths(sourcesDecode[iSource]);

						foreach (String pdfFilePath in fichiers)
						{
							try
							{
								// Destination du document tamponné.
								String destinationFilePath = destinationDecode;
								// With several destination lines, the one at the same index as the
								// source line is used. If there are fewer destination lines than
								// source lines, the index is out of range and the per-file catch
								// receives the exception.
								if (destinationFilePath.Contains(_lineBreak))
								{
									destinationFilePath = SplitOnLineBreak(destinationFilePath)[iSource];
								}

								// Préparation interne du fichier.
								if (!destinationFilePath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
								{
									// Any target not ending in .pdf is treated as a folder:
									// slashes become backslashes, trailing backslashes are trimmed
									// and the file name from Helpers.GetFileName is appended. For
									// example, "C:/out/" with source ".../a.pdf" gives
									// "C:\out\a.pdf".
									destinationFilePath = destinationFilePath.Replace('/', '\\').TrimEnd(new Char[] { '\\' }) + "\\" + Helpers.GetFileName(pdfFilePath);
								}

								// A fresh instance per input file; the finally block below
								// releases it whichever way the file's processing ends.
								pdf = pdfNewPDF();
								if (pdf.Equals(System.IntPtr.Zero))
								{
									throw new ActionPDFException("Pas assez de mémoire.");
								}

								// The key comes from Helpers.GetDynaPDF; a return of 0 aborts this
								// file before the inner try, so the finally block does not run for
								// it.
								if (pdfSetLicenseKey(pdf, Helpers.GetDynaPDF()) == 0)
								{
									throw new ActionPDFException("Erreur à l'intégration de la licence");
								}

								try
								{

									// L'origine des coordonnées est celle de PDFCreator : en bas à gauche. C'est l'inverse de Win32.
									if (pdfSetPageCoords(pdf, /*pcOldStyle*/ 1) == 0)
									{
										throw new ActionPDFException("Erreur durant le changement de l'origine des coordonnées.");
									}

									// Création d'un nouveau fichier PDF.
									if (pdfCreateNewPDFW(pdf, null) == 0)
									{
										throw new ActionPDFException("Erreur à la création du nouveau PDF");
									}

									// Définition des flags d'import du watermark.
									pdfSetImportFlags(pdf, TImportFlags.ifImportAsPage | TImportFlags.ifStructureTree | TImportFlags.ifImportAll);

									// Ouverture du fichier d'import.
									if (pdfOpenImportFile(pdf, pdfFilePath, TPwdType.ptOwner, null) < 0)
									{
										throw new ActionPDFException("Erreur à l'ouverture du fichier d'import");
									}

									// Import des informations globales du document.
									pdfImportDocInfo(pdf);

									// On importe les pages du pdf.
									Int32 nombrePages = pdfGetInPageCount(pdf);
									// Pages are numbered from 1; each iteration opens a new output
									// page, and InsererTampons ends it after importing page i with
									// the stamps.
									for (Int32 i = 1; i <= nombrePages; i++)
									{
										pdfAppend(pdf);
										this.InsererTampons(ref pdf, i, nombrePages, pdfFilePath, iSource);
									}

									// Fermeture du import fichier.
									if (pdfCloseImportFile(pdf) == 0)
									{
										throw new ActionPDFException("Erreur à la fermeture du fichier d'import");
									}

									// Suppression de l'éventuel fichier existant.
									if (File.Exists(destinationFilePath))
									{
										// Removed before writing so the output does not mix with
										// an older file.
										File.Delete(destinationFilePath);
									}

									FileInfo fi = new FileInfo(destinationFilePath);
									// Creates the destination folder and any missing parents; it
									// does nothing when the folder already exists.
									fi.Directory.Create();

									// The output path is set only now, since pdfCreateNewPDFW was
									// given null. pdfCloseFile then writes the document to that
									// path.
									if (pdfHaveOpenDoc(pdf))
									{
										if (pdfOpenOutputFileW(pdf, destinationFilePath) == 0)
										{
											throw new ActionPDFException("Erreur durant la définition de l'emplacement du fichier PDF <" + destinationFilePath + ">.");
										}
										pdfCloseFile(pdf);
									}

									// Recorded only after the whole sequence has run without
									// throwing.
									fichiersTamponnes.Add(destinationFilePath);

								}
								catch (ActionTamponnerPDFException ae)
								{
									// Builds a combined message from this exception's text and the
									// library's last error text, when there is one.
									string msgErreur = ae.Message;
									IntPtr iptErr = pdfGetErrorMessage(pdf);
									if (!iptErr.Equals(System.IntPtr.Zero))
									{
										// The library's message is read as an ANSI string and
										// appended on a new line.
										msgErreur += _lineBreak + Marshal.PtrToStringAnsi(iptErr);
									}
									throw new ActionTamponnerPDFException(msgErreur);
								}
								finally
								{
									// Destruction de l'instance.
									if (!pdf.Equals(System.IntPtr.Zero))
									{
										// Runs on success and on failure. An exception thrown here
										// replaces any exception already propagating from the try
										// block.
										pdfFreePDF(pdf);
										if (pdfDeletePDF(pdf) == 0)
										{
											throw new ActionTamponnerPDFException("Suppression de l'instance PDF impossible.");
										}
									}
								}
							}
							catch (Exception e)
							{
								// Catches errors for one file, including a failure at instance
								// creation or licensing, before moving to the next file.
								HandlePotentiallySilentException(e, this.silentlyFail);
							}
						}
					}
					catch (Exception e)
					{
						// Catches errors raised while listing the files of one source line.
						HandlePotentiallySilentException(e, this.silentlyFail);
					}
				}
			}
			catch (Exception e)
			{
				// Catches anything raised outside the loops, such as during variable replacement.
				HandlePotentiallySilentException(e, this.silentlyFail);
			}

			// Example: two successful files give "C:\out\a.pdf" + _lineBreak + "C:\out\b.pdf".
			return String.Join(_lineBreak, fichiersTamponnes.ToArray());
		}

		/// <summary>
		/// Runs between pdfAppend and the end of one output page. It first builds one template per
		/// stamp, sized to the current page. It then places the background stamps, imports source
		/// page numeroPage at scale 1, places the foreground stamps and ends the page. i is the
		/// source line index, used to pick an image path line.
		/// </summary>
		private void InsererTampons(ref IntPtr pdf, Int32 numeroPage, Int32 nombrePages, string pdfFilePath, int i)
		{
			// Local and null on each call, so the templates are rebuilt for every page. The array
			// is indexed in the same order as this.tampons.
			Int32[] itnsTampons = null;

			// Every template is created with these dimensions, so it covers the page from the
			// origin.
			Double largeur = pdfGetPageWidth(pdf);
			Double hauteur = pdfGetPageHeight(pdf);

			// 1°) on génère tous les watermarks
			if (this.tampons.Count != 0)
			{
				if (itnsTampons == null)
				{
					itnsTampons = new Int32[this.tampons.Count];
					Int32 indexTampon = 0;

					foreach (Tampon tampon in this.tampons)
					{
						Boolean modeleOuvert = false;
						try
						{

							// The handle is stored before it is checked, keeping the array aligned
							// with the stamp list even when creation fails.
							if ((itnsTampons[indexTampon++] = pdfBeginTemplate(pdf, largeur, hauteur)) < 0)
							{
								throw new ActionPDFException("Erreur durant la création d'un modèle");
							}
							// Tells the catch block that a template is open and must be closed
							// before the error is handled.
							modeleOuvert = true;

							// A stamp can carry text, an image, or both, drawn into the same
							// template.
							if (tampon.Texte != "")
							{
								// Embedding is on (1) and the code page is Unicode, so any
								// character from the variable-expanded text can be drawn.
								if (pdfSetFontW(pdf, tampon.TextePolice, Int32.Parse(tampon.TexteStylePolice.ToString("d")), tampon.TexteTaillePolice, 1, (Int32)TCodepage.cpUnicode) < 0)
								{
									throw new ActionPDFException("Erreur durant la définition de la police de caractère.");
								}

								if (pdfSetTextDrawMode(pdf, Int32.Parse(tampon.TexteStyle.ToString("d"))) == 0)
								{
									throw new ActionPDFException("Erreur durant la définition du style du texte.");
								}

								Color couleurFond = System.Drawing.Color.FromArgb(tampon.TexteCouleurFond);
								// Color.FromArgb yields the R, G and B channels, which are packed
								// with blue in the high byte, as in a Win32 COLORREF. Example:
								// pure red (R=255) gives 255, and pure blue gives 255 * 65536 =
								// 16711680.
								Int32 cl = couleurFond.B * 65536 + couleurFond.G * 256 + couleurFond.R;
								if (pdfSetFillColor(pdf, cl) == 0)
								{
									throw new ActionPDFException("Erreur durant la définition de la couleur de remplissage.");
								}

								Color couleurTrait = System.Drawing.Color.FromArgb(tampon.TexteCouleur);
								cl = couleurTrait.B * 65536 + couleurTrait.G * 256 + couleurTrait.R;
								if (pdfSetStrokeColor(pdf, cl) == 0)
								{
									throw new ActionPDFException("Erreur durant la définition de la couleur des traits.");
								}

								// Variables in the text are resolved for each page. The angle
								// comes from TexteOrientation, and the position is converted from
								// tenths of a millimetre to points.
								if (pdfWriteAngleTextW(pdf, this.procedureTraitement.RemplacerVariables(tampon.Texte), (Double)tampon.TexteOrientation, this.dixiemeMM_Points(tampon.TexteX), this.dixiemeMM_Points(tampon.TexteY), 0.0, 0.0) == 0)
								{
									throw new ActionPDFException("Erreur durant l'affichage d'un texte.");
								}
							}

							if (tampon.Image != "")
							{
								String fichierImage = this.procedureTraitement.RemplacerVariables(tampon.Image);
								// A multi-line image path is indexed by the source line number, in
								// the same way as the destination.
								if (fichierImage.Contains(_lineBreak))
								{
									fichierImage = SplitOnLineBreak(fichierImage)[i];
								}
								// Relative paths are resolved against the folder of the source
								// PDF. A path starting with "." is first prefixed with the source
								// file name without its extension: ".png" for "C:/in/invoice.pdf"
								// becomes "C:/in/invoice.png".
								if (!Path.IsPathRooted(fichierImage))
								{
									if (fichierImage.StartsWith("."))
									{
										fichierImage = Path.GetFileNameWithoutExtension(pdfFilePath) + fichierImage;
									}
									// Helpers.GetFolderPath is called with '/' as separator;
									// trailing slashes are trimmed so that exactly one separates
									// the folder and the file.
									fichierImage = Helpers.GetFolderPath(pdfFilePath, '/').TrimEnd(new Char[] { '/' }) + '/' + fichierImage;
								}

								// A missing image file is skipped without an error; the template
								// then holds only the text, if any.
								if (File.Exists(fichierImage))
								{
									// Position and size are converted from tenths of a millimetre
									// to points; 1 is passed as the image index.
									if (pdfInsertImageEx(pdf, this.dixiemeMM_Points(tampon.ImageX), this.dixiemeMM_Points(tampon.ImageY), this.dixiemeMM_Points(tampon.ImageLargeur), this.dixiemeMM_Points(tampon.ImageHauteur), fichierImage, 1) < 0)
									{
										throw new ActionPDFException("Erreur durant l'insertion d'une image.");
									}
								}
							}

							// Cleared before pdfEndTemplate so that a failure there is not
							// followed by a second close in the catch block.
							modeleOuvert = false;
							if (pdfEndTemplate(pdf) == 0)
							{
								throw new ActionPDFException("Erreur durant la finalisation d'un modèle");
							}
						}
						catch (Exception e)
						{
							// Closes a template left open by a failure, so that later drawing is
							// not captured into it.
							if (modeleOuvert)
							{
								pdfEndTemplate(pdf);
							}
							// A stamp that fails to build is handed on here and the loop continues
							// with the next stamp.
							HandlePotentiallySilentException(e, this.silentlyFail);
						}
					}
				}
			}

			// 2°) Import de la page puis de la première couche
			if (this.tampons.Count > 0)
			{
				Int32 index = 0;
				foreach (Tampon tampon in this.tampons)
				{
					// Stamps not marked PremierPlan are placed before the page is imported, so the
					// page content is drawn over them.
					if (!tampon.PremierPlan)
					{
						// Only pages that the stamp's TesterNumeroPage accepts, given the page
						// number and total page count, receive that stamp.
						if (tampon.TesterNumeroPage(numeroPage, nombrePages))
						{
							// index follows the position in this.tampons, matching the slot filled
							// in the template loop.
							if (pdfPlaceTemplate(pdf, itnsTampons[index], 0.0, 0.0, 0.0, 0.0) == 0)
							{
								throw new ActionPDFException("Erreur durant le positionnement d'un tampon.");
							}
						}
					}
					index++;
				}
			}

			// The source page is drawn onto the current output page between the two stamp layers;
			// its return value is not checked.
			pdfImportPageEx(pdf, numeroPage, 1.0, 1.0);

			// 3°) on place les autres watermarks sur le PDF
			if (this.tampons.Count > 0)
			{
				Int32 index = 0;
				foreach (Tampon tampon in this.tampons)
				{
					// PremierPlan stamps are placed after the page import, so they appear over its
					// content.
					if (tampon.PremierPlan)
					{
						if (tampon.TesterNumeroPage(numeroPage, nombrePages))
						{
							if (pdfPlaceTemplate(pdf, itnsTampons[index], 0.0, 0.0, 0.0, 0.0) == 0)
							{
								throw new ActionPDFException("Erreur durant le positionnement d'un tampon.");
							}
						}
					}
					index++;
				}
			}

			// Closes the page opened by pdfAppend in Tamponner; the next loop iteration appends
			// the following page.
			pdfEndPage(pdf);
		}
	}
}
