/*
 * Pushes output-stage edits for the device's channels: phase, output level, output routing,
 * parametric EQ bands and EQ bypass. As elsewhere, each method branches on Connector.Connected().
 * When connected, it builds an option dictionary, often with an eight-slot configuration array
 * indexed by ChannelTag, and sends a Command through the Connector singleton. When disconnected,
 * it writes the model and raises changeEvent. Output level and EQ gain are linked edits: the
 * difference between the new and old value is added to other channels and clamped. Band
 * coefficients come from ParametricEq.ComputeParametricCoeffs, using a centre frequency of Fo
 * shifted by delta percent.
 */
using System;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters.EQs;
using System.Collections.Generic;
using DaldeLor.Logic.Connection;
using System.Collections;


namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        #region Public Methods
        

        /// <summary>
        /// Sets every channel's phase from phases. When connected, the array is sent whole as
        /// configuration with kGlobalChange. When offline, values are assigned and the event
        /// carries null options.
        /// </summary>
        public void changePhaseForAllChannel(int[] phases, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                var source = new Dictionary<string, object>
                {
                    { "configuration", phases },
                    { "kGlobalChange", true },
                    { "slot", 0 }
                };

                var command = new Command(CommandType.SetChannelPhase, source);

                command.TypeChange = TypeChangeEnum.PhaseChange;
                 
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                // Matched by position in channels, not by ChannelTag; a shorter phases array
                // leaves later channels unchanged.
                for (int i = 0; i < phases.Length; i++)
                {
                    int p = phases[i];
                    var c = (Channel)channels[i];
                    c.Phase = p;
                }
                changeEvent?.Invoke(this, TypeChangeEnum.PhaseChange, null);
            }
           
        }

        /// <summary>
        /// Changes one channel's phase. The command carries all eight phases with the target's slot
        /// overridden, so the device receives a full set each time.
        /// </summary>
        public void changeChannelPhase(Channel aChannel, int phase)
        {
            if (Connector.Connected())
            {
                // Every ChannelTag must be in 0–7; slots with no matching channel stay 0.
                int[] arr = new int[8];

                foreach (Channel c in channels)
                {
                    arr[c.ChannelTag] = c.Phase;
                }

                arr[aChannel.ChannelTag] = phase;
                var source = new Dictionary<string, object>();
                source.Add("configuration", arr);
                source.Add("channel", aChannel);
                source.Add("slot", 0);
                source.Add("phase", phase);
                var command = new Command(CommandType.SetChannelPhase, source);

                command.TypeChange = TypeChangeEnum.PhaseChange;
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                // Offline: only this channel changes; phase has no linked-channel propagation.
                aChannel.Phase = phase;
                changeEvent?.Invoke(this, TypeChangeEnum.PhaseChange, null);
            }
           
        }

        /// <summary>
        /// Sets a channel's output level and shifts linked channels by the same difference,
        /// clamping each to the range -60 to 0. Example: if the target moves from -10 to -4, diff
        /// is 6. A linked channel at -20 becomes -14, and one at -3 would reach 3 and is clamped to
        /// 0.
        /// </summary>
        public void changeChannelOutputLevel(Channel aChannel, int value, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                // diff is taken before anything changes. It is the offset applied to linked
                // channels, and it is also sent as kLinkDeltaValue.
                int diff = value - aChannel.OutputLevel;
                int[] arr = new int[8];

                foreach (Channel c in channels)
                {
                    arr[c.ChannelTag] = c.OutputLevel;
                }

                // The target gets value unclamped; only linked channels are limited.
                arr[aChannel.ChannelTag] = value;
                // Walk forward along NextChannel until null, then backward along PreviousChannel,
                // so channels on both sides of the target in the link chain are covered. The
                // aChannel check skips the target if the chain reaches it.
                var sendTo = aChannel.NextChannel;

                while (sendTo != null)
                {
                    if (sendTo != aChannel)
                    {
                        int calculatedValue = sendTo.OutputLevel;
                        
                        // The clamp applies to the sum: below -60 pins to -60, above 0 pins to 0,
                        // otherwise diff is added to the current level.
                        if (sendTo.OutputLevel + diff < -60)
                            calculatedValue = -60;
                        else if (sendTo.OutputLevel + diff > 0)
                            calculatedValue = 0;
                        else
                            calculatedValue += diff;

                        arr[sendTo.ChannelTag] = calculatedValue;
                        
                    }
                    sendTo = sendTo.NextChannel;
                }

                sendTo = aChannel.PreviousChannel;

                while (sendTo != null)
                {
                    if (sendTo != aChannel)
                    {
                        int calculatedValue = sendTo.OutputLevel;

                        if (sendTo.OutputLevel + diff < -60)
                            calculatedValue = -60;
                        else if (sendTo.OutputLevel + diff > 0)
                            calculatedValue = 0;
                        else
                            calculatedValue += diff;

                        arr[sendTo.ChannelTag] = calculatedValue; 
                    }
                    sendTo = sendTo.PreviousChannel;
                }

                // Connected: the model is not changed. The proposed levels, the requested value
                // and diff go to the device in one SetChannelOutputLevel command built on a copy
                // of the caller's options.
                var source = new Dictionary<string, object>(option);
                source.Add("configuration", arr);
                source.Add("channel", aChannel);
                source.Add("slot", 0);
                source.Add("output", value);
                source.Add("kLinkDeltaValue", diff);
                var command = new Command(CommandType.SetChannelOutputLevel, source);

                command.TypeChange = TypeChangeEnum.ChannelOutputLevelChange;
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                // Offline mirrors the connected computation but writes the clamped levels directly
                // into the linked channels.
                int diff = value - aChannel.OutputLevel;
                var sendTo = aChannel.NextChannel;

                while (sendTo != null)
                {
                    if (sendTo != aChannel)
                    {
                        if (sendTo.OutputLevel + diff < -60)
                            sendTo.OutputLevel = -60;
                        else if (sendTo.OutputLevel + diff > 0)
                            sendTo.OutputLevel = 0;
                        else
                            sendTo.OutputLevel += diff;
                    }
                    sendTo = sendTo.NextChannel;
                }

                sendTo = aChannel.PreviousChannel;

                while (sendTo != null)
                {
                    if (sendTo != aChannel)
                    {
                        if (sendTo.OutputLevel + diff < -60)
                            sendTo.OutputLevel = -60;
                        else if (sendTo.OutputLevel + diff > 0)
                            sendTo.OutputLevel = 0;
                        else
                            sendTo.OutputLevel += diff;
                    }
                    sendTo = sendTo.PreviousChannel;
                }
                // The target is written last; diff was computed before the loops, so this order
                // does not affect the offset.
                aChannel.OutputLevel = value;
                var option1=new Dictionary<string, object>(option);
                changeEvent?.Invoke(this, TypeChangeEnum.ChannelOutputLevelChange, option1);
            }
        }

        /// <summary>
        /// Sets the free output level of one channel only, with no linked-channel shift and no
        /// clamping.
        /// </summary>
        public void changeChannelFreeOutputLevel(Channel aChannel, int value, Dictionary<string, object> option)
        {
            if (Connector.Connected())
            {
                // Eight-slot snapshot of every channel's FreeOutputLevel with the target
                // overridden.
                int[] arr = new int[8];

                foreach (Channel c in channels)
                {
                    arr[c.ChannelTag] = c.FreeOutputLevel;
                }

                arr[aChannel.ChannelTag] = value;
                var source = new Dictionary<string, object>(option);                
                source.Add("configuration", arr);
                source.Add("channel", aChannel);
                source.Add("slot", 0);
                source.Add("output",value);
                var command = new Command(CommandType.SetChannelFreeOutputLevel, source);

                command.TypeChange = TypeChangeEnum.ChannelFreeOutputLevelChange;
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                aChannel.FreeOutputLevel = value;
                var option1 = new Dictionary<string, object>(option);
                changeEvent?.Invoke(this, TypeChangeEnum.ChannelFreeOutputLevelChange, option1);
            }
           
        }

        /// <summary>
        /// Changes a channel's output type. The configuration array carries each channel's
        /// OutputChannelType as its integer enum value, while the output key carries the enum
        /// itself.
        /// </summary>
        public void changeChannelOutput(Channel aChannel, OutputChannelEnum type)
        {
            if (Connector.Connected())
            {
                int[] arr = new int[8];
                
                foreach (Channel c in channels)
                {
                    arr[c.ChannelTag] = (int)c.OutputChannelType;
                }

                arr[aChannel.ChannelTag] = (int)type;
                var source = new Dictionary<string, object>();

                source.Add("configuration", arr);
                source.Add("channel", aChannel);
                source.Add("slot", 0);
                source.Add("output",type);
                var command = new Command(CommandType.SetChannelConfiguration, source);

                command.TypeChange = TypeChangeEnum.ChannelOutputChange;
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                aChannel.OutputChannelType = type;
                changeEvent?.Invoke(this, TypeChangeEnum.ChannelOutputChange, null);
            }

        }
        
        /// <summary>
        /// Toggles EQ bypass for one channel, sending the full eight-slot bypass array (1 for
        /// bypassed, 0 otherwise) as SetBandBypass.
        /// </summary>
        public void changeParametricEqBypass(Channel channel, bool bypass)
        {
            if (Connector.Connected())
            {
                int[] arr = new int[8];

                foreach (Channel c in channels)
                {
                    arr[c.ChannelTag] = c.BypassEQs ? 1 : 0;
                }

                arr[channel.ChannelTag] = bypass ? 1 : 0;
                var source = new Dictionary<string, object>();

                source.Add("configuration", arr);
                source.Add("channel", channel);
                source.Add("slot", 0);
                source.Add("bypass", bypass);
                var command = new Command(CommandType.SetBandBypass, source);

                command.TypeChange = TypeChangeEnum.BandBypassChange;
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                channel.BypassEQs = bypass;
                changeEvent?.Invoke(this, TypeChangeEnum.BandBypassChange, null);
            }
        }

        /// <summary>
        /// Edits the gain, centre-frequency offset or Q of one EQ band. A gain edit is linked and
        /// sends one SetBandConfiguration per channel in the channel mask. Centre frequency and Q
        /// send a single command for aChannel with the full mask. Offline, gain is spread along the
        /// NextChannel/PreviousChannel chain, while frequency and Q go through
        /// applyChangeToAllLinkedChannelOf.
        /// </summary>
        public void changeParametricEqParameter(ParametricEq eq, Channel aChannel, double value,
            EqParameter type, Dictionary<string, object> options)
        {

            if (Connector.Connected())
            {
                if (type == EqParameter.Gain)
                {
                    // eq must be in aChannel.Bands, since IndexOf returns -1 otherwise. The same
                    // index selects the band on every other masked channel, so those channels need
                    // at least that many bands.
                    int bandIndex = aChannel.Bands.IndexOf(eq);
                    // chasisMask is kept intact for the kMaskTail key, while originalChasisMask is
                    // consumed by the bit loop below.
                    int chasisMask = getChannelMask(aChannel);
                    int originalChasisMask = getChannelMask(aChannel);
                    int channelIndexer = 0;

                    // value is truncated to int before the difference is taken; for example, 5.8
                    // against a gain of 2 gives diff 3.
                    int diff = (int)value - eq.BandGain;

                    // aChannel's bypass flag is applied to every channel's command, not each
                    // channel's own flag.
                    bool bypassValue = aChannel.BypassEQs;

                    ArrayList newValues = new ArrayList();

                    // Bit k of the mask selects channels[k]. The mask shifts right each step, so
                    // the loop ends when no set bits remain or the channels run out. Example: mask
                    // 5 (binary 101) selects channels[0] and channels[2].
                    while (originalChasisMask > 0 && channelIndexer < channels.Count)
                    {
                        if ((originalChasisMask & 1) == 1)
                        {
                            Channel c = (Channel)channels[channelIndexer];
                            ParametricEq targetEq = c.Bands[bandIndex];
                            int calculatedValue = targetEq.BandGain;

                            // Each masked channel's new gain is its own band gain plus diff,
                            // clamped to -60..20. aChannel, if its bit is set, is treated the same
                            // way.
                            if (targetEq.BandGain + diff < -60)
                                calculatedValue = -60;
                            else if (targetEq.BandGain + diff > 20)
                                calculatedValue = 20;
                            else
                                calculatedValue += diff;

                            Dictionary<string, object> xx = new Dictionary<string, object>();
                            xx.Add("channel",c);
                            xx.Add("eq",targetEq);
                            xx.Add("gainToSend", calculatedValue);
                            newValues.Add(xx);
                        }
                        originalChasisMask >>= 1;
                        channelIndexer++;
                    }

                    // Second pass: one command per collected channel, each carrying the whole
                    // newValues list under channelsNewValue.
                    foreach (Dictionary<string,object> x in newValues)
                    {
                        Channel channelTemp = (Channel)x["channel"];
                        ParametricEq eqTemp = (ParametricEq)x["eq"];
                        int calculatedValueTemp = (int)x["gainToSend"];
                        var connNew = new Dictionary<string, object>(options);
                        connNew.Add("gain", calculatedValueTemp);
                        connNew.Add("qFactor", eqTemp.QFactor);
                        connNew.Add("delta", eqTemp.Delta);
                        connNew.Add("bypass", Convert.ToInt32(bypassValue));
                        connNew.Add("type", type);
                        connNew.Add("kLinkDeltaValue",diff);
                        connNew.Add("channelsNewValue", newValues);
                        connNew.Add("qFactorStep", ParametricEq.StepForQFactor(eqTemp.QFactor));
                        connNew.Add("deltaStep", ParametricEq.StepForDelta(eqTemp.Delta));
                        connNew.Add("gainStep", ParametricEq.StepForGain(calculatedValueTemp));
                       

                        var connNewGain = (int)connNew["gain"];
                        // Centre frequency is Fo shifted by delta percent; for example, Fo 1000
                        // with delta 10 gives 1100.
                        var connNewFcenter = eqTemp.Fo + eqTemp.Fo * (int)connNew["delta"] / 100;
                        var connNewQFactor = (double)connNew["qFactor"];
                        
                        var connNewBypass = bypassValue;
                        // Coefficients are computed per channel from that channel's own Q and
                        // delta, together with its clamped gain.
                        double[] new_coeffs = ParametricEq.ComputeParametricCoeffs((float)connNewGain, (float)connNewFcenter,
                            (float)connNewQFactor, connNewBypass);

                        // Single-bit mask for this channel; for example, ChannelTag 3 gives 8. The
                        // full mask is sent separately as kMaskTail.
                        int connCMask = (int)Math.Pow(2, channelTemp.ChannelTag);

                        // These Add calls assume the caller's options lack channel, headerCh, eq
                        // and the other keys added here; a duplicate throws ArgumentException.
                        connNew.Add("channel", channelTemp);
                        connNew.Add("headerCh", channelTemp);
                        connNew.Add("eq", eqTemp);
                        connNew.Add("coeffs", new_coeffs);
                        connNew.Add("output", calculatedValueTemp);
                        connNew.Add("slot", 0);
                        connNew.Add("channelMask", connCMask);
                        connNew.Add("notApplyToAll", true);
                        connNew.Add("kMaskTail",chasisMask);
                        var commandN = new Command(CommandType.SetBandConfiguration, connNew);
                        commandN.TypeChange = TypeChangeEnum.BandGainChange;
                        Connector.GetInstance().sendCommand(commandN);
                    }
                }
                else
                {
                    // Centre frequency or Q: one command for aChannel only, using getChannelMask's
                    // mask rather than a single bit. Any other EqParameter reaching this point
                    // adds no gain key, and the lookup below throws KeyNotFoundException.
                    var source = new Dictionary<string, object>(options);
                    switch (type)
                    {
                        case EqParameter.CentralFrequency:                                                        
                            source.Add("gain", eq.BandGain);
                            source.Add("qFactor", eq.QFactor);
                            // delta is the new offset, and deltaStep is recomputed from it; gain
                            // and Q keep the band's stored values.
                            source.Add("delta", (int)value);
                            source.Add("qFactorStep", ParametricEq.StepForQFactor(eq.QFactor));
                            source.Add("deltaStep", ParametricEq.StepForDelta((int)value));
                            source.Add("gainStep", ParametricEq.StepForGain(eq.BandGain));
                            break;
                        case EqParameter.QFactor:                            
                            source.Add("gain",eq.BandGain);
                            source.Add("delta",eq.Delta);
                            // value is boxed as a double here, matching the double unboxing of
                            // qFactor below.
                            source.Add("qFactor",value);
                            source.Add("qFactorStep", ParametricEq.StepForQFactor(value));
                            source.Add("deltaStep", ParametricEq.StepForDelta(eq.Delta));
                            source.Add("gainStep", ParametricEq.StepForGain(eq.BandGain));
                            break;
                    }

                    var gain = (int)source["gain"];
                    var fCenter = eq.Fo + eq.Fo * (int)source["delta"] / 100;
                    var qFactor = (double)source["qFactor"];
                    var bypass_cf = aChannel.BypassEQs;
                    // Uses aChannel's EQ bypass flag, unlike the free-band method, which always
                    // passes false.
                    double[] coeffs_cf = ParametricEq.ComputeParametricCoeffs((float)gain, (float)fCenter, (float)qFactor, bypass_cf);

                    source.Add("freq", eq.getCentralFreq());
                    source.Add("channel", aChannel);
                    source.Add("slot", 0);
                    source.Add("eq", eq);   
                    source.Add("coeffs", coeffs_cf);
                    source.Add("headerCh", aChannel);
                    source.Add("bypass", Convert.ToInt32(bypass_cf));
                    int cMask_cf = getChannelMask(aChannel);
                    source.Add("channelMask", cMask_cf);

                    var command = new Command(CommandType.SetBandConfiguration, source);

                    // Frequency and Q edits are also tagged BandGainChange, so listeners receive
                    // all three parameters under one change type.
                    command.TypeChange = TypeChangeEnum.BandGainChange;
                    Connector.GetInstance().sendCommand(command);
                }
            }
            else
            {
                switch (type)
                {
                    case EqParameter.Gain:
                        int bandIndex = aChannel.Bands.IndexOf(eq);
                        int diff = (int)value - eq.BandGain;
                        // Offline gain follows the link chain instead of the channel mask,
                        // clamping each linked band to -60..20 as the connected path does.
                        var channelToSend = aChannel.NextChannel;

                        while (channelToSend!=null)
                        {
                            if (channelToSend != aChannel)
                            {
                                ParametricEq eqToSend = channelToSend.Bands[bandIndex];
                                
                                if (eqToSend.BandGain + diff < -60)
                                    eqToSend.BandGain = -60;
                                else if (eqToSend.BandGain + diff > 20)
                                    eqToSend.BandGain = 20;
                                else
                                    eqToSend.BandGain += diff;
                            }

                            channelToSend = channelToSend.NextChannel;
                        }

                        channelToSend = aChannel.PreviousChannel;

                        while (channelToSend != null)
                        {
                            if (channelToSend != aChannel)
                            {
                                ParametricEq eqToSend = channelToSend.Bands[bandIndex];
                                
                                if (eqToSend.BandGain + diff < -60)
                                    eqToSend.BandGain = -60;
                                else if (eqToSend.BandGain + diff > 20)
                                    eqToSend.BandGain = 20;
                                else
                                    eqToSend.BandGain += diff;
                            }

                            channelToSend = channelToSend.PreviousChannel;
                        }

                        // The edited band gets the truncated value, unclamped.
                        eq.BandGain = (int)value;
                        break;
                    case EqParameter.CentralFrequency:
                        // Frequency and Q are copied to linked channels by
                        // applyChangeToAllLinkedChannelOf rather than shifted by an offset.
                        eq.Delta = (int)value;
                        applyChangeToAllLinkedChannelOf(aChannel);
                        break;
                    case EqParameter.QFactor:
                        eq.QFactor = value;
                        applyChangeToAllLinkedChannelOf(aChannel);
                        break;
                }
                var option = new Dictionary<string, object>(options);

                changeEvent?.Invoke(this, TypeChangeEnum.BandGainChange, option);
            }
        }

        /// <summary>
        /// Free-band counterpart that edits one band of one channel with no linking. All three
        /// parameters share one code path. The coefficients always use bypass false, and the mask
        /// is the single bit 2^ChannelTag; for example, tag 2 gives 4.
        /// </summary>
        public void changeParametricFreeEqParameter(ParametricEq eq, Channel aChannel, double value,
            EqParameter type, Dictionary<string, object> options)
        {
            if (Connector.Connected())
            {
                var source = new Dictionary<string, object>(options);
                switch (type)
                {
                    case EqParameter.Gain:
                        source.Add("gain", (int)value);
                        source.Add("qFactor", eq.QFactor);
                        source.Add("delta", eq.Delta);
                        source.Add("qFactorStep", ParametricEq.StepForQFactor(eq.QFactor));
                        source.Add("deltaStep", ParametricEq.StepForDelta(eq.Delta));
                        source.Add("gainStep",ParametricEq.StepForGain((int)value));
                        break;
                    case EqParameter.CentralFrequency:
                        source.Add("gain", eq.BandGain);
                        source.Add("qFactor", eq.QFactor);
                        source.Add("delta", (int)value);
                        source.Add("qFactorStep", ParametricEq.StepForQFactor(eq.QFactor));
                        source.Add("deltaStep", ParametricEq.StepForDelta((int)value));
                        source.Add("gainStep", ParametricEq.StepForGain(eq.BandGain));
                        break;
                    case EqParameter.QFactor:
                        source.Add("gain", eq.BandGain);
                        source.Add("delta", eq.Delta);
                        source.Add("qFactor", value);
                        source.Add("qFactorStep", ParametricEq.StepForQFactor(value));
                        source.Add("deltaStep", ParametricEq.StepForDelta(eq.Delta));
                        source.Add("gainStep", ParametricEq.StepForGain(eq.BandGain));
                        break;
                }

                // Whichever parameter changed, gain, delta and qFactor are read back from source,
                // so the coefficients combine the new value with the band's other stored values.
                var gain = (int)source["gain"];
                var fCenter = eq.Fo + eq.Fo * (int)source["delta"] / 100;
                var qFactor = (double)source["qFactor"];
                double[] coeffs = ParametricEq.ComputeParametricCoeffs((float)gain, (float)fCenter, (float)qFactor, false);

                source.Add("freq", eq.getCentralFreq());
                source.Add("channel", aChannel);
                source.Add("slot", 0);
                source.Add("eq", eq);
                source.Add("coeffs", coeffs);
                source.Add("headerCh", aChannel);
                int cMask =(int)Math.Pow(2, aChannel.ChannelTag);
                source.Add("channelMask", cMask);
                var command = new Command(CommandType.SetFreeBandConfiguration, source);

                command.TypeChange = TypeChangeEnum.FreeBandGainChange;
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                // Offline stores the value on this band only, then notifies listeners with a copy
                // of the caller's options.
                switch (type)
                {
                    case EqParameter.Gain:
                        eq.BandGain = (int)value;
                        break;
                    case EqParameter.CentralFrequency:
                        eq.Delta = (int)value;
                        break;
                    case EqParameter.QFactor:
                        eq.QFactor = value;
                        break;
                }
                var option = new Dictionary<string, object>(options);
                changeEvent?.Invoke(this, TypeChangeEnum.FreeBandGainChange, option);
            }
        }

        /// <summary>
        /// Resets every band of currentChannel to gain 0, delta 0 and Q 4.5. When connected, only
        /// bands that differ from those defaults are sent, each as a SetBandConfiguration followed
        /// by a KeepAliveCommand, so nothing is sent if all bands are already at defaults. When
        /// offline, every band is reset unconditionally and one event is raised.
        /// </summary>
        public void setDefaultAllEQ(Dictionary<string, object> options)
        {

            if (Connector.Connected())
            {
                foreach (var eq in currentChannel.Bands)
                {
                    // Exact double comparison against 4.5: a band is skipped only when all three
                    // values already equal the defaults.
                    if (eq.BandGain!=0 || eq.Delta != 0 || eq.QFactor != 4.5)
                    {
                        // A fresh copy of the caller's options for each band, so keys added for
                        // one band do not collide on the next.
                        var source = new Dictionary<string, object>(options);

                        source.Add("qFactor", 4.5);
                        source.Add("delta", 0);
                        source.Add("gain", 0);
                        source.Add("qFactorStep", ParametricEq.StepForQFactor(4.5));
                        source.Add("deltaStep", ParametricEq.StepForDelta(0));
                        source.Add("gainStep", ParametricEq.StepForGain(0));
                        var gain = (int)source["gain"];
                        // With delta 0, the centre frequency is Fo itself.
                        var fCenter = eq.Fo + eq.Fo * (int)source["delta"] / 100;
                        var qFactor = (double)source["qFactor"];
                        double[] coeffs = ParametricEq.ComputeParametricCoeffs((float)gain, (float)fCenter, (float)qFactor, false);

                        source.Add("freq", eq.getCentralFreq());
                        source.Add("channel", currentChannel);
                        source.Add("slot", 0);
                        source.Add("eq", eq);
                        source.Add("coeffs", coeffs);
                        source.Add("headerCh", currentChannel);

                        // Only currentChannel is targeted: the mask is 2^ChannelTag, and
                        // notApplyToAll and notRemove are set on the command.
                        int cMask = (int)Math.Pow(2, currentChannel.ChannelTag);
                        source.Add("channelMask", cMask);
                        source.Add("notApplyToAll", true);
                        source.Add("notRemove", true);
                        var command = new Command(CommandType.SetBandConfiguration, source);

                        command.TypeChange = TypeChangeEnum.BandGainChange;
                        Connector.GetInstance().sendCommand(command);

                        // A KeepAliveCommand for currentChannel, tagged DefaultBandSend, follows
                        // each band command.
                        var keepAlive = new Dictionary<string, object>();
                        keepAlive.Add("headerCh", currentChannel);
                        var commandK = new Command(CommandType.KeepAliveCommand, keepAlive);
                        commandK.TypeChange = TypeChangeEnum.DefaultBandSend;
                        Connector.GetInstance().sendCommand(commandK);
                    }
                }
            }
            else
            {
                Console.WriteLine("Default all eqs");
                // Offline resets only currentChannel, with no linked-channel propagation.
                foreach (var eq in currentChannel.Bands)
                {
                    eq.BandGain = 0;
                    eq.Delta = 0;
                    eq.QFactor = 4.5;
                }

                var option = new Dictionary<string, object>(options);
                changeEvent?.Invoke(this, TypeChangeEnum.BandGainChange, option);
            }
        }

        #endregion
    }
}
