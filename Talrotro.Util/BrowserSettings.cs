using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Talrotro.Util
{
    /// <summary>
    /// Settings of the browser control that the tools embed.
    /// </summary>
    public static class BrowserSettings
    {
        private const string EmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private const int Edge11Mode = 11001;

        /// <summary>
        /// Makes the browser control of this process render pages in the newest document mode
        /// instead of the old default one, by the per-program emulation setting of the current user.
        /// </summary>
        public static void RefreshIESettings()
        {
            var program = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            using (var key = Registry.CurrentUser.CreateSubKey(EmulationKey))
            {
                if (!Equals(key.GetValue(program), Edge11Mode))
                    key.SetValue(program, Edge11Mode, RegistryValueKind.DWord);
            }
        }
    }
}
