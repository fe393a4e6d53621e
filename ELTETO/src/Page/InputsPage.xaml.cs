/*
 * Mirrors the amplifier's input enable flags, extra digital gain and setup permission into the
 * page's buttons, and sends the user's choices back through the device singleton. On Loaded the
 * page subscribes to the device change event, asks the device over the connection to start level
 * readback and refreshes every control; Unloaded undoes the subscription and the readback. Device
 * notifications are switched by kind and run on the UI thread before the matching refresh methods
 * are called. Each routing button opens its own popup panel above itself and stays highlighted
 * until that panel raises its closing event.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ELTETO.Graphic;
using ELTETO.Graphic.Panels;
using DaldeLor;
using DaldeLor.Logic;
using DaldeLor.Help;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Inputs;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace ELTETO.Page
{
    /// <summary>
    /// Lógica de interacción para InputsPage.xaml
    /// </summary>
    public partial class InputsPage : UserControl
    {
        #region LifeCycle
        /// <summary>
        /// Wires the controls once per page instance; the device event is subscribed later in
        /// Loaded, because the page can be loaded and unloaded more than once.
        /// </summary>
        public InputsPage()
        {
            InitializeComponent();

            // Each column gets the index of its grid position, 0 to 5 from left to right, so
            // column and channel numbers match.
            columnCH0.ChannelIndex = 0;
            columnCH1.ChannelIndex = 1;
            columnCH2.ChannelIndex = 2;
            columnCH3.ChannelIndex = 3;
            columnCH4.ChannelIndex = 4;
            columnCH5.ChannelIndex = 5;

            // All three input buttons share one handler, which tells them apart by comparing the
            // sender with the named fields.
            analogButton.clickEvent += Button_clickEvent;
            usbButton.clickEvent += Button_clickEvent;
            toslinkButton.clickEvent += Button_clickEvent;

            routingButton.clickEvent += RoutingButton_clickEvent;
            routingUSBButton.clickEvent += RoutingUSBButton_clickEvent;
            routingToslinkButton.clickEvent += RoutingToslinkButton_clickEvent;

            // Item order follows ExtraGainButton_selectionEvent, which sends 0, 6 or 9 dB for
            // index 0, 1 or 2.
            extraAnalogGainButton.addItem("0 dB");
            extraAnalogGainButton.addItem("6 dB");
            extraAnalogGainButton.addItem("9 dB");
            extraAnalogGainButton.TitleSelectable = false;
            extraAnalogGainButton.selectionEvent += ExtraGainButton_selectionEvent;

            // Item order is the value sent to the device: picking "3 dB" reports index 1, which
            // ExtraDigitalGainButton_selectionEvent passes on unchanged. updateExtraDigitalGain
            // writes the device value back as the selected index, so device values must stay
            // within 0 to 2.
            extraDigitalGainButton.addItem("0 dB");
            extraDigitalGainButton.addItem("3 dB");
            extraDigitalGainButton.addItem("6 dB");
            extraDigitalGainButton.TitleSelectable = false;
            extraDigitalGainButton.selectionEvent += ExtraDigitalGainButton_selectionEvent;
        }
        #endregion

        #region
        /// <summary>
        /// Sets colours, theme background images and all localized texts; the XAML defines no text,
        /// so labels and titles stay empty until this runs.
        /// </summary>
        private void updateTheme()
        {
            // Any theme other than Day gets the night colour.
            Color fontColor = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;

            this.attenuationTextBlock.Foreground = new SolidColorBrush(fontColor);
            this.enabledInputsTextBlock.Foreground = new SolidColorBrush(fontColor);
            this.analogLabel.Foreground = new SolidColorBrush(fontColor);
            this.usbLabel.Foreground = new SolidColorBrush(fontColor);
            this.toslinkLabel.Foreground = new SolidColorBrush(fontColor);
            this.extraGainTextBlock.Foreground = new SolidColorBrush(fontColor);
            this.extraAnalogGainLabel.Foreground = new SolidColorBrush(fontColor);
            this.extraDigitalGainLabel.Foreground = new SolidColorBrush(fontColor);
            String themeString = ThemeMonitor.GetInstance().stringCurrentTheme();

            // The theme string is appended to the base name, so each background needs one image
            // under /Resources for every theme suffix.
            this.channelsMonitorBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_out_power_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            this.enabledInputsBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_enabled_inputs_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            this.extraGainnBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_inputs_extra_gain_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            //Localization
            this.analogLabel.Content = LocalizerStrings.LocalizeString(@"Analog", @"Analog");
            this.usbLabel.Content = LocalizerStrings.LocalizeString(@"USB", @"USB");
            this.toslinkLabel.Content = LocalizerStrings.LocalizeString(@"Toslink", @"Toslink");
            this.routingButton.Title = LocalizerStrings.LocalizeString(@"Analog routing", @"Analog routing");
            this.routingUSBButton.Title = LocalizerStrings.LocalizeString(@"USB routing", @"USB routing");
            this.routingToslinkButton.Title = LocalizerStrings.LocalizeString(@"Toslink routing", @"Toslink routing");
            this.attenuationTextBlock.Text = LocalizerStrings.LocalizeString(@"Attenuations", @"Attenuations");
            this.enabledInputsTextBlock.Text = LocalizerStrings.LocalizeString(@"Enabled inputs", @"Enabled inputs");
            this.extraGainTextBlock.Text = LocalizerStrings.LocalizeString(@"Extra gain", @"Extra gain");
            this.extraAnalogGainLabel.Content = LocalizerStrings.LocalizeString(@"Analog input", @"Analog input");
            this.extraDigitalGainLabel.Content = LocalizerStrings.LocalizeString(@"Digital input", @"Digital input");
        }




        /// <summary>
        /// Order of steps: subscribe, request readback, then pull the current state from the device
        /// into every control.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in Unloaded, so a page that is loaded again still has
            // exactly one subscription and gets no updates while detached.
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;

            enableRMS();
            updateInputs();
            updateTheme();
            updateExtraAnalogGain();
            updateExtraDigitalGain();
            updateRoutingButtons();
        }

        /// <summary>
        /// Reverses Loaded, so the device event no longer calls into a detached page and readback
        /// is switched off.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
            disableRMS();
        }

        private void updateExtraAnalogGain()
        {
            // The device keeps the gain in dB: 6 shows item 1, 9 item 2, anything else item 0.
            int gain = DSPDevice.GetInstance().ExtraGainAnalogInput;
            extraAnalogGainButton.SelectedIndex = gain == 9 ? 2 : (gain == 6 ? 1 : 0);
        }

        /// <summary>
        /// The device value is used directly as the index into the "0 dB", "3 dB", "6 dB" items.
        /// </summary>
        private void updateExtraDigitalGain()
        {
            extraDigitalGainButton.SelectedIndex = DSPDevice.GetInstance().ExtraGainDigitalInput;
            
        }

        /// <summary>
        /// Shows each input's enable flag as its button state: Selected when enabled, NotSelected
        /// otherwise.
        /// </summary>
        private void updateInputs()
        {
            // Positions are fixed: 0 is analog, 1 USB, 2 Toslink, the same indexes
            // Button_clickEvent uses. A list with fewer than three entries throws
            // ArgumentOutOfRangeException, and a non-Input entry throws InvalidCastException.
            ArrayList inputs = DSPDevice.GetInstance().InputsList;
            Input analog = (Input)inputs[0];
            Input usb = (Input)inputs[1];
            Input toslink = (Input)inputs[2];

            analogButton.State = analog.Enabled ? ButtonState.Selected : ButtonState.NotSelected;
            usbButton.State = usb.Enabled ? ButtonState.Selected : ButtonState.NotSelected;
            toslinkButton.State = toslink.Enabled ? ButtonState.Selected : ButtonState.NotSelected;
        }

        /// <summary>
        /// All three routing buttons follow one rule: they are usable only when the selected setup
        /// allows changes, and Disabled otherwise.
        /// </summary>
        private void updateRoutingButtons()
        {
            Setup setup = DSPDevice.GetInstance().SelectedSetup;

            if (setup.areChangesAllowed())
            {             
                routingButton.State = ButtonState.NotSelected;
                routingToslinkButton.State = ButtonState.NotSelected;
                routingUSBButton.State = ButtonState.NotSelected;
            }
            else
            {
                routingButton.State = ButtonState.Disabled;
                routingToslinkButton.State = ButtonState.Disabled;
                routingUSBButton.State =  ButtonState.Disabled;
            }
        }

        /// <summary>
        /// Asks the device to start level readback for the live channel meters; when there is no
        /// connection nothing is sent and nothing is queued for later.
        /// </summary>
        private void enableRMS()
        {
            if (Connector.GetInstance().IsConnected)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                // Value 1 turns readback on; disableRMS sends the same key with 0.
                accessoryData.Add("kDSPRMSReadbackEnable", (int)1);
                Command readCommand = new Command(CommandType.CommandSetExtended, accessoryData);
                Connector.GetInstance().sendCommand(readCommand);
            }
        }

        /// <summary>
        /// Mirror of enableRMS with value 0, and the same connection check.
        /// </summary>
        private void disableRMS()
        {
            if (Connector.GetInstance().IsConnected)
            {
                Dictionary<string, object> accessoryData = new Dictionary<string, object>();
                accessoryData.Add("kDSPRMSReadbackEnable", (int)0);
                Command readCommand = new Command(CommandType.CommandSetExtended, accessoryData);
                Connector.GetInstance().sendCommand(readCommand);
            }
        }

        private void ExtraGainButton_selectionEvent(SelectorButton source, int index)
        {
            int extraGainAnalog = 0;
            switch (index)
            {
                case 0:
                    extraGainAnalog = 0;
                    break;
                case 1:
                    extraGainAnalog = 6;
                    break;
                case 2:
                    extraGainAnalog = 9;
                    break;
                default:
                    extraGainAnalog = 0;
                    break;
            }

            DSPDevice.GetInstance().changeExtraGainAnalogInput(extraGainAnalog);
        }

        /// <summary>
        /// Sends the picked item's index, not a dB figure; the device then raises
        /// ExtraGainDigitalInputUpdated, and that notification resets the selector from the device
        /// value.
        /// </summary>
        private void ExtraDigitalGainButton_selectionEvent(SelectorButton source, int index)
        {
            DSPDevice.GetInstance().changeExtraGainDigitalInput(index);
        }


        /// <summary>
        /// Toggles an input through the device only when it is not the active one; the page waits
        /// for the device's change notification to repaint the buttons.
        /// </summary>
        private void Button_clickEvent(RoundedButton sender)
        {
            // Read once per click; each branch compares the active input's channel with the
            // channel of the button that was clicked.
            Input currentInput = DSPDevice.GetInstance().CurrentInput;

            if (sender == this.analogButton)
            {
                // A click on the active input's button is refused with a warning and nothing is
                // sent, so the active input's enable state can't be changed here.
                if (currentInput.InputChannel != InputChannelEnum.Analog)
                {
                    Input analogInput = (Input)DSPDevice.GetInstance().InputsList[0];
                    DSPDevice.GetInstance().changeInputEnable(analogInput);
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show(LocalizerStrings.LocalizeString(@"You can't disable this input because it is the current input",@"Disable input"), LocalizerStrings.LocalizeString(@"Input",@"Input"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else if (sender == this.usbButton)
            {
                if (currentInput.InputChannel != InputChannelEnum.USB)
                {
                    Input usbInput = (Input)DSPDevice.GetInstance().InputsList[1];
                    DSPDevice.GetInstance().changeInputEnable(usbInput);
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show(LocalizerStrings.LocalizeString(@"You can't disable this input because it is the current input", @"Disable input"), LocalizerStrings.LocalizeString(@"Input", @"Input"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else if (sender == this.toslinkButton)
            {
                if (currentInput.InputChannel != InputChannelEnum.Toslink)
                {
                    Input toslinkInput = (Input)DSPDevice.GetInstance().InputsList[2];
                    DSPDevice.GetInstance().changeInputEnable(toslinkInput);
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show(LocalizerStrings.LocalizeString(@"You can't disable this input because it is the current input", @"Disable input"), LocalizerStrings.LocalizeString(@"Input", @"Input"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Creates a new panel and popup on every click; the button stays Selected until the panel
        /// raises its closing event.
        /// </summary>
        private void RoutingButton_clickEvent(BasicButton sender)
        {
            AnalogInputRouting panel = new AnalogInputRouting();
            panel.closingEvent += AnalogRoutingPopup_closingEvent;
            Popup popupWindow = new Popup();
            // Placement Top with VerticalOffset -5 puts the popup above the button with a 5-unit
            // gap, and StaysOpen false lets WPF close it when the user clicks elsewhere.
            popupWindow.PopupAnimation = PopupAnimation.Fade;
            popupWindow.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            popupWindow.VerticalOffset = -5;
            // The offset is measured from the button's left edge: with a 120-wide button, 120 -
            // 620 = -500 moves the popup 500 units to the left.
            popupWindow.HorizontalOffset = this.routingButton.Width - 620;
            popupWindow.Child = panel;
            popupWindow.PlacementTarget = this.routingButton;
            popupWindow.StaysOpen = false;
            popupWindow.IsOpen = true;
            this.routingButton.State = ButtonState.Selected;
        }
        
        private void RoutingUSBButton_clickEvent(BasicButton sender)
        {
            // Same popup layout as the analog panel but with a 340 offset constant, anchored on
            // the USB routing button.
            USBInputRouting panel = new USBInputRouting();
            panel.closingEvent += USBRoutingPopup_closingEvent;
            Popup popupWindow = new Popup();
            popupWindow.PopupAnimation = PopupAnimation.Fade;
            popupWindow.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            popupWindow.VerticalOffset = -5;
            popupWindow.HorizontalOffset = this.routingButton.Width - 340;
            popupWindow.Child = panel;
            popupWindow.PlacementTarget = this.routingUSBButton;
            popupWindow.StaysOpen = false;
            popupWindow.IsOpen = true;
            this.routingUSBButton.State = ButtonState.Selected;
        }

        private void RoutingToslinkButton_clickEvent(BasicButton sender)
        {
            // Same layout as the USB panel, anchored on and offset from the Toslink routing
            // button.
            ToslinkInputRouting panel = new ToslinkInputRouting();
            panel.closingEvent += ToslinkRoutingPopup_closingEvent;
            Popup popupWindow = new Popup();
            popupWindow.PopupAnimation = PopupAnimation.Fade;
            popupWindow.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            popupWindow.VerticalOffset = -5;
            // With a 120-wide Toslink button, 120 - 340 = -220 moves the popup 220 units to the
            // left.
            popupWindow.HorizontalOffset = this.routingToslinkButton.Width - 340;
            popupWindow.Child = panel;
            popupWindow.PlacementTarget = this.routingToslinkButton;
            popupWindow.StaysOpen = false;
            popupWindow.IsOpen = true;
            this.routingToslinkButton.State = ButtonState.Selected;
        }

        /// <summary>
        /// Each closing handler clears only its own button's highlight, so routing panels opened
        /// one after another don't clear each other.
        /// </summary>
        void AnalogRoutingPopup_closingEvent()
        {
            this.routingButton.State = ButtonState.NotSelected;
        }
        void USBRoutingPopup_closingEvent()
        {
            this.routingUSBButton.State = ButtonState.NotSelected;
        }
        void ToslinkRoutingPopup_closingEvent()
        {
            this.routingToslinkButton.State = ButtonState.NotSelected;
        }


        /// <summary>
        /// Turns device notifications into UI refreshes; change kinds not listed below are ignored.
        /// </summary>
        private void DSPDevice_changeEvent(Object source, TypeChangeEnum change, Dictionary<string, Object> accessoryData)
        {
            // All cases share Normal priority, so updates run in order with ordinary UI work
            // instead of jumping ahead of input handling.
            DispatcherPriority priority = DispatcherPriority.Normal;
            switch (change)
            {
                case TypeChangeEnum.InputChange:
                    // Invoke marshals the refresh onto the UI thread, so the device may raise the
                    // event from any thread; the raising thread blocks until the refresh has run.
                    this.Dispatcher.Invoke(priority, new Action(delegate()
                    {
                        updateInputs();
                        updateExtraAnalogGain();
                        updateExtraDigitalGain();
                        updateRoutingButtons();
                    }));
                    break;
                // A setup update refreshes only the input button states; gain and routing controls
                // keep their current display.
                case TypeChangeEnum.SetupUpdated:
                    this.Dispatcher.Invoke(priority, new Action(delegate()
                    {
                        updateInputs();
                    }));
                    break;
                // A newly loaded setup gets the full refresh plus a fresh readback request, the
                // same steps as Loaded apart from theme and subscription.
                case TypeChangeEnum.SetupLoaded:
                    this.Dispatcher.Invoke(priority, new Action(delegate()
                    {
                        enableRMS();
                        updateInputs();
                        updateExtraAnalogGain();
                        updateExtraDigitalGain();
                        updateRoutingButtons();
                    }));
                    break;
                case TypeChangeEnum.ExtraGainAnalogInputUpdated:
                    this.Dispatcher.Invoke(priority, new Action(delegate()
                    {
                        updateExtraAnalogGain();
                    }));
                    break;
                // Keeps the selector in step after changeExtraGainDigitalInput, or when the value
                // changes from elsewhere.
                case TypeChangeEnum.ExtraGainDigitalInputUpdated:
                    this.Dispatcher.Invoke(priority, new Action(delegate()
                    {
                        updateExtraDigitalGain();
                    }));
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
