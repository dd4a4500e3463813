/*
 * Exception type that carries a message, optionally wrapping the exception that caused it.
 */
using System;

namespace CALRITRA.Compagnons.TAI
{
    public class TravailImpressionException : Exception
    {
        public TravailImpressionException(string message) :base(message)
        {
        }

        /// <summary>
        /// Passes the cause to the base class as InnerException, so its details remain available.
        /// </summary>
        public TravailImpressionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
