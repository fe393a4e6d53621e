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
    }
}
