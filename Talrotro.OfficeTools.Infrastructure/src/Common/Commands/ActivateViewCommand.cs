/*
 * Command that activates a view inside a named view container resolved from the container. It can
 * always execute.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.UI.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.Common.Commands
{
    public class ActivateViewCommand : DelegateCommand
    {
        #region Constructor

        public ActivateViewCommand(IContainer container) 
            : base(obj =>
                   {
                       // Parameter format: "<view container name>,<view id>"
                       var parts = ((string)obj).Split(',');
                       // Example: "TaskPane,Settings" activates view "Settings" in the
                       // IViewContainer registered as "TaskPane". Text after a second comma is
                       // ignored, and a parameter with no comma throws IndexOutOfRangeException.
                       container.Resolve<IViewContainer>(parts[0]).ActivateView(parts[1]);
                   },
                   obj => true)
        {
        }

        #endregion // Constructor
    }
}
