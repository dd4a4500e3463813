// Stand-in for the SignLib PDF signing library, which is not available here.
// The members that the actions call hand on to PDFsharp's digital signatures.
using System.IO;
using System.Security.Cryptography.X509Certificates;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Signatures;

namespace SignLib
{
    public enum HashAlgorithm { SHA1, SHA256, SHA384, SHA512 }
}

namespace SignLib.Pdf
{
    public class DocumentProperties
    {
        public string Password { get; set; }
    }

    public class PdfSignature
    {
        private string fileName;

        public PdfSignature(string serialNumber)
        {
        }

        public DocumentProperties DocumentProperties { get; } = new DocumentProperties();
        public X509Certificate2 DigitalSignatureCertificate { get; set; }
        public string SigningReason { get; set; }
        public string SigningLocation { get; set; }
        public bool VisibleSignature { get; set; }
        public SignLib.HashAlgorithm HashAlgorithm { get; set; } = SignLib.HashAlgorithm.SHA256;

        public void LoadPdfDocument(string fileName)
        {
            this.fileName = fileName;
        }

        public byte[] ApplyDigitalSignature()
        {
            PdfDocument document = string.IsNullOrEmpty(DocumentProperties.Password)
                ? PdfReader.Open(fileName, PdfDocumentOpenMode.Modify)
                : PdfReader.Open(fileName, DocumentProperties.Password, PdfDocumentOpenMode.Modify);
            PdfMessageDigestType digest = (PdfMessageDigestType)System.Enum.Parse(typeof(PdfMessageDigestType), HashAlgorithm.ToString());
            DigitalSignatureOptions options = new DigitalSignatureOptions
            {
                Reason = SigningReason,
                Location = SigningLocation,
                Rectangle = VisibleSignature ? new PdfSharp.Drawing.XRect(0, 0, 200, 50) : new PdfSharp.Drawing.XRect(0, 0, 0, 0)
            };
            DigitalSignatureHandler.ForDocument(document, new PdfSharpDefaultSigner(DigitalSignatureCertificate, digest, null), options);
            using (MemoryStream signedPdf = new MemoryStream())
            {
                document.Save(signedPdf, false);
                return signedPdf.ToArray();
            }
        }
    }
}
