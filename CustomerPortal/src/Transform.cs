/*
 * Normalises person names for display and builds validation messages. Name lowercases a value,
 * removes a fixed set of symbols and turns underscores and slashes into hyphens. It then
 * capitalises the first letter and every letter after a dot, hyphen or space. LastName first
 * splits a leading name particle, or an abbreviation of "van de", into the caller's middleName,
 * then formats the rest through Name. The Error methods join field names with text from the app
 * resources.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CustomerPortal
{
    public static class Transform
    {
        /// <summary>
        /// null gives null and "" gives ""; "anna" becomes "Anna" and "a" becomes "A".
        /// </summary>
        private static string FirstLetterToUpper(string value)
        {
            if (value == null) return null;

            if (value.Length > 1)
            {
                value = char.ToUpper(value[0]) + value.Substring(1);
                return value;
            }

            return value.ToUpper();
        }

        /// <summary>
        /// Works recursively on the text after each separator. Tracing "anne-marie van dijk": the
        /// hyphen gives "anne-Marie van dijk". The tail "Marie van dijk" becomes "Marie Van dijk",
        /// and its tail "Van dijk" becomes "Van Dijk". The result is "anne-Marie Van Dijk".
        /// </summary>
        private static string AfterSpecialCharacterToUpper(string value)
        {
            if (value == null) return null;
            // Values shorter than three characters are returned unchanged.
            if (value.Length < 3) return value;

            // A dot, hyphen or space acts as a separator; the earliest one in the value wins.
            var idx = value.IndexOfAny(new[] { '.', '-', ' ' });
            if (idx == -1) return value;
            if (idx >= (value.Length + 1)) return value;

            idx++;

            // A separator in the last position has no letter to raise; "ab-" yields an empty tail,
            // and that tail ends the recursion unchanged.
            if (value.Length > idx)
                value = $"{value.Substring(0, idx)}{char.ToUpper(value[idx])}{value.Substring(idx + 1)}";

            var secondpart = value.Substring(idx);

            var newsecondpart = AfterSpecialCharacterToUpper(secondpart);

            // An unchanged tail needs no rebuild, which also ends the recursion.
            if (secondpart == newsecondpart) return value;

            return $"{value.Substring(0, idx)}{newsecondpart}";
        }

        /// <summary>
        /// Name particles, each given in capitalised and lowercase form, that LastName may split
        /// off the front of a last name.
        /// </summary>
        private static string[] _middleNames =
        {
            "'S", "'s", "'T", "'t", "A", "a", "Aan", "aan", "Aan 't", "aan 't", "Aan de", "aan de", "Aan den", "aan den", "Aan der", "aan der", "Aan het", "aan het", "Aan t", "aan t", "Af", "af", "Al", "al", "Am", "am", "Am de", "am de", "Auf", "auf", "Auf dem", "auf dem", "Auf den", "auf den", "Auf der", "auf der", "Auf ter", "auf ter", "Aus", "aus", "Aus 'm", "aus 'm", "Aus dem", "aus dem", "Aus den", "aus den", "Aus der", "aus der", "Aus m", "aus m", "Ben", "ben", "Bij", "bij", "Bij 't", "bij 't", "Bij de", "bij de", "Bij den", "bij den", "Bij het", "bij het", "Bij t", "bij t", "Bin", "bin", "Boven d", "boven d", "Boven d'", "boven d'", "D", "d", "D'", "d'", "Da", "da", "Dal", "dal", "Dal'", "dal'", "Dalla", "dalla", "Das", "das", "De", "de", "De die", "de die", "De die le", "de die le", "De l", "de l", "De l", "de l'", "De la", "de la", "De las", "de las", "De le", "de le", "De van der", "de van der", "Deca", "deca", "Degli", "degli", "Dei", "dei", "Del", "del", "Della", "della", "Den", "den", "Der", "der", "Des", "des", "Di", "di", "Die le", "die le", "Do", "do", "Don", "don", "Dos", "dos", "Du", "du", "El", "el", "Het", "het", "I", "i", "Im", "im", "In", "in", "In 't", "in 't", "In de", "in de", "In den", "in den", "In der", "in der", "In het", "in het", "In t", "in t", "L", "l", "L’", "l’", "La", "la", "Las", "las", "Le", "le", "Les", "les", "Lo", "lo", "Los", "los", "Of", "of", "Onder", "onder", "Onder 't", "onder 't", "Onder de", "onder de", "Onder den", "onder den", "Onder het", "onder het", "Onder t", "onder t", "Op", "op", "Op 't", "op 't", "Op de", "op de", "Op den", "op den", "Op der", "op der", "Op gen", "op gen", "Op het", "op het", "Op t", "op t", "Op ten", "op ten", "Over", "over", "Over 't", "over 't", "Over de", "over de", "Over den", "over den", "Over het", "over het", "Over t", "over t", "S", "s", "S'", "s'", "T", "t", "Te", "te", "Ten", "ten", "Ter", "ter", "Tho", "tho", "Thoe", "thoe", "Thor", "thor", "To", "to", "Toe", "toe", "Tot", "tot", "Uijt", "uijt", "Uijt 't", "uijt 't", "Uijt de", "uijt de", "Uijt den", "uijt den", "Uijt te de", "uijt te de", "Uijt ten", "uijt ten", "Uit", "uit", "Uit 't", "uit 't", "Uit de", "uit de", "Uit den", "uit den", "Uit het", "uit het", "Uit t", "uit t", "Uit te de", "uit te de", "Uit ten", "uit ten", "Unter", "unter", "Van", "van", "Van 't", "van 't", "Van de", "van De", "van de", "Van de l", "van de l", "Van de l'", "van de l'", "Van Den", "Van den", "van den", "Van Der", "Van der", "van der", "Van gen", "van gen", "Van het", "van het", "Van la", "van la", "Van t", "van t", "Van ter", "van ter", "Van van de", "van van de", "Ver", "ver", "Vom", "vom", "Von", "von", "Von 't", "von 't", "Von dem", "von dem", "Von den", "von den", "Von der", "von der", "Von t", "von t", "Voor", "voor", "Voor 't", "voor 't", "Voor de", "voor de", "Voor den", "voor den", "Voor in 't", "voor in 't", "Voor in t", "voor in t", "Vor", "vor", "Vor der", "vor der", "Zu", "zu", "Zum", "zum", "Zur", "zur"
        };

        /// <summary>
        /// Abbreviated spellings that LastName maps to the middle name "van de".
        /// </summary>
        private static string[] _middleNamesWrongVanDe =
        {
            "v/d", "v /d", "v/ d", "v.d.", "v.d", "v. d.", "vd", "v d."
        };

        /// <summary>
        /// middleName is assigned only when a prefix matches; otherwise the caller's value is kept.
        /// A prefix counts only when it is followed by a space and more text remains, so the last
        /// name can never end up empty. For example, "Van der Berg" gives middleName "van der" and
        /// returns "Berg".
        /// </summary>
        public static string LastName(string lastName, ref string middleName)
        {
            if (lastName == null) return null;

            lastName = lastName.Trim();

            // The longest prefixes are tried first, so "van der " wins over "van "; the sort is
            // stable, so equal lengths keep their list order.
            var middles = _middleNames.OrderByDescending(o => o.Length).ToList();
            foreach (var middle in middles)
            {
                var middleWithSpace = middle + " ";

                if (lastName.ToLower().StartsWith(middleWithSpace) && (lastName.Length > middleWithSpace.Length))
                {
                    // Only the leading prefix is removed, and the remainder is lowered before Name
                    // recases it.
                    lastName = lastName.Substring(middleWithSpace.Length).ToLower();
                    middleName = middle.ToLower();

                    break;
                }
            }

            // This loop runs even after a particle matched, so it checks the remainder, and a
            // match here overwrites middleName; "v.d. Berg" gives "van de" and "Berg".
            foreach (var middle in _middleNamesWrongVanDe)
            {
                var middleWithSpace = middle + " ";

                if (lastName.ToLower().StartsWith(middleWithSpace) && (lastName.Length > middleWithSpace.Length))
                {
                    lastName = lastName.Substring(middleWithSpace.Length).ToLower();
                    middleName = "van de";

                    break;
                }
            }

            return Name(lastName);
        }

        /// <summary>
        /// Unlike LastName, a null input returns "" here. For example, " jan_piet!! " becomes
        /// "jan-piet" and then "Jan-Piet".
        /// </summary>
        public static string Name(string name)
        {
            if (name == null) return "";

            name = name.Trim().ToLower();

            // Underscores and slashes become hyphens so that AfterSpecialCharacterToUpper treats
            // them as separators.
            name = name.Replace("_", "-").Replace("/", "-");
            name = name.Replace("!", "")
                .Replace("@", "")
                .Replace("#", "")
                .Replace("$", "")
                .Replace("%", "")
                .Replace("^", "")
                .Replace("+", "")
                .Replace("=", "")
                .Replace("\\", "")
                .Replace("*", "")
                .Replace("<", "")
                .Replace(">", "")
                .Replace("?", "")
                .Replace("{", "")
                .Replace("}", "")
                .Replace("[", "")
                .Replace("]", "")
                .Replace("|", "")
                .Replace("~", "")
                .Replace("€", "");
            // Commas, hyphens and dots left at either end after symbol removal are trimmed before
            // recasing.
            name = name.Trim(new char[] { ',', '-', '.' });
            name = FirstLetterToUpper(name);
            name = AfterSpecialCharacterToUpper(name);

            return name;
        }

        /// <summary>
        /// With no message, the resource default is used; the result looks like "(Email) " followed
        /// by that text.
        /// </summary>
        public static string ErrorInvalid(string field, string message = null)
        {
            return $"({field}) {(message ?? Resources.AppResources.error_invalid)}";
        }

        /// <summary>
        /// For a length of 8, the number sits between the two resource texts, after the field name
        /// in parentheses.
        /// </summary>
        public static string ErrorMinLength(string field, int length)
        {
            return $"({field}) {Resources.AppResources.error_min_length} {length} {Resources.AppResources.error_characters_long}";
        }

        /// <summary>
        /// Both field names are listed in one pair of parentheses before the comparison text.
        /// </summary>
        public static string ErrorCompare(string field1, string field2)
        {
            return $"({field1}, {field2}) {Resources.AppResources.error_compare}";
        }

        public static string ErrorEmpty(string field)
        {
            return $"({field}) {Resources.AppResources.error_empty}";
        }
    }
}
