// Stand-in for the O2S PDFRender4NET library (PDF rendering and printing), which is not available here.
// The document and its page count come from PDFsharp; printing sends nothing: a printer is a device,
// so Print only checks the printer and the page ranges.
using System;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using O2S.Components.PDFRender4NET.Printing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace O2S.Components.PDFRender4NET.Printing
{
    public enum PageScaling { None, FitToPrinterMargins, ReduceToPrintMargins }

    public class PDFPrintSettings
    {
        public PDFPrintSettings(PrinterSettings printerSettings)
        {
            PrinterSettings = printerSettings;
        }

        public PrinterSettings PrinterSettings { get; private set; }
        public PageScaling PageScaling { get; set; } = PageScaling.FitToPrinterMargins;
        public bool AutoRotate { get; set; }
        public string PrintRanges { get; set; }
    }
}

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        private PdfDocument document;

        private PDFFile(PdfDocument document)
        {
            this.document = document;
        }

        public string SerialNumber { get; set; }

        public int PageCount
        {
            get { return document.PageCount; }
        }

        public static PDFFile Open(Stream stream)
        {
            return new PDFFile(PdfReader.Open(stream, PdfDocumentOpenMode.Import));
        }

        public static PDFFile Open(string fileName)
        {
            return new PDFFile(PdfReader.Open(fileName, PdfDocumentOpenMode.Import));
        }

        public static PDFFile Open(string fileName, byte[] password)
        {
            return new PDFFile(PdfReader.Open(fileName, Encoding.Default.GetString(password), PdfDocumentOpenMode.Import));
        }

        public void Print(PDFPrintSettings settings)
        {
            foreach (string range in (settings.PrintRanges ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                foreach (string page in range.Split('-'))
                    if (page.Trim() != "" && (int.Parse(page) < 1 || int.Parse(page) > PageCount))
                        throw new ArgumentOutOfRangeException("PrintRanges", settings.PrintRanges);
            if (!settings.PrinterSettings.IsValid)
                throw new InvalidPrinterException(settings.PrinterSettings);
        }

        public void Dispose()
        {
            if (document != null)
                document.Dispose();
            document = null;
        }
    }
}
