/*
 * Wraps the Windows print spooler and GDI so the rest of the program can list printers, get and
 * edit printer settings, and print a TravailImpression job. Printer settings travel as DEVMODE
 * byte arrays. GetDefaultPrinterConfiguration or ShowPrinterConfigurationDialogBox produce them,
 * the Get…/Set… helpers read or patch single fields by marshalling the array onto the DEVMODE
 * struct, and PrintPrintingJob hands the array to CreateDC. The class keeps no instance state, and
 * each method allocates and frees its own unmanaged buffers. InstallClientPrinterAsync runs
 * InstallClientPrinter on a task and reports its outcome through a TaskCompletionSource.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using CALRITRA.Compagnons.TAI.Events;
using CALRITRA.Compagnons.TAI.Interfaces;
using CALRITRA.Compagnons.TAI.Localization;
using CALRITRA.Compagnons.TAI.TravauxImpression;

#endregion

namespace CALRITRA.Compagnons.TAI.Models
{
    /// <summary>
    /// Exported through MEF as IPrintersService. With NonShared, each import gets its own instance,
    /// which costs nothing because the class holds no fields.
    /// </summary>
    [Export(typeof(IPrintersService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PrintersService : IPrintersService
    {
        #region Structures

        /// <summary>
        /// Managed view of the fixed head of a Win32 DEVMODE, laid out field by field in Win32
        /// order so that PtrToStructure and StructureToPtr line up with the bytes of a devmode
        /// array. With CharSet.Auto on Unicode Windows, the two name strings are inline arrays of
        /// 32 wide characters. Driver-private bytes that follow dmSize are not part of this struct;
        /// they stay only in the byte array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEVMODE
        {
            public const int CCHDEVICENAME = 32;
            public const int CCHFORMNAME = 32;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)] public String dmDeviceName;
            public Int16 dmSpecVersion;
            public Int16 dmDriverVersion;
            /// <summary>
            /// dmSize is the length of the public part and dmDriverExtra is the length of the
            /// private part that follows it. GetDefaultPrinterConfiguration adds the two to size
            /// its copy.
            /// </summary>
            public Int16 dmSize;
            public Int16 dmDriverExtra;
            /// <summary>
            /// Bitmask of DM values telling the driver which of the following fields hold
            /// meaningful data.
            /// </summary>
            public DM dmFields;

            public Int16 dmOrientation;
            public Int16 dmPaperSize;
            public Int16 dmPaperLength;
            public Int16 dmPaperWidth;

            public Int16 dmScale;
            public Int16 dmCopies;
            public Int16 dmDefaultSource;
            public Int16 dmPrintQuality;

            public Int16 dmColor;
            public Int16 dmDuplex;
            public Int16 dmYResolution;
            public Int16 dmTTOption;
            public Int16 dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)] public String dmFormName;
            public Int16 dmLogPixels;
            public Int32 dmBitsPerPel;
            public Int32 dmPelsWidth;
            public Int32 dmPelsHeight;
            public Int32 dmDisplayFlags;
            public Int32 dmNup;
            public Int32 dmDisplayFrequency;
        };

        /// <summary>
        /// Document description passed to StartDoc. cbSize must hold Marshal.SizeOf of the struct
        /// before the call, and the null output and data-type fields leave those choices to the
        /// spooler.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DOCINFO
        {
            internal int cbSize;
            [MarshalAs(UnmanagedType.LPTStr)] internal string lpszDocName;
            [MarshalAs(UnmanagedType.LPTStr)] internal string lpszOutput;
            [MarshalAs(UnmanagedType.LPTStr)] internal string lpszDataType;
            internal int fwType;
        }

        /// <summary>
        /// This is an unmanaged point, two 32-bit integers. In DEVMODE it shares the union slot
        /// with the printer fields, so it is not declared there.
        /// </summary>
        private struct POINTL
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Bit values used in DEVMODE.dmFields, one bit per optional field.
        /// </summary>
        [Flags]
        private enum DM
        {
            Orientation = 0x00000001,
            PaperSize = 0x00000002,
            PaperLength = 0x00000004,
            PaperWidth = 0x00000008,
            Scale = 0x00000010,
            Position = 0x00000020,
            NUP = 0x00000040,
            DisplayOrientation = 0x00000080,
            Copies = 0x00000100,
            DefaultSource = 0x00000200,
            PrintQuality = 0x00000400,
            Color = 0x00000800,
            Duplex = 0x00001000,
            YResolution = 0x00002000,
            TTOption = 0x00004000,
            Collate = 0x00008000,
            FormName = 0x00010000,
            LogPixels = 0x00020000,
            BitsPerPixel = 0x00040000,
            PelsWidth = 0x00080000,
            PelsHeight = 0x00100000,
            DisplayFlags = 0x00200000,
            DisplayFrequency = 0x00400000,
            ICMMethod = 0x00800000,
            ICMIntent = 0x01000000,
            MediaType = 0x02000000,
            DitherType = 0x04000000,
            PanningWidth = 0x08000000,
            PanningHeight = 0x10000000,
            DisplayFixedOutput = 0x20000000
        }

        #endregion

        #region Variables

        /// <summary>
        /// DM_MODIFY, DM_PROMPT and DM_COPY have the same values as DM_IN_BUFFER, DM_IN_PROMPT and
        /// DM_OUT_BUFFER, which are the flags combined for the fMode argument of
        /// DocumentProperties.
        /// </summary>
        private const int DM_MODIFY = 8;
        private const int DM_PROMPT = 4;
        private const int DM_COPY = 2;
        private const int DM_IN_BUFFER = 8;
        private const int DM_IN_PROMPT = 4;
        private const int DM_OUT_BUFFER = 2;
        /// <summary>
        /// Value DocumentProperties returns when the user closes its dialog with OK.
        /// </summary>
        private const int IDOK = 1;
        private const short DMCOLLATE_FALSE = 0;
        private const short DMCOLLATE_TRUE = 1;
        private const short DMORIENT_PORTRAIT = 1;
        private const short DMORIENT_LANDSCAPE = 2;
        /// <summary>
        /// GetDeviceCaps indices: LOGPIXELSX/Y give the device's dots per inch, and
        /// PHYSICALOFFSETX/Y give the unprintable margin in device pixels.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const int PHYSICALOFFSETX = 112;
        private const int PHYSICALOFFSETY = 113;

        #endregion

        #region Entrées d'API

        /// <summary>
        /// Called once with fMode 0 and null buffers to get the size a full DEVMODE needs, then
        /// again to fill or show a DEVMODE. A return of zero or less is treated as failure.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DocumentProperties(
            Int32 hwnd,
            Int32 hPrinter,
            [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName,
            IntPtr pDevModeOutput,
            IntPtr pDevModeInput,
            Int32 fMode);

        /// <summary>
        /// Returns nonzero on success with the handle in phPrinter. Every handle opened here must
        /// be released with ClosePrinter.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int OpenPrinter(
            [MarshalAs(UnmanagedType.LPWStr)] string pPrinterName,
            out int phPrinter,
            IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode)]
        private static extern Int32 ClosePrinter(Int32 hPrinter);

        /// <summary>
        /// Called first with a null buffer so that pcbNeeded receives the buffer size, then again
        /// with a buffer of that size.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 GetPrinter(
            Int32 hPrinter,
            Int32 level,
            IntPtr pPrinter,
            Int32 cbBuf,
            ref Int32 pcbNeeded);

        /// <summary>
        /// Called with the "WINSPOOL" driver name, the printer name and a DEVMODE pointer (or zero
        /// for driver defaults). It returns 0 on failure, and a nonzero DC must be freed with
        /// DeleteDC.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 CreateDC(
            [MarshalAs(UnmanagedType.LPWStr)] string lpDriverName,
            [MarshalAs(UnmanagedType.LPWStr)] string lpDeviceName,
            [MarshalAs(UnmanagedType.LPWStr)] string lpOutput,
            IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        private static extern Int32 DeleteDC(Int32 hDC);

        /// <summary>
        /// StartDoc returns a positive job id on success. Each StartPage is paired with an EndPage,
        /// and the job is closed by EndDoc.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 StartDoc(Int32 hDC, ref DOCINFO lpdi);

        [DllImport("gdi32.dll")]
        private static extern Int32 EndDoc(Int32 hDC);

        [DllImport("gdi32.dll")]
        private static extern Int32 StartPage(Int32 hDC);

        [DllImport("gdi32.dll")]
        private static extern Int32 EndPage(Int32 hDC);

        [DllImport("gdi32.dll")]
        private static extern Int32 GetDeviceCaps(Int32 hDC, Int32 nIndex);

        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        public PrintersService()
        {
        }

        /// <summary>
        /// Récupère la liste des imprimantes installées sur le poste
        /// </summary>
        /// <returns>La liste des noms des imprimantes installées</returns>
        public List<string> GetInstalledPrinters()
        {
            // Printers whose names contain "TAI" or "LOGIN" (case-sensitive) are left out of this
            // list, so they are never offered for selection.
            List<string> installedPrinters = new List<string>();

            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                if (!printerName.Contains("TAI") && !printerName.Contains("LOGIN"))
                    installedPrinters.Add(printerName);
            }

            return installedPrinters;
        }

        /// <summary>
        /// Indique si l'imprimante spécifiée est installée
        /// </summary>
        /// <param name="printerName">Le nom de l'imprimante à tester</param>
        /// <returns>True si l'imprimante est installée, false sinon</returns>
        public bool IsPrinterInstalled(string printerName)
        {
            // Exact, case-sensitive match against the installed names, so "printer1" does not
            // match "Printer1".
            return PrinterSettings.InstalledPrinters.Cast<string>().Contains(printerName);
        }

        /// <summary>
        /// Récupère le nom de l'imprimante par défaut du poste
        /// </summary>
        /// <returns>Le nom de l'imprimante par défaut, une chaine vide si l'imprimante par défaut n'est pas installée</returns>
        public string GetDefaultPrinter()
        {
            // A new PrinterSettings starts on the system default printer. Its name is returned
            // only if it also appears among the installed printers; otherwise the result is an
            // empty string.
            var settings = new PrinterSettings();
            string defaultPrinter = settings.PrinterName;

            if (IsPrinterInstalled(defaultPrinter))
                return defaultPrinter;

            return "";
        }

        /// <summary>
        /// Affiche la boite de dialogue de configuration de l'imprimante spécifiée (pour l'utilisateur courant)
        /// </summary>
        /// <param name="printerName">Le nom de l'imprimante à configurer</param>
        /// <param name="devmode">Un tableau contenant la configuration de l'impriamnte (à modifier)</param>
        /// <returns>Vrai si l'utilisateur a validé</returns>
        public bool ShowPrinterConfigurationDialogBox(string printerName, ref byte[] devmode)
        {
            if (printerName == null || printerName.Trim() == "")
                throw new ArgumentException("printerName", Messages.ArgumentException_IsNullOrEmpty);

            // On alloue de la mémoire globale pour les tampons d'entrée et de sortie
            IntPtr pDevModeIn = IntPtr.Zero;
            IntPtr pDevModeOut = IntPtr.Zero;

            // The dialog is owned by the application's main window, so
            // Application.Current.MainWindow must exist when this runs.
            var owner = new WindowInteropHelper(Application.Current.MainWindow).Handle;

            int sizeNeeded = 0;
            try
            {
                // Size query: with no buffers and fMode 0, the call returns the full DEVMODE size
                // the driver needs, including its private bytes.
                sizeNeeded = DocumentProperties(owner.ToInt32(), 0, printerName, IntPtr.Zero, IntPtr.Zero, 0);

                if (sizeNeeded <= 0)
                    throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

                // The output buffer is sized from the driver's answer, not from the caller's
                // array, because the driver writes a full DEVMODE into it.
                pDevModeOut = Marshal.AllocHGlobal(sizeNeeded);

                int fMode;
                // With a caller array, fMode is 8|4|2 = 14, so the dialog starts from those
                // settings; without one it is 4|2 = 6, so the dialog starts from the printer's
                // defaults.
                if (devmode != null)
                {
                    pDevModeIn = Marshal.AllocHGlobal(devmode.Length);
                    for (int index = 0; index < devmode.Length; ++index)
                        Marshal.WriteByte(pDevModeIn, index, devmode[index]);

                    fMode = (DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER);
                }
                else
                    fMode = (DM_IN_PROMPT | DM_OUT_BUFFER);

                // Shows the dialog and blocks until it closes. The result is IDOK or the cancel
                // code, and anything at or below zero is an error.
                var imprimante = DocumentProperties(owner.ToInt32(), 0, printerName, pDevModeOut, pDevModeIn, fMode);

                if (imprimante <= 0)
                    throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

                // Only OK replaces devmode, with a new array of sizeNeeded bytes copied from the
                // output buffer. On cancel, the caller's array is left as it was and the method
                // returns false.
                if (imprimante == IDOK)
                {
                    devmode = new byte[sizeNeeded];

                    for (int index = 0; index < sizeNeeded; ++index)
                        devmode[index] = Marshal.ReadByte(pDevModeOut, index);

                    return true;
                }

                return false;
            }
            finally
            {
                // Both global buffers are freed here on every path, including the exceptions
                // thrown above.
                if (pDevModeIn != IntPtr.Zero)
                    Marshal.FreeHGlobal(pDevModeIn);

                if (pDevModeOut != IntPtr.Zero)
                    Marshal.FreeHGlobal(pDevModeOut);
            }
        }

        /// <summary>
        /// Returns the printer's default DEVMODE as a byte array (public part plus driver extra),
        /// or null when neither info level carries one. It tries level 9 first, then level 8.
        /// </summary>
        public byte[] GetDefaultPrinterConfiguration(string printerName)
        {
            if (printerName == null || printerName.Trim() == "")
                throw new ArgumentException("printerName", Messages.ArgumentException_IsNullOrEmpty);

            // Tableau contenant la configuration d'impression
            byte[] devmode = null;

            var nLevel = 9;
            int hPrinter = 0;

            IntPtr pCurPrinter = IntPtr.Zero;
            IntPtr pDevMode = IntPtr.Zero;

            try
            {
                if (OpenPrinter(printerName, out hPrinter, IntPtr.Zero) == 0)
                    throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                do
                {
                    int sizeNeeded = 0;
                    // The return of this sizing call is not checked, because its job is only to
                    // fill sizeNeeded; a size of zero or less means the printer info could not be
                    // read.
                    GetPrinter(hPrinter, nLevel, IntPtr.Zero, 0, ref sizeNeeded);

                    if (sizeNeeded <= 0)
                        throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

                    pCurPrinter = Marshal.AllocCoTaskMem(sizeNeeded);

                    if (GetPrinter(hPrinter, nLevel, pCurPrinter, sizeNeeded, ref sizeNeeded) == 0)
                        throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

                    // The first field of the level 8 and level 9 printer info structures is the
                    // pointer to their DEVMODE, which lies inside the pCurPrinter buffer.
                    pDevMode = Marshal.ReadIntPtr(pCurPrinter);

                    if (pDevMode.ToInt32() != 0)
                    {
                        // Copy length is dmSize + dmDriverExtra; for example, 220 + 1024 gives a
                        // 1244-byte array. The bytes are copied before pCurPrinter is freed,
                        // because the DEVMODE lives inside that buffer.
                        int offset = Marshal.ReadInt16(Marshal.ReadIntPtr(pCurPrinter), (int) Marshal.OffsetOf(typeof(DEVMODE), "dmSize"))
                                     + Marshal.ReadInt16(Marshal.ReadIntPtr(pCurPrinter), (int) Marshal.OffsetOf(typeof(DEVMODE), "dmDriverExtra"));
                        devmode = new byte[offset];

                        for (int index = 0; index < offset; ++index)
                            devmode[index] = Marshal.ReadByte(Marshal.ReadIntPtr(pCurPrinter), index);

                        // Leaving the loop keeps pCurPrinter allocated; the finally block frees
                        // it.
                        break;
                    }

                    Marshal.FreeCoTaskMem(pCurPrinter);
                    pCurPrinter = IntPtr.Zero;

                    // Level 9 that yields no DEVMODE drops to level 8 (the loop condition 8 >= 8
                    // allows one more pass). At level 8 this test ends the loop, so there are at
                    // most two passes.
                    if (nLevel < 9)
                        break;

                    --nLevel;
                } while (nLevel >= 8);
            }
            finally
            {
                if (pCurPrinter != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pCurPrinter);

                // The printer handle is closed on every path once OpenPrinter has succeeded.
                if (hPrinter != 0)
                    ClosePrinter(hPrinter);
            }

            return devmode;
        }

        public short GetCopiesFromDevMode(byte[] devmode)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            // The array is copied to unmanaged memory so it can be marshalled onto DEVMODE. It
            // must hold at least Marshal.SizeOf(DEVMODE) bytes, which is what PtrToStructure
            // reads.
            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);
            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // dmCopies is returned as stored, whether or not dmFields marks it as set.
            var copies = devmodeStruct.dmCopies;
            Marshal.FreeHGlobal(devModeIn);
            return copies;
        }

        public bool GetCopiesCollateFromDevMode(byte[] devmode)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);
            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // True only when dmCollate is exactly 1; 0 or any other value gives false.
            var copiesCollate = (devmodeStruct.dmCollate == DMCOLLATE_TRUE);
            Marshal.FreeHGlobal(devModeIn);
            return copiesCollate;
        }

        public bool GetOrientationFromDevMode(byte[] devmode)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);
            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // True means portrait (1). Landscape (2) or any other stored value gives false.
            var orientation = (devmodeStruct.dmOrientation == DMORIENT_PORTRAIT);
            Marshal.FreeHGlobal(devModeIn);
            return orientation;
        }

        public void SetCopiesToDevMode(byte[] devmode, short copies)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);

            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // The same read-modify-write pattern is used by all four setters: load the head,
            // change one field, write it back, then copy it into the caller's array, which is
            // modified in place.
            devmodeStruct.dmCopies = copies;
            Marshal.StructureToPtr(devmodeStruct, devModeIn, true);

            index = 0;
            // Only the struct-sized prefix is copied back, so the driver-private bytes after it in
            // the array stay untouched.
            for (; index < Marshal.SizeOf(devmodeStruct); index++)
                devmode[index] = Marshal.ReadByte(devModeIn, index);
            Marshal.FreeHGlobal(devModeIn);
        }

        public void SetCopiesCollateToDevMode(byte[] devmode, bool copiesCollate)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);

            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // Stored as 1 for collated and 0 for uncollated, the values the collate getter
            // compares against.
            devmodeStruct.dmCollate = (copiesCollate ? DMCOLLATE_TRUE : DMCOLLATE_FALSE);
            Marshal.StructureToPtr(devmodeStruct, devModeIn, true);

            index = 0;
            for (; index < Marshal.SizeOf(devmodeStruct); index++)
                devmode[index] = Marshal.ReadByte(devModeIn, index);
            Marshal.FreeHGlobal(devModeIn);
        }

        public void SetOrientationToDevMode(byte[] devmode, bool orientation)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);

            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // True writes portrait (1) and false writes landscape (2), matching
            // GetOrientationFromDevMode.
            devmodeStruct.dmOrientation = (orientation ? DMORIENT_PORTRAIT : DMORIENT_LANDSCAPE);
            Marshal.StructureToPtr(devmodeStruct, devModeIn, true);

            index = 0;
            for (; index < Marshal.SizeOf(devmodeStruct); index++)
                devmode[index] = Marshal.ReadByte(devModeIn, index);
            Marshal.FreeHGlobal(devModeIn);
        }

        public void SetPaperSizeToDevMode(byte[] devmode, short paperSize, short paperWidth, short paperLength)
        {
            if (devmode == null)
                throw new ArgumentException("devmode", Messages.ArgumentException_IsNull);

            var devModeIn = Marshal.AllocHGlobal(devmode.Length);
            int index = 0;
            foreach (byte b in devmode)
                Marshal.WriteByte(devModeIn, index++, b);

            var devmodeStruct = (DEVMODE)Marshal.PtrToStructure(devModeIn, typeof(DEVMODE));
            // -1 means "leave unchanged". Width and length are written only together, when both
            // are given. For example, (p, -1, -1) sets only dmPaperSize, and (-1, 2100, 2970) sets
            // only the custom dimensions.
            if (paperSize != -1)
                devmodeStruct.dmPaperSize = paperSize;
            if (paperWidth != -1 && paperLength != -1)
            {
                devmodeStruct.dmPaperWidth = paperWidth;
                devmodeStruct.dmPaperLength = paperLength;
            }
            Marshal.StructureToPtr(devmodeStruct, devModeIn, true);

            index = 0;
            for (; index < Marshal.SizeOf(devmodeStruct); index++)
                devmode[index] = Marshal.ReadByte(devModeIn, index);
            Marshal.FreeHGlobal(devModeIn);
        }

        /// <summary>
        /// Prints the job's pages that fall in the pages ranges and returns the count of pages read
        /// from the job, including those skipped by the range filter. pages must not be null, and
        /// an empty or blank string prints everything.
        /// </summary>
        public int PrintPrintingJob(string printerName, byte[] devmode, string pages, int numberOfFirstPage, TravailImpression printingJob)
        {
            if (printerName == null || printerName.Trim() == "")
                throw new ArgumentException("printerName", Messages.ArgumentException_IsNullOrEmpty);
            if (printingJob == null)
                throw new ArgumentException("printingJob", Messages.ArgumentException_IsNull);

            IntPtr hDevMode = IntPtr.Zero;
            Int32 hDCPrinter = 0;
            DOCINFO diDocInfo = new DOCINFO();
            Int32 jobId = 0;

            Graphics grPrinter = null;
            MemoryStream mePage = null;
            Metafile mfPage = null;
            float padding_x = 0;
            float padding_y = 0;
            RectangleF realBounds = new RectangleF(0, 0, 0, 0);
            int numberOfPrintedPages = 0;

            try
            {
                // A missing or empty devmode falls back to the printer default. If that is null
                // too, CreateDC gets a zero pointer and the driver uses its own defaults.
                if (devmode == null || devmode.Length == 0)
                    devmode = this.GetDefaultPrinterConfiguration(printerName);

                if (devmode != null)
                {
                    hDevMode = Marshal.AllocCoTaskMem(devmode.Length);
                    int index = 0;
                    foreach (Byte b in devmode)
                        Marshal.WriteByte(hDevMode, index++, b);
                }

                // The DC is tried twice with the same arguments before the job fails with
                // PrintPrintingJob_CreateDCFailed.
                hDCPrinter = CreateDC("WINSPOOL", printerName, null, hDevMode);
                if (hDCPrinter == 0)
                {
                    hDCPrinter = CreateDC("WINSPOOL", printerName, null, hDevMode);
                    if (hDCPrinter == 0)
                        throw new Exception(Messages.PrintPrintingJob_CreateDCFailed);
                }

                // Physical offset in pixels divided by dots per inch, times 100, gives hundredths
                // of an inch; for example, 100 px at 600 dpi gives about 16.67.
                padding_x = ((float)GetDeviceCaps(hDCPrinter, PHYSICALOFFSETX) / (float)GetDeviceCaps(hDCPrinter, LOGPIXELSX)) * 100;
                padding_y = ((float)GetDeviceCaps(hDCPrinter, PHYSICALOFFSETY) / (float)GetDeviceCaps(hDCPrinter, LOGPIXELSY)) * 100;
                // When the devmode is not portrait, the horizontal and vertical offsets are
                // exchanged.
                if (devmode != null && !GetOrientationFromDevMode(devmode))
                {
                    float temp = padding_x;
                    padding_x = padding_y;
                    padding_y = temp;
                }

                // StartDoc requires cbSize to be set, and the job's Nom becomes the document name
                // shown in the spooler.
                diDocInfo.cbSize = Marshal.SizeOf(diDocInfo);
                diDocInfo.lpszDocName = printingJob.Nom;
                diDocInfo.lpszOutput = null;
                diDocInfo.lpszDataType = null;
                diDocInfo.fwType = 0;
                // A positive job id makes the finally block call EndDoc, so every started document
                // is ended even if a page fails.
                jobId = StartDoc(hDCPrinter, ref diDocInfo);
                if (jobId <= 0)
                    throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

                // Rewinds the job so LirePage returns pages from the first one.
                printingJob.AllerAuDebut();
                // Page numbers used for range matching start at numberOfFirstPage and increase by
                // one for each page read, printed or not.
                int currentPage = numberOfFirstPage;
                CALRITRA.Compagnons.TAI.TravauxImpression.Page pagePrinting = null;
                while ((pagePrinting = printingJob.LirePage()) != null)
                {
                    // Checked only on the first page. If its data starts with EMF record type 1
                    // (the enhanced metafile header), bytes 8 to 23 hold the left, top, right and
                    // bottom bounds. These set realBounds for every page of the job; for example,
                    // left 10 and right 810 give a width of 800.
                    if (numberOfPrintedPages == 0 && BitConverter.ToInt32(pagePrinting.Donnees, 0) == 1)
                        realBounds = new System.Drawing.RectangleF(
                            BitConverter.ToInt32(pagePrinting.Donnees, 8),
                            BitConverter.ToInt32(pagePrinting.Donnees, 12),
                            BitConverter.ToInt32(pagePrinting.Donnees, 16) - BitConverter.ToInt32(pagePrinting.Donnees, 8),
                            BitConverter.ToInt32(pagePrinting.Donnees, 20) - BitConverter.ToInt32(pagePrinting.Donnees, 12)
                            );
                    bool decisionToPrintThisPage = false;
                    if (pages.Trim() == "")
                        decisionToPrintThisPage = true;
                    else
                    {
                        // Comma-separated items, each a single page ("7"), a range ("2-4") or an
                        // open range ("8-", taken up to 999999). With "2-4,7" and first page 1,
                        // pages 2, 3, 4 and 7 print. An item that fails to parse gives begin 0 and
                        // matches nothing.
                        foreach (string unPagesString in pages.Split(new char[] { ',' }))
                        {
                            string[] pagesInterval = unPagesString.Split(new char[] { '-' });

                            if (pagesInterval.Length > 0)
                            {
                                int begin = 0;
                                int.TryParse(pagesInterval[0], out begin);
                                int end = begin;
                                if (pagesInterval.Length > 1)
                                {
                                    if (pagesInterval[1] == "")
                                        end = 999999;
                                    else
                                        int.TryParse(pagesInterval[1], out end);
                                }
                                // The first matching item decides, so overlapping items do not
                                // change the result.
                                if (begin > 0 && currentPage >= begin && currentPage <= end)
                                {
                                    decisionToPrintThisPage = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (decisionToPrintThisPage)
                    {
                        // A failed StartPage aborts the job, and the finally block still ends the
                        // document and deletes the DC.
                        if (StartPage(hDCPrinter) <= 0)
                            throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                        // The Graphics is created for each printed page, after StartPage, and
                        // released before EndPage.
                        grPrinter = Graphics.FromHdc(new IntPtr(hDCPrinter));
                        // Each page's data is a complete metafile, loaded from memory.
                        mePage = new MemoryStream(pagePrinting.Donnees);
                        mfPage = new Metafile(mePage);
                        // Metafile pixels divided by its dpi, times 100, give hundredths of an
                        // inch, the units compared with VisibleClipBounds below. Header bounds,
                        // when read, replace the metafile's own size; for example, 1700 px at 200
                        // dpi gives 850.
                        float pageWidth = (realBounds.Width == 0 ? mfPage.Width : realBounds.Width) / mfPage.HorizontalResolution * 100f;
                        float pageHeight = (realBounds.Height == 0 ? mfPage.Height : realBounds.Height) / mfPage.VerticalResolution * 100f;
                        // An oversized page is scaled by the smaller ratio to keep its
                        // proportions. For a page of 1000x1200 on a clip area of 800x1100, the
                        // ratios are 0.8 and about 0.917, so it is drawn at 800x960.
                        if (pageWidth > grPrinter.VisibleClipBounds.Width || pageHeight > grPrinter.VisibleClipBounds.Height)
                        {
                            float ratioWidth = grPrinter.VisibleClipBounds.Width / pageWidth;
                            float ratioHeight = grPrinter.VisibleClipBounds.Height / pageHeight;

                            pageWidth = pageWidth * (ratioWidth < ratioHeight ? ratioWidth : ratioHeight);
                            pageHeight = pageHeight * (ratioWidth < ratioHeight ? ratioWidth : ratioHeight);
                        }
                        else if (mfPage.Width / mfPage.HorizontalResolution * 100f <= grPrinter.VisibleClipBounds.Width && mfPage.Height / mfPage.VerticalResolution * 100f <= grPrinter.VisibleClipBounds.Height)
                        {
                            // When the page already fits, it is drawn at the metafile's own size
                            // rather than the header-bounds size, if that size fits as well.
                            pageWidth = mfPage.Width / mfPage.HorizontalResolution * 100f;
                            pageHeight = mfPage.Height / mfPage.VerticalResolution * 100f;
                        }
                        // Positionnement au centre
                        float xStart = (grPrinter.VisibleClipBounds.Width - pageWidth) / 2f;
                        float yStart = (grPrinter.VisibleClipBounds.Height - pageHeight) / 2f;

                        grPrinter.DrawImage(mfPage, xStart, yStart, pageWidth, pageHeight);
                        // The metafile, stream and Graphics are released and set to null right
                        // after drawing, so the finally block does not release them a second time.
                        mfPage.Dispose();
                        mfPage = null;
                        mePage.Close();
                        mePage = null;

                        grPrinter.Dispose();
                        grPrinter = null;
                        // EndPage comes after the Graphics is disposed, and its return value is
                        // not checked.
                        EndPage(hDCPrinter);

                    }
                    // Both counters advance for every page read, so the return value counts
                    // skipped pages too.
                    ++currentPage;
                    ++numberOfPrintedPages;
                }
            }
            finally
            {
                // Cleanup releases, in order: the DEVMODE copy, any page objects left by an
                // exception, the document if one was started, and finally the DC.
                if (hDevMode != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(hDevMode);

                if (mfPage != null)
                    mfPage.Dispose();

                if (mePage != null)
                    mePage.Close();

                if (grPrinter != null)
                    grPrinter.Dispose();

                if (jobId != 0)
                    EndDoc(hDCPrinter);

                if (hDCPrinter != 0)
                    DeleteDC(hDCPrinter);
            }

            return numberOfPrintedPages;
        }

        /// <summary>
        /// Reports one initial progress step titled "...", then throws OperationCanceledException
        /// if cancellation was already requested.
        /// </summary>
        public void InstallClientPrinter(string printerName, CancellationToken cancellationToken, IProgress<ClientPrinterInstallProgress> progress)
        {
            ClientPrinterInstallProgress initialization = new ClientPrinterInstallProgress();
            initialization.Title = "...";
            if (progress != null)
                progress.Report(initialization);
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Runs InstallClientPrinter on a started Task and returns the TaskCompletionSource's task.
        /// Cancellation ends it as Canceled, any other exception ends it as Faulted, and a normal
        /// return ends it as completed.
        /// </summary>
        public System.Threading.Tasks.Task InstallClientPrinterAsync(string printerName, CancellationToken cancellationToken, IProgress<ClientPrinterInstallProgress> progress)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<object>();

            var task = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    this.InstallClientPrinter(printerName, cancellationToken, progress);
                    tcs.SetResult(null);
                }
                catch (OperationCanceledException)
                {
                    tcs.SetCanceled();
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }

                // The final 100% progress is reported in every outcome, including cancellation and
                // failure. It is sent after the task's result is set, so awaiting code may resume
                // before this report.
                if (progress != null)
                    progress.Report(new ClientPrinterInstallProgress(PrintersServiceMessages.InstallationEnded, "", 100, false));

            });
            task.Start();

            // Callers get the completion-source task, whose state reflects the outcome of
            // InstallClientPrinter, rather than the inner task, which always completes normally.
            return tcs.Task;
        }
    }
}
