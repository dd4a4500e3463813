using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using CALRITRA.Compagnons.Framework;
using CALRITRA.Compagnons.Framework.Security;
using CALRITRA.Compagnons.TAI.Interfaces;
using CALRITRA.Compagnons.TAI.ServerService;
using FejesJoco.Library.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using CommonServiceLocator;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Model medium of the configuration view.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConfigurationViewModel : ClientModel
    {
        /// <summary>
        /// URI of the server service.
        /// </summary>
        private String uriServerService = null;

        /// <summary>
        /// Host of the server service.
        /// </summary>
        private String hostServerService = null;

        /// <summary>
        /// Error in server service URI
        /// </summary>
        private String serverServiceError = null;
        
        /// <summary>
        /// Maximum number of days for which application logs are kept.
        /// </summary>
        private Int32 applicationLogMaxDays = 0;

        /// <summary>
        /// Notify when a new printing is processed.
        /// </summary>
        private Boolean notifyOnPrintingProcessed = false;

        /// <summary>
        /// Security context account.
        /// </summary>
        private String securityContextAccount = null;

        /// <summary>
        /// Security context password.
        /// </summary>
        private String securityContextPassword = null;

        /// <summary>
        /// Return an error message if security context account or password is not valid 
        /// </summary>
        private String securityContextError = null;

        /// <summary>
        /// Actual printing mode.
        /// </summary>
        private ActualPrintingMode? actualPrinting = null;

        /// <summary>
        /// Automatic actual printing printer name.
        /// </summary>
        private String automaticActualPrinterName = null;

        /// <summary>
        /// For visibility of AutomaticActualPrinterName.
        /// </summary>
        private Boolean automaticAutualPrinterIsVisible = false;

        /// <summary>
        /// Mail√®va user.
        /// </summary>
        private String mailevaUser = null;

        /// <summary>
        /// Mail√®va password.
        /// </summary>
        private String mailevaPassword = null;

        /// <summary>
        /// Mail√®va password, second.
        /// </summary>
        private String mailevaPassword2 = null;

        /// <summary>
        /// Mail√®va sender address, line 1.
        /// </summary>
        private String mailevaSenderAddressLine1 = null;

        /// <summary>
        /// Mail√®va sender address, line 1, counter.
        /// </summary>
        private Int32 mailevaSenderAddressLine1Counter = 0;

        /// <summary>
        /// Mail√®va sender address, line 2.
        /// </summary>
        private String mailevaSenderAddressLine2 = null;
        
        /// <summary>
        /// Mail√®va sender address, line 3.
        /// </summary>
        private String mailevaSenderAddressLine3 = null;

        /// <summary>
        /// Mail√®va sender address, line 4.
        /// </summary>
        private String mailevaSenderAddressLine4 = null;

        /// <summary>
        /// Mail√®va sender address, line 5.
        /// </summary>
        private String mailevaSenderAddressLine5 = null;

        /// <summary>
        /// Mail√®va sender address, line 6.
        /// </summary>
        private String mailevaSenderAddressLine6 = null;

        /// <summary>
        /// Mail√®va sender country name.
        /// </summary>
        private String mailevaSenderCountry = null;

        /// <summary>
        /// Mail√®va sender country code.
        /// </summary>
        private String mailevaSenderCountryCode = null;

        /// <summary>
        /// Is the Mail√®va sender address in error?
        /// </summary>
        private Boolean mailevaSenderInError = false;

        /// <summary>
        /// Mail√®va FTP server address.
        /// </summary>
        private String mailevaFTPServerAddress = null;

        /// <summary>
        /// Mail√®va FTP server port.
        /// </summary>
        private Int32 mailevaFTPServerPort = 0;

        /// <summary>
        /// Use of explicit TLS on Mail√®va FTP server.
        /// </summary>
        private Boolean mailevaFTPServerExplicitTls = false;

        /// <summary>
        /// Mail√®va FTP server user.
        /// </summary>
        private String mailevaFTPServerUser = null;

        /// <summary>
        /// Mail√®va FTP server password.
        /// </summary>
        private String mailevaFTPServerPassword = null;

        /// <summary>
        /// Passive mode of Mail√®va FTP Server.
        /// </summary>
        private Boolean mailevaFTPServerPassiveMode = false;

        /// <summary>
        /// Mail√®va FTP server connection time out.
        /// </summary>
        private Int32 mailevaFTPServerTimeOut = 0;
        
        /// <summary>
        /// Mail√®va FTP server proxy server address.
        /// </summary>
        private String mailevaFTPServerProxyAddress = null;

        /// <summary>
        /// Mail√®va FTP server proxy server port.
        /// </summary>
        private Int32 mailevaFTPServerProxyPort = 0;

        /// <summary>
        /// Mail√®va FTP server proxy server user.
        /// </summary>
        private String mailevaFTPServerProxyUser = null;

        /// <summary>
        /// Mail√®va FTP server proxy server password.
        /// </summary>
        private String mailevaFTPServerProxyPassword = null;

        /// <summary>
        /// Return an error message if Mail√®va FTP server configuration is not valid.
        /// </summary>
        private String mailevaFTPServerError = null;

        /// <summary>
        /// Mail√®va output directory
        /// </summary>
        private String mailevaDirectory = null;

        /// <summary>
        /// Metro dialog settings.
        /// </summary>
        private MetroDialogSettings dialogSettings = null;

        /// <summary>
        /// Initialize a new instance of ConfigurationViewModel.
        /// </summary>
        public ConfigurationViewModel()
        {
            // Commands
            this.ValidateCommand = new DelegateCommand<MetroWindow>(this.validate);
            // Cancel closes without writing anything back. Values edited in this view are
            // discarded with it.
            this.CancelCommand = new DelegateCommand<MetroWindow>((window) => { window.DialogResult = false; window.Close(); });

            // Server service configuration
            this.uriServerService = String.Concat(new String[] { Global.Configuration.UriServerService });
            this.hostServerService = String.IsNullOrWhiteSpace(this.uriServerService) ? "" : new UriBuilder(this.uriServerService).Host;
            // The stored URI counts as verified when the window opens.
            this.ServerServiceError = String.Empty;
            this.ApplicationLogMaxDays = Global.Configuration.ApplicationLogMaxDays;
            this.NotifyOnPrintingProcessed = Global.Configuration.NotifyOnPrintingProcessed;
            this.ServerServiceTestCommand = new DelegateCommand<MetroWindow>(this.serverServiceTest);

            // Security context configuration
            this.SecurityContextLocal = Global.Configuration.SecurityContextAccount != null;
            // These are written after SecurityContextLocal and go to the fields, not the setters.
            // The SecurityContextAccount setter would empty the password and flag the account as
            // needing verification.
            this.securityContextAccount = Global.Configuration.SecurityContextAccount;
            this.securityContextPassword = Global.Configuration.SecurityContextPassword;
            // The stored account starts without a verification error.
            this.SecurityContextError = string.Empty;
            this.SecurityContextSearchCommand = new DelegateCommand(this.securityContextSearch);
            this.SecurityContextTestCommand = new DelegateCommand(this.securityContextTest);

            // Actual printing configuration
            this.ActualPrintingLocal = Global.Configuration.ActualPrinting != null;
            // Only the setter receiving true writes the mode; the others just notify. After
            // ActualPrintingLocal above, this restores the stored mode, or leaves it null when no
            // mode is stored.
            this.ActualPrintingNever = Global.Configuration.ActualPrinting == ActualPrintingMode.Never;
            this.ActualPrintingAlways = Global.Configuration.ActualPrinting == ActualPrintingMode.Always;
            this.ActualPrintingNoProcedurePerformed = Global.Configuration.ActualPrinting == ActualPrintingMode.NoProcedurePerformed;
            this.ActualPrintingNoPrintingPerformed = Global.Configuration.ActualPrinting == ActualPrintingMode.NoPrintingPerformed;
            // The printer name is filled only when automatic printing is on. Its visibility is
            // fixed for the life of the window because no change is ever notified for it.
            this.AutomaticActualPrinterName = Global.Configuration.AutomaticActualPrinting ? Global.Configuration.DefaultPrinterName : "";
            this.automaticAutualPrinterIsVisible = Global.Configuration.AutomaticActualPrinting;

            /// Maileva configuration.
            // Created first: the sender setters below may raise it.
            this.MailevaSenderErrorInteractionRequest = new InteractionRequest<Notification>();
            MailevaUser = Global.Configuration.Maileva.User;
            // Both password fields get the stored password so the confirmation already matches.
            // Going through the setters would re-run the MailevaUser setter, which empties both
            // passwords when the user is blank.
            mailevaPassword = Global.Configuration.Maileva.Password;
            mailevaPassword2 = Global.Configuration.Maileva.Password;
            MailevaSenderAddressLine1 = Global.Configuration.Maileva.SenderAddressLine1;
            MailevaSenderAddressLine2 = Global.Configuration.Maileva.SenderAddressLine2;
            MailevaSenderAddressLine3 = Global.Configuration.Maileva.SenderAddressLine3;
            MailevaSenderAddressLine4 = Global.Configuration.Maileva.SenderAddressLine4;
            MailevaSenderAddressLine5 = Global.Configuration.Maileva.SenderAddressLine5;
            MailevaSenderAddressLine6 = Global.Configuration.Maileva.SenderAddressLine6;
            MailevaSenderCountry = Global.Configuration.Maileva.SenderCountry;
            MailevaSenderCountryCode = Global.Configuration.Maileva.SenderCountryCode;
            // The placeholder is stored in the shared configuration itself, so it stays there even
            // when the dialog is cancelled. It lets the reads here and in validate assume
            // FTPServer is not null.
            if (Global.Configuration.Maileva.FTPServer == null)
            {
                Global.Configuration.Maileva.FTPServer = new Models.IO.FTPServer();
            }
            mailevaFTPServerAddress = Global.Configuration.Maileva.FTPServer.Server;
            mailevaFTPServerPort = Global.Configuration.Maileva.FTPServer.Port;
            mailevaFTPServerExplicitTls = Global.Configuration.Maileva.FTPServer.ExplicitTls;
            mailevaFTPServerUser = Global.Configuration.Maileva.FTPServer.User;
            mailevaFTPServerPassword = Global.Configuration.Maileva.FTPServer.Password;
            mailevaFTPServerPassiveMode = Global.Configuration.Maileva.FTPServer.PassiveMode;
            mailevaFTPServerTimeOut = Global.Configuration.Maileva.FTPServer.TimeOut;
            mailevaFTPServerProxyAddress = Global.Configuration.Maileva.FTPServer.ProxyServer;
            mailevaFTPServerProxyPort = Global.Configuration.Maileva.FTPServer.ProxyPort;
            mailevaFTPServerProxyUser = Global.Configuration.Maileva.FTPServer.ProxyUser;
            mailevaFTPServerProxyPassword = Global.Configuration.Maileva.FTPServer.ProxyPassword;
            // The FTP server starts without a verification error.
            mailevaFTPServerError = string.Empty;
            this.MailevaFTPServerTestCommand = new DelegateCommand(this.mailevaFTPServerTest);
            // This goes through the setter so that an empty stored directory is flagged as soon as
            // the window opens.
            this.MailevaDirectory = Global.Configuration.Maileva.Directory;
            MailevaChooseDirectoryCommand = new DelegateCommand(this.mailevaChooseDirectory);

            // Settings de dialogue.
            this.dialogSettings = new MetroDialogSettings()
            { 
                AnimateShow = Global.AnimateDialogs, 
                AnimateHide = Global.AnimateDialogs
            };
        }

        #region Server service configuration.

        /// <summary>
        /// Get or set the URI of the server service.
        /// </summary>
        [Required(ErrorMessageResourceType=typeof(Localization.ConfigurationView), ErrorMessageResourceName="Error_URIServerServiceInvalid")]
        public String UriServerService
        {
            get { return this.uriServerService; }
            set 
            { 
                this.uriServerService = value;
                this.RaisePropertyChanged(() => this.UriServerService);
                // The error is cleared when the URI is empty, which the Required rule handles, or
                // when it equals the stored one ignoring case. Any other value must be tested
                // before it counts as verified.
                this.ServerServiceError = String.IsNullOrWhiteSpace(this.uriServerService) || String.Compare(this.uriServerService, Global.Configuration.UriServerService, true) == 0 ? 
                    String.Empty : Localization.ConfigurationView.Error_ServerServiceShouldBeVerified;
            }
        }

        /// <summary>
        /// Get or set the host of the server service.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Localization.ConfigurationView), ErrorMessageResourceName = "Error_HostServerInvalid")]
        public String HostServerService
        {
            get { return this.hostServerService; }
            set
            {
                this.hostServerService = value;
                this.RaisePropertyChanged(() => this.HostServerService);
                if (String.IsNullOrWhiteSpace(value))
                {
                    // An empty host empties the URI, which also clears the verification error.
                    this.UriServerService = String.Empty;
                }
                else
                {
                    // Default value of URI of the server service.
                    this.UriServerService = new UriBuilder("http", value, 29001, "tai/serverservice").Uri.ToString();
                }
            }
        }

        /// <summary>
        /// Return an error message if server service URI is not valid.
        /// </summary>
        public String ServerServiceError
        { 
            get {return this.serverServiceError;}
            set
            {
                this.serverServiceError = value;
                this.RaisePropertyChanged(() => this.ServerServiceError);
                // The error is registered on this property itself so the view's validation binding
                // shows it.
                this.SetPropertyError(()=> this.ServerServiceError, value);
            }
        }

        /// <summary>
        /// Get the command which test the server service.
        /// </summary>
        public ICommand ServerServiceTestCommand { get; private set; }

        /// <summary>
        /// Test the server service.
        /// </summary>
        /// <param name="window">Configuration window</param>
        private async void serverServiceTest(MetroWindow window)
        {
            // With an empty URI nothing happens, and no progress dialog is shown.
            if (!String.IsNullOrWhiteSpace(this.uriServerService))
            {
                // With ConfigureAwait(false), the rest of the method may resume on a pool thread,
                // so the blocking Open and the test call below do not run on the UI thread.
                ProgressDialogController dialog = await window.ShowProgressAsync(Localization.Messages.Progress_PleaseWait,
                    Localization.ConfigurationView.Progress_TestingServerService, false, this.dialogSettings).ConfigureAwait(false);
                ServerServiceClient cltServerService = null;
                try
                {
                    var host = new Uri(this.uriServerService).Host;
                    Exception exception = null;
                    // Endpoint configurations are tried in this order: the empty name first, then
                    // the HTTP one, then the net.tcp one. The first that both constructs and opens
                    // is kept. If none succeeds, only the last attempt's exception is reported.
                    foreach (String endpointConfigurationName in new List<String> { "", "ServerServiceHttpClient", "ServerServiceNetTcpClient" })
                    {
                        // This is reset on every attempt so that a failure from an earlier
                        // endpoint does not survive a later success.
                        exception = null;
                        try
                        {
                            // Construction fails when no endpoint with this name is configured,
                            // and the next name is tried.
                            cltServerService = new ServerServiceClient(endpointConfigurationName);
                        }
                        catch (Exception e)
                        {
                            exception = e;

                            continue;
                        }
                        try
                        {
                            cltServerService.Endpoint.Address = new EndpointAddress(cltServerService.Endpoint.Address.Uri.AbsoluteUri.Replace("localhost", host));
                            cltServerService.Open();

                            // Leaving the loop here keeps exception null, so the test call below
                            // runs on this opened client.
                            break;
                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }
                    }
                    if (exception != null)
                    {
                        throw exception;
                    }
                    // A successful Open alone does not count as verified. This call must also
                    // return, which proves the service answers; its result is not used.
                    cltServerService.GetConfigurationTimestamp();
                    this.ServerServiceError = String.Empty;
                }
                catch
                {
                    // Every failure, including the test call, maps to the same message.
                    this.ServerServiceError = Localization.ConfigurationView.Error_ServerServiceVerificationFailed;
                }
                finally
                {
                    if (cltServerService != null) 
                    { 
                        // Abort is used rather than Close because Close throws on a faulted
                        // channel, and the channel is faulted after a failed Open or call.
                        cltServerService.Abort(); 
                    }
                }
                // The dialog closes only after the error has been set, so the result is visible
                // when it disappears.
                await dialog.CloseAsync();
            }
        }

        /// <summary>
        /// Get or set the maximum number of days for which application logs are kept.
        /// </summary>
        public Int32 ApplicationLogMaxDays
        { 
            get { return this.applicationLogMaxDays; }
            set 
            { 
                this.applicationLogMaxDays = value; 
                this.RaisePropertyChanged(()=> this.ApplicationLogMaxDays); 
            }
        }

        /// <summary>
        /// Get or set a value indicating if new printings processed notification must be displayed.
        /// </summary>
        public Boolean NotifyOnPrintingProcessed
        {
            get { return this.notifyOnPrintingProcessed; }
            set 
            { 
                this.notifyOnPrintingProcessed = value;
                this.RaisePropertyChanged(() => this.NotifyOnPrintingProcessed);
            }
        }

        #endregion Server service configuration.

        #region Security context configuration.

        /// <summary>
        /// Get or set a value indicating if local security context is used.
        /// </summary>
        public Boolean SecurityContextLocal
        {
            // An account of null means the default context, and an empty string already counts as
            // local.
            get { return this.securityContextAccount != null; }
            set 
            { 
                // Switching to local starts with an empty account. Switching back clears both
                // account and password so nothing stale is saved.
                if (value)
                {
                    this.SecurityContextAccount = string.Empty;
                }
                else
                {
                    this.SecurityContextAccount = null;
                    this.SecurityContextPassword = null;
                }
                this.RaisePropertyChanged(() => this.SecurityContextLocal);
            }
        }

        /// <summary>
        /// Get or set the security context account.
        /// </summary>
        public String SecurityContextAccount
        {
            get { return this.securityContextAccount; }
            set 
            { 
                this.securityContextAccount = value;
                this.RaisePropertyChanged(() => this.SecurityContextAccount);
                // Changing the account always empties the password. That resets the error through
                // the password setter, so the next line must run after it to set the account's own
                // error.
                this.SecurityContextPassword = String.Empty;
                this.SecurityContextError = String.IsNullOrWhiteSpace(this.securityContextAccount) ? String.Empty : Localization.ConfigurationView.Error_AccountShouldBeVerified;
            }
        }

        /// <summary>
        /// Get or set the security context password.
        /// </summary>
        public String SecurityContextPassword
        {
            get { return this.securityContextPassword; }
            set 
            { 
                this.securityContextPassword = value;
                this.RaisePropertyChanged(() => this.SecurityContextPassword);
                // A filled password marks the account as needing verification. An emptied password
                // clears the error even when an account is set.
                this.SecurityContextError = String.IsNullOrWhiteSpace(this.securityContextPassword) ? String.Empty : Localization.ConfigurationView.Error_AccountShouldBeVerified;
            }
        }

        /// <summary>
        /// Return an error message if account or password is invalid.
        /// </summary>
        public String SecurityContextError
        { 
            get {return this.securityContextError;}
            set
            {
                this.securityContextError = value;
                this.RaisePropertyChanged(() => this.SecurityContextError);
                // The error is attached to the account property so the account field shows it.
                this.SetPropertyError(()=> this.SecurityContextAccount, value);
            }
        }

        /// <summary>
        /// Get the command which can be used to search for the security context account.
        /// </summary>
        public ICommand SecurityContextSearchCommand { get; private set; }

        /// <summary>
        /// Get the command which test the security context account and the password.
        /// </summary>
        public ICommand SecurityContextTestCommand { get; private set; }

        /// <summary>
        /// Search the security context account.
        /// </summary>
        private void securityContextSearch()
        {
            using (var directoryObjectDialog = new DirectoryObjectDialog { MultiSelect = false })
            {
                directoryObjectDialog.AddScope(DirectoryScope.Computer, true, false, false, false, false, false, false);
                directoryObjectDialog.AddScope(DirectoryScope.User, true, false, false, false, false, false, false);

                if (directoryObjectDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && 
                    directoryObjectDialog.Selections.Count > 0)
                {
                    // Only the first selection is used, since multi-select is off. The UPN is
                    // preferred and the plain name is the fallback when it is blank.
                    this.SecurityContextAccount = String.IsNullOrWhiteSpace(directoryObjectDialog.Selections[0].UPN) ? 
                         directoryObjectDialog.Selections[0].Name : 
                         directoryObjectDialog.Selections[0].UPN;
                }
            }
        }

        /// <summary>
        /// Test the security context account and the password.
        /// </summary>
        private void securityContextTest()
        {
            // With no account there is nothing to test, and the error is left as it is.
            if (!string.IsNullOrWhiteSpace(this.securityContextAccount))
            {
                Impersonator impersonator = null;
                try
                {
                    // Constructing the impersonator is the whole test. Success clears the error,
                    // any exception means failure, and it is disposed right away.
                    impersonator = new Impersonator(this.securityContextAccount, "", this.securityContextPassword);
                    this.SecurityContextError = string.Empty;
                }
                catch
                {
                    this.SecurityContextError = Localization.ConfigurationView.Error_AccountVerificationFailed;
                }
                finally
                {
                    if (impersonator != null)
                    {
                        impersonator.Dispose();
                    }
                }
            }
        }

        #endregion Security context configuration.

        #region Actual printing configuration.

        /// <summary>
        /// Get or set the actual printing mode.
        /// </summary>
        public Boolean ActualPrintingLocal
        {
            // Local mode means a printing mode is set. Null leaves the mode unset.
            get { return this.actualPrinting != null; }
            set 
            {
                // Switching to local mode defaults to Never. Switching back has to null the mode
                // explicitly, because setting Never to false does not change it.
                if (value)
                {
                    this.ActualPrintingNever = true;
                }
                else
                {
                    this.ActualPrintingNever = false;
                    this.actualPrinting = null;
                }
                // Setting these to false never changes the mode; it only refreshes the radio
                // buttons.
                this.ActualPrintingAlways = false;
                this.ActualPrintingNoProcedurePerformed = false;
                this.ActualPrintingNoPrintingPerformed = false;
                this.RaisePropertyChanged(() => this.ActualPrintingLocal);
            }
        }

        /// <summary>
        /// Get or set a value indicating if no actual printing is done.
        /// </summary>
        public Boolean ActualPrintingNever
        {
            get { return this.actualPrinting == ActualPrintingMode.Never; }
            set 
            {
                // Only true writes the mode. A radio button unchecking itself sends false, which
                // must not clear the mode chosen by its sibling.
                if (value)
                {
                    this.actualPrinting = ActualPrintingMode.Never;
                }
                this.RaisePropertyChanged(() => this.ActualPrintingNever);
            }
        }

        /// <summary>
        /// Get or set if actual printing are always done.
        /// </summary>
        public Boolean ActualPrintingAlways
        {
            get { return this.actualPrinting == ActualPrintingMode.Always; }
            set 
            {
                if (value)
                {
                    this.actualPrinting = ActualPrintingMode.Always;
                }
                this.RaisePropertyChanged(() => this.ActualPrintingAlways);
            }
        }

        /// <summary>
        /// Get or set a value indicating if actual printing are done if no procedure has been performed.
        /// </summary>
        public Boolean ActualPrintingNoProcedurePerformed
        {
            get { return this.actualPrinting == ActualPrintingMode.NoProcedurePerformed; }
            set 
            {
                if (value)
                {
                    this.actualPrinting = ActualPrintingMode.NoProcedurePerformed;
                }
                this.RaisePropertyChanged(() => this.ActualPrintingNoProcedurePerformed);
            }
        }

        /// <summary>
        /// Get or set a value indicating if actual printing are done if no printing has been performed.
        /// </summary>
        public Boolean ActualPrintingNoPrintingPerformed
        {
            get { return this.actualPrinting == ActualPrintingMode.NoPrintingPerformed; }
            set 
            {
                if (value)
                {
                    this.actualPrinting = ActualPrintingMode.NoPrintingPerformed;
                }
                this.RaisePropertyChanged(() => this.ActualPrintingNoPrintingPerformed);
            }
        }

        /// <summary>
        /// Get or set the name of the automatic actual printer.
        /// </summary>
        public String AutomaticActualPrinterName
        {
            get { return this.automaticActualPrinterName; }
            set 
            { 
                this.automaticActualPrinterName = value;
                this.RaisePropertyChanged(() => this.AutomaticActualPrinterName);
            }
        }

        /// <summary>
        /// Get the control visibility of the actual automatic printer.
        /// </summary>
        public Visibility AutomaticActualPrinterVisibility
        { 
            get 
            { 
                // This depends only on the value read at construction.
                return (this.automaticAutualPrinterIsVisible ? Visibility.Visible : Visibility.Collapsed); 
            } 
        } 

        #endregion Actual printing configuration.

        #region Mail√®va configuration.

        /// <summary>
        /// Get or set the Mail√®va user.
        /// </summary>
        public String MailevaUser
        {
            get { return this.mailevaUser; }
            set 
            { 
                this.mailevaUser = value;
                this.RaisePropertyChanged(() => this.MailevaUser);
                // A blank user with both passwords filled clears both passwords. Each password
                // setter calls back into this setter. The recursion stops because the passwords
                // are then empty, which makes this condition false and reaches the else branch
                // with matching values.
                if (string.IsNullOrWhiteSpace(this.mailevaUser) && !string.IsNullOrWhiteSpace(this.MailevaPassword) && !string.IsNullOrWhiteSpace(this.MailevaPassword2))
                {
                    this.MailevaPassword = string.Empty;
                    this.MailevaPassword2 = string.Empty;
                }
                else
                {
                    // The password mismatch is reported on the user field, not on the password
                    // fields. The comparison is ordinal, so any difference counts.
                    this.SetPropertyError(() => this.MailevaUser, this.mailevaPassword == this.mailevaPassword2 ? string.Empty : Localization.ConfigurationView.Error_MailevaPasswordNotVerified);
                }
            }
        }

        /// <summary>
        /// Get or set the Mail√®va password.
        /// </summary>
        public String MailevaPassword
        {
            get { return this.mailevaPassword; }
            set 
            { 
                this.mailevaPassword = value;
                this.RaisePropertyChanged(() => this.MailevaPassword);
                // Emptying the first password also empties the confirmation, so an old
                // confirmation cannot match a new password.
                if (string.IsNullOrWhiteSpace(this.mailevaPassword))
                {
                    // If no password, empty second password.
                    this.MailevaPassword2 = string.Empty;
                }
                // Re-running the user setter re-checks that both passwords match after every
                // change to either one.
                this.MailevaUser = this.mailevaUser;
            }
        }

        /// <summary>
        /// Get or set the Mail√®va password, second.
        /// </summary>
        public String MailevaPassword2
        {
            get { return this.mailevaPassword2; }
            set 
            { 
                this.mailevaPassword2 = value;
                this.RaisePropertyChanged(() => this.MailevaPassword2);
                // Re-running the user setter re-checks the match against the first password.
                this.MailevaUser = this.mailevaUser;
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender address, line 1 (address + company name).
        /// </summary>
        public String MailevaSenderAddressLine1
        {
            get { return this.mailevaSenderAddressLine1; }
            set 
            { 
                if (this.mailevaSenderAddressLine1Counter > 0)
                {
                    // Address swap in progress.
                    return;
                }
                this.mailevaSenderAddressLine1Counter++;
                this.mailevaSenderAddressLine1 = value;
                this.RaisePropertyChanged(() => this.MailevaSenderAddressLine1);
                this.setMailevaSenderError();
                this.mailevaSenderAddressLine1Counter--;
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender address, line 2 (address complement).
        /// </summary>
        public String MailevaSenderAddressLine2
        {
            get { return this.mailevaSenderAddressLine2; }
            set 
            { 
                this.mailevaSenderAddressLine2 = value;
                this.RaisePropertyChanged(() => this.MailevaSenderAddressLine2);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender address, line 3 (address complement).
        /// </summary>
        public String MailevaSenderAddressLine3
        {
            get { return this.mailevaSenderAddressLine3; }
            set 
            { 
                this.mailevaSenderAddressLine3 = value;
                this.RaisePropertyChanged(() => this.MailevaSenderAddressLine3);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender address, line 4 (address complement).
        /// </summary>
        public String MailevaSenderAddressLine4
        {
            get { return this.mailevaSenderAddressLine4; }
            set
            {
                this.mailevaSenderAddressLine4 = value;
                this.RaisePropertyChanged(() => this.MailevaSenderAddressLine4);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender address, line 5 (address complement).
        /// </summary>
        public String MailevaSenderAddressLine5
        {
            get { return this.mailevaSenderAddressLine5; }
            set
            {
                this.mailevaSenderAddressLine5 = value;
                this.RaisePropertyChanged(() => this.MailevaSenderAddressLine5);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender address, line 6 (postal code + city name).
        /// </summary>
        public String MailevaSenderAddressLine6
        {
            get { return this.mailevaSenderAddressLine6; }
            set 
            { 
                this.mailevaSenderAddressLine6 = value;
                this.RaisePropertyChanged(() => this.MailevaSenderAddressLine6);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender country name.
        /// </summary>
        public String MailevaSenderCountry
        {
            get { return this.mailevaSenderCountry; }
            set 
            { 
                this.mailevaSenderCountry = value;
                this.RaisePropertyChanged(() => this.MailevaSenderCountry);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Get or set the Mail√®va sender country code.
        /// </summary>
        public String MailevaSenderCountryCode
        {
            get { return this.mailevaSenderCountryCode; }
            set 
            { 
                this.mailevaSenderCountryCode = value;
                this.RaisePropertyChanged(() => this.MailevaSenderCountryCode);
                this.setMailevaSenderError();
            }
        }

        /// <summary>
        /// Set proper error on Mail√®va sender.
        /// </summary>
        private void setMailevaSenderError()
        {
            Boolean mailevaSenderInError = false;

            if (!string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine1) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine2) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine3) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine4) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine5) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine6) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderCountry) ||
                !string.IsNullOrWhiteSpace(this.mailevaSenderCountryCode))
            {
                if (string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine1) || 
                    string.IsNullOrWhiteSpace(this.mailevaSenderAddressLine6) || 
                    string.IsNullOrWhiteSpace(this.mailevaSenderCountry))
                {
                    this.SetPropertyError(() => this.MailevaSenderAddressLine1, Localization.ConfigurationView.Error_MailevaSenderAddress);
                    this.SetPropertyError(() => this.MailevaSenderAddressLine6, Localization.ConfigurationView.Error_MailevaSenderAddress);
                    this.SetPropertyError(() => this.MailevaSenderCountry, Localization.ConfigurationView.Error_MailevaSenderAddress);
                    mailevaSenderInError = true;
                }
                else
                {
                    this.SetPropertyError(() => this.MailevaSenderAddressLine1, string.Empty);
                    this.SetPropertyError(() => this.MailevaSenderAddressLine6, string.Empty);
                    this.SetPropertyError(() => this.MailevaSenderCountry, string.Empty);
                }
            }
            else
            {
                this.SetPropertyError(() => this.MailevaSenderAddressLine1, string.Empty);
                this.SetPropertyError(() => this.MailevaSenderAddressLine6, string.Empty);
                this.SetPropertyError(() => this.MailevaSenderCountry, string.Empty);
            }

            // The interaction request is raised only when the error state flips, in either
            // direction, and not on every keystroke.
            if (this.mailevaSenderInError != mailevaSenderInError)
            {
                this.mailevaSenderInError = mailevaSenderInError;
                this.MailevaSenderErrorInteractionRequest.Raise(null);
            }
        }

        /// <summary>
        /// Get the interaction request for sender error.
        /// </summary>
        public InteractionRequest<Notification> MailevaSenderErrorInteractionRequest { get; private set; }
        
        /// <summary>
        /// Get or set the Mail√®va server address.
        /// </summary>
        public String MailevaFTPServerAddress
        { 
            get {return this.mailevaFTPServerAddress;}
            set 
            { 
                this.mailevaFTPServerAddress = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerAddress);
                // Clearing the address also clears the credentials and proxy text fields. The
                // port, TLS, passive mode, time out and proxy port keep their values.
                if (string.IsNullOrWhiteSpace(this.mailevaFTPServerAddress))
                {
                    this.MailevaFTPServerUser = string.Empty;
                    this.MailevaFTPServerPassword = string.Empty;
                    this.MailevaFTPServerProxyAddress = string.Empty;
                    this.MailevaFTPServerProxyUser = string.Empty;
                    this.MailevaFTPServerProxyPassword = string.Empty;
                }
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server port.
        /// </summary>
        public Int32 MailevaFTPServerPort
        {
            get { return this.mailevaFTPServerPort; }
            set 
            { 
                this.mailevaFTPServerPort = value;
                this.RaisePropertyChanged(() => this.MailevaFTPServerPort);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server explicit TLS indicator.
        /// </summary>
        public Boolean MailevaFTPServerExplicitTls
        { 
            get {return this.mailevaFTPServerExplicitTls;}
            set 
            { 
                this.mailevaFTPServerExplicitTls = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerExplicitTls);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server user.
        /// </summary>
        public String MailevaFTPServerUser
        { 
            get {return this.mailevaFTPServerUser;}
            set 
            { 
                this.mailevaFTPServerUser = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerUser);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server password.
        /// </summary>
        public String MailevaFTPServerPassword
        { 
            get {return this.mailevaFTPServerPassword;}
            set 
            { 
                this.mailevaFTPServerPassword = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerPassword);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server passive mode indicator.
        /// </summary>
        public Boolean MailevaFTPServerPassiveMode
        { 
            get {return this.mailevaFTPServerPassiveMode;}
            set 
            { 
                this.mailevaFTPServerPassiveMode = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerPassiveMode);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server connection time out value.
        /// </summary>
        public Int32 MailevaFTPServerTimeOut
        {
            get { return this.mailevaFTPServerTimeOut; }
            set 
            {
                this.mailevaFTPServerTimeOut = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerTimeOut);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server proxy server address.
        /// </summary>
        public String MailevaFTPServerProxyAddress
        { 
            get {return this.mailevaFTPServerProxyAddress;}
            set 
            { 
                this.mailevaFTPServerProxyAddress = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerProxyAddress);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server proxy server port.
        /// </summary>
        public Int32 MailevaFTPServerProxyPort
        { 
            get {return this.mailevaFTPServerProxyPort;}
            set 
            { 
                this.mailevaFTPServerProxyPort = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerProxyPort);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server proxy server user.
        /// </summary>
        public String MailevaFTPServerProxyUser
        { 
            get {return this.mailevaFTPServerProxyUser;}
            set 
            { 
                this.mailevaFTPServerProxyUser = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerProxyUser);
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server proxy server password.
        /// </summary>
        public String MailevaFTPServerProxyPassword
        { 
            get {return this.mailevaFTPServerProxyPassword;}
            set 
            { 
                this.mailevaFTPServerProxyPassword = value;
                this.RaisePropertyChanged(()=> this.MailevaFTPServerProxyPassword);
            }
        }

        /// <summary>
        /// Set the Mail√®va FTP server error string value.
        /// </summary>
        public void setMailevaFTPServerError()
        {
            if (String.IsNullOrWhiteSpace(this.mailevaFTPServerAddress) &&
                String.IsNullOrWhiteSpace(this.mailevaFTPServerUser) &&
                String.IsNullOrWhiteSpace(this.mailevaFTPServerPassword) &&
                String.IsNullOrWhiteSpace(this.mailevaFTPServerProxyAddress) &&
                String.IsNullOrWhiteSpace(this.mailevaFTPServerProxyUser) &&
                String.IsNullOrWhiteSpace(this.mailevaFTPServerProxyPassword))
            {
                this.MailevaFTPServerError = String.Empty;
            }
            else
            {
                this.MailevaFTPServerError = Localization.ConfigurationView.Error_MailevaFTPServerShouldBeVerified;
            }
        }

        /// <summary>
        /// Get or set the Mail√®va FTP server error string value.
        /// </summary>
        public String MailevaFTPServerError
        { 
            get {return this.mailevaFTPServerError;}
            set
            {
                this.mailevaFTPServerError = value;
                this.RaisePropertyChanged(() => this.MailevaFTPServerError);
                // The error is registered on this property itself so the view's validation binding
                // shows it.
                this.SetPropertyError(()=> this.MailevaFTPServerError, value);
            }
        }

        /// <summary>
        /// Get the command which can be used to test the Mail√®va FTP server configuration.
        /// </summary>
        public ICommand MailevaFTPServerTestCommand { get; private set; }
        
        /// <summary>
        /// Test the Mail√®va FTP server configuration.
        /// </summary>
        private void mailevaFTPServerTest()
        {
            // With no address there is nothing to test, and the error is left as it is.
            if (!string.IsNullOrWhiteSpace(this.mailevaFTPServerAddress))
            {
                FTPClient ftpClient = new FTPClient(this.mailevaFTPServerAddress, this.mailevaFTPServerPort, this.mailevaFTPServerExplicitTls, this.mailevaFTPServerUser, 
                    this.mailevaFTPServerPassword, this.mailevaFTPServerPassiveMode, this.mailevaFTPServerTimeOut, 1, 
                    string.Empty, this.mailevaFTPServerProxyAddress, this.mailevaFTPServerProxyPort, this.mailevaFTPServerProxyUser, this.mailevaFTPServerProxyPassword);
                try
                {
                    // Success means Open returned. Any exception maps to the failure message, and
                    // Close runs in every case.
                    ftpClient.Open();
                    this.MailevaFTPServerError = string.Empty;
                }
                catch
                {
                    this.MailevaFTPServerError = Localization.ConfigurationView.Error_MailevaFTPServerVerificationFailed;
                }
                finally
                {
                    ftpClient.Close();
                }
            }
        }

        /// <summary>
        /// Get or set the Mail√®va output directory.
        /// </summary>
        public String MailevaDirectory 
        { 
            get { return this.mailevaDirectory; } 
            set 
            { 
                this.mailevaDirectory = value; 
                this.RaisePropertyChanged(() => this.MailevaDirectory);
                // An empty output directory is always an error, whether or not the rest of the
                // Maileva section is used.
                if (String.IsNullOrWhiteSpace(this.mailevaDirectory))
                {
                    this.SetPropertyError(()=> this.MailevaDirectory, Localization.ConfigurationView.Error_MailevaDirectoryUndefined);
                }
                else
                {
                    this.SetPropertyError(()=> this.MailevaDirectory, String.Empty);
                }
            } 
        }

        /// <summary>
        /// Get the command which can be used to choose the Mail√®va output directory.
        /// </summary>
        public ICommand MailevaChooseDirectoryCommand { get; private set; }

        /// <summary>
        /// Choose the Mail√®va output directory.
        /// </summary>
        private void mailevaChooseDirectory()
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The browser opens on the current directory. Cancelling leaves the directory
            // unchanged.
            folderBrowserDialog.SelectedPath = this.mailevaDirectory;

            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.MailevaDirectory = folderBrowserDialog.SelectedPath;
            }
        }
        #endregion Mail√®va configuration.

        #region Procedures.

        public IList<ProcedureTraitement> Procedures
        {
            get
            {
                // Null means no procedures are loaded yet.
                if (Moteur.ProceduresTraitement == null)
                {
                    return null;
                }
                else
                {
                    return Moteur.ProceduresTraitement.Values;
                }
            }
        } 

        public DateTime ProceduresLoadedAt
        {
            get
            {
                return Moteur.InitializedAt;
            }
        }

        #endregion Procedures.

        /// <summary>
        /// Get the command which apply changes to configuration.
        /// </summary>
        public ICommand ValidateCommand { get; private set; }

        /// <summary>
        /// Get the command which closes the window without applying changes.
        /// </summary>
        public ICommand CancelCommand { get; private set; }
        
        /// <summary>
        /// Close the window after validating configuration modifications.
        /// </summary>
        /// <param name="window">Configuration window</param>
        private async void validate(MetroWindow window)
        {
            // Each section is written back only when it differs from the stored configuration.
            // Saving and applying happen only if something changed, but the window closes as
            // validated either way.
            Boolean modifications = false;

            // Server service configuration.
            if (String.Compare(Global.Configuration.UriServerService, this.uriServerService, true) != 0)
            {
                Global.Configuration.UriServerService = this.uriServerService;
                modifications = true;
            }
            if (Global.Configuration.ApplicationLogMaxDays != this.applicationLogMaxDays)
            {
                Global.Configuration.ApplicationLogMaxDays = this.applicationLogMaxDays;
                modifications = true;
            }
            if (Global.Configuration.NotifyOnPrintingProcessed != this.notifyOnPrintingProcessed)
            {
                Global.Configuration.NotifyOnPrintingProcessed = this.notifyOnPrintingProcessed;
                modifications = true;
            }

            // Security context parameters.
            if (String.Compare(Global.Configuration.SecurityContextAccount, this.securityContextAccount, true) != 0 ||
                String.Compare(Global.Configuration.SecurityContextPassword, this.securityContextPassword, true) != 0)
            {
                Global.Configuration.SecurityContextAccount = this.securityContextAccount;
                Global.Configuration.SecurityContextPassword = this.securityContextPassword;
                modifications = true;
            }

            // Actual printing parameters.
            if (Global.Configuration.ActualPrinting != this.actualPrinting)
            {
                Global.Configuration.ActualPrinting = this.actualPrinting;
                modifications = true;
            }
            // Automatic printing is derived from whether a printer name is shown. The name itself
            // is never saved here.
            if (Global.Configuration.AutomaticActualPrinting != (this.automaticActualPrinterName != ""))
            {
                Global.Configuration.AutomaticActualPrinting = (this.automaticActualPrinterName != "");
                modifications = true;
            }

            // Mail√®va parameters.
            if (Global.Configuration.Maileva.User != this.mailevaUser || 
                Global.Configuration.Maileva.Password != this.mailevaPassword ||
                Global.Configuration.Maileva.SenderAddressLine1 != this.mailevaSenderAddressLine1 ||
                Global.Configuration.Maileva.SenderAddressLine2 != this.mailevaSenderAddressLine2 ||
                Global.Configuration.Maileva.SenderAddressLine3 != this.mailevaSenderAddressLine3 ||
                Global.Configuration.Maileva.SenderAddressLine4 != this.mailevaSenderAddressLine4 ||
                Global.Configuration.Maileva.SenderAddressLine5 != this.mailevaSenderAddressLine5 ||
                Global.Configuration.Maileva.SenderAddressLine6 != this.mailevaSenderAddressLine6 ||
                Global.Configuration.Maileva.SenderCountry != this.mailevaSenderCountry ||
                Global.Configuration.Maileva.SenderCountryCode != this.mailevaSenderCountryCode ||
                Global.Configuration.Maileva.FTPServer.Server != this.mailevaFTPServerAddress ||
                Global.Configuration.Maileva.FTPServer.Port != this.mailevaFTPServerPort ||
                Global.Configuration.Maileva.FTPServer.ExplicitTls != this.mailevaFTPServerExplicitTls ||
                Global.Configuration.Maileva.FTPServer.User != this.mailevaFTPServerUser ||
                Global.Configuration.Maileva.FTPServer.Password != this.mailevaFTPServerPassword ||
                Global.Configuration.Maileva.FTPServer.PassiveMode != this.mailevaFTPServerPassiveMode ||
                Global.Configuration.Maileva.FTPServer.TimeOut != this.mailevaFTPServerTimeOut ||
                Global.Configuration.Maileva.FTPServer.ProxyServer != this.mailevaFTPServerProxyAddress ||
                Global.Configuration.Maileva.FTPServer.ProxyPort != this.mailevaFTPServerProxyPort ||
                Global.Configuration.Maileva.FTPServer.ProxyUser != this.mailevaFTPServerProxyUser ||
                Global.Configuration.Maileva.FTPServer.ProxyPassword != this.mailevaFTPServerProxyPassword ||
                Global.Configuration.Maileva.Directory != this.mailevaDirectory)
            {
                Global.Configuration.Maileva.User = this.mailevaUser;
                Global.Configuration.Maileva.Password = this.mailevaPassword;
                Global.Configuration.Maileva.SenderAddressLine1 = this.mailevaSenderAddressLine1;
                Global.Configuration.Maileva.SenderAddressLine2 = this.mailevaSenderAddressLine2;
                Global.Configuration.Maileva.SenderAddressLine3 = this.mailevaSenderAddressLine3;
                Global.Configuration.Maileva.SenderAddressLine4 = this.mailevaSenderAddressLine4;
                Global.Configuration.Maileva.SenderAddressLine5 = this.mailevaSenderAddressLine5;
                Global.Configuration.Maileva.SenderAddressLine6 = this.mailevaSenderAddressLine6;
                Global.Configuration.Maileva.SenderCountry = this.mailevaSenderCountry;
                Global.Configuration.Maileva.SenderCountryCode = this.mailevaSenderCountryCode;
                Global.Configuration.Maileva.FTPServer.Server = this.mailevaFTPServerAddress;
                Global.Configuration.Maileva.FTPServer.Port = this.mailevaFTPServerPort;
                Global.Configuration.Maileva.FTPServer.ExplicitTls = this.mailevaFTPServerExplicitTls;
                Global.Configuration.Maileva.FTPServer.User = this.mailevaFTPServerUser;
                Global.Configuration.Maileva.FTPServer.Password = this.mailevaFTPServerPassword;
                Global.Configuration.Maileva.FTPServer.PassiveMode = this.mailevaFTPServerPassiveMode;
                Global.Configuration.Maileva.FTPServer.TimeOut = this.mailevaFTPServerTimeOut;
                Global.Configuration.Maileva.FTPServer.ProxyServer = this.mailevaFTPServerProxyAddress;
                Global.Configuration.Maileva.FTPServer.ProxyPort = this.mailevaFTPServerProxyPort;
                Global.Configuration.Maileva.FTPServer.ProxyUser = this.mailevaFTPServerProxyUser;
                Global.Configuration.Maileva.FTPServer.ProxyPassword = this.mailevaFTPServerProxyPassword;
                Global.Configuration.Maileva.Directory = this.mailevaDirectory;
                modifications = true;
            }

            if (modifications)
            {
                // After ConfigureAwait(false), the save and the service calls below may run off
                // the UI thread.
                ProgressDialogController dialog = await window.ShowProgressAsync(Localization.Messages.Progress_PleaseWait,
                                    Localization.ConfigurationView.Progress_SavingConfiguration, false, this.dialogSettings).ConfigureAwait(false);

                // Save configuration to file.
                Global.Configuration.Save();

                // Apply configuration to services.
                dialog.SetMessage(Localization.ConfigurationView.Progress_ApplyingConfiguration);
                // Services receive the values read back from the shared configuration after
                // saving. Logging gets only the retention days, the print service gets the URI,
                // the account, the secure password and the printing mode, and the Maileva settings
                // and notification flag are not pushed to services here.
                ILoggingService loggingService = ServiceLocator.Current.GetInstance<ILoggingService>();
                loggingService.SetServiceParameters(Global.Configuration.ApplicationLogMaxDays);
                IPrintProcessingService printingService = ServiceLocator.Current.GetInstance<IPrintProcessingService>();
                printingService.SetServiceParameters(Global.Configuration.UriServerService, Global.Configuration.SecurityContextAccount, 
                    Global.Configuration.SecureSecurityContextPassword, Global.Configuration.ActualPrinting);

                await dialog.CloseAsync();
            }
            // The dialog reports success even when nothing was modified. Only the cancel command
            // reports false.
            window.Dispatcher.Invoke(() => { window.DialogResult = true; window.Close(); });
        }
    }
}
