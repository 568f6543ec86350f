using System.Globalization;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Shows a component's value: a number with thousands separators and two decimals, any other
    /// text as it is; with its operator in front when it is an operand of its parent's formula.
    /// </summary>
    public class TransparencyFormatterAdapter : ITransparencyFormatter
    {
        public string Format(string val)
        {
            double number;
            if (string.IsNullOrEmpty(val))
            {
                return string.Empty;
            }
            if (double.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString("#,##0.00", CultureInfo.CurrentCulture);
            }
            return val;
        }

        public string Format(string val, string operation)
        {
            return string.IsNullOrEmpty(operation) ? Format(val) : operation + " " + Format(val);
        }
    }
}
