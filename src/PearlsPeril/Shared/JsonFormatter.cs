/*
 * Pretty-prints a JSON string character by character. It breaks the line after each opening
 * bracket and comma and before each closing bracket, indents four spaces per level and adds a
 * space after colons. Brackets, commas and colons inside string literals are copied unchanged. An
 * empty string gives an empty result.
 */
namespace PearlsPeril.Shared
{
    using System.Text;

    public class JsonFormatter
    {
        const char INDENT_CHAR = ' ';
        const int INDENT_BY = 4;

        public static string FormatJson(string str)
        {
            var indent = 0;
            var quoted = false;
            var sb = new StringBuilder();

            // Existing whitespace is copied as it is, so input that is already formatted gets
            // extra blank space.
            for (var i = 0; i < str.Length; i++)
            {
                var ch = str[i];

                switch (ch)
                {
                    case '[':
                    case '{':
                        sb.Append(ch);
                        if (!quoted) {
                            sb.AppendLine();
                            sb.Append(INDENT_CHAR, ++indent * INDENT_BY);
                        }
                        break;
                    case ']':
                    case '}':
                        if (!quoted) {
                            sb.AppendLine();
                            // Input must have balanced brackets: an extra closing bracket makes
                            // indent negative, and StringBuilder.Append with a negative count
                            // throws.
                            sb.Append(INDENT_CHAR, --indent * INDENT_BY);
                        }
                        sb.Append(ch);
                        break;
                    case '"':
                        sb.Append(ch);
                        bool escaped = false;
                        var index = i;
                        // Counts the backslashes directly before the quote; an odd count means the
                        // quote is escaped. Example: in a\"b one backslash leaves the string open,
                        // while in a\\" two backslashes let the quote close it.
                        while (index > 0 && str[--index] == '\\')
                            escaped = !escaped;
                        if (!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(ch);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            sb.Append(INDENT_CHAR, indent * INDENT_BY);
                        }
                        break;
                    case ':':
                        sb.Append(ch);
                        if (!quoted)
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
