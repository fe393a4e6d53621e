/*
 * Shows whether every channel of the shared device instance is muted and lets the user change
 * that. The constructor subscribes to the device's change event, and the Loaded handler gives the
 * first reading. After that, each channel-value change the device reports refreshes the text;
 * clicks never update the label directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELTETO
{
    /// <summary>
    /// Lógica de interacción para TestPanel.xaml
    /// </summary>
    public partial class TestPanel : UserControl
    {
        public TestPanel()
        {
            InitializeComponent();

            DaldeLor.Logic.DSPDevice.GetInstance().changeEvent +=
                new DaldeLor.Logic.DSPDevicetDataDidChange(TestPanel_changeEvent);
            Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DaldeLor.Logic.DSPDevice.GetInstance().changeEvent -=
                new DaldeLor.Logic.DSPDevicetDataDidChange(TestPanel_changeEvent);
            DaldeLor.Logic.DSPDevice.GetInstance().changeEvent +=
                new DaldeLor.Logic.DSPDevicetDataDidChange(TestPanel_changeEvent);
            updateLabel();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DaldeLor.Logic.DSPDevice.GetInstance().changeEvent -=
                new DaldeLor.Logic.DSPDevicetDataDidChange(TestPanel_changeEvent);
        }

        private void updateLabel()
        {
            var ch = (DaldeLor.Logic.Channels.Channel)DaldeLor.Logic.DSPDevice.GetInstance().Channels[0];
            if (DaldeLor.Logic.DSPDevice.GetInstance().areAllChannelMuted())
                labelTextBlock.Text = "All muted";
            else labelTextBlock.Text = "All NOT muted";
        }

        private void plusButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Mutes everything unless all channels are already muted, so a partly muted device
            // becomes fully muted.
            if (!DaldeLor.Logic.DSPDevice.GetInstance().areAllChannelMuted())
                DaldeLor.Logic.DSPDevice.GetInstance().muteAllChannel(true);        }

        private void minusButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Unmutes only when every channel is muted; if only some are muted, this click does
            // nothing.
            if (DaldeLor.Logic.DSPDevice.GetInstance().areAllChannelMuted())
                DaldeLor.Logic.DSPDevice.GetInstance().muteAllChannel(false);        }

        void TestPanel_changeEvent(object source, DaldeLor.Logic.TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            switch (change)
            {
                case DaldeLor.Logic.TypeChangeEnum.ChannelValue:
                    // WPF controls may only be changed on their own dispatcher thread, so the
                    // label update runs there synchronously.
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => { 
                        updateLabel();
                    }));   
                    break;
            }
        }
    }
}
