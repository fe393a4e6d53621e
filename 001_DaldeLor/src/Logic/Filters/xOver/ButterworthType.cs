using System;

namespace DaldeLor.Logic.Filters.xOver
{
    public class ButterworthType : FilterType
    {
        private static ButterworthType instance = null;

        public static ButterworthType GetInstance()
        {
            if (instance == null)
            {
                instance = new ButterworthType();
                instance.filterName = "Butterworth";
                instance.filterType = FilterTypeEnum.Butterworth;
            }
            return instance;
        }

        // Order slope/6: a biquad per pole pair, then a first-order section for an odd order;
        // unused sections (and slope 0) pass through with b0 = 1 at [2], [7], [12].
        public override double[] getFilterCoeffs(Filter filter, int frequency, int slope)
        {
            double[] result = new double[15];
            result[2] = 1;
            result[7] = 1;
            result[12] = 1;

            int order = slope / 6;
            // Cut-off prewarped for the bilinear transform at 96 kHz
            double k = Math.Tan(Math.PI * frequency / 96000);
            for (int i = 0; i < (order + 1) / 2; i++)
            {
                double q = (2 * i + 1 < order) ? 1 / (2 * Math.Sin(Math.PI * (2 * i + 1) / (2 * order))) : 0;
                Array.Copy(sectionCoeffs(filter, k, q), 0, result, i * 5, 5);
            }

            return result;
        }

        public override double[] getTransferFunction(Filter filter, int[] freqBuffer)
        {
            double[] result = new double[freqBuffer.Length];
            for (int i = 0; i < freqBuffer.Length; i++)
            {
                result[i] = 1;
                if (filter.Slope != 0 && !filter.Bypass)
                {
                    // |H| = 1 / sqrt(1 + x^2n), x = f/fc for the low pass and fc/f for the high pass
                    double omega = (filter.xOverType == xOverEnum.LowPassFilter) ? (double)freqBuffer[i] / filter.Fc : (double)filter.Fc / freqBuffer[i];
                    result[i] = 1 / Math.Sqrt(1 + Math.Pow(omega, 2 * (filter.Slope / 6)));
                }
            }

            return result;
        }

        // Bilinear section [b2, b1, b0, -a2, -a1] of a pole pair with this Q, or of a real pole
        // when q is 0, at the prewarped pole frequency w.
        private double[] sectionCoeffs(Filter filter, double w, double q)
        {
            double a0 = (q == 0) ? 1 + w : 1 + w / q + w * w;
            double a1 = (q == 0) ? w - 1 : 2 * (w * w - 1);
            double a2 = (q == 0) ? 0 : 1 - w / q + w * w;
            double b0 = 1;
            double b1 = 0;

            switch (filter.xOverType)
            {
                case xOverEnum.LowPassFilter:
                    b0 = (q == 0) ? w : w * w;
                    b1 = (q == 0) ? b0 : 2 * b0;
                    break;
                case xOverEnum.HighPassFilter:
                    b1 = (q == 0) ? -1 : -2;
                    break;
            }
            double b2 = (q == 0) ? 0 : b0;

            return new double[] { b2 / a0, b1 / a0, b0 / a0, -a2 / a0, -a1 / a0 };
        }
    }
}
