/*
 * Exception type carrying only a message and an optional cause, so catch blocks can tell it apart
 * from other errors.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.Interops.PDF
{
    public class PDFInteropException : Exception
    {
        public PDFInteropException(string message) : base(message)
        {
        }

        public PDFInteropException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
