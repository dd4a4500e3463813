/*
 * Defines an exception for FTP errors, built from a message, an inner exception, or a ClientFTP
 * client's last reply.
 */
using System;

namespace CALRITRA.Communication
{
    /// <summary>
    /// Exception FTP
    /// </summary>
    public class FTPException : Exception
    {
        /// <summary>
        /// The message is "Erreur FTP: " followed by the client's DerniereReponse value.
        /// </summary>
        public FTPException(ClientFTP x) : base("Erreur FTP: " + x.DerniereReponse) { }
        public FTPException(String message) : base(message) { }
        public FTPException(String message, Exception innerException) : base(message, innerException) { }
    }
}
