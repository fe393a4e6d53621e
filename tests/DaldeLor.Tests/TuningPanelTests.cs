using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters.EQs;
using Xunit;

namespace DaldeLor.Tests
{
    // Jobs that only the panels of the Tuning tab and the preset tile's menu reach, called as they
    // call them.
    public class TuningPanelTests : IClassFixture<ConnectedDevice>
    {
        readonly ConnectedDevice s;
        readonly DSPDevice device = DSPDevice.GetInstance();

        public TuningPanelTests(ConnectedDevice session)
        {
            s = session;
        }

        // On a private preset TuningEQPanel resets a band through its free twin (same Fo), which
        // the device resets (W 01 43); a band without a twin has none.
        [Fact]
        public void FreeBandResetThroughItsTwin()
        {
            Channel ch = (Channel)device.Channels[3];
            device.selectChannel(ch);
            ParametricEq free = ch.FreeBands[2];
            ParametricEq band = ch.Bands.First(b => b.Fo == free.Fo);
            Assert.Same(free, ch.getEquivalentFreeEq(band));
            Assert.Null(ch.getEquivalentFreeEq(ch.Bands.First(b => ch.FreeBands.All(f => f.Fo != b.Fo))));

            int gain = (7 * 3 + 2) * 3 + 2;
            device.changeParametricFreeEqParameter(free, ch, -5, EqParameter.Gain, new Dictionary<string, object>());
            DeviceSession.Wait(() => s.Dsp.Live[0x43][gain] == 61 - 5 && free.BandGain == -5);
            device.setDefaultFreeEQ(ch.getEquivalentFreeEq(band), new Dictionary<string, object>());
            DeviceSession.Wait(() => s.Dsp.Live[0x43][gain] == 61 && free.BandGain == 0);
        }

        [Fact]
        public void ExternalSwitchIsRefusedWhileConnected()
        {
            device.enableExternalSwitchSelection(true);
            Assert.False(device.IsExternaSwitchEnabled);
        }
    }

    // The same jobs offline, on the current preset.
    public class TuningPanelOfflineTests
    {
        readonly DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);

        [Fact]
        public void ExternalSwitchToggles()
        {
            device.enableExternalSwitchSelection(true);
            Assert.True(device.IsExternaSwitchEnabled);
            device.enableExternalSwitchSelection(false);
            Assert.False(device.IsExternaSwitchEnabled);
        }

        // A name given on a channel button is kept in the preset and comes back with it.
        [Fact]
        public void ChannelNameTravelsWithThePreset()
        {
            Channel ch = (Channel)device.Channels[2];
            device.changeChannelAlias(ch, "Tweeter L");
            string text = new JavaScriptSerializer().Serialize(device.getCurrentConfiguration());
            device.changeChannelAlias(ch, null);

            device.selectSetupForSlot(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text), 1);
            Assert.Equal("Tweeter L", ((Channel)device.Channels[2]).Alias);
        }

        // The channel button's default on a private preset clears the free level, delay and bands,
        // and leaves the channel's own level.
        [Fact]
        public void FreeDefaultOfAChannel()
        {
            Channel ch = (Channel)device.Channels[1];
            device.changeChannelOutputLevel(ch, -9, new Dictionary<string, object>());
            device.changeChannelFreeOutputLevel(ch, -6, new Dictionary<string, object>());
            device.changeChannelFreeDelay(ch, 40, new Dictionary<string, object>());
            device.changeParametricFreeEqParameter(ch.FreeBands[0], ch, 3, EqParameter.Gain, new Dictionary<string, object>());

            device.defaultFreeConfigurationForChannel(ch);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { ch.FreeOutputLevel, ch.FreeDelay, ch.FreeBands[0].BandGain });
            Assert.Equal(-9, ch.OutputLevel);
        }

        // TuningVolumePanel turns the sub knob only while a channel is a sub output.
        [Fact]
        public void SubVolumeNeedsASubChannel()
        {
            foreach (Channel ch in device.Channels)
                device.changeChannelOutput(ch, OutputChannelEnum.Stereo);
            Assert.False(device.isSubAvailable());
            device.changeChannelOutput((Channel)device.Channels[7], OutputChannelEnum.Sub);
            Assert.True(device.isSubAvailable());
        }
    }
}
