using System.Runtime.InteropServices;

namespace Talrotro.Util
{
    public static class COMMarshaller
    {
        /// <summary>
        /// Releases this process's reference to a COM object; plain .NET objects are left alone.
        /// </summary>
        public static void ReleaseObject(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.FinalReleaseComObject(comObject);
        }
    }
}
