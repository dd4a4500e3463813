/*
 * Base class for procedure code: it holds a ProcedureTraitement and an optional string logger,
 * both settable only inside the assembly. Subclasses override Run and report progress through
 * LogInformation.
 */
using CALRITRA.Compagnons.TAI.Localization;
using CALRITRA.Compagnons.TAI.MailevaPJS;
using CALRITRA.Utilities;
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using ZXing;
using ZXing.Common;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Gère les procédures de traitement issues de la base de données
    /// </summary>
    public class DotNetCode
    {
        #region Attributes

        private ProcedureTraitement procedure;
        private Action<string> logger;

        #endregion

        #region Properties

        public ProcedureTraitement Procedure
        {
            get { return procedure; }
            internal set { procedure = value; }
        }

        public Action<string> Logger
        {
            get { return logger; }
            internal set { logger = value; }
        }        

        #endregion

        #region Methods        

        public void LogInformation(string message)
        {
            // A null logger makes logging a no-op, so a procedure runs without one configured.
            if (logger != null)
            {
                logger(message);
            }
        }

        /// <summary>
        /// Subclasses put their work here; the base version returns at once.
        /// </summary>
        public virtual void Run()
        {
        }

        #endregion
    }
}
