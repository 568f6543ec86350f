// Stand-in for the P/Invoke imports of the maker's native Office add-in DLL, which is not on these
// machines: OFCUI_ShowHelp would open the add-in's help on a topic; here it records the topics asked for.
using System.Collections.Generic;

namespace Talrotro.Util
{
    public static class BofaddinImports
    {
        /// <summary>The help topics asked for, in order.</summary>
        public static readonly List<string> HelpContexts = new List<string>();

        public static void OFCUI_ShowHelp(string helpContext)
        {
            HelpContexts.Add(helpContext);
        }
    }
}
