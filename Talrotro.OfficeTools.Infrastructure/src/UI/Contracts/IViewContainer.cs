namespace Talrotro.OfficeTools.Infrastructure.UI.Contracts
{
    /// <summary>
    /// Hosts views and switches between them; ActivateViewCommand resolves it by name.
    /// </summary>
    public interface IViewContainer
    {
        /// <summary>
        /// Activates a view by the given view identifier.
        /// </summary>
        /// <param name="viewID">Identifer of the view.</param>
        void ActivateView(string viewID);

        /// <summary>
        /// Activates a view by the given parameter view.
        /// </summary>
        /// <param name="view">View to activate.</param>
        void ActivateView(IView view);

        /// <summary>
        /// Deacticates a view by the given parameter view.
        /// </summary>
        /// <param name="view">View to deactivate.</param>
        void DeactivateView(IView view);

        /// <summary>
        /// Hides a view by the given parameter view.
        /// </summary>
        /// <param name="view">View to be hidden.</param>
        void Hide(IView view);

        /// <summary>
        /// Gets the currently active view.
        /// </summary>
        IView ActiveView { get; }

        /// <summary>
        /// Checks for whether a particular view is visible.
        /// </summary>
        /// <param name="view">The view to check for its visibility state.</param>
        /// <returns>True, if the view is visible, false otherwise.</returns>
        bool IsVisible(IView view);
    }
}
