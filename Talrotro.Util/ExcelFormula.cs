using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Talrotro.Util
{
    /// <summary>
    /// A worksheet formula read as a call, "=NAME(a1,a2,...)": the function name and its top-level
    /// arguments, each kept verbatim (quotes included, "" for an empty argument, nested calls whole).
    /// A formula that is not one call has no name and holds the whole expression as its only argument.
    /// </summary>
    public class ExcelFormula
    {
        private static readonly Regex Call = new Regex(@"^(?<name>[A-Za-z_][A-Za-z0-9_.]*)\((?<args>.*)\)$", RegexOptions.Singleline);

        public ExcelFormula(string text)
        {
            var body = (text ?? "").Trim();
            if (body.StartsWith("="))
                body = body.Substring(1).Trim();

            var match = Call.Match(body);
            if (match.Success && ClosingParenthesis(body, match.Groups["name"].Length) == body.Length - 1)
            {
                Name = match.Groups["name"].Value.ToUpperInvariant();
                Params = Split(match.Groups["args"].Value).ToArray();
            }
            else
            {
                Name = "";
                Params = body.Length == 0 ? new string[0] : new[] { body };
            }
        }

        /// <summary>The function name, upper-cased: "BDH", "BDP", "BERROR"; "" when the text is not one call.</summary>
        public string Name { get; private set; }

        /// <summary>The top-level arguments; callers may replace an element with its evaluated text.</summary>
        public string[] Params { get; private set; }

        public override string ToString()
        {
            var args = string.Join(",", Params);
            return Name.Length == 0 ? "=" + args : "=" + Name + "(" + args + ")";
        }

        /// <summary>The index of the parenthesis that closes the one at <paramref name="open"/>, outside quotes.</summary>
        private static int ClosingParenthesis(string text, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                else if (quoted) continue;
                else if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i;
            }
            return -1;
        }

        private static IEnumerable<string> Split(string args)
        {
            if (args.Trim().Length == 0)
                yield break;
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in args)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && (c == '(' || c == '{')) depth++;
                else if (!quoted && (c == ')' || c == '}')) depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    yield return current.ToString();
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            yield return current.ToString();
        }
    }
}
