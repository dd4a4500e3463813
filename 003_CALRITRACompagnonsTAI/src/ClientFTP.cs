using System;
using System.IO;
using System.Net;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Client FTP simple qui limite les possibilités à des fonctions élémentaires.
    /// </summary>
    /// <version>2.0.21</version>
    public class ClientFTP
    {
        // Action a réaliser avec le transfert (intervient a chaque tour de boucle)
        private Action<int> progressionTransfert;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="nomHote">DNS ou adresse IP du serveur FTP.</param>
        /// <param name="port">Le port du serveur FTP.</param>
        /// <param name="utilisateur">Nom de l'utilisateur pour l'authentification FTP.</param>
        /// <param name="motDePasse">Mot de passe de l'utilisateur pour l'authentification FTP.</param>
        /// <param name="modePassif">False pour se connecter en mode FTP actif; true pour mode FTP passif.</param>
        /// <param name="timeout">Le temps en millisecondes pour une attente avant déclaration d'un temps d'attente expiré. 0 pour le maximum; -1 pour l'infini.</param>
        public ClientFTP(string nomHote, int port, string utilisateur, string motDePasse, bool modePassif, int timeout)
        {
            // The given port is kept only when it is not 0, so passing 0 leaves the default of 21.
            this.nomHote = nomHote;
            if (port != 0)
            {
                this.port = port;
            }
            this.utilisateur = utilisateur;
            this.motDePasse = motDePasse;
            this.modePassif = modePassif;
            this.timeout = timeout;
        }

        #region Proprietes

        /// <summary>
        /// The fields below are all overwritten by the constructor; these initial values apply only
        /// to the port when 0 is passed.
        /// </summary>
        private string nomHote = "";
        /// <summary>
        /// Adresse IP ou DNS du serveur FTP.
        /// </summary>
        public string NomHote
        {
            get { return this.nomHote; }
            set { this.nomHote = value; }
        }

        private int port = 21;
        /// <summary>
        /// Port du serveur FTP.
        /// </summary>
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        private string utilisateur = "";
        /// <summary>
        /// Utilisateur du serveur FTP.
        /// </summary>
        public string Utilisateur
        {
            get { return this.utilisateur; }
            set { this.utilisateur = value; }
        }

        private string motDePasse = "";
        /// <summary>
        /// Mot de passe de l'utilisateur connecté au serveur FTP.
        /// </summary>
        public string MotDePasse
        {
            get { return this.motDePasse; }
            set { this.motDePasse = value; }
        }

        private bool modePassif = true;
        /// <summary>
        /// Type de connexion FTP utilisée avec le serveur.
        /// Mode Actif = false;
        /// Mode Passif = true
        /// </summary>
        public bool ModePassif
        {
            get { return this.modePassif; }
            set { this.modePassif = value; }
        }

        private int timeout = -1;
        /// <summary>
        /// Délai en millisecondes pour le transfert de fichier. Représente aussi le temps d'attente d'un nouvelle donnée à recevoir.
        /// 0 = Timeout max
        /// -1 = Timeout infini
        /// </summary>
        public int Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        /// <summary>
        /// Action a réaliser avec le transfert. Intervient a chaque tour de boucle, elle reçoit en paramètre l'état de progression du transfert.
        /// </summary>
        /// <code>
        /// // Création du client
        /// ClientFTP clientFTP = new ClientFTP(...);
        /// // Initialiser l'action qui doit gérer ce que l'on veut faire avec la progression
        /// clientFTP.ProgressionTransfert = p => 
        /// { 
        ///     // Actualiser l'élément de progression sur le thread principal
        ///     this.Invoke((MethodInvoker)(() => this.element.Value = p));
        /// };
        /// </code>
        public Action<int> ProgressionTransfert
        {
            // May be null. Every transfer checks for null on each loop turn before calling it.
            get { return this.progressionTransfert; }
            set { this.progressionTransfert = value; }
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Construction d'une requete FTP.
        /// </summary>
        /// <param name="ressource">Adresse relative (ressource + chemin complet le cas échéant) du fichier ou dossier ciblé.</param>
        /// <param name="methode">Méthode FTP à exécuter.</param>
        private FtpWebRequest demandeFTP(string ressource, string methode)
        {
            // Requete FTP
            FtpWebRequest demande = (FtpWebRequest)WebRequest.Create("ftp://" + this.nomHote + (this.port == 21 ? "" : ":" + this.port) + "//" + ressource);

            //Credentials
            demande.Credentials = new NetworkCredential(this.utilisateur, this.motDePasse);
            //Mode de connexion, true = passive - false = active
            demande.UsePassive = this.modePassif;
            //Timeout
            demande.Timeout = this.timeout;
            //Methode de requête
            demande.Method = methode;
            // Envoyer le paquet de contrôle juste après la requête
            demande.KeepAlive = false;

            return demande;
        }

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// Test si la connexion au serveur FTP est possible
        /// </summary>
        public bool TesterConnexion()
        {
            // PWD on the root is used only as a cheap round trip to check that the server can be
            // reached and that the login is accepted.
            FtpWebRequest demandeFTP = this.demandeFTP("", WebRequestMethods.Ftp.PrintWorkingDirectory);
            FtpWebResponse response = null;

            // Any failure gives false without telling the caller the cause, whether it is DNS,
            // refused credentials or a timeout.
            try
            {
                response = (FtpWebResponse)demandeFTP.GetResponse();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Test l'existence d'un fichier sur le serveur.
        /// </summary>
        public bool FichierExiste(string nomFichier)
        {
            // SIZE is used as an existence probe because it targets a single file and needs no
            // data connection.
            FtpWebRequest demandeFTP = this.demandeFTP(nomFichier, WebRequestMethods.Ftp.GetFileSize);
            FtpWebResponse reponse = null;

            try
            {
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                return true;
            }
            catch (Exception ex)
            {
                // Only a WebException whose message carries reply code 550 means "absent". Every
                // other error reaches the caller.
                if (ex is WebException && ex.Message.Contains("550"))
                {
                    return false;
                }

                throw ex;
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Retourne la taille du fichier sur le serveur.
        /// </summary>
        public long TailleFichier(string nomFichier)
        {
            FtpWebRequest demandeFTP = this.demandeFTP(nomFichier, WebRequestMethods.Ftp.GetFileSize);
            FtpWebResponse reponse = null;

            try
            {
                // ContentLength comes from the server's reply to SIZE. Errors, including a missing
                // file, are not caught here.
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                return reponse.ContentLength;
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Télécharger le fichier spécifié à partir du serveur FTP.
        /// </summary>
        /// <param name="nomFichier">Nom du fichier à télécharger, avec chemin complet le cas échéant.</param>
        /// <param name="nomFichierLocal">Nom du fichier qui sera enregistré localement.</param>
        /// <param name="remplacer">true si le fichier doit être écrasé; false s'il doit s'ajouter à la fin.</param>
        public void TelechargerFichier(string nomFichier, string nomFichierLocal, bool remplacer)
        {
            // The remote size costs an extra FTP session, so it is fetched only when a progress
            // callback needs it.
            long tailleFichier = this.progressionTransfert != null ? this.TailleFichier(nomFichier) : 0;
            FtpWebRequest demandeFTP = this.demandeFTP(nomFichier, WebRequestMethods.Ftp.DownloadFile);
            // Binary mode stops the server from translating line endings, so the bytes are written
            // unchanged.
            demandeFTP.UseBinary = true;

            FileStream fichierLocal = null;
            FtpWebResponse reponse = null;
            Stream flux = null;
            // This must be read before the FileStream is opened, because FileMode.Append creates
            // the file. With remplacer true it is always false.
            bool existait = !remplacer && File.Exists(nomFichierLocal);
            long tailleInitiale = 0;

            try
            {
                // Create truncates an existing file. Append writes after its current end.
                fichierLocal = new FileStream(nomFichierLocal, remplacer ? FileMode.Create : FileMode.Append);
                // Remembered so that a failed append can cut the file back to its original
                // content.
                tailleInitiale = fichierLocal.Length;
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                flux = reponse.GetResponseStream();

                // The buffer is read in 512-byte blocks. The read returns 0 only at the end of the
                // remote stream.
                byte[] buffer = new byte[512];
                int lus = 0;

                while ((lus = flux.Read(buffer, 0, 512)) > 0)
                {
                    fichierLocal.Write(buffer, 0, lus);
                    if (this.progressionTransfert != null)
                    {
                        // The percentage comes from the local file position. For example, 512
                        // bytes written of a 1,000-byte remote file gives 51.
                        this.progressionTransfert((int)(fichierLocal.Position * 100 / tailleFichier));
                    }
                }
            }
            catch (Exception ex)
            {
                if (fichierLocal != null)
                {
                    // An existing file is cut back to its length before this call, so a failed
                    // append leaves its original bytes.
                    if (existait)
                    {
                        fichierLocal.SetLength(tailleInitiale);
                    }
                    // The file must be closed before the Delete below, or the open handle would
                    // block the deletion. Setting it to null keeps finally from closing it again.
                    fichierLocal.Close();
                    fichierLocal.Dispose();
                    fichierLocal = null;
                    // A file that this call created is removed. With remplacer true this also
                    // removes a file that Create had already emptied.
                    if (!existait)
                    {
                        System.IO.File.Delete(nomFichierLocal);
                    }
                }

                throw ex;
            }
            finally
            {
                if (fichierLocal != null)
                {
                    fichierLocal.Close();
                    fichierLocal.Dispose();
                }
                if (flux != null)
                {
                    flux.Close();
                    flux.Dispose();
                }
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Transférer le fichier spécifié vers le serveur FTP.
        /// </summary>
        /// <param name="nomFichierLocal">Nom du fichier à transférer, incluant un chemin d'accès complet.</param>
        /// <param name="nomFichier">Nom avec lequel sera enregistré, avec chemin complet le cas échéant, le fichier sur le serveur.</param>
        public void TransfererFichier(string nomFichierLocal, string nomFichier)
        {
            FileStream fichierLocal = null;

            try
            {
                // FileShare.Read lets other processes keep reading the file while it is being
                // uploaded.
                fichierLocal = new FileStream(nomFichierLocal, FileMode.Open, FileAccess.Read, FileShare.Read);
                this.TransfererFlux(fichierLocal, nomFichier);
            }
            finally
            {
                if (fichierLocal != null)
                {
                    fichierLocal.Close();
                    fichierLocal.Dispose();
                }
            }
        }

        /// <summary>
        /// Transférer le contenu du flux vers le serveur FTP.
        /// </summary>
        /// <param name="fluxLocal">Flux contenant le fichier à transférer.</param>
        /// <param name="nomFichier">Nom avec lequel sera enregistré, avec chemin complet le cas échéant, le fichier sur le serveur.</param>
        public void TransfererFlux(Stream fluxLocal, string nomFichier)
        {
            // Length is read only when a progress callback is set. In that case the stream must
            // support Length.
            long tailleFichier = this.progressionTransfert != null ? fluxLocal.Length : 0;
            FtpWebRequest demandeFTP = this.demandeFTP(nomFichier, WebRequestMethods.Ftp.UploadFile);
            // Binary mode sends the bytes unchanged, with no line-ending translation.
            demandeFTP.UseBinary = true;

            Stream fluxFtp = null;

            try
            {
                fluxFtp = demandeFTP.GetRequestStream();
                byte[] buffer = new byte[512];
                int lus = 0;

                // Reading starts at the stream's current position, not at its beginning.
                while ((lus = fluxLocal.Read(buffer, 0, 512)) > 0)
                {
                    fluxFtp.Write(buffer, 0, lus);
                    if (this.progressionTransfert != null)
                    {
                        // Progress is based on the local stream's Position against its Length. For
                        // example, 1,024 bytes read of 4,096 gives 25.
                        this.progressionTransfert((int)(fluxLocal.Position * 100 / tailleFichier));
                    }
                }
            }
            finally
            {
                // Closing the request stream ends the upload data sent to the server.
                if (fluxFtp != null)
                {
                    fluxFtp.Close();
                    fluxFtp.Dispose();
                }
            }
        }

        /// <summary>
        /// Supprimer un fichier sur le serveur FTP.
        /// </summary>
        public void SupprimerFichier(string nomFichier)
        {
            FtpWebRequest demandeFTP = this.demandeFTP(nomFichier, WebRequestMethods.Ftp.DeleteFile);
            FtpWebResponse reponse = null;

            try
            {
                reponse = (FtpWebResponse)demandeFTP.GetResponse();

                // Only reply 250 counts as success. Any other reply is raised with the server's
                // own text.
                if (reponse.StatusCode != FtpStatusCode.FileActionOK)
                {
                    throw new Exception(reponse.StatusDescription);
                }
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Renommer un fichier sur le serveur FTP.
        /// </summary>
        public void RenommerFichier(string nomFichier, string nouveauNomFichier)
        {
            FtpWebRequest demandeFTP = this.demandeFTP(nomFichier, WebRequestMethods.Ftp.Rename);
            // RenameTo holds the target name. The source name is the resource in the request URI.
            demandeFTP.RenameTo = nouveauNomFichier;
            FtpWebResponse reponse = null;

            try
            {
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                // A rename is accepted only when the server answers 250.
                if (reponse.StatusCode != FtpStatusCode.FileActionOK)
                {
                    throw new Exception(reponse.StatusDescription);
                }
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Test si un dossier existe sur le serveur FTP.
        /// </summary>
        public bool DossierExiste(string nomDossier)
        {
            // The trailing slash makes the path name a directory, so a missing folder gives reply
            // 550.
            FtpWebRequest demandeFTP = this.demandeFTP(nomDossier + "/", WebRequestMethods.Ftp.PrintWorkingDirectory);
            FtpWebResponse reponse = null;

            try
            {
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                return true;
            }
            catch (Exception ex)
            {
                if (ex is WebException && ex.Message.Contains("550"))
                {
                    return false;
                }

                throw ex;
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Créer un dossier sur le serveur FTP.
        /// </summary>
        public void CreerDossier(string nomDossier)
        {
            FtpWebRequest demandeFTP = this.demandeFTP(nomDossier, WebRequestMethods.Ftp.MakeDirectory);
            FtpWebResponse reponse = null;

            try
            {
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                // MKD succeeds only with reply 257. Errors sent by the server before the response
                // arrives come out of GetResponse as a WebException.
                if (reponse.StatusCode != FtpStatusCode.PathnameCreated)
                {
                    throw new Exception(reponse.StatusDescription);
                }
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        /// <summary>
        /// Supprimer un dossier sur le serveur FTP.
        /// </summary>
        public void SupprimerDossier(string nomDossier)
        {
            FtpWebRequest demandeFTP = this.demandeFTP(nomDossier, WebRequestMethods.Ftp.RemoveDirectory);
            FtpWebResponse reponse = null;

            try
            {
                reponse = (FtpWebResponse)demandeFTP.GetResponse();
                // RMD is checked against reply 250, the same as a file delete.
                if (reponse.StatusCode != FtpStatusCode.FileActionOK)
                {
                    throw new Exception(reponse.StatusDescription);
                }
            }
            finally
            {
                if (reponse != null)
                {
                    reponse.Close();
                }
            }
        }

        #endregion
    }
}
