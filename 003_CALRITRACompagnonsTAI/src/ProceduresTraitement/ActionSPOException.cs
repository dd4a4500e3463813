/*
 * Exception type that adds no state beyond what the base Exception keeps.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionSPOException : Exception
    {
        public ActionSPOException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a caught error so it stays reachable through InnerException.
        /// </summary>
        public ActionSPOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
