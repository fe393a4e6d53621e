/*
 * Abstract base for crossover filter kinds. Subclasses supply a magnitude curve over a frequency
 * list and coefficients for a cutoff and slope, and set the name and tag that FilterName and
 * FilterTag expose.
 */
namespace DaldeLor.Logic.Filters.xOver
{
    //Abstract class
    public abstract class FilterType
    {

        protected string filterName;
        protected FilterTypeEnum filterType;

        public abstract double[] getTransferFunction(Filter filter, int[] freqBuffer);
        public abstract double[] getFilterCoeffs(Filter filter, int frequency, int slope );
        public string FilterName
        {
            get { return filterName;  }
        }
        public FilterTypeEnum FilterTag
        {
            get { return filterType; }
        }


        /// <summary>
        /// Base rule: every multiple of 6 from 0 to 30 is allowed, and anything else, such as 3 or
        /// 36, is refused.
        /// </summary>
        public virtual bool allowSlope(int slope)
        {
            bool result = false;
            switch (slope)
            {
                case 0: result = true; break;
                case 6: result = true; break;
                case 12: result = true; break;
                case 18: result = true; break;
                case 24: result = true; break;
                case 30: result = true; break;
            }
            return result;
        }

        // Bilinear section [b2, b1, b0, -a2, -a1] of a pole pair with this Q, or of a real pole
        // when q is 0, at the prewarped pole frequency w.
        protected static double[] sectionCoeffs(Filter filter, double w, double q)
        {
            // With w = 1 and q = 0.7071: a0 = 3.4142, a1 = 0 and a2 = 0.5858. A low pass then has
            // b0, b1, b2 = 1, 2, 1, giving [0.2929, 0.5858, 0.2929, -0.1716, 0].
            double a0 = (q == 0) ? 1 + w : 1 + w / q + w * w;
            double a1 = (q == 0) ? w - 1 : 2 * (w * w - 1);
            double a2 = (q == 0) ? 0 : 1 - w / q + w * w;
            double b0 = 1;
            double b1 = 0;

            // Any other xOverType keeps b0 = 1 and b1 = 0.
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
