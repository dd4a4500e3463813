/*
 * Exception type that adds nothing to Exception beyond its own type, a message and an optional
 * cause.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.Actions.TEDD
{
    public class ActionTEDDException: Exception
    {
        public ActionTEDDException(string message) : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception stays reachable through InnerException.
        /// </summary>
        public ActionTEDDException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
