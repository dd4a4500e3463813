using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CALRITRA.Compagnons.Framework;
using CALRITRA.Compagnons.Framework.Security;
using CALRITRA.Compagnons.TAI;
using CALRITRA.Compagnons.TAI.Events;
using CALRITRA.Compagnons.TAI.Interfaces;
using CALRITRA.Compagnons.TAI.Localization;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;
using DirectoryServices = System.DirectoryServices.AccountManagement;

namespace CALRITRA.Compagnons.TAI.Models
{
    /// <summary>
    /// Implemente le service de processing principal coté client, utilisé par l'application cliente avec interface graphique
    /// </summary>
    [Export(typeof(IPrintProcessingService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PrintProcessingService : IPrintProcessingService, IDisposable
    {
        #region Champs privés
        /// <summary>
        /// Réponse attendue du client
        /// </summary>
        private TaskCompletionSource<IPrintProcessingMessage> taskWaitingClientMessage;

        /// <summary>
        /// Agrégateur d'événements
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Tâche de fond
        /// </summary>
        private Task processTask;

        /// <summary>
        /// Annulation de la tâche de fond
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Utilisateur ayant lancé le service
        /// </summary>
        private string userServiceLauncher;

        /// <summary>
        /// URI du service serveur
        /// </summary>
        private string uriServerService;

        /// <summary>
        /// Compte d'execution local
        /// </summary>
        private string localSecurityContextAccount;

        /// <summary>
        /// Mot de passe d'execution local
        /// </summary>
        private SecureString localSecurityContextPassword;

        /// <summary>
        /// Contexte des messages du travail d'impression en cours
        /// </summary>
        private IPrintPocessingMessageContext messageContext;

        /// <summary>
        /// Une action d'impression a été effectuée
        /// </summary>
        private bool printingActionPerformed;

        /// <summary>
        /// Propriétés d'impression actuelles
        /// </summary>
        private byte[] actualPrintProperties;

        /// <summary>
        /// Impersonation en cours
        /// </summary>
        private Impersonator impersonator;

        /// <summary>
        /// Fichiers à traiter
        /// </summary>
        private readonly Queue<string> fileNames = new Queue<string>();

        /// <summary>
        /// Tâches en attente d'un fichier à traiter
        /// </summary>
        private readonly Queue<TaskCompletionSource<string>> tasksWaitingFiles = new Queue<TaskCompletionSource<string>>();

        /// <summary>
        /// Verrou des messages
        /// </summary>
        private readonly object lockMessages = new object();

        /// <summary>
        /// Verrou des paramètres
        /// </summary>
        private readonly object lockParameters = new object();

        /// <summary>
        /// Impression définitive locale
        /// </summary>
        private ActualPrintingMode? localActualPrinting = null;

        /// <summary>
        /// Date et heure du dernier travail d'impression
        /// </summary>
        private DateTime dateTimeLastPrintingJob = new DateTime(1900, 1, 1);

        /// <summary>
        /// Nom de l'imprimante actuelle
        /// </summary>
        private string actualPrinterName = "";

        /// <summary>
        /// Pages à imprimer actuelles
        /// </summary>
        private string actualPrintPages = "";

        /// <summary>
        /// Compteur de pages imprimées
        /// </summary>
        private int actualPrintPageCount = 1;
        #endregion

        #region Constructeurs
        /// <summary>
        /// Constructeur avec spécification des paramètres d'execution
        /// </summary>
        /// <param name="eventAggregator">Agrégateur d'événements</param>
        [ImportingConstructor]
        public PrintProcessingService(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            // Replaced by StartBackgroundProcessing after an abort, so procedures in a restarted
            // loop do not see the earlier cancellation request.
            cancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        #region Méthodes IDisposable
        /// <summary>
        /// Libère les ressources externes
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Libère les ressources externes
        /// </summary>
        /// <param name="disposing">True pour libérer tous les ressources; false sinon</param>
        private void Dispose(bool disposing)
        {
            // Only managed resources are released. The finalizer passes false and so does nothing.
            if (disposing)
            {
                // Libérer les ressources managées
                
                // -- Traitement interrompu
                if (processTask != null
                        && processTask.Status != TaskStatus.RanToCompletion
                        && processTask.Status != TaskStatus.Canceled
                        && processTask.Status != TaskStatus.Faulted)
                {
                    // Interruption
                    AbortBackgroundProcessing();
                }
                
                // -- Annulation
                if (cancellationTokenSource != null)
                {
                    // Nulled so AbortBackgroundProcessing skips Cancel afterwards.
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }

                // -- Sécurité et impersonification
                if (localSecurityContextPassword != null)
                {
                    // This SecureString was handed over by SetServiceParameters and belongs to the
                    // service.
                    localSecurityContextPassword.Dispose();
                }
            }
        }

        /// <summary>
        /// Destructeur
        /// </summary>
        ~PrintProcessingService()
        {
            // Ne changez pas ce code. Placez le code de nettoyage dans Dispose(bool disposing) ci-dessus.
            Dispose(false);
        }
        #endregion

        #region Méthodes publiques
        /// <summary>
        /// Fournit un nom de fichier à traiter
        /// </summary>
        /// <param name="fileName">Nom du fichier</param>
        public void PostFileToProcess(string fileName)
        {
            TaskCompletionSource<string> tcs = null;

            // Verouillage
            lock (fileNames)
            {
                // Déjà traité
                if (fileNames.Contains(fileName)) return;
                
                // Tâche locale en attente
                if (tasksWaitingFiles.Count > 0)
                {
                    // A waiting reader receives the name directly and the name never enters the
                    // queue. tasksWaitingFiles is guarded by the same fileNames lock.
                    tcs = tasksWaitingFiles.Dequeue();
                }
                
                // Enregistrement en attente d'une tâche locale
                else fileNames.Enqueue(fileName);
            }

            // Avec tâche locale: délivrance
            if (tcs != null) tcs.TrySetResult(fileName);
        } // PostFileToProcess

        /// <summary>
        /// Lit un nom de fichier à traiter
        /// </summary>
        /// <returns>Nom du fichier</returns>
        private Task<string> getFileToProcess()
        {
            // Only process calls this, and it waits on Result before calling again, so at most one
            // waiter is pending at a time.
            lock (fileNames)
            {
                if (fileNames.Count > 0)
                {
                    // Sortie sans attente
                    return Task.FromResult(fileNames.Dequeue());
                }
                else
                {
                    // Avec attente
                    var tcs = new TaskCompletionSource<string>();
                    tasksWaitingFiles.Enqueue(tcs);
                    return tcs.Task;
                }
            }
        } // getFileToProcess
        
        /// <summary>
        /// Fournit une réponse synchrone du serveur
        /// </summary>
        /// <param name="message">Message de réponse</param>
        public void PostReply(IPrintProcessingMessage message)
        {
            lock (lockMessages)
            {
                // Erreur : pas de réponse attendue
                if (taskWaitingClientMessage == null && message != null)
                    throw new InvalidOperationException(Messages.PrintProcessing_NoResponseExpected);

                // Délivrance de la réponse attendue
                if (taskWaitingClientMessage != null)
                {
                    taskWaitingClientMessage.TrySetResult(message);
                    // Clearing the waiter makes a second reply to the same question throw.
                    taskWaitingClientMessage = null;
                }
            }
        } // PostReply

        /// <summary>
        /// Demande synchrone d'information à l'utilisateur en attendant la réponse
        /// </summary>
        /// <param name="message">Demande de réponse</param>
        /// <returns>Réponse</returns>
        private IPrintProcessingMessage askClient(IPrintProcessingMessage message)
        {
            TaskCompletionSource<IPrintProcessingMessage> waitingClientMessage;
            lock (lockMessages)
            {
                // Définition du résultat attendu par l'expéditeur
                taskWaitingClientMessage = new TaskCompletionSource<IPrintProcessingMessage>();
                waitingClientMessage = taskWaitingClientMessage;

                // Emprunt du contexte de sécurité
                cancelImpersonation();

                // Publication de la notification
                eventAggregator.GetEvent<CompositePresentationEvent<IPrintProcessingMessage>>().Publish(message);

                // Restitution du contexte de sécurité
                impersonate();
            }

            // Attente client
            return waitingClientMessage.Task.ContinueWith(t =>
            {
                // Notification réponse expédition
                if (t.Result != null)
                {
                    t.Result.ExpectedReply = false;
                    notifyClient(t.Result);
                }
                
                // Sortie avec la valeur
                return t.Result;
            }).Result;
        } // askClient

        /// <summary>
        /// Notification asynchrone de message à l'utilisateur
        /// </summary>
        /// <param name="message">Message notifié</param>
        private void notifyClient(IPrintProcessingMessage message)
        {
            // Emprunt du contexte de sécurité
            cancelImpersonation();

            // Publication de la notification
            eventAggregator.GetEvent<CompositePresentationEvent<IPrintProcessingMessage>>().Publish(message);

            // Restitution du contexte de sécurité
            impersonate();
        } // notifyClient

        /// <summary>
        /// Impersonation d'un utilisateur défini dans la sécurité
        /// </summary>
        private void impersonate()
        {
            // Paramètres d'impersonation
            string securityContextAccount = "";
            string securityContextPassword = "";
            lock (lockParameters)
            {
                // A local account set through SetServiceParameters wins; otherwise the account
                // from the server configuration is used.
                securityContextAccount = (localSecurityContextAccount != null ? localSecurityContextAccount : Moteur.SecurityContextAccount);
                if (localSecurityContextAccount == null)
                {
                    // The server password arrives encrypted and is decrypted here. An empty value
                    // stays empty.
                    securityContextPassword = Moteur.SecurityContextPassword == "" ? "" :
                        Encryption.Decrypt(Moteur.SecurityContextPassword, "<password-decryption-key>");
                }
                else if (localSecurityContextPassword != null)
                {
                    IntPtr ptrPassword = IntPtr.Zero;
                    try
                    {
                        // The SecureString is copied to unmanaged memory to build the managed
                        // string Impersonator takes. The unmanaged copy is zeroed and freed in
                        // finally.
                        ptrPassword = Marshal.SecureStringToGlobalAllocUnicode(localSecurityContextPassword);
                        securityContextPassword = Marshal.PtrToStringUni(ptrPassword);
                    }
                    finally
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(ptrPassword);
                    }
                }
            }

            // Annulation de l'impersonation le cas échéant
            if (impersonator != null)
            {
                // Same account, empty domain and same password: the current impersonation is kept,
                // so repeated notifications do not log on again.
                if (impersonator.IsEqual(securityContextAccount, "", securityContextPassword)) return;
                else impersonator.Dispose();
            }
            
            // Mise en place de l'impersonation le cas échéant
            if (!string.IsNullOrWhiteSpace(securityContextAccount))
            {
                impersonator = new Impersonator(securityContextAccount, "", securityContextPassword);
            }
        } // impersonate

        /// <summary>
        /// Annulation de l'impersonation d'un utilisateur
        /// </summary>
        private void cancelImpersonation()
        {
            // Annulation de l'impersonation le cas échéant
            if (impersonator != null)
            {
                // Cleared so that the next impersonate creates a new Impersonator instead of
                // comparing against a disposed one.
                impersonator.Dispose();
                impersonator = null;
            }
        } // cancelImpersonation

        /// <summary>
        /// Définition des paramètres d'execution
        /// </summary>
        /// <param name="uriServerService">URI du service serveur</param>
        /// <param name="securityContextAccount">Compte d'execution du service client</param>
        /// <param name="securityContextPassword">Mot de passe d'execution du service client</param>
        /// <param name="actualPrinting">Impression définitive: aucune, impression de procedures avec notification dédiée, impression du PDF résultat final ; null pour conserver la valeur actuelle</param>
        public void SetServiceParameters(
            string uriServerService,
            string securityContextAccount,
            SecureString securityContextPassword,
            ActualPrintingMode? actualPrinting)
        {
            // Guarded by lockParameters because impersonate, process and getServerConfiguration
            // read these fields from the background thread.
            lock (lockParameters)
            {
                this.uriServerService = uriServerService;
                localSecurityContextAccount = securityContextAccount;
                if (localSecurityContextPassword != null)
                {
                    localSecurityContextPassword.Dispose();
                    localSecurityContextPassword = null;
                }
                // The service keeps the caller's SecureString and disposes it on the next call or
                // in Dispose, so the caller must not dispose it.
                if (securityContextPassword != null)
                {
                    localSecurityContextPassword = securityContextPassword;
                }
                // Null makes every following job use the server's ActualPrinting.
                localActualPrinting = actualPrinting;
            }
        } // SetServiceParameters
        
        /// <summary>
        /// Démarre le traitement en tâche de fond
        /// </summary>
        public void StartBackgroundProcessing()
        {
            if (string.IsNullOrEmpty(uriServerService))
                throw new ArgumentException("uriServerService", Messages.ArgumentException_IsNullOrEmpty);

            // A second start while a task exists does nothing. AbortBackgroundProcessing clears
            // processTask so the service can be started again.
            if (processTask != null) return;
            if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
            }
            // Captured on the calling thread before the task starts and before any impersonation.
            // This is the account checked by VerifyUsageRights.
            userServiceLauncher = System.Environment.UserName;
            // LongRunning hints the scheduler to give the loop its own thread, since it blocks on
            // Result while waiting for files and user replies.
            processTask = Task.Factory.StartNew(() => process(), TaskCreationOptions.LongRunning);
        } // StartBackgroundProcessing
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Tâche de fond synchrone
        /// </summary>
        private void process()
        {
            string _file;

            try
            {
                // An empty or null name ends the loop; AbortBackgroundProcessing posts "" for
                // this. When names are still queued, "" lands behind them, so those files are
                // processed first.
                while (!string.IsNullOrEmpty(_file = getFileToProcess().Result))
                {
                    var actionPreformed = false;
                    var repeatProcedure = false;
                    do
                    {
                        repeatProcedure = false;
                        // A fresh message context per attempt, so a retry carries no procedure
                        // name, document count or variables over from the failed attempt.
                        messageContext = new PrintProcessingMessageContext(_file);
                        Exception exception = null;
                        TravailImpression printJob = null;
                        string directory = "";
                        string filename = "";
                        try
                        {
                            directory = Path.GetDirectoryName(_file);
                            filename = Path.GetFileNameWithoutExtension(_file);

                            // Skip if EMF content isn't present
                            notifyClient(new PrintProcessingReportMessage(
                                messageContext,
                                PrintProcessingReportMessage.ReportType.PrintingStarted,
                                String.Format(Messages.PrintProcessing_NewPrinting, filename)));
                            // The .emf file with the same base name holds the content. A
                            // zero-length file counts as missing, and the job is then dropped
                            // without running any procedure or asking the user.
                            string pdfFile = directory + "\\" + filename + ".emf";
                            if (!File.Exists(pdfFile) || new FileInfo(pdfFile).Length == 0)
                            {
                                // Empty complete printing jobber (exported but without EMF content)
                                foreach (string empty in Directory.GetFiles(directory, filename + ".*", SearchOption.TopDirectoryOnly))
                                {
                                    File.Delete(empty);
                                }
                                // In a do-while, continue jumps to the condition. repeatProcedure
                                // is still false, so the retry loop ends and skips the error
                                // prompt and the deletion step below. That is why the files are
                                // deleted here.
                                continue;
                            }
                            
                            // Get configuration
                            notifyClient(new PrintProcessingReportMessage(
                                messageContext,
                                PrintProcessingReportMessage.ReportType.ContentReading,
                                String.Format(Messages.PrintProcessing_GetConfiguration, uriServerService)));
                            getServerConfiguration();
                            
                            // Impersonation from credentials
                            // After to correctly process UNC names
                            impersonate();
                            
                            // Open printing jobber
                            notifyClient(new PrintProcessingReportMessage(
                                messageContext,
                                PrintProcessingReportMessage.ReportType.ContentReading,
                                String.Format(Messages.PrintProcessing_OpenPrintintJob, filename)));
                            printJob = new TravailImpression(directory, filename);
                            messageContext.PrintingDateTime = printJob.DateHeure;
                            messageContext.PrintingName = printJob.Nom;
                            messageContext.PrintingUser = printJob.Utilisateur;
                            
                            // Process printing jobber using specified procedures
                            actionPreformed = false;
                            // Set by procedure_ActionEnded and procedure_InteractionRequested
                            // while procedures run, and read below for ActionPerformedOnly mode.
                            printingActionPerformed = false;
                            // -- Procedures automatiques
                            foreach (var procedure in Moteur
                                    .ProceduresTraitement
                                    .Values
                                    .Where(p => p.Active && p.Conditions.Count() > 0)
                                    .OrderBy(p => p.Nom))
                            {
                                // Execution à partir du début du document
                                printJob.AllerAuDebut();
                                
                                // Gestion des evenements 
                                connectProcedureEvents(procedure);

                                // Process
                                try
                                {
                                    if (procedure.Executer(printJob)) actionPreformed = true;
                                }
                                finally
                                {
                                    // Inhibition des evenements 
                                    disconnectProcedureEvents(procedure);
                                }
                            }
                            
                            // -- Proposition procedures manuelles
                            var proceduresNom = Moteur
                                .ProceduresTraitement
                                .Values
                                .Where(p => p.Active && p.Conditions.Count() == 0)
                                .Select(p => p.Nom)
                                .ToList();
                            if (proceduresNom.Count > 0)
                            {
                                // Proposition
                                var message = new PrintProcessingSelectProceduresMessage(messageContext);
                                proceduresNom.ForEach(p => message.Procedures.Add(new PrintProcessingSelectProceduresMessage.TargetProcedure(p)));
                                // The reply marks each offered procedure Targeted or not. Only
                                // targeted ones run, in the order of the reply.
                                message = askClient(message) as PrintProcessingSelectProceduresMessage;
                                if (message == null) break;

                                // Sélection des procedures manuelles
                                foreach (var targetProcedure in message.Procedures.Where(tp => tp.Targeted))
                                {
                                    var procedure =
                                        Moteur.ProceduresTraitement.Values.Where(p => p.Nom == targetProcedure.Name)
                                                .FirstOrDefault();
                                    // A selected name with no matching procedure is skipped.
                                    if (procedure == null) continue;

                                    // Execution à partir du début du document
                                    printJob.AllerAuDebut();
                                    
                                    // Gestion des evenements 
                                    connectProcedureEvents(procedure);

                                    // Process
                                    try
                                    {
                                        if (procedure.Executer(printJob)) actionPreformed = true;
                                    }
                                    finally
                                    {
                                        // Inhibition des evenements 
                                        disconnectProcedureEvents(procedure);
                                    }
                                }
                            }

                            // Search default printer (if perform procedure not found or failed)
                            bool localPrintingActionPerformed = false;
                            ActualPrintingMode actualPrintingMode;
                            lock (lockParameters)
                            {
                                // A value set through SetServiceParameters takes precedence over
                                // the server's ActualPrinting.
                                actualPrintingMode = (localActualPrinting.HasValue ? localActualPrinting.Value : Moteur.ActualPrinting);
                            }
                            // AllDocuments always prints the job. ProceduresFound prints only when
                            // no procedure's Executer returned true. ActionPerformedOnly prints
                            // only when no action reported PrintingPerformed and no printer prompt
                            // inside a procedure was answered with "nothing". Any other mode
                            // prints nothing.
                            switch (actualPrintingMode)
                            {
                                case ActualPrintingMode.Always:
                                    localPrintingActionPerformed = true;
                                    break;
                                case ActualPrintingMode.NoProcedurePerformed:
                                    localPrintingActionPerformed = !actionPreformed;
                                    break;
                                case ActualPrintingMode.NoPrintingPerformed:
                                    localPrintingActionPerformed = !printingActionPerformed;
                                    break;
                            }
                            if (localPrintingActionPerformed)
                            {
                                // If printer specified not equal to previous or time past is too long
                                if (actualPrinterName == "" || (printJob.DateHeure - dateTimeLastPrintingJob).TotalSeconds > 5) // 5 seconds
                                {
                                    var message = askClient(new PrintProcessingSelectPrinterMessage(messageContext)
                                    {
                                        Document = messageContext.PrintingName,
                                        Orientation = (printJob.Parametres.Orientation == TravauxImpression.OrientationImpression.Portrait ?
                                                    PrintProcessingSelectPrinterMessage.PrintingOrientation.Portrait
                                                    : PrintProcessingSelectPrinterMessage.PrintingOrientation.Landscape),
                                        PaperSize = printJob.Parametres.TaillePapier,
                                        PaperWidth = (short)printJob.Parametres.Largeur,
                                        PaperLength = (short)printJob.Parametres.Hauteur,
                                        Copies = printJob.Parametres.Copies
                                    }) as PrintProcessingSelectPrinterMessage;
                                    // A null reply sent by AbortBackgroundProcessing through
                                    // PostReply(null) leaves the retry loop through this break.
                                    // The job is still disposed in finally, but
                                    // dateTimeLastPrintingJob is not updated, no error prompt is
                                    // shown and the job's files are not deleted.
                                    if (message == null) break;
                                    actualPrinterName = message.PrinterName;

                                    // If printer specified different to "nothing"
                                    if (actualPrinterName != "")
                                    {
                                        // Update PrintTicket for all pages
                                        actualPrintProperties = message.PrintProperties;
                                        actualPrintPages = message.Pages;
                                        // Choosing a printer restarts the counter at 1. Choosing
                                        // "nothing" (an empty name) leaves properties, pages and
                                        // counter unchanged and prints nothing until the next
                                        // prompt.
                                        actualPrintPageCount = 1;
                                    }
                                }

                                // If printer specified different to "nothing"
                                if (actualPrinterName != "")
                                {
                                    var ps = ServiceLocator.Current.GetInstance<IPrintersService>();
                                    // The count returned by PrintPrintingJob is added to the
                                    // counter, so jobs printed without a new prompt continue where
                                    // the previous one stopped. Example: the counter is 1, the
                                    // first job adds 3, and the next job starts at 4.
                                    actualPrintPageCount += ps.PrintPrintingJob(actualPrinterName, actualPrintProperties, actualPrintPages, actualPrintPageCount, printJob);
                                }
                            }
                            // Updated for every job that reaches this point, printed or not, so
                            // the 5-second window is measured from the previous processed job.
                            dateTimeLastPrintingJob = printJob.DateHeure;
                        }
                        catch (AbortedPrintJobException)
                        {
                            // Traitement d'un seul document arrété: continuer le prochain document
                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }
                        finally
                        {
                            if (printJob != null)
                            {
                                printJob.Dispose();
                                printJob = null;
                            }
                        }

                        // Traitement exceptions
                        if (exception != null)
                        {
                            // Shown after printJob has been disposed in finally. Retry reruns the
                            // whole job from the EMF check, including the configuration fetch and
                            // all procedures. A null reply or any other choice ends the job and
                            // deletes its files.
                            var res = askClient(new PrintProcessingExceptionMessage(messageContext, exception)) as PrintProcessingExceptionMessage;
                            if (res != null
                                    && res.Result == PrintProcessingExceptionMessage.ExceptionResult.Retry)
                                repeatProcedure = true;
                        } // if (exception != null)
                        
                        // Effacement fichiers si pas de retraitement
                        if (!repeatProcedure)
                        {
                            // Effacer tous les fichiers de ce travail d'impression
                            try
                            {
                                // Both parts are known only once the path has been split; if that
                                // failed they stay empty and nothing is deleted. A failing delete
                                // stops deleting this job's remaining files and is ignored.
                                if (directory != "" && filename != "")
                                {
                                    foreach (string todelete in Directory.GetFiles(directory, filename + ".*", SearchOption.TopDirectoryOnly))
                                    {
                                        File.Delete(todelete);
                                    }
                                }
                            }
                            catch { /* Ignored */ }
                        } // if (!repeatProcedure)
                    } while (repeatProcedure);

                    // Pas de message de fin pour les travaux d'impression obsolètes
                    if (actionPreformed)
                    {
                        notifyClient(new PrintProcessingReportMessage(
                            messageContext,
                            PrintProcessingReportMessage.ReportType.PrintedProceduresIsEnded,
                            Messages.PrintProcessing_PrintingProcessed));
                    }
                } // for each file to process
            }
            finally
            {
                // Restitution du contexte de sécurité
                if (impersonator != null)
                {
                    impersonator.Dispose();
                    impersonator = null;
                }
            }
        } // process

        /// <summary>
        /// Interruption du traitement en tâche de fond
        /// </summary>
        public void AbortBackgroundProcessing()
        {
            if (processTask != null)
            {
                if (processTask.Status != TaskStatus.RanToCompletion
                        && processTask.Status != TaskStatus.Canceled
                        && processTask.Status != TaskStatus.Faulted)
                {
                    // Interruption douce
                    processTask.ContinueWith(task =>
                    {
                        // Runs once the loop has ended and clears processTask so
                        // StartBackgroundProcessing can start a new one.
                        processTask.Dispose();
                        processTask = null;
                    });
                    // Dernier fichier à traiter: pour arrêter l'attente en cours
                    PostFileToProcess("");
                    // Idem avec réponse serveur
                    PostReply(null);
                    // Demande de fermeture douce
                    if (cancellationTokenSource != null) cancellationTokenSource.Cancel();
                }
                else
                {
                    // Interruption complète
                    processTask.Dispose();
                    processTask = null;
                }
            }
        } // AbortBackgroundProcessing

        /// <summary>
        /// Obtient la configuration auprès du serveur
        /// </summary>
        private void getServerConfiguration()
        {
            // Hôte du serveur
            var host = "";
            // Only the host of uriServerService is used. Scheme, port and path come from the
            // endpoint configuration.
            lock (lockParameters) host = new Uri(uriServerService).Host;

            // Ouverture du service
            // Toutes les valeurs renvoyées ne sont valables qu'immédiatement après la connexion
            // Aussi, à chaque fois que l'on veut accéder à la base de données, on demande la configuration
            // au serveur
#pragma warning disable 168
            CALRITRA.Compagnons.TAI.ServerService.ServerServiceClient serverService = null;
            try
            {
                // Essai successif des points de terminaison configurés
                Exception lastException = null;
                var endpointNames = new List<string>();
                endpointNames.Add("");
                endpointNames.Add("ServerServiceHttpClient");
                endpointNames.Add("ServerServiceNetTcpClient");
                // Endpoint configurations are tried in this order, and the first one that can be
                // created and opened is kept.
                foreach (var endpointName in endpointNames)
                {
                    // Reset on each attempt, so an error is thrown only when the last endpoint
                    // tried also fails.
                    lastException = null;
                    try
                    {
                        serverService = new CALRITRA.Compagnons.TAI.ServerService.ServerServiceClient(endpointName);
                    }
                    catch (Exception e)
                    {
                        lastException = e;
                        continue;
                    }
                    try
                    {
                        serverService.Endpoint.Address = new System.ServiceModel.EndpointAddress(
                            serverService.Endpoint.Address.Uri.AbsoluteUri.Replace("localhost", host));
                        serverService.Open();
                        break;
                    }
                    catch (Exception e)
                    {
                        lastException = e;
                    }
                }
                if (lastException != null) throw lastException;

                // Vérifiaction configuration et chargement le cas échéant
                if (serverService.GetConfigurationTimestamp() != Moteur.InitializedAt)
                {
                    var serverConfiguration = serverService.GetConfiguration();
                    // Traitements
                    {
                        Moteur.NomServeurSMTPAlertes = serverConfiguration.NotificationsSMTPServerName;
                        Moteur.ExpediteurAlertes = serverConfiguration.NotificationsFrom;
                        Moteur.DestinatairesAlertes = serverConfiguration.NotificationsTo;
                        Moteur.SecurityContextAccount = serverConfiguration.SecurityContextAccount;
                        Moteur.SecurityContextPassword = serverConfiguration.SecurityContextPassword;
                        Moteur.ActualPrinting = serverConfiguration.ActualPrinting;
                        // The lists are cleared and refilled in place, so code holding the
                        // previous list objects sees the new content.
                        if (Moteur.ProceduresTraitement == null)
                        {
                            Moteur.ProceduresTraitement = new SortedList<string, ProcedureTraitement>();
                        }
                        else
                        {
                            Moteur.ProceduresTraitement.Clear();
                        }
                        // Each definition arrives GZip-compressed. Procedures are keyed by the
                        // name read from the definition, the other lists by the server's key. A
                        // duplicate key makes Add throw, and the job fails.
                        foreach (var entry in serverConfiguration.Procedures)
                        {
                            // Lecture des définitions des procédures
                            using (var contents = new MemoryStream(entry.Value))
                                using (var zip_stream = new System.IO.Compression.GZipStream(contents, System.IO.Compression.CompressionMode.Decompress))
                            {
                                var proc = new ProcedureTraitement();
                                proc.ChargerDefinition(zip_stream, entry.Key);
                                Moteur.ProceduresTraitement.Add(proc.Nom, proc);
                            }
                        }
                    }
                    {
                        // Lecture des définitions des serveurs SMTP
                        if (Moteur.ServeursSMTP == null)
                        {
                            Moteur.ServeursSMTP = new SortedList<string, ServeurSMTP>();
                        }
                        else
                        {
                            Moteur.ServeursSMTP.Clear();
                        }
                        foreach (var entry in serverConfiguration.SMTPServers)
                        {
                            using (var contents = new MemoryStream(entry.Value))
                                using (var zip_stream = new System.IO.Compression.GZipStream(contents, System.IO.Compression.CompressionMode.Decompress))
                            {
                                var serveur = new ServeurSMTP();
                                serveur.ChargerDefinition(zip_stream, entry.Key);
                                Moteur.ServeursSMTP.Add(entry.Key, serveur);
                            }
                        }
                    }
                    {
                        // Lecture des définitions des sources de données
                        if (Moteur.SourcesDonnees == null)
                        {
                            Moteur.SourcesDonnees = new SortedList<string, SourceDonnees>();
                        }
                        else
                        {
                            Moteur.SourcesDonnees.Clear();
                        }
                        foreach (var entry in serverConfiguration.DataSources)
                        {
                            using (var contents = new MemoryStream(entry.Value))
                                using (var zip_stream = new System.IO.Compression.GZipStream(contents, System.IO.Compression.CompressionMode.Decompress))
                            {
                                var source = new SourceDonnees();
                                source.ChargerDefinition(zip_stream, entry.Key);
                                Moteur.SourcesDonnees.Add(entry.Key, source);
                            }
                        }
                    }
                    {
                        // Lecture des définitions des serveurs FTP
                        if (Moteur.ServeursFTP == null)
                        {
                            Moteur.ServeursFTP = new SortedList<string, ServeurFTP>();
                        }
                        else
                        {
                            Moteur.ServeursFTP.Clear();
                        }
                        foreach (var entry in serverConfiguration.FTPServers)
                        {
                            using (var contents = new MemoryStream(entry.Value))
                                using (var zip_stream = new System.IO.Compression.GZipStream(contents, System.IO.Compression.CompressionMode.Decompress))
                            {
                                var serveur = new ServeurFTP();
                                serveur.ChargerDefinition(zip_stream, entry.Key);
                                Moteur.ServeursFTP.Add(entry.Key, serveur);
                            }
                        }
                    }

                    // Vérification des droits d'utilisation de l'utilisateur actuel
                    if (!serverService.VerifyUsageRights(userServiceLauncher))
                    {
                        throw new UnauthorizedAccessException(string
                            .Format(Messages.PrintProcessing_UserNotAuthorized, userServiceLauncher, uriServerService));
                    }
                    Moteur.AuthorizedUsers.Add(userServiceLauncher);
                    // Addresse courrier électronique de l'utilisateur
                    try
                    {
                        // Any failure reading the address from the directory is ignored and does
                        // not fail the load.
                        Moteur.AuthorizedUsers.Values[0].Email = DirectoryServices.UserPrincipal.Current.EmailAddress;
                    }
                    catch { }

                    // Marque d'éfficacité de la configuration
                    Moteur.InitializedAt = serverConfiguration.Timestamp;
                }
            }
            catch (TimeoutException e)
            {
                // After a timeout or communication error the channel is aborted. The Close in
                // finally then finds it already closed.
                serverService.Abort();
                throw;
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                serverService.Abort();
                throw;
            }
            catch (Exception e)
            {
                if (serverService != null) serverService.Abort();
                throw;
            }
            finally
            {
                // Fermeture du service
                if (serverService != null) serverService.Close();
            }
        } // getServerConfiguration
#pragma warning restore 168
        #endregion

        #region Méthodes de connexion des événements des procedures
        /// <summary>
        /// Connexion des événements des procedures
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        private void connectProcedureEvents(ProcedureTraitement procedure)
        {
            // Toutes les procedures
            procedure.ProcedureBegins += new ProcedureTraitement.ProcedureBeginsEventHandler(procedure_ProcedureBegins);
            procedure.ProcedureInProgress += new ProcedureTraitement.ProcedureInProgressEventHandler(procedure_ProcedureInProgress);
            procedure.ProcedureErrorOccurred += new ProcedureTraitement.ProcedureErrorOccurredEventHandler(procedure_ProcedureErrorOccurred);
            procedure.ProcedureEnded += new ProcedureTraitement.ProcedureEndedEventHandler(procedure_ProcedureEnded);
            procedure.NewDocument += new ProcedureTraitement.NewDocumentEventHandler(procedure_NewDocument);
            procedure.ActionBegins += new ProcedureTraitement.ActionBeginsEventHandler(procedure_ActionBegins);
            procedure.ActionInProgress += new ProcedureTraitement.ActionInProgressEventHandler(procedure_ActionInProgress);
            procedure.ActionEnded += new ProcedureTraitement.ActionEndedEventHandler(procedure_ActionEnded);
            procedure.ActionErrorOccurred += new ProcedureTraitement.ActionErrorOccurredEventHandler(procedure_ActionErrorOccurred);
            procedure.DocumentErrorOccurred +=
                new ProcedureTraitement.DocumentErrorOccurredEventHandler(procedure_DocumentErrorOccurred);
            procedure.DocumentProcessed += new ProcedureTraitement.DocumentProcessedEventHandler(procedure_DocumentProcessed);

            // Procedures manuelles
            procedure.InteractionRequested += new ProcedureTraitement.InteractionRequestedEventHandler(procedure_InteractionRequested);
            procedure.CancellationQuestioned += new ProcedureTraitement.CancellationQuestionedEventHandler(procedure_CancellationQuestioned);
        } // connectProcedureEvents

        /// <summary>
        /// Inhibition des événements des procedures
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        private void disconnectProcedureEvents(ProcedureTraitement procedure)
        {
            // Toutes les procedures
            procedure.ProcedureBegins -= new ProcedureTraitement.ProcedureBeginsEventHandler(procedure_ProcedureBegins);
            procedure.ProcedureInProgress -= new ProcedureTraitement.ProcedureInProgressEventHandler(procedure_ProcedureInProgress);
            procedure.ProcedureErrorOccurred -= new ProcedureTraitement.ProcedureErrorOccurredEventHandler(procedure_ProcedureErrorOccurred);
            procedure.ProcedureEnded -= new ProcedureTraitement.ProcedureEndedEventHandler(procedure_ProcedureEnded);
            procedure.NewDocument -= new ProcedureTraitement.NewDocumentEventHandler(procedure_NewDocument);
            procedure.ActionBegins -= new ProcedureTraitement.ActionBeginsEventHandler(procedure_ActionBegins);
            procedure.ActionInProgress -= new ProcedureTraitement.ActionInProgressEventHandler(procedure_ActionInProgress);
            procedure.ActionEnded -= new ProcedureTraitement.ActionEndedEventHandler(procedure_ActionEnded);
            procedure.ActionErrorOccurred -= new ProcedureTraitement.ActionErrorOccurredEventHandler(procedure_ActionErrorOccurred);
            procedure.DocumentErrorOccurred -=
                new ProcedureTraitement.DocumentErrorOccurredEventHandler(procedure_DocumentErrorOccurred);
            procedure.DocumentProcessed -= new ProcedureTraitement.DocumentProcessedEventHandler(procedure_DocumentProcessed);

            // Procedures manuelles
            procedure.InteractionRequested -= new ProcedureTraitement.InteractionRequestedEventHandler(procedure_InteractionRequested);
            procedure.CancellationQuestioned -= new ProcedureTraitement.CancellationQuestionedEventHandler(procedure_CancellationQuestioned);
        } // disconnectProcedureEvents

        /// <summary>
        /// Traitement de la procédure déclenché
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        private void procedure_ProcedureBegins(ProcedureTraitement procedure, TravailImpression printJob)
        {
            // Resets the context carried by every report to the procedure that is starting.
            messageContext.ProcedureName = procedure.Nom;
            messageContext.PageFrom = 0;
            messageContext.PageTo = 0;
            messageContext.Documents = 0;
            messageContext.Variables.Clear();
            messageContext.Actions.Clear();
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.ProcedureStarted,
                String.Format(Messages.PrintProcessing_ProcedureStarted, procedure.Nom)));
        } // procedure_ProcedureBegins

        /// <summary>
        /// Traitement de la procédure en cours
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="message">Message d'information local relatif au traitement inscrit dans le journal</param>
        private void procedure_ProcedureInProgress(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            string message)
        {
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.ContentReading,
                message));
        } // procedure_ProcedureInProgress

        /// <summary>
        /// Erreur sur la procédure déclenchée
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="exception">Erreur survenue</param>
        /// <param name="variables">Variables disponibles à l'entrée de l'action</param>
        /// <param name="documents">Nombre de documents déjà traités dans le fichier (en cas de traitement multiple)</param>
        /// <returns>Comportement en cas d'erreur</returns>
        private ProcedureTraitement.ErrorResult procedure_ProcedureErrorOccurred(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            Exception exception,
            List<KeyValuePair<string, string>> variables,
            int documents)
        {
            messageContext.Documents = documents;
            messageContext.Variables.Clear();
            messageContext.Variables.AddRange(variables.Select(v => new PrintProcessingVariable(v.Key, v.Value)));
            messageContext.Actions.Clear();

            // Prévenir l'utilisateur
            var message = askClient(new PrintProcessingExceptionMessage(messageContext, exception))
                                        as PrintProcessingExceptionMessage;
            // A null reply, sent on abort, stops as Abort does: the engine's only stop abandons the
            // print job. Retry and Ignore map to the matching results, and any other answer
            // abandons the print job too.
            if (message == null) return ProcedureTraitement.ErrorResult.Abort;
            switch (message.Result)
            {
                case PrintProcessingExceptionMessage.ExceptionResult.Retry:
                    return ProcedureTraitement.ErrorResult.Retry;
                case PrintProcessingExceptionMessage.ExceptionResult.Ignore:
                    return ProcedureTraitement.ErrorResult.Ignore;
                case PrintProcessingExceptionMessage.ExceptionResult.Abort:
                    return ProcedureTraitement.ErrorResult.Abort;
                default:
                    return ProcedureTraitement.ErrorResult.Abort;
            }
        } // procedure_ProcedureErrorOccurred

        /// <summary>
        /// Fin de la procédure déclenchée
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="documents">Nombre de documents déjà traités dans le fichier (en cas de traitement multiple)</param>
        private void procedure_ProcedureEnded(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int documents)
        {
            messageContext.Documents = documents;
            messageContext.PageFrom = 0;
            messageContext.PageTo = 0;
            messageContext.Variables.Clear();
            messageContext.Actions.Clear();
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.ProcedureCompleted,
                String.Format(Messages.PrintProcessing_ProcedureCompleted, messageContext.Documents)));

            // Notification de la fin de procedure
            messageContext.Documents = 0;
            // Documents was reported just above and is cleared afterwards, so later reports of
            // this job carry neither a count nor a procedure name.
            messageContext.ProcedureName = "";
            var to = procedure.RemplacerVariables(procedure.DestinatairesNotificationsDocumentsTraites).Trim();
            // A mail is sent only when an alert SMTP server is set, the procedure asks for it,
            // more than one document was processed and the recipients are non-blank after variable
            // substitution. A single-document run sends none.
            if (Moteur.NomServeurSMTPAlertes != ""
                    && procedure.NotifierDocumentsTraites
                    && documents > 1
                    && to != "")
            {
                var content = "Procédure : " + procedure.Nom + Environment.NewLine
                                    + "Travail dimpression : " + printJob.Nom
                                                + " du " + printJob.DateHeure.ToString("dd/MM/yyyy HH:mm:ss")
                                                    + " (utilisateur : " + printJob.Utilisateur + " "
                                                        + (printJob.Signature != "" ? ", signature : " + printJob.Signature : "") + ")." + Environment.NewLine
                                    + "Nombre de documents traités : " + documents;
                Moteur.TransmettreMessage(Moteur.NomServeurSMTPAlertes,
                                            to,
                                            "Fin de traitement",
                                            content,
                                            null);
            }
        } // procedure_ProcedureEnded

        /// <summary>
        /// Nouveau document souhaité pour les procedures en mode manuel
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="variables">Variables disponibles à l'entrée de l'action</param>
        private void procedure_NewDocument(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            List<KeyValuePair<string, string>> variables)
        {
            // Counts documents within the current procedure; ProcedureBegins reset it to 0.
            messageContext.Documents++;
            messageContext.PageFrom = pageFrom;
            messageContext.PageTo = pageTo;
            messageContext.Variables.Clear();
            messageContext.Variables.AddRange(variables.Select(v => new PrintProcessingVariable(v.Key, v.Value)));
            // Actions is cleared for each document and every started action is appended, so Last()
            // in the following handlers is the action in progress.
            messageContext.Actions.Clear();
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.DocumentFound,
                String.Format(Messages.PrintProcessing_NewDocument, pageFrom, pageTo)));
        } // procedure_NewDocument

        /// <summary>
        /// Traitement d'une action déclenché
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="action">Action à executer</param>
        /// <param name="variables">Variables disponibles à l'entrée de l'action</param>
        private void procedure_ActionBegins(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action,
            List<KeyValuePair<string, string>> variables)
        {
            messageContext.Variables.Clear();
            messageContext.Variables.AddRange(variables.Select(v => new PrintProcessingVariable(v.Key, v.Value)));
            messageContext.Actions.Add(new PrintProcessingAction(action.ToString(), action.Description));
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.ProcessInProgress,
                String.Format(Messages.PrintProcessing_ActionStarted
                    , (action.Description.Trim() == "" ? action.ToString() : action.ToString() + " - " + action.Description))));
        } // procedure_ActionBegins

        /// <summary>
        /// Traitement d'une action admise et en cours
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="action">Action à executer</param>
        /// <param name="message">Message d'information local relatif au traitement inscrit dans le journal</param>
        private void procedure_ActionInProgress(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action,
            string message)
        {
            if (messageContext.Actions.Count > 0)
            {
                var a = messageContext.Actions.Last();
                a.ProgressMessages.Add(DateTime.Now.ToString("ddMMyyyyhhmmssmmmfffffff") + " " + message);
            }
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.ContentReading,
                message));
        } // procedure_ActionInProgress

        /// <summary>
        /// Fin d'une action déclenchée
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="action">Action exécutée</param>
        private void procedure_ActionEnded(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action)
        {
            if (messageContext.Actions.Count > 0)
            {
                messageContext.Actions.Last().EndedAt = DateTime.Now;
            }
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.ActionCompleted,
                Messages.PrintProcessing_ActionCompleted));
            // Feeds ActionPerformedOnly mode in process.
            if (action.PrintingPerformed) printingActionPerformed = true;
        } // procedure_ActionEnded

        /// <summary>
        /// Erreur sur une action déclenchée
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="action">Action exécutée</param>
        /// <param name="exception">Erreur survenue</param>
        /// <param name="variables">Variables disponibles à l'entrée de l'action</param>
        /// <returns>Comportement en cas d'erreur</returns>
        private ProcedureTraitement.ErrorResult procedure_ActionErrorOccurred(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action,
            Exception exception,
            List<KeyValuePair<string, string>> variables)
        {
            messageContext.Variables.Clear();
            messageContext.Variables.AddRange(variables.Select(v => new PrintProcessingVariable(v.Key, v.Value)));

            // Prévenir l'utilisateur
            var message = askClient(new PrintProcessingExceptionMessage(messageContext, exception))
                                        as PrintProcessingExceptionMessage;
            // Same mapping as procedure_ProcedureErrorOccurred: null, Abort and an unknown answer
            // abandon the print job.
            if (message == null) return ProcedureTraitement.ErrorResult.Abort;
            switch (message.Result)
            {
                case PrintProcessingExceptionMessage.ExceptionResult.Retry:
                    return ProcedureTraitement.ErrorResult.Retry;
                case PrintProcessingExceptionMessage.ExceptionResult.Ignore:
                    return ProcedureTraitement.ErrorResult.Ignore;
                case PrintProcessingExceptionMessage.ExceptionResult.Abort:
                    return ProcedureTraitement.ErrorResult.Abort;
                default:
                    return ProcedureTraitement.ErrorResult.Abort;
            }
        } // procedure_ActionErrorOccurred

        /// <summary>
        /// Erreur sur un document du travail d'impression déclenchée
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="exception">Erreur survenue</param>
        /// <param name="variables">Variables disponibles à l'entrée de l'action</param>
        /// <returns>Comportement en cas d'erreur</returns>
        private ProcedureTraitement.ErrorResult procedure_DocumentErrorOccurred(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            Exception exception,
            List<KeyValuePair<string, string>> variables)
        {
            messageContext.Variables.Clear();
            messageContext.Variables.AddRange(variables.Select(v => new PrintProcessingVariable(v.Key, v.Value)));

            // Prévenir l'utilisateur
            var message = askClient(new PrintProcessingExceptionMessage(messageContext, exception))
                                        as PrintProcessingExceptionMessage;
            // Same mapping as procedure_ProcedureErrorOccurred: null, Abort and an unknown answer
            // abandon the print job.
            if (message == null) return ProcedureTraitement.ErrorResult.Abort;
            switch (message.Result)
            {
                case PrintProcessingExceptionMessage.ExceptionResult.Retry:
                    return ProcedureTraitement.ErrorResult.Retry;
                case PrintProcessingExceptionMessage.ExceptionResult.Ignore:
                    return ProcedureTraitement.ErrorResult.Ignore;
                case PrintProcessingExceptionMessage.ExceptionResult.Abort:
                    return ProcedureTraitement.ErrorResult.Abort;
                default:
                    return ProcedureTraitement.ErrorResult.Abort;
            }
        } // procedure_DocumentErrorOccurred

        /// <summary>
        /// Fin d'un document du travail d'impression traité avec succès
        /// </summary>
        /// <param name="procedure">Procedure de traitement</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="variables">Variables disponibles à l'entrée de l'action</param>
        private void procedure_DocumentProcessed(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            List<KeyValuePair<string, string>> variables)
        {
            messageContext.Variables.Clear();
            messageContext.Variables.AddRange(variables.Select(v => new PrintProcessingVariable(v.Key, v.Value)));
            notifyClient(new PrintProcessingReportMessage(
                messageContext,
                PrintProcessingReportMessage.ReportType.DocumentProceeded,
                Messages.PrintProcessing_DocumentProcessed));
        } // procedure_DocumentProcessed
        #endregion

        #region Méthodes de manipulation des types d'interaction avec l'utilisateur de procedures manuelles
        /// <summary>
        /// Le choix de l'imprimante est demandé
        /// </summary>
        /// <remarks>
        /// Attention à bien défininir la condition dans la procedure de sélection comme respectant impérativement
        /// les paramètres : PrinterName pour le nom de l'imprimante sélectionnée, PrintProperties pour les propriétés
        /// d'impression sélectionnées et Pages pour les pages à imprimer au format 1-end:1-end
        /// </remarks>
        /// <param name="procedure">Procedure testée</param>
        /// <param name="printJob">Travail d'impression</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="action">Action d'impression demandée</param>
        /// <param name="parameters">Paramètres résolus des cibles (si activées) ou null</param>
        /// <param name="result">Résultat du traitement de la demande</param>
        /// <returns>
        /// True si la demande d'impression a été traitée, false sinon
        /// </returns>
        private bool interactionRequestSelectPrinter(
            ProcedureTraitement procedure,
            TravailImpression printJob,
            int pageFrom,
            int pageTo,
            CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action,
            Dictionary<string, object> parameters,
            ref ProcedureTraitement.InteractionRequestResult result)
        {
            const string PRINTER_NAME = "PrinterName";
            const string PRINT_PROPERTIES = "PrintProperties";
            const string PAGES = "Pages";

            // Affichage sélection de l'imprimante
            if (action != null
                    && action.PrintingAction
                    && parameters != null)
            {
                // Demande de saisie utilisateur
                var m = new PrintProcessingSelectPrinterMessage(messageContext);
                m.Document = messageContext.PrintingName + Environment.NewLine
                                    + procedure.Nom
                                    + (action.Description.Trim() != "" ? Environment.NewLine + action.Description : "");
                // Initialisation
                if (parameters.ContainsKey(PRINTER_NAME) && string.Concat(parameters[PRINTER_NAME]).Trim() != "")
                {
                    m.PrinterName = string.Concat(parameters[PRINTER_NAME]);
                }
                if (parameters.ContainsKey(PRINT_PROPERTIES) 
                        && parameters[PRINT_PROPERTIES] != null
                        && parameters[PRINT_PROPERTIES] is byte[])
                {
                    m.PrintProperties = (byte[])parameters[PRINT_PROPERTIES];
                }
                if (parameters.ContainsKey(PAGES) && string.Concat(parameters[PAGES]).Trim() != "")
                {
                    m.Pages = string.Concat(parameters[PAGES]);
                }
                // When print properties are given, orientation, paper and copies come from them,
                // so these fields are filled only otherwise.
                if (m.PrintProperties == null)
                {
                    // Proposition orientation / taille papier, sinon inutilisé par la suite
                    m.Orientation = printJob.Parametres.Orientation == TravauxImpression.OrientationImpression.Portrait ?
                                PrintProcessingSelectPrinterMessage.PrintingOrientation.Portrait
                                : PrintProcessingSelectPrinterMessage.PrintingOrientation.Landscape;
                    m.PaperSize = printJob.Parametres.TaillePapier;
                    m.PaperWidth = (short)printJob.Parametres.Largeur;
                    m.PaperLength = (short)printJob.Parametres.Hauteur;
                    m.Copies = printJob.Parametres.Copies;
                }
                m = askClient(m) as PrintProcessingSelectPrinterMessage;
                if (m == null) return false;
                // An empty printer name means the user chose not to print. The result is Ignored
                // and parameters are left untouched.
                if (m.PrinterName == "")
                {
                    result = ProcedureTraitement.InteractionRequestResult.CancelAction;
                    return true;
                }

                // Mise à jour des paramètres
                if (parameters.ContainsKey(PRINTER_NAME))
                {
                    parameters[PRINTER_NAME] = m.PrinterName;
                }
                else
                {
                    parameters.Add(PRINTER_NAME, m.PrinterName);
                }

                if (parameters.ContainsKey(PRINT_PROPERTIES))
                {
                    parameters[PRINT_PROPERTIES] = m.PrintProperties;
                }
                else
                {
                    parameters.Add(PRINT_PROPERTIES, m.PrintProperties);
                }

                if (parameters.ContainsKey(PAGES))
                {
                    parameters[PAGES] = m.Pages;
                }
                else
                {
                    parameters.Add(PAGES, m.Pages);
                }

                // Traitement effectué
                result = ProcedureTraitement.InteractionRequestResult.Ok;
                return true;
            }

            return false;
        } // interactionRequestSelectPrinter
        #endregion

        #region Méthodes de manipulation des questions à l'utilisateur de procedures manuelles
        /// <summary>
        /// Questionnement utilisateur par une procedure
        /// </summary>
        /// <returns>True si l'utilisateur veut arrêter cette procedure; false sinon</returns>
        private bool procedure_CancellationQuestioned()
        {
            // True once AbortBackgroundProcessing has cancelled, until StartBackgroundProcessing
            // starts the loop again.
            return cancellationTokenSource.IsCancellationRequested;
        } // procedure_CancellationQuestioned
        #endregion

        /// <summary>
        /// L'interaction avec l'utilisateur est demandée par une procédure manuelle
        /// </summary>
        /// <param name="procedure">Procedure lançant la demande</param>
        /// <param name="printJob">Document traité et ouvert</param>
        /// <param name="pageFrom">Première page du document dans le travail d'impression</param>
        /// <param name="pageTo">Dernière page du document dans le travail d'impression</param>
        /// <param name="action">Action de la procédure manuelle proprement dite afin de récupérer des renseignements supplémentaire</param>
        /// <param name="parameters">Paramètres résolus des cibles (si activées)</param>
        /// <returns>Résultat de traitement de la demande</returns>
        private ProcedureTraitement.InteractionRequestResult procedure_InteractionRequested(ProcedureTraitement procedure,
                                                                                                                TravailImpression printJob,
                                                                                                                int pageFrom,
                                                                                                                int pageTo,
                                                                                                                CALRITRA.Compagnons.TAI.ProceduresTraitement.Action action,
                                                                                                                Dictionary<string, object> parameters)
        {
            // Stays Failed when interactionRequestSelectPrinter does not handle the request.
            ProcedureTraitement.InteractionRequestResult result = ProcedureTraitement.InteractionRequestResult.NoReply;

            // Impression directe vers imprimante sélectionnée
            if (interactionRequestSelectPrinter(procedure, printJob, pageFrom, pageTo, action, parameters, ref result))
            {
                // A declined print counts as a printing action, so ActionPerformedOnly mode does
                // not print the job again at the end.
                if (result == ProcedureTraitement.InteractionRequestResult.CancelAction)
                    printingActionPerformed = true;
                return result;
            }

            return result;
        } // procedure_InteractionRequested
    } // PrintProcessingService
}
