/*
 * Runs the amp page: a load selector (2 or 4 ohm) for each output channel, a bridge button for each
 * channel pair (1+2, 3+4, 5+6, 7+8) and the two power supply stages. The selectors and buttons show
 * Channel.Load and Channel.BridgedChannel, and the user's choices go to the device singleton
 * (changeChannelLoad, BridgeChannels, changePowerSupply). The device's LoadChannelsChange,
 * BridgedChannelsChange, NewSetupSelected and ConnectionEnabled notifications redraw them on the
 * UI thread. Like the other pages it subscribes in Loaded and unsubscribes in Unloaded, and follows
 * the theme and the language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ELTETO.Graphic;
using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;

namespace ELTETO.Page
{
    /// <summary>
    /// Interaction logic for AmpPage.xaml
    /// </summary>
    public partial class AmpPage : UserControl
    {
        /// <summary>
        /// Indexed by channel; bridgeButtons by pair, pair p joining channels 2p and 2p+1.
        /// </summary>
        private SelectorButton[] loadSelectors;
        private TextBlock[] channelTextBlocks;
        private BasicButton[] bridgeButtons;

        public AmpPage()
        {
            InitializeComponent();

            loadSelectors = new SelectorButton[] { loadSelector0, loadSelector1, loadSelector2, loadSelector3, loadSelector4, loadSelector5, loadSelector6, loadSelector7 };
            channelTextBlocks = new TextBlock[] { ch0TextBlock, ch1TextBlock, ch2TextBlock, ch3TextBlock, ch4TextBlock, ch5TextBlock, ch6TextBlock, ch7TextBlock };
            bridgeButtons = new BasicButton[] { bridgeButton0, bridgeButton1, bridgeButton2, bridgeButton3 };

            foreach (SelectorButton selector in loadSelectors)
            {
                // Item order is ChannelLoadEnum's, so the index is the load sent.
                selector.addItem("2 Ω");
                selector.addItem("4 Ω");
                selector.TitleSelectable = false;
                selector.selectionEvent += LoadSelector_selectionEvent;
            }
            foreach (BasicButton button in bridgeButtons)
                button.clickEvent += BridgeButton_clickEvent;
            lowPowerSupplyButton.clickEvent += PowerSupplyButton_clickEvent;
            highPowerSupplyButton.clickEvent += PowerSupplyButton_clickEvent;
            monitorButton.clickEvent += MonitorButton_clickEvent;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
            ThemeMonitor.GetInstance().changeEvent += AmpPage_changeEvent;
            DSPCultures.GetInstance().cultureChangeEvent += AmpPage_cultureChangeEvent;

            updateTheme();
            updateLabels();
            updateLoads();
            updateBridges();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
            ThemeMonitor.GetInstance().changeEvent -= AmpPage_changeEvent;
            DSPCultures.GetInstance().cultureChangeEvent -= AmpPage_cultureChangeEvent;
        }

        private void updateTheme()
        {
            Color fontColor = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;
            loadTextBlock.Foreground = new SolidColorBrush(fontColor);
            bridgeTextBlock.Foreground = new SolidColorBrush(fontColor);
            powerSupplyTextBlock.Foreground = new SolidColorBrush(fontColor);
            foreach (TextBlock textBlock in channelTextBlocks)
                textBlock.Foreground = new SolidColorBrush(fontColor);

            String theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            loadBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_out_power_panel" + theme + ".png", UriKind.Relative));
            bridgeBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_bridge_panel" + theme + ".png", UriKind.Relative));
            powerSupplyBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_bridge_panel" + theme + ".png", UriKind.Relative));
        }

        private void updateLabels()
        {
            loadTextBlock.Text = LocalizerStrings.LocalizeString("Speaker load", "Speaker load");
            bridgeTextBlock.Text = LocalizerStrings.LocalizeString("Bridged channels", "Bridged channels");
            powerSupplyTextBlock.Text = LocalizerStrings.LocalizeString("Power supply", "Power supply");
            lowPowerSupplyButton.Title = LocalizerStrings.LocalizeString("Low", "Low power supply stage");
            highPowerSupplyButton.Title = LocalizerStrings.LocalizeString("High", "High power supply stage");
            monitorButton.Title = LocalizerStrings.LocalizeString("Live Monitor", "Live Monitor");

            ArrayList channels = DSPDevice.GetInstance().Channels;
            for (int i = 0; i < channelTextBlocks.Length; i++)
            {
                Channel channel = (Channel)channels[i];
                channelTextBlocks[i].Text = channel.Alias != null ? channel.Alias : LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (channel.ChannelTag + 1);
            }
            for (int pair = 0; pair < bridgeButtons.Length; pair++)
                bridgeButtons[pair].Title = String.Format(LocalizerStrings.LocalizeString("Bridge %d + %d", "Bridge button title"), 2 * pair + 1, 2 * pair + 2);
        }

        private void updateLoads()
        {
            ArrayList channels = DSPDevice.GetInstance().Channels;
            for (int i = 0; i < loadSelectors.Length; i++)
                loadSelectors[i].SelectedIndex = (int)((Channel)channels[i]).Load;
        }

        /// <summary>
        /// A pair shows Selected when its first channel is bridged; BridgeChannels always sets both.
        /// </summary>
        private void updateBridges()
        {
            ArrayList channels = DSPDevice.GetInstance().Channels;
            for (int pair = 0; pair < bridgeButtons.Length; pair++)
                bridgeButtons[pair].State = ((Channel)channels[2 * pair]).BridgedChannel == ChannelBridgedEnum.Bridged ? ButtonState.Selected : ButtonState.NotSelected;
        }

        private void LoadSelector_selectionEvent(SelectorButton source, int index)
        {
            Channel channel = (Channel)DSPDevice.GetInstance().Channels[Array.IndexOf(loadSelectors, source)];
            DSPDevice.GetInstance().changeChannelLoad(channel, (ChannelLoadEnum)index);
        }

        /// <summary>
        /// Toggles the pair; the button follows once the device reports BridgedChannelsChange.
        /// </summary>
        private void BridgeButton_clickEvent(BasicButton sender)
        {
            int pair = Array.IndexOf(bridgeButtons, sender);
            ArrayList channels = DSPDevice.GetInstance().Channels;
            Channel first = (Channel)channels[2 * pair];
            Channel second = (Channel)channels[2 * pair + 1];
            DSPDevice.GetInstance().BridgeChannels(first, second, first.BridgedChannel == ChannelBridgedEnum.Bridged ? ChannelBridgedEnum.None : ChannelBridgedEnum.Bridged);
        }

        /// <summary>
        /// The device keeps no stage to show, so both buttons only send; without a connection the
        /// device drops the request.
        /// </summary>
        private void PowerSupplyButton_clickEvent(BasicButton sender)
        {
            DSPDevice.GetInstance().changePowerSupply(sender == lowPowerSupplyButton ? PowerSupplyStage.Low : PowerSupplyStage.High);
        }

        /// <summary>
        /// Opens the temperature and battery monitor, or brings forward the one already open;
        /// MainWindow keeps it until its MonitorWindow_Closing clears the reference.
        /// </summary>
        private void MonitorButton_clickEvent(BasicButton sender)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            if (mainWindow.MonitorWindow == null)
            {
                mainWindow.MonitorWindow = new MonitorWindow();
                mainWindow.MonitorWindow.Closing += mainWindow.MonitorWindow_Closing;
                mainWindow.MonitorWindow.Show();
            }
            else
                mainWindow.MonitorWindow.Activate();
        }

        private void AmpPage_changeEvent()
        {
            updateTheme();
        }

        private void AmpPage_cultureChangeEvent()
        {
            updateLabels();
        }

        private void DSPDevice_changeEvent(Object source, TypeChangeEnum change, Dictionary<string, Object> accessoryData)
        {
            switch (change)
            {
                case TypeChangeEnum.LoadChannelsChange:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(updateLoads));
                    break;
                case TypeChangeEnum.BridgedChannelsChange:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(updateBridges));
                    break;
                // A new setup or a new connection may bring other loads and bridges, and other
                // channel names.
                case TypeChangeEnum.NewSetupSelected:
                case TypeChangeEnum.ConnectionEnabled:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                    {
                        updateLabels();
                        updateLoads();
                        updateBridges();
                    }));
                    break;
            }
        }
    }
}
