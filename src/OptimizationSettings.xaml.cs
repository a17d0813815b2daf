/*
 * A settings panel shown over the main window's overlay grid. Init loads options from
 * RegistryManager: window arrangement, batch start interval, tile column count, mute, FPS,
 * guidance and remembered window position. The user edits them through digit-only text boxes and a
 * 1–60 slider, and the save button writes them back. Init must run before any handler, because
 * close, cancel and save hide the overlay through the parent window stored there. Farm mode locks
 * the FPS slider and skips saving FPS, while the arrangement radio buttons write their mode as
 * soon as they are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrilaLix.Common;

namespace BrilaLix.MultiInstanceManager
{
    public partial class OptimizationSettings : UserControl
    {
        /// <summary>
        /// Slider bounds, applied to the slider in Init.
        /// </summary>
        int mMinFPS = 1;
        int mMaxFPS = 60;
        MainWindow mParentWindow;
        /// <summary>
        /// FPS chosen on the slider, truncated to an int; save writes this value, not the slider's.
        /// </summary>
        int mCurrentFPSSliderValue;
        int mStartInstanceInterval;
        /// <summary>
        /// Mute state last loaded or saved; save sends a mute request only when the checkbox
        /// differs from it.
        /// </summary>
        bool mCurrentMutedState;

        public OptimizationSettings()
        {
            InitializeComponent();
            mDisableAudioAdvantage.Text = String.Format("({0})", LocaleStrings.GetLocalizedString("STRING_REDUCES_CPU_USAGE", false));
            mStartIntervalMessage.Text = String.Format("{0} ({1})", LocaleStrings.GetLocalizedString("STRING_START_INTERVAL", false), LocaleStrings.GetLocalizedString("STRING_SECONDS", false));
        }

        internal void Init(MainWindow parent)
        {
            mParentWindow = parent;
            // Mode 0 selects spread; any other stored value selects overlay.
            if (RegistryManager.Instance.ArrangeWindowMode == 0)
            {
                mSpreadAlign.IsChecked = true;
            }
            else
            {
                mOverlayAlign.IsChecked = true;
            }
            mStartInstanceInterval = RegistryManager.Instance.BatchInstanceStartInterval;
            mStartInterval.Text = mStartInstanceInterval.ToString();
            mWindowRowNumber.Text = RegistryManager.Instance.TileWindowColumnCount.ToString();
            mDisableAudioCheckbox.IsChecked = RegistryManager.Instance.AreAllInstancesMuted;
            // Value is safe here because the checkbox was just set from a bool, so it is never
            // null.
            mCurrentMutedState = mDisableAudioCheckbox.IsChecked.Value;

            //Init FPS slider
            // Kept in the field as well as the slider, because saving writes this field rather
            // than reading the slider.
            mCurrentFPSSliderValue = RegistryManager.Instance.CommonFPS;
            mCurrentFPSSliderTextBlock.Text = mCurrentFPSSliderValue.ToString();
            // Minimum and Maximum are set before Value so a stored FPS above the default slider
            // maximum is not clamped to it; setting Value also raises Slider_ValueChanged, which
            // refreshes the field from the slider outside farm mode.
            mCustomFPSSlider.Minimum = mMinFPS;
            mCustomFPSSlider.Maximum = mMaxFPS;
            mCustomFPSSlider.Value = RegistryManager.Instance.CommonFPS;

            mDisableGameControlCheckbox.IsChecked = !RegistryManager.Instance.IsAutoShowGuidance;
            mRememberWindowPositionCheckbox.IsChecked = RegistryManager.Instance.IsRememberWindowPositionEnabled;

            // In farm mode the slider starts disabled, so FPS cannot be changed from this panel.
            if (RegistryManager.Instance.CurrentFarmModeStatus == false)
            {
                mCustomFPSSlider.IsEnabled = true;
            }
            else
            {
                mCustomFPSSlider.IsEnabled = false;
            }

        }

        private void Close_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            mParentWindow.mOverlayGrid.Visibility = Visibility.Hidden;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Outside farm mode the field and label follow the slider; e.g. a value of 29.7
            // becomes 29.
            if (RegistryManager.Instance.CurrentFarmModeStatus == false)
            {
                var slider = sender as Slider;
                mCurrentFPSSliderValue = (int)slider.Value;
                mCurrentFPSSliderTextBlock.Text = String.Format("{0}", mCurrentFPSSliderValue);
                e.Handled = true;
            }
            else
            {
                // In farm mode any change is undone by snapping the slider back to the number in
                // the label, which always holds an int written by this class.
                mCustomFPSSlider.IsEnabled = false;
                mCustomFPSSlider.Value = Int32.Parse(mCurrentFPSSliderTextBlock.Text);
            }
        }

        private void StartInterval_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that is not all digits and clears an earlier empty-input
            // marker as the user types.
            e.Handled = !IsTextAllowed(e.Text);
            mStartInterval.InputTextValidity = TextValidityOptions.ValidInput;
        }

        private void NumericTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is allowed only when it carries a string made entirely of digits; other data
            // formats are cancelled.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = (string)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text)) 
                { 
                    e.CancelCommand(); 
                }
            }
            else 
            { 
                e.CancelCommand(); 
            }
        }

        private void NumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Space is the only character whose corresponding key is used both in preview and textinput
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void WindowRowNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
            mWindowRowNumber.InputTextValidity = TextValidityOptions.ValidInput;
        }

        private bool IsTextAllowed(string text)
        {
            // The pattern needs at least one digit, so empty text is rejected too.
            Regex regex = new Regex("^[0-9]+$");
            return regex.IsMatch(text) && text.IndexOf(' ') == -1;
        }

        private void mCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            mParentWindow.mOverlayGrid.Visibility = Visibility.Hidden;
        }

        private void mSaveChangesButton_Click(object sender, RoutedEventArgs e)
        {
            // Stays 0 unless a required box is empty; the other settings are still saved in that
            // case, but the panel stays open.
            int validValuesEntered = 0;
            if (string.IsNullOrEmpty(mStartInterval.Text))
            {
                validValuesEntered = -1;
                mStartInterval.InputTextValidity = TextValidityOptions.EmptyInput;
            }
            else
            {
                // Input is limited to digits, so Parse succeeds unless the number exceeds
                // Int32.MaxValue. Writing it back normalises the text, e.g. "007" becomes "7".
                mStartInstanceInterval = Int32.Parse(mStartInterval.Text);
                mStartInterval.Text = mStartInstanceInterval.ToString();
                RegistryManager.Instance.BatchInstanceStartInterval = mStartInstanceInterval;
            }

            // FPS is saved only outside farm mode; each VM gets the common value in its guest
            // settings and boot parameters.
            if (RegistryManager.Instance.CurrentFarmModeStatus == false)
            {
                RegistryManager.Instance.CommonFPS = mCurrentFPSSliderValue;
                foreach (string VmName in RegistryManager.Instance.VmList)
                {
                    RegistryManager.Instance.Guest[VmName].FPS = mCurrentFPSSliderValue;
                    Utils.UpdateValueInBootParams("fps", RegistryManager.Instance.Guest[VmName].FPS.ToString(), VmName, true);
                    // Only running instances are sent a live FPS change; stopped ones pick up the
                    // boot parameter.
                    if (MultiInstanceManager.sRunningInstanceList.Contains(VmName))
                    {
                        Utils.SendChangeFPSToInstanceASync(VmName, Int32.MaxValue);
                    }
                }
            }

            // Mute is written and sent only when it changed, so saving without touching the
            // checkbox sends no request.
            if (mCurrentMutedState != mDisableAudioCheckbox.IsChecked.Value)
            {
                mCurrentMutedState = mDisableAudioCheckbox.IsChecked.Value;
                RegistryManager.Instance.AreAllInstancesMuted = mCurrentMutedState;
                SendMuteUnmuteToAllRunningInstances(mCurrentMutedState);
            }

            // The checkbox reads as "disable", so checked stores IsAutoShowGuidance as false.
            if (mDisableGameControlCheckbox.IsChecked == true)
            {
                RegistryManager.Instance.IsAutoShowGuidance = false;
            }
            else 
            {
                RegistryManager.Instance.IsAutoShowGuidance = true;
            }

            if (string.IsNullOrEmpty(mWindowRowNumber.Text))
            {
                validValuesEntered = -1;
                mWindowRowNumber.InputTextValidity = TextValidityOptions.EmptyInput;
            }
            else
            {
                RegistryManager.Instance.TileWindowColumnCount = Int32.Parse(mWindowRowNumber.Text);
            }

            RegistryManager.Instance.IsRememberWindowPositionEnabled = mRememberWindowPositionCheckbox.IsChecked.Value;

            // The panel closes only when both the interval and column boxes had text.
            if (validValuesEntered == 0)
            {
                this.Visibility = Visibility.Hidden;
                mParentWindow.mOverlayGrid.Visibility = Visibility.Hidden;
            }
        }

        private void SendMuteUnmuteToAllRunningInstances(bool muted)
        {
            // Sends one muteAllInstances request, through the first running instance, with the
            // flag as "True" or "False". Nothing is sent when no instance is running.
            if (MultiInstanceManager.sRunningInstanceList.Count > 0)
            {
                string vm = MultiInstanceManager.sRunningInstanceList[0];
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers["muteInstance"] = muted.ToString();
                HTTPUtils.SendRequestToClientAsync("muteAllInstances", headers, vm, 0, null, true, 1, 0);
            }
        }

        /// <summary>
        /// Writes the mode as soon as a radio button is checked, not on save, so cancel does not
        /// undo it.
        /// </summary>
        private void Align_Checked(object sender, RoutedEventArgs e)
        {
            if (mSpreadAlign.IsChecked.Value)
            {
                RegistryManager.Instance.ArrangeWindowMode = 0;
            }
            else
            {
                RegistryManager.Instance.ArrangeWindowMode = 1;
            }
        }

        private void MCustomFPSSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Checks farm mode again on each press, so the slider is enabled again if farm mode
            // ended after Init.
            if (RegistryManager.Instance.CurrentFarmModeStatus == true)
            {
                mCustomFPSSlider.IsEnabled = false;
            }
            else
            {
                mCustomFPSSlider.IsEnabled = true;
            }
        }
    }
}
