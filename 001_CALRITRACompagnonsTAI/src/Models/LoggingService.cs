/*
 * Writes each print-processing message to the Windows event log under the application name, as one
 * shared MEF instance. Log turns the message into a DataEventLog through ToDataEventLog and builds
 * a readable text through describe. It writes the entry as Error for an exception message and as
 * Information otherwise, with the DataEventLog bytes attached as raw data.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CALRITRA.Compagnons.TAI.Interfaces;

namespace CALRITRA.Compagnons.TAI.Models
{
    /// <summary>
    /// Journal des messages du traitement des impressions : une entrée du journal Application par
    /// message, sous le nom de l'application, avec le DataEventLog du message comme données.
    /// </summary>
    [Export(typeof(ILoggingService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoggingService : ILoggingService
    {
        /// <summary>
        /// Stays 0 until SetServiceParameters is called. In this class it is only stored and
        /// returned.
        /// </summary>
        private int applicationLogMaxDays;

        public int ApplicationLogMaxDays
        {
            get { return applicationLogMaxDays; }
        }

        public void SetServiceParameters(int applicationLogMaxDays)
        {
            this.applicationLogMaxDays = applicationLogMaxDays;
        }

        public void Log(string user, IPrintProcessingMessage message)
        {
            DataEventLog data = ToDataEventLog(user, message);
            EventLogEntryType type = message is PrintProcessingExceptionMessage ? EventLogEntryType.Error : EventLogEntryType.Information;
            // The event ID and category are both passed as 0.
            EventLog.WriteEntry(Global.ApplicationName, describe(user, message), type, 0, 0, data.RawData);
        }

        /// <summary>
        /// Données du journal : travail, procédure, pages, variables, actions et erreur du message.
        /// </summary>
        public static DataEventLog ToDataEventLog(string user, IPrintProcessingMessage message)
        {
            IPrintPocessingMessageContext context = message.Context;
            PrintProcessingExceptionMessage exceptionMessage = message as PrintProcessingExceptionMessage;
            // Exception details are attached only when the message is an exception message whose
            // Exception is set.
            DataEventLog data = exceptionMessage != null && exceptionMessage.Exception != null ? new DataEventLog(exceptionMessage.Exception) : new DataEventLog();
            data.Procedure = context.ProcedureName ?? "";
            // Only the file name is kept, without its folder or extension, so "job.spl" becomes
            // "job".
            data.PrintJobNumber = Path.GetFileNameWithoutExtension(context.PrintingResourceName ?? "");
            data.PrintJobName = context.PrintingName ?? "";
            data.PrintJobDateTime = context.PrintingDateTime;
            // Uses the logging user when the print job has no user of its own.
            data.PrintJobUser = string.IsNullOrEmpty(context.PrintingUser) ? user : context.PrintingUser;
            data.PageFrom = context.PageFrom;
            data.PageTo = context.PageTo;
            data.Variables.AddRange(context.Variables.Select(v => new DataEventLogVariable(v.Name, v.Value)));
            // Progress is flattened in order of actions, then messages, each one prefixed by its
            // action's name, so action "Send" with message "ok" gives "Send : ok".
            foreach (PrintProcessingAction action in context.Actions)
                data.LogProcess.AddRange(action.ProgressMessages.Select(m => new DataEventLogProcess(action.Name + " : " + m)));
            return data;
        }

        private static string describe(string user, IPrintProcessingMessage message)
        {
            PrintProcessingReportMessage report = message as PrintProcessingReportMessage;
            PrintProcessingExceptionMessage exception = message as PrintProcessingExceptionMessage;
            // Report messages give "Type : Text" and exception messages give "exception text
            // (Result)". Any other message falls back to its type name.
            string text = report != null ? report.Type + " : " + report.Text
                : exception != null ? exception.Exception.Message + " (" + exception.Result + ")"
                : message.GetType().Name;
            // The first line names the user and the print job, and the detail text follows on the
            // next line.
            return user + " - " + message.Context.PrintingName + Environment.NewLine + text;
        }
    }
}
