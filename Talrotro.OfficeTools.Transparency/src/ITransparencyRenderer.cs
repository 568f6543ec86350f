namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides transparency rendering capability
    /// </summary>
    public interface ITransparencyRenderer
    {
        /// <summary>
        /// Renders the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        void Render(ITransparencyItem parent);
    }
}
