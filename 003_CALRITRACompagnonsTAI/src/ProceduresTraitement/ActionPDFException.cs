/*
 * Defines an exception type that carries only a message.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionPDFException : Exception
    {
        public ActionPDFException(string message) : base(message)
        {
        }
    }
}
