/*
 * Normalises a recipient postal address into five address lines plus postcode, city and country,
 * and maps French country names to two-letter codes and back. Parse first runs every input through
 * the processing procedure's RemplacerVariables and trims it. It then takes postcode and city from
 * the sixth line and settles the country from the given name, the given code or the constructor's
 * default. When only the first line holds text, that line is treated as a whole multi-line
 * address: it is split and scanned from the bottom for a postcode line, which places the street
 * lines, postcode, city and, if no name or code was given, the country. The two static
 * dictionaries are built once and shared by all instances.
 */
using ZalbeTor.DoLI.Addresses.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Parser d'adresse à partir d'un tableau de chaîne de caractères.
    /// </summary>
    internal class AddressParser
    {
        /// <summary>
        /// Used only by Parse, to run each incoming line and the country through RemplacerVariables
        /// before any analysis.
        /// </summary>
        private readonly ProcedureTraitement _procedureTraitement;
        /// <summary>
        /// Returned as the country when neither a country name nor a country code reaches Parse; it
        /// is not checked against the code table.
        /// </summary>
        private readonly string _defaultCountry;

        /// <summary>
        /// Code international permettant de convertir les valeurs de la table HBOXLL_C030_PAYS.
        /// </summary>
        public static IReadOnlyDictionary<string, string> CodeAlpha2FromCountry { get { return _codeFromCountryISO3166; } }

        /// <summary>
        /// Code international et équivalent français du pays.
        /// </summary>
        public static IReadOnlyDictionary<string, string> CountryFromCodeAlpha2 { get { return _countryFromCodeISO3166; } }

        /// <summary>
        /// Looks up the name for a two-letter code, ignoring case; on a miss country is set to null
        /// and false is returned, and a null code throws because Dictionary keys cannot be null.
        /// </summary>
        public static bool TryGetCountry(string countryCode, out string country)
        {
            return _countryFromCodeISO3166.TryGetValue(countryCode, out country);
        }

        /// <summary>
        /// Reverse lookup, name to code, ignoring case but comparing ordinally, so "algérie"
        /// matches "ALGÉRIE" while "ALGERIE" without the accent does not.
        /// </summary>
        public static bool TryGetCountryCode(string country, out string countryCode)
        {
            return _codeFromCountryISO3166.TryGetValue(country, out countryCode);
        }

        /// <summary>
        /// Retourne <c>true</c> s'il existe un code pays correspondant au nom de pays.
        /// </summary>
        public static bool ContainsCountry(string country)
        {
            return _codeFromCountryISO3166.ContainsKey(country);
        }

        /// <summary>
        /// Retourne <c>true</c> s'il existe un pays correspondant au code pays.
        /// </summary>
        /// <param name="countryCode">Code de pays de 2 lettres (Alpha2).</param>
        public static bool ContainsCountryCode(string countryCode)
        {
            return _countryFromCodeISO3166.ContainsKey(countryCode);
        }

        /// <summary>
        /// Defaults the fallback country to "FRANCE", which is a key of the name table with code
        /// FR.
        /// </summary>
        public AddressParser(ProcedureTraitement procedureTraitement)
            : this(procedureTraitement, "FRANCE") { }

        /// <summary>
        /// Constructeur de la classe d'analyse d'adresse.
        /// </summary>
        /// <param name="defautCountry">Pays par défaut si l'addresse indique aucun pays.</param>
        public AddressParser(ProcedureTraitement procedureTraitement, string defautCountry)
        {
            _procedureTraitement = procedureTraitement;
            _defaultCountry = defautCountry;
        }


        /// <summary>
        /// True only when the first line has text and lines two to five are all blank; Parse uses
        /// this to treat line1 as a whole address packed into several newline-separated lines.
        /// </summary>
        public bool SetOnFirstLine(string line1, string line2, string line3, string line4, string line5)
        {
            return !Helpers.IsNullOrWhiteSpace(line1) && Helpers.IsNullOrWhiteSpace(line2) &&
                Helpers.IsNullOrWhiteSpace(line3) && Helpers.IsNullOrWhiteSpace(line4) && Helpers.IsNullOrWhiteSpace(line5);
        }

        /// <summary>
        /// Adapter for a TEDD action: the sixth recipient line is the one read for postcode and
        /// city, RecipientCountry is the country name, and the empty country code lets the default
        /// country apply when that name is blank.
        /// </summary>
        public AddressInputDto Parse(ProceduresTraitement.ActionTEDD action)
        {
            var(line1, line2, line3, line4, line5, postcode, city, country) = Parse(action.RecipientAddressLine1, action.RecipientAddressLine2, 
                action.RecipientAddressLine3, action.RecipientAddressLine4, action.RecipientAddressLine5, action.RecipientAddressLine6, action.RecipientCountry, "");

            return new AddressInputDto()
            {
                Line1 = line1,
                Line2 = line2,
                Line3 = line3,
                Line4 = line4,
                Line5 = line5,
                PostCode = postcode,
                City = city,
                Country = country
            };
        }
        
        /// <param name="country">Renseigne déjà le pays ISO-3166, si <c>null</c>, peut être déterminé à partir du code alpha2.</param>
        /// <param name="countryCode">Utilise le code pays, si <c>null</c>, prend le pays par défaut.</param>
        public (string line1, string line2, string line3, string line4, string line5, string postcode, string city, string country) Parse(string line1, string line2, string line3, string line4, string line5, string line6, string country, string countryCode)
        {
            // Postcode and city stay empty unless a postcode line is found in line6 or in a split
            // line1.
            string postcode = "";
            string city = "";
            // Working copy of the six lines; slots 0 to 4 become the returned lines, slot 5 only
            // holds line6.
            string[] lines = new string[6];

            // The parameters are overwritten too, so SetOnFirstLine and the split below see the
            // substituted, trimmed text rather than the raw input.
            line1 = lines[0] = _procedureTraitement.RemplacerVariables(line1).Trim();
            line2 = lines[1] = _procedureTraitement.RemplacerVariables(line2).Trim();
            line3 = lines[2] = _procedureTraitement.RemplacerVariables(line3).Trim();
            line4 = lines[3] = _procedureTraitement.RemplacerVariables(line4).Trim();
            line5 = lines[4] = _procedureTraitement.RemplacerVariables(line5).Trim();
            line6 = lines[5] = _procedureTraitement.RemplacerVariables(line6).Trim();
            country = _procedureTraitement.RemplacerVariables(country).Trim();

            // Remembers whether the caller gave no country name; only then may a line of the
            // address itself supply the country, and a country code given below clears this flag.
            bool defaultCountry = Helpers.IsNullOrWhiteSpace(country);

            if (!Helpers.IsNullOrWhiteSpace(line6))
            {
                // The regex is not anchored, so the postcode is the first run of five or more
                // digits anywhere in the line and the city is the rest of that line after optional
                // spaces: "BP 12 - 75001 PARIS" gives postcode "75001" and city "PARIS".
                var m = _rgxPostCodeAndCity.Match(line6);

                // Without a match postcode and city stay empty, and line6 itself is not returned
                // anywhere.
                if (m.Success)
                {
                    postcode = m.Groups["pc"].Value;
                    city = m.Groups["city"].Value;
                }
            }

            // Prise en compte du code pays si renseigné.
            if (string.IsNullOrEmpty(country))
            {
                // With no code either, the constructor's default country is used and
                // defaultCountry stays true.
                if (string.IsNullOrEmpty(countryCode))
                    country = _defaultCountry;
                else
                {
                    // An unknown code leaves country null, since TryGetValue sets its out value to
                    // null on a miss; the code still counts as a given country, so no address line
                    // may replace it.
                    TryGetCountry(countryCode, out country);
                    defaultCountry = false;
                }
            }

            // Reached only when line1 alone carries text; the four other slots then hold blank
            // strings and are filled from the pieces of line1.
            if (SetOnFirstLine(line1, line2, line3, line4, line5))
            {
                // Splits on Environment.NewLine only, so on Windows a line1 separated by bare "\n"
                // stays as one piece.
                var lns = line1.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                // The first piece always becomes the first returned line, whatever the rest holds.
                lines[0] = lns[0].Trim();
                bool hasFoundPattern = false;

                // Scanning from the last piece upward picks the lowest piece that contains a
                // postcode, so digits in a name or street piece above it are ignored when a later
                // piece also matches.
                for (int i = lns.Length - 1; i >= 0; i--)
                {
                    var m = _rgxPostCodeAndCity.Match(lns[i]);

                    if (m.Success)
                    {
                        hasFoundPattern = true;

                        // Overrides any postcode and city already read from line6.
                        postcode = m.Groups["pc"].Value;
                        city = m.Groups["city"].Value;

                        // Trace: pieces "M. X", "12 rue Y", "75001 PARIS", "BELGIQUE" with no
                        // country given match at i = 2, so country becomes "BELGIQUE" and only "12
                        // rue Y" is copied to lines[1]; if the postcode piece is last, the country
                        // set above is kept.
                        if (defaultCountry && i < lns.Length - 1)
                        {
                            country = lns[i + 1].Trim();
                        }

                        

                        // Copies only the lines between the first line and the postcode line.
                        // Lines 1 to 4 stay blank beyond those, and nothing past lines[4] is
                        // written, so extra lines are dropped.
                        for (int j = 1; j < i && j < lines.Length - 1; j++)
                        {
                            lines[j] = lns[j].Trim();
                        }

                        // Stops at the lowest match, so pieces after the one read as country are
                        // never looked at.
                        break;
                    }
                }

                // No postcode anywhere: every middle piece is taken as an address line and the
                // last piece is read as the country.
                if (!hasFoundPattern)
                {
                    // Copies pieces 1 up to the second-to-last into lines[1..4]; pieces beyond
                    // lines[4] are dropped, and with a single piece the loop does not run.
                    for (int i = 1; i < lns.Length - 1 && i < lines.Length - 1; i++)
                    {
                        lines[i] = lns[i].Trim();
                    }

                    if (defaultCountry)
                    {
                        // When line1 has no newline at all, lns has one piece, so line1 is
                        // returned both as the first line and, if no country was given, as the
                        // country.
                        country = lns[lns.Length - 1].Trim();
                    }
                }
            }

            // Returns slots 0 to 4, not the parameters, so the split result replaces the original
            // lines.
            return (lines[0], lines[1], lines[2], lines[3], lines[4], postcode, city, country);
        }

        /// <summary>
        /// Compiled once and shared by all instances; \d also matches non-ASCII digits because no
        /// ECMAScript option is set.
        /// </summary>
        private static readonly Regex _rgxPostCodeAndCity = new Regex("(?<pc>[\\d]{5,})\\s*(?<city>.*)", RegexOptions.Compiled);

        /// <summary>
        /// Name-to-code table with case-insensitive ordinal keys; codes are not unique, for example
        /// "VA" is listed under two names.
        /// </summary>
        private static readonly Dictionary<string, string> _codeFromCountryISO3166 = 
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                { { "AFGHANISTAN", "AF" }, { "AFRIQUE DU SUD", "ZA" }, { "ALBANIE", "AL" }, { "ALGÉRIE", "DZ" }, { "ALLEMAGNE", "DE" }, { "ANDORRE", "AD" }, { "ANGOLA", "AO" }, { "ANGUILLA", "AI" }, { "ANTARCTIQUE", "AQ" }, { "ANTIGUA ET BARBUDA", "AG" }, { "ANTILLES NÉERLANDAISES", "AN" }, { "ARABIE SAOUDITE", "SA" }, { "ARGENTINE", "AR" }, { "ARMÉNIE", "AM" }, { "ARUBA", "AW" }, { "AUSTRALIE", "AU" }, { "AUTRICHE", "AT" }, { "AZERBAÏDJAN", "AZ" }, { "BAHAMAS", "BS" }, { "BAHREÏN", "BH" }, { "BANGLADESH", "BD" }, { "BARBADE", "BB" }, { "BÉLARUS", "BY" }, { "BELGIQUE", "BE" }, { "BELIZE", "BZ" }, { "BÉNIN", "BJ" }, { "BERMUDES", "BM" }, { "BHOUTAN", "BT" }, { "BOLIVIE", "BO" }, { "BOSNIE-HERZÉGOVINE", "BA" }, { "BOTSWANA", "BW" }, { "BOUVET", "BV" }, { "BRÉSIL", "BR" }, { "BRUNÉI DARUSSALAM", "BN" }, { "BULGARIE", "BG" }, { "BURKINA FASO", "BF" }, { "BURUNDI", "BI" }, { "CAÏMANES, ÎLES", "KY" }, { "CAMBODGE", "KH" }, { "CAMEROUN", "CM" }, { "CANADA", "CA" }, { "CAP-VERT", "CV" }, { "CENTRAFRICAINE", "CF" }, { "CHILI", "CL" }, { "CHINE", "CN" }, { "CHRISTMAS", "CX" }, { "CHYPRE", "CY" }, { "COCOS (KEELING), ÎLES", "CC" }, { "COLOMBIE", "CO" }, { "COMORES", "KM" }, { "CONGO", "CG" }, { "CONGO, LA RÉPUBLIQUE DÉMOCRATIQUE DU", "CD" }, { "COOK", "CK" }, { "CORÉE", "KR" }, { "CORÉE POPULAIRE", "KP" }, { "COSTA RICA", "CR" }, { "CÔTE D'IVOIRE", "CI" }, { "CROATIE", "HR" }, { "CUBA", "CU" }, { "DANEMARK", "DK" }, { "DJIBOUTI", "DJ" }, { "DOMINIQUE", "DM" }, { "ÉGYPTE", "EG" }, { "EL SALVADOR", "SV" }, { "ÉMIRATS ARABES UNIS", "AE" }, { "ÉQUATEUR", "EC" }, { "ÉRYTHRÉE", "ER" }, { "ESPAGNE", "ES" }, { "ESTONIE", "EE" }, { "ÉTATS-UNIS", "US" }, { "ÉTHIOPIE", "ET" }, { "FALKLAND", "FK" }, { "FÉROÉ", "FO" }, { "FIDJI", "FJ" }, { "FINLANDE", "FI" }, { "FRANCE", "FR" }, { "GABON", "GA" }, { "GAMBIE", "GM" }, { "GÉORGIE", "GE" }, { "GÉORGIE DU SUD ET LES ÎLES SANDWICH DU SUD", "GS" }, { "GHANA", "GH" }, { "GIBRALTAR", "GI" }, { "GRÈCE", "GR" }, { "GRENADE", "GD" }, { "GROENLAND", "GL" }, { "GUADELOUPE", "GP" }, { "GUAM", "GU" }, { "GUATEMALA", "GT" }, { "GUINÉE", "GN" }, { "GUINÉE-BISSAU", "GW" }, { "GUINÉE ÉQUATORIALE", "GQ" }, { "GUYANA", "GY" }, { "GUYANE FRANÇAISE", "GF" }, { "HAÏTI", "HT" }, { "HEARD ET MC DONALD, ÎLES", "HM" }, { "HONDURAS", "HN" }, { "HONG-KONG", "HK" }, { "HONGRIE", "HU" }, { "ÎLES MINEURES ÉLOIGNÉES DES ÉTATS-UNIS", "UM" }, { "ÎLES VIERGES BRITANNIQUES", "VG" }, { "ÎLES VIERGES DES ÉTATS-UNIS", "VI" }, { "INDE", "IN" }, { "INDONÉSIE", "ID" }, { "IRAN", "IR" }, { "IRAQ", "IQ" }, { "IRLANDE", "IE" }, { "ISLANDE", "IS" }, { "ISRAËL", "IL" }, { "ITALIE", "IT" }, { "JAMAÏQUE", "JM" }, { "JAPON", "JP" }, { "JORDANIE", "JO" }, { "KAZAKHSTAN", "KZ" }, { "KENYA", "KE" }, { "KIRGHIZISTAN", "KG" }, { "KIRIBATI", "KI" }, { "KOWEÏT", "KW" }, { "LAOS", "LA" }, { "LESOTHO", "LS" }, { "LETTONIE", "LV" }, { "LIBAN", "LB" }, { "LIBÉRIA", "LR" }, { "LIBYE", "LY" }, { "LIECHTENSTEIN", "LI" }, { "LITUANIE", "LT" }, { "LUXEMBOURG", "LU" }, { "MACAO", "MO" }, { "MACÉDOINE", "MK" }, { "MADAGASCAR", "MG" }, { "MALAISIE", "MY" }, { "MALAWI", "MW" }, { "MALDIVES", "MV" }, { "MALI", "ML" }, { "MALTE", "MT" }, { "MARIANNES SEPTENTRIONALES", "MP" }, { "MAROC", "MA" }, { "MARSHALL", "MH" }, { "MARTINIQUE", "MQ" }, { "MAURICE", "MU" }, { "MAURITANIE", "MR" }, { "MAYOTTE", "YT" }, { "MEXIQUE", "MX" }, { "MICRONÉSIE", "FM" }, { "MOLDAVIE", "MD" }, { "MONACO", "MC" }, { "MONGOLIE", "MN" }, { "MONTSERRAT", "MS" }, { "MOZAMBIQUE", "MZ" }, { "MYANMAR", "MM" }, { "NAMIBIE", "NA" }, { "NAURU", "NR" }, { "NÉPAL", "NP" }, { "NICARAGUA", "NI" }, { "NIGER", "NE" }, { "NIGÉRIA", "NG" }, { "NIOUÉ", "NU" }, { "NORFOLK, ÎLE", "NF" }, { "NORVÈGE", "NO" }, { "NOUVELLE-CALÉDONIE", "NC" }, { "NOUVELLE-ZÉLANDE", "NZ" }, { "OCÉAN INDIEN", "IO" }, { "OMAN", "OM" }, { "OUGANDA", "UG" }, { "OUZBÉKISTAN", "UZ" }, { "PAKISTAN", "PK" }, { "PALAOS", "PW" }, { "PALESTINIEN OCCUPÉ, TERRITOIRE", "PS" }, { "PANAMA", "PA" }, { "PAPOUASIE-NOUVELLE-GUINÉE", "PG" }, { "PARAGUAY", "PY" }, { "PAYS-BAS", "NL" }, { "PÉROU", "PE" }, { "PHILIPPINES", "PH" }, { "PITCAIRN", "PN" }, { "POLOGNE", "PL" }, { "POLYNÉSIE FRANÇAISE", "PF" }, { "PORTO RICO", "PR" }, { "PORTUGAL", "PT" }, { "QATAR", "QA" }, { "RÉPUBLIQUE DOMINICAINE", "DO" }, { "RÉPUBLIQUE TCHÈQUE", "CZ" }, { "RÉUNION", "RE" }, { "ROUMANIE", "RO" }, { "ROYAUME-UNI", "GB" }, { "RUSSIE", "RU" }, { "RWANDA", "RW" }, { "SAHARA OCCIDENTAL", "EH" }, { "SAINTE-HÉLÈNE", "SH" }, { "SAINTE-LUCIE", "LC" }, { "SAINT-KITTS-ET-NEVIS", "KN" }, { "SAINT-MARIN", "SM" }, { "SAINT-MARTIN", "MF" }, { "SAINT-PIERRE-ET-MIQUELON", "PM" }, { "SAINT-SIÈGE", "VA" }, { "SAINT-VINCENT-ET-LES GRENADINES", "VC" }, { "SALOMON", "SB" }, { "SAMOA", "WS" }, { "SAMOA AMÉRICAINES", "AS" }, { "SAO TOMÉ-ET-PRINCIPE", "ST" }, { "SÉNÉGAL", "SN" }, { "SERBIE", "RS" }, { "SEYCHELLES", "SC" }, { "SIERRA LEONE", "SL" }, { "SINGAPOUR", "SG" }, { "SLOVAQUIE", "SK" }, { "SLOVÉNIE", "SI" }, { "SOMALIE", "SO" }, { "SOUDAN", "SD" }, { "SRI LANKA", "LK" }, { "SUÈDE", "SE" }, { "SUISSE", "CH" }, { "SURINAME", "SR" }, { "SVALBARD ET ÎLE JAN MAYEN", "SJ" }, { "SWAZILAND", "SZ" }, { "SYRIE", "SY" }, { "TADJIKISTAN", "TJ" }, { "TAÏWAN", "TW" }, { "TANZANIE", "TZ" }, { "TCHAD", "TD" }, { "TERRES AUSTRALES FRANÇAISES", "TF" }, { "THAÏLANDE", "TH" }, { "TIMOR-LESTE", "TL" }, { "TOGO", "TG" }, { "TOKÉLAOU", "TK" }, { "TONGA", "TO" }, { "TRINITÉ-ET-TOBAGO", "TT" }, { "TUNISIE", "TN" }, { "TURKMÉNISTAN", "TM" }, { "TURKS ET CAÏQUES", "TC" }, { "TURQUIE", "TR" }, { "TUVALU", "TV" }, { "UKRAINE", "UA" }, { "URUGUAY", "UY" }, { "VANUATU", "VU" }, { "VATICAN", "VA" }, { "VENEZUELA", "VE" }, { "VIET NAM", "VN" }, { "WALLIS ET FUTUNA", "WF" }, { "YÉMEN", "YE" }, { "ZAMBIE", "ZM" }, { "ZIMBABWE", "ZW" }
            };

        /// <summary>
        /// Reverse table built by grouping names on their code and keeping the last name enumerated
        /// in each group, so a code shared by several names maps back to one of them only; keys
        /// compare case-insensitively, so "fr" finds "FRANCE".
        /// </summary>
        private static readonly Dictionary<string, string> _countryFromCodeISO3166 = 
            _codeFromCountryISO3166.GroupBy(c => c.Value).ToDictionary(g => g.Key, g => g.Select(kvp => kvp.Key).Last(), StringComparer.OrdinalIgnoreCase);
    }
}
