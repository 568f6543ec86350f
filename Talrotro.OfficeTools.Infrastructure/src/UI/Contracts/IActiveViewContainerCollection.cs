using System.Collections.Generic;

namespace Talrotro.OfficeTools.Infrastructure.UI.Contracts
{
    /// <summary>
    /// Tracks the view containers that are currently active.
    /// </summary>
    public interface IActiveViewContainerCollection
    {
        /// <summary>
        /// Count of active shared task panes.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// This method adds a shared task pane to this collection.
        /// </summary>
        void Add(IViewContainer viewContainer);

        /// <summary>
        /// This method removes a shared task pane from this collection.
        /// </summary>
        bool Remove(IViewContainer viewContainer);
        
        /// <summary>
        /// A sequence of the containers held in the collection.
        /// </summary>
        IEnumerable<IViewContainer> ActiveViewContainers { get; }
    }
}
