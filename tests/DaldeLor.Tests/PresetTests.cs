using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using DspStandIn;
using Newtonsoft.Json;
using Xunit;

namespace DaldeLor.Tests
{
    // Presets as the preset panel handles them, against the amplifier stand-in's slots.
    public class PresetTests : IClassFixture<ConnectedDevice>
    {
        const string Public = "00000000000000000000000000000000";
        /// <summary>
        /// xUnit creates one ConnectedDevice per class through IClassFixture, so every test here
        /// shares this session and the singleton device.
        /// </summary>
        readonly ConnectedDevice s;
        readonly DSPDevice device = DSPDevice.GetInstance();

        public PresetTests(ConnectedDevice session)
        {
            s = session;
            // xUnit builds a new instance for each test, so Forget runs before every test on the
            // shared session, which keeps the Saw checks below apart from earlier tests.
            s.Forget();
        }

        Channel Ch(int index)
        {
            // The cast throws if an entry of Channels is not a Channel.
            return (Channel)device.Channels[index];
        }

        [Fact]
        public void SelectingAPresetSendsItsConfiguration()
        {
            Dictionary<string, object> json = device.getCurrentConfiguration();
            var configuration = (Dictionary<string, object>)json["configuration"];
            var channel = (Dictionary<string, object>)((ArrayList)configuration["channels"])[3];
            channel["outlevel"] = -9;
            ((Dictionary<string, object>)((ArrayList)channel["eqs"])[10])["gain"] = 4;
            ((Dictionary<string, object>)((ArrayList)configuration["inputs"])[2])["value"] = -4;
            var lowPass = (Dictionary<string, object>)channel["lpf"];
            lowPass["cutoff"] = 1000;
            lowPass["slope"] = 18;
            // Puts the edited JSON on the setup with tag 1, which goes with slot 2, the preset
            // selected next.
            device.getSetupWithTag(1).SetupJSON = json;

            PresetConfigurationSender.SendJSONConfigurationToDSP(json);
            device.SelectedPreset = 2;

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.PresetConfigurationSend));
            // The Tuning views' refresh cases take the applied configuration.
            Assert.True(s.Saw(TypeChangeEnum.onjsonMapToSetup) && s.Saw(TypeChangeEnum.VariantChanged) && s.Saw(TypeChangeEnum.FreeinputGainSetup));
            Assert.Equal(9, s.Dsp.Live[0x21][3]);
            // The index works out as (30 * 3 + 10) * 3 + 2 = 302; the byte there is expected to be
            // 61 plus the gain of 4, the same 61 base that TuningPanelTests uses for free bands.
            Assert.Equal(61 + 4, s.Dsp.Live[0x40][(30 * 3 + 10) * 3 + 2]);
            Assert.Equal(4, s.Dsp.Live[0x11][2]);
            // Compares the three bytes starting at offset 3 * 6 = 18 in table 0x30.
            Assert.Equal(new byte[] { 1, 3, (byte)(Filter.StepForFc(1000) + 1) }, s.Dsp.Live[0x30].Skip(3 * 6).Take(3).ToArray());
            Assert.Equal(-9, Ch(3).OutputLevel);
            Assert.Equal(4, Ch(3).Bands[10].BandGain);
            Assert.Equal(-4, device.getAttenuationForChannel(2));
            Assert.Equal(1000, Ch(3).LowPassFilter.Fc);
        }

        [Fact]
        public void RenamingAPresetStoresItsTitleOnTheDevice()
        {
            Setup road = device.getSetupWithTag(0);

            // Slot 1 is the slot for tag 0, so the title is expected on Presets[0] and on the road
            // button.
            device.saveTitleForSlot("NIGHT", road, 1);

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.SlotTitleSaved));
            Assert.Equal("NIGHT", s.Dsp.Presets[0].Title);
            Assert.Equal("NIGHT", road.getButtonTitle());
        }

        [Fact]
        public void StoringAPublicPresetSavesTheLiveConfigurationInItsSlot()
        {
            Setup setup = device.getSetupWithTag(3);

            device.saveTitleForSlot("BEACH", setup, 4);
            device.storePreset(4, Public);

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.PresetOwnerStored));
            Preset slot = s.Dsp.Presets[3];
            Assert.True(slot.Stored);
            Assert.Equal("BEACH", slot.Title);
            Assert.Equal(Public, slot.Owner);
            Assert.Equal(s.Dsp.Live[0x40], slot.Configuration[0x40]);
            Assert.True(setup.IsInDSP);
            Assert.False(setup.IsPrivate);
            // Slot 4 maps to bit 1 << 3 = 8 of SlotMask.
            Assert.Equal(8, device.SlotMask & 8);
        }

        [Fact]
        public void StoringAPrivatePresetKeepsItsOwnerAndNoCertificateUnlocksIt()
        {
            Setup club = device.getSetupWithTag(2);
            string owner = club.OwnerId;
            s.Dsp.Presets[2].Configuration[0x21][0] = 15;

            // Slot 3 is tag 2 and Presets[2], the club setup read above.
            device.storePreset(3, owner);

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.PresetOwnerStored));
            Assert.Equal(s.Dsp.Live[0x21][0], s.Dsp.Presets[2].Configuration[0x21][0]);
            Assert.Equal(owner, s.Dsp.Presets[2].Owner);
            Assert.True(club.IsPrivate);
            Assert.Equal(owner, club.OwnerId);
            Assert.False(club.areChangesAllowed());
        }

        [Fact]
        public void ReloadingAPresetReadsItFromTheDeviceAndLoadsIt()
        {
            var drive = new Preset { Stored = true, Title = "DRIVE" };
            drive.Configuration[0x21][0] = 14;
            drive.Configuration[0x44][5] = 1;
            s.Dsp.Presets[4] = drive;

            device.readSetupForSlot(5);

            // Gives a 10000 limit where the other waits pass none, because the slot must be read
            // and then loaded.
            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.SlotLoaded), 10000);
            Assert.Equal(5, s.Dsp.ActivePreset);
            Assert.Equal(14, s.Dsp.Live[0x21][0]);
            Assert.Equal(5, device.SelectedPreset);
            // A stored magnitude of 14 comes back as a model level of -14.
            Assert.Equal(-14, Ch(0).OutputLevel);
            Assert.True(Ch(5).BypassEQs);
            Assert.Equal("DRIVE", device.getSetupWithTag(4).getButtonTitle());
        }

        [Fact]
        public void DeletingAPresetErasesItsSlot()
        {
            Setup setup = device.getSetupWithTag(5);
            device.storePreset(6, Public);
            // Also waits for bit 32 of SlotMask, which is slot 6 (1 << 5), so the slot is stored
            // before it is deleted.
            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.PresetOwnerStored) && (device.SlotMask & 32) == 32);

            Connector.GetInstance().sendCommand(new Command(CommandType.SetPresetOwner, new Dictionary<string, object> { { "slot", 5 }, { "value", Public } }) { TypeChange = TypeChangeEnum.PresetOwnerStored });
            device.saveTitleForSlot("", setup, 6);
            device.deletePreset(6);

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.PresetDeleted));
            Assert.True(s.Saw(TypeChangeEnum.INPUT_ROUTING_IN_DSP_CONFIGURATION));
            Assert.False(s.Dsp.Presets[5].Stored);
            Assert.Equal("", s.Dsp.Presets[5].Title);
            Assert.False(setup.IsInDSP);
            Assert.Equal(0, device.SlotMask & 32);
        }

        [Fact]
        public void ResettingAPresetToItsDefaultSendsTheFactoryConfiguration()
        {
            Setup setup = device.SelectedSetup;
            device.changeChannelOutputLevel(Ch(2), -20, new Dictionary<string, object>());
            DeviceSession.Wait(() => s.Dsp.Live[0x21][2] == 20 && Ch(2).OutputLevel == -20);
            Dictionary<string, object> factory = device.getDefaultJSONConfiguration();

            PresetConfigurationSender.SendJSONConfigurationToDSP(factory);
            Connector.GetInstance().sendCommand(new Command(CommandType.KeepAliveCommand, new Dictionary<string, object> { { "setup", setup }, { "jsonConf", factory } }) { TypeChange = TypeChangeEnum.DefaultConfiguration });

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.DefaultConfiguration));
            Assert.Equal(0, s.Dsp.Live[0x21][2]);
            Assert.Equal(0, Ch(2).OutputLevel);
            var channels = (ArrayList)((Dictionary<string, object>)setup.SetupJSON["configuration"])["channels"];
            Assert.Equal(0, ((Dictionary<string, object>)channels[2])["outlevel"]);
            Assert.True(setup.Changed);
        }

        [Fact]
        public void CopyingAPresetToAnotherSlotCopiesItsConfiguration()
        {
            Setup from = device.getSetupWithTag(0), to = device.getSetupWithTag(1);

            // Slots 1 and 2 are tags 0 and 1. The assertions run without a Wait, so the copy is
            // expected to finish before the call returns.
            device.copyConfigurationFromSlot(1, 2);

            Assert.True(s.Saw(TypeChangeEnum.ConfigurationCopiedToSlot));
            Assert.True(to.Changed);
            // Different objects whose serialized configurations match, so the copy is a separate
            // tree and not a shared reference.
            Assert.NotSame(from.SetupJSON, to.SetupJSON);
            Assert.Equal(JsonConvert.SerializeObject(from.SetupJSON["configuration"]), JsonConvert.SerializeObject(to.SetupJSON["configuration"]));
        }

        [Fact]
        public void TheMassProductionConfigurationIsPushedToTheDevice()
        {
            PresetConfigurationSender.SendJSONConfigurationToDSP(device.getConfigurationForManualMassProduction());

            DeviceSession.Wait(() => s.Saw(TypeChangeEnum.PresetConfigurationSend));
            Assert.All(s.Dsp.Live[0x21], level => Assert.Equal(60, level));
            Assert.All(s.Dsp.Live[0x11], attenuation => Assert.Equal(12, attenuation));
            Assert.All(device.Channels.Cast<Channel>(), channel => Assert.Equal(-60, channel.OutputLevel));
            Assert.Equal(-12, device.getAttenuationForChannel(0));
        }
    }
}
