// Stand-in for YoutubeLight (the "YouTube Video Player" asset): its query-string helper.
using System;
using System.Collections.Generic;

namespace YoutubeLight
{
    public static class HTTPHelperYoutube
    {
        /// <summary>
        /// Splits the query of a URL (the part after '?', or the whole string when there is none)
        /// into unescaped name/value pairs. Names are matched without regard to case; a repeated
        /// name keeps its last value, and a name without '=' gets an empty value.
        /// </summary>
        public static IDictionary<string, string> ParseQueryString(string s)
        {
            int start = s.IndexOf('?');
            if (start >= 0)
            {
                s = s.Substring(start + 1);
            }
            int fragment = s.IndexOf('#');
            if (fragment >= 0)
            {
                s = s.Substring(0, fragment);
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in s.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                dictionary[UrlDecode(name)] = UrlDecode(value);
            }
            return dictionary;
        }

        static string UrlDecode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
