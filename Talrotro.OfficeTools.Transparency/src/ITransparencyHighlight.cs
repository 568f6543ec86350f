namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides transparency structure highlighting.
    /// </summary>
    public interface ITransparencyHighlight
    {
        /// <summary>
        /// Highlights the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        void Highlight(ITransparencyItem parent);
    }
}
