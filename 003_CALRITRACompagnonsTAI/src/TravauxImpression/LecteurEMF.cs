/*
 * Reads a print spool file one page at a time and collects each page's text outputs with their
 * positions. The constructor checks the header and finds the first page. LirePage walks one page's
 * spool records, keeps its metafile bytes and registers any embedded TrueType fonts, then
 * extractTexts replays the metafile through GDI+ and enumerateMetafile turns text records into
 * PrintedText entries. Text written as glyph indices is mapped back to characters through per-font
 * tables, built from an embedded font's format 4 cmap or by asking GDI, for the font last
 * selected. All methods share one file stream; helpers that seek elsewhere, and EnregistrerPages,
 * restore its position, and Dispose closes it and unloads the fonts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;

namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    partial class LecteurEMF : ILecteur, IDisposable
    {
        /// <summary>
        /// Header at the start of every metafile record: a type and a byte size, two ints, so 8
        /// bytes. Offsets stored inside records count from the start of this header, while the
        /// enumerator's data pointer lies past it, which is why offsets are reduced by 8 below.
        /// </summary>
        private struct EMR
        {
            internal int iType;
            internal int nSize;
        }
        private struct POINTL
        {
            internal int x;
            internal int y;
        }
        /// <summary>
        /// The text outputs built below take Left/Top as the origin and use Right-Left and
        /// Bottom-Top as the size.
        /// </summary>
        private struct RECTL
        {
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
        }
        /// <summary>
        /// Fixed part of a small text output as seen from the data pointer: 8 + 4*5 = 28 bytes,
        /// plus 16 for the clip rectangle gives 44. These are the two offsets at which
        /// enumerateMetafile reads the characters.
        /// </summary>
        private struct EMRSMALLTEXTOUT
        {
            internal POINTL ptlReference;
            internal int nchars;
            internal int fOptions;
            internal int iGraphicsMode;
            internal float exScale;
            internal float eyScale;
            internal RECTL rclClip;
        }
        /// <summary>
        /// Only the point of a move record is needed; it becomes currentXOffset/currentYOffset.
        /// </summary>
        private struct EMRMOVETOEX
        {
            internal POINTL ptlOffset;
        }
        /// <summary>
        /// offString and offDx count from the start of the whole record, header included.
        /// </summary>
        private struct EMRTEXT
        {
            internal POINTL ptlReference;
            internal int nchars;
            internal int offString;
            internal int fOptions;
            internal RECTL rcl;
            internal int offDx;
        }
        /// <summary>
        /// Extended text output laid out from the data pointer: bounds, graphics mode, the two
        /// scales, then the text descriptor.
        /// </summary>
        private struct EMREXTTEXTOUT
        {
            internal RECTL rclBounds;
            internal int iGraphicsMode;
            internal float exScale;
            internal float eyScale;
            internal EMRTEXT emrtext;
        }
        /// <summary>
        /// The marshalled LOGFONT therefore carries a face name of at most 32 UTF-16 characters.
        /// </summary>
        private const int LF_FACESIZE = 32;
        /// <summary>
        /// Sequential Unicode layout, so Marshal.PtrToStructure can read the font description that
        /// follows the object index in a font creation record, and Font.FromLogFont can use it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOGFONT
        {
            internal int lfHeight;
            internal int lfWidth;
            internal int lfEscapement;
            internal int lfOrientation;
            internal int lfWeight;
            internal byte lfItalic;
            internal byte lfUnderline;
            internal byte lfStrikeOut;
            internal byte lfCharSet;
            internal byte lfOutPrecision;
            internal byte lfClipPrecision;
            internal byte lfQuality;
            internal byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
            internal string lfFaceName;
        }
        /// <summary>
        /// The memory-font pair registers embedded fonts for this process only and releases them in
        /// Dispose. SelectObject and GetGlyphIndices let enumerateMetafile ask GDI which glyph each
        /// sample character gets.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr AddFontMemResourceEx(byte[] pbFont, int cbFont, IntPtr pdv, ref int pcFonts);
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool RemoveFontMemResourceEx(IntPtr fh);
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern int AddFontResource(string lpszFilename);
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool RemoveFontResource(string lpszFileName);
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr CreateFontIndirectEx(IntPtr penumlfex);
        [DllImport("gdi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFontIndirect(IntPtr lplf);
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern int GetGlyphIndices(IntPtr hdc, string lpstr, int c, short[] pgi, int fl);
        /// <summary>
        /// Every method moves this one shared position, so helpers that jump elsewhere save it and
        /// restore it.
        /// </summary>
        private FileStream flux = null;
        private BinaryReader lecteur = null;
        /// <summary>
        /// Offset of the first page, read from the header; AllerAuDebut seeks back to it.
        /// </summary>
        private long positionPage1 = 0;
        private TravailImpression travailImpression = null;
        /// <summary>
        /// Print settings in force for the next page. They are reset from the job on AllerAuDebut
        /// and replaced whenever a settings record is met.
        /// </summary>
        private ParametresImpression parametres = null;
        /// <summary>
        /// Incremented before use, so the first page returned is page 1.
        /// </summary>
        private int numeroPage = 0;
        /// <summary>
        /// Metafile bytes of the page being read; handed to Page and cleared after each page.
        /// </summary>
        private Byte[] donnees = null;
        private List<SortieTexte> sortiesTextes = null;
        /// <summary>
        /// Half the gap between paper size and metafile physical size. It is added to every
        /// position so text lands where it would on the centered page.
        /// </summary>
        private int marginX = 0;
        private int marginY = 0;
        /// <summary>
        /// Metafile-wide ratio of physical size to pixel size, used for extended text outputs.
        /// </summary>
        private float exScale = 0;
        private float eyScale = 0;
        /// <summary>
        /// Last position set by a move record. It replaces a zero reference coordinate of a small
        /// text output and is reset to 0 for each page.
        /// </summary>
        private int currentXOffset = 0;
        private int currentYOffset = 0;
        /// <summary>
        /// Pack = 1 keeps Marshal.SizeOf at the file's 12 bytes, so the read cursor in
        /// getTTFontTable lands on the first directory entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTDirectoryTable
        {
            public int sfntVersion;
            public UInt16 numTables;
            public UInt16 searchRange;
            public UInt16 entrySelector;
            public UInt16 rangeShift;
        }
        /// <summary>
        /// One 16-byte directory entry; offset and length locate the table inside the whole font
        /// data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTDirectoryEntrie
        {
            public UInt32 tag;
            public UInt32 checkSum;
            public UInt32 offset;
            public UInt32 length;
        }
        /// <summary>
        /// Six bytes; offset is where string storage begins, relative to the name table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTNamingTable
        {
            public UInt16 formatSelector;
            public UInt16 numRecords;
            public UInt16 offset;
        }
        /// <summary>
        /// Twelve bytes; the string sits at the storage offset plus this offset and is length bytes
        /// long.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTNameRecord
        {
            public UInt16 platformID;
            public UInt16 encodingID;
            public UInt16 languageID;
            public UInt16 nameID;
            public UInt16 length;
            public UInt16 offset;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTCMapTable
        {
            public UInt16 version;
            public UInt16 numEncodings;
        }
        /// <summary>
        /// Eight bytes; offset points at a subtable, counted from the start of the cmap table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTCMapTableEncoding
        {
            public UInt16 platformID;
            public UInt16 encodingID;
            public UInt32 offset;
        }
        /// <summary>
        /// First 14 bytes of a format 4 subtable; endCode follows right after, which is why
        /// getTTGlyphIndices reads it from 14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TTFormat4CMapSubTable
        {
            public UInt16 format;
            public UInt16 length;
            public UInt16 version;
            public UInt16 segCountX2;
            public UInt16 searchRange;
            public UInt16 entrySelector;
            public UInt16 rangeShift;
        }
        /// <summary>
        /// Memory-font handles keyed by full font name. The key also stops the same font from being
        /// registered twice.
        /// </summary>
        private Dictionary<string, IntPtr> embeddedFonts = new Dictionary<string, IntPtr>();
        /// <summary>
        /// Folder where embedded fonts are also written as files; set in the constructor under the
        /// local application data folder.
        /// </summary>
        private string embeddedFontsDirectory;
        /// <summary>
        /// Paths of the font files, exposed by FilesEmbeddedFonts and deleted by Dispose.
        /// </summary>
        private List<string> filesEmbeddedFonts = new List<string>();
        /// <summary>
        /// Called by LirePage with the stream at the record data, just past type and length. The
        /// first Int64 is a backward distance from the record start to a font block. With the
        /// record at 1000 and a value of 500, the read leaves the stream at 1016, and seeking back
        /// 500 + 16 lands on 500. The block must start with 2; two ints follow and are skipped,
        /// then a count, that many sizes, a skipped area, and the fonts themselves.
        /// </summary>
        private void addEmbeddedEngineFont()
        {
            long posTmp = this.flux.Position; ;
            long posOffE = -(this.lecteur.ReadInt64() + 8 + 8);
            this.flux.Seek(posOffE, SeekOrigin.Current);
            if (this.lecteur.ReadInt32() == 2)
            {
                this.lecteur.ReadInt32();
                this.lecteur.ReadInt32();
                UInt32 nbFonts = this.lecteur.ReadUInt32();
                UInt32[] sizes = new UInt32[nbFonts];
                for (UInt32 i = 0; i < nbFonts; i++)
                {
                    sizes[i] = this.lecteur.ReadUInt32();
                }
                // Length of an area between the size list and the first font; it is jumped over.
                int size = this.lecteur.ReadInt32();
                if (size != 0)
                {
                    this.flux.Seek(size, SeekOrigin.Current);
                }
                for (UInt32 j = 0; j < nbFonts; j++)
                {
                    Byte[] fontData = this.lecteur.ReadBytes((int)sizes[j]);
                    // si la famille de la police est déjà présente, on ne l'ajoute pas
                    string fontFamilyName = getTTFontFamilyName(fontData);
                    if (FontFamily.Families.Count(f => (f.Name == fontFamilyName)) == 0)
                    {
                        string fontName = getTTFontName(fontData);
                        // An empty full name could serve neither as dictionary key nor as file
                        // name, so the whole page read fails.
                        if (fontName == "") throw new TravailImpressionException("Le nom de la police contenue n'a pu être déterminé.");
                        addEmbeddedFont(fontName, fontData, (int)sizes[j]);
                    }
                }
            }
            // Back to the record data start, so the caller's skip by record length stays aligned.
            this.flux.Seek(posTmp, SeekOrigin.Begin);
        }
        /// <summary>
        /// Same backward jump as addEmbeddedEngineFont. Here the target block must start with 7,
        /// followed by an Int32 size, a skipped Int64 and one font of that size.
        /// </summary>
        private void addEmbeddedSubsetFont()
        {
            long posTmp = this.flux.Position;
            long posOffS = -(this.lecteur.ReadInt64() + 8 + 8);
            this.flux.Seek(posOffS, SeekOrigin.Current);
            if (this.lecteur.ReadInt32() == 7)
            {
                int size = this.lecteur.ReadInt32();
                this.lecteur.ReadInt64();
                Byte[] fontData = this.lecteur.ReadBytes(size);
                // si la famille de la police est déjà présente, on ne l'ajoute pas
                string fontFamilyName = getTTFontFamilyName(fontData);
                if (FontFamily.Families.Count(f => (f.Name == fontFamilyName)) == 0)
                {
                    string fontName = getTTFontName(fontData);
                    if (fontName == "") throw new TravailImpressionException("Le nom de la police contenue n'a pu être déterminé.");
                    addEmbeddedFont(fontName, fontData, size);
                }
            }
            this.flux.Seek(posTmp, SeekOrigin.Begin);
        }
        /// <summary>
        /// Registers a font once per full name. It loads the font into GDI as a memory font,
        /// raising the last Win32 error if the handle is null. It then writes the bytes to the
        /// temporary folder unless a file of that name exists, remembers the path, and builds the
        /// glyph table that convertGlyphIndicesToText searches.
        /// </summary>
        private void addEmbeddedFont(string fontName, Byte[] pbFont, int size)
        {
            if (!this.embeddedFonts.ContainsKey(fontName))
            {
                string fontFileName = getEmbeddedFontFileName(fontName);
                int fontCount = 0;
                IntPtr fontHandle = IntPtr.Zero;
                fontHandle = AddFontMemResourceEx(pbFont, size, IntPtr.Zero, ref fontCount);
                if (fontHandle == IntPtr.Zero) Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                this.embeddedFonts.Add(fontName, fontHandle);
                if (!Directory.Exists(embeddedFontsDirectory)) Directory.CreateDirectory(embeddedFontsDirectory);
                if (!File.Exists(fontFileName)) File.WriteAllBytes(fontFileName, pbFont);
                filesEmbeddedFonts.Add(fontFileName);
                // récupération des indices de glyphs présents dans le cmap de la police
                if (!this.cmapGlyphIndices.ContainsKey(fontName))
                    this.cmapGlyphIndices.Add(fontName, new List<short>(this.getTTGlyphIndices(pbFont, cmapChars)));
            }
        }
        /// <summary>
        /// Refuses any name that, once resolved, leaves the folder or is the folder itself. With
        /// folder C:\T, the name ..\x resolves to C:\x, which does not start with C:\T\. An empty
        /// name resolves to C:\T\, exactly the base length.
        /// </summary>
        private string getEmbeddedFontFileName(string fontName)
        {
            // The trailing separator makes the prefix test reject a sibling such as C:\Temp2 when
            // the folder is C:\Temp.
            string baseDirectory = Path.GetFullPath(embeddedFontsDirectory).TrimEnd('\\') + "\\";
            string fontFileName = Path.GetFullPath(embeddedFontsDirectory + "\\" + fontName);
            if (!fontFileName.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase) || fontFileName.Length == baseDirectory.Length)
                throw new TravailImpressionException("Le nom de la police contenue ne peut servir de nom de fichier.");
            return fontFileName;
        }


        /// <summary>
        /// Returns a copy of the table whose directory tag matches tableName, or null when none
        /// matches. The do-while compares at least one entry, even when the directory announces
        /// zero tables.
        /// </summary>
        private byte[] getTTFontTable(byte[] fontData, string tableName)
        {
            byte[] fontTable = null;
            int i = 0;
            // recupération de l'entrée dans le répertoire
            TTDirectoryTable tableHead = byteArrayToStructureBigEndian<TTDirectoryTable>(fontData, i);
            i += Marshal.SizeOf(tableHead);
            UInt16 j = 0;
            // Reversing the four tag bytes lets BitConverter, reading little-endian, yield the
            // same integer a big-endian read of the tag gives: n, a, m, e become e, m, a, n.
            byte[] tag = Encoding.UTF8.GetBytes(tableName.ToCharArray());
            Array.Reverse(tag);
            do
            {
                TTDirectoryEntrie tableEntry = byteArrayToStructureBigEndian<TTDirectoryEntrie>(fontData, i);
                i += Marshal.SizeOf(tableEntry);
                if (tableEntry.tag == BitConverter.ToUInt32(tag, 0))
                {
                    fontTable = new byte[tableEntry.length];
                    // Offset and length come from the font itself; Array.Copy throws if they point
                    // past the end of fontData.
                    Array.Copy(fontData, tableEntry.offset, fontTable, 0, tableEntry.length);
                    break;
                }
                j++;
            } while (j < tableHead.numTables);
            return fontTable;
        }
        /// <summary>
        /// Returns the string of the first naming record with platform 3, encoding 0 or 1 and name
        /// ID 4, decoded as UTF-16 big-endian. Returns an empty string when there is no name table
        /// or no such record.
        /// </summary>
        private string getTTFontName(byte[] fontData)
        {
            string fontName = "";
            // recupération de l'entrée dans le répertoire
            byte[] nameTable = this.getTTFontTable(fontData, "name");
            if (nameTable != null)
            {
                int i = 0;
                // recupération de l'entrée de name
                TTNamingTable namingTable = this.byteArrayToStructureBigEndian<TTNamingTable>(nameTable, i);
                i += Marshal.SizeOf(namingTable);
                UInt16 j = 0;
                do
                {
                    TTNameRecord nameRecord = this.byteArrayToStructureBigEndian<TTNameRecord>(nameTable, i);
                    i += Marshal.SizeOf(nameRecord);
                    if (nameRecord.platformID == 0x0003)
                    {
                        if (nameRecord.encodingID == 0x0001 || nameRecord.encodingID == 0x0000)
                        {
                            if (nameRecord.nameID == 4)
                            {
                                // Position is the storage offset from the naming header plus the
                                // record's offset, both relative to the name table copy.
                                fontName = Encoding.BigEndianUnicode.GetString(nameTable, namingTable.offset + nameRecord.offset, nameRecord.length);
                                break;
                            }
                        }
                    }
                    j++;
                } while (j < namingTable.numRecords);
            }
            return fontName;
        }
        /// <summary>
        /// Same walk as getTTFontName but with name ID 1. The result is compared with installed
        /// family names to decide whether to register the font.
        /// </summary>
        private string getTTFontFamilyName(byte[] fontData)
        {
            string fontFamilyName = "";
            // recupération de l'entrée dans le répertoire
            byte[] nameTable = this.getTTFontTable(fontData, "name");
            if (nameTable != null)
            {
                int i = 0;
                // recupération de l'entrée de name
                TTNamingTable namingTable = this.byteArrayToStructureBigEndian<TTNamingTable>(nameTable, i);
                i += Marshal.SizeOf(namingTable);
                UInt16 j = 0;
                do
                {
                    TTNameRecord nameRecord = this.byteArrayToStructureBigEndian<TTNameRecord>(nameTable, i);
                    i += Marshal.SizeOf(nameRecord);
                    if (nameRecord.platformID == 0x0003)
                    {
                        if (nameRecord.encodingID == 0x0001 || nameRecord.encodingID == 0x0000)
                        {
                            if (nameRecord.nameID == 1)
                            {
                                fontFamilyName = Encoding.BigEndianUnicode.GetString(nameTable, namingTable.offset + nameRecord.offset, nameRecord.length);
                                break;
                            }
                        }
                    }
                    j++;
                } while (j < namingTable.numRecords);
            }
            return fontFamilyName;
        }
        /// <summary>
        /// Looks for a platform 3 encoding record with encoding 0 or 1 whose subtable is format 4.
        /// It returns a copy of that subtable and its encoding ID, or null and 0 when none
        /// qualifies.
        /// </summary>
        private byte[] getTTUnicodeCMapSubTable(byte[] fontData, out UInt16 encodingID)
        {
            byte[] cmapSubTable = null;
            encodingID = 0;
            // recupération de l'entrée dans le répertoire
            byte[] cmapTable = this.getTTFontTable(fontData, "cmap");
            if (cmapTable != null)
            {
                int i = 0;
                // recupération de l'entrée cmap
                TTCMapTable ttCMapTable = this.byteArrayToStructureBigEndian<TTCMapTable>(cmapTable, i);
                i += Marshal.SizeOf(ttCMapTable);
                UInt16 j = 0;
                do
                {
                    TTCMapTableEncoding ttCMapTableEncoding = this.byteArrayToStructureBigEndian<TTCMapTableEncoding>(cmapTable, i);
                    i += Marshal.SizeOf(ttCMapTableEncoding);
                    if (ttCMapTableEncoding.platformID == 0x0003)
                    {
                        if (ttCMapTableEncoding.encodingID == 0x0000 || ttCMapTableEncoding.encodingID == 0x0001) // id de l'encodage avec un mapping Unicode
                        {
                            // The format field is big-endian and BitConverter reads little-endian,
                            // so format 4 (bytes 00 04) reads as 0x0400.
                            if (BitConverter.ToUInt16(cmapTable, (int)ttCMapTableEncoding.offset) == 0x0400)
                            {
                                encodingID = ttCMapTableEncoding.encodingID;
                                // Length is the subtable's second big-endian field. Only that many
                                // bytes are copied, so later offsets are relative to the subtable
                                // start.
                                UInt16 subEncodingSize = this.byteArrayToUShortArrayBigEndian(cmapTable, (int)ttCMapTableEncoding.offset + 2, 1)[0];
                                cmapSubTable = new byte[(int)subEncodingSize];
                                Array.Copy(cmapTable, ttCMapTableEncoding.offset, cmapSubTable, 0, (int)subEncodingSize);
                                break;
                            }
                        }
                    }
                    j++;
                } while (j < ttCMapTable.numEncodings);
            }
            return cmapSubTable;
        }
        /// <summary>
        /// Gives, for each character of chars, the glyph the font's format 4 cmap maps it to, so
        /// result[k] matches chars[k]. Characters outside every segment, or mapped through a zero
        /// entry, keep 0. Without a usable subtable the whole result is zeros.
        /// </summary>
        private short[] getTTGlyphIndices(byte[] fontData, string chars)
        {
            short[] glyphs = new short[chars.Length];
            UInt16 e;
            byte[] cmapSubTable = this.getTTUnicodeCMapSubTable(fontData, out e);
            if (cmapSubTable != null)
            {
                // cmapSubTable au format 4
                // la seule gestion prévue à ce jour
                int segCount = this.byteArrayToStructureBigEndian<TTFormat4CMapSubTable>(cmapSubTable, 0).segCountX2 / 2;
                // The arrays follow one another, segCount ushorts each, with a 2-byte pad after
                // endCode. For segCount 3, endCode starts at 14, startCode at (8+3)*2 = 22,
                // idDelta at (8+6)*2 = 28 and idRangeOffset at (8+9)*2 = 34.
                UInt16[] endCode = byteArrayToUShortArrayBigEndian(cmapSubTable, 14, segCount);
                UInt16[] startCode = byteArrayToUShortArrayBigEndian(cmapSubTable, (8 + segCount) * 2, segCount);
                UInt16[] idDelta = byteArrayToUShortArrayBigEndian(cmapSubTable, (8 + segCount * 2) * 2, segCount);
                UInt16[] idRangeOffset = byteArrayToUShortArrayBigEndian(cmapSubTable, (8 + segCount * 3) * 2, segCount);
                for (int i = 0; i < chars.Length; i++)
                {
                    byte[] ucBytes = new byte[Encoding.Unicode.GetByteCount(chars.ToCharArray(), i, 1)];
                    Encoding.Unicode.GetBytes(chars, i, 1, ucBytes, 0);
                    // The UTF-16 code unit of chars[i] serves as the character code.
                    UInt16 charCode = BitConverter.ToUInt16(ucBytes, 0);
                    // For encoding 0 the code is moved into the 0xF000 block before lookup: a
                    // (0x61) becomes 0xF061.
                    if (e == 0)
                    {
                        charCode |= 0xF000;
                    }
                    int j;
                    // Segments are ordered by end code, so the first segment whose end is not
                    // below the code is the only candidate.
                    for (j = 0; j < segCount && endCode[j] < charCode; j++) ;
                    // Below that segment's start, or past the last segment, the character stays at
                    // 0.
                    if (j < segCount && startCode[j] <= charCode)
                    {
                        if (idRangeOffset[j] == 0)
                        {
                            // Code plus delta modulo 65536: code 0x61 with delta 0xFFE3 gives
                            // 0x10044 % 65536 = 0x44.
                            glyphs[i] = (short)((idDelta[j] + charCode) % 65536);
                        }
                        else
                        {
                            // The range offset counts from the idRangeOffset entry itself, at (8 +
                            // 3*segCount)*2 + 2j, plus 2 per code past the segment start. With
                            // segCount 3, j 1, a value of 6 and a code of start+2, the read is at
                            // 34 + 2 + 6 + 4 = 46.
                            int offset = (8 + segCount * 3) * 2 + j * 2 + idRangeOffset[j] + (charCode - startCode[j]) * 2;
                            UInt16 glyphId = (UInt16)((cmapSubTable[offset] << 8) + cmapSubTable[offset + 1]);
                            // A zero from the glyph array means no glyph, so delta is applied only
                            // to non-zero values.
                            if (glyphId != 0)
                            {
                                glyphs[i] = (short)((idDelta[j] + glyphId) % 65536);
                            }
                        }
                    }
                }
            }
            return glyphs;
        }
        /// <summary>
        /// C# evaluates the left operand first, so the high byte comes from pos and the low byte
        /// from pos+1.
        /// </summary>
        private UInt16[] byteArrayToUShortArrayBigEndian(byte[] bytes, int startIndex, int size)
        {
            UInt16[] values = new UInt16[size];
            int pos = startIndex;
            for (int i = 0; i < size; i++)
            {
                values[i] = (UInt16)((bytes[pos++] << 8) + bytes[pos++]);
            }
            return values;
        }
        /// <summary>
        /// Sample alphabet whose glyph indices are recorded per font. A glyph becomes text by
        /// finding its position in the font's list and taking the character at that position here,
        /// so the repeated ^ only ever resolves to its first occurrence.
        /// </summary>
        private const string cmapChars = "abcdefghijklmnopqrstuvwxyz ABCDEFGHIJKLMNOPQRSTUVWXYZéèàçùâêîôûäëïöüÿÉÈÀÇÙÂÊÎÔÛÄËÏÖÜŸ1234567890?,.;:/\\!§%*µ^¨$£¤²&~\"#'{([-|`_^)]°=}+";
        /// <summary>
        /// Per font name, glyph indices of cmapChars in the same order. Filled from embedded font
        /// data, keyed by full name, or from GDI, keyed by face name.
        /// </summary>
        private Dictionary<string, List<short>> cmapGlyphIndices = new Dictionary<string, List<short>>();
        /// <summary>
        /// Maps the metafile object index of each created font to its face name, so a selection
        /// record can set currentFontName.
        /// </summary>
        private Dictionary<int, string> fontIndexName = new Dictionary<int, string>();
        /// <summary>
        /// Face name of the font last selected on this page; reset to empty before each page's
        /// enumeration.
        /// </summary>
        private string currentFontName = "";
        private int indiceGlyphEspace;
        /// <summary>
        /// Whether extended text outputs with a spacing array are split into one output per
        /// character; set by each LirePage call.
        /// </summary>
        private bool splitTextOut = false;
        /// <summary>
        /// Reads length 16-bit glyph indices from unmanaged memory and maps each back through the
        /// current font's table, writing ? for an index not in it. It throws when no font is
        /// selected or the font's table was never built.
        /// </summary>
        private string convertGlyphIndicesToText(IntPtr glyphIndices, int length)
        {
            if (this.currentFontName == "") throw new TravailImpressionException("Enregistrement " +
                                                    "EmfExtTextOutW, ou EmfSmallTextOut, avec " +
                                                    "option ETO_GLYPH_INDEX, " +
                                                    "interprétation impossible ; pas de police sélectionnée.");
            if (!this.cmapGlyphIndices.ContainsKey(this.currentFontName)) throw new TravailImpressionException("Enregistrement " +
                                                                  "EmfExtTextOutW, ou EmfSmallTextOut, avec " +
                                                                  "option ETO_GLYPH_INDEX, " +
                                                                  "interprétation impossible ; police <" + this.currentFontName + "> inconnue.");
            List<short> cmap = this.cmapGlyphIndices[this.currentFontName];
            string rt = "";
            for (int i = 0; i < length; i++)
            {
                short glyphIndice = Marshal.ReadInt16(glyphIndices, i * 2);
                // FindIndex returns the first match. When several sample characters share a glyph,
                // or missing characters share the marker index, the earliest character wins.
                int pos = cmap.FindIndex(v => (v == glyphIndice));
                rt += (pos == -1 ? "?" : cmapChars.Substring(pos, 1));
            }
            return rt;
        }
    
        /// <summary>
        /// Opens the file for reading while letting others read it, requires 0x00010000 as the
        /// first int, and positions on the first page. On a bad header the job is told through
        /// ToError before the exception leaves. Any failure disposes the reader; calling Dispose
        /// again from finally does nothing more, since reader and stream are already nulled and no
        /// font is registered yet.
        /// </summary>
        public LecteurEMF(string nomFichier, TravailImpression travailImpression)
        {
            bool throwed = false;
            try {
                this.flux = new FileStream(nomFichier, FileMode.Open, FileAccess.Read, FileShare.Read);
                this.lecteur = new BinaryReader(this.flux);
                if (this.lecteur.ReadInt32() != 0x00010000)
                {
                    Exception except = new TravailImpressionException("L'entête du fichier spool n'est pas reconnue.");
                    this.Dispose();
                    travailImpression.ToError(null, except, new List<KeyValuePair<string, string>>(), 0, 0);
                    throw except;
                }
                // The same value is the header length that EnregistrerPages copies verbatim, so
                // the first page follows the header directly.
                this.positionPage1 = this.lecteur.ReadInt32();
                this.embeddedFontsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp";
                this.travailImpression = travailImpression;
                this.AllerAuDebut();
            }
            catch
            {
                throwed = true;
                throw;
            }
            finally
            {
                if (throwed) this.Dispose();
            }
        }
        /// <summary>
        /// Closes reader and stream, unloads each memory font and deletes each font file written.
        /// Every error is swallowed, so disposal never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.lecteur != null)
                {
                    this.lecteur.Close();
                    this.lecteur.Dispose();
                    this.lecteur = null;
                }
                if (this.flux != null)
                {
                    this.flux.Close();
                    this.flux.Dispose();
                    this.flux = null;
                }
                foreach (IntPtr fontHandle in embeddedFonts.Values)
                {
                    if (fontHandle != IntPtr.Zero) RemoveFontMemResourceEx(fontHandle);
                }
                foreach (string fileName in filesEmbeddedFonts)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Rewinds to the first page, reloads print settings from the job and restarts numbering.
        /// Fonts and glyph tables gathered so far are kept.
        /// </summary>
        public void AllerAuDebut()
        {
            this.flux.Seek(this.positionPage1, SeekOrigin.Begin);
            this.parametres = this.travailImpression.Parametres;
            this.numeroPage = 0;
        }
        /// <summary>
        /// Reads records, each a 4-byte type, a 4-byte length and a payload, until a page-end
        /// record or end of file. Page data is kept in donnees, settings records replace
        /// parametres, font records register embedded fonts, and everything else is skipped by its
        /// length. If page data was read, its texts are extracted and a Page is returned; otherwise
        /// null signals that no page remains.
        /// </summary>
        public Page LirePage(bool splitTextOut)
        {
            bool throwed = false;
            bool finPage = false;
            while (!finPage && this.flux.Position < this.flux.Length)
            {
                int recordType = this.lecteur.ReadInt32();
                switch (recordType)
                {
                    case 0x0000000C:
                    case 0x00000014:
                        int recordLength = this.lecteur.ReadInt32();
                        // A zero-length page-data record ends the page without data of its own.
                        if (recordLength == 0)
                        {
                            finPage = true;
                            break;
                        }
                        // A later page-data record before the page end replaces the bytes kept so
                        // far.
                        this.donnees = new byte[recordLength];
                        this.flux.Read(this.donnees, 0, recordLength);
                        // throwed is set once page data has been read; it decides whether a Page
                        // is built.
                        throwed = true;
                        break;
                    case 0x00000003:
                        recordLength = this.lecteur.ReadInt32();
                        Byte[] emrEOF = new Byte[recordLength];
                        this.flux.Read(emrEOF, 0, recordLength);
                        // These settings apply to the following pages until the next such record
                        // or AllerAuDebut.
                        this.parametres = new ParametresImpression(emrEOF);
                        break;
                    // Page-end records are skipped and stop the loop, leaving the stream on the
                    // next page.
                    case 0x0000000D:
                    case 0x0000000E:
                        recordLength = this.lecteur.ReadInt32();
                        this.flux.Seek(recordLength, SeekOrigin.Current);
                        finPage = true;
                        break;
                    // The font handlers restore the position to the record data start, so the
                    // record is then skipped by its length as usual.
                    case 0x0000000F:
                        recordLength = this.lecteur.ReadInt32();
                        this.addEmbeddedEngineFont();
                        this.flux.Seek(recordLength, SeekOrigin.Current);
                        break;
                    case 0x00000012:
                        recordLength = this.lecteur.ReadInt32();
                        this.addEmbeddedSubsetFont();
                        this.flux.Seek(recordLength, SeekOrigin.Current);
                        break;
                    // Recognized types that carry nothing used here; skipped like unknown ones.
                    case 0x00000010:
                    case 0x00000011:
                    case 0x00000013:
                    case 0x00000015:
                        recordLength = this.lecteur.ReadInt32();
                        this.flux.Seek(recordLength, SeekOrigin.Current);
                        break;
                    default:
                        recordLength = this.lecteur.ReadInt32();
                        this.flux.Seek(recordLength, SeekOrigin.Current);
                        break;
                }
            }
            
            if (throwed)
            {
                this.splitTextOut = splitTextOut;
                // extractTexts needs splitTextOut and donnees to be set first.
                this.extractTexts();
                Page page = new Page(++this.numeroPage, this.donnees, this.sortiesTextes, this.travailImpression,
                                new ParametresImpression(this.parametres));
                // Cleared so the next call starts with no data and no texts.
                this.donnees = null;
                this.sortiesTextes = null;
                return page;
            }
            return null;
        }
        /// <summary>
        /// Stores the given value in indiceGlyphEspace, then reads with per-character splitting on.
        /// </summary>
        public Page LirePage(int indiceGlyphEspace)
        {
            this.indiceGlyphEspace = indiceGlyphEspace;
            return this.LirePage(true);
        }
        /// <summary>
        /// Same as the previous overload, with indiceGlyphEspace set to 3.
        /// </summary>
        public Page LirePage()
        {
            this.indiceGlyphEspace = 3;
            return this.LirePage(true);
        }
        /// <summary>
        /// Builds a GDI+ metafile from donnees, derives the scales and centering margins, and
        /// enumerates its records into sortiesTextes through enumerateMetafile, drawing on a
        /// throwaway 1x1 bitmap. With no data the list just stays empty. Two GDI+ error codes end
        /// extraction quietly, one of them only when text was already found; any other failure is
        /// wrapped in a new exception.
        /// </summary>
        public void extractTexts()
        {
            this.sortiesTextes = new List<SortieTexte>();
            if (this.donnees == null) return;
            MemoryStream ms = null;
            Metafile metaFile = null;
            Bitmap tmpBmp = null;
            Graphics tmpGraphics = null;
            try
            {
                ms = new MemoryStream(this.donnees);
                metaFile = new Metafile(ms);
                // Physical size over pixel size: a physical width of 21000 over 2100 pixels gives
                // 10 per pixel, which turns metafile coordinates into physical units.
                this.exScale = metaFile.PhysicalDimension.Width / metaFile.Size.Width;
                this.eyScale = metaFile.PhysicalDimension.Height / metaFile.Size.Height;
                // The paper side along X is the width in portrait and the height otherwise. Times
                // 10, less the physical width, halved, it gives each side's margin: 2100 * 10 -
                // 20000 = 1000, so marginX is 500.
                this.marginX = ((int)this.travailImpression.Parametres.Orientation == (int)OrientationImpression.Portrait ?
                                 this.travailImpression.Parametres.Largeur : this.travailImpression.Parametres.Hauteur
                                 ) * 10 - Convert.ToInt32(metaFile.PhysicalDimension.Width);
                this.marginX /= 2;
                // Same for Y with the sides swapped; a metafile larger than the paper gives a
                // negative margin.
                this.marginY = ((int)this.travailImpression.Parametres.Orientation == (int)OrientationImpression.Portrait ?
                                 this.travailImpression.Parametres.Hauteur : this.travailImpression.Parametres.Largeur
                                 ) * 10 - Convert.ToInt32(metaFile.PhysicalDimension.Height);
                this.marginY /= 2;
                this.currentXOffset = 0;
                this.currentYOffset = 0;
                tmpBmp = new Bitmap(1, 1);
                tmpGraphics = Graphics.FromImage(tmpBmp);
                // Font selection does not carry over from a previous page.
                this.currentFontName = "";
                Graphics.EnumerateMetafileProc emp = enumerateMetafile;
                tmpGraphics.EnumerateMetafile(metaFile, new Point(0,0), emp);
                return;
            }
            catch (Exception except)
            {
                // Only an exception of exactly ExternalException is inspected; a subclass goes
                // straight to the wrap below.
                Type type = except.GetType();
                if (type == typeof(ExternalException))
                {
                    if (((ExternalException)except).ErrorCode == -2147467260)
                    {
                        // pour EMFDecoder « Not Implemented » pour GDI-Emulator
                        return;
                    }
                    if (((ExternalException)except).ErrorCode == -2147467259 && this.sortiesTextes.Count != 0)
                    {
                        // pour EMFDecoder « Une tentative a été faite pour lire au-delà du dernier enregistrement »
                        // après une ou des sorties textes prises en compte
                        return;
                    }
                }
                throw new Exception("Erreur durant l'extraction des sorties textes.", except);
            }
            finally
            {
                if (tmpGraphics != null)
                {
                    tmpGraphics.Dispose();
                    tmpGraphics = null;
                }
                if (tmpBmp != null) tmpBmp.Dispose();
                if (metaFile != null) metaFile.Dispose();
                if (ms != null) ms.Close();
            }
        }
        /// <summary>
        /// GDI+ callback for each record of the page. It tracks font creation, font selection and
        /// the current position, and turns each text output into one or more PrintedText entries.
        /// It throws for the text and font record kinds it cannot read.
        /// </summary>
        private bool enumerateMetafile(EmfPlusRecordType recordType, int flags, int dataSize, IntPtr data, PlayRecordCallback callbackData)
        {
            string chaine = "";
            // These locals shadow the fields: a small text output uses the scales stored in its
            // record, an extended one the metafile-wide values.
            float exScale = 0;
            float eyScale = 0;
            switch (recordType)
            {
                case EmfPlusRecordType.EmfExtCreateFontIndirect:
                    // The record starts with the object index the font will be selected by,
                    // followed by the LOGFONT.
                    int fh = Marshal.ReadInt32(data);
                    LOGFONT lgf = new LOGFONT();
                    lgf = (LOGFONT)Marshal.PtrToStructure(new IntPtr(data.ToInt32() + 4), typeof(LOGFONT));
                    // A face seen before, from an embedded font or an earlier record, keeps its
                    // existing table.
                    if (!this.cmapGlyphIndices.ContainsKey(lgf.lfFaceName))
                    {
                        Font fnt = null;
                        Bitmap tmpBmp = null;
                        Graphics tmpGraphics = null;
                        IntPtr hdc = IntPtr.Zero;
                        try
                        {
                            tmpBmp = new Bitmap(1, 1);
                            tmpGraphics = Graphics.FromImage((Image)tmpBmp);
                            // GDI is asked, on a temporary device context, which glyph each sample
                            // character gets in this face. The flag makes missing characters come
                            // back as a marker index.
                            hdc = tmpGraphics.GetHdc();
                            fnt = Font.FromLogFont(lgf, hdc);
                            IntPtr fontHandle = SelectObject(hdc, fnt.ToHfont());
                            short[] glyphIndices = new short[cmapChars.Length];
                            GetGlyphIndices(hdc, cmapChars, cmapChars.Length, glyphIndices, 0x01 /*GGI_MARK_NONEXISTING_GLYPHS*/);
                            this.cmapGlyphIndices.Add(lgf.lfFaceName, new List<short>(glyphIndices));
                        }
                        catch { }
                        finally
                        {
                            if (tmpGraphics != null)
                            {
                                if (hdc != IntPtr.Zero) tmpGraphics.ReleaseHdc(hdc);
                                tmpGraphics.Dispose();
                            }
                            if (tmpBmp != null) tmpBmp.Dispose();
                            if (fnt != null) fnt.Dispose();
                        }
                    }
                    // An index reused by a later font creation record takes the new face name.
                    if (fontIndexName.ContainsKey(fh)) fontIndexName[fh] = lgf.lfFaceName;
                    else fontIndexName.Add(fh, lgf.lfFaceName);
                    break;
                case EmfPlusRecordType.WmfCreateFontIndirect:
                    throw new TravailImpressionException("Enregistrement WmfCreateFontIndirect " +
                                                        "non pris en charge.");
                case EmfPlusRecordType.EmfSelectObject:
                    int fontIndex = Marshal.ReadInt32(data);
                    // Index 0 and indices not recorded as fonts leave the current font unchanged.
                    if (fontIndex != 0 && fontIndexName.ContainsKey(fontIndex))
                    {
                        currentFontName = fontIndexName[fontIndex];
                    }
                    break;
                case EmfPlusRecordType.WmfSelectObject:
                    throw new TravailImpressionException("Enregistrement WmfSelectObject " +
                                                         "non pris en charge.");
                case EmfPlusRecordType.EmfMoveToEx:
                    EMRMOVETOEX emrMoveTo = (EMRMOVETOEX)Marshal.PtrToStructure(data, typeof(EMRMOVETOEX));
                    currentXOffset = emrMoveTo.ptlOffset.x;
                    currentYOffset = emrMoveTo.ptlOffset.y;
                    break;
                case EmfPlusRecordType.EmfSmallTextOut:
                    EMRSMALLTEXTOUT emrSmallTextOut = (EMRSMALLTEXTOUT)Marshal.PtrToStructure(data, typeof(EMRSMALLTEXTOUT));
                    exScale = emrSmallTextOut.exScale;
                    eyScale = emrSmallTextOut.eyScale;
                    // With option bit 0x100 clear, the characters start at 44 and the clip
                    // rectangle gives position and size. With it set, they start at 28 and only
                    // the reference point places the text.
                    if ((emrSmallTextOut.fOptions & 0x00000100) != 0x00000100)
                    {
                        // With option bit 0x200 the characters are read as 8-bit ANSI, otherwise
                        // as UTF-16.
                        if ((emrSmallTextOut.fOptions & 0x00000200) == 0x00000200)
                        {
                            chaine = Marshal.PtrToStringAnsi(new IntPtr(data.ToInt32() + 44), emrSmallTextOut.nchars);
                        }
                        else
                        {
                            chaine = Marshal.PtrToStringUni(new IntPtr(data.ToInt32() + 44), emrSmallTextOut.nchars);
                        }
                        if ((emrSmallTextOut.fOptions & 0x00000010) == 0x00000010)
                        // option ETO_GLYPH_INDEX
                        {
                            // For glyph indices, the string read above only supplies the count;
                            // the 16-bit values are reread from the same place.
                            chaine = this.convertGlyphIndicesToText(new IntPtr(data.ToInt32() + 44), chaine.Length);
                        }
                        // Position is scaled and shifted by the margins, size only scaled. With
                        // Left 100, scale 8 and marginX 500, the text starts at 1300.
                        this.sortiesTextes.Add(new PrintedText(
                                Convert.ToInt32(emrSmallTextOut.rclClip.Left * exScale + this.marginX),
                                Convert.ToInt32(emrSmallTextOut.rclClip.Top * eyScale + this.marginY),
                                chaine,
                                Convert.ToInt32((emrSmallTextOut.rclClip.Right - emrSmallTextOut.rclClip.Left) * exScale),
                                Convert.ToInt32((emrSmallTextOut.rclClip.Bottom - emrSmallTextOut.rclClip.Top) * eyScale)));
                    }
                    else
                    {
                        if ((emrSmallTextOut.fOptions & 0x00000200) == 0x00000200)
                        {
                            chaine = Marshal.PtrToStringAnsi(new IntPtr(data.ToInt32() + 28), emrSmallTextOut.nchars);
                        }
                        else
                        {
                            chaine = Marshal.PtrToStringUni(new IntPtr(data.ToInt32() + 28), emrSmallTextOut.nchars);
                        }
                        if ((emrSmallTextOut.fOptions & 0x00000010) == 0x00000010)
                        // option ETO_GLYPH_INDEX
                        {
                            chaine = this.convertGlyphIndicesToText(new IntPtr(data.ToInt32() + 28), chaine.Length);
                        }
                        // Each zero reference coordinate falls back, on its own, to the last move
                        // position.
                        this.sortiesTextes.Add(new PrintedText(
                                Convert.ToInt32((emrSmallTextOut.ptlReference.x == 0 ? this.currentXOffset : emrSmallTextOut.ptlReference.x) * exScale + this.marginX),
                                Convert.ToInt32((emrSmallTextOut.ptlReference.y == 0 ? this.currentYOffset : emrSmallTextOut.ptlReference.y) * eyScale + this.marginY),
                                chaine));
                    }
                    break;
                case EmfPlusRecordType.EmfExtTextOutA:
                case EmfPlusRecordType.EmfExtTextOutW:
                    EMREXTTEXTOUT emrExtTextOut = (EMREXTTEXTOUT)Marshal.PtrToStructure(data, typeof(EMREXTTEXTOUT));
                    exScale = this.exScale;
                    eyScale = this.eyScale;
                    if (recordType == EmfPlusRecordType.EmfExtTextOutA)
                    {
                        // offString counts from the record start, 8 bytes before data.
                        chaine = Marshal.PtrToStringAnsi(new IntPtr(data.ToInt32() + emrExtTextOut.emrtext.offString - 8), emrExtTextOut.emrtext.nchars);
                    }
                    else
                    {
                        chaine = Marshal.PtrToStringUni(new IntPtr(data.ToInt32() + emrExtTextOut.emrtext.offString - 8), emrExtTextOut.emrtext.nchars);
                        // Only the wide variant is checked for glyph indices.
                        if ((emrExtTextOut.emrtext.fOptions & 0x00000010) == 0x00000010)
                        // option ETO_GLYPH_INDEX
                        {
                            chaine = this.convertGlyphIndicesToText(new IntPtr(data.ToInt32() + emrExtTextOut.emrtext.offString - 8), chaine.Length);
                        }
                    }
                    // Bounds of exactly 0, 0, -1, -1 give no usable box, so the reference point
                    // places the text without a size.
                    if (emrExtTextOut.rclBounds.Left == 0
                        && emrExtTextOut.rclBounds.Top == 0
                        && emrExtTextOut.rclBounds.Bottom == -1
                        && emrExtTextOut.rclBounds.Right == -1)
                    {
                        this.sortiesTextes.Add(
                            new PrintedText(
                                Convert.ToInt32(emrExtTextOut.emrtext.ptlReference.x * exScale + this.marginX),
                                Convert.ToInt32(emrExtTextOut.emrtext.ptlReference.y * eyScale + this.marginY),
                                chaine));
                    }
                    else if (emrExtTextOut.emrtext.offDx != 0 && this.splitTextOut)
                    // On essaye de retrouver le positionnement original est possible pour chaque caractère
                    {
                        // Each character starts where the previous one ended and is as wide as its
                        // spacing value, scaled by the record's X scale when above 1 and by the
                        // metafile scale otherwise. A zero spacing stretches the character to the
                        // right bound. With left 1000, scale 2 and spacings 10 and 12, the pieces
                        // span 1000 to 1020 and 1020 to 1044.
                        IntPtr spacingOffset = new IntPtr(data.ToInt32() + emrExtTextOut.emrtext.offDx - 8);
                        int tmpLeft = Convert.ToInt32(emrExtTextOut.rclBounds.Left * exScale + this.marginX),
                            i = tmpLeft,
                            j = Convert.ToInt32(emrExtTextOut.rclBounds.Top * eyScale + this.marginY),
                            k = Convert.ToInt32((emrExtTextOut.rclBounds.Bottom - emrExtTextOut.rclBounds.Top) * eyScale);
                        for (int idx = 0; idx < emrExtTextOut.emrtext.nchars; idx++)
                        {
                            // One 4-byte spacing per character; Substring below expects chaine to
                            // hold at least nchars characters.
                            int spacing = Marshal.ReadInt32(spacingOffset, idx * 4);
                            if (spacing != 0)
                            {
                                i += Convert.ToInt32(spacing * (emrExtTextOut.exScale <= 1 ? exScale : emrExtTextOut.exScale));
                            }
                            else
                            {
                                i = Convert.ToInt32(emrExtTextOut.rclBounds.Right * exScale + this.marginX);
                            }
                            this.sortiesTextes.Add(new PrintedText(tmpLeft, j, chaine.Substring(idx, 1), i - tmpLeft, k));
                            tmpLeft = i;
                        }
                    }
                    else
                    {
                        // Otherwise the whole string becomes one output, sized by the scaled
                        // bounds.
                        this.sortiesTextes.Add(
                                new PrintedText(
                                    Convert.ToInt32(emrExtTextOut.rclBounds.Left * exScale + this.marginX),
                                    Convert.ToInt32(emrExtTextOut.rclBounds.Top * eyScale + this.marginY),
                                    chaine,
                                    Convert.ToInt32((emrExtTextOut.rclBounds.Right - emrExtTextOut.rclBounds.Left) * exScale),
                                    Convert.ToInt32((emrExtTextOut.rclBounds.Bottom - emrExtTextOut.rclBounds.Top) * eyScale)));
                    }
                    break;
                case EmfPlusRecordType.EmfPolyTextOutA:
                    throw new TravailImpressionException("Enregistrement EmfPolyTextOutA " +
                                                         "non pris en charge.");
                case EmfPlusRecordType.EmfPolyTextOutW:
                    throw new TravailImpressionException("Enregistrement EmfPolyTextOutW " +
                                                         "non pris en charge.");
                case EmfPlusRecordType.WmfExtTextOut:
                    throw new TravailImpressionException("Enregistrement EmfExtTextOut " +
                                                         "non pris en charge.");
                case EmfPlusRecordType.WmfTextOut:
                    throw new TravailImpressionException("Enregistrement WmfTextOut " +
                                                         "non pris en charge.");
                default:
                    break;
            }
            // GDI+ stops enumerating on false, so a type outside EmfPlusRecordType ends the page's
            // extraction, while known but ignored types let it continue.
            if (!Enum.IsDefined(typeof(EmfPlusRecordType), (int)recordType))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes a new spool file with pages pageDe to pageA, counted from 1. The header is copied
        /// verbatim; page data and page-end records are kept from page pageDe on, settings records
        /// wherever they occur, and every other record is dropped. It stops after page pageA's end
        /// record or at end of file, and the read position is restored even on failure, so it can
        /// run between LirePage calls.
        /// </summary>
        public void EnregistrerPages(string nomFichier, int pageDe, int pageA)
        {
            FileStream flux = null;
            BinaryWriter ecrivain = null;
            long posCourant = this.flux.Position;

            try
            {
                flux = new FileStream(nomFichier, FileMode.Create, FileAccess.Write, FileShare.Read);
                ecrivain = new BinaryWriter(flux);
                this.flux.Seek(0, SeekOrigin.Begin);
                // The first int is only read past; the second is the header length.
                int recordLength = this.lecteur.ReadInt32();
                recordLength = this.lecteur.ReadInt32();
                Byte[] donneesFichier = new Byte[recordLength];
                // Rewind to copy the header from byte 0, which leaves the stream on the first
                // record.
                this.flux.Seek(0, SeekOrigin.Begin);
                this.flux.Read(donneesFichier, 0, recordLength);
                flux.Write(donneesFichier, 0, recordLength);
                int recordType, page = 1;
                while (this.flux.Position < this.flux.Length && page <= pageA)
                {
                    recordType = this.lecteur.ReadInt32();
                    switch (recordType)
                    {
                        case 0x0000000C:
                        case 0x00000014:
                            recordLength = lecteur.ReadInt32();
                            donneesFichier = new byte[recordLength];
                            this.flux.Read(donneesFichier, 0, recordLength);
                            if (page >= pageDe)
                            {
                                ecrivain.Write(recordType);
                                ecrivain.Write(recordLength);
                                flux.Write(donneesFichier, 0, recordLength);
                            }
                            break;
                        case 0x00000003:
                            recordLength = this.lecteur.ReadInt32();
                            donneesFichier = new Byte[recordLength];
                            this.flux.Read(donneesFichier, 0, recordLength);
                            ecrivain.Write(recordType);
                            ecrivain.Write(recordLength);
                            flux.Write(donneesFichier, 0, recordLength);
                            break;
                        case 0x0000000D:
                        case 0x0000000E:
                            recordLength = lecteur.ReadInt32();
                            donneesFichier = new byte[recordLength];
                            this.flux.Read(donneesFichier, 0, recordLength);
                            if (page >= pageDe)
                            {
                                ecrivain.Write(recordType);
                                ecrivain.Write(recordLength);
                                flux.Write(donneesFichier, 0, recordLength);
                            }
                            // The counter moves on at each page end. With pageDe 2 and pageA 3,
                            // page 1 is read and dropped, pages 2 and 3 are written, and the loop
                            // ends once page reaches 4.
                            page++;
                            break;
                        // Font records are not carried over, so the new file holds no embedded
                        // fonts.
                        default:
                            recordLength = lecteur.ReadInt32();
                            this.flux.Seek(recordLength, SeekOrigin.Current);
                            break;
                    }
                }
            }
            finally
            {
                if (ecrivain != null)
                {
                    ecrivain.Flush();
                    ecrivain.Close();
                }
                if (flux != null)
                {
                    flux.Dispose();
                    flux.Close();
                }
                // Returns to where LirePage left off.
                this.flux.Seek(posCourant, SeekOrigin.Begin);
            }
        }
        /// <summary>
        /// Paths of the font files written so far; Dispose deletes them.
        /// </summary>
        public List<string> FilesEmbeddedFonts
        {
            get { return this.filesEmbeddedFonts; }
        }
    }
}
