/*
 * Shows and edits the selected channel's output level, delay, phase, mute and delay bypass through
 * two rotary knobs and three buttons, reading every value from the DSPDevice singleton. Each
 * update method reads DSPDevice.SelectedChannel and SelectedSetup, and when
 * setup.areChangesAllowed() is false it switches to the Free fields and a different knob range.
 * Knob and button handlers never set the widgets themselves: they call DSPDevice change methods,
 * and the panel redraws when DSPDevice raises changeEvent. Device, theme and culture observers are
 * attached on Loaded and removed on Unloaded, so refreshes happen only between those two events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using Help = DaldeLor.Help;
using Logic = DaldeLor.Logic;


namespace ELTETO.Graphic.Panels
{
    /// <summary>
    /// Lógica de interacción para TuningOutLevelPhaseDelay.xaml
    /// </summary>
    public partial class TuningOutLevelPhaseDelay : UserControl
    {
        /// <summary>
        /// Widget handlers are wired here rather than in Loaded, so they are attached exactly once
        /// even if the control is loaded and unloaded several times.
        /// </summary>
        public TuningOutLevelPhaseDelay()
        {
            InitializeComponent();

            // SET DELEGATES
            phaseButton.Title = "180°";
            // The phase button shows a fixed caption that is not localized; updateLabels never
            // rewrites it.
            phaseButton.clickEvent += new RoundedButtonClickEvent(PhaseButton_clickEvent);
            mutingButton.clickEvent += new RoundedButtonClickEvent(MutingButton_clickEvent);
            delayBypassButton.clickEvent += new RoundedButtonClickEvent(DelayBypassButton_clickEvent);
            outLevelKnob.rotationEvent += new RotaryKnobDidRotate(OutLevelKnob_rotationEvent);
            delayKnob.rotationEvent += new RotaryKnobDidRotate(DelayKnob_rotationEvent);
        }

        /// <summary>
        /// Detaches from the three singletons, which would otherwise keep a reference to this panel
        /// and keep calling its update methods after it leaves the tree. Removing a freshly built
        /// delegate works because delegates compare equal by target and method.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Must mirror the handler added in UserControl_Loaded; a mismatch here would leave the
            // old subscription active.
            Help.DSPCultures.GetInstance().cultureChangeEvent -= new DSPCultureDidChange(this.TuningOutLevelPhaseDelayPanel_cultureChangeEvent);
            Logic.DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);
            Help.ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(TuningOutLevelPhaseDelayPanel_changeEvent);
        }

        /// <summary>
        /// Fills labels, colours and values first and subscribes afterwards, so every widget
        /// already shows current data before the first change notification arrives.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // TRANSLATION
            updateLabels();

            // THEME
            updateTheme();

            // UPDATE PANEL
            updateOutLevel();
            // Every update method returns early when no channel is selected, leaving that widget
            // as it was.
            updateDelay();
            updatePhase();
            updateMuting();
            updateDelayBypass();

            // SET OBSERVERS
            Help.DSPCultures.GetInstance().cultureChangeEvent += new DSPCultureDidChange(this.TuningOutLevelPhaseDelayPanel_cultureChangeEvent);
            // DSPDevice may raise this from any thread; DSPDevice_changeEvent marshals the work
            // back to the UI thread.
            Logic.DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);
            Help.ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(TuningOutLevelPhaseDelayPanel_changeEvent);

            // Icons are set on every load; NotSelected and Selected each get their own image, and
            // Disabled is given none here.
            mutingButton.setIconForState(new BitmapImage(new Uri("/Resources/speaker_icon_off.png", UriKind.Relative)), ButtonState.NotSelected);
            mutingButton.setIconForState(new BitmapImage(new Uri("/Resources/speaker_icon_on.png", UriKind.Relative)), ButtonState.Selected);
            delayBypassButton.setIconForState(new BitmapImage(new Uri("/Resources/delay_icon_off.png", UriKind.Relative)), ButtonState.NotSelected);
            delayBypassButton.setIconForState(new BitmapImage(new Uri("/Resources/delay_icon_on.png", UriKind.Relative)), ButtonState.Selected);

        }

        #region THEME

        /// <summary>
        /// Rebuilds the background image and the text colours for the theme currently reported by
        /// ThemeMonitor.
        /// </summary>
        private void updateTheme()
        {
            Theme current = Help.ThemeMonitor.GetInstance().CurrentTheme;

            // The background file name is the base name plus the suffix returned by
            // stringCurrentTheme, so each theme needs its own image under Resources.
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_vol_level_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            // Only Day and Night are handled; any other theme value leaves the text brushes as
            // they were.
            switch (current)
            {
                case Theme.Day:
                    outLevelValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    delayValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    outLevelBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    delayBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontDay);
                    break;
                case Theme.Night:
                    outLevelValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    delayValueBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    outLevelBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    delayBlock.Foreground = new SolidColorBrush(Constants.kEltarenColorFontNight);
                    break;
            }

        }

        #endregion

        #region LOCALIZATION

        /// <summary>
        /// Each call passes the lookup key and the text to use when no translation is found; it is
        /// rerun on every culture change.
        /// </summary>
        private void updateLabels()
        {
            outLevelBlock.Text = LocalizerStrings.LocalizeString("Out level", "Out level");
            delayBlock.Text = LocalizerStrings.LocalizeString("Delay", "Delay");
        }

        #endregion

        #region DATA

        /// <summary>
        /// Phase 0 shows the button as Selected and any other value as NotSelected; while changes
        /// are not allowed the button is disabled whatever the phase.
        /// </summary>
        private void updatePhase()
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            if (selectedChannel == null) return;
            Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
            // Unlike the other update methods, this one reads SelectedSetup without a null check,
            // so it relies on a setup always being present.
            if (setup.areChangesAllowed())
                phaseButton.State = (selectedChannel.Phase == 0 ? ButtonState.Selected : ButtonState.NotSelected);
            else
                phaseButton.State = ButtonState.Disabled;
        }

        /// <summary>
        /// Mute is shown the same way whether or not changes are allowed; the button is never
        /// disabled here.
        /// </summary>
        public void updateMuting()
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            if (selectedChannel == null) return;
            mutingButton.State = (selectedChannel.Mute ? ButtonState.Selected : ButtonState.NotSelected);
        }

        /// <summary>
        /// Refreshes the knob position first and then the numeric text; both read the same field
        /// chosen by areChangesAllowed.
        /// </summary>
        private void updateOutLevel()
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            if (selectedChannel == null) return;
            updateOutLevelController();
            updateOutLevelDisplay();
        }

        /// <summary>
        /// Skipped while the user drags the knob, so a device echo cannot yank the knob away from
        /// the pointer mid-drag.
        /// </summary>
        private void updateOutLevelController()
        {
            if (!outLevelKnob.IsDragging())
            {
                Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
                Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
                // The knob spans 60 steps and Tick is the level shifted by +60, so level -60 sits
                // at tick 0 and level 0 at tick 60; for example, level -20 gives tick 40.
                outLevelKnob.Ticks = 60;
                // When changes are allowed the knob follows OutputLevel, otherwise it follows
                // FreeOutputLevel.
                if (setup.areChangesAllowed())
                    outLevelKnob.Tick = selectedChannel.OutputLevel - (-60);
                else
                    outLevelKnob.Tick = selectedChannel.FreeOutputLevel - (-60);
            }
        }

        /// <summary>
        /// Level units are half decibels, so the value is halved for display, for example -20
        /// becomes "-10.00db". InvariantCulture keeps the decimal point fixed whatever the
        /// interface language.
        /// </summary>
        private void updateOutLevelDisplay()
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            double levelInDb = 0;
            Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
            if (setup.areChangesAllowed())
            {
                // The lowest step, -60, is shown as "-∞" instead of a number, but only in this
                // branch.
                if (selectedChannel.OutputLevel == -60)
                {
                    outLevelValueBlock.Text = "-∞";
                }
                else
                {
                    // A level of -7 gives -3.5 and is shown as "-3.50db".
                    levelInDb = (double)((double)selectedChannel.OutputLevel / 2.0);
                    outLevelValueBlock.Text = ((double)levelInDb).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "db";
                }
            }
            else
            {
                // This branch has no "-∞" case, so FreeOutputLevel -60 is shown as "-30.00db".
                levelInDb = (double)((double)selectedChannel.FreeOutputLevel / 2.0);
                outLevelValueBlock.Text = ((double)levelInDb).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "db";
            }
        }

        /// <summary>
        /// The bypass button is Selected when BypassDelay is true, and is disabled when the setup
        /// does not allow changes.
        /// </summary>
        private void updateDelayBypass()
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            if (selectedChannel == null) return;
            Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
            if (setup.areChangesAllowed())
                delayBypassButton.State = (selectedChannel.BypassDelay ? ButtonState.Selected : ButtonState.NotSelected);
            else
                delayBypassButton.State = ButtonState.Disabled;
        }

        /// <summary>
        /// Same pattern as updateOutLevel: knob position first, then the value text.
        /// </summary>
        private void updateDelay()
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            if (selectedChannel == null) return;
            updateDelayController();
            updateDelayDisplay();
        }

        /// <summary>
        /// Skipped while the knob is being dragged, for the same reason as
        /// updateOutLevelController.
        /// </summary>
        private void updateDelayController()
        {
            if (!delayKnob.IsDragging())
            {
                Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
                Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
                if (setup.areChangesAllowed())
                {
                    // In this mode the knob has 1299 steps and its tick equals the raw Delay
                    // value; for example, Delay 960 gives tick 960.
                    delayKnob.Ticks = Constants.kMaxDelayTick;
                    delayKnob.Tick = selectedChannel.Delay;
                }
                else
                {
                    // In the other mode the range shrinks to 229 steps and the knob follows
                    // FreeDelay.
                    delayKnob.Ticks = Constants.kMaxFreeDelayTick;
                    delayKnob.Tick = selectedChannel.FreeDelay;
                }
            }
        }

        /// <summary>
        /// Converts the raw delay to milliseconds and then to cm or inches, and prints whichever
        /// unit DSPDevice.globalDelayUnit selects.
        /// </summary>
        private void updateDelayDisplay()
        {
            Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
            double value = 0;
            if (setup.areChangesAllowed())
                value = Logic.DSPDevice.GetInstance().SelectedChannel.Delay;
            else
                value = Logic.DSPDevice.GetInstance().SelectedChannel.FreeDelay;
            // Worked example: raw 960 gives 960 / 96000 × 1000 = 10 ms, then 34.695 × 10 = 346.95
            // cm, then 346.95 × 0.3937 ≈ 136.59 in.
            double ms = (double)value / 96000.0 * 1000.0;
            double cm = 34.695 * ms;
            double inch = cm * 0.3937f;

            // The unit is a setting shared by the whole device; changing it raises
            // DelayDisplayUnitChange, which reruns this method.
            switch (Logic.DSPDevice.GetInstance().globalDelayUnit)
            {
                case DelayUnit.Cm:
                    delayValueBlock.Text = ((double)cm).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "cm";
                    break;
                case DelayUnit.Inch:
                    delayValueBlock.Text = ((double)inch).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "in";
                    break;
                case DelayUnit.ms:
                    delayValueBlock.Text = ((double)ms).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "ms";
                    break;
            }

        }

        #endregion

        #region CONTROLLERS

        // Level
        private void OutLevelKnob_rotationEvent(RotaryKnob sender)
        {
            // Turns a knob tick back into a level with -60 + Tick, the inverse of
            // updateOutLevelController; for example, tick 40 gives level -20.
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;

            int levelValue = -60 + sender.Tick;
            if (setup.areChangesAllowed() && (selectedChannel.OutputLevel != levelValue))
            {
                // info
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                // Passing updateSlider false tells the change observer to refresh only the text,
                // so the knob is not set back while the user is turning it.
                accessoryData.Add("updateSlider", false);
                // handle inverse update
                Logic.DSPDevice.GetInstance().changeChannelOutputLevel(selectedChannel, levelValue, accessoryData);
            }
            else if (!setup.areChangesAllowed() && (selectedChannel.FreeOutputLevel != levelValue))
            {
                // info
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                // handle inverse update
                Logic.DSPDevice.GetInstance().changeChannelFreeOutputLevel(selectedChannel, levelValue, accessoryData);
            }
        }

        // Delay
        private void DelayKnob_rotationEvent(RotaryKnob sender)
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            Logic.Setup setup = Logic.DSPDevice.GetInstance().SelectedSetup;
            int value = setup.areChangesAllowed() ? sender.Tick : sender.Tick ;

            // A request is sent only when the new tick differs from the stored value, so repeated
            // events at the same tick reach DSPDevice once. Which field is changed depends on
            // areChangesAllowed, the same way updateDelayController picks its range.
            if (setup.areChangesAllowed() && (selectedChannel.Delay != value))
            {
                // info
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                Logic.DSPDevice.GetInstance().changeChannelDelay(selectedChannel, value, accessoryData);
            }
            else if(!setup.areChangesAllowed() && (selectedChannel.FreeDelay != value))
            {
                // info
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                Logic.DSPDevice.GetInstance().changeChannelFreeDelay(selectedChannel, value, accessoryData);
            }
        }

        //  Delay Bypass
        private void DelayBypassButton_clickEvent(RoundedButton sender)
        {
            // Sends the opposite of the stored BypassDelay; the button's look changes only when
            // the device reports the change back.
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            Logic.DSPDevice.GetInstance().changeDelayBypass(selectedChannel, !selectedChannel.BypassDelay);
        }

        // Mute
        private void MutingButton_clickEvent(RoundedButton sender)
        {
            // Toggles mute from the stored value, not from the button state, so the request always
            // flips the current setting.
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            Logic.DSPDevice.GetInstance().muteChannel(selectedChannel, !selectedChannel.Mute);
        }

        // Phase
        private void PhaseButton_clickEvent(RoundedButton sender)
        {
            Logic.Channels.Channel selectedChannel = Logic.DSPDevice.GetInstance().SelectedChannel;
            // Sends phase 1 when the button reports Selected and 0 otherwise, reading the button
            // state at the moment the click event fires.
            Logic.DSPDevice.GetInstance().changeChannelPhase(selectedChannel, sender.State == ButtonState.Selected ? 1 : 0);
        }

        #endregion

        #region OBSERVERS

        /// <summary>
        /// Theme observer: reapplies the background and text colours.
        /// </summary>
        private void TuningOutLevelPhaseDelayPanel_changeEvent()
        {
            updateTheme();
        }


        private void TuningOutLevelPhaseDelayPanel_cultureChangeEvent()
        {
            updateLabels();
        }

        /// <summary>
        /// Sorts device notifications into full refreshes, single-widget refreshes and ignored
        /// kinds, and runs every refresh on the UI thread.
        /// </summary>
        private void DSPDevice_changeEvent(Object source, TypeChangeEnum change, Dictionary<string, Object> accessoryData)
        {
            // Dispatcher.Invoke runs the lambda on the control's UI thread and blocks the raising
            // thread until it has finished.
            DispatcherPriority UIContext = DispatcherPriority.Normal;
            switch (change)
            {
                case TypeChangeEnum.FreeInputGainChannels:
                    // These setup-wide notifications rerun every update method, because any of the
                    // panel's values may have changed.
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay();updateMuting(); }));
                    break;
                case TypeChangeEnum.LinkedInputLevelChange:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay();updateMuting(); }));
                    break;
                case TypeChangeEnum.FreeEQSetupsCount:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay(); updateMuting(); }));
                    break;
                case TypeChangeEnum.FreeoutputDelaySetup:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay(); updateMuting();}));
                    break;
                case TypeChangeEnum.FreeinputGainSetup:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay(); updateMuting();}));
                    break;
                case TypeChangeEnum.FreeChannelOutputLevelAbove:
                    // The text is always refreshed. The knob is moved only when updateSlider is
                    // missing or true, so changes started by this panel's own knob, which send
                    // false, leave the knob alone.
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateOutLevelDisplay(); if (accessoryData.ContainsKey("updateSlider")) { if ((bool)accessoryData["updateSlider"]) updateOutLevelController(); } else { updateOutLevelController(); } }));
                    break;
                case TypeChangeEnum.FreeChannelOutputLevelBelow:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateOutLevelDisplay(); if (accessoryData.ContainsKey("updateSlider")) { if ((bool)accessoryData["updateSlider"]) updateOutLevelController(); } else { updateOutLevelController(); } }));
                    break;
                case TypeChangeEnum.FreeChannelBypassDelay:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); }));
                    break;
                case TypeChangeEnum.FreeChannelDelayAbove:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayDisplay(); if (accessoryData.ContainsKey("updateSlider")) { if ((bool)accessoryData["updateSlider"]) updateDelayController(); } else { updateDelayController(); } }));
                    break;
                case TypeChangeEnum.FreeChannelDelayBelow:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayDisplay(); if (accessoryData.ContainsKey("updateSlider")) { if ((bool)accessoryData["updateSlider"]) updateDelayController(); } else { updateDelayController(); } }));
                    break;
                // A unit change also redraws the delay text through updateDelay.
                case TypeChangeEnum.DelayDisplayUnitChange:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay(); }));
                    break;
                case TypeChangeEnum.UndoFreeOperation:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateDelayBypass(); updateOutLevel(); updatePhase(); updateDelay(); updateMuting();}));
                    break;
                case TypeChangeEnum.FreeChannelPhase:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updatePhase(); }));
                    break;
                case TypeChangeEnum.FreeChannelMute:
                    // Both mute notifications refresh just the mute button.
                    this.Dispatcher.Invoke(UIContext, (Action)(() => updateMuting()));
                    break;
                case TypeChangeEnum.ChannelMute:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => updateMuting()));
                    break;
                case TypeChangeEnum.StodDacNameChange:
                    this.Dispatcher.Invoke(UIContext, (Action)(() => { updateMuting(); updateOutLevel(); updateDelay(); updateDelayBypass();}));
                    break;
                // The remaining kinds concern values this panel does not show, so they are
                // ignored.
                case TypeChangeEnum.FreeOutputchannelCountSetupChange:
                    break;
                case TypeChangeEnum.FreeEQsTypeChange:
                    break;
                case TypeChangeEnum.FreeEQCenterFreqIndexChange:
                    break;
                case TypeChangeEnum.FreeEQBWChange:
                    break;
                case TypeChangeEnum.FreeEQGainChange:
                    break;
                case TypeChangeEnum.FreeCrossoverFreqAChange:
                    break;
                case TypeChangeEnum.FreeCrossoverFilterTypeAChange:
                    break;
                case TypeChangeEnum.FreeCrossoverFilterSlopeAChange:
                    break;
                case TypeChangeEnum.FreeCrossoverFreqBChange:
                    break;
                case TypeChangeEnum.FreeCrossoverFilterTypeBChange:
                    break;
                case TypeChangeEnum.FreeCrossoverFilterSlopeBChange:
                    break;
                case TypeChangeEnum.FreeDelayAllChannels:
                    break;
                case TypeChangeEnum.FreeLimiterThresholdChange:
                    break;
                case TypeChangeEnum.FreeLimiterKneeWidthChange:
                    break;
                case TypeChangeEnum.FreeLimiterAttackChange:
                    break;
                case TypeChangeEnum.FreeLimiterReleaseChange:
                    break;
                case TypeChangeEnum.ChannelCrossover:
                    break;
                case TypeChangeEnum.FreeLimiterMakeUpChange:
                    break;
                    
            }
        }

        #endregion


    }
}
