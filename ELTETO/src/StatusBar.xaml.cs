/*
 * Keeps a row of status icons in step with the amplifier, its Wi-Fi and USB links, and outgoing
 * traffic. The constructor subscribes to events on the DSPDevice, WiFiModule, USBHost and
 * Connector singletons. Each handler moves its work onto the UI thread with Dispatcher.Invoke and
 * calls update methods that read the current device state and swap an icon's bitmap. Two
 * System.Timers timers animate icons: one cycles the data icon through three frames after a send,
 * and the other alternates the temperature icon while the device is in protection or a chip is
 * muted. Tooltips are built from live device state when the pointer enters an icon and are
 * discarded when it leaves, so each hover shows the state at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Timers;
using System.Windows.Threading;
using DaldeLor.Logic;
using DaldeLor.Help;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using Timer = System.Timers.Timer;

namespace ELTETO
{
    public partial class StatusBar : UserControl
    {
        /// <summary>
        /// Drives the data-icon animation. Its Elapsed handler is blink, which stops this timer
        /// itself after one full cycle.
        /// </summary>
        private Timer blinkTimer = null;
        /// <summary>
        /// Next frame for blink to show. Values 0, 1 and 2 pick a frame image; any other value
        /// shows frame 0 again and ends the cycle.
        /// </summary>
        private int blinkIndex = 0;
        /// <summary>
        /// Tick period in milliseconds for blinkTimer. A cycle takes four ticks, so each send burst
        /// animates for about 400 ms.
        /// </summary>
        private int millisecondTimer = 100;

        /// <summary>
        /// Alternates the temperature icon between its off and red images while protection or a
        /// muted chip is reported. It is stopped by stopTemperatureTimeout.
        /// </summary>
        private Timer temperatureBlinkTimer = null;
        /// <summary>
        /// Tick period in milliseconds, so the icon changes every half second and completes one
        /// off/red cycle each second.
        /// </summary>
        private int temperatureMillisecondTimer = 500;
        /// <summary>
        /// Counts temperature ticks: even values show the off image and odd values the red one. It
        /// is reset to 0 on every protection or muted update, so blinking restarts on the off
        /// image.
        /// </summary>
        private int temperatureBlinkIndex = 0;

        /// <summary>
        /// Event subscriptions happen before the timers exist. The handlers that touch a timer
        /// check it for null, so an event raised in that window does not start any animation.
        /// </summary>
        public StatusBar()
        {
            InitializeComponent();

            // Wi-Fi and USB status changes each refresh only their own icon.
            WiFiModule.SharedModule().statusEvent += new WifiFWStatusDidChengeEvent(this.WiFiStatusView_WiFiStatusEvent);
            USBHost.SharedHost().statusEvent += new USBHostStatusDidChengeEvent(this.WiFiStatusView_USBStatusEvent);
            // changeEvent gets two handlers. StatusBar_changeEvent refreshes the hardware icons,
            // and StatusBar_changeEvent1, added below, refreshes the model label. Both act on
            // BOMB_PROTECTION_BASE.
            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(this.StatusBar_changeEvent);
            // Data pushed from the amplifier carries its kind under the "typeChange" key;
            // StatusBar_dataFromDSPEvent dispatches on it.
            DSPDevice.GetInstance().dataFromDSPEvent += new DSPDeviceDataFromDSP(StatusBar_dataFromDSPEvent);
            // Every outgoing send starts the data-icon animation unless one is already running.
            Connector.GetInstance().sendEvent += new DataSendToDSP(this.StatusBar_sendEvent);

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so blink and
            // blinkTemperatureIcon must marshal their work through the Dispatcher. AutoReset keeps
            // its default, so both timers keep ticking until they are stopped.
            blinkTimer = new Timer();
            blinkTimer.Elapsed += new ElapsedEventHandler(blink);
            blinkTimer.Interval = millisecondTimer;

            temperatureBlinkTimer = new Timer();
            temperatureBlinkTimer.Elapsed += new ElapsedEventHandler(blinkTemperatureIcon);
            temperatureBlinkTimer.Interval = temperatureMillisecondTimer;

            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(this.StatusBar_changeEvent1);

            // Sets the initial label and its visibility from the connection state at construction.
            // The icons keep their XAML default images until the first event arrives.
            this.updateModelLabel();
        }

        /// <summary>
        /// Builds a tooltip for the hovered icon from the current device state and opens it at
        /// once. It runs only when the icon has no tooltip; icon_MouseLeave clears it, so each
        /// hover rebuilds the text. If no branch sets any text, for example a battery status
        /// outside the three handled values, no tooltip appears.
        /// </summary>
        private void icon_MouseEnter(object sender, MouseEventArgs e)
        {
            // The handler is attached only to Image elements in the XAML, so this cast is expected
            // to succeed.
            Image i = sender as Image;

            if (i.ToolTip == null)
            {
                
                string tooltipString = null;

                if(i == inputClippingIcon)
                {
                    if (DSPDevice.GetInstance().IsInputClipping) tooltipString = LocalizerStrings.LocalizeString("Analog input is clipping", "Analog input is clipping");
                    else tooltipString = LocalizerStrings.LocalizeString("Analog input is not clipping", "Analog input is not clipping");
                }
                else if(i == outputClippingIcon)
                {
                    // An open speaker takes precedence over clipping. updateOutputClippingStatus
                    // lights this icon for either condition, and this branch decides which one the
                    // tooltip explains.
                    if(DSPDevice.GetInstance().AreOutputSpeakersOpen)
                    {
                        ArrayList channels = DSPDevice.GetInstance().Channels;
                        // Collects every channel whose speaker status is OPEN into a
                        // comma-separated list.
                        tooltipString = LocalizerStrings.LocalizeString("No speaker on channels", "No speaker on channels") + ": ";

                        for (int i2 = 0; i2 < channels.Count; i2++)
                        {
                            Channel channel = ((Channel)channels[i2]);

                            if (channel.SpeakerStatus == SpeakerStatusEnum.OPEN)
                            {
                                // A channel without an alias gets a localized label plus a 1-based
                                // number. For example, ChannelTag 0 gives "Channel" + 1, which is
                                // Channel1 in the untranslated text, with no space.
                                string channelName = (channel.Alias != null ? channel.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + (channel.ChannelTag + 1));

                                tooltipString += channelName + ", ";
                            }
                        }

                        // Drops the trailing ", " after the last name. For example, "No speaker on
                        // channels: Channel1, Channel3, " ends as "No speaker on channels:
                        // Channel1, Channel3". If no channel matched, this cuts the ": " instead.
                        tooltipString = tooltipString.Substring(0, tooltipString.Length - 2);
                    }
                    else if(DSPDevice.GetInstance().IsOutputClipping)
                    {
                        var channels = DSPDevice.GetInstance().Channels;
                        tooltipString = "";

                        // Walks the channels in adjacent pairs (0-1, 2-3, and so on), reading
                        // index i2 + 1 each time, so the list is expected to hold an even count. A
                        // pair is named when either channel clips, so a partner that is not
                        // clipping is listed too.
                        for (int i2 = 0; i2 < channels.Count; i2 += 2)
                        {
                            int nextIndex = i2 + 1;
                            Channel channel1 = (Channel)channels[i2];
                            Channel channel2 = (Channel)channels[nextIndex];

                            if (channel1.IsClipping || channel2.IsClipping)
                            {
                                string channel1Name = (channel1.Alias != null ? channel1.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + (channel1.ChannelTag + 1));
                                string channel2Name = (channel2.Alias != null ? channel2.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + (channel2.ChannelTag + 1));

                                // Names are separated by spaces only. For example, one clipping
                                // pair without aliases gives "Channel1 Channel2 are clipping".
                                tooltipString += channel1Name + " " + channel2Name + " ";
                            }
                        }

                        tooltipString += LocalizerStrings.LocalizeString("are clipping", "are clipping");
                    }
                    else tooltipString = LocalizerStrings.LocalizeString("Outputs status", "Outputs status");
                }
                else if(i == batteryIcon)
                {
                    // IN_USE and LOW both show the voltage; the icon color set in
                    // updateBatteryStatus tells them apart.
                    switch(DSPDevice.GetInstance().BatteryStatus)
                    {
                        case DSPDeviceBatteryStatus.WITHOUT_BATTERY:
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ not powered", "%@ not powered"), DSPDevice.GetDeviceName());
                            break;
                        case DSPDeviceBatteryStatus.IN_USE:
                            // Rounds to one decimal and formats with the invariant culture, so the
                            // separator is always a dot. For example, 12.46 gives "12.5V".
                            tooltipString = LocalizerStrings.LocalizeString("Battery level", "Battery level") + ": " + Math.Round(DSPDevice.GetInstance().BatteryLevel, 1).ToString(CultureInfo.InvariantCulture) + "V";
                            break;
                        case DSPDeviceBatteryStatus.LOW:
                            tooltipString = LocalizerStrings.LocalizeString("Battery level", "Battery level") + ": " + Math.Round(DSPDevice.GetInstance().BatteryLevel, 1).ToString(CultureInfo.InvariantCulture) + "V";
                            break;
                    }
                }
                else if (i == tempWarningIcon)
                {
                    // Without a connection, the tooltip only names the device's temperature, with
                    // no reading or warning.
                    if(Connector.Connected())
                    {
                        // Tooltip precedence runs in this order: power protection; the first muted
                        // chip pair from CH1_CH2 to CH7_CH8; critical device temperature; the
                        // first critical chip; any chip running high; otherwise the plain reading.
                        if (DSPDevice.GetInstance().PowerProtection)
                        {
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ in protection", "%@ in protection"), DSPDevice.GetDeviceName());
                        }
                        else if(DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.MUTED)
                        {
                            // The CH1_CH2 branch reads channels 0 and 1, and later branches read
                            // 2-3, 4-5 and 6-7. Channels therefore needs at least eight entries
                            // here.
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[0]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[1]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are muted due to high temperature of chip", "Muted chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.MUTED)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[2]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[3]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are muted due to high temperature of chip", "Muted chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.MUTED)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[4]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[5]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are muted due to high temperature of chip", "Muted chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.MUTED)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[6]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[7]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are muted due to high temperature of chip", "Muted chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().Temperature == DSPDeviceTemperatureStatus.CRITICAL)
                        {
                            // Rounds the Celsius value first and converts the rounded value. For
                            // example, 40.04 rounds to 40.0, and 40.0 × 1.8 + 32 = 104.0, shown as
                            // "40°C - 104°F" because the invariant culture prints whole doubles
                            // without decimals.
                            double temperatureInCelsius = Math.Round(DSPDevice.GetInstance().TemperatureLevel, 1);
                            double temperatureInFahrenheit = Math.Round((temperatureInCelsius * 1.8) + 32, 1);

                            tooltipString = LocalizerStrings.LocalizeString("Temperature", "Temperature") + ": " + temperatureInCelsius.ToString(CultureInfo.InvariantCulture) + "°C - " + temperatureInFahrenheit.ToString(CultureInfo.InvariantCulture) + "°F";
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.CRITICAL)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[0]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[1]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are going to be muted due to high temperature of chip", "Chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.CRITICAL)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[2]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[3]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are going to be muted due to high temperature of chip", "Chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.CRITICAL)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[4]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[5]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are going to be muted due to high temperature of chip", "Chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.CRITICAL)
                        {
                            string channel1Name = ((Channel)DSPDevice.GetInstance().Channels[6]).ChannelName;
                            string channel2Name = ((Channel)DSPDevice.GetInstance().Channels[7]).ChannelName;
                            tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ and %@ are going to be muted due to high temperature of chip", "Chip high temperature message"), channel1Name, channel2Name);
                        }
                        else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.HIGH
                                 || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.HIGH
                                 || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.HIGH
                                 || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.HIGH)
                        {
                            tooltipString = LocalizerStrings.LocalizeString("High temperature on chips of power stage", "High temperature on chips of power stage");
                        }
                        else
                        {
                            // Uses the same rounding and conversion as the critical branch; for
                            // example, 25.0 °C is shown as 77 °F.
                            double temperatureInCelsius = Math.Round(DSPDevice.GetInstance().TemperatureLevel, 1);
                            double temperatureInFahrenheit = Math.Round((temperatureInCelsius * 1.8) + 32, 1);

                            tooltipString = LocalizerStrings.LocalizeString("Temperature", "Temperature") + ": " + temperatureInCelsius.ToString(CultureInfo.InvariantCulture) + "°C - " + temperatureInFahrenheit.ToString(CultureInfo.InvariantCulture) + "°F";
                        }
                    }
                    else
                    {
                        tooltipString = string.Format(LocalizerStrings.LocalizeString("%@ temperature", "%@ temperature"), DSPDevice.GetDeviceName());
                    }


                }
                else if (i == currentWaningIcon)
                {
                    // Shorted speakers take precedence over overcurrent.
                    // updateOutputShortcutStatus turns the icon red for either condition.
                    if (DSPDevice.GetInstance().AreOutputSpeakersShortcutted)
                    {
                        ArrayList channels = DSPDevice.GetInstance().Channels;
                        tooltipString = LocalizerStrings.LocalizeString("Shortcut on channels", "Shortcut on channels") + ": ";

                        for(int i2 = 0; i2<channels.Count; i2++)
                        {
                            Channel channel = ((Channel)channels[i2]);

                            if(channel.SpeakerStatus == SpeakerStatusEnum.SHORT)
                            {
                                string channelName = (channel.Alias != null ? channel.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + (channel.ChannelTag + 1));

                                tooltipString += channelName + ", ";
                            }
                        }

                        // Applies the same trailing-separator trim as the open-speaker list, with
                        // the same effect on the ": " when no channel matched.
                        tooltipString = tooltipString.Substring(0, tooltipString.Length-2);
                    }
                    else if (DSPDevice.GetInstance().IsOutputShortcutted)
                    {
                        tooltipString = LocalizerStrings.LocalizeString("Overcurrent on channels", "Overcurrent on channels") + ": ";
                        var channels = DSPDevice.GetInstance().Channels;

                        // Pairs adjacent channels as the clipping list does. Both names are added
                        // when either channel reports overcurrent, separated by commas this time,
                        // and the final ", " is trimmed below.
                        for (int i2 = 0; i2 < channels.Count; i2 += 2)
                        {
                            int nextIndex = i2 + 1;
                            Channel channel1 = (Channel)channels[i2];
                            Channel channel2 = (Channel)channels[nextIndex];

                            if (channel1.Overcurrent || channel2.Overcurrent)
                            {
                                string channel1Name = (channel1.Alias != null ? channel1.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + (channel1.ChannelTag + 1));
                                string channel2Name = (channel2.Alias != null ? channel2.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + (channel2.ChannelTag + 1));

                                tooltipString += channel1Name + ", " + channel2Name + ", ";
                            }
                        }

                        tooltipString = tooltipString.Substring(0, tooltipString.Length - 2);
                    }
                    else tooltipString = LocalizerStrings.LocalizeString("Output shortcut status", "Output shortcut status");
                }
                else if (i == wifiIcon)
                {
                    // Both messages pass the device name to string.Format with the localized
                    // template as the format string.
                    if (WiFiModule.IsConnectedToDSPWifi()) tooltipString = string.Format(LocalizerStrings.LocalizeString("Connected to %@'s wifi network", "Connected to %@'s wifi network"), DSPDevice.GetDeviceName());
                    else tooltipString = string.Format(LocalizerStrings.LocalizeString("Not connected to %@'s wifi network", "Not connected to %@'s wifi network"), DSPDevice.GetDeviceName());
                }
                else if (i == usbIcon)
                {
                    if (USBHost.SharedHost().IsPlugged) tooltipString = string.Format(LocalizerStrings.LocalizeString("Plugged to %@'s USB", "Connected to %@'s USB"), DSPDevice.GetDeviceName());      
                    else tooltipString = string.Format(LocalizerStrings.LocalizeString("Not plugged to %@'s USB", "Not plugged to %@'s USB"), DSPDevice.GetDeviceName());
                }
                else if(i == dataIcon)
                {
                    tooltipString = LocalizerStrings.LocalizeString("Data sending", "Data sending");
                }

                // The tooltip is assigned to the image so icon_MouseLeave can find and close it.
                // Setting IsOpen shows it immediately instead of waiting for the hover delay.
                if(tooltipString != null)
                {
                    ToolTip tooltip = new ToolTip
                    {
                        Content = tooltipString
                    };

                    i.ToolTip = tooltip;
                    tooltip.IsOpen = true;
                }
                

            }
        }

        /// <summary>
        /// Closes the tooltip opened on enter and removes it, so the next icon_MouseEnter sees null
        /// and rebuilds the text from fresh state.
        /// </summary>
        private void icon_MouseLeave(object sender, MouseEventArgs e)
        {
            Image i = sender as Image;
            ToolTip tooltip = i.ToolTip as ToolTip;

            if(tooltip != null)
            {
                tooltip.IsOpen = false;
                i.ToolTip = null;
            }
        }

        private void closeAllTooltips()
        {
            if (outputClippingIcon.ToolTip != null)
            {
            }
        }

        /// <summary>
        /// Runs on a short-lived background thread started by StatusBar_sendEvent. Start only
        /// enables the timer; ticks then arrive on the thread pool.
        /// </summary>
        private void startTimeout()
        {
            if (blinkTimer != null)
            {
                blinkTimer.Start();
            }
        }

        /// <summary>
        /// The Enabled check keeps repeated protection updates from restarting a timer that is
        /// already running.
        /// </summary>
        private void startTemperatureTimeout()
        {
            if(temperatureBlinkTimer != null)
            {
                if(!temperatureBlinkTimer.Enabled) temperatureBlinkTimer.Start();
            }
        }

        /// <summary>
        /// Stops the blinking, after which the caller sets a steady image. Calling Stop on an idle
        /// timer has no effect.
        /// </summary>
        private void stopTemperatureTimeout()
        {
            if(temperatureBlinkTimer != null)
            {
                temperatureBlinkTimer.Stop();
            }
        }

        /// <summary>
        /// Each tick advances the data icon one frame: index 0 shows frame 0, 1 shows frame 1 and 2
        /// shows frame 2. The fourth tick restores frame 0 and stops the timer, so one send shows a
        /// 400 ms animation at the 100 ms interval.
        /// </summary>
        private void blink(Object source, ElapsedEventArgs e)
        {
            DispatcherPriority p = DispatcherPriority.Normal;
            // Invoke blocks the timer thread until the UI thread has applied the frame, so the
            // image change and the blinkIndex update here both happen on the UI thread.
            this.Dispatcher.Invoke(p, new Action(() =>
            {
                switch (blinkIndex)
                {
                    case 0:
                        dataIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_data_0.png", UriKind.Relative));
                        blinkIndex = 1;
                        break;
                    case 1:
                        dataIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_data_1.png", UriKind.Relative));
                        blinkIndex = 2;
                        break;
                    case 2:
                        dataIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_data_2.png", UriKind.Relative));
                        blinkIndex = 3;
                        break;
                    // Reached when blinkIndex is 3. Resetting the index to 0 lets the next send
                    // start again from the first frame.
                    default:
                        dataIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_data_0.png", UriKind.Relative));
                        blinkTimer.Stop();
                        blinkIndex = 0;
                        break;
                }
            }));
        }

        /// <summary>
        /// Toggles on each tick: index 0 shows off, 1 shows red, 2 shows off, and so on. The index
        /// keeps growing until updateTemperatureStatus resets it.
        /// </summary>
        private void blinkTemperatureIcon(Object source, ElapsedEventArgs e)
        {
            DispatcherPriority p = DispatcherPriority.Normal;
            this.Dispatcher.Invoke(p, new Action(() =>
            {
                BitmapImage image = null;

                if (temperatureBlinkIndex % 2 == 0) image = new BitmapImage(new Uri("/Resources/status_bar_temp_warning_off.png", UriKind.Relative));
                else image = new BitmapImage(new Uri("/Resources/status_bar_temp_warning_red.png", UriKind.Relative));

                tempWarningIcon.Source = image;

                temperatureBlinkIndex++;
            }));
        }

        /// <summary>
        /// While connected, only the two known device types set the label text. Any other type
        /// leaves the previous text in place but still shows the grid. When not connected, the grid
        /// is hidden.
        /// </summary>
        private void updateModelLabel()
        {
            if(DaldeLor.Logic.Connection.Connector.Connected())
            {
                if (DSPDevice.GetInstance().DeviceType == DSPDeviceEnum.ELTETO) modelLabel.Content = "IXVEVIK-MELMEDEX";
                else if (DSPDevice.GetInstance().DeviceType == DSPDeviceEnum.IXVEVIK_E802DSP) modelLabel.Content = "IXVEVIK-E802 DSP";

                modelGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                modelGrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Every update method builds a new BitmapImage from a relative resource path and touches
        /// UI elements. Each must therefore run on the dispatcher thread, and every caller in this
        /// class ensures that.
        /// </summary>
        private void updateInputClippingStatus()
        {
            if (DSPDevice.GetInstance().IsInputClipping) inputClippingIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_in_clipping_on.png", UriKind.Relative));
            else inputClippingIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_in_clipping_off.png", UriKind.Relative));
        }

        /// <summary>
        /// Lit for clipping or an open speaker; icon_MouseEnter decides which of the two the
        /// tooltip reports.
        /// </summary>
        private void updateOutputClippingStatus()
        {
            if (DSPDevice.GetInstance().IsOutputClipping || DSPDevice.GetInstance().AreOutputSpeakersOpen) outputClippingIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_out_clipping_on.png", UriKind.Relative));
            else outputClippingIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_out_clipping_off.png", UriKind.Relative));
        }

        private void updateOutputShortcutStatus()
        {
            if (DSPDevice.GetInstance().IsOutputShortcutted || DSPDevice.GetInstance().AreOutputSpeakersShortcutted) currentWaningIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_current_warning_red.png", UriKind.Relative));
            else currentWaningIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_current_warning_off.png", UriKind.Relative));
        }

        /// <summary>
        /// Picks the temperature icon by precedence. Protection or any muted chip makes it blink;
        /// any critical chip or a critical device shows steady red; any high reading shows yellow;
        /// a NORMAL report shows the on image; anything else shows off. Worse states win, so one
        /// critical chip shows red even if all other chips are normal.
        /// </summary>
        private void updateTemperatureStatus()
        {
            if (DSPDevice.GetInstance().PowerProtection
                || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.MUTED
                || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.MUTED
                || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.MUTED
                || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.MUTED)
            {
                // Resetting the index makes the blink begin on the off image. The timer is started
                // from a background thread, and startTemperatureTimeout leaves an already running
                // timer alone.
                temperatureBlinkIndex = 0;
                Thread blinkThread = new Thread(this.startTemperatureTimeout);
                blinkThread.IsBackground = true;
                blinkThread.Name = "Thread blink";

                blinkThread.Start();
                blinkThread.Join();
            }
            else if (DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.CRITICAL
                     || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.CRITICAL
                     || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.CRITICAL
                     || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.CRITICAL
                     || DSPDevice.GetInstance().Temperature == DSPDeviceTemperatureStatus.CRITICAL)
            {
                this.stopTemperatureTimeout();

                tempWarningIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_temp_warning_red.png", UriKind.Relative));
            }
            else if(DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.HIGH
                     || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.HIGH
                     || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.HIGH
                     || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.HIGH
                     || DSPDevice.GetInstance().Temperature == DSPDeviceTemperatureStatus.HIGH)
            {
                this.stopTemperatureTimeout();

                tempWarningIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_temp_warning_yellow.png", UriKind.Relative));
            }
            else if(DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH1_CH2) == DSPDeviceTemperatureStatus.NORMAL
                    || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH3_CH4) == DSPDeviceTemperatureStatus.NORMAL
                    || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH5_CH6) == DSPDeviceTemperatureStatus.NORMAL
                    || DSPDevice.GetInstance().getChipTemperature((int)AmplifierChipEnum.AMPLIFICADOR_CH7_CH8) == DSPDeviceTemperatureStatus.NORMAL
                    || DSPDevice.GetInstance().Temperature == DSPDeviceTemperatureStatus.NORMAL)
            {
                // NORMAL on any single chip or on the device is enough here, because all worse
                // states were ruled out above. The off image is left for statuses that match none
                // of these cases.
                this.stopTemperatureTimeout();

                tempWarningIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_temp_warning_on.png", UriKind.Relative));
            }
            else
            {
                this.stopTemperatureTimeout();

                tempWarningIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_temp_warning_off.png", UriKind.Relative));
            }
        }

        private void updateBatteryStatus()
        {
            // A status other than the three handled values leaves the current image unchanged.
            switch (DSPDevice.GetInstance().BatteryStatus)
            {
                case DSPDeviceBatteryStatus.WITHOUT_BATTERY:
                    batteryIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_battery_off.png", UriKind.Relative));
                    break;
                case DSPDeviceBatteryStatus.IN_USE:
                    batteryIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_battery_on.png", UriKind.Relative));
                    break;
                case DSPDeviceBatteryStatus.LOW:
                    batteryIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_battery_red.png", UriKind.Relative));
                    break;
            }
        }

        private void updateWiFiStatus()
        {
            if (WiFiModule.IsConnectedToDSPWifi()) wifiIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_wifi_on.png", UriKind.Relative));
            else wifiIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_wifi_off.png", UriKind.Relative));
        }

        private void updateUSBStatus()
        {
            if (USBHost.SharedHost().IsPlugged) usbIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_usb_on.png", UriKind.Relative));
            else usbIcon.Source = new BitmapImage(new Uri("/Resources/status_bar_usb_off.png", UriKind.Relative));
        }

        /// <summary>
        /// Raised by Connector on each send. The Enabled check means sends during an animation do
        /// not restart it, and the running cycle finishes its four ticks. blinkIndex is reset
        /// before starting so the cycle begins at frame 0.
        /// </summary>
        private void StatusBar_sendEvent(object source)
        {
            if (blinkTimer != null)
            {
                if (!blinkTimer.Enabled)
                {
                    blinkIndex = 0;

                    Thread blinkThread = new Thread(this.startTimeout);
                    blinkThread.IsBackground = true;
                    blinkThread.Name = "Thread blink";
                    
                    blinkThread.Start();

                }
            }
        }
        
        /// <summary>
        /// Runs the UI update synchronously on the dispatcher, blocking the USB host's calling
        /// thread until the icon is refreshed.
        /// </summary>
        private void WiFiStatusView_USBStatusEvent(USBHost host)
        {
            DispatcherPriority p = DispatcherPriority.Normal;
            this.Dispatcher.Invoke(p, new Action(() =>
            {
                this.closeAllTooltips();
                this.updateUSBStatus();
            }));
        }

        /// <summary>
        /// Mirrors the USB handler: it blocks the Wi-Fi module's calling thread until the Wi-Fi
        /// icon is refreshed.
        /// </summary>
        private void WiFiStatusView_WiFiStatusEvent(WiFiModule module)
        {
            DispatcherPriority p = DispatcherPriority.Normal;
            this.Dispatcher.Invoke(p, new Action(() =>
            {
                this.closeAllTooltips();
                this.updateWiFiStatus();
            }));
        }

        /// <summary>
        /// Handles only BOMB_PROTECTION_BASE, which refreshes the battery, temperature, clipping
        /// and shortcut icons together. Other change kinds are ignored here.
        /// </summary>
        private void StatusBar_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            DispatcherPriority p = DispatcherPriority.Normal;
            switch (change)
            {
                case TypeChangeEnum.BOMB_PROTECTION_BASE:
                    this.Dispatcher.Invoke(p, new Action(() =>
                    {
                        this.updateBatteryStatus();
                        this.updateTemperatureStatus();
                        this.updateInputClippingStatus();
                        this.updateOutputClippingStatus();
                        this.updateOutputShortcutStatus();
                    }));
                    break;
            }
        }
        /// <summary>
        /// Expects accessoryData to hold a DataFromDSP value under "typeChange". A missing key
        /// makes the indexer throw KeyNotFoundException, and a value of another type fails the
        /// cast.
        /// </summary>
        private void StatusBar_dataFromDSPEvent(Dictionary<string, object> accessoryData)
        {
            DataFromDSP typeChange = (DataFromDSP)accessoryData["typeChange"];
            DispatcherPriority p = DispatcherPriority.Normal;
            switch (typeChange)
            {
                case DataFromDSP.INPUT_CLIP:
                    this.Dispatcher.Invoke(p, new Action(() =>
                    {
                        this.updateInputClippingStatus();
                    }));
                    break;
                // OUTPUT_CLIP refreshes three icons, not only clipping. DataFromDSP kinds other
                // than the three listed are ignored.
                case DataFromDSP.OUTPUT_CLIP:
                    this.Dispatcher.Invoke(p, new Action(() =>
                    {
                        this.updateOutputClippingStatus();
                        this.updateOutputShortcutStatus();
                        this.updateTemperatureStatus();
                    }));
                    break;
                // Battery data also re-evaluates the temperature icon, whose blinking depends on
                // PowerProtection.
                case DataFromDSP.BATTERY_STATUS:
                    this.Dispatcher.Invoke(p, new Action(() =>
                    {
                        this.updateBatteryStatus();
                        this.updateTemperatureStatus();
                    }));
                    break;
            }
        }
        /// <summary>
        /// A second changeEvent handler, separate from StatusBar_changeEvent. It refreshes the
        /// model label when the model changes and on every BOMB_PROTECTION_BASE update, so the
        /// label's visibility follows the connection state.
        /// </summary>
        private void StatusBar_changeEvent1(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            DispatcherPriority p = DispatcherPriority.Normal;
            switch (change)
            {
                case TypeChangeEnum.DEVICE_MODEL:
                    this.Dispatcher.Invoke(p, new Action(() =>
                    {
                        this.updateModelLabel();
                    }));
                    break;
                case TypeChangeEnum.BOMB_PROTECTION_BASE:
                    this.Dispatcher.Invoke(p, new Action(() =>
                    {
                        this.updateModelLabel();
                    }));
                    break;
            }
        }
    }
}
