/*
 * Splits a URL query string into a dictionary of decoded names and values.
 */
using System;
using System.Collections.Generic;

namespace FenreLio
{
    internal static class HttpUtility
    {
        /// <summary>
        /// параметры строки запроса ("?a=1&amp;b=2") с раскодированными значениями
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            // Null input gives null, not an empty dictionary.
            if (query == null)
                return null;

            var result = new Dictionary<string, string>();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int idx = pair.IndexOf('=');
                string name = idx < 0 ? pair : pair.Substring(0, idx);
                // A pair without '=' gets an empty value: "?a=1&b" gives a → "1", b → "".
                string value = idx < 0 ? "" : pair.Substring(idx + 1);
                // A repeated name keeps its last value.
                result[Decode(name)] = Decode(value);
            }
            return result;
        }

        private static string Decode(string s)
        {
            // '+' becomes a space before percent-decoding, so "a+b%21" becomes "a b!".
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
