/*
 * Shows a window that samples the device's temperature and battery level once a second and plots
 * both against time on a chart with two Y axes. The constructor registers a mapper that puts each
 * MeasureModel at its timestamp in ticks, builds the empty series, binds the window to itself and
 * starts a one-second timer. Each tick of the timer, updateData appends one point to each series
 * and slides the X axis window through SetAxisLimits. The scale selector sets timeScale and the
 * separator step, which the next SetAxisLimits call turns into a one, three or five minute window.
 * Theme and culture events re-run updateTheme and updateLabels.
 */
using DaldeLor.Help;
using DaldeLor.Logic;
using ELTETO.Graphic;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using DaldeLor.Logic.Connection;
using System.Timers;
using DaldeLor;
using System.Windows;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ELTETO
{
    /// <summary>
    /// Monitor window.
    /// </summary>
    public partial class MonitorWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Fires updateData every 1000 ms once started; it is stopped when the window closes.
        /// </summary>
        private System.Timers.Timer updateTimer;

        /// <summary>
        /// Read by SetAxisLimits to pick the window width; only the scale selector changes it.
        /// </summary>
        private ScaleType timeScale = ScaleType.Minute1;

        /// <summary>
        /// Backing fields for the X axis bindings; all four hold values in DateTime ticks, not
        /// seconds.
        /// </summary>
        private double _axisMax;
        private double _axisMin;
        private double _axisStep;
        private double _axisUnit;
        
        public MonitorWindow()
        {
            InitializeComponent();

            // Puts each point at its timestamp's Ticks on X and its Value on Y, so the X axis
            // bindings and the label formatter all work in ticks.
            var dayConfig = LiveCharts.Configurations.Mappers.Xy<MeasureModel>()
                               .X(model => model.DateTime.Ticks)
                               .Y(model => model.Value);

            // Registers the mapper for every MeasureModel series, so both series in the XAML pick
            // it up without naming a configuration.
            Charting.For<MeasureModel>(dayConfig);

            // Add event change of cultura.
            DSPCultures.GetInstance().cultureChangeEvent += MonitorWindow_cultureChangeEvent;
            // Add event to change the theme.
            ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(MonitorWindow_changeEvent);

            // Selector of time scale.
            scaleSelector.selectionEvent += new SelectorButtonDidChangeIndex(ScaleSelector_selectionEvent);
            scaleSelector.TitleSelectable = false;

            // These auto-properties raise no change notice, so they must be created before
            // DataContext is set for the Values bindings to find them.
            ChartTemperatureValues = new ChartValues<MeasureModel>();
            ChartBatteryValues = new ChartValues<MeasureModel>();
            // Turns an X axis tick count back into a DateTime and shows only minutes and seconds,
            // for example 600,000,000 ticks (60 s) shows as 01:00.
            DateTimeFormatter = value => new DateTime((long)value).ToString("mm:ss");

            // A 5 s step on the 1 minute default window gives about 12 separators.
            AxisStep = TimeSpan.FromSeconds(5).Ticks;
            AxisUnit = TimeSpan.TicksPerSecond;

            // Sets an initial window of the last 60 s so the empty chart already has sensible X
            // limits.
            SetAxisLimits(DateTime.Now);

            // Binding to itself lets the XAML read the chart values, the formatter and the axis
            // properties defined below.
            this.DataContext = this;

            updateTimer = new System.Timers.Timer();
            updateTimer.Elapsed += new ElapsedEventHandler(updateData);
            updateTimer.Interval = 1000;

            // The timer is started from a background thread that only calls Start and then ends.
            Thread thread = new Thread(startTimer);
            thread.Name = "TRD-MonitorUpdate";
            thread.IsBackground = true;
            thread.Start();


            updateTheme();
            updateLabels();

        }

        public ChartValues<MeasureModel> ChartTemperatureValues { get; set; }
        public ChartValues<MeasureModel> ChartBatteryValues { get; set; }

        public Func<double, string> DateTimeFormatter { get; set; }

        /// <summary>
        /// Separator spacing on the X axis, in ticks; the scale selector widens it with the window.
        /// </summary>
        public double AxisStep
        {
            get { return _axisStep; }
            set
            {
                _axisStep = value;
                OnPropertyChanged("AxisStep");
            }
        }

        public double AxisUnit
        {
            get { return _axisUnit; }
            set
            {
                _axisUnit = value;
                OnPropertyChanged("AxisUnit");
            }
        }

        /// <summary>
        /// Right edge of the X axis in ticks, set one second past the latest sample.
        /// </summary>
        public double AxisMax
        {
            get { return _axisMax; }
            set
            {
                _axisMax = value;
                OnPropertyChanged("AxisMax");
            }
        }

        public double AxisMin
        {
            get { return _axisMin; }
            set
            {
                _axisMin = value;
                OnPropertyChanged("AxisMin");
            }
        }

        /// <summary>
        /// Method that changes the scale of the window.
        /// </summary>
        /// <param name="now"></param>
        private void SetAxisLimits(DateTime now)
        {
            // Falls back to 60 s if timeScale matches no case. For Minute3, time is 180, so the
            // window runs from now minus 180 s to now plus 1 s, which is 1,810,000,000 ticks wide.
            int time = 60;
            switch (timeScale)
            {
                case ScaleType.Minute1:
                    time = 60; break;
                case ScaleType.Minute5:
                    time = 5 * 60;break;
                case ScaleType.Minute3:
                    time = 3 * 60; break;
            }

            AxisMax = now.Ticks + TimeSpan.FromSeconds(1).Ticks; 
            AxisMin = now.Ticks - TimeSpan.FromSeconds(time).Ticks; 
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops sampling so no points are added after the window closes.
            updateTimer.Stop();
            DSPCultures.GetInstance().cultureChangeEvent -= MonitorWindow_cultureChangeEvent;
            ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(MonitorWindow_changeEvent);
        }

        private void startTimer()
        {
            if (updateTimer != null)
                updateTimer.Start();
        }

        /// <summary>
        /// Runs on each timer tick; both samples share the same now so the two lines have points at
        /// the same X.
        /// </summary>
        private void updateData(Object source, ElapsedEventArgs e)
        {
            var now = DateTime.Now;

            double data = DSPDevice.GetInstance().TemperatureLevel;
            ChartTemperatureValues.Add(new MeasureModel
            {
                DateTime = now,
                Value = Math.Round(data, 1)
            });

            double data2 = DSPDevice.GetInstance().BatteryLevel;
            ChartBatteryValues.Add(new MeasureModel
            {
                DateTime = now,
                Value = Math.Round(data2, 1)
            });
            // Slides the X window to end just after this sample.
            SetAxisLimits(now);
            // At one sample a second, 600 points keep ten minutes of history, twice the widest
            // five minute window, and the oldest point is dropped once that count is passed.
            if (ChartTemperatureValues.Count > 600)
                ChartTemperatureValues.RemoveAt(0);
            if (ChartBatteryValues.Count > 600)
                ChartBatteryValues.RemoveAt(0);
        }

        /// <summary>
        /// Method that update the theme pas the CurrentTheme from ThemeMonitor.
        /// </summary>
        private void updateTheme()
        {
            // Only the time scale label is recolored; the chart keeps its own colors.
            var fontColor = ThemeMonitor.GetInstance().CurrentTheme == DaldeLor.Help.Theme.Day ? Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;
            var currenttheme = ThemeMonitor.GetInstance().stringCurrentTheme();
            timeScaleTextBlock.Foreground = new SolidColorBrush(fontColor);

            // Picks the background image whose file name ends with the current theme's string.
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/background" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

        }

        /// <summary>
        /// Method that update the labels of the diferent texts.
        /// </summary>
        private void updateLabels()
        {
            // Rebuilds every visible text from the localizer, so it is called at start and again
            // on each culture change.
            Title = DSPDevice.GetDeviceName() + " - " + LocalizerStrings.LocalizeString("Live Monitor", "Live Monitor");

            batterySeries.Title = LocalizerStrings.LocalizeString("Battery", "Battery");
            temperatureSeries.Title = LocalizerStrings.LocalizeString("Temperature", "Temperature");

            temperatureYAxis.Title = LocalizerStrings.LocalizeString("Temperature", "Temperature") + " (°C)";
            batteryYAxis.Title = LocalizerStrings.LocalizeString("Battery", "Battery") + " (V)";

            timeScaleTextBlock.Text = LocalizerStrings.LocalizeString("Time scale", "Time scale");
            // The index is read before the list is cleared and written back after the three items
            // are re-added, so the chosen scale is kept across a language change; the item order
            // must match cases 0, 1 and 2 in ScaleSelector_selectionEvent.
            int auxSelectedIndex = scaleSelector.SelectedIndex;
            scaleSelector.clearItemsList();
            scaleSelector.addItem("1 " + LocalizerStrings.LocalizeString("Minute", "Minute"));
            scaleSelector.addItem("3 " + LocalizerStrings.LocalizeString("Minutes", "Minutes"));
            scaleSelector.addItem("5 " + LocalizerStrings.LocalizeString("Minutes", "Minutes"));
            scaleSelector.SelectedIndex = auxSelectedIndex;
        }

        private void ScaleSelector_selectionEvent(SelectorButton source, int index)
        {
            // Each scale keeps about 12 separators: 60 s / 5 s, 180 s / 15 s and 300 s / 25 s; any
            // other index changes nothing.
            switch (index)
            {
                case 0: // 1 min
                    timeScale = ScaleType.Minute1;
                    AxisStep = TimeSpan.FromSeconds(5).Ticks;
                    AxisUnit = TimeSpan.TicksPerSecond;
                    break;
                case 1: // 3 min
                    timeScale = ScaleType.Minute3;
                    AxisStep = TimeSpan.FromSeconds(5 * 3).Ticks;
                    AxisUnit = TimeSpan.TicksPerSecond;
                    break;
                case 2: // 5 min
                    timeScale = ScaleType.Minute5;
                    AxisStep = TimeSpan.FromSeconds(5 * 5).Ticks;
                    AxisUnit = TimeSpan.TicksPerSecond;
                    break;
            }
            // Applies the new width at once instead of waiting for the next timer tick.
            SetAxisLimits(DateTime.Now);
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing while no binding listens, which is why the axis setters can run in the
        /// constructor before DataContext is set.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// DSP device listener.
        /// </summary>
        /// <param name="accessoryData"></param>
        private void DSPDevice_dataFromDSPEvent(Dictionary<string, object> accessoryData)
        {
            DataFromDSP typeChange = (DataFromDSP)accessoryData["typeChange"];
            
            DispatcherPriority dispatcher = DispatcherPriority.Normal;

            switch (typeChange)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// Method to listen the theme change event.
        /// </summary>
        private void MonitorWindow_changeEvent()
        {
            // Re-reads the current theme from ThemeMonitor and applies it.
            updateTheme();
        }

        /// <summary>
        /// Method to listen the cultures change event.
        /// </summary>
        private void MonitorWindow_cultureChangeEvent()
        {
            // Rebuilds all labels and selector items in the new language.
            updateLabels();
        }
    }
}
