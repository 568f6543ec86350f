using Stubs.Win32;

namespace Talrotro.Util
{
    public static class RunningTableUtil
    {
        /// <summary>
        /// The object registered in the running object table under the cookie (its display name);
        /// a COMException when there is none.
        /// </summary>
        public static object GetObject(string rotID)
        {
            return RunningObjectTable.GetObject(rotID);
        }
    }
}
