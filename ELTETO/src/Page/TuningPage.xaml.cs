/*
 * Builds the tuning page: a selector of the device's audio inputs, a "Basic tuning" button that
 * opens a popup panel, and a Windows Forms Bode chart hosted inside WPF that plots the selected
 * channel's transfer functions. The constructor fills the selector from the DSPDevice singleton
 * and, one second later, creates the chart host on the UI thread. Its Loaded handler builds the
 * chart and draws the first curves. While the page is loaded, device change events are marshalled
 * onto the dispatcher and redraw the curves or refresh the controls. Theme and wait-animation
 * events are handled the same way and are unsubscribed on Unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Forms.Integration;

using System.Threading;

using System.Drawing;
using System.Drawing.Imaging;

using DaldeLor.Logic;
using DaldeLor.Logic.Inputs;
using DaldeLor.Logic.Channels;

using ELTETO.Graphic;
using ELTETO.Graphic.Panels;

namespace ELTETO.Page
{
	/// <summary>
	/// Logica di interazione per TuningPage.xaml
	/// </summary>
	public partial class TuningPage : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Stays null until HostForm_Loaded runs, so every redraw must go through
		/// updateBodeDiagram, which checks for that.
		/// </summary>
		private BodeDiagram bodeDiagram;
		/// <summary>
		/// Created by the one-shot timer in the constructor rather than in XAML, so it does not
		/// exist for roughly the first second after construction.
		/// </summary>
		private WindowsFormsHost hostForm;
		/// <summary>
		/// Graphics for the whole screen (handle zero), kept only to read the display DPI.
		/// </summary>
		private Graphics graphics;
		/// <summary>
		/// Ratio of screen DPI to the 96 DPI baseline, used to turn fixed chart sizes into device
		/// pixels; for example, 144 DPI gives 1.5.
		/// </summary>
		private float xScale;
		private float yScale;

		public TuningPage()
		{
			this.InitializeComponent();

			// The WinForms chart is sized in raw pixels, while WPF works in 96-DPI units, so the
			// scale must be measured once here and applied by hand in HostForm_Loaded.
			graphics = Graphics.FromHwnd(IntPtr.Zero);
			xScale = graphics.DpiX / 96.0f;
			yScale = graphics.DpiY / 96.0f;
			graphics.Dispose();

			// The selector's item indices are matched one-to-one with positions in InputsList,
			// both here and in the two handlers, so items must be added in list order and the list
			// must not be reordered.
			inputsButton.selectionEvent += InputsButton_selectionEvent;
            inputsButton.enableItemEvent += InputsButton_enableItemEvent;
			ArrayList inputsList = DSPDevice.GetInstance().InputsList;
			for (int i = 0; i < inputsList.Count; i++) {
                Console.WriteLine("i=" + i);

                Input input = (Input)inputsList[i];
				inputsButton.addItem(input.ToString());
			}
			// Selects the input the device currently reports as active, so the selector opens on
			// the right item.
			updateInputsButton();

            basicSettingsButton.clickEvent += BasicSettingsButton_clickEvent;

            // The variable is declared before it is assigned so the callback can capture it and
            // dispose the timer itself once it has fired.
            Timer timer = null;
            // Due time 1000 ms with period -1 (Timeout.Infinite) makes the callback fire exactly
            // once, on a thread-pool thread.
            timer = new Timer(obj =>
            {
                // The host is a WPF element, so it must be created and added on the UI thread;
                // Invoke blocks the timer thread until that is done.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    hostForm = new WindowsFormsHost();
                    hostForm.Width = 800;
                    hostForm.Height = 205;
                    // The top-left margin of 3 and the 800 by 205 size fix where the chart sits
                    // inside bodeGrid, on top of the dark background rectangle.
                    hostForm.Margin = new Thickness(3, 3, 0, 0);
                    hostForm.VerticalAlignment = VerticalAlignment.Top;
                    hostForm.HorizontalAlignment = HorizontalAlignment.Left;
                    hostForm.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 16, 19, 23));
                    // The chart itself is built only when the host is loaded into the tree, in
                    // HostForm_Loaded.
                    hostForm.Loaded += HostForm_Loaded;
                    System.Windows.Controls.Grid.SetRow(hostForm, 0);
                    System.Windows.Controls.Grid.SetColumn(hostForm, 0);
                    bodeGrid.Children.Add(hostForm);
                });

                // Disposing here, after the host is added, ends the one-shot timer.
                timer.Dispose();
            }, null, 1000, -1);
		}

        /// <summary>
        /// Subscriptions to the singletons are made here and removed in UserControl_Unloaded, so
        /// only a page that is in the visual tree reacts to device changes. Both handlers must stay
        /// symmetrical, or the singletons keep calling into a page that has been removed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
			DSPDevice.GetInstance().dataFromDSPEvent += DSPDevice_dataFromDSPEvent;
            DaldeLor.Help.ThemeMonitor.GetInstance().changeEvent += TuningPage_changeEvent;

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.waitEvent += TuningPage_waitEvent;

            // Refreshes the theme, the localized title and the button visibility each time the
            // page is shown again, since events raised while it was unloaded were not received.
            updateTheme();
			updateLabels();
            updateBasicTuningButton();
		}

		/// <summary>
		/// Mirrors every subscription made in UserControl_Loaded.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
			DSPDevice.GetInstance().dataFromDSPEvent -= DSPDevice_dataFromDSPEvent;
            DaldeLor.Help.ThemeMonitor.GetInstance().changeEvent -= TuningPage_changeEvent;

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.waitEvent -= TuningPage_waitEvent;
        }

        /// <summary>
        /// Runs once the host is in the visual tree. It creates the chart, sizes it for the current
        /// DPI, hands the chart's panel to the host and draws the first set of curves.
        /// </summary>
        private void HostForm_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("hostForm size actual " + hostForm.ActualWidth + ", " + hostForm.ActualHeight);

            if (bodeDiagram != null) { updateBodeDiagram(); return; }
            bodeDiagram = new BodeDiagram(false);
            // Scaled to device pixels; at 1.5 scale this is 1305 by 336. That is larger than the
            // 800 by 205 host, so the chart overhangs it.
            bodeDiagram.Graph.Size = new System.Drawing.Size((int)(870.0f * xScale), (int)(224.0f * yScale));
            // The negative offset shifts the chart up and left; at 1.5 scale, -41 × 1.5 = -61.5 is
            // truncated to -61, and -7 × 1.5 gives -10. The chart's outer margins therefore fall
            // outside the host on the left and top as well.
            bodeDiagram.Graph.Location = new System.Drawing.Point((int)(-41.0f * xScale), (int)(-7.0f * yScale));
            // From here on the host shows the chart's panel, which is why the chart must exist
            // before this assignment.
            hostForm.Child = bodeDiagram.pannello;
            updateBodeDiagram();

            Console.WriteLine("hostForm size " + hostForm.Width + ", " + hostForm.Height);
        }

        private void updateLabels()
		{
			basicSettingsButton.Title = DaldeLor.Help.LocalizerStrings.LocalizeString("Basic tuning", "Basic tuning");
		}

		private void updateTheme()
		{
        }

		/// <summary>
		/// The button is shown only when a setup is selected, it is private, and its changes are
		/// allowed; any other case hides it. With no selected setup, the visibility is left as it
		/// was.
		/// </summary>
		private void updateBasicTuningButton()
		{
			Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
			if (currentSetup == null) return;

			// Hidden, unlike Collapsed, keeps the button's layout space, so the rest of the first
			// row does not shift.
			if (currentSetup.IsPrivate) basicSettingsButton.Visibility = (currentSetup.areChangesAllowed() ? Visibility.Visible : Visibility.Hidden);
			else basicSettingsButton.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Re-syncs the selector with the device's current input. ArrayList.IndexOf compares with
		/// Equals and yields -1 when the input is not in the list.
		/// </summary>
		private void updateInputsButton()
		{
			Input input = DSPDevice.GetInstance().CurrentInput;
			ArrayList inputsList = DSPDevice.GetInstance().InputsList;

			inputsButton.SelectedIndex = inputsList.IndexOf(input);
		}

		/// <summary>
		/// Rebuilds every curve from scratch for the selected channel. It returns quietly until the
		/// chart exists, which covers change events that arrive before HostForm_Loaded.
		/// </summary>
		private void updateBodeDiagram()
		{
			if (bodeDiagram == null) return;
			if (bodeDiagram.Graph == null) return;
			if (bodeDiagram.Graph.Series == null) return;

			// The old series are cleared first, so each call replaces the curves instead of
			// stacking copies on top of them.
			if (bodeDiagram.Graph.Series != null) bodeDiagram.Graph.Series.Clear();

			Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;
			Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
			if (currentSetup == null || currentChannel == null) return;
            // When the selected setup allows changes, three curves are drawn: equalizers (yellow),
            // crossovers (red) and the overall channel (white, thicker). They are added in that
            // order, so the overall curve is added last.
            if (currentSetup.areChangesAllowed()) {
				List<BodePairValues> values = currentChannel.getEQsTransferFunction(false);
				Series series1 = new Series();
				// Stays true only if every point's XValue is zero. In that case the series is
				// drawn as a straight Line; otherwise a Spline smooths between the points.
				bool allZeroPhase = true;
				for (int i = 0; i < values.Count(); i++)
				{
					BodePairValues value = values.ElementAt(i);
					series1.Points.AddXY(value.XValue, value.YValue);
					if (value.XValue != 0) allZeroPhase = false;
				}
				series1.Color = System.Drawing.Color.Yellow;
				series1.BorderWidth = 1;
				// With an empty value list the flag stays true, so an empty series still gets the
				// Line type.
				if (allZeroPhase) series1.ChartType = SeriesChartType.Line;
				else series1.ChartType = SeriesChartType.Spline;
				bodeDiagram.Graph.Series.Add(series1);

				List<BodePairValues> values2 = currentChannel.getXOversTransferFunction();
				Series series2 = new Series();
				allZeroPhase = true;
				for (int i = 0; i < values2.Count(); i++)
				{
					BodePairValues value = values2.ElementAt(i);
					series2.Points.AddXY(value.XValue, value.YValue);
					if (value.XValue != 0) allZeroPhase = false;
				}
				series2.Color = System.Drawing.Color.Red;
				series2.BorderWidth = 1;
				if (allZeroPhase) series2.ChartType = SeriesChartType.Line;
				else series2.ChartType = SeriesChartType.Spline;
				bodeDiagram.Graph.Series.Add(series2);

				// The overall transfer function of the channel, drawn with BorderWidth 2 so it
				// stands out from the two component curves.
				List<BodePairValues> values3 = currentChannel.getTransferFunction();
				Series series3 = new Series();
				allZeroPhase = true;
				for (int i = 0; i < values3.Count(); i++)
				{
					BodePairValues value = values3.ElementAt(i);
					series3.Points.AddXY(value.XValue, value.YValue);
					if (value.XValue != 0) allZeroPhase = false;
				}
				series3.Color = System.Drawing.Color.White;
				series3.BorderWidth = 2;
				if (allZeroPhase) series3.ChartType = SeriesChartType.Line;
				else series3.ChartType = SeriesChartType.Spline;
				bodeDiagram.Graph.Series.Add(series3);
			} else {
				// When changes are not allowed, only the free equalizer curve (yellow) and the
				// free overall curve (white) are drawn, and no crossover curve appears.
				List<BodePairValues> values = currentChannel.getFreeEQsTransferFunction();
				Series series1 = new Series();
				bool allZeroPhase = true;
				for (int i = 0; i < values.Count(); i++)
				{
					BodePairValues value = values.ElementAt(i);
					series1.Points.AddXY(value.XValue, value.YValue);
					if (value.XValue != 0) allZeroPhase = false;
				}
				series1.Color = System.Drawing.Color.Yellow;
				series1.BorderWidth = 1;
				if (allZeroPhase) series1.ChartType = SeriesChartType.Line;
				else series1.ChartType = SeriesChartType.Spline;
				bodeDiagram.Graph.Series.Add(series1);

				List<BodePairValues> values3 = currentChannel.getFreeTransferFunction();
				Series series3 = new Series();
				allZeroPhase = true;
				for (int i = 0; i < values3.Count(); i++)
				{
					BodePairValues value = values3.ElementAt(i);
					series3.Points.AddXY(value.XValue, value.YValue);
					if (value.XValue != 0) allZeroPhase = false;
				}
				series3.Color = System.Drawing.Color.White;
				series3.BorderWidth = 2;
				if (allZeroPhase) series3.ChartType = SeriesChartType.Line;
				else series3.ChartType = SeriesChartType.Spline;
				bodeDiagram.Graph.Series.Add(series3);
            }
		}

        /// <summary>
        /// Tells the selector whether the item at this index can be picked, by reading the Enabled
        /// flag of the input at the same position in InputsList.
        /// </summary>
        private bool InputsButton_enableItemEvent(SelectorButton source, int index)
        {
            ArrayList inputsList = DSPDevice.GetInstance().InputsList;
            Input input = (Input)inputsList[index];

            return input.Enabled;
        }

        /// <summary>
        /// Maps the chosen selector index back to its Input and asks the device to switch to it,
        /// passing the input's own routing.
        /// </summary>
        private void InputsButton_selectionEvent(SelectorButton source, int index)
		{
			ArrayList inputsList = DSPDevice.GetInstance().InputsList;
			Input input = (Input)inputsList[index];

			System.Console.WriteLine("index " + index + " input.InputChannel " + input.InputChannel + " input.InputRouting " + input.InputRouting);
			DSPDevice.GetInstance().setCurrentInput(input, input.InputRouting);
		}

        /// <summary>
        /// Opens the basic tuning panel in a popup under the button and marks the button as
        /// selected until the panel reports that it is closing.
        /// </summary>
        private void BasicSettingsButton_clickEvent(BasicButton sender)
        {
            BasicTuningPanel basicTuningPanel = new BasicTuningPanel();
            basicTuningPanel.closingEvent += BasicPopup_closingEvent;

            System.Windows.Controls.Primitives.Popup basicPopup = new System.Windows.Controls.Primitives.Popup();
            basicPopup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
            basicPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            basicPopup.VerticalOffset = 5;
            // Centres the 670-wide panel under the button; with the 200-wide button, (200 − 670) /
            // 2 = −235.
            basicPopup.HorizontalOffset = ((basicSettingsButton.Width) - 670.0) / 2.0;
            basicPopup.Child = basicTuningPanel;
            basicPopup.PlacementTarget = basicSettingsButton;
            // StaysOpen false lets a click outside the popup close it.
            basicPopup.StaysOpen = false;
            basicPopup.IsOpen = true;

            basicSettingsButton.State = ButtonState.Selected;
        }

        /// <summary>
        /// Undoes the Selected state set when the popup was opened.
        /// </summary>
        private void BasicPopup_closingEvent()
        {
            basicSettingsButton.State = ButtonState.NotSelected;
        }

        /// <summary>
        /// Handles data pushed from the DSP. The "typeChange" entry of the dictionary is cast to
        /// DataFromDSP, so it must be present and of that type. Only SelectInput acts, by
        /// re-syncing the selector.
        /// </summary>
        private void DSPDevice_dataFromDSPEvent(Dictionary<string, object> accessoryData)
        {
            DaldeLor.Logic.Connection.DataFromDSP message = (DaldeLor.Logic.Connection.DataFromDSP)accessoryData["typeChange"];

            DispatcherPriority priority = DispatcherPriority.Normal;

            switch (message) {
                case DaldeLor.Logic.Connection.DataFromDSP.SelectInput:
                    // The event can be raised off the UI thread. Invoke runs the update on the
                    // dispatcher and blocks the caller until it finishes.
                    this.Dispatcher.Invoke(priority, (Action)(() =>
				    {
				        updateInputsButton();
				    }));
                    break;
                default:
                    break;
			}
		}

        /// <summary>
        /// Hides the WinForms host while the main window's waiting animation runs and shows it
        /// again for any other value. WinForms content is drawn above WPF content, so it would
        /// otherwise cover the animation.
        /// </summary>
        private void TuningPage_waitEvent(WaitingAnimation animation)
        {
            if (hostForm == null) return;
            if (animation == WaitingAnimation.AnimationStart) hostForm.Visibility = Visibility.Hidden;
            else hostForm.Visibility = Visibility.Visible;
        }

        private void TuningPage_changeEvent()
        {
            updateTheme();
        }

        /// <summary>
        /// Routes each device change to the updates it affects. Curve-related changes redraw the
        /// Bode chart, setup and preset changes refresh the basic tuning button, and input or
        /// variant-list changes re-sync the selector. Each update is done synchronously on the
        /// dispatcher, since the event may come from another thread.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            DispatcherPriority priority = DispatcherPriority.Normal;

            switch (change)
            {
                // A new preset can change whether the setup is private or open to changes, so only
                // the button visibility is refreshed.
                case TypeChangeEnum.PresetLoaded:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBasicTuningButton();
                    }));
                    break;
                case TypeChangeEnum.Offline:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.Online:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.InputChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateInputsButton();
                    }));
                    break;
                case TypeChangeEnum.ChannelChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.MeterChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                // A variant change can alter both the curves and the setup rules, so both the
                // chart and the button are updated.
                case TypeChangeEnum.VariantChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                        updateBasicTuningButton();
                    }));
                    break;
                case TypeChangeEnum.OutputChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.SetupChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                        updateBasicTuningButton();
                    }));
                    break;
                case TypeChangeEnum.LoadPreset:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        
                    }));
                    break;
                case TypeChangeEnum.PortsConfigurationChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBasicTuningButton();
                    }));
                    break;
                case TypeChangeEnum.TwelveVoltPwr:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                        updateBasicTuningButton();
                    }));
                    break;
                case TypeChangeEnum.TwelveVoltsTrig:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.ImpedanceMeasure:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.ImpedanceMeasureOut:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                // Corner frequency, phase, delay, equalizer and rise-time changes all alter the
                // channel's transfer functions, so each one redraws the chart.
                case TypeChangeEnum.CornerFreqIn:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.CornerFreqInOut:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.CornerFreqOut:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.Acoustics:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.Tests:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.IRChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.PhaseChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.DelayChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.RiseTimeRossiEqs:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.RiseTimeRossiEqsInOut:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.RiseTimeRossiEqsOut:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.EQsGain:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.OutputGain:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                case TypeChangeEnum.EQsChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                case TypeChangeEnum.FreeEQsChanged:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBodeDiagram();
                    }));
                    break;
                // Locking the setup changes what areChangesAllowed reports, which drives the
                // button visibility.
                case TypeChangeEnum.SetupLocked:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateBasicTuningButton();
                    }));
                    break;
                case TypeChangeEnum.PresetSaved:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                    }));
                    break;
                // A new variants list can change both the current input and the setup, so the
                // selector and the button are both refreshed.
                case TypeChangeEnum.UpdateVariantsList:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateInputsButton();
                        updateBasicTuningButton();
                    }));
                    break;
                // No dispatcher call is made for this change, nor for unknown values in the
                // default case.
                case TypeChangeEnum.FirmwareUpdate:
                    break;
                default:
                    break;
            }
        }
    }
}
