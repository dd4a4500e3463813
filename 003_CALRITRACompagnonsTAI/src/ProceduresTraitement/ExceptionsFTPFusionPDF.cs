using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    #region ACTIONS
    #region ACTIONS - 'ActionFTP'

    /// <summary>
    /// Exception spécifique à l'action 'ActionFTP'.
    /// </summary>
    public class ActionFTPException : Exception
    {
        /// <summary>
        /// Crée une nouvelle instance de la classe 'ActionFTPException'.
        /// </summary>
        /// <param name="message">Le message de description de l'exception.</param>
        public ActionFTPException(String message) :
             base(message)
        {
        }
        /// <summary>
        /// Crée une nouvelle instance de la classe 'ActionFTPException'.
        /// </summary>
        /// <param name="message">Le message de description de l'exception.</param>
        /// <param name="innerException">L'exception interne.</param>
        public ActionFTPException(String message, Exception innerException) :
             base(message, innerException)
        {
        }
    }

    #endregion
    #region ACTIONS - 'ActionFusionPDF'

    /// <summary>
    /// Exception spécifique à l'action 'ActionFusionPDF'.
    /// </summary>
    public class ActionFusionPDFException : Exception
    {
        /// <summary>
        /// Crée une nouvelle instance de la classe 'ActionFusionPDFException'.
        /// </summary>
        /// <param name="message">Le message de description de l'exception.</param>
        public ActionFusionPDFException(String message) :
             base(message)
        {
        }
        /// <summary>
        /// Crée une nouvelle instance de la classe 'ActionFusionPDFException'.
        /// </summary>
        /// <param name="message">Le message de description de l'exception.</param>
        /// <param name="innerException">L'exception interne.</param>
        public ActionFusionPDFException(String message, Exception innerException) :
             base(message, innerException)
        {
        }
    }

    #endregion
    #endregion
}
