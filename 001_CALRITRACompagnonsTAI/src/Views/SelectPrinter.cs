using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.ViewModel;
using CommonServiceLocator;

using CALRITRA.Compagnons.TAI.Events;
using CALRITRA.Compagnons.TAI.Interfaces;
using CALRITRA.Compagnons.TAI.Localization;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Classe SelectPrinterViewModel
    /// </summary>
    [Export("PrintProcessingSelectPrinterMessage", typeof(IPrintProcessingMessageViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SelectPrinterViewModel : NotificationObject, IPrintProcessingMessageViewModel
    {
        #region Champs

            #region Modèle

                /// <summary>
                /// Champ logger.
                /// </summary>
                private ILoggerFacade logger;

                /// <summary>
                /// Champ selectPrinterMessage.
                /// </summary>
                PrintProcessingSelectPrinterMessage selectPrinterMessage;

                /// <summary>
                /// Champ printersService.
                /// </summary>
                private readonly IPrintersService printersService;

                /// <summary>
                /// Champ printers.
                /// </summary>
                List<string> installedPrinters;

            #endregion

            #region Données

                /// <summary>
                /// Champ printerName.
                /// </summary>
                private string printerName = "";

                /// <summary>
                /// Champ printProperties.
                /// </summary>
                private byte[] printProperties = null;

                /// <summary>
                /// Champ AutomaticActualPrinting.
                /// </summary>
                private bool automaticActualPrinting;

                /// <summary>
                /// Champ pages.
                /// </summary>
                private string pages = "";

                /// <summary>
                /// Champ printAll.
                /// </summary>
                bool printAll = false;

                /// <summary>
                /// Champ printPages.
                /// </summary>
                bool printPages = false;

                /// <summary>
                /// Champ copies.
                /// </summary>
                private short copies = 1;

                /// <summary>
                /// Champ copiesCollate.
                /// </summary>
                private bool copiesCollate;

                /// <summary>
                /// Champ portrait.
                /// </summary>
                private bool portrait = true;

                /// <summary>
                /// Champ landscape.
                /// </summary>
                private bool landscape = false;

            #endregion

        #endregion

        #region Constructeurs

            /// <summary>
            /// Constructeur de SelectPrinterViewModel
            /// </summary>
            /// <param name="logger">Logger</param>
            [ImportingConstructor]
            public SelectPrinterViewModel(ILoggerFacade logger)
            {
                this.logger = logger;

                printersService = ServiceLocator.Current.GetInstance<IPrintersService>();

                DefinePrintPropertiesCommand = new DelegateCommand(definePrintProperties);

                ValidateCommand = new DelegateCommand(validate);
                CancelCommand = new DelegateCommand(cancel);
            }

        #endregion

        #region Méthodes

            #region Public

                /// <summary>
                /// Propriété Message.
                /// </summary>
                public IPrintProcessingMessage Message
                {
                    set
                    {
                        if (value == null) throw new ArgumentNullException("value", Messages.ArgumentException_IsNull);
                        if (!(value is PrintProcessingSelectPrinterMessage)) throw new ArgumentException(Messages.ArgumentException_InvalidType, "value");

                        this.selectPrinterMessage = value as PrintProcessingSelectPrinterMessage;

                        installedPrinters = printersService.GetInstalledPrinters();

                        if (selectPrinterMessage.PrinterName != "")
                        {
                            this.PrinterName = selectPrinterMessage.PrinterName;
                            this.printProperties = selectPrinterMessage.PrintProperties;
                        }
                        else if (Global.Configuration.DefaultPrinterName != "")
                        {
                            this.PrinterName = Global.Configuration.DefaultPrinterName;
                            this.printProperties = Global.Configuration.DefaultPrintProperties == null ? null : (byte[])Global.Configuration.DefaultPrintProperties.Clone();
                        }

                        // A name that came from the message or from the saved configuration is
                        // replaced when it is empty or no longer installed. The system default
                        // printer is tried first, then the first installed printer. If the system
                        // reports no default and the installed list is empty, indexing [0] throws.
                        if (this.PrinterName == "" || !printersService.IsPrinterInstalled(this.PrinterName))
                        {
                            string defaultPrinterName = printersService.GetDefaultPrinter();
                            if (defaultPrinterName == "") this.PrinterName = installedPrinters[0]; else this.PrinterName = defaultPrinterName;
                            // Settings that came with the message or the configuration belonged to
                            // the printer just replaced, so they are dropped and the new printer's
                            // defaults are read below.
                            this.printProperties = null;
                        }
                        logger.Log(String.Format("\tPrinterName : {0}", this.PrinterName), Category.Info, Priority.Low);

                        if (this.printProperties == null)
                        {
                            try
                            {
                                this.printProperties = printersService.GetDefaultPrinterConfiguration(this.PrinterName);
                            }
                            catch
                            {
                            }
                        }

                        this.Pages = selectPrinterMessage.Pages.Trim();
                        
                        if (this.printProperties == null)
                        {
                            this.Copies = 1;
                            this.CopiesCollate = false;
                            this.Portrait = true;
                        }
                        else
                        {
                            // Copies, collation and orientation are read back from the settings
                            // buffer. Each setter then writes the same value into the buffer
                            // again.
                            getPropertiesFromPrintProperties();
                        }

                        // Values carried by the message override the printer settings. -1 means
                        // "not specified". For orientation, 1 selects portrait and any other value
                        // selects landscape.
                        if (selectPrinterMessage.Orientation != -1)
                        {
                            this.Portrait = (selectPrinterMessage.Orientation == 1);
                        }

                        // Paper size is written into the settings only when a standard size is
                        // given (PaperSize other than -1) or both custom dimensions are given; a
                        // custom size with only a width or only a length is ignored. The buffer is
                        // handed over even when it is still null after the fallbacks above.
                        if (selectPrinterMessage.PaperSize != -1 || (selectPrinterMessage.PaperWidth != -1 && selectPrinterMessage.PaperLength != -1))
                        {
                            printersService.SetPaperSizeToDevMode(printProperties, selectPrinterMessage.PaperSize, selectPrinterMessage.PaperWidth, selectPrinterMessage.PaperLength);
                        }

                        if (selectPrinterMessage.Copies != -1)
                        {
                            this.Copies = selectPrinterMessage.Copies;
                        }

                        this.automaticActualPrinting = Global.Configuration.AutomaticActualPrinting;
                        // Opening from a screen (empty ProcedureName) while holding CTRL turns off
                        // automatic printing for this opening only. The saved configuration
                        // changes only if the user validates, or cancels with the box unchecked.
                        if (selectPrinterMessage.Context.ProcedureName == "" && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)) // Si depuis un écran (procedureName = "") et que la touche CTRL est enfoncée, on n'imprime pas automatiquement.
                        {
                            this.automaticActualPrinting = false;
                        }
                    }
                }

                /// <summary>
                /// Propriété UserIsPrompted.
                /// </summary>
                public bool UserIsPrompted
                {
                    get
                    {
                        // The prompt is skipped only when opened from a screen with automatic
                        // printing on. Reading this property in that case has a side effect:
                        // validate() runs and may save the configuration.
                        bool userIsPrompted = (selectPrinterMessage.Context.ProcedureName != "" || !AutomaticActualPrinting); // Si l'utilisateur doit être inviter à sélectionner une imprimante (validation + impression automatique).
                        
                        // En automatique, on valide quand même les informations entrées.
                        if (!userIsPrompted) validate();

                        return userIsPrompted;
                    }
                }

                /// <summary>
                /// Propriété Document.
                /// </summary>
                public string Document
                {
                    get { return selectPrinterMessage.Document; }
                }

                /// <summary>
                /// Propriété Printers.
                /// </summary>
                public List<string> Printers
                {
                    get { return installedPrinters; }
                }

                /// <summary>
                /// Propriété PrinterName.
                /// </summary>
                public string PrinterName
                {
                    get
                    {
                        return this.printerName;
                    }
                    set
                    {
                        // Switching printers loads the new printer's default settings, then writes
                        // the current copies, collation and orientation into them, so the user's
                        // choices carry over. If reading fails, the settings become null and later
                        // setters stop writing into them.
                        if (printerName != value)
                        {
                            try
                            {
                                this.printProperties = printersService.GetDefaultPrinterConfiguration(value);
                                setPrintPropertiesFromProperties();
                            }
                            catch
                            {
                                this.printProperties = null;
                            }
                        }
                        // The field is assigned and the change is raised even when the name is
                        // unchanged.
                        this.printerName = value;
                        RaisePropertyChanged(() => PrinterName);
                    }
                }

                /// <summary>
                /// Commande DefinePrintPropertiesCommand.
                /// </summary>
                public ICommand DefinePrintPropertiesCommand { get; private set; }

                /// <summary>
                /// Propriété AutomaticActualPrinting.
                /// </summary>
                public bool AutomaticActualPrinting
                {
                    get
                    {
                        return this.automaticActualPrinting;
                    }
                    set
                    {
                        automaticActualPrinting = value;
                        RaisePropertyChanged(() => AutomaticActualPrinting);
                    }
                }

                /// <summary>
                /// Propriété AutomaticActualPrintingVisibility.
                /// </summary>
                public Visibility AutomaticActualPrintingVisibility
                {
                    get
                    {
                        return (selectPrinterMessage.Context.ProcedureName == "" ? Visibility.Visible : Visibility.Collapsed); // Visible uniquement depuis un écran.
                    }
                }

                /// <summary>
                /// Propriété Pages.
                /// </summary>
                public string Pages
                {
                    get
                    {
                        return this.pages;
                    }
                    set
                    {
                        // A null value throws here. The value set from the message is already
                        // trimmed, and it is trimmed again here.
                        this.pages = value.Trim();
                        RaisePropertyChanged(() => Pages);

                        // Only one flag is set, and the opposite flag keeps its previous value. No
                        // change notification is raised for PrintAll or PrintPages on this path,
                        // unlike their own setters.
                        if (this.pages == String.Empty)
                        {
                            this.printAll = true;
                        }
                        else
                        {
                            this.printPages = true;
                        }
                    }
                }

                /// <summary>
                /// Propriété PrintAll.
                /// </summary>
                public bool PrintAll
                {
                    get
                    {
                        return this.printAll;
                    }
                    set
                    {
                        // PrintAll and PrintPages are kept mutually exclusive. Both notifications
                        // are raised so a pair of radio buttons stays in step.
                        this.printAll = value;
                        this.printPages = !value;
                        RaisePropertyChanged(() => PrintAll);
                        RaisePropertyChanged(() => PrintPages);
                    }
                }

                /// <summary>
                /// Propriété PrintPages.
                /// </summary>
                public bool PrintPages
                {
                    get
                    {
                        return this.printPages;
                    }
                    set
                    {
                        this.printPages = value;
                        this.printAll = !value;
                        RaisePropertyChanged(() => PrintPages);
                        RaisePropertyChanged(() => PrintAll);
                    }
                }

                /// <summary>
                /// Propriété Copies.
                /// </summary>
                public short Copies
                {
                    get
                    {
                        return this.copies;
                    }
                    set
                    {
                        this.copies = value;
                        // Each setting is written into the printer settings buffer as soon as it
                        // changes, so the buffer stored by validate() always matches what the
                        // dialog shows.
                        if (this.printProperties != null) printersService.SetCopiesToDevMode(this.printProperties, value);
                        RaisePropertyChanged(() => Copies);
                    }
                }

                /// <summary>
                /// Propriété CopiesCollate.
                /// </summary>
                public bool CopiesCollate
                {
                    get
                    {
                        return this.copiesCollate;
                    }
                    set
                    {
                        this.copiesCollate = value;
                        if (this.printProperties != null) printersService.SetCopiesCollateToDevMode(this.printProperties, value);
                        RaisePropertyChanged(() => CopiesCollate);
                    }
                }

                /// <summary>
                /// Propriété Portrait.
                /// </summary>
                public bool Portrait
                {
                    get
                    {
                        return this.portrait;
                    }
                    set
                    {
                        this.portrait = value;
                        // Landscape is always the opposite of Portrait. The buffer receives the
                        // portrait flag in both setters.
                        this.landscape = !value;
                        if (this.printProperties != null) printersService.SetOrientationToDevMode(this.printProperties, portrait);
                        RaisePropertyChanged(() => Portrait);
                        RaisePropertyChanged(() => Landscape);
                    }
                }

                /// <summary>
                /// Propriété Landscape.
                /// </summary>
                public bool Landscape
                {
                    get
                    {
                        return this.landscape;
                    }
                    set
                    {
                        this.landscape = value;
                        this.portrait = !value;
                        if (this.printProperties != null) printersService.SetOrientationToDevMode(this.printProperties, portrait);
                        RaisePropertyChanged(() => Landscape);
                        RaisePropertyChanged(() => Portrait);
                    }
                }

                /// <summary>
                /// Commande ValidateCommand.
                /// </summary>
                public ICommand ValidateCommand { get; private set; }

                /// <summary>
                /// Commande CancelCommand.
                /// </summary>
                public ICommand CancelCommand { get; private set; }

            #endregion

            #region Privé

                /// <summary>
                /// Définition les propriétés d'impression.
                /// </summary>
                void definePrintProperties()
                {
                    // The dialog edits a local reference. The field is replaced, and the dialog
                    // values are refreshed from it, only when the printer dialog reports
                    // acceptance.
                    byte[] localPrintProperties = this.printProperties;

                    if (printersService.ShowPrinterConfigurationDialogBox(this.printerName, ref localPrintProperties))
                    {
                        this.printProperties = localPrintProperties;
                        getPropertiesFromPrintProperties();
                    }
                }

                /// <summary>
                /// Obtient les propriétés d'impression depuis les propriétés.
                /// </summary>
                void getPropertiesFromPrintProperties()
                {
                    if (printProperties != null)
                    {
                        this.Copies = printersService.GetCopiesFromDevMode(this.printProperties);
                        this.CopiesCollate = printersService.GetCopiesCollateFromDevMode(this.printProperties);
                        this.Portrait = printersService.GetOrientationFromDevMode(this.printProperties);
                    }
                }

                /// <summary>
                /// Met les propriétés d'impression depuis les propriétés.
                /// </summary>
                void setPrintPropertiesFromProperties()
                {
                    if (printProperties != null)
                    {
                        printersService.SetCopiesToDevMode(this.printProperties, this.Copies);
                        printersService.SetCopiesCollateToDevMode(this.printProperties, this.CopiesCollate);
                        printersService.SetOrientationToDevMode(this.printProperties, this.Portrait);
                    }
                }

                /// <summary>
                /// Méthode Valide l'impression.
                /// </summary>
                void validate()
                {
                    this.selectPrinterMessage.PrinterName = this.PrinterName;
                    this.selectPrinterMessage.PrintProperties = this.printProperties;
                    this.selectPrinterMessage.Pages = this.Pages;
                    
                    bool isModified = false;

                    // The choice is saved as the new default when no default exists, the printer
                    // changed, or settings appeared or differ. The settings are compared byte by
                    // byte, since the dialog works on a copy of the configured buffer.
                    if (Global.Configuration.DefaultPrinterName.Trim() == "" || Global.Configuration.DefaultPrinterName != this.PrinterName)
                    {
                        isModified = true;
                    }
                    else if (Global.Configuration.DefaultPrintProperties == null && this.printProperties != null)
                    {
                        isModified = true;
                    }
                    else if (this.printProperties != null && Global.Configuration.DefaultPrintProperties != null && !this.printProperties.SequenceEqual(Global.Configuration.DefaultPrintProperties))
                    {
                        isModified = true;
                    }
                    // The automatic-printing preference is persisted only when the dialog was
                    // opened from a screen, the same condition under which its checkbox is
                    // visible.
                    if (selectPrinterMessage.Context.ProcedureName == "" && Global.Configuration.AutomaticActualPrinting != this.automaticActualPrinting) // Si depuis un écran (procedureName = "") et que l'on modifie cette valeur, on doit la sauvegarder.
                    {
                        isModified = true;
                    }
                    if (isModified)
                    {
                        // All three defaults are written together, so a change to any one of them
                        // also saves the current values of the others.
                        Global.Configuration.DefaultPrinterName = this.PrinterName;
                        Global.Configuration.DefaultPrintProperties = this.printProperties;
                        Global.Configuration.AutomaticActualPrinting = this.automaticActualPrinting;
                        Global.Configuration.Save();
                    }
                }

                /// <summary>
                /// Méthode Annule l'impression.
                /// </summary>
                void cancel()
                {
                    // Clearing the printer name and pages in the message signals cancellation to
                    // whoever reads it after the dialog closes.
                    this.selectPrinterMessage.PrinterName = "";
                    this.selectPrinterMessage.PrintProperties = null;
                    this.selectPrinterMessage.Pages = "";

                    // On cancel, only a change that turns automatic printing off is saved. A
                    // change that turns it on is discarded.
                    if (selectPrinterMessage.Context.ProcedureName == "" && Global.Configuration.AutomaticActualPrinting != this.automaticActualPrinting && !this.automaticActualPrinting) // Si annule et que l'impression automatique a été décochée, on enregistre cette valeur.
                    {
                        Global.Configuration.AutomaticActualPrinting = this.automaticActualPrinting;
                        Global.Configuration.Save();
                    }
                }

            #endregion

        #endregion
    }

    /// <summary>
    /// Classe SelectPrinterView
    /// </summary>
    [Export("PrintProcessingSelectPrinterMessage", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SelectPrinterView : MahApps.Metro.Controls.MetroWindow
    {
        public SelectPrinterView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
