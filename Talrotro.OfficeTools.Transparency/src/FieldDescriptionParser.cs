using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Turns a field description as the service sends it (lines, possibly with markup and entities)
    /// into plain text for a read-only text box.
    /// </summary>
    public class FieldDescriptionParser : IFieldDescriptionParser
    {
        private static readonly Regex LineBreak = new Regex(@"<br\s*/?>|</p>", RegexOptions.IgnoreCase);
        private static readonly Regex Markup = new Regex(@"<[^>]*>");
        private static readonly Regex NewLine = new Regex(@"\r?\n");

        public string Parse(string rawText)
        {
            if (rawText == null)
            {
                return string.Empty;
            }
            string text = Markup.Replace(LineBreak.Replace(rawText, "\n"), string.Empty);
            return NewLine.Replace(WebUtility.HtmlDecode(text).Trim(), Environment.NewLine);
        }
    }
}
