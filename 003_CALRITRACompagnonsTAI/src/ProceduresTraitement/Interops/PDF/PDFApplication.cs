/*
 * Wraps the native dynapdf library through P/Invoke so that print-job code can build and write a
 * PDF. The constructor creates one native instance, and every later call passes its handle. A
 * typical sequence is CreateDocument, then optional settings and metadata, then content: pages via
 * AppendPage/EndPage, templates, text, images, EMF page data, or pages imported from other PDFs.
 * Save then writes the file, and Dispose releases the instance. Most wrappers check the native
 * return value against that function's failure convention (zero, negative or nonzero), throw a
 * PDFInteropException, and usually append the library's own error text through GetErrorDetails.
 */
using CALRITRA.Compagnons.TAI.Localization;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.Interops.PDF
{
    /// <summary>
    /// Owns one native PDF instance for its whole lifetime. The class does not implement
    /// IDisposable, so callers must call Dispose explicitly to release that instance.
    /// </summary>
    internal sealed class PDFApplication
    {
        /// <summary>
        /// Returns the instance pointer that every other import here takes as its first argument.
        /// The constructor treats a zero pointer as an allocation failure.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr pdfNewPDF();

        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfSetLicenseKey(IntPtr IPDF, string Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfDeletePDF(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetErrorMode(IntPtr IPDF, Int32 ErrMode);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr pdfGetErrorMessage(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfGetInPDFVersion(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetPDFVersion(IntPtr IPDF, Int32 Version);

        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfSetDocInfoW(IntPtr IPDF, Int32 DInfo, string Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetDefBitsPerPixel(IntPtr IPDF, Int32 Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetCompressionLevel(IntPtr IPDF, Int32 CompressLevel);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetCompressionFilter(IntPtr IPDF, Int32 ComprFilter);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetMetaConvFlags(IntPtr IPDF, Int32 Flags);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetJPEGQuality(IntPtr IPDF, Int32 Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetPageMode(IntPtr IPDF, Int32 Mode);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetPageLayout(IntPtr IPDF, Int32 Layout);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetViewerPreferences(IntPtr IPDF, Int32 Value, Int32 AddVal);

        /// <summary>
        /// CreateDocument calls this with a null output path, so the document is built in memory
        /// until Save names the output file through pdfOpenOutputFileW.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfCreateNewPDFW(IntPtr IPDF, String OutPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfAppend(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfEndPage(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetPageWidth(IntPtr IPDF, Double Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetPageHeight(IntPtr IPDF, Double Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetOrientation(IntPtr IPDF, Int32 Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetPageCoords(IntPtr IPDF, Int32 PageCoords);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetWMFPixelPerInch(IntPtr IPDF, Int32 Value);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfInsertMetafileEx(IntPtr IPDF, byte[] Buffer, Int32 bufSize, Double PosX, Double PosY, Double Width, Double Height);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfInsertMetafileFromHandle(IntPtr IPDF, IntPtr hEnhMetafile, Double PosX, Double PosY, Double Width, Double Height);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfCloseFile(IntPtr IPDF);

        /// <summary>
        /// Save uses this for encrypted output. It receives the open and owner passwords, the
        /// numeric value of the PDFCryptage member as KeyLen, and the restriction bit mask built
        /// from the rules.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfCloseFileEx(IntPtr IPDF, string OpenPwd, string OwnerPwd, Int32 KeyLen, Int32 Restrict);

        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfCloseAndSignFile(IntPtr IPDF, string CertFile, string Password, string Reason, string Location);

        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfCloseAndSignFileEx(IntPtr IPDF, string OpenPwd, string OwnerPwd, Int32 KeyLen, Int32 Restrict, string CertFile, string Password, string Reason, string Location);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfBeginTemplate(IntPtr IPDF, Double Width, Double Height);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfEndTemplate(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfSetFontW(IntPtr IPDF, string Name, Int32 Style, Double Size, Int32 Embed, Int32 CP);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetTextDrawMode(IntPtr IPDF, Int32 Mode);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetFillColor(IntPtr IPDF, Int32 Color);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetStrokeColor(IntPtr IPDF, Int32 Color);

        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfWriteAngleTextW(IntPtr IPDF, string AText, Double Angle, Double PosX, Double PosY, Double Radius, Double YOrigin);

        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfInsertImageEx(IntPtr IPDF, Double PosX, Double PosY, Double ScaleWidth, Double ScaleHeight, string AFile, Int32 Index);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfPlaceTemplate(IntPtr IPDF, Int32 TmplHandle, Double PosX, Double PosY, Double ScaleWidth, Double ScaleHeight);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSaveGraphicState(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfRestoreGraphicState(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfSetColorSpace(IntPtr IPDF, Int32 ColorSpace);

        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfReadImageFormat2(IntPtr IPDF, string FileName, Int32 Index, out Int32 Width, out Int32 Height, out Int32 BitsPerPixel, out Int32 UseZip);

        /// <summary>
        /// PwdType and Password control how a protected source file is opened. OpenImportFile
        /// treats any nonzero result from this call as failure.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfOpenImportFile(IntPtr IPDF, string FileName, TPwdType PwdType, string Password);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfCloseImportFile(IntPtr IPDF);

        /// <summary>
        /// The flags enum is marshalled as its unsigned 32-bit value. OpenImportFile calls this
        /// only after the import file has been opened.
        /// </summary>
        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfSetImportFlags(IntPtr IPDF, TImportFlags Flags);

        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfImportPDFFile(IntPtr IPDF, Int32 DestPage, Double ScaleX, Double ScaleY);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfFreePDF(IntPtr IPDF);

        [DllImport("dynapdf.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 pdfOpenOutputFileW(IntPtr IPDF, string OutPDF);

        /// <summary>
        /// Unlike the other imports, these two name the library without its extension; on Windows
        /// the loader appends .dll, so both resolve to the same module.
        /// </summary>
        [DllImport("dynapdf", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfAddFontSearchPath(IntPtr IPDF, String APath, Int32 Recursive);

        /// <summary>
        /// Loads a font from an in-memory byte buffer rather than from a path. LoadFont reads the
        /// whole file and passes the array with its length.
        /// </summary>
        [DllImport("dynapdf", CharSet = CharSet.Ansi)]
        private static extern Int32 pdfLoadFont(IntPtr IPDF, byte[] Buffer, Int32 BufSize, TFStyle Style, Double Size, Int32 Embed, TCodepage CP);
                
        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfMovePage(IntPtr IPDF, Int32 Source, Int32 Dest);

        [DllImport("dynapdf.dll", CharSet = CharSet.Auto)]
        private static extern Int32 pdfGetInPageCount(IntPtr IPDF);

        /// <summary>
        /// Native instance pointer shared by every wrapper. It is set once in the constructor and
        /// stays non-zero after Dispose frees it.
        /// </summary>
        private readonly IntPtr _pdfHandle = IntPtr.Zero;

        public PDFApplication()
        {
            // A zero pointer means the library could not allocate an instance. In that case the
            // constructor throws with a localized message, and no later call is made with an empty
            // handle.
            _pdfHandle = pdfNewPDF();
            if (_pdfHandle.Equals(IntPtr.Zero))
            {
                throw new PDFInteropException(Messages.ActionMaileva_PDFLibraryOutOfMemory);
            }

            // The license key comes from Helpers.GetDynaPDF() and is applied right after creation,
            // before any document operation uses the handle.
            pdfSetLicenseKey(_pdfHandle, Helpers.GetDynaPDF());
        }

        #region Public Properties

        /// <summary>
        /// Returns the native count directly on every read, without any error check or caching.
        /// </summary>
        public int GetPageCount
        {
            get { return pdfGetInPageCount(_pdfHandle); }
        }

        /// <summary>
        /// Like GetPageCount, this reads the native value on each access and never throws.
        /// </summary>
        public int GetPDFVersion
        {
            get { return pdfGetInPDFVersion(_pdfHandle); }
        }

        /// <summary>
        /// No member has an explicit value, so members are numbered from 0 in declaration order
        /// (cp1250 = 0, cp1252 = 2). Reordering or inserting a member shifts every later value
        /// passed to pdfLoadFont.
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
        };

        /// <summary>
        /// Values are combined with a bitwise OR, for example fsBold | fsItalic = 0x2BC00001. The
        /// width values are not single bits (fsCondensed 0x300 equals 0x100 | 0x200), so OR-ing two
        /// widths yields a different width rather than both.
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
            fsExtraLight = 0x0c800000,
            fsLight = 0x12c00000,
            fsRegular = 0x19000000,
            fsMedium = 0x1f400000,
            fsDemiBold = 0x25800000,
            fsBold = 0x2bc00000,
            fsExtraBold = 0x32000000,
            fsBlack = 0x38400000,
            fsUltraBlack = 0x3e800000
        };

        /// <summary>
        /// Bit flags are OR-ed together and passed through pdfSetImportFlags. ifContentOnly is 0,
        /// so OR-ing it into another set changes nothing.
        /// </summary>
        internal enum TImportFlags : uint
        {
            /// <summary>
            /// 0x0ffffffe sets every bit from 0x2 to 0x08000000. It therefore excludes ifNoContent
            /// (bit 0) as well as ifImportAsPage, ifPrepareForPDFA, ifEnumFonts and
            /// ifAllPageObjects.
            /// </summary>
            ifImportAll = 0x0ffffffe,
            ifContentOnly = 0x00000000,//Ne pas combiner
            ifNoContent = 0x00000001,//Ne pas combiner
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
            /// <summary>
            /// 0x009F0000 is exactly ifFreeText | ifTextAnnot | ifLink | ifStamp | if3DAnnot |
            /// ifOtherAnnots, which sum to 0x10000 + 0x20000 + 0x40000 + 0x80000 + 0x100000 +
            /// 0x800000.
            /// </summary>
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
        };

        /// <summary>
        /// Selects which password pdfOpenImportFile is given. The values 0 and 1 are marshalled as
        /// the enum's integer.
        /// </summary>
        public enum TPwdType
        {
            ptOpen = 0,
            ptOwner = 1
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before pages, templates or imports are added. It starts an in-memory document
        /// whose target file is only set later by Save.
        /// </summary>
        public void CreateDocument()
        {
            if (pdfCreateNewPDFW(_pdfHandle, null) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur lors de la création du nouveau document PDF en mémoire."));
            }
        }

        public void LoadFont(string fontpath, TFStyle style, Double size, Int32 embed, TCodepage codepage)
        {
            // The whole font file is read into memory. A missing or unreadable path throws the
            // usual System.IO exception before any native call is made.
            byte[] tabFont = System.IO.File.ReadAllBytes(fontpath);
            // For this call only a negative result counts as failure, and the thrown message names
            // the font path but does not include the native error text.
            if (pdfLoadFont(_pdfHandle, tabFont, tabFont.Length, style, size, embed, codepage) < 0)
            {
                throw new PDFInteropException("Erreur durant le chargement de la police <" + fontpath + ">.");
            }
        }

        /// <summary>
        /// A null openFlags value leaves the library's current import flags unchanged. The import
        /// file stays open until CloseImportFile is called.
        /// </summary>
        public void OpenImportFile(string filepath, TPwdType pwdType, string password, TImportFlags? openFlags)
        {
            
            // Here success is 0, and any other value, positive or negative, is reported as an open
            // failure with the native error appended.
            if (pdfOpenImportFile(_pdfHandle, filepath, pwdType, password) != 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant l'ouverture du document PDF <" + filepath + ">."));
            }

            if (openFlags != null)
            {
                // The nullable value is cast back to TImportFlags; this is reached only when
                // openFlags holds a value.
                if (pdfSetImportFlags(_pdfHandle, (TImportFlags)openFlags) == 0)
                {
                    throw new PDFInteropException(GetErrorDetails("Erreur durant la définition des attributs d'importation du document PDF <" + filepath + ">."));
                }
            }

           
        }

        /// <summary>
        /// Opens the source, imports it, and optionally closes it, returning the index of the first
        /// imported page. When closeFile is false, the source stays open and the caller must call
        /// CloseImportFile.
        /// </summary>
        public int ImportPDFFile(string filepath, int destinationPage, TPwdType pwdType, string password, TImportFlags importFlags, bool closeFile)
        {
            // importFlags is non-nullable here, so it converts implicitly to a TImportFlags? with
            // a value, and import flags are always set before importing.
            OpenImportFile(filepath, pwdType, password, importFlags);

            // Scale factors of 1 and 1 import pages at their original size. Only a negative result
            // is treated as failure, so 0 is a valid first-page index.
            int indexPageDebut = pdfImportPDFFile(_pdfHandle, destinationPage, 1, 1);
            if (indexPageDebut < 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant l'importation du document PDF <" + filepath + ">."));
            }

            if (closeFile)
            {
                CloseImportFile();
            }

            //Retourne l'index de la première page du document importé
            return indexPageDebut;
        }

        /// <summary>
        /// The native result is discarded, so closing never throws, even when no import file is
        /// open.
        /// </summary>
        public void CloseImportFile()
        {
            pdfCloseImportFile(_pdfHandle);
        }

        /// <summary>
        /// Must follow document creation. The output path is attached first, and then one of two
        /// close calls writes the file, either plain or encrypted according to cryptage.
        /// </summary>
        public void Save(string path, PDFCryptage cryptage, string openPassword, string ownerPassword, PDFDocumentRestrictionRules rules)
        {
            // Associates the in-memory document with the target file. Without this step the
            // following close call has no file name to write to.
            if (pdfOpenOutputFileW(_pdfHandle, path) == 0)
            {
                throw new PDFInteropException(GetErrorDetails($"Erreur durant la définition de l'emplacement du fichier PDF <{path}>."));
            }

            // PDFCryptage.Aucun writes without encryption, and in that case the passwords and
            // rules are not read at all.
            if (cryptage == PDFCryptage.Aucun)
            {
                if (pdfCloseFile(_pdfHandle) == 0)
                {
                    throw new PDFInteropException(GetErrorDetails($"Erreur durant l'enregistrement du fichier PDF <{path}>."));
                }
            }
            else
            {
                // Restriction bits are summed from the rules. For example, DisallowPrinting plus
                // DisallowCopy gives 4 + 16 = 20, and adding DisallowFieldFilling gives 276.
                int restriction = 0;
                // rules is dereferenced here without a null check, so a null rules object with
                // encryption requested throws a NullReferenceException.
                if (rules.DisallowPrinting)
                {
                    restriction += 4;
                }
                if (rules.DisallowEdit)
                {
                    restriction += 8;
                }
                if (rules.DisallowCopy)
                {
                    restriction += 16;
                }
                if (rules.DisallowAdd)
                {
                    restriction += 32;
                }
                if (cryptage != PDFCryptage.Aucun && rules.DisallowFieldFilling)
                {
                    restriction += 256; //Disallow filling in form fields
                }
                // Like the others, this bit is added when extraction is disallowed, so setting
                // DisallowExtraction yields +512.
                if (cryptage != PDFCryptage.Aucun && rules.DisallowExtraction)
                {
                    restriction += 512; //Disallow content extraction
                }
                if (cryptage != PDFCryptage.Aucun && rules.DisallowAssembly)
                {
                    restriction += 1024; //Disallow document assembly
                }
                if (cryptage != PDFCryptage.Aucun && rules.DisallowHDPrinting)
                {
                    restriction += 2048; //Disallow print in High Definition
                }
                if (cryptage != PDFCryptage.Aucun && rules.DisallowMetadataEncryption)
                {
                    restriction += 4096; //Disallow MetaData encryption
                }

                // ToString("d") formats the enum member as its underlying number, and int.Parse
                // turns it back into an int. That numeric value is what is passed as the
                // key-length argument.
                if (pdfCloseFileEx(_pdfHandle, openPassword, ownerPassword, int.Parse(cryptage.ToString("d")), restriction) == 0)
                {
                    throw new PDFInteropException(GetErrorDetails($"Erreur durant l'enregistrement avec chiffrement du fichier PDF <{path}>."));
                }
            }
        }

        /// <summary>
        /// Frees the native document and then deletes the instance. Because the field is readonly
        /// and is not reset, a second call repeats both native calls on the same pointer.
        /// </summary>
        public void Dispose()
        {
            if (!_pdfHandle.Equals(IntPtr.Zero))
            {
                // The result of the free call is not checked; only the delete result decides
                // whether an exception is thrown.
                pdfFreePDF(_pdfHandle);
                if (pdfDeletePDF(_pdfHandle) == 0)
                {
                    throw new PDFInteropException("Suppression de l'instance PDF impossible.");
                }
            }
        }

        /// <summary>
        /// Unlike most setters, a failure here is reported without the native error text appended.
        /// </summary>
        public void SetColorSpace(int colorSpace)
        {
            if (pdfSetColorSpace(_pdfHandle, colorSpace) == 0)
            {
                throw new PDFInteropException("Erreur durant le changement de l'espace des couleurs.");
            }
        }

        /// <summary>
        /// The level is passed through unchanged; the native library validates it and a zero return
        /// becomes an exception.
        /// </summary>
        public void SetCompressionLevel(int compressionLevel)
        {
            if (pdfSetCompressionLevel(_pdfHandle, compressionLevel) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition du niveau de compression."));
            }
        }

        public void SetCompressionFilter(int compressionFilter)
        {
            if (pdfSetCompressionFilter(_pdfHandle, compressionFilter) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition du type de compression des images."));
            }
        }

        /// <summary>
        /// The integer is forwarded as the default bits-per-pixel value, and a zero return is
        /// reported with the native error detail.
        /// </summary>
        public void SetDefinitionBitsPerPixel(int definition)
        {
            if (pdfSetDefBitsPerPixel(_pdfHandle, definition) == 0)
            {
                throw new PDFInteropException(GetErrorDetails($"Erreur durant la définition du niveau de profondeur des couleurs."));
            }
        }

        /// <summary>
        /// Document info setters differ only in the identifier passed to SetDocumentInfo (0, 2, 3,
        /// 4, 5) and the failure message. Identifier 1 is not used by any of them.
        /// </summary>
        public void SetDocumentAuthor(string author)
        {
            SetDocumentInfo(0, author, "Erreur durant la définition de l'auteur du document.");
        }

        public void SetDocumentKeywords(string keywords)
        {
            SetDocumentInfo(2, keywords, "Erreur durant la définition des mots clés du document.");
        }

        public void SetDocumentCreator(string appCreator)
        {
            SetDocumentInfo(3, appCreator, "Erreur durant la définition de l'application de création du document.");
        }

        public void SetDocumentSubject(string subject)
        {
            SetDocumentInfo(4, subject, "Erreur durant la définition du sujet du document.");
        }

        public void SetDocumentTitle(string title)
        {
            SetDocumentInfo(5, title, "Erreur durant la définition du titre du document.");
        }

        /// <summary>
        /// The version integer is forwarded unchanged, and a zero native result throws with the
        /// library's error text appended.
        /// </summary>
        public void SetDocumentVersion(int version)
        {
            if (pdfSetPDFVersion(_pdfHandle, version) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la version du document PDF."));
            }
        }

        /// <summary>
        /// The short value widens implicitly to the Int32 parameter of the native call.
        /// </summary>
        public void SetJPEGQuality(short jpegQuality)
        {
            if (pdfSetJPEGQuality(_pdfHandle, jpegQuality) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la qualité des images JPEG."));
            }
        }

        public void SetMetaFilesConversionFlags(int flags)
        {
            if (pdfSetMetaConvFlags(_pdfHandle, flags) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la configuration du traitement des données EMF."));
            }
        }

        /// <summary>
        /// Like SetColorSpace, a failure here throws without appending the native error text.
        /// </summary>
        public void SetPageCoords(int originCoords)
        {
            if (pdfSetPageCoords(_pdfHandle, originCoords) == 0)
            {
                throw new PDFInteropException("Erreur durant le changement de l'origine des coordonnées.");
            }
        }

        public void SetPageLayout(int pageLayout)
        {
            if (pdfSetPageLayout(_pdfHandle, pageLayout) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la disposition des pages du document."));
            }
        }

        public void SetPageMode(int pageMode)
        {
            if (pdfSetPageMode(_pdfHandle, pageMode) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition du mode de consultation du document."));
            }
        }

        /// <summary>
        /// The switch only picks the failure message. The item's integer value is always passed to
        /// the native call as the preference selector, with value as its argument.
        /// </summary>
        public void SetViewerPreferences(ViewerPreferenceItem item, int value)
        {
            string errorMessage;
            switch (item)
            {
                case ViewerPreferenceItem.ToolBar:
                    errorMessage = "Erreur durant la configuration de l'affichage de la barre d'outils du visualiseur.";
                    break;
                case ViewerPreferenceItem.MenuBar:
                    errorMessage = "Erreur durant la configuration de l'affichage de la barre de menu du visualiseur.";
                    break;
                case ViewerPreferenceItem.WindowControls:
                    errorMessage = "Erreur durant la configuration de l'affichage des contrôles de la fenêtre du visualiseur.";
                    break;
                case ViewerPreferenceItem.DocumentTitle:
                    errorMessage = "Erreur durant la configuration de l'affichage du titre du document par le visualiseur.";
                    break;
                // Both zoom items share one message, since they differ only in the enum value
                // forwarded.
                case ViewerPreferenceItem.ZoomFullPage:
                case ViewerPreferenceItem.ZoomFullWidth:
                    errorMessage = "Erreur durant la configuration du niveau de zoom.";
                    break;
                // For any other item the prefix is an empty string, so the exception text starts
                // with a newline followed by the native error, or is empty if the library reports
                // none.
                default:
                    errorMessage = "";
                    break;
            }

            if (pdfSetViewerPreferences(_pdfHandle, (int)item, value) == 0)
            {
                throw new PDFInteropException(GetErrorDetails(errorMessage));
            }
        }

        #region Gestion des pages

        /// <summary>
        /// Opens a new page for drawing. It must be matched by EndPage before another page is
        /// appended or the document is saved.
        /// </summary>
        public void AppendPage()
        {
            if (pdfAppend(_pdfHandle) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant l'ajout d'une nouvelle page dans le document PDF."));
            }
        }

        /// <summary>
        /// Throws ActionPDFException rather than PDFInteropException, and without the native error
        /// text, so callers catching only PDFInteropException will not catch this failure.
        /// </summary>
        public void EndPage()
        {
            if (pdfEndPage(_pdfHandle) == 0)
            {
                throw new ActionPDFException("Erreur durant la fermeture de la nouvelle page dans le document PDF.");
            }
        }

        #endregion

        #region Modèles de pages

        /// <summary>
        /// Returns the template handle to pass later to PlaceTemplate. Drawing calls made before
        /// EndTemplate go into the template rather than into the page.
        /// </summary>
        public int BeginTemplate(double width, double height)
        {
            int templateHandle = pdfBeginTemplate(_pdfHandle, width, height);
            // Zero is a valid handle here; only a negative result means the template could not be
            // started.
            if (templateHandle >= 0)
            {
                return templateHandle;
            }
            throw new PDFInteropException(GetErrorDetails("Erreur durant la création d'un modèle"));
        }

        public void EndTemplate()
        {
            if (pdfEndTemplate(_pdfHandle) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la finalisation d'un modèle"));
            }
        }

        /// <summary>
        /// Places the template identified by the handle from BeginTemplate at the given position
        /// and scale on the current page.
        /// </summary>
        public void PlaceTemplate(int templateHandle, double posX, double posY, double scaleWidth, double scaleHeight)
        {
            if (pdfPlaceTemplate(_pdfHandle, templateHandle, posX, posY, scaleWidth, scaleHeight) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant le positionnement d'un tampon."));
            }
        }

        #endregion

        #region Insertion de document

        /// <summary>
        /// Reorders pages inside the resulting document. Source and destination are forwarded
        /// unchanged, so their numbering follows the library's convention.
        /// </summary>
        public void MovePage(int source, int destination)
        {
            if (pdfMovePage(_pdfHandle, source, destination) == 0)
            {
                throw new PDFInteropException(GetErrorDetails($"Erreur durant le déplacement d'une page au sein du document PDF résultat."));
            }
        }

        #endregion

        #region Insertion de textes

        /// <summary>
        /// fontSize is an int and widens to the native Double size. As with LoadFont, only a
        /// negative result counts as failure.
        /// </summary>
        public void SetFontW(string font, int fontStyle, int fontSize, int embed, int codepage)
        {
            if (pdfSetFontW(_pdfHandle, font, fontStyle, fontSize, embed, codepage) < 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la police de caractère."));
            }
        }

        /// <summary>
        /// Width is set before height. If the height call fails, the width change has already been
        /// applied.
        /// </summary>
        public void SetPageSize(double width, double height)
        {
            if (pdfSetPageWidth(_pdfHandle, width) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la largeur de la page."));
            }

            if (pdfSetPageHeight(_pdfHandle, height) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la hauteur de la page."));
            }
        }

        public void SetTextDrawMode(int drawMode)
        {
            if (pdfSetTextDrawMode(_pdfHandle, drawMode) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition du style du texte."));
            }
        }

        /// <summary>
        /// The color is first packed into the library's integer layout by GetPDFColor, and the
        /// alpha channel is dropped.
        /// </summary>
        public void SetFillColor(Color color)
        {
            int pdfColor = GetPDFColor(color);
            if (pdfSetFillColor(_pdfHandle, pdfColor) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la couleur de remplissage."));
            }
        }

        public void SetStrokeColor(Color color)
        {
            int pdfColor = GetPDFColor(color);
            if (pdfSetStrokeColor(_pdfHandle, pdfColor) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la définition de la couleur des traits."));
            }
        }

        /// <summary>
        /// The text is marshalled as UTF-16. Angle, position, radius and yOrigin are forwarded
        /// unchanged to the native call.
        /// </summary>
        public void WriteAngleText(string text, double angle, double posX, double posY, double radius, double yOrigin)
        {
            if (pdfWriteAngleTextW(_pdfHandle, text, angle, posX, posY, radius, yOrigin) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant l'affichage d'un texte."));
            }
        }

        #endregion

        #region insertion des images

        /// <summary>
        /// The image argument is a file path marshalled as ANSI, and index selects the image within
        /// that file. Only a negative native result is treated as failure.
        /// </summary>
        public void InsertImage(double posX, double posY, double scaleWidth, double scaleHeight, string image, int index)
        {
            if (pdfInsertImageEx(_pdfHandle, posX, posY, scaleWidth, scaleHeight, image, index) < 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant l'insertion d'une image."));
            }
        }

        #endregion

        #region Insertion de métadonnées

        /// <summary>
        /// Insère une page contenant des métadonnées dans un modèle PDF
        /// </summary>
        /// <param name="page">Métadonnées à insérer avec les données et informations associées</param>
        /// <param name="rectangle">données décrivant la zone dans laquelle placer les métadonnées</param>
        /// <param name="messageOnError">Message personalisé à afficher si une erreur survient durant l'insertion des métadonnées</param>
        public void InsertMetaFile(Page page, RectangleF rectangle, string messageOnError = "Erreur durant l'insertion des métadonnées.")
        {
            // The raw EMF bytes in page.Donnees are passed with their length and drawn into the
            // rectangle's X, Y, Width and Height. A null page or null Donnees throws
            // NullReferenceException before the native call.
            if (pdfInsertMetafileEx(_pdfHandle, page.Donnees, page.Donnees.Length, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height) == 0)
            {
                throw new PDFInteropException(GetErrorDetails(messageOnError));
            }
        }

        #endregion

        #region Gestion du contexte graphique

        /// <summary>
        /// Pushes the current graphic state. Each call should be paired with RestoreGraphicState so
        /// that later drawing gets back the earlier colors and settings.
        /// </summary>
        public void SaveGraphicState()
        {
            if (pdfSaveGraphicState(_pdfHandle) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la sauvegarde du contexte graphique."));
            }
        }

        /// <summary>
        /// Pops the state saved by SaveGraphicState. A zero native result, for example when nothing
        /// was saved, becomes an exception.
        /// </summary>
        public void RestoreGraphicState()
        {
            if (pdfRestoreGraphicState(_pdfHandle) == 0)
            {
                throw new PDFInteropException(GetErrorDetails("Erreur durant la restauration du contexte graphique."));
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Packs the color as 0x00BBGGRR: red in the low byte, green in the middle, blue in the
        /// high byte. For example, pure red (255, 0, 0) gives 255 and pure blue (0, 0, 255) gives
        /// 16711680.
        /// </summary>
        private int GetPDFColor(Color color)
        {
            return color.B * 65536 + color.G * 256 + color.R;
        }

        /// <summary>
        /// Appends the library's last error message to the given prefix, on a new line. If the
        /// library returns no message, the prefix is returned unchanged.
        /// </summary>
        private string GetErrorDetails(string message)
        {
            IntPtr errMess = pdfGetErrorMessage(_pdfHandle);
            if (!errMess.Equals(IntPtr.Zero))
            {
                // The native pointer is read as an ANSI string and copied into a managed string;
                // the native buffer itself is not freed here.
                message += Environment.NewLine + Marshal.PtrToStringAnsi(errMess);
            }

            return message;
        }

        /// <summary>
        /// Shared by the document metadata setters. The info identifier and the value go to the
        /// wide-string native call, and a zero result throws with the caller's message plus the
        /// native detail.
        /// </summary>
        private void SetDocumentInfo(int info, string value, string failureMessage)
        {
            if (pdfSetDocInfoW(_pdfHandle, info, value) == 0)
            {
                throw new PDFInteropException(GetErrorDetails(failureMessage));
            }
        }

        #endregion
    }
}
