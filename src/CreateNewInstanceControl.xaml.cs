/*
 * Lets the user create new instances in batches, either fresh or cloned from an existing VM. Init
 * must run first: it stores the parent window, fills the clone-source list from the registry,
 * initialises the two performance panels and sets up the count lists. Each create button reads a
 * count and one engine-settings string, then starts that many creations. Each creation closes the
 * overlay, predicts an "Android_{id}" name, adds it to the parent window and records its arguments
 * in a static map on MultiInstanceManager before starting. Changing a count interactively can also
 * move the matching panel's CPU/RAM preset.
 */
using System.Collections.Generic;
using BrilaLix.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

namespace BrilaLix.MultiInstanceManager
{
    public partial class CreateNewInstanceControl : UserControl
    {
        /// <summary>
        /// Set only in Init. CloseControl, AddInstanceControl and ShowInstanceRunningPopup all use
        /// it, so none of them can run before Init.
        /// </summary>
        private MainWindow mParentWindow;
        private MultiInstanceManager mInstanceManager = null;

        public CreateNewInstanceControl()
        {
            InitializeComponent();
        }

        public CreateNewInstanceControl(MultiInstanceManager instanceManager) : this()
        {
            mInstanceManager = instanceManager;
        }

        /// <summary>
        /// Lists only names in VmList that also have a Guest entry. Each item shows the display
        /// name and keeps the VM name in Tag, which the clone button and the selection handler read
        /// back.
        /// </summary>
        public void AddVmNamesToComboBox()
        {
            mCloneInstanceCombobox.Items.Clear();
            foreach (string VmName in RegistryManager.Instance.VmList)
            {
                if (RegistryManager.Instance.Guest.ContainsKey(VmName))
                {
                    ComboBoxItem instance = new ComboBoxItem { Content = RegistryManager.Instance.Guest[VmName].DisplayName , Tag = VmName, ToolTip = RegistryManager.Instance.Guest[VmName].DisplayName};
                    mCloneInstanceCombobox.Items.Add(instance);
                }
            }
            // Makes the first listed VM the default clone source.
            mCloneInstanceCombobox.SelectedIndex = 0;
        }

        internal void Init(MainWindow parent)
        {
            mParentWindow = parent;
            AddVmNamesToComboBox();
            mPerformanceSettingsFreshInstance.Init(false);
            mPerformanceSettingsCloneInstance.Init(true);

            // Only a maximum above 5 rebuilds the count lists. Otherwise the items they already
            // hold are kept.
            if (Oem.Instance.MaxBatchInstanceCreationCount > 5)
            {
                UpdateInstanceCreationCombobox(Oem.Instance.MaxBatchInstanceCreationCount);
            }

            // Resets both counts to the first item, which is 1 after a rebuild.
            mFreshInstanceCountCombobox.SelectedIndex = 0;
            mCloneInstanceCountCombobox.SelectedIndex = 0;
        }

        /// <summary>
        /// Each list gets its own ComboBoxItem because a WPF element can have only one parent. The
        /// Content is an int, which the click handlers turn back into a string and parse. For
        /// example, count 8 yields items 1 through 8 in both lists.
        /// </summary>
        private void UpdateInstanceCreationCombobox(int count)
        {
            mFreshInstanceCountCombobox.Items.Clear();
            mCloneInstanceCountCombobox.Items.Clear();
            for (int i = 1; i <= count; i++)
            {
                ComboBoxItem comboItem = new ComboBoxItem();
                comboItem.Content = i;
                mFreshInstanceCountCombobox.Items.Add(comboItem);

                ComboBoxItem cloneComboItem = new ComboBoxItem();
                cloneComboItem.Content = i;
                mCloneInstanceCountCombobox.Items.Add(cloneComboItem);
            }
        }

        /// <summary>
        /// Hides this control and the parent window's overlay grid together.
        /// </summary>
        private void CloseControl()
        {
            Visibility = Visibility.Collapsed;
            mParentWindow.mOverlayGrid.Visibility = Visibility.Collapsed;
        }

        private void Close_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloseControl();
        }

        private void FreshInstanceButton_Click(object sender, RoutedEventArgs e)
        {
            int result;
            // A selected item whose content does not parse as an int falls back to a count of 1.
            int count = int.TryParse((mFreshInstanceCountCombobox.SelectedValue as ComboBoxItem).Content.ToString(), out result) ? result : 1;
            // Computed once, so every instance in the batch gets the same engine settings.
            string engineSettings = mPerformanceSettingsFreshInstance.GetEngineSettings(true);
            // For example, a count of 3 predicts three names and starts three separate creations.
            for (int i = 0; i < count; i++)
            {
                AddInstanceMenuControlAndStartInstanceCreation(true, engineSettings: engineSettings);
            }
        }

        private void CloneInstanceButton_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the VM name stored by AddVmNamesToComboBox, not the display name.
            var selectedVm = ((ComboBoxItem)mCloneInstanceCombobox.SelectedItem).Tag.ToString();
            int result;
            int count = int.TryParse((mCloneInstanceCountCombobox.SelectedValue as ComboBoxItem).Content.ToString(), out result) ? result : 1;
            string engineSettings = mPerformanceSettingsCloneInstance.GetEngineSettings(false);

            // A running source VM blocks the whole batch. The user gets a popup and nothing is
            // created.
            if (!MultiInstanceManager.Instance.CheckIfInstanceRunning(selectedVm))
            {
                for (int i = 0; i < count; i++)
                {
                    AddInstanceMenuControlAndStartInstanceCreation(false, selectedVm, engineSettings);
                }
            }
            else
            {
                ShowInstanceRunningPopup();
            }
        }

        /// <summary>
        /// cloneFromVm is used only on the clone path. The fresh path records [engineSettings] and
        /// calls CreateNewInstance with the settings third and null fourth. The clone path records
        /// [source, engineSettings] and passes the source third and the settings fourth. The name
        /// is registered in the pending map before creation starts.
        /// </summary>
        internal void AddInstanceMenuControlAndStartInstanceCreation(bool isFresh, string cloneFromVm = "Android", string engineSettings = null)
        {

            string vmName = AddInstanceControl();

            if (!vmName.Equals("None"))
            {
                if (isFresh)
                {
                    MultiInstanceManager.sCreatingNewInstancesList.Add(vmName, new List<string>() { engineSettings });
                    MultiInstanceManager.Instance.CreateNewInstance(isFresh, vmName, engineSettings, null);
                }
                else
                {
                    MultiInstanceManager.sCreatingCloneInstancesList.Add(vmName, new List<string>() { cloneFromVm, engineSettings });
                    MultiInstanceManager.Instance.CreateNewInstance(isFresh, vmName, cloneFromVm, engineSettings);
                }
            }
        }

        /// <summary>
        /// Runs through the parent window's dispatcher, so it can be called off the UI thread.
        /// Because Invoke is synchronous and ShowDialog is modal, the caller waits until the user
        /// dismisses the single OK button.
        /// </summary>
        internal void ShowInstanceRunningPopup()
        {
            mParentWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                            BrilaLixUIBinding.Bind(customMessageWindow.TitleTextBlock, "STRING_CANNOT_CLONE_INSTANCE");
                            BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_SELECTED_INSTANCE_RUNNING_WHILE_CLONING");
                            customMessageWindow.AddButton(ButtonColors.Blue, "STRING_OK");
                            customMessageWindow.Owner = mParentWindow;
                            customMessageWindow.ShowDialog();
                        })
                    );
        }

        /// <summary>
        /// Closes the overlay before asking for the next VM id. For example, id 3 gives
        /// "Android_3", which is added to the parent window and returned for the creation calls.
        /// </summary>
        private string AddInstanceControl()
        {
            CloseControl();
            int VMID = Utils.GetVmIdToCreate();
            string vmName = string.Format("Android_{0}", VMID);
            Logger.Info(vmName + "predicted in AddInstanceControl");
            mParentWindow.AddInstance(vmName);
            return vmName;
        }

        /// <summary>
        /// Measures the whole text, trailing spaces included, with the block's own font. Text wider
        /// than 200 device-independent units gets a tooltip bound to that text; for example, a
        /// width of 250 adds one. Any failure is logged as a warning and the block is left
        /// unchanged.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                Typeface tf = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                FormattedText ft = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, tf, textBlock.FontSize, textBlock.Foreground);
                double textLength = ft.WidthIncludingTrailingWhitespace;
                if (textLength > 200)
                {
                    BrilaLixUIBinding.Bind(textBlock, textBlock.Text, FrameworkElement.ToolTipProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("Exception in textblock size changed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Toggles the fresh advanced-settings panel. Showing it brightens the label and shows the
        /// "collapse" image; hiding it dims the label and shows "expand".
        /// </summary>
        private void FreshInstanceAdvanceSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mPerformanceSettingsFreshInstance.Visibility == Visibility.Collapsed)
            {
                mPerformanceSettingsFreshInstance.Visibility = Visibility.Visible;
                BrilaLixUIBinding.BindColor(mFreshInstanceAdvanceSettingsText, TextBlock.ForegroundProperty, "ContextMenuItemForegroundColor");
                mFreshInstanceAdvanceSettingsImg.ImageName = "collapse";
            }
            else
            {
                mPerformanceSettingsFreshInstance.Visibility = Visibility.Collapsed;
                BrilaLixUIBinding.BindColor(mFreshInstanceAdvanceSettingsText, TextBlock.ForegroundProperty, "ContextMenuItemForegroundDimDimColor");
                mFreshInstanceAdvanceSettingsImg.ImageName = "expand";
            }
        }

        /// <summary>
        /// Same toggle as the fresh one, applied to the clone panel and its label and image.
        /// </summary>
        private void CloneInstanceAdvanceSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mPerformanceSettingsCloneInstance.Visibility == Visibility.Collapsed)
            {
                mPerformanceSettingsCloneInstance.Visibility = Visibility.Visible;
                BrilaLixUIBinding.BindColor(mCloneInstanceAdvanceSettingsText, TextBlock.ForegroundProperty, "ContextMenuItemForegroundColor");
                mCloneInstanceAdvanceSettingsImg.ImageName = "collapse";
            }
            else
            {
                mPerformanceSettingsCloneInstance.Visibility = Visibility.Collapsed;
                BrilaLixUIBinding.BindColor(mCloneInstanceAdvanceSettingsText, TextBlock.ForegroundProperty, "ContextMenuItemForegroundDimDimColor");
                mCloneInstanceAdvanceSettingsImg.ImageName = "expand";
            }
        }

        private void CloneInstanceCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {

                // Changes made in code, such as SelectedIndex = 0 in AddVmNamesToComboBox, happen
                // with the drop-down closed and no keyboard focus, and are ignored here. Only a
                // pick from the open list or by keys reloads the clone defaults.
                if (!comboBox.IsDropDownOpen && !comboBox.IsKeyboardFocusWithin)
                {
                    return;
                }
                try
                {
                    // An empty tag is skipped. Any exception is swallowed, so a failed lookup
                    // leaves the clone panel's current settings in place.
                    string guestOSName = (string)((ComboBoxItem)comboBox.SelectedItem).Tag;
                    if (!string.IsNullOrEmpty(guestOSName))
                    {
                        mPerformanceSettingsCloneInstance.ChangeDefaultCloneSettingForVM(guestOSName);
                    }
                }
                catch
                {
                }

            }
        }
        /// <summary>
        /// Runs only when the OEM flag is on and the user changed the count. A CPU/RAM selection at
        /// index 3 is never overridden. Counts up to 2 pick index 0 (default), 3 to 5 pick index 1
        /// (high) and 6 or more pick index 2 (max). For example, choosing 4 sets index 1 and passes
        /// HighPerformance to UpdateUserSelectedCPURAM.
        /// </summary>
        private void CloneInstanceCountCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Oem.Instance.ChangePerformanceSettingOnInstanceCountChange)
            {
                var comboBox = sender as ComboBox;
                // Requires an open drop-down or keyboard focus, so the SelectedIndex reset in Init
                // does not change the preset.
                if (comboBox != null && (comboBox.IsDropDownOpen || comboBox.IsKeyboardFocusWithin))
                {
                    int num;
                    if (mPerformanceSettingsCloneInstance.mCPURAMComboBox.SelectedIndex != 3
                        && int.TryParse(Convert.ToString((comboBox.SelectedItem as ComboBoxItem).Content), out num))
                    {
                        PerformanceSetting performanceSetting;
                        if (num <= 2)
                        {
                            mPerformanceSettingsCloneInstance.mCPURAMComboBox.SelectedIndex = 0;
                            performanceSetting = PerformanceSetting.DefaultPerformance;
                        }
                        else if (num >= 3 && num <= 5)
                        {
                            mPerformanceSettingsCloneInstance.mCPURAMComboBox.SelectedIndex = 1;
                            performanceSetting = PerformanceSetting.HighPerformance;
                        }
                        else
                        {
                            mPerformanceSettingsCloneInstance.mCPURAMComboBox.SelectedIndex = 2;
                            performanceSetting = PerformanceSetting.MaxPerformance;
                        }
                        mPerformanceSettingsCloneInstance.UpdateUserSelectedCPURAM(performanceSetting);
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same count-to-preset mapping as the clone handler, but to the fresh
        /// instance's performance panel.
        /// </summary>
        private void FreshInstanceCountCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Oem.Instance.ChangePerformanceSettingOnInstanceCountChange)
            {
                var comboBox = sender as ComboBox;
                if (comboBox != null && (comboBox.IsDropDownOpen || comboBox.IsKeyboardFocusWithin))
                {
                    int num;
                    if (mPerformanceSettingsFreshInstance.mCPURAMComboBox.SelectedIndex != 3
                        && int.TryParse(Convert.ToString((comboBox.SelectedItem as ComboBoxItem).Content), out num))
                    {
                        PerformanceSetting performanceSetting;
                        if (num <= 2)
                        {
                            mPerformanceSettingsFreshInstance.mCPURAMComboBox.SelectedIndex = 0;
                            performanceSetting = PerformanceSetting.DefaultPerformance;
                        }
                        else if (num >= 3 && num <= 5)
                        {
                            mPerformanceSettingsFreshInstance.mCPURAMComboBox.SelectedIndex = 1;
                            performanceSetting = PerformanceSetting.HighPerformance;
                        }
                        else
                        {
                            mPerformanceSettingsFreshInstance.mCPURAMComboBox.SelectedIndex = 2;
                            performanceSetting = PerformanceSetting.MaxPerformance;
                        }
                        mPerformanceSettingsFreshInstance.UpdateUserSelectedCPURAM(performanceSetting);
                    }
                }
            }
        }
    }
}
