using System;
using System.Data;
using System.Drawing;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    #region Classes d'objets et de collections
    /// <summary>
    /// Définition d'un tampon (image ou champ de texte), pour l'intercalation d'un filigrane sur un document imprimé (ou exporté sous forme d'éditions PDF ou RTF).
    /// </summary>
    public class Tampon : ICloneable
    {
        /// <summary>
        /// These four flags combine with OR in TesterNumeroPage. With both parity flags true by
        /// default, a new stamp appears on every page, so PremierePage and DernierePage only matter
        /// once a parity flag is cleared.
        /// </summary>
        private bool premierePage;
        private bool dernierePage;
        private bool pagesPaires = true;
        private bool pagesImpaires = true;
        /// <summary>
        /// Comma-separated page numbers, checked only when none of the flags above matches. An
        /// empty string means no extra pages.
        /// </summary>
        private string pages = "";

        private bool premierPlan;
        private string image = "";
        
        private int imageX;
        private int imageY;
        private int imageLargeur;
        private int imageHauteur;

        private string texte = "";
        /// <summary>
        /// These text defaults match the standard WinForms control font, so a stamp loaded without
        /// changes renders like ordinary UI text.
        /// </summary>
        private string textePolice = "Microsoft Sans Serif";
        private float texteTaillePolice = 8.25F;
        /// <summary>
        /// Colours are held as ARGB integers so they can go straight into an int column, and
        /// Color.FromArgb can rebuild them. The default background is fully transparent.
        /// </summary>
        private int texteCouleur = Color.Black.ToArgb();
        private int texteCouleurFond = Color.Transparent.ToArgb();

        private int texteX;
        private int texteY;
        private TamponStyleTexte texteStyle;
        private TamponStylePolice texteStylePolice;
        private short texteOrientation;

        /// <summary>
        /// Scratch slot for the caller building the output. It is never saved by SauverDefinition
        /// or read by ChargerDefinition, so it does not survive a save/load round trip.
        /// </summary>
        private object objetAssocie;

        /// <summary>
        /// Column names shared by SauverDefinition and ChargerDefinition. A rename here must match
        /// the table schema, or both methods throw on the missing column.
        /// </summary>
        private const string colonnePremierePage = "premierePage";
        private const string colonneDernierePage = "dernierePage";
        private const string colonnePagesImpaires = "pagesImpaires";
        private const string colonnePagesPaires = "pagesPaires";
        private const string colonnePages = "pages";

        private const string colonnePremierPlan = "premierPlan";
        private const string colonneImage = "image";
        private const string colonneImageX = "imageX";
        private const string colonneImageY = "imageY";
        private const string colonneImageHauteur = "imageHauteur";
        private const string colonneImageLargeur = "imageLargeur";

        private const string colonneTexte = "texte";
        private const string colonneTexteX = "texteX";
        private const string colonneTexteY = "texteY";
        private const string colonneTexteStyle = "texteStyle";
        private const string colonneTextePolice = "textePolice";
        private const string colonneTexteTaillePolice = "texteTaillePolice";
        private const string colonneTexteStylePolice = "texteStylePolice";
        private const string colonneTexterOrientation = "texteOrientation";
        private const string colonneTexteCouleur = "texteCouleur";
        private const string colonneTexteCouleurFond = "texteCouleurFond";

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        public Tampon()
        {
        }

        /// <summary>
        /// Propriété - Tampon sur première page.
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
        /// Propriété - Tampon sur dernière page.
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
        /// Propriété - Tampon sur pages impaires.
        /// </summary>
        public bool PagesImpaires
        {
            get
            {
                return pagesImpaires;
            }
            set
            {
                pagesImpaires = value;
            }
        }

        /// <summary>
        /// Propriété - Tampon sur pages paires.
        /// </summary>
        public bool PagesPaires
        {
            get
            {
                return pagesPaires;
            }
            set
            {
                pagesPaires = value;
            }
        }

        /// <summary>
        /// Propriété - Tampon sur pages : numéros de pages sur lesquels la tampon doit être placé (séparés par virgule).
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
        /// Propriété - Premier plan : le tampon s'affiche au premier plan ou en filigrane.
        /// </summary>
        public bool PremierPlan
        {
            get
            {
                return premierPlan;
            }
            set
            {
                premierPlan = value;
            }
        }

        /// <summary>
        /// Propriété - Nom de l'image à afficher comme tampon (en cas d'image chargée depuis une variable, c'est l'expression associée à la variable qui doit être indiquée).
        /// </summary>
        public string Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }

        /// <summary>
        /// Propriété - Position X de l'image (en mm).
        /// </summary>
        public int ImageX
        {
            get
            {
                return imageX;
            }
            set
            {
                imageX = value;
            }
        }

        /// <summary>
        /// Propriété - Position Y de l'image (en mm).
        /// </summary>
        public int ImageY
        {
            get
            {
                return imageY;
            }
            set
            {
                imageY = value;
            }
        }

        /// <summary>
        /// Propriété - Largeur de l'image (en mm).
        /// </summary>
        public int ImageLargeur
        {
            get
            {
                return imageLargeur;
            }
            set
            {
                imageLargeur = value;
            }
        }

        /// <summary>
        /// Propriété - Hauteur de l'image (en mm).
        /// </summary>
        public int ImageHauteur
        {
            get
            {
                return imageHauteur;
            }
            set
            {
                imageHauteur = value;
            }
        }

        /// <summary>
        /// Propriété - Texte du tampon.
        /// </summary>
        public string Texte
        {
            get
            {
                return texte;
            }
            set
            {
                texte = value;
            }
        }

        /// <summary>
        /// Propriété - Position X du texte du tampon.
        /// </summary>
        public int TexteX
        {
            get
            {
                return texteX;
            }
            set
            {
                texteX = value;
            }
        }

        /// <summary>
        /// Propriété - Position Y du texte du tampon.
        /// </summary>
        public int TexteY
        {
            get
            {
                return texteY;
            }
            set
            {
                texteY = value;
            }
        }

        /// <summary>
        /// Propriété - Style du texte du tampon (Vertical, Diagonal, Horizontal).
        /// </summary>
        public TamponStyleTexte TexteStyle
        {
            get
            {
                return texteStyle;
            }
            set
            {
                texteStyle = value;
            }
        }

        /// <summary>
        /// Propriété - Police du texte du tampon.
        /// </summary>
        public string TextePolice
        {
            get
            {
                return textePolice;
            }
            set
            {
                textePolice = value;
            }
        }

        /// <summary>
        /// Propriété - Taille de la police du texte du tampon.
        /// </summary>
        public float TexteTaillePolice
        {
            get
            {
                return texteTaillePolice;
            }
            set
            {
                texteTaillePolice = value;
            }
        }

        /// <summary>
        /// Propriété - Style de la police du texte du tampon (Gras, Italique, Normal, Souligné, Barré).
        /// </summary>
        public TamponStylePolice TexteStylePolice
        {
            get
            {
                return texteStylePolice;
            }
            set
            {
                texteStylePolice = value;
            }
        }

        /// <summary>
        /// Propriété - Orientation du texte du tampon en degrés (0 à 359°).
        /// </summary>
        public short TexteOrientation
        {
            get
            {
                return texteOrientation;
            }
            set
            {
                texteOrientation = value;
            }
        }

        /// <summary>
        /// Propriété - Couleur du texte du tampon.
        /// </summary>
        public int TexteCouleur
        {
            get
            {
                return texteCouleur;
            }
            set
            {
                texteCouleur = value;
            }
        }

        /// <summary>
        /// Propriété - Couleur du fond derrière le texte du tampon (transparente si non précisée).
        /// </summary>
        public int TexteCouleurFond
        {
            get
            {
                return texteCouleurFond;
            }
            set
            {
                texteCouleurFond = value;
            }
        }

        /// <summary>
        /// Propriété - Objet associé (éventuel) au tampon (permet à l'appel de la fabrication d'éditions de stocker de manière temporaire des informations supplémentaires).
        /// </summary>
        public object ObjetAssocie
        {
            get
            {
                return objetAssocie;
            }
            set
            {
                objetAssocie = value;
            }
        }

        /// <summary>
        /// Teste le numéro de page transmis (début à 1).
        /// </summary>
        /// <param name="numeroPage">Numéro de la page à tester.</param>
        /// <param name="numeroDernierePage">Numéro de la dernière page de la fabrication d'éditions en cours.</param>
        /// <returns>VRAI si le tampon doit être affiché sur la page transmise.</returns>
        public bool TesterNumeroPage(int numeroPage, int numeroDernierePage)
        {
            // Any one matching rule is enough. For example, page 4 of 10 with PagesPaires true
            // returns true even if Pages is empty. Page 1 is always odd, so PremierePage only adds
            // something when PagesImpaires is false.
            if ((numeroPage == 1 && premierePage) || (numeroPage == numeroDernierePage && dernierePage) || (numeroPage % 2 == 1 && pagesImpaires) || (numeroPage % 2 == 0 && pagesPaires))
            {
                return true;
            }
            // The explicit list is scanned in order, and a match returns at once. For "2,5,7" and
            // page 5, the scan returns true at the second entry. int.Parse tolerates spaces around
            // a number, so "2, 5" also works.
            try
            {
                if (pages != "")
                {
                    foreach (string valeur in pages.Split(','))
                    {
                        // An entry int.Parse cannot read (for example the empty entry in "2,,5",
                        // or a non-numeric one) throws, and the catch below ends the whole scan.
                        // Entries after it are not checked and the method returns false.
                        if (int.Parse(valeur) == numeroPage)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Sauver la définition de la tampon dans la ligne de table transmise.
        /// </summary>
        /// <param name="destination">Ligne du dataset des définitions dans laquelle enregistrer la nouvelle tampon.</param>
        public void SauverDefinition(DataRow destination)
        {
            // Column types written here (bool, string, int, float, short) are the ones
            // ChargerDefinition casts back to. The two must change together.
            destination[colonnePremierePage] = premierePage;
            destination[colonneDernierePage] = dernierePage;
            destination[colonnePagesImpaires] = pagesImpaires;
            destination[colonnePagesPaires] = pagesPaires;
            destination[colonnePages] = pages;

            destination[colonnePremierPlan] = premierPlan;
            destination[colonneImage] = image;
            destination[colonneImageX] = imageX;
            destination[colonneImageY] = imageY;
            destination[colonneImageLargeur] = imageLargeur;
            destination[colonneImageHauteur] = imageHauteur;

            destination[colonneTexte] = texte;
            destination[colonneTexteX] = texteX;
            destination[colonneTexteY] = texteY;
            // ToString("d") gives the enum's underlying number as text, so the column stores the
            // numeric style value as a short rather than its name.
            destination[colonneTexteStyle] = short.Parse(texteStyle.ToString("d"));
            destination[colonneTextePolice] = textePolice;
            destination[colonneTexteTaillePolice] = texteTaillePolice;
            destination[colonneTexteStylePolice] = short.Parse(texteStylePolice.ToString("d"));
            destination[colonneTexterOrientation] = texteOrientation;
            destination[colonneTexteCouleur] = texteCouleur;
            destination[colonneTexteCouleurFond] = texteCouleurFond;
        }

        /// <summary>
        /// Charger la tampon à partir de la ligne de table transmise.
        /// </summary>
        /// <param name="source">Ligne de la table des definitions à partir de laquelle charger la tampon.</param>
        public void ChargerDefinition(DataRow source)
        {
            // Direct casts: a DBNull, or a column whose stored type differs from what
            // SauverDefinition wrote, throws InvalidCastException. Fields assigned before the
            // failing one keep their new values.
            this.premierePage = (bool) source[colonnePremierePage];
            this.dernierePage = (bool) source[colonneDernierePage];
            this.pagesImpaires = (bool) source[colonnePagesImpaires];
            this.pagesPaires = (bool) source[colonnePagesPaires];
            this.pages = (string) source[colonnePages];

            this.premierPlan = (bool) source[colonnePremierPlan];
            this.image = (string) source[colonneImage];
            this.imageX = (int) source[colonneImageX];
            this.imageY = (int) source[colonneImageY];
            this.imageLargeur = (int) source[colonneImageLargeur];
            this.imageHauteur = (int) source[colonneImageHauteur];

            this.texte = (string) source[colonneTexte];
            this.texteX = (int) source[colonneTexteX];
            this.texteY = (int) source[colonneTexteY];
            // Enum.ToObject accepts the stored short and yields the matching enum member. A number
            // with no named member is still accepted as is.
            this.texteStyle = (TamponStyleTexte) Enum.ToObject(typeof(TamponStyleTexte), source[colonneTexteStyle]);
            this.textePolice = (string) source[colonneTextePolice];
            // The column must hold a float (System.Single). A double or decimal column would make
            // this unboxing cast throw.
            this.texteTaillePolice = (float) source[colonneTexteTaillePolice];
            this.texteStylePolice = (TamponStylePolice) Enum.ToObject(typeof(TamponStylePolice), source[colonneTexteStylePolice]);
            // Unboxing needs a short exactly, matching the short written by SauverDefinition.
            this.texteOrientation = (short) source[colonneTexterOrientation];
            this.texteCouleur = (int) source[colonneTexteCouleur];
            this.texteCouleurFond = (int) source[colonneTexteCouleurFond];
        }

        /// <summary>
        /// Clone l'objet instancié.
        /// </summary>
        /// <returns>Nouvelle instance contenant les valeurs de l'instance en cours.</returns>
        public object Clone()
        {
            // All fields are value types or immutable strings, so copying them gives an
            // independent stamp.
            Tampon destination = new Tampon();

            destination.PremierePage = this.premierePage;
            destination.DernierePage = this.dernierePage;
            destination.PagesImpaires = this.pagesImpaires;
            destination.PagesPaires = this.pagesPaires;
            destination.Pages = this.pages;

            destination.PremierPlan = this.premierPlan;
            destination.Image = this.image;
            destination.ImageX = this.imageX;
            destination.ImageY = this.imageY;
            destination.ImageLargeur = this.imageLargeur;
            destination.ImageHauteur = this.imageHauteur;

            destination.Texte = this.texte;
            destination.TexteX = this.texteX;
            destination.TexteY = this.texteY;
            destination.TexteStyle = this.texteStyle;
            destination.TextePolice = this.textePolice;
            destination.TexteTaillePolice = this.texteTaillePolice;
            destination.TexteStylePolice = this.texteStylePolice;
            destination.TexteOrientation = this.texteOrientation;
            destination.TexteCouleur = this.texteCouleur;
            destination.TexteCouleurFond = this.texteCouleurFond;

            // The associated object is shared by reference with the original, not duplicated. It
            // is set through the field because only this class can do so without its property.
            destination.objetAssocie = this.objetAssocie;

            return destination;
        }
    }
    #endregion
}
