/*
 * Declares the service contracts of the client workstation: background print processing, printer
 * access and DEVMODE editing, client printer installation, message logging and Maileva settings.
 * Each service is configured through its own SetServiceParameters call. The processing service
 * takes files with PostFileToProcess and answered messages with PostReply, and has separate start
 * and abort calls.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CALRITRA.Compagnons.TAI.Events;

namespace CALRITRA.Compagnons.TAI.Interfaces
{
    /// <summary>
    /// Traitement en tâche de fond des travaux d'impression du poste client.
    /// </summary>
    public interface IPrintProcessingService : IDisposable
    {
        void PostFileToProcess(string fileName);

        void PostReply(IPrintProcessingMessage message);

        /// <summary>
        /// actualPrinting is nullable, so a caller can pass no mode; the password comes as a
        /// SecureString rather than a plain string.
        /// </summary>
        void SetServiceParameters(string uriServerService, string securityContextAccount, SecureString securityContextPassword, ActualPrintingMode? actualPrinting);

        void StartBackgroundProcessing();

        void AbortBackgroundProcessing();
    }

    /// <summary>
    /// Imprimantes du poste et impression des travaux.
    /// </summary>
    public interface IPrintersService
    {
        List<string> GetInstalledPrinters();
        bool IsPrinterInstalled(string printerName);
        string GetDefaultPrinter();
        /// <summary>
        /// devmode is passed by ref, so the implementation may replace the caller's array, not only
        /// change its content.
        /// </summary>
        bool ShowPrinterConfigurationDialogBox(string printerName, ref byte[] devmode);
        byte[] GetDefaultPrinterConfiguration(string printerName);
        short GetCopiesFromDevMode(byte[] devmode);
        bool GetCopiesCollateFromDevMode(byte[] devmode);
        /// <summary>
        /// Orientation travels as a bool here, while PrintProcessingSelectPrinterMessage stores it
        /// as a short.
        /// </summary>
        bool GetOrientationFromDevMode(byte[] devmode);
        void SetCopiesToDevMode(byte[] devmode, short copies);
        void SetCopiesCollateToDevMode(byte[] devmode, bool copiesCollate);
        void SetOrientationToDevMode(byte[] devmode, bool orientation);
        void SetPaperSizeToDevMode(byte[] devmode, short paperSize, short paperWidth, short paperLength);
        int PrintPrintingJob(string printerName, byte[] devmode, string pages, int numberOfFirstPage, TravailImpression printingJob);
        /// <summary>
        /// Offered both blocking and as a Task; both take the same cancellation token and a
        /// progress sink for ClientPrinterInstallProgress reports.
        /// </summary>
        void InstallClientPrinter(string printerName, CancellationToken cancellationToken, IProgress<ClientPrinterInstallProgress> progress);
        Task InstallClientPrinterAsync(string printerName, CancellationToken cancellationToken, IProgress<ClientPrinterInstallProgress> progress);
    }

    /// <summary>
    /// Installation de l'imprimante du poste client.
    /// </summary>
    public interface IClientPrinterModel : IDisposable
    {
        /// <summary>
        /// Paired with AbortInstall, which takes no token, unlike the printers service install
        /// methods; the model is also disposable.
        /// </summary>
        Task InstallAsync(string printerName);

        void AbortInstall();
    }

    /// <summary>
    /// Journal des messages du traitement des impressions.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// The parameter is a count of days, like the ApplicationLogMaxDays value the log view uses
        /// for its time window.
        /// </summary>
        void SetServiceParameters(int applicationLogMaxDays);

        void Log(string user, IPrintProcessingMessage message);
    }

    /// <summary>
    /// Paramètres des envois Maileva du poste client.
    /// </summary>
    public interface IMailevaService
    {
        void SetServiceParameters(string directory, string user, string password,
            string senderAddressLine1, string senderAddressLine2, string senderAddressLine3,
            string senderAddressLine4, string senderAddressLine5, string senderAddressLine6,
            string senderCountry, string senderCountryCode, Models.IO.FTPServer ftpServer);
    }
}
