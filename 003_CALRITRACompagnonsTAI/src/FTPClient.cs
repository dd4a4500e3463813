using System;
using Xceed.Ftp;
using System.IO;
namespace CALRITRA.Compagnons.TAI
{
    public class FTPClient
    {
        private FtpClient ftpClient;
        private string hostName = "";
        private int port = 21;
        private bool tls;
        private string userName = "";
        private string password = "";
        private bool passiveTransfer = true;
        private int timeout = -1;
        private short attempts = 1;
        private string proxyHotsname = "";
        private int proxyPort = 80;
        private string proxyUserName = "";
        private string proxyPassword = "";
        private string logFile = "";
        private string loginFolder = "";

        #region Constructors

        public FTPClient(string hostName, int port, bool tls, string userName, string password, bool passiveTransfer,
                          int timeout, short attempts, string logFile)
        {
            this.hostName = hostName;
            if (port != 0)
                this.port = port;
            this.tls = tls;
            this.userName = userName;
            this.password = password;
            this.passiveTransfer = passiveTransfer;
            this.timeout = timeout;
            this.attempts = attempts;
            this.logFile = logFile;
        }

        public FTPClient(string hostName, int port, bool tls, string userName, string password, bool passiveTransfer,
                          int timeout, short attempts, string logFile, string proxyHostName, int proxyPort, string proxyUserName, string proxyPassword)
        {
            this.hostName = hostName;
            if (port != 0)
                this.port = port;
            this.tls = tls;
            this.userName = userName;
            this.password = password;
            this.passiveTransfer = passiveTransfer;
            this.timeout = timeout;
            this.attempts = attempts;
            this.logFile = logFile;
            this.proxyHotsname = proxyHostName;
            if (proxyPort != 0)
                this.proxyPort = proxyPort;
            this.proxyUserName = proxyUserName;
            this.proxyPassword = proxyPassword;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the FTP server name.
        /// </summary>
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        /// <summary>
        /// Gets or sets the FTP server port. The default is 21.
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public bool Tls
        {
            get { return tls; }
            set { tls = value; }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Determines whether the client connects ot the server in passive transfer mode.
        /// </summary>
        public bool PassiveTransfer
        {
            get { return passiveTransfer; }
            set { passiveTransfer = value; }
        }

        /// <summary>
        /// Determines time in milliseconds durring which server and client waits for responses between each other.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Determines number of attempts to do transfers durring failure.
        /// </summary>
        public short Attempts
        {
            get { return attempts; }
            set { attempts = value; }
        }

        public string ProxyHostname
        {
            get { return proxyHotsname; }
            set { proxyHotsname = value; }
        }

        public int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        public string ProxyUserName
        {
            get { return proxyUserName; }
            set { proxyUserName = value; }
        }

        public string ProxyPassword
        {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }

        public string LogFile
        {
            get { return logFile; }
            set { logFile = value; }
        }

        #endregion

        /// <summary>
        /// Opens the connection to the FTP server.
        /// </summary>
        public void Open()
        {
            if (ftpClient == null)
            {
                Licenser.LicenseKey = "<XCEED_FTP_LICENSE_KEY>";
                ftpClient = new FtpClient();
            }
            if (ftpClient.Proxy == null && proxyHotsname.Trim() != "")
            {
                if (proxyUserName.Trim() == "")
                    ftpClient.Proxy = new HttpProxyClient(proxyHotsname, proxyPort);
                else
                    ftpClient.Proxy = new HttpProxyClient(proxyHotsname, proxyPort, proxyUserName, proxyPassword);
            }
            if ((ftpClient.State & FtpState.NotConnected) == FtpState.NotConnected)
            {
                if (tls)
                {
                    ftpClient.Connect(hostName, port);
                    ftpClient.Authenticate(AuthenticationMethod.ExplicitTls, VerificationFlags.None, null,
                       DataChannelProtection.CCC_Clear);
                }
                else
                    ftpClient.Connect(hostName, port);
            }
            if ((ftpClient.State & (FtpState.Connected | FtpState.Authenticated)) != (FtpState.Connected | FtpState.Authenticated))
            {
                ftpClient.Login(userName, password);
                loginFolder = ftpClient.GetCurrentFolder();
            }
            ftpClient.PassiveTransfer = passiveTransfer;
            ftpClient.Timeout = (timeout == -1 ? 32767 : timeout);
            if (ftpClient.KeepAliveInterval >= ftpClient.Timeout && ftpClient.Timeout > 0)
                ftpClient.KeepAliveInterval = ftpClient.Timeout - 1;
            if (logFile != "")
            {
                if (ftpClient.TraceWriter != null)
                    ftpClient.TraceWriter.Close();
                ftpClient.TraceWriter = new StreamWriter(logFile, true);
            }
        }


        /// <summary>
        /// Closes the connection to the FTP server.
        /// </summary>
        public void Close()
        {
            if (ftpClient != null)
            {
                try
                {
                    try
                    {
                        ftpClient.ClearCommandChannel();
                    }
                    catch
                    {
                    }
                    ftpClient.SendTelnetInterruptSignal = true;
                    ftpClient.Disconnect();
                    if (logFile != "" && ftpClient.TraceWriter != null)
                    {
                        ftpClient.TraceWriter.Flush();
                        ftpClient.TraceWriter.Close();
                    }
                }
                catch
                {
                }
                ftpClient = null;
            }
        }

        private string getFolderName(string fileName)
        {
            if (fileName.LastIndexOf('/') >= 0)
                return fileName.Substring(0, fileName.LastIndexOf('/'));
            else
                return "";
        }

        private string getFileName(string fileName)
        {
            if (fileName.LastIndexOf('/') >= 0)
                return fileName.Substring(fileName.LastIndexOf('/') + 1);
            else
                return fileName;
        }

        /// <summary>
        /// Determines weather the file exists.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public bool FileExists(string fileName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                ftpClient.ChangeCurrentFolder(getFolderName(fileName));
            return ftpClient.GetFolderContents(getFileName(fileName)).Count > 0;
        }

        /// <summary>
        /// Return file size or 0 if the file does not exist.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public long FileSize(string fileName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                ftpClient.ChangeCurrentFolder(getFolderName(fileName));
            FtpItemInfoList files = ftpClient.GetFolderContents(getFileName(fileName));
            if (files.Count == 0)
                return 0;
            else
                return files[0].Size;
        }

        /// <summary>
        /// Receives a file from the FTP and writes it to the local drive. Assumes the binary transfere mode.
        /// </summary>
        /// <param name="fileName">The file on the FTP server to receive.</param>
        /// <param name="localFileName">Name of the local file on the local drive to write to.</param>
        /// <param name="replace">Determines whether replace the local file if exists.</param>
        public void ReceiveFile(string fileName, string localFileName, bool replace)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                ftpClient.ChangeCurrentFolder(getFolderName(fileName));
            ftpClient.RepresentationType = RepresentationType.Binary;
            short attemptsCount = 0;
            while (attemptsCount < attempts)
            {
                try
                {
                    ftpClient.ReceiveFile(getFileName(fileName), localFileName, !replace);
                    break;
                }
                catch (Exception ex)
                {
                    attemptsCount++;
                    if (attemptsCount >= attempts)
                        throw ex;
                }
            }
        }

        /// <param name="localFileName">Name of the local file to send.</param>
        /// <param name="fileName">File name on the server to write to.</param>
        public void SendFile(string localFileName, string fileName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                if (!FolderExists(getFolderName(fileName)))
                    CreateFolder(getFolderName(fileName));
            ftpClient.RepresentationType = RepresentationType.Binary;
            short attemptsCount = 0;
            while (attemptsCount < attempts)
            {
                try
                {
                    ftpClient.SendFile(localFileName, getFileName(fileName), false);
                    break;
                }
                catch (Exception ex)
                {
                    attemptsCount++;
                    if (attemptsCount >= attempts)
                        throw ex;
                }
            }
        }

        /// <summary>
        /// Sending stream to FTP server
        /// </summary>
        /// <param name="localStream">Stream to sent.</param>
        /// <param name="fileName">File name.</param>
        public void SendStream(Stream localStream, string fileName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                if (!FolderExists(getFolderName(fileName)))
                    CreateFolder(getFolderName(fileName));
            ftpClient.RepresentationType = RepresentationType.Binary;
            long startPosition = localStream.CanSeek ? localStream.Position : 0;
            short attemptsCount = 0;
            while (attemptsCount < attempts)
            {
                try
                {
                    ftpClient.SendFile(localStream, getFileName(fileName), false);
                    break;
                }
                catch (Exception ex)
                {
                    attemptsCount++;
                    if (localStream.CanSeek)
                        localStream.Position = startPosition;
                    if (attemptsCount >= attempts)
                        throw ex;
                }
            }
        }

        /// <summary>
        /// Deletes file from FTP server.
        /// </summary>
        /// <param name="fileName">The file to delete.</param>
        public void DeleteFile(string fileName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                ftpClient.ChangeCurrentFolder(getFolderName(fileName));
            ftpClient.DeleteFile(getFileName(fileName));
        }

        /// <summary>
        /// Renames file on the FTP server.
        /// </summary>
        /// <param name="fileName">Name of the file to rename.</param>
        /// <param name="newFileName">New file name.</param>
        public void RenameFile(string fileName, string newFileName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            if (getFolderName(fileName) != "")
                ftpClient.ChangeCurrentFolder(getFolderName(fileName));
            ftpClient.RenameFile(getFileName(fileName), newFileName);
        }

        /// <summary>
        /// Determines whether the folder exists on the FTP.
        /// </summary>
        /// <param name="folderName">Folder name.</param>
        public bool FolderExists(string folderName)
        {
            bool result = false;
            try
            {
                ftpClient.ChangeCurrentFolder(folderName);
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Creates folder. Folder name may contain several nested folders separated via slash sign.
        /// </summary>
        /// <param name="folderName">Folder name.</param>
        public void CreateFolder(string folderName)
        {
            string[] folders = folderName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string folder in folders)
                if (!FolderExists(folder))
                {
                    ftpClient.CreateFolder(folder);
                    ftpClient.ChangeCurrentFolder(folder);
                }
        }

        /// <summary>
        /// Deletes folder.
        /// </summary>
        /// <param name="folderName">Folder name.</param>
        public void DeleteFolder(string folderName)
        {
            ftpClient.ChangeCurrentFolder(loginFolder);
            ftpClient.DeleteFolder(folderName);
        }
    }
}
