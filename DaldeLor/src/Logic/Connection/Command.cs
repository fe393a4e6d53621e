/*
 * Turns raw DSP reply frames into named values and builds outgoing command frames for the same
 * link. The static decoder picks a branch on the command id at byte 3 and reads the payload from
 * byte 7 on, the same positions GetDataBuffer writes to. Each Command instance maps its
 * CommandType to a mask/id pair in the constructor. DataGenerator turns the instance and its value
 * dictionary into payload bytes, and GetDataBuffer puts those bytes behind a fixed seven-byte
 * header. Instances also carry creation, send and receive tick stamps, a retry counter, and links
 * to a header command and a next command. MarkSend and MarkRecived must be called for the send and
 * receive stamps to hold anything other than zero.
 */
using DaldeLor.Logic.Inputs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLor.Logic.Connection
{
    public class Command
    {
        long _timestamp; //timestamp cration time
        long _sendTimestamp; //timestamp when sends
        long _recivedTimestamp; //timestamp when command and data recived 
        /// <summary>
        /// Second byte of the pair written at header offset 3; set only by the constructor switch.
        /// </summary>
        byte _commandId;
        /// <summary>
        /// Written at header offset 2. In the constructor table, Get variants use 0x00 and Set
        /// variants use 0x01 with the same id.
        /// </summary>
        byte _commandMask;
        /// <summary>
        /// Kept so DataGenerator and callers can tell apart types that share a mask/id pair, such
        /// as MuteAll and SetChannelMuting.
        /// </summary>
        private CommandType _type;
        /// <summary>
        /// Holds the caller's dictionary reference as passed in, so later changes by the caller
        /// show up in every DataByte call.
        /// </summary>
        Dictionary<string, object> _dataValues;

        /// <summary>
        /// Starts as NoneChange and is changed only through the TypeChange property.
        /// </summary>
        TypeChangeEnum _typeChange;

        #region static methods


        /// <summary>
        /// Decodes one received frame into a dictionary keyed by fixed string names. Only the
        /// branch whose id matches byte 3 runs. An unmatched id logs an error and returns an empty
        /// dictionary. Short buffers throw IndexOutOfRangeException; the widest branch reads up to
        /// byte 38.
        /// </summary>
        public static Dictionary<string, object> DataValuesForBufferFromDSP(byte[] buffer)
        {
            var values = new Dictionary<string, object>();

            // Id 10, the same id SetRMSReadback sends. Eight 4-byte groups at bytes 7..38 each
            // become one dB value stored in an ArrayList.
            if (buffer[3] == 10)
            {
                ArrayList values1 = new ArrayList();
                // i takes 0,4,...,28, giving eight groups, so the buffer needs at least 39 bytes.
                for (int i = 0; i < 32; i = i + 4)
                {
                    int b1 = buffer[7 + i];
                    int b2 = buffer[7 + i + 1];
                    int b3 = buffer[7 + i + 2];
                    int b4 = buffer[7 + i + 3];

                    // The lower three bytes form a 24-bit fraction, and b1 is the integer part.
                    // Example: b1=0, b2=0x80, b3=b4=0 gives 8388608/16777216 = 0.5.
                    int resultMantissa = (b2 << 16) + (b3 << 8) + (b4);
                    double result = b1;
                    result = result + resultMantissa / Math.Pow(2, 24);
                    // 20*log10 of the value. 0.5 gives about -6.02 and 1.0 gives 0. An all-zero
                    // group gives Log10(0), which is negative infinity.
                    values1.Add(20 * Math.Log10(result));                   
                }
                values.Add("kDSPRMSReadbackValues", values1);
            }

            else if (buffer[3] == 26)
            {
                // Id 26 (0x1a, the SetOUTRMSReadback id). Each 4-byte group yields both a linear
                // value and a dB value.
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));
                ArrayList RMSPowerValues = new ArrayList();
                ArrayList RMSdBVValues = new ArrayList();
                for (int i = 0; i < 32; i = i + 4)
                {
                    int b1 = buffer[7 + i];
                    int b2 = buffer[7 + i + 1];
                    int b3 = buffer[7 + i + 2];
                    int b4 = buffer[7 + i + 3];

                    // The long cast keeps b1<<24 positive: for b1 >= 0x80, an int shift would go
                    // negative. Example: b1=0, b2=b3=b4=0xFF gives 16777215, and dividing by
                    // 2^24-1 gives exactly 1.0.
                    double resultValuePower = ((long)b1 << 24) + (b2 << 16) + (b3 << 8) + (b4);
                    RMSPowerValues.Add(resultValuePower/(Math.Pow(2, 24) - 1));

                    int resultValuedBV = (b2 << 16) + (b3 << 8) + (b4);
                    // Here b1 is scaled by 1/255 and not used as a whole integer part as in the id
                    // 10 branch. Example: b1=0, b2=0x80 gives 0.5, then 20*log10(0.5)+2.1 is about
                    // -3.92.
                    double dBV = (double)b1 / 0xFF;
                    dBV = dBV + resultValuedBV / Math.Pow(2, 24);
                    RMSdBVValues.Add(20 * Math.Log10(dBV) + 2.1);
                }
                values.Add("kDSPRMSPowerReadbackValues", RMSPowerValues);
                // The key name matches the id 10 branch, so consumers read the same key from
                // either frame type.
                values.Add("kDSPRMSReadbackValues", RMSdBVValues);
            }

            else if (buffer[3] == 11)
            {
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));

                // Id 11 carries a single byte at offset 7, stored as an int.
                int kDSPInputClippingValue = buffer[7];
                values.Add("kDSPInputClippingValues", kDSPInputClippingValue);

            }
            else if (buffer[3] == 35)
            {
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));
                // Id 35 (0x23, the master volume id). Bytes 7 and 8 are negated, so a byte of 12
                // becomes -12. Results range from -255 to 0.
                int masterAttenuation = -1 * buffer[7];
                int subAttenuation = -1 * buffer[8];
                values.Add("masterVolume", masterAttenuation);
                values.Add("subVolume", subAttenuation);
            }

            else if (buffer[3] == 16)
            {
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));
                // Id 16 (0x10, the selected-input id) reads byte 8, not byte 7. A byte with no
                // matching enum member still casts and yields an unnamed enum value.
                InputRoutingEnum input = (InputRoutingEnum)buffer[8];
                values.Add("inputIndex", input);
            }
            else if (buffer[3] == 3)
            {
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));
                // Id 3 (the LoadSLot id) also reads from byte 8.
                int slot = buffer[8];
                values.Add("slot", slot);
            }
            else if (buffer[3] == 34)
            {
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));

                // Id 34 (0x22, the muting id) copies bytes 8..15 as eight ints, one per channel,
                // with no further decoding.
                int[] mutedValues = new int[8];
                for (int i = 0; i < 8; i++)
                {
                    mutedValues[i] = buffer[8 + i];
                }                
                values.Add("kDSPMutingValue", mutedValues);

            }
            else if (buffer[3] == 0x88)
            {
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));


                // Id 0x88 reads two big-endian 16-bit values (bytes 7-8 and 9-10) and a flag byte
                // at offset 15. Bytes 11..14 are skipped.
                byte zb1 = buffer[7];
                byte zb2 = buffer[8];
                byte tb1 = buffer[9];
                byte tb2 = buffer[10];

                byte mask = buffer[15];
                int resultValBatteryValue = (zb1 << 8) + (zb2);

                // Example: a raw value of 1000 gives 1000*3.3/4096 = 0.8057, times 10 is 8.057,
                // plus 0.4 is about 8.46.
                double batteryVolt = resultValBatteryValue * 3.3 / 4096.0 * 10.0 + 0.4;

                values.Add("kDSPBatteryValue", batteryVolt);

                int resultTempBoardValue = (tb1 << 8) + (tb2);

                // Piecewise linear mapping over three raw ranges. Example: raw 1839 gives
                // (1839-939)/36 = 25.
                double tempVolt = 0;
                if (resultTempBoardValue < 3037)
                {
                    tempVolt = (resultTempBoardValue - 939.0) / 36.0;
                }
                else if (resultTempBoardValue >= 3037 && resultTempBoardValue <= 3560)
                {
                    // Example: raw 3318 gives (3318-3038)/14 + 60 = 20 + 60 = 80.
                    tempVolt = (resultTempBoardValue - 3038.0) / 14.0 + 60.0;
                }
                else
                {
                    // Example: raw 3601 gives 5*(20+0) = 100. Every raw value above 3560 takes
                    // this branch.
                    tempVolt = 5.0 * (20 + (resultTempBoardValue - 3601.0) / 14.0);
                }

                values.Add("kDSPTempBoardValue", tempVolt);
                // Power protection is true if any bit of the flag byte is set. Temperature
                // protection is true only if one of the upper four bits is set. Example: 0x01
                // gives true/false, and 0x10 gives true/true.
                bool dspPowerProtectionValue = mask != 0;
                bool dspTermalProtectionValue = mask >> 4 > 0;
                values.Add("kDSPPowerProtection", dspPowerProtectionValue);
                values.Add("kDSPTemperatureProtection", dspTermalProtectionValue);
            }
            else if (buffer[3] == 0x80)
            {

                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP: " + BitConverter.ToString(buffer));
                // Id 0x80 (the SetPowerSupply id). Bytes 7, 9, 11 and 13 each describe one chip.
                // Bytes 8, 10, 12, 14 and then 15..18 each describe one of eight channels in order
                // 0..7.
                byte clippingTempChip0 = buffer[7];
                byte clippingChannel0 = buffer[8];
                byte clippingTempChip1 = buffer[9];
                byte clippingChannel1 = buffer[10];
                byte clippingTempChip2 = buffer[11];
                byte clippingChannel2 = buffer[12];
                byte clippingTempChip3 = buffer[13];
                byte clippingChannel3 = buffer[14];
                byte speakerStatusCh0 = buffer[15];
                byte speakerStatusCh1 = buffer[16];
                byte speakerStatusCh2 = buffer[17];
                byte speakerStatusCh3 = buffer[18];
                // The chip byte's bits 4-5 give a 0..3 temperature level. Example: 0x34 gives
                // (0x30)>>4 = 3.
                int resultValTempChip0Value = (clippingTempChip0 & 0b00110000) >> 4;
                int resultValTempChip1Value = (clippingTempChip1 & 0b00110000) >> 4;
                int resultValTempChip2Value = (clippingTempChip2 & 0b00110000) >> 4;
                int resultValTempChip3Value = (clippingTempChip3 & 0b00110000) >> 4;

                // Bit 2 of the same chip byte gives a 0/1 clipping flag. Example: 0x34 gives 1.
                int resultValClippingChip0Value = (clippingTempChip0 & 0b00000100) >> 2;
                int resultValClippingChip1Value = (clippingTempChip1 & 0b00000100) >> 2;
                int resultValClippingChip2Value = (clippingTempChip2 & 0b00000100) >> 2;
                int resultValClippingChip3Value = (clippingTempChip3 & 0b00000100) >> 2;

                // Bits 1-2 of each channel byte give a 0..3 status. Bytes 15..18 feed channels
                // 4..7 despite their variable names.
                int resultValSpeakerStatusCh0Value = (clippingChannel0 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh1Value = (clippingChannel1 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh2Value = (clippingChannel2 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh3Value = (clippingChannel3 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh4Value = (speakerStatusCh0 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh5Value = (speakerStatusCh1 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh6Value = (speakerStatusCh2 & 0b00000110) >> 1;
                int resultValSpeakerStatusCh7Value = (speakerStatusCh3 & 0b00000110) >> 1;

                // For every channel, bit 0 is a 0/1 flag and bits 6-7 are a 0..3 level. Example:
                // byte 0xC1 gives bit0=1 and level 3.
                int resultValShortCh0Value = clippingChannel0 & 0b00000001;
                int resultValOverCurrentCh0Value = (clippingChannel0 & 0b11000000) >> 6;
                int resultValShortCh1Value = clippingChannel1 & 0b00000001;
                int resultValOverCurrentCh1Value = (clippingChannel1 & 0b11000000) >> 6;
                int resultValShortCh2Value = clippingChannel2 & 0b00000001;
                int resultValOverCurrentCh2Value = (clippingChannel2 & 0b11000000) >> 6;
                int resultValShortCh3Value = clippingChannel3 & 0b00000001;
                int resultValOverCurrentCh3Value = (clippingChannel3 & 0b11000000) >> 6;
                int resultValShortCh4Value = speakerStatusCh0 & 0b00000001;
                int resultValOverCurrentCh4Value = (speakerStatusCh0 & 0b11000000) >> 6;
                int resultValShortCh5Value = speakerStatusCh1 & 0b00000001;
                int resultValOverCurrentCh5Value = (speakerStatusCh1 & 0b11000000) >> 6;
                int resultValShortCh6Value = speakerStatusCh2 & 0b00000001;
                int resultValOverCurrentCh6Value = (speakerStatusCh2 & 0b11000000) >> 6;
                int resultValShortCh7Value = speakerStatusCh3 & 0b00000001;
                int resultValOverCurrentCh7Value = (speakerStatusCh3 & 0b11000000) >> 6;


                // Any nonzero bits 6-7 level is logged as a warning, one line per channel. Nothing
                // is returned from these lines.
                if (resultValOverCurrentCh0Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH0: " + resultValOverCurrentCh0Value + "\r\n***",DebugType.DebugWarning);
                if (resultValOverCurrentCh1Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH1: " + resultValOverCurrentCh1Value + "\r\n***", DebugType.DebugWarning);
                if (resultValOverCurrentCh2Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH2: " + resultValOverCurrentCh2Value + "\r\n***", DebugType.DebugWarning);
                if (resultValOverCurrentCh3Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH3: " + resultValOverCurrentCh3Value + "\r\n***", DebugType.DebugWarning);
                if (resultValOverCurrentCh4Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH4: " + resultValOverCurrentCh4Value + "\r\n***", DebugType.DebugWarning);
                if (resultValOverCurrentCh5Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH5: " + resultValOverCurrentCh5Value + "\r\n***", DebugType.DebugWarning);
                if (resultValOverCurrentCh6Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH6: " + resultValOverCurrentCh6Value + "\r\n***", DebugType.DebugWarning);
                if (resultValOverCurrentCh7Value > 0) Debuger.SharedDebuger().StreamOutput("***\r\nShort CH7: " + resultValOverCurrentCh7Value + "\r\n***", DebugType.DebugWarning);

                // A set bit 0 is logged as an error, one line per channel.
                if (resultValShortCh0Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH0: " + resultValShortCh0Value, DebugType.DebugError);
                if (resultValShortCh1Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH1: " + resultValShortCh1Value, DebugType.DebugError);
                if (resultValShortCh2Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH2: " + resultValShortCh2Value, DebugType.DebugError);
                if (resultValShortCh3Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH3: " + resultValShortCh3Value, DebugType.DebugError);
                if (resultValShortCh4Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH4: " + resultValShortCh4Value, DebugType.DebugError);
                if (resultValShortCh5Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH5: " + resultValShortCh5Value, DebugType.DebugError);
                if (resultValShortCh6Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH6: " + resultValShortCh6Value, DebugType.DebugError);
                if (resultValShortCh7Value > 0) Debuger.SharedDebuger().StreamOutput("OverCurrent CH7: " + resultValShortCh7Value, DebugType.DebugError);


                values.Add("kDSPClippingChip0Value", resultValClippingChip0Value);
                values.Add("kDSPClippingChip1Value", resultValClippingChip1Value);
                values.Add("kDSPClippingChip2Value", resultValClippingChip2Value);
                values.Add("kDSPClippingChip3Value", resultValClippingChip3Value);

                values.Add("kDSPTempChip0Value", resultValTempChip0Value);
                values.Add("kDSPTempChip1Value", resultValTempChip1Value);
                values.Add("kDSPTempChip2Value", resultValTempChip2Value);
                values.Add("kDSPTempChip3Value", resultValTempChip3Value);

                values.Add("kDSPSpeakerStatusCh0Value", resultValSpeakerStatusCh0Value);
                values.Add("kDSPSpeakerStatusCh1Value", resultValSpeakerStatusCh1Value);
                values.Add("kDSPSpeakerStatusCh2Value", resultValSpeakerStatusCh2Value);
                values.Add("kDSPSpeakerStatusCh3Value", resultValSpeakerStatusCh3Value);
                values.Add("kDSPSpeakerStatusCh4Value", resultValSpeakerStatusCh4Value);
                values.Add("kDSPSpeakerStatusCh5Value", resultValSpeakerStatusCh5Value);
                values.Add("kDSPSpeakerStatusCh6Value", resultValSpeakerStatusCh6Value);
                values.Add("kDSPSpeakerStatusCh7Value", resultValSpeakerStatusCh7Value);

                // Both fields are OR-ed into one 0..3 value per channel, so a consumer sees
                // nonzero if either field is set. Example: 0xC1 gives 1|3 = 3.
                values.Add("kDSPShortCh0Value", resultValShortCh0Value | resultValOverCurrentCh0Value);
                values.Add("kDSPShortCh1Value", resultValShortCh1Value | resultValOverCurrentCh1Value);
                values.Add("kDSPShortCh2Value", resultValShortCh2Value | resultValOverCurrentCh2Value);
                values.Add("kDSPShortCh3Value", resultValShortCh3Value | resultValOverCurrentCh3Value);
                values.Add("kDSPShortCh4Value", resultValShortCh4Value | resultValOverCurrentCh4Value);
                values.Add("kDSPShortCh5Value", resultValShortCh5Value | resultValOverCurrentCh5Value);
                values.Add("kDSPShortCh6Value", resultValShortCh6Value | resultValOverCurrentCh6Value);
                values.Add("kDSPShortCh7Value", resultValShortCh7Value | resultValOverCurrentCh7Value);
            }
            else
            {
                // Unknown ids are logged with the full buffer in hex, and the empty dictionary
                // still returns.
                Debuger.SharedDebuger().StreamOutput("DATA FROM DSP [UNKNOWN]: " + BitConverter.ToString(buffer), DebugType.DebugError);
            }

            return values;
        }

        #endregion

        /// <summary>
        /// Stamps creation time in UTC ticks (100 ns units) and derives the header mask/id from the
        /// type. Types missing from the switch keep the byte defaults 0/0, the same header as
        /// FWVersionCommand.
        /// </summary>
        public Command(CommandType type, Dictionary<string, object> dataValues)
        {
            _timestamp = System.DateTime.UtcNow.Ticks;
            _dataValues = dataValues;
            _typeChange = TypeChangeEnum.NoneChange;
            _type = type;
            switch (_type)
            {
                // Keep-alive uses id 255. The decoder has no branch for it, so a reply with that
                // id is logged as unknown.
                case CommandType.KeepAliveCommand: _commandMask = 0x00; _commandId = 255; break; //0xff Valid
                case CommandType.FWVersionCommand: _commandMask = 0x00; _commandId = 0x00; break; //0x00 Valid
                case CommandType.GetSetupStatus: _commandMask = 0x00; _commandId = 0x01; break; //0x01 Valid
                case CommandType.ReadSlot: _commandMask = 0x00; _commandId = 0x02; break; //0x02 Valid
                case CommandType.LoadSLot: _commandMask = 0x00; _commandId = 0x03; break; //0x03 Valid
                case CommandType.SaveSlot: _commandMask = 0x00; _commandId = 0x04; break; //0x04 Valid
                case CommandType.DeleteSlot: _commandMask = 0x00; _commandId = 0x05; break; //0x05 Valid
                case CommandType.SetSerialNumber: _commandMask = 0x00; _commandId = 0x06; break; //0x06 Valid


                case CommandType.GetSetupTitle: _commandMask = 0x00; _commandId = 0x07; break; //Valid
                case CommandType.SetSetupTitle: _commandMask = 0x01; _commandId = 0x07; break; //Valid

                case CommandType.GetDSPSwitchOnOffDelay: _commandMask = 0x00; _commandId = 0x08; break; //Valid
                case CommandType.SetDSPSwitchOnOffDelay: _commandMask = 0x01; _commandId = 0x08; break; //Valid

                case CommandType.GetDSPAutoremote: _commandMask = 0x00; _commandId = 0x09; break; //Valid
                case CommandType.SetDSPAutoremote: _commandMask = 0x01; _commandId = 0x09; break; //Valid

                case CommandType.SetRMSReadback: _commandMask = 0x01; _commandId = 0x0a; break; //0x01 Valid
                case CommandType.SetOUTRMSReadback: _commandMask = 0x01; _commandId = 0x1a; break; //Valid

                case CommandType.GetRemoteSetup: _commandMask = 0x00; _commandId = 0x0b; break; //0x00 Valid
                case CommandType.SetRemoteSetup: _commandMask = 0x01; _commandId = 0x0b; break; //0x01 Valid

                case CommandType.GetBarcode: _commandMask = 0x00; _commandId = 0x0c; break; //Valid
                case CommandType.SetBarcode: _commandMask = 0x01; _commandId = 0x0c; break; //Valid

                case CommandType.GetPresetOwner: _commandMask = 0x00; _commandId = 0x0d; break; //Valid
                case CommandType.SetPresetOwner: _commandMask = 0x01; _commandId = 0x0d; break; //Valid

                case CommandType.GetRemoteControllerSourceGain: _commandMask = 0x00; _commandId = 0x0f; break; //0x00Valid
                case CommandType.SetRemoteControllerSourceGain: _commandMask = 0x01; _commandId = 0x0f; break; //0x01 Valid

                case CommandType.GetExtraGain: _commandMask = 0x00; _commandId = 0x0e; break; //0x00 Valid
                case CommandType.SetExtraGain: _commandMask = 0x01; _commandId = 0x0e; break; //0x01 Valid

                case CommandType.GetSelectedInput: _commandMask = 0x00; _commandId = 0x10; break; //Valid
                case CommandType.SetSelectedInput: _commandMask = 0x01; _commandId = 0x10; break; //Valid

                case CommandType.GetAttenuation: _commandMask = 0x00; _commandId = 0x11; break; //Valid 
                case CommandType.SetAttenuation: _commandMask = 0x01; _commandId = 0x11; break; //Valid

                case CommandType.GetEnabledInput: _commandMask = 0x00; _commandId = 0x12; break; //Valid
                case CommandType.SetEnabledInput: _commandMask = 0x01; _commandId = 0x12; break; //Valid

                case CommandType.GetChannelConfiguration: _commandMask = 0x00; _commandId = 0x20; break; //0x00 Valid
                case CommandType.SetChannelConfiguration: _commandMask = 0x01; _commandId = 0x20; break; //0x01 Valid

                case CommandType.GetChannelOutputLevel: _commandMask = 0x00; _commandId = 0x21; break; //0x00 Valid
                case CommandType.SetChannelOutputLevel: _commandMask = 0x01; _commandId = 0x21; break; //0x01 Valid

                case CommandType.GetChannelMuting: _commandMask = 0x00; _commandId = 0x22; break; //0x00 Valid
                case CommandType.SetChannelMuting: _commandMask = 0x01; _commandId = 0x22; break; //0x01 Valid
                // MuteAll gets the same mask/id as SetChannelMuting, so the two produce identical
                // headers and differ only in _type.
                case CommandType.MuteAll: _commandMask = 0x01; _commandId = 0x22; break; //0x01 Valid

                case CommandType.GetMasterVolume: _commandMask = 0x00; _commandId = 0x23; break; //0x00 Valid
                case CommandType.SetMasterVolume: _commandMask = 0x01; _commandId = 0x23; break; //0x01 Valid

                case CommandType.GetVolumeLock: _commandMask = 0x00; _commandId = 0x24; break; //0x00 Valid
                case CommandType.SetVolumeLock: _commandMask = 0x01; _commandId = 0x24; break; //0x01 Valid

                case CommandType.GetChannelFreeOutputLevel: _commandMask = 0x00; _commandId = 0x27; break; //0x00 Valid
                case CommandType.SetChannelFreeOutputLevel: _commandMask = 0x01; _commandId = 0x27; break; //0x01 Valid

                case CommandType.GetAnalogRouting: _commandMask = 0x00; _commandId = 0x28; break; //0x00 Valid
                case CommandType.SetAnalogRouting: _commandMask = 0x01; _commandId = 0x28; break; //0x01 Valid

                case CommandType.GetUSBRouting: _commandMask = 0x00; _commandId = 0x2A; break; //0x00 Valid
                case CommandType.SetUSBRouting: _commandMask = 0x01; _commandId = 0x2A; break; //0x01 Valid

                case CommandType.GetToslinkRouting: _commandMask = 0x00; _commandId = 0x29; break; //Valid
                case CommandType.SetToslinkRouting: _commandMask = 0x01; _commandId = 0x29; break; //Valid

                case CommandType.GetAutomaticDigitalInputSwitch: _commandMask = 0x00; _commandId = 0x2C; break; //Valid
                case CommandType.SetAutomaticDigitalInputSwitch: _commandMask = 0x01; _commandId = 0x2C; break; //Valid

                case CommandType.GetxOverConfiguration: _commandMask = 0x00; _commandId = 0x30; break; //Valid
                case CommandType.SetxOverConfiguration: _commandMask = 0x01; _commandId = 0x30; break; //Valid

                // Only the Get side of this id appears here. A SetxOverBypass type, if one exists,
                // would fall to the 0/0 default.
                case CommandType.GetxOverBypass: _commandMask = 0x00; _commandId = 0x32; break; //Valid

                case CommandType.GetBandConfiguration: _commandMask = 0x00; _commandId = 0x40; break; //0x00 Valid
                case CommandType.SetBandConfiguration: _commandMask = 0x01; _commandId = 0x40; break; //0x01 Valid

                case CommandType.GetFreeBandConfiguration: _commandMask = 0x00; _commandId = 0x43; break; //Valid
                case CommandType.SetFreeBandConfiguration: _commandMask = 0x01; _commandId = 0x43; break; //Valid

                case CommandType.GetBandBypass: _commandMask = 0x00; _commandId = 0x44; break; //0x00 Valid
                case CommandType.SetBandBypass: _commandMask = 0x01; _commandId = 0x44; break; //0x01 Valid

                case CommandType.GetBandMaskConfiguration: _commandMask = 0x00; _commandId = 0x41; break; //0x00 Valid

                case CommandType.GetChannelPhase: _commandMask = 0x00; _commandId = 0x50; break; //0x00 Valid
                case CommandType.SetChannelPhase: _commandMask = 0x01; _commandId = 0x50; break; //0x01 Valid

                case CommandType.GetChannelDelay: _commandMask = 0x00; _commandId = 0x51; break; //0x00 Valid
                case CommandType.SetChannelDelay: _commandMask = 0x01; _commandId = 0x51; break; //0x01 Valid

                case CommandType.GetChannelFreeDelay: _commandMask = 0x00; _commandId = 0x52; break; //0x00 Valid
                case CommandType.SetChannelFreeDelay: _commandMask = 0x01; _commandId = 0x52; break; //0x01 Valid

                case CommandType.GetChannelDelayBypass: _commandMask = 0x00; _commandId = 0x53; break; //0x00 Valid
                case CommandType.SetChannelDelayBypass: _commandMask = 0x01; _commandId = 0x53; break; //0x01 Valid

                case CommandType.GetDigitalInputGain: _commandMask = 0x00; _commandId = 0x70; break; //Valid  
                case CommandType.SetDigitalInputGain: _commandMask = 0x01; _commandId = 0x70; break; //Valid

                case CommandType.SetPowerSupply: _commandMask = 0x01; _commandId = 0x80; break; //Valid

                case CommandType.GetBridgedChannels: _commandMask = 0x00; _commandId = 0xF1; break; //Valid
                case CommandType.SetBridgedChannels: _commandMask = 0x01; _commandId = 0xF1; break; //Valid

                case CommandType.GetLoadChannels: _commandMask = 0x00; _commandId = 0xF2; break; //Valid
                case CommandType.SetLoadChannels: _commandMask = 0x01; _commandId = 0xF2; break; //Valid

                case CommandType.GetSpeakerTestBypass: _commandMask = 0x00; _commandId = 0xF3; break; //Valid
                case CommandType.SetSpeakerTestBypass: _commandMask = 0x01; _commandId = 0xF3; break; //Valid
            }
        }

        public CommandType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Builds the wire frame: two header bytes, mask, id, length, two 0xFF bytes, then the
        /// payload. Example: 3 payload bytes give a 10-byte frame with length byte 5.
        /// </summary>
        public byte[] GetDataBuffer()
        {
            // DataByte runs DataGenerator on every access, so it is read once here and the same
            // bytes are used for both length and copy.
            byte[] data = this.DataByte;
            int dataLength = 0;
            // A null payload gives a bare 7-byte frame with length byte 2.
            if (data !=null) dataLength = data.Count();
            byte[] retBuff = new byte[7 + dataLength]; //ini buffer
            retBuff[0] = 0xAA; //HEADER
            retBuff[1] = 0x55; //HEADER
            retBuff[2] = this._commandMask; //COMMAND MASK
            retBuff[3] = this._commandId; //COMMAND ID
            // The length counts the payload plus the two 0xFF bytes. Convert.ToByte throws
            // OverflowException once the payload exceeds 253 bytes.
            retBuff[4] = Convert.ToByte(dataLength + 2); //DATA LENGHT
            retBuff[5] = 0xFF; //FF
            retBuff[6] = 0xFF; //FF

            for (int i=0;i<dataLength;i++)
            {
                retBuff[7+i] = data[i];
            }

            return retBuff;
        }

        Command _headerCommand = null;
        public Command HeaderCommand
        {
            get
            {
                // Falls back to this command itself, so callers always get a non-null header
                // command.
                if (_headerCommand == null) return this;
                else return _headerCommand;
            }
            set
            {
                _headerCommand = value;
            }
        }

        /// <summary>
        /// A plain counter that callers set and read. Nothing in this class increments it.
        /// </summary>
        int _attempts = 0;
        public int Attempts
        {
            get
            {
                return _attempts;
            }
            set
            {
                _attempts = value;
            }
        }

        public TypeChangeEnum TypeChange
        {
            get { return _typeChange; }
            set { _typeChange = value; }
        }

        /// <summary>
        /// Lets a command hold the next command to follow it. This class stores the reference only
        /// and never follows it.
        /// </summary>
        Command _nextCommand = null;
        public Command NextCommand
        {
            get { return _nextCommand; }
            set { _nextCommand = value; }
        }

        /// <summary>
        /// Stays 0 until MarkSend is called.
        /// </summary>
        public long SendTimestamp
        {
            get { return _sendTimestamp; }
        }

        /// <summary>
        /// Stays 0 until MarkRecived is called.
        /// </summary>
        public long RecivedTimestamp
        {
            get { return _recivedTimestamp; }
        }

        public long Timestamp
        {
            get { return _timestamp; }
        }

        public byte CommandId
        {
            get { return _commandId; }
        }

        public byte CommandMask
        {
            get { return _commandMask; }
        }

        /// <summary>
        /// Returns the same dictionary reference passed to the constructor, not a copy.
        /// </summary>
        public Dictionary<string,object> DataValues
        {
            get     {   return _dataValues; }
        }

        /// <summary>
        /// Recomputed on every read by DataGenerator from this command's current state.
        /// </summary>
        public byte[] DataByte
        {
            get
            {
                return DataGenerator.GenerateDataForCommand(this);
            }
        }

        /// <summary>
        /// Overwrites any earlier value, so a resend records the latest send time.
        /// </summary>
        public void MarkSend()
        {
            _sendTimestamp = System.DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Overwrites any earlier value, as MarkSend does for the send time.
        /// </summary>
        public void MarkRecived()
        {
            _recivedTimestamp = System.DateTime.UtcNow.Ticks;
        }

    }
}
