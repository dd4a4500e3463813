using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    /// <summary>
    /// Définition d'une condition conditionnant le déclenchement d'un bloc de traitements.
    /// </summary>
    public class Condition : ICloneable
    {
        #region Constantes et variables privées
        /// <summary>
        /// Supplies the variable dictionary used for type lookup at parse time and for value lookup
        /// at evaluation time.
        /// </summary>
        private ProcedureTraitement procedure;

        private string operandeGauche = "";
        private OperateurConditionnel operateur;
        /// <summary>
        /// One entry per "ou" alternative, all sharing the same left operand and operator. Evaluer
        /// returns true as soon as one alternative matches.
        /// </summary>
        private object[] operandeDroite;

        /// <summary>
        /// The index in this array must equal the numeric value of the matching
        /// OperateurConditionnel member. IntituleOperateur, IntitulesOperateurs and
        /// OperateurIntitule all rely on that order.
        /// </summary>
        static string[] intitulesOperateurs =
                                    {
                                        "égal à",
                                        "différent de",
                                        "inférieur à",
                                        "supérieur à",
                                        "inférieur ou égal à",
                                        "supérieur ou égal à",
                                        "commence par",
                                        "termine par",
                                        "contient",
                                        "change"
                                    };
        #endregion

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        public Condition(ProcedureTraitement procedure)
        {
            this.procedure = procedure;
        }

        /// <summary>
        /// Constructeur - Déserialiser la condition transmise.
        /// </summary>
        /// <param name="expression">Expression de la condition (variable opérateur valeur {ou valeur...}).</param>
        public Condition(ProcedureTraitement procedure, string expression)
        {
            this.procedure = procedure;

            // The outer parentheses are stripped, then the text is split on the "ou" separator.
            // For example, "(A Egal x) ou (A Egal y)" becomes "A Egal x" and "A Egal y", one entry
            // each in operandeDroite.
            expression = expression.Substring(1, expression.Length - 2);
            string[] composantes = expression.Split(new string[] {") ou ("}, StringSplitOptions.RemoveEmptyEntries);
            operandeDroite = new object[composantes.Length];
            // The defaults apply when the variable is unknown to the procedure: values stay as
            // text and are parsed with the current culture.
            TypeVariable typeVariable = TypeVariable.Texte;
            string inputFormat = "";
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            for (int i = 0; i < composantes.Length; i++)
            {
                // Operators are written by enum name with a space on each side. The spaces keep a
                // short name such as Inferieur from matching inside InferieurOuEgal. The first
                // enum member found in the text wins.
                foreach (string op in Enum.GetNames(typeof(OperateurConditionnel)))
                {
                    if (composantes[i].Contains(" " + op + " "))
                    {
                        int positionOperateur = composantes[i].IndexOf(op);
                        // The space before the operator is excluded, so "Ville Egal Paris" gives
                        // the variable "Ville".
                        string variable = composantes[i].Substring(0, positionOperateur - 1);
                        // Only the first component fixes the variable, operator, type and format.
                        // Later components contribute only their value.
                        if (operandeGauche == "")
                        {
                            operandeGauche = variable;
                            operateur = (OperateurConditionnel) Enum.Parse(typeof(OperateurConditionnel), op);
                            if (procedure.Variables.ContainsKey(variable))
                            {
                                typeVariable = procedure.Variables[variable].Type;
                                inputFormat = procedure.Variables[variable].InputFormat;
                                cultureInfo = procedure.Variables[variable].CultureInputFormat;
                            }
                        }
                        // Everything after the operator and its following space is the value, so a
                        // value may itself contain spaces.
                        string valeur = composantes[i].Substring(positionOperateur + op.Length + 1);
                        switch (typeVariable)
                        {
                            case TypeVariable.Texte:
                                operandeDroite[i] = valeur;
                                break;
                            case TypeVariable.Numerique:
                                try
                                {
                                    operandeDroite[i] = decimal.Parse(valeur, cultureInfo);
                                }
                                catch
                                {
                                    // A number that does not parse becomes zero instead of
                                    // aborting the whole condition.
                                    operandeDroite[i] = decimal.Zero;
                                }
                                break;
                            case TypeVariable.DateHeure:
                                try
                                {
                                    if(inputFormat.Trim() == "")
                                    {
                                        operandeDroite[i] = DateTime.Parse(valeur, cultureInfo);
                                    }
                                    else
                                    {
                                        operandeDroite[i] = DateTime.ParseExact(valeur, inputFormat, cultureInfo);
                                    }
                                }
                                catch
                                {
                                    // An unreadable date falls back to 1900-01-01 00:00, so the
                                    // condition still loads.
                                    operandeDroite[i] = new DateTime(1900, 1, 1, 0, 0, 0, 0);
                                }
                                break;
                        }
                        // A component in which no operator name is found leaves its slot null.
                        // ToString skips null slots and Evaluer's typed loops would throw on them,
                        // which Evaluer catches and treats as false.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Propriété - Opérande gauche (nom de la variable).
        /// </summary>
        public string OperandeGauche
        {
            get
            {
                return operandeGauche;
            }
            set
            {
                operandeGauche = value;
            }
        }

        /// <summary>
        /// Propriété - Opérateur à appliquer pour évaluer la condition.
        /// </summary>
        public OperateurConditionnel Operateur
        {
            get
            {
                return operateur;
            }
            set
            {
                operateur = value;
            }
        }

        /// <summary>
        /// Propriété - Opérande(s) de la droite (valeur(s) ou variables à évaluer).
        /// </summary>
        public object[] OperandeDroite
        {
            get
            {
                return operandeDroite;
            }
            set
            {
                operandeDroite = value;
            }
        }

        /// <summary>
        /// Tester si l'opérateur transmis est compatible avec le type de variable transmis.
        /// </summary>
        /// <param name="operateur">Opérateur conditionnel.</param>
        /// <param name="type">Type de variable.</param>
        /// <returns>VRAI si l'opérateur transmis est compatible avec le type de variable transmis.</returns>
        public static bool OperateurCompatible(OperateurConditionnel operateur, TypeVariable type)
        {
            switch (operateur)
            {
                case OperateurConditionnel.Inferieur:
                case OperateurConditionnel.InferieurOuEgal:
                case OperateurConditionnel.Superieur:
                case OperateurConditionnel.SuperieurOuEgal:
                    // Ordering comparisons are offered only for numbers and dates, and text
                    // matching only for text. Egal, Different and Change fall through to true for
                    // every type.
                    return type != TypeVariable.Texte;
                case OperateurConditionnel.CommencePar:
                case OperateurConditionnel.Contient:
                case OperateurConditionnel.TerminePar:
                    return type == TypeVariable.Texte;
            }
            return true;
        }

        /// <summary>
        /// Lister les intitulés des opérateurs compatibles avec le type de variable transmis (pour remplissage dropdownlist).
        /// </summary>
        /// <param name="type">Type de variable.</param>
        /// <returns>Tableau des intitulés d'opérateurs compatible.</returns>
        public static string[] IntitulesOperateurs(TypeVariable type)
        {
            List<string> intitules = new List<string>();
            // Enum values are used directly as indexes into the label array, so the enum must stay
            // numbered 0 to n-1 without gaps.
            foreach (int operateur in Enum.GetValues(typeof(OperateurConditionnel)))
            {
                if (OperateurCompatible((OperateurConditionnel) operateur, type))
                {
                    intitules.Add(intitulesOperateurs[operateur]);
                }
            }
            return intitules.ToArray();
        }

        /// <summary>
        /// Retourner l'intitulé de l'opérateur transmis.
        /// </summary>
        /// <param name="operateur">Opérateur dont on veut obtenir l'intitulé.</param>
        /// <returns>Intitulé de l'opérateur transmis.</returns>
        public static string IntituleOperateur(OperateurConditionnel operateur)
        {
            return intitulesOperateurs[int.Parse(operateur.ToString("d"))];
        }

        /// <summary>
        /// Retourner l'opérateur correspondant à l'intitulé transmis.
        /// </summary>
        /// <param name="intitule">Intitulé de l'opérateur.</param>
        /// <returns>Opérateur correspondant à l'intitulé transmis.</returns>
        public static OperateurConditionnel OperateurIntitule(string intitule)
        {
            int i = 0;
            foreach (string item in intitulesOperateurs)
            {
                if (item == intitule)
                {
                    break;
                }
                i++;
            }
            // When no label matches, i equals the array length, and the method returns Egal
            // instead of an out-of-range operator.
            if (i > intitulesOperateurs.Length - 1)
            {
                return OperateurConditionnel.Egal;
            }
            return (OperateurConditionnel) Enum.ToObject(typeof(OperateurConditionnel), i);
        }

        /// <summary>
        /// Sérialiser la liste des conditions transmise pour sauvegarde (pas d'expression conditionnelle vide transmise si pas de condition).
        /// </summary>
        /// <param name="conditions">Liste des conditions à sauvegarder.</param>
        /// <returns>Expression conditionnelle sérialisée (expression vide si aucune condition transmise).</returns>
        public static string SerialiserConditions(List<Condition> conditions)
        {
            string serialisation = "";
            foreach (Condition condition in conditions)
            {
                // Each condition is wrapped in parentheses and joined with " et ". Two conditions
                // give "(c1) et (c2)", which DeserialiserConditions splits back.
                serialisation += (serialisation == "" ? "(" : " et (") + condition.ToString() + ")";
            }
            return serialisation;
        }

        /// <summary>
        /// Désérialiser l'expression conditionnelle transmise dans un tableau de conditions (conditions existantes éventuelles préalablement purgées).
        /// </summary>
        /// <param name="expressionConditionnelle">Expression conditionnelle à analyser.</param>
        /// <param name="procedure">Référence à la procédure de traitement.</param>
        /// <param name="conditions">Référence à la liste des conditions à renseigner.</param>
        public static void DeserialiserConditions(string expressionConditionnelle, ProcedureTraitement procedure, List<Condition> conditions)
        {
            // The list is emptied first. A malformed expression stops parsing at the first
            // exception, keeping any conditions already added. An empty string throws in
            // Substring, so it leaves the list empty.
            conditions.Clear();
            try
            {
                // Worked example: "((A Egal x) ou (A Egal y)) et ((B Egal z))" loses its outer
                // characters and splits into "(A Egal x) ou (A Egal y)" and "(B Egal z)". The
                // Condition constructor then strips those parentheses in turn.
                expressionConditionnelle = expressionConditionnelle.Substring(1, expressionConditionnelle.Length - 2);
                foreach (string sousExpression in expressionConditionnelle.Split(new string[] {") et ("}, StringSplitOptions.RemoveEmptyEntries))
                {
                    Condition condition = new Condition(procedure, sousExpression);
                    conditions.Add(condition);
                }
            }
            catch
            {
                // Erreur d'expression, on oublie...
            }
        }

        /// <summary>
        /// Représente l'instance en cours sous forme de texte.
        /// </summary>
        /// <returns>Représentation de la condition sous forme textuelle.</returns>
        public override string ToString()
        {
            // A condition with no variable or no values serialises to an empty string.
            if (operandeGauche == "" || operandeDroite == null)
            {
                return "";
            }
            string representation = "";
            foreach (object valeurDroite in operandeDroite)
            {
                if (valeurDroite != null)
                {
                    if (representation != "")
                    {
                        representation += " ou ";
                    }
                    // Numbers and dates are written in the variable's culture and input format,
                    // the way the constructor reads them back.
                    Variable variable = procedure.Variables.ContainsKey(operandeGauche) ? procedure.Variables[operandeGauche] : null;
                    string texte = valeurDroite is IFormattable && variable != null
                        ? ((IFormattable)valeurDroite).ToString(valeurDroite is DateTime && variable.InputFormat.Trim() != "" ? variable.InputFormat : null, variable.CultureInputFormat)
                        : valeurDroite.ToString();
                    representation += "(" + operandeGauche + " " + operateur.ToString() + " " + texte + ")";
                }
            }
            return representation;
        }

        /// <summary>
        /// Retourner la valeur de la variable de l'opérande de gauche (calculée unitaire ou bloc actif en encours de traitement ou valeur ou d'entrée nouvelle valeur non validée transmises).
        /// </summary>
        /// <param name="avecValeurCalculee">VRAI pour la valeur calculée unitaire ou dans bloc actif en encours de traitement.</param>
        /// <returns>Valeur unitaire de la variable dont on a le nom.</returns>
        private object valeurOperandeGauche(bool avecValeurCalculee)
        {
            // An unknown variable yields null rather than throwing.
            if (procedure.Variables.ContainsKey(operandeGauche))
            {
                if (avecValeurCalculee)
                {
                    return procedure.Variables[operandeGauche].ValeurCalculee;
                }
                else
                {
                    return procedure.Variables[operandeGauche].Valeur;
                }
            }
            return null;
        }

        /// <summary>
        /// Evaluer la condition instanciée (l'une des valeurs de l'opérande de droite permet que la condition globale soit évaluée à VRAI).
        /// </summary>
        /// <param name="avecValeurCalculee">VRAI si l'évaluation doit se faire en utilisant les valeurs calculées (sinon, les valeurs des variables).</param>
        /// <returns>VRAI si la condition est vérifiée.</returns>
        public bool Evaluer(bool avecValeurCalculee)
        {
            if (procedure.Variables.ContainsKey(operandeGauche))
            {
                // With computed values, a missing computed value means the condition is false.
                // With stored values, a null reaches the casts below, and the catch turns any
                // resulting exception into false.
                if (avecValeurCalculee && valeurOperandeGauche(avecValeurCalculee) == null)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        // The type is read from the live variable, not from the type used at parse
                        // time. If they differ, the typed loops fail to cast and the condition
                        // evaluates to false.
                        TypeVariable type = procedure.Variables[operandeGauche].Type;
                        switch (type)
                        {
                            case TypeVariable.Texte:
                                // The typed foreach casts each stored value. A null slot or a
                                // value of another type throws, and the catch returns false.
                                foreach (string valeurTexte in operandeDroite)
                                {
                                    if (evaluerTexte(avecValeurCalculee, valeurTexte))
                                    {
                                        return true;
                                    }
                                }
                                break;
                            case TypeVariable.Numerique:
                                if (operateur == OperateurConditionnel.Change)
                                {
                                    // Change ignores the right operand; zero is passed only to
                                    // fill the parameter.
                                    return evaluerNumerique(avecValeurCalculee, decimal.Zero);
                                }
                                else
                                {
                                    foreach (decimal valeurNumerique in operandeDroite)
                                    {
                                        if (evaluerNumerique(avecValeurCalculee, valeurNumerique))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                break;
                            case TypeVariable.DateHeure:
                                if (operateur == OperateurConditionnel.Change)
                                {
                                    // Same as above: this default DateTime is never compared when
                                    // the operator is Change.
                                    DateTime dt = new DateTime();
                                    return evaluerDateHeure(avecValeurCalculee, dt);
                                }
                                else
                                {
                                    foreach (DateTime valeurDate in operandeDroite)
                                    {
                                        if (evaluerDateHeure(avecValeurCalculee, valeurDate))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluer la condition sur une variable de type texte.
        /// </summary>
        /// <param name="avecValeurCalculee">VRAI si l'évaluation doit se faire en utilisant les valeurs calculées (sinon, les valeurs des variables).</param>
        /// <param name="valeurDroite">Valeur de droite à utiliser dans l'expression conditionnelle.</param>
        /// <returns>VRAI si la condition est vérifiée.</returns>
        private bool evaluerTexte(bool avecValeurCalculee, string valeurDroite)
        {
            string valeurGauche = (string) valeurOperandeGauche(avecValeurCalculee);
            switch (operateur)
            {
                case OperateurConditionnel.Egal:
                    return valeurGauche == valeurDroite;
                case OperateurConditionnel.Different:
                    return valeurGauche != valeurDroite;
                case OperateurConditionnel.CommencePar:
                    return valeurGauche.StartsWith(valeurDroite);
                case OperateurConditionnel.TerminePar:
                    return valeurGauche.EndsWith(valeurDroite);
                case OperateurConditionnel.Contient:
                    return valeurGauche.Contains(valeurDroite);
                case OperateurConditionnel.Change:
                    // Change compares the chosen value with the stored Valeur. Called with
                    // avecValeurCalculee false, both sides are Valeur, so Change is false.
                    return valeurGauche != (string) valeurOperandeGauche(false);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Evaluer la condition sur une variable de type numérique.
        /// </summary>
        /// <param name="avecValeurCalculee">VRAI si l'évaluation doit se faire en utilisant les valeurs calculées (sinon, les valeurs des variables).</param>
        /// <param name="valeurDroite">Valeur de droite à utiliser dans l'expression conditionnelle.</param>
        /// <returns>VRAI si la condition est vérifiée.</returns>
        private bool evaluerNumerique(bool avecValeurCalculee, decimal valeurDroite)
        {
            // Unboxing requires a boxed decimal exactly. A variable holding an int or double
            // throws here, and Evaluer's catch turns that into false.
            decimal valeurGauche = (decimal) valeurOperandeGauche(avecValeurCalculee);
            switch (operateur)
            {
                case OperateurConditionnel.Egal:
                    return valeurGauche == valeurDroite;
                case OperateurConditionnel.Different:
                    return valeurGauche != valeurDroite;
                case OperateurConditionnel.Inferieur:
                    return valeurGauche < valeurDroite;
                case OperateurConditionnel.Superieur:
                    return valeurGauche > valeurDroite;
                case OperateurConditionnel.InferieurOuEgal:
                    return valeurGauche <= valeurDroite;
                case OperateurConditionnel.SuperieurOuEgal:
                    return valeurGauche >= valeurDroite;
                case OperateurConditionnel.Change:
                    return valeurGauche != (decimal) valeurOperandeGauche(false);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Evaluer la condition sur une variable de type date/heure.
        /// </summary>
        /// <param name="avecValeurCalculee">VRAI si l'évaluation doit se faire en utilisant les valeurs calculées (sinon, les valeurs des variables).</param>
        /// <param name="valeurDroite">Valeur de droite à utiliser dans l'expression conditionnelle.</param>
        /// <returns>VRAI si la condition est vérifiée.</returns>
        private bool evaluerDateHeure(bool avecValeurCalculee, DateTime valeurDroite)
        {
            // A null or non-DateTime value throws here, and Evaluer reports false.
            DateTime valeurGauche = (DateTime) valeurOperandeGauche(avecValeurCalculee);
            switch (operateur)
            {
                case OperateurConditionnel.Egal:
                    return valeurGauche == valeurDroite;
                case OperateurConditionnel.Different:
                    return valeurGauche != valeurDroite;
                case OperateurConditionnel.Inferieur:
                    return valeurGauche < valeurDroite;
                case OperateurConditionnel.Superieur:
                    return valeurGauche > valeurDroite;
                case OperateurConditionnel.InferieurOuEgal:
                    return valeurGauche <= valeurDroite;
                case OperateurConditionnel.SuperieurOuEgal:
                    return valeurGauche >= valeurDroite;
                case OperateurConditionnel.Change:
                    return valeurGauche != (DateTime) valeurOperandeGauche(false);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Evaluer toutes les conditions en localisant celle dont l'opérateur est de type "Change" et ne conditionne pas l'évaluation (hors rupture).
        /// </summary>
        /// <param name="conditions">Liste des conditions à évaluer.</param>
        /// <param name="avecValeurCalculee">VRAI si l'évaluation doit se faire en utilisant les valeurs calculées (sinon, les valeurs des variables).</param>
        /// <returns>VRAI si les conditions sont vérifiées.</returns>
        public static bool EvaluerConditions(List<Condition> conditions, bool avecValeurCalculee = false)
        {
            foreach (Condition condition in conditions)
            {
                // Change conditions are skipped because they are evaluated separately as
                // value-change breaks. All remaining conditions must hold, and an empty list gives
                // true.
                if (condition.Operateur != OperateurConditionnel.Change && !condition.Evaluer(avecValeurCalculee))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Evaluer uniquement la (ou les) condition(s) issue(s) d'une rupture (opérateur = "Change"). 
        /// </summary>
        /// <param name="conditions">Liste des conditions à évaluer.</param>
        /// <returns>VRAI si l'une des conditions de rupture est vérifiée.</returns>
        public static bool EvaluerConditionsRupture(List<Condition> conditions)
        {
            foreach (Condition condition in conditions)
            {
                // Breaks always use computed values against stored ones. Any single changed value
                // is enough, and an empty list or a list without Change conditions gives false.
                if (condition.Operateur == OperateurConditionnel.Change && condition.Evaluer(true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clone l'objet instancié.
        /// </summary>
        /// <returns>Nouvelle instance contenant les valeurs de l'instance en cours.</returns>
        public object Clone()
        {
            // The clone keeps the same procedure, so it resolves variables against the same
            // dictionary.
            Condition destination = new Condition(procedure);
            destination.operandeGauche = operandeGauche;
            destination.operateur = operateur;
            // The value array is shared, not copied. Changing an element through either condition
            // affects both, although assigning a new array to OperandeDroite does not.
            destination.operandeDroite = operandeDroite;
            return destination;
        }
    }
}
