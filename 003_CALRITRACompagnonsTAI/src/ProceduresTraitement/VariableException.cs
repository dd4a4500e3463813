/*
 * Defines another exception type that carries only a message.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class VariableException : Exception
    {
        public VariableException(string message) : base(message)
        {
        }
    }
}
