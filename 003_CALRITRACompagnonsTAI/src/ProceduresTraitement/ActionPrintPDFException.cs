/*
 * Declares an exception type whose two constructors only pass a message, and optionally a cause,
 * to Exception.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionPrintPDFException : Exception
    {
        public ActionPrintPDFException(string message) : base(message)
        {
        }

        public ActionPrintPDFException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
