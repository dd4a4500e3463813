namespace CALRITRA.Compagnons.TAI.Localization {
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Messages() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CALRITRA.Compagnons.TAI.Localization.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le type de la valeur n'est pas valide.
        /// </summary>
        public static string ArgumentException_InvalidType {
            get {
                return ResourceManager.GetString("ArgumentException_InvalidType", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur ne peut pas être nulle.
        /// </summary>
        public static string ArgumentException_IsNull {
            get {
                return ResourceManager.GetString("ArgumentException_IsNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur ne peut pas être nulle ou vide.
        /// </summary>
        public static string ArgumentException_IsNullOrEmpty {
            get {
                return ResourceManager.GetString("ArgumentException_IsNullOrEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à L'installation de l'imprimante est déjà en cours.
        /// </summary>
        public static string ClientPrinter_InstallationAlreadyRunning {
            get {
                return ResourceManager.GetString("ClientPrinter_InstallationAlreadyRunning", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à L'installation de l'imprimante a été annulée.
        /// </summary>
        public static string ClientPrinter_InstallationCanceled {
            get {
                return ResourceManager.GetString("ClientPrinter_InstallationCanceled", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impression traitée
        /// </summary>
        public static string Notification_PrintingProcessed_Title {
            get {
                return ResourceManager.GetString("Notification_PrintingProcessed_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d'ouvrir le contexte de l'imprimante.
        /// </summary>
        public static string PrintPrintingJob_CreateDCFailed {
            get {
                return ResourceManager.GetString("PrintPrintingJob_CreateDCFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Action terminée.
        /// </summary>
        public static string PrintProcessing_ActionCompleted {
            get {
                return ResourceManager.GetString("PrintProcessing_ActionCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Action : {0}
        /// </summary>
        public static string PrintProcessing_ActionStarted {
            get {
                return ResourceManager.GetString("PrintProcessing_ActionStarted", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Document traité.
        /// </summary>
        public static string PrintProcessing_DocumentProcessed {
            get {
                return ResourceManager.GetString("PrintProcessing_DocumentProcessed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lecture de la configuration du serveur {0}.
        /// </summary>
        public static string PrintProcessing_GetConfiguration {
            get {
                return ResourceManager.GetString("PrintProcessing_GetConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Document des pages {0} à {1}.
        /// </summary>
        public static string PrintProcessing_NewDocument {
            get {
                return ResourceManager.GetString("PrintProcessing_NewDocument", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouvelle impression : {0}
        /// </summary>
        public static string PrintProcessing_NewPrinting {
            get {
                return ResourceManager.GetString("PrintProcessing_NewPrinting", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucune réponse n'est attendue.
        /// </summary>
        public static string PrintProcessing_NoResponseExpected {
            get {
                return ResourceManager.GetString("PrintProcessing_NoResponseExpected", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouverture de l'impression {0}.
        /// </summary>
        public static string PrintProcessing_OpenPrintintJob {
            get {
                return ResourceManager.GetString("PrintProcessing_OpenPrintintJob", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impression traitée.
        /// </summary>
        public static string PrintProcessing_PrintingProcessed {
            get {
                return ResourceManager.GetString("PrintProcessing_PrintingProcessed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Procédure terminée : {0} document(s) traité(s).
        /// </summary>
        public static string PrintProcessing_ProcedureCompleted {
            get {
                return ResourceManager.GetString("PrintProcessing_ProcedureCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Procédure : {0}
        /// </summary>
        public static string PrintProcessing_ProcedureStarted {
            get {
                return ResourceManager.GetString("PrintProcessing_ProcedureStarted", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à L'utilisateur {0} n'est pas autorisé à utiliser les services de TAI ({1}).
        /// </summary>
        public static string PrintProcessing_UserNotAuthorized {
            get {
                return ResourceManager.GetString("PrintProcessing_UserNotAuthorized", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Veuillez patienter...
        /// </summary>
        public static string Progress_PleaseWait {
            get {
                return ResourceManager.GetString("Progress_PleaseWait", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Initialisation de la base de données...
        /// </summary>
        public static string Shell_InitializingDatabase {
            get {
                return ResourceManager.GetString("Shell_InitializingDatabase", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Démarrage des services...
        /// </summary>
        public static string Shell_InitializingServices {
            get {
                return ResourceManager.GetString("Shell_InitializingServices", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement de la configuration...
        /// </summary>
        public static string Shell_LoadingConfiguration {
            get {
                return ResourceManager.GetString("Shell_LoadingConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le serveur mandataire {0} demande une authentification pour rechercher les mises à jour.
        /// </summary>
        public static string Update_ProxyAuthenticationRequired {
            get {
                return ResourceManager.GetString("Update_ProxyAuthenticationRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connexion au serveur mandataire
        /// </summary>
        public static string Update_ProxyWindowTitle {
            get {
                return ResourceManager.GetString("Update_ProxyWindowTitle", resourceCulture);
            }
        }
    }
}
