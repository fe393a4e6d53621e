using System;

namespace DaldeLor.Logic.Filters.xOver
{
    public class BesselType : FilterType
    {
        private static BesselType instance = null;

        // Bessel (Thomson) poles normalised to -3 dB at the cut-off: for each order 1 to 5, the
        // pole pairs' frequency (times fc) and Q, then the real pole's frequency and Q 0 for an odd order.
        private static readonly double[][] poles =
        {
            new double[] { },
            new double[] { 1.0, 0 },
            new double[] { 1.27202, 0.57735 },
            new double[] { 1.44762, 0.69105, 1.32268, 0 },
            new double[] { 1.43017, 0.52193, 1.60336, 0.80554 },
            new double[] { 1.55635, 0.56354, 1.75538, 0.91648, 1.50232, 0 }
        };

        public static BesselType GetInstance()
        {
            if (instance == null)
            {
                instance = new BesselType();
                instance.filterName = "Bessel";
                instance.filterType = FilterTypeEnum.Bessel;
            }
            return instance;
        }

        // Order slope/6: one section per row entry of poles; unused sections (and slope 0) pass
        // through with b0 = 1 at [2], [7], [12].
        public override double[] getFilterCoeffs(Filter filter, int frequency, int slope)
        {
            double[] result = new double[15];
            result[2] = 1;
            result[7] = 1;
            result[12] = 1;

            double[] orderPoles = poles[slope / 6];
            // Cut-off prewarped for the bilinear transform at 96 kHz
            double k = Math.Tan(Math.PI * frequency / 96000);
            for (int i = 0; i < orderPoles.Length; i += 2)
            {
                // The high pass (s -> 1/s) moves each pole to fc divided by its frequency
                double w = (filter.xOverType == xOverEnum.LowPassFilter) ? k * orderPoles[i] : k / orderPoles[i];
                Array.Copy(sectionCoeffs(filter, w, orderPoles[i + 1]), 0, result, i / 2 * 5, 5);
            }

            return result;
        }

        public override double[] getTransferFunction(Filter filter, int[] freqBuffer)
        {
            double[] result = new double[freqBuffer.Length];
            double[] orderPoles = poles[filter.Slope / 6];
            for (int i = 0; i < freqBuffer.Length; i++)
            {
                result[i] = 1;
                if (filter.Slope != 0 && !filter.Bypass)
                {
                    // Product of the sections' analog magnitudes, x = f/fc for the low pass and fc/f for the high pass
                    double omega = (filter.xOverType == xOverEnum.LowPassFilter) ? (double)freqBuffer[i] / filter.Fc : (double)filter.Fc / freqBuffer[i];
                    for (int j = 0; j < orderPoles.Length; j += 2)
                    {
                        double fn = orderPoles[j];
                        double q = orderPoles[j + 1];
                        result[i] *= (q == 0) ? fn / Math.Sqrt(fn * fn + omega * omega) : fn * fn / Math.Sqrt(Math.Pow(fn * fn - omega * omega, 2) + Math.Pow(fn * omega / q, 2));
                    }
                }
            }

            return result;
        }
    }
}
