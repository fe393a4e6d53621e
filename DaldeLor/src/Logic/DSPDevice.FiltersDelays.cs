/*
 * Pushes crossover-filter and delay edits for the device's channels, taking one of two paths
 * depending on Connector.Connected(). When connected, each method builds option dictionaries and
 * sends Command objects through Connector.GetInstance(), without writing the local model. When
 * disconnected, it writes the new value into the Filter or Channel objects, passes filter edits to
 * linked channels through applyChangeToAllLinkedChannelOf, and raises changeEvent. Filter methods
 * build a 15-value coefficient array, either a fixed bypass pattern or the result of
 * FilterType.getFilterCoeffs. They split it into three five-value blocks and send one
 * SetxOverConfiguration command per block, tagged bench 0, 1 and 2. Delay methods send an
 * eight-slot array indexed by ChannelTag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Connection;
using xOver = DaldeLor.Logic.Filters.xOver;

namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        /// <summary>
        /// Sets or clears bypass on a filter of currentChannel. When connected, the coefficients
        /// follow the bypass argument rather than filter.Bypass, and filter.Bypass itself is not
        /// written in this branch. When disconnected, the flag is stored and linked channels are
        /// updated before the event fires.
        /// </summary>
        public void changeBypassFilter(Filters.Filter filter, bool bypass)
        {
            if (Connector.Connected())
            {
                double[] coeffs;
                // Bypass coefficient set: fifteen zeros with a 1 at positions 2, 7 and 12. After
                // the split below, that is the third slot of each five-value block.
                if (bypass)
                {
                    Console.WriteLine("Manda in BYPASS");
                    coeffs = new double[15];

                    for (int i = 0; i < coeffs.Count(); i++)
                    {
                        coeffs[i] = 0;
                    }

                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    xOver.FilterType type = filter.CurrentType;
                    // When not bypassed, the coefficients come from the filter's current type
                    // using its stored Fc and Slope.
                    coeffs = type.getFilterCoeffs(filter, filter.Fc, filter.Slope);
                }

                //ParseCoeffs
                double[] coeffs_0 = new double[5];
                double[] coeffs_1 = new double[5];
                double[] coeffs_2 = new double[5];

                // Splits coeffs into three blocks: indices 0–4 go to coeffs_0, 5–9 to coeffs_1
                // (shifted by 5), and 10–14 to coeffs_2 (shifted by 10). Entries past index 14 are
                // dropped. If coeffs is shorter than 15, the unfilled slots stay 0; for example, a
                // 12-value array fills coeffs_2[0] and coeffs_2[1] and leaves coeffs_2[2..4] at 0.
                for (int i = 0; i < coeffs.Length; i++)
                {
                    if (i >= 00 && !(i > 04))
                    {
                        coeffs_0[i] = coeffs[i];
                        continue;
                    }

                    if (i >= 05 && !(i > 09))
                    {
                        coeffs_1[i - 5] = coeffs[i];
                        continue;
                    }

                    if (i >= 10 && !(i > 14))
                    {
                        coeffs_2[i - 10] = coeffs[i];
                        continue;
                    }
                }

                // Computed once and shared by all three commands, so every block targets the same
                // set of channels.
                int channelMask = getChannelMask(currentChannel);

                // Options for block 0. The three dictionaries differ only in coeffs and bench;
                // slot is always 0, and both channel and headerCh carry currentChannel.
                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>
                {
                    { "bypass", Convert.ToInt32(bypass)},
                    { "filter", filter },
                    { "channel", currentChannel },
                    { "slot", 0 },
                    { "coeffs", coeffs_0 },
                    { "headerCh", currentChannel },
                    { "fc", filter.Fc },
                    { "slope", filter.Slope },
                    { "channelMask", channelMask },
                    { "bench", 0 },
                    { "slopeValue", filter.Slope/6 },
                    { "fcValue", Filters.Filter.StepForFc(filter.Fc) },
                    { "type", filter.CurrentType}
                };

                // Each block is sent as its own SetxOverConfiguration command tagged
                // FilterBypassChange, in bench order 0, 1, 2.
                Command cmd = new Command(CommandType.SetxOverConfiguration, options);
                cmd.TypeChange = TypeChangeEnum.FilterBypassChange;
                Connector.GetInstance().sendCommand(cmd);

                // Block 1 carries coefficients 5–9; otherwise it is identical to the block 0
                // options.
                Dictionary<string, dynamic> options1 = new Dictionary<string, dynamic>
                {
                    { "bypass", Convert.ToInt32(bypass)},
                    { "filter", filter },
                    { "channel", currentChannel },
                    { "slot", 0 },
                    { "coeffs", coeffs_1 },
                    { "headerCh", currentChannel },
                    { "fc", filter.Fc },
                    { "slope", filter.Slope },
                    { "channelMask", channelMask },
                    { "bench", 1 },
                    { "slopeValue", filter.Slope/6 },
                    { "fcValue", Filters.Filter.StepForFc(filter.Fc) },
                    { "type", filter.CurrentType}
                };

                Command cmd1 = new Command(CommandType.SetxOverConfiguration, options1);
                cmd1.TypeChange = TypeChangeEnum.FilterBypassChange;
                Connector.GetInstance().sendCommand(cmd1);

                // Block 2 carries coefficients 10–14.
                Dictionary<string, dynamic> options2 = new Dictionary<string, dynamic>
                {
                    { "bypass", Convert.ToInt32(bypass)},
                    { "filter", filter },
                    { "channel", currentChannel },
                    { "slot", 0 },
                    { "coeffs", coeffs_2 },
                    { "headerCh", currentChannel },
                    { "fc", filter.Fc },
                    { "slope", filter.Slope },
                    { "channelMask", channelMask },
                    { "bench", 2 },
                    { "slopeValue", filter.Slope/6 },
                    { "fcValue", Filters.Filter.StepForFc(filter.Fc) },
                    { "type", filter.CurrentType}
                };

                Command cmd2 = new Command(CommandType.SetxOverConfiguration, options2);
                cmd2.TypeChange = TypeChangeEnum.FilterBypassChange;
                Connector.GetInstance().sendCommand(cmd2);
            }
            else
            {
                // Offline path: only the model is updated. Linked channels of currentChannel
                // receive the new flag before listeners are notified, so handlers see the
                // propagated state.
                filter.Bypass = bypass;
                applyChangeToAllLinkedChannelOf(currentChannel);
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.FilterBypassChange, null);
            }
        }

        /// <summary>
        /// Switches a filter's response type. Coefficients are computed with the type argument, but
        /// bypass still comes from filter.Bypass, so a bypassed filter sends the fixed bypass set
        /// whatever type is chosen. Unlike changeBypassFilter, the options carry no fc or slope
        /// keys.
        /// </summary>
        public void changeFilterType(Filters.Filter filter, xOver.FilterType type)
        {
            if (Connector.Connected())
            {
                double[] coeffs;
                if (filter.Bypass)
                {
                    coeffs = new double[15];

                    for (int i = 0; i < 15; i++)
                    {
                        coeffs[i] = 0;
                    }

                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    // Uses the requested type rather than filter.CurrentType, which this branch
                    // leaves unchanged.
                    coeffs = type.getFilterCoeffs(filter, filter.Fc, filter.Slope);
                }

                //ParseCoeffs
                double[] coeffs_0 = new double[5];
                double[] coeffs_1 = new double[5];
                double[] coeffs_2 = new double[5];
                for (int i = 0; i < coeffs.Length; i++)
                {
                    if (i >= 00 && !(i > 04))
                    {
                        coeffs_0[i] = coeffs[i];
                        continue;
                    }

                    if (i >= 05 && !(i > 09))
                    {
                        coeffs_1[i - 5] = coeffs[i];
                        continue;
                    }

                    if (i >= 10 && !(i > 14))
                    {
                        coeffs_2[i - 10] = coeffs[i];
                        continue;
                    }
                }

                int channelMask = getChannelMask(currentChannel);

                // Here type is the new type, while bypass reflects the filter's stored flag.
                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>
                {
                    { "filter", filter },
                    { "channel", currentChannel },
                    { "slot", 0 },
                    { "coeffs",coeffs_0  },
                    { "headerCh", currentChannel },
                    { "bypass",Convert.ToInt32(filter.Bypass)  },
                    { "channelMask", channelMask },
                    { "bench", 0 },
                    { "slopeValue", filter.Slope/6 },
                    { "fcValue", Filters.Filter.StepForFc(filter.Fc) },
                    { "type", type}
                };

                // Tagged FilterTypeChange; the three blocks go out in bench order 0, 1, 2.
                Command cmd = new Command(CommandType.SetxOverConfiguration, options);
                cmd.TypeChange = TypeChangeEnum.FilterTypeChange;
                Connector.GetInstance().sendCommand(cmd);

                Dictionary<string, dynamic> options1 = new Dictionary<string, dynamic>
                {
                    { "filter", filter },
                    { "channel", currentChannel },
                    { "slot", 0 },
                    { "coeffs",coeffs_1  },
                    { "headerCh", currentChannel },
                    { "bypass",Convert.ToInt32(filter.Bypass)  },
                    { "channelMask", channelMask },
                    { "bench", 1 },
                    { "slopeValue", filter.Slope/6 },
                    { "fcValue", Filters.Filter.StepForFc(filter.Fc) },
                    { "type", type}
                };

                Command cmd1 = new Command(CommandType.SetxOverConfiguration, options1);
                cmd1.TypeChange = TypeChangeEnum.FilterTypeChange;
                Connector.GetInstance().sendCommand(cmd1);

                Dictionary<string, dynamic> options2 = new Dictionary<string, dynamic>
                {
                    { "filter", filter },
                    { "channel", currentChannel },
                    { "slot", 0 },
                    { "coeffs",coeffs_2  },
                    { "headerCh", currentChannel },
                    { "bypass",Convert.ToInt32(filter.Bypass)  },
                    { "channelMask", channelMask },
                    { "bench", 2 },
                    { "slopeValue", filter.Slope/6 },
                    { "fcValue", Filters.Filter.StepForFc(filter.Fc) },
                    { "type", type}
                };

                Command cmd2 = new Command(CommandType.SetxOverConfiguration, options2);
                cmd2.TypeChange = TypeChangeEnum.FilterTypeChange;
                Connector.GetInstance().sendCommand(cmd2);
            }
            else
            {
                // Offline: store the type, copy it to linked channels, then notify listeners.
                filter.CurrentType = type;
                applyChangeToAllLinkedChannelOf(currentChannel);
                changeEvent?.Invoke(this, TypeChangeEnum.FilterTypeChange, null);
            }

        }

        /// <summary>
        /// Changes the cut-off of currentChannel's low-pass or high-pass filter. The caller's
        /// options are copied into each command dictionary and then extended with Add. They must
        /// therefore not already hold any of the keys added below, because Dictionary.Add throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        public void changeFilterCutOff(int fc, xOverEnum filterTypeEnum, Dictionary<string, object> options)
        {

            if (Connector.Connected())
            {
                double[] coeffs;

                Filters.Filter currFilter = null;
                // filterTypeEnum must be LowPassFilter or HighPassFilter. Any other value leaves
                // currFilter null, and reading CurrentType then throws NullReferenceException.
                switch (filterTypeEnum)
                {
                    case xOverEnum.LowPassFilter:
                        currFilter = currentChannel.LowPassFilter;
                        break;
                    case xOverEnum.HighPassFilter:
                        currFilter = currentChannel.HighPassFilter;
                        break;
                }

                xOver.FilterType type = currFilter.CurrentType;

                // The bypass pattern is chosen from the filter's stored flag, so a bypassed filter
                // sends the same fixed set whatever fc is requested.
                if (currFilter.Bypass)
                {
                    coeffs = new double[15];

                    for (int i = 0; i < 15; i++)
                    {
                        coeffs[i] = 0;
                    }

                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    // Coefficients are computed for the new fc while currFilter.Fc still holds the
                    // old value; the connected branch never writes fc into the filter.
                    coeffs = type.getFilterCoeffs(currFilter, fc, currFilter.Slope);
                }

                //ParseCoeffs
                double[] coeffs_0 = new double[5];
                double[] coeffs_1 = new double[5];
                double[] coeffs_2 = new double[5];
                for (int i = 0; i < coeffs.Length; i++)
                {
                    if (i >= 00 && !(i > 04))
                    {
                        coeffs_0[i] = coeffs[i];
                        continue;
                    }

                    if (i >= 05 && !(i > 09))
                    {
                        coeffs_1[i - 5] = coeffs[i];
                        continue;
                    }

                    if (i >= 10 && !(i > 14))
                    {
                        coeffs_2[i - 10] = coeffs[i];
                        continue;
                    }
                }

                // One mask shared by all three blocks.
                int channelMask = getChannelMask(currentChannel);

                //bench
                Dictionary<string, dynamic> opzioni = new Dictionary<string, dynamic>(options);
                opzioni.Add("filter", currFilter);
                opzioni.Add("channel", currentChannel);
                opzioni.Add("slot", 0);
                opzioni.Add("coeffs", coeffs_0);
                opzioni.Add("headerCh", currentChannel);
                opzioni.Add("fc", fc);
                opzioni.Add("bypass", Convert.ToInt32(currFilter.Bypass));
                opzioni.Add("channelMask", channelMask);
                opzioni.Add("bench", 0);
                opzioni.Add("slopeValue", currFilter.Slope / 6);
                // fcValue is also derived from the new fc, so the coefficients and this value both
                // describe the requested cut-off.
                opzioni.Add("fcValue", Filters.Filter.StepForFc(fc));
                opzioni.Add("type", type);

                // Tagged CutoffChange; blocks are sent in order 0, 1, 2.
                Command cmd = new Command(CommandType.SetxOverConfiguration, opzioni);
                cmd.TypeChange = TypeChangeEnum.CutoffChange;
                Connector.GetInstance().sendCommand(cmd);

                Dictionary<string, dynamic> opzioni1 = new Dictionary<string, dynamic>(options);
                opzioni1.Add("filter", currFilter);
                opzioni1.Add("channel", currentChannel);
                opzioni1.Add("slot", 0);
                opzioni1.Add("coeffs", coeffs_1);
                opzioni1.Add("headerCh", currentChannel);
                opzioni1.Add("fc", fc);
                opzioni1.Add("bypass", Convert.ToInt32(currFilter.Bypass));
                opzioni1.Add("channelMask", channelMask);
                opzioni1.Add("bench", 1);
                opzioni1.Add("slopeValue", currFilter.Slope / 6);
                opzioni1.Add("fcValue", Filters.Filter.StepForFc(fc));
                opzioni1.Add("type", type);

                Command cmd1 = new Command(CommandType.SetxOverConfiguration, opzioni1);
                cmd1.TypeChange = TypeChangeEnum.CutoffChange;
                Connector.GetInstance().sendCommand(cmd1);

                Dictionary<string, dynamic> opzioni2 = new Dictionary<string, dynamic>(options);
                opzioni2.Add("filter", currFilter);
                opzioni2.Add("channel", currentChannel);
                opzioni2.Add("slot", 0);
                opzioni2.Add("coeffs", coeffs_2);
                opzioni2.Add("headerCh", currentChannel);
                opzioni2.Add("fc", fc);
                opzioni2.Add("bypass", Convert.ToInt32(currFilter.Bypass));
                opzioni2.Add("channelMask", channelMask);
                opzioni2.Add("bench", 2);
                opzioni2.Add("slopeValue", currFilter.Slope / 6);
                opzioni2.Add("fcValue", Filters.Filter.StepForFc(fc));
                opzioni2.Add("type", type);

                Command cmd2 = new Command(CommandType.SetxOverConfiguration, opzioni2);
                cmd2.TypeChange = TypeChangeEnum.CutoffChange;
                Connector.GetInstance().sendCommand(cmd2);

            }
            else
            {
                // Offline: write fc into the chosen filter. An unmatched filterTypeEnum falls
                // through the switch and changes nothing, yet linked channels are still synced and
                // the event still fires.
                switch (filterTypeEnum)
                {
                    case xOverEnum.LowPassFilter:
                        currentChannel.LowPassFilter.Fc = fc;
                        break;
                    case xOverEnum.HighPassFilter:
                        currentChannel.HighPassFilter.Fc = fc;
                        break;
                }
                applyChangeToAllLinkedChannelOf(currentChannel);
                // A fresh copy of the caller's options travels with the event, so handlers do not
                // share the caller's dictionary instance.
                Dictionary<string, dynamic> opearation = new Dictionary<string, dynamic>(options);
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.CutoffChange, opearation);
            }
        }

        /// <summary>
        /// Same flow as changeFilterCutOff, but for slope. Coefficients and slopeValue use the new
        /// slope with the filter's stored Fc, and the offline branch writes slope into the chosen
        /// filter before syncing linked channels.
        /// </summary>
        public void changeFilterSlope(int slope, xOverEnum filterTypeEnum, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                double[] coeffs;

                Filters.Filter currFilter = null;
                // Same selection rule as the cut-off method: only LowPassFilter and HighPassFilter
                // give a filter; anything else leaves currFilter null.
                switch (filterTypeEnum)
                {
                    case xOverEnum.LowPassFilter:
                        currFilter = currentChannel.LowPassFilter;
                        break;
                    case xOverEnum.HighPassFilter:
                        currFilter = currentChannel.HighPassFilter;
                        break;
                }

                xOver.FilterType type = currFilter.CurrentType;


                if (currFilter.Bypass)
                {
                    coeffs = new double[15];

                    for (int i = 0; i < 15; i++)
                    {
                        coeffs[i] = 0;
                    }

                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    // New slope combined with the stored Fc.
                    coeffs = type.getFilterCoeffs(currFilter, currFilter.Fc, slope);
                }

                //ParseCoeffs
                double[] coeffs_0 = new double[5];
                double[] coeffs_1 = new double[5];
                double[] coeffs_2 = new double[5];
                for (int i = 0; i < coeffs.Length; i++)
                {
                    if (i >= 00 && !(i > 04))
                    {
                        coeffs_0[i] = coeffs[i];
                        continue;
                    }

                    if (i >= 05 && !(i > 09))
                    {
                        coeffs_1[i - 5] = coeffs[i];
                        continue;
                    }

                    if (i >= 10 && !(i > 14))
                    {
                        coeffs_2[i - 10] = coeffs[i];
                        continue;
                    }
                }

                int channelMask = getChannelMask(currentChannel);

                //bench
                Dictionary<string, dynamic> opzioni = new Dictionary<string, dynamic>(option);
                opzioni.Add("filter", currFilter);
                opzioni.Add("channel", currentChannel);
                opzioni.Add("slot", 0);
                opzioni.Add("coeffs", coeffs_0);
                opzioni.Add("headerCh", currentChannel);
                // Unlike the type and bypass methods, this options set carries the new slope but
                // no fc key.
                opzioni.Add("slope", slope);
                opzioni.Add("bypass", Convert.ToInt32(currFilter.Bypass));
                opzioni.Add("channelMask", channelMask);
                opzioni.Add("bench", 0);
                // Integer division: a slope of 24 gives 4, and 15 gives 2 because the remainder is
                // dropped.
                opzioni.Add("slopeValue", slope / 6);
                opzioni.Add("fcValue", Filters.Filter.StepForFc(currFilter.Fc));
                opzioni.Add("type", type);

                // Tagged SlopeChange; blocks go out in order 0, 1, 2.
                Command cmd = new Command(CommandType.SetxOverConfiguration, opzioni);
                cmd.TypeChange = TypeChangeEnum.SlopeChange;
                Connector.GetInstance().sendCommand(cmd);

                Dictionary<string, dynamic> opzioni1 = new Dictionary<string, dynamic>(option);
                opzioni1.Add("filter", currFilter);
                opzioni1.Add("channel", currentChannel);
                opzioni1.Add("slot", 0);
                opzioni1.Add("coeffs", coeffs_1);
                opzioni1.Add("headerCh", currentChannel);
                opzioni1.Add("slope", slope);
                opzioni1.Add("bypass", Convert.ToInt32(currFilter.Bypass));
                opzioni1.Add("channelMask", channelMask);
                opzioni1.Add("bench", 1);
                opzioni1.Add("slopeValue", slope / 6);
                opzioni1.Add("fcValue", Filters.Filter.StepForFc(currFilter.Fc));
                opzioni1.Add("type", type);

                Command cmd1 = new Command(CommandType.SetxOverConfiguration, opzioni1);
                cmd1.TypeChange = TypeChangeEnum.SlopeChange;
                Connector.GetInstance().sendCommand(cmd1);

                Dictionary<string, dynamic> opzioni2 = new Dictionary<string, dynamic>(option);
                opzioni2.Add("filter", currFilter);
                opzioni2.Add("channel", currentChannel);
                opzioni2.Add("slot", 0);
                opzioni2.Add("coeffs", coeffs_2);
                opzioni2.Add("headerCh", currentChannel);
                opzioni2.Add("slope", slope);
                opzioni2.Add("bypass", Convert.ToInt32(currFilter.Bypass));
                opzioni2.Add("channelMask", channelMask);
                opzioni2.Add("bench", 2);
                opzioni2.Add("slopeValue", slope / 6);
                opzioni2.Add("fcValue", Filters.Filter.StepForFc(currFilter.Fc));
                opzioni2.Add("type", type);

                Command cmd2 = new Command(CommandType.SetxOverConfiguration, opzioni2);
                cmd2.TypeChange = TypeChangeEnum.SlopeChange;
                Connector.GetInstance().sendCommand(cmd2);
            }
            else
            {
                // The offline branch selects the filter the same way, so the same null rule
                // applies for an unmatched filterTypeEnum.
                Filters.Filter currFilter = null;
                switch (filterTypeEnum)
                {
                    case xOverEnum.LowPassFilter:
                        currFilter = currentChannel.LowPassFilter;
                        break;
                    case xOverEnum.HighPassFilter:
                        currFilter = currentChannel.HighPassFilter;
                        break;
                }
                xOver.FilterType type = currFilter.CurrentType;

                double[] coeffs;
                if (currFilter.Bypass)
                {
                    coeffs = new double[15];

                    for (int i = 0; i < 15; i++)
                    {
                        coeffs[i] = 0;
                    }

                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    coeffs = type.getFilterCoeffs(currFilter, currFilter.Fc, slope);
                }

                // The slope is written into the live channel filter; linked channels then receive
                // it through applyChangeToAllLinkedChannelOf.
                switch (filterTypeEnum)
                {
                    case xOverEnum.LowPassFilter:
                        currentChannel.LowPassFilter.Slope = slope;
                        break;
                    case xOverEnum.HighPassFilter:
                        currentChannel.HighPassFilter.Slope = slope;
                        break;
                }
                applyChangeToAllLinkedChannelOf(currentChannel);
                // A copy of the caller's options goes with the event.
                Dictionary<string, dynamic> opearation = new Dictionary<string, dynamic>(option);
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.SlopeChange, opearation);
            }
        }

        /// <summary>
        /// Turns delay bypass on or off for one channel. The device command carries the bypass
        /// state of every channel, not just the target, so the array is rebuilt from the model on
        /// each call.
        /// </summary>
        public void changeDelayBypass(Channels.Channel channel, bool bypass)
        {
            Console.WriteLine("bypassa delay canale " + channel.ChannelTag + " valore " + bypass);
            if (Connector.Connected())
            {
                // Eight slots indexed by ChannelTag. Every ChannelTag must be in 0–7 or the writes
                // below throw IndexOutOfRangeException; slots with no matching channel stay 0.
                int[] configuration = new int[8];

                foreach (Channels.Channel singleChannel in this.channels)
                {
                    // Take a snapshot of the model state first, then overwrite the target's slot
                    // with the requested value. Reversing these steps would lose the change.
                    configuration[singleChannel.ChannelTag] = singleChannel.BypassDelay ? 1 : 0;
                }
                configuration[channel.ChannelTag] = bypass ? 1 : 0;

                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>();
                options.Add("configuration", configuration);
                options.Add("channel", channel);
                options.Add("slot", 0);
                options.Add("bypass", bypass);

                Command cmd = new Command(CommandType.SetChannelDelayBypass, options);
                cmd.TypeChange = TypeChangeEnum.DelayBypassChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline: only the target channel's flag changes, with no linked-channel
                // propagation and null event options.
                channel.BypassDelay = bypass;
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.DelayBypassChange, null);
            }
        }

        /// <summary>
        /// Sets the delays of all channels at once. When connected, the whole delays array is sent
        /// as configuration with kGlobalChange set; when offline, delays[i] is written to
        /// channels[i].
        /// </summary>
        public void changeDelayForAllChannel(ushort[] delays, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                // Copy of the caller's options, extended with Add, so the caller must not already
                // supply configuration, kGlobalChange or slot.
                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>(option);
                options.Add("configuration", delays);
                options.Add("kGlobalChange", true);

                options.Add("slot", 0);
                // Indexer assignment rather than Add, so a caller-supplied updateSlider is
                // overwritten instead of throwing.
                options["updateSlider"] = true;
                Command cmd = new Command(CommandType.SetChannelDelay, options);
                cmd.TypeChange = TypeChangeEnum.DelayChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // delays is matched to channels by list position, not by ChannelTag. A shorter
                // delays array leaves the remaining channels unchanged.
                for (int i = 0; i < delays.Length; i++)
                {
                    ushort delay = delays[i];
                    Channels.Channel channel = (Channels.Channel)channels[i];
                    channel.Delay = delay;
                }

                // updateSlider is true for the all-channel change, whereas the single-channel
                // methods set it to false.
                Dictionary<string, dynamic> opzioni = new Dictionary<string, dynamic>(option);
                opzioni["updateSlider"] = true;
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.DelayChange, opzioni);
            }
        }

        /// <summary>
        /// Same flow as changeDelayForAllChannel, but for the FreeDelay value and the
        /// SetChannelFreeDelay command.
        /// </summary>
        public void changeFreeDelayForAllChannel(ushort[] delays, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>(option);
                options.Add("configuration", delays);
                options.Add("kGlobalChange", true);

                options.Add("slot", 0);
                options["updateSlider"] = true;
                Command cmd = new Command(CommandType.SetChannelFreeDelay, options);
                cmd.TypeChange = TypeChangeEnum.DelayFreeChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline: written by list position into FreeDelay.
                for (int i = 0; i < delays.Length; i++)
                {
                    ushort delay = delays[i];
                    Channels.Channel channel = (Channels.Channel)channels[i];
                    channel.FreeDelay = delay;
                }

                Dictionary<string, dynamic> opzioni = new Dictionary<string, dynamic>(option);
                opzioni["updateSlider"] = true;
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.DelayFreeChange, opzioni);
            }
        }

        /// <summary>
        /// Changes one channel's delay. The command carries all eight delays, taken from the model
        /// with the target's slot overridden, plus the channel itself and the raw int delay.
        /// </summary>
        public void changeChannelDelay(Channels.Channel aChannel, int delay, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                ushort[] configuration = new ushort[8];
                foreach (Channels.Channel singleChannel in this.channels)
                {
                    configuration[singleChannel.ChannelTag] = (ushort)singleChannel.Delay;
                }
                // Narrowing the int to ushort keeps the low 16 bits in the default unchecked
                // context: 70000 becomes 4464 and -1 becomes 65535.
                configuration[aChannel.ChannelTag] = (ushort)delay;
                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>(option);
                options.Add("configuration", configuration);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                // The unconverted int delay travels alongside the array under the delay key.
                options.Add("delay", delay);
                Command cmd = new Command(CommandType.SetChannelDelay, options);
                cmd.TypeChange = TypeChangeEnum.DelayChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline: no narrowing happens here; the int is stored as given.
                aChannel.Delay = delay;

                Dictionary<string, dynamic> opzioni = new Dictionary<string, dynamic>(option);
                // updateSlider false marks a single-channel edit and overwrites any value the
                // caller supplied.
                opzioni["updateSlider"] = false;
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.DelayChange, opzioni);
            }
        }

        /// <summary>
        /// Free-delay counterpart of changeChannelDelay: it reads FreeDelay for the other channels
        /// and sends SetChannelFreeDelay.
        /// </summary>
        public void changeChannelFreeDelay(Channels.Channel aChannel, int delay, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                ushort[] configuration = new ushort[8];
                foreach (Channels.Channel singleChannel in this.channels)
                {
                    configuration[singleChannel.ChannelTag] = (ushort)singleChannel.FreeDelay;
                }
                // The same ushort narrowing applies here as in changeChannelDelay.
                configuration[aChannel.ChannelTag] = (ushort)delay;
                Dictionary<string, dynamic> options = new Dictionary<string, dynamic>(option);
                options.Add("configuration", configuration);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("delay", delay);
                Command cmd = new Command(CommandType.SetChannelFreeDelay, options);
                cmd.TypeChange = TypeChangeEnum.DelayFreeChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline stores the int directly and notifies with updateSlider set to false.
                aChannel.FreeDelay = delay;

                Dictionary<string, dynamic> opzioni = new Dictionary<string, dynamic>(option);
                opzioni["updateSlider"] = false;
                //OnChange Event
                changeEvent?.Invoke(this, TypeChangeEnum.DelayFreeChange, opzioni);
            }
        }
    }
}
