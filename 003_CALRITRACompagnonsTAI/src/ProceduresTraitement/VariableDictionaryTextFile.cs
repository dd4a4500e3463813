/*
 * Looks up a key in a text file of key/value lines and returns the matching values as a typed
 * variable. Calculer first substitutes other variables into the file path and key through
 * ProcedureTraitement.RemplacerVariables. It then reads every line, splits each at
 * keyValueSeparator, filters the keys by the search operator and keeps all, the first or the last
 * match. The result waits in calculateValue until ValiderCalcul confirms it into value, and Valeur
 * converts it by the variable type. The search settings are stored in and read from a DataRow and
 * copied by Clone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
    public class VariableDictionaryTextFile : Variable
    {
        /// <summary>
        /// Comparison applied between each key in the file and the searched key.
        /// </summary>
        public enum SearchOperators { Equals, Contains, StartsWith, EndsWith }
        /// <summary>
        /// Which matches become the result: all of them joined, or only the first or last in file
        /// order.
        /// </summary>
        public enum SearchMethods { All, First, Last }

        private string textFileName = "";
        /// <summary>
        /// Code page used to read the file; 0 calls File.ReadAllLines without an explicit encoding.
        /// </summary>
        private int encoding;
        /// <summary>
        /// Splits each line into key and value; only the text before the first separator and
        /// between the first and second separators is used.
        /// </summary>
        private string keyValueSeparator = "=";
        private string keyValuePairsSeparator = Environment.NewLine;
        private string key = "";
        private SearchOperators searchOperator;
        private bool ignoreCase;
        private SearchMethods searchMethod;
        /// <summary>
        /// Placed between values when SearchMethod is All.
        /// </summary>
        private string resultsSeparator = Environment.NewLine;
        private string value = "";
        /// <summary>
        /// Pending result of Calculer; it stays null when the search finds nothing.
        /// </summary>
        private string calculateValue;

        private const string columnTextFileName = "textFileName";
        private const string columnEncoding = "encoding";
        private const string columnKeyValueSeparator = "keyValueSeparator";
        private const string columnKeyValuePairsSeparator = "keyValuePairsSeparator";
        private const string columnKey = "key";
        private const string columnSearchOperator = "searchOperator";
        private const string columnIgnoreCase = "ignoreCase";
        private const string columnSearchMethod = "searchMethod";
        private const string columnResultsSeparator = "resultsSeparator";

        public VariableDictionaryTextFile()
        {
            nature = NatureVariable.DictionaryTextFile;
        }

        public string TextFileName
        {
            get { return textFileName; }
            set { textFileName = value; }
        }

        public int Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        public string KeyValueSeparator
        {
            get { return keyValueSeparator; }
            set { keyValueSeparator = value; }
        }

        public string KeyValuePairsSeparator
        {
            get { return keyValuePairsSeparator; }
            set { keyValuePairsSeparator = value; }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public SearchOperators SearchOperator
        {
            get { return searchOperator; }
            set { searchOperator = value; }
        }

        public bool IgnoreCase
        {
            get { return ignoreCase; }
            set { ignoreCase = value; }
        }

        public SearchMethods SearchMethod
        {
            get { return searchMethod; }
            set { searchMethod = value; }
        }

        public string ResultsSeparator
        {
            get { return resultsSeparator; }
            set { resultsSeparator = value; }
        }

        /// <summary>
        /// Converts the confirmed text. Reinitialiser sets it to null, so text then gives empty,
        /// while the number and date parsers throw on null and fall back to 0 and the fixed date.
        /// </summary>
        public override object Valeur
        {
            get
            {
                switch (type)
                {
                    case TypeVariable.Texte:
                        return value + "";
                    case TypeVariable.Numerique:
                        try
                        {
                            return decimal.Parse(value, cultureInputFormat);
                        }
                        catch
                        {
                            return new decimal(0);
                        }
                    case TypeVariable.DateHeure:
                        try
                        {
                            if (inputFormat.Trim() == "")
                            {
                                return DateTime.Parse(value, cultureInputFormat);
                            }

                            return DateTime.ParseExact(value, inputFormat, cultureInputFormat);
                        }
                        catch
                        {
                            return new DateTime(1900, 1, 1, 0, 0, 0, 0);
                        }
                    default:
                        return value;
                }
            }
        }

        /// <summary>
        /// Unlike Valeur, a null pending result is mapped straight to the fallbacks: empty text, 0
        /// or the fixed date.
        /// </summary>
        public override object ValeurCalculee
        {
            get
            {
                switch (type)
                {
                    case TypeVariable.Texte:
                        return calculateValue + "";
                    case TypeVariable.Numerique:
                        if (calculateValue == null)
                        {
                            return new decimal(0);
                        }

                        try
                        {
                            return decimal.Parse(calculateValue, cultureInputFormat);
                        }
                        catch
                        {
                            return new decimal(0);
                        }
                    case TypeVariable.DateHeure:
                        if (calculateValue == null)
                        {
                            return new DateTime(1900, 1, 1, 0, 0, 0, 0);
                        }

                        try
                        {
                            if (inputFormat.Trim() == "")
                            {
                                return DateTime.Parse(calculateValue, cultureInputFormat);
                            }

                            return DateTime.ParseExact(calculateValue, inputFormat, cultureInputFormat);
                        }
                        catch
                        {
                            return new DateTime(1900, 1, 1, 0, 0, 0, 0);
                        }
                    default:
                        return calculateValue;
                }
            }
        }

        /// <summary>
        /// Reports a dependency when the file name or the key holds the other variable's Nature
        /// name in braces, e.g. {Systeme}.
        /// </summary>
        public override bool UseVariable(Variable variable)
        {
            string s = "{" + variable.Nature.ToString() + "}";

            return textFileName.Contains(s) || key.Contains(s);
        }

        public override void Calculer(Page page)
        {
            calculateValue = null;

            // This local key shadows the field. It is the field with other variables substituted,
            // evaluated at page level only when this variable is itself evaluated per page.
            string key = ProcedureTraitement.RemplacerVariables(this.key, TimeOfAssessment == TimeOfAssessmentVariable.Page);
            // Lowercasing both the searched key here and the file keys below makes the comparison
            // case-insensitive; the values keep their case.
            if (IgnoreCase)
            {
                key = key.ToLower();
            }
            List<string> resultat = new List<string>();
            List<KeyValuePair<string, string>> dictionnaire = new List<KeyValuePair<string, string>>();
            // Each line is one pair. With "=" as separator, the line "A12=Paris=FR" yields key
            // "A12" and value "Paris"; the text after the second separator is dropped.
            if (encoding == 0)
            {
                dictionnaire.AddRange(File.ReadAllLines(ProcedureTraitement.RemplacerVariables(textFileName, TimeOfAssessment == TimeOfAssessmentVariable.Page)).Select(line => new{line, parts = line.Split(new[] { keyValueSeparator }, StringSplitOptions.None)}).Select(c => new KeyValuePair<string, string>(IgnoreCase ? c.parts[0].ToLower() : c.parts[0], c.parts[1])));
            }
            else
            {
                // A non-zero encoding is resolved as a code page through Encoding.GetEncoding.
                dictionnaire.AddRange(File.ReadAllLines(ProcedureTraitement.RemplacerVariables(textFileName, TimeOfAssessment == TimeOfAssessmentVariable.Page), encoding == 0 ? System.Text.Encoding.Default : System.Text.Encoding.GetEncoding(encoding)).Select(line => new{line, parts = line.Split(new[] { keyValueSeparator }, StringSplitOptions.None)}).Select(c => new KeyValuePair<string, string>(IgnoreCase ? c.parts[0].ToLower() : c.parts[0], c.parts[1])));
            }
            // Matches keep the file order, which First and Last rely on. Contains and == compare
            // ordinally, while StartsWith and EndsWith use the current culture.
            switch (searchOperator)
            {
                case SearchOperators.Contains:
                    resultat.AddRange(from kv in dictionnaire where kv.Key.Contains(key) select kv.Value);
                    break;
                case SearchOperators.EndsWith:
                    resultat.AddRange(from kv in dictionnaire where kv.Key.EndsWith(key) select kv.Value);
                    break;
                case SearchOperators.Equals:
                    resultat.AddRange(from kv in dictionnaire where kv.Key == key select kv.Value);
                    break;
                case SearchOperators.StartsWith:
                    resultat.AddRange(from kv in dictionnaire where kv.Key.StartsWith(key) select kv.Value);
                    break;
            }

            // With no match, every method leaves calculateValue null, so ValiderCalcul keeps the
            // previous value.
            switch (searchMethod)
            {
                case SearchMethods.All:
                    foreach (string v in resultat)
                    {
                        // A separator is added only once the collected text is non-empty. For
                        // example, values "a" and "b" with separator ";" give "a;b", and leading
                        // empty values add no separator.
                        calculateValue += (calculateValue + "" == "" ? "" : resultsSeparator) + v;
                    }
                    break;
                case SearchMethods.First:
                    if (resultat.Count > 0)
                    {
                        calculateValue = resultat[0];
                    }
                    break;
                case SearchMethods.Last:
                    if (resultat.Count > 0)
                    {
                        calculateValue = resultat[resultat.Count - 1];
                    }
                    break;
            }
        }

        /// <summary>
        /// Confirms the pending result unless the search found nothing.
        /// </summary>
        public override void ValiderCalcul()
        {
            if (calculateValue != null)
            {
                value = calculateValue;
            }
        }

        /// <summary>
        /// Clears the value to null; Valeur maps that to empty text or to a fallback value.
        /// </summary>
        public override void Reinitialiser()
        {
            value = null;
        }

        /// <summary>
        /// Enum values are stored as their numeric form converted to short, e.g. StartsWith is
        /// stored as 3.
        /// </summary>
        public override void SauverDefinition(DataRow destination)
        {
            base.SauverDefinition(destination);
            destination[columnTextFileName] = textFileName;
            destination[columnEncoding] = encoding;
            destination[columnKeyValueSeparator] = keyValueSeparator;
            destination[columnKeyValuePairsSeparator] = keyValuePairsSeparator;
            destination[columnKey] = key;
            destination[columnSearchOperator] = short.Parse(searchOperator.ToString("d"));
            destination[columnIgnoreCase] = ignoreCase;
            destination[columnSearchMethod] = short.Parse(searchMethod.ToString("d"));
            destination[columnResultsSeparator] = resultsSeparator;
        }

        /// <summary>
        /// Mirrors SauverDefinition. Encoding must be an int and ignoreCase a bool in the row, null
        /// text cells become empty, and the stored numbers are turned back into enum values with
        /// Enum.ToObject.
        /// </summary>
        public override void ChargerDefinition(DataRow source)
        {
            base.ChargerDefinition(source);
            textFileName = source[columnTextFileName] + "";
            encoding = (int)source[columnEncoding];
            keyValueSeparator = source[columnKeyValueSeparator] + "";
            keyValuePairsSeparator = source[columnKeyValuePairsSeparator] + "";
            key = source[columnKey] + "";
            searchOperator = (SearchOperators)Enum.ToObject(typeof(SearchOperators), source[columnSearchOperator]);
            ignoreCase = (bool)source[columnIgnoreCase];
            searchMethod = (SearchMethods)Enum.ToObject(typeof(SearchMethods), source[columnSearchMethod]);
            resultsSeparator = source[columnResultsSeparator] + "";
        }

        /// <summary>
        /// Copies every search setting onto the base clone.
        /// </summary>
        public override object Clone()
        {
            VariableDictionaryTextFile clone = (VariableDictionaryTextFile)base.Clone();
            clone.textFileName = textFileName;
            clone.encoding = encoding;
            clone.keyValueSeparator = keyValueSeparator;
            clone.keyValuePairsSeparator = keyValuePairsSeparator;
            clone.key = key;
            clone.searchOperator = searchOperator;
            clone.ignoreCase = ignoreCase;
            clone.searchMethod = searchMethod;
            clone.resultsSeparator = resultsSeparator;

            return clone;
        }
    }
}
