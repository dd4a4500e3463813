namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Spécifie la nature d'une action.
    /// </summary>
    public enum NatureAction
    {
        // Nouvelles actions v2.2.5.9
        PDF,
        /// <summary>
        /// These members take positional values (PDF = 0, EMail = 1, ... TamponnerPDF = 15), so
        /// inserting a member anywhere but the end shifts the value of every member after it.
        /// </summary>
        EMail,
        SQL,
        Imprimer,
        FichierTexte,
        GererFichier,
        Maileva,
        FusionPDF,
        FTP,
        CrystalReports,
        /// <summary>
        /// Later members keep their positional value only while nothing is inserted before them.
        /// </summary>
        PrintPDF, // V_23_04_17_01
        LOGIDOC,
        DotNetCode, // V_23_07_31_01 Ajouté pour compilation de code C#
        TEDD, // V_24_01_22_01
        SPO,
        TamponnerPDF
    }

    /// <summary>
    /// Natures d'une variable
    /// </summary>
    public enum NatureVariable
    {
        /// <summary>
        /// Only some members have explicit values: SQL follows Programme as 3, PrintedTexts is 4,
        /// DictionaryTextFile is 5 and Barcode is 6.
        /// </summary>
        Constante = 0,
        SortieTexte = 1,
        Programme = 2,
        SQL,
        PrintedTexts,
        DictionaryTextFile, // V_23_04_20_01 Ticket 508970
        Barcode, // V_24_11_08_01
        /// <summary>
        /// Systeme stays at 99 whatever is added before it, which leaves room for new natures at 7
        /// to 98.
        /// </summary>
        Systeme = 99
    }

    /// <summary>
    /// With no explicit values, CSharp is 0 and VB is 1.
    /// </summary>
    public enum DotNetCodeType
    {
        CSharp,
        VB
    }

    /// <summary>
    /// Definit le rêtraitement des lignes de pagination
    /// </summary>
    public enum HandlingActionError
    {
        /// <summary>
        /// Arrêter le traitement la page en cours
        /// </summary>
        Stop,

        /// <summary>
        /// Continuer le traitement de la page en cours
        /// </summary>
        Continue
    }

    /// <summary>
    /// Opérateurs de comparaison d'une condition
    /// </summary>
    public enum OperateurConditionnel
    {
        /// <summary>
        /// The values are explicit, so the order of the members can change without changing their
        /// meaning.
        /// </summary>
        Egal = 0,
        Different = 1,
        Inferieur = 2,
        Superieur = 3,
        InferieurOuEgal = 4,
        SuperieurOuEgal = 5,
        CommencePar = 6,
        TerminePar = 7,
        Contient = 8,
        /// <summary>
        /// Change is the only operator here that does not compare against a fixed operand.
        /// </summary>
        Change = 9
    }

    /// <summary>
    /// Sens de transfert d'un fichier SPO
    /// </summary>
    public enum SPOFileDirection
    {
        /// <summary>
        /// The values are explicit; 0 is the default of the type, so an unset direction reads as
        /// Download.
        /// </summary>
        Download = 0,
        Upload = 1
    }

    /// <summary>
    /// Style de police d'un tampon
    /// </summary>
    public enum TamponStylePolice
    {
        /// <summary>
        /// The values are powers of two, so styles combine with a bitwise OR, e.g. Gras | SousLigne
        /// = 6; Aucun = 0 means no style bit is set.
        /// </summary>
        Aucun = 0,
        Italique = 1,
        Gras = 2,
        SousLigne = 4,
        Barre = 8
    }

    /// <summary>
    /// Style de rendu du texte d'un tampon
    /// </summary>
    public enum TamponStyleTexte
    {
        /// <summary>
        /// These are exclusive choices, not flags, so they must not be combined.
        /// </summary>
        Normal = 0,
        Contour = 1,
        ContourEtRemplissage = 2
    }

    /// <summary>
    /// Moment d'évaluation d'une variable
    /// </summary>
    public enum TimeOfAssessmentVariable
    {
        /// <summary>
        /// The values rise with the scope of evaluation: one page, then one document, then the
        /// whole batch.
        /// </summary>
        Page = 0,
        Document = 1,
        Batch = 2
    }

    /// <summary>
    /// Types d'une variable
    /// </summary>
    public enum TypeVariable
    {
        /// <summary>
        /// The values are explicit; 0 (Texte) is what an uninitialised field of this type holds.
        /// </summary>
        Texte = 0,
        Numerique = 1,
        DateHeure = 2
    }
}

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Options de sortie d'un travail
    /// </summary>
    public enum ActualPrintingMode
    {
        /// <summary>
        /// Sortie de travail toujours inihibee
        /// </summary>
        Never,

        /// <summary>
        /// Sortie de travail forcee
        /// </summary>
        Always,

        /// <summary>
        /// Sortie de travail non enregistree si aucun textes editees
        /// </summary>
        NoProcedurePerformed,

        /// <summary>
        /// Sortie de travail non enregistree suite a inhibition d'impression par une procedure
        /// </summary>
        NoPrintingPerformed
    }

    /// <summary>
    /// Format du travail généré.
    /// </summary>
    public enum FormatTravailImpression
    {
        /// <summary>
        /// This is the only format, so any value other than 0 is undefined.
        /// </summary>
        EMF
    }

    public enum UnprocessedPrintingInformationStrategy
    {
        /// <summary>
        /// The values are explicit; None = 0 is the default of the type.
        /// </summary>
        None = 0,
        Notify = 1,
        Alert = 2
    }
}
