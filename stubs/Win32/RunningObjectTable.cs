// Stand-in for the Windows running object table (ole32 GetRunningObjectTable with item monikers), which
// these machines lack: this process's own table of objects registered under a display name.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Stubs.Win32
{
    public static class RunningObjectTable
    {
        private static readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        /// <summary>Registers the object under the name; the name is the cookie by which it is found.</summary>
        public static string Register(string displayName, object obj)
        {
            lock (Objects) Objects[displayName] = obj;
            return displayName;
        }

        public static void Revoke(string displayName)
        {
            lock (Objects) Objects.Remove(displayName);
        }

        /// <summary>The registered object; MK_E_UNAVAILABLE when there is none, as the real table answers.</summary>
        public static object GetObject(string displayName)
        {
            object obj;
            lock (Objects)
                if (displayName != null && Objects.TryGetValue(displayName, out obj)) return obj;
            throw new COMException("Operation unavailable", unchecked((int)0x800401E3));
        }
    }
}
