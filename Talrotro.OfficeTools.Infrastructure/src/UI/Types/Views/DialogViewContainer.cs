/*
 * A view container whose host control is resolved from the container by the name
 * "DialogViewContainerPanel".
 */
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.UI.Types.Views
{
    public class DialogViewContainer: ViewContainerBase
    {
        public DialogViewContainer(IContainer container) : base(container, "DialogViewContainerPanel")
        {
        }
    }
}
