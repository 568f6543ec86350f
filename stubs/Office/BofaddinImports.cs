// Stand-in for the P/Invoke imports of the maker's native Office add-in DLL, which is not on these
// machines: OFCUI_ShowHelp would open the add-in's help on a topic; here it records the topic asked for.
namespace Talrotro.Util
{
    public static class BofaddinImports
    {
        /// <summary>The help topic last asked for.</summary>
        public static string LastHelpContext { get; private set; }

        public static void OFCUI_ShowHelp(string helpContext)
        {
            LastHelpContext = helpContext;
        }
    }
}
