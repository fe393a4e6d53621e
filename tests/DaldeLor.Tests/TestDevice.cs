using DaldeLor.Logic;

namespace DaldeLor.Tests
{
    // Builds a new DSPDevice singleton for each test that needs a fresh model.
    internal static class TestDevice
    {
        public static DSPDevice Fresh(DSPDeviceEnum type)
        {
            DSPDevice.GetInstance().removeCurrentDevice();
            DSPDevice device = DSPDevice.GetInstance();
            device.initializeWithDeviceType(type);
            return device;
        }
    }
}
