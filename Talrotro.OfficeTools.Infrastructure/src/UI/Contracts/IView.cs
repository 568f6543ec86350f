namespace Talrotro.OfficeTools.Infrastructure.UI.Contracts
{
    /// <summary>
    /// This interface must be implemented by all UI objects that participate within the
    /// PowerTools' View management framework.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Display title of the view.
        /// </summary>
        string Title { get; }
    }
}
