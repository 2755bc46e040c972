/*
 * Extension helpers that format dates, GUIDs and time spans as the strings the effort recorder
 * code exchanges, test JSON tokens for emptiness, and read values from JObjects. The array form of
 * GetJObjectValue can also cut out part of the value using a small position or separator syntax.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;

namespace WorkScheduler.EffortRecorder.Common
{
    internal static class EffortRecorderFacade
    {
        public static string ToDateTimeString(this DateTime date) => date.ToString("yyyy-MM-dd");
    
        /// <summary>
        /// A null date formats as the current local date.
        /// </summary>
        public static string ToDateTimeString(this DateTime? date) => (date ?? DateTime.Now).ToDateTimeString();
    
        /// <summary>
        /// An empty GUID becomes an empty string. Any other GUID becomes its braced, upper-case
        /// form.
        /// </summary>
        public static string ToGuidString(this Guid guid) => (Guid.Empty == guid)? "": guid.ToString("B").ToUpper();

        /// <summary>
        /// Hours are the truncated total, so a span of 1 day, 2 hours and 5 minutes (26.08 total
        /// hours) gives "26:05" rather than wrapping at 24.
        /// </summary>
        public static string ToTimespanString(this TimeSpan? tsVal) => !tsVal.HasValue ? "<null>": $"{Math.Truncate(tsVal.Value.TotalHours):00}:{tsVal.Value.Minutes:00}";

        public static bool IsNullOrEmpty(this JToken token)
        {
            // The token counts as empty if it is a null reference, an empty array or object, an
            // empty string, or an explicit JSON null.
            return (token == null)
                   || (token.Type == JTokenType.Array && !token.HasValues)
                   || (token.Type == JTokenType.Object && !token.HasValues)
                   || (token.Type == JTokenType.String && token.ToString() == String.Empty)
                   || (token.Type == JTokenType.Null);
        }

        public static string GetJObjectValue(this JObject item, string settName)
        {
            // A missing key gives null, and so does a key whose token is a null reference.
            if (item.ContainsKey(settName))
                return item[settName]?.ToString();
            return null;
        }

        /// <summary>
        /// Bis zu zwei Einträge. 1: Name des Werts, 2: Ausschnitt (optional)
        /// Ausschnitt sieht so aus:
        /// 'pos-len': Start und Länge der Extraktion
        /// 'pos': Start. Ende ist das Ende des Strings
        /// '&lt;text': vom Anfang bis vor das erste Vorkommen von text
        /// '&gt;text': ab dem Zeichen nach dem Beginn des ersten Vorkommens von text bis zum Ende
        /// </summary>
        public static string GetJObjectValue(this JObject item, string[] settName)
        {
            // Worked examples with the value "ABC-123 Test": "4-3" gives "123"; "4" gives "123
            // Test"; "<-" gives "ABC"; ">-" gives "123 Test". The text before the first '-'
            // decides between the numeric and the separator form.
            string tabCell = GetJObjectValue(item, settName[0]);
            if (tabCell == null)
                return null;
            if (settName.Length > 1)
            {
                string[] values = settName[1].Split('-');
                int length = tabCell.Length;
                if (int.TryParse(values[0], out int position))
                {
                    if (values.Length > 1)
                    {
                        length = int.Parse(values[1]);
                    }
                    else
                    {
                        // With no length, the extract runs from the position to the end: 12 - 4 =
                        // 8 characters.
                        length -= position;
                    }
                }
                else
                {
                    string direction = settName[1].Substring(0, 1);
                    string separator = settName[1].Substring(1);
                    position = tabCell.IndexOf(separator);
                    if (direction == "<")
                    {
                        // If the separator is not found, the whole value is kept.
                        length = position < 0 ? length : position;
                        position = 0;
                    }
                    else if (direction == ">")
                    {
                        // IndexOf returns -1 when the separator is missing, so this yields
                        // position 0 and the whole value.
                        position++;
                        length -= position;
                    }
                    else
                        position = 0;
                }
                // Positions or lengths that go past the value make Substring throw
                // ArgumentOutOfRangeException.
                tabCell = tabCell.Substring(position, length);
            }
            return tabCell.Trim();
        }

        /// <summary>
        /// The match is exact and case-sensitive, so only the literal string "error" returns true.
        /// </summary>
        public static bool HasError(this string guid) => String.Equals("error", guid, StringComparison.InvariantCulture);
    }
}
