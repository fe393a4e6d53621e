/*
 * Shows one input channel's name, level meter and attenuation, chosen by a zero-based channel
 * index. The meter thresholds and the attenuation list are set once in the constructor. On Loaded
 * the column subscribes to DSPDevice for setting changes and RMS readbacks, and on Unloaded it
 * detaches again. RMS readbacks drive the meter. A chosen attenuation is sent to DSPDevice, whose
 * change event then re-selects the stored value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor;
using System.Collections;
using DaldeLor.Logic.Channels;

namespace ELTETO.Graphic.Panels
{
    public partial class InputChannelColumn : UserControl
    {
        /// <summary>
        /// -1 means no channel is assigned, and updateAttenuation does nothing until a real index
        /// is set.
        /// </summary>
        private int channelIndex = -1;

        public InputChannelColumn()
        {
            InitializeComponent();
            // Meter thresholds run from 1 down to -40 in 19 steps, one dB apart near the top and
            // wider apart further down.
            vuMeter.Threshold = new double[19] { 1, 0, -1, -2, -3, -4, -5, -6, -7, -8, -9, -10, -11, -13, -15, -17, -20, -30, -40 };
            // i from -12 to 6 adds 19 items labelled from 12 dB down to -6 dB, so item index k
            // carries the label 12 - k.
            for(int i = -12; i <= 6; i++)
            {
                attenuationSelector.addItem(String.Format("{0} dB", -1 * i));
            }
            Console.WriteLine("attenuationSelector items count " + Enumerable.Count<string>(attenuationSelector.getItems()));
            attenuationSelector.selectionEvent += this.AttenuationSelector_selectionEvent;
        }

        #region Setters and Getters

        /// <summary>
        /// Setting the index refreshes the name and attenuation at once, so the column can be
        /// assigned before or after it loads.
        /// </summary>
        public int ChannelIndex {
            get
            {
                return channelIndex;
            }
            set
            {
                channelIndex = value;
                updateChannelName();
                updateAttenuation();
            }
        }

        #endregion

        #region Private methods

        private void updateTheme()
        {
            Color fontColor = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ? DaldeLor.Constants.kEltarenColorFontDay : DaldeLor.Constants.kEltarenColorFontNight;
            channelTextBlock.Foreground = new SolidColorBrush(fontColor);
        }

        private void updateChannelName()
        {
            channelTextBlock.Text = LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (channelIndex + 1);
        }

        private void updateAttenuation()
        {
            // Skips unassigned columns and indices beyond the device's list, so an empty list
            // leaves the selector unchanged.
            if (channelIndex == -1) return;
            ArrayList attenuationArray = DSPDevice.GetInstance().AttenuationForAllChannels;
            if (attenuationArray.Count <= channelIndex) return;
            Console.WriteLine("channelIndex " + channelIndex + " attenuation " + attenuationArray[channelIndex]);
            // A stored attenuation a selects item -a, so stored values run from 0 to -18; e.g. -5
            // selects item 5. The list entries must be boxed ints for the cast to succeed.
            attenuationSelector.SelectedIndex = -1 * (int)attenuationArray[channelIndex];
        }

        #endregion

        #region Event listeners

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent += this.DSPDevice_changeEvent;
            DSPDevice.GetInstance().dataFromDSPEvent += this.DSPDevice_dataFromDSPEvent;
            updateTheme();
            updateChannelName();
            updateAttenuation();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent -= this.DSPDevice_changeEvent;
            DSPDevice.GetInstance().dataFromDSPEvent -= this.DSPDevice_dataFromDSPEvent;
        }

        private void AttenuationSelector_selectionEvent(SelectorButton source, int index)
        {
            // Reverse of updateAttenuation: item index k is stored as -k, and the device is only
            // called when that differs from the stored value.
            ArrayList attenuationArray = DSPDevice.GetInstance().AttenuationForAllChannels;
            int newValue = -1 * index;
            int oldValue = (int)attenuationArray[channelIndex];
            if(newValue != oldValue)
                DSPDevice.GetInstance().changeAnalogInputAttenuation(channelIndex, newValue, new Dictionary<String, Object>());
        }

        private void DSPDevice_dataFromDSPEvent(Dictionary<String, Object> accessoryData)
        {
            System.Windows.Threading.DispatcherPriority normalPri = System.Windows.Threading.DispatcherPriority.Normal;
            // The typeChange entry tells what kind of data arrived. For RMS readbacks, the list
            // under kDSPRMSReadbackValues holds one double per channel, which is read at this
            // column's index on the UI thread.
            DaldeLor.Logic.Connection.DataFromDSP type = (DaldeLor.Logic.Connection.DataFromDSP)accessoryData["typeChange"];
            switch (type)
            {
                case DaldeLor.Logic.Connection.DataFromDSP.RMS_readBack:
                    ArrayList rmsValues = (ArrayList)accessoryData["kDSPRMSReadbackValues"];
                    this.Dispatcher.Invoke(normalPri, new Action(
                        () =>
                        {
                            double rms = (double)rmsValues[channelIndex];
                            vuMeter.DisplayValue(rms);
                        }));

                    break;
            }
        }

        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            System.Windows.Threading.DispatcherPriority normalPri = System.Windows.Threading.DispatcherPriority.Normal;

            switch (change)
            {
                // Setup, preset and attenuation changes can all alter the stored attenuation, so
                // each one re-selects it.
                case TypeChangeEnum.Setup_selected:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                            () =>
                                            {
                                                updateAttenuation();
                                            }
                    ));
                    break;
                case TypeChangeEnum.Preset_selected:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                            () =>
                                            {
                                                updateAttenuation();
                                            }
                    ));
                    break;

                case TypeChangeEnum.Input_attenuation_set:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                            () =>
                                            {
                                                updateAttenuation();
                                            }
                    ));
                        break;
                case TypeChangeEnum.DSP_audioInputClippingProtection:
                    this.Dispatcher.Invoke(normalPri, new Action(
                                            () =>
                                            {
                                                // Clipping protection drops the meter to -90, well
                                                // below its lowest threshold of -40.
                                                vuMeter.DisplayValue(-90.0);
                                            }
                    ));
                    break;
            }
        }

        #endregion




    }
}
