// Replacement for the maker's HD-Common library: the settings, kept in the Windows registry under
// HKEY_CURRENT_USER\Software\BrilaLix.
namespace BrilaLix.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Win32;

    public sealed class RegistryManager
    {
        public const string BaseKeyPath = @"Software\BrilaLix";
        public const string GuestsKeyPath = BaseKeyPath + @"\Guests\";

        private static RegistryManager sInstance;

        public static RegistryManager Instance
        {
            get { return sInstance ?? (sInstance = new RegistryManager()); }
        }

        #region Values
        /// <summary>
        /// The registered instances; "Android" exists before any is made.
        /// </summary>
        public string[] VmList
        {
            get { return GetValue(BaseKeyPath, "VmList", new[] { "Android" }); }
            set { SetValue(BaseKeyPath, "VmList", value); }
        }

        public Dictionary<string, InstanceRegistry> Guest
        {
            get { return VmList.ToDictionary(vmName => vmName, vmName => new InstanceRegistry(vmName)); }
        }

        public InstanceRegistry DefaultGuest
        {
            get { return Guest["Android"]; }
        }

        public string CurrentEngine
        {
            get { return GetValue(BaseKeyPath, "CurrentEngine", string.Empty); }
        }

        public int ArrangeWindowMode
        {
            get { return GetValue(BaseKeyPath, "ArrangeWindowMode", 0); }
            set { SetValue(BaseKeyPath, "ArrangeWindowMode", value); }
        }

        /// <summary>
        /// Seconds between two starts of a batch.
        /// </summary>
        public int BatchInstanceStartInterval
        {
            get { return GetValue(BaseKeyPath, "BatchInstanceStartInterval", 0); }
            set { SetValue(BaseKeyPath, "BatchInstanceStartInterval", value); }
        }

        public int TileWindowColumnCount
        {
            get { return GetValue(BaseKeyPath, "TileWindowColumnCount", 2); }
            set { SetValue(BaseKeyPath, "TileWindowColumnCount", value); }
        }

        public int CommonFPS
        {
            get { return GetValue(BaseKeyPath, "CommonFPS", 60); }
            set { SetValue(BaseKeyPath, "CommonFPS", value); }
        }

        public bool AreAllInstancesMuted
        {
            get { return GetValue(BaseKeyPath, "AreAllInstancesMuted", false); }
            set { SetValue(BaseKeyPath, "AreAllInstancesMuted", value); }
        }

        public bool IsAutoShowGuidance
        {
            get { return GetValue(BaseKeyPath, "IsAutoShowGuidance", true); }
            set { SetValue(BaseKeyPath, "IsAutoShowGuidance", value); }
        }

        public bool IsRememberWindowPositionEnabled
        {
            get { return GetValue(BaseKeyPath, "IsRememberWindowPositionEnabled", false); }
            set { SetValue(BaseKeyPath, "IsRememberWindowPositionEnabled", value); }
        }

        public bool CurrentFarmModeStatus
        {
            get { return GetValue(BaseKeyPath, "CurrentFarmModeStatus", false); }
        }

        /// <summary>
        /// The last VM id given out by Utils.GetVmIdToCreate.
        /// </summary>
        public int LastVmId
        {
            get { return GetValue(BaseKeyPath, "LastVmId", 0); }
            set { SetValue(BaseKeyPath, "LastVmId", value); }
        }

        public string Host
        {
            get { return GetValue(BaseKeyPath, "Host", "http://localhost"); }
        }
        #endregion

        internal static T GetValue<T>(string keyPath, string name, T defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                object value = key?.GetValue(name);
                if (value == null)
                {
                    return defaultValue;
                }
                return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        internal static void SetValue(string keyPath, string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }
    }

    /// <summary>
    /// The settings of one instance, under Software\BrilaLix\Guests\&lt;vmName&gt;.
    /// </summary>
    public class InstanceRegistry
    {
        private readonly string mKeyPath;

        public InstanceRegistry(string vmName)
        {
            mKeyPath = RegistryManager.GuestsKeyPath + vmName;
        }

        public string DisplayName
        {
            get { return RegistryManager.GetValue(mKeyPath, "DisplayName", string.Empty); }
            set { RegistryManager.SetValue(mKeyPath, "DisplayName", value); }
        }

        /// <summary>
        /// Memory in MB.
        /// </summary>
        public int Memory
        {
            get { return RegistryManager.GetValue(mKeyPath, "Memory", 2048); }
            set { RegistryManager.SetValue(mKeyPath, "Memory", value); }
        }

        public int VCPUs
        {
            get { return RegistryManager.GetValue(mKeyPath, "VCPUs", 2); }
            set { RegistryManager.SetValue(mKeyPath, "VCPUs", value); }
        }

        public int FPS
        {
            get { return RegistryManager.GetValue(mKeyPath, "FPS", 60); }
            set { RegistryManager.SetValue(mKeyPath, "FPS", value); }
        }

        /// <summary>
        /// Space-separated key=value pairs.
        /// </summary>
        public string BootParameters
        {
            get { return RegistryManager.GetValue(mKeyPath, "BootParameters", string.Empty); }
            set { RegistryManager.SetValue(mKeyPath, "BootParameters", value); }
        }

        /// <summary>
        /// The 127.0.0.1 port where the instance's client listens.
        /// </summary>
        public int ClientPort
        {
            get { return RegistryManager.GetValue(mKeyPath, "ClientPort", 0); }
            set { RegistryManager.SetValue(mKeyPath, "ClientPort", value); }
        }
    }

    /// <summary>
    /// The OEM's values, read from Software\BrilaLix\Oem.
    /// </summary>
    public sealed class Oem
    {
        private const string OemKeyPath = RegistryManager.BaseKeyPath + @"\Oem";
        private static Oem sInstance;

        public static Oem Instance
        {
            get { return sInstance ?? (sInstance = new Oem()); }
        }

        public int MaxBatchInstanceCreationCount
        {
            get { return RegistryManager.GetValue(OemKeyPath, "MaxBatchInstanceCreationCount", 5); }
        }

        public bool ChangePerformanceSettingOnInstanceCountChange
        {
            get { return RegistryManager.GetValue(OemKeyPath, "ChangePerformanceSettingOnInstanceCountChange", true); }
        }

        public bool SetDefaultPreferenceHigh
        {
            get { return RegistryManager.GetValue(OemKeyPath, "SetDefaultPreferenceHigh", false); }
        }
    }
}
