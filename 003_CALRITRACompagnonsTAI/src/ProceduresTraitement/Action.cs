using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Data;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Action.
    /// </summary>
    public abstract class Action : ICloneable
    {
        /// <summary>
        /// Column names shared by SauverDefinition and ChargerDefinition. Renaming one stops
        /// already saved definitions from loading that value.
        /// </summary>
        private const string colonneNature = "nature";
        private const string colonneDescription = "description";
        private const string colonneConditions = "conditions";
        private const string colonneActive = "active";
        private const string colonneHandlingError = "handlingError";

        /// <summary>
        /// Procédure de Traitement propriétaire de l'Action.
        /// </summary>
        protected ProcedureTraitement procedureTraitement;

        /// <summary>
        /// Nature de l'action.
        /// </summary>
        protected NatureAction nature;

        /// <summary>
        /// Description de l'Action.
        /// </summary>
        protected string description = "";

        /// <summary>
        /// Liste des conditions de mise en oeuvre de cette action.
        /// </summary>
        private List<Condition> conditions = new List<Condition>();

        /// <summary>
        /// Identifiant de l'Action, qui persiste indépendamment de son ordre d'exécution.
        /// </summary>
        protected short idAction;

        /// <summary>
        /// Saved with the definition. On load, a DBNull value in the column leaves it at true.
        /// </summary>
        protected bool active = true;

        /// <summary>
        /// Gestion des erreurs lors de l'exécution de l'action
        /// </summary>
        protected HandlingActionError handlingError;
        /// <summary>
        /// Only ever set to false in the shown code. It is exposed read-only through
        /// PrintingPerformed.
        /// </summary>
        protected bool printingPerformed;

        /// <summary>
        /// Exécution de l'action.
        /// </summary>
        /// <param name="document">Document à traiter.</param>
        public abstract void Executer(List<Page> document);

        #region Constructeur

        /// <summary>
        /// Constructeur.
        /// </summary>
        public Action()
            : base()
        {
            // A new action stops on error by default. ChargerDefinition overwrites this from the
            // stored column.
            handlingError = HandlingActionError.Stop;
            printingPerformed = false;
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Procédure de Traitement propriétaire de l'Action.
        /// </summary>
        public ProcedureTraitement ProcedureTraitement
        {
            get { return procedureTraitement; }
            set { procedureTraitement = value; }
        }

        /// <summary>
        /// Nature de l'action.
        /// </summary>
        public NatureAction Nature
        {
            get { return nature; }
            set { nature = value; }
        }

        /// <summary>
        /// Description de l'Action.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Liste des conditions de mise en oeuvre de cette action.
        /// </summary>
        public List<Condition> Conditions
        {
            get { return conditions; }
            set { conditions = value; }
        }

        /// <summary>
        /// Identifiant de l'Action, qui persiste indépendamment de son ordre d'exécution.
        /// </summary>
        public short IdAction
        {
            get { return idAction; }
            set { idAction = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Gestion des erreurs lors de l'exécution de l'action
        /// </summary>
        public HandlingActionError HandlingError
        {
            get { return handlingError; }
            set { handlingError = value; }
        }

        /// <summary>
        /// False unless a derived action overrides it.
        /// </summary>
        public virtual bool PrintingAction
        {
            get { return false; }
        }

        public bool PrintingPerformed
        {
            get { return printingPerformed; }
        }

        /// <summary>
        /// Auto-property with no initializer, so it starts false.
        /// </summary>
        public bool FirstRun
        {
            get;
            set;
        }

        #endregion

        #region Evènements

        /// <summary>
        /// Evénement indiquant une interruption temporaire d'un Traitement Automatique de Travaux (TAT) notifiant l'utilisateur d'une action sur un ou plusieurs Travaux d'Impression, en cours d'exécution.
        /// </summary>
        public event ExecuteInProgressEventHandler ExecuteInProgress;
        public delegate void ExecuteInProgressEventHandler(string message);
        /// <summary>
        /// The message is raised only when at least one handler is subscribed; with none it is
        /// dropped.
        /// </summary>
        protected void OnExecuteInProgress(string message)
        {
            if (ExecuteInProgress != null)
                ExecuteInProgress(message);
        }

        #endregion

        /// <summary>
        /// Forwards the request to the owning procedure with this action as sender, so
        /// procedureTraitement must be assigned first.
        /// </summary>
        protected ProcedureTraitement.InteractionRequestResult OnInteractionRequested(Dictionary<string, object> parameters)
        {
            return procedureTraitement.OnInteractionRequested(this, parameters);
        }

        /// <summary>
        /// Separator for multi-line settings. SplitOnLineBreak splits on each of its two characters
        /// separately.
        /// </summary>
        protected const string _lineBreak = "\r\n";

        /// <summary>
        /// Sérialise la définition de l'action.
        /// </summary>
        /// <param name="destination">Conteneur pour la sérialisation.</param>
        public virtual void SauverDefinition(DataRow destination)
        {
            // The nature is written as its name, not its number.
            destination[colonneNature] = nature.ToString();
            destination[colonneDescription] = description;
            destination[colonneActive] = active;
            // The enum is stored as its underlying number, e.g. a value of 2 is written as 2, not
            // as its name. A value outside the short range would make Parse throw.
            destination[colonneHandlingError] = short.Parse(handlingError.ToString("d"));
            destination[colonneConditions] = Condition.SerialiserConditions(conditions);
        }

        /// <summary>
        /// Désérialise la définition de l'action.
        /// </summary>
        /// <param name="source">Conteneur pour la désérialisation.</param>
        public virtual void ChargerDefinition(DataRow source)
        {
            // Concatenating with "" turns DBNull into an empty string.
            description = source[colonneDescription] + "";
            // Definitions without this value keep the current one, true by default.
            if (source[colonneActive] != DBNull.Value)
                active = (Boolean)source[colonneActive];
            // No DBNull guard here: the column must hold a number, since Enum.ToObject throws on
            // DBNull.
            handlingError = (HandlingActionError)Enum.ToObject(typeof(HandlingActionError), source[colonneHandlingError]);
            // The owning procedure is passed along, so it should be assigned before loading.
            Condition.DeserialiserConditions(source[colonneConditions] + "", procedureTraitement, conditions);
        }

        /// <summary>
        /// Null and "" both count as missing: GetValueOrDefault("", "x") returns "x".
        /// </summary>
        protected string GetValueOrDefault(string value, string defaultValue)
        {
            return !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        /// <summary>
        /// For strings, the empty-string rule of the overload above applies. For other reference
        /// types only null falls back to the default.
        /// </summary>
        protected T GetValueOrDefault<T>(T value, T defaultValue) where T: class
        {
            if (typeof(T) == typeof(string))
            {
                var stringValue = value as string;
                return this.GetValueOrDefault(stringValue, defaultValue as string) as T;
            }
            else
            {
                return value != null ? value : defaultValue;
            }
        }


        /// <summary>
        /// Each line is either a wildcard pattern listed with Directory.EnumerateFiles, or a plain
        /// path passed through Moteur.ValidateFileName without an existence check. Null or empty
        /// input returns an empty array. Errors from listing a directory are not caught here.
        /// </summary>
        protected string[] GetFilesPaths(string patterns)
        {
            var filePaths = new List<string>();
            if (!string.IsNullOrEmpty(patterns))
            {
                // On sépare les modèles de chemins placés sur des lignes distinctes
                foreach (var pattern in patterns.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // On regarde s'il n'y a pas des Wildcards dans le nom du fichier, les caractères * et ? (cf. LikeOperator.LikeString pour explications)
                    if (pattern.Contains(@"*") || pattern.Contains(@"?"))
                    {
                        var path = Path.GetDirectoryName(pattern);
                        var filter = Path.GetFileName(pattern);
                        // Wildcards only act on the file-name part; the directory part is taken
                        // literally, e.g. "C:\out\*.pdf" lists the .pdf files of C:\out.
                        filePaths.AddRange(Directory.EnumerateFiles(path, filter));
                    }
                    else
                    {
                        // On ajoute chaque fichier joint
                        filePaths.Add(Moteur.ValidateFileName(pattern));
                    }
                }
            }
            return filePaths.ToArray();
        }

        protected IList<string> SplitOnLineBreak(string lines)
        {
            // RemoveEmptyEntries drops the empty piece between '\r' and '\n'. For example
            // "a\r\nb\r\n\r\nc" gives "a", "b", "c", so blank lines vanish.
            return lines.Split(_lineBreak.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// When silent, the exception becomes a "[WARN] " progress message and execution goes on.
        /// Otherwise it is rethrown to the caller.
        /// </summary>
        protected void HandlePotentiallySilentException(Exception ex, bool handleSilently)
        {
            if(handleSilently)
            {
                OnExecuteInProgress("[WARN] " + ex.Message);
            }
            else
            {
                throw ex;
            }
        }

        /// <summary>
        /// Retourne une copie de cette instance.
        /// </summary>
        /// <returns>Copie créée.</returns>
        public virtual object Clone()
        {
            // The copy comes from the owning procedure's factory for the same nature, so each
            // override must copy its own fields. idAction is not copied. The list is new, but it
            // holds the same Condition instances as the original.
            var clone = procedureTraitement.CreerAction(this.nature);
            clone.description = this.description;
            clone.active = this.active;
            clone.handlingError = this.handlingError;
            foreach (var condition in this.conditions)
            {
                clone.conditions.Add(condition);
            }
            return clone;
        }

        /// <summary>
        /// Représente la valeur de cet objet sous la forme d'un objet <see cref="Type">String</see>.
        /// </summary>
        /// <returns>Une <see cref="Type">String</see> qui représente la valeur de cet objet <see cref="Type">Object</see>.</returns>
        public override string ToString()
        {
            return "Action " + this.Nature;
        }

        

        #region Chargement des colonnes

        /// <summary>
        /// Charge une colonne DataTable sous la forme d'une date.
        /// </summary>
        /// <param name="dataFieldValue">Valeur de la colonne.</param>
        /// <param name="valueIfNull">Valeur à consigner si la colonne contient <i>DbNull</i>.</param>
        /// <param name="valueIfFailed">Valeur à consigner si le chargement a échoué.</param>
        /// <returns>Valeur chargée.</returns>
        public DateTime ChargerColonne_DateTime(object dataFieldValue, DateTime valueIfNull = default(DateTime), DateTime valueIfFailed = default(DateTime))
        {
            // DBNull is tested first. Any other value goes through its string form, and null
            // becomes "", which fails to parse and returns valueIfFailed.
            if (DBNull.Value.Equals(dataFieldValue))
                return valueIfNull;
            DateTime d;
            // Parsed with the current culture, so the accepted date format depends on the machine
            // settings.
            if (DateTime.TryParse(dataFieldValue + "", out d))
                return d;
            else
                return valueIfFailed;
        }

        /// <summary>
        /// Charge une colonne DataTable sous la forme d'un booléen.
        /// </summary>
        /// <param name="dataFieldValue">Valeur de la colonne.</param>
        /// <param name="valueIfNull">Valeur à consigner si la colonne contient <i>DbNull</i>.</param>
        /// <param name="valueIfFailed">Valeur à consigner si le chargement a échoué.</param>
        /// <returns>Valeur chargée.</returns>
        public bool ChargerColonne_Boolean(object dataFieldValue, bool valueIfNull = false, bool valueIfFailed = false)
        {
            if (DBNull.Value.Equals(dataFieldValue))
                return valueIfNull;
            bool b;
            // Boolean.TryParse accepts only "True" or "False" in any case. A stored 1 or 0
            // therefore returns valueIfFailed.
            if (Boolean.TryParse(dataFieldValue + "", out b))
                return b;
            else
                return valueIfFailed;
        }

        /// <summary>
        /// Charge une colonne DataTable sous la forme d'une valeur énumérée.
        /// </summary>
        /// <typeparam name="T">Type enum associé.</typeparam>
        /// <param name="dataFieldValue">Valeur de la colonne.</param>
        /// <param name="valueIfNull">Valeur à consigner si la colonne contient <i>DbNull</i>.</param>
        /// <returns>Valeur chargée.</returns>
        public T ChargerColonne_Enum<T>(object dataFieldValue, T valueIfNull = default(T))
        {
            if (DBNull.Value.Equals(dataFieldValue))
                return valueIfNull;
            // No fallback here: a string or other non-integral value makes Enum.ToObject throw.
            return (T)Enum.ToObject(typeof(T), dataFieldValue);
        }

        /// <summary>
        /// Charge une colonne DataTable sous la forme d'une valeur numérique.
        /// </summary>
        /// <param name="dataFieldValue">Valeur de la colonne.</param>
        /// <param name="valueIfNull">Valeur à consigner si la colonne contient <i>DbNull</i>.</param>
        /// <param name="valueIfFailed">Valeur à consigner si le chargement a échoué.</param>
        /// <returns>Valeur chargée.</returns>
        public Nullable<int> ChargerColonne_IntNullable(object dataFieldValue, Nullable<int> valueIfNull = default(Nullable<int>), Nullable<int> valueIfFailed = default(Nullable<int>))
        {
            if (DBNull.Value.Equals(dataFieldValue))
                return valueIfNull;
            int i;
            // A value such as "12.5", or one beyond the Int32 range, returns valueIfFailed.
            if (Int32.TryParse(dataFieldValue + "", out i))
                return i;
            else
                return valueIfFailed;
        }

        #endregion
    }
}
