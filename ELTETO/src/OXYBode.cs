/*
 * Builds one OxyPlot chart model in the constructor, with a linear vertical axis and a logarithmic
 * horizontal axis styled alike, and exposes it through a read-only property. No series are added
 * here, so the model starts with no data.
 */
using OxyPlot;
using OxyPlot.Axes;

namespace ELTETO
{
	class OXYBode
	{

		private PlotModel bodePlot;

		public OXYBode()
		{
			OxyColor foreground = OxyColor.FromRgb(255, 255, 255);
			// An alpha of 50 out of 255 makes the minor gridlines faint white, so they sit behind
			// the solid major lines.
			OxyColor gridLine = OxyColor.FromArgb(50, 255, 255, 255);

			// Create the plot model
			bodePlot = new PlotModel();
			bodePlot.TextColor = foreground;
			bodePlot.PlotAreaBorderColor = foreground;

			LinearAxis ampAxis = new LinearAxis();
			ampAxis.Position = AxisPosition.Left;
			ampAxis.Minimum = -15;
			ampAxis.Maximum = 15;
			// With the range of -15 to 15, major lines fall at -15, -10, -5, 0, 5, 10 and 15.
			ampAxis.MajorStep = 5;
			ampAxis.MajorGridlineStyle = LineStyle.Solid;
			ampAxis.MinorGridlineStyle = LineStyle.Dash;
			ampAxis.MajorGridlineThickness = 1;
			ampAxis.MinorGridlineThickness = 0.5;
			ampAxis.MajorTickSize = 1;
			ampAxis.MajorGridlineColor = foreground;
			ampAxis.MinorGridlineColor = gridLine;
			ampAxis.AxislineColor = foreground;
			ampAxis.TextColor = foreground;
			ampAxis.TicklineColor = foreground;
			ampAxis.ExtraGridlineColor = foreground;
			bodePlot.Axes.Add(ampAxis);

			LogarithmicAxis freqAxis = new LogarithmicAxis();
			freqAxis.Position = AxisPosition.Bottom;
			freqAxis.Minimum = 25;
			freqAxis.Maximum = 20480;
			freqAxis.MajorGridlineStyle = LineStyle.Solid;
			freqAxis.MinorGridlineStyle = LineStyle.Dash;
			freqAxis.MajorTickSize = 1;
			freqAxis.MajorGridlineColor = foreground;
			freqAxis.MinorGridlineColor = gridLine;
			freqAxis.AxislineColor = foreground;
			freqAxis.TextColor = foreground;
			freqAxis.TicklineColor = foreground;
			freqAxis.ExtraGridlineColor = foreground;
			bodePlot.Axes.Add(freqAxis);

		}

		public PlotModel Plot
		{
			get
			{
				// Returns the same instance each time, so changes made through one caller are seen
				// by all.
				return bodePlot;
			}
		}


	}
}
