/*
 * Builds a fresh model for each device type and checks the counts and defaults of what
 * InitializeWithDeviceType creates, without any connection.
 */
using System.Collections;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Inputs;
using Xunit;

namespace DaldeLor.Tests
{
    public class DeviceModelTests
    {
        [Theory]
        [InlineData(DSPDeviceEnum.IXVEVIK_E800, 8)]
        [InlineData(DSPDeviceEnum.M18, 6)]
        public void InitializeWithDeviceTypeBuildsSetupsInputsAndChannels(DSPDeviceEnum type, int channels)
        {
            // Only the channel count depends on the type: 8 for IXVEVIK_E800 and 6 for M18.
            DSPDevice device = TestDevice.Fresh(type);

            Assert.Equal(6, device.SetupList.Count);
            Assert.Equal(3, device.InputsList.Count);
            Assert.IsType<USBInput>(device.InputsList[1]);
            Assert.Equal(6, device.AttenuationForAllChannels.Count);
            Assert.Equal(8, ((ArrayList)((ToslinkInput)device.InputsList[2]).Weights).Count);
            Assert.Equal(channels, device.Channels.Count);
            // The last channel's tag equals its index, for example 7 for the E800.
            Channel channel = (Channel)device.Channels[channels - 1];
            Assert.Equal(channels - 1, channel.ChannelTag);
            Assert.Equal(30, channel.Bands.Count);
            Assert.Equal(20480, channel.LowPassFilter.Fc);
            Assert.Equal(0, channel.OutputLevel);
        }
    }
}
