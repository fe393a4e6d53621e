/*
 * Handles user actions on channels, volume, locks and input routing in one common way. When
 * Connector reports a connection, a method builds an options dictionary and sends a Command, with
 * TypeChange naming the change; the in-memory model is left untouched here. When offline, the
 * method edits the model directly and raises changeEvent at once. Volume and lock commands always
 * carry both the master and sub values, so each setter fills in the other half from the current
 * field. Channel resets send a sequence of commands, one per setting, filter section and band.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.xOver;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Inputs;

namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        /// <summary>
        /// Sets how much USB input channel inputIndex feeds output ouputIndex. Online this sends a
        /// SetUSBRouting command; offline it edits the stored weight matrix.
        /// </summary>
        public void changeUSBInputRoutingChange(int ouputIndex, int inputIndex, int weight)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                options.Add("slot", 0);
                options.Add("inChannel", inputIndex);
                options.Add("outChannel", ouputIndex);
                options.Add("value", weight);
                options.Add("notRemove", true);
                Command cmd = new Command(CommandType.SetUSBRouting, options);
                cmd.TypeChange = TypeChangeEnum.USBWeightDidChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline, inputsList must hold the USBInput at index 1. Weights is a list of rows
                // indexed by output, each an ArrayList indexed by input, so output 2 with input 0
                // sets Weights[2][0].
                USBInput usbInput = (USBInput)inputsList[1];
                ArrayList weigths = (ArrayList)usbInput.Weights[ouputIndex];
                weigths[inputIndex] = weight;
                if (this.changeEvent != null)
                    this.changeEvent(this, TypeChangeEnum.USBWeightDidChange, null);
            }
        }

        /// <summary>
        /// Same as the USB routing change, but for the Toslink input and SetToslinkRouting.
        /// </summary>
        public void changeToslinkInputRoutingChange(int ouputIndex, int inputIndex, int weight)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                options.Add("slot", 0);
                options.Add("inChannel", inputIndex);
                options.Add("outChannel", ouputIndex);
                options.Add("value", weight);
                options.Add("notRemove", true);
                Command cmd = new Command(CommandType.SetToslinkRouting, options);
                cmd.TypeChange = TypeChangeEnum.ToslinkWeightDidChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Uses the same row-by-output layout as the USB case, with the Toslink input
                // expected at index 2 of inputsList.
                ToslinkInput toslinkInput = (ToslinkInput)inputsList[2];
                ArrayList weigths = (ArrayList)toslinkInput.Weights[ouputIndex];
                weigths[inputIndex] = weight;
                if (this.changeEvent != null)
                    this.changeEvent(this, TypeChangeEnum.ToslinkWeightDidChange, null);
            }
        }

        public void changeRemoteControllerSelection(DSPDeviceSubRemoteSelection source)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                // The enum value travels unchanged under "value". Offline the same value simply
                // replaces subRemoteSelection.
                options.Add("value", source);
                Command cmd = new Command(CommandType.SetRemoteControllerSourceGain, options);
                cmd.TypeChange = TypeChangeEnum.SubRemoteSelectionChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                this.subRemoteSelection = source;
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.SubRemoteSelectionChange, null);
            }
        }

        public void lockMasterVolume(Boolean value)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                options.Add("masterVolumeLock", value);
                // SetVolumeLock carries both locks, so the current sub lock is resent unchanged
                // next to the new master lock.
                options.Add("subVolumeLock", this.subVolumeLock);
                Command cmd = new Command(CommandType.SetVolumeLock, options);
                cmd.TypeChange = TypeChangeEnum.MasterSubVolumeLocked;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                this.masterVolumeLock = value;
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.MasterSubVolumeLocked, null);
            }
        }

        public void lockSubVolume(Boolean value)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                // The current master lock is resent unchanged next to the new sub lock.
                options.Add("masterVolumeLock", this.masterVolumeLock);
                options.Add("subVolumeLock", value);
                Command cmd = new Command(CommandType.SetVolumeLock, options);
                cmd.TypeChange = TypeChangeEnum.MasterSubVolumeLocked;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                this.subVolumeLock = value;
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.MasterSubVolumeLocked, null);
            }
        }

        public void changeMasterVolume(int value, Dictionary<string, Object> options)
        {
            if (Connector.Connected())
            {
                // The caller's options are copied, so the added keys do not change the caller's
                // dictionary. If options already contain masterVolume or subVolume, Add throws.
                Dictionary<string, Object> cmdOptions = new Dictionary<string, Object>(options);
                cmdOptions.Add("masterVolume", value);
                // The current sub volume goes with the new master volume because one command sets
                // both.
                cmdOptions.Add("subVolume", this.subVolume);
                Command cmd = new Command(CommandType.SetMasterVolume, cmdOptions);
                cmd.TypeChange = TypeChangeEnum.MasterVolumeChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                this.masterVolume = value;
                // Handlers receive a copy of the caller's options only. The new volume is not in
                // it, so they read it from the device.
                Dictionary<string, Object> outObjects = new Dictionary<string, Object>(options);
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.MasterVolumeChange, outObjects);
            }
        }

        public void changeSubVolume(int value, Dictionary<string, Object> options)
        {
            if (Connector.Connected())
            {
                // Sub volume uses the same SetMasterVolume command and MasterVolumeChange tag as
                // master volume, with the current master volume resent beside the new sub value.
                Dictionary<string, Object> cmdOptions = new Dictionary<string, Object>(options);
                cmdOptions.Add("subVolume", value);
                cmdOptions.Add("masterVolume", this.masterVolume);
                Command cmd = new Command(CommandType.SetMasterVolume, cmdOptions);
                cmd.TypeChange = TypeChangeEnum.MasterVolumeChange;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                this.subVolume = value;
                // As with master volume, the event payload is a copy of the caller's options
                // without the new value.
                Dictionary<string, Object> outObjects = new Dictionary<string, Object>(options);
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.MasterVolumeChange, outObjects);
            }
        }

        public void copyChannels(Channel fromChannel, Channel toChannel)
        {
            if (Connector.Connected())
            {
                ChannelConfigurationSender sender = new ChannelConfigurationSender();
                // Online, ChannelConfigurationSender sends fromChannel's settings to toChannel
                // with its own commands.
                sender.CopyConfigurationFromChannel(fromChannel, toChannel, true);
            }
            else
            {
                // Offline, the configuration is copied in the model first. Then
                // applyChangeToAllLinkedChannelOf runs on toChannel, so channels linked to it are
                // updated too.
                applyConfigurationOfChannel(fromChannel, toChannel, true);
                applyChangeToAllLinkedChannelOf(toChannel);
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.ChannelConfigurationCopied, null);
            }
        }

        /// <summary>
        /// Resets a channel to defaults: unmuted, stereo, level, delay and phase 0, a full-band
        /// low-pass, a high-pass at 2986 with slope 12, and neutral parametric bands. Online each
        /// setting is its own command, ending with a KeepAliveCommand tagged
        /// ChannelConfigurationCopied. Offline the model is changed directly.
        /// </summary>
        public void defaultConfigurationForChannel(Channel aChannel)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> outObjects;
                Command cmd;
                Dictionary<string, Object> options;

                // Each of these calls sends its own command, before any crossover command below.
                this.muteChannel(aChannel, false);
                this.changeChannelOutput(aChannel, OutputChannelEnum.Stereo);
                this.changeChannelOutputLevel(aChannel, 0, new Dictionary<string, Object>());
                this.changeChannelDelay(aChannel, 0, new Dictionary<string, Object>());
                this.changeChannelPhase(aChannel, 0);
                // The model's filter fields are set here, before the crossover commands are built.
                aChannel.LowPassFilter.Fc = 20480;
                aChannel.LowPassFilter.Slope = 0;
                aChannel.HighPassFilter.Fc = 2986;
                aChannel.HighPassFilter.Slope = 12;

                int slopeValue = 0;
                int fcValue = 20480; // full bandwidth

                Filter lpFilter = aChannel.LowPassFilter;
                ButterworthType type = ButterworthType.GetInstance();
                // getFilterCoeffs returns one flat array that is split into three 5-value
                // sections. Values past index 14 are ignored, and a shorter array leaves the
                // remaining slots at zero.
                double[] lpCoefficients = type.getFilterCoeffs(lpFilter, fcValue, slopeValue);
                lpFilter.Bypass = false;
                lpFilter.CurrentType = type;

                // update LP coeffs
                double[] lpCoefficients0 = new double[5];
                double[] lpCoefficients1 = new double[5];
                double[] lpCoefficients2 = new double[5];
                for (int idx = 0; idx < lpCoefficients.Length; idx++)
                {
                    if (idx >= 0 && idx <= 4)
                    {
                        lpCoefficients0[idx] = lpCoefficients[idx];
                    }
                    else if (idx >= 5 && idx <= 9)
                    {
                        lpCoefficients1[idx - 5] = lpCoefficients[idx];
                    }
                    else if (idx >= 10 && idx <= 14)
                    {
                        lpCoefficients2[idx - 10] = lpCoefficients[idx];
                    }
                }
                // The mask has only this channel's bit set, so ChannelTag 3 gives 2^3 = 8.
                // Math.Pow returns a double, which is truncated to int.
                int maskLP0 = (int)Math.Pow(2, aChannel.ChannelTag);
                options = new Dictionary<string, Object>();
                options.Add("filter", lpFilter);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("coeffs", lpCoefficients0);
                options.Add("headerCh", aChannel);
                options.Add("slope", slopeValue);
                options.Add("fc", fcValue);
                options.Add("bypass", 0);
                options.Add("channelMask", maskLP0);
                options.Add("bench", 0);
                // This is integer division: slope 12 gives step 2, and slope 0 gives 0.
                options.Add("slopeValue", slopeValue / 6);
                // The frequency is sent twice, as the raw value under fc and as the step index
                // from Filter.StepForFc under fcValue.
                options.Add("fcValue", Filter.StepForFc(fcValue));
                options.Add("type", type);
                options.Add("notApplyToAll", true);
                options.Add("updateSlider", true);
                options.Add("notRemove", true);
                // Section 0 of the low-pass. The next two commands differ only in their
                // coefficients and in bench 1 and 2.
                Command lpCmd0 = new Command(CommandType.SetxOverConfiguration, options);
                lpCmd0.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(lpCmd0);

                int maskLP1 = (int)Math.Pow(2, aChannel.ChannelTag);
                options = new Dictionary<string, Object>();
                options.Add("filter", lpFilter);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("coeffs", lpCoefficients1);
                options.Add("headerCh", aChannel);
                options.Add("slope", slopeValue);
                options.Add("fc", fcValue);
                options.Add("bypass", 0);
                options.Add("channelMask", maskLP1);
                // bench selects which 5-value section this command carries.
                options.Add("bench", 1);
                options.Add("slopeValue", slopeValue / 6);
                options.Add("fcValue", Filter.StepForFc(fcValue));
                options.Add("type", type);
                options.Add("notApplyToAll", true);
                options.Add("updateSlider", true);
                options.Add("notRemove", true);
                Command lpCmd1 = new Command(CommandType.SetxOverConfiguration, options);
                lpCmd1.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(lpCmd1);

                int maskLP2 = (int)Math.Pow(2, aChannel.ChannelTag);
                options = new Dictionary<string, Object>();
                options.Add("filter", lpFilter);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("coeffs", lpCoefficients2);
                options.Add("headerCh", aChannel);
                options.Add("slope", slopeValue);
                options.Add("fc", fcValue);
                options.Add("bypass", 0);
                options.Add("channelMask", maskLP2);
                options.Add("bench", 2);
                options.Add("slopeValue", slopeValue / 6);
                options.Add("fcValue", Filter.StepForFc(fcValue));
                options.Add("type", type);
                options.Add("notApplyToAll", true);
                options.Add("updateSlider", true);
                options.Add("notRemove", true);
                Command lpCmd2 = new Command(CommandType.SetxOverConfiguration, options);
                lpCmd2.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(lpCmd2);


                // High-pass defaults: frequency 2986 and slope 12, which is sent as step 12 / 6 =
                // 2.
                slopeValue = 12;
                fcValue = 2986;

                Filter hpFilter = aChannel.HighPassFilter;
                // Reuses the Butterworth instance chosen for the low-pass. The coefficients are
                // split into three sections exactly as above.
                double[] hpCoefficients = type.getFilterCoeffs(hpFilter, fcValue, slopeValue);
                hpFilter.Bypass = false;
                hpFilter.CurrentType = type;

                // update HP coeffs
                double[] hpCoefficients0 = new double[5];
                double[] hpCoefficients1 = new double[5];
                double[] hpCoefficients2 = new double[5];
                for (int idx = 0; idx < hpCoefficients.Length; idx++)
                {
                    if (idx >= 0 && idx <= 4)
                    {
                        hpCoefficients0[idx] = hpCoefficients[idx];
                    }
                    else if (idx >= 5 && idx <= 9)
                    {
                        hpCoefficients1[idx - 5] = hpCoefficients[idx];
                    }
                    else if (idx >= 10 && idx <= 14)
                    {
                        hpCoefficients2[idx - 10] = hpCoefficients[idx];
                    }
                }
                int maskHP0 = (int)Math.Pow(2, aChannel.ChannelTag);
                options = new Dictionary<string, Object>();
                options.Add("filter", hpFilter);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("coeffs", hpCoefficients0);
                options.Add("headerCh", aChannel);
                options.Add("slope", slopeValue);
                options.Add("fc", fcValue);
                options.Add("bypass", 0);
                options.Add("channelMask", maskHP0);
                options.Add("bench", 0);
                options.Add("slopeValue", slopeValue / 6);
                options.Add("fcValue", Filter.StepForFc(fcValue));
                options.Add("type", type);
                options.Add("notApplyToAll", true);
                options.Add("updateSlider", true);
                options.Add("notRemove", true);
                // Section 0 of the high-pass. It is followed by sections 1 and 2 with the same
                // mask and settings.
                Command hpCmd0 = new Command(CommandType.SetxOverConfiguration, options);
                hpCmd0.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(hpCmd0);

                int maskHP1 = (int)Math.Pow(2, aChannel.ChannelTag);
                options = new Dictionary<string, Object>();
                options.Add("filter", hpFilter);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("coeffs", hpCoefficients1);
                options.Add("headerCh", aChannel);
                options.Add("slope", slopeValue);
                options.Add("fc", fcValue);
                options.Add("bypass", 0);
                options.Add("channelMask", maskHP1);
                options.Add("bench", 1);
                options.Add("slopeValue", slopeValue / 6);
                options.Add("fcValue", Filter.StepForFc(fcValue));
                options.Add("type", type);
                options.Add("notApplyToAll", true);
                options.Add("updateSlider", true);
                options.Add("notRemove", true);
                Command hpCmd1 = new Command(CommandType.SetxOverConfiguration, options);
                hpCmd1.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(hpCmd1);

                int maskHP2 = (int)Math.Pow(2, aChannel.ChannelTag);
                options = new Dictionary<string, Object>();
                options.Add("filter", hpFilter);
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("coeffs", hpCoefficients2);
                options.Add("headerCh", aChannel);
                options.Add("slope", slopeValue);
                options.Add("fc", fcValue);
                options.Add("bypass", 0);
                options.Add("channelMask", maskHP2);
                options.Add("bench", 2);
                options.Add("slopeValue", slopeValue / 6);
                options.Add("fcValue", Filter.StepForFc(fcValue));
                options.Add("type", type);
                options.Add("notApplyToAll", true);
                options.Add("updateSlider", true);
                options.Add("notRemove", true);
                Command hpCmd2 = new Command(CommandType.SetxOverConfiguration, options);
                hpCmd2.TypeChange = TypeChangeEnum.xOverCopied;
                Connector.GetInstance().sendCommand(hpCmd2);

                // update channel parametric eq
                foreach (ParametricEq aBand in aChannel.Bands)
                {
                    // only change a band if gain different to 0 or delta != 0 or Q factor != 4.5
                    if (aBand.BandGain != 0 || aBand.Delta != 0 || aBand.QFactor != 4.5)
                    {
                        // Only bands not already at gain 0, delta 0 and Q 4.5 get a command, so a
                        // channel that is already neutral sends no band commands.
                        options = new Dictionary<string, Object>();
                        options.Add("qFactor", 4.5);
                        options.Add("delta", 0);
                        options.Add("gain", 0);
                        // Each value is sent twice, as the raw value and as its step index.
                        options.Add("qFactorStep", ParametricEq.StepForQFactor(4.5));
                        options.Add("deltaStep", ParametricEq.StepForDelta(0));
                        options.Add("gainStep", ParametricEq.StepForGain(0));
                        // Reads back the values just stored: gain 0, delta 0 and Q 4.5.
                        int newGain = (int)options["gain"];
                        // The centre is shifted by delta percent of Fo. With delta 0 it stays at
                        // Fo, so Fo 1000 gives 1000.
                        int newFc = (int)(aBand.Fo + aBand.Fo * (int)options["delta"] / 100);
                        double newQFactor = (double)options["qFactor"];
                        double[] coefficients = ParametricEq.ComputeParametricCoeffs(newGain, newFc, (float)newQFactor, false);
                        // freq is the band's own central frequency from getCentralFreq, not the
                        // newFc used for the coefficients.
                        options.Add("freq", aBand.getCentralFreq());
                        options.Add("channel", aChannel);
                        options.Add("slot", 0);
                        options.Add("eq", aBand);
                        options.Add("coeffs", coefficients);
                        options.Add("headerCh", aChannel);
                        // Uses the same single-bit mask of this channel as the crossover commands.
                        options.Add("channelMask", maskLP0);
                        options.Add("notApplyToAll", true);
                        options.Add("updateSlider", true);
                        options.Add("notRemove", true);
                        Command bandCmd = new Command(CommandType.SetBandConfiguration, options);
                        bandCmd.TypeChange = TypeChangeEnum.BandGainChange;
                        Connector.GetInstance().sendCommand(bandCmd);
                    }

                }

                outObjects = new Dictionary<string, Object>();
                outObjects.Add("channel", aChannel);
                outObjects.Add("headerCh", aChannel);
                // Sent last, after every reset command. It carries the channel and is tagged
                // ChannelConfigurationCopied.
                cmd = new Command(CommandType.KeepAliveCommand, outObjects);
                cmd.TypeChange = TypeChangeEnum.ChannelConfigurationCopied;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline, the same defaults go straight into the model. The delay and EQ bypass
                // flags are also cleared, and every band is reset whatever its current values.
                aChannel.OutputLevel = 0;
                aChannel.Phase = 0;
                aChannel.Delay = 0;
                aChannel.OutputChannelType = OutputChannelEnum.Stereo;
                aChannel.BypassDelay = false;
                aChannel.BypassEQs = false;
                aChannel.LowPassFilter.Fc = 20480;
                aChannel.LowPassFilter.Slope = 0;
                aChannel.HighPassFilter.Fc = 2986;
                aChannel.HighPassFilter.Slope = 12;
                aChannel.LowPassFilter.Bypass = false;
                aChannel.HighPassFilter.Bypass = false;
                aChannel.LowPassFilter.CurrentType = ButterworthType.GetInstance();
                aChannel.HighPassFilter.CurrentType = ButterworthType.GetInstance();

                foreach (ParametricEq aBand in aChannel.Bands)
                {
                    aBand.BandGain = 0;
                    aBand.Delta = 0;
                    aBand.QFactor = 4.5;
                }

                // The offline reset raises one event after all fields are set, instead of one per
                // field.
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.ChannelConfigurationCopied, null);
            }
        }

        /// <summary>
        /// Resets a channel's free settings: free output level and free delay 0, stereo output, and
        /// neutral free bands. Online the free bands are reset by setDefaultAllFreeEQ, which works
        /// on the selected channel.
        /// </summary>
        public void defaultFreeConfigurationForChannel(Channel aChannel)
        {
            if (Connector.Connected())
            {
                this.changeChannelFreeOutputLevel(aChannel, 0, new Dictionary<string, Object>());
                this.changeChannelFreeDelay(aChannel, 0, new Dictionary<string, Object>());
                this.changeChannelOutput(aChannel, OutputChannelEnum.Stereo);

                // setDefaultAllFreeEQ resets the free bands of the selected channel.
                Channel selectedChannel = this.currentChannel;
                // currentChannel is pointed at aChannel only for this call, then restored, so the
                // user's selection is the same afterwards.
                this.currentChannel = aChannel;
                this.setDefaultAllFreeEQ(new Dictionary<string, Object>());
                this.currentChannel = selectedChannel;

                Dictionary<string, Object> outObjects = new Dictionary<string, Object>();
                outObjects.Add("channel", aChannel);
                outObjects.Add("headerCh", aChannel);
                // As in defaultConfigurationForChannel, a KeepAliveCommand tagged
                // ChannelConfigurationCopied follows the reset commands.
                Command cmd = new Command(CommandType.KeepAliveCommand, outObjects);
                cmd.TypeChange = TypeChangeEnum.ChannelConfigurationCopied;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                aChannel.FreeOutputLevel = 0;
                aChannel.FreeDelay = 0;
                aChannel.OutputChannelType = OutputChannelEnum.Stereo;

                // Offline every free band is reset to gain 0, delta 0 and Q 4.5, whatever its
                // current values.
                foreach (ParametricEq aBand in aChannel.FreeBands)
                {
                    aBand.BandGain = 0;
                    aBand.Delta = 0;
                    aBand.QFactor = 4.5;
                }

                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.ChannelConfigurationCopied, null);
            }
        }

        public void linkChannels(Channel aChannel, Channel toChannel, Boolean copyConfiguration)
        {
            // The link is recorded in the model first, in both the online and offline paths.
            toChannel.addChannelToLink(aChannel);
            if (Connector.Connected())
            {
                if (copyConfiguration)
                {
                    ChannelConfigurationSender sender = new ChannelConfigurationSender();
                    // Here toChannel is the source and aChannel the target, so the new member
                    // takes on the linked channel's settings.
                    sender.CopyConfigurationFromChannel(toChannel, aChannel, false);
                }
                else
                {
                    // Without a copy no command is sent, so the event is raised directly even when
                    // online.
                    if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.ChannelConfigurationCopied, null);
                }
            }
            else
            {
                // Runs applyChangeToAllLinkedChannelOf on toChannel only after aChannel has joined
                // its link.
                if (copyConfiguration) applyChangeToAllLinkedChannelOf(toChannel);
                if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.ChannelConfigurationCopied, null);
            }
        }

        /// <summary>
        /// Changes only the model; no command is sent, whether online or offline.
        /// </summary>
        public void unlinkChannel(Channel aChannel)
        {
            aChannel.removeFromLink();
            if (this.changeEvent != null) this.changeEvent(this, TypeChangeEnum.ChannelUnlinked, null);
        }

        public void muteAllChannel(Boolean mute)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                options.Add("slot", 0);
                if (mute)
                    options.Add("mute", 1);
                else
                    options.Add("mute", 0);
                // 255 sets the eight low bits, one for each ChannelTag from 0 to 7, since a single
                // channel's bit is 2^ChannelTag.
                options.Add("channelMask", 255);
                Command cmd = new Command(CommandType.SetChannelMuting, options);
                cmd.TypeChange = TypeChangeEnum.MuteAllChannel;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                // Offline each channel is set directly. No link propagation is needed because all
                // channels change.
                foreach (Channel aChannel in channels)
                {
                    aChannel.Mute = mute;
                }
                if (this.changeEvent != null)
                {
                    this.changeEvent(this, TypeChangeEnum.MuteAllChannel, null);
                }
            }
        }

        public void muteChannel(Channel aChannel, Boolean mute)
        {
            if (Connector.Connected())
            {
                Dictionary<string, Object> options = new Dictionary<string, Object>();
                options.Add("channel", aChannel);
                options.Add("slot", 0);
                options.Add("headerCh", aChannel);
                // Convert.ToInt32 turns true into 1 and false into 0.
                options.Add("mute", Convert.ToInt32(mute));
                // The mask comes from getChannelMask rather than from the single 2^ChannelTag bit
                // used by the reset commands.
                int mask = this.getChannelMask(aChannel);
                options.Add("channelMask", mask);
                Command cmd = new Command(CommandType.SetChannelMuting, options);
                cmd.TypeChange = TypeChangeEnum.MuteChannel;
                Connector.GetInstance().sendCommand(cmd);
            }
            else
            {
                aChannel.Mute = mute;
                // Offline, the mute is copied to the linked channels before the event fires.
                applyChangeToAllLinkedChannelOf(aChannel);
                if (this.changeEvent != null)
                {
                    this.changeEvent(this, TypeChangeEnum.MuteChannel, null);
                }
            }
        }
    }
}
