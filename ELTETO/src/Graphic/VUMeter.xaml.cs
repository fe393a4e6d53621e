/*
 * Draws a vertical decibel scale and fills a bar up to a given level. updateLines lays out a major
 * line, minor lines and a label on each side for every entry of thresholds, spaced evenly from top
 * to bottom. DisplayValue finds where a value falls in that same table and sizes the
 * bottom-aligned rectangle with the same spacing. Both methods depend on thresholds, yMargin and
 * the control's actual size, so the scale is drawn once layout is done (on Loaded) and again
 * whenever Threshold is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELTETO.Graphic
{
    /// <summary>
    /// Interaction logic for VUMeter.xaml
    /// </summary>
    public partial class VUMeter : UserControl
    {
        /// <summary>
        /// Scale values in dB, with the top line first. indexOfValue and DisplayValue assume the
        /// values fall from top to bottom, and at least two entries are needed for the line spacing
        /// to be finite.
        /// </summary>
        private double[] thresholds;
        /// <summary>
        /// Height of each label, also used as the left and right inset of the major lines.
        /// </summary>
        private double   labelHeight = 16;
        private double   yMargin     = 0;
        private int      minorLineNumber = 1;
        private double majorLineWidth = 0.5;
        private double minorLineWidth = 0.3;

        public VUMeter()
        {
            InitializeComponent();
            // This leaves half a label above the top line and below the bottom line, so the outer
            // labels, centred on those lines, stay inside the control. The rectangle gets the same
            // margins so its bottom meets the lowest line.
            yMargin = labelHeight/2;
            progressRectangle.Margin = new Thickness(0, yMargin, 0, yMargin);


            thresholds = new double[] {
                0, // 0dB
                -1,
                -2,
                -3,
                -4,
                -5,
                -6,
                -7,
                -8,
                -9,
                -10,
                -12,
                -15,
                -20,
                -40,
                -80
            };
        }

        public double[] Threshold
        {
            set 
            { 
                thresholds = value;
                updateLines();
            }
        }

        /// <summary>
        /// Rebuilds the whole scale each time. Entries are spread by index, not by dB, so every
        /// step in the table (1 dB near the top, 40 dB at the bottom) gets the same height.
        /// </summary>
        private void updateLines()
        {
            Color lineColor;
            SolidColorBrush lineBrush;
                if (DaldeLor.Help.ThemeMonitor.GetInstance().CurrentTheme == DaldeLor.Help.Theme.Day) { lineColor = DaldeLor.Constants.kEltarenColorFontDay; }
            else lineColor = DaldeLor.Constants.kEltarenColorFontNight;
            lineGrid.Children.Clear();

            // For example, an ActualHeight of 316 gives a gridHeight of 300 and, with 16
            // thresholds, a lineMargin of 20. One minor line then sits 10 below each major line.
            double gridHeight = ActualHeight - 2 * yMargin;
            double lineMargin = gridHeight / (thresholds.Length - 1);
            double minorLineMargin = minorLineNumber > 0 ? lineMargin / (minorLineNumber + 1) : 1;
            double leftMargin = labelHeight;
            double rightMargin = ActualWidth - labelHeight;

            for (int i = 0; i < thresholds.Length; i++)
            {
                //create lines
                Line line = new Line();
                line.X1 = leftMargin;
                line.Y1 = yMargin + i * lineMargin;
                line.X2 = rightMargin;
                line.Y2 = yMargin + i * lineMargin;
                line.Stroke = new SolidColorBrush(lineColor);
                line.StrokeThickness = majorLineWidth;
                lineGrid.Children.Add(line);

                for (int j = 0; j < minorLineNumber && i < thresholds.Length - 1; j++)
                {
                    Line minorLine = new Line();
                    minorLine.X1 = leftMargin + 10;
                    minorLine.Y1 = line.Y1 + (j+1) * minorLineMargin;
                    minorLine.X2 = rightMargin - 10;
                    minorLine.Y2 = line.Y2 + (j+1) * minorLineMargin;
                    minorLine.Stroke = new SolidColorBrush(lineColor);
                    minorLine.StrokeThickness = minorLineWidth;
                    lineGrid.Children.Add(minorLine);
                }

                //create left labels
                TextBlock leftLabel = new TextBlock();
                leftLabel.Text = Convert.ToString(thresholds[i]);
                leftLabel.Height = labelHeight;
                leftLabel.FontSize = 10;
                leftLabel.Foreground = new SolidColorBrush(lineColor);
                leftLabel.VerticalAlignment = VerticalAlignment.Top;
                leftLabel.HorizontalAlignment = HorizontalAlignment.Left;
                // Moving the label up by half its height centres it on its line; since yMargin
                // equals that half, the top label starts at 0.
                leftLabel.Margin = new Thickness(0, yMargin + i * lineMargin - labelHeight / 2, 0, 0);
                lineGrid.Children.Add(leftLabel);

                //create right labels
                TextBlock rightLabel = new TextBlock();
                rightLabel.Text = Convert.ToString(thresholds[i]);
                rightLabel.Height = labelHeight;
                rightLabel.FontSize = 10;
                rightLabel.Foreground = new SolidColorBrush(lineColor);
                rightLabel.VerticalAlignment = VerticalAlignment.Top;
                rightLabel.HorizontalAlignment = HorizontalAlignment.Right;
                rightLabel.Margin = new Thickness(0, yMargin + i * lineMargin - labelHeight / 2, 0, 0);
                lineGrid.Children.Add(rightLabel);
            }
        }


        /// <summary>
        /// Returns the index of the first threshold at or below value: 0 for values at or above the
        /// top, and thresholds.Length for values below the lowest entry. For -11 the scan passes
        /// -10 at index 10 and stops at -12, returning 11.
        /// </summary>
        private int indexOfValue(double value)
        {
            int i = 0;
            double curValue = thresholds[i];

            while (value < curValue && i < thresholds.Length) 
            {
                i++;
                if (i < thresholds.Length)
                    curValue = thresholds[i];
            }

            return i;
        }

        public void DisplayValue(double value)
        {
            int indexValue = indexOfValue(value);

            double gridHeight = ActualHeight - 2 * yMargin;
            double lineMargin = gridHeight / (thresholds.Length - 1);
            double currentMargins = lineMargin / gridHeight;

            double progressHeight = 0;

            // Interpolates within the step above the found line. For -11, diff is 2 and difValue
            // is 1, so the bar rises half a spacing (10 of 20) above the -12 line.
            if (indexValue > 0 && indexValue < thresholds.Length) //da value is between 2 lines
            {
                double diff = Math.Abs(thresholds[indexValue -1] - thresholds[indexValue]);

                double difValue = value - thresholds[indexValue];
                double valueMid = difValue / diff;
                progressHeight = valueMid * lineMargin;
            }
            else if (indexValue != 0)
            {
                // The value is below the lowest threshold; using the last index makes the height
                // formula give zero.
                indexValue = thresholds.Length-1;
            }

            // Height is measured up from the bottom line. With a gridHeight of 300, -11 gives 300
            // - 220 + 10 = 90, reaching halfway between the -10 and -12 lines.
            if (gridHeight - (indexValue * lineMargin) + progressHeight >= 0)
                progressRectangle.Height =  gridHeight - (indexValue * lineMargin) + progressHeight;
            else
                progressRectangle.Height = 0;
            double empty = 1 - (progressRectangle.Height / gridHeight);

            var gradientBrush = new LinearGradientBrush();
            // The brush is relative to the rectangle, so starting at -empty/(1-empty) of its
            // height puts the red stop at the top of the scale. For a height of 90, empty is 0.7
            // and the start lies 210 above the rectangle, which pins the colours to scale
            // positions.
            double offset = empty / (1 - empty) * -1;
            gradientBrush.StartPoint = new Point(0.5, offset);
            gradientBrush.EndPoint = new Point(0.5, 1);
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Red, 0));
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Yellow, 0.2));
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Yellow, 0.4));
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Green, 1));

            progressRectangle.Fill = gradientBrush;
        }

        /// <summary>
        /// ActualWidth and ActualHeight are set by the time Loaded is raised, so the scale drawn
        /// here uses the real size.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateLines();
        }
    }
}
