/*
 * Word-typed variant of SmartClientOfficeComponent; it adds no behaviour, only the IWordComponent
 * contract.
 */
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.Util;
using Talrotro.Util.ServiceAdapters;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
    public class SmartClientWordComponent : SmartClientOfficeComponent, IWordComponent
    {
        public SmartClientWordComponent(IOfficeHost officeHost) : base(officeHost) { }

    }
}
