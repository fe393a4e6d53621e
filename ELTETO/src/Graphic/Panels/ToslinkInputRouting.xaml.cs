/*
 * Shows and edits how much of each of the two Toslink input channels, L and R, goes to each of the
 * eight outputs, with a total per output. initRoutingWeights gives each slider a tag holding its
 * output and input, then collects the sliders and total labels into per-output lists.
 * updateRoutingWeight reads the weights from the device and sets each slider's value, its upper
 * limit and the row total. A slider change is only sent to the device. The panel redraws when the
 * device raises a Toslink routing change, which it listens for only while loaded.
 */
using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Inputs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ELTETO.Graphic.Panels
{
	/// <summary>
	/// Логика взаимодействия для ToslinkInputRouting.xaml
	/// </summary>
	public partial class ToslinkInputRouting : UserControl
	{
		/// <summary>
		/// Raised from UserControl_Unloaded, after the panel has stopped listening to the device.
		/// </summary>
		public event ToslinkInputRoutingPanelClosingEvent closingEvent;
		public ToslinkInputRouting()
		{
			// initRoutingWeights must run first, because updateTheme walks totalsLists and
			// updateRoutingWeight indexes routingWeights, and both lists start empty.
			InitializeComponent();
			initRoutingWeights();
			updateTheme();
			updateLabels();
			updateRoutingWeight();
		}
		//Обработчики событий
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The device is a shared singleton, so the handler is attached on Loaded and detached
			// on Unloaded. This keeps device changes from reaching a panel that is no longer
			// shown.
			DSPDevice device = DSPDevice.GetInstance();
			device.changeEvent += DSPDevice_changeEvent;
		}
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			DSPDevice device = DSPDevice.GetInstance();
			device.changeEvent -= DSPDevice_changeEvent;
			if (this.closingEvent != null)
				this.closingEvent();
		}
		//Обновление интерфейса
		void updateTheme()
		{
			// Picks the day or night font colour once, and every label below gets its own brush in
			// that colour.
			Color mainTextColor = ThemeMonitor.GetInstance().CurrentTheme == Theme.Day ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;
			this.routingTextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.inputsTextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.inputCh0TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.inputCh1TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputsTextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh0TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh1TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh2TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh3TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh4TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh5TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh6TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.outputCh7TextBlock.Foreground = new SolidColorBrush(mainTextColor);
			this.weghtTotalTextBlock.Foreground = new SolidColorBrush(mainTextColor);
			string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
			// Background image names are built from a base name plus the theme string, so every
			// theme needs its own PNG under /Resources.
			this.backgroundImage.Source = new BitmapImage(new Uri("/Resources/background_free" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
			this.routingInputsBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_out_power_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
			foreach (Label label in this.totalsLists)
				label.Foreground = new SolidColorBrush(mainTextColor);

		}
		void updateLabels()
		{
			this.routingTextBlock.Text = LocalizerStrings.LocalizeString("Toslink routing", "Toslink routing");
			this.weghtTotalTextBlock.Content = LocalizerStrings.LocalizeString("Total", "Total");
			this.inputsTextBlock.Text = LocalizerStrings.LocalizeString("Inputs", "Inputs");
			this.outputsTextBlock.Text = LocalizerStrings.LocalizeString("Outputs", "Outputs");
			// Assumes the device's Channels list has at least eight entries and that each one is a
			// Channel.
			ArrayList arr = DSPDevice.GetInstance().Channels;
			Channel chan0 = (Channel)arr[0];
			Channel chan1 = (Channel)arr[1];
			Channel chan2 = (Channel)arr[2];
			Channel chan3 = (Channel)arr[3];
			Channel chan4 = (Channel)arr[4];
			Channel chan5 = (Channel)arr[5];
			Channel chan6 = (Channel)arr[6];
			Channel chan7 = (Channel)arr[7];
			// A channel without an alias is shown as its tag plus one, so tag 0 shows as "CH 1".
			this.outputCh0TextBlock.Content = chan0.Alias != null ? chan0.Alias : $"CH {chan0.ChannelTag + 1}";
			this.outputCh1TextBlock.Content = chan1.Alias != null ? chan1.Alias : $"CH {chan1.ChannelTag + 1}";
			this.outputCh2TextBlock.Content = chan2.Alias != null ? chan2.Alias : $"CH {chan2.ChannelTag + 1}";
			this.outputCh3TextBlock.Content = chan3.Alias != null ? chan3.Alias : $"CH {chan3.ChannelTag + 1}";
			this.outputCh4TextBlock.Content = chan4.Alias != null ? chan4.Alias : $"CH {chan4.ChannelTag + 1}";
			this.outputCh5TextBlock.Content = chan5.Alias != null ? chan5.Alias : $"CH {chan5.ChannelTag + 1}";
			this.outputCh6TextBlock.Content = chan6.Alias != null ? chan6.Alias : $"CH {chan6.ChannelTag + 1}";
			this.outputCh7TextBlock.Content = chan7.Alias != null ? chan7.Alias : $"CH {chan7.ChannelTag + 1}";
		}
		/// <summary>
		/// routingWeights holds one list per output, in output order, and each list holds that
		/// output's L slider and R slider. totalsLists holds the eight per-output total labels in
		/// the same order.
		/// </summary>
		ArrayList routingWeights = new ArrayList();
		ArrayList totalsLists = new ArrayList();
		void initRoutingWeights()
		{
			// Each tag is output index times 10 plus input index; for example, 31 is output 3,
			// input 1. RoutingWeight_valueChangeEvent decodes the tag with / 10 and % 10, so an
			// input index must stay below 10.
			this.routingWeight0_0.Tag = 0;
			this.routingWeight0_1.Tag = 1;
			this.routingWeight1_0.Tag = 10;
			this.routingWeight1_1.Tag = 11;
			this.routingWeight2_0.Tag = 20;
			this.routingWeight2_1.Tag = 21;
			this.routingWeight3_0.Tag = 30;
			this.routingWeight3_1.Tag = 31;
			this.routingWeight4_0.Tag = 40;
			this.routingWeight4_1.Tag = 41;
			this.routingWeight5_0.Tag = 50;
			this.routingWeight5_1.Tag = 51;
			this.routingWeight6_0.Tag = 60;
			this.routingWeight6_1.Tag = 61;
			this.routingWeight7_0.Tag = 70;
			this.routingWeight7_1.Tag = 71;
			// All sixteen sliders share one handler, which tells them apart only by their tags.
			this.routingWeight0_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight0_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight1_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight1_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight2_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight2_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight3_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight3_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight4_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight4_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight5_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight5_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight6_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight6_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight7_0.valueChangeEvent += RoutingWeight_valueChangeEvent;
			this.routingWeight7_1.valueChangeEvent += RoutingWeight_valueChangeEvent;
			ArrayList routWightsWithChannel0 = new ArrayList();
			routWightsWithChannel0.Add(routingWeight0_0);
			routWightsWithChannel0.Add(routingWeight0_1);
			ArrayList routWightsWithChannel1 = new ArrayList();
			routWightsWithChannel1.Add(routingWeight1_0);
			routWightsWithChannel1.Add(routingWeight1_1);
			ArrayList routWightsWithChannel2 = new ArrayList();
			routWightsWithChannel2.Add(routingWeight2_0);
			routWightsWithChannel2.Add(routingWeight2_1);
			ArrayList routWightsWithChannel3 = new ArrayList();
			routWightsWithChannel3.Add(routingWeight3_0);
			routWightsWithChannel3.Add(routingWeight3_1);
			ArrayList routWightsWithChannel4 = new ArrayList();
			routWightsWithChannel4.Add(routingWeight4_0);
			routWightsWithChannel4.Add(routingWeight4_1);
			ArrayList routWightsWithChannel5 = new ArrayList();
			routWightsWithChannel5.Add(routingWeight5_0);
			routWightsWithChannel5.Add(routingWeight5_1);
			ArrayList routWightsWithChannel6 = new ArrayList();
			routWightsWithChannel6.Add(routingWeight6_0);
			routWightsWithChannel6.Add(routingWeight6_1);
			ArrayList routWightsWithChannel7 = new ArrayList();
			routWightsWithChannel7.Add(routingWeight7_0);
			routWightsWithChannel7.Add(routingWeight7_1);
			this.routingWeights.Add(routWightsWithChannel0);
			this.routingWeights.Add(routWightsWithChannel1);
			this.routingWeights.Add(routWightsWithChannel2);
			this.routingWeights.Add(routWightsWithChannel3);
			this.routingWeights.Add(routWightsWithChannel4);
			this.routingWeights.Add(routWightsWithChannel5);
			this.routingWeights.Add(routWightsWithChannel6);
			this.routingWeights.Add(routWightsWithChannel7);
			this.totalsLists.Add(this.ch0TotalTextBlock);
			this.totalsLists.Add(this.ch1TotalTextBlock);
			this.totalsLists.Add(this.ch2TotalTextBlock);
			this.totalsLists.Add(this.ch3TotalTextBlock);
			this.totalsLists.Add(this.ch4TotalTextBlock);
			this.totalsLists.Add(this.ch5TotalTextBlock);
			this.totalsLists.Add(this.ch6TotalTextBlock);
			this.totalsLists.Add(this.ch7TotalTextBlock);
		}
		void updateRoutingWeight()
		{
			// Reads the entry at index 2 of the device's InputsList as the ToslinkInput. Its
			// Weights holds one list of integer weights per output, indexed the same way as
			// routingWeights and totalsLists.
			ToslinkInput input = (ToslinkInput)DSPDevice.GetInstance().InputsList[2];
			ArrayList wights = input.Weights;
			// Weights may have at most eight rows, and each row at most two values, to match the
			// lists built in initRoutingWeights.
			for (int j = 0; j < wights.Count; j++)
			{
				ArrayList chWeight = (ArrayList)wights[j];
				int totalRout = Helper.summIntInArray(chWeight);
				// Works out the headroom left before the output's total reaches 100.
				int dispBuff = 100 - totalRout;
				Label totalLabel = (Label)this.totalsLists[j];
				totalLabel.Content = totalRout.ToString();
				ArrayList rowWeights = (ArrayList)this.routingWeights[j];
				for(int i = 0; i < chWeight.Count; i++)
				{
					RoutingWeight routingWeight = (RoutingWeight)rowWeights[i];
					int weight = (int)chWeight[i];
					// Each slider may rise only by the shared headroom. For example, with weights
					// 30 and 50 the total is 80 and the headroom is 20, so the limits become 50
					// and 70 and neither slider can push the total past 100.
					routingWeight.UpperLimit = weight + dispBuff;
					routingWeight.Weight = weight;
				}
			}
		}
		void RoutingWeight_valueChangeEvent(object sender)
		{
			RoutingWeight changeWeight = (RoutingWeight)sender;
			// Decodes the slider's tag; for example, tag 51 gives output 5, input 1.
			int chanal = (int)changeWeight.Tag / 10;
			int input = (int)changeWeight.Tag % 10;

			ToslinkInput toslinkInput = (ToslinkInput)DSPDevice.GetInstance().InputsList[2];
			ArrayList inputWights = (ArrayList)toslinkInput.Weights[chanal];
			int oldWeight = (int)inputWights[input];
			int difWeight = changeWeight.Weight - oldWeight;
			// Only passes the new weight to the device. The sliders, limits and totals are redrawn
			// in updateRoutingWeight, which runs when the device raises a Toslink routing change.
			DSPDevice.GetInstance().changeToslinkInputRoutingChange(chanal, input, changeWeight.Weight);
		}
		private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
		{
			DispatcherPriority priority = DispatcherPriority.Normal;
			switch (change)
			{
				case TypeChangeEnum.ToslinkInputRouting:
					// Dispatcher.Invoke runs the redraw on the UI thread and waits for it to
					// finish, since the device may raise the event from another thread.
					this.Dispatcher.Invoke(priority, new Action(() =>
					{
						updateRoutingWeight();
					}));
					break;
				// A change to a single weight and a change to the whole array both redraw every
				// row, because updateRoutingWeight always reads the full weight table.
				case TypeChangeEnum.ToslinkInputRoutingArr:
					this.Dispatcher.Invoke(priority, new Action(() =>
					{
						updateRoutingWeight();
					}));
					break;
				default:
					break;
			}
		}
	}
}
