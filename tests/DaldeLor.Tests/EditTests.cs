/*
 * Each test drives one kind of edit through the shared singleton device while the
 * `ConnectedDevice` fixture plays the amplifier, then checks two things: the bytes the fixture now
 * holds for that message id, and the property the library model exposes. `Edit` runs the edit and
 * then blocks in `DeviceSession.Wait` until its check holds. So every check is polled rather than
 * read once. The fixture and the device are the same objects for every test in the class, so a
 * test's edits stay in place for later tests. Tests therefore use different channels, and the link
 * test unlinks its channels before it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using DaldeLor.Logic.Inputs;
using Xunit;

namespace DaldeLor.Tests
{
    // Each edit made while connected goes to the amplifier stand-in, and reaches the library model
    // only through the device's answer (commandPosted); each step waits for both.
    public class EditTests : IClassFixture<ConnectedDevice>
    {
        readonly ConnectedDevice s;
        /// <summary>
        /// A singleton, so every test edits the same device and channel objects that the fixture's
        /// session answers for.
        /// </summary>
        readonly DSPDevice device = DSPDevice.GetInstance();

        public EditTests(ConnectedDevice session)
        {
            s = session;
        }

        /// <summary>
        /// Each call builds a new, empty options dictionary, so no two edits share one.
        /// </summary>
        static Dictionary<string, object> O()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Channels are addressed by zero-based index; the cast to `Channel` is what gives access
        /// to bands, filters and levels.
        /// </summary>
        Channel Ch(int index)
        {
            return (Channel)device.Channels[index];
        }

        byte[] Live(byte id)
        {
            return s.Dsp.Live[id];
        }

        byte[] Set(byte id)
        {
            return s.Dsp.Settings[id];
        }

        // The device's Q, delta and gain steps of a band (0x40) or free band (0x43) of a channel.
        byte[] Band(byte id, int channel, int band)
        {
            // Bands are three bytes each: 30 bands per channel in record 0x40 and 7 per channel in
            // 0x43. For example, `Band(0x40, 2, 16)` starts at (30 × 2 + 16) × 3 = 228, and
            // `Band(0x43, 2, 3)` starts at (7 × 2 + 3) × 3 = 51.
            return Live(id).Skip(((id == 0x40 ? 30 : 7) * channel + band) * 3).Take(3).ToArray();
        }

        int Delay(byte id, int channel)
        {
            // Delays are two bytes per channel, high byte first. For example, 300 = 0x012C is
            // stored as 1 then 44, and 800 is stored as 3 then 32.
            return Live(id)[channel * 2] << 8 | Live(id)[channel * 2 + 1];
        }

        /// <summary>
        /// The check is passed as a function because the device's answer arrives later. `Wait`
        /// re-evaluates it instead of reading the state once right after the edit.
        /// </summary>
        static void Edit(Action edit, Func<bool> reached)
        {
            edit();
            DeviceSession.Wait(reached);
        }

        [Fact]
        public void InputEdits()
        {
            var toslink = (Input)device.InputsList[2];
            var usb = (Input)device.InputsList[1];
            Edit(() => device.setCurrentInput(toslink, InputRoutingEnum.Toslink), () => s.Dsp.Input == (byte)InputRoutingEnum.Toslink && device.CurrentInput == toslink);
            // The attenuation of -6 dB is stored on the device as the positive 6. The model keeps
            // the sign.
            Edit(() => device.changeAnalogInputAttenuation(1, -6, O()), () => Live(0x11)[1] == 6 && device.getAttenuationForChannel(1) == -6);
            Edit(() => device.changeInputEnable(usb), () => Set(0x12)[5] == 0 && Set(0x12)[2] == 1 && !usb.Enabled);
            Edit(() => device.changeExtraGainAnalogInput(6), () => Set(0x0E)[0] == 6 && device.ExtraGainAnalogInput == 6);
            Edit(() => device.changeExtraGainDigitalInput(2), () => Set(0x70)[0] == 2 && device.ExtraGainDigitalInput == 2);
        }

        [Fact]
        public void RoutingCells()
        {
            // The analog routing matrix has six cells per row, so row 6, column 2 is byte 38. The
            // USB and Toslink matrices have two cells per row and are written at column 0.
            // `Weights` holds an `ArrayList` per row with boxed ints, hence the double cast.
            Edit(() => device.changeAnalogInputRoutingChange(6, 2, 40), () => Live(0x28)[6 * 6 + 2] == 40 && (int)((ArrayList)((AnalogInput)device.InputsList[0]).Weights[6])[2] == 40);
            Edit(() => device.changeUSBInputRoutingChange(3, 0, 30), () => Live(0x2A)[3 * 2] == 30 && (int)((ArrayList)((USBInput)device.InputsList[1]).Weights[3])[0] == 30);
            Edit(() => device.changeToslinkInputRoutingChange(5, 0, 70), () => Live(0x29)[5 * 2] == 70 && (int)((ArrayList)((ToslinkInput)device.InputsList[2]).Weights[5])[0] == 70);
        }

        [Fact]
        public void EqualizerEdits()
        {
            Channel ch = Ch(2);
            // Channel 2 is selected before the edits. The last edit in this test then targets
            // channel 3, which is not selected.
            device.selectChannel(ch);
            ParametricEq band = ch.Bands[16], other = ch.Bands[3], free = ch.FreeBands[3];
            // Gain is stored as 61 plus the dB value, so +6 dB becomes 67. The centre-frequency
            // delta is stored as 7 plus the delta, and Q as a step. The checks pair Q 2.0 with
            // step 4, 3.0 with 6 and 4.5 with 9, which is twice the Q.
            Edit(() => device.changeParametricEqParameter(band, ch, 6, EqParameter.Gain, O()), () => Band(0x40, 2, 16)[2] == 61 + 6 && band.BandGain == 6);
            Edit(() => device.changeParametricEqParameter(band, ch, 5, EqParameter.CentralFrequency, O()), () => Band(0x40, 2, 16)[1] == 7 + 5 && band.Delta == 5);
            Edit(() => device.changeParametricEqParameter(band, ch, 2.0, EqParameter.QFactor, O()), () => Band(0x40, 2, 16)[0] == 4 && band.QFactor == 2.0);
            Edit(() => device.changeParametricEqBypass(ch, true), () => Live(0x44)[2] == 1 && ch.BypassEQs);
            // A band reset to default reads back as Q step 9, delta byte 7 and gain byte 61. That
            // is Q 4.5 with zero delta and zero gain.
            Edit(() => device.setDefaultEQ(band, O()), () => Band(0x40, 2, 16).SequenceEqual(new byte[] { 9, 7, 61 }) && band.BandGain == 0 && band.Delta == 0 && band.QFactor == 4.5);
            Edit(() => device.changeParametricEqParameter(other, ch, -8, EqParameter.Gain, O()), () => Band(0x40, 2, 3)[2] == 61 - 8 && other.BandGain == -8);
            // Resetting all bands also clears a band that was changed separately (band 3 at -8
            // dB), not only the band reset just above.
            Edit(() => device.setDefaultAllEQ(O()), () => Band(0x40, 2, 3)[2] == 61 && other.BandGain == 0);
            Edit(() => device.changeParametricFreeEqParameter(free, ch, -4, EqParameter.Gain, O()), () => Band(0x43, 2, 3)[2] == 61 - 4 && free.BandGain == -4);
            Edit(() => device.setDefaultAllFreeEQ(O()), () => Band(0x43, 2, 3)[2] == 61 && free.BandGain == 0);
            // A band of a channel other than the selected one goes to that channel.
            Edit(() => device.changeParametricEqParameter(Ch(3).Bands[5], Ch(3), 2.0, EqParameter.QFactor, O()), () => Band(0x40, 3, 5)[0] == 4 && Ch(3).Bands[5].QFactor == 2.0);
            // Band 5 of the selected channel 2 still holds the default Q step 9. This shows the
            // channel 3 edit did not also land on the selected channel.
            Assert.Equal(9, Band(0x40, 2, 5)[0]);
        }

        [Fact]
        public void CrossoverEdits()
        {
            Channel ch = Ch(5);
            device.selectChannel(ch);
            Filter lowPass = ch.LowPassFilter, highPass = ch.HighPassFilter;
            // Low pass per channel on the device: type, slope / 6, cut-off step + 1.
            Edit(() => device.changeFilterType(lowPass, LinkwitzType.GetInstance()), () => Live(0x30)[5 * 6] == 4 && lowPass.CurrentType == LinkwitzType.GetInstance());
            // Slope 24 dB/oct is written as 24 / 6 = 4.
            Edit(() => device.changeFilterSlope(24, xOverEnum.LowPassFilter, O()), () => Live(0x30)[5 * 6 + 1] == 4 && lowPass.Slope == 24);
            Edit(() => device.changeFilterCutOff(1000, xOverEnum.LowPassFilter, O()), () => Live(0x30)[5 * 6 + 2] == Filter.StepForFc(1000) + 1 && lowPass.Fc == 1000);
            // Filter bypass is in record 0x32 with two bytes per channel. The high pass uses the
            // second byte, so channel 5 is byte 11.
            Edit(() => device.changeBypassFilter(highPass, true), () => Live(0x32)[5 * 2 + 1] == 1 && highPass.Bypass);
        }

        [Fact]
        public void OutputEdits()
        {
            Channel ch = Ch(1);
            // Output level is stored as a magnitude: -12 dB becomes 12 at the channel's byte.
            Edit(() => device.changeChannelOutputLevel(ch, -12, O()), () => Live(0x21)[1] == 12 && ch.OutputLevel == -12);
            Edit(() => device.changeChannelFreeOutputLevel(Ch(3), -3, O()), () => Live(0x27)[3] == 3 && Ch(3).FreeOutputLevel == -3);
            // The free level written for channel 3 must leave channel 1's free level byte and
            // property at 0.
            Assert.Equal(0, Live(0x27)[1]);
            Assert.Equal(0, ch.FreeOutputLevel);
            Edit(() => device.changeChannelPhase(ch, 1), () => Live(0x50)[1] == 1 && ch.Phase == 1);
            Edit(() => device.changeChannelDelay(ch, 300, O()), () => Delay(0x51, 1) == 300 && ch.Delay == 300);
            Edit(() => device.changeChannelFreeDelay(ch, 100, O()), () => Delay(0x52, 1) == 100 && ch.FreeDelay == 100);
            Edit(() => device.changeDelayBypass(ch, true), () => Live(0x53)[1] == 1 && ch.BypassDelay);
            // Each of the eight values goes to the channel at its position. Channel 1 therefore
            // ends at 20, and the final 800 lands on channel 7.
            Edit(() => device.changeDelayForAllChannel(new ushort[] { 10, 20, 30, 40, 50, 60, 70, 800 }, O()), () => Delay(0x51, 7) == 800 && Ch(7).Delay == 800 && ch.Delay == 20);
            Edit(() => device.changeChannelOutput(ch, OutputChannelEnum.Sub), () => Live(0x20)[1] == (byte)OutputChannelEnum.Sub && ch.OutputChannelType == OutputChannelEnum.Sub);
            // Mute sits in the settings store, not the live store, with one byte per channel.
            Edit(() => device.muteChannel(ch, true), () => Set(0x22)[1] == 1 && ch.Mute);
        }

        [Fact]
        public void ChannelCopyAndLink()
        {
            Channel from = Ch(6), to = Ch(7);
            device.selectChannel(from);
            Edit(() => device.changeChannelOutputLevel(from, -5, O()), () => from.OutputLevel == -5);
            Edit(() => device.changeParametricEqParameter(from.Bands[10], from, 4, EqParameter.Gain, O()), () => from.Bands[10].BandGain == 4);
            // The copy must carry both the output level (byte 5 for -5 dB) and the band gain (61 +
            // 4 = 65) to channel 7, on the device and in the model.
            Edit(() => device.copyChannels(from, to), () => Live(0x21)[7] == 5 && Band(0x40, 7, 10)[2] == 61 + 4 && to.OutputLevel == -5 && to.Bands[10].BandGain == 4);
            Edit(() => device.changeParametricEqParameter(from.Bands[12], from, 3.0, EqParameter.QFactor, O()), () => from.Bands[12].QFactor == 3.0);
            // After linking, a Q change made earlier on channel 6 appears on channel 7 as step 6
            // (Q 3.0). The source channel's `NextChannel` then points at the linked one.
            Edit(() => device.linkChannels(to, from, true), () => Band(0x40, 7, 12)[0] == 6 && to.Bands[12].QFactor == 3.0);
            Assert.Same(to, from.NextChannel);
            // The device is one shared instance, so the link is removed before the test ends.
            device.unlinkChannel(to);
        }

        [Fact]
        public void ChannelDefault()
        {
            Channel ch = Ch(4);
            Edit(() => device.changeChannelOutputLevel(ch, -20, O()), () => ch.OutputLevel == -20);
            Edit(() => device.muteChannel(ch, true), () => ch.Mute);
            // A default channel has level 0 and is unmuted. Its high pass has slope 12 (byte 2 at
            // block offset 4) and cut-off step of 2986 Hz plus 1 (at offset 5).
            Edit(() => device.defaultConfigurationForChannel(ch), () => Live(0x21)[4] == 0 && Set(0x22)[4] == 0 && Live(0x30)[4 * 6 + 4] == 2 && Live(0x30)[4 * 6 + 5] == Filter.StepForFc(2986) + 1 && ch.OutputLevel == 0 && !ch.Mute && ch.HighPassFilter.Slope == 12);
        }

        // The channel button's default on a private preset, on a channel other than the selected one.
        [Fact]
        public void ChannelFreeDefault()
        {
            Channel ch = Ch(0);
            device.selectChannel(Ch(1));
            Edit(() => device.changeChannelFreeOutputLevel(ch, -6, O()), () => Live(0x27)[0] == 6 && ch.FreeOutputLevel == -6);
            Edit(() => device.changeChannelFreeDelay(ch, 40, O()), () => Delay(0x52, 0) == 40 && ch.FreeDelay == 40);
            Edit(() => device.changeChannelOutput(ch, OutputChannelEnum.Sub), () => ch.OutputChannelType == OutputChannelEnum.Sub);
            Edit(() => device.changeParametricFreeEqParameter(ch.FreeBands[2], ch, 5, EqParameter.Gain, O()), () => Band(0x43, 0, 2)[2] == 61 + 5 && ch.FreeBands[2].BandGain == 5);
            // Changes recorded so far are dropped, so `Saw` in the next step matches only a change
            // raised by the default itself.
            s.Forget();
            Edit(() => device.defaultFreeConfigurationForChannel(ch), () => s.Saw(TypeChangeEnum.ChannelConfigurationCopied));
            // The free level, free delay and output type are all back to their defaults on the
            // device: 0, 0 and Stereo.
            Assert.Equal(new[] { 0, 0, (int)OutputChannelEnum.Stereo }, new[] { Live(0x27)[0], Delay(0x52, 0), Live(0x20)[0] });
            Assert.Equal(new byte[] { 9, 7, 61 }, Band(0x43, 0, 2));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { ch.FreeOutputLevel, ch.FreeDelay, ch.FreeBands[2].BandGain });
            Assert.Equal(OutputChannelEnum.Stereo, ch.OutputChannelType);
            // Applying the default to channel 0 leaves channel 1 as the selected channel.
            Assert.Same(Ch(1), device.SelectedChannel);
        }

        [Fact]
        public void VolumeEdits()
        {
            // Master volume -30 dB is stored as 30 in byte 0 of record 0x23. Sub volume uses byte
            // 1 of the same record.
            Edit(() => device.changeMasterVolume(-30, O()), () => Set(0x23)[0] == 30 && device.MasterVolume == -30);
            Edit(() => device.changeSubVolume(-8, O()), () => Set(0x23).SequenceEqual(new byte[] { 30, 8 }) && device.SubVolume == -8);
            // The lock flags follow the same layout in record 0x24: master in byte 0, sub in byte
            // 1.
            Edit(() => device.lockMasterVolume(true), () => Set(0x24)[0] == 1 && device.IsMasterVolumeLocked);
            Edit(() => device.lockSubVolume(true), () => Set(0x24).SequenceEqual(new byte[] { 1, 1 }) && device.IsSubVolumeLocked);
            // Muting all sets every mute byte in 0x22. Unmuting clears all of them, and the model
            // follows for channel 0 too.
            Edit(() => device.muteAllChannel(true), () => Set(0x22).All(m => m == 1) && device.areAllChannelMuted());
            Edit(() => device.muteAllChannel(false), () => Set(0x22).All(m => m == 0) && !Ch(0).Mute);
            Edit(() => device.changeRemoteControllerSelection(DSPDeviceSubRemoteSelection.NO_REMOTE), () => Set(0x0F)[0] == (byte)DSPDeviceSubRemoteSelection.NO_REMOTE && device.RemoteSelection == DSPDeviceSubRemoteSelection.NO_REMOTE);
        }

        [Fact]
        public void SettingsEdits()
        {
            // Record 0x08 keeps the switch-off delay in byte 0 and the switch-on delay in byte 1,
            // as the next check shows with 3 then 5.
            Edit(() => device.changeSwitchOnDelay(5), () => Set(0x08)[1] == 5 && device.SwitchOn == 5);
            Edit(() => device.changeSwitchOffDelay(3), () => Set(0x08).SequenceEqual(new byte[] { 3, 5 }) && device.SwitchOff == 3);
            var autoremote = new Dictionary<string, int>
            {
                { "kDSPAutoremoteEnabled", 1 }, { "kDSPAutoremoteOnMinThreshold", 40 }, { "kDSPAutoremoteOffMinThreshold", 20 },
                { "kDSPAutoremoteOnMinTime", 2 }, { "kDSPAutoremoteOffMinTime", 4 }
            };
            // The five autoremote values reach record 0x09 in this order: enabled, on threshold,
            // off threshold, on time, off time.
            Edit(() => device.enableAutoremote(autoremote), () => Set(0x09).SequenceEqual(new byte[] { 1, 40, 20, 2, 4 }) && device.AutoremoteData["kDSPAutoremoteOffMinTime"] == 4);
            var autoswitch = new Dictionary<string, int> { { "kDSPAutoremoteEnabled", 1 }, { "kDSPAutoswitchTime", 7 } };
            Edit(() => device.enableAutoswitch(autoswitch), () => Set(0x2C).SequenceEqual(new byte[] { 1, 7 }) && device.AutoswitchData["kDSPAutoswitchTime"] == 7);
            Edit(() => device.bypassSpeakerTest(true), () => Set(0xF3)[0] == 1 && device.SpeakerTestBypass);
            // The barcode is stored as its ASCII bytes in record 0x0C.
            Edit(() => device.saveBarCode("ALE802DE8049999"), () => Encoding.ASCII.GetString(Set(0x0C)) == "ALE802DE8049999" && device.Barcode == "ALE802DE8049999");
            // The serial is two bytes, high byte first: 0x2345 becomes 0x23 then 0x45.
            Edit(() => device.saveSerial(0x2345), () => s.Dsp.Serial.SequenceEqual(new byte[] { 0x23, 0x45 }) && device.SerialNumber == 0x2345);
        }

        [Fact]
        public void AmplifierEdits()
        {
            Edit(() => device.changeChannelLoad(Ch(0), ChannelLoadEnum.Load4Ohm), () => Set(0xF2)[0] == (byte)ChannelLoadEnum.Load4Ohm && Ch(0).Load == ChannelLoadEnum.Load4Ohm);
            // Bridging channels 0 and 1 sets one flag byte for each channel in record 0xF1.
            Edit(() => device.BridgeChannels(Ch(0), Ch(1), ChannelBridgedEnum.Bridged), () => Set(0xF1)[0] == 1 && Set(0xF1)[1] == 1 && Ch(1).BridgedChannel == ChannelBridgedEnum.Bridged);
            // The power supply edit is confirmed through the raised `PowerSupplyChanged`, since no
            // model property is read here.
            Edit(() => device.changePowerSupply(PowerSupplyStage.High), () => Set(0x80)[0] == (byte)PowerSupplyStage.High && s.Saw(TypeChangeEnum.PowerSupplyChanged));
        }
    }
}
