/*
 * Chooses the fields database file name on every read: FundamentalFieldsDB.xml when
 * ApiRegistrySettings.IsEnabledForLegacyDTFieldsFile is set, otherwise FundamentalFieldsDB2.xml.
 */
using Talrotro.Util;

namespace Talrotro.OfficeTools.Transparency
{
    internal class FundamentalFieldsDBFile
    {
        public string Name
        {
            get
            {
                if (ApiRegistrySettings.IsEnabledForLegacyDTFieldsFile)
                {
                    return "FundamentalFieldsDB.xml";
                }
                else
                {
                    return "FundamentalFieldsDB2.xml";
                }
            }
        }
    }
}
