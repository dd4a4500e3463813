/*
 * Drives the application shell, taking it from startup to ongoing print handling. The constructor
 * wires the commands and interaction requests and applies the configured theme. The initialize
 * command then runs staged startup: it migrates the database on a worker thread, loads
 * configuration on the UI thread (possibly through the configuration dialog), starts the logging,
 * mail and print-processing services, watches the prints folder and begins an update check. New
 * .inf files are posted to the print-processing service, whose messages come back through the
 * event aggregator and may be shown as dialogs before a reply is posted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;
using System.Windows;
using CALRITRA.Compagnons.TAI.Events;
using CALRITRA.Compagnons.TAI.Interfaces;
using System.IO;
using CALRITRA.Compagnons.TAI.Localization;
using System.Diagnostics;
using System.ComponentModel.Composition;
using Kjs.AppLife.Update.Controller;
using CALRITRA.Compagnons.Framework.UI;
using System.Windows.Media;
using MahApps.Metro;
using System.Configuration;
using System.Net;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Exported for composition; the importing constructor receives the shared event aggregator,
    /// which is later used both to subscribe and to unsubscribe the print message handler, so it
    /// must be the same instance in both places.
    /// </summary>
    [Export]
    public class ShellViewModel : NotificationObject, IDisposable
    {
        private readonly IEventAggregator eventAggregator;
        private string initializationStatus = "";
        private int initializationProgress;
        /// <summary>
        /// Released either when installation progress reaches exactly 100 or in Dispose; both paths
        /// set it to null afterwards, so it is disposed at most once.
        /// </summary>
        private IClientPrinterModel clientPrinter;
        /// <summary>
        /// Null until the services stage of initialize runs and again after Dispose; the watcher
        /// handler, processPrints and the reply path all check it before use.
        /// </summary>
        private IPrintProcessingService printProcessingService;
        private ILoggingService loggingService;
        private IMailevaService mailevaService;
        /// <summary>
        /// Created in the services stage; Dispose detaches its handler and clears it.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// Stays false until initialize completes without an exception or a quit request.
        /// </summary>
        private bool contextMenuEnabled;
        /// <summary>
        /// Created only in the update stage; the completion handler later reconfigures the
        /// controller and may hide the icon display.
        /// </summary>
        private UpdateController updateController;
        private UpdateNotifyIconDisplay updateNotifyIconDisplay;

        [ImportingConstructor]
        public ShellViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            // Commands
            this.InitializeCommand = new DelegateCommand(this.initialize);
            this.ConfigureCommand = new DelegateCommand(this.configure);
            this.ApplicationLogCommand = new DelegateCommand(this.applicationLog);
            this.QuitCommand = new DelegateCommand(this.quit);

            // Interacting with things outside of the view
            this.ErrorInteractionRequest = new InteractionRequest<Notification>();
            this.InitializationEndedInteractionRequest = new InteractionRequest<Notification>();
            this.PrintingProcessedNotificationRequest = new InteractionRequest<Notification>();

            // The name is trimmed, then compared case-sensitively with the available app themes; a
            // setting of " BaseDark " matches BaseDark after trimming, but "basedark" matches
            // nothing and falls back to BaseLight.
            string themeName = Properties.Settings.Default.ThemeName.Trim();
            if (ThemeManager.AppThemes.Count(t => t.Name == themeName) == 0)
                themeName = "BaseLight";
            Color themeColor = Color.FromRgb(Properties.Settings.Default.ThemeColor.R, Properties.Settings.Default.ThemeColor.G, Properties.Settings.Default.ThemeColor.B);
            // A black setting (0,0,0) is treated as no colour configured and replaced by 162,24,24
            // before the theme is applied.
            if (themeColor.R == 0 && themeColor.G == 0 && themeColor.B == 0)
                themeColor = Color.FromRgb(162, 24, 24);
            MahAppsHelper.SetThemeColor(themeName, themeColor);
        }

        #region IDisposable Members

        /// <summary>
        /// Suppressing finalization is possible because the managed cleanup has just run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Work is done only when disposing is true; a finalizer call touches nothing. Each block
        /// clears its field, so a second Dispose call finds nulls and does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Libérer les ressources managées
            if (disposing)
            {
                if (clientPrinter != null)
                {
                    clientPrinter.Dispose();
                    clientPrinter = null;
                }

                if (printProcessingService != null)
                {
                    // Unsubscribing before disposing the service stops the aggregator from
                    // delivering further messages to this instance.
                    eventAggregator.GetEvent<CompositePresentationEvent<IPrintProcessingMessage>>().Unsubscribe(this.processPrintProcessingMessage);
                    printProcessingService.Dispose();
                    printProcessingService = null;
                }

                if (fileSystemWatcher != null)
                {
                    // The handler is detached before disposal so no Created event reaches a
                    // disposed view model.
                    fileSystemWatcher.Created -= this.fileSystemWatcher_Created;
                    fileSystemWatcher.Dispose();
                    fileSystemWatcher = null;
                }
            }
        }

        ~ShellViewModel()
        {
            Dispose(false);
        }

        #endregion

        public InteractionRequest<Notification> ErrorInteractionRequest
        {
            get;
            private set;
        }

        public InteractionRequest<Notification> InitializationEndedInteractionRequest
        {
            get;
            private set;
        }

        public InteractionRequest<Notification> PrintingProcessedNotificationRequest
        {
            get;
            private set;
        }

        /// <summary>
        /// Bound by the view; raising PropertyChanged lets the menu enable itself once startup
        /// succeeds.
        /// </summary>
        public bool ContextMenuEnabled
        {
            get { return contextMenuEnabled; }
            set
            {
                contextMenuEnabled = value;
                this.RaisePropertyChanged(() => ContextMenuEnabled);
            }
        }

        public ICommand ConfigureCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The window is resolved by the name "Configuration" from the service locator and shown
        /// modally, blocking until it closes.
        /// </summary>
        private void configure()
        {
            var view = ServiceLocator.Current.GetInstance<Window>("Configuration");
            view.ShowDialog();
        }

        public ICommand ApplicationLogCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Shown modeless, so the shell keeps processing while the log window is open.
        /// </summary>
        private void applicationLog()
        {
            var view = ServiceLocator.Current.GetInstance<Window>("ApplicationLog");
            view.Show();
        }

        public ICommand QuitCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Disposal runs before Shutdown so the services and the watcher are released first;
        /// initialize also calls this when configuration is cancelled or a stage fails.
        /// </summary>
        private void quit()
        {
            this.Dispose();
            Application.Current.Shutdown();
        }

        #region Initilization

        public ICommand InitializeCommand
        {
            get;
            private set;
        }

        public string InitializationStatus
        {
            get { return initializationStatus; }
            set
            {
                initializationStatus = value;
                this.RaisePropertyChanged(() => InitializationStatus);
            }
        }

        public int InitializationProgress
        {
            get { return initializationProgress; }
            set
            {
                initializationProgress = value;
                this.RaisePropertyChanged(() => InitializationProgress);
            }
        }

        /// <summary>
        /// Runs as a command handler, so it is async void and keeps every failure inside its own
        /// stage. The locals exception, quit and servicesInitialized are captured by the stage
        /// lambdas. Each stage after the first runs only while exception is null and quit is false,
        /// so the first failure skips everything up to the error report.
        /// </summary>
        private async void initialize()
        {
            // Set true only when the configuration dialog is accepted; the services stage then
            // skips every SetServiceParameters call.
            bool servicesInitialized = false;
            Exception exception = null;
            bool quit = false;

            // Runs on a thread-pool thread, so status updates here raise PropertyChanged from that
            // thread.
            Action doDatabase = () =>
            {
                try
                {
                    this.InitializationStatus = Messages.Shell_InitializingDatabase;

                    using (var db = new Database.ApplicationDb())
                    {
                        // Registering the migration initializer makes Entity Framework apply
                        // pending migrations; Initialize(true) forces this even if the context was
                        // already initialized.
                        System.Data.Entity.Database.SetInitializer(new System.Data.Entity.MigrateDatabaseToLatestVersion<Database.ApplicationDb, Database.Configuration>());
                        db.Database.Initialize(true); // Nécessaire pour que le Seed soit appelé
                    }

                    this.InitializationStatus = Messages.Shell_LoadingConfiguration;
                }
                catch (Exception e)
                {
                    exception = e;
                }
            };
            // Awaiting without ConfigureAwait resumes on the UI context, so the next stage is
            // scheduled from there.
            await Task.Factory.StartNew(doDatabase);

            Action doLoadConfiguration = () =>
            {
                try
                {
                    Global.Configuration = Configuration.Load();
                    // An empty service URI means nothing has been configured yet. ShowDialog
                    // returns a nullable bool: false or null sets quit, and true marks the
                    // services as already parameterised.
                    if (Global.Configuration.UriServerService == "")
                    {
                        var view = ServiceLocator.Current.GetInstance<Window>("Configuration");
                        var result = view.ShowDialog();
                        if (result == false || result == null)
                        {
                            quit = true;
                            return;
                        }
                        else
                            servicesInitialized = true;
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                }
            };
            // The configuration stage is scheduled on the current synchronization context because
            // it may open a modal window, which must run on the UI thread.
            if (exception == null && !quit)
                await Task.Factory.StartNew(doLoadConfiguration, default(System.Threading.CancellationToken), TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            // Runs on a thread-pool thread; ConfigureAwait(true) on its await brings execution
            // back to the UI thread for the update stage and the final notifications.
            Action doServices = () =>
            {
                try
                {
                    this.InitializationStatus = Messages.Shell_InitializingServices;

                    // Service de logging
                    this.loggingService = ServiceLocator.Current.GetInstance<ILoggingService>();
                    if (!servicesInitialized)
                        this.loggingService.SetServiceParameters(Global.Configuration.ApplicationLogMaxDays);

                    // Service maileva
                    this.mailevaService = ServiceLocator.Current.GetInstance<IMailevaService>();
                    if (!servicesInitialized)
                        this.mailevaService.SetServiceParameters(Global.Configuration.Maileva.Directory,
                                                                 Global.Configuration.Maileva.User,
                                                                 Global.Configuration.Maileva.Password,
                                                                 Global.Configuration.Maileva.SenderAddressLine1,
                                                                 Global.Configuration.Maileva.SenderAddressLine2,
                                                                 Global.Configuration.Maileva.SenderAddressLine3,
                                                                 Global.Configuration.Maileva.SenderAddressLine4,
                                                                 Global.Configuration.Maileva.SenderAddressLine5,
                                                                 Global.Configuration.Maileva.SenderAddressLine6,
                                                                 Global.Configuration.Maileva.SenderCountry,
                                                                 Global.Configuration.Maileva.SenderCountryCode,
                                                                 Global.Configuration.Maileva.FTPServer);

                    // Service des impressions
                    this.printProcessingService = ServiceLocator.Current.GetInstance<IPrintProcessingService>();
                    // Delivery on the UI thread is required because the handler may open windows.
                    // Subscribing before StartBackgroundProcessing puts the handler in place
                    // before processing starts.
                    this.eventAggregator.GetEvent<CompositePresentationEvent<IPrintProcessingMessage>>().Subscribe(this.processPrintProcessingMessage, ThreadOption.UIThread);
                    if (!servicesInitialized)
                        this.printProcessingService.SetServiceParameters(
                            Global.Configuration.UriServerService,
                            Global.Configuration.SecurityContextAccount,
                            Global.Configuration.SecureSecurityContextPassword,
                            Global.Configuration.ActualPrinting);
                    this.printProcessingService.StartBackgroundProcessing();

                    // Surveillance du dossier des prints
                    if (!Directory.Exists(Global.PrintsFolder))
                    {
                        Directory.CreateDirectory(Global.PrintsFolder);
                        try // Might need Admin privileges
                        {
                            // Activer la compression par défaut
                            string path = "Win32_Directory.Name='" + Global.PrintsFolder.Replace(@"\", @"\\").Replace("'", @"\'").TrimEnd('\\') + "'";
                            // Invoking Compress on the Win32_Directory object turns on NTFS
                            // compression for the new folder; any failure is swallowed, and the
                            // folder is used uncompressed.
                            using (var dir = new System.Management.ManagementObject(path))
                            using (dir.InvokeMethod("Compress", null, null)) { }
                        }
                        catch { }
                    }
                    // Only files matching *.inf raise Created; the watcher is armed after the
                    // handler is attached.
                    this.fileSystemWatcher = new FileSystemWatcher(Global.PrintsFolder, "*.inf");
                    this.fileSystemWatcher.Created += this.fileSystemWatcher_Created;
                    this.fileSystemWatcher.EnableRaisingEvents = true;

                    // Pour simuler des tâches longues :
                    System.Threading.Thread.Sleep(2000);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            };

            if (exception == null && !quit)
                await Task.Factory.StartNew(doServices).ConfigureAwait(true);

            // The update stage runs on the UI thread, and any exception it throws joins the shared
            // error path.
            if (exception == null && !quit)
            {
                try
                {
                    this.updateController = new UpdateController();
                    this.updateController.ApplicationId = new Guid("00000000-0000-0000-0000-000000000000");
                    this.updateController.PublicKeyToken = "<RSAKeyValue><Modulus>0EPALmnhFGHyeKJ+kz5FkfINrN1XQ8mIOjjO/SoR29Zy1FWXWzchgwq3GANjZPxP81fiBHxaKsjmNIVFVOwj4eu41PEMItz6iQXFYbiFMkfblRVrRwCqunUeV3oDCVh0vXSdLLufjVHgH/lZZa4kFM6f9J26cwhCXYXkwGIEKr0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    this.updateController.UpdateLocation = "http://updates.example";
                    this.updateController.UpdateLocationUserName = "update";
                    this.updateController.UpdateLocationPassword = "<update-password>";
                    this.updateController.EnableAutoChaining = true;
                    this.updateController.UseHostAssemblyVersion = true;
                    this.updateController.ElevationType = UpdateElevationType.Self;
                    this.updateController.AutoDetectProxy = true;
                    this.updateController.BypassProxyOnLocal = true;
                    this.updateNotifyIconDisplay = new UpdateNotifyIconDisplay();
                    this.updateNotifyIconDisplay.AutoStart = false;
                    this.updateNotifyIconDisplay.UpdateController = this.updateController;
                    this.updateNotifyIconDisplay.ApplicationName = Global.ApplicationTitle;
                    // The completion handler is attached before CheckForUpdateAsync so the first
                    // result is handled.
                    this.updateController.CheckForUpdateCompleted += this.updateController_CheckForUpdateCompleted;
                    // Configured proxy credentials are applied only when a proxy account is set
                    // and the controller already has a proxy address; auto-detection is then
                    // turned off.
                    if (Global.Configuration.ProxyAccount != "" && updateController.ProxyAddress != null)
                    {
                        updateController.AutoDetectProxy = false;
                        updateController.ProxyUserName = Global.Configuration.ProxyAccount;
                        updateController.ProxyDomain = Global.Configuration.ProxyDomain;
                        updateController.ProxyPassword = Global.Configuration.ProxyPassword;
                    }
                    this.updateController.CheckForUpdateAsync();
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }

            // The full exception goes to the Windows event log under the application name. If
            // writing fails, the failure is ignored so the user still sees the message, and quit
            // follows.
            if (exception != null)
            {
                try
                {
                    EventLog.WriteEntry(Global.ApplicationName, exception.ToString(), EventLogEntryType.Error);
                }
                catch
                {
                }
                this.ErrorInteractionRequest.Raise(
                    new Notification
                    {
                        Content = exception.Message,
                        Title = Global.ApplicationTitle
                    },
                    n => { });
                quit = true;
            }
            
            // On success the menu is enabled and the end of initialization is signalled. .inf
            // files already in the folder are then queued, because the watcher reports only files
            // created after it was armed.
            if (quit)
                this.quit();
            else
            {
                this.ContextMenuEnabled = true;
                this.InitializationEndedInteractionRequest.Raise(new Notification());
                this.processPrints();
            }
        }

        /// <summary>
        /// An error report shows the title in an error dialog. Below 100 percent the title becomes
        /// the status; otherwise progress is set to 100 and the end is signalled. Cleanup needs
        /// exactly 100, so an error at 100 still unsubscribes and disposes, while a value above 100
        /// reports completion without cleanup.
        /// </summary>
        private void clientPrinterInstallationProgress(ClientPrinterInstallProgress e)
        {
            if (e.Error)
            {
                this.ErrorInteractionRequest.Raise(
                    new Notification
                    {
                        Content = e.Title,
                        Title = Global.ApplicationTitle
                    },
                    n => { });
            }
            else if (e.Percent < 100)
            {
                InitializationStatus = e.Title;
            }
            else
            {
                InitializationProgress = 100;
                this.InitializationEndedInteractionRequest.Raise(new Notification());
            }

            if (e.Percent == 100)
            {
                this.eventAggregator.GetEvent<ClientPrinterInstallEvent>().Unsubscribe(this.clientPrinterInstallationProgress);
                this.clientPrinter.Dispose();
                this.clientPrinter = null;
            }
        }

        #endregion

        /// <summary>
        /// Only failures are handled. If the inner exception is a WebException with a 407 response,
        /// the proxy window is shown. Accepting it reapplies the configured proxy credentials and
        /// checks again, which re-enters this handler, so wrong credentials prompt again.
        /// Cancelling hides the icon. A WebException with any other status leaves the icon
        /// unchanged, while a non-web error hides it.
        /// </summary>
        private void updateController_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error.InnerException is WebException)
                {
                    var res = ((WebException)e.Error.InnerException).Response as HttpWebResponse;
                    if (res != null && res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        try
                        {
                            var proxyWindow = ServiceLocator.Current.GetInstance<Window>("ProxyConnection");
                            (proxyWindow.DataContext as ProxyConnectionViewModel).Title = Messages.Update_ProxyWindowTitle;
                            // Stays empty unless the response carries a Server header.
                            string server = "";
                            if (res != null && res.Headers.AllKeys.Contains("Server"))
                                server = string.Format("Constantes.ConnexionProxy", res.Headers["Server"]);
                            (proxyWindow.DataContext as ProxyConnectionViewModel).Description = string.Format(Messages.Update_ProxyAuthenticationRequired, server);
                            bool? result = proxyWindow.ShowDialog();
                            if (result.HasValue && result.Value == true)
                            {
                                updateController.AutoDetectProxy = false;
                                // The credentials are read from Global.Configuration after the
                                // dialog returns true.
                                updateController.ProxyUserName = Global.Configuration.ProxyAccount;
                                updateController.ProxyDomain = Global.Configuration.ProxyDomain;
                                updateController.ProxyPassword = Global.Configuration.ProxyPassword;
                                updateController.CheckForUpdateAsync();
                            }
                            else // L'utilisateur a cliqué sur Annuler
                                updateNotifyIconDisplay.Visible = false;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                    updateNotifyIconDisplay.Visible = false;
            }
        }

        /// <summary>
        /// Raised on a watcher thread; the null check covers events that arrive after Dispose
        /// cleared the service.
        /// </summary>
        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (printProcessingService != null)
                printProcessingService.PostFileToProcess(e.FullPath);
        }

        /// <summary>
        /// Posts every .inf file currently in the folder; nothing is posted if the service was
        /// never started.
        /// </summary>
        private void processPrints()
        {
            if (printProcessingService != null)
                foreach (var file in Directory.GetFiles(Global.PrintsFolder, "*.inf"))
                    printProcessingService.PostFileToProcess(file);
        }

        /// <summary>
        /// Messages that expect a reply may be shown, and a reply is then posted. All other
        /// messages are logged, and a transmission report with NotifyOnPrintingProcessed enabled
        /// also raises a notification carrying the printing name.
        /// </summary>
        private void processPrintProcessingMessage(IPrintProcessingMessage message)
        {
            if (message.ExpectedReply) // L'utilisateur doit être informé
            {
                bool userNeedPrompting = true;

                // Affichage d'une eventuelle fenêtre
                IPrintProcessingMessageViewModel viewModel = null;
                try
                {
                    // Recherche d'un ViewModel qui aurait été préalablement enregistré sous le nom du type de message
                    viewModel = ServiceLocator.Current.GetInstance<IPrintProcessingMessageViewModel>(message.GetType().Name);
                }
                catch
                {
                }

                if (viewModel != null)
                {
                    viewModel.Message = message;
                    // The view model can suppress the prompt; the reply is still posted below.
                    userNeedPrompting = viewModel.UserIsPrompted;
                }

                if (userNeedPrompting)
                {
                    Window view = null;
                    try
                    {
                        // Recherche d'une View qui aurait été préalablement enregistrée sous le nom du type de message
                        view = ServiceLocator.Current.GetInstance<Window>(message.GetType().Name);
                    }
                    catch
                    {
                    }

                    if (view != null)
                    {
                        // Without a view model, the window binds directly to the message.
                        if (viewModel == null)
                            view.DataContext = message;
                        else
                            view.DataContext = viewModel;
                        view.ShowDialog();
                    }
                }

                // ShowDialog blocks, so the reply is posted only after the user closes the window;
                // once the service is gone the message is logged instead.
                if (printProcessingService != null)
                    printProcessingService.PostReply(message);
                else
                    this.loggingService.Log(Global.UserApplicationLauncher, message);
            }
            else
            {
                this.loggingService.Log(Global.UserApplicationLauncher, message);

                if (message is PrintProcessingReportMessage && ((PrintProcessingReportMessage)message).Type == PrintProcessingReportMessage.ReportType.MailevaTransmission && Global.Configuration.NotifyOnPrintingProcessed)
                {
                    this.PrintingProcessedNotificationRequest.Raise(new Notification { Title = Messages.Notification_PrintingProcessed_Title, Content = message.Context.PrintingName });
                }
            }
        }
    }
}
