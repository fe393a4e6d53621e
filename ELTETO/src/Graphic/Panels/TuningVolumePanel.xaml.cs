/*
 * Connects the amplifier's volume state to two rotary knobs, their dB readouts, lock and
 * remote-selection buttons, and a mute-all button. Input flows one way: the knob and button
 * handlers send requests to the shared DSPDevice singleton. They change no control themselves,
 * except to snap a knob back when a raise is refused. Display flows the other way: when the device
 * raises change or data events, the matching update methods reread the device and redraw on the UI
 * thread. Subscriptions to the device, culture and theme singletons are added on Loaded and
 * removed on Unloaded, so the two lists must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Help=DaldeLor.Help;
using Logic = DaldeLor.Logic;
using System.Globalization;
using System.Windows.Threading;

namespace ELTETO.Graphic.Panels
{
    /// <summary>
    /// Interaction logic for TuningVolumePanel.xaml
    /// </summary>
    public partial class TuningVolumePanel : UserControl
    {
        /// <summary>
        /// Only the static parts are set up here: the icons for both button states and the handlers
        /// for the panel's own controls. Values that depend on the device, theme or culture wait
        /// for Loaded.
        /// </summary>
        public TuningVolumePanel()
        {
            this.InitializeComponent();

            //Set Images

            this.masterLockButton.setIconForState(new BitmapImage(new Uri("/Resources/lock_icon_rounded_button_off.png", UriKind.Relative)), ButtonState.NotSelected);
            this.subLockButton.setIconForState(new BitmapImage(new Uri("/Resources/lock_icon_rounded_button_off.png", UriKind.Relative)), ButtonState.NotSelected);
            this.mutingButton.setIconForState(new BitmapImage(new Uri("/Resources/speaker_icon_off.png", UriKind.Relative)), ButtonState.NotSelected);
            this.remoteMasterButton.setIconForState(new BitmapImage(new Uri("/Resources/sub_remote_icon_rounded_button_off.png", UriKind.Relative)), ButtonState.NotSelected);
            this.remoteSubButton.setIconForState(new BitmapImage(new Uri("/Resources/sub_remote_icon_rounded_button_off.png", UriKind.Relative)), ButtonState.NotSelected);

            // The Selected icons are the "on" images, so a button in the Selected state shows its
            // feature as active.
            this.masterLockButton.setIconForState(new BitmapImage(new Uri("/Resources/lock_icon_rounded_button_on.png", UriKind.Relative)), ButtonState.Selected);
            this.subLockButton.setIconForState(new BitmapImage(new Uri("/Resources/lock_icon_rounded_button_on.png", UriKind.Relative)), ButtonState.Selected);
            this.mutingButton.setIconForState(new BitmapImage(new Uri("/Resources/speaker_icon_on.png", UriKind.Relative)), ButtonState.Selected);
            this.remoteMasterButton.setIconForState(new BitmapImage(new Uri("/Resources/sub_remote_icon_rounded_button_on.png", UriKind.Relative)), ButtonState.Selected);
            this.remoteSubButton.setIconForState(new BitmapImage(new Uri("/Resources/sub_remote_icon_rounded_button_on.png", UriKind.Relative)), ButtonState.Selected);

            this.masterVolumeKnob.rotationEvent += MasterKnob_rotationEvent;
            this.subVolumeKnob.rotationEvent += SubKnob_rotationEvent;
            this.mutingButton.clickEvent += MutingButton_clickEvent;
            this.masterLockButton.clickEvent += MasterLockButton_clickEvent;
            this.subLockButton.clickEvent += SubLockButton_clickEvent;
            // Both remote buttons share one handler, which tells them apart by comparing the
            // sender with remoteMasterButton.
            this.remoteMasterButton.clickEvent += RemoteButton_clickEvent;
            this.remoteSubButton.clickEvent += RemoteButton_clickEvent;
        }

        /// <summary>
        /// The theme and every value are refreshed before subscribing, so the panel shows current
        /// data even if no event arrives afterwards.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.updateTheme();

            this.updateLabels();
            this.updateVolumeLock();
            this.updateVolumeMuting();
            this.updateVolume();
            this.updateRemoteSelection();

            // These singletons outlive the panel. Loaded can fire more than once, so each += here
            // needs its matching -= in Unloaded. Otherwise a handler would be added twice, or the
            // panel would stay referenced and keep redrawing after removal.
            Help.DSPCultures.GetInstance().cultureChangeEvent += TuningVolumePanel_cultureChangeEvent;
            Logic.DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
            Logic.DSPDevice.GetInstance().dataFromDSPEvent += DSPDevice_dataFromDSPEvent;
            Help.ThemeMonitor.GetInstance().changeEvent += TuningVolumePanel_changeEvent;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Help.DSPCultures.GetInstance().cultureChangeEvent -= TuningVolumePanel_cultureChangeEvent;
            Logic.DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
            Logic.DSPDevice.GetInstance().dataFromDSPEvent -= DSPDevice_dataFromDSPEvent;
            Help.ThemeMonitor.GetInstance().changeEvent -= TuningVolumePanel_changeEvent;
        } 
        
        /// <summary>
        /// The background path is built by appending the theme suffix from stringCurrentTheme to a
        /// base file name. Text colours are chosen by the Day or Night theme. Any other theme value
        /// leaves the brushes unchanged.
        /// </summary>
        private void updateTheme()
        {
            this.backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_vol_level_panel" + Help.ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            Help.Theme theme = Help.ThemeMonitor.GetInstance().CurrentTheme;

            switch (theme)
            {
                case Help.Theme.Day:
                    this.masterValueBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontDay);
                    this.subValueBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontDay);
                    this.masterBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontDay);
                    this.subBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontDay);
                    break;
                case Help.Theme.Night:
                    this.masterValueBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontNight);
                    this.subValueBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontNight);
                    this.masterBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontNight);
                    this.subBlock.Foreground = new SolidColorBrush(DaldeLor.Constants.kEltarenColorFontNight);
                    break;
            }
        }

        /// <summary>
        /// Each call passes the key plus a second argument, and only the two caption blocks are
        /// localized. The dB readouts are numeric.
        /// </summary>
        private void updateLabels()
        {
            this.masterBlock.Text = Help.LocalizerStrings.LocalizeString("Master", "Master");
            this.subBlock.Text = Help.LocalizerStrings.LocalizeString("Sub", "Sub");
        }

        /// <summary>
        /// A full refresh: knob position and gesture enabling, readouts, lock buttons, then the
        /// mute button.
        /// </summary>
        private void updateVolume()
        {
            this.updateVolumeController();
            this.updateVolumeDisplay();
            this.updateVolumeLock();
            this.updateVolumeMuting();
        }

        /// <summary>
        /// If RemoteSelection is neither Master nor Sub, both buttons keep whatever state they had.
        /// </summary>
        private void updateRemoteSelection()
        {
            if(Logic.DSPDevice.GetInstance().RemoteSelection == Logic.DSPDeviceSubRemoteSelection.Master)
            {
                this.remoteMasterButton.State = ButtonState.Selected;
                this.remoteSubButton.State = ButtonState.NotSelected;
            }
            else if (Logic.DSPDevice.GetInstance().RemoteSelection == Logic.DSPDeviceSubRemoteSelection.Sub)
            {
                this.remoteSubButton.State = ButtonState.Selected;
                this.remoteMasterButton.State = ButtonState.NotSelected;
            }
        }

        /// <summary>
        /// The device volume is mapped to a knob tick by adding the offset. For example, a
        /// MasterVolume of -84 gives tick 0, and 0 gives tick 84. The knob handlers reverse this
        /// mapping.
        /// </summary>
        private void updateVolumeController()
        {
            Logic.DSPDevice device = Logic.DSPDevice.GetInstance();

            // A knob is not repositioned while the user drags it, so a device echo cannot pull it
            // away from the pointer.
            if (!this.masterVolumeKnob.IsDragging())
            {
                // Ticks is assigned before Tick, so the range is in place before the position is
                // set.
                this.masterVolumeKnob.Ticks = 84;
                this.masterVolumeKnob.Tick = device.MasterVolume - -84;
            }
            if (!this.subVolumeKnob.IsDragging())
            {
                this.subVolumeKnob.Ticks = 30;
                this.subVolumeKnob.Tick = device.SubVolume - -30;
            }

            // Gestures are disabled on a locked knob. The sub knob also needs isSubAvailable, so
            // an absent sub cannot be turned.
            this.masterVolumeKnob.IsGestureEnabled = !Logic.DSPDevice.GetInstance().IsMasterVolumeLocked;
            this.subVolumeKnob.IsGestureEnabled = device.isSubAvailable() && !Logic.DSPDevice.GetInstance().IsSubVolumeLocked;
        }

        /// <summary>
        /// The readout shows the device value divided by two, always with a dot as decimal
        /// separator. For example, a MasterVolume of -25 gives "-12.50db".
        /// </summary>
        private void updateVolumeDisplay()
        {
            Logic.DSPDevice device = Logic.DSPDevice.GetInstance();
            Double masterDetailVolume = device.MasterVolume / 2.0;
            Double subDetailVolume = device.SubVolume / 2.0;

            this.masterValueBlock.Text = masterDetailVolume.ToString("0.00", CultureInfo.InvariantCulture) + "db";
            // When no sub is available, the readout shows "---" instead of a number, in line with
            // the disabled sub knob.
            if (device.isSubAvailable())
                this.subValueBlock.Text = subDetailVolume.ToString("0.00", CultureInfo.InvariantCulture) + "db";
            else
                this.subValueBlock.Text = "---";
        }

        private void updateVolumeLock()
        {
            this.masterLockButton.State = Logic.DSPDevice.GetInstance().IsMasterVolumeLocked ? ButtonState.Selected : ButtonState.NotSelected;
            this.subLockButton.State = Logic.DSPDevice.GetInstance().IsSubVolumeLocked ? ButtonState.Selected : ButtonState.NotSelected;
        }

        private void updateVolumeMuting()
        {
            // The logic is inverted: the button is Selected (speaker "on" icon) unless
            // areAllChannelMuted reports every channel muted.
            this.mutingButton.State = Logic.DSPDevice.GetInstance().areAllChannelMuted() ? ButtonState.NotSelected : ButtonState.Selected;
        }

        /// <summary>
        /// The tick is converted back to a volume as -30 + Tick. For example, tick 20 gives -10.
        /// </summary>
        void SubKnob_rotationEvent(RotaryKnob sender)
        {
            int newSubVolume = -30 + sender.Tick;
            // A raise while power or temperature protection is active is refused. The knob is
            // reset to the device's current value, and nothing is sent. Lowering the volume is
            // still allowed.
            if (newSubVolume > Logic.DSPDevice.GetInstance().SubVolume && (Logic.DSPDevice.GetInstance().PowerProtection || Logic.DSPDevice.GetInstance().TemperatureProtection))
            {
                this.subVolumeKnob.Ticks = 30;
                this.subVolumeKnob.Tick = Logic.DSPDevice.GetInstance().SubVolume - -30;
            }
            else if (Logic.DSPDevice.GetInstance().SubVolume != newSubVolume && !Logic.DSPDevice.GetInstance().IsSubVolumeLocked)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                // The updateSlider flag is set to false for volume changes that come from the knob
                // itself. The change handler reads this flag and then redraws only the readout, so
                // the knob under the user's hand is not moved.
                accessoryData.Add("updateSlider", false);
                Logic.DSPDevice.GetInstance().changeSubVolume(newSubVolume, accessoryData);
            }
        }

        /// <summary>
        /// This is the same flow as the sub knob, with the offset 84. For example, tick 60 gives
        /// -24.
        /// </summary>
        void MasterKnob_rotationEvent(RotaryKnob sender)
        {
            int newMasterVolume = -84 + sender.Tick;
            if(newMasterVolume > Logic.DSPDevice.GetInstance().MasterVolume && (Logic.DSPDevice.GetInstance().PowerProtection || Logic.DSPDevice.GetInstance().TemperatureProtection))
            {
                this.masterVolumeKnob.Ticks = 84;
                this.masterVolumeKnob.Tick = Logic.DSPDevice.GetInstance().MasterVolume - -84;
            }
            else if (Logic.DSPDevice.GetInstance().MasterVolume != newMasterVolume && !Logic.DSPDevice.GetInstance().IsMasterVolumeLocked)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("updateSlider", false);
                Logic.DSPDevice.GetInstance().changeMasterVolume(newMasterVolume, accessoryData);
            }
        }

        /// <summary>
        /// The lock requested is true when the button's state at click time is NotSelected. The
        /// button is then redrawn only through the lock change events that follow.
        /// </summary>
        private void MasterLockButton_clickEvent(RoundedButton sender)
        {
            Logic.DSPDevice.GetInstance().lockMasterVolume(sender.State == ButtonState.NotSelected);
        }

        private void SubLockButton_clickEvent(RoundedButton sender)
        {
            Logic.DSPDevice.GetInstance().lockSubVolume(sender.State == ButtonState.NotSelected);
        }

        /// <summary>
        /// The argument is true when the button is Selected, which updateVolumeMuting sets while
        /// not every channel is muted. Its state only changes when the MUTE_ALL events come back.
        /// </summary>
        private void MutingButton_clickEvent(RoundedButton sender)
        {
            Logic.DSPDevice.GetInstance().muteAllChannel(sender.State == ButtonState.Selected);
        }
    
        /// <summary>
        /// Only the selection is sent. The buttons redraw when the device raises
        /// MUTE_ALL_REMOTE_CONTROL or KEY_LOCK_STATE.
        /// </summary>
        private void RemoteButton_clickEvent(RoundedButton sender)
        {
            Logic.DSPDeviceSubRemoteSelection select = (sender == this.remoteMasterButton) ? Logic.DSPDeviceSubRemoteSelection.Master : Logic.DSPDeviceSubRemoteSelection.Sub;
            Logic.DSPDevice.GetInstance().changeRemoteControllerSelection(select);
        }

        void TuningVolumePanel_changeEvent()
        {
            this.updateTheme();
        }

        void TuningVolumePanel_cultureChangeEvent()
        {
            this.updateLabels();
        }

        /// <summary>
        /// The event type is read from the "typeChange" entry. Only Connection triggers a redraw: a
        /// full refresh, since every value may have been reloaded from the amplifier.
        /// </summary>
        void DSPDevice_dataFromDSPEvent(Dictionary<string, object> accessoryData)
        {
            Logic.Connection.DataFromDSP type = (Logic.Connection.DataFromDSP)accessoryData["typeChange"];
            switch (type)
            {
                case Logic.Connection.DataFromDSP.Connection:
                    // Invoke runs the refresh on the panel's dispatcher thread, where its controls
                    // can be touched, and blocks the raising thread until the refresh is done.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolume();
                    }));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each change type refreshes only the parts it affects. The default case ignores every
        /// type this panel does not display.
        /// </summary>
        void DSPDevice_changeEvent(object source, Logic.TypeChangeEnum change, Dictionary<string, object> accessoryData = null)
        {
            switch (change)
            {
                // A key lock change only affects the remote buttons here.
                case Logic.TypeChangeEnum.KEY_LOCK_STATE:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateRemoteSelection();
                    }));
                    break;
                // A restore or a configuration applied while connected can change every value, so
                // the panel does a full refresh.
                case Logic.TypeChangeEnum.RESTORE:
                case Logic.TypeChangeEnum.PresetConfigurationSend:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolume();
                    }));
                    break;
                // The readout is always refreshed. The knob is moved only when the sender set
                // updateSlider to true, so changes that start from the knob leave it where the
                // user is turning it.
                case Logic.TypeChangeEnum.DETAIL_VALUE_MASTER_VOLUME:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolumeDisplay();

                        // This entry is read without a check, so a sender of this change type must
                        // supply accessoryData with an "updateSlider" entry.
                        if ((bool)accessoryData["updateSlider"])
                            this.updateVolumeController();                          
                    }));
                    break;
                // A lock change also changes gesture enabling, so updateVolumeController runs
                // together with the lock buttons.
                case Logic.TypeChangeEnum.VOLUME_LOCK_MASTER_AND_SUB:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {

                        this.updateVolumeController();
                        this.updateVolumeDisplay();
                        this.updateVolumeLock();
                    }));
                    break;
                // Volume changes from other sources redraw the knob too, but the IsDragging check
                // in updateVolumeController still protects a knob that is being dragged.
                case Logic.TypeChangeEnum.DETAIL_VALUE_VOLUME:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {

                        this.updateVolumeController();
                        this.updateVolumeDisplay();

                    }));
                    break;
                // Muting can change the reported volume and the all-muted state, so the knob, the
                // readout and the mute button are all refreshed.
                case Logic.TypeChangeEnum.MUTE_MASTER:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolumeController();
                        this.updateVolumeDisplay();
                        this.updateVolumeMuting();

                    }));
                    break;
                case Logic.TypeChangeEnum.MUTE_ALL:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolumeController();
                        this.updateVolumeDisplay();
                        this.updateVolumeMuting();

                    }));
                    break;
                case Logic.TypeChangeEnum.MASTER_VOLUME_LOCK:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolumeController();
                        this.updateVolumeDisplay();
                        this.updateVolumeLock();

                    }));
                    break;
                case Logic.TypeChangeEnum.CH_DETAIL_VALUE_VOLUME:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolumeController();
                        this.updateVolumeDisplay();

                    }));
                    break;
                // Mute-all and the remote selection arrive together in this change, so both the
                // mute button and the remote buttons are refreshed.
                case Logic.TypeChangeEnum.MUTE_ALL_REMOTE_CONTROL:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolumeController();
                        this.updateVolumeDisplay();
                        this.updateVolumeMuting();
                        this.updateRemoteSelection();
                    }));
                    break;
                // A channel work-area change can affect whether a sub is available, which
                // updateVolume applies to the sub knob and readout.
                case Logic.TypeChangeEnum.CHANNEL_WORK_AREA_STATE:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        this.updateVolume();
                    }));
                    break;
                default:
                    break;
            }
        }
    }
}
