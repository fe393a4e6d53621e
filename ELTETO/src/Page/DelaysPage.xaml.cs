/*
 * Runs the delay page: each of eight on-screen slots pairs a selector that picks a channel with a
 * text box for that speaker's distance. Slot-to-channel choices and the layout choice are saved in
 * the general settings, and the slot positions for each layout come from an embedded JSON
 * resource. When the installer applies, the distances are turned into per-slot delays relative to
 * the farthest speaker and checked against the limit. The delays are then merged into the device's
 * current delays and sent to the device in one call. The chList, channelsSelector, channelsTextBox
 * and computedDelays lists are all indexed by slot, so the same index refers to the same slot in
 * each of them.
 */
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using ELTETO.Graphic;
using ELTETO.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELTETO.Page
{
    /// <summary>
    /// Logica di interazione per DelaysPage.xaml
    /// </summary>
    public partial class DelaysPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Selector buttons in slot order; the slot number is recovered from a sender with IndexOf.
        /// </summary>
        private ArrayList channelsSelector = new ArrayList();
        private ArrayList channelsTextBox = new ArrayList();
        /// <summary>
        /// Per-slot delay in samples from the last Apply, or -1 where the slot had no usable
        /// distance.
        /// </summary>
        private ArrayList computedDelays = new ArrayList();
        /// <summary>
        /// Layout table parsed from the resource, keyed "conf0", "conf1" and so on, each holding
        /// one entry per slot.
        /// </summary>
        private Dictionary<String, Object> jsonConfiguration;
        /// <summary>
        /// Slot-to-channel map: each entry is a channel index into DSPDevice.Channels, or -1 for an
        /// empty slot. The map is persisted as a whole under kDelayChannelList.
        /// </summary>
        private ArrayList chList;

        #region Keys and Values for User General Settings

        /// <summary>
        /// Setting keys: the chosen layout index, the slot-to-channel list, and the unit index (0 =
        /// cm, 1 = in).
        /// </summary>
        private const string kConfKey = "kConfKey";
        private const string kDelayChannelList = "kDelayChannelList";
        private const string kDelayMeasuramentUnit = "kDelayMeasuramentUnit";

        #endregion

        /// <summary>
        /// Page initializer.
        /// </summary>
        public DelaysPage()
        {
            InitializeComponent();
            // The panels assume the device exposes at least eight channels.
            ArrayList channels = DSPDevice.GetInstance().Channels;
            ch0Panel.Channel = (Channel)channels[0];
            ch1Panel.Channel = (Channel)channels[1];
            ch2Panel.Channel = (Channel)channels[2];
            ch3Panel.Channel = (Channel)channels[3];
            ch4Panel.Channel = (Channel)channels[4];
            ch5Panel.Channel = (Channel)channels[5];
            ch6Panel.Channel = (Channel)channels[6];
            ch7Panel.Channel = (Channel)channels[7];


            StringReader reader = new StringReader(ELTETO.Properties.Resources.delay_conf);
            string content = reader.ReadToEnd();
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();

            // JavaScriptSerializer turns JSON objects into dictionaries, arrays into ArrayList and
            // whole numbers into int, which is what updateChannelsConfiguration casts to.
            jsonConfiguration = serializer.Deserialize<Dictionary<string, Object>>(content);

            channelsSelector.Add(channelSelector0);
            channelsSelector.Add(channelSelector1);
            channelsSelector.Add(channelSelector2);
            channelsSelector.Add(channelSelector3);
            channelsSelector.Add(channelSelector4);
            channelsSelector.Add(channelSelector5);
            channelsSelector.Add(channelSelector6);
            channelsSelector.Add(channelSelector7);

            //Inizializzazione SelectorButton
            for (int x = 0; x < channelsSelector.Count; x++)
            {
                SelectorButton sb = (SelectorButton)channelsSelector[x];
                sb.selectionEvent += Selector_selectionEvent;
                sb.enableItemEvent += Selector_enableItemEvent;
                // Item 0 is always "Empty", so item k+1 stands for channel k. Every
                // selector/chList conversion relies on this off-by-one.
                sb.addItem(LocalizerStrings.LocalizeString("Empty","Empty"));
                foreach (Channel chInfo in channels)
                {
                    // Without an alias the label is 1-based, so a ChannelTag of 0 shows as
                    // "Channel 1".
                    string title = chInfo.Alias != null ? chInfo.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (chInfo.ChannelTag + 1);

                    sb.addItem(title);
                }
            }

            channelsTextBox.Add(channelTextBox0);
            channelsTextBox.Add(channelTextBox1);
            channelsTextBox.Add(channelTextBox2);
            channelsTextBox.Add(channelTextBox3);
            channelsTextBox.Add(channelTextBox4);
            channelsTextBox.Add(channelTextBox5);
            channelsTextBox.Add(channelTextBox6);
            channelsTextBox.Add(channelTextBox7);
            var tempCH = (ArrayList)DSPGeneralSettings.GetInstance().objectForKey(kDelayChannelList);
            if (tempCH != null){
                // The saved list is copied, so the page works on its own ArrayList rather than the
                // stored object.
                chList = new ArrayList((ArrayList)tempCH);
            } else {
                // With no saved list, all eight slots start empty.
                chList = new ArrayList();
                chList.Add(-1);
                chList.Add(-1);
                chList.Add(-1);
                chList.Add(-1);
                chList.Add(-1);
                chList.Add(-1);
                chList.Add(-1);
                chList.Add(-1);
            }
            computedDelays.Add(-1);
            computedDelays.Add(-1);
            computedDelays.Add(-1);
            computedDelays.Add(-1);
            computedDelays.Add(-1);
            computedDelays.Add(-1);
            computedDelays.Add(-1);
            computedDelays.Add(-1);

            // Shows the restored map: a stored -1 becomes item 0 ("Empty"), and channel 3 becomes
            // item 4.
            updateSelectors();

            Setup selectedSetup = DSPDevice.GetInstance().SelectedSetup;

            // Manual measurement is disabled whenever the selected setup refuses changes.
            manualPanelButton.State = selectedSetup.areChangesAllowed() ? ButtonState.NotSelected : ButtonState.Disabled;
        }

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            manualPanelButton.Title = LocalizerStrings.LocalizeString("Manual measurement", "Manual measurement");
            manualPanelButton.clickEvent += ManualPanelButton_clickEvent;

            resetButton.Title = LocalizerStrings.LocalizeString("Reset", "Reset");
            resetButton.clickEvent += ResetButton_clickEvent;

            computeButton.Title = LocalizerStrings.LocalizeString("Apply", "Apply");
            computeButton.clickEvent += ComputeButton_clickEvent;

            unitSelector.addItem("cm");
            unitSelector.addItem("in");
            // The saved unit index defaults to 0, which is centimetres.
            int ss = DSPGeneralSettings.GetInstance().intForKey(kDelayMeasuramentUnit, 0);
            unitSelector.SelectedIndex = ss;
            
            configurationSelector.addItem(LocalizerStrings.LocalizeString("Conf.", "Conf.") +" 1");
            configurationSelector.addItem(LocalizerStrings.LocalizeString("Conf.", "Conf.") + " 2");
            configurationSelector.addItem(LocalizerStrings.LocalizeString("Conf.", "Conf.") + " 3");
            // The handler is attached before the saved layout is selected, so that selection can
            // also reach ConfigurationSelector_selectionEvent.
            configurationSelector.selectionEvent += ConfigurationSelector_selectionEvent;

            configurationSelector.SelectedIndex = DSPGeneralSettings.GetInstance().intForKey(kConfKey, 0);

            updateChannelsConfiguration();
        }
        
        /// <summary>
        /// Pushes chList into the selectors by adding one to each channel index to skip the "Empty"
        /// item.
        /// </summary>
        private void updateSelectors() {
            for (int x = 0; x < chList.Count; x++) {
                int chID = (int)chList[x];
                SelectorButton selector = (SelectorButton)channelsSelector[x];
                selector.SelectedIndex = (chID + 1);
            }
        }

        /// <summary>
        /// Moves each slot's selector and text box to the [left, top] margins given by the layout
        /// matching the selected configuration. The layout's entry count must not exceed the eight
        /// slots, and its coordinates must be whole numbers for the int casts to succeed.
        /// </summary>
        private void updateChannelsConfiguration()
        {
            ArrayList confArray = (ArrayList)jsonConfiguration["conf" + configurationSelector.SelectedIndex];
            for (int x = 0; x < confArray.Count; x++)
            {
                Dictionary<string, object> element = (Dictionary<string, object>)confArray[x];
                ArrayList positionSelector = (ArrayList)element["selector"];
                ArrayList positionText = (ArrayList)element["textBox"];
                SelectorButton sb = (SelectorButton)channelsSelector[x];
                TextBox tb = (TextBox)channelsTextBox[x];

                sb.Margin = new Thickness((int)positionSelector[0], (int)positionSelector[1], 0, 0);
                tb.Margin = new Thickness((int)positionText[0], (int)positionText[1], 0, 0);
            }
        }

        private void ConfigurationSelector_selectionEvent(SelectorButton source, int index)
        {
            // Saves the layout choice before re-positioning the slots.
            DSPGeneralSettings.GetInstance().setIntForKey(kConfKey, index);
            updateChannelsConfiguration();
        }

        private void ManualPanelButton_clickEvent(BasicButton sender)
        {
            // A sender state of 0 switches the button to Selected; any other state switches it
            // back to Unselected. The measurement grid is shown only while the button is Selected,
            // and Hidden keeps its layout space.
            manualPanelButton.State = sender.State == 0 ? ButtonState.Selected : ButtonState.NotSelected;
            measurementGrid.Visibility = manualPanelButton.State == ButtonState.Selected ? Visibility.Visible : Visibility.Hidden;
        }
        
        private void ComputeButton_clickEvent(BasicButton sender)
        {
            Keyboard.ClearFocus();
            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Asterisk;

            string title = DSPDevice.GetDeviceName();
            string message = LocalizerStrings.LocalizeString("Delays are going to be compute and apply. Are you sure?", "Delays are going to be compute and apply. Are you sure?");



            MessageBoxResult result = MessageBox.Show(message, title, button, icon);

            if (result == MessageBoxResult.Yes)
            {

                // Builds one distance per slot. A slot gets -1 when it is empty or its text is
                // blank, so -1 marks "no value" in both this list and computedDelays.
                List<double> distances = new List<double>();
            
                for (int x = 0; x < chList.Count; x++)
                {
                    int chID = (int)chList[x];
                    if (chID != -1)
                    {
                        TextBox tb = (TextBox)channelsTextBox[x];
                        if (tb.Text.Length > 0)
                        {
                            // The invariant culture parses the dot decimal separator that
                            // numericTextBoxInput allows.
                            double distance;
                            if (!double.TryParse(tb.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out distance))
                                distance = -1;
                            distances.Add(distance);
                        }
                        else
                        {
                            distances.Add(-1);
                        }
                    }
                    else
                    {
                        distances.Add(-1);
                    }
                }
                double maxDistance = distances.Max();
                int maxIndex = distances.IndexOf(maxDistance);
                for (int i = 0; i < distances.Count; i++)
                {
                    int chID = (int)chList[i];
                    double distance = distances[i];

                    if (distance != -1)
                    {
                        // Delays are measured from the farthest speaker: it gets 0, and a nearer
                        // one waits for the difference. For example, with distances of 500 and 400
                        // the nearer one is 100 units closer.
                        distance = maxDistance - distance;

                        // Inches are divided by 0.3937 to get centimetres, so 100 in becomes about
                        // 254 cm.
                        double distanceInCM = unitSelector.SelectedIndex == 0 ? distance : distance / 0.3937;
                        // Centimetres times 10 gives millimetres. Dividing by 331.5 (metres per
                        // second, which equals millimetres per millisecond) gives milliseconds.
                        // For example, 100 cm gives 1000 / 331.5 ≈ 3.017 ms.
                        double timeToCoverem = distanceInCM*10 / 331.5;
                        // Milliseconds are converted to samples at 96000 per second and truncated.
                        // For example, 3.017 ms gives 289.6, stored as 289.
                        int delay = (int)((timeToCoverem / 1000.0) * 96000.0);

                        computedDelays[i] = delay;
                    }
                    else {
                        computedDelays[i] = -1;
                    }
                }
                // Stops at the first failing slot: a missing value is marked yellow and an
                // over-limit delay red, and nothing is sent.
                bool status = true;
                ArrayList listOfChannel = DSPDevice.GetInstance().Channels;
                for (int i = 0; i < chList.Count; i ++) {
                    int chID = (int)chList[i];
                    int compDelay = (int)computedDelays[i];

                    // Only an assigned slot with a blank box can reach -1 here, because typed
                    // input cannot be negative.
                    if (chID != -1 && compDelay == -1)
                    {
                        Channel ch = (Channel)listOfChannel[chID];
                        string aliasOrID = ch.Alias != null ? ch.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (ch.ChannelTag + 1);
                        SystemSounds.Beep.Play();
                        // Because the enable rule keeps channels unique in chList, IndexOf returns
                        // the current slot i.
                        int index = chList.IndexOf(chID);
                        TextBox tb = (TextBox)channelsTextBox[index];
                        tb.Background = new SolidColorBrush(Colors.Yellow);

                        MessageBoxButton buttonMessage = MessageBoxButton.OK;
                        MessageBoxImage iconMessage = MessageBoxImage.Exclamation;

                        string titleMessage = LocalizerStrings.LocalizeString("Warning", "Warning");
                        string messageMessage = String.Format(LocalizerStrings.LocalizeString("No value for %@", "No value for %@"), aliasOrID);

                        MessageBoxResult resultMessage = MessageBox.Show(messageMessage, titleMessage, buttonMessage, iconMessage);
                        status = false;
                        break;
                    }
                    else if (chID != -1 && compDelay > DaldeLor.Constants.kMaxDelayTick)
                    {
                        Channel ch = (Channel)listOfChannel[chID];
                        string aliasOrID = ch.Alias != null ? ch.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (ch.ChannelTag + 1);
                        int index = chList.IndexOf(chID);
                        TextBox tb = (TextBox)channelsTextBox[index];
                        tb.Background = new SolidColorBrush(Colors.Red);
                        SystemSounds.Beep.Play();
                        MessageBoxButton buttonMessage = MessageBoxButton.OK;
                        MessageBoxImage iconMessage = MessageBoxImage.Exclamation;

                        string titleMessage = LocalizerStrings.LocalizeString("Warning", "Warning");
                        string messageMessage = String.Format(LocalizerStrings.LocalizeString("%@ exceeds the maximum value delay", "%@ exceeds the maximum value delay"), aliasOrID);

                        MessageBoxResult resultMessage = MessageBox.Show(messageMessage, titleMessage, buttonMessage, iconMessage);
                        status = false;
                        break;
                    }
                }
                if (status) {
                    // Starts from every channel's current delay, indexed by ChannelTag, so
                    // channels that no slot refers to keep their value. Slot results then
                    // overwrite the entries of their chosen channels.
                    UInt16[] delayValues = new UInt16[listOfChannel.Count];
                    foreach (Channel ch in listOfChannel) {
                        delayValues[ch.ChannelTag] =(UInt16)ch.Delay;
                    }
                    for (int i = 0; i < chList.Count; i++)
                    {
                        int chID = (int)chList[i];

                        int compDelay = (int)computedDelays[i];

                        if (compDelay != -1)
                            delayValues[chID] = (UInt16)compDelay;
                    }

                    Dictionary<String, Object> objectOption = new Dictionary<string, object>();
                    objectOption.Add("updateSlider", true);

                    // All channels are sent in one call, together with the "updateSlider" option.
                    DSPDevice.GetInstance().changeDelayForAllChannel(delayValues, objectOption);
                }

            }
        }

        /// <summary>
        /// Clears only the distances: the channel assignments in chList and the stored delays stay
        /// as they are. A box whose text changes also raises TextChanged, which resets its
        /// background.
        /// </summary>
        private void ResetButton_clickEvent(BasicButton sender)
        {
            foreach (TextBox tb in channelsTextBox)
            {
                tb.Text = "";
            }
        }
        #endregion

        private void Selector_selectionEvent(SelectorButton source, int index)
        {
            // The sender's position in channelsSelector identifies the slot. Item 0 stores -1
            // ("Empty"), and item k stores channel k-1.
            int chSIndex = channelsSelector.IndexOf(source);
            chList[chSIndex] = index-1;
            // The whole map is saved on every change, so the assignment survives reopening the
            // page.
            DSPGeneralSettings.GetInstance().setObject(kDelayChannelList, chList);
        }

        /// <summary>
        /// Decides whether a selector item may be picked. "Empty" is always allowed, and a channel
        /// is refused while any slot already holds it, including the asking slot itself. This keeps
        /// each channel in at most one slot.
        /// </summary>
        private bool Selector_enableItemEvent(SelectorButton source, int index)
        {
            if (index != 0)
            {
                return !chList.Contains(index - 1);
            }
            return true;
        }

        /// <summary>
        /// Filters typed characters before they reach the box. Digits and at most one dot in the
        /// incoming text are accepted, and a single "." is refused if the box already has one. Any
        /// attempt at input also clears the warning colour.
        /// </summary>
        private void numericTextBoxInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Background = new SolidColorBrush(Colors.White);

            Regex regex = new Regex("^[0-9]*(?:\\.[0-9]*)?$");
            if (regex.IsMatch(e.Text) && !(e.Text == "." && tb.Text.Contains(e.Text)))
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Any edit removes the yellow or red warning set by the Apply checks.
        /// </summary>
        private void delayTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Background = new SolidColorBrush(Colors.White);
        }
    }
}
