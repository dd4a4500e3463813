namespace CALRITRA.Compagnons.TAI.Localization {
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ConfigurationView {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ConfigurationView() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CALRITRA.Compagnons.TAI.Localization.ConfigurationView", typeof(ConfigurationView).Assembly);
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
        ///   Recherche une chaîne localisée semblable à Le compte doit être vérifié.
        /// </summary>
        public static string Error_AccountShouldBeVerified {
            get {
                return ResourceManager.GetString("Error_AccountShouldBeVerified", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La vérification du compte a échoué.
        /// </summary>
        public static string Error_AccountVerificationFailed {
            get {
                return ResourceManager.GetString("Error_AccountVerificationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom du serveur n'est pas valide.
        /// </summary>
        public static string Error_HostServerInvalid {
            get {
                return ResourceManager.GetString("Error_HostServerInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le dossier Maileva n'est pas défini.
        /// </summary>
        public static string Error_MailevaDirectoryUndefined {
            get {
                return ResourceManager.GetString("Error_MailevaDirectoryUndefined", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le serveur FTP Maileva doit être vérifié.
        /// </summary>
        public static string Error_MailevaFTPServerShouldBeVerified {
            get {
                return ResourceManager.GetString("Error_MailevaFTPServerShouldBeVerified", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La connexion au serveur FTP Maileva a échoué.
        /// </summary>
        public static string Error_MailevaFTPServerVerificationFailed {
            get {
                return ResourceManager.GetString("Error_MailevaFTPServerVerificationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les deux mots de passe Maileva sont différents.
        /// </summary>
        public static string Error_MailevaPasswordNotVerified {
            get {
                return ResourceManager.GetString("Error_MailevaPasswordNotVerified", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à L'adresse de l'expéditeur demande les lignes 1 et 6 et le pays.
        /// </summary>
        public static string Error_MailevaSenderAddress {
            get {
                return ResourceManager.GetString("Error_MailevaSenderAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le service du serveur doit être vérifié.
        /// </summary>
        public static string Error_ServerServiceShouldBeVerified {
            get {
                return ResourceManager.GetString("Error_ServerServiceShouldBeVerified", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La connexion au service du serveur a échoué.
        /// </summary>
        public static string Error_ServerServiceVerificationFailed {
            get {
                return ResourceManager.GetString("Error_ServerServiceVerificationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à L'adresse du service du serveur n'est pas valide.
        /// </summary>
        public static string Error_URIServerServiceInvalid {
            get {
                return ResourceManager.GetString("Error_URIServerServiceInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Application de la configuration...
        /// </summary>
        public static string Progress_ApplyingConfiguration {
            get {
                return ResourceManager.GetString("Progress_ApplyingConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrement de la configuration...
        /// </summary>
        public static string Progress_SavingConfiguration {
            get {
                return ResourceManager.GetString("Progress_SavingConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Test du service du serveur...
        /// </summary>
        public static string Progress_TestingServerService {
            get {
                return ResourceManager.GetString("Progress_TestingServerService", resourceCulture);
            }
        }
    }
}
