using System.Text;

namespace Talrotro.Excel.FormulaRendering
{
    /// <summary>
    /// Writes a worksheet formula call, "=NAME(a1,a2,...)", one argument at a time.
    /// </summary>
    public class ExcelFormulaStringBuilder
    {
        private readonly StringBuilder _text = new StringBuilder();
        private int _count;

        public void StartFormula(string functionName)
        {
            _text.Clear().Append('=').Append(functionName).Append('(');
            _count = 0;
        }

        public void AddParam(string param)
        {
            if (_count++ > 0)
                _text.Append(',');
            _text.Append(param);
        }

        /// <summary>The value as a string literal: in double quotes, with inner quotes doubled.</summary>
        public string MakeLiteral(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }

        public string EndFormula()
        {
            return _text.Append(')').ToString();
        }
    }
}
