/*
 * Builds Linkwitz crossover data for one shared instance. getFilterCoeffs assembles 15 values as
 * three five-value sections [b2, b1, b0, -a2, -a1] from first-order designs, Q = 1/√2 second-order
 * designs and second-order designs with Q = 1/(2·sin s). getTransferFunction computes power curves
 * whose low- and high-pass values add to 1 at every frequency. The coefficient designs share the
 * fixed 96000 Hz rate and unity gain, and keep no state between calls.
 */
using System;
using System.Linq;

namespace DaldeLor.Logic.Filters.xOver
{
    /// <summary>
    /// Its only state is the static shared instance handed out by GetInstance.
    /// </summary>
    public class LinkwitzType : FilterType
    {
        // Att
        private static LinkwitzType instance = null;

        // Get Instance
        public static LinkwitzType GetInstance()
        {
            // Created and tagged on the first call only; later calls return that same object.
            if (instance==null)
            {
                instance = new LinkwitzType();
                instance.filterName = "Linkwitz";
                instance.filterType = FilterTypeEnum.LinkwitzType;
            }

            return instance;
        }

        /// <summary>
        /// Uses freq as the cutoff, and each design picks low or high pass from filter.xOverType.
        /// Sections sit at indices 0, 5 and 10, and unused sections get b0 = 1 so they pass the
        /// signal unchanged.
        /// </summary>
        public override double[] getFilterCoeffs(Filter filter, int freq, int slope)
        {
            double[] result = new double[15];
            for (int i = 0; i < 15; i++)
            {
                result[i] = 0;
            }

            // Populate the correct coefficients
            switch (slope)
            {
                // One first-order section plus two unity sections.
                case 6:
                    double[] first6dbLinkwitz = firstOrederFilter(filter, freq);
                    int ix = 0;
                    for (int i = 0; i < first6dbLinkwitz.ToList().Count; i++)
                    {
                        result[ix] = first6dbLinkwitz[i];
                        ix += 1;
                    }
                    result[7] = 1;
                    result[12] = 1;
                    break;

                // Two identical first-order sections, giving a second-order slope; result[12]
                // makes the third section unity.
                case 12:
                    double[] first12dbLinkwitz = firstOrederFilter(filter, freq);
                    double[] first12dbLinkwitz2 = firstOrederFilter(filter, freq);
                    int ix2 = 0;
                    for (int i = 0; i < first12dbLinkwitz.ToList().Count; i++)
                    {
                        result[ix2] = first12dbLinkwitz[i];
                        ix2 += 1;
                    }
                    for (int i = 0; i < first12dbLinkwitz2.ToList().Count; i++)
                    {
                        result[ix2] = first12dbLinkwitz2[i];
                        ix2 += 1;
                    }
                    result[12] = 1;
                    break;

                // A Q = 1 second-order section (orderIndex 3, i 0) followed by a first-order
                // section; the third section is unity.
                case 18:
                    double[] third18dbLinkwitz = higherOrderFilter(filter, freq, 3, 0);
                    double[] third18dbLinkwitz2 = firstOrederFilter(filter, freq);
                    int ix3 = 0;
                    for (int i = 0; i < third18dbLinkwitz.ToList().Count; i++)
                    {
                        result[ix3] = third18dbLinkwitz[i];
                        ix3 += 1;
                    }
                    for (int i = 0; i < third18dbLinkwitz2.ToList().Count; i++)
                    {
                        result[ix3] = third18dbLinkwitz2[i];
                        ix3 += 1;
                    }
                    result[12] = 1;
                    break;

                // Two identical Q = 1/√2 sections. Each is −3 dB at the cutoff, so the pair is −6
                // dB there.
                case 24:
                    double[] second24dbLinkwitz = secondOrderFilter(filter, freq);
                    int ix4 = 0;
                    for (int i = 0; i < second24dbLinkwitz.ToList().Count; i++)
                    {
                        result[ix4] = second24dbLinkwitz[i];
                        ix4 += 1;
                    }
                    double[] second24dbLinkwitz2 = secondOrderFilter(filter, freq);
                    for (int i = 0; i < second24dbLinkwitz2.ToList().Count; i++)
                    {
                        result[ix4] = second24dbLinkwitz2[i];
                        ix4 += 1;
                    }
                    result[12] = 1;
                    break;


                // A Q ≈ 1.307 section (orderIndex 4, i 0), a first-order section and a Q = 1/√2
                // section fill all 15 values, so no unity section remains.
                case 30:
                    double[] fifth30dbLinkwitz = higherOrderFilter(filter, freq, 4, 0);
                    double[] fifth30dbLinkwitz2 = firstOrederFilter(filter, freq);
                    double[] fifth30dbLinkwitz3 = secondOrderFilter(filter, freq);
               int ix5 = 0;
                    for (int i = 0; i < fifth30dbLinkwitz.ToList().Count; i++)
                    {
                        result[ix5] = fifth30dbLinkwitz[i];
                        ix5 += 1;
                    }

                        for (int i = 0; i < fifth30dbLinkwitz.ToList().Count; i++)
                    {
                        result[ix5] = fifth30dbLinkwitz2[i];
                        ix5 += 1;
                    }
                    for (int i = 0; i < fifth30dbLinkwitz3.ToList().Count; i++)
                    {
                        result[ix5] = fifth30dbLinkwitz3[i];
                        ix5 += 1;
                    }
                    break;

                // Slope 0 and any unsupported value give three unity sections.
                default:
                    result[2] = 1;
                    result[7] = 1;
                    result[12] = 1;
                    break;
            }


            return result;
        }

        /// <summary>
        /// Chooses the power curve by filter.xOverType; any other type gets the zero-filled array.
        /// </summary>
        public override double[] getTransferFunction(Filter filter, int[] freqBuffer)
        {
            double[] result = new double[freqBuffer.ToList().Count];
            switch (filter.xOverType)
            {
                case xOverEnum.LowPassFilter:
                    result = lowTransferFunction(filter, freqBuffer);
                   
                    break;
                case xOverEnum.HighPassFilter:
                    result = highTransferFunction(filter, freqBuffer);
                   
                    break;
            }

            return result;
        }


        // Method to allow filter slopes
        public override bool allowSlope(int slope)
        {
            // Accepts 0, 12 and 24 only. getFilterCoeffs still builds the 6, 18 and 30 cases when
            // called directly.
            bool result = false;
            switch (slope)
            {
                case 0: result = true; break;
                case 6: result = false; break;
                case 12: result = true; break;
                case 18: result = false; break;
                case 24: result = true; break;
                case 30: result = false; break;
            }
            return result;
        }



        /// <summary>
        /// First-order bilinear section written with K = tan(ω/2) = sin/(1 + cos). The low pass has
        /// b0 = b1 = K/(1 + K) and a1 = (K − 1)/(K + 1); the high pass has b0 = −b1 = 1/(1 + K). b2
        /// and a2 stay 0. At 1000 Hz, b0 ≈ 0.0317 and the stored −a1 ≈ 0.9366, so (b0 + b1)/(1 +
        /// a1) = 1.
        /// </summary>
        private double[] firstOrederFilter(Filter filter, float freq)
        {
            
            double[] result = new double[5];
             // Local Variables
            double val = 0d;
           
            // val is 0 dB, so B0 = 10^0 = 1 and the gain factor leaves the coefficients unchanged;
            // the other designs do the same.
            double B0 = Math.Pow(10,  (val  / 20.0));

            double omg = (2 * Math.PI * freq) / 96000;
            double sinomg = Math.Sin(omg);
            double cosomg = Math.Cos(omg);
            double omegSum = sinomg + cosomg + 1.0;

            double A1 = 0;
            double A2 = 0;
            double b0 = 0;
            double b1 = 0;
            double b2 = 0;

            switch (filter.xOverType)
            {
                case xOverEnum.LowPassFilter:
                    A1 = (sinomg - cosomg - 1) / omegSum;
                    b0 = B0 * sinomg / omegSum;
                    b1 = B0 * sinomg / omegSum;
                    break;
                case xOverEnum.HighPassFilter:
                   A1 = (sinomg - cosomg - 1) / omegSum;
                    b0 = B0 * (1 + cosomg) / omegSum;
                    b1 = -B0 * (1 + cosomg) / omegSum;
                    break;
            }
           
            result[0] = b2;
            result[1] = b1;
            result[2] = b0;
            result[3] = -A2;
            result[4] = -A1;

            return result;
        }

        /// <summary>
        /// Second-order section with Q = 1/√2 (the divisor 2·(1/√2) is 2Q), normalised by a0 = 1 +
        /// alpha. The low pass uses b = (1 − cos)/2, 1 − cos, (1 − cos)/2; the high pass uses (1 +
        /// cos)/2, −(1 + cos), (1 + cos)/2.
        /// </summary>
        private double[] secondOrderFilter(Filter filter, int frequency)
        {
           
            double[] result = new double[5];
           
            double val = 0d;
            
            double B0 = Math.Pow(10, (val  / 20.0));

            double omg = (2 * Math.PI * frequency) / 96000;
            double sinomg = Math.Sin(omg);
            double cosomg = Math.Cos(omg);
            double alpha = sinomg / (2 * (1 / Math.Pow(2, 0.5)));
            double omegaSum = 1 + alpha;

            double A1 = 0;
            double A2 = 0;
            double b0 = 0;
            double b1 = 0;
            double b2 = 0;

            switch (filter.xOverType)
            {
                case xOverEnum.LowPassFilter:
                    A1 = -(2.0 * cosomg) / omegaSum;
                    A2 = (1 - alpha) / omegaSum;
                    b1 = (1 - cosomg) / omegaSum * B0;
                    b0 = b1 / 2;
                    b2 = b0;
                    break;
                case xOverEnum.HighPassFilter:
                    A1 = -(2.0 * cosomg) / omegaSum;
                    A2 = (1 - alpha) / omegaSum;
                    b1 = -(1 + cosomg) / omegaSum * B0;
                    b0 = -b1 / 2;
                    b2 = b0;
                    break;
            }
            result[0] = b2;
            result[1] = b1;
            result[2] = b0;
              result[3] = -A2;
            result[4] = -A1;

            return result;
        }


        /// <summary>
        /// Same section as secondOrderFilter, but with Q = 1/(2·sin s), where s = (π/orderIndex)(i
        /// + 0.5). orderIndex 3 with i 0 gives s = π/6 and Q = 1; orderIndex 4 with i 0 gives s =
        /// π/8 and Q ≈ 1.307.
        /// </summary>
        private double[] higherOrderFilter(Filter filter, int frequency, int orderIndex, int i)
        {
            double A1 = 0;
            double A2 = 0;
            double b0 = 0;
            double b1 = 0;
            double b2 = 0;
            double[] result = new double[5];

          
            double val = 0d;
            
            double B0 = Math.Pow(10, (val  / 20.0));

            double omg = (2 * Math.PI * frequency) / 96000;
            double sinomg = Math.Sin(omg);
            double cosomg = Math.Cos(omg);
            double s = (Math.PI / orderIndex) * ((double)i + 0.5);
            // Simplifies to alpha = sin ω · sin s, e.g. 0.5·sin ω for orderIndex 3.
            double alpha = sinomg / (2 * (1 / (2 * Math.Sin(s))));
            double omegSum = 1 + alpha;

            switch (filter.xOverType)
            {
                case xOverEnum.LowPassFilter:
                    A1 = -(2.0 * cosomg) / omegSum;
                    A2 = (1 - alpha) / omegSum;
                    b1 = (1 - cosomg) / omegSum * B0;
                    b0 = b1 / 2;
                    b2 = b0;
                    break;
                case xOverEnum.HighPassFilter:
                    
                    A1 = -(2.0 * cosomg) / omegSum;
                    A2 = (1 - alpha) / omegSum;
                    b1 = -(1 + cosomg) / omegSum * B0;
                    b0 = -b1 / 2;
                    b2 = b0;
                    break;
            }
            result[0] = b2;
            result[1] = b1;
            result[2] = b0;
            result[3] = -A2;
            result[4] = -A1;


            return result;
        }


        /// <summary>
        /// Power response 1/(1 + (f/fc)^order) with order = 2·((slope/2)/6). Slope 12 gives 2 and
        /// 24 gives 4; integer division also makes 18 give 2 and 30 give 4. At f = fc the value is
        /// 0.5; slope 0 or bypass gives 1.
        /// </summary>
        private double[] lowTransferFunction(Filter filter, int[] buffer)
        {
            double[] result = new double[(buffer.ToList().Count)];
           
            if (filter.Slope != 0 && !filter.Bypass)
            {
                // Local Variables
                double fc = filter.Fc;
                int orderTemp = ((filter.Slope / 2) / 6);
                int order = orderTemp * 2;

                // Iterate and solve
                for (int i = 0; i < (buffer.ToList().Count); i++)
                {
                    int freq = buffer[i];
                    double omegaRatio = (freq) / fc;
                    double omegaPowOrder = Math.Pow(omegaRatio, order);
                    double reminder2 = Math.Sqrt(1 + omegaPowOrder);
                    // Squaring 1/√(1 + r^order) gives 1/(1 + r^order). At f = 2·fc with order 4
                    // that is 1/17 ≈ 0.059.
                    result[i] = Math.Pow(((1 / (reminder2))), 2);
                }
            }
            else
            {
                for (int i = 0; i < (buffer.ToList().Count); i++)
                {
                    result[i] = 1;
                }
            }

            return result;
        }



        /// <summary>
        /// High-pass power curve r^order/(1 + r^order) with r = f/fc. It is the complement of
        /// lowTransferFunction, so for the same Slope and Fc the two add to 1 at each frequency.
        /// </summary>
        private double[] highTransferFunction(Filter filter, int[] buffer)
        {
            double[] result = new double[(buffer.ToList().Count)];
           
            if (filter.Slope != 0 && !filter.Bypass)
            {
                double fc = filter.Fc;
                int orderTemp = ((filter.Slope / 2) / 6);
                int order = orderTemp * 2;

                for (int i = 0; i < (buffer.ToList().Count); i++)
                {
                    int freq = buffer[i];
                    double omegaRatio = (freq) / fc;
                    double omegaPowOrder = Math.Pow(omegaRatio, order);
                    //assign to a reminder value -> calculated in brackets
                    double reminder2 = Math.Sqrt(1 + omegaPowOrder);
                    // (r^orderTemp)² = r^order because order is 2·orderTemp. At f = fc/2 with
                    // order 4 this is (1/16)/(17/16) = 1/17.
                    double reminder3 = Math.Pow(((Math.Pow(omegaRatio, orderTemp)) / (reminder2)), 2);
                    result[i] = reminder3;
                }
            }
            else
            {
                for (int i = 0; i < (buffer.ToList().Count); i++)
                {
                    result[i] = 1;
                }
            }

            return result;
        }
    }
}
