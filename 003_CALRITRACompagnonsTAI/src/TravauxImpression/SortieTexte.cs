
namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    /// <summary>
    /// Représente un texte imprimé par le travail d'impression. Cette classe est utilisée pour l'extraction des code à barres PDF.
    /// </summary>
    public class SortieTexte
    {
        /// <summary>
        /// Position X du texte dans le PDF (la position est celle du coin en haut à gauche du rectangle englobant du texte).
        /// </summary>
        private int x;
        /// <summary>
        /// Position Y du texte dans le PDF (la position est celle du coin en haut à gauche du rectangle englobant du texte).
        /// </summary>
        private int y;
        /// <summary>
        /// Texte imprimé.
        /// </summary>
        private string texte;

        /// <summary>
        /// Constructeur pour l'initialisation de cet objet.
        /// </summary>
        /// <param name="x">Position X du texte dans le PDF (la position est celle du coin en haut à gauche du rectangle englobant du texte).</param>
        /// <param name="y">Position Y du texte dans le PDF (la position est celle du coin en haut à gauche du rectangle englobant du texte).</param>
        /// <param name="texte">Texte imprimé.</param>
        public SortieTexte(int x, int y, string texte)
        {
            // Coordinates are stored as given; Page may later rewrite Y when merging lines.
            this.x = x;
            this.y = y;
            this.texte = texte;
        }

        /// <summary>
        /// Position X du texte dans le PDF (la position est celle du coin en haut à gauche du rectangle englobant du texte).
        /// </summary>
        public int X
        {
            get => x;
            // The setter lets Page.sortPrintedTexts snap Y onto a shared line; changing X or Y
            // after a page has sorted does not re-sort it.
            set => x = value;
        }

        /// <summary>
        /// Position Y du texte dans le PDF (la position est celle du coin en haut à gauche du rectangle englobant du texte).
        /// </summary>
        public int Y
        {
            get => y;
            set => y = value;
        }

        /// <summary>
        /// Texte imprimé.
        /// </summary>
        public string Texte => texte;
    }

    /// <summary>
    /// Represents text printed by the travail d'impression.
    /// It is used for the PDF barcode extractor.
    /// </summary>
    public class PrintedText : SortieTexte
    {
        /// <summary>
        /// PrintedText constructor: initializes the internal fields.
        /// </summary>
        /// <param name="x">PrintedText x-coordinate in the PDF (the point is the top left corner of the PrintedText bounding rectangle).</param>
        /// <param name="y">PrintedText y-coordinate in the PDF (the point is the top left corner of the PrintedText bounding rectangle).</param>
        /// <param name="texte">Printed text.</param>
        /// <param name="width">PrintedText width in the PDF (pixels).</param>
        /// <param name="height">PrintedText height in the PDF (pixels).</param>
        public PrintedText(int x, int y, string texte, int width, int height) : base(x, y, texte)
        {
            // Negative sizes are clamped to 0 so BoundingRectangle never has a negative extent;
            // the public setters bypass this clamp.
            this.Width = width < 0 ? 0 : width;
            this.Height = height < 0 ? 0 : height;
        }

        /// <summary>
        /// PrintedText constructor for a text whose bounding rectangle is unknown (its size is 0).
        /// </summary>
        public PrintedText(int x, int y, string texte) : this(x, y, texte, 0, 0)
        {
        }

        /// <summary>
        /// PrintedText width in the PDF (pixels).
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// PrintedText height in the PDF (pixels).
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// PrintedText printed text.
        /// </summary>
        public string Text
        {
            get
            {
                // English-named alias over Texte; both read the same field.
                return this.Texte;
            }
        }

        /// <summary>
        /// PrintedText bounding rectangle.
        /// </summary>
        public System.Drawing.Rectangle BoundingRectangle
        {
            get
            {
                // Built from the current X and Y, so it moves if Y was snapped during line
                // merging.
                return new System.Drawing.Rectangle(this.X, this.Y, this.Width, this.Height);
            }
        }
    }
}
