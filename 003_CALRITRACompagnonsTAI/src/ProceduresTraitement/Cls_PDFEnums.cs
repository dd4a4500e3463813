using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Définit les niveaux de cryptage possibles d'un PDF
    /// </summary>
    public enum PDFCryptage
    {
        /// <summary>
        /// Aucun cryptage
        /// </summary>
        Aucun = -1,

        /// <summary>
        /// cryptage standard 40 bits
        /// </summary>
        Cryptage40Bits = 0,

        /// <summary>
        /// cryptage 128 bits
        /// </summary>
        Cryptage128Bits = 1
    }

    /// <summary>
    /// Définit le type de compression d'image du PDF
    /// </summary>
    public enum PDFTypeCompressionImages
    {
        /// <summary>
        /// Compression par défaut ZIP
        /// </summary>
        ZIP = 0,

        /// <summary>
        /// Compression JPEG
        /// </summary>
        JPEG = 1
    }

    /// <summary>
    /// Définit la profondeur de couleurs du PDF
    /// </summary>
    public enum PDFProfondeurCouleurs
    {
        /// <summary>
        /// Profodeur de 8 bits
        /// </summary>
        Profondeur8bits = 8,

        /// <summary>
        /// Profondeur de 24 bits
        /// </summary>
        Profondeur24bits = 24
    }

    /// <summary>
    /// Modes d'enregistrement d'un PDF
    /// </summary>
    public enum PDFModeEnregistrement
    {
        /// <summary>
        /// Remplace le fichier de destination
        /// </summary>
        Remplacer = 0,

        /// <summary>
        /// Ajouter en fin de fichier
        /// </summary>
        Ajouter = 1,

        /// <summary>
        /// Insérer au début du document
        /// </summary>
        Inserer = 2
    }

    /// <summary>
    /// Définit comment sont affichées les pages dans un viewer PDF
    /// </summary>
    public enum PDFDispositionPages
    {
        /// <summary>
        /// Une page affichée
        /// </summary>
        Une = 0,

        /// <summary>
        /// Les pages sont affichées les unes sous les autres dans un affichage unique continu
        /// </summary>
        Continue = 1,

        /// <summary>
        /// Les pages sont affichées en deux colones avec les pages impaires à gauche
        /// </summary>
        ImpairePaire = 2,

        /// <summary>
        /// Les pages sont affichés en deux colones avec les pages paires à gauche
        /// </summary>
        PaireImpaire = 3
    }

    /// <summary>
    /// Mode de consultation d'un PDF
    /// </summary>
    public enum PDFModeConsultation
    {
        /// <summary>
        /// Affiche les pages et les signets dans un viewer compatible
        /// </summary>
        Defaut = 0,

        /// <summary>
        /// Affiche les signets dans un viewer compatible
        /// </summary>
        Signets = 1,

        /// <summary>
        /// Affche les miniatures des pages dans un viewer compatible
        /// </summary>
        Minuatures = 2,

        /// <summary>
        /// Affiche le document en mode plein écran (Pas les autres fonctinnalités)
        /// </summary>
        PleinEcran = 3
    }

    /// <summary>
    /// Zoom du contenu d'un PDF
    /// </summary>
    public enum PDFZoom
    {
        /// <summary>
        /// Affichage de la totalité de la page
        /// </summary>
        PageEntiere = 8,

        /// <summary>
        /// Affichage recadré à la largeur de la page
        /// </summary>
        PleineLargeur = 16
    }

    /// <summary>
    /// Version du PDF à produire
    /// </summary>
    public enum PDFVersion
    {
        /// <summary>
        /// Each value is the minor part of the PDF version, so 1.3 maps to 3 and 1.7 maps to 7.
        /// </summary>
        Version_1_3 = 3, // V_24_08_30_01
        Version_1_4 = 4,
        Version_1_5 = 5,
        Version_1_6 = 6,
        Version_1_7 = 7
    }

    /// <summary>
    /// Niveau de compression du PDF
    /// </summary>
    public enum PDFNiveauCompression
    {
        /// <summary>
        /// The values are explicit; 0 (Non) is the default of the type, so an unset level means no
        /// compression.
        /// </summary>
        Non = 0,
        Normal = 1,
        Rapide = 2,
        Maximum = 3
    }

    /// <summary>
    /// Mise à l'échelle des pages lors de l'impression d'un PDF
    /// </summary>
    public enum PrintPDFPageScaling
    {
        /// <summary>
        /// The values are explicit; 0 (None) is the default of the type, so pages print unscaled
        /// unless another value is set.
        /// </summary>
        None = 0,
        FitToPrinterMargins = 1,
        ReduceToPrintMargins = 2
    }

    /*
     PDFDocumentRestrictionRules: Used to set restriction rules for a PDF document. 
The PDF software is recommended to to enforce these rules. 
     *
     * None 	Allow printing, extracting content, adding or changing annotations, filling in interactive form fields, extracting text and graphics, and to use assistive technology.
DisallowPrinting 	Disallow printing.
DisallowEdit 	Disallow modification of document (excepting adding/modifying annotations and filling (but not authoring) interactive form fields - for this use DisallowAdd, below).
DisallowCopy 	Disallow copy/extract to clipboard operation.
DisallowAdd 	Disallow adding or modifying annotations, and modifying form fields.
DisallowFieldFilling 	Disallow adding or modifying form fields (but optionally modifying their contents).
DisallowExtraction 	Disallow extracting text and graphics (copy to clipboard).
DisallowAssembly 	Disallow assembly of document: inserting, deleting, rotating pages and creating bookmarks and thumbnails.
DisallowHDPrinting 	Disallow high degree printing (e.g. in high resolution and color)
DisallowMetadataEncryption 	Disallow extracting text and graphics for assistive techology, e.g. screen readers
     */
}

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.Interops.PDF
{
    /// <summary>
    /// Préférences d'affichage d'un viewer PDF
    /// </summary>
    public enum ViewerPreferenceItem
    {
        /// <summary>
        /// The values are powers of two so that preferences combine with a bitwise OR, e.g. ToolBar
        /// | MenuBar = 3. DocumentTitle is 32 even though it is listed before 8 and 16.
        /// </summary>
        ToolBar = 1,
        MenuBar = 2,
        WindowControls = 4,
        DocumentTitle = 32,
        /// <summary>
        /// ZoomFullPage and ZoomFullWidth carry the same values as PDFZoom.PageEntiere (8) and
        /// PDFZoom.PleineLargeur (16).
        /// </summary>
        ZoomFullPage = 8,
        ZoomFullWidth = 16
    }
}
