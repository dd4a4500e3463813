/*
 * Defines the messages that print processing exchanges with the user and the context they share.
 * Each message keeps a reference to a context object rather than a copy, so variables and actions
 * added later to that context are seen through every message that holds it. Report messages are
 * built with ExpectedReply false; the exception, printer-choice and procedure-choice messages set
 * it true and carry settable fields that the receiver fills in as its answer. Such an answered
 * message is an IPrintProcessingMessage, the type that PostReply takes.
 */
using System;
using System.Collections.Generic;

namespace CALRITRA.Compagnons.TAI.Interfaces
{
    /// <summary>
    /// Message échangé entre le traitement des impressions et l'utilisateur.
    /// </summary>
    public interface IPrintProcessingMessage
    {
        /// <summary>
        /// Settable, so it can change after construction; each message type's constructor gives its
        /// starting value.
        /// </summary>
        bool ExpectedReply { get; set; }

        IPrintPocessingMessageContext Context { get; }
    }

    /// <summary>
    /// Contexte du travail d'impression traité.
    /// </summary>
    public interface IPrintPocessingMessageContext
    {
        /// <summary>
        /// The only context member without a public setter; it is fixed when the context is
        /// created.
        /// </summary>
        string PrintingResourceName { get; }
        DateTime PrintingDateTime { get; set; }
        string PrintingName { get; set; }
        string PrintingUser { get; set; }
        string ProcedureName { get; set; }
        int PageFrom { get; set; }
        int PageTo { get; set; }
        int Documents { get; set; }
        /// <summary>
        /// Get-only lists: entries are added to the one shared list, which cannot be replaced.
        /// </summary>
        List<PrintProcessingVariable> Variables { get; }
        List<PrintProcessingAction> Actions { get; }
    }

    /// <summary>
    /// Modèle de vue d'un message qui attend une réponse de l'utilisateur.
    /// </summary>
    public interface IPrintProcessingMessageViewModel
    {
        /// <summary>
        /// Write-only: the view model is handed its message and exposes no getter for it.
        /// </summary>
        IPrintProcessingMessage Message { set; }

        bool UserIsPrompted { get; }

        string Document { get; }
    }

    public class PrintProcessingMessageContext : IPrintPocessingMessageContext
    {
        /// <summary>
        /// The text members start empty rather than null; PrintingDateTime and the counts keep
        /// their defaults, DateTime.MinValue and zero, until set.
        /// </summary>
        public PrintProcessingMessageContext(string printingResourceName)
        {
            PrintingResourceName = printingResourceName;
            PrintingName = "";
            PrintingUser = "";
            ProcedureName = "";
        }

        public string PrintingResourceName { get; private set; }
        public DateTime PrintingDateTime { get; set; }
        public string PrintingName { get; set; }
        public string PrintingUser { get; set; }
        public string ProcedureName { get; set; }
        public int PageFrom { get; set; }
        public int PageTo { get; set; }
        public int Documents { get; set; }
        public List<PrintProcessingVariable> Variables { get; } = new List<PrintProcessingVariable>();
        public List<PrintProcessingAction> Actions { get; } = new List<PrintProcessingAction>();
    }

    public class PrintProcessingVariable
    {
        public PrintProcessingVariable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class PrintProcessingAction
    {
        public PrintProcessingAction(string name, string description)
        {
            Name = name;
            Description = description;
            // The start is local time, taken when the action object is created; EndedAt stays null
            // until it is set, so null means no end has been recorded.
            StartedAt = DateTime.Now;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public DateTime StartedAt { get; private set; }
        public DateTime? EndedAt { get; set; }
        public List<string> ProgressMessages { get; } = new List<string>();
    }

    /// <summary>
    /// Base des messages : le contexte est partagé avec le traitement en cours.
    /// </summary>
    public abstract class PrintProcessingMessage : IPrintProcessingMessage
    {
        /// <summary>
        /// Subclasses pass a fixed expectedReply: false for reports, true for the exception,
        /// printer and procedure messages.
        /// </summary>
        protected PrintProcessingMessage(IPrintPocessingMessageContext context, bool expectedReply)
        {
            Context = context;
            ExpectedReply = expectedReply;
        }

        public bool ExpectedReply { get; set; }

        public IPrintPocessingMessageContext Context { get; private set; }
    }

    /// <summary>
    /// Avancement du traitement (sans réponse).
    /// </summary>
    public class PrintProcessingReportMessage : PrintProcessingMessage
    {
        public enum ReportType
        {
            PrintingStarted,
            ContentReading,
            ProcedureStarted,
            DocumentFound,
            ProcessInProgress,
            ActionCompleted,
            DocumentProceeded,
            ProcedureCompleted,
            PrintedProceduresIsEnded,
            MailevaTransmission
        }

        /// <summary>
        /// Text is free wording kept alongside the Type.
        /// </summary>
        public PrintProcessingReportMessage(IPrintPocessingMessageContext context, ReportType type, string text) : base(context, false)
        {
            Type = type;
            Text = text;
        }

        public ReportType Type { get; private set; }

        public string Text { get; private set; }
    }

    /// <summary>
    /// Erreur soumise à l'utilisateur : réessayer, ignorer ou abandonner.
    /// </summary>
    public class PrintProcessingExceptionMessage : PrintProcessingMessage
    {
        public enum ExceptionResult
        {
            Retry,
            Ignore,
            Abort
        }

        /// <summary>
        /// Result starts at Ignore, so a message returned without a choice being made reads as
        /// Ignore.
        /// </summary>
        public PrintProcessingExceptionMessage(IPrintPocessingMessageContext context, Exception exception) : base(context, true)
        {
            Exception = exception;
            Result = ExceptionResult.Ignore;
        }

        public Exception Exception { get; private set; }

        public ExceptionResult Result { get; set; }
    }

    /// <summary>
    /// Choix de l'imprimante et des propriétés d'impression.
    /// </summary>
    public class PrintProcessingSelectPrinterMessage : PrintProcessingMessage
    {
        /// <summary>
        /// Valeurs de l'orientation (celles de la structure DEVMODE).
        /// </summary>
        public static class PrintingOrientation
        {
            /// <summary>
            /// Orientation holds one of these values, or -1 as left by the constructor.
            /// </summary>
            public const short Portrait = 1;
            public const short Landscape = 2;
        }

        public PrintProcessingSelectPrinterMessage(IPrintPocessingMessageContext context) : base(context, true)
        {
            Document = "";
            PrinterName = "";
            Pages = "";
            // The short fields start at -1 and the strings at empty; PrintProperties is the one
            // member left null.
            Orientation = -1;
            PaperSize = -1;
            PaperWidth = -1;
            PaperLength = -1;
            Copies = -1;
        }

        public string Document { get; set; }
        public string PrinterName { get; set; }
        public byte[] PrintProperties { get; set; }
        public string Pages { get; set; }
        public short Orientation { get; set; }
        public short PaperSize { get; set; }
        public short PaperWidth { get; set; }
        public short PaperLength { get; set; }
        public short Copies { get; set; }
    }

    /// <summary>
    /// Choix des procédures manuelles à exécuter.
    /// </summary>
    public class PrintProcessingSelectProceduresMessage : PrintProcessingMessage
    {
        /// <summary>
        /// One entry per offered procedure; Targeted starts false and is the field set to pick a
        /// procedure.
        /// </summary>
        public class TargetProcedure
        {
            public TargetProcedure(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public bool Targeted { get; set; }
        }

        public PrintProcessingSelectProceduresMessage(IPrintPocessingMessageContext context) : base(context, true)
        {
        }

        /// <summary>
        /// Starts empty; entries are added to this list, which cannot be replaced.
        /// </summary>
        public List<TargetProcedure> Procedures { get; } = new List<TargetProcedure>();
    }
}
