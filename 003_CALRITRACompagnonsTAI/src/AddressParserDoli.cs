using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALRITRA.Compagnons.TAI.ProceduresTraitement;

namespace CALRITRA.Compagnons.TAI
{
    internal class AddressParserDoli
    {
        /// <summary>
        /// Used only to expand variables in each incoming line and in the country before any
        /// parsing.
        /// </summary>
        private readonly ProcedureTraitement _procedureTraitement;
        /// <summary>
        /// Fallback country, used only when neither the input nor the address lines yield one.
        /// </summary>
        private readonly string _defaultCountry;

        /// <summary>
        /// Read-only view of the name-to-code table; keys compare case-insensitively but accents
        /// count, so "ALGERIE" without its accent is not found.
        /// </summary>
        public static IReadOnlyDictionary<string, string> CodeAlpha2FromCountry { get { return _codeFromCountryISO3166; } }
        /// <summary>
        /// Read-only view of the code-to-name table built from the name table; see its initializer
        /// for codes shared by several names.
        /// </summary>
        public static IReadOnlyDictionary<string, string> CountryFromCodeAlpha2 { get { return _countryFromCodeISO3166; } }
        /// <summary>
        /// Case-insensitive code-to-name lookup; on failure the out value is null, since
        /// TryGetValue sets it to the string default.
        /// </summary>
        public static bool TryGetCountry(string countryCode, out string country)
        {
            return _countryFromCodeISO3166.TryGetValue(countryCode, out country);
        }

        /// <summary>
        /// Case-insensitive name-to-code lookup; on failure countryCode is null, which later sends
        /// ParseAddressLines to its French branch.
        /// </summary>
        public static bool TryGetCountryCode(string country, out string countryCode)
        {
            return _codeFromCountryISO3166.TryGetValue(country, out countryCode);
        }

        public static bool ContainsCountry(string country)
        {
            return _codeFromCountryISO3166.ContainsKey(country);
        }

        public static bool ContainsCountryCode(string countryCode)
        {
            return _countryFromCodeISO3166.ContainsKey(countryCode);
        }


        /// <summary>
        /// "FRANCE" is also the exact name Parse tests for the French line-6 format, so callers
        /// using this overload get French postal parsing by default.
        /// </summary>
        public AddressParserDoli(ProcedureTraitement procedureTraitement) : this(procedureTraitement, "FRANCE") { }
        public AddressParserDoli(ProcedureTraitement procedureTraitement, string defautCountry)
        {
            _procedureTraitement = procedureTraitement;
            _defaultCountry = defautCountry;
        }

        public bool SetOnFirstLine(string line1, string line2, string line3, string line4, string line5)
        {
            return !Helpers.IsNullOrWhiteSpace(line1) && Helpers.IsNullOrWhiteSpace(line2) && Helpers.IsNullOrWhiteSpace(line3) && Helpers.IsNullOrWhiteSpace(line4) && Helpers.IsNullOrWhiteSpace(line5);
        }


        public PostalAddress Parse(ActionTEDD action)
        {
            // An empty code is passed, so the code is derived from the country name through the
            // table.
            return Parse(action.RecipientAddressLine1, action.RecipientAddressLine2, action.RecipientAddressLine3, action.RecipientAddressLine4, action.RecipientAddressLine5, action.RecipientAddressLine6, action.RecipientCountry, "", action.IsRecipientAPhysicalPerson());
        }
        public PostalAddress Parse(string line1, string line2, string line3, string line4, string line5, string line6, string country, string countryCode, bool isPhysicalPerson)
        {
            var postalCode = "";
            var city = "";

            //Mandatory as long as it's inbuilt variables.
            line1 = _procedureTraitement.RemplacerVariables(line1).Trim();
            line2 = _procedureTraitement.RemplacerVariables(line2).Trim();
            line3 = _procedureTraitement.RemplacerVariables(line3).Trim();
            line4 = _procedureTraitement.RemplacerVariables(line4).Trim();
            line5 = _procedureTraitement.RemplacerVariables(line5).Trim();
            line6 = _procedureTraitement.RemplacerVariables(line6).Trim();
            // The country is expanded too, so a variable that yields blank falls through to the
            // code lookup or the default.
            country = _procedureTraitement.RemplacerVariables(country).Trim();

            // Only one side is filled from the other. For example, country "Belgique" with an
            // empty code gives code "BE". A failed lookup leaves the filled variable null, and
            // later blank checks handle that.
            if(Helpers.IsNullOrWhiteSpace(country) && !Helpers.IsNullOrWhiteSpace(countryCode))
            {
                TryGetCountry(countryCode, out country);
            }
            else if(!Helpers.IsNullOrWhiteSpace(country) && Helpers.IsNullOrWhiteSpace(countryCode))
            {
                TryGetCountryCode(country, out countryCode);
            }
            // Throws only when the name is in the table and maps to a different code. "France"
            // with "fr" passes, "FRANCE" with "BE" throws, and an unknown name with any code
            // passes.
            if(!Helpers.IsNullOrWhiteSpace(country) && !Helpers.IsNullOrWhiteSpace(countryCode))
            {
               if(TryGetCountryCode(country, out var code) && !countryCode.Equals(code, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Les informations d'identifications du pays sont incohérentes. Le pays et le code pays obtenus ne concordent pas.");
                }
            }
            if (SetOnFirstLine(line1, line2, line3, line4, line5))
            {
                //lines 2-5/6 are empty, must parse ...
                var parseAddressLinesResult = ParseAddressLines(line1, Environment.NewLine, countryCode);
                line1 = parseAddressLinesResult.line1;
                line2 = parseAddressLinesResult.line2;
                line3 = parseAddressLinesResult.line3;
                line4 = parseAddressLinesResult.line4;
                line5 = parseAddressLinesResult.line5;

                postalCode = parseAddressLinesResult.postalCode;
                city = parseAddressLinesResult.city;

                // An empty country takes whatever the split found, even unknown text or blank. A
                // set country is replaced only by a different name the table knows. For example,
                // "FRANCE" with a last line "Belgique" becomes "Belgique", spelled as written in
                // the address.
                if (Helpers.IsNullOrWhiteSpace(country))
                { 
                    //country not specified but found within the address lines, set it.
                    country = parseAddressLinesResult.newCountry;
                }
                else if(!Helpers.IsNullOrWhiteSpace(parseAddressLinesResult.newCountry) && 
                    !country.Equals(parseAddressLinesResult.newCountry, StringComparison.OrdinalIgnoreCase) && 
                    TryGetCountryCode(parseAddressLinesResult.newCountry, out _))
                {
                    //Found a new country and the country is known by the system : replace the old country with the new one found in the address lines.
                    country = parseAddressLinesResult.newCountry;
                }
               
            }
            // Applied after the split so a country found in the address lines wins over the
            // default.
            if (Helpers.IsNullOrWhiteSpace(country))
            { 
                 country = _defaultCountry;
            }
            if(!Helpers.IsNullOrWhiteSpace(line6))
            {
                if(Helpers.IsNullOrWhiteSpace(postalCode) || Helpers.IsNullOrWhiteSpace(city))
                {
                    // Only the country name "FRANCE", compared case-insensitively, selects the
                    // strict French pattern; any other name uses the lenient pattern.
                    if (country.Equals("FRANCE", StringComparison.OrdinalIgnoreCase))
                    {
                        var matchPCCity = _regexPCCity.Match(line6);
                        if (matchPCCity.Success)
                        {
                            if (Helpers.IsNullOrWhiteSpace(postalCode))
                                postalCode = matchPCCity.Groups["cp"].Value.Trim();
                            if (Helpers.IsNullOrWhiteSpace(city))
                                city = matchPCCity.Groups["city"].Value.Trim();
                        }
                        else if(Helpers.IsNullOrWhiteSpace(postalCode) && Helpers.IsNullOrWhiteSpace(city))
                        {
                            throw new FormatException("Les informations saisies sur la ligne 6 (CP Ville) ne correspondent pas au format attendu pour le pays 'France'.");
                        }
                    }
                    else
                    {
                        // Leading digits become the postal code and the rest becomes the city.
                        // "1000 Bruxelles" gives "1000" and "Bruxelles"; "London SW1" gives an
                        // empty postal code and city "London SW1".
                        var matchPCCityFor = _regexPCCityForeign.Match(line6);
                        if (matchPCCityFor.Success)
                        {
                            if (Helpers.IsNullOrWhiteSpace(postalCode))
                                postalCode = matchPCCityFor.Groups[1].Value.Trim();
                            if (Helpers.IsNullOrWhiteSpace(city))
                                city = matchPCCityFor.Groups[2].Value.Trim();
                        }
                        else if (Helpers.IsNullOrWhiteSpace(postalCode) && Helpers.IsNullOrWhiteSpace(city))
                        {
                            throw new FormatException("Les informations saisies sur la ligne 6 pour déterminer le code postal et la ville ne correspondent pas au format attendu : CP Ville.");
                        }
                    }
                }
            }
            string civility, lastname, firstname;
            if (isPhysicalPerson)
            {
                var parsePersonLineResult = ParsePersonLine(line1);
                civility = parsePersonLineResult.civility;
                lastname = parsePersonLineResult.lastName;
                firstname = parsePersonLineResult.firstName;
                var remLine1 = parsePersonLineResult.remainingUnparsed;
                if (!Helpers.IsNullOrWhiteSpace(remLine1))
                {
                    line1 = (!Helpers.IsNullOrWhiteSpace(civility) ? civility + " " : "") + remLine1;
                }
            }
            else
            {
                // Non-physical recipients skip name parsing; the "?" placeholders match what
                // ParsePersonLine returns for a missing name.
                civility = "";
                firstname = "?";
                lastname = "?";
            }

            return new PostalAddress
            {
                Civility = civility,
                FirstName = firstname,
                LastName = lastname,
                Line1 = line1,
                Line2 = line2,
                Line3 = line3,
                Line4 = line4,
                Line5 = line5,
                PostCode = postalCode,
                City = city,
                Country = country
                
               
            };
        }


        /// <summary>
        /// Matches a civility word only as a whole token, bounded by whitespace or the line's ends,
        /// in any case. Because of those bounds, "MARTIN" never matches "M", but a lone initial "M"
        /// does.
        /// </summary>
        private static readonly Regex _regexCivility = new Regex(@"(^|\s)(MADEMOISELLE|MADAME|MONSIEUR|MLLE|MLE|MME|M\.|MR|M)($|\s)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Each match is roughly one name word, optionally preceded by one or two particles such as
        /// DE or VAN and followed by a suffix such as JR or SR. Matching is case-insensitive, so
        /// lowercase particles count too.
        /// </summary>
        private static readonly Regex _regexNames = new Regex(@"((A[FGIKLMNPRSUZ]S?X?|DAL?L?A?E?S?|DE|DE[LNRST]L?A?E?H?I?O?S?|DI[AE]?|DOS?|DU|EIT?N?E?|ELS?|EN|ETT?|HAI?|HE[NT]|HIN?A?I?N?R?|HOI|IL|IM|ISA|KA|KE|LAS|LES?|LH?IS?|LOS?|LO?U|MA?C|N[AIY]|O[IP]|SI|T[AEO]N?R?|U[MN][AEOS]?|VAN|VE[LR]|VO[MN]|Y[ENR]|ZU[MR]?) )?((LAS?|LOS?|DEN?R?|ZU) )?[[À-ÿa-z0/'\.-]+(\xc2|\xa0| |$)(SR|JR|II+V?|[1-9][STRDH]+)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Removes runs of characters outside the name set but keeps whitespace. For example, "M.
        /// Jean DUPONT, 12" becomes "M. Jean DUPONT " before trimming.
        /// </summary>
        private static readonly Regex _regexNamesExcludedCharacters = new Regex(@"[^\s[À-ÿa-z0/'\.-]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// A French postal code is five digits, with optional whitespace between them, whose first
        /// two characters are 01–98 or 2A/2B; the rest of the line is the city. The pattern is not
        /// anchored, so the first such run anywhere in the line counts. "75 001 PARIS" gives cp "75
        /// 001" with its inner space kept, and city "PARIS".
        /// </summary>
        private static readonly Regex _regexPCCity = new Regex(@"(?<cp>((0\s*[1-9])|([1-8]\s*[0-9])|(9\s*[0-8])|(2\s*[Aa])|(2\s*[Bb]))\s*[0-9]\s*[0-9]\s*[0-9])\s*(?<city>.*)", RegexOptions.Compiled);
        /// <summary>
        /// Both groups may be empty, so this pattern matches any string; callers therefore check
        /// the captured values rather than only Success.
        /// </summary>
        private static readonly Regex _regexPCCityForeign = new Regex(@"(\d*)\s?(.*)", RegexOptions.Compiled);

        private (string line1, string line2, string line3, string line4, string line5, string postalCode, string city, string newCountry) ParseAddressLines(string rawAddress, string lineSeparator, string countryCode)
        {

            // Suppression des retours à la ligne superflus
            rawAddress = Regex.Replace(rawAddress, "^(" + lineSeparator + ")*", "", RegexOptions.IgnoreCase);
            // Trailing separators are removed as well, so the last element of the split holds real
            // text and can be taken as the country.
            rawAddress = Regex.Replace(rawAddress, "(" + lineSeparator + ")*$", "", RegexOptions.IgnoreCase);

            // Empty lines are kept so indexes keep their positions; "A\r\n\r\nB" splits into "A",
            // "" and "B".
            var splitted = rawAddress.Split(new[] { lineSeparator }, StringSplitOptions.None);
            var line1 = "";
            var postalCode = "";
            var city = "";
            var newCountry = "";
            var lines2to4 = new List<string>(new[] { "", "", "", "" });
            if (splitted.Length > 0) line1 = splitted[0].Trim();
            if (splitted.Length > 1 && (!string.IsNullOrEmpty(countryCode) && countryCode.ToUpper() != "FR"))
            {
                newCountry = splitted[splitted.Length - 1].Trim();

                for (var i = splitted.Length - 2; i > 0; i--)
                {
                    if (splitted[i].Trim() != "")
                    {
                        var matchPCCity = _regexPCCityForeign.Match(splitted[i]);
                        if (matchPCCity.Success)
                        {
                            postalCode = matchPCCity.Groups[1].Value.Trim();
                            city = matchPCCity.Groups[2].Value.Trim();
                            // Lines between 1 and i-1 go into the slots, at most four. For
                            // example, "ACME / Hauptstr. 5 / 10115 Berlin / Allemagne" with code
                            // DE gives postal "10115", city "Berlin", country "Allemagne", with
                            // "Hauptstr. 5" in the first slot.
                            if (postalCode != "" || city != "")
                            {
                                // At most four middle lines are kept; further lines before the
                                // city line are dropped.
                                for (var j = 1; j < i && j < 5; j++)
                                {
                                    lines2to4[j - 1] = splitted[j].Trim();
                                }
                                i = 0;
                            }
                        }
                    }
                }
            }
            else
            {
                for (var i = splitted.Length - 1; i >= 0; i--)
                {
                    var matchPCCity = _regexPCCity.Match(splitted[i]);
                    if (matchPCCity.Success)
                    {
                        // Concatenating a Group with "" yields its matched text.
                        postalCode = (matchPCCity.Groups["cp"] + "").Trim();
                        city = (matchPCCity.Groups["city"] + "").Trim();
                        if (postalCode != "" || city != "")
                        {
                            for (var j = 1; j < i && j < 5; j++)
                            {
                                lines2to4[j - 1] = splitted[j].Trim();
                            }
                            // Only the single line right after the postal line is taken as the
                            // country; any lines after it are dropped.
                            if (i < splitted.Length - 1) newCountry = splitted[i + 1].Trim();
                            i = 0;
                        }
                    }
                }
            }
            if ((postalCode == "") && (city == ""))
            {
                for (var i = 1; i < splitted.Length - 2 && i < 5; i++) lines2to4[i - 1] = splitted[i].Trim();
                if (splitted.Length > 1)
                {
                    city = splitted[splitted.Length - 2].Trim();
                    newCountry = splitted[splitted.Length - 1].Trim();
                }
            }
            if (lines2to4[2] == "")
            {
                if (lines2to4[1] != "")
                {
                    lines2to4[2] = lines2to4[1];
                    lines2to4[1] = "";
                }
                else if (lines2to4[0] != "")
                {
                    lines2to4[2] = lines2to4[0];
                    lines2to4[0] = "";
                }
                else if (lines2to4[3] != "")
                {
                    lines2to4[2] = lines2to4[3];
                    lines2to4[3] = "";
                }
            }
            return (line1, lines2to4[0], lines2to4[1], lines2to4[2], lines2to4[3], postalCode, city, (newCountry));
        }

        private (string civility, string lastName, string firstName, string remainingUnparsed) ParsePersonLine(string rawLine)
        {
            var civility = "";
            var lastName = "";
            var firstName = "";
            var lastNames = new List<string>();
            var firstNames = new List<string>();

            var remainingUnparsed = _regexNamesExcludedCharacters.Replace(rawLine, "");
            remainingUnparsed = remainingUnparsed.Trim();

            var repMatches = _regexCivility.Matches(remainingUnparsed);
            if (repMatches != null && repMatches.Count > 0)
            {
                // The first civility match is kept, trimmed of its bounding spaces, while Replace
                // strips every civility token. "Mme Jeanne MARTIN" gives "Mme" and leaves "Jeanne
                // MARTIN".
                civility = repMatches[0].Value.Trim();
                remainingUnparsed = _regexCivility.Replace(remainingUnparsed, "");
                remainingUnparsed = remainingUnparsed.Trim();
            }

            repMatches = _regexNames.Matches(remainingUnparsed);
            if (repMatches != null && repMatches.Count > 0)
            {
                var names = new List<string>();
                // With one match, that match is split on spaces, so a particle and its name become
                // separate tokens. With several matches, each match stays whole, so "DE GAULLE"
                // stays one token.
                if (repMatches.Count == 1)
                {
                    names = new List<string>(repMatches[0].Value.Split(new[] { ' ' }));
                }
                else
                {
                    for (var i = 0; i < repMatches.Count; i++)
                    {
                        names.Add(repMatches[i].Value);
                    }
                }

                for (var i = 0; i < names.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(names[i]))
                    {
                        names[i] = names[i].Trim();
                        // ToUpper uses the current culture, so accented lowercase letters count as
                        // lowercase: "Hélène" is a first name, while "MARTIN" and "DE GAULLE" are
                        // last names.
                        if (names[i].ToUpper() == names[i])
                        {
                            lastNames.Add(names[i]);
                        }
                        else
                        {
                            firstNames.Add(names[i]);
                        }
                    }
                }
            }


            // When both kinds exist, each list is joined with spaces: "Jeanne MARTIN" gives last
            // "MARTIN" and first "Jeanne". With only one kind, the final token becomes the first
            // name and the earlier tokens form the last name. So "DUPONT JEAN" gives last "DUPONT"
            // and first "JEAN", and "Dupont Jean" gives last "Dupont" and first "Jean".
            if (lastNames.Count > 0 && firstNames.Count > 0)
            {
                for (var i = 0; i < lastNames.Count; i++)
                    lastName = lastName + ((i == 0 ? "" : " ") + lastNames[i]);

                for (var i = 0; i < firstNames.Count; i++)
                    firstName = firstName + ((i == 0 ? "" : " ") + firstNames[i]);
            }
            else if (lastNames.Count > 0)
            {
                for (var i = 0; i < lastNames.Count - 1; i++)
                    lastName = lastName + ((i == 0 ? "" : " ") + lastNames[i]);

                firstName = lastNames[lastNames.Count - 1];
            }
            else
            {
                for (var i = 0; i < firstNames.Count - 1; i++)
                    lastName = lastName + ((i == 0 ? "" : " ") + firstNames[i]);

                if (firstNames.Count > 0)
                {
                    firstName = firstNames[firstNames.Count - 1];
                }
            }

            // A lone "DUPONT" leaves the last name empty, so it becomes "?" while the first name
            // is "DUPONT". An empty line gives "?" for both.
            lastName = lastName.Trim();
            if (lastName == "")
            {
                lastName = "?";
            }
            firstName = firstName.Trim();
            if (firstName == "")
            {
                firstName = "?";
            }

            return (civility, lastName, firstName, remainingUnparsed);
        }


        /// <summary>
        /// Keys are uppercase French country names with accents; values are ISO 3166 alpha-2 codes.
        /// SAINT-SIÈGE and VATICAN both map to VA.
        /// </summary>
        private static readonly Dictionary<string, string> _codeFromCountryISO3166 = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "AFGHANISTAN", "AF" },
            { "AFRIQUE DU SUD", "ZA" },
            { "ALBANIE", "AL" },
            { "ALGÉRIE", "DZ" },
            { "ALLEMAGNE", "DE" },
            { "ANDORRE", "AD" },
            { "ANGOLA", "AO" },
            { "ANGUILLA", "AI" },
            { "ANTARCTIQUE", "AQ" },
            { "ANTIGUA ET BARBUDA", "AG" },
            { "ANTILLES NÉERLANDAISES", "AN" },
            { "ARABIE SAOUDITE", "SA" },
            { "ARGENTINE", "AR" },
            { "ARMÉNIE", "AM" },
            { "ARUBA", "AW" },
            { "AUSTRALIE", "AU" },
            { "AUTRICHE", "AT" },
            { "AZERBAÏDJAN", "AZ" },
            { "BAHAMAS", "BS" },
            { "BAHREÏN", "BH" },
            { "BANGLADESH", "BD" },
            { "BARBADE", "BB" },
            { "BÉLARUS", "BY" },
            { "BELGIQUE", "BE" },
            { "BELIZE", "BZ" },
            { "BÉNIN", "BJ" },
            { "BERMUDES", "BM" },
            { "BHOUTAN", "BT" },
            { "BOLIVIE", "BO" },
            { "BOSNIE-HERZÉGOVINE", "BA" },
            { "BOTSWANA", "BW" },
            { "BOUVET", "BV" },
            { "BRÉSIL", "BR" },
            { "BRUNÉI DARUSSALAM", "BN" },
            { "BULGARIE", "BG" },
            { "BURKINA FASO", "BF" },
            { "BURUNDI", "BI" },
            { "CAÏMANES, ÎLES", "KY" },
            { "CAMBODGE", "KH" },
            { "CAMEROUN", "CM" },
            { "CANADA", "CA" },
            { "CAP-VERT", "CV" },
            { "CENTRAFRICAINE", "CF" },
            { "CHILI", "CL" },
            { "CHINE", "CN" },
            { "CHRISTMAS", "CX" },
            { "CHYPRE", "CY" },
            { "COCOS (KEELING), ÎLES", "CC" },
            { "COLOMBIE", "CO" },
            { "COMORES", "KM" },
            { "CONGO", "CG" },
            { "CONGO, LA RÉPUBLIQUE DÉMOCRATIQUE DU", "CD" },
            { "COOK", "CK" },
            { "CORÉE", "KR" },
            { "CORÉE POPULAIRE", "KP" },
            { "COSTA RICA", "CR" },
            { "CÔTE D'IVOIRE", "CI" },
            { "CROATIE", "HR" },
            { "CUBA", "CU" },
            { "DANEMARK", "DK" },
            { "DJIBOUTI", "DJ" },
            { "DOMINIQUE", "DM" },
            { "ÉGYPTE", "EG" },
            { "EL SALVADOR", "SV" },
            { "ÉMIRATS ARABES UNIS", "AE" },
            { "ÉQUATEUR", "EC" },
            { "ÉRYTHRÉE", "ER" },
            { "ESPAGNE", "ES" },
            { "ESTONIE", "EE" },
            { "ÉTATS-UNIS", "US" },
            { "ÉTHIOPIE", "ET" },
            { "FALKLAND", "FK" },
            { "FÉROÉ", "FO" },
            { "FIDJI", "FJ" },
            { "FINLANDE", "FI" },
            { "FRANCE", "FR" },
            { "GABON", "GA" },
            { "GAMBIE", "GM" },
            { "GÉORGIE", "GE" },
            { "GÉORGIE DU SUD ET LES ÎLES SANDWICH DU SUD", "GS" },
            { "GHANA", "GH" },
            { "GIBRALTAR", "GI" },
            { "GRÈCE", "GR" },
            { "GRENADE", "GD" },
            { "GROENLAND", "GL" },
            { "GUADELOUPE", "GP" },
            { "GUAM", "GU" },
            { "GUATEMALA", "GT" },
            { "GUINÉE", "GN" },
            { "GUINÉE-BISSAU", "GW" },
            { "GUINÉE ÉQUATORIALE", "GQ" },
            { "GUYANA", "GY" },
            { "GUYANE FRANÇAISE", "GF" },
            { "HAÏTI", "HT" },
            { "HEARD ET MC DONALD, ÎLES", "HM" },
            { "HONDURAS", "HN" },
            { "HONG-KONG", "HK" },
            { "HONGRIE", "HU" },
            { "ÎLES MINEURES ÉLOIGNÉES DES ÉTATS-UNIS", "UM" },
            { "ÎLES VIERGES BRITANNIQUES", "VG" },
            { "ÎLES VIERGES DES ÉTATS-UNIS", "VI" },
            { "INDE", "IN" },
            { "INDONÉSIE", "ID" },
            { "IRAN", "IR" },
            { "IRAQ", "IQ" },
            { "IRLANDE", "IE" },
            { "ISLANDE", "IS" },
            { "ISRAËL", "IL" },
            { "ITALIE", "IT" },
            { "JAMAÏQUE", "JM" },
            { "JAPON", "JP" },
            { "JORDANIE", "JO" },
            { "KAZAKHSTAN", "KZ" },
            { "KENYA", "KE" },
            { "KIRGHIZISTAN", "KG" },
            { "KIRIBATI", "KI" },
            { "KOWEÏT", "KW" },
            { "LAOS", "LA" },
            { "LESOTHO", "LS" },
            { "LETTONIE", "LV" },
            { "LIBAN", "LB" },
            { "LIBÉRIA", "LR" },
            { "LIBYE", "LY" },
            { "LIECHTENSTEIN", "LI" },
            { "LITUANIE", "LT" },
            { "LUXEMBOURG", "LU" },
            { "MACAO", "MO" },
            { "MACÉDOINE", "MK" },
            { "MADAGASCAR", "MG" },
            { "MALAISIE", "MY" },
            { "MALAWI", "MW" },
            { "MALDIVES", "MV" },
            { "MALI", "ML" },
            { "MALTE", "MT" },
            { "MARIANNES SEPTENTRIONALES", "MP" },
            { "MAROC", "MA" },
            { "MARSHALL", "MH" },
            { "MARTINIQUE", "MQ" },
            { "MAURICE", "MU" },
            { "MAURITANIE", "MR" },
            { "MAYOTTE", "YT" },
            { "MEXIQUE", "MX" },
            { "MICRONÉSIE", "FM" },
            { "MOLDAVIE", "MD" },
            { "MONACO", "MC" },
            { "MONGOLIE", "MN" },
            { "MONTSERRAT", "MS" },
            { "MOZAMBIQUE", "MZ" },
            { "MYANMAR", "MM" },
            { "NAMIBIE", "NA" },
            { "NAURU", "NR" },
            { "NÉPAL", "NP" },
            { "NICARAGUA", "NI" },
            { "NIGER", "NE" },
            { "NIGÉRIA", "NG" },
            { "NIOUÉ", "NU" },
            { "NORFOLK, ÎLE", "NF" },
            { "NORVÈGE", "NO" },
            { "NOUVELLE-CALÉDONIE", "NC" },
            { "NOUVELLE-ZÉLANDE", "NZ" },
            { "OCÉAN INDIEN", "IO" },
            { "OMAN", "OM" },
            { "OUGANDA", "UG" },
            { "OUZBÉKISTAN", "UZ" },
            { "PAKISTAN", "PK" },
            { "PALAOS", "PW" },
            { "PALESTINIEN OCCUPÉ, TERRITOIRE", "PS" },
            { "PANAMA", "PA" },
            { "PAPOUASIE-NOUVELLE-GUINÉE", "PG" },
            { "PARAGUAY", "PY" },
            { "PAYS-BAS", "NL" },
            { "PÉROU", "PE" },
            { "PHILIPPINES", "PH" },
            { "PITCAIRN", "PN" },
            { "POLOGNE", "PL" },
            { "POLYNÉSIE FRANÇAISE", "PF" },
            { "PORTO RICO", "PR" },
            { "PORTUGAL", "PT" },
            { "QATAR", "QA" },
            { "RÉPUBLIQUE DOMINICAINE", "DO" },
            { "RÉPUBLIQUE TCHÈQUE", "CZ" },
            { "RÉUNION", "RE" },
            { "ROUMANIE", "RO" },
            { "ROYAUME-UNI", "GB" },
            { "RUSSIE", "RU" },
            { "RWANDA", "RW" },
            { "SAHARA OCCIDENTAL", "EH" },
            { "SAINTE-HÉLÈNE", "SH" },
            { "SAINTE-LUCIE", "LC" },
            { "SAINT-KITTS-ET-NEVIS", "KN" },
            { "SAINT-MARIN", "SM" },
            { "SAINT-MARTIN", "MF" },
            { "SAINT-PIERRE-ET-MIQUELON", "PM" },
            { "SAINT-SIÈGE", "VA" },
            { "SAINT-VINCENT-ET-LES GRENADINES", "VC" },
            { "SALOMON", "SB" },
            { "SAMOA", "WS" },
            { "SAMOA AMÉRICAINES", "AS" },
            { "SAO TOMÉ-ET-PRINCIPE", "ST" },
            { "SÉNÉGAL", "SN" },
            { "SERBIE", "RS" },
            { "SEYCHELLES", "SC" },
            { "SIERRA LEONE", "SL" },
            { "SINGAPOUR", "SG" },
            { "SLOVAQUIE", "SK" },
            { "SLOVÉNIE", "SI" },
            { "SOMALIE", "SO" },
            { "SOUDAN", "SD" },
            { "SRI LANKA", "LK" },
            { "SUÈDE", "SE" },
            { "SUISSE", "CH" },
            { "SURINAME", "SR" },
            { "SVALBARD ET ÎLE JAN MAYEN", "SJ" },
            { "SWAZILAND", "SZ" },
            { "SYRIE", "SY" },
            { "TADJIKISTAN", "TJ" },
            { "TAÏWAN", "TW" },
            { "TANZANIE", "TZ" },
            { "TCHAD", "TD" },
            { "TERRES AUSTRALES FRANÇAISES", "TF" },
            { "THAÏLANDE", "TH" },
            { "TIMOR-LESTE", "TL" },
            { "TOGO", "TG" },
            { "TOKÉLAOU", "TK" },
            { "TONGA", "TO" },
            { "TRINITÉ-ET-TOBAGO", "TT" },
            { "TUNISIE", "TN" },
            { "TURKMÉNISTAN", "TM" },
            { "TURKS ET CAÏQUES", "TC" },
            { "TURQUIE", "TR" },
            { "TUVALU", "TV" },
            { "UKRAINE", "UA" },
            { "URUGUAY", "UY" },
            { "VANUATU", "VU" },
            { "VATICAN", "VA" },
            { "VENEZUELA", "VE" },
            { "VIET NAM", "VN" },
            { "WALLIS ET FUTUNA", "WF" },
            { "YÉMEN", "YE" },
            { "ZAMBIE", "ZM" },
            { "ZIMBABWE", "ZW" }
        };

        /// <summary>
        /// The initializer must stay below the name table, because static initializers run in
        /// textual order and the name table would still be null. When several names share a code,
        /// as for VA, the name chosen by Last() is kept, so a name-to-code-to-name round trip can
        /// return a different name.
        /// </summary>
        private static readonly Dictionary<string, string> _countryFromCodeISO3166 =
            _codeFromCountryISO3166.GroupBy(c => c.Value).ToDictionary(g => g.Key, g => g.Select(kvp => kvp.Key).Last(), StringComparer.OrdinalIgnoreCase);
    }
}
