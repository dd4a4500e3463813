/*
 * Reads a barcode from a fixed region of a printed page and turns its text into a typed variable
 * value. Calculer(Page) loads the page's bytes as a metafile. The second overload maps the stored
 * region from physical units to metafile pixels, renders that region to a bitmap and decodes it
 * with ZXing, optionally keeping only the regex capture groups. The result waits in calculateValue
 * until ValiderCalcul copies it into value, and Valeur then parses it by the variable type. The
 * region, pattern and format mask are saved to and loaded from a DataRow and are copied by Clone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using ZXing;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class VariableBarcode : Variable
    {
        /// <summary>
        /// Confirmed text; in this class it is only set to empty or to a non-null calculated value.
        /// </summary>
        private string value = "";
        /// <summary>
        /// Result of the last Calculer; null means nothing was read (empty region or no barcode
        /// found), and ValiderCalcul then keeps the previous value.
        /// </summary>
        private string calculateValue;

        /// <summary>
        /// Region to read, measured in the metafile's physical-dimension units from the page edge
        /// (see Calculer); Rectangle.Empty turns reading off.
        /// </summary>
        private Rectangle boundingRectangle = Rectangle.Empty;
        private string regularExpression = "";
        /// <summary>
        /// Bit mask of ZXing BarcodeFormat values to look for; a mask that matches no enum member
        /// leaves the reader's format list unset.
        /// </summary>
        private int barcodeFormat;

        private const string colonneX = "x";
        private const string colonneY = "y";
        private const string colonneWidth = "width";
        private const string colonneHeight = "height";
        private const string colonneRegularExpression = "regularExpression";
        private const string colonneBarcodeFormat = "barcodeFormat";

        public VariableBarcode()
        {
            nature = NatureVariable.Barcode;
        }

        public Rectangle BoundingRectangle
        {
            get { return boundingRectangle; }
            set { boundingRectangle = value; }
        }

        public string RegularExpression
        {
            get { return regularExpression; }
            set { regularExpression = value; }
        }

        public int BarcodeFormat
        {
            get { return barcodeFormat; }
            set { barcodeFormat = value; }
        }

        /// <summary>
        /// Parses the confirmed text by the variable type; a parse failure gives 0 for numbers and
        /// the fixed fallback date for dates instead of throwing.
        /// </summary>
        public override object Valeur
        {
            get
            {
                switch (type)
                {
                    case TypeVariable.Texte:
                        return value;
                    case TypeVariable.Numerique:
                        try
                        {
                            return decimal.Parse(value, cultureInputFormat);
                        }
                        catch
                        {
                            return new decimal(0);
                        }
                    case TypeVariable.DateHeure:
                        try
                        {
                            // With no input format the culture's general date parser is used;
                            // otherwise the text must match inputFormat exactly.
                            if (inputFormat.Trim() == "")
                            {
                                return DateTime.Parse(value, cultureInputFormat);
                            }

                            return DateTime.ParseExact(value, inputFormat, cultureInputFormat);
                        }
                        catch
                        {
                            return new DateTime(1900, 1, 1, 0, 0, 0, 0);
                        }
                    default:
                        return value;
                }
            }
        }

        /// <summary>
        /// Same conversion as Valeur but applied to the pending result; a null result stays null
        /// for numbers and dates, so callers can tell "nothing read" from a parsed zero.
        /// </summary>
        public override object ValeurCalculee
        {
            get
            {
                switch (type)
                {
                    case TypeVariable.Texte:
                        return calculateValue;
                    case TypeVariable.Numerique:
                        if (calculateValue == null)
                        {
                            return null;
                        }

                        try
                        {
                            return decimal.Parse(calculateValue, cultureInputFormat);
                        }
                        catch
                        {
                            return new decimal(0);
                        }
                    case TypeVariable.DateHeure:
                        if (calculateValue == null)
                        {
                            return null;
                        }

                        try
                        {
                            if (inputFormat.Trim() == "")
                            {
                                return DateTime.Parse(calculateValue, cultureInputFormat);
                            }

                            return DateTime.ParseExact(calculateValue, inputFormat, cultureInputFormat);
                        }
                        catch
                        {
                            return new DateTime(1900, 1, 1, 0, 0, 0, 0);
                        }
                    default:
                        return calculateValue;
                }
            }
        }

        /// <summary>
        /// Commits the pending result; when nothing was read, the last confirmed value is kept.
        /// </summary>
        public override void ValiderCalcul()
        {
            if (calculateValue != null)
            {
                value = calculateValue;
            }
        }

        public override void Reinitialiser()
        {
            value = "";
        }

        /// <summary>
        /// Evaluated again for each page rather than once per batch.
        /// </summary>
        public override TimeOfAssessmentVariable TimeOfAssessment
        {
            get { return TimeOfAssessmentVariable.Page; }
        }

        /// <summary>
        /// page.Donnees is loaded as a metafile only when a region is set; otherwise calculateValue
        /// stays null.
        /// </summary>
        public override void Calculer(Page page)
        {
            calculateValue = null;

            if (boundingRectangle != Rectangle.Empty)
            {
                using (MemoryStream stream = new MemoryStream(page.Donnees))
                {
                    using (Metafile emf = new Metafile(stream))
                    {
                        Calculer(page, emf);
                    }
                }
            }
        }

        /// <summary>
        /// Callers that already hold the page's metafile can call this overload directly; it clears
        /// the pending result first, so a failed decode leaves null.
        /// </summary>
        public void Calculer(Page page, Metafile emf)
        {
            calculateValue = null;

            // Page size times 10 minus the metafile's physical size, halved, gives the offset of
            // the centred metafile from the page edge; landscape swaps width and height. Example:
            // width 2100 gives 21000, physical width 20000, so x = 500.
            int x = ((page.TravailImpression.Parametres.Orientation == OrientationImpression.Portrait
                         ? page.TravailImpression.Parametres.Largeur
                         : page.TravailImpression.Parametres.Hauteur) * 10 - Convert.ToInt32(emf.PhysicalDimension.Width)) / 2;
            int y = ((page.TravailImpression.Parametres.Orientation == OrientationImpression.Portrait
                         ? page.TravailImpression.Parametres.Hauteur
                         : page.TravailImpression.Parametres.Largeur) * 10 - Convert.ToInt32(emf.PhysicalDimension.Height)) / 2;

            // Converts the region from physical units to metafile pixels after removing the
            // offset. Example: region X 1500, offset 500, emf.Width 4000, physical width 20000:
            // (1500 - 500) * 4000 / 20000 = 200. Width and height scale the same way but without
            // the offset.
            Rectangle rectangle = Rectangle.Empty;
            rectangle.X = Convert.ToInt32((boundingRectangle.X - x) * emf.Width / emf.PhysicalDimension.Width);
            rectangle.Y = Convert.ToInt32((boundingRectangle.Y - y) * emf.Height / emf.PhysicalDimension.Height);
            rectangle.Width = Convert.ToInt32(boundingRectangle.Width * emf.Width / emf.PhysicalDimension.Width);
            rectangle.Height = Convert.ToInt32(boundingRectangle.Height * emf.Height / emf.PhysicalDimension.Height);
            
            // The bitmap has the region's pixel size, so DrawImage copies the source region at
            // one-to-one scale.
            using (Bitmap bmp = new Bitmap(rectangle.Width, rectangle.Height))
            {
                using (Graphics grp = Graphics.FromImage(bmp))
                {
                    grp.DrawImage(emf, new Rectangle(0, 0, bmp.Width, bmp.Height), rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, GraphicsUnit.Pixel);

                    // Keeps each enum member whose bits are all set in the mask; members that
                    // combine several bits are kept only when all of their bits are present.
                    List<BarcodeFormat> possibleFormats = new List<BarcodeFormat>();
                    foreach (BarcodeFormat bc in Enum.GetValues(typeof(BarcodeFormat)))
                    {
                        if ((barcodeFormat & (int)bc) == (int)bc)
                        {
                            possibleFormats.Add(bc);
                        }
                    }

                    // AutoRotate, TryInverted and TryHarder make the reader also try rotated,
                    // colour-inverted and slower, more thorough passes; an empty format list is
                    // passed as null.
                    BarcodeReader reader = new BarcodeReader
                    {
                        AutoRotate = true,
                        TryInverted = true,
                        Options =
                        {
                            TryHarder = true,
                            PossibleFormats = possibleFormats.Count > 0 ? possibleFormats : null,
                        }
                    };

                    Result decodeResult = reader.Decode(bmp);
                    if (decodeResult != null)
                    {
                        // With a pattern, the result is capture groups 1 and up of the first
                        // non-empty match, joined in order, leaving out group 0. Example: pattern
                        // (\d+)-(\d+) on "AB12-34" gives "1234". No match, or a pattern without
                        // groups, gives an empty string.
                        if (regularExpression + "" != string.Empty)
                        {
                            try
                            {
                                // Set to empty before matching, so a barcode that was found but
                                // not matched yields empty text, not null, and ValiderCalcul then
                                // overwrites the old value.
                                this.calculateValue = string.Empty;

                                Regex r = new Regex(regularExpression);
                                foreach (Match m in r.Matches(decodeResult.Text))
                                {
                                    if (m.Value != string.Empty)
                                    {
                                        for (int ig = 1; ig < m.Groups.Count; ig++)
                                        {
                                            this.calculateValue += m.Groups[ig].Value;
                                        }
                                        break;
                                    }
                                }
                            }
                            catch (ArgumentException)
                            {
                                // An invalid pattern makes the Regex constructor throw
                                // ArgumentException; the found barcode then gives empty text.
                                this.calculateValue = string.Empty;
                            }
                        }
                        else
                        {
                            // Without a pattern, the full decoded text is kept.
                            calculateValue = decodeResult.Text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the region, pattern and format mask next to the base columns; the row must
        /// already have these columns.
        /// </summary>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);

            destination[colonneX] = boundingRectangle.X;
            destination[colonneY] = boundingRectangle.Y;
            destination[colonneWidth] = boundingRectangle.Width;
            destination[colonneHeight] = boundingRectangle.Height;
            destination[colonneRegularExpression] = regularExpression;
            destination[colonneBarcodeFormat] = barcodeFormat;
        }

        /// <summary>
        /// Reads back what SauverDefinition writes. The position and size cells must hold int
        /// values, a null pattern becomes empty, and a null format mask becomes 0.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            boundingRectangle.X = (int)source["x"];
            boundingRectangle.Y = (int)source["y"];
            boundingRectangle.Width = (int)source[colonneWidth];
            boundingRectangle.Height = (int)source[colonneHeight];
            regularExpression = source[colonneRegularExpression] + "";
            if (source[colonneBarcodeFormat] == DBNull.Value)
            {
                barcodeFormat = 0;
            }
            else
            {
                barcodeFormat = (int)source[colonneBarcodeFormat];
            }
        }

        /// <summary>
        /// Copies the region, pattern and format mask onto the base clone.
        /// </summary>
        public override object Clone()
        {
            VariableBarcode clone = (VariableBarcode)base.Clone();

            clone.boundingRectangle = new Rectangle(boundingRectangle.X, boundingRectangle.Y, boundingRectangle.Width, boundingRectangle.Height);
            clone.regularExpression = regularExpression;
            clone.barcodeFormat = barcodeFormat;

            return clone;
        }
    }
}
