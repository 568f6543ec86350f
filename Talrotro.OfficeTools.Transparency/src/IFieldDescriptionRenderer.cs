namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides description rendering.
    /// </summary>
    public interface IFieldDescriptionRenderer
    {
        /// <summary>
        /// Renders the description.
        /// </summary>
        /// <param name="fieldDescription">The field description.</param>
        void RenderDescription(string fieldDescription);
    }
}
