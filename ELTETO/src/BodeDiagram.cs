/*
 * Builds a Windows Forms chart set up as a gain-versus-frequency plot and wraps it in a panel that
 * can be hosted on a form. The constructor configures one chart area with a fixed −30 to +15 dB Y
 * axis and a base-10 logarithmic frequency X axis, then builds custom axis labels. ShowAxisLabels
 * and RemoveAxisLabels add or clear these labels on the first chart area, and the ShowLabels
 * setter switches between them. Frequency label text comes from one of two lookup methods, chosen
 * by isSmall, that map a decade and a tenth-of-a-decade step to a text or an empty string.
 */
using DaldeLor;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;


namespace ELTETO
{
    public class BodeDiagram
    {
        /// <summary>
        /// The chart being configured; it is public and is also returned by Graph.
        /// </summary>
        public System.Windows.Forms.DataVisualization.Charting.Chart grafico;
        /// <summary>
        /// Panel holding the chart as its only child control, created last in the constructor.
        /// </summary>
        public System.Windows.Forms.Panel pannello;

        private bool showLabels;
        /// <summary>
        /// Selects the compact frequency label set; it is read only when ShowAxisLabels builds
        /// labels.
        /// </summary>
        private bool isSmall;
        private bool showLegend;

        public BodeDiagram(bool small)
        {
            // Labels start enabled, so the constructor always builds them through ShowAxisLabels
            // below.
            showLabels = true;
            showLegend = false;
            isSmall = small;

            grafico = new Chart();
            grafico.BackColor = Color.Pink;

            ChartArea diagram = new ChartArea();
            diagram.Name = "Bode";
            // Transparent chart area backgrounds let whatever lies behind the chart show through
            // the plot.
            diagram.BackColor = Color.Transparent;
            diagram.BackSecondaryColor = Color.Transparent;

            Grid horizontalMajorGrid = new Grid();
            // This grid is given to the logarithmic X axis, where intervals are powers of ten, so
            // a dashed line falls every tenth of a decade, for example at 10^2.3 ≈ 200 Hz.
            horizontalMajorGrid.Interval = 0.1;
            horizontalMajorGrid.LineColor = Color.FromArgb(50, 50, 50);
            horizontalMajorGrid.LineWidth = 1;
            horizontalMajorGrid.LineDashStyle = ChartDashStyle.Dash;

            Grid verticalMajorGrid = new Grid();
            // This grid is given to the dB axis: dashed lines every 1 dB, with the dotted minor
            // grid below adding lines every 2.5 dB.
            verticalMajorGrid.Interval = 1;
            verticalMajorGrid.LineColor = Color.FromArgb(60, 60, 60);
            verticalMajorGrid.LineWidth = 1;
            verticalMajorGrid.LineDashStyle = ChartDashStyle.Dash;

            Grid verticalMinorGrid = new Grid();
            verticalMinorGrid.Interval = 2.5;
            verticalMinorGrid.LineColor = Color.FromArgb(50, 50, 50);
            verticalMinorGrid.LineWidth = 1;
            verticalMinorGrid.LineDashStyle = ChartDashStyle.Dot;

            Axis magnitudeAxis = diagram.AxisY;
            // Fixed gain range; ShowAxisLabels writes labels for exactly these bounds in 5 dB
            // steps.
            magnitudeAxis.Minimum = -30;
            magnitudeAxis.Maximum = 15;
            magnitudeAxis.MajorTickMark.TickMarkStyle = TickMarkStyle.OutsideArea;
            magnitudeAxis.MajorTickMark.LineColor = Color.FromArgb(200, 200, 200);
            magnitudeAxis.MajorTickMark.Size = 0.5f;
            magnitudeAxis.MajorGrid = verticalMajorGrid;
            magnitudeAxis.MinorGrid = verticalMinorGrid;
            magnitudeAxis.MinorGrid.Enabled = true;
            magnitudeAxis.Interval = 5;
            magnitudeAxis.LineColor = Color.FromArgb(200, 200, 200);
            magnitudeAxis.LabelStyle.Font = new Font("Helvetica", 8, GraphicsUnit.Pixel);
            magnitudeAxis.LabelStyle.ForeColor = Constants.kBodeLabelWhiteColor;
            // When labels don't fit, the chart shrinks their font instead of dropping labels.
            magnitudeAxis.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;

            Axis frequencyAxis = diagram.AxisX;
            frequencyAxis.MajorGrid = horizontalMajorGrid;
            // In logarithmic mode, positions, intervals and custom label ranges on this axis are
            // given as base-10 exponents of the frequency.
            frequencyAxis.IsLogarithmic = true;
            frequencyAxis.LogarithmBase = 10;
            frequencyAxis.Interval = 0.1;
            // 25 Hz is 10^1.398 and 20480 Hz is 10^4.311, so only label centres from 1.4 to 4.3
            // lie inside the plotted range.
            frequencyAxis.Minimum = 25;
            frequencyAxis.Maximum = 20480;
            frequencyAxis.IsLabelAutoFit = true;
            frequencyAxis.LineColor = Color.FromArgb(200, 200, 200);
            frequencyAxis.LabelStyle.Enabled = true;
            frequencyAxis.LabelStyle.ForeColor = Constants.kBodeLabelWhiteColor;
            frequencyAxis.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            frequencyAxis.LabelStyle.Font = new Font("Helvetica", 10, GraphicsUnit.Pixel);
            // Custom labels supply the displayed text, so this format affects only automatically
            // generated labels.
            frequencyAxis.LabelStyle.Format = "0.";

            // The area must be added before the label methods run, because both fetch it as the
            // first chart area.
            grafico.ChartAreas.Add(diagram);
            grafico.BackColor = Color.Transparent;

            if (showLabels)
            {
                ShowAxisLabels();
            }
            else
            {
                RemoveAxisLabels();
            }

            pannello = new Panel();
            pannello.Controls.Add(grafico);
        }

        public Chart Graph
        {
            get { return grafico; }
        }

        public bool IsSmall
        {
            get
            {
                return isSmall;
            }
            set
            {
                // Storing the flag does not rebuild existing labels; the new layout appears only
                // when ShowAxisLabels runs again because ShowLabels is set to true.
                isSmall = value;
            }
        }
        public bool ShowLabels
        {
            get
            {
                return showLabels;
            }
            set
            {
                // Turning labels off disables both axes' labels and clears their custom labels;
                // turning them on builds them again using the current isSmall.
                showLabels = value;
                if (showLabels)
                {
                    RemoveAxisLabels();
                    ShowAxisLabels();
                }
                else
                    RemoveAxisLabels();
            }
        }
        public bool ShowLegend
        {
            get
            {
                return showLegend;
            }
            set
            {
                showLegend = value;
            }
        }

        private void ShowAxisLabels()
        {
            // Relies on the chart area created in the constructor being at index 0.
            ChartArea diagram = grafico.ChartAreas.ElementAt(0);
            Axis yAxis = diagram.AxisY;
            yAxis.LabelStyle.Enabled = true;

            // Ten Y labels from −30 to 15 dB; each spans ±0.8 dB around its value, so the text is
            // centred on that gain and draws neither a label mark nor a grid tick.
            for (int i = -30; i <= 15; i += 5)
            {
                var cl = new CustomLabel();
                cl.FromPosition = i - 0.8;
                cl.ToPosition = i + 0.8;
                cl.Text = i.ToString();
                cl.ForeColor = Constants.kBodeLabelWhiteColor;
                cl.LabelMark = LabelMarkStyle.None;
                cl.GridTicks = GridTickTypes.None;

                yAxis.CustomLabels.Add(cl);
            }

            Axis xAxis = diagram.AxisX;
            xAxis.LabelStyle.Enabled = true;

            // k is the decade exponent and j the tenth-of-a-decade step, giving 40 labels centred
            // at k + j*0.1 in log units; for example k = 2, j = 3 gives 2.3, about 200 Hz,
            // labelled "200". Each range reaches 0.1 either side of its centre.
            for (int k = 1; k < 5; k++)
            {
                for (int j = 0; j < 10; j++)
                {
                    double digitsShift = 0.1;
                    var cl = new CustomLabel();
                    cl.FromPosition = k + (j * digitsShift) - 0.1;
                    cl.ToPosition = k + (j * digitsShift) + 0.1;
                    // Positions with no lookup text still get a label, with empty text.
                    cl.Text = isSmall ? GetSmallXAxisLabelString(k, j) : GetXAxisLabelString(k, j);
                    cl.ForeColor = Constants.kBodeLabelWhiteColor;
                    xAxis.CustomLabels.Add(cl);
                }
            }
        }
        private void RemoveAxisLabels()
        {
            ChartArea diagram = grafico.ChartAreas.ElementAt(0);
            Axis yAxis = diagram.AxisY;
            Axis xAxis = diagram.AxisX;
            yAxis.LabelStyle.Enabled = false;
            xAxis.LabelStyle.Enabled = false;
            // Emptying the collections lets the next ShowAxisLabels call start from no custom
            // labels.
            yAxis.CustomLabels.Clear();
            xAxis.CustomLabels.Clear();
        }

        /// <summary>
        /// The first argument is the decade exponent and the second the tenth step, as
        /// ShowAxisLabels passes them. Labels fall on every third step, and 10^0.3 ≈ 2, so each
        /// label is roughly double the one before: steps 0, 3, 6 and 9 of decade 2 give 100, 200,
        /// 400 and 800 Hz. Text such as "3k2" means 3.2 kHz.
        /// </summary>
        private string GetSmallXAxisLabelString(int i, int k)
        {
            switch (i)
            {
                case 1:
                    switch (k)
                    {
                        case 4:
                            return "25";
                        case 7:
                            return "50";
                        default:
                            return "";
                    }
                case 2:
                    switch (k)
                    {
                        case 0:
                            return "100";
                        case 3:
                            return "200";
                        case 6:
                            return "400";
                        case 9:
                            return "800";
                        default:
                            return "";
                    }
                case 3:
                    switch (k)
                    {
                        case 2:
                            return "1k6";
                        case 5:
                            return "3k2";
                        case 8:
                            return "6k3";
                        default:
                            return "";
                    }
                case 4:
                    switch (k)
                    {
                        case 1:
                            return "12k";
                        default:
                            return "";
                    }
                default:
                    return "";
            }
        }
        /// <summary>
        /// Returns a label for every tenth of a decade inside the 25 Hz to 20 kHz axis, rounded to
        /// familiar values: decade 3, step 1 is 10^3.1 ≈ 1259 Hz, shown as "1k2". Steps below 25 Hz
        /// in decade 1 and above 20 kHz in decade 4 return empty text.
        /// </summary>
        private string GetXAxisLabelString(int i, int k)
        {
            switch (i)
            {
                case 1:
                    switch (k)
                    {
                        case 4:
                            return "25";
                        case 5:
                            return "32";
                        case 6:
                            return "40";
                        case 7:
                            return "50";
                        case 8:
                            return "63";
                        case 9:
                            return "80";
                        default:
                            return "";
                    }
                case 2:
                    switch (k)
                    {
                        case 0:
                            return "100";
                        case 1:
                            return "125";
                        case 2:
                            return "160";
                        case 3:
                            return "200";
                        case 4:
                            return "250";
                        case 5:
                            return "315";
                        case 6:
                            return "400";
                        case 7:
                            return "500";
                        case 8:
                            return "630";
                        case 9:
                            return "800";
                        default:
                            return "";
                    }
                case 3:
                    switch (k)
                    {
                        case 0:
                            return "1k";
                        case 1:
                            return "1k2";
                        case 2:
                            return "1k6";
                        case 3:
                            return "2k";
                        case 4:
                            return "2k5";
                        case 5:
                            return "3k2";
                        case 6:
                            return "4k";
                        case 7:
                            return "5k";
                        case 8:
                            return "6k3";
                        case 9:
                            return "8k";
                        default:
                            return "";
                    }
                case 4:
                    switch (k)
                    {
                        case 0:
                            return "10k";
                        case 1:
                            return "12k";
                        case 2:
                            return "16k";
                        case 3:
                            return "20k";
                        default:
                            return "";
                    }
                default:
                    return "";
            }
        }
    }
}
