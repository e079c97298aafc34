/*
 * Static helpers that turn raw text into app objects and normalise strings. NapuniStavke splits
 * semicolon-separated lines into Kosara items and sends the quantity field through ParseNumber,
 * which reads and formats numbers with App.CurrentCulture. The JSON helpers turn Skladiste text
 * into objects and swallow parse errors. The remaining helpers rewrite letters, line endings,
 * blank values and decrypted text. No state is kept between calls, but several methods depend on
 * App.CurrentCulture or on services registered with DependencyService.
 */
using System;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using ZXing.Client.Result;
using Newtonsoft.Json;
using ZALVERO.Models;
using Xamarin.Forms.Internals;
using ZALVERO.Interfaces;
using System.Text.RegularExpressions;
using System.Numerics;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Formatting;
using Newtonsoft.Json.Linq;

namespace ZALVERO.Helpers
{
    [Preserve(AllMembers = true)]
    public static class DataHelper
    {
        /// <summary>
        /// Builds one Kosara for each non-empty line. The number of ';' fields picks the
        /// constructor overload, so fields are passed by position, and a line with one field or
        /// more than nine is passed whole to the single-string constructor.
        /// </summary>
        public static List<Kosara> NapuniStavke(string[] fileSplited)
        {
            var kosara = new List<Kosara>();

            foreach (string line in fileSplited)
            {
                if (string.IsNullOrEmpty(line)) continue;

                string[] stavkaSplited = line.Split(';');
                if (stavkaSplited.Count() < 2)
                {
                    kosara.Add(new Kosara(line));
                    continue;
                }

                // ParseNumber returns null for text it cannot parse and an empty string for zero,
                // so in both cases the raw second field is kept. For example, "A1;2,5" under a ','
                // culture gives kolicina "2,50", while "A1;abc" keeps "abc".
                var kolParse = DataHelper.ParseNumber(stavkaSplited[1]);
                var kolicina = !string.IsNullOrWhiteSpace(kolParse) ? kolParse : stavkaSplited[1];
                switch (stavkaSplited.Count())
                {
                    case (9):
                        int j;
                        // The eighth field becomes an int and falls back to 0 when it is not a
                        // whole number.
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2], stavkaSplited[3], stavkaSplited[4], stavkaSplited[5], stavkaSplited[6], int.TryParse(stavkaSplited[7], out j) ? j : 0, stavkaSplited[8]));
                        break;
                    case (8):
                        int i;
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2], stavkaSplited[3], stavkaSplited[4], stavkaSplited[5], stavkaSplited[6], int.TryParse(stavkaSplited[7], out i) ? i : 0));
                        break;
                    case (7):
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2], stavkaSplited[3], stavkaSplited[4], stavkaSplited[5], stavkaSplited[6]));
                        break;
                    case (6):
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2], stavkaSplited[3], stavkaSplited[4], stavkaSplited[5]));
                        break;
                    case (5):
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2], stavkaSplited[3], stavkaSplited[4]));
                        break;
                    case (4):
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2], stavkaSplited[3]));
                        break;
                    case (3):
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina, stavkaSplited[2]));
                        break;
                    case (2):
                        kosara.Add(new Kosara(stavkaSplited[0], kolicina));
                        break;
                    case (1):
                        kosara.Add(new Kosara(stavkaSplited[0]));
                        break;
                    default:
                        kosara.Add(new Kosara(line));
                        break;
                }
            }

            return kosara;
        }

        // 0.00# number format specifier "Decimal ('.') decimal separator
        public static string ParseNumber(string input, string format = "0.00#")
        {
            // There are three outcomes. An empty string comes back for blank input, for zero, or
            // for a culture whose decimal separator is neither '.' nor ','. Null comes back when
            // parsing fails. Otherwise the number is returned, formatted with format in the
            // current culture.
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            if (App.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
            {
                // Under a '.' culture, commas are taken as group separators and dropped, so
                // "1,234.5" becomes 1234.5 and is returned as "1234.50".
                // NumberStyles.AllowDecimalPoint allows no sign, so "-5" fails and yields null.
                if (!decimal.TryParse(input.Replace(",", string.Empty), NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var result))
                    return null;
                else
                {
                    // A zero result skips this return and falls through to the empty string at the
                    // end, because the ',' branch cannot match the same culture. The default
                    // "0.00#" keeps two to three decimals, so 1.2 gives "1.20".
                    if (result > 0)
                        return result.ToString(format, App.CurrentCulture.NumberFormat);
                }
            }

            if (App.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                // This mirrors the '.' branch: dots are dropped as group separators, so "1.234,5"
                // gives "1234,50".
                if (!decimal.TryParse(input.Replace(".", string.Empty), NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var result))
                    return null;
                else
                {
                    if (result > 0)
                        return result.ToString(format, App.CurrentCulture.NumberFormat);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Null input, invalid JSON, a JSON null and an empty array all yield an empty sequence, so
        /// callers never receive null.
        /// </summary>
        public static IEnumerable<Skladiste> GetSkladistaFromString(string lista)
        {
            try
            {
                if (lista != null)
                {
                    List<Skladiste> skladistas = JsonConvert.DeserializeObject<List<Skladiste>>(lista);
                    if (skladistas != null && skladistas.Any())
                        return skladistas;
                }
                return Enumerable.Empty<Skladiste>();
            }
            catch
            {
                return Enumerable.Empty<Skladiste>();
            }
        }

        /// <summary>
        /// Replaces each of ten letters with a fixed two-character sequence. Utf8ToHrLetters maps
        /// those same sequences to single characters, and both chains run in the order written.
        /// </summary>
        public static string HrLettersToUtf8(string input)
        {
            return input.Replace("Č", "Ä" + ((char)140).ToString()).Replace("č", "Ä" + ((char)141).ToString()).Replace("Ć", "Ä" + ((char)134).ToString()).Replace("ć", "Ä" + ((char)135).ToString()).Replace("Đ", "Ä" + ((char)144).ToString()).Replace("đ", "Ä" + ((char)145).ToString()).Replace("Š", "Å" + ((char)160).ToString()).Replace("š", "Å" + ((char)161).ToString()).Replace("Ž", "Å" + ((char)189).ToString()).Replace("ž", "Å" + ((char)190).ToString());
        }

        public static string Utf8ToHrLetters(string input)
        {
            return input.Replace("Ä" + ((char)140).ToString(), ((char)268).ToString()).Replace("Ä" + ((char)141).ToString(), ((char)269).ToString()).Replace("Ä" + ((char)134).ToString(), ((char)262).ToString()).Replace("Ä" + ((char)135).ToString(), ((char)263).ToString()).Replace("Ä" + ((char)144).ToString(), ((char)272).ToString()).Replace("Ä" + ((char)145).ToString(), ((char)273).ToString()).Replace("Å" + ((char)160).ToString(), ((char)352).ToString()).Replace("Å" + ((char)161).ToString(), ((char)353).ToString()).Replace("Å" + ((char)189).ToString(), ((char)381).ToString()).Replace("Å" + ((char)190).ToString(), ((char)382).ToString());
        }

        /// <summary>
        /// Copies the input one character at a time, mapping the ten listed accented letters to
        /// their base letters, so "Čačak" becomes "Cacak"; all other characters are kept as they
        /// are.
        /// </summary>
        public static string RemoveSpecialChar(string input)
        {
            Dictionary<char, char> characterMap = new Dictionary<char, char>
            {
                { 'č', 'c' },
                { 'ć', 'c' },
                { 'ž', 'z' },
                { 'š', 's' },
                { 'đ', 'd' },
                { 'Č', 'C' },
                { 'Ć', 'C' },
                { 'Ž', 'Z' },
                { 'Š', 'S' },
                { 'Đ', 'D' }
            };

            StringBuilder removeSpecialCharStringBuilder = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char currentChar = input[i];
                if (characterMap.ContainsKey(currentChar))
                    removeSpecialCharStringBuilder.Append(characterMap[currentChar]);
                else
                    removeSpecialCharStringBuilder.Append(currentChar);
            }
            return removeSpecialCharStringBuilder.ToString();
        }

        /// <summary>
        /// Decrypts input through the registered IStringCipher and removes every "ZALDETIA:". It
        /// then turns the literal four characters \r\n into a space; this is a verbatim string, not
        /// a real line break. Finally it deletes digit groups shaped like 1.2.3, with one or two,
        /// one or two, and one to four digits.
        /// </summary>
        public static string AESCleanString(this string input)
        {
            return Regex.Replace(DependencyService.Get<IStringCipher>().AesDecryptString(input).Replace("ZALDETIA:", string.Empty).Replace(@"\r\n", " "), @"\d{1,2}\.\d{1,2}\.\d{1,4}", string.Empty);
        }

        public static string GetMasterPass() => DependencyService.Get<IMessage>().GetSHA256String("MASTER_PASSWORD_PLACEHOLDER");

        public static string ConvertNewLineToWindowsFormat(string input)
        {
            if (string.IsNullOrWhiteSpace(input))  return string.Empty;
            // Everything is first reduced to \n so that existing \r\n pairs are not doubled;
            // "a\r\nb\rc" becomes "a\r\nb\r\nc".
            return input.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
        }

        public static string StringNullOrWhiteSpaceToDash(this string input)
        {
            return (string.IsNullOrWhiteSpace(input)) ? "-" : input;
        }

        /// <summary>
        /// The out value is null whenever false is returned, including for the JSON literal null
        /// and for malformed text.
        /// </summary>
        public static bool TryParseStringToSkladiste(string input, out Skladiste skladiste)
        {
            skladiste = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(input))
                {
                    skladiste  = JsonConvert.DeserializeObject<Skladiste>(input);
                    if (skladiste != null)
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
