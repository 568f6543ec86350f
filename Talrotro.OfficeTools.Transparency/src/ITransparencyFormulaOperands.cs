namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides methods for extracting operands from transparency formula.
    /// </summary>
    public interface ITransparencyFormulaOperands
    {
        /// <summary>
        /// Operandses the specified formula.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <returns>System.String[].</returns>
        string[] Operands(string formula);
    }
}
