using System;

using DaldeLor.Logic.Filters.xOver;

namespace DaldeLor.Logic.Filters
{
    // Wire byte of the crossover kind (0 low pass, 1 high pass).
    public enum xOverEnum
    {
        LowPassFilter = 0,
        HighPassFilter = 1,
        LPF = LowPassFilter,
        HPF = HighPassFilter
    }

    // A crossover filter: cut-off in Hz, slope in dB/octave (0 passes everything), and the
    // filter type that computes its coefficients.
    public abstract class Filter
    {
        private int fc;
        private int slope;
        private bool bypass = false;
        private FilterType currentType;
        private xOverEnum type;

        protected Filter(int fc, int slope, FilterType filterType, xOverEnum xOverType)
        {
            this.fc = fc;
            this.slope = slope;
            this.currentType = filterType;
            this.type = xOverType;
        }

        public int Fc
        {
            get { return fc; }
            set { fc = value; }
        }

        public int Slope
        {
            get { return slope; }
            set { slope = value; }
        }

        public bool Bypass
        {
            get { return bypass; }
            set { bypass = value; }
        }

        public FilterType CurrentType
        {
            get { return currentType; }
            set { currentType = value; }
        }

        public xOverEnum xOverType
        {
            get { return type; }
        }

        // The 121 cut-off steps, 0 to 120, a twelfth of an octave apart from 20 Hz to 20480 Hz.
        public static int FcForStep(int step)
        {
            return (int)Math.Round(20.0 * Math.Pow(2.0, step / 12.0));
        }

        // Nearest step of a cut-off frequency, clamped to 0..120.
        public static int StepForFc(int fc)
        {
            if (fc <= 20)
                return 0;
            int step = (int)Math.Round(12.0 * Math.Log(fc / 20.0, 2.0));
            return Math.Min(step, 120);
        }
    }

    public class LowPassFilter : Filter
    {
        public LowPassFilter(int fc, int slope, FilterType filterType)
            : base(fc, slope, filterType, xOverEnum.LowPassFilter)
        {
        }
    }

    public class HighPassFilter : Filter
    {
        public HighPassFilter(int fc, int slope, FilterType filterType)
            : base(fc, slope, filterType, xOverEnum.HighPassFilter)
        {
        }
    }
}
