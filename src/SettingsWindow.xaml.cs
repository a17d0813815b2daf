/*
 * Edits the CPU and RAM of one VM. The constructor prepares the performance control and loads that
 * VM's values into it. Save reads the control's engine settings JSON and writes cpu and ram to the
 * VM's registry entry, then closes. Closing removes this control from the parent window's settings
 * container and hides that container and the overlay.
 */
namespace BrilaLix.MultiInstanceManager
{
    using System.Windows;
    using System.Windows.Controls;
    using BrilaLix.Common;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml: the CPU and RAM of one instance.
    /// </summary>
    public partial class SettingsWindow : UserControl
    {
        private MainWindow mParentWindow;
        private string mVmName;

        public SettingsWindow(MainWindow parentWindow, string vmName, string selectedTab)
        {
            InitializeComponent();
            mParentWindow = parentWindow;
            mVmName = vmName;
            mPerformanceSettings.Init(true);
            mPerformanceSettings.ChangeDefaultCloneSettingForVM(vmName);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // JObject.Parse throws on text that is not JSON, and it does so before either value is
            // written.
            JObject engineSettings = JObject.Parse(mPerformanceSettings.GetEngineSettings(false));
            RegistryManager.Instance.Guest[mVmName].VCPUs = (int)engineSettings["cpu"];
            RegistryManager.Instance.Guest[mVmName].Memory = (int)engineSettings["ram"];
            // Saving closes through the same steps as the close button.
            CloseButton_Click(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mParentWindow.mInstanceSettingsControl.Children.Remove(this);
            mParentWindow.mInstanceSettingsControl.Visibility = Visibility.Collapsed;
            mParentWindow.mOverlayGrid.Visibility = Visibility.Collapsed;
        }
    }
}
