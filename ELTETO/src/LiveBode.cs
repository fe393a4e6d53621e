/*
 * Creates one LiveCharts chart in the constructor, replaces its X axes with a base-10 logarithmic
 * frequency axis and adds a stepped linear gain axis, then hands the same instance out through a
 * read-only property. A helper turns an axis range into one label string per separator.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace ELTETO
{
    class LiveBode
    {
        private CartesianChart liveChart;

        public LiveBode()
        {
            this.liveChart = new CartesianChart();
            this.liveChart.AxisX.Clear();
            Axis axisY = new Axis();
            axisY.MinValue = -15;
            axisY.MaxValue = 15;
            axisY.Separator.Step = 5;
            this.liveChart.AxisY.Add(axisY);

            LogarithmicAxis axisX = new LogarithmicAxis();

            axisX.MinValue = 24;
            axisX.MaxValue = 20480;
            axisX.Base = 10;
            liveChart.AxisX.Add(axisX);

            foreach (var axis in this.liveChart.AxisX)
            {
                Console.WriteLine("axis min =" + axis.MinValue + " max = " + axis.MaxValue);
            }

        }

        public CartesianChart LiveChart
        {
            get { return this.liveChart; }
        }

        private List<string> yLabels(Axis axis)
        {
            var minValue = axis.MinValue;
            var maxValue = axis.MaxValue;
            var step = axis.Separator.Step;
            // Counts separator steps: from -15 to 15 with a step of 5 this is 6, so the loop emits
            // 7 labels.
            int range = (int)((maxValue - minValue) / step);
            List<string> separatorList = new List<string>();
            for (int i = 0; i <= range; i++)
            {
                var currentItem = minValue + (i * step);
                Console.WriteLine("currentItem " + currentItem);
                // Values on a multiple of 5 get their number as text; others get an empty string,
                // so each label still lines up with its separator.
                if (currentItem % 5 == 0 || currentItem == 0)
                    separatorList.Add(currentItem.ToString());
                else
                    separatorList.Add("");
            }

            return separatorList;
        }

    }
    public class MeasureModel
    {
        public DateTime DateTime { get; set; }

        public double Value { get; set; }
    }
}
