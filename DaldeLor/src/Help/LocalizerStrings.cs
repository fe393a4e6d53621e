using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace DaldeLor.Help
{
    // String tables keyed by culture name. A table's text is a list of lines of the form
    //   "key" = "value";
    // with \" \r \n and \\ escapes; other lines are ignored.
    public static class LocalizerStrings
    {
        private static readonly Regex entryPattern = new Regex("\"((?:[^\"\\\\]|\\\\.)*)\"\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*;");
        private static readonly Regex placeholderPattern = new Regex("%[@d]");

        private static Dictionary<string, string> defaultTable = new Dictionary<string, string>();
        private static Dictionary<string, Dictionary<string, string>> cultureTables = new Dictionary<string, Dictionary<string, string>>();

        public static string DefaultLocalizedString
        {
            set { defaultTable = parseTable(value); }
        }

        public static void InitializeLocalizedString(string cultureName, string content)
        {
            cultureTables[cultureName] = parseTable(content);
        }

        // Looks the key up in the table of DSPCultures' current culture, then in the default
        // table, and falls back to the key itself. %@ and %d become {0}, {1}... in order, since
        // callers pass the result to string.Format.
        public static string LocalizeString(string key, string comment)
        {
            string text;
            Dictionary<string, string> table;
            string cultureName = DSPCultures.GetInstance().CurrentCulture.Name;
            if (!(cultureTables.TryGetValue(cultureName, out table) && table.TryGetValue(key, out text))
                && !defaultTable.TryGetValue(key, out text))
                text = key;

            int index = 0;
            return placeholderPattern.Replace(text, m => "{" + (index++) + "}");
        }

        private static Dictionary<string, string> parseTable(string content)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            if (content == null)
                return table;
            foreach (Match m in entryPattern.Matches(content))
                table[unescape(m.Groups[1].Value)] = unescape(m.Groups[2].Value);
            return table;
        }

        private static string unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
