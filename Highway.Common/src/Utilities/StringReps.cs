/*
 * Extension methods that turn values and collections into display text. They pick between strings
 * for booleans, join items on one line or in aligned lines under a label, print key/value pairs as
 * indented blocks, indent, underline, collapse repeated newlines and format hardware addresses.
 */
using System.Net.NetworkInformation;
using System.Text;

namespace Highway.Common.Utilities
{
    public static class StringReps
    {
        public static string Is(this bool value, string ifTrue, string Or)
            => value ? ifTrue : Or;

        public static string Is(this bool? value, string ifTrue, string Or, string Else)
            => !value.HasValue ? Else : value.Value ? ifTrue : Or;
        
        public static string Print<T>(this IEnumerable<T> items, PrintDirection direction, string defaultIfEmpty = "", char separator = ',', string prefix = "")
            => Print("", items, direction, defaultIfEmpty, separator, prefix);

        public static string Print<T>(this string label, IEnumerable<T> items, PrintDirection direction, string defaultIfEmpty = "", char separator = ',', string prefix = "")
        {
            // Null items are treated as an empty list, which returns the label plus
            // defaultIfEmpty.
            var its = items?.ToList() ?? new List<T>();
            if (its.Count == 0)
                return label + defaultIfEmpty;

            // Down pads each new line to the label's width so items line up under the first; label
            // "IPs: " with items a and b gives "IPs: a,\n     b", while Across gives "IPs: a, b".
            var whitespace = direction == PrintDirection.Across ? " " : "\n" + new string(' ', label.Length);
            // TrimStart removes the leading separator and whitespace, and it also removes any of
            // those characters at the start of the first item.
            var res = its.Aggregate(string.Empty, (s, item) => $"{s}{separator}{whitespace}{prefix}{item}").TrimStart(separator, ' ', '\n');
            return label + res;
        }

        public static string Print<TKey, TValue>(this ICollection<KeyValuePair<TKey, TValue>> dict, string defaultIfEmpty = "")
            => Print("", dict, defaultIfEmpty);

        /// <summary>
        /// The label gets a line of its own, and each pair follows as a block indented four spaces
        /// and ended by a blank line.
        /// </summary>
        public static string Print<TKey, TValue>(this string label, ICollection<KeyValuePair<TKey, TValue>> dict, string defaultIfEmpty = "")
            => dict.Count == 0
                ? label + defaultIfEmpty
                : dict.Aggregate(label + "\n", (s, kvp) => s + kvp.Print().Indent(4) + "\n\n");

        /// <summary>
        /// A multi-line value is split and printed down, so continuation lines line up after "key:
        /// "; because the separator is a space, every line but the last ends with one.
        /// </summary>
        public static string Print<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp)
            => (OrNone(kvp.Key, "") + ": ").Print(OrNone(kvp.Value, "").Split('\n'), PrintDirection.Down, "", ' ', "");

        /// <summary>
        /// Each line, including empty ones, gets numSpaces spaces; TrimStart drops only the newline
        /// that Aggregate puts before the first line.
        /// </summary>
        public static string Indent(this string str, int numSpaces = 4)
            => str.Split('\n').Aggregate(string.Empty, (s, line) => s + "\n" + new string(' ', numSpaces) + line).TrimStart('\n');
        public static string Underline(this string str)
            => str + "\n" + new string('-', str.Length);

        /// <summary>
        /// Collapses each run of consecutive '\n' into one; a '\r' between them counts as content,
        /// so blank CRLF lines stay.
        /// </summary>
        public static string StripBlankLines(this string input)
        {
            var result = new StringBuilder();
            bool lastCharWasNewline = false;

            foreach (char c in input)
            {
                if (c == '\n')
                {
                    if (!lastCharWasNewline)
                    {
                        result.Append(c);
                        lastCharWasNewline = true;
                    }
                }
                else
                {
                    result.Append(c);
                    lastCharWasNewline = false;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// A null item or a null ToString result falls back to defaultIfNone, and to an empty
        /// string if that is null too.
        /// </summary>
        public static string OrNone<T>(this T item, string defaultIfNone = "")
            => item?.ToString() ?? defaultIfNone ?? "";

        /// <summary>
        /// Unlike the generic overload, this one also treats an empty string as none.
        /// </summary>
        public static string OrNone(this string str, string defaultIfNone = "")
            => string.IsNullOrEmpty(str) ? defaultIfNone : str;

        public static string[] Format(this IEnumerable<string> strings, params object[] args)
            => strings.Select(x => string.Format(x, args)).ToArray();

        /// <summary>
        /// Bytes print as uppercase hex pairs joined by colons, and a null address gives an empty
        /// string.
        /// </summary>
        public static string Print(this PhysicalAddress address)
            => BitConverter.ToString(address?.GetAddressBytes() ?? []).Replace('-', ':');
    }
}
