/*
 * Tests that connect the library to a local amplifier and WiFi module server through a
 * DeviceSession, then check what reaches the model. The WiFi test only switches the module
 * server's SSID, and each check reads the server again. The connect tests change the amplifier's
 * data before calling Connect, then read the DSPDevice model after ConnectionEnabled. The refusal
 * and timeout tests call connectToDevice directly and wait for ConnectionDisabled. Every test
 * disposes its session, which puts the connection settings back to their defaults, so the tests do
 * not share a connection.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Connection.States;
using Xunit;

namespace DaldeLor.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectsOverTheAmplifiersWiFiAndFillsTheModelFromTheDevice()
        {
            using (var s = new DeviceSession())
            {
                WiFiModule module = WiFiModule.SharedModule();
                // With an SSID that is not the amplifier's, the check should not count as a DSP
                // WiFi connection, and no module version is read.
                s.Module.Settings["ssid"] = "HomeNetwork";
                module.checkWiFiConnection();
                Assert.False(WiFiModule.IsConnectedToDSPWifi());
                Assert.Null(module.getModuleVersion());

                s.Module.Settings["ssid"] = "IXVEVIK-MELMEDEX-1234";
                s.Module.Version = 1.7m;
                module.checkWiFiConnection();
                Assert.True(WiFiModule.IsConnectedToDSPWifi());
                DeviceSession.Wait(() => module.getModuleVersion() == "1.7" && module.getModuleMACAddress() == s.Module.MacAddress);
                // A whole-number version comes as a JSON integer, or as 2.0.
                foreach (decimal whole in new[] { 2m, 3.0m })
                {
                    // Each round goes back to the home SSID first, so the next check is a new
                    // switch onto the amplifier's network, as in the first connect.
                    s.Module.Settings["ssid"] = "HomeNetwork";
                    module.checkWiFiConnection();
                    s.Module.Settings["ssid"] = "IXVEVIK-MELMEDEX-1234";
                    s.Module.Version = whole;
                    module.checkWiFiConnection();
                    // (int)whole + ".0" turns both 2m and 3.0m into "2.0" and "3.0", so both
                    // encodings must give the same string.
                    DeviceSession.Wait(() => module.getModuleVersion() == (int)whole + ".0");
                }

                s.Dsp.Live[0x21][4] = 9;
                s.Dsp.Settings[0x23] = new byte[] { 24, 6 };
                s.Dsp.Settings[0x2C] = new byte[] { 1, 8 };
                s.Connect();

                Assert.True(Connector.Connected());
                Assert.IsType<ConnectedState>(Connector.GetInstance().CurrentState);
                Assert.Equal(DSPDeviceEnum.IXVEVIK_E800, s.Device.DeviceType);
                Assert.Equal("03.02.00", s.Device.Firmware);
                Assert.Equal(0x1234, s.Device.SerialNumber);
                Assert.Equal("ALE802DE8041234", s.Device.Barcode);
                // 1 | 4 = 5 marks slots 0 and 2 as filled, and these match the setups with tags 0
                // and 2 read below.
                Assert.Equal(1 | 4, s.Device.SlotMask);
                Assert.Equal(1, s.Device.SelectedPreset);
                Setup road = s.Device.getSetupWithTag(0), club = s.Device.getSetupWithTag(2);
                Assert.Equal("ROAD", road.getButtonTitle());
                Assert.True(road.IsInDSP);
                Assert.False(road.IsPrivate);
                Assert.Equal("CLUB", club.getButtonTitle());
                Assert.True(club.IsPrivate);
                Assert.Equal(s.Dsp.Presets[2].Owner, club.OwnerId);
                Assert.Equal(-9, ((Channel)s.Device.Channels[4]).OutputLevel);
                Assert.Equal(-24, s.Device.MasterVolume);
                Assert.Equal(-6, s.Device.SubVolume);
                Assert.Equal(1, s.Device.AutoswitchData["kDSPAutoremoteEnabled"]);
                Assert.Equal(8, s.Device.AutoswitchData["kDSPAutoswitchTime"]);
                // The preset tiles' in-DSP refresh takes the connect.
                Assert.True(s.Saw(TypeChangeEnum.USB_IN_DSP_CONFIGURATION));
            }
        }

        /// <summary>
        /// Skipped unless LD_PRELOAD names ptyshim (see SerialFactAttribute).
        /// </summary>
        [SerialFact]
        public void ConnectsOverTheUSBSerialPort()
        {
            using (var s = new DeviceSession())
            {
                s.Dsp.Live[0x50][2] = 1;
                // After this call, the library's USB serial port points at a pseudo-terminal that
                // socat bridges to the amplifier's port.
                s.UseSerialPort();
                Assert.True(USBHost.SharedHost().IsPlugged);

                s.Connect();

                Assert.IsType<ConnectedState>(Connector.GetInstance().CurrentState);
                Assert.Equal("03.02.00", s.Device.Firmware);
                Assert.Equal(1, ((Channel)s.Device.Channels[2]).Phase);
            }
        }

        /// <summary>
        /// Each row changes the amplifier one way from a device that can connect: firmware 03.01.25
        /// instead of 03.02.00, a variant byte of 0x03, or a firmware string with a non-digit in
        /// it.
        /// </summary>
        [Theory]
        [InlineData("030125", 0x01)]
        [InlineData("030200", 0x03)]
        [InlineData("03x200", 0x01)]
        public void RefusesAnOlderFirmwareOrAnotherKindOfDevice(string firmware, byte variant)
        {
            using (var s = new DeviceSession())
            {
                s.Dsp.Firmware = firmware;
                s.Dsp.Variant = variant;

                // This calls connectToDevice directly rather than s.Connect. Connect would wait
                // for ConnectionEnabled, which never comes here. It would also set the flag that
                // makes Dispose disconnect.
                Connector.GetInstance().connectToDevice();

                DeviceSession.Wait(() => s.Saw(TypeChangeEnum.ConnectionDisabled));
                Assert.False(Connector.Connected());
                Assert.IsType<NotConnectedState>(Connector.GetInstance().CurrentState);
                // A null Firmware shows that the refused device's data was never copied into the
                // model.
                Assert.Null(s.Device.Firmware);
            }
        }

        // An amplifier port that takes the connection but never answers: the reply timeout gives up.
        [Fact]
        public void GivesUpWhenTheAmplifierNeverAnswers()
        {
            using (var s = new DeviceSession())
            {
                // Port 0 lets the system choose a free port. The listener never accepts or writes
                // anything, so the TCP connect succeeds but no reply ever comes.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                silent.Start();
                DSPGeneralSettings.GetInstance().setIntForKey(Constants.kPortNumberKey, ((IPEndPoint)silent.LocalEndpoint).Port);

                Connector.GetInstance().connectToDevice();

                // The wait is 15 s instead of the default 5 s, so the library's reply timeout has
                // time to run out.
                DeviceSession.Wait(() => s.Saw(TypeChangeEnum.ConnectionDisabled), 15000);
                Assert.IsType<NotConnectedState>(Connector.GetInstance().CurrentState);
                silent.Stop();
            }
        }

        [Fact]
        public void DisconnectsAsThePowerButtonDoes()
        {
            using (var s = new DeviceSession())
            {
                s.Connect();
                s.Dsp.Settings[0x0A][0] = 1;
                s.Dsp.Settings[0x1A][0] = 1;
                Connector connector = Connector.GetInstance();

                connector.sendCommand(new Command(CommandType.SetOUTRMSReadback, new Dictionary<string, object> { { "kDSPOUTRMSReadbackEnable", 0 } }));
                connector.sendCommand(new Command(CommandType.SetRMSReadback, new Dictionary<string, object> { { "kDSPRMSReadbackEnable", 0 } }));
                // A keep-alive tagged with TypeChange Disconnect is what ends the connection here,
                // after the two readback-off commands.
                connector.sendCommand(new Command(CommandType.KeepAliveCommand, null) { TypeChange = TypeChangeEnum.Disconnect });

                DeviceSession.Wait(() => s.Saw(TypeChangeEnum.ConnectionDisabled));
                Assert.False(Connector.Connected());
                Assert.IsType<NotConnectedState>(connector.CurrentState);
                Assert.Equal(0, s.Dsp.Settings[0x1A][0]);
                Assert.Equal(0, s.Dsp.Settings[0x0A][0]);
            }
        }

        [Fact]
        public void SavesTheWiFiSettingsToTheModule()
        {
            using (var s = new DeviceSession())
            {
                WiFiModule module = WiFiModule.SharedModule();

                module.saveWiFiSettings(new Dictionary<string, object>
                {
                    { "ssid", "IXVEVIK-MELMEDEX-CAR" }, { "mode", "ap" }, { "channel", "6" }, { "encryption", "psk" }, { "key", "car key 1" }
                });

                DeviceSession.Wait(() => s.Module.Settings["ssid"] == "IXVEVIK-MELMEDEX-CAR");
                // The check reads the settings back from the server. Then "6" must come back as
                // Channel6 and "psk" as WiFiEncryptionWPA.
                module.checkWiFiConnection();
                Assert.Equal("IXVEVIK-MELMEDEX-CAR", module.getWiFiSSID());
                Assert.Equal(WiFiChannel.Channel6, module.getWiFiChannel());
                Assert.Equal(WiFiEncryption.WiFiEncryptionWPA, module.getWiFiEncryption());
                Assert.Equal("car key 1", module.getWiFiKey());
            }
        }
    }
}
