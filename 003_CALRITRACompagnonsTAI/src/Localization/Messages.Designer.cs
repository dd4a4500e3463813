namespace CALRITRA.Compagnons.TAI.Localization {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis exécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CALRITRA.Compagnons.TAI.Localization.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de trouver la classe
        /// </summary>
        internal static string ActionDotNetCode_ClassNotFound {
            get {
                return ResourceManager.GetString("ActionDotNetCode_ClassNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La compilation a échoué :
        /// </summary>
        internal static string ActionDotNetCode_CompilationFailed {
            get {
                return ResourceManager.GetString("ActionDotNetCode_CompilationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur inconnue est survenue lors de la fermeture du PDF
        /// </summary>
        internal static string ActionMaileva_ClosingPDFLibraryFailed {
            get {
                return ResourceManager.GetString("ActionMaileva_ClosingPDFLibraryFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La capacité de formation des plis a été dépassée : le document {0} ne tient pas dans un pli de {1} feuilles
        /// </summary>
        internal static string ActionMaileva_DocumentFoldCapacityOverflow {
            get {
                return ResourceManager.GetString("ActionMaileva_DocumentFoldCapacityOverflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La capacité de formation des plis a été dépassée : le pli est insuffisant pour traiter le document
        /// </summary>
        internal static string ActionMaileva_FoldCapacityOverflow {
            get {
                return ResourceManager.GetString("ActionMaileva_FoldCapacityOverflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur indéterminée est survenue lors de la lecture de la taille du fichier PDF : {0}
        /// </summary>
        internal static string ActionMaileva_GettingPDFFilePageCountFailed {
            get {
                return ResourceManager.GetString("ActionMaileva_GettingPDFFilePageCountFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Code pays invalide : {0} ({1})
        /// </summary>
        internal static string ActionMaileva_InvalidCountryCode {
            get {
                return ResourceManager.GetString("ActionMaileva_InvalidCountryCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Classe d'affranchissement invalide
        /// </summary>
        internal static string ActionMaileva_InvalidPostageClass {
            get {
                return ResourceManager.GetString("ActionMaileva_InvalidPostageClass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les envois en LRE ne sont pas compatibles avec les formats de pli C6D/BL
        /// </summary>
        internal static string ActionMaileva_LREIncompatibleWithC6DBL {
            get {
                return ResourceManager.GetString("ActionMaileva_LREIncompatibleWithC6DBL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les les envois en LRE ne sont pas compatible avec Apercevoir (PND)
        /// </summary>
        internal static string ActionMaileva_LREIncompatibleWithPND {
            get {
                return ResourceManager.GetString("ActionMaileva_LREIncompatibleWithPND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les envois en LRE ne sont pas compatible avec le champ PrintSenderAddress
        /// </summary>
        internal static string ActionMaileva_LREIncompatibleWithPrintSenderAddress {
            get {
                return ResourceManager.GetString("ActionMaileva_LREIncompatibleWithPrintSenderAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une Lettre Recommandée Electronique nécessite l&apos;envoi des notifications JOURNAL et ADRESSE_IP
        /// </summary>
        internal static string ActionMaileva_LRENotificationNeeded {
            get {
                return ResourceManager.GetString("ActionMaileva_LRENotificationNeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chorus nécessite au moins les informations suivantes {0}
        /// </summary>
        internal static string ActionMaileva_MissingChorusContractRequiredData {
            get {
                return ResourceManager.GetString("ActionMaileva_MissingChorusContractRequiredData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à S&apos;il s&apos;agit d&apos;un avoir, alors le N° de chorus de la facture de référence est obligatoire
        /// </summary>
        internal static string ActionMaileva_MissingChorusReferenceInvoiceNumber {
            get {
                return ResourceManager.GetString("ActionMaileva_MissingChorusReferenceInvoiceNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chorus nécessite au moins les informations suivantes {0}
        /// </summary>
        internal static string ActionMaileva_MissingChorusRequiredData {
            get {
                return ResourceManager.GetString("ActionMaileva_MissingChorusRequiredData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les informations nécessaires pour Chorus ne sont pas complètes : {0}
        /// </summary>
        internal static string ActionMaileva_MissingRequiredData {
            get {
                return ResourceManager.GetString("ActionMaileva_MissingRequiredData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucun document trouvé pour le stockage
        /// </summary>
        internal static string ActionMaileva_NoDocumentFound {
            get {
                return ResourceManager.GetString("ActionMaileva_NoDocumentFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur s&apos;est produite lors de l&apos;ouverture du PDF : {0}
        /// </summary>
        internal static string ActionMaileva_OpeningPDFFileFailed {
            get {
                return ResourceManager.GetString("ActionMaileva_OpeningPDFFileFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier PDF est trop volumineux pour la librairie
        /// </summary>
        internal static string ActionMaileva_PDFLibraryOutOfMemory {
            get {
                return ResourceManager.GetString("ActionMaileva_PDFLibraryOutOfMemory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aperçu PND non compatible avec les formats C6/DBL
        /// </summary>
        internal static string ActionMaileva_PNDIncompatibleWithC6DBL {
            get {
                return ResourceManager.GetString("ActionMaileva_PNDIncompatibleWithC6DBL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aperçu PND non compatible avec le champ PrintSenderAddress
        /// </summary>
        internal static string ActionMaileva_PNDIncompatibleWithPrintSenderAddress {
            get {
                return ResourceManager.GetString("ActionMaileva_PNDIncompatibleWithPrintSenderAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d&apos;envoyer une nouvelle fois la demande
        /// </summary>
        internal static string ActionMaileva_RequestAlreadySent {
            get {
                return ResourceManager.GetString("ActionMaileva_RequestAlreadySent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compte Digiposte inconnu
        /// </summary>
        internal static string ActionMaileva_UnknownDigiposteRecipient {
            get {
                return ResourceManager.GetString("ActionMaileva_UnknownDigiposteRecipient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le compte FTP n'existe pas
        /// </summary>
        internal static string ActionMaileva_UnknownFTPAccount {
            get {
                return ResourceManager.GetString("ActionMaileva_UnknownFTPAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Adresse du destinataire inconnue
        /// </summary>
        internal static string ActionMaileva_UnknownRecipientAddress {
            get {
                return ResourceManager.GetString("ActionMaileva_UnknownRecipientAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Adresse de l'expediteur inconnue
        /// </summary>
        internal static string ActionMaileva_UnknownSenderAddress {
            get {
                return ResourceManager.GetString("ActionMaileva_UnknownSenderAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type de document non pris en charge
        /// </summary>
        internal static string ActionMaileva_UnsupportedDocumentType {
            get {
                return ResourceManager.GetString("ActionMaileva_UnsupportedDocumentType", resourceCulture);
            }
        }
    }
}
