using System.Collections.Generic;

using DaldeLor.Logic.Channels;

namespace DaldeLor.Logic
{
    // The device variant byte of the handshake is mapped in SerialPortOpenState, so these
    // numbers are internal.
    public enum DSPDeviceEnum
    {
        None = 0,
        IXVEVIK_E800 = 1,
        IXVEVIK_E802 = 2,
        M18 = 3,
        DSP_plus_relay = 4,
        ampLib2050 = 5,

        // Front-end names of the same devices.
        DSPDeviceIXVEVIK_E800 = IXVEVIK_E800,
        ELTETO = IXVEVIK_E800,
        IXVEVIK_E802DSP = IXVEVIK_E802
    }

    // Wire byte of Get/SetRemoteControllerSourceGain; the code fixes no number, so the numbers
    // follow declaration order.
    public enum DSPDeviceSubRemoteSelection
    {
        Master,
        Sub,
        NO_REMOTE,
        AMPLIFICATOR_REMOTE
    }

    // The autoremote selector casts its index: 0 off, 1 AC detection, 2 DC detection.
    public enum DSPDeviceAutoremote
    {
        Disabled = 0,
        MainInput = 1,
        OFF = Disabled
    }

    public enum DSPDeviceTemperatureStatus
    {
        NotPlugged,
        Normal,
        Hot,
        Burn,
        Broken,

        // Front-end names of the same values.
        NORMAL = Normal,
        HIGH = Hot,
        CRITICAL = Burn,
        MUTED = Broken
    }

    public enum DSPDeviceBatteryStatus
    {
        NotPlugged,
        Low,
        Normal,

        // Front-end names of the same values.
        WITHOUT_BATTERY = NotPlugged,
        LOW = Low,
        IN_USE = Normal
    }

    // Byte of SetPowerSupply; numbers follow declaration order.
    public enum PowerSupplyStage
    {
        Low,
        High
    }

    // Stored as an int under DelayUnitKey, so 0 (the default) must be a unit.
    public enum DelayUnit
    {
        MS = 0,
        Cm = 1,
        Inch = 2,

        // Front-end names of the same units.
        ms = MS,
        kDelayUnitMilleseconds = MS,
        kDelayUnitMeters = Cm,
        kDelayUnitInches = Inch
    }

    public enum EqParameter
    {
        Gain,
        CentralFrequency,
        QFactor,

        // Front-end names of the same parameters.
        GAIN = Gain,
        BandGain = Gain,
        DELTA = CentralFrequency,
        Delta = CentralFrequency,
        Q = QFactor,
        OperationalQ = QFactor
    }

    // The four amplifier chips of the chip status push, as getChipTemperature indexes them.
    public enum AmplifierChipEnum
    {
        AMPLIFICADOR_CH1_CH2 = 0,
        AMPLIFICADOR_CH3_CH4 = 1,
        AMPLIFICADOR_CH5_CH6 = 2,
        AMPLIFICADOR_CH7_CH8 = 3
    }

    public delegate void DSPDevicetDataDidChange(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData);

    public delegate void DSPDeviceDataFromDSP(Dictionary<string, object> accessoryData);

    public delegate void GlobalDelayUnitDidChange(DelayUnit unit);

    public delegate void SetupUpdatedForChange(Setup setup);

    public delegate void USBHostStatusDidChengeEvent(USBHost host);
}
