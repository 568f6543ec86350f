using System.Linq;
using System.Text.RegularExpressions;

namespace Talrotro.OfficeTools.DataModel.Transparency
{
    /// <summary>
    /// The periodicity that a "new style" start date names when a formula gives none: "FY2015" is
    /// fiscal years (FY), "CQ3 2015" calendar quarters (CQ), "F2015" fiscal periods of the default
    /// length (F). A plain date names none.
    /// </summary>
    public class PeriodicityDefaultCheck
    {
        private static readonly string[] Codes = { "FY", "AY", "FQ", "AQ", "FS", "AS", "CY", "CQ", "CS", "CD", "CW", "CM", "AD", "AW", "AM" };
        private static readonly Regex NewStyle = new Regex(@"(?<![A-Z])(?<calendar>[FAC])(?<period>[YQSDWM])?(?=\d)");

        public PeriodicityDefaultCheck(string startDate, string periodicity)
        {
            if (!string.IsNullOrEmpty(periodicity) || string.IsNullOrEmpty(startDate))
            {
                InferredPeriodicityFromNewStyleDates = periodicity;
                return;
            }
            var match = NewStyle.Match(startDate.Replace(" ", string.Empty).ToUpperInvariant());
            if (!match.Success)
                return;
            var code = match.Groups["calendar"].Value + match.Groups["period"].Value;
            InferredPeriodicityFromNewStyleDates = code.Length == 1 || Codes.Contains(code) ? code : null;
        }

        /// <summary>One of the periodicity codes (FY, AQ, CM, ..., or F, A, C alone); null when none is named.</summary>
        public string InferredPeriodicityFromNewStyleDates { get; private set; }
    }
}
