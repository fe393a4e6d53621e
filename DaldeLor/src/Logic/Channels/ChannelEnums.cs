namespace DaldeLor.Logic.Channels
{
    // Per-channel byte of SetBridgedChannels; the code fixes only None, so the numbers follow
    // declaration order.
    public enum ChannelBridgedEnum
    {
        None,
        Bridged
    }

    // Per-channel byte of SetLoadChannels; numbers follow declaration order.
    public enum ChannelLoadEnum
    {
        Load2Ohm,
        Load4Ohm
    }

    // Two-bit speaker field of the chip status push, (byte & 0b110) >> 1.
    public enum SpeakerStatusEnum
    {
        OK = 0,
        OpenCircuit = 1,
        ShortCircuit = 2,
        OPEN = OpenCircuit,
        SHORT = ShortCircuit
    }

    // Per-channel output type byte of SetChannelConfiguration; numbers follow declaration order.
    public enum OutputChannelEnum
    {
        Stereo,
        Mono,
        Sub,
        OutChHighLow = Stereo,
        OutChSub = Sub
    }

    // The delays page casts its selector index (0 no group, 1..4) to this type.
    public enum DelayGroupEnum
    {
        None = 0,
        Group_1 = 1,
        Group_2 = 2,
        Group_3 = 3,
        Group_4 = 4,
        No_Group = None
    }
}
