namespace Talrotro.OfficeTools.Infrastructure.UI.Contracts
{
    /// <summary>
    /// Implemented by IView derivations that are specifically meant for an in-process visual component (i.e. CustomTaskPane).
    /// </summary>
    public interface IInProcView
    {
        /// <summary>
        /// Notifications raised when the in-process pane is shown or hidden.
        /// </summary>
        void Shown();
        void Hidden();

        /// <summary>
        /// (Gets and Sets) Whether or not the in-process TaskPane is visible.
        /// </summary>
        bool IsInprocVisible { get; set; }
    }
}
