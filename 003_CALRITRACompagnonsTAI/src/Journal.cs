/*
 * Models one log event for a processing procedure and a print job as an XML-serializable object,
 * and turns it into bytes and back. DataEventLog copies the name and job fields from the procedure
 * and job objects and flattens an exception chain into one text. It also holds lists of
 * DataEventLogVariable name/value pairs and timestamped DataEventLogProcess entries. RawData
 * serializes the whole object with XmlSerializer, and GetDataEventLog rebuilds it from those
 * bytes. Both return null instead of throwing, so the lists and the parameterless constructors
 * must stay compatible with XmlSerializer for the round trip to work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Permet de gérer les données d'un évènement de journalisation.
    /// </summary>
    public class DataEventLog
    {
        #region Attributs

        /// <summary>
        /// Both lists start empty, so an event built without them serializes as empty elements.
        /// Constructors that take lists replace these with the caller's own list objects, so later
        /// changes the caller makes to those lists show up in the event.
        /// </summary>
        private List<DataEventLogVariable> variables = new List<DataEventLogVariable>();
        private List<DataEventLogProcess> logProcess = new List<DataEventLogProcess>();

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLog()
        {
            this.Procedure = "";
            this.PrintJobNumber = "";
            this.PrintJobName = "";
            // The date 1900-01-01 marks an event with no print job attached. This is also the
            // constructor XmlSerializer calls before it fills in the stored values.
            this.PrintJobDateTime = new DateTime(1900, 1, 1);
            this.PrintJobSignature = "";
            this.PrintJobUser = "";
            this.Error = "";
            this.StackTraceError = "";
            this.PageFrom = 0;
            this.PageTo = 0;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLog(Exception exception)
        {
            this.Procedure = "";
            this.PrintJobNumber = "";
            this.PrintJobName = "";
            this.PrintJobDateTime = new DateTime(1900, 1, 1);
            this.PrintJobSignature = "";
            this.PrintJobUser = "";
            this.Error = exception.Message;
            Exception innerException = exception.InnerException;

            // Walks the InnerException chain and prepends each message, so the innermost cause
            // ends up first: outer "A" wrapping "B" wrapping "C" yields "C", "B", "A" on separate
            // lines. A null exception throws NullReferenceException on the line above.
            while (innerException != null)
            {
                this.Error = innerException.Message + Environment.NewLine + this.Error;
                innerException = innerException.InnerException;
            }
            // Only the outermost exception's stack trace is kept, and it is null for an exception
            // that was created but never thrown.
            this.StackTraceError = exception.StackTrace;
            this.PageFrom = 0;
            this.PageTo = 0;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLog(ProcedureTraitement procedure, TravailImpression printJob)
        {
            // procedure and printJob must not be null, because each field is read directly from
            // them.
            this.Procedure = procedure.Nom;
            this.PrintJobNumber = printJob.Numero;
            this.PrintJobName = printJob.Nom;
            this.PrintJobDateTime = printJob.DateHeure;
            this.PrintJobSignature = printJob.Signature;
            this.PrintJobUser = printJob.Utilisateur;
            this.Error = "";
            this.StackTraceError = "";
            this.PageFrom = 0;
            this.PageTo = 0;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLog(ProcedureTraitement procedure, TravailImpression printJob, Exception exception, List<DataEventLogVariable> variables)
        {
            this.Procedure = procedure.Nom;
            this.PrintJobNumber = printJob.Numero;
            this.PrintJobName = printJob.Nom;
            this.PrintJobDateTime = printJob.DateHeure;
            this.PrintJobSignature = printJob.Signature;
            this.PrintJobUser = printJob.Utilisateur;
            this.Error = exception.Message;
            Exception innerException = exception.InnerException;

            while (innerException != null)
            {
                this.Error = innerException.Message + Environment.NewLine + this.Error;
                innerException = innerException.InnerException;
            }
            this.StackTraceError = exception.StackTrace;
            // Stores the given list reference, so passing null leaves Variables null instead of
            // empty.
            this.variables = variables;
            this.PageFrom = 0;
            this.PageTo = 0;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLog(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, Exception exception, List<DataEventLogVariable> variables, List<DataEventLogProcess> logProcess)
        {
            this.Procedure = procedure.Nom;
            this.PrintJobNumber = printJob.Numero;
            this.PrintJobName = printJob.Nom;
            this.PrintJobDateTime = printJob.DateHeure;
            this.PrintJobSignature = printJob.Signature;
            this.PrintJobUser = printJob.Utilisateur;
            this.Error = exception.Message;
            Exception innerException = exception.InnerException;

            while (innerException != null)
            {
                this.Error = innerException.Message + Environment.NewLine + this.Error;
                innerException = innerException.InnerException;
            }
            this.StackTraceError = exception.StackTrace;
            this.variables = variables;
            // The page bounds are stored as given, while the other constructors leave both at 0.
            this.PageFrom = pageFrom;
            this.PageTo = pageTo;
            this.logProcess = logProcess;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLog(ProcedureTraitement procedure, TravailImpression printJob, int pageFrom, int pageTo, List<DataEventLogVariable> variables, List<DataEventLogProcess> logProcess)
        {
            this.Procedure = procedure.Nom;
            this.PrintJobNumber = printJob.Numero;
            this.PrintJobName = printJob.Nom;
            this.PrintJobDateTime = printJob.DateHeure;
            this.PrintJobSignature = printJob.Signature;
            this.PrintJobUser = printJob.Utilisateur;
            this.Error = "";
            this.StackTraceError = "";
            this.variables = variables;
            this.PageFrom = pageFrom;
            this.PageTo = pageTo;
            this.logProcess = logProcess;
        }

        #endregion

        #region Proprietes

        public string Procedure { get; set; }

        public string PrintJobNumber { get; set; }

        public string PrintJobName { get; set; }

        public DateTime PrintJobDateTime { get; set; }

        public string PrintJobSignature { get; set; }

        public string PrintJobUser { get; set; }

        public string Error { get; set; }

        public string StackTraceError { get; set; }

        /// <summary>
        /// Get-only lists are still round-tripped: XmlSerializer writes them and, when
        /// deserializing, adds items to the list returned by the getter. This works only because
        /// the field is initialized.
        /// </summary>
        public List<DataEventLogVariable> Variables
        {
            get { return this.variables; }
        }

        public int PageFrom { get; set; }

        public int PageTo { get; set; }

        public List<DataEventLogProcess> LogProcess
        {
            get { return this.logProcess; }
        }

        /// <summary>
        /// Serializes this event to XML in memory and copies it into a byte array. Any
        /// serialization error is swallowed and null is returned.
        /// </summary>
        public byte[] RawData
        {
            get
            {
                MemoryStream memoryStream = null;
                byte[] buffer = null;

                try
                {
                    memoryStream = new MemoryStream();
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataEventLog));
                    xmlSerializer.Serialize((Stream)memoryStream, this);
                    buffer = new byte[memoryStream.Length];
                    // Serialize leaves the position at the end, so the stream must be rewound
                    // first. Without this, Read would copy nothing and the result would be an
                    // all-zero buffer.
                    memoryStream.Seek(0L, SeekOrigin.Begin);
                    memoryStream.Read(buffer, 0, buffer.Length);
                }
                catch
                {
                }
                finally
                {
                    if (memoryStream != null)
                    {
                        memoryStream.Close();
                        memoryStream.Dispose();
                    }
                }

                return buffer;
            }
        }
        #endregion

        #region Fonctions publiques

        /// <summary>
        /// Permet d'obtenir un objet DataEventLog a partir d'un tableau de bytes
        /// </summary>
        /// <param name="rawData">Tableau de bytes</param>
        /// <returns>Un instance d'un DataEventLog deserialisée</returns>
        public static DataEventLog GetDataEventLog(byte[] rawData)
        {
            // Reverses RawData. Null input, malformed XML and XML of another shape all end in the
            // empty catch and return null.
            MemoryStream memoryStream = null;

            try
            {
                memoryStream = new MemoryStream(rawData);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataEventLog));
                return (DataEventLog)xmlSerializer.Deserialize((Stream)memoryStream);
            }
            catch
            {
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }
            }
            return null;
        }
        #endregion

    }

    /// <summary>
    /// Variables utilisées par un traitement.
    /// </summary>
    public class DataEventLogVariable
    {
        #region Constructeur

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLogVariable()
        {
            // XmlSerializer needs this public parameterless constructor to create instances when
            // deserializing. Both properties start as empty strings rather than null.
            this.Name = "";
            this.Value = "";
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLogVariable(string name, string value)
        {
            // Name and Value are stored as given, including null.
            this.Name = name;
            this.Value = value;
        }

        #endregion

        #region Proprietes

        public string Name { get; set; }

        public string Value { get; set; }

        #endregion
    }

    /// <summary>
    /// Classe permettant de determiner des evenement de process (Ex: "Communication FTP termine")
    /// </summary>
    public class DataEventLogProcess
    {
        #region Constructeur

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLogProcess()
        {
            // DateTime.Now gives the local time at construction, and when deserializing, the
            // stored OccuredAt value overwrites it.
            this.OccuredAt = DateTime.Now;
            this.Informations = "";
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLogProcess(string informations)
        {
            this.OccuredAt = DateTime.Now;
            this.Informations = informations;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DataEventLogProcess(DateTime occuredAt, string informations)
        {
            this.OccuredAt = occuredAt;
            this.Informations = informations;
        }

        #endregion

        #region Proprietes

        public DateTime OccuredAt { get; set; }

        public string Informations { get; set; }

        #endregion
    }
}
