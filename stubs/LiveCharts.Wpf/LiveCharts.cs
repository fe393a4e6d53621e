// Stand-in for the LiveCharts / LiveCharts.Wpf charting packages, which the package feed doesn't
// serve. It holds only the types and members ELTETO's MonitorWindow.xaml(.cs) and LiveBode.cs use,
// in an assembly named LiveCharts.Wpf as the XAML names it. CartesianChart draws each LineSeries
// as a plain polyline of its values, mapped through the mapper registered with Charting.For and
// scaled to the axes' MinValue/MaxValue (or to the data where those are unset), with the X axis
// labels its LabelFormatter gives at each Separator.Step. ChartValues may be filled from any
// thread: the chart redraws on its own Dispatcher.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts
{
    /// <summary>
    /// Chart values are copied under a lock and mapped to points only when the chart renders. Each
    /// series takes its Y range from its own axis, or else from all series sharing that axis. Only
    /// the first X axis is used. This LegendLocation offers only None and Top, unlike LiveCharts,
    /// which also has Bottom, Left and Right.
    /// </summary>
    public enum LegendLocation { None, Top }

    public enum AxisPosition { LeftBottom, RightTop }

    public interface IChartValues
    {
        event EventHandler Changed;

        object[] Snapshot();
    }

    /// <summary>
    /// The values of a series; Add and RemoveAt may run on a timer thread.
    /// </summary>
    public class ChartValues<T> : IChartValues
    {
        private readonly List<T> items = new List<T>();

        public event EventHandler Changed;

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public void Add(T item)
        {
            lock (items) items.Add(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveAt(int index)
        {
            lock (items) items.RemoveAt(index);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public object[] Snapshot()
        {
            lock (items) return items.Cast<object>().ToArray();
        }
    }

    /// <summary>
    /// Holds the mapper registered for each value type.
    /// </summary>
    public static class Charting
    {
        private static readonly Dictionary<Type, Func<object, Point>> mappers = new Dictionary<Type, Func<object, Point>>();

        public static void For<T>(Configurations.CartesianMapper<T> config)
        {
            lock (mappers) mappers[typeof(T)] = value => new Point(config.XFunc((T)value), config.YFunc((T)value));
        }

        internal static Point Map(object value)
        {
            lock (mappers) return mappers[value.GetType()](value);
        }
    }
}

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T>
    {
        internal Func<T, double> XFunc;
        internal Func<T, double> YFunc;

        public CartesianMapper<T> X(Func<T, double> x)
        {
            XFunc = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            YFunc = y;
            return this;
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Axes and series are logical children of their chart, so their bindings see its DataContext.
    /// </summary>
    public class ChartCollection<T> : Collection<T> where T : FrameworkElement
    {
        private readonly CartesianChart owner;

        internal ChartCollection(CartesianChart owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item, true);
        }

        protected override void RemoveItem(int index)
        {
            owner.Adopt(this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                owner.Adopt(item, false);
            base.ClearItems();
        }
    }

    public class Separator : FrameworkElement
    {
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(Separator),
            new PropertyMetadata(double.NaN, CartesianChart.Redraw));

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(Axis),
            new PropertyMetadata(double.NaN, CartesianChart.Redraw));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(Axis),
            new PropertyMetadata(double.NaN, CartesianChart.Redraw));
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(double), typeof(Axis),
            new PropertyMetadata(double.NaN, CartesianChart.Redraw));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register("LabelFormatter", typeof(Func<double, string>), typeof(Axis),
            new PropertyMetadata(null, CartesianChart.Redraw));

        private Separator separator;

        public Axis()
        {
            Separator = new Separator();
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double Unit
        {
            get { return (double)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        public Separator Separator
        {
            get { return separator; }
            set
            {
                RemoveLogicalChild(separator);
                separator = value;
                AddLogicalChild(separator);
            }
        }

        public string Title { get; set; }

        public AxisPosition Position { get; set; }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { separator }.GetEnumerator(); }
        }

        /// <summary>
        /// Where a value lies along the axis before it is stretched to the plot.
        /// </summary>
        internal virtual double Scale(double value)
        {
            return value;
        }
    }

    public class LogarithmicAxis : Axis
    {
        public double Base { get; set; } = 10;

        internal override double Scale(double value)
        {
            return Math.Log(value, Base);
        }
    }

    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IChartValues), typeof(LineSeries),
            new PropertyMetadata(null, ValuesChanged));

        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title { get; set; }

        public int ScalesYAt { get; set; }

        /// <summary>
        /// PointGeometry, LineSmoothness and Fill are stored but never drawn in this stub, which
        /// draws each series as a straight 2-pixel polyline, unlike LiveCharts, which draws point
        /// shapes, smooths the line by LineSmoothness and fills the area under it.
        /// </summary>
        public Geometry PointGeometry { get; set; }

        public double LineSmoothness { get; set; }

        public Brush Fill { get; set; }

        private static void ValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)d;
            if (e.OldValue != null)
                ((IChartValues)e.OldValue).Changed -= series.Values_Changed;
            if (e.NewValue != null)
                ((IChartValues)e.NewValue).Changed += series.Values_Changed;
            CartesianChart.Redraw(d, e);
        }

        private void Values_Changed(object sender, EventArgs e)
        {
            // May come from a timer thread.
            Dispatcher.BeginInvoke(new Action(() => CartesianChart.Redraw(this, new DependencyPropertyChangedEventArgs())));
        }
    }

    public class CartesianChart : FrameworkElement
    {
        private static readonly Brush[] palette = { Brushes.DeepSkyBlue, Brushes.OrangeRed, Brushes.LimeGreen, Brushes.Gold };
        private const double labelHeight = 18;

        public CartesianChart()
        {
            AxisX = new ChartCollection<Axis>(this);
            AxisY = new ChartCollection<Axis>(this);
            Series = new ChartCollection<LineSeries>(this);
        }

        public ChartCollection<Axis> AxisX { get; }

        public ChartCollection<Axis> AxisY { get; }

        public ChartCollection<LineSeries> Series { get; }

        /// <summary>
        /// AnimationsSpeed, Hoverable and DataTooltip are stored but ignored in this stub, which
        /// redraws at once and shows no tooltip, unlike LiveCharts, which animates changes and
        /// shows a data tooltip on hover.
        /// </summary>
        public TimeSpan AnimationsSpeed { get; set; }

        public bool Hoverable { get; set; }

        public object DataTooltip { get; set; }

        public LegendLocation LegendLocation { get; set; }

        internal void Adopt(FrameworkElement child, bool add)
        {
            if (add)
                AddLogicalChild(child);
            else
                RemoveLogicalChild(child);
            InvalidateVisual();
        }

        protected override IEnumerator LogicalChildren
        {
            get { return AxisX.Cast<object>().Concat(AxisY).Concat(Series).GetEnumerator(); }
        }

        internal static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            while (d != null && !(d is CartesianChart))
                d = LogicalTreeHelper.GetParent(d);
            (d as CartesianChart)?.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double top = LegendLocation == LegendLocation.Top ? labelHeight : 0;
            Rect plot = new Rect(0, top, ActualWidth, Math.Max(0, ActualHeight - top - labelHeight));
            Axis axisX = AxisX.FirstOrDefault();
            Func<double, double> scaleX = x => axisX == null ? x : axisX.Scale(x);

            List<Point[]> lines = Series.Select(s => (s.Values == null ? new object[0] : s.Values.Snapshot()).Select(Charting.Map).ToArray()).ToList();
            Point[] all = lines.SelectMany(l => l).ToArray();
            double minX = axisX != null && !double.IsNaN(axisX.MinValue) ? axisX.MinValue : all.Select(p => p.X).DefaultIfEmpty(0).Min();
            double maxX = axisX != null && !double.IsNaN(axisX.MaxValue) ? axisX.MaxValue : all.Select(p => p.X).DefaultIfEmpty(1).Max();

            double legendLeft = 0;
            for (int i = 0; i < Series.Count; i++)
            {
                LineSeries series = Series[i];
                Brush brush = palette[i % palette.Length];
                Point[] points = lines[i];
                Axis axisY = series.ScalesYAt < AxisY.Count ? AxisY[series.ScalesYAt] : null;
                IEnumerable<double> ys = Series.Where(s => s.ScalesYAt == series.ScalesYAt).SelectMany(s => lines[Series.IndexOf(s)]).Select(p => p.Y);
                double minY = axisY != null && !double.IsNaN(axisY.MinValue) ? axisY.MinValue : ys.DefaultIfEmpty(0).Min();
                double maxY = axisY != null && !double.IsNaN(axisY.MaxValue) ? axisY.MaxValue : ys.DefaultIfEmpty(1).Max();
                if (maxY == minY)
                {
                    minY -= 1;
                    maxY += 1;
                }

                if (LegendLocation == LegendLocation.Top && series.Title != null)
                {
                    FormattedText legend = Text(series.Title, brush, pixelsPerDip);
                    dc.DrawText(legend, new Point(legendLeft, 0));
                    legendLeft += legend.Width + 12;
                }
                if (axisY != null && axisY.Title != null)
                {
                    FormattedText title = Text(axisY.Title, brush, pixelsPerDip);
                    dc.DrawText(title, new Point(axisY.Position == AxisPosition.RightTop ? plot.Right - title.Width : plot.Left, plot.Top));
                }
                if (points.Length < 2)
                    continue;

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    Func<Point, Point> toPlot = p => new Point(
                        plot.Left + (scaleX(p.X) - scaleX(minX)) / (scaleX(maxX) - scaleX(minX)) * plot.Width,
                        plot.Bottom - (p.Y - minY) / (maxY - minY) * plot.Height);
                    context.BeginFigure(toPlot(points[0]), false, false);
                    context.PolyLineTo(points.Skip(1).Select(toPlot).ToList(), true, false);
                }
                dc.PushClip(new RectangleGeometry(plot));
                dc.DrawGeometry(null, new Pen(brush, 2), geometry);
                dc.Pop();
            }

            if (axisX != null && axisX.LabelFormatter != null && axisX.Separator.Step > 0 && maxX > minX)
            {
                for (double x = Math.Ceiling(minX / axisX.Separator.Step) * axisX.Separator.Step; x <= maxX; x += axisX.Separator.Step)
                {
                    double left = plot.Left + (scaleX(x) - scaleX(minX)) / (scaleX(maxX) - scaleX(minX)) * plot.Width;
                    dc.DrawLine(new Pen(Brushes.Gray, 0.5), new Point(left, plot.Top), new Point(left, plot.Bottom));
                    dc.DrawText(Text(axisX.LabelFormatter(x), Brushes.Gray, pixelsPerDip), new Point(left, plot.Bottom));
                }
            }
        }

        private static FormattedText Text(string text, Brush brush, double pixelsPerDip)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, brush, pixelsPerDip);
        }
    }
}
