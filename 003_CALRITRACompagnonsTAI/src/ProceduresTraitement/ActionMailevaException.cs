/*
 * Defines an exception that carries a message and, optionally, the underlying exception that
 * caused it.
 */
namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class ActionMailevaException : System.Exception
    {
        public ActionMailevaException(string message) : base(message) { }
        /// <summary>
        /// Passing the cause to the base class keeps it available as InnerException.
        /// </summary>
        public ActionMailevaException(string message, System.Exception innerException)
            : base(message, innerException) { }
    }
}
