// Stand-in for the Microsoft.Office.Interop.Word and Microsoft.Office.Interop.PowerPoint primary interop
// assemblies: Word and PowerPoint are not on these machines. Each application runs the macros that its
// documents' VBA projects hold; here those macros are handed in as delegates by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public interface Application
    {
        string Version { get; }
        string Caption { get; set; }
        object Run(string MacroName, ref object varg1, ref object varg2, ref object varg3, ref object varg4,
            ref object varg5, ref object varg6, ref object varg7, ref object varg8, ref object varg9, ref object varg10,
            ref object varg11, ref object varg12, ref object varg13, ref object varg14, ref object varg15,
            ref object varg16, ref object varg17, ref object varg18, ref object varg19, ref object varg20,
            ref object varg21, ref object varg22, ref object varg23, ref object varg24, ref object varg25,
            ref object varg26, ref object varg27, ref object varg28, ref object varg29, ref object varg30);
    }

    public class ApplicationClass : Application
    {
        /// <summary>The macros of the open documents' VBA projects, by name.</summary>
        public IDictionary<string, Func<object[], object>> Macros { get; } = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);
        public string Version { get; set; } = "16.0";
        public string Caption { get; set; } = "Document1 - Word";

        public object Run(string MacroName, ref object varg1, ref object varg2, ref object varg3, ref object varg4,
            ref object varg5, ref object varg6, ref object varg7, ref object varg8, ref object varg9, ref object varg10,
            ref object varg11, ref object varg12, ref object varg13, ref object varg14, ref object varg15,
            ref object varg16, ref object varg17, ref object varg18, ref object varg19, ref object varg20,
            ref object varg21, ref object varg22, ref object varg23, ref object varg24, ref object varg25,
            ref object varg26, ref object varg27, ref object varg28, ref object varg29, ref object varg30)
        {
            var args = new[] { varg1, varg2, varg3, varg4, varg5, varg6, varg7, varg8, varg9, varg10, varg11, varg12, varg13, varg14, varg15,
                               varg16, varg17, varg18, varg19, varg20, varg21, varg22, varg23, varg24, varg25, varg26, varg27, varg28, varg29, varg30 };
            return Macro.Run(Macros, MacroName, args);
        }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Application
    {
        int HWND { get; }
        string Version { get; }
        object Run(string MacroName, ref object[] safeArrayOfParams);
    }

    public class ApplicationClass : Application
    {
        /// <summary>The macros of the open presentations' VBA projects, by name.</summary>
        public IDictionary<string, Func<object[], object>> Macros { get; } = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);
        public int HWND { get; set; }
        public string Version { get; set; } = "16.0";

        public object Run(string MacroName, ref object[] safeArrayOfParams) => Word.Macro.Run(Macros, MacroName, safeArrayOfParams);
    }
}

namespace Microsoft.Office.Interop.Word
{
    internal static class Macro
    {
        /// <summary>Runs a macro by name with the arguments that were supplied (omitted ones dropped).</summary>
        public static object Run(IDictionary<string, Func<object[], object>> macros, string name, object[] args)
        {
            Func<object[], object> macro;
            if (!macros.TryGetValue(name.Substring(name.LastIndexOf('!') + 1), out macro))
                throw new COMException("Unable to run the specified macro", unchecked((int)0x800A1066));
            return macro((args ?? new object[0]).Where(a => !(a is System.Reflection.Missing)).ToArray());
        }
    }
}
