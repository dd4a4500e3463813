using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Exception générique du projet
    /// </summary>
    public class ActionLOGIDOCException : Exception
    {
        /// <summary>
        /// ActionLOGIDOCException construcor
        /// </summary>
        public ActionLOGIDOCException(string message) : base(message)
        { }

        /// <summary>
        /// ActionLOGIDOCException construcor
        /// </summary>
        public ActionLOGIDOCException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
