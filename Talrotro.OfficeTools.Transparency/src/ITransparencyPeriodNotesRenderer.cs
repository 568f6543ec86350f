namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides period notes rendering.
    /// </summary>
    public interface ITransparencyPeriodNotesRenderer
    {
        /// <summary>
        /// Renders the specified period notes.
        /// </summary>
        /// <param name="periodNotes">The period notes.</param>
        void Render(string periodNotes);
    }
}
