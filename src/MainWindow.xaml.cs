/*
 * Shows one InstanceMenuControl row for each VM name in the registry's VmList, and keeps the names
 * of the selected rows in mSelectedInstancesList, which drives the select-all checkbox, the batch
 * panel and batch start and stop. MultiInstanceManager's events reach the rows through
 * Dispatcher.Invoke, so the panel is changed on the UI thread whichever thread raises them. Batch
 * start runs on a background thread, while stopping only asks the manager to stop each running VM.
 */
namespace BrilaLix.MultiInstanceManager
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using BrilaLix.Common;

    /// <summary>
    /// Interaction logic for MainWindow.xaml: one InstanceMenuControl row for each instance.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Variables
        /// <summary>
        /// The rows keep their watcher threads here, by VM name.
        /// </summary>
        internal Dictionary<string, Thread> sDictForWaitingThreads = new Dictionary<string, Thread>();
        /// <summary>
        /// True only while SelectAllInstances sets checkboxes from code. The select-all Checked and
        /// Unchecked handlers test it so that they do not call SelectAllInstances again.
        /// </summary>
        internal bool mStopEventFromPropagatingFurther = false;
        /// <summary>
        /// Batch start goes through these names in this order. SelectAllInstances rebuilds the
        /// list, so after that call each row's name appears once.
        /// </summary>
        internal List<string> mSelectedInstancesList = new List<string>();
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            MultiInstanceManager.Instance.UpdateDisplayName += MultiInstanceManager_UpdateDisplayName;
            MultiInstanceManager.Instance.InstanceDeleted += MultiInstanceManager_InstanceDeleted;
            foreach (string vmName in RegistryManager.Instance.VmList)
            {
                AddInstance(vmName);
            }
        }

        /// <summary>
        /// Built anew from the panel's children on each read, skipping any child that is not an
        /// InstanceMenuControl, so rows added or removed since are reflected.
        /// </summary>
        private IEnumerable<InstanceMenuControl> Rows
        {
            get { return mInstancesPanel.Children.OfType<InstanceMenuControl>(); }
        }

        internal void AddInstance(string vmName)
        {
            InstanceMenuControl row = new InstanceMenuControl(this, vmName);
            mInstancesPanel.Children.Add(row);
            row.UpdateState(InstanceMenuControl.InstanceState.Stopped);
            row.InitProperties();
        }

        private void MultiInstanceManager_UpdateDisplayName(string vmName, string displayName)
        {
            // First throws InvalidOperationException when no row has vmName. Invoke blocks the
            // raising thread until the row is updated.
            Dispatcher.Invoke(() => Rows.First(row => row.VmName == vmName).UpdateState(InstanceMenuControl.InstanceState.Stopped));
        }

        private void MultiInstanceManager_InstanceDeleted(string vmName)
        {
            Dispatcher.Invoke(() =>
            {
                // First finishes before Remove, so the panel is not changed while Rows is
                // enumerated. When the deleted name was the last selected one, the batch panel
                // collapses.
                mInstancesPanel.Children.Remove(Rows.First(row => row.VmName == vmName));
                mSelectedInstancesList.Remove(vmName);
                ToggleBatchOptionsVisibilty();
            });
        }

        #region Selection
        /// <summary>
        /// The select-all checkbox shows checked when every row is selected.
        /// </summary>
        internal void ToggleSelectAllCheckbox()
        {
            // Children.Count counts every panel child, not only rows. With 3 rows, 3 selected
            // gives checked and 2 gives unchecked; no rows gives checked. Changing IsChecked
            // raises the handlers below.
            mSelectAllCheckbox.IsChecked = mSelectedInstancesList.Count == mInstancesPanel.Children.Count;
        }

        internal void ToggleBatchOptionsVisibilty()
        {
            mBatchOptionsPanel.Visibility = mSelectedInstancesList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SelectAllCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // ToggleSelectAllCheckbox sets this checkbox from code with the flag set.
            if (!mStopEventFromPropagatingFurther)
            {
                SelectAllInstances(true);
            }
        }

        private void SelectAllCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!mStopEventFromPropagatingFurther)
            {
                SelectAllInstances(false);
            }
        }

        /// <summary>
        /// Checks or unchecks every row with the flag set, so that the rows' handlers return at
        /// once, and fills the selection here.
        /// </summary>
        private void SelectAllInstances(bool isChecked)
        {
            mStopEventFromPropagatingFurther = true;
            // Clearing first means the list ends up empty when unchecking, or holding each row's
            // name once, in panel order, when checking.
            mSelectedInstancesList.Clear();
            foreach (InstanceMenuControl row in Rows)
            {
                row.mInstanceCheckbox.IsChecked = isChecked;
                row.IsChecked = isChecked;
                if (isChecked)
                {
                    mSelectedInstancesList.Add(row.VmName);
                }
            }
            mStopEventFromPropagatingFurther = false;
            ToggleBatchOptionsVisibilty();
        }
        #endregion

        #region Button click methods
        /// <summary>
        /// Starts the selected instances one after another, BatchInstanceStartInterval seconds
        /// apart, off the UI thread.
        /// </summary>
        private void BatchStartButton_Click(object sender, RoutedEventArgs e)
        {
            // The worker thread gets a copy, so later selection changes on the UI thread do not
            // reach it. The interval is read once. With 3 names and 5 seconds, starts happen at 0,
            // 5 and 10 seconds and the thread ends at 15. As a background thread, it stops when
            // the application exits.
            List<string> vmNames = new List<string>(mSelectedInstancesList);
            int interval = RegistryManager.Instance.BatchInstanceStartInterval;
            new Thread(() =>
            {
                foreach (string vmName in vmNames)
                {
                    MultiInstanceManager.Instance.RunInstance(vmName);
                    Thread.Sleep(interval * 1000);
                }
            }) { IsBackground = true }.Start();
        }

        private void BatchStopButton_Click(object sender, RoutedEventArgs e)
        {
            StopInstances(mSelectedInstancesList);
        }

        private void StopAllInstanceButton_Click(object sender, RoutedEventArgs e)
        {
            StopInstances(MultiInstanceManager.sRunningInstanceList);
        }

        private static void StopInstances(IEnumerable<string> vmNames)
        {
            // Only names in sRunningInstanceList are stopped, so selected VMs that are not running
            // are skipped. ToList fixes the names before any quit request goes out.
            foreach (string vmName in vmNames.Where(MultiInstanceManager.Instance.CheckIfInstanceRunning).ToList())
            {
                MultiInstanceManager.Instance.StopInstance(vmName);
            }
        }

        private void NewInstanceButton_Click(object sender, RoutedEventArgs e)
        {
            mCreateNewInstanceControl.Init(this);
            mCreateNewInstanceControl.Visibility = Visibility.Visible;
            mOverlayGrid.Visibility = Visibility.Visible;
        }

        private void OptimizationSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            mOptimizationSettings.Init(this);
            mOptimizationSettings.Visibility = Visibility.Visible;
            mOverlayGrid.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
