/*
 * Models one band of a third-octave equalizer. Each band has a nominal frequency from a 30-entry
 * table, a percentage shift of that frequency, a gain and a Q, and each property range-checks its
 * value. Static helpers convert these values to and from integer step indices, format frequencies
 * as short labels such as "1k25", and build peaking-filter coefficients at a fixed 96 kHz rate. A
 * separate pair of static methods recovers prototype parameters from a normalized biquad and
 * rebuilds that biquad at another sample rate. Instances also compute a linear magnitude response
 * over a caller-supplied list of frequencies in hertz, centred on the shifted frequency.
 */
using System;
using System.Linq;


namespace DaldeLor.Logic.Filters.EQs
{
    /// <summary>
    /// Per-band state: fo is fixed at construction, while BandGain, Delta and QFactor can change
    /// and feed getCentralFreq and getTransferFunction.
    /// </summary>
    public class ParametricEq
    {
        /// <summary>
        /// Kept in the −60..20 range by BandGain; boostTransferFunction halves it before treating
        /// it as decibels.
        /// </summary>
        private int bandGain = 0;
        /// <summary>
        /// Percentage shift of fo in −6..15; getCentralFreq scales fo by (100 + delta) / 100.
        /// </summary>
        private int delta = 0;
        /// <summary>
        /// Nominal band frequency in hertz, set only by the constructor.
        /// </summary>
        private int fo;
        /// <summary>
        /// Default Q; StepForQFactor maps 4.5 to step 8.
        /// </summary>
        private double qFactor = 4.5;
        /// <summary>
        /// Opaque integer exposed through EQTag; no calculation in this class reads it.
        /// </summary>
        private int eqTag = 0;

        // Zmienne używane przy obliczeniu współczynników biquadowych filtrów.
        public class Biquad {
            public double fs;		// sampling frequency
            /// <summary>
            /// biquad_requantize builds a1 = 2(k²−1)/D, which matches a denominator written 1 +
            /// a1·z⁻¹ + a2·z⁻².
            /// </summary>
            public double a1, a2;	// normalized feedback coefficients
            public double b0, b1, b2;	// normalized feed-forward coefficients
        }

        /// <summary>
        /// Prototype behind a Biquad, with D = 1 + k/q + k²: a1 = 2(k²−1)/D, a2 = (1−k/q+k²)/D, b0
        /// = (vh+vb·k/q+vl·k²)/D, b1 = 2(vl·k²−vh)/D, b2 = (vh−vb·k/q+vl·k²)/D.
        /// </summary>
        public class BiquadPS {
            public double k;      // bandwidth
            public double q;      // qkwaliteit factor
            public double vb;     // beta(constant)
            public double vl;     // channel low
            public double vh;     // channel hight
        }

        public static BiquadPS biquad_get_ps(ParametricEq.Biquad biquad)
        {
            // Inverts the formulas in biquad_requantize. With h = k² and i = k/q, a1 and a2 give
            // two linear equations, a·h + b·i = c and d·h + e·i = f, which are solved below by
            // Cramer's rule with determinant g.
            var a = biquad.a1 - 2.0;
            var b = biquad.a1;
            var c = (-biquad.a1) - 2.0;
            var d = biquad.a2 - 1.0;
            var e = biquad.a2 + 1.0;
            var f = (-biquad.a2) + 1.0;
            var g = (e * a) - (b * d);
            var h = ((e * c) - (b * f)) / g;
            var i = ((a * f) - (d * c)) / g;
            // j is the shared denominator 1 + k/q + k². It is needed to undo the normalization of
            // the feed-forward terms.
            var j = 1.0 + i + h;
            ParametricEq.BiquadPS ps = new ParametricEq.BiquadPS();
            // Nothing is checked: a negative h makes k NaN, and a zero g or i yields infinities or
            // NaN instead of an exception.
            ps.k = Math.Sqrt(h);
            ps.q = ps.k / i;
            // b0 − b2 isolates vb, b0 + b1 + b2 (the response at DC) isolates vl, and b0 − b1 + b2
            // (the response at Nyquist) isolates vh.
            ps.vb = 0.5 * j * (biquad.b0 - biquad.b2) / i;
            ps.vl = 0.25 * j * ((biquad.b0 + biquad.b1) + biquad.b2) / h;
            ps.vh = 0.25 * j * ((biquad.b0 - biquad.b1) + biquad.b2);
            return ps;
        }

        /* change sampling rate */
        public static ParametricEq.Biquad biquad_requantize(ParametricEq.Biquad biquad, double req_sample_rate) {
            // Keeps q, vb, vl and vh and only moves the frequency. Requantizing to the biquad's
            // own fs returns its coefficients up to rounding, because biquad_get_ps exactly
            // inverts the formulas below.
            ParametricEq.Biquad rBiquad = new ParametricEq.Biquad();
            double warpedNyquistFrequency;
            double ep;
            double rd_a;
            double rd_a_plus_one;
            ParametricEq.BiquadPS ps = biquad_get_ps(biquad);

            // k is treated as the tangent of a warped angle, so atan(k) is scaled by the old rate
            // over the new one. Going from 48000 to 96000, for example, halves that angle before
            // tan is applied again.
            warpedNyquistFrequency = Math.Tan((biquad.fs / req_sample_rate) * Math.Atan(ps.k)); // warped analog frequency
            ep = warpedNyquistFrequency * warpedNyquistFrequency;
            rd_a = warpedNyquistFrequency / ps.q;
            // Same denominator as j in biquad_get_ps, now built from the rescaled frequency.
            rd_a_plus_one = 1 + rd_a + ep;

            rBiquad.fs = req_sample_rate;
            rBiquad.a1 = 2.0 * (ep - 1) / rd_a_plus_one;
            rBiquad.a2 = (1-rd_a+ep)/rd_a_plus_one;
            rBiquad.b0 = (ps.vh + ps.vb*rd_a + ps.vl*ep)/rd_a_plus_one;
            rBiquad.b1 = 2.0 * (ps.vl*ep - ps.vh)/rd_a_plus_one;
            rBiquad.b2 = (ps.vh -ps.vb*rd_a + ps.vl*ep)/rd_a_plus_one;

            return rBiquad;
        }

        /// <summary>
        /// Returns peaking-EQ coefficients in the order b2, b1, b0, −a2, −a1, always computed at
        /// 96000 Hz. The gain argument is halved first, so gain 12 yields a 6 dB peak at freq, with
        /// a width set by qFactor. Zero gain or bypass returns the pass-through set {0, 0, 1, 0,
        /// 0}.
        /// </summary>
        public static double[] ComputeParametricCoeffs(double gain, double freq, double qFactor, bool bypass)
        {
            double[] coefficients = new double[5];
            double a1 = 0;
            double a2 = 0;
            double b0 = 0;
            double b1 = 0;
            double b2 = 0;

            if (gain == 0 || bypass)
            {
                b0 = 1;
            }
            else
            {
                gain = gain / 2;
                const double freqRange = 96000;
                // With freq 1000, omega = 2π·1000/96000 ≈ 0.0654 rad per sample.
                var omega = 2 * Math.PI * freq / freqRange;

                var sn = Math.Sin(omega);
                var cs = Math.Cos(omega);

                var alpha = sn / (2 * qFactor);
                // beta is the square root of the linear peak gain: gain 12 is halved to 6, beta ≈
                // 1.413, and the linear gain at freq is beta² ≈ 1.995.
                var beta = Math.Pow(10, gain / 40.0);

                // Normalizing divisor a0 = 1 + α/β; all five coefficients are divided by it, so
                // the leading feedback term becomes 1.
                var preReturnValue = 1 + alpha / beta;

                a1 = -(2 * cs) / preReturnValue;
                a2 = (1 - alpha / beta) / preReturnValue;

                // Math.Pow(10, 0) is 1, so divider is simply 1/a0.
                var divider = Math.Pow(10, 0) / preReturnValue;

                b0 = (1 + alpha * beta) * (float)divider;
                b1 = -(2 * cs) * (float)divider;
                b2 = (1 - alpha * beta) * (float)divider;
            }
            // The reversed, negated layout holds difference-equation multipliers: y[n] = c2·x[n] +
            // c1·x[n−1] + c0·x[n−2] + c4·y[n−1] + c3·y[n−2].
            coefficients[0] = b2;
            coefficients[1] = b1;
            coefficients[2] = b0;
            coefficients[3] = -a2;
            coefficients[4] = -a1;

            return coefficients;

        }

        //------------------------------------------------------------------------------
        public static int CentraFrequencyForEQ(int eqId, int delta)
        {
            /* Zwraca centralną częstotliwość EQ */
            int fo = 0;
            // Indexes 0..29 map to the table 25 Hz … 20 kHz, the same table as
            // IntNominalFrequency. Any other eqId leaves fo at 0, and the method returns 0.
            switch (eqId)
            {
                case 0: // 0
                    fo = 25;
                    break;
                case 1: // 1
                    fo = 32;
                    break;
                case 2: // 2
                    fo = 40;
                    break;
                case 3:  // 3
                    fo = 50;
                    break;
                case 4:  //4
                    fo = 63;
                    break;
                case 5: // 5
                    fo = 80;
                    break;
                case 6:  // 6
                    fo = 100;
                    break;
                case 7:  // 7
                    fo = 125;
                    break;
                case 8:  // 8
                    fo = 160;
                    break;
                case 9:  // 9
                    fo = 200;
                    break;
                case 10: // 10
                    fo = 250;
                    break;
                case 11:  // 11
                    fo = 315;
                    break;
                case 12:  // 12
                    fo = 400;
                    break;
                case 13: // 13
                    fo = 500;
                    break;
                case 14: // 14
                    fo = 630;
                    break;
                case 15: // 15
                    fo = 800;
                    break;
                case 16: // 16
                    fo = 1000;
                    break;
                case 17: // 17
                    fo = 1250;
                    break;
                case 18: // 18
                    fo = 1600;
                    break;
                case 19: // 19
                    fo = 2000;
                    break;
                case 20: // 20
                    fo = 2500;
                    break;
                case 21: // 21
                    fo = 3200;
                    break;
                case 22: // 22
                    fo = 4000;
                    break;
                case 23: // 23
                    fo = 5000;
                    break;
                case 24: // 24
                    fo = 6300;
                    break;
                case 25: // 25
                    fo = 8000;
                    break;

                case 26: // 26
                    fo = 10000;
                    break;
                case 27: // 27
                    fo = 12500;
                    break;
                case 28: // 28
                    fo = 16000;
                    break;
                case 29: // 29
                    fo = 20000;
                    break;
            }
            // delta is a percentage. eqId 16 (1000 Hz) with delta 5 gives 1050, and eqId 11 (315
            // Hz) with delta −6 gives 296.1, rounded to 296. The result matches getCentralFreq for
            // an instance built with the same nominal frequency.
            double xx = (100 + delta) / 100.0;
            int fd = (int)Math.Round(fo * xx);
            return fd;
        }

        /* ---------------zamiana wartości [stała] na step [zmienna]]-------------------*/
        //------------------------------------------------------------------------------
        public static int StepForGain(int value)
        {
            /* Wyliczanie Step (zmienne)
            * na podstawie Gain (stałe od -60 do 20)
            */
            int gs = value - (-60) + 1;
            // Maps gain −60..20 to steps 1..81 (value + 61), e.g. −60 → 1, 0 → 61, 20 → 81. The
            // input range is not checked.
            return gs;
        }

        //------------------------------------------------------------------------------
        public static int StepForDelta(int value)
        {
            /* Wyliczanie Step (zmienne)
            * na podstawie  Delta (stałe od -6 do 15)
            */
            int ds = value - (-6) + 1;
            // Maps delta −6..15 to steps 1..22 (value + 7), so 0 → 7.
            return ds;

        }

        //------------------------------------------------------------------------------
        public static int StepForQFactor(double value)
        {
            /* Wyliczanie Step (zmienne)
            * na podstawie QFactor (stałe od 1 do 15)
            */
            int oss = (int)(value * 2);
            // Q is quantized in halves: 1 → 1, 4.5 → 8, 15 → 29. Values between halves are
            // truncated, so 4.7 → (int)9.4 = 9 → 8, the same step as 4.5.
            return oss - 1;
        }

        //------------------------------------------------------------------------------
        public static int GainForStep(int value)
        {
            /* Wyliczanie wartośći stałej Gain
            * na podstawie  Step
            */

            if (value == 0)
                return 0;

            // Inverse of StepForGain for steps ≥ 1 (step 1 → −60, step 61 → 0). Step 0 also
            // returns 0, so it means the same as step 61.
            value--;
            return (-60 + value);
        }


        //------------------------------------------------------------------------------
        public static int DeltaForStep(int value)
        {
            /* Wyliczanie wartośći stałej Delta
            * na podstawie  Step
            */
            if (value == 0)
                return 0;

            // Inverse of StepForDelta for steps ≥ 1 (step 7 → 0, step 22 → 15); step 0 also
            // returns 0.
            value--;
            return (-6 + value);
        }

        //------------------------------------------------------------------------------
        public static double QForStep(int value)
        {
            /* Wyliczanie wartośći stałej QFactor
            * na podstawie  Step
            */
            double result = value + 1;
            // Inverse of StepForQFactor for half-step values: step 8 → 4.5, step 29 → 15. Step 0
            // gives 0.5, which the QFactor setter rejects.
            return result / 2;
        }
        //------------------------------------------------------------------------------
        public static string StringNominalFrequency(int fo)
        {
            /* zwraca nominalną częstotliwość EQ */

            switch (fo)
            {
                // Only table values from 1000 up get k labels (1250 → "1k25"). Every other value,
                // including shifted frequencies such as 1050, falls to the plain decimal form.
                case 1000:
                    return "1k";
                case 1250:
                    return "1k25";
                case 1600:
                    return "1k6";
                case 2000:
                    return "2k";
                case 2500:
                    return "2k5";
                case 3200:
                    return "3k2";
                case 4000:
                    return "4k";
                case 5000:
                    return "5k";
                case 6300:
                    return "6k3";
                case 8000:
                    return "8k";
                case 10000:
                    return "10k";
                case 12500:
                    return "12k5";
                case 16000:
                    return "16k";
                case 20000:
                    return "20k";
                default:
                    return fo.ToString();
            }
        }

        //------------------------------------------------------------------------------
        public static string StringCentralFrequency(int fo)
        {
            /* zwraca centralną częstotliwość EQ */

            string result;
            // Builds the k label arithmetically for any value: f1 holds the thousands, f3 the
            // hundreds digit and f4 the tens digit, and the units digit is dropped.
            if (fo < 1000)
            {
                result = fo.ToString();
            }
            else
            {
                int f1 = fo / 1000;
                int f2 = fo % 1000;
                int f3 = f2 / 100;
                int f4 = (f2 / 10) % 10;

                // Examples: 1000 → "1k", 12500 → "12k5", 1050 → "1k05" (the zero hundreds digit
                // stays because tens is non-zero), 1003 → "1k".
                if (f3 == 0 && f4 == 0)
                {
                    result = String.Format("{0}k", f1);
                }
                else if (f4 == 0)
                {
                    result = String.Format("{0}k{1}", f1, f3);
                }
                else
                    result = String.Format("{0}k{1}{2}", f1, f3, f4);
            }
            return result;
        }

        //------------------------------------------------------------------------------
        public static int IntNominalFrequency(int index)
        {
            /* zwraca nominalną częstotliwość EQ */
            int value = 0;
            // Same 30-entry table as CentraFrequencyForEQ but without the delta shift; indexes
            // outside 0..29 return 0.
            switch (index)
            {
                case 0:
                    value = 25;
                    break;
                case 1:
                    value = 32;
                    break;
                case 2:
                    value = 40;
                    break;
                case 3:
                    value = 50;
                    break;
                case 4:
                    value = 63;
                    break;
                case 5:
                    value = 80;
                    break;
                case 6:
                    value = 100;
                    break;
                case 7:
                    value = 125;
                    break;
                case 8:
                    value = 160;
                    break;
                case 9:
                    value = 200;
                    break;
                case 10:
                    value = 250;
                    break;
                case 11:
                    value = 315;
                    break;
                case 12:
                    value = 400;
                    break;
                case 13:
                    value = 500;
                    break;
                case 14:
                    value = 630;
                    break;
                case 15:
                    value = 800;
                    break;
                case 16:
                    value = 1000;
                    break;
                case 17:
                    value = 1250;
                    break;
                case 18:
                    value = 1600;
                    break;
                case 19:
                    value = 2000;
                    break;
                case 20:
                    value = 2500;
                    break;
                case 21:
                    value = 3200;
                    break;
                case 22:
                    value = 4000;
                    break;
                case 23:
                    value = 5000;
                    break;
                case 24:
                    value = 6300;
                    break;
                case 25:
                    value = 8000;
                    break;
                case 26:
                    value = 10000;
                    break;
                case 27:
                    value = 12500;
                    break;
                case 28:
                    value = 16000;
                    break;
                case 29:
                    value = 20000;
                    break;
                default:
                    break;
            }
            return value;
        }

        //------------------------------------------------------------------------------
        public ParametricEq(int f) {
            // f is stored unchecked. The other fields are reset to the same defaults as their
            // initializers, and eqTag keeps 0.
            fo = f;
            bandGain = 0;
            delta = 0;
            qFactor = 4.5;
        }

        //------------------------------------------------------------------------------
        public int EQTag {
            // Plain stored value with no validation.
            get { return eqTag; }
            set { eqTag = value; }
        }

        //------------------------------------------------------------------------------
        public int Fo {
            // Read-only, so changing the nominal frequency needs a new instance.
            get { return fo; }
        }

        //------------------------------------------------------------------------------
        public int BandGain {
            get { return bandGain; }
            set {
                // Out-of-range values throw and leave the previous gain in place; Delta and
                // QFactor follow the same pattern.
                if(-60 <= value && value <= 20){
                    bandGain = value;
                }
                else
                    throw new ArgumentOutOfRangeException();
            }
        }

        //------------------------------------------------------------------------------
        public int Delta {
            get { return delta; }
            set {
                if (-6 <= value && value <= 15) {
                    delta = value;
                }
                else
                    throw new ArgumentOutOfRangeException();
            }
        }

        //------------------------------------------------------------------------------
        public double QFactor {
            get { return qFactor; }
            set {
                // Accepts any double in 1..15, including values between the half steps that
                // StepForQFactor truncates.
                if (1 <= value && value <= 15) {
                    qFactor = value;
                }
                else
                    throw new ArgumentOutOfRangeException();
            }
        }

        //------------------------------------------------------------------------------
        public double[] getTransferFunction(int[] freqBuffer, bool bypass) {
            // Zero gain or bypass returns a flat 1.0 per frequency. Positive and negative gains
            // both use boostTransferFunction, whose formula gives a peak above 1 for boost and a
            // dip below 1 for cut.
            if (bandGain > 0 && bypass == false)
            {

                return boostTransferFunction(freqBuffer);
            }
            else if (bandGain < 0 && bypass == false)
            {

                return boostTransferFunction(freqBuffer);
            }
            else {
                // The result has one entry per element of freqBuffer.
                double[] result = new double[freqBuffer.Count()];
                for (int i = 0; i < freqBuffer.Count(); ++i) {
                    result[i] = 1.0;
                }
                return result;
            }
        }

        //------------------------------------------------------------------------------
        public int getCentralFreq() {
            // Same percentage shift as CentraFrequencyForEQ, applied to this instance's fo and
            // delta.
            double xx = (100 + this.delta) / 100.0;
            int fd = (int)Math.Round(fo * xx);
            return fd;
        }

        //------------------------------------------------------------------------------
        public string nominalFreqToString(){
            return StringNominalFrequency(fo);
        }

        //------------------------------------------------------------------------------
        public string centralFreqToString() {
            // Returns plain digits: 1050 stays "1050", whereas StringCentralFrequency would give
            // "1k05".
            return getCentralFreq().ToString();
        }

        //------------------------------------------------------------------------------
        private double[] boostTransferFunction(int[] freqBuffer) {
            // Evaluates the magnitude of an analog second-order peaking section, not the digital
            // coefficients from ComputeParametricCoeffs. freqBuffer holds hertz, and the result is
            // a linear magnitude, not decibels.
            double[] result = new double[freqBuffer.Count()];
            // Halves the stored gain as ComputeParametricCoeffs does: BandGain 12 → 6 dB → gainLin
            // ≈ 1.995.
            double gainDb = bandGain / 2.0;
            double gainLin = Math.Pow(10, gainDb / 20.0);

            // The bandwidth in rad/s uses the nominal fo, while the centre dx below uses the
            // delta-shifted frequency.
            double fci = 2 * Math.PI * fo / qFactor;

            double a0x = 1.0;
            double dx = 2 * Math.PI * getCentralFreq();
            // The band-edge gain is half the peak in dB, so gbLin² equals gainLin and pulsacjaLc
            // reduces to fci / √gainLin (fci / 1.413 for 6 dB). For cut, tempGb and tempGc are
            // both negative, so the ratio under the root stays positive.
            double gbLin = Math.Pow(10, (gainDb / 2) / 20.0);
            double tempGb = (Math.Pow(gbLin, 2) - a0x);
            double tempGc = (Math.Pow(gainLin, 2) - Math.Pow(gbLin, 2));

            // szerokość szczytu wzmocnienia przy 3dB
            double pulsacjaLc = Math.Sqrt(tempGb / tempGc) * fci;

            // wzmocnienie szczytu przy pulsacjiLc
            double glin = gainLin * pulsacjaLc;
            // tempOmegaZ is 1, so the numerator reduces to (w² − dx²)² + (glin·w)².
            double tempOmegaZ = Math.Pow(a0x, 2);
            double tempOmegaP = Math.Pow(dx, 2);
            double tempOmegaL = Math.Pow(glin, 2);

            for (int f = 0; f < freqBuffer.Count(); ++f) {
                var w = 2 * Math.PI * freqBuffer[f];
                var w2 = Math.Pow(w, 2);

                // At w = dx the squared differences vanish and the ratio is glin/pulsacjaLc =
                // gainLin, the peak or dip. At w = 0, and far from dx, the (w² − dx²)² terms
                // dominate and the magnitude tends to 1.
                var lic = tempOmegaZ * Math.Pow(w2 - tempOmegaP, 2) + tempOmegaL * w2;
                var mian = Math.Pow(w2 - tempOmegaP, 2) + Math.Pow(pulsacjaLc, 2) * w2;

                result[f] = Math.Sqrt((lic / mian));
            }
            return result;
        }
    }
}
