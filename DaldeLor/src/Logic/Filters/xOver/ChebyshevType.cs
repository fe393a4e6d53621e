/*
 * Builds Chebyshev crossover data for one shared instance. getFilterCoeffs turns a cutoff and
 * slope into a 15-value array of three five-coefficient sections, each made by lowPassFilterCoeffs
 * or highPassFilterCoeffs. getTransferFunction computes a magnitude curve from the Chebyshev
 * polynomial recursion. Both paths read the ripple factor rippleEpsilon, which callers reach
 * through GetInstance and change through Ripple. Coefficient design falls back to rippleForSlope
 * when that factor is below 0.1, adds per-slope gain offsets, and divides frequencies by a fixed
 * 96000 Hz rate.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace DaldeLor.Logic.Filters.xOver
{
    /// <summary>
    /// Apart from the shared instance, its only state is the ripple factor. GetInstance is the only
    /// place that sets filterName and filterType, so an object made with the public constructor
    /// carries neither.
    /// </summary>
    public class ChebyshevType : FilterType
    {

        // Attributes
        private double rippleEpsilon = 0.05;

        // Get Instance
        private static ChebyshevType instance = null;

        //Constructors
        public ChebyshevType()
        {

        }

        // Get Instance Method
        public static ChebyshevType GetInstance()
        {
            // Creates the shared object on the first call and names and tags it. Every later call
            // returns that same object, so a Ripple change made through one caller is seen by all.
            if (instance == null)
            {
                instance = new ChebyshevType();
                instance.filterName = "Chebyshev";
                instance.filterType = FilterTypeEnum.ChebyshevTypeTag;
            }

            return instance;
        }


        // Property
        public double Ripple
        {
            get { return rippleEpsilon;  }

            set
            {
                // Values below 0.1 are refused with a message box and the previous ripple stays;
                // for example, setting 0.05 after 0.2 leaves 0.2. There is no upper limit.
                if (value >= 0.1)
                {
                    rippleEpsilon = value;
                }
                else
                {
                    MessageBox.Show("Ripple MUST be at least 0.1 or greater");
                }
            }
        }
     

      
        /// <summary>
        /// Accepts 0, 12, 24 and 30; 6, 18 and any other value return false. getFilterCoeffs does
        /// not consult this, so it still builds coefficients for 6 and 18.
        /// </summary>
        public override bool allowSlope(int slope)
        {
            bool result = false;
            switch (slope)
            {
                case 0: result = true; break;
                case 6: result = false; break;
                case 12: result = true; break;
                case 18: result = false; break;
                case 24: result = true; break;
                case 30: result = true; break;
            }
            return result;
        }


        /// <summary>
        /// Returns three five-value sections [b2, b1, b0, -a2, -a1] laid end to end at indices 0, 5
        /// and 10. Slope 0 gives three unity sections. A nonzero slope picks the low- or high-pass
        /// design by filter.xOverType, and any other xOverType leaves all 15 values zero. The freq
        /// argument is the cutoff used, not filter.Fc.
        /// </summary>
        public override double[] getFilterCoeffs(Filter filter, int freq, int slope)
        {
            double[] result = new double[15];
            
            for(int i = 0; i < 15; i++)
            {
                result[i] = 0;
            }

            if (slope != 0)
            {
                switch (filter.xOverType)
                {
                    case xOverEnum.LowPassFilter:

                        switch (slope)
                        {
                            // One designed section goes in indices 0 to 4. result[7] and
                            // result[12] set b0 of the other two sections to 1 with all else zero,
                            // so those sections pass the signal unchanged.
                            case 6:
                                double[] firstOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                int ix = 0;
                                for (int i = 0; i < firstOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix] = firstOrderChebyshevFilterLPF[i];
                                    ix += 1;
                                }
                                result[7] = 1;
                                result[12] = 1;
                                break;

                            // lowPassFilterCoeffs depends only on freq, slope and rippleEpsilon,
                            // so the second call returns the same five values and sections one and
                            // two are identical. ix2 ends at 10, and result[12] makes the third
                            // section unity.
                            case 12:
                                double[] secondOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                int ix2 = 0;
                                for (int i = 0; i < secondOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix2] = secondOrderChebyshevFilterLPF[i];
                                    ix2 += 1;
                                }
                                secondOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < secondOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix2] = secondOrderChebyshevFilterLPF[i];
                                    ix2 += 1;
                                }
                                result[12] = 1;
                                break;

                            // Three identical calls fill all 15 values, so no unity section
                            // remains. The 24 and 30 cases do the same and differ only in the
                            // fallback ripple and gain offset that slope selects inside
                            // lowPassFilterCoeffs.
                            case 18:
                                double[] thirdOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                int ix3 = 0;
                                for (int i = 0; i < thirdOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix3] = thirdOrderChebyshevFilterLPF[i];
                                    ix3 += 1;
                                }
                                thirdOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < thirdOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix3] = thirdOrderChebyshevFilterLPF[i];
                                    ix3 += 1;
                                }
                                thirdOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < thirdOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix3] = thirdOrderChebyshevFilterLPF[i];
                                    ix3 += 1;
                                }
                                break;

                            case 24:
                                double[] fourthOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                int ix4 = 0;
                                for (int i = 0; i < fourthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix4] = fourthOrderChebyshevFilterLPF[i];
                                    ix4 += 1;
                                }
                                fourthOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fourthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix4] = fourthOrderChebyshevFilterLPF[i];
                                    ix4 += 1;
                                }
                                fourthOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fourthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix4] = fourthOrderChebyshevFilterLPF[i];
                                    ix4 += 1;
                                }
                                break;

                            case 30:
                                double[] fifthOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                int ix5 = 0;
                                for (int i = 0; i < fifthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix5] = fifthOrderChebyshevFilterLPF[i];
                                    ix5 += 1;
                                }
                                fifthOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fifthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix5] = fifthOrderChebyshevFilterLPF[i];
                                    ix5 += 1;
                                }
                                fifthOrderChebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fifthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix5] = fifthOrderChebyshevFilterLPF[i];
                                    ix5 += 1;
                                }
                                break;

                            // Any other nonzero slope, for example 36, gets one section built with
                            // gain offset 0.3 (and ripple 0.1 when rippleEpsilon is below 0.1),
                            // followed by two unity sections.
                            default:
                                double[] chebyshevFilterLPF = lowPassFilterCoeffs(freq, slope);
                                int ixDefault = 0;

                                for (int i = 0; i < chebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ixDefault] = chebyshevFilterLPF[i];
                                    ixDefault += 1;
                                }
                                result[7] = 1;
                                result[12] = 1;
                                break;
                        }

                        break;


                    // Mirrors the low-pass layout case for case, building each section with
                    // highPassFilterCoeffs.
                    case xOverEnum.HighPassFilter:
                        switch (slope)
                        {
                            case 6:
                                double[] firstOrderChebyshevFilterHPF = highPassFilterCoeffs(freq, slope);
                                int ix = 0;
                                for (int i = 0; i < firstOrderChebyshevFilterHPF.ToList().Count; i++)
                                {
                                    result[ix] = firstOrderChebyshevFilterHPF[i];
                                    ix += 1;
                                }
                                result[7] = 1;
                                result[12] = 1;
                                break;

                            case 12:
                                double[] secondOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                int ix2 = 0;
                                for (int i = 0; i < secondOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix2] = secondOrderChebyshevFilterLPF[i];
                                    ix2 += 1;
                                }
                                secondOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < secondOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix2] = secondOrderChebyshevFilterLPF[i];
                                    ix2 += 1;
                                }
                                result[12] = 1;
                                break;

                            case 18:
                                double[] thirdOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                int ix3 = 0;
                                for (int i = 0; i < thirdOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix3] = thirdOrderChebyshevFilterLPF[i];
                                    ix3 += 1;
                                }
                                thirdOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < thirdOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix3] = thirdOrderChebyshevFilterLPF[i];
                                    ix3 += 1;
                                }
                                thirdOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < thirdOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix3] = thirdOrderChebyshevFilterLPF[i];
                                    ix3 += 1;
                                }
                                break;

                            case 24:
                                double[] fourthOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                int ix4 = 0;
                                for (int i = 0; i < fourthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix4] = fourthOrderChebyshevFilterLPF[i];
                                    ix4 += 1;
                                }
                                fourthOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fourthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix4] = fourthOrderChebyshevFilterLPF[i];
                                    ix4 += 1;
                                }
                                fourthOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fourthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix4] = fourthOrderChebyshevFilterLPF[i];
                                    ix4 += 1;
                                }
                                break;

                            case 30:
                                double[] fifthOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                int ix5 = 0;
                                for (int i = 0; i < fifthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix5] = fifthOrderChebyshevFilterLPF[i];
                                    ix5 += 1;
                                }
                                fifthOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fifthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix5] = fifthOrderChebyshevFilterLPF[i];
                                    ix5 += 1;
                                }
                                fifthOrderChebyshevFilterLPF = highPassFilterCoeffs(freq, slope);
                                for (int i = 0; i < fifthOrderChebyshevFilterLPF.ToList().Count; i++)
                                {
                                    result[ix5] = fifthOrderChebyshevFilterLPF[i];
                                    ix5 += 1;
                                }
                                break;

                            default:
                                double[] chebyshevFilterHPF = highPassFilterCoeffs(freq, slope);
                                int ixDefault = 0;

                                for (int i = 0; i < chebyshevFilterHPF.ToList().Count; i++)
                                {
                                    result[ixDefault] = chebyshevFilterHPF[i];
                                    ixDefault += 1;
                                }
                                result[7] = 1;
                                result[12] = 1;
                                break;
                        }

                        break;
                }

            }
            else
            {
                // Slope 0 yields b0 = 1 in each section: [0,0,1,0,0, 0,0,1,0,0, 0,0,1,0,0].
                result[2] = 1;
                result[7] = 1;
                result[12] = 1;
            }


            return result;
        }


        //if the ripple is not chosen then the default value will be 0.1
        private double rippleForSlope(int slope)
        {
           
            // Fallback ripple in decibels, used only while rippleEpsilon is below 0.1. It is 0.3
            // for slopes 6 to 18, 0.5 at 24, 0.7 at 30, and 0.1 for any other slope.
            switch (slope)
            {
                case 6:   return 0.3; 
                case 12:  return 0.3; 
                case 18:  return 0.3; 
                case 24:  return 0.5; 
                case 30:  return 0.7; 
            }
            return 0.1;
        }

         //this is the value which is taken as the default gain 
        private double lpfBandGainForSlope(int slope)
        {
            // Passband gain offset in decibels, applied to B0 as 10^(g/20). It is 0.7 at slope 30
            // (×1.0839), 0.48 at 24 (×1.0568) and 0.3 otherwise (×1.0351).
            if (slope == 30) { return 0.7; }
            else if (slope == 24) { return 0.48; }
            else return  0.3;
        }

        //same default hpf gain
        private double hpfBandGainForSlope(int slope)
        {
            // Same scheme for high-pass sections, except slope 24 gives 0.49 dB (×1.0580).
            if (slope == 30) { return 0.7; }
            else if (slope == 24) { return 0.49; }
            else return 0.3;
        }



        /// <summary>
        /// Computes one second-order low-pass section for the cutoff in hertz and returns it as
        /// [B2, B1, B0, -A2, -A1]. The ripple in decibels is 10·log10(1 + ε²) when rippleEpsilon is
        /// at least 0.1, otherwise rippleForSlope(slope).
        /// </summary>
        private double[] lowPassFilterCoeffs(int cutOff, int slope)
        {
            double[] result = new double[5];
         
            //Setting this rippleForSlope -> ripple value in terms of 'slope of the filter [dB]'
             //Ripple in cheby filters means fluctuation of the filter gain in passband (0 - f0) in amplitude. 
             //Ripple is an absolute bound of the filter transfer function fluctuation in passband.
            double ripple = rippleEpsilon >= 0.1 ? 10.0 * Math.Log10(1.0 + Math.Pow(rippleEpsilon, 2)) : rippleForSlope(slope);
             
             
            double frequency = (double)cutOff;

            // Digital angular frequency of the cutoff at a 96000 Hz rate: 1000 Hz gives
            // 2π·1000/96000 ≈ 0.06545 rad per sample.
            double omegaP =  2.0 * Math.PI * frequency / 96000; 

            // Bilinear prewarp tan(ωp/2), about 0.03274 for 1000 Hz. It scales both pole terms,
            // omega0 and omega1.
            double tanValue = Math.Tan(omegaP / 2.0); 


            // Turns decibel ripple back into a linear factor. When ripple came from rippleEpsilon,
            // 10^(0.1·ripple) − 1 equals ε², so epass is ε itself, e.g. 0.1. From the 0.3 dB
            // fallback, epass is about 0.2674.
            double epass =  Math.Sqrt(Math.Pow(10, (0.1 * ripple)) - 1.0);
            // Equals 1/√(1 + epass²): 0.995 for epass 0.1. It scales B0 below.
            double h0 = Math.Sqrt(1.0/(1.0 + Math.Pow(epass, 2)));

            // With epass 0.1 the log argument is 10 + 1/1.01 ≈ 10.990, so alpha = 1.5·1.041 ≈
            // 1.562. omega0 uses its sinh.
            double alpha = 1.5 *  Math.Log10(1.0 / epass + (1.0 / (Math.Pow(epass, 2) + 1.0))); //alpha 
          

            double omega0 = tanValue * Math.Sinh(alpha);
            // Fixed pole angle of 135°, so cos(theta) = −0.7071 and sin(theta) = 0.7071 for every
            // slope.
            double theta = 0.75 * Math.PI;
             

            double omega1 = tanValue * Math.Sin(theta);
            // Shared divisor for G, A1 and A2. With cos(theta) negative it equals 1 +
            // 1.4142·omega0 + omega0² + omega1².
            double den = 1.0 - 2.0 * omega0 * Math.Cos(theta) + Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0);
            double G = (Math.Pow(omega0, 2) + Math.Pow(omega1, 2)) / den; // ((omega_0 * omega_0) + (omega_1 * omega_1))/Den;

            double A1 = 0;
            double A2 = 0;
            double B0 = 0;
            double B1 = 0;
            double B2 = 0;

             // A2's numerator is den's with the omega0 term's sign flipped (1 − 1.4142·omega0 +
             // ...). Both A1 and A2 are stored negated in result[4] and result[3].
             A1 = 2.0 * (Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0) - 1.0) / den;
             A2 = (1.0 + (2.0 * omega0 * Math.Cos(theta) + Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0))) / den;

                // Numerator gain is h0·G times the slope's decibel offset. B1 = 2·B0 and B2 = B0
                // give the 1, 2, 1 low-pass numerator.
                B0 = h0 * G * Math.Pow(10.0, lpfBandGainForSlope(slope) / 20.0);
            B1 = B0 * 2;
            B2 = B0;

                string cutOffm = $"fc {cutOff}, slope {slope}";
              string msg = $"myRipple {ripple}, wp {omegaP}, omegaP {tanValue}, epass {epass}, H0 {h0}, alpha {alpha}, omega0 {omega0}, theta {theta}, omega1 {omega1}, Den {den}, G {G}, A1 {-A1}, A2 {-A2}, B0 {B0}, B1 {B1}, B2 {B2}";
      
            // Same [b2, b1, b0, -a2, -a1] order that FilterType.sectionCoeffs returns.
            result[0] = B2;
            result[1] = B1;
            result[2] = B0;
            result[3] = -A2;
            result[4] = -A1;

            return result;
        }


         /// <summary>
         /// High-pass counterpart of lowPassFilterCoeffs. It uses the same ripple choice, epass,
         /// h0, theta and den, but prewarps with the cotangent, uses a 0.82 alpha factor, flips the
         /// A1 sign and has a 1, −2, 1 numerator.
         /// </summary>
         private double[] highPassFilterCoeffs(int cutOff, int slope)
        {
            double[] result = new double[5];

             //Setting this rippleForSlope -> ripple value in terms of 'slope of the filter [dB]'
             //Ripple in cheby filters means fluctuation of the filter gain in passband (0 - f0) in amplitude. 
             //Ripple is an absolute bound of the filter transfer function fluctuation in passband.
            double ripple = rippleEpsilon >= 0.1 ? 10.0 * Math.Log10(1.0 + Math.Pow(rippleEpsilon, 2)) : rippleForSlope(slope);
          
            double frequency = (double)cutOff;


            double omegaP = 2.0 * Math.PI * frequency / 96000;


            // cot(ωp/2) is about 30.55 for a 1000 Hz cutoff, so omega0 and omega1 grow as the
            // cutoff falls.
            double cotValue = 1.0 / Math.Tan(omegaP / 2.0);

           
            double epass = Math.Sqrt(Math.Pow(10.0, 0.1 * ripple) - 1);


            // The log argument here is 1/epass + 1/epass² + 1. For epass 0.1 that is 10 + 100 + 1
            // = 111, so alpha = 0.82·2.045 ≈ 1.677.
            double alpha = 0.82 * Math.Log10(1.0 / epass + (1.0 / Math.Pow(epass, 2.0) + 1)); //alpha

            double omega0 = cotValue * Math.Sinh(alpha);


            double theta = 0.75 * Math.PI;

            double omega1 = cotValue * Math.Sin(theta);


            double h0 = Math.Sqrt(1.0 / (1.0 + Math.Pow(epass, 2.0)));

            //omega_0 and omega_1 are prewarp values. They interfer to arbitrary analog filter response poles.
            double den = 1.0 - 2.0 * omega0 * Math.Cos(theta) + Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0);
            double G = (Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0)) / den;


            double A1 = 0;
            double A2 = 0;
            double B0 = 0;
            double B1 = 0;
            double B2 = 0;
     
            // This is the negative of the low-pass A1 expression, so the stored -A1 in result[4]
            // is +2(omega0² + omega1² − 1)/den.
            A1 = -2.0 * (Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0) - 1.0) / den;
            A2 = (1.0 + (2.0 * omega0 * Math.Cos(theta) + Math.Pow(omega0, 2.0) + Math.Pow(omega1, 2.0))) / den;

           

            B0 = h0 * G * Math.Pow(10.0, hpfBandGainForSlope(slope) / 20.0);
            // B1 = −2·B0 with B2 = B0 gives the 1, −2, 1 high-pass numerator, whose sum is zero at
            // DC.
            B1 = B0 * -2.0;
            B2 = B0;

         
            result[0] = B2;
            result[1] = B1;
            result[2] = B0;
            result[3] = -A2;
            result[4] = -A1;

            return result;

        }


        /// <summary>
        /// Picks the low- or high-pass magnitude by filter.xOverType. Any other type returns the
        /// zero-filled array sized to freqBuffer.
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


        /// <summary>
        /// Returns 1/√(1 + ε²·Tn(f/fc)²) for each frequency, using rippleEpsilon at whatever value
        /// it holds, with n = 2·(slope/6). Inside the passband |Tn| ≤ 1, so values stay between
        /// 1/√(1 + ε²) and 1.
        /// </summary>
        private double[] lowTransferFunction(Filter filter, int[] freqBuffer)
        {
            double[] result = new double[(freqBuffer.ToList().Count)];
          int slope=filter.Slope;
          // Slope 0 or bypass gives a flat 1 at every frequency.
          if (slope!= 0 && !filter.Bypass)
            {
                double fc = filter.Fc;

                // Static value for the normalized given 'ripple variable [dB], unspecified order filter
                double dbstatic = 20.0 * Math.Log10(Math.Sqrt(1.0 + (Math.Pow(rippleEpsilon, 2))));
                // Example: slope 12, ε 0.05 and f = 2·fc give T4(2) = 97, so the value is 1/√(1 +
                // 0.0025·9409) ≈ 0.202.
                for (int i = 0; i < (freqBuffer.ToList().Count); i++)
                {
                    //fc is cutoff frequency, omega is frequency
                    double omega = (freqBuffer[i]) / fc;

                    //setting the polynomial value
                    double Cn = chebyshevPolynomial(omega, filter.Slope);

                  
                    // Groups and remains the same for the following stripping down of equations
                    double reminder = 1 + ((Math.Pow(rippleEpsilon, 2)) * (Math.Pow(Cn, 2)));

                  
                    double reminder2 = Math.Sqrt(reminder);

                    // Final chebyline filter equation for passbands and stopbands
                    result[i] = 1.0 / (reminder2);

                }
            }
            else
            {
                for (int i = 0; i < (freqBuffer.ToList().Count); i++)
                {
                    result[i] = 1;
                }
            }

            return result;
        }


         /// <summary>
         /// Same curve with the ratio inverted to fc/f, so the passband lies above fc.
         /// </summary>
         private double[] highTransferFunction(Filter filter, int[] freqBuffer)
        {
            double[] result = new double[(freqBuffer.ToList().Count)];
            int slope = filter.Slope; 
          
            if (slope != 0 && !filter.Bypass)
            {  
                double fc = filter.Fc; 
                            
                // Static value for the normalized given 'ripple variable [dB], unspecified order filter
                double dbstatic = 20.0 * Math.Log10(Math.Sqrt(1.0 + (Math.Pow(rippleEpsilon, 2))));
                // Example: fc 1000 and f 500 give omega 2. For slope 12 with ε 0.05 that yields
                // 0.202, the same as the low pass at 2000 Hz. A zero frequency entry divides by
                // zero and makes omega infinite.
                for (int i = 0; i < (freqBuffer.ToList().Count); i++)
                {
                    //fc is cutoff frequency, omega is frequency
                    double omega = fc / (freqBuffer[i]); 

                    //setting the polynomial value
                    double Cn = chebyshevPolynomial(omega , filter.Slope); 

                   

                    //Groups and remains the same for the following stripping down of equations
                    double reminder = 1.0 + ((Math.Pow(rippleEpsilon, 2)) * (Math.Pow(Cn, 2))); 

                    
                    double reminder2 = Math.Sqrt(reminder);

                    //Final chebyline filter equation for passbands and stopbands
                    result[i] = 1.0 / (reminder2);

                }
            }
            else
            {
                for (int i = 0; i < (freqBuffer.ToList().Count); i++)
                {
                    result[i] = 1;
                }
            }

            return result;
        }


        //Uses Cn = 2*omega * C(n-1) - C(n-2)
        private double recorsiveChebyshevPolynomial(double normFreq, int ord)
        {
            // Chebyshev recursion with T0 = 1 and T1 = x; at x = 2 it runs 1, 2, 7, 26, 97. Each
            // level calls itself twice, so the call count grows exponentially with order. Slopes
            // up to 30 keep the order at 10 or below.
            if(ord == 0)
            {
                return 1;
            } 
            else if(ord == 1)
            {
                return normFreq;
            } 
            else
            {
                return 2 * normFreq * recorsiveChebyshevPolynomial(normFreq, ord - 1) - recorsiveChebyshevPolynomial(normFreq, ord - 2);
            }
        }

        /// <summary>
        /// Maps slope to polynomial order 2·(slope/6) using integer division: 12 → 4, 24 → 8, 30 →
        /// 10. Slopes under 6 give order 0, where the polynomial is 1.
        /// </summary>
        private double chebyshevPolynomial(double normFreq, int slope) {

            double normFreqPollNomResult = recorsiveChebyshevPolynomial(normFreq, 2 * (slope / 6));

            return normFreqPollNomResult;
        }


    }
}
