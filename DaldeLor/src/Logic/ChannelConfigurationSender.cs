/*
 * Copies one audio channel's settings onto another channel. It builds keyed parameter dictionaries
 * and sends each one as a Command through the Connector singleton. CopyConfigurationFromChannel is
 * the entry point: it may send the output level, then sends muting, the low-pass and high-pass
 * crossover filters and the parametric EQ bands, and ends with a keep-alive command marking the
 * copy as done. Channels chained through NextChannel and PreviousChannel are treated as one group:
 * GetChannelMask turns the group into a bit mask, and the array-based senders write the copied
 * value into every linked slot. Those arrays start from a snapshot of all device channels read
 * from DSPDevice, so the slots that are not being copied carry their current values.
 */
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLor.Logic
{
    /// <summary>
    /// Has no fields, so each call reads channel and device state as it stands at that moment.
    /// </summary>
    public class ChannelConfigurationSender
    {
        /// <summary>
        /// Nothing to set up; all collaborators are reached through the DSPDevice and Connector
        /// singletons inside each method.
        /// </summary>
        public ChannelConfigurationSender()
        {

        }
        /// <summary>
        /// Builds an int with one bit per channel in the group, where bit n stands for ChannelTag
        /// n. For example, channel tag 2 whose NextChannel has tag 3 and which has no previous
        /// channel gives 4 + 8 = 12.
        /// </summary>
        private int GetChannelMask(Channel channel)
        {
            // The starting channel always contributes its own bit, so a channel with no links
            // yields a single-bit mask.
            int channelMask = (int)Math.Pow(2, channel.ChannelTag);
            Channel tempCh = channel.NextChannel;
            while (tempCh != null)
            {
                // Skips the starting channel if the chain leads back to it, so its bit is not
                // added a second time.
                if (tempCh != channel)
                {
                    channelMask += (int)Math.Pow(2, tempCh.ChannelTag);
                }
                tempCh = tempCh.NextChannel;
            }
            // Walks the other direction from the same start. Bits are summed rather than OR-ed, so
            // each linked channel must be reachable only once across the two walks for the mask to
            // stay correct.
            tempCh = channel.PreviousChannel;
            while (tempCh != null)
            {
                if (tempCh != channel)
                {
                    channelMask += (int)Math.Pow(2, tempCh.ChannelTag);
                }
                tempCh = tempCh.PreviousChannel;
            }
            return channelMask;
        }
        /// <summary>
        /// Entry point for copying. When fully is false, the output level is not sent and EQ bands
        /// copy only frequency shift and Q, keeping each target channel's own band gain. The
        /// commands go out in a fixed order: output level, muting, LPF, HPF, EQs, and finally the
        /// keep-alive.
        /// </summary>
        public void CopyConfigurationFromChannel(Channel fromChannel, Channel toChannel, bool fully)
        {          
            // Output level is part of the copy only in full mode.
            if (fully)
                SendOutLevel(fromChannel, toChannel);
            // Muting is always sent, even when the target already has the same state; the filter
            // and EQ senders instead skip values that already match.
            SendMuting(fromChannel, toChannel);
            SendLPF(fromChannel, toChannel);
            SendHPF(fromChannel, toChannel);
            SendEQs(fromChannel, toChannel, fully);
            // The closing command names the source channel under both keys and carries TypeChange
            // ChannelConfigurationCopied. It is sent after every setting command, so whatever
            // reacts to it sees the copy as finished.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("channel", fromChannel);
            dict.Add("headerCh", fromChannel);
            Command keepAliveCommand = new Command(CommandType.KeepAliveCommand, dict);
            keepAliveCommand.TypeChange = TypeChangeEnum.ChannelConfigurationCopied;
            Connector.GetInstance().sendCommand(keepAliveCommand);
        }
        /// <summary>
        /// Sends an output-type configuration for the target channel: an 8-slot array of every
        /// channel's output type, plus the source type under "output".
        /// </summary>
        private void SendOutType(Channel fromChannel, Channel toChannel)
        {
            int[] config = new int[8];
            ArrayList allChannels = DSPDevice.GetInstance().Channels;
            // Each device channel fills the slot at its ChannelTag, so tags must lie in 0..7 to
            // fit the array.
            foreach (Channel cha in allChannels)
            {
                config[cha.ChannelTag] = (int)cha.OutputChannelType;
            }
            // True when both channels have tag 6 or 7, or both have tag 8 or 9. Only then is the
            // source type written into the target's slot; otherwise the array keeps the current
            // types and only "output" carries the new one.
            if (!(fromChannel.ChannelTag != 6 && fromChannel.ChannelTag != 7 || toChannel.ChannelTag != 6 && toChannel.ChannelTag != 7) || (((fromChannel.ChannelTag == 8 || fromChannel.ChannelTag == 9) && (toChannel.ChannelTag == 8 || toChannel.ChannelTag == 9))))
            {
                config[fromChannel.ChannelTag] = (int)fromChannel.OutputChannelType;
                config[toChannel.ChannelTag] = (int)fromChannel.OutputChannelType;
            }
            // "slot" is 0 in this and every other command built here.
            Dictionary<string, object> configType = new Dictionary<string, object>();
            configType.Add("configuration", config);
            configType.Add("channel", toChannel);
            configType.Add("slot", 0);
            configType.Add("output", fromChannel.OutputChannelType);
            Command getConfigType = new Command(CommandType.SetChannelConfiguration, configType);
            getConfigType.TypeChange = TypeChangeEnum.ChannelOutputChange;
            Connector.GetInstance().sendCommand(getConfigType);
        }
        /// <summary>
        /// Sends the source channel's mute state to the target and its whole linked group, encoded
        /// as 1 for muted and 0 for not muted.
        /// </summary>
        private void SendMuting(Channel fromChannel, Channel toChannel)
        {
            bool mute = fromChannel.Mute;
            Dictionary<string, object> mutingConf = new Dictionary<string, object>();
            mutingConf.Add("channel", toChannel);
            mutingConf.Add("slot", 0);
            mutingConf.Add("headerCh", toChannel);
            if (mute) mutingConf.Add("mute", 1); else mutingConf.Add("mute", 0);
            // The mask covers the target and every channel chained to it, so one command reaches
            // the whole group.
            int channelMask = GetChannelMask(toChannel);
            mutingConf.Add("channelMask", channelMask);
            mutingConf.Add("notApplyToAll", true);
            Command getMuted = new Command(CommandType.SetChannelMuting, mutingConf);
            getMuted.TypeChange = TypeChangeEnum.MuteChannel;
            Connector.GetInstance().sendCommand(getMuted);

        }
        /// <summary>
        /// Sends an 8-slot array of output levels in which the target and all its linked channels
        /// take the source channel's level, while every other slot keeps its current level.
        /// </summary>
        private void SendOutLevel(Channel fromChannel, Channel toChannel)
        {
            int outputLevel = fromChannel.OutputLevel;
            int[] config = new int[8];
            ArrayList allChannels = DSPDevice.GetInstance().Channels;
            // Snapshot of current levels, indexed by ChannelTag; tags must be 0..7.
            foreach (Channel cha in allChannels)
            {
                config[cha.ChannelTag] = cha.OutputLevel;
            }
            // The target's own slot is set before the chain walks, because those walks skip the
            // target itself.
            config[toChannel.ChannelTag] = outputLevel;
            // Same two-direction walk as GetChannelMask, but it writes the level into each linked
            // slot instead of setting a bit.
            Channel tempCh = toChannel.NextChannel;
            while (tempCh != null)
            {
                if (tempCh != toChannel)
                {
                    config[tempCh.ChannelTag] = outputLevel;
                }
                tempCh = tempCh.NextChannel;
            }
            tempCh = toChannel.PreviousChannel;
            while (tempCh != null)
            {
                if (tempCh != toChannel)
                {
                    config[tempCh.ChannelTag] = outputLevel;
                }
                tempCh = tempCh.PreviousChannel;
            }
            // Besides the array, "output" holds the level as a single value, and "updateSlider"
            // and "notApplyToAll" are set to true as in the other copy commands.
            Dictionary<string, object> targetOutLevel = new Dictionary<string, object>();
            targetOutLevel.Add("configuration", config);
            targetOutLevel.Add("channel", toChannel);
            targetOutLevel.Add("slot", 0);
            targetOutLevel.Add("output", outputLevel);
            targetOutLevel.Add("updateSlider", true);
            targetOutLevel.Add("notApplyToAll", true);

            Command getConfig = new Command(CommandType.SetChannelOutputLevel, targetOutLevel);
            getConfig.TypeChange = TypeChangeEnum.ChannelOutputLevelChange;
            Connector.GetInstance().sendCommand(getConfig);
        }
        /// <summary>
        /// Sends an 8-slot delay array built in the same way as the output level array, using
        /// ushort slots.
        /// </summary>
        private void SendDelay(Channel fromChannel, Channel toChannel)
        {
            int delay = fromChannel.Delay;

            ushort[] config = new ushort[8];
            ArrayList allChannels = DSPDevice.GetInstance().Channels;
            foreach (Channel cha in allChannels)
            {
                // Each delay is narrowed to ushort, so only values in 0..65535 are carried
                // unchanged.
                config[cha.ChannelTag] = (ushort)cha.Delay;
            }
            config[fromChannel.ChannelTag] = (ushort)delay;
            // Every channel chained to the target, in either direction, takes the source delay;
            // the target itself is skipped by these walks.
            Channel tempCh = toChannel.NextChannel;
            while (tempCh != null)
            {
                if (tempCh != toChannel)
                {
                    config[tempCh.ChannelTag] = (ushort)delay;
                }
                tempCh = tempCh.NextChannel;
            }
            tempCh = toChannel.PreviousChannel;
            while (tempCh != null)
            {
                if (tempCh != toChannel)
                {
                    config[tempCh.ChannelTag] = (ushort)delay;
                }
                tempCh = tempCh.PreviousChannel;
            }
            // The full int delay goes under "delay" alongside the narrowed array.
            Dictionary<string, object> targetDelay = new Dictionary<string, object>();
            targetDelay.Add("channel", toChannel);
            targetDelay.Add("configuration", config);
            targetDelay.Add("delay", delay);
            targetDelay.Add("slot", 0);
            targetDelay.Add("updateSlider", true);
            targetDelay.Add("notApplyToAll", true);

            Command getConfig = new Command(CommandType.SetChannelDelay, targetDelay);
            getConfig.TypeChange = TypeChangeEnum.DelayChange;
            Connector.GetInstance().sendCommand(getConfig);
        }
        /// <summary>
        /// Sends an 8-slot phase array built with the same snapshot-then-overwrite pattern as the
        /// delay array, keeping int values.
        /// </summary>
        private void SendPhase(Channel fromChannel, Channel toChannel)
        {
            int phase = fromChannel.Phase;
            int[] config = new int[8];
            ArrayList allChannels = DSPDevice.GetInstance().Channels;
            foreach (Channel cha in allChannels)
            {
                config[cha.ChannelTag] = cha.Phase;
            }
            config[fromChannel.ChannelTag] = phase;
            // Channels linked to the target take the source phase; the target itself is skipped by
            // the walks.
            Channel tempCh = toChannel.NextChannel;
            while (tempCh != null)
            {
                if (tempCh != toChannel)
                {
                    config[tempCh.ChannelTag] = phase;
                }
                tempCh = tempCh.NextChannel;
            }
            tempCh = toChannel.PreviousChannel;
            while (tempCh != null)
            {
                if (tempCh != toChannel)
                {
                    config[tempCh.ChannelTag] = phase;
                }
                tempCh = tempCh.PreviousChannel;
            }
            Dictionary<string, object> targetPhase = new Dictionary<string, object>();
            targetPhase.Add("channel", toChannel);
            targetPhase.Add("configuration", config);
            targetPhase.Add("phase", phase);
            targetPhase.Add("slot", 0);
            targetPhase.Add("updateSlider", true);
            targetPhase.Add("notApplyToAll", true);

            Command getConfig = new Command(CommandType.SetChannelPhase, targetPhase);
            getConfig.TypeChange = TypeChangeEnum.PhaseChange;
            Connector.GetInstance().sendCommand(getConfig);
        }
        /// <summary>
        /// Copies the source low-pass crossover to the target group as three SetxOverConfiguration
        /// commands, one for each five-coefficient bench.
        /// </summary>
        private void SendLPF(Channel fromChannel, Channel toChannel)
        {
            Filter fromChFilter = fromChannel.LowPassFilter;
            Filter toChFilter = toChannel.LowPassFilter;
            // Nothing is sent when frequency, slope, type and bypass all already match, so
            // repeated copies between identical filters send no traffic.
            if (toChFilter.Fc != fromChFilter.Fc || toChFilter.Slope != fromChFilter.Slope || toChFilter.CurrentType != fromChFilter.CurrentType || toChFilter.Bypass != fromChFilter.Bypass)
            {
                double[] xOverCoeff;
                FilterType filterType = fromChFilter.CurrentType;
                // A bypassed source gets a fixed 15-value set instead of computed coefficients: 1
                // at position 2 of each five-value group and 0 everywhere else.
                if (fromChFilter.Bypass)
                {
                    xOverCoeff = new double[15];
                    for (int i = 0; i < xOverCoeff.Count(); i++) xOverCoeff[i] = 0;
                    xOverCoeff[2] = 1; xOverCoeff[7] = 1; xOverCoeff[12] = 1;
                }
                else
                {
                    // Coefficients come from the source filter's current type, using the source's
                    // frequency and slope.
                    xOverCoeff = filterType.getFilterCoeffs(fromChFilter, fromChFilter.Fc, fromChFilter.Slope);
                }
                double[] bench1Coeffs = new double[5];
                double[] bench2Coeffs = new double[5];
                double[] bench3Coeffs = new double[5];
                // Splits the flat array into three groups of five, so index 7 lands in
                // bench2Coeffs[2]. Entries past 14 are ignored, and a shorter result leaves the
                // remaining bench values at 0.
                for (int i = 0; i < xOverCoeff.Length; i++)
                {
                    if (i >= 0 && i <= 4)
                    {
                        bench1Coeffs[i] = xOverCoeff[i];
                    }
                    else if (i >= 5 && i <= 9)
                    {
                        bench2Coeffs[i - 5] = xOverCoeff[i];
                    }
                    else if (i >= 10 && i <= 14)
                    {
                        bench3Coeffs[i - 10] = xOverCoeff[i];
                    }
                }
                // One mask is computed here and reused by all three bench commands.
                int channelMask = GetChannelMask(toChannel);
                Dictionary<string, object> finalXOver1 = new Dictionary<string, object>();
                // Bypass is sent as 0 or 1. The "filter" and "channel" keys name the target's
                // objects, while bypass, slope, fc, type and coefficients all come from the
                // source.
                finalXOver1.Add("bypass", Convert.ToInt32(fromChFilter.Bypass));
                finalXOver1.Add("filter", toChFilter);
                finalXOver1.Add("channel", toChannel);
                finalXOver1.Add("slot", 0);
                finalXOver1.Add("coeffs", bench1Coeffs);
                finalXOver1.Add("headerCh", toChannel);
                finalXOver1.Add("channelMask", channelMask);
                finalXOver1.Add("bench", 0);//0, 1,2
                finalXOver1.Add("slope", fromChFilter.Slope);
                finalXOver1.Add("fc", fromChFilter.Fc);

                // Slope is also sent as a step count of six each, so a slope of 24 is sent as 4.
                finalXOver1.Add("slopeValue", (fromChFilter.Slope / 6));
                // Alongside the raw frequency, the step value from Filter.StepForFc is sent.
                finalXOver1.Add("fcValue", Filter.StepForFc(fromChFilter.Fc));

                finalXOver1.Add("type", filterType);
                finalXOver1.Add("notApplyToAll", true);
                finalXOver1.Add("updateSlider", true);
                finalXOver1.Add("notRemove", true);
                // The benches are sent in order 0, 1, 2, each marked xOverCopied.
                Command xOver1 = new Command(CommandType.SetxOverConfiguration, finalXOver1);
                xOver1.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(xOver1);


                // Second bench: the same keys as bench 0, with the coefficients for positions
                // 5..9.
                Dictionary<string, object> finalXOver2 = new Dictionary<string, object>();
                finalXOver2.Add("bypass", Convert.ToInt32(fromChFilter.Bypass));
                finalXOver2.Add("filter", toChFilter);
                finalXOver2.Add("channel", toChannel);
                finalXOver2.Add("slot", 0);
                finalXOver2.Add("coeffs", bench2Coeffs);
                finalXOver2.Add("headerCh", toChannel);
                finalXOver2.Add("channelMask", channelMask);
                finalXOver2.Add("bench", 1);//0, 1,2
                finalXOver2.Add("slope", fromChFilter.Slope);
                finalXOver2.Add("fc", fromChFilter.Fc);

                finalXOver2.Add("slopeValue", (fromChFilter.Slope / 6));
                finalXOver2.Add("fcValue", Filter.StepForFc(fromChFilter.Fc));

                finalXOver2.Add("type", filterType);
                finalXOver2.Add("notApplyToAll", true);
                finalXOver2.Add("updateSlider", true);
                finalXOver2.Add("notRemove", true);
                Command xOver2 = new Command(CommandType.SetxOverConfiguration, finalXOver2);
                xOver2.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(xOver2);

                // Third bench: the same keys again, with the coefficients for positions 10..14.
                Dictionary<string, object> finalXOver3 = new Dictionary<string, object>();
                finalXOver3.Add("bypass", Convert.ToInt32(fromChFilter.Bypass));
                finalXOver3.Add("filter", toChFilter);
                finalXOver3.Add("channel", toChannel);
                finalXOver3.Add("slot", 0);
                finalXOver3.Add("coeffs", bench3Coeffs);
                finalXOver3.Add("headerCh", toChannel);
                finalXOver3.Add("channelMask", channelMask);
                finalXOver3.Add("bench", 2);//0, 1,2
                finalXOver3.Add("slope", fromChFilter.Slope);
                finalXOver3.Add("fc", fromChFilter.Fc);

                finalXOver3.Add("slopeValue", (fromChFilter.Slope / 6));
                finalXOver3.Add("fcValue", Filter.StepForFc(fromChFilter.Fc));

                finalXOver3.Add("type", filterType);
                finalXOver3.Add("notApplyToAll", true);
                finalXOver3.Add("updateSlider", true);
                finalXOver3.Add("notRemove", true);
                Command xOver3 = new Command(CommandType.SetxOverConfiguration, finalXOver3);
                xOver3.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(xOver3);
            }
        }
        /// <summary>
        /// Mirrors SendLPF step for step, but reads and targets HighPassFilter instead of
        /// LowPassFilter.
        /// </summary>
        private void SendHPF(Channel fromChannel, Channel toChannel)
        {
            Filter fromChFilter = fromChannel.HighPassFilter;
            Filter toChFilter = toChannel.HighPassFilter;
            // Skipped when the two high-pass filters already match in frequency, slope, type and
            // bypass.
            if (toChFilter.Fc != fromChFilter.Fc || toChFilter.Slope != fromChFilter.Slope || toChFilter.CurrentType != fromChFilter.CurrentType || toChFilter.Bypass != fromChFilter.Bypass)
            {
                double[] xOverCoeff;
                FilterType filterType = fromChFilter.CurrentType;
                // Bypass uses the same fixed 15-value set as the low-pass path.
                if (fromChFilter.Bypass)
                {
                    xOverCoeff = new double[15];
                    for (int i = 0; i < xOverCoeff.Count(); i++) xOverCoeff[i] = 0;
                    xOverCoeff[2] = 1; xOverCoeff[7] = 1; xOverCoeff[12] = 1;
                }
                else
                {
                    xOverCoeff = filterType.getFilterCoeffs(fromChFilter, fromChFilter.Fc, fromChFilter.Slope);
                }
                double[] bench1Coeffs = new double[5];
                double[] bench2Coeffs = new double[5];
                double[] bench3Coeffs = new double[5];
                // The same split into benches 0, 1 and 2, five coefficients each.
                for (int i = 0; i < xOverCoeff.Length; i++)
                {
                    if (i >= 0 && i <= 4)
                    {
                        bench1Coeffs[i] = xOverCoeff[i];
                    }
                    else if (i >= 5 && i <= 9)
                    {
                        bench2Coeffs[i - 5] = xOverCoeff[i];
                    }
                    else if (i >= 10 && i <= 14)
                    {
                        bench3Coeffs[i - 10] = xOverCoeff[i];
                    }
                }
                // Shared by the three high-pass bench commands below, which are sent in bench
                // order.
                int channelMask = GetChannelMask(toChannel);
                Dictionary<string, object> finalXOver1 = new Dictionary<string, object>();
                finalXOver1.Add("bypass", Convert.ToInt32(fromChFilter.Bypass));
                finalXOver1.Add("filter", toChFilter);
                finalXOver1.Add("channel", toChannel);
                finalXOver1.Add("slot", 0);
                finalXOver1.Add("coeffs", bench1Coeffs);
                finalXOver1.Add("headerCh", toChannel);
                finalXOver1.Add("channelMask", channelMask);
                finalXOver1.Add("bench", 0);//0, 1,2
                finalXOver1.Add("slope", fromChFilter.Slope);
                finalXOver1.Add("fc", fromChFilter.Fc);

                finalXOver1.Add("slopeValue", (fromChFilter.Slope / 6));
                finalXOver1.Add("fcValue", Filter.StepForFc(fromChFilter.Fc));

                finalXOver1.Add("type", filterType);
                finalXOver1.Add("notApplyToAll", true);
                finalXOver1.Add("updateSlider", true);
                finalXOver1.Add("notRemove", true);
                Command xOver1 = new Command(CommandType.SetxOverConfiguration, finalXOver1);
                xOver1.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(xOver1);


                Dictionary<string, object> finalXOver2 = new Dictionary<string, object>();
                finalXOver2.Add("bypass", Convert.ToInt32(fromChFilter.Bypass));
                finalXOver2.Add("filter", toChFilter);
                finalXOver2.Add("channel", toChannel);
                finalXOver2.Add("slot", 0);
                finalXOver2.Add("coeffs", bench2Coeffs);
                finalXOver2.Add("headerCh", toChannel);
                finalXOver2.Add("channelMask", channelMask);
                finalXOver2.Add("bench", 1);//0, 1,2
                finalXOver2.Add("slope", fromChFilter.Slope);
                finalXOver2.Add("fc", fromChFilter.Fc);

                finalXOver2.Add("slopeValue", (fromChFilter.Slope / 6));
                finalXOver2.Add("fcValue", Filter.StepForFc(fromChFilter.Fc));

                finalXOver2.Add("type", filterType);
                finalXOver2.Add("notApplyToAll", true);
                finalXOver2.Add("updateSlider", true);
                finalXOver2.Add("notRemove", true);
                Command xOver2 = new Command(CommandType.SetxOverConfiguration, finalXOver2);
                xOver2.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(xOver2);

                Dictionary<string, object> finalXOver3 = new Dictionary<string, object>();
                finalXOver3.Add("bypass", Convert.ToInt32(fromChFilter.Bypass));
                finalXOver3.Add("filter", toChFilter);
                finalXOver3.Add("channel", toChannel);
                finalXOver3.Add("slot", 0);
                finalXOver3.Add("coeffs", bench3Coeffs);
                finalXOver3.Add("headerCh", toChannel);
                finalXOver3.Add("channelMask", channelMask);
                finalXOver3.Add("bench", 2);//0, 1,2
                finalXOver3.Add("slope", fromChFilter.Slope);
                finalXOver3.Add("fc", fromChFilter.Fc);

                finalXOver3.Add("slopeValue", (fromChFilter.Slope / 6));
                finalXOver3.Add("fcValue", Filter.StepForFc(fromChFilter.Fc));

                finalXOver3.Add("type", filterType);
                finalXOver3.Add("notApplyToAll", true);
                finalXOver3.Add("updateSlider", true);
                finalXOver3.Add("notRemove", true);
                Command xOver3 = new Command(CommandType.SetxOverConfiguration, finalXOver3);
                xOver3.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(xOver3);
            }
        }
        /// <summary>
        /// Copies parametric EQ bands by position. Full mode sends one command per changed band for
        /// the target group. Partial mode sends one command per channel in the group, each keeping
        /// that channel's own gain.
        /// </summary>
        private void SendEQs(Channel fromChannel, Channel toChannel, bool fully)
        {
            int bandCount = fromChannel.Bands.Count;
            // The band count comes from the source, so the target must have at least as many bands
            // or ElementAt throws.
            for (int i = 0; i < bandCount; i++)
            {
                ParametricEq fromBand = fromChannel.Bands.ElementAt(i);
                ParametricEq toBand = toChannel.Bands.ElementAt(i);
                // In full mode a band is re-sent when gain, frequency shift or Q differs. When
                // fully is true and nothing differs, the band is skipped, because the partial
                // branch below needs fully to be false.
                if (fully && (toBand.BandGain != fromBand.BandGain || toBand.Delta != fromBand.Delta || toBand.QFactor != fromBand.QFactor))
                {
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    values.Add("qFactor", fromBand.QFactor);
                    values.Add("delta", fromBand.Delta);
                    values.Add("gain", fromBand.BandGain);
                    values.Add("qFactorStep", ParametricEq.StepForQFactor(fromBand.QFactor));
                    values.Add("deltaStep", ParametricEq.StepForDelta(fromBand.Delta));
                    values.Add("gainStep", ParametricEq.StepForGain(fromBand.BandGain));

                    // These unboxing casts need BandGain and Delta to be stored as int and QFactor
                    // as double; any other boxed type throws InvalidCastException.
                    int gain = ((int)values["gain"]);
                    // Delta is a percentage shift of the base frequency, using integer arithmetic:
                    // Fo 1000 with delta 10 gives 1100, and delta -5 gives 950.
                    int centralFreq = fromBand.Fo + (fromBand.Fo * (int)values["delta"] / 100);
                    double qFactor = ((double)values["qFactor"]);
                    // Coefficients use the source channel's EQ bypass flag, which is also sent
                    // under "bypass".
                    Double[] coeffs = ParametricEq.ComputeParametricCoeffs(gain, centralFreq, (float)qFactor, fromChannel.BypassEQs);

                    // "freq" comes from getCentralFreq() rather than from the value computed
                    // above.
                    values.Add("freq", fromBand.getCentralFreq());
                    values.Add("channel", toChannel);
                    values.Add("slot", 0);
                    values.Add("eq", toBand);
                    values.Add("coeffs", coeffs);
                    values.Add("headerCh", toChannel);
                    values.Add("bypass", fromChannel.BypassEQs);

                    //compute channel mask
                    
                    int channelMask = GetChannelMask(toChannel);
                    // Full mode sends one command whose mask covers the target and its linked
                    // channels.
                    values.Add("channelMask", channelMask);

                    values.Add("notApplyToAll", true);
                    values.Add("updateSlider", true);
                    values.Add("notRemove", true);

                    Command getConfig = new Command(CommandType.SetBandConfiguration, values);
                    getConfig.TypeChange = TypeChangeEnum.BandGainChange;
                    Connector.GetInstance().sendCommand(getConfig);
                    

                }
                else if (!fully && (toBand.Delta != fromBand.Delta || toBand.QFactor != fromBand.QFactor))
                {
                    // Partial mode starts here and runs only when the frequency shift or Q
                    // differs. The band's position is looked up so the same band can be taken from
                    // each channel in the group.
                    int bandIndex = fromChannel.Bands.IndexOf(fromBand);
                    int channelMask = GetChannelMask(toChannel);

                    // Reads the mask one bit at a time from bit 0, using the bit position as an
                    // index into the device channel list. This works only if list position matches
                    // ChannelTag. For example, mask 12 (binary 1100) skips indexes 0 and 1, sends
                    // for 2 and 3, and stops once the mask reaches 0.
                    int index = 0;
                    ArrayList allChannels = DSPDevice.GetInstance().Channels;
                    while (channelMask > 0 && index < allChannels.Count)
                    {
                        if ((channelMask & 1) == 1)
                        {
                            Channel tmpChannel = (Channel)allChannels[index];

                            // Each target channel must have a band at the same position as the
                            // source band.
                            ParametricEq tmpBandEQ = tmpChannel.Bands[bandIndex];

                            Dictionary<string, object> values = new Dictionary<string, object>();
                            values.Add("qFactor", fromBand.QFactor);
                            values.Add("delta", fromBand.Delta);
                            // Gain is taken from the receiving channel's own band, so partial
                            // copies change only frequency shift and Q.
                            values.Add("gain", tmpBandEQ.BandGain);
                            values.Add("qFactorStep", ParametricEq.StepForQFactor(fromBand.QFactor));
                            values.Add("deltaStep", ParametricEq.StepForDelta(fromBand.Delta));
                            values.Add("gainStep", ParametricEq.StepForGain(tmpBandEQ.BandGain));

                            int gain = ((int)values["gain"]);
                            int centralFreq = fromBand.Fo + (fromBand.Fo * (int)values["delta"] / 100);
                            double qFactor = ((double)values["qFactor"]);
                            // The coefficients combine that channel's gain with the source
                            // frequency and Q.
                            Double[] coeffs = ParametricEq.ComputeParametricCoeffs(gain, centralFreq, (float)qFactor, fromChannel.BypassEQs);

                            values.Add("freq", fromBand.getCentralFreq());
                            values.Add("channel", tmpChannel);
                            values.Add("slot", 0);
                            values.Add("eq", tmpBandEQ);
                            values.Add("coeffs", coeffs);
                            values.Add("headerCh", tmpChannel);
                            values.Add("bypass", fromChannel.BypassEQs);

                            //compute channel mask
                            int singleChannelMask = (int)Math.Pow(2, tmpChannel.ChannelTag);
                            // Each command addresses exactly one channel, with only the bit for
                            // that channel's own tag set.
                            values.Add("channelMask", singleChannelMask);

                            values.Add("notApplyToAll", true);
                            values.Add("updateSlider", true);
                            values.Add("notRemove", true);

                            Command getConfig = new Command(CommandType.SetBandConfiguration, values);
                            getConfig.TypeChange = TypeChangeEnum.BandGainChange;
                            Connector.GetInstance().sendCommand(getConfig);
                        }
                        // Shifting right moves the next channel's bit into position 0, in step
                        // with the index.
                        channelMask >>= 1;
                        index++;
                    }
                }
            }
        }
    }
}
