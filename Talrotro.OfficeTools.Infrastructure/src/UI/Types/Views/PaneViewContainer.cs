/*
 * A view container whose host control is resolved from the container by the name
 * "PaneViewContainerForm".
 */
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.UI.Types.Views
{
    public class PaneViewContainer:ViewContainerBase
    {
        public PaneViewContainer(IContainer container) : base(container, "PaneViewContainerForm")
        {
                
        }
    }
}
