/*
 * Turns a Command into the raw payload bytes sent with it. It switches on the command's type and
 * packs named entries from its DataValues dictionary into a byte array at fixed offsets. Callers
 * use the static GenerateDataForCommand, which gets the lazily created shared instance and hands
 * the command to DataForCommand; no other state is kept between calls. A missing optional key
 * leaves its byte at zero, because new arrays start zeroed. A null result means no payload: an
 * unlisted type, a Get case that only breaks, or, in many cases, a null DataValues.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;

namespace DaldeLor.Logic.Connection
{
    /// <summary>
    /// Has no fields besides the shared instance, so every payload depends only on the Command
    /// passed in and on the helpers it calls.
    /// </summary>
    public class DataGenerator
    {
        /// <summary>
        /// Created on the first GetInstance call and reused by every later call; nothing in this
        /// class resets it.
        /// </summary>
        private static DataGenerator _instance = null;

        /// <summary>
        /// Creates the instance on first use and returns the same object afterwards. The class
        /// keeps no per-call data, so which instance is returned does not change any generated
        /// payload.
        /// </summary>
        public static DataGenerator GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DataGenerator();
            }

            return _instance;
        }
        /// <summary>
        /// Static entry point used by callers. It returns exactly what DataForCommand builds,
        /// including null for commands that carry no payload. Each non-null result is a new array
        /// made during this call.
        /// </summary>
        public static byte[] GenerateDataForCommand(Command command)
        {
            DataGenerator instance = GetInstance();
            
            return instance.DataForCommand(command);
        }

        /// <summary>
        /// Builds the payload for one command. Each case reads values under fixed string keys and
        /// converts them with Convert.ToByte, which throws OverflowException outside 0–255 and
        /// turns true/false into 1/0. Direct (int), (int[]), (ushort[]) and (double[]) casts need
        /// the stored object to be exactly that type, or InvalidCastException is thrown.
        /// </summary>
        byte[] DataForCommand(Command command)
        {
            // Stays null unless a case assigns an array. That null is returned for types not
            // listed below and for cases whose body is only a break.
            byte[] data = null;

            switch (command.Type) {
                // Two-byte payload: byte 0 from "enabled" and byte 1 from "value". Either key may
                // be absent, and its byte then stays 0.
                case CommandType.SetAutomaticDigitalInputSwitch:
                    Dictionary<string, object> values15 = command.DataValues;

                    // A null DataValues skips the whole block and leaves data null, so the command
                    // is returned with no payload.
                    if(values15 != null)
                    {
                        data = new byte[2];

                       if(values15.ContainsKey("enabled"))
                        {
                            data[0] = Convert.ToByte(values15["enabled"]);
                        }

                        if(values15.ContainsKey("value"))
                        {
                            data[1] = Convert.ToByte(values15["value"]);
                        }
                    }

                    break;
                // One byte from "value". Unlike the guarded cases, the key is read without
                // ContainsKey, so a dictionary that lacks it throws KeyNotFoundException.
                case CommandType.SetPowerSupply:
                    Dictionary<string, object> values1 = command.DataValues;

                    if(values1 != null)
                    {
                        data = new byte[1];
                        data[0] = Convert.ToByte(values1["value"]);
                    }

                    break;
                // Same single-byte shape as SetPowerSupply, but keyed by "enabled" and equally
                // required. A stored bool becomes 1 or 0 through Convert.ToByte.
                case CommandType.SetSpeakerTestBypass:
                    Dictionary<string, object> values2 = command.DataValues;

                    if(values2 != null)
                    {
                        data = new byte[1];
                        data[0] = Convert.ToByte(values2["enabled"]);
                    }

                    break;
                // Same layout as SetSpeakerTestBypass: one required "enabled" byte, or null when
                // there is no dictionary.
                case CommandType.SetExternalSwitchSelection:
                    Dictionary<string, object> values3 = command.DataValues;

                    if(values3 != null)
                    {
                        data = new byte[1];
                        data[0] = Convert.ToByte(values3["enabled"]);
                    }

                    break;
                // Always sends a single zero byte and never reads DataValues, so it works even
                // when the command has no dictionary.
                case CommandType.GetDigitalInputGain:
                    data = new byte[1];
                    data[0] = 0x00;
                    break;
                // Byte 0 is fixed at zero, the same value GetDigitalInputGain sends. Byte 1
                // carries "enabled" and stays zero if the key is absent.
                case CommandType.SetDigitalInputGain:
                    Dictionary<string, object> values4 = command.DataValues;

                    if(values4 != null)
                    {
                        data = new byte[2];
                        data[0] = 0x00;

                        if(values4.ContainsKey("enabled"))
                        {
                            data[1] = Convert.ToByte(values4["enabled"]);
                        }
                    }

                    break;

                // No payload: the method returns null. The other parameterless Get cases further
                // down also only break.
                case CommandType.GetRemoteControllerSourceGain:
                    break;
                // One byte that defaults to zero when "value" is missing. The explicit 0x00 write
                // only restates what the new array already holds.
                case CommandType.SetRemoteControllerSourceGain:
                    Dictionary<string, object> values6 = command.DataValues;

                    if(values6 != null)
                    {
                        data = new byte[1];

                        data[0] = 0x00;

                        if(values6.ContainsKey("value"))
                        {
                            data[0] = Convert.ToByte(values6["value"]);
                        }
                    }
                    break;

                case CommandType.GetExtraGain:
                    break;
                // Same layout as SetRemoteControllerSourceGain: one optional "value" byte, or null
                // without a dictionary.
                case CommandType.SetExtraGain:
                    Dictionary<string, object> values7 = command.DataValues;

                    if(values7 != null)
                    {
                        data = new byte[1];
                        data[0] = 0x00;

                        if(values7.ContainsKey("value"))
                        {
                            data[0] = Convert.ToByte(values7["value"]);
                        }
                    }

                    break;

                // Splits the stored serial number into a two-byte pair, high byte first.
                case CommandType.SetSerialNumber:
                    Dictionary<string, object> values8 = command.DataValues;

                    if(values8 != null)
                    {
                        data = new byte[2];

                        // The unboxing cast needs a boxed int. A long or short stored under
                        // "value" throws InvalidCastException, and a missing key throws
                        // KeyNotFoundException.
                        int serialInt = (int) values8["value"];
                        // Only bits 8–15 and 0–7 are kept, so values above 65535 lose their upper
                        // bits. For example, 70000 (0x11170) gives H 0x11 and L 0x70.
                        int serialH = ((serialInt >> 8) & 0XFF);
                        int serialL = (int)(serialInt & 0xff);

                        // The high byte goes first. Example: 4660 (0x1234) yields data {0x12,
                        // 0x34}.
                        data[0] = Convert.ToByte(serialH); // H
                        data[1] = Convert.ToByte(serialL); // L

                        // Prints a diagnostic line with both halves and the hex form. For 4660 it
                        // prints "serialInt 4660, serialH 18, serialL 52, 12-34".
                        Console.WriteLine(string.Format("serialInt {0}, serialH {1}, serialL {2}, {3}", serialInt, serialH, serialL, BitConverter.ToString(data)));
                  }

                    break;
                // One-byte request naming the slot to query, zero when "slot" is absent. The
                // request is null without a dictionary.
                case CommandType.GetPresetOwner:
                    Dictionary<string, object> values9 = command.DataValues;

                    if(values9 != null)
                    {
                        data = new byte[1];
                        data[0] = 0x00;

                        if(values9.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values9["slot"]);
                        }
                    }

                    break;
                // 33 bytes: the slot at index 0, followed by a fixed 32-byte owner field at
                // indexes 1–32.
                case CommandType.SetPresetOwner:
                    Dictionary<string, object> values10 = command.DataValues;

                    if(values10 != null)
                    {
                        data = new byte[33];

                        if(values10.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values10["slot"]);
                        }

                        if(values10.ContainsKey("value"))
                        {
                            // A non-string value under "value" throws InvalidCastException here.
                            string owner = (string)values10["value"];
                            byte[] bytes = Encoding.UTF8.GetBytes(owner);

                            // Copies at most 32 UTF-8 bytes, so a longer name is cut at byte 32,
                            // which may split a multi-byte character. Shorter names leave the rest
                            // at zero: "Ann" fills indexes 1–3, and 4–32 stay 0.
                            for(int i = 0; i < bytes.Length && i < 32; i++)
                            {
                                data[1 + i] = bytes[i];
                            }
                        }
                    }

                    break;
                // One-byte slot request with the same shape as GetPresetOwner.
                case CommandType.GetSetupTitle:
                    Dictionary<string, object> values11 = command.DataValues;

                    if(values11 != null)
                    {
                        data = new byte[1];
                        data[0] = 0x00;

                        if(values11.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values11["slot"]);
                        }
                    }
                    break;

                // 9 bytes: the slot plus an 8-byte title field filled from "buttonTitle".
                case CommandType.SetSetupTitle:
                    Dictionary<string, object> values12 = command.DataValues;

                    if(values12 != null)
                    {
                        data = new byte[9];

                        if(values12.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values12["slot"]);
                        }

                        if(values12.ContainsKey("buttonTitle"))
                        {
                            string owner = (string)values12["buttonTitle"];
                            byte[] bytes = Encoding.UTF8.GetBytes(owner);

                            // Walks all eight positions but copies only bytes that exist. "Main"
                            // fills indexes 1–4 with 0x4D 0x61 0x69 0x6E and leaves 5–8 at zero,
                            // and anything past eight UTF-8 bytes is dropped.
                            for(int i = 0; i < 8; i++)
                            {
                                if(i < bytes.Length)
                                {
                                    data[1 + i] = bytes[i];
                                }
                            }
                        }
                    }
                    break;

                // 17 bytes with no slot byte: the "inputs" values fill the array starting at index
                // 0.
                case CommandType.SetEnabledInput:
                    Dictionary<string, object> values14 = command.DataValues;

                    if(values14 != null)
                    {
                        data = new byte[17];

                        if(values14.ContainsKey("inputs"))
                        {
                            int[] configuration = (int[]) values14["inputs"];

                            // The loop is bounded by the input array, not by data. More than 17
                            // entries throw IndexOutOfRangeException, and fewer leave trailing
                            // zeros.
                            for(int i = 0; i < configuration.Length; i++)
                            {
                                data[i] = Convert.ToByte(configuration[i]);
                            }
                        }
                    }
                    break;
                // SaveSlot, DeleteSlot, LoadSLot and ReadSlot each send one byte holding the slot
                // number. That byte is zero if "slot" is missing, and the payload is null without
                // a dictionary.
                case CommandType.SaveSlot:
                    Dictionary<string, object> values16 = command.DataValues;

                    if(values16 != null)
                    {
                        data = new byte[1];

                        if(values16.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values16["slot"]);
                        }
                    }
                    break;
                case CommandType.DeleteSlot:
                    Dictionary<string, object> values17 = command.DataValues;

                    if(values17 != null)
                    {
                        data = new byte[1];

                        if(values17.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values17["slot"]);
                        }
                    }
                    break;
                case CommandType.LoadSLot:
                    Dictionary<string, object> values20 = command.DataValues;

                    if(values20 != null)
                    {
                        data = new byte[1];

                        if(values20.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values20["slot"]);
                        }
                    }
                    break;
                case CommandType.ReadSlot:
                    Dictionary<string, object> values24 = command.DataValues;

                    if(values24 != null)
                    {
                        data = new byte[1];

                        if(values24.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values24["slot"]);
                        }
                    }
                    break;
                // Two bytes, master at index 0 and sub at index 1. Each is the stored int with its
                // sign flipped.
                case CommandType.SetMasterVolume:
                    Dictionary<string, object> values25 = command.DataValues;

                    if(values25 != null)
                    {
                        data = new byte[2];

                        if(values25.ContainsKey("masterVolume"))
                        {
                            // Volumes are expected as zero or negative ints, so -20 is sent as 20.
                            // A positive value turns negative after the flip, and Convert.ToByte
                            // throws OverflowException; values below -255 overflow the same way.
                            data[0] = Convert.ToByte((-1) * (int) values25["masterVolume"]);
                        }

                        if(values25.ContainsKey("subVolume"))
                        {
                            data[1] = Convert.ToByte((-1) * (int) values25["subVolume"]);
                        }
                    }
                    break;
                // Two lock flags, master at 0 and sub at 1, each zero when missing. The explicit
                // zero writes only restate the array's initial state.
                case CommandType.SetVolumeLock:
                    Dictionary<string, object> values26 = command.DataValues;

                    if(values26 != null)
                    {
                        data = new byte[2];

                        data[0] = 0x00;
                        data[1] = 0x00;

                        if(values26.ContainsKey("masterVolumeLock"))
                        {
                            data[0] = Convert.ToByte(values26["masterVolumeLock"]);
                        }

                        if(values26.ContainsKey("subVolumeLock"))
                        {
                            data[1] = Convert.ToByte(values26["subVolumeLock"]);
                        }
                    }
                    break;
                // Two bytes: the slot in byte 0 and the selected input index in byte 1, each zero
                // if absent.
                case CommandType.SetSelectedInput:
                    Dictionary<string, object> values27 = command.DataValues;

                    if(values27 != null)
                    {
                        data = new byte[2];

                        if(values27.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values27["slot"]);
                        }

                        if(values27.ContainsKey("inputIndex"))
                        {
                            data[1] = Convert.ToByte(values27["inputIndex"]);
                        }
                    }
                    break;

                // One-byte slot request. This case and several Get cases below call ContainsKey
                // without checking DataValues for null, so they need a dictionary to be present.
                // An empty dictionary still produces a single zero byte.
                case CommandType.GetChannelConfiguration:
                    Dictionary<string, object> values28 = command.DataValues;
                    data = new byte[1];

                    if(values28.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values28["slot"]);
                    }
                    break;
                // 9 bytes: the slot plus up to eight per-channel values from "configuration",
                // placed at indexes 1–8.
                case CommandType.SetChannelConfiguration:
                    Dictionary<string, object> values29 = command.DataValues;

                    if(values29 != null)
                    {
                        data = new byte[9];

                        if(values29.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values29["slot"]);
                        }

                        if(values29.ContainsKey("configuration"))
                        {
                            int[] configuration = (int[]) values29["configuration"];

                            // Count() on an array returns its length. Eight values fill indexes
                            // 1–8, and a ninth would write index 9 and throw
                            // IndexOutOfRangeException.
                            for(int i = 0; i < configuration.Count(); i++)
                            {
                                data[1 + i] = Convert.ToByte(configuration[i]);
                            }
                        }
                    }

                    break;
                // Slot-only request; like GetChannelConfiguration, it needs a non-null dictionary.
                case CommandType.GetAttenuation:
                    Dictionary<string, object> values30 = command.DataValues;
                    data = new byte[1];

                    if(values30.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values30["slot"]);
                    }
                    break;
                // The slot plus up to eight attenuations, each with its sign flipped like the
                // master volume.
                case CommandType.SetAttenuation:
                    Dictionary<string, object> values31 = command.DataValues;

                    if(values31 != null)
                    {
                        data = new byte[9];

                        if(values31.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values31["slot"]);
                        }

                        if(values31.ContainsKey("attenuations"))
                        {
                            int[] attenuations = (int[]) values31["attenuations"];

                            for(int i = 0; i < attenuations.Count(); i++)
                            {
                                // Prints each raw attenuation to the console before it is
                                // converted.
                                Console.WriteLine("{0}", attenuations[i]);
                                // Attenuations arrive as zero or negative ints, so {-3, 0, -12}
                                // becomes bytes 3, 0, 12 at indexes 1–3. A positive entry throws
                                // OverflowException.
                                data[1 + i] = Convert.ToByte(attenuations[i] * -1);
                            }
                        }
                    }

                    break;
                // Slot-only request for the analog routing table; it needs a non-null dictionary.
                case CommandType.GetAnalogRouting:
                    Dictionary<string, object> values32 = command.DataValues;
                    data = new byte[1];

                    if(values32.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values32["slot"]);
                    }

                    break;
                // Four bytes: slot, output channel, input channel and the routing value for that
                // pair. The USB and Toslink routing cases below use the same layout.
                case CommandType.SetAnalogRouting:
                    Dictionary<string, object> values33 = command.DataValues;

                    if(values33 != null)
                    {
                        data = new byte[4];

                        if(values33.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values33["slot"]);
                        }

                        if(values33.ContainsKey("outChannel"))
                        {
                            data[1] = Convert.ToByte(values33["outChannel"]);
                        }

                        if(values33.ContainsKey("inChannel"))
                        {
                            data[2] = Convert.ToByte(values33["inChannel"]);
                        }

                        if(values33.ContainsKey("value"))
                        {
                            data[3] = Convert.ToByte(values33["value"]);
                        }
                    }

                    break;
                // Same slot-only shape as GetAnalogRouting, with the same need for a dictionary.
                case CommandType.GetUSBRouting:
                    Dictionary<string, object> values34 = command.DataValues;
                    data = new byte[1];

                    if(values34.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values34["slot"]);
                    }

                    break;
                // Same four-byte layout as SetAnalogRouting: slot, outChannel, inChannel, value.
                case CommandType.SetUSBRouting:
                    Dictionary<string, object> values35 = command.DataValues;

                    if(values35 != null)
                    {
                        data = new byte[4];

                        if(values35.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values35["slot"]);
                        }

                        if(values35.ContainsKey("outChannel"))
                        {
                            data[1] = Convert.ToByte(values35["outChannel"]);
                        }

                        if(values35.ContainsKey("inChannel"))
                        {
                            data[2] = Convert.ToByte(values35["inChannel"]);
                        }

                        if(values35.ContainsKey("value"))
                        {
                            data[3] = Convert.ToByte(values35["value"]);
                        }
                    }

                    break;
                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetToslinkRouting:
                    Dictionary<string, object> values36 = command.DataValues;
                    data = new byte[1];

                    if(values36.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values36["slot"]);
                    }

                    break;
                // Same four-byte layout as the analog and USB routing setters.
                case CommandType.SetToslinkRouting:
                    Dictionary<string, object> values37 = command.DataValues;

                    if(values37 != null)
                    {
                        data = new byte[4];

                        if(values37.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values37["slot"]);
                        }

                        if(values37.ContainsKey("outChannel"))
                        {
                            data[1] = Convert.ToByte(values37["outChannel"]);
                        }

                        if(values37.ContainsKey("inChannel"))
                        {
                            data[2] = Convert.ToByte(values37["inChannel"]);
                        }

                        if(values37.ContainsKey("value"))
                        {
                            data[3] = Convert.ToByte(values37["value"]);
                        }
                    }
                    break;
                // The slot plus up to eight levels, negated like SetAttenuation. A level of -6 is
                // sent as 6, and a positive level throws OverflowException.
                case CommandType.SetChannelOutputLevel:
                    Dictionary<string, object> values38 = command.DataValues;
                    if(values38 != null)
                    {
                        data = new byte[9];

                        if(values38.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values38["slot"]);
                        }

                        if(values38.ContainsKey("configuration"))
                        {
                            int[] configuration = (int[])values38["configuration"];

                            for(int i = 0; i < configuration.Count(); i++)
                            {
                                data[1 + i] = Convert.ToByte(configuration[i] * -1);
                            }
                        }
                    }
                    break;
                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetChannelOutputLevel:
                    Dictionary<string, object> values39 = command.DataValues;
                    data = new byte[1];

                    if(values39.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values39["slot"]);
                    }

                    break;
                // Packs its data exactly as SetChannelOutputLevel does: slot, then up to eight
                // negated levels.
                case CommandType.SetChannelFreeOutputLevel:
                    Dictionary<string, object> values40 = command.DataValues;
                    if(values40 != null)
                    {
                        data = new byte[9];

                        if(values40.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values40["slot"]);
                        }

                        if(values40.ContainsKey("configuration"))
                        {
                            int[] configuration = (int[])values40["configuration"];

                            for(int i = 0; i < configuration.Count(); i++)
                            {
                                data[1 + i] = Convert.ToByte(configuration[i] * -1);
                            }
                        }
                    }
                    break;
                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetChannelFreeOutputLevel:
                    Dictionary<string, object> values41 = command.DataValues;
                    data = new byte[1];

                    if(values41.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values41["slot"]);
                    }

                    break;

                // The slot plus up to eight phase values, copied without a sign change.
                case CommandType.SetChannelPhase:
                    Dictionary<string, object> values42 = command.DataValues;
                    if(values42 != null)
                    {
                        data = new byte[9];

                        if(values42.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values42["slot"]);
                        }

                        if(values42.ContainsKey("configuration"))
                        {
                            int[] configuration = (int[])values42["configuration"];

                            for(int i = 0; i < configuration.Count(); i++)
                            {
                                data[1 + i] = Convert.ToByte(configuration[i]);
                            }
                        }
                    }
                    break;
                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetChannelPhase:
                    Dictionary<string, object> values43 = command.DataValues;
                    data = new byte[1];

                    if(values43.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values43["slot"]);
                    }

                    break;
                // 17 bytes: the slot plus eight 16-bit delays at two bytes each.
                case CommandType.SetChannelDelay:
                    Dictionary<string, object> values44 = command.DataValues;
                    if(values44 != null)
                    {
                        data = new byte[1 + (8 * 2)];
                        if(values44.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values44["slot"]);
                        }

                        if(values44.ContainsKey("configuration"))
                        {
                            // Must be a ushort[], so an int[] throws InvalidCastException. Each
                            // entry takes indexes offset and offset+1, so entry n lands at 1+2n
                            // and 2+2n.
                            ushort[] configuration = (ushort[])values44["configuration"];

                            int offset = 1;
                            foreach(ushort value in configuration)
                            {
                                // The variable lowByte ends up holding bits 8–15 and highByte bits
                                // 0–7, and lowByte is written first, so each pair is big-endian.
                                // Example: 500 (0x01F4) gives lowByte 0x01 and highByte 0xF4,
                                // stored as 01 F4.
                                ushort valueHigh = (ushort)(value & 0xFFFF);
                                valueHigh = (ushort)(valueHigh >> 8);
                                byte lowByte = (byte)(valueHigh & 0xFF);
                                byte highByte = (byte)(value & 0xFF);

                                data[offset] = Convert.ToByte(lowByte);
                                data[offset + 1] = Convert.ToByte(highByte);

                                // More than eight entries push offset past 16 and throw
                                // IndexOutOfRangeException. Fewer entries leave the trailing pairs
                                // at zero.
                                offset += 2;
                            }
                        }
                    }
                    break;
                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetChannelDelay:
                    Dictionary<string, object> values45 = command.DataValues;
                    data = new byte[1];

                    if(values45.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values45["slot"]);
                    }

                    break;

                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetChannelDelayBypass:
                    Dictionary<string, object> values46 = command.DataValues;
                    data = new byte[1];

                    if(values46.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values46["slot"]);
                    }
                    break;

                // The slot plus up to eight bypass flags at indexes 1–8, copied as given.
                case CommandType.SetChannelDelayBypass:
                    Dictionary<string, object> values47 = command.DataValues;
                    if(values47 != null)
                    {
                        data = new byte[9];

                        if(values47.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values47["slot"]);
                        }

                        if(values47.ContainsKey("configuration"))
                        {
                            int[] configuration = (int[])values47["configuration"];

                            for(int i = 0; i < configuration.Count(); i++)
                            {
                                data[1 + i] = Convert.ToByte(configuration[i]);
                            }
                        }
                    }
                    break;
                // Same 17-byte big-endian packing as SetChannelDelay.
                case CommandType.SetChannelFreeDelay:
                    Dictionary<string, object> values48 = command.DataValues;
                    if(values48 != null)
                    {
                        data = new byte[1 + (8 * 2)];
                        if(values48.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values48["slot"]);
                        }

                        if(values48.ContainsKey("configuration"))
                        {
                            ushort[] configuration = (ushort[])values48["configuration"];

                            int offset = 1;
                            foreach(ushort value in configuration)
                            {
                                // Same byte order as in SetChannelDelay: bits 8–15 are written
                                // first, then bits 0–7.
                                ushort valueHigh = (ushort)(value & 0xFFFF);
                                valueHigh = (ushort)(valueHigh >> 8);
                                byte lowByte = (byte)(valueHigh & 0xFF);
                                byte highByte = (byte)(value & 0xFF);

                                data[offset] = Convert.ToByte(lowByte);
                                data[offset + 1] = Convert.ToByte(highByte);

                                offset += 2;
                            }
                        }
                    }
                    break;
                // Slot-only request; it needs a non-null dictionary.
                case CommandType.GetChannelFreeDelay:
                    Dictionary<string, object> values49 = command.DataValues;
                    data = new byte[1];

                    if(values49.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values49["slot"]);
                    }
                    break;
                // 26 bytes: slot, channel mask, EQ tag, five 4-byte coefficients at indexes 3–22,
                // then three step bytes at 23–25.
                case CommandType.SetBandConfiguration:
                    Dictionary<string, object> values50 = command.DataValues;
                    if(values50 != null)
                    {
                        data = new byte[1 + 2 + 20 + 3];
                        if(values50.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values50["slot"]);
                        }

                        if(values50.ContainsKey("channelMask"))
                        {
                            // Unboxing cast, so the mask must be stored as an int. It must also
                            // fit in 0–255 for Convert.ToByte.
                            int channelMask = (int)values50["channelMask"];
                            data[1] = Convert.ToByte(channelMask);
                        }

                        if(values50.ContainsKey("eq"))
                        {
                            // Only the EQTag of the ParametricEq object is sent; no other member
                            // is read here.
                            ParametricEq eq = (ParametricEq)values50["eq"];
                            data[2] = Convert.ToByte(eq.EQTag);
                        }

                        if(values50.ContainsKey("coeffs"))
                        {
                            // Each coefficient becomes four bytes through Constants.To523 and is
                            // copied in order, so coefficient k takes indexes 3+4k to 6+4k. A
                            // sixth coefficient would reach indexes 23–26 and throw at 26.
                            double[] coeffs = (double[])values50["coeffs"];
                            int offset = 3;
                            foreach(double c in coeffs)
                            {
                                // A new buffer for each coefficient means any byte To523 does not
                                // write stays zero instead of keeping the previous coefficient's
                                // value.
                                byte[] bytes = new byte[4];
                                Constants.To523(c, bytes);

                                for(int i = 0; i < bytes.Count(); i++)
                                {
                                    data[offset + i] = bytes[i];
                                }

                                offset += 4;
                            }
                        }

                        if(values50.ContainsKey("qFactorStep"))
                        {
                            // The step is sent one higher than stored, so qFactorStep 0 goes out
                            // as 1. The largest value that still fits in a byte is 254.
                            data[23] = Convert.ToByte((int)values50["qFactorStep"] + 1);
                        }

                        if(values50.ContainsKey("deltaStep"))
                        {
                            // deltaStep and gainStep are sent as stored, without the +1 applied to
                            // the Q factor step.
                            data[24] = Convert.ToByte(values50["deltaStep"]);
                        }

                        if(values50.ContainsKey("gainStep"))
                        {
                            data[25] = Convert.ToByte(values50["gainStep"]);
                        }
                    }
                    break;
                case CommandType.GetBandBypass:
                    Dictionary<string, object> values51 = command.DataValues;
                    data = new byte[1];

                    if(values51.ContainsKey("slot"))
                    {
                        data[0] = Convert.ToByte(values51["slot"]);
                    }
                    break;
                case CommandType.SetBandBypass:
                    Dictionary<string, object> values52 = command.DataValues;

                    if(values52 != null)
                    {
                        data = new byte[9];

                        if(values52.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values52["slot"]);
                        }

                        if(values52.ContainsKey("configuration"))
                        {
                            int[] configuration = (int[])values52["configuration"];

                            for(int i = 0; i < configuration.Count(); i++)
                            {
                                data[1 + i] = Convert.ToByte(configuration[i]);
                            }
                        }
                    }

                    break;
                // Three bytes selecting slot, channel and half-band index; a missing key is read
                // as 0.
                case CommandType.GetBandConfiguration:
                    Dictionary<string, object> values53 = command.DataValues;

                    if(values53 != null)
                    {
                        data = new byte[3];

                        if(values53.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values53["slot"]);
                        }

                        if(values53.ContainsKey("channel"))
                        {
                            data[1] = Convert.ToByte(values53["channel"]);
                        }

                        if(values53.ContainsKey("halfBands"))
                        {
                            data[2] = Convert.ToByte(values53["halfBands"]);
                        }
                    }
                    break;

                // Same packing as SetBandConfiguration, including the coefficient offsets and the
                // +1 on the Q factor step.
                case CommandType.SetFreeBandConfiguration:
                    Dictionary<string, object> values54 = command.DataValues;
                    if(values54 != null)
                    {
                        data = new byte[1 + 2 + 20 + 3]; // 1 slot + 2 band info + 5 coeffs + 3 steps
                        if(values54.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values54["slot"]);
                        }

                        if(values54.ContainsKey("channelMask"))
                        {
                            int channelMask = (int)values54["channelMask"];
                            data[1] = Convert.ToByte(channelMask);
                        }

                        if(values54.ContainsKey("eq"))
                        {
                            ParametricEq eq = (ParametricEq)values54["eq"];
                            data[2] = Convert.ToByte(eq.EQTag);
                        }

                        if(values54.ContainsKey("coeffs"))
                        {
                            double[] coeffs = (double[])values54["coeffs"];
                            int offset = 3;
                            foreach(double c in coeffs)
                            {
                                byte[] bytes = new byte[4];
                                Constants.To523(c, bytes);

                                for(int i = 0; i < bytes.Count(); i++)
                                {
                                    data[offset + i] = bytes[i];
                                }

                                offset += 4;
                            }
                        }

                        if(values54.ContainsKey("qFactorStep"))
                        {
                            data[23] = Convert.ToByte((int)values54["qFactorStep"] + 1);
                        }

                        if(values54.ContainsKey("deltaStep"))
                        {
                            data[24] = Convert.ToByte(values54["deltaStep"]);
                        }

                        if(values54.ContainsKey("gainStep"))
                        {
                            data[25] = Convert.ToByte(values54["gainStep"]);
                        }
                    }
                    break;
                // Same three-byte request as GetBandConfiguration: slot, channel, halfBands.
                case CommandType.GetFreeBandConfiguration:
                    Dictionary<string, object> values55 = command.DataValues;

                    if(values55 != null)
                    {
                        data = new byte[3];

                        if(values55.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values55["slot"]);
                        }

                        if(values55.ContainsKey("channel"))
                        {
                            data[1] = Convert.ToByte(values55["channel"]);
                        }

                        if(values55.ContainsKey("halfBands"))
                        {
                            data[2] = Convert.ToByte(values55["halfBands"]);
                        }
                    }
                    break;

                // The array is created before the null check, so a null DataValues still yields a
                // single zero byte instead of null.
                case CommandType.GetBandMaskConfiguration:
                    Dictionary<string, object> values56 = command.DataValues;
                    data = new byte[1];

                    if(values56 != null)
                    {
                        if(values56.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values56["slot"]);
                        }
                    }

                    break;
                // Four bytes: the slot, then three zero bytes that are always sent.
                case CommandType.GetxOverConfiguration:
                    Dictionary<string, object> values57 = command.DataValues;
                    if(values57 != null)
                    {
                        data = new byte[4];

                        if(values57.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values57["slot"]);
                        }

                        data[1] = 0x00;
                        data[2] = 0x00;
                        data[3] = 0x00;
                    }

                    break;
                // 28 bytes laid out as slot 0, channel mask 1, filter kind 2, bench 3,
                // coefficients 4–23, then filter tag, slope, cut-off step and bypass at 24–27.
                case CommandType.SetxOverConfiguration:
                    Dictionary<string, object> values58 = command.DataValues;
                    if(values58 != null)
                    {
                        data = new byte[1 + 3 + 20 + 4]; // 1 slot + 3 band info + 5 coeffs + 4 Filter parameters
                        if(values58.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values58["slot"]);
                        }

                        if(values58.ContainsKey("channelMask"))
                        {
                            int channelMask = (int)values58["channelMask"];
                            data[1] = Convert.ToByte(channelMask);
                        }

                        if(values58.ContainsKey("filter"))
                        {
                            DaldeLor.Logic.Filters.Filter filter = (DaldeLor.Logic.Filters.Filter)values58["filter"];

                            // LowPassFilter maps to 0x00, HighPassFilter to 0x01, and every other
                            // xOverType to 0x22.
                            if(filter.xOverType == DaldeLor.Logic.Filters.xOverEnum.LowPassFilter)
                            {
                                data[2] = 0x00;
                            }
                            else if(filter.xOverType == DaldeLor.Logic.Filters.xOverEnum.HighPassFilter)
                            {
                                data[2] = 0x01;
                            }else
                            {
                                data[2] = 0x22;
                            }                      
                        }

                        if(values58.ContainsKey("bench"))
                        {
                            // Unboxing cast, so bench must be stored as an int within 0–255.
                            int bench = (int)values58["bench"];
                            data[3] = Convert.ToByte(bench);
                        }

                        if(values58.ContainsKey("coeffs"))
                        {
                            double[] coeffs = (double[])values58["coeffs"];
                            // Coefficients start one byte later than in the band commands, so
                            // coefficient k fills 4+4k to 7+4k. Five coefficients end at index 23,
                            // just before the filter parameters.
                            int offset = 4;
                            foreach(double c in coeffs)
                            {
                                byte[] bytes = new byte[4];
                                Constants.To523(c, bytes);

                                for(int i = 0; i < bytes.Count(); i++)
                                {
                                    data[offset + i] = bytes[i];
                                }

                                offset += 4;
                            }
                        }

                        if(values58.ContainsKey("type"))
                        {
                            // Only the FilterTag of the FilterType object is sent.
                            FilterType type = (FilterType)values58["type"];
                            data[24] = Convert.ToByte(type.FilterTag);
                        }

                        if(values58.ContainsKey("slopeValue"))
                        {
                            int slopeValue = (int)values58["slopeValue"];
                            data[25] = Convert.ToByte(slopeValue);
                        }

                        if(values58.ContainsKey("fcValue"))
                        {
                            // Like the Q factor step, the cut-off step is sent one higher, so
                            // fcValue 9 goes out as 10.
                            int fcValue = (int)values58["fcValue"] + 1;
                            data[26] = Convert.ToByte(fcValue);
                        }

                        if(values58.ContainsKey("bypass"))
                        {
                            // bypass must be a boxed int. A bool here throws InvalidCastException,
                            // unlike the Convert.ToByte paths elsewhere that accept bools.
                            int bypassValue = (int)values58["bypass"];
                            data[27] = Convert.ToByte(bypassValue);
                        }
                    }
                    break;

                // Slot-only request. Unlike the earlier slot-only Get cases, it checks for a null
                // dictionary and returns null in that case.
                case CommandType.GetxOverBypass:
                    Dictionary<string, object> values59 = command.DataValues;

                    if(values59 != null)
                    {
                        data = new byte[1];

                        if(values59.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values59["slot"]);
                        }
                    }
                    break;

                // Slot-only request with a null check, so a missing dictionary yields null rather
                // than an exception.
                case CommandType.GetChannelMuting:
                    Dictionary<string, object> values60 = command.DataValues;

                    if(values60 != null)
                    {
                        data = new byte[1];

                        if(values60.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values60["slot"]);
                        }
                    }
                    break;

                // Three bytes: slot, channel mask and mute flag. The mask and mute go through
                // unboxing casts and so must be stored as ints.
                case CommandType.SetChannelMuting:
                    Dictionary<string, object> values61 = command.DataValues;

                    if(values61 != null)
                    {
                        data = new byte[3];

                        if(values61.ContainsKey("slot"))
                        {
                            data[0] = Convert.ToByte(values61["slot"]);
                        }

                        if(values61.ContainsKey("channelMask"))
                        {
                            int channelMask = (int)values61["channelMask"];
                            data[1] = Convert.ToByte(channelMask);
                        }

                        if(values61.ContainsKey("mute"))
                        {
                            int mute = (int)values61["mute"];
                            data[2] = Convert.ToByte(mute);
                        }
                    }

                    break;

                // No payload; the method returns null.
                case CommandType.GetDSPSwitchOnOffDelay:
                    break;
                case CommandType.SetDSPSwitchOnOffDelay:
                    Dictionary<string, object> values62 = command.DataValues;
                    // Allocated before the null check, so even a null DataValues produces two zero
                    // bytes. The off delay is byte 0 and the on delay byte 1.
                    data = new byte[2];

                    if(values62 != null)
                    {
                        if(values62.ContainsKey("offDelay"))
                        {
                            data[0] = Convert.ToByte(values62["offDelay"]);
                        }

                        if(values62.ContainsKey("onDelay"))
                        {
                            data[1] = Convert.ToByte(values62["onDelay"]);
                        }
                    }
                    break;

                // No payload; the method returns null.
                case CommandType.GetDSPAutoremote:
                    break;
                case CommandType.SetDSPAutoremote:
                    Dictionary<string, object> values63 = command.DataValues;
                    // Five bytes: enabled flag, on and off thresholds, and on and off times. Like
                    // SetDSPSwitchOnOffDelay, the array is allocated whether or not a dictionary
                    // is present.
                    data = new byte[5];

                    if(values63 != null)
                    {
                        if(values63.ContainsKey("enabled"))
                        {
                            data[0] = Convert.ToByte(values63["enabled"]);
                        }

                        if(values63.ContainsKey("onThreshold"))
                        {
                            data[1] = Convert.ToByte(values63["onThreshold"]);
                        }

                        if(values63.ContainsKey("offThreshold"))
                        {
                            data[2] = Convert.ToByte(values63["offThreshold"]);
                        }

                        if(values63.ContainsKey("onTime"))
                        {
                            data[3] = Convert.ToByte(values63["onTime"]);
                        }

                        if(values63.ContainsKey("offTime"))
                        {
                            data[4] = Convert.ToByte(values63["offTime"]);
                        }
                    }
                    break;

                // No payload; the method returns null.
                case CommandType.GetRemoteSetup:
                    break;
                case CommandType.SetRemoteSetup:
                    Dictionary<string, object> values64 = command.DataValues;
                    // Six bytes: red, green and blue components at 0–2 and three input selections
                    // at 3–5. Each is zero if its key is absent, and all are zero without a
                    // dictionary.
                    data = new byte[6];

                    if(values64 != null)
                    {
                        if(values64.ContainsKey("kRemoteControllerRedComponent"))
                        {
                            data[0] = Convert.ToByte(values64["kRemoteControllerRedComponent"]);
                        }

                        if(values64.ContainsKey("kRemoteControllerGreenComponent"))
                        {
                            data[1] = Convert.ToByte(values64["kRemoteControllerGreenComponent"]);
                        }

                        if(values64.ContainsKey("kRemoteControllerBlueComponent"))
                        {
                            data[2] = Convert.ToByte(values64["kRemoteControllerBlueComponent"]);
                        }

                        if(values64.ContainsKey("kRemoteControllerInput0"))
                        {
                            data[3] = Convert.ToByte(values64["kRemoteControllerInput0"]);
                        }

                        if(values64.ContainsKey("kRemoteControllerInput1"))
                        {
                            data[4] = Convert.ToByte(values64["kRemoteControllerInput1"]);
                        }

                        if(values64.ContainsKey("kRemoteControllerInput2"))
                        {
                            data[5] = Convert.ToByte(values64["kRemoteControllerInput2"]);
                        }
                    }
                    break;

                case CommandType.SetRMSReadback:
                    Dictionary<string, object> values65 = command.DataValues;
                    // One enable byte that stays zero when the dictionary or the key is missing.
                    data = new byte[1];

                    if(values65 != null)
                    {
                        if(values65.ContainsKey("kDSPRMSReadbackEnable"))
                        {
                            data[0] = Convert.ToByte(values65["kDSPRMSReadbackEnable"]);
                        }
                    }
                    break;

                case CommandType.SetOUTRMSReadback:
                    Dictionary<string, object> values66 = command.DataValues;
                    // Same shape as SetRMSReadback, but keyed by kDSPOUTRMSReadbackEnable.
                    data = new byte[1];

                    if(values66 != null)
                    {
                        if(values66.ContainsKey("kDSPOUTRMSReadbackEnable"))
                        {
                            data[0] = Convert.ToByte(values66["kDSPOUTRMSReadbackEnable"]);
                        }
                    }
                    break;

                // No payload; the method returns null.
                case CommandType.GetBarcode:
                    break;
                case CommandType.SetBarcode:
                    Dictionary<string, object> values67 = command.DataValues;
                    if(values67 != null)
                    {
                        // The key must exist and hold a string, or KeyNotFoundException or
                        // InvalidCastException is thrown.
                        string barcodeValue = (string)values67["kBarcodeValue"];
                        // The only variable-length payload: the UTF-8 bytes of the barcode with no
                        // slot, padding or terminator, so "AB12" becomes four bytes.
                        data = Encoding.UTF8.GetBytes(barcodeValue);
                    }
                    break;

                // No payload; the method returns null.
                case CommandType.GetBridgedChannels:
                    break;
                case CommandType.SetBridgedChannels:
                    Dictionary<string, object> values68 = command.DataValues;
                    // Eight bytes exist even when DataValues is null, in which case all are zero.
                    data = new byte[8];

                    if(values68 != null)
                    {
                        // When a dictionary is present, "configuration" is required
                        // (KeyNotFoundException otherwise) and must be an int[]. Its values fill
                        // the array from index 0, and more than eight entries overflow it.
                        int[] configuration = (int[])values68["configuration"];

                        for(int i = 0; i < configuration.Length; i++)
                        {
                            data[i] = Convert.ToByte(configuration[i]);
                        }
                    }
                    break;

                // No payload; the method returns null.
                case CommandType.GetLoadChannels:
                    break;

                case CommandType.SetLoadChannels:
                    Dictionary<string, object> values69 = command.DataValues;
                    // Same eight-byte packing as SetBridgedChannels, allocated before the null
                    // check.
                    data = new byte[8];

                    if(values69 != null)
                    {
                        int[] configuration = (int[])values69["configuration"];

                        for(int i = 0; i < configuration.Length; i++)
                        {
                            data[i] = Convert.ToByte(configuration[i]);
                        }
                    }
                    break;
            }

            // Null when no case matched or the matching case built nothing; otherwise the array
            // sized by that case.
            return data;
        }
    }
}
