/*
 * Shows eight channel buttons, each bound by position to one of the device's channels, and
 * forwards a button press to the device as a channel selection. The buttons' selected flags are
 * not set on press. They are set in updateChannelButtonSelection, which runs on the UI thread when
 * the device raises a Mute change. The panel listens to the device only while it is loaded.
 */
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ELTETO.Graphic.Panels
{
	/// <summary>
	/// Логика взаимодействия для TuningChannelsPanel.xaml
	/// </summary>
	public partial class TuningChannelsPanel : UserControl
	{
        /// <summary>
        /// Holds the eight buttons in column order, so entry i is bound to channel i.
        /// </summary>
        ArrayList channelList = new ArrayList();
		public TuningChannelsPanel()
		{
			InitializeComponent();
			this.channelList.Add(channelButton0);
			this.channelList.Add(channelButton1);
			this.channelList.Add(channelButton2);
			this.channelList.Add(channelButton3);
			this.channelList.Add(channelButton4);
			this.channelList.Add(channelButton5);
			this.channelList.Add(channelButton6);
			this.channelList.Add(channelButton7);
			ArrayList channelsArr = DSPDevice.GetInstance().Channels;
			// Loops over the device's channels, so the device must have no more than the eight
			// buttons listed above.
			for(int i = 0; i < channelsArr.Count; i++)
			{
				ChannelButton button = (ChannelButton)this.channelList[i];
				button.Channel = (Channel)channelsArr[i];
				button.selectionEvent += ChannelButton_selectionEvent;
			}
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The theme background is applied on each load, not in the constructor.
			DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
			this.updateTheme();
		}
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
		}
		private void updateTheme()
		{
			string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
			this.backgroundImage.Source = new BitmapImage(new Uri("/Resources/back_channels_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
		}
		/// <summary>
		/// Only asks the device to select the channel; the buttons' highlight changes later, in
		/// updateChannelButtonSelection.
		/// </summary>
		void ChannelButton_selectionEvent(object source)
		{
			Channel channel = ((ChannelButton)source).Channel;
			DSPDevice.GetInstance().selectChannel(channel);
		}
        void updateChannelButtonSelection()
        {
            // Marks exactly the one button whose channel equals the device's selected channel,
            // using ==, and clears all the others.
            Channel selectChannel = DSPDevice.GetInstance().SelectedChannel;
            foreach(ChannelButton button in channelList)
            {
                if(button.Channel == selectChannel)
                    button.Selected = true;
                else
                    button.Selected = false;
            }
        }
		void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
		{
			DispatcherPriority priority = DispatcherPriority.Normal;
			switch (change)
			{
                case TypeChangeEnum.Mute:
                    // Invoke runs the update on the UI thread and waits for it to finish.
                    this.Dispatcher.Invoke(priority, new Action(() =>
                    {
                        updateChannelButtonSelection();
                    }));
                    break;
                default:
                    break;
			}
		}
	}
}
