using CALRITRA.Compagnons.TAI.Localization;
using CALRITRA.Compagnons.TAI.TravauxImpression;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Data;
using System.IO;
using System.Linq;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Réprésente une action de type Code .NET dans la procédure de traitement
    /// </summary>
    public class ActionDotNetCode : Action
    {
        private DotNetCodeType codeType = DotNetCodeType.CSharp;
        private List<String> referencedAssemblies = new List<String>();
        private String sourceCode = null;
        private Assembly compiledAssembly = null;

        private const String colonneCodeType = "codeType";
        private const String colonneReferencedAssemblies = "referencedAssemblies";
        private const String colonneSourceCode = "sourceCode";

        /// <summary>
        /// Nouvelle Action Code .NET
        /// </summary>
        public ActionDotNetCode()
        {
            Nature = NatureAction.DotNetCode;
        }

        /// <summary>
        /// Affichage propre à l'action dans la liste de actions de la Procédure de traitement
        /// </summary>
        public override String ToString()
        {
            return "Action Code .NET";
        }

        /// <summary>
        /// Langage à utiliser pour la compilation du code
        /// </summary>
        public DotNetCodeType CodeType
        {
            get
            {
                return codeType;
            }
            set
            {
                codeType = value;
            }
        }

        /// <summary>
        /// Liste des assemblies (dll) utilisées par le code ne faisant pas partie de l'ExeProduit TAI
        /// ou faisant partie d'assemblies externes
        /// </summary>
        public List<String> ReferencedAssemblies
        {
            get
            {
                return referencedAssemblies;
            }
            set
            {
                referencedAssemblies = value;
            }
        }

        /// <summary>
        /// Code
        /// </summary>
        public String SourceCode
        {
            get
            {
                return sourceCode;
            }
            set
            {
                sourceCode = value;
                // Changing the source invalidates the previously compiled assembly.
                compiledAssembly = null;
            }
        }

        /// <summary>
        /// Compile le code de la classe hérité de DotNetCode puis retourne le résultat de la compilation
        /// Dans le cas d'erreurs de compilation le résultat de la compilation peut être consulté avec .Errors
        /// </summary>
        public CompilerResults Compile()
        {
            Assembly exeProductAssembly = Assembly.GetExecutingAssembly();
            // The compiler version comes from the runtime this program runs on. For example,
            // "v4.0.30319" loses its "v", is cut to two parts "4.0", and becomes "v4.0".
            Dictionary<String, String> providerOptions = new Dictionary<String, String>
            {
                {
                    "CompilerVersion", "v" + Version.Parse(exeProductAssembly.ImageRuntimeVersion.Substring(1)).ToString(2)   // retourne v4.0
                }
            };

            CodeDomProvider codeProvider;
            if (codeType == DotNetCodeType.CSharp)
            {
                codeProvider = new Microsoft.CSharp.CSharpCodeProvider(providerOptions);
            }
            else
            {
                codeProvider = new Microsoft.VisualBasic.VBCodeProvider(providerOptions);
            }

            CompilerParameters parameters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = true
            };

            // Ajout de l'exécutable TAI et des assemblies du produit
            parameters.ReferencedAssemblies.Add(exeProductAssembly.ManifestModule.Name);

            foreach (AssemblyName referencedProductAssembly in exeProductAssembly.GetReferencedAssemblies())
            {
                // on ne recharge pas Crystal reports pour éviter un message d'erreur Server returns an error: 'LS1003'    The license file is not valid for this product. Please contact your sales representative for a valid product key.
                if (!referencedProductAssembly.Name.ToUpper().Contains("CRYSTAL"))
                {
                    // Product dependencies are added by short file name. The compiler resolves
                    // them from its search paths, not from a full path.
                    parameters.ReferencedAssemblies.Add(referencedProductAssembly.Name + ".dll");
                }
            }

            // Ajout des assemblies renseignées par l'utilisateur
            foreach (String userReferencedAssembly in referencedAssemblies)
            {
                // A path that cannot be loaded is skipped. Any types the code needs from it then
                // surface as compilation errors instead.
                try
                {
                    Assembly referencedAssembly = Assembly.LoadFrom(userReferencedAssembly);

                    // éviter les conflit si l'utilisateur a référencé une assembly du produit
                    String shortAssemblyName = Path.GetFileName(userReferencedAssembly);
                    // A user reference with the same file name as a product assembly replaces the
                    // short-name entry with the user's full path. This avoids referencing the same
                    // assembly twice.
                    if (parameters.ReferencedAssemblies.Contains(shortAssemblyName))
                    {
                        parameters.ReferencedAssemblies.Remove(shortAssemblyName);
                    }
                    parameters.ReferencedAssemblies.Add(referencedAssembly.Location);

                    // ajout des assemblies référencées par l'assembly utilisateur
                    foreach (AssemblyName subReferencedAssembly in referencedAssembly.GetReferencedAssemblies())
                    {
                        // si l'assembly est déjà référencée on ne la charge pas une deuxième fois
                        if (parameters.ReferencedAssemblies.Cast<string>().Count(s => s.Contains(subReferencedAssembly.Name)) == 0)
                        {
                            parameters.ReferencedAssemblies.Add(subReferencedAssembly.Name + ".dll");
                        }
                    }
                }
                catch
                {
                    // ne rien faire si pas d'assembly
                }
            }

            var results = codeProvider.CompileAssemblyFromSource(parameters, sourceCode);
            return results;
        }

        /// <summary>
        /// Execute l'action
        /// </summary>
        /// <param name="document">Pages du document</param>
        public override void Executer(List<Page> document)
        {
            // The compiled assembly is reused across runs. Setting SourceCode or cloning clears
            // it, so the next run compiles again.
            if (compiledAssembly == null)
            {
                CompilerResults results = Compile();

                if (results.Errors.HasErrors)
                {
                    String errorMessages = "";
                    foreach (CompilerError error in results.Errors)
                    {
                        // Each error becomes one line, for example "Ligne 12 : (CS1002)  ;
                        // expected".
                        errorMessages += "Ligne " + error.Line + " : (" + error.ErrorNumber + ")  " + error.ErrorText + System.Environment.NewLine;
                    }

                    throw new ActionDotNetCodeException(Messages.ActionDotNetCode_CompilationFailed + System.Environment.NewLine + errorMessages);
                }

                // The assembly is only cached after a compilation without errors, so a failed
                // build is retried on the next run.
                compiledAssembly = results.CompiledAssembly;
            }

            // Only the first type deriving from DotNetCode is used. Any other subclasses in the
            // user code are ignored.
            Type dotNetCodeType = compiledAssembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(DotNetCode)));
            if (dotNetCodeType == null)
            {
                throw new ActionDotNetCodeException(Messages.ActionDotNetCode_ClassNotFound);
            }

            // Paramétrage de Logger
            Action<String> loggerAction = delegate (String message)
            {
                this.OnExecuteInProgress(message);
            };

            object activatedDotNetCode = compiledAssembly.CreateInstance(dotNetCodeType.FullName);
            // GetSetMethod(true) also returns a non-public setter, so Procedure and Logger can
            // stay protected from the user code. Both properties must exist, or GetProperty
            // returns null and the call throws.
            dotNetCodeType.GetProperty("Procedure").GetSetMethod(true).Invoke(activatedDotNetCode, new object[] { procedureTraitement });
            dotNetCodeType.GetProperty("Logger").GetSetMethod(true).Invoke(activatedDotNetCode, new object[] { loggerAction });

            // Run is called with no arguments. The user class must expose a parameterless Run
            // method that InvokeMember can find.
            dotNetCodeType.InvokeMember("Run", BindingFlags.InvokeMethod, null, activatedDotNetCode, new object[] { });
        }

        /// <summary>
        /// Sauvegarde dans le document de procédure les attributs spécifiques de l'action
        /// </summary>
        /// <param name="destination">Procédure</param>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            // The language is stored as its numeric enum value, not as its name.
            destination[colonneCodeType] = Int16.Parse(codeType.ToString("d"));
            // The ";" separator must match the Split done when loading.
            destination[colonneReferencedAssemblies] = String.Join(";", referencedAssemblies);
            destination[colonneSourceCode] = sourceCode;
        }

        /// <summary>
        /// Charge les attributs spécifiques de l'action depuis le document de procédure de traitement
        /// </summary>
        /// <param name="source">Procédure</param>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);
            codeType = (DotNetCodeType)Enum.ToObject(typeof(DotNetCodeType), source[colonneCodeType]);
            // An empty stored value gives a list holding one empty string. Compile then skips that
            // entry, because loading it fails.
            referencedAssemblies = source[colonneReferencedAssemblies].ToString().Split(';').ToList();
            sourceCode = source[colonneSourceCode].ToString();
        }

        /// <summary>
        /// Clonage
        /// </summary>
        public override Object Clone()
        {
            ActionDotNetCode clonedAction = (ActionDotNetCode)base.Clone();

            clonedAction.codeType = codeType;
            // The clone receives the same list instance, not a copy of it.
            clonedAction.referencedAssemblies = referencedAssemblies;
            clonedAction.sourceCode = sourceCode;
            // The clone starts with no compiled assembly and compiles on its first run.
            clonedAction.compiledAssembly = null;

            return clonedAction;
        }
    }
}
