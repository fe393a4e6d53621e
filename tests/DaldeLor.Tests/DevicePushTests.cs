/*
 * Tests the frames the amplifier sends on its own while connected, and how they change the
 * DSPDevice model and its data events. Every test in the class shares one ConnectedDevice, so they
 * change one live amplifier through Execute commands. Each test polls the model until the pushed
 * value arrives. Two tests do not go over the network. One puts bytes straight into a socket's
 * private read buffer. The other parses a frame buffer directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Connection.States;
using DaldeLor.Logic.Inputs;
using Xunit;

namespace DaldeLor.Tests
{
    // What the amplifier pushes on its own (F0 frames), as the status bar, meters and main window
    // take it.
    public class DevicePushTests : IClassFixture<ConnectedDevice>
    {
        /// <summary>
        /// One connected session for the whole class. The constructor runs again for each test, but
        /// the fixture is created only once.
        /// </summary>
        readonly ConnectedDevice s;
        readonly DSPDevice device = DSPDevice.GetInstance();

        public DevicePushTests(ConnectedDevice session)
        {
            s = session;
            // Clearing the recorded changes makes s.Saw report only what this test caused.
            s.Forget();
        }

        Channel Ch(int index)
        {
            return (Channel)device.Channels[index];
        }

        // A frame may reach the program cut across two reads, even inside its header.
        [Fact]
        public void AFrameCutAcrossTwoReadsIsReadWhole()
        {
            var state = new ConnectedState { Subject = Connector.GetInstance() };
            var socket = new DSPSocket("127.0.0.1", 0);
            // readBuffer is private, so reflection puts bytes in directly. The parser then sees
            // the split that a network read could produce.
            FieldInfo read = typeof(DSPSocket).GetField("readBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
            byte[] frame = { 0xAA, 0x55, 0xF0, 0x23, 0x04, 0x00, 0x00, 0x16, 0x05 };
            // The first read holds only three bytes, which ends inside the header. The parser must
            // keep them until the rest arrives.
            read.SetValue(socket, frame.Take(3).ToArray());
            state.HandleSocketEventHasBytesAvailabl(socket);
            read.SetValue(socket, frame.Skip(3).ToArray());
            state.HandleSocketEventHasBytesAvailabl(socket);
            // The frame's last bytes are 0x16 = 22 and 0x05 = 5, and they must become master -22
            // and sub -5.
            Assert.Equal(new[] { -22, -5 }, new[] { device.MasterVolume, device.SubVolume });
        }

        [Fact]
        public void InputLevelsArePushedWhileTheReadbackIsOn()
        {
            var levels = new List<ArrayList>();
            // Only RMS readback events are kept. The list is locked because the handler adds to it
            // while the test thread polls it.
            DSPDeviceDataFromDSP meter = data =>
            {
                if ((DataFromDSP)data["typeChange"] == DataFromDSP.DataFromDSPRMSReadback)
                    lock (levels)
                        levels.Add((ArrayList)data["kDSPRMSReadbackValues"]);
            };
            device.dataFromDSPEvent += meter;
            s.Dsp.Execute("levels -6 -12 -18 -24 -30 -36 -42 -48");

            Connector.GetInstance().sendCommand(new Command(CommandType.SetRMSReadback, new Dictionary<string, object> { { "kDSPRMSReadbackEnable", 1 } }));
            DeviceSession.Wait(() => { lock (levels) return levels.Count > 0; });
            Connector.GetInstance().sendCommand(new Command(CommandType.SetRMSReadback, new Dictionary<string, object> { { "kDSPRMSReadbackEnable", 0 } }));
            // After readback is turned off and the amplifier confirms it, 300 ms lets frames
            // already in flight arrive. The count taken then must not grow during the next 500 ms.
            DeviceSession.Wait(() => s.Dsp.Settings[0x0A][0] == 0);
            Thread.Sleep(300);
            int count;
            lock (levels)
                count = levels.Count;
            Thread.Sleep(500);
            device.dataFromDSPEvent -= meter;

            Assert.Equal(-18, (double)levels[0][2], 1);
            Assert.Equal(-48, (double)levels[0][7], 1);
            Assert.Equal(count, levels.Count);
        }

        // Each output level comes as a whole byte, counted in 255ths, and a 24-bit fraction.
        [Fact]
        public void OutputLevelsCountTheirFirstByte()
        {
            // A 40-byte buffer with only the whole-byte part of the first level set: 0x80 = 128.
            // The expected value is 20·log10(128/255) + 2.1, about -5.99 + 2.1 = -3.89.
            byte[] frame = new byte[40];
            frame[3] = 0x1A;
            frame[7] = 0x80;
            var levels = (ArrayList)Command.DataValuesForBufferFromDSP(frame)["kDSPRMSReadbackValues"];
            Assert.Equal(20 * Math.Log10(128 / 255.0) + 2.1, (double)levels[0], 3);
        }

        [Fact]
        public void ClippingChipsSpeakersBatteryAndTemperatureReachTheModel()
        {
            s.Dsp.Execute("clip 1");
            DeviceSession.Wait(() => device.IsInputClipping);
            // Chip 1 reports Burn, and channels 2 and 3 clip, while channel 0 stays clear.
            s.Dsp.Execute("chip 1 2 1");
            DeviceSession.Wait(() => device.getChipTemperature(1) == DSPDeviceTemperatureStatus.Burn && Ch(2).IsClipping && Ch(3).IsClipping);
            Assert.False(Ch(0).IsClipping);
            s.Dsp.Execute("speaker 4 1");
            DeviceSession.Wait(() => Ch(4).SpeakerStatus == SpeakerStatusEnum.OpenCircuit && device.AreOutputSpeakersOpen);
            s.Dsp.Execute("speaker 6 2 1");
            DeviceSession.Wait(() => Ch(6).SpeakerStatus == SpeakerStatusEnum.ShortCircuit && Ch(6).Overcurrent && device.IsOutputShortcutted);
            s.Dsp.Execute("battery 12.6 40");
            DeviceSession.Wait(() => Math.Abs(device.BatteryLevel - 12.6) < 0.05 && Math.Abs(device.TemperatureLevel - 40) < 0.1);
            Assert.Equal(DSPDeviceBatteryStatus.Normal, device.BatteryStatus);
            Assert.Equal(DSPDeviceTemperatureStatus.Normal, device.Temperature);
        }

        [Fact]
        public void VolumeInputAndMutingChangedOnTheDeviceReachTheModel()
        {
            // The amplifier's values 18 and 4 arrive in the model as -18 and -4.
            s.Dsp.Execute("volume 18 4");
            DeviceSession.Wait(() => device.MasterVolume == -18 && device.SubVolume == -4);
            // Routing iPod must select InputsList[1], the USB input.
            s.Dsp.Execute("input " + (int)InputRoutingEnum.iPod);
            DeviceSession.Wait(() => device.CurrentInput == device.InputsList[1] && device.CurrentInput.InputRouting == InputRoutingEnum.iPod);
            s.Dsp.Execute("mute 1 0 0 0 0 0 0 1");
            DeviceSession.Wait(() => Ch(0).Mute && Ch(7).Mute);
            Assert.False(Ch(1).Mute);
        }

        [Fact]
        public void APresetSelectedOnTheDeviceIsReadBackIntoTheModel()
        {
            // Preset 3 is expected to read the amplifier's Presets[2]. Its Configuration[0x21][3]
            // = 7 should then show as -7 on channel 3.
            s.Dsp.Presets[2].Configuration[0x21][3] = 7;
            // As the main window answers a preset change pushed by the device.
            DSPDeviceDataFromDSP onPreset = data =>
            {
                if ((DataFromDSP)data["typeChange"] == DataFromDSP.DataFromDSPPresetChange)
                    device.readSetupForSlotFromRemote((int)data["slot"]);
            };
            device.dataFromDSPEvent += onPreset;

            s.Dsp.Execute("preset 3");

            // SlotLoaded means the read started by the handler has finished. The wait is 10 s
            // because a whole setup is read.
            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.SlotLoaded), 10000);
            device.dataFromDSPEvent -= onPreset;
            Assert.IsType<ConnectedState>(Connector.GetInstance().CurrentState);
            Assert.Equal(3, device.SelectedPreset);
            Assert.Equal(-7, Ch(3).OutputLevel);
            Assert.Equal("CLUB", device.getSetupWithTag(2).getButtonTitle());
        }
    }
}
