/*
 * Runs a processing-procedure step that moves files between local folders and a SharePoint Online
 * or OneDrive drive through GraphApiClient, in the direction set by fileDirection. Executer runs
 * the asynchronous ExecuterAsync to completion with AsyncContext.Run, while ExecuterAsync buffers
 * its messages in the logs list. Executer then replays those messages through OnExecuteInProgress
 * and stores the newline-joined destinations with procedureTraitement.StoreLastUpdatedFile. Every
 * setting passes through RemplacerVariables before use. SauverDefinition, ChargerDefinition and
 * Clone move the same nine settings to and from a DataRow or a copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using Nito.AsyncEx;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionSPO : Action
    {
        private SPOFileDirection fileDirection;
        private string tenantId;
        private string clientId;
        private string clientSecret;
        private string driveId;
        private string driveFilePath;
        private string localFilePath;
        private bool overwrite;
        private bool silentlyFail;

        private const string tableSPO = "actionSPO";
        private const string colonneFileDirection = "fileDirection";
        private const string colonneTenantId = "tenantId";
        private const string colonneClientId = "clientId";
        private const string colonneClientSecret = "clientSecret";
        private const string colonneDriveId = "driveId";
        private const string colonneDriveFilePath = "driveFilePath";
        private const string colonneLocalFilePath = "localFilePath";
        private const string colonneOverwrite = "overwrite";
        private const string colonneSilentlyFail = "silentlyFail";

        /// <summary>
        /// Messages are gathered here during the asynchronous run and only reported by Executer
        /// after AsyncContext.Run returns.
        /// </summary>
        private List<string> logs;

        public ActionSPO()
        {
            Nature = NatureAction.SPO;
        }

        public override string ToString()
        {
            return "Action SharePoint Online / OneDrive";
        }

        #region Propriétés de paramétrage

        public SPOFileDirection FileDirection
        {
            get => fileDirection;
            set => fileDirection = value;
        }

        public string TenantID
        {
            get => tenantId;
            set => tenantId = value;
        }

        public string ClientID
        {
            get => clientId;
            set => clientId = value;
        }

        public string ClientSecret
        {
            get => clientSecret;
            set => clientSecret = value;
        }

        public string DriveID
        {
            get => driveId;
            set => driveId = value;
        }

        public string DriveFilePath
        {
            get => driveFilePath;
            set => driveFilePath = value;
        }

        public string LocalFilePath
        {
            get => localFilePath;
            set => localFilePath = value;
        }

        public bool Overwrite
        {
            get => overwrite;
            set => overwrite = value;
        }

        public bool SilentlyFail
        {
            get => silentlyFail;
            set => silentlyFail = value;
        }

        #endregion

        public override void Executer(List<Page> document)
        {
            // A fresh list on each run keeps messages from earlier runs from being replayed again.
            this.logs = new List<string>();

            // AsyncContext.Run blocks until ExecuterAsync finishes, so the destinations string is
            // complete before it is stored.
            var destination = AsyncContext.Run(() => ExecuterAsync(document));

            foreach (string log in this.logs)
            {
                OnExecuteInProgress(log);
            }

            // sauvegarder les destinations des fichiers
            procedureTraitement.StoreLastUpdatedFile(destination);
            // The destination string is empty when nothing was transferred.
            OnExecuteInProgress("Fichier(s) : " + destination);
        }

        private async Task<string> ExecuterAsync(List<Page> document)
        {
            var destination = new List<string>();
            try
            {
                // remplacer les variables
                string rvTenantId = procedureTraitement.RemplacerVariables(tenantId).Trim();
                string rvClientId = procedureTraitement.RemplacerVariables(clientId).Trim();
                string rvClientSecret = procedureTraitement.RemplacerVariables(clientSecret).Trim();
                string rvDriveId = procedureTraitement.RemplacerVariables(driveId).Trim();
                string rvDriveFilePath = procedureTraitement.RemplacerVariables(driveFilePath).Trim();
                string rvLocalFilePath = procedureTraitement.RemplacerVariables(localFilePath).Trim();

                // The client is built from the substituted and trimmed credentials.
                var graphClient = new GraphApiClient(rvTenantId, rvClientId, rvClientSecret);

                if (fileDirection == SPOFileDirection.Download)
                {
                    // For a download, driveFilePath lists drive file paths, one per line, and
                    // localFilePath holds the target folder or one folder per line.
                    string rvLocalFolderPath = rvLocalFilePath;
                    var rvDriveFilePaths = SplitOnLineBreak(rvDriveFilePath);

                    for (int i = 0; i < rvDriveFilePaths.Count; i++)
                    {
                        try
                        {
                            string driveFolderPath = Helpers.GetFolderPath(rvDriveFilePaths[i], '/');
                            string driveFileName = Helpers.GetFileName(rvDriveFilePaths[i]);
                            string localFolderPath = rvLocalFolderPath;
                            // With several local lines, the i-th drive path goes to the i-th
                            // folder. For example, drive "a/x.pdf" and "b/y.pdf" with local
                            // "C:\in" and "C:\out" send x.pdf to C:\in and y.pdf to C:\out. With a
                            // single line, every file goes to that one folder. An index past the
                            // end throws, and the per-path catch receives it.
                            if (localFolderPath.Contains(_lineBreak)) localFolderPath = SplitOnLineBreak(localFolderPath)[i];
                            // Creates the local folder and any missing parents before the
                            // download, and does nothing if it already exists.
                            _ = System.IO.Directory.CreateDirectory(localFolderPath);

                            // Each key of the returned pairs is logged and recorded as a
                            // destination.
                            var result = await graphClient.DownloadFiles(rvDriveId, driveFolderPath, driveFileName, localFolderPath, overwrite, silentlyFail).ConfigureAwait(false);

                            Log("Liste des fichiers téléchargés :");
                            foreach (KeyValuePair<string, byte[]> file in result)
                            {
                                Log("  - " + file.Key);
                                destination.Add(file.Key);
                            }

                            Log("Fin de la liste des fichiers téléchargés.");
                        }
                        catch (Exception ex)
                        {
                            // The failure is handled per drive path, so the loop only moves on to
                            // the next path if HandlePotentiallySilentException does not rethrow.
                            HandlePotentiallySilentException(ex, silentlyFail);
                        }
                    }
                }
                else if (fileDirection == SPOFileDirection.Upload)
                {
                    // For an upload, the roles are swapped: localFilePath lists sources, one per
                    // line, and driveFilePath holds the drive folder or one folder per line.
                    string rvDriveFolderPath = rvDriveFilePath;
                    var rvLocalFilePaths = SplitOnLineBreak(rvLocalFilePath);

                    for (int i = 0; i < rvLocalFilePaths.Count; i++)
                    {
                        try
                        {
                            // One local line can yield several files through GetFilesPaths.
                            var localFilesPaths = GetFilesPaths(rvLocalFilePaths[i]);

                            foreach (var localFilePath2 in localFilesPaths)
                            {
                                try
                                {
                                    string localFolderPath = Helpers.GetFolderPath(localFilePath2, '/');
                                    string localFileName = Helpers.GetFileName(localFilePath2);
                                    string driveFolderPath = rvDriveFolderPath;
                                    // i is the index of the local line, so every file expanded
                                    // from the same line goes to the same drive folder.
                                    if (driveFolderPath.Contains(_lineBreak)) driveFolderPath = SplitOnLineBreak(driveFolderPath)[i];

                                    // The WebUrl of each uploaded item becomes its recorded
                                    // destination.
                                    var result = await graphClient.UploadFiles(rvDriveId, driveFolderPath, localFileName, localFolderPath, overwrite, silentlyFail).ConfigureAwait(false);

                                    Log("Liste des fichiers uploadés :");
                                    foreach (DriveItem file in result)
                                    {
                                        Log("  - " + file.WebUrl);
                                        destination.Add(file.WebUrl);
                                    }

                                    Log("Fin de la liste des fichiers uploadés.");
                                }
                                catch (Exception ex)
                                {
                                    HandlePotentiallySilentException(ex, silentlyFail);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This catches failures from GetFilesPaths for one local line.
                            HandlePotentiallySilentException(ex, silentlyFail);
                        }
                    }
                }
                else
                {
                    // Thrown inside the outer try, so the outer catch handles it like any other
                    // failure.
                    throw new InvalidOperationException("L'opération demandée pour cette action n'est pas renseignée ou non prise en charge.");
                }
            }
            catch (Exception ex)
            {
                // This covers variable substitution, client creation and an unknown direction. If
                // the handler does not rethrow, the destinations already gathered are still
                // returned.
                HandlePotentiallySilentException(ex, silentlyFail);
            }

            // The result uses the same _lineBreak separator as the multi-line input settings.
            return string.Join(_lineBreak, destination.ToArray());
        }

        private void Log(string message)
        {
            this.logs.Add(message);
        }

        #region Sauvegarde de la définition

        /// <summary>
        /// The base columns are written first. The direction is stored as its numeric value, so 1
        /// becomes "1" through ToString("d") and then the short 1.
        /// </summary>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);

            destination[colonneFileDirection] = short.Parse(this.fileDirection.ToString("d"));
            destination[colonneTenantId] = this.tenantId;
            destination[colonneClientId] = this.clientId;
            destination[colonneClientSecret] = this.clientSecret;
            destination[colonneDriveId] = this.driveId;
            destination[colonneDriveFilePath] = this.driveFilePath;
            destination[colonneLocalFilePath] = this.localFilePath;
            destination[colonneOverwrite] = this.overwrite;
            destination[colonneSilentlyFail] = this.silentlyFail;
        }

        #endregion


        #region Chargement de la définition

        /// <summary>
        /// Enum.ToObject turns the stored number back into the direction. Interpolation turns a
        /// DBNull text column into an empty string. The two bool columns must hold real booleans,
        /// because a DBNull value fails the cast.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);

            this.fileDirection = (SPOFileDirection)Enum.ToObject(typeof(SPOFileDirection), source[colonneFileDirection]);
            this.tenantId = $"{source[colonneTenantId]}";
            this.clientId = $"{source[colonneClientId]}";
            this.clientSecret = $"{source[colonneClientSecret]}";
            this.driveId = $"{source[colonneDriveId]}";
            this.driveFilePath = $"{source[colonneDriveFilePath]}";
            this.localFilePath = $"{source[colonneLocalFilePath]}";
            this.overwrite = (bool)source[colonneOverwrite];
            this.silentlyFail = (bool)source[colonneSilentlyFail];
        }

        #endregion


        #region Clonage

        /// <summary>
        /// base.Clone must return an ActionSPO for this cast to work. Only the settings are copied,
        /// and logs is left to be created by Executer.
        /// </summary>
        public override object Clone()
        {
            var x = (ActionSPO)base.Clone();
            x.fileDirection = this.fileDirection;
            x.tenantId = this.tenantId;
            x.clientId = this.clientId;
            x.clientSecret = this.clientSecret;
            x.driveId = this.driveId;
            x.driveFilePath = this.driveFilePath;
            x.localFilePath = this.localFilePath;
            x.overwrite = this.overwrite;
            x.silentlyFail = this.silentlyFail;

            return x;
        }

        #endregion
    }
}
