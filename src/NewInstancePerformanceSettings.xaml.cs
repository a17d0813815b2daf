/*
 * Lets the user pick CPU cores, memory and, for fresh instances, an ABI, and reports the choice as
 * a compact JSON string of engine settings. Init must run first. It fills the core and memory
 * lists from the host's processors and physical memory, and lowers a High/Medium/Low preset table
 * to those limits. It then seeds the stored cores and memory from the default guest or the Medium
 * preset, and selects the matching preset or Custom. The three boxes write the stored values only
 * on user picks, and GetEngineSettings reports whatever was stored last.
 */
using BrilaLix.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrilaLix.MultiInstanceManager
{
    /// <summary>
    /// Interaction logic for NewInstancePerformanceSettings.xaml
    /// </summary>
    public partial class NewInstancePerformanceSettings : UserControl
    {
        /// <summary>
        /// The core list runs from mMinCPUCores to mUserSupportedVCPUs. The latter stays 1 under
        /// the raw engine; otherwise InitCPUCombobox sets it to the processor count capped at 8.
        /// </summary>
        private int mMinCPUCores = 1, mMaxCPUCores = Environment.ProcessorCount, mUserSupportedVCPUs = 1;
        /// <summary>
        /// Stored core count that GetEngineSettings reports. Presets, the guest registry or the
        /// core box set it.
        /// </summary>
        internal int mUserCPU = 1;
        /// <summary>
        /// The ABI is kept as the enum's number written as a decimal string, the same form
        /// ABIComboBox_SelectionChanged writes.
        /// </summary>
        private string mUserABI = ((int)ABISetting.Auto).ToString("D");
        /// <summary>
        /// All memory values are in MB, and mMinRam is the floor for mMaxRam. mMaxRam keeps 1024 if
        /// reading host memory fails on a first Init.
        /// </summary>
        private int mMinRam = 600, mMaxRam = oneGB, mUserRAM = oneGB;
        private const string STRING_GB = " GB";
        /// <summary>
        /// Static, so the instance field initializers above can read it. 1024 is used both as MB
        /// per GB and in the bytes-to-MB conversion.
        /// </summary>
        private static int oneGB = 1024;
        /// <summary>
        /// Maps each setting to its cores and MB. The table is built once per control and lowered
        /// again on each Init.
        /// </summary>
        private Dictionary<PerformanceSetting, Dictionary<PerformanceProperty, int>> mCPURAMCombinationDict = null;
        /// <summary>
        /// Static, so the preset chosen by the last BuildCPURAMComboProperties call is shared by
        /// every instance of this control.
        /// </summary>
        private static PerformanceSetting sInitialPerformanceSetting = PerformanceSetting.Custom;

        public NewInstancePerformanceSettings()
        {
            InitializeComponent();
        }

        internal void Init(bool isCloneSetting = false)
        {
            // The core and memory lists must be built first, because they set mUserSupportedVCPUs
            // and mMaxRam, which InitCPURAMComboDict uses to lower the presets.
            InitCPUCombobox();
            InitRAMCombobox();

            InitCPURAMComboDict();

            if (isCloneSetting)
            {
                // A stored memory of zero or less falls back to 1024 MB, while cores are taken as
                // stored.
                mUserRAM = RegistryManager.Instance.DefaultGuest.Memory <= 0 ? oneGB : RegistryManager.Instance.DefaultGuest.Memory;
                mUserCPU = RegistryManager.Instance.DefaultGuest.VCPUs;
                // The ABI is replaced only when the boot parameter yields a non-empty value;
                // otherwise the earlier value stays.
                string abi = Utils.GetValueInBootParams("abivalue", "Android", "");
                if (!string.IsNullOrEmpty(abi))
                {
                    mUserABI = abi;
                }
            }
            else
            {
                // Medium is read after the table was lowered, so a host with mMaxRam of 1500
                // starts at 1500 MB rather than 2048.
                mUserRAM = mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Memory];
                mUserCPU = mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Cpu];
            }

            // Runs after the stored values are set, because it matches them against the presets.
            BuildCPURAMComboProperties();

            if (isCloneSetting)
            {
                // Clones keep the ABI read from the boot parameters and hide the ABI choice. The
                // ABI list is built only for fresh instances.
                ABISettingGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                InitABICombobox();
            }
        }

        internal void ChangeDefaultCloneSettingForVM(string vmName)
        {
            // Reloads cores, memory and ABI from the named guest, with the same 1024 MB fallback
            // as Init.
            mUserRAM = RegistryManager.Instance.Guest[vmName].Memory <= 0 ? oneGB : RegistryManager.Instance.Guest[vmName].Memory;
            mUserCPU = RegistryManager.Instance.Guest[vmName].VCPUs;
            string abi = Utils.GetValueInBootParams("abivalue", vmName, "");
            if (!string.IsNullOrEmpty(abi))
            {
                mUserABI = abi;
            }

            // Presets are checked High first, so when host limits make presets equal, the highest
            // wins. Indices 0 to 3 follow the High, Medium, Low, Custom order in which
            // CreateCPURAMComboBox adds items.
            if (mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Memory] == mUserRAM && mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Cpu] == mUserCPU)
            {
                mCPURAMComboBox.SelectedIndex = 0;
                mCPURAMSelectionGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Memory] == mUserRAM && mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Cpu] == mUserCPU)
            {
                mCPURAMComboBox.SelectedIndex = 1;
                mCPURAMSelectionGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (mCPURAMCombinationDict[PerformanceSetting.Low][PerformanceProperty.Memory] == mUserRAM && mCPURAMCombinationDict[PerformanceSetting.Low][PerformanceProperty.Cpu] == mUserCPU)
            {
                mCPURAMComboBox.SelectedIndex = 2;
                mCPURAMSelectionGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                mCPURAMComboBox.SelectedIndex = 3;
                // Item k in the core list reads k+1 cores, so 4 cores gives index 3. Zero or
                // negative cores clamp to 0.
                mCPUCombobox.SelectedIndex = mUserCPU - 1 < 0 ? 0 : mUserCPU - 1;

                // Item k in the memory list reads k+1 GB, so the index is floor(MB/1024 - 1). 3072
                // gives 2, 1536 gives 0 and shows 1 GB, and 600 gives -1, which is clamped to 0.
                // The stored MB stays unrounded, because the box's handler ignores selections made
                // in code.
                int ram = (int)Math.Floor(mUserRAM / (double)oneGB - 1.0);
                if (ram < 0)
                    ram = 0;

                mRAMCombobox.SelectedIndex = ram;
                mCPURAMSelectionGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void InitABICombobox()
        {
            // Items carry the enum names, which ABIComboBox_SelectionChanged parses back. Auto is
            // preselected, matching the field's default.
            mABIComboBox.Items.Clear();
            ComboBoxItem comboBoxItem = new ComboBoxItem
            {
                Content = ABISetting.Auto.ToString()
            };
            mABIComboBox.Items.Add(comboBoxItem);
            comboBoxItem = new ComboBoxItem
            {
                Content = ABISetting.ArmV7.ToString()
            };
            mABIComboBox.Items.Add(comboBoxItem);
            mABIComboBox.SelectedIndex = 0;
        }

        private void InitRAMCombobox()
        {
            try
            {
                // Dividing bytes by 1024*1024 gives whole MB, so 16 GB of RAM gives 16384.
                ulong totalPhysicalMem = SystemUtils.GetSystemTotalPhysicalMemory() / ((ulong)oneGB * (ulong)oneGB);
                // If the value does not fit an int, TryParse leaves totalMem at 0, and mMaxRam
                // ends at the 600 MB floor.
                int.TryParse(Convert.ToString(totalPhysicalMem, CultureInfo.InvariantCulture), out int totalMem);

                // Takes half the host memory, clamped to 600..4096 MB: 16384 gives 4096, 4096
                // gives 2048 and 1024 gives 600.
                mMaxRam = (int)(totalMem * 0.5);
                if (mMaxRam <= mMinRam)
                {
                    mMaxRam = mMinRam;
                }
                else if (mMaxRam >= 4096)
                {
                    mMaxRam = 4096;
                }

                // The raw engine caps the maximum further, at 3072 MB.
                if (RegistryManager.Instance.CurrentEngine == "raw" && mMaxRam >= 3072)
                {
                    mMaxRam = 3072;
                }
            }
            catch (Exception ex)
            {
                // mMaxRam keeps its earlier value, and the list below is still built.
                Logger.Error("Failed to set RAM range, {0}", ex.Message);
            }

            mRAMCombobox.Items.Clear();
            int i = 0;
            // The do-while always adds at least one item. Items are whole GB from 1 up to the
            // first multiple of 1024 reaching mMaxRam: 4096 gives 1 to 4 GB, 3000 gives 1 to 3 GB
            // and 600 gives only 1 GB. The text joins the number and STRING_GB with a space, and
            // STRING_GB begins with its own space.
            do
            {
                i += oneGB;
                var comboBoxItem = new ComboBoxItem
                {
                    Content = string.Format("{0} {1}", i / oneGB, STRING_GB)
                };
                mRAMCombobox.Items.Add(comboBoxItem);
            } while (i < mMaxRam);

            mRAMCombobox.SelectedIndex = 0;
        }

        private void InitCPUCombobox()
        {
            // Only non-raw engines raise the supported cores; under raw the value stays as it was,
            // 1 on a fresh control.
            if (RegistryManager.Instance.CurrentEngine != "raw")
            {
                mUserSupportedVCPUs = mMaxCPUCores > 8 ? 8 : mMaxCPUCores;
            }
            BuildCPUCoresList();
        }

        private void BuildCPUCoresList()
        {
            mCPUCombobox.Items.Clear();
            // Item k reads k+1 cores, the mapping ChangeDefaultCloneSettingForVM and
            // ToggleCPURAMGridVisibility rely on.
            for (int i = mMinCPUCores; i <= mUserSupportedVCPUs; i++)
            {
                var comboBoxItem = new ComboBoxItem
                {
                    Content = string.Format("{0} {1}", i, LocaleStrings.GetLocalizedString("STRING_CORE"))
                };
                mCPUCombobox.Items.Add(comboBoxItem);
            }

            mCPUCombobox.SelectedIndex = 0;
        }

        private void InitCPURAMComboDict()
        {
            // 3GB RAM 4 CPU
            // 2GB RAM 2 CPU
            // 1GB RAM 1 CPU
            if (mCPURAMCombinationDict == null)
            {
                // Entries are added as High, Medium, Low, Custom, which is the order
                // CreateCPURAMComboBox walks. No method here reads Custom's zeros; the custom
                // boxes supply its values.
                mCPURAMCombinationDict = new Dictionary<PerformanceSetting, Dictionary<PerformanceProperty, int>>
                {
                    {
                        PerformanceSetting.High, new Dictionary<PerformanceProperty, int>
                        {
                            {PerformanceProperty.Cpu, 4},
                            {PerformanceProperty.Memory, 3072}
                        }
                    },
                    {
                        PerformanceSetting.Medium, new Dictionary<PerformanceProperty, int>
                        {
                            {PerformanceProperty.Cpu, 2},
                            {PerformanceProperty.Memory, 2048}
                        }
                    },
                     {
                        PerformanceSetting.Low, new Dictionary<PerformanceProperty, int>
                        {
                            {PerformanceProperty.Cpu, 1},
                            {PerformanceProperty.Memory, 1024}
                        }
                    },
                     {
                        PerformanceSetting.Custom, new Dictionary<PerformanceProperty, int>
                        {
                            {PerformanceProperty.Cpu, 0},
                            {PerformanceProperty.Memory, 0}
                        }
                    }
                };
            }

            // Runs on every Init, even when the table already exists, so the presets are lowered
            // to the current core and memory limits.
            SetCPURAMDictValues();
        }

        private void BuildCPURAMComboProperties()
        {
            // This OEM flag preselects High no matter what the current values match, and takes
            // its cores and memory.
            if (Oem.Instance.SetDefaultPreferenceHigh)
            {
                sInitialPerformanceSetting = PerformanceSetting.High;
                UpdateUserSelectedCPURAM(PerformanceSetting.High);
            }
            else
            {
                // Otherwise the initial setting is whichever preset matches the stored cores and
                // memory, or Custom.
                sInitialPerformanceSetting = GetCurrentAssignedPerformanceSetting();
            }

            // Must come after the initial setting is chosen, since item creation selects it.
            CreateCPURAMComboBox();

            if (sInitialPerformanceSetting == PerformanceSetting.Custom)
            {
                ToggleCPURAMGridVisibility(true);
            }
            else
            {
                ToggleCPURAMGridVisibility(false);
            }
        }

        private void CreateCPURAMComboBox()
        {
            mCPURAMComboBox.Items.Clear();
            // The keys are walked in table order, giving one item per setting, with Custom last.
            foreach (PerformanceSetting setting in mCPURAMCombinationDict.Keys)
            {
                ComboBoxItem cpuComboBoxItem = new ComboBoxItem();
                if (setting != PerformanceSetting.Custom)
                {
                    string cpuCoresString = $"{mCPURAMCombinationDict[setting][PerformanceProperty.Cpu]} {LocaleStrings.GetLocalizedString("STRING_CPU_CORES")}";
                    string ramString = $"{mCPURAMCombinationDict[setting][PerformanceProperty.Memory]} {LocaleStrings.GetLocalizedString("STRING_MEMORY_LOWERCASE")}";

                    string settingString = "";
                    if (setting == PerformanceSetting.High)
                    {
                        settingString = LocaleStrings.GetLocalizedString("STRING_HIGH");
                    }
                    else if (setting == PerformanceSetting.Medium)
                    {
                        settingString = LocaleStrings.GetLocalizedString("STRING_MEDIUM");
                    }
                    else if (setting == PerformanceSetting.Low)
                    {
                        settingString = LocaleStrings.GetLocalizedString("STRING_LOW");
                    }

                    // The text is the localized level, followed by cores and memory placed through
                    // the STRING_BRACKETS_0_COMMA_1 format.
                    cpuComboBoxItem.Content = $"{settingString} {String.Format(LocaleStrings.GetLocalizedString("STRING_BRACKETS_0_COMMA_1"), cpuCoresString, ramString)}";

                }
                else
                {
                    cpuComboBoxItem.Content = LocaleStrings.GetLocalizedString("STRING_CUSTOM1");
                }

                // The Tag keeps the setting, so the selection handler needn't parse localized
                // text.
                cpuComboBoxItem.Tag = setting;
                mCPURAMComboBox.Items.Add(cpuComboBoxItem);
                // This selection is made in code, so CPURAMComboBox_SelectionChanged ignores it
                // and the stored values stay.
                if (setting == sInitialPerformanceSetting)
                {
                    mCPURAMComboBox.SelectedItem = cpuComboBoxItem;
                }
            }
        }

        private void SetCPURAMDictValues()
        {
            // With exactly 3 supported cores, only High drops to 3. With 2 or fewer, High and
            // Medium drop to that count. With 4 or more, cores stay 4/2/1. Under raw, supported is
            // 1, so every preset uses 1 core.
            if (mUserSupportedVCPUs == 3)
            {
                mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Cpu] = mUserSupportedVCPUs;
            }
            else if (mUserSupportedVCPUs <= 2)
            {
                mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Cpu] = mUserSupportedVCPUs;
                mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Cpu] = mUserSupportedVCPUs;
                //Low cores will be 1 always
            }

            // Each preset above mMaxRam is lowered to it: 2500 MB lowers High only, 1500 lowers
            // High and Medium, and 600 lowers all three. At 3072 or more, memory stays
            // 3072/2048/1024.
            if (mMaxRam >= 2048 && mMaxRam < 3072)
            {
                mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Memory] = mMaxRam;
            }
            else if (mMaxRam >= oneGB && mMaxRam < 2048)
            {
                mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Memory] = mMaxRam;
                mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Memory] = mMaxRam;
            }
            else if (mMaxRam < oneGB)
            {
                mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Memory] = mMaxRam;
                mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Memory] = mMaxRam;
                mCPURAMCombinationDict[PerformanceSetting.Low][PerformanceProperty.Memory] = mMaxRam;
            }
        }

        private PerformanceSetting GetCurrentAssignedPerformanceSetting()
        {
            // Checks High, then Medium, then Low, so when lowering made presets equal, the highest
            // wins. With a 600 MB, 1-core limit, every preset is 1 core and 600 MB, and High is
            // returned.
            PerformanceSetting currentSetting = PerformanceSetting.Custom;

            if (mUserRAM == mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Memory] &&
                mUserCPU == mCPURAMCombinationDict[PerformanceSetting.High][PerformanceProperty.Cpu])
            {
                currentSetting = PerformanceSetting.High;
            }
            else if (mUserRAM == mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Memory] &&
                     mUserCPU == mCPURAMCombinationDict[PerformanceSetting.Medium][PerformanceProperty.Cpu])
            {
                currentSetting = PerformanceSetting.Medium;
            }
            else if (mUserRAM == mCPURAMCombinationDict[PerformanceSetting.Low][PerformanceProperty.Memory] &&
                mUserCPU == mCPURAMCombinationDict[PerformanceSetting.Low][PerformanceProperty.Cpu])
            {
                currentSetting = PerformanceSetting.Low;
            }

            return currentSetting;
        }

        private void ToggleCPURAMGridVisibility(bool visible)
        {
            if (visible)
            {
                // The custom boxes show the stored cores and memory, indexed as in
                // ChangeDefaultCloneSettingForVM.
                mCPUCombobox.SelectedIndex = mUserCPU - 1 < 0 ? 0 : mUserCPU - 1;
                mRAMCombobox.SelectedIndex = Math.Max(0, (int)Math.Floor(mUserRAM / (double)oneGB - 1.0));
                mCPURAMSelectionGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                mCPURAMSelectionGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void RAMComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // Selections made in code, such as in Init and ChangeDefaultCloneSettingForVM,
                // arrive while the drop-down is closed and the box has no keyboard focus, and are
                // ignored here. Only the user's picks, by mouse or keys, update the stored values.
                if (!comboBox.IsDropDownOpen && !comboBox.IsKeyboardFocusWithin)
                {
                    return;
                }

                // The item text is the number, a space and " GB". Removing " GB" and the trailing
                // space leaves the GB count, stored as count × 1024 MB.
                string memory = (string)((ComboBoxItem)comboBox.SelectedItem).Content;

                memory = memory.Replace(STRING_GB, "").TrimEnd(' ');
                // If parsing fails, the stored memory is unchanged.
                if (int.TryParse(memory, out int memoryInMB))
                {
                    mUserRAM = memoryInMB * oneGB;
                }
            }
        }

        private void CPUComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // Uses the same guard as the memory box, so selections made in code are ignored.
                if (!comboBox.IsDropDownOpen && !comboBox.IsKeyboardFocusWithin)
                {
                    return;
                }

                string cores = (string)((ComboBoxItem)comboBox.SelectedItem).Content;

                // Removing the localized core word and the trailing space leaves the count.
                cores = cores.Replace(LocaleStrings.GetLocalizedString("STRING_CORE"), "").TrimEnd(' ');

                // A failed parse sets mUserCPU to 0, since TryParse writes its out value either
                // way.
                int.TryParse(cores, out mUserCPU);
            }
        }

        private void CPURAMComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                if (!comboBox.IsDropDownOpen && !comboBox.IsKeyboardFocusWithin)
                {
                    return;
                }

                // Reads the Tag set in CreateCPURAMComboBox.
                var setting = (PerformanceSetting)((ComboBoxItem)comboBox.SelectedItem).Tag;

                if (setting == PerformanceSetting.Custom)
                {
                    // Custom keeps the stored values and only shows the boxes set to them. The
                    // values change only when the user picks in those boxes.
                    ToggleCPURAMGridVisibility(true);
                }
                else
                {
                    ToggleCPURAMGridVisibility(false);
                    // A preset copies its cores and MB into the stored values.
                    UpdateUserSelectedCPURAM(setting);
                }
            }
        }

        private void ABIComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                if (!comboBox.IsDropDownOpen && !comboBox.IsKeyboardFocusWithin)
                {
                    return;
                }

                string selectedABI = (string)((ComboBoxItem)comboBox.SelectedItem).Content;
                // The item text is an enum name. It is turned back into the enum and stored as its
                // decimal number, the same form as the default.
                mUserABI = ((int)selectedABI.ToEnum<ABISetting>()).ToString("D");
            }
        }

        internal void UpdateUserSelectedCPURAM(PerformanceSetting setting)
        {
            // Overwrites both stored values with the preset's, which SetCPURAMDictValues has
            // already lowered to the host limits.
            mUserRAM = mCPURAMCombinationDict[setting][PerformanceProperty.Memory];
            mUserCPU = mCPURAMCombinationDict[setting][PerformanceProperty.Cpu];
        }

        private void CloseBtn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks up the Parent chain from the clicked element to the nearest CustomPopUp and
            // closes it. If none is found, the loop ends at null and nothing happens.
            System.Windows.FrameworkElement originalSource = e.OriginalSource as System.Windows.FrameworkElement;
            while (originalSource != null)
            {
                CustomPopUp parentPopUp = originalSource as CustomPopUp;
                if (parentPopUp != null)
                {
                    break;
                }
                else
                {
                    originalSource = originalSource.Parent as System.Windows.FrameworkElement;
                }
            }

            if (originalSource != null)
            {
                (originalSource as CustomPopUp).IsOpen = false;
            }
        }

        internal string GetEngineSettings(bool isFreshInstance = true)
        {
            // Produces compact JSON such as {"cpu":2,"ram":2048}, with ram in MB.
            JObject engineConfig = new JObject
            {
                {
                    "cpu", mUserCPU
                },
                {
                    "ram", mUserRAM
                }
            };
            // Only fresh instances add abivalue, taken from the string in mUserABI, while clones
            // omit it.
            if (isFreshInstance)
            {
                engineConfig.Add("abivalue", mUserABI);
            }
            return engineConfig.ToString(Formatting.None);
        }

        private void mHelpCenterImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The article parameter is appended with '&' to whatever GetUrlWithParams returns for
            // the help_articles path.
            string url = WebHelper.GetUrlWithParams(string.Format("{0}/{1}", WebHelper.GetServerHost(), "help_articles")) + "&article=ABI_Help";
            Utils.OpenUrl(url);
        }
    }
}
