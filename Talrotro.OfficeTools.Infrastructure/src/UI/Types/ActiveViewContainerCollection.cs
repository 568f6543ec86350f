/*
 * Keeps the view containers that are currently registered as active, with each container held at
 * most once.
 */
using System.Collections.Generic;
using Talrotro.OfficeTools.Infrastructure.UI.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.UI.Types
{
    public class ActiveViewContainerCollection : IActiveViewContainerCollection
    {
        public int Count
        {
            get { return _viewContainers.Count; }
        }

        public void Add(IViewContainer viewContainer)
        {
            // Removing first means adding a container that is already present moves it to the end
            // of the list.
            Remove(viewContainer);
            _viewContainers.Add(viewContainer);
        }

        public bool Remove(IViewContainer viewContainer)
        {
            return _viewContainers.Remove(viewContainer);
        }

        public IEnumerable<IViewContainer> ActiveViewContainers
        {
            // The live list is returned, so a caller that enumerates it while Add or Remove runs
            // gets an exception from the list enumerator.
            get { return _viewContainers; }
        }

        private readonly IList<IViewContainer> _viewContainers = new List<IViewContainer>();
    }
}
