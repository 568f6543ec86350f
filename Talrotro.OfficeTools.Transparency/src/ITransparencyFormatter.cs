namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides methods for formatting transparency data.
    /// </summary>
    public interface ITransparencyFormatter
    {
        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns>System.String.</returns>
        string Format(string val);
        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>System.String.</returns>
        string Format(string val, string operation);
    }
}
