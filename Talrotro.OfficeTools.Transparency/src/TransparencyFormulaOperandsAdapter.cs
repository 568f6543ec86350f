using System.Collections.Generic;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// The operator in front of each operand of a component formula such as "Revenue - Cost of
    /// Revenue + (A * B)", in order: "+" for a first operand with no sign. Operators inside
    /// parentheses belong to their operand.
    /// </summary>
    public class TransparencyFormulaOperandsAdapter : ITransparencyFormulaOperands
    {
        private const string OPERATORS = "+-*/";

        public string[] Operands(string formula)
        {
            List<string> operands = new List<string>();
            if (string.IsNullOrEmpty(formula) || formula.Trim().Length == 0)
            {
                return operands.ToArray();
            }
            string pending = "+";
            bool inOperand = false;
            int depth = 0;
            foreach (char c in formula)
            {
                if (depth == 0 && OPERATORS.IndexOf(c) >= 0)
                {
                    inOperand = false;
                    pending = c.ToString();
                    continue;
                }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                if (!inOperand && !char.IsWhiteSpace(c))
                {
                    operands.Add(pending);
                    inOperand = true;
                }
            }
            return operands.ToArray();
        }
    }
}
