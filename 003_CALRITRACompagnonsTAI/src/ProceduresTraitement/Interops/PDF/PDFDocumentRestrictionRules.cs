/*
 * Groups read-only boolean flags, one per PDF document restriction such as printing, editing,
 * copying, field filling, extraction or page assembly; without an access modifier the struct is
 * internal to its assembly.
 */
using CALRITRA.Compagnons.TAI.ProceduresTraitement.Interops.PDF;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.Interops.PDF
{
    struct PDFDocumentRestrictionRules
    {
        public bool DisallowPrinting { get; }
        public bool DisallowEdit { get; }
        public bool DisallowCopy { get; }
        public bool DisallowAdd { get; }
        public bool DisallowFieldFilling { get; }
        public bool DisallowExtraction { get; }
        public bool DisallowAssembly { get; }
        public bool DisallowHDPrinting { get; }
        public bool DisallowMetadataEncryption { get; }
    }
}
