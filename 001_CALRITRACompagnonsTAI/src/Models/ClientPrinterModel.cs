namespace CALRITRA.Compagnons.TAI.Models
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.ComponentModel.Composition;
    using Microsoft;
    using Microsoft.Practices.Prism.Events;
    using CALRITRA.Compagnons.TAI.Interfaces;
    using CALRITRA.Compagnons.TAI.Events;

    /// <summary>
    /// Classe que gèrer les opérations sur les imprimantes côté client.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IClientPrinterModel))]
    public class ClientPrinterModel : CALRITRA.Compagnons.Framework.ClientModel, IClientPrinterModel, IDisposable
    {
        private readonly IPrintersService printersService;
        private readonly IEventAggregator eventAggregator;
        
        private Task installationTask = null;
        private Progress<ClientPrinterInstallProgress> installationProgress;
        private CancellationTokenSource cancellationTokenSource;

        [ImportingConstructor]
        public ClientPrinterModel(
            IPrintersService printersService,
            IEventAggregator eventAggregator)
        {
            this.printersService = printersService;
            this.eventAggregator = eventAggregator;

            // Progress<T> captures the synchronization context current at construction, so
            // ProgressChanged runs on that context, such as the UI thread.
            installationProgress = new Progress<ClientPrinterInstallProgress>();
            installationProgress.ProgressChanged += install_ProgressChanged;
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Implementation de IDisposable
        /// Assure que les objets sont correctement disposés.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Libère les ressources de l'objet : abonnement à la progression et source d'annulation.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // From the finalizer nothing is touched, since the referenced objects may already have
            // been finalized.
            if (disposing)
            {
                if (installationProgress != null)
                {
                    installationProgress.ProgressChanged -= install_ProgressChanged;
                    installationProgress = null;
                }

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// Destructeur.
        /// Sert de filet de sécurité, au cas où Dispose ne serait pas appelé.
        /// </summary>
        ~ClientPrinterModel()
        {
            // Ne pas écrire du code qui s'appuie sur le destructeur, car 
            // il n'y a pas de garantie qu'il soit appelé un jour.
            Dispose(false);
        }
        
        /// <summary>
        /// Démarre l'installation client de l'imprimante passée en argument
        /// </summary>
        /// <param name="printerName">Nom Windows de l'imprimante à installer</param>
        /// <returns>Tâche en cours</returns>
        public Task InstallAsync(String printerName)
        {
            // Whitespace-only names are rejected as well.
            if (printerName == null || printerName.Trim() == "") 
            {
                throw new ArgumentException(Localization.Messages.ArgumentException_IsNullOrEmpty, "printerName");
            }

            // One installation at a time per instance; with the NonShared policy each importer
            // gets its own instance, so the limit does not span importers.
            if (this.installationTask != null && !this.installationTask.IsCompleted) 
            {
                throw new Exception(Localization.Messages.ClientPrinter_InstallationAlreadyRunning);
            }

            if (cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
            }

            return this.installationTask = this.printersService.InstallClientPrinterAsync(printerName, cancellationTokenSource.Token, installationProgress);
        }

        /// <summary>
        /// Gère l'affichage de la progression de l'installation d'une imprimante client.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void install_ProgressChanged(object sender, ClientPrinterInstallProgress e)
        {
            // A report can be handled before the field holds the task; it is then published
            // unchanged.
            if (this.installationTask != null) 
            {
                if (this.installationTask.IsFaulted)
                {
                    // Exception is an AggregateException: the title takes the first inner message,
                    // and the comments take the full text with all inner exceptions.
                    e.Title = this.installationTask.Exception.InnerException.Message;
                    e.Comments = this.installationTask.Exception.ToString();
                    e.Error = true;
                }
                else if (this.installationTask.IsCanceled)
                {
                    // Cancellation is reported without the error flag.
                    e.Title = Localization.Messages.ClientPrinter_InstallationCanceled;
                    e.Comments = "";
                    e.Error = false;
                }

                // IsCompleted is also true when the task faulted or was canceled.
                if (this.installationTask.IsCompleted)
                {
                    // The task is cleared here, when a report arrives after it has completed;
                    // InstallAsync also accepts a new installation once the task has completed.
                    this.installationTask = null;
                }
            }

            //Publie l'évenement
            this.eventAggregator.GetEvent<ClientPrinterInstallEvent>().Publish(e);
        }

        /// <summary>
        /// Aboti l'installation en cours.
        /// </summary>
        public void AbortInstall()
        {
            if(cancellationTokenSource != null)
            {
                // With true, the first exception thrown by a registered callback propagates at
                // once and the remaining callbacks are skipped.
                cancellationTokenSource.Cancel(true);
            }
        }

    }
}
