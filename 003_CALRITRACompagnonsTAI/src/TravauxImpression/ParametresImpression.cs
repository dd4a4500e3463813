/*
 * Stores the page setup of a print job: orientation, paper code, sheet width and height in tenths
 * of a millimetre, scale, resolutions and copy count. Values come from discrete arguments, from a
 * raw DEVMODE buffer or from another instance. The first two paths map the paper code to
 * dimensions through a fixed table and use the supplied sizes only when the table returns 0 for an
 * unknown code. After construction nothing changes, since every property is get-only.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    /// <summary>
    /// Représente les paramètres utilisés pour l'impression d'une page.
    /// </summary>
    public class ParametresImpression
    {
        /// <summary>
        /// Orientation d'impression : portrait / paysage.
        /// </summary>
        private OrientationImpression orientation;
        /// <summary>
        /// Largeur de la feuille d'impression en 1/10ème de millimètre (longueur de la feuille en portrait).
        /// </summary>
        private int largeur;
        /// <summary>
        /// Taille du papier.
        /// </summary>
        private short taillePapier;
        /// <summary>
        /// Hauteur de la feuille d'impression en 1/10ème de millimètre (longueur de la feuille en portrait).
        /// </summary>
        private int hauteur;
        /// <summary>
        /// Echelle d'impression en pourcentage.
        /// </summary>
        private int echelle;
        /// <summary>
        /// Résolution horizontale (en points par pouce) de l'imprimante. 
        /// </summary>
        private int resolutionX;
        /// <summary>
        /// Résolution verticale (en points par pouce) de l'imprimante. 
        /// </summary>
        private int resolutionY;
        /// <summary>
        /// Nombre de copies.
        /// </summary>
        private short copies;

        /// <summary>
        /// Constructeur pour l'initialisation de cet objet à partir de valeurs d'impression discrètes.
        /// </summary>
        /// <param name="orientation">Orientation d'impression : portrait / paysage.</param>
        /// <param name="papier">Taille du papier.</param>
        /// <param name="largeur">Largeur de la feuille d'impression en 1/10ème de millimètre (longueur de la feuille en portrait).</param>
        /// <param name="hauteur">Hauteur de la feuille d'impression en 1/10ème de millimètre (longueur de la feuille en portrait).</param>
        /// <param name="echelle">Echelle d'impression en pourcentage.</param>
        /// <param name="resolutionX">Résolution horizontale (en points par pouce) de l'imprimante.</param>
        /// <param name="resolutionY">Résolution verticale (en points par pouce) de l'imprimante.</param>
        /// <param name="copies">Nombre de copies.</param>
        public ParametresImpression(int orientation, int papier, int largeur, int hauteur, int echelle, int resolutionX, int resolutionY, short copies)
        {
            // Only 2 selects landscape; 1, 0 or any other value gives portrait, so an unset
            // orientation reads as portrait.
            if (orientation == 2)
            {
                this.orientation = OrientationImpression.Paysage;
            }
            else
            {
                this.orientation = OrientationImpression.Portrait;
            }

            // The stored code is narrowed to short, but the table lookup on the next line receives
            // the int argument.
            taillePapier = (short)papier;
            // The table must run before the two checks below: it sets largeur and hauteur to known
            // values, or to 0 for an unknown code, and the checks treat 0 as meaning the table had
            // no answer. The table does not look at orientation, so the stored sizes are never
            // swapped for landscape here.
            determinerDimensions(papier);

            // The caller's width applies only when the code was unknown. Example: papier 9 with
            // largeur 2000 keeps 2100 from the table, while papier 0 with largeur 2000 ends with
            // 2000. A caller width of 0 leaves the field at 0.
            if (largeur != 0 && this.largeur == 0)
            {
                this.largeur = largeur;
            }

            // Checked separately from the width, but the table always sets both values or zeroes
            // both, so in practice both sizes come from the same source.
            if (hauteur != 0 && this.hauteur == 0)
            {
                this.hauteur = hauteur;
            }

            // Scale, resolutions and copies are stored as given, with no range check.
            this.echelle = echelle;
            this.resolutionX = resolutionX;
            this.resolutionY = resolutionY;
            this.copies = copies;
        }

        /// <summary>
        /// Constructeur pour l'initialisation de cet objet à partir d'une mémoire tampon de structure DEVMODE.
        /// </summary>
        /// <param name="devMode">Mémoire tampon de structure DEVMODE.</param>
        public ParametresImpression(byte[] devMode)
        {
            // Declared outside the try so the finally block can release whichever objects were
            // created before a failure.
            MemoryStream ms = null;
            BinaryReader br = null;

            try
            {
                // A null buffer makes the MemoryStream constructor throw ArgumentNullException
                // before any field is set.
                ms = new MemoryStream(devMode);
                br = new BinaryReader(ms);

                // Skips the fixed-size device name at the start of the DEVMODE layout: 32
                // characters of SystemDefaultCharSize bytes each, which is 64 bytes when that size
                // is 2. ReadBytes returns fewer bytes instead of throwing on a short buffer, so a
                // truncated buffer only fails at a later ReadInt16.
                br.ReadBytes(32 * Marshal.SystemDefaultCharSize);
                // Skips four 16-bit header values and then the 32-bit fields value; with 2-byte
                // characters the orientation therefore sits at offset 64 + 8 + 4 = 76. The fields
                // value is not consulted, so each following field is taken as read.
                br.ReadInt16();
                br.ReadInt16();
                br.ReadInt16();
                br.ReadInt16();
                br.ReadInt32();
                // Same rule as the discrete constructor: only 2 gives landscape.
                if (br.ReadInt16() == 2)
                {
                    orientation = OrientationImpression.Paysage;
                }
                else
                {
                    orientation = OrientationImpression.Portrait;
                }
                // The paper code sits at offset 78. The table is applied before the sizes are read
                // so that the sizes from the buffer only fill in for codes the table does not
                // know.
                taillePapier = br.ReadInt16();
                determinerDimensions(taillePapier);
                // The first size read, at offset 80, goes to hauteur and the next, at 82, goes to
                // largeur, following the length-then-width order of the layout.
                Int16 h = br.ReadInt16();
                // A non-zero value replaces only a 0 left by the table; for example, code 9 with a
                // stored length of 2800 keeps 2970.
                if (h != 0 && hauteur == 0)
                {
                    hauteur = h;
                }
                Int16 l = br.ReadInt16();
                if (l != 0 && largeur == 0)
                {
                    largeur = l;
                }
                // Scale at offset 84 and copies at 86 are taken directly, the scale widened from
                // 16 to 32 bits.
                echelle = br.ReadInt16();
                copies = br.ReadInt16();
                // Skips the 16-bit value at offset 88; the value at 90 is stored as the horizontal
                // resolution.
                br.ReadInt16();
                resolutionX = br.ReadInt16();
                // Skips the 16-bit values at 92 and 94 before reading the vertical resolution at
                // 96, so with 2-byte characters the buffer needs at least 98 bytes. A shorter one
                // makes ReadInt16 throw EndOfStreamException, which propagates once the finally
                // block has run.
                br.ReadInt16();
                br.ReadInt16();
                resolutionY = br.ReadInt16();
            }
            finally
            {
                // Runs whether or not a read failed, so the stream and reader are released even
                // for a truncated buffer. BinaryReader.Close closes the underlying stream again,
                // and an already closed MemoryStream accepts that without throwing.
                if (ms != null)
                {
                    ms.Close();

                    ms.Dispose();
                }

                if (br != null)
                {
                    br.Close();
                }
            }
        }

        /// <summary>
        /// Constructeur de copie.
        /// </summary>
        /// <param name="source">Objet source à copier.</param>
        public ParametresImpression(ParametresImpression source)
        {
            // Copies the stored values as they are, without running the paper table again, so
            // sizes that came from explicit arguments are kept. A null source throws
            // NullReferenceException at this first access.
            orientation = source.Orientation;
            taillePapier = source.TaillePapier;
            largeur = source.Largeur;
            hauteur = source.Hauteur;
            echelle = source.Echelle;
            resolutionX = source.ResolutionX;
            resolutionY = source.ResolutionY;
            copies = source.Copies;
        }

        /// <summary>
        /// Détermine les dimensions papier (définies dans l'objet) à partir de la taille de papier indiquée.
        /// </summary>
        /// <param name="papier">Taille du papier.</param>
        private void determinerDimensions(int papier)
        {
            // Sets width and height in tenths of a millimetre for a paper code. Every branch
            // assigns both fields, and codes absent from the table (0, negatives, 48, 49 and
            // anything above 118) reset both to 0, which the constructors read as an unknown code.
            switch (papier)
            {
                // Codes 1 and 2 share 2159 × 2794, which is 215.9 × 279.4 mm; code 18 repeats the
                // same size and code 75 holds it with the sides swapped.
                case 1:
                case 2:
                    largeur = 2159;
                    hauteur = 2794;
                    break;

                // Code 3 gives 279.4 × 431.8 mm; code 4 stores the same sheet with width above
                // height, and code 17 repeats code 3.
                case 3:
                    largeur = 2794;
                    hauteur = 4318;
                    break;

                case 4:
                    largeur = 4318;
                    hauteur = 2794;
                    break;

                // Code 5 keeps the 215.9 mm width of code 1 with a longer 355.6 mm height.
                case 5:
                    largeur = 2159;
                    hauteur = 3556;
                    break;

                // Code 6: 139.7 × 215.9 mm.
                case 6:
                    largeur = 1397;
                    hauteur = 2159;
                    break;

                case 7:
                    largeur = 1841;
                    hauteur = 2667;
                    break;

                // Code 8: 297 × 420 mm; code 67 repeats it and code 76 stores it with the sides
                // swapped.
                case 8:
                    largeur = 2970;
                    hauteur = 4200;
                    break;

                // Codes 9 and 10 give 2100 × 2970, which is 210 × 297 mm. The same pair recurs for
                // codes 55, 71 to 74, 84 to 87, 91, 92 and 106 to 108, and code 77 holds it with
                // width above height.
                case 9:
                case 10:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                // Code 11: 148 × 210 mm, repeated by code 61 and stored with the sides swapped by
                // code 78.
                case 11:
                    largeur = 1480;
                    hauteur = 2100;
                    break;

                // Code 12 gives 250 × 354 mm, one millimetre taller than codes 33 and 42 at 250 ×
                // 353 mm.
                case 12:
                    largeur = 2500;
                    hauteur = 3540;
                    break;

                // Code 13: 182 × 257 mm, repeated by code 62 and stored with the sides swapped by
                // code 80.
                case 13:
                    largeur = 1820;
                    hauteur = 2570;
                    break;

                // Code 14 and code 41 both give 215.9 × 330.2 mm.
                case 14:
                    largeur = 2159;
                    hauteur = 3302;
                    break;

                // Code 15: 215 × 275 mm.
                case 15:
                    largeur = 2150;
                    hauteur = 2750;
                    break;

                // Code 16: 254 × 355.6 mm.
                case 16:
                    largeur = 2540;
                    hauteur = 3556;
                    break;

                case 17:
                    largeur = 2794;
                    hauteur = 4318;
                    break;

                case 18:
                    largeur = 2159;
                    hauteur = 2794;
                    break;

                // Codes 19 to 23 are narrow, tall sheets, with widths rising from 98.4 to 127 mm
                // and heights from 225.4 to 292.1 mm.
                case 19:
                    largeur = 984;
                    hauteur = 2254;
                    break;

                case 20:
                    largeur = 1047;
                    hauteur = 2413;
                    break;

                case 21:
                    largeur = 1143;
                    hauteur = 2635;
                    break;

                case 22:
                    largeur = 1206;
                    hauteur = 2794;
                    break;

                case 23:
                    largeur = 1270;
                    hauteur = 2921;
                    break;

                // Codes 24 to 26 grow step by step; code 26, at 863.6 × 1117.6 mm, is the largest
                // entry in the table.
                case 24:
                    largeur = 4318;
                    hauteur = 5588;
                    break;

                case 25:
                    largeur = 5588;
                    hauteur = 8636;
                    break;

                case 26:
                    largeur = 8636;
                    hauteur = 11176;
                    break;

                // Code 27: 110 × 220 mm.
                case 27:
                    largeur = 1100;
                    hauteur = 2200;
                    break;

                // Code 28 is 162 × 229 mm, code 30 is 229 × 324 mm and code 29 is 324 × 458 mm,
                // each doubling the previous area. Codes 104 and 105 repeat 30 and 29, and codes
                // 117 and 118 hold them with the sides swapped.
                case 28:
                    largeur = 1620;
                    hauteur = 2290;
                    break;

                case 29:
                    largeur = 3240;
                    hauteur = 4580;
                    break;

                case 30:
                    largeur = 2290;
                    hauteur = 3240;
                    break;

                // Codes 31 and 32 share the 114 mm width, with heights of 162 and 229 mm.
                case 31:
                    largeur = 1140;
                    hauteur = 1620;
                    break;

                case 32:
                    largeur = 1140;
                    hauteur = 2290;
                    break;

                // Code 33 and code 42 both give 250 × 353 mm.
                case 33:
                    largeur = 2500;
                    hauteur = 3530;
                    break;

                // Code 34 is 176 × 250 mm. Code 35 has width above height (1760 × 1250), the same
                // as code 111, while code 98 is the upright form.
                case 34:
                    largeur = 1760;
                    hauteur = 2500;
                    break;

                case 35:
                    largeur = 1760;
                    hauteur = 1250;
                    break;

                // Code 36: 110 × 230 mm.
                case 36:
                    largeur = 1100;
                    hauteur = 2300;
                    break;

                // Codes 37 and 38 are small envelope-sized sheets: 98.4 × 190.5 mm and 92 × 165.1
                // mm.
                case 37:
                    largeur = 984;
                    hauteur = 1905;
                    break;

                case 38:
                    largeur = 920;
                    hauteur = 1651;
                    break;

                // Code 39 is wider than tall: 377.8 × 279.4 mm.
                case 39:
                    largeur = 3778;
                    hauteur = 2794;
                    break;

                // Code 40: 215.9 × 304.8 mm.
                case 40:
                    largeur = 2159;
                    hauteur = 3048;
                    break;

                case 41:
                    largeur = 2159;
                    hauteur = 3302;
                    break;

                case 42:
                    largeur = 2500;
                    hauteur = 3530;
                    break;

                // Code 43: 100 × 148 mm, stored with the sides swapped by code 81.
                case 43:
                    largeur = 1000;
                    hauteur = 1480;
                    break;

                // Codes 44 to 46 share the 279.4 mm height, with widths of 228.6, 254 and 381 mm.
                case 44:
                    largeur = 2286;
                    hauteur = 2794;
                    break;

                case 45:
                    largeur = 2540;
                    hauteur = 2794;
                    break;

                case 46:
                    largeur = 3810;
                    hauteur = 2794;
                    break;

                // Code 47 is the only square entry, 220 × 220 mm.
                case 47:
                    largeur = 2200;
                    hauteur = 2200;
                    break;

                // The table has no entries for 48 and 49, so those codes reach the default branch
                // and the constructors use their explicit sizes. Code 50 and code 56 both give
                // 235.5 × 304.8 mm.
                case 50:
                    largeur = 2355;
                    hauteur = 3048;
                    break;

                case 51:
                    largeur = 2355;
                    hauteur = 3810;
                    break;

                // Code 52: 296.9 × 457.2 mm.
                case 52:
                    largeur = 2969;
                    hauteur = 4572;
                    break;

                // Code 53 shares its 322.3 mm height with code 59, which is narrower at 215.9 mm.
                case 53:
                    largeur = 2354;
                    hauteur = 3223;
                    break;

                // Code 54: 210.1 × 279.4 mm.
                case 54:
                    largeur = 2101;
                    hauteur = 2794;
                    break;

                case 55:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 56:
                    largeur = 2355;
                    hauteur = 3048;
                    break;

                // Codes 57 and 58: 227 × 356 mm and 305 × 487 mm.
                case 57:
                    largeur = 2270;
                    hauteur = 3560;
                    break;

                case 58:
                    largeur = 3050;
                    hauteur = 4870;
                    break;

                case 59:
                    largeur = 2159;
                    hauteur = 3223;
                    break;

                // Code 60: 210 × 330 mm.
                case 60:
                    largeur = 2100;
                    hauteur = 3300;
                    break;

                case 61:
                    largeur = 1480;
                    hauteur = 2100;
                    break;

                case 62:
                    largeur = 1820;
                    hauteur = 2570;
                    break;

                // Code 63 and code 68 both give 322 × 445 mm.
                case 63:
                    largeur = 3220;
                    hauteur = 4450;
                    break;

                // Codes 64 and 65: 174 × 235 mm and 201 × 276 mm.
                case 64:
                    largeur = 1740;
                    hauteur = 2350;
                    break;

                case 65:
                    largeur = 2010;
                    hauteur = 2760;
                    break;

                // Code 66: 420 × 594 mm.
                case 66:
                    largeur = 4200;
                    hauteur = 5940;
                    break;

                case 67:
                    largeur = 2970;
                    hauteur = 4200;
                    break;

                case 68:
                    largeur = 3220;
                    hauteur = 4450;
                    break;

                // Code 69 has width above height (2000 × 1480); code 82 holds the same sheet
                // upright.
                case 69:
                    largeur = 2000;
                    hauteur = 1480;
                    break;

                // Code 70: 105 × 148 mm, stored with the sides swapped by code 83.
                case 70:
                    largeur = 1050;
                    hauteur = 1480;
                    break;

                case 71:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 72:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 73:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 74:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                // Codes 75 to 83 mostly hold earlier sheets with width above height: 75 for code
                // 1, 76 for 8, 77 for 9, 78 for 11, 80 for 13, 81 for 43 and 83 for 70. Code 79 is
                // 364 × 257 mm, and code 82 is upright at 148 × 200 mm.
                case 75:
                    largeur = 2794;
                    hauteur = 2159;
                    break;

                case 76:
                    largeur = 4200;
                    hauteur = 2970;
                    break;

                case 77:
                    largeur = 2970;
                    hauteur = 2100;
                    break;

                case 78:
                    largeur = 2100;
                    hauteur = 1480;
                    break;

                case 79:
                    largeur = 3640;
                    hauteur = 2570;
                    break;

                case 80:
                    largeur = 2570;
                    hauteur = 1820;
                    break;

                case 81:
                    largeur = 1480;
                    hauteur = 1000;
                    break;

                case 82:
                    largeur = 1480;
                    hauteur = 2000;
                    break;

                case 83:
                    largeur = 1480;
                    hauteur = 1050;
                    break;

                case 84:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 85:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 86:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 87:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                // Codes 88 and 89 are one 128 × 182 mm sheet, upright and with the sides swapped.
                case 88:
                    largeur = 1280;
                    hauteur = 1820;
                    break;

                case 89:
                    largeur = 1820;
                    hauteur = 1280;
                    break;

                // Code 90 is wider than tall: 304.8 × 279.4 mm.
                case 90:
                    largeur = 3048;
                    hauteur = 2794;
                    break;

                case 91:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 92:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                // Code 93: 146 × 215 mm.
                case 93:
                    largeur = 1460;
                    hauteur = 2150;
                    break;

                // Codes 94 and 95 share 97 × 151 mm.
                case 94:
                case 95:
                    largeur = 970;
                    hauteur = 1510;
                    break;

                // Codes 96 to 103 are upright sheets, and codes 109 to 116 repeat them in the same
                // order with the sides swapped; for example, 96 is 1020 × 1650 and 109 is 1650 ×
                // 1020.
                case 96:
                    largeur = 1020;
                    hauteur = 1650;
                    break;

                case 97:
                    largeur = 1020;
                    hauteur = 1760;
                    break;

                case 98:
                    largeur = 1250;
                    hauteur = 1760;
                    break;

                case 99:
                    largeur = 1100;
                    hauteur = 2080;
                    break;

                case 100:
                    largeur = 1100;
                    hauteur = 2200;
                    break;

                case 101:
                    largeur = 1200;
                    hauteur = 2300;
                    break;

                case 102:
                    largeur = 1600;
                    hauteur = 2300;
                    break;

                case 103:
                    largeur = 1200;
                    hauteur = 3090;
                    break;

                // Codes 104 and 105 repeat codes 30 and 29.
                case 104:
                    largeur = 2290;
                    hauteur = 3240;
                    break;

                case 105:
                    largeur = 3240;
                    hauteur = 4580;
                    break;

                // Codes 106 to 108 repeat the 2100 × 2970 pair of code 9.
                case 106:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 107:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                case 108:
                    largeur = 2100;
                    hauteur = 2970;
                    break;

                // From here to 116, each entry is the sheet of the code 13 lower with width and
                // height exchanged.
                case 109:
                    largeur = 1650;
                    hauteur = 1020;
                    break;

                case 110:
                    largeur = 1760;
                    hauteur = 1020;
                    break;

                case 111:
                    largeur = 1760;
                    hauteur = 1250;
                    break;

                case 112:
                    largeur = 2080;
                    hauteur = 1100;
                    break;

                case 113:
                    largeur = 2200;
                    hauteur = 1100;
                    break;

                case 114:
                    largeur = 2300;
                    hauteur = 1200;
                    break;

                case 115:
                    largeur = 2300;
                    hauteur = 1600;
                    break;

                case 116:
                    largeur = 3090;
                    hauteur = 1200;
                    break;

                // Codes 117 and 118 hold codes 104 and 105 with the sides swapped; 118 is the
                // highest code in the table.
                case 117:
                    largeur = 3240;
                    hauteur = 2290;
                    break;

                case 118:
                    largeur = 4580;
                    hauteur = 3240;
                    break;

                // Any other code sets both sizes to 0 rather than keeping earlier values, so each
                // call replaces the previous dimensions, and the constructors rely on that 0 to
                // decide whether caller-supplied sizes apply.
                default:
                    largeur = 0;
                    hauteur = 0;
                    break;
            }
        }

        /// <summary>
        /// Orientation d'impression : portrait / paysage.
        /// </summary>
        public OrientationImpression Orientation => orientation;

        /// <summary>
        /// Taille du papier.
        /// </summary>
        public short TaillePapier => taillePapier;

        /// <summary>
        /// Largeur de la feuille d'impression en 1/10ème de millimètre (longueur de la feuille en portrait).
        /// </summary>
        public int Largeur => largeur;

        /// <summary>
        /// Hauteur de la feuille d'impression en 1/10ème de millimètre (longueur de la feuille en portrait).
        /// </summary>
        public int Hauteur => hauteur;

        /// <summary>
        /// Echelle d'impression en pourcentage.
        /// </summary>
        public int Echelle => echelle;

        /// <summary>
        /// Résolution horizontale (en points par pouce) de l'imprimante. 
        /// </summary>
        public int ResolutionX => resolutionX;

        /// <summary>
        /// Résolution verticale (en points par pouce) de l'imprimante. 
        /// </summary>
        public int ResolutionY => resolutionY;

        /// <summary>
        /// Nombre de copies.
        /// </summary>
        public short Copies => copies;
    }
}
