/*
 * Declares the shared types of the device connection: command kinds, kinds of unsolicited device
 * data, transport kinds and socket stream events. It also declares the delegate signatures used by
 * the connection and the configuration grabber. The aliases at the end of CommandType and
 * DataFromDSP only rename existing members, so they add no values and compare equal to their
 * targets.
 */
namespace DaldeLor.Logic.Connection
{
    // The wire mask and id of each command come from the Command constructor, not from these numbers.
    public enum CommandType
    {
        /// <summary>
        /// The members have no explicit numbers, so they take 0, 1, 2 and so on in declaration
        /// order. Inserting a member shifts every later value, and the aliases still follow their
        /// targets by name.
        /// </summary>
        KeepAliveCommand,
        FWVersionCommand,
        GetSetupStatus,
        ReadSlot,
        LoadSLot,
        SaveSlot,
        DeleteSlot,
        SetSerialNumber,
        GetSetupTitle,
        SetSetupTitle,
        GetDSPSwitchOnOffDelay,
        SetDSPSwitchOnOffDelay,
        GetDSPAutoremote,
        SetDSPAutoremote,
        SetRMSReadback,
        SetOUTRMSReadback,
        GetRemoteSetup,
        SetRemoteSetup,
        GetBarcode,
        SetBarcode,
        GetPresetOwner,
        SetPresetOwner,
        GetRemoteControllerSourceGain,
        SetRemoteControllerSourceGain,
        GetExtraGain,
        SetExtraGain,
        GetSelectedInput,
        SetSelectedInput,
        GetAttenuation,
        SetAttenuation,
        GetEnabledInput,
        SetEnabledInput,
        GetChannelConfiguration,
        SetChannelConfiguration,
        GetChannelOutputLevel,
        SetChannelOutputLevel,
        GetChannelMuting,
        SetChannelMuting,
        MuteAll,
        GetMasterVolume,
        SetMasterVolume,
        GetVolumeLock,
        SetVolumeLock,
        GetChannelFreeOutputLevel,
        SetChannelFreeOutputLevel,
        GetAnalogRouting,
        SetAnalogRouting,
        GetUSBRouting,
        SetUSBRouting,
        GetToslinkRouting,
        SetToslinkRouting,
        GetAutomaticDigitalInputSwitch,
        SetAutomaticDigitalInputSwitch,
        GetxOverConfiguration,
        SetxOverConfiguration,
        GetxOverBypass,
        GetBandConfiguration,
        SetBandConfiguration,
        GetFreeBandConfiguration,
        SetFreeBandConfiguration,
        GetBandBypass,
        SetBandBypass,
        GetBandMaskConfiguration,
        GetChannelPhase,
        SetChannelPhase,
        GetChannelDelay,
        SetChannelDelay,
        GetChannelFreeDelay,
        SetChannelFreeDelay,
        GetChannelDelayBypass,
        SetChannelDelayBypass,
        GetDigitalInputGain,
        SetDigitalInputGain,
        SetPowerSupply,
        GetBridgedChannels,
        SetBridgedChannels,
        GetLoadChannels,
        SetLoadChannels,
        GetSpeakerTestBypass,
        SetSpeakerTestBypass,
        SetExternalSwitchSelection,

        // Front-end names of the same commands.
        Nothing = KeepAliveCommand,
        /// <summary>
        /// CONFIGURATION and CommandTypeDisconnect both equal KeepAliveCommand, so a switch on the
        /// value cannot tell the three apart.
        /// </summary>
        CONFIGURATION = KeepAliveCommand,
        CommandTypeDisconnect = KeepAliveCommand,
        /// <summary>
        /// STORE_IN_SLOT has the same value as SetPresetOwner.
        /// </summary>
        STORE_IN_SLOT = SetPresetOwner,
        CommandTypeWriteRMSReadback = SetRMSReadback,
        /// <summary>
        /// CommandSetExtended and CommandTypeWriteRMSReadback both resolve to SetRMSReadback.
        /// </summary>
        CommandSetExtended = SetRMSReadback,
        CommandTypeWriteOUTRMSReadback = SetOUTRMSReadback,
        GENERIC_SWITCH = SetDSPSwitchOnOffDelay
    }

    // Kind of an unsolicited frame, stored under "typeChange" in dataFromDSPEvent.
    public enum DataFromDSP
    {
        /// <summary>
        /// Value 0, which is also the default of an unset DataFromDSP field.
        /// </summary>
        DataFromDSPNone,
        DataFromDSPRMSReadback,
        DataFromDSPOUTRMSReadback,
        DataFromDSPInputClipping,
        DataFromDSPVolumeChange,
        DataFromDSPInputChange,
        DataFromDSPPresetChange,
        DataFromDSPMutingChange,
        DataFromDSPChipStatus,
        DataFromDSPBatteryTempStatus,

        // Front-end names of the same values.
        RMS_readBack = DataFromDSPRMSReadback,
        INPUT_CLIP = DataFromDSPInputClipping,
        /// <summary>
        /// OUTPUT_CLIP has the same value as the chip status push.
        /// </summary>
        OUTPUT_CLIP = DataFromDSPChipStatus,
        BATTERY_STATUS = DataFromDSPBatteryTempStatus,
        DataFromDSPSlot = DataFromDSPPresetChange,
        SelectInput = DataFromDSPInputChange,
        /// <summary>
        /// Connection equals DataFromDSPVolumeChange, so the two cannot be told apart at runtime.
        /// </summary>
        Connection = DataFromDSPVolumeChange
    }

    public enum ConnectionType
    {
        /// <summary>
        /// Value 0, the default of an unset ConnectionType.
        /// </summary>
        ConnectionTypeSerial,
        ConnectionTypeWiFi
    }

    public enum DSPStreamEvent
    {
        StreamEventNone,
        StreamEventOpenCompleted,
        StreamEventHasBytesAvailable,
        StreamEventErrorOccurred
    }

    public delegate void DataSendToDSP(object source);

    public delegate void ConnectionStringOutput(string text);

    /// <summary>
    /// Gets the socket that raised the event, so one handler can serve more than one socket.
    /// </summary>
    public delegate void DSPSocketStreamEvent(DSPSocket socket, DSPStreamEvent e);
}

namespace DaldeLor.Logic.Connection.States
{
    /// <summary>
    /// Gets the setup JSON that was found and the number of the slot it came from.
    /// </summary>
    public delegate void GrabberDidFoundConfiguration(System.Collections.Generic.Dictionary<string, object> jsonSetup, int numberSlot);

    public delegate void GrabberDidFinishWithError(string messageError);
}
