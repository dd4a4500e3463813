// Stand-in for the Xceed FTP library (Xceed.Ftp), which is not available here.
// The members that FTPClient calls hand on to FluentFTP, which does the FTP work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;

namespace Xceed.Ftp
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    [Flags]
    public enum FtpState { NotConnected = 1, Connected = 2, Authenticated = 4 }

    public enum AuthenticationMethod { None, ExplicitTls, ImplicitTls }

    [Flags]
    public enum VerificationFlags { None = 0 }

    public enum DataChannelProtection { Clear, Private, CCC_Clear }

    public enum RepresentationType { Ascii, Binary }

    public class HttpProxyClient
    {
        public HttpProxyClient(string hostName, int port) : this(hostName, port, null, null)
        {
        }

        public HttpProxyClient(string hostName, int port, string userName, string password)
        {
            HostName = hostName;
            Port = port;
            UserName = userName;
            Password = password;
        }

        public string HostName { get; private set; }
        public int Port { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    public class FtpItemInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }

    public class FtpItemInfoList : List<FtpItemInfo>
    {
    }

    public class FtpClient
    {
        private FluentFTP.FtpClient ftp;
        private string hostName;
        private int port;
        private bool explicitTls;

        public HttpProxyClient Proxy { get; set; }
        public FtpState State { get; private set; } = FtpState.NotConnected;
        public bool PassiveTransfer { get; set; } = true;
        public int Timeout { get; set; } = 120;
        public int KeepAliveInterval { get; set; } = 0;
        public TextWriter TraceWriter { get; set; }
        public RepresentationType RepresentationType { get; set; }
        public bool SendTelnetInterruptSignal { get; set; }

        /// <summary>
        /// Only stores the host and port and marks the state Connected, without contacting the
        /// server, unlike Xceed, whose Connect opens the connection. The FluentFTP connection is
        /// made in Login here.
        /// </summary>
        public void Connect(string hostName, int port)
        {
            this.hostName = hostName;
            this.port = port;
            State = FtpState.Connected;
        }

        /// <summary>
        /// Only the explicit TLS choice is kept. The verification flags, client certificate and
        /// data channel protection are ignored, and Login then accepts any server certificate,
        /// unlike Xceed, which applies these arguments.
        /// </summary>
        public void Authenticate(AuthenticationMethod method, VerificationFlags flags, X509Certificate certificate, DataChannelProtection protection)
        {
            explicitTls = method == AuthenticationMethod.ExplicitTls;
        }

        public void Login(string userName, string password)
        {
            if ((State & FtpState.Connected) != FtpState.Connected)
                throw new InvalidOperationException("Le client FTP n'est pas connecté.");
            NetworkCredential credentials = new NetworkCredential(userName, password);
            if (Proxy == null)
                ftp = new FluentFTP.FtpClient(hostName, credentials, port);
            else
                ftp = new FtpClientHttp11Proxy(new FtpProxyProfile
                {
                    ProxyHost = Proxy.HostName,
                    ProxyPort = Proxy.Port,
                    ProxyCredentials = Proxy.UserName == null ? null : new NetworkCredential(Proxy.UserName, Proxy.Password),
                    FtpHost = hostName,
                    FtpPort = port,
                    FtpCredentials = credentials
                });
            if (explicitTls)
            {
                ftp.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                ftp.Config.ValidateAnyCertificate = true;
            }
            ftp.LegacyLogger = (level, text) => { if (TraceWriter != null) TraceWriter.WriteLine(text); };
            configure();
            ftp.Connect();
            State = FtpState.Connected | FtpState.Authenticated;
        }

        private void configure()
        {
            ftp.Config.DataConnectionType = PassiveTransfer ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            ftp.Config.ReadTimeout = ftp.Config.DataConnectionReadTimeout = ftp.Config.ConnectTimeout = Math.Min(Timeout, 3600) * 1000;
            ftp.Config.UploadDataType = ftp.Config.DownloadDataType = RepresentationType == RepresentationType.Binary ? FtpDataType.Binary : FtpDataType.ASCII;
        }

        /// <summary>
        /// Empty body in this stub, so no CCC command is sent to the server, unlike Xceed.
        /// </summary>
        public void ClearCommandChannel()
        {
        }

        public void Disconnect()
        {
            if (ftp != null)
                ftp.Disconnect();
            ftp = null;
            State = FtpState.NotConnected;
        }

        public void ChangeCurrentFolder(string folder)
        {
            ftp.SetWorkingDirectory(folder);
        }

        public string GetCurrentFolder()
        {
            return ftp.GetWorkingDirectory();
        }

        public FtpItemInfoList GetFolderContents(string mask)
        {
            FtpItemInfoList list = new FtpItemInfoList();
            if (!ftp.FileExists(mask) && !ftp.DirectoryExists(mask))
                return list;
            list.AddRange(ftp.GetListing(mask).Select(i => new FtpItemInfo { Name = i.Name, Size = i.Size }));
            return list;
        }

        public void ReceiveFile(string remoteFileName, string localFileName, bool keepExisting)
        {
            configure();
            if (ftp.DownloadFile(localFileName, remoteFileName, keepExisting ? FtpLocalExists.Skip : FtpLocalExists.Overwrite) == FtpStatus.Failed)
                throw new IOException("Réception impossible : " + remoteFileName);
        }

        public void SendFile(string localFileName, string remoteFileName, bool append)
        {
            configure();
            if (ftp.UploadFile(localFileName, remoteFileName, append ? FtpRemoteExists.AddToEnd : FtpRemoteExists.Overwrite) == FtpStatus.Failed)
                throw new IOException("Envoi impossible : " + remoteFileName);
        }

        public void SendFile(Stream stream, string remoteFileName, bool append)
        {
            configure();
            if (ftp.UploadStream(stream, remoteFileName, append ? FtpRemoteExists.AddToEnd : FtpRemoteExists.Overwrite) == FtpStatus.Failed)
                throw new IOException("Envoi impossible : " + remoteFileName);
        }

        public void DeleteFile(string remoteFileName)
        {
            ftp.DeleteFile(remoteFileName);
        }

        public void RenameFile(string remoteFileName, string newFileName)
        {
            ftp.Rename(remoteFileName, newFileName);
        }

        public void CreateFolder(string folder)
        {
            ftp.CreateDirectory(folder);
        }

        public void DeleteFolder(string folder)
        {
            ftp.DeleteDirectory(folder);
        }
    }
}
