using System.Collections;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Inputs;
using Xunit;

namespace DaldeLor.Tests
{
    public class DeviceModelTests
    {
        [Fact]
        public void InitializeWithDeviceTypeBuildsSetupsInputsAndChannels()
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);

            Assert.Equal(6, device.SetupList.Count);
            Assert.Equal(3, device.InputsList.Count);
            Assert.IsType<USBInput>(device.InputsList[1]);
            Assert.Equal(8, device.Channels.Count);
            Channel channel = (Channel)device.Channels[7];
            Assert.Equal(30, channel.Bands.Count);
            Assert.Equal(20480, channel.LowPassFilter.Fc);
            Assert.Equal(8, ((ArrayList)((AnalogInput)device.InputsList[0]).Weights).Count);
        }
    }
}
