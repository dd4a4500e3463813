/*
 * Exception type that carries a message and, optionally, the exception that caused it.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{

    public class ActionDotNetCodeException : Exception
    {
        public ActionDotNetCodeException(string message) : base(message) { }
        /// <summary>
        /// Passing the cause to the base keeps it available as InnerException, along with its stack
        /// trace.
        /// </summary>
        public ActionDotNetCodeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
