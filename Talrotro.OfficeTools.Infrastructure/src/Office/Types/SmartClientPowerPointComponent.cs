/*
 * PowerPoint-typed variant of SmartClientOfficeComponent; it adds no behaviour, only the
 * IPowerPointComponent contract.
 */
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.Util;
using Talrotro.Util.ServiceAdapters;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
    public class SmartClientPowerPointComponent : SmartClientOfficeComponent, IPowerPointComponent
    {
        public SmartClientPowerPointComponent(IOfficeHost officeHost) : base(officeHost) { }

    }
}
