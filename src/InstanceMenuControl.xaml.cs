/*
 * A list row for one virtual machine instance shows its display name and state, and offers start,
 * stop, delete, rename, shortcut, settings and disk cleanup actions. InitProperties picks and
 * stores the display name, then calls InitInstanceState. That starts a background watcher thread
 * and stores it in the parent window's dictionary under the VM name, and DeleteInstance later
 * aborts and removes it. The watcher learns whether the client runs by whether it can create a
 * named mutex as owner, and reports through UpdateState, which switches to the UI thread. The
 * checkbox handlers share a flag on the parent window so that events raised while they run are
 * ignored.
 */
namespace BrilaLix.MultiInstanceManager
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.IO;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    using BrilaLix.Common;
    using System.Windows.Threading;
    using System.Threading;
    using System.Linq;

    /// <summary>
    /// Interaction logic for InstanceMenuControl.xaml
    /// </summary>
    public partial class InstanceMenuControl : UserControl
    {
        #region Variables
        /// <summary>
        /// Owner window, set only by the two-argument constructor. The parameterless constructor
        /// leaves it null, yet InitInstanceState, the dialogs and the checkbox handlers all
        /// dereference it.
        /// </summary>
        public MainWindow ParentWindow = null;

        private string mVmName = string.Empty;
        private bool mIsChecked = false;

        private string mInstanceDisplayName = string.Empty;
        /// <summary>
        /// The name held when editing began. LostFocus restores it if the box is left empty and
        /// passes it as the old name for the shortcut rename.
        /// </summary>
        private string mLastVmDisplayName = string.Empty;

        /// <summary>
        /// UpdateState writes this on the UI thread together with the view, while the
        /// CurrentInstanceState setter writes it without touching the view.
        /// </summary>
        internal InstanceState mCurrentState;

        #endregion Variables

        #region Instance State
        public enum InstanceState
        {
            Stopped,
            Running,
            Deleting,
            Stopping,
            Creating
        }
        #endregion

        #region Properties
        public string VmName
        {
            get { return mVmName; }
            set
            {
                mVmName = value;
                // Only the exact, case-sensitive name "Android" hides the delete and edit icons,
                // unlike InitProperties, which ignores case. Nothing here shows them again.
                if(mVmName == "Android")
                {
                    mDeleteInstance.Visibility = Visibility.Hidden;
                    mEditInstance.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool IsChecked
        {
            get { return mIsChecked; }
            set { mIsChecked = value; }
        }

        public string InstanceDisplayName
        {
            get { return mInstanceDisplayName; }
            set
            {
                mInstanceDisplayName = value;
                // Keeps the text box in step with the field; InstanceName_LostFocus writes the
                // field alone because the box already holds the text.
                mInstanceName.Text = value;
            }
        }

        public InstanceState CurrentInstanceState
        {
            get { return mCurrentState; }
            set { mCurrentState = value; }
        }

        #endregion Properties

        public InstanceMenuControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so InitializeComponent has created mDeleteInstance and mEditInstance
        /// before the VmName setter touches them.
        /// </summary>
        public InstanceMenuControl(MainWindow window, string vmName) : this()
        {
            ParentWindow = window;
            VmName = vmName;
        }
        #region Init methods

        internal void InitProperties()
        {
            // Computed before any branch, so it runs for "Android" too, where the number goes
            // unused. A VM whose id is 3 gets the product display name plus " 3".
            int instanceNumber = Convert.ToInt32(Utils.GetVmIdFromVmName(VmName));
            // Instance Name
            if (RegistryManager.Instance.VmList.Contains(VmName))
            {
                // An empty stored name is replaced by the default and written back, so later reads
                // of Guest find a name.
                if (string.IsNullOrEmpty(RegistryManager.Instance.Guest[VmName].DisplayName))
                {
                    if (string.Equals(VmName, "Android", StringComparison.InvariantCultureIgnoreCase))
                    {
                        InstanceDisplayName = Strings.ProductDisplayName;
                    }
                    else
                    {
                        InstanceDisplayName = Strings.ProductDisplayName + " " + instanceNumber;
                    }
                    // Setting InstanceDisplayName first means the registry receives the same text
                    // the box now shows.
                    RegistryManager.Instance.Guest[VmName].DisplayName = InstanceDisplayName;
                }
                else
                {
                    InstanceDisplayName = RegistryManager.Instance.Guest[VmName].DisplayName;
                }
            }
            else
            {
                // A VM not yet in VmList gets only a default name with nothing stored. It is
                // subscribed to UpdateDisplayName so the manager can store the name later, and
                // DeleteInstance unsubscribes it.
                if (string.Equals(VmName, "Android", StringComparison.InvariantCultureIgnoreCase))
                {
                    InstanceDisplayName = Strings.ProductDisplayName;
                }
                else
                {
                    InstanceDisplayName = Strings.ProductDisplayName + " " + instanceNumber;
                }
                MultiInstanceManager.Instance.UpdateDisplayName += SetInstanceName;
            }

            IsChecked = false;

            // Instance State
            InitInstanceState();

        }

        internal void InitInstanceState()
        {
            // Creating is shown for a VM not yet listed, and the watcher started next may replace
            // it with Running or Stopped.
            if (!RegistryManager.Instance.VmList.Contains(mVmName))
            {
                UpdateState(InstanceState.Creating);
            }
            // The indexer replaces any entry already stored under this name, and DeleteInstance
            // finds the watcher here to abort it.
            ParentWindow.sDictForWaitingThreads[mVmName] = UpdateStateBasedOnClientRunning(
                        Strings.GetClientInstanceLockName(mVmName));
        }

        #endregion

        #region Button click methods
        public void DeleteInstance_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Invoke runs synchronously and ShowDialog is modal. Only the red Delete button calls
            // DeleteInstance; Cancel and the close button do nothing else.
            ParentWindow.Dispatcher.Invoke(new Action(() =>
            {
                CustomMessageWindow window = new CustomMessageWindow();
                window.TitleTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_DELETE_INSTANCE", false);
                window.BodyTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_DELETE_CONFIRMATION", false);
                window.AddButton(ButtonColors.Red, "STRING_DELETE", (o, e1) =>
                {
                    DeleteInstance();
                }, null);
                window.AddButton(ButtonColors.White, "STRING_CANCEL");
                window.CloseButtonHandle();
                window.Owner = ParentWindow;
                window.ShowDialog();
            }));
        }

        public void DeleteInstance()
        {
            // Deleting is shown and the name added to the deleting list before the manager deletes
            // the VM. The watcher is then stopped so it can no longer overwrite the view.
            UpdateState(InstanceState.Deleting);
            MultiInstanceManager.sDeletingInstancesList.Add(mVmName);
            MultiInstanceManager.Instance.DeleteInstance(mVmName);
            // Abort raises a ThreadAbortException inside the watcher, which its outer catch logs
            // before the thread ends.
            ParentWindow.sDictForWaitingThreads[mVmName].Abort();
            ParentWindow.sDictForWaitingThreads.Remove(mVmName);
            MultiInstanceManager.Instance.UpdateDisplayName -= SetInstanceName;
        }

        private void EditInstanceName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Enters edit mode and records the current name so LostFocus can fall back to it and
            // report it as the old shortcut name.
            mInstanceName.IsReadOnly = false;
            mLastVmDisplayName = mInstanceDisplayName;
            mInstanceName.Focus();
        }

        // SAVE THE INSTANCE NAME HERE
        private void InstanceName_LostFocus(object sender, RoutedEventArgs e)
        {
            // A box that was never put in edit mode holds no change to save.
            if (mInstanceName.IsReadOnly)
            {
                return;
            }
            // Empty text falls back to the name from before the edit, so a cleared box does not
            // store a blank name when one existed.
            if (string.IsNullOrEmpty(mInstanceName.Text))
            {
                mInstanceName.Text = mLastVmDisplayName;
            }
            // Stored under VmName before the field is updated. SetInstanceName indexes Guest
            // directly with that name.
            SetInstanceName(VmName, mInstanceName.Text);
            mInstanceDisplayName = mInstanceName.Text;
            mInstanceName.IsReadOnly = true;
            // The shortcut is renamed only when the text really changed. Editing "Main" to "Work"
            // passes the old name "Main" with VmName.
            if (!string.IsNullOrEmpty(mInstanceName.Text))
            {
                if (mLastVmDisplayName != mInstanceName.Text)
                {
                    MultiInstanceManager.Instance.UpdateInstanceShortcutName(mLastVmDisplayName, VmName);
                }
            }
        }

        /// <summary>
        /// Public with a (vmName, name) signature because it also serves as the UpdateDisplayName
        /// handler added in InitProperties.
        /// </summary>
        public void SetInstanceName(string vmName, string name)
        {
            RegistryManager.Instance.Guest[vmName].DisplayName = name;
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // No state is set here; the watcher shows Running once it finds the client holding its
            // mutex.
            MultiInstanceManager.Instance.RunInstance(mVmName);
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.Dispatcher.Invoke(new Action(() =>
            {
                CustomMessageWindow window = new CustomMessageWindow();
                window.TitleTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_INSTANCE_CLOSE_TITLE", false);
                window.BodyTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_CLOSE_CONFIRMATION", false);
                window.AddButton(ButtonColors.Red, "STRING_CLOSE", (o, e1) =>
                {
                    StopInstance();
                }, null);
                window.AddButton(ButtonColors.White, "STRING_NO");
                window.CloseButtonHandle();
                window.Owner = ParentWindow;
                window.ShowDialog();
            }));            
        }

        private void StopInstance()
        {
            // Only instances the watcher has put in the running list are stopped, and any other is
            // ignored without a message. Stopping stays shown until the watcher sees the mutex
            // released and sets Stopped.
            if (MultiInstanceManager.sRunningInstanceList.Contains(mVmName))
            {
                UpdateState(InstanceState.Stopping);
                MultiInstanceManager.Instance.StopInstance(mVmName);
            }
        }


        private void AddInstanceShortcut_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog appears only on success; a failed shortcut gives no message here.
            bool success = MultiInstanceManager.Instance.CreateInstanceShortcut(mVmName);
            if (success)
            {
                ParentWindow.Dispatcher.Invoke(new Action(() =>
                {
                    CustomMessageWindow window = new CustomMessageWindow();
                    window.TitleTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_SHORTCUT_CREATED", false);
                    window.BodyTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_SHORTCUT_ADDED_SUCCESS", false);
                    window.AddButton(ButtonColors.Blue, "STRING_CONFIRM");
                    window.CloseButtonHandle();
                    window.Owner = ParentWindow;
                    window.ShowDialog();
                }));
            }
        }


        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            BrilaLixUIBinding.BindColor(mMainBorder, Control.BackgroundProperty, "ContextMenuItemBackgroundHoverColor");
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // If the pointer is still over the border, the hover color is bound again instead of
            // cleared.
            if (!mMainBorder.IsMouseOver)
            {
                mMainBorder.Background = Brushes.Transparent;
            }
            else
            {
                BrilaLixUIBinding.BindColor(mMainBorder, Control.BackgroundProperty, "ContextMenuItemBackgroundHoverColor");
            }
        }


        /// <summary>
        /// Updates the state for the instance based on whether the corresponding Player is running or not
        /// </summary>
        /// <param name="lockName"></param>
        internal Thread UpdateStateBasedOnClientRunning(string lockName)
        {
            // Loops forever: it probes the mutex, then either blocks until the client lets go
            // (running case) or blocks on a named event (stopped case), and re-probes one second
            // later.
            Thread updateThread = new Thread(new ThreadStart(() =>
            {
                bool owned = false;
                Mutex clientMutex = null;
                EventWaitHandle handle = null;
                try
                {
                    while (true)
                    {
                        Logger.Info("Checking vm state of vm: " + lockName);
                        // Creating the named mutex as initial owner probes for the client. A false
                        // owned means another holder has it, so the client runs; a true owned
                        // means none did.
                        clientMutex = new Mutex(true, lockName, out owned);
                        Logger.Info(" Checking Owned = " + owned.ToString());
                        if (!owned)
                        {
                            UpdateState(InstanceState.Running);
                            // The list guard means only the first detection adds the name and
                            // shows the stop-all button.
                            if (!MultiInstanceManager.sRunningInstanceList.Contains(mVmName))
                            {
                                MultiInstanceManager.sRunningInstanceList.Add(mVmName);
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ParentWindow.mStopAllInstanceButton.Visibility = Visibility.Visible;
                                }));
                            }
                            try
                            {
                                // Blocks until the client releases the mutex, after which this
                                // thread owns it.
                                owned = clientMutex.WaitOne(Timeout.Infinite);
                            }
                            catch (AbandonedMutexException es)
                            {
                                // AbandonedMutexException means the holder ended without
                                // releasing; the wait still grants ownership, so owned is set true
                                // for the release below.
                                owned = true;
                                Logger.Warning("Could not check if vm is running." + es.Message);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Could not check if vm is running." + ex.Message);
                            }
                            //The client has closed, update the state and try to reacquire the lock(which means
                            //client has closed).
                            MultiInstanceManager.sRunningInstanceList.Remove(mVmName);
                            UpdateState(InstanceState.Stopped);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // The stop-all button is collapsed only when no instance remains.
                                // With two running and one closing, it stays visible.
                                if (0 == MultiInstanceManager.sRunningInstanceList.Count)
                                {
                                    ParentWindow.mStopAllInstanceButton.Visibility = Visibility.Collapsed;
                                }
                            }));
                        }
                        else
                        {
                            //To avoid vm being reported as closed.
                            if (clientMutex != null)
                            {
                                // Ownership was only a probe, so it is given up before waiting,
                                // leaving the name free for the client.
                                clientMutex.ReleaseMutex();
                                clientMutex.Close();
                                clientMutex = null;
                            }

                            string eventName = Utils.GetMultiInstanceEventName(mVmName);
                            if (handle == null)
                            {
                                // Created once and reused on every pass. Auto-reset means each
                                // signal releases one wait and resets itself, and the name lets
                                // another process signal the same event.
                                handle = new EventWaitHandle(false, EventResetMode.AutoReset,
                                    eventName);
                            }
                            Logger.Info("Waiting for signal from " + mVmName);
                            // Blocks until the event is signaled, then the loop sleeps and probes
                            // the mutex again.
                            handle.WaitOne();
                        }
                        if (clientMutex != null)
                        {
                            clientMutex.ReleaseMutex();
                            clientMutex.Close();
                            clientMutex = null;
                        }
                        // One-second pause between probes after each state change or signal.
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception e2)
                {
                    // Any exception ends the watcher for good, including the abort issued by
                    // DeleteInstance. The mutex is let go here, when this thread owns it, so it is
                    // not left held by this process. An abort during the wait leaves it unowned.
                    Logger.Error("Exception in updating state based on the player running: " + e2.ToString());
                    if (clientMutex != null)
                    {
                        if (owned)
                        {
                            clientMutex.ReleaseMutex();
                        }
                        clientMutex.Close();
                        clientMutex = null;
                    }
                }
            }));
            // A background thread does not keep the process alive when the application exits.
            updateThread.IsBackground = true;
            updateThread.Start();
            return updateThread;
        }

        /// <summary>
        /// Method to update the view depending on the state
        /// </summary>
        /// <param name="state"></param>
        internal void UpdateState(InstanceState state)
        {
            // Invoke is synchronous, so the watcher thread waits here until the view is updated,
            // and calls from any thread end up on the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                mCurrentState = state;
                // Running shows only the stop button and hides the options panel, so settings and
                // delete are unreachable while the client runs.
                if (state == InstanceState.Running)
                {
                    BrilaLixUIBinding.Bind(mStatus, "STRING_RUNNING", "");
                    mStopButton.Visibility = Visibility.Visible;
                    mStartButton.Visibility = Visibility.Collapsed;
                    mOptionsPanel.Visibility = Visibility.Hidden;
                }
                // Stopped is the only state that shows both the start button and the options
                // panel.
                if (state == InstanceState.Stopped)
                {
                    BrilaLixUIBinding.Bind(mStatus, "STRING_STOPPED", "");
                    mStopButton.Visibility = Visibility.Collapsed;
                    mStartButton.Visibility = Visibility.Visible;
                    mOptionsPanel.Visibility = Visibility.Visible;
                }
                // Deleting, Stopping and Creating hide all three controls alike and differ only in
                // the status text.
                if (state == InstanceState.Deleting)
                {
                    BrilaLixUIBinding.Bind(mStatus, "STRING_DELETING", "");
                    mOptionsPanel.Visibility = Visibility.Hidden;
                    mStopButton.Visibility = Visibility.Hidden;
                    mStartButton.Visibility = Visibility.Hidden;
                }
                if (state == InstanceState.Stopping)
                {
                    BrilaLixUIBinding.Bind(mStatus, "STRING_STOPPING", "");
                    mOptionsPanel.Visibility = Visibility.Hidden;
                    mStopButton.Visibility = Visibility.Hidden;
                    mStartButton.Visibility = Visibility.Hidden;
                }
                if (state == InstanceState.Creating)
                {
                    BrilaLixUIBinding.Bind(mStatus, "STRING_CREATING", "");
                    mOptionsPanel.Visibility = Visibility.Hidden;
                    mStopButton.Visibility = Visibility.Hidden;
                    mStartButton.Visibility = Visibility.Hidden;
                }
            }));
            
        }

        #endregion

        #region Check Box methods

        private void InstanceCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is set around ToggleSelectAllCheckbox, so Checked or Unchecked events
            // raised inside that call return here at once.
            if (ParentWindow.mStopEventFromPropagatingFurther)
            {
                return;
            }
            ParentWindow.mStopEventFromPropagatingFurther = true;
            IsChecked = true;
            // The Contains check keeps each VM name in the selection list at most once.
            if (!ParentWindow.mSelectedInstancesList.Contains(VmName))
            {
                ParentWindow.mSelectedInstancesList.Add(VmName);
            }

            ParentWindow.ToggleSelectAllCheckbox();
            ParentWindow.mStopEventFromPropagatingFurther = false;
            // Runs after the flag is cleared, so events it raises reach these handlers normally.
            ParentWindow.ToggleBatchOptionsVisibilty();
        }

        private void InstanceCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if(ParentWindow.mStopEventFromPropagatingFurther)
            {
                return;
            }
            ParentWindow.mStopEventFromPropagatingFurther = true;
            IsChecked = false;
            // Removing only when present tolerates an uncheck for a name the list never held.
            if (ParentWindow.mSelectedInstancesList.Contains(VmName))
            {
                ParentWindow.mSelectedInstancesList.Remove(VmName);
            }
            ParentWindow.ToggleSelectAllCheckbox();
            ParentWindow.mStopEventFromPropagatingFurther = false;
            ParentWindow.ToggleBatchOptionsVisibilty();
        }
        #endregion        

        #region SETTINGS

        private void Settings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The settings view is hosted in the parent's settings panel behind its overlay;
            // nothing in this handler removes it again.
            SettingsWindow window = new SettingsWindow(ParentWindow, mVmName, "");
            ParentWindow.mOverlayGrid.Visibility = Visibility.Visible;
            ParentWindow.mInstanceSettingsControl.Children.Add(window);
            ParentWindow.mInstanceSettingsControl.Visibility = Visibility.Visible;
        }
        #endregion

        private void DiskCleanUp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // For VmName "Android" the argument becomes "-vmname:Android".
            string argList = string.Format("-vmname:{0}", VmName);
            MultiInstanceManager.Instance.StartDiskCleanUp(argList);
        }

        private void mInstanceName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Text))
            {
                // Only the first character of the typed text is checked. A character that
                // Path.GetInvalidFileNameChars lists, such as '?' on Windows, is marked handled
                // and not inserted.
                e.Handled = Path.GetInvalidFileNameChars().Contains(e.Text[0]);
            }
        }
    }
}
