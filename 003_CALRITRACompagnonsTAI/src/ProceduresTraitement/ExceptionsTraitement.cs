/*
 * Defines three exception types that add no members of their own; their distinct types let callers
 * catch each kind separately, while the message and any inner exception go straight to Exception.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionSQLException:Exception
    {
        public ActionSQLException(string message) : base(message)
        {

        }
        /// <summary>
        /// Keeps the caught exception as InnerException, so its stack trace survives the wrapping.
        /// </summary>
        public ActionSQLException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    public class ActionEMailException : Exception
    {
        public ActionEMailException(string message) : base(message)
        {

        }
        public ActionEMailException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    public class ActionImprimerException : Exception
    {
        public ActionImprimerException(string message) : base(message)
        {

        }
        public ActionImprimerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
