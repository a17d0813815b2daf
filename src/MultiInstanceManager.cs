namespace BrilaLix.MultiInstanceManager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using BrilaLix.Common;
    using Microsoft.Win32;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Creates, deletes, starts and stops the instances. Uses no WPF type, so that it runs
    /// anywhere.
    /// </summary>
    public class MultiInstanceManager
    {
        #region Variables
        public static MultiInstanceManager Instance { get; } = new MultiInstanceManager();

        /// <summary>
        /// Raised with (vmName, displayName) when a creation is done.
        /// </summary>
        public event Action<string, string> UpdateDisplayName;

        /// <summary>
        /// Raised with the VM name when a delete is done.
        /// </summary>
        public event Action<string> InstanceDeleted;

        public static List<string> sRunningInstanceList = new List<string>();
        public static List<string> sDeletingInstancesList = new List<string>();

        /// <summary>
        /// VM name to [engine settings].
        /// </summary>
        public static Dictionary<string, List<string>> sCreatingNewInstancesList = new Dictionary<string, List<string>>();

        /// <summary>
        /// VM name to [source VM, engine settings].
        /// </summary>
        public static Dictionary<string, List<string>> sCreatingCloneInstancesList = new Dictionary<string, List<string>>();

        private static readonly string sProgramFolder = AppDomain.CurrentDomain.BaseDirectory;
        #endregion

        /// <summary>
        /// A fresh instance passes (engine settings, null), a clone (source VM, engine settings).
        /// The engine settings are JSON {"cpu":N,"ram":MB}, plus "abivalue" when fresh.
        /// </summary>
        public void CreateNewInstance(bool isFresh, string vmName, string settingsOrSourceVm, string cloneEngineSettings)
        {
            JObject engineSettings = JObject.Parse(isFresh ? settingsOrSourceVm : cloneEngineSettings);
            RegistryManager.Instance.VmList = RegistryManager.Instance.VmList.Concat(new[] { vmName }).ToArray();
            InstanceRegistry guest = RegistryManager.Instance.Guest[vmName];
            if (isFresh)
            {
                Utils.UpdateValueInBootParams("abivalue", (string)engineSettings["abivalue"], vmName, true);
            }
            else
            {
                InstanceRegistry source = RegistryManager.Instance.Guest[settingsOrSourceVm];
                guest.FPS = source.FPS;
                guest.BootParameters = source.BootParameters;
            }
            guest.VCPUs = (int)engineSettings["cpu"];
            guest.Memory = (int)engineSettings["ram"];
            sCreatingNewInstancesList.Remove(vmName);
            sCreatingCloneInstancesList.Remove(vmName);
            Logger.Info("Created " + vmName + " with " + engineSettings.ToString(Newtonsoft.Json.Formatting.None));
            UpdateDisplayName?.Invoke(vmName, Strings.ProductDisplayName + " " + Utils.GetVmIdFromVmName(vmName));
        }

        public void DeleteInstance(string vmName)
        {
            RegistryManager.Instance.VmList = RegistryManager.Instance.VmList.Where(name => name != vmName).ToArray();
            Registry.CurrentUser.DeleteSubKeyTree(RegistryManager.GuestsKeyPath + vmName, false);
            sDeletingInstancesList.Remove(vmName);
            Logger.Info("Deleted " + vmName);
            InstanceDeleted?.Invoke(vmName);
        }

        public void RunInstance(string vmName)
        {
            Process.Start(Path.Combine(sProgramFolder, "Player.exe"), vmName);
        }

        /// <summary>
        /// Asks the VM's client to quit.
        /// </summary>
        public void StopInstance(string vmName)
        {
            HTTPUtils.SendRequestToClientAsync("quit", new Dictionary<string, string>(), vmName, 0, null, true, 1, 0);
        }

        public bool CheckIfInstanceRunning(string vmName)
        {
            return sRunningInstanceList.Contains(vmName);
        }

        /// <summary>
        /// Puts "&lt;DisplayName&gt;.lnk" on the desktop, which starts Player.exe with the VM name.
        /// </summary>
        public bool CreateInstanceShortcut(string vmName)
        {
            try
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic shortcut = shell.CreateShortcut(GetShortcutPath(RegistryManager.Instance.Guest[vmName].DisplayName));
                shortcut.TargetPath = Path.Combine(sProgramFolder, "Player.exe");
                shortcut.Arguments = vmName;
                shortcut.WorkingDirectory = sProgramFolder;
                shortcut.Save();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not create the shortcut of {0}: {1}", vmName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Renames the desktop's "&lt;oldDisplayName&gt;.lnk", when there is one, to the VM's
        /// current display name.
        /// </summary>
        public void UpdateInstanceShortcutName(string oldDisplayName, string vmName)
        {
            string oldPath = GetShortcutPath(oldDisplayName);
            if (File.Exists(oldPath))
            {
                File.Move(oldPath, GetShortcutPath(RegistryManager.Instance.Guest[vmName].DisplayName));
            }
        }

        public void StartDiskCleanUp(string argList)
        {
            Process.Start(Path.Combine(sProgramFolder, "DiskCleanUp.exe"), argList);
        }

        private static string GetShortcutPath(string displayName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), displayName + ".lnk");
        }
    }
}
