namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Resolves transparency formula.
    /// </summary>
    public interface ITransparencyFormulaResolver
    {
        /// <summary>
        /// Resolves the specified short formula.
        /// </summary>
        /// <param name="shortFormula">The short formula.</param>
        /// <returns>System.String.</returns>
        string Resolve(string shortFormula);
    }
}
