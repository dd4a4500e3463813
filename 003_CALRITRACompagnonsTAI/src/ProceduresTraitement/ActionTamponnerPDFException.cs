/*
 * Exception type with no fields of its own; both constructors defer to Exception.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionTamponnerPDFException : Exception
    {
        public ActionTamponnerPDFException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure available through InnerException when rethrowing.
        /// </summary>
        public ActionTamponnerPDFException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
