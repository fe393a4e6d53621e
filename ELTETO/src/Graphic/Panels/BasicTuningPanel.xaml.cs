/*
 * Draws a channel's EQ response and its overall frequency response as two curves on a Windows
 * Forms chart hosted inside a WPF panel. The constructor measures screen DPI and starts a one-shot
 * timer. A second later the timer adds a WindowsFormsHost on the UI thread, and when that host
 * loads, the chart is created, sized and drawn. Device change events redraw the curves once the
 * chart exists. Unloading unsubscribes from the device and raises closingEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using System.Windows.Shapes;
using DaldeLor.Help;
using System.Windows.Forms;
using System.Linq;
using DaldeLor;
using Microsoft.Win32;
using ListBox = System.Windows.Controls.ListBox;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;
using Grid = System.Windows.Controls.Grid;
using System.Threading;
using WPFCustomMessageBox;
using System.Windows.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using System.Timers;

namespace ELTETO.Graphic.Panels
{

    public partial class BasicTuningPanel : UserControl
    {
        public event BasicTuningPanelClosingEvent closingEvent;

        private BodeDiagram bodeDiagram;

        private System.Windows.Forms.Integration.WindowsFormsHost hostForm;

        private System.Drawing.Graphics graphics;

        public BasicTuningPanel()
        {
            InitializeComponent();

            graphics = System.Drawing.Graphics.FromHwnd(new IntPtr(0));
            // Scale factors relative to 96 dpi, used to size the chart in device pixels; at 144
            // dpi both become 1.5.
            xScale = graphics.DpiX / 96.0f;
            yScale = graphics.DpiY / 96.0f;
            graphics.Dispose();

            System.Threading.Timer delayTimer = null;

            // The timer fires once after 1000 ms on a thread-pool thread; a period of
            // Timeout.Infinite stops it from repeating.
            delayTimer = new System.Threading.Timer((obj) =>
            {
                // The host must be created on the UI thread, so the callback hands the work to the
                // application dispatcher and waits for it to finish.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.hostForm = new System.Windows.Forms.Integration.WindowsFormsHost();

                    // With the 3 px margin, 3 + 555 + 3 and 3 + 278 + 3 fill the 561 x 284
                    // bodeGrid exactly, leaving a dark border from backgroundBode.
                    this.hostForm.Width = 555;
                    this.hostForm.Height = 278;

                    this.hostForm.Margin = new System.Windows.Thickness(3, 3, 0, 0);
                    this.hostForm.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    this.hostForm.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                    // This is the same colour as backgroundBode (#FF101317), so the border and the
                    // host look seamless before the chart appears.
                    this.hostForm.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 16, 19, 23));

                    this.hostForm.Loaded += new RoutedEventHandler(this.HostForm_Loaded);

                    Grid.SetRow(this.hostForm, 0);
                    Grid.SetColumn(this.hostForm, 0);

                    this.bodeGrid.Children.Add(this.hostForm);
                }));

                // The callback can reference delayTimer because the assignment completes well
                // before the one-second due time; disposing it here releases the timer after its
                // single run.
                delayTimer.Dispose();
            }, null, 1000, Timeout.Infinite);

            updateTheme();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent +=
                new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent -=
                new DSPDevicetDataDidChange(DSPDevice_changeEvent);

            // This tells subscribers the panel has gone; with no subscribers, nothing is raised.
            if (closingEvent != null) closingEvent();
        }

        private void HostForm_Loaded(object sender, RoutedEventArgs e)
        {
            bodeDiagram = new BodeDiagram(true);

            // The chart is larger than the 555 x 278 host and shifted up and left, so its outer
            // edges are clipped. At 1.5 scale it becomes 900 x 457 at (-52, -15), because the
            // casts truncate toward zero.
            bodeDiagram.Graph.Size = new System.Drawing.Size((int)(600 * xScale), (int)(305 * yScale));
            bodeDiagram.Graph.Location = new System.Drawing.Point((int)(-35 * xScale), (int)(-10 * yScale));

            hostForm.Child = bodeDiagram.pannello;

            // This is the first draw. Change events that arrived earlier returned early, because
            // bodeDiagram was still null.
            updateBodeDiagram();

            Console.WriteLine("hostForm size " + hostForm.Width + ", " + hostForm.Height);
        }

        float xScale = 1f;
        float yScale = 1f;

        private void updateTheme()
        {
            Theme currentTheme = ThemeMonitor.GetInstance().CurrentTheme;

            backgroundImage.Source = new BitmapImage(new Uri
                                ("/Resources/background_free" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        // MARK: Controllers

        private void updateBodeDiagram()
        {
            // bodeDiagram stays null until HostForm_Loaded runs, about a second after
            // construction.
            if (bodeDiagram == null) return;

            // Clearing first keeps exactly two series, EQ and overall, after every redraw.
            if (bodeDiagram.Graph.Series != null) bodeDiagram.Graph.Series.Clear();

            Channel currentChannel = DSPDevice.GetInstance().SelectedChannel;
            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;

            List<BodePairValues> freeEQsBodeFunction = currentChannel.getFreeEQsTransferFunction();

            Series seriesEQ = new Series();

            bool isLine = true;

            for (int i = 0; i < freeEQsBodeFunction.Count(); i++)
            {
                BodePairValues bodePair = freeEQsBodeFunction.ElementAt(i);

                seriesEQ.Points.AddXY(bodePair.XValue, bodePair.YValue);

                // Any point with a nonzero X switches the series to a spline; if every X is zero
                // or the list is empty, it stays a plain line.
                if (bodePair.XValue != 0) isLine = false;
            }

            seriesEQ.Color = System.Drawing.Color.Yellow;
            seriesEQ.BorderWidth = 1;
            if (isLine) seriesEQ.ChartType = SeriesChartType.Line; else seriesEQ.ChartType = SeriesChartType.Spline;

            bodeDiagram.Graph.Series.Add(seriesEQ);
            
            // This is the overall response for the same channel. It is added second, so its
            // thicker white curve sits above the yellow EQ curve.
            List<BodePairValues> freeBodeFunction = currentChannel.getFreeTransferFunction();
            
            Series series = new Series();
            
            bool isLineTwo = true;
            
            for (int i = 0; i < freeBodeFunction.Count(); i++)
            {
                BodePairValues bodePair = freeBodeFunction.ElementAt(i);

                series.Points.AddXY(bodePair.XValue, bodePair.YValue);
                
                if (bodePair.XValue != 0) isLineTwo = false;
            }
            
            series.Color = System.Drawing.Color.White;
            series.BorderWidth = 2;
            if (isLineTwo) series.ChartType = SeriesChartType.Line; else series.ChartType = SeriesChartType.Spline;

            bodeDiagram.Graph.Series.Add(series);
        }

        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            // Each case redraws on this control's thread through Invoke, blocking the event raiser
            // until the redraw finishes.
            DispatcherPriority highPriority = DispatcherPriority.Normal;

            switch (change)
            {
                case TypeChangeEnum.kChangeEQFree:

                    Dispatcher.Invoke(highPriority, new Action(
                    (() =>
                    {
                        updateBodeDiagram();
                    })));
                    break;

                // Matrix and free output-level changes redraw the curves, just as EQ and
                // delay-function changes do.
                case TypeChangeEnum.kChangeChannelMatrixOutLevel:
                case TypeChangeEnum.kChangeChannelFreeOutLevel:

                    Dispatcher.Invoke(highPriority, new Action(
                    (() =>
                    {
                        updateBodeDiagram();
                    })));
                    break;

                case TypeChangeEnum.kChangeFreeDelayFunction:

                    Dispatcher.Invoke(highPriority, new Action(
                    (() =>
                    {
                        updateBodeDiagram();
                    })));
                    break;

                case TypeChangeEnum.kChangeMatrixDelay:

                    Dispatcher.Invoke(highPriority, new Action(
                    (() =>
                    {

                    })));
                    break;
            }
        }
    }
}
