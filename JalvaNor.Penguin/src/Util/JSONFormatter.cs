/*
 * Re-indents a JSON string in one pass, adding line breaks and four-space indents around braces,
 * brackets and commas outside string literals. A quoted flag, flipped by each unescaped double
 * quote, keeps text inside strings unchanged, while indent tracks the nesting depth. Whitespace
 * already in the input is copied as it is.
 */
using System;
using System.Linq;
using System.Text;

using JalvaNor.Penguin.Source.Util;

namespace JalvaNor.Penguin.Util {

    public static class JSONFormatter {

        private const string INDENT_STRING = "    ";

        public static string FormatJson(string str) {
            int indent = 0;
            bool quoted = false;
            StringBuilder sb = new StringBuilder();

            for(int i = 0; i < str.Length; i++) {
                char ch = str[i];

                switch(ch) {

                    case '{':
                    case '[':
                        // A nested opening bracket starts on its own line at the current depth,
                        // while one at depth zero gets no preceding break.
                        if(!quoted && indent > 0) { sb.AppendLine(); Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING)); }
                        sb.Append(ch);
                        if(!quoted) {
                            sb.AppendLine(); Enumerable.Range(0, ++indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case '}':
                    case ']':
                        if(!quoted) {
                            // Depth is decremented before indenting, so the closer lines up with
                            // its opener; for example, depth 2 indents it one level.
                            sb.AppendLine(); Enumerable.Range(0, --indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        sb.Append(ch);
                        break;
                    case '"':
                        sb.Append(ch);
                        bool escaped = false;
                        int index = i;
                        // Counts the backslashes right before the quote: one backslash escapes it,
                        // but two cancel out and the quote toggles quoted.
                        while(index > 0 && str[--index] == '\\')
                            escaped = !escaped;
                        if(!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(ch);
                        if(!quoted) {
                            sb.AppendLine(); Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case ':':
                        sb.Append(ch);
                        if(!quoted)
                            sb.Append(" ");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
