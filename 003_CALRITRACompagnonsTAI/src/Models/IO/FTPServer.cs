/*
 * Holds the connection settings of one FTP server with defaults of port 21, passive mode, empty
 * strings and a TimeOut of -1. Clone uses MemberwiseClone, a shallow copy, which still gives an
 * independent object since every member is a string or a value type.
 */
using System;

namespace CALRITRA.Compagnons.TAI.Models.IO
{
    /// <summary>
    /// Paramètres de connexion à un serveur FTP (compte Maileva du poste client).
    /// </summary>
    public class FTPServer : ICloneable
    {
        public FTPServer()
        {
            Server = "";
            Port = 21;
            User = "";
            Password = "";
            PassiveMode = true;
            TimeOut = -1;
            ProxyServer = "";
            ProxyUser = "";
            ProxyPassword = "";
        }

        public string Server { get; set; }
        public int Port { get; set; }
        public bool ExplicitTls { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool PassiveMode { get; set; }
        public int TimeOut { get; set; }
        public string ProxyServer { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
