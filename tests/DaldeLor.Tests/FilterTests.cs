/*
 * These tests check the crossover filter types' coefficient sets and transfer functions against
 * expected gains at the cut-off and one octave past it. They also check the mapping between
 * cut-off frequencies and device steps. A final test checks that a preset's filter type numbers
 * reach both the queued crossover frames and the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.xOver;
using Xunit;

namespace DaldeLor.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Indexed by the type's tag, which is why slot 0 is empty. As the last test asserts, tag 3
        /// is Chebyshev and tag 4 is Linkwitz.
        /// </summary>
        private static readonly FilterType[] Types = { null, ButterworthType.GetInstance(), BesselType.GetInstance(), ChebyshevType.GetInstance(), LinkwitzType.GetInstance() };

        // Gain in dB at f of the three cascaded [b2, b1, b0, -a2, -a1] sections at 96 kHz.
        private static double GainDb(double[] c, double f)
        {
            // `w` is the angular frequency for a 96 kHz sample rate, so f = 48000 gives w = π, the
            // Nyquist frequency. The gain starts at 1 and is multiplied by each section's
            // magnitude.
            double w = 2 * Math.PI * f / 96000, gain = 1;
            for (int s = 0; s < 15; s += 5)
            {
                // The numerator is b0 + b1·e^(-jw) + b2·e^(-2jw). The sign of the imaginary part
                // does not matter because only the magnitude is used.
                double nr = c[s + 2] + c[s + 1] * Math.Cos(w) + c[s] * Math.Cos(2 * w), ni = c[s + 1] * Math.Sin(w) + c[s] * Math.Sin(2 * w);
                // The stored values are -a1 and -a2, so the denominator 1 + a1·e^(-jw) +
                // a2·e^(-2jw) becomes 1 - c[s+4]·cos w - c[s+3]·cos 2w in its real part.
                double dr = 1 - c[s + 4] * Math.Cos(w) - c[s + 3] * Math.Cos(2 * w), di = c[s + 4] * Math.Sin(w) + c[s + 3] * Math.Sin(2 * w);
                gain *= Math.Sqrt((nr * nr + ni * ni) / (dr * dr + di * di));
            }
            return 20 * Math.Log10(gain);
        }

        /// <summary>
        /// Each row gives a type tag, a slope, the expected dB at the 1000 Hz cut-off and the
        /// expected dB one octave out. Butterworth is -3.01 dB at the cut-off for every slope, and
        /// Linkwitz is -6.02 dB.
        /// </summary>
        [Theory]
        [InlineData(1, 6, -3.01, -6.99)]
        [InlineData(1, 12, -3.01, -12.30)]
        [InlineData(1, 18, -3.01, -18.13)]
        [InlineData(1, 24, -3.01, -24.10)]
        [InlineData(1, 30, -3.01, -30.11)]
        [InlineData(2, 12, -3.01, -9.82)]
        [InlineData(2, 18, -3.01, -12.00)]
        [InlineData(2, 30, -3.01, -14.06)]
        [InlineData(4, 12, -6.02, -13.98)]
        [InlineData(4, 24, -6.02, -24.61)]
        public void CoefficientsAndTransferFunctionMatchAtCutOffAndOctave(int type, int slope, double dbAtFc, double dbOctaveOut)
        {
            FilterType t = Types[type];
            Filter lp = new LowPassFilter(1000, slope, t), hp = new HighPassFilter(1000, slope, t);
            double[] lpc = t.getFilterCoeffs(lp, 1000, slope), hpc = t.getFilterCoeffs(hp, 1000, slope);

            Assert.Equal(dbAtFc, GainDb(lpc, 1000), 2);
            Assert.Equal(dbAtFc, GainDb(hpc, 1000), 2);
            // At 0 Hz the low pass must pass with 0 dB, and at Nyquist it must be below -100 dB.
            // The high pass is the mirror image.
            Assert.Equal(0, GainDb(lpc, 0), 3);
            Assert.True(GainDb(lpc, 48000) < -100);
            Assert.Equal(0, GainDb(hpc, 48000), 3);
            Assert.True(GainDb(hpc, 0) < -100);
            // `getTransferFunction` returns linear magnitudes. The octave point is 2000 Hz for the
            // low pass and 500 Hz for the high pass, and the last frequency lies deep in each pass
            // band.
            double[] lpt = t.getTransferFunction(lp, new[] { 1000, 2000, 10 }), hpt = t.getTransferFunction(hp, new[] { 1000, 500, 100000 });
            Assert.Equal(new[] { dbAtFc, dbOctaveOut, 0 }, lpt.Select(v => Math.Round(20 * Math.Log10(v), 2)));
            Assert.Equal(new[] { dbAtFc, dbOctaveOut, 0 }, hpt.Select(v => Math.Round(20 * Math.Log10(v), 2)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void SectionsAreBiquadsThenFirstOrderThenPassThrough(int type)
        {
            FilterType t = Types[type];
            // 12 dB/oct low pass: one biquad with unity gain at DC (b0+b1+b2 = 1+a1+a2) and a zero at Nyquist
            double[] c = t.getFilterCoeffs(new LowPassFilter(1000, 12, t), 1000, 12);
            // The DC gain is (b0 + b1 + b2) / (1 + a1 + a2). With stored -a values the denominator
            // is 1 - c[4] - c[3].
            Assert.Equal(1, (c[0] + c[1] + c[2]) / (1 - c[4] - c[3]), 9);
            // A zero at Nyquist means the numerator at z = -1, b0 - b1 + b2, is 0.
            Assert.Equal(0, c[2] - c[1] + c[0], 9);
            // The two unused sections must be pass-through, with b0 = 1 and every other
            // coefficient 0.
            Assert.Equal(new double[] { 0, 0, 1, 0, 0, 0, 0, 1, 0, 0 }, c.Skip(5));
            // 18 dB/oct high pass: biquad, then a first-order section (no b2, no a2) with a zero at DC
            c = t.getFilterCoeffs(new HighPassFilter(1000, 18, t), 1000, 18);
            // The second section's b2 (c[5]) and -a2 (c[8]) are 0, which makes it first order.
            Assert.Equal(new double[] { 0, 0 }, new[] { c[5], c[8] });
            // b1 + b0 = 0 puts the first-order zero at DC, where a high pass must block.
            Assert.Equal(0, c[6] + c[7], 9);
            Assert.Equal(new double[] { 0, 0, 1, 0, 0 }, c.Skip(10));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void SlopeZeroAndBypassPassAll(int type)
        {
            FilterType t = Types[type];
            Filter off = new LowPassFilter(1000, 0, t), bypassed = new HighPassFilter(1000, 24, t);
            bypassed.Bypass = true;
            int[] freqs = { 20, 1000, 20000 };

            // A slope of 0 yields three pass-through sections. A bypassed filter reports unity
            // gain even though its slope is 24.
            Assert.Equal(new double[] { 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0 }, t.getFilterCoeffs(off, 1000, 0));
            Assert.Equal(new double[] { 1, 1, 1 }, t.getTransferFunction(off, freqs));
            Assert.Equal(new double[] { 1, 1, 1 }, t.getTransferFunction(bypassed, freqs));
        }

        [Fact]
        public void StepsAreTwelfthOctavesFrom20HzClampedTo0And120()
        {
            // Steps are twelfth-octaves from 20 Hz: step 12 is 40 Hz, step 60 is 20 × 2⁵ = 640 Hz,
            // and step 120 is 20480 Hz.
            Assert.Equal(new[] { 20, 40, 640, 20480 }, new[] { 0, 12, 60, 120 }.Select(Filter.FcForStep));
            // 212 Hz is 12 × log2(212 / 20) ≈ 40.9 twelfth-octaves above 20 Hz and rounds to step
            // 41. Frequencies below 20 Hz clamp to 0, and those above 20480 Hz clamp to 120.
            Assert.Equal(new[] { 0, 0, 41, 120, 120 }, new[] { 5, 20, 212, 20480, 30000 }.Select(Filter.StepForFc));
            // Every step survives the round trip through a frequency and back.
            for (int s = 0; s <= 120; s++)
                Assert.Equal(s, Filter.StepForFc(Filter.FcForStep(s)));
        }

        [Fact]
        public void PresetTypeThreeIsChebyshevAndFourIsLinkwitz()
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            Dictionary<string, object> preset = device.getDefaultJSONConfiguration();
            // Channel 0 of the preset's configuration. Its `lpf` and `hpf` dictionaries are edited
            // in place before sending.
            var channel = (Dictionary<string, object>)((ArrayList)((Dictionary<string, object>)preset["configuration"])["channels"])[0];
            ((Dictionary<string, object>)channel["lpf"])["type"] = 3;
            ((Dictionary<string, object>)channel["hpf"])["type"] = 4;
            ((Dictionary<string, object>)channel["hpf"])["slope"] = 24;

            // Offline the sender only queues its frames; the queue is private, so it is read here.
            var queue = (List<Command>)typeof(Connector).GetField("_commandTail", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connector.GetInstance());
            // The queue is cleared first, so only the frames this send adds are counted.
            lock (queue) queue.Clear();
            PresetConfigurationSender.SendJSONConfigurationToDSP(preset);
            List<Command> xOvers;
            lock (queue)
            {
                xOvers = queue.Where(c => c.Type == CommandType.SetxOverConfiguration).ToList();
                queue.Clear();
            }

            // The type and kind that DataGenerator writes to wire bytes 24 and 2 of each of the three frames
            Assert.Equal(new[] { 3, 3, 3, 4, 4, 4 }, xOvers.Select(c => (int)((FilterType)c.DataValues["type"]).FilterTag));
            // Each filter produces three frames: low pass is kind 0 and high pass is kind 1.
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, xOvers.Select(c => (int)((Filter)c.DataValues["filter"]).xOverType));
            Filter hp = (Filter)xOvers[3].DataValues["filter"];
            // The first high-pass frame carries the first five Linkwitz coefficients, the first
            // section's, computed at the filter's own cut-off and slope 24.
            Assert.Equal(LinkwitzType.GetInstance().getFilterCoeffs(hp, hp.Fc, 24).Take(5), (double[])xOvers[3].DataValues["coeffs"]);

            // Loading the preset into slot 1 must turn tags 3 and 4 into the same singleton type
            // instances that the frames used.
            device.selectSetupForSlot(preset, 1);
            Channel ch = (Channel)device.Channels[0];
            Assert.Same(ChebyshevType.GetInstance(), ch.LowPassFilter.CurrentType);
            Assert.Same(LinkwitzType.GetInstance(), ch.HighPassFilter.CurrentType);
        }
    }
}
