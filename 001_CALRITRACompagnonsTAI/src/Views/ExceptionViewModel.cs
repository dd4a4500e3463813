/*
 * View model that presents a print-processing exception message to the user and stores the user's
 * answer on that message. Composition creates a new instance for each import. The message must be
 * assigned before Document is read. The matching exception dialog writes Retry, Ignore or Abort
 * into the message's Result.
 */
using System;
using System.ComponentModel.Composition;
using CALRITRA.Compagnons.TAI.Events;
using CALRITRA.Compagnons.TAI.Interfaces;
using CALRITRA.Compagnons.TAI.Localization;
using H.NotifyIcon;
using Microsoft.Practices.Prism.ViewModel;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// This contract name matches the exception dialog window's export, which pairs the view model
    /// with that window.
    /// </summary>
    [Export("PrintProcessingExceptionMessage", typeof (IPrintProcessingMessageViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExceptionViewModel : NotificationObject, IPrintProcessingMessageViewModel
    {
        /// <summary>
        /// Mmessage de notification à traiter
        /// </summary>
        private PrintProcessingExceptionMessage exceptionMessage;

        #region Constructeur(s)
        public ExceptionViewModel()
        {
        }
        #endregion Constructeur(s)
        
        #region Membres de IPrintProcessingMessageViewModel
        public IPrintProcessingMessage Message
        {
            get { return exceptionMessage; }

            set
            {
                if (value == null)
                    throw new ArgumentNullException("value", Messages.ArgumentException_IsNull);

                if (!(value is PrintProcessingExceptionMessage))
                    throw new ArgumentException(Messages.ArgumentException_InvalidType, "value");

                exceptionMessage = value as PrintProcessingExceptionMessage;
                // Ignore is the default answer, and it stays if the dialog closes without a button
                // click.
                exceptionMessage.Result = PrintProcessingExceptionMessage.ExceptionResult.Ignore;
            }
        }

        public bool UserIsPrompted
        {
            get { return true; }
        }

        public string Document
        {
            // An empty PrintingName falls back to PrintingResourceName, so "" yields the resource
            // name.
            get { return exceptionMessage.Context.PrintingName != "" ? exceptionMessage.Context.PrintingName : exceptionMessage.Context.PrintingResourceName; }    
        }
        #endregion Membres de IPrintProcessingMessageViewModel
    }
}
