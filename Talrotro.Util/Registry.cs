using System;
using Microsoft.Win32;

namespace Talrotro.Util
{
    /// <summary>The HKEY_LOCAL_MACHINE hive, as a type argument.</summary>
    public sealed class HKeyLocalMachine
    {
        internal static readonly RegistryKey Root = Registry.LocalMachine;
    }

    /// <summary>The HKEY_CURRENT_USER hive, as a type argument.</summary>
    public sealed class HKeyCurrentUser
    {
        internal static readonly RegistryKey Root = Registry.CurrentUser;
    }

    /// <summary>
    /// A key under the maker's root, "Software\Talrotro L.P.\", in the hive TRoot.
    /// </summary>
    public class TalrotroRegistryKey<TRoot>
    {
        public const string VendorRoot = @"Software\Talrotro L.P.\";

        public TalrotroRegistryKey(string subKeyPath, bool readOnly)
        {
            Path = VendorRoot + subKeyPath;
            ReadOnly = readOnly;
        }

        public string Path { get; }
        public bool ReadOnly { get; }

        internal RegistryKey Open(bool create)
        {
            var root = typeof(TRoot) == typeof(HKeyLocalMachine) ? HKeyLocalMachine.Root : HKeyCurrentUser.Root;
            return create && !ReadOnly ? root.CreateSubKey(Path) : root.OpenSubKey(Path, !ReadOnly);
        }
    }

    /// <summary>
    /// A typed value of a registry key, with the default when the value is not set or cannot be read.
    /// </summary>
    public class PersistentSettingRegistry<T>
    {
        private readonly Func<RegistryKey> _open;
        private readonly Func<RegistryKey> _create;
        private readonly string _valueName;
        private readonly T _defaultValue;

        public PersistentSettingRegistry(TalrotroRegistryKey<HKeyLocalMachine> key, string valueName, T defaultValue)
            : this(() => key.Open(false), () => key.Open(true), valueName, defaultValue)
        {
        }

        public PersistentSettingRegistry(TalrotroRegistryKey<HKeyCurrentUser> key, string valueName, T defaultValue)
            : this(() => key.Open(false), () => key.Open(true), valueName, defaultValue)
        {
        }

        private PersistentSettingRegistry(Func<RegistryKey> open, Func<RegistryKey> create, string valueName, T defaultValue)
        {
            _open = open;
            _create = create;
            _valueName = valueName;
            _defaultValue = defaultValue;
        }

        public T Value
        {
            get
            {
                try
                {
                    using (var key = _open())
                    {
                        var value = key?.GetValue(_valueName);
                        return value == null ? _defaultValue : (T)Convert.ChangeType(value, typeof(T));
                    }
                }
                catch (Exception)
                {
                    return _defaultValue;
                }
            }
            set
            {
                using (var key = _create())
                    key.SetValue(_valueName, value);
            }
        }
    }

    public static class RegistrySettings
    {
        /// <summary>
        /// The folder the Office tools are installed in: "Path Name" under "Office Tools\Settings".
        /// </summary>
        public static readonly PersistentSettingRegistry<string> CurrentPathName =
            new PersistentSettingRegistry<string>(new TalrotroRegistryKey<HKeyLocalMachine>("Office Tools\\Settings", readOnly: false),
                                                  "Path Name", string.Empty);
    }

    /// <summary>
    /// Feature flags of the Office tools, read from "Office Tools\Settings" under the current user.
    /// </summary>
    public static class ApiRegistrySettings
    {
        private static bool Flag(string valueName)
        {
            return new PersistentSettingRegistry<int>(new TalrotroRegistryKey<HKeyCurrentUser>("Office Tools\\Settings", readOnly: true),
                                                      valueName, 0).Value != 0;
        }

        /// <summary>
        /// The configuration lives in the user's local application data instead of the install folder.
        /// </summary>
        public static bool IsConfigMigrationEnabled
        {
            get { return Flag("ConfigMigration"); }
        }

        /// <summary>Formulas keep their case, and optional arguments go through the refactored parser.</summary>
        public static bool IsEnabledForLowerCaseDTV2 { get { return Flag("LowerCaseDTV2"); } }

        /// <summary>The transparency field file is the legacy FundamentalFieldsDB.xml.</summary>
        public static bool IsEnabledForLegacyDTFieldsFile { get { return Flag("LegacyDTFieldsFile"); } }

        /// <summary>The expected value is sent rounded to two decimals.</summary>
        public static bool IsEnabledDTExpectedValueRounding { get { return Flag("DTExpectedValueRounding"); } }

        /// <summary>A cell whose value is not a number has no transparency.</summary>
        public static bool IsDisabledStringValueTransparency { get { return Flag("DisableStringValueTransparency"); } }

        /// <summary>An override whose key and value are both references keeps the key's tokens.</summary>
        public static bool IsEnabledForDrqs38361029Fix { get { return Flag("Drqs38361029Fix"); } }

        /// <summary>Quoted "+" and "-" parts are dropped when concatenated arguments are joined.</summary>
        public static bool IsDisabledSignPrefix { get { return Flag("DisableSignPrefix"); } }

        /// <summary>A BDH without periodicity arguments takes its periodicity from the start date.</summary>
        public static bool IsEnabledForInferNewStyleDatesPeriodicity { get { return Flag("InferNewStyleDatesPeriodicity"); } }

        /// <summary>A BDH may have only a start date, which is then its end date too.</summary>
        public static readonly PersistentSettingRegistry<bool> IsEnabledForSingleDate =
            new PersistentSettingRegistry<bool>(new TalrotroRegistryKey<HKeyCurrentUser>("Office Tools\\Settings", readOnly: true), "SingleDate", false);
    }
}
