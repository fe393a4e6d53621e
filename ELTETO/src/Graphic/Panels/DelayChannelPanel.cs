/*
 * Shows and edits one output channel's delay, delay group, phase, mute and delay bypass, reading
 * every value from the assigned Channel and the DSPDevice singleton. On Loaded it fills every
 * control from the channel and then subscribes to control, device, culture and theme events. User
 * actions go to DSPDevice, which raises change events that come back into DSPDevice_changeEvent
 * and refresh the controls. Which delay is shown and edited depends on the selected setup: when it
 * allows changes the panel works on Delay with 1299 knob ticks, otherwise on FreeDelay with 229
 * ticks. Until Channel is set, the update methods return without touching the controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor.Help;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic;

namespace ELTETO.Graphic.Panels
{
    public partial class DelayChannelPanel : UserControl
    {
        /// <summary>
        /// Channel this panel shows and edits; it stays null until the Channel property is set.
        /// </summary>
        private Channel myChannel;
         public DelayChannelPanel()
        {
            InitializeComponent();
            // Each icon button gets one image per state: NotSelected shows the off icon and
            // Selected the on icon, so the state chosen by the update methods picks the picture.
            mutingButton.setIconForState(new BitmapImage(new Uri("/Resources/speaker_icon_off.png", UriKind.Relative)), ButtonState.NotSelected); ;
            mutingButton.setIconForState(new BitmapImage(new Uri("/Resources/speaker_icon_on.png", UriKind.Relative)), ButtonState.Selected);
            delayBypassButton.setIconForState(new BitmapImage(new Uri("/Resources/delay_icon_off.png", UriKind.Relative)), ButtonState.NotSelected);
            delayBypassButton.setIconForState(new BitmapImage(new Uri("/Resources/delay_icon_on.png", UriKind.Relative)), ButtonState.Selected);
            // Items are added so that item 0 means no group and items 1 to 4 the groups;
            // GroupSelector_selectionEvent and updateDelayGroup cast directly between this index
            // and DelayGroupEnum, so the order must match.
            groupSelector.addItem(LocalizerStrings.LocalizeString("No group", "No group"));
            groupSelector.addItem(LocalizerStrings.LocalizeString("Group", "Group") + " 1");
            groupSelector.addItem(LocalizerStrings.LocalizeString("Group", "Group") + " 2");
            groupSelector.addItem(LocalizerStrings.LocalizeString("Group", "Group") + " 3");
            groupSelector.addItem(LocalizerStrings.LocalizeString("Group", "Group") + " 4");
            groupSelector.selectionEvent += this.GroupSelector_selectionEvent;
        }

        /// <summary>
        /// Setting the channel only stores it; the controls are filled on Loaded or on the next
        /// device change event, not here.
        /// </summary>
        public Channel Channel
        {
            get
            {
                return myChannel;
            }
            set
            {
                myChannel = value;
                
            }
        }

        #region private methods

        /// <summary>
        /// Font colour and background image both follow the current theme. The image path is built
        /// by inserting the theme's string form before .png, so a matching resource must exist for
        /// every theme.
        /// </summary>
        private void updateTheme()
        {
            Color fontColor = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ? DaldeLor.Constants.kEltarenColorFontDay : DaldeLor.Constants.kEltarenColorFontNight;
            channelTextBlock.Foreground = new SolidColorBrush(fontColor);
            cmTextBlock.Foreground = new SolidColorBrush(fontColor);
            inTextBlock.Foreground = new SolidColorBrush(fontColor);
            msTextBlock.Foreground = new SolidColorBrush(fontColor);
            String theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            this.backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_ch_delay_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        private void updateLabels()
        {
            if (myChannel == null)
                return;
            // An alias takes precedence over the generated name; otherwise the zero-based
            // ChannelTag is shown one-based, e.g. tag 0 gives "Channel 1" in the current language.
            String channelName = (myChannel.Alias != null) ? myChannel.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (myChannel.ChannelTag + 1);
            channelTextBlock.Text = channelName;
            phaseButton.Title = "180°";
        }

        private void updateMuting()
        {
            if (myChannel == null)
                return;
            // Selected, with the speaker-on icon, means the channel plays; a muted channel shows
            // NotSelected.
            mutingButton.State = (myChannel.Mute) ? ButtonState.NotSelected : ButtonState.Selected;
        }

        private void updatePhase()
        {
            if (myChannel == null)
                return;
            Setup selectedSetup = DSPDevice.GetInstance().SelectedSetup;
            // When the selected setup does not allow changes, the button is disabled instead of
            // showing the phase.
            if (selectedSetup.areChangesAllowed())
                phaseButton.State = (myChannel.Phase == 0) ? ButtonState.NotSelected : ButtonState.Selected;
            else phaseButton.State = ButtonState.Disabled;
        }

        private void updateDelayBypass()
        {
            if (myChannel == null)
                return;
            Setup selectedSetup = DSPDevice.GetInstance().SelectedSetup;
            // Selected shows the delay-on icon and means delay is active, so a bypassed delay
            // shows NotSelected; the button is disabled when the setup does not allow changes.
            if (selectedSetup.areChangesAllowed())
                delayBypassButton.State = (myChannel.BypassDelay) ? ButtonState.NotSelected : ButtonState.Selected;
            else delayBypassButton.State = ButtonState.Disabled;
        }

        private void updateDelay()
        {
            // Text is refreshed before the knob; both read the same delay source chosen by the
            // setup.
            updateDelayDisplay();
            updateDelayController();
        }

        private void updateDelayDisplay()
        {
            if (myChannel == null)
                return;
            Setup selectedSetup = DSPDevice.GetInstance().SelectedSetup;
            // The shown delay follows the same source as the knob: Delay when the setup allows
            // changes, FreeDelay otherwise.
            double myDelay = (selectedSetup.areChangesAllowed()) ? myChannel.Delay : myChannel.FreeDelay;
            // Delay is counted in units of 1/96000 s: 96 units give 1 ms, 34.695 cm and about
            // 13.66 in, and the maximum of 1299 gives about 13.53 ms and 469.46 cm.
            double ms = ((double)myDelay / 96000.0) * 1000.0;
            double cm = ms * 34.695;
            double inches = cm * 0.3937000036239624;
            // Invariant culture keeps the decimal point the same whatever language is selected.
            cmTextBlock.Text = cm.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " cm";
            inTextBlock.Text = inches.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " in";
            msTextBlock.Text = ms.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " ms";
        }


        private void updateDelayController()
        {
            if (myChannel == null)
                return;
            Setup selectedSetup = DSPDevice.GetInstance().SelectedSetup;
            // The knob is only repositioned while the user is not dragging it, so a change event
            // arriving mid-drag does not pull it away from the pointer. Ticks sets the knob's
            // range and Tick its position within it.
            if (!delayKnob.IsDragging() && selectedSetup.areChangesAllowed())
            {
                delayKnob.Ticks = DaldeLor.Constants.kMaxDelayTick;
                delayKnob.Tick = myChannel.Delay;
            }
            else if (!delayKnob.IsDragging() && !selectedSetup.areChangesAllowed())
            {
                delayKnob.Ticks = DaldeLor.Constants.kMaxFreeDelayTick;
                delayKnob.Tick = myChannel.FreeDelay;
            }
            // Limits are fractions of the knob's full range, so a channel without a group can use
            // the whole range.
            if (myChannel.ChannelGroup == DelayGroupEnum.No_Group)
            {
                delayKnob.UpperLimit = 1.0;
                delayKnob.Lowerimit = 0.0;
            }
            else if (selectedSetup.areChangesAllowed())
            {
                // In a group, the knob may only move as far as the group's deltas allow, measured
                // from this channel's delay and divided by the tick count. For example, Delay 600
                // with deltas of 200 up and 100 down gives limits 800/1299 ≈ 0.616 and 500/1299 ≈
                // 0.385.
                double deltaUpperLimit = DSPDevice.GetInstance().getMaxDeltaDelayForChannelGroup(myChannel.ChannelGroup);
                double upperLimit = ((double)myChannel.Delay + deltaUpperLimit) / DaldeLor.Constants.kMaxDelayTick;
                delayKnob.UpperLimit = upperLimit;

                double deltaLowerLimit = DSPDevice.GetInstance().getMinDeltaDelayForChannelGroup(myChannel.ChannelGroup);
                double lowerLimit = ((double)myChannel.Delay - deltaLowerLimit) / DaldeLor.Constants.kMaxDelayTick;
                delayKnob.Lowerimit = lowerLimit;
            }
            else if (!selectedSetup.areChangesAllowed())
            {
                // Same limits for FreeDelay, divided by its 229 ticks.
                double deltaFreeUpperLimit = DSPDevice.GetInstance().getMaxDeltaFreeDelayForChannelGroup(myChannel.ChannelGroup);
                double freeUpperLimit = ((double)myChannel.FreeDelay + deltaFreeUpperLimit) / DaldeLor.Constants.kMaxFreeDelayTick;
                delayKnob.UpperLimit = freeUpperLimit;

                double deltaFreeLowerLimit = DSPDevice.GetInstance().getMinDeltaFreeDelayForChannelGroup(myChannel.ChannelGroup);
                double freeLowerLimit = ((double)myChannel.FreeDelay - deltaFreeLowerLimit) / DaldeLor.Constants.kMaxFreeDelayTick;
                delayKnob.Lowerimit = freeLowerLimit;
            }
        }

        private void updateDelayGroup()
        {
            if (myChannel == null)
                return;
            // The enum value is cast straight to the selector index, matching the item order set
            // in the constructor.
            groupSelector.SelectedIndex = (int)myChannel.ChannelGroup;

            // The knob's progress colour marks the group, so all channels in the same group show
            // the same colour.
            switch (myChannel.ChannelGroup)
            {
                case DelayGroupEnum.No_Group:
                    this.delayKnob.ProgressColor = DaldeLor.Constants.kEltarenColorLightBlue;
                    this.delayKnob.ProgressBorderColor = DaldeLor.Constants.kEltarenColorLightBlueBorder;
                    break;
                case DelayGroupEnum.Group_1:
                    this.delayKnob.ProgressColor = System.Windows.Media.Colors.Red;
                    this.delayKnob.ProgressBorderColor = System.Windows.Media.Colors.DarkRed;
                    break;
                case DelayGroupEnum.Group_2:
                    this.delayKnob.ProgressColor = System.Windows.Media.Colors.Yellow;
                    this.delayKnob.ProgressBorderColor = System.Windows.Media.Colors.DarkOrange;
                    break;
                case DelayGroupEnum.Group_3:
                    this.delayKnob.ProgressColor = System.Windows.Media.Colors.Green;
                    this.delayKnob.ProgressBorderColor = System.Windows.Media.Colors.DarkGreen;
                    break;
                case DelayGroupEnum.Group_4:
                    this.delayKnob.ProgressColor = System.Windows.Media.Colors.Magenta;
                    this.delayKnob.ProgressBorderColor = System.Windows.Media.Colors.DarkMagenta;
                    break;
            }
        }

        /// <summary>
        /// Builds the delay of all channels and sends them in one call. Members of the group move
        /// by delta and are clamped to 0..1299, and every other channel keeps its delay except this
        /// panel's own channel, which takes the delta. For example, group members at 1250 and 400
        /// with delta +100 become 1299 and 500.
        /// </summary>
        private void applyDelayChangeToGroupChannels(DelayGroupEnum groupId, int delta)
        {
            ArrayList channelArr = DSPDevice.GetInstance().Channels;
            // Indexed by ChannelTag, so every channel's tag must lie in 0..7; entries for tags
            // with no channel are sent as 0.
            ushort[] delaysArray = new ushort[8];
            foreach (Channel channel in channelArr)
            {
                // No_Group is excluded so that ungrouped channels never move together.
                if (channel.ChannelGroup == groupId && groupId != DelayGroupEnum.No_Group)
                {
                    int newValue = channel.Delay + delta;
                    if (newValue > DaldeLor.Constants.kMaxDelayTick)
                    {
                        newValue = DaldeLor.Constants.kMaxDelayTick;
                    }
                    if (newValue < 0)
                    {
                        newValue = 0;
                    }
                    delaysArray[channel.ChannelTag] = (ushort)newValue;
                }
                else
                {
                    if (channel != myChannel)
                        delaysArray[channel.ChannelTag] = (ushort)(channel.Delay);
                    else delaysArray[channel.ChannelTag] = (ushort)(channel.Delay + delta);
                }
            }
            Dictionary<string, Object> parameters = new Dictionary<string, object>();
            // DSPDevice_changeEvent repositions the knob only when updateSlider is true, so a
            // change sent from the knob does not reset it.
            parameters.Add("updateSlider", false);
            DSPDevice.GetInstance().changeDelayForAllChannel(delaysArray, parameters);
        }

        /// <summary>
        /// Same as applyDelayChangeToGroupChannels, but for FreeDelay: values are clamped to 0..229
        /// and sent with changeFreeDelayForAllChannel.
        /// </summary>
        private void applyFreeDelayChangeToGroupChannels(DelayGroupEnum groupId, int delta)
        {
            ArrayList channelArr = DSPDevice.GetInstance().Channels;
            ushort[] delaysArray = new ushort[8];
            foreach (Channel channel in channelArr)
            {
                if (channel.ChannelGroup == groupId && groupId != DelayGroupEnum.No_Group)
                {
                    int newValue = channel.FreeDelay + delta;
                    if (newValue > DaldeLor.Constants.kMaxFreeDelayTick)
                    {
                        newValue = DaldeLor.Constants.kMaxFreeDelayTick;
                    }
                    if (newValue < 0)
                    {
                        newValue = 0;
                    }
                    delaysArray[channel.ChannelTag] = (ushort)newValue;
                }
                else
                {
                    if (channel != myChannel)
                        delaysArray[channel.ChannelTag] = (ushort)(channel.FreeDelay);
                    else delaysArray[channel.ChannelTag] = (ushort)(channel.FreeDelay + delta);
                }
            }
            Dictionary<string, Object> parameters = new Dictionary<string, object>();
            parameters.Add("updateSlider", false);
            DSPDevice.GetInstance().changeFreeDelayForAllChannel(delaysArray, parameters);
        }

        #endregion

        #region Event listeners

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every control is filled from the channel before any handler is attached.
            updateTheme();
            updateLabels();
            updatePhase();
            updateMuting();
            updateDelayBypass();
            updateDelay();
            updateDelayGroup();
            this.mutingButton.clickEvent += this.MutingButton_clickEvent;
            this.phaseButton.clickEvent += this.PhaseButton_clickEvent;
            this.delayBypassButton.clickEvent += this.DelayBypassButton_clickEvent;
            delayKnob.rotationEvent += this.DelayKnob_rotationEvent;
            // DSPCultures, DSPDevice and ThemeMonitor are shared singletons that outlive the
            // panel, so these three handlers are removed again in UserControl_Unloaded.
            DSPCultures.GetInstance().cultureChangeEvent += this.DelayChannelPanel_cultureChangeEvent;
            DSPDevice.GetInstance().changeEvent += this.DSPDevice_changeEvent;
            ThemeMonitor.GetInstance().changeEvent += this.DelayChannelPanel_changeEvent;
        }

        /// <summary>
        /// Detaching stops the singletons from calling into a panel that has left the visual tree
        /// and from keeping it in memory.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPCultures.GetInstance().cultureChangeEvent -= this.DelayChannelPanel_cultureChangeEvent;
            DSPDevice.GetInstance().changeEvent -= this.DSPDevice_changeEvent;
            ThemeMonitor.GetInstance().changeEvent -= this.DelayChannelPanel_changeEvent;
            this.mutingButton.clickEvent -= this.MutingButton_clickEvent;
            this.phaseButton.clickEvent -= this.PhaseButton_clickEvent;
            this.delayBypassButton.clickEvent -= this.DelayBypassButton_clickEvent;
            delayKnob.rotationEvent -= this.DelayKnob_rotationEvent;
        }

        private void DelayKnob_rotationEvent(RotaryKnob sender)
        {
            // Turns a knob move into a delta against the stored value and hands it to the group
            // helper; nothing is sent when the knob lands on the stored value. For example, Delay
            // 500 with the knob at 530 gives delta +30 for every channel in the group.
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            int tick = 0;
            if (setup.areChangesAllowed())
                tick = sender.Tick;
            else tick = sender.Tick;
            if (myChannel.Delay != tick && setup.areChangesAllowed())
            {
                int delta = tick - myChannel.Delay;
                applyDelayChangeToGroupChannels(myChannel.ChannelGroup, delta);
            }
            else if (myChannel.FreeDelay != tick && !setup.areChangesAllowed())
            {
                int delta = tick - myChannel.FreeDelay;
                applyFreeDelayChangeToGroupChannels(myChannel.ChannelGroup, delta);
            }
        }

        private void GroupSelector_selectionEvent(SelectorButton source, int index)
        {
            // The group is written straight to the channel rather than through DSPDevice, and only
            // this panel's selector, knob colour and knob limits are refreshed.
            myChannel.ChannelGroup = (DelayGroupEnum)index;
            updateDelayGroup();
            updateDelayController();
        }

        private void PhaseButton_clickEvent(RoundedButton sender)
        {
            // Sends phase 0 when the button is in any state other than NotSelected and 1 when it
            // is NotSelected, the opposite of what it shows. The button is redrawn when the
            // Change_channel_phase event comes back.
            DSPDevice.GetInstance().changeChannelPhase(myChannel, (sender.State!=ButtonState.NotSelected)?0:1);
        }

        private void MutingButton_clickEvent(RoundedButton sender)
        {
            // Toggles from the channel's stored mute value, not from the button state; the button
            // follows once DSPDevice raises a mute event.
            DSPDevice.GetInstance().muteChannel(myChannel, !myChannel.Mute);
        }

        private void DelayBypassButton_clickEvent(RoundedButton sender)
        {
            // Toggles from the stored bypass flag; the button is redrawn on Delay_bypass_change.
            DSPDevice.GetInstance().changeDelayBypass(myChannel, !myChannel.BypassDelay);
        }

        private void DelayChannelPanel_changeEvent()
        {
            updateTheme();
        }

        private void DelayChannelPanel_cultureChangeEvent()
        {
            updateLabels();
        }

        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            // Dispatcher.Invoke runs each refresh on the panel's own thread, whatever thread
            // raises the event, and blocks the raising thread until the refresh ends.
            System.Windows.Threading.DispatcherPriority normalPri = System.Windows.Threading.DispatcherPriority.Normal;

            switch (change)
            {
                // A new setup can switch between Delay and FreeDelay and between enabled and
                // disabled buttons, so everything that depends on areChangesAllowed is redrawn.
                case TypeChangeEnum.Setup_selected:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                            () =>
                                            {
                                                updateDelayDisplay();
                                                updateDelayController();
                                                updateDelayBypass();
                                                updatePhase();
                                                updateMuting();
                                            }
                    ));
                    break;

                case TypeChangeEnum.Input_attenuation_set:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                            () =>
                                            {
                                                updateDelayDisplay();
                                                updateDelayController();
                                                updateDelayBypass();
                                                updatePhase();
                                                updateMuting();
                                            }
                    ));
                    break;

                case TypeChangeEnum.Delay_bypass_change:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                        ()=>
                                        {
                                            updateDelayBypass();
                                        }
                    ));
                    break;

                // accessoryData must hold a bool under updateSlider. The knob is only repositioned
                // when it is true, so edits sent from a knob do not move it back.
                case TypeChangeEnum.Delay_change:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                                () =>
                                                {
                                                    updateDelayDisplay();
                                                    if ((bool)accessoryData["updateSlider"]) updateDelayController();
                                                }
                                     ));
                    break;
                // Same handling as Delay_change, for the FreeDelay values.
                case TypeChangeEnum.New_Free_Delay:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                                () =>
                                                {
                                                    updateDelayDisplay();
                                                    if ((bool)accessoryData["updateSlider"]) updateDelayController();
                                                }
                                     ));
                    break;

                case TypeChangeEnum.Change_channel_phase:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                                () =>
                                                {
                                                    updatePhase();
                                                }
                    ));
                    break;

                // Mute and unmute both rerun updateMuting, which reads the channel's current Mute
                // flag.
                case TypeChangeEnum.DSP_Mute_changed:
                    this.Dispatcher.Invoke(normalPri, new Action(() => updateMuting()));
                    break;

                case TypeChangeEnum.DSP_Unmute_changed:
                    this.Dispatcher.Invoke(normalPri, new Action(() => updateMuting()));
                    break;
                    
            }
        }


        #endregion



    }
}
