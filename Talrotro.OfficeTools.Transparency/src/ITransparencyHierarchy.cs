namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides methods for transparency hierarchy.
    /// </summary>
    public interface ITransparencyHierarchy
    {
        /// <summary>
        /// Groups the specified group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>ITransparencyItem.</returns>
        ITransparencyItem Group(ITransparencyItem[] group);
    }
}
