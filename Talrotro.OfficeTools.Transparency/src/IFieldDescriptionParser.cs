namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides description parsing.
    /// </summary>
    public interface IFieldDescriptionParser
    {
        /// <summary>
        /// Parses the specified raw description.
        /// </summary>
        /// <param name="rawText">The raw description.</param>
        /// <returns>System.String.</returns>
        string Parse(string rawText);
    }
}
