/*
 * Pushes a preset configuration to the DSP device through Connector as a series of Command
 * objects; the configuration arrives already parsed into nested dictionaries and ArrayLists. It
 * reads the "configuration" section once. Routing cells that differ from each input's current
 * weights are sent right away, and per-channel scalars are gathered into eight-slot arrays, each
 * sent as one bulk command. Filter and EQ settings that differ from the device model's current
 * values are grouped into presets keyed by their parameters, each with a bit mask of the channels
 * that share it, so identical settings on several channels go out once. The whole JSON is sent
 * last with TypeChange PresetConfigurationSend, after every other command was sent with
 * NoneChange.
 */
using DaldeLor.Help;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using System.Collections.Generic;
using System.Collections;
using DaldeLor.Logic.Inputs;
using DaldeLor.Logic.Channels;
using System.Linq;
using System;

namespace DaldeLor.Logic {

    /// <summary>
    /// Holds no fields, so all working state lives in the locals of one call and in the objects
    /// returned by DSPDevice.GetInstance and Connector.GetInstance.
    /// </summary>
    public class PresetConfigurationSender
    {
        /// <summary>
        /// Expects jsonConfiguration["configuration"] to hold "inputs", "routing", "usbRouting",
        /// "toslinkRouting" and "channels". A missing key throws KeyNotFoundException and a wrongly
        /// typed value throws InvalidCastException partway through, after any earlier sendCommand
        /// calls have already been made. Values read with a plain (int) cast must be boxed Int32;
        /// only "delay" and "q" go through Convert and accept other numeric types. Channel and
        /// input ids index eight-element arrays, so they must lie between 0 and 7.
        /// </summary>
        public static void SendJSONConfigurationToDSP(Dictionary<String, Object> jsonConfiguration)
        {

            // Emits the localized load message before any parsing, so it appears even if a later
            // cast or lookup throws.
            Connector.GetInstance().stringOutput(LocalizerStrings.LocalizeString("", "File RME Configurazione Presets caricato con successo !"));


            DSPDevice dsp = DSPDevice.GetInstance();
            // Each array has one slot per channel, indexed by channel id. These arrays become the
            // payloads of the first-phase bulk commands, which always send all eight slots.
            int[] valueOutput = new int[8];
            int[] valueOutLevel = new int[8];
            int[] valuePhase = new int[8];
            // Filled from each channel's own "delay" and sent with SetChannelDelay; the delay from
            // the "free" section goes into valuesFreeDelay instead.
            ushort[] valueFreeDelay = new ushort[8];


            // Per-input attenuation, indexed by input id and sent whole with SetAttenuation.
            int[] valuesAtt = new int[8];

            // The JSON booleans are stored as 1 or 0 so they travel in int arrays like the other
            // per-channel values.
            int[] valuesDelayBypass = new int[8];
            int[] valuesEQsBypass = new int[8];
            int[] valuesFreeOutLevel = new int[8];
            ushort[] valuesFreeDelay = new ushort[8];




            // Every slot starts at 0, which is the value sent for any channel or input that the
            // JSON leaves out.
            for (int i = 0; i < 8; i++)
            {
                valueOutput[i] = 0;
                valueOutLevel[i] = 0;
                valuePhase[i] = 0;
                valueFreeDelay[i] = 0;
                valuesAtt[i] = 0;

                valuesDelayBypass[i] = 0;
                valuesEQsBypass[i] = 0;
                valuesFreeOutLevel[i] = 0;
                valuesFreeDelay[i] = 0;

            }

            Dictionary<String, Object> configuration = (Dictionary<String, Object>)jsonConfiguration["configuration"];
            ArrayList inputattenuations = (ArrayList)configuration["inputs"];
            // Each entry writes valuesAtt[id]. A repeated id keeps the last value, and an id
            // outside 0..7 throws IndexOutOfRangeException.
            foreach (Dictionary<String, Object> aInput in inputattenuations)
            {
                int inputId = (int)aInput["id"];
                int attValue = (int)aInput["value"];
                valuesAtt[inputId] = attValue;
            }


            // InputsList is read by position: index 0 is cast to AnalogInput, 1 to USBInput and 2
            // to ToslinkInput, so a different order in the device list throws
            // InvalidCastException.
            AnalogInput analogInput = (AnalogInput)DSPDevice.GetInstance().InputsList[0];
            // "routing" is a list of rows. The row index i is sent as outChannel and the position
            // j within a row as inChannel. The same row and column of analogInput.Weights are read
            // for comparison, so the JSON must not have more rows or columns than Weights.
            ArrayList channelsInput = (ArrayList)configuration["routing"];
            ArrayList weightsInput = analogInput.Weights;
            for(int i=0;i<channelsInput.Count;i++)
            {
                ArrayList channels = (ArrayList)channelsInput[i];
                ArrayList weights = (ArrayList)weightsInput[i];
                for(int j = 0;j < channels.Count; j++)
                {
                    int value = (int)channels[j];
                    int weigthProperty = (int)weights[j];

                    // Only cells whose JSON value differs from the current weight produce a
                    // command, one SetAnalogRouting per cell. For example, if only row 2, column 0
                    // changed from 0 to 1, exactly one command goes out with outChannel 2,
                    // inChannel 0 and value 1.
                    if (!(value == weigthProperty))
                    {
                        Dictionary<String, Object> analogDictionary = new Dictionary<string, object>();
                        // Every command built in this method carries slot 0, and most also set
                        // notRemove to true.
                        analogDictionary.Add("slot", 0);
                        analogDictionary.Add("inChannel", j);
                        analogDictionary.Add("outChannel", i);
                        analogDictionary.Add("value", value);
                        analogDictionary.Add("notRemove", true);
                        Command command = new Command(CommandType.SetAnalogRouting, analogDictionary);
                        command.TypeChange = TypeChangeEnum.NoneChange;
                        Connector.GetInstance().sendCommand(command);
                    }

                }
            }

            // Same diff-and-send pass as the analog routing, but against the USB input's weights
            // and with SetUSBRouting; the parameter dictionary keeps the analogDictionary name
            // while carrying USB values.
            USBInput usbInput = (USBInput)DSPDevice.GetInstance().InputsList[1];
            ArrayList channelsUsbInput = (ArrayList)configuration["usbRouting"];
            ArrayList weightsUsbInput = usbInput.Weights;
            for (int i = 0; i < channelsUsbInput.Count; i++)
            {
                ArrayList channels = (ArrayList)channelsUsbInput[i];
                ArrayList weights = (ArrayList)weightsUsbInput[i];
                for (int j = 0; j < channels.Count; j++)
                {
                    int value = (int)channels[j];
                    int weigthProperty = (int)weights[j];

                    if (!(value == weigthProperty))
                    {
                        Dictionary<String, Object> analogDictionary = new Dictionary<string, object>();
                        analogDictionary.Add("slot", 0);
                        analogDictionary.Add("inChannel", j);
                        analogDictionary.Add("outChannel", i);
                        analogDictionary.Add("value", value);
                        analogDictionary.Add("notRemove", true);
                        Command command = new Command(CommandType.SetUSBRouting, analogDictionary);
                        command.TypeChange = TypeChangeEnum.NoneChange;
                        Connector.GetInstance().sendCommand(command);
                    }

                }
            }

            // Same diff-and-send pass for the Toslink input, read from "toslinkRouting" and sent
            // with SetToslinkRouting.
            ToslinkInput toslinkInput = (ToslinkInput)DSPDevice.GetInstance().InputsList[2];
            ArrayList channelsToslinkInput = (ArrayList)configuration["toslinkRouting"];
            ArrayList weightsToslinkInput = toslinkInput.Weights;
            for (int i = 0; i < channelsToslinkInput.Count; i++)
            {
                ArrayList channels = (ArrayList)channelsToslinkInput[i];
                ArrayList weights = (ArrayList)weightsToslinkInput[i];
                for (int j = 0; j < channels.Count; j++)
                {
                    int value = (int)channels[j];
                    int weigthProperty = (int)weights[j];

                    if (!(value == weigthProperty))
                    {
                        Dictionary<String, Object> analogDictionary = new Dictionary<string, object>();
                        analogDictionary.Add("slot", 0);
                        analogDictionary.Add("inChannel", j);
                        analogDictionary.Add("outChannel", i);
                        analogDictionary.Add("value", value);
                        analogDictionary.Add("notRemove", true);
                        Command command = new Command(CommandType.SetToslinkRouting, analogDictionary);
                        command.TypeChange = TypeChangeEnum.NoneChange;
                        Connector.GetInstance().sendCommand(command);
                    }

                }
            }

            // Each entry in these four lists holds one distinct set of filter or band parameters
            // plus "chMask", the sum of 2^channelID over every channel that needs that exact set.
            List<Dictionary<String, Object>> lowPassPresets = new List<Dictionary<String, Object>>();
            List<Dictionary<String, Object>> highPassPresets = new List<Dictionary<String, Object>>();
            List<Dictionary<String, Object>> bandsPresets = new List<Dictionary<String, Object>>();
            List<Dictionary<String, Object>> freeBandsPresets = new List<Dictionary<String, Object>>();
            ArrayList channelsConfiguration = (ArrayList)configuration["channels"];

            // For each channel, this loop first stores its scalars into the arrays, then compares
            // its low-pass, high-pass, main bands and free bands with DSPDevice
            // Channels[channelID] and records only the differences.
            foreach (Dictionary<String, Object> channel in channelsConfiguration)
            {

                int channelID = (int)channel["id"];
                // The key is read as "ouput", exactly as spelled here; a JSON using another
                // spelling throws KeyNotFoundException.
                valueOutput[channelID] = (int)channel["ouput"];

                valueOutLevel[channelID] = (int)channel["outlevel"];

                valuePhase[channelID] = (int)channel["phase"];

                // Convert.ToUInt16 throws OverflowException for a delay below 0 or above 65535.
                valueFreeDelay[channelID] = Convert.ToUInt16(channel["delay"]);

                // The unboxing cast to bool requires a JSON true or false here; a 0 or 1 would
                // throw InvalidCastException.
                valuesDelayBypass[channelID] = (bool)channel["bypassDelay"] ? 1 : 0;

                valuesEQsBypass[channelID] = (bool)channel["bypassEQs"] ? 1 : 0;


                // "free" holds a second level, delay and band set for the same channel. It feeds
                // separate arrays and the freeBandsPresets list.
                Dictionary<String, Object> freeParameters = (Dictionary<String, Object>)channel["free"];
                valuesFreeOutLevel[channelID] = (int)freeParameters["outlevel"];
                valuesFreeDelay[channelID] = Convert.ToUInt16(freeParameters["delay"]);

                Dictionary<String, Object> lowPassFilter = (Dictionary<String, Object>)channel["lpf"];
                int lowPassCut = (int)lowPassFilter["cutoff"];
                int lowPassSlope = (int)lowPassFilter["slope"];
                int lowPassType = (int)lowPassFilter["type"];
                // bypass arrives as an int. It is compared with the device filter's bool Bypass
                // through Convert.ToInt16, which maps true to 1 and false to 0.
                int lowPassBypass = (int)lowPassFilter["bypass"];

                Filter oldLowPassFilter = ((Channel)DSPDevice.GetInstance().Channels[channelID]).LowPassFilter;
                // A low-pass whose cutoff, slope, type and bypass all match the device's current
                // filter is skipped, and no command is sent for that channel. The JSON type code
                // is compared with the int value of CurrentType.FilterTag.
                if (!(lowPassCut == oldLowPassFilter.Fc && lowPassSlope == oldLowPassFilter.Slope && lowPassType == (int)oldLowPassFilter.CurrentType.FilterTag &&
                    lowPassBypass == Convert.ToInt16(oldLowPassFilter.Bypass)))
                {
                    Dictionary<String, Object> isAlreadyPresent = null;
                    // Linear search for an existing preset with the same four values; the first
                    // match absorbs this channel.
                    foreach (Dictionary<String, Object> lPreset in lowPassPresets)
                    {
                        if ((int)lPreset["fc"] == lowPassCut && (int)lPreset["slope"] == lowPassSlope && (int)lPreset["type"] == lowPassType && (int)lPreset["bypass"] == lowPassBypass)
                        {
                            isAlreadyPresent = lPreset;
                            break;
                        }
                    }
                    if (isAlreadyPresent != null)
                    {
                        int mask = (int)isAlreadyPresent["chMask"];
                        // Adding 2^channelID sets this channel's bit. For example, channels 0 and
                        // 2 with the same low-pass give a mask of 1, then 1 + 4 = 5. Math.Pow
                        // returns a double, which is cast back to int.
                        mask += (int)Math.Pow(2, channelID);
                        isAlreadyPresent["chMask"] = mask;
                    }
                    else
                    {
                        // The first channel with these settings creates the preset with only its
                        // own bit, e.g. channel 3 gives mask 8.
                        isAlreadyPresent = new Dictionary<string, object>();
                        int mask = (int)Math.Pow(2, channelID);
                        isAlreadyPresent.Add("chMask", mask);
                        isAlreadyPresent.Add("fc", lowPassCut);
                        isAlreadyPresent.Add("slope", lowPassSlope);
                        isAlreadyPresent.Add("type", lowPassType);
                        isAlreadyPresent.Add("bypass", lowPassBypass);
                        lowPassPresets.Add(isAlreadyPresent);
                    }
                }




                // The high-pass is grouped the same way as the low-pass, but compared with
                // HighPassFilter and collected into highPassPresets.
                Dictionary<String, Object> highPassFilter = (Dictionary<String, Object>)channel["hpf"];
                int highPassCut = (int)highPassFilter["cutoff"];
                int highPassSlope = (int)highPassFilter["slope"];
                int highPassType = (int)highPassFilter["type"];
                int highPassBypass = (int)highPassFilter["bypass"];

                Filter oldHighPassFilter = ((Channel)DSPDevice.GetInstance().Channels[channelID]).HighPassFilter;
                if (!(highPassCut == oldHighPassFilter.Fc && highPassSlope == oldHighPassFilter.Slope && highPassType == (int)oldHighPassFilter.CurrentType.FilterTag &&
                      highPassBypass == Convert.ToInt16(oldHighPassFilter.Bypass)))
                {
                    Dictionary<String, Object> isAlreadyPresent = null;
                    foreach (Dictionary<String, Object> hPreset in highPassPresets)
                    {
                        if ((int)hPreset["fc"] == highPassCut && (int)hPreset["slope"] == highPassSlope && (int)hPreset["type"] == highPassType && (int)hPreset["bypass"] == highPassBypass)
                        {
                            isAlreadyPresent = hPreset;
                            break;
                        }
                    }
                    if (isAlreadyPresent != null)
                    {
                        int mask = (int)isAlreadyPresent["chMask"];
                        mask += (int)Math.Pow(2, channelID);
                        isAlreadyPresent["chMask"] = mask;
                    }
                    else
                    {
                        isAlreadyPresent = new Dictionary<string, object>();
                        int mask = (int)Math.Pow(2, channelID);
                        isAlreadyPresent.Add("chMask", mask);
                        isAlreadyPresent.Add("fc", highPassCut);
                        isAlreadyPresent.Add("slope", highPassSlope);
                        isAlreadyPresent.Add("type", highPassType);
                        isAlreadyPresent.Add("bypass", highPassBypass);
                        highPassPresets.Add(isAlreadyPresent);
                    }
                }

                // For each main band, "id" picks the device band by position through ElementAt, so
                // an id past the end of Bands throws ArgumentOutOfRangeException.
                ArrayList EQss = (ArrayList)channel["eqs"];
                foreach (Dictionary<String, Object> eq in EQss)
                {
                    int bandID = (int)eq["id"];


                    ParametricEq oldBand = ((Channel)DSPDevice.GetInstance().Channels[channelID]).Bands.ElementAt<ParametricEq>(bandID);

                    int bandDelta = (int)eq["delta"];

                    int bandGain = (int)eq["gain"];


                    double bandQ = Convert.ToDouble(eq["q"]);
                    if (!(bandDelta == oldBand.Delta && bandGain == oldBand.BandGain && bandQ == oldBand.QFactor))
                    {
                        Dictionary<String, Object> isAlreadyPresent = null;
                        foreach (Dictionary<String, Object> bPreset in bandsPresets)
                        {
                            // The band id is part of the match, so the same delta, gain and Q on
                            // two different band positions produce two separate presets.
                            if ((int)bPreset["delta"] == bandDelta && (int)bPreset["gain"] == bandGain && (double)bPreset["q"] == bandQ
                                && (int)bPreset["id"] == bandID)
                            {
                                isAlreadyPresent = bPreset;
                                break;
                            }
                        }
                        if (isAlreadyPresent != null)
                        {
                            int mask = (int)isAlreadyPresent["chMask"];
                            mask += (int)Math.Pow(2, channelID);
                            isAlreadyPresent["chMask"] = mask;
                        }
                        else
                        {
                            isAlreadyPresent = new Dictionary<string, object>();
                            int mask = (int)Math.Pow(2, channelID);
                            isAlreadyPresent.Add("chMask", mask);
                            isAlreadyPresent.Add("delta", bandDelta);
                            isAlreadyPresent.Add("gain", bandGain);
                            isAlreadyPresent.Add("q", bandQ);
                            isAlreadyPresent.Add("id", bandID);
                            bandsPresets.Add(isAlreadyPresent);
                        }
                    }

                }

                // Free bands are compared against the channel's FreeBands and collected into
                // freeBandsPresets, using the same id, delta, gain and Q key as the main bands.
                ArrayList freeEQss = (ArrayList)freeParameters["eqs"];
                // GET ALL EQS FROM FREE PARAMETERS
                foreach (Dictionary<String, Object> freeEq in freeEQss)
                {
                    int bandID = (int)freeEq["id"];


                    ParametricEq oldBand = ((Channel)DSPDevice.GetInstance().Channels[channelID]).FreeBands.ElementAt<ParametricEq>(bandID);

                    int bandDelta = (int)freeEq["delta"];

                    int bandGain = (int)freeEq["gain"];


                    double bandQ = Convert.ToDouble(freeEq["q"]);
                    if (!(bandDelta == oldBand.Delta && bandGain == oldBand.BandGain && bandQ == oldBand.QFactor))
                    {
                        Dictionary<String, Object> isAlreadyPresent = null;
                        foreach (Dictionary<String, Object> bPreset in freeBandsPresets)
                        {
                            if ((int)bPreset["delta"] == bandDelta && (int)bPreset["gain"] == bandGain && (double)bPreset["q"] == bandQ
                                && (int)bPreset["id"] == bandID)
                            {
                                isAlreadyPresent = bPreset;
                                break;
                            }
                        }
                        if (isAlreadyPresent != null)
                        {
                            int mask = (int)isAlreadyPresent["chMask"];
                            mask += (int)Math.Pow(2, channelID);
                            isAlreadyPresent["chMask"] = mask;
                        }
                        else
                        {
                            isAlreadyPresent = new Dictionary<string, object>();
                            int mask = (int)Math.Pow(2, channelID);
                            isAlreadyPresent.Add("chMask", mask);
                            isAlreadyPresent.Add("delta", bandDelta);
                            isAlreadyPresent.Add("gain", bandGain);
                            isAlreadyPresent.Add("q", bandQ);
                            isAlreadyPresent.Add("id", bandID);
                            freeBandsPresets.Add(isAlreadyPresent);
                        }
                    }

                }

            }

            // 1st phase
            Dictionary<String, Object> mParameters = new Dictionary<string, object>();
            // First phase: each per-input or per-channel array goes out as one command covering
            // all eight slots, before any filter or band command is sent.
            mParameters.Add("attenuations", valuesAtt);
            mParameters.Add("slot", 0);
            Command SetAttenuation = new Command(CommandType.SetAttenuation, mParameters);
            SetAttenuation.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(SetAttenuation);




            Dictionary<String, Object> configurationMemoryParameters = new Dictionary<string, object>();
            // The channel output values travel under the key "configuration". The following bulk
            // commands reuse that same key for their own arrays and differ only by CommandType.
            configurationMemoryParameters.Add("configuration", valueOutput);
            configurationMemoryParameters.Add("slot", 0);
            Command configurationCommand = new Command(CommandType.SetChannelConfiguration, configurationMemoryParameters);
            configurationCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(configurationCommand);



            Dictionary<String, Object> outputLevelsMemoryParameters = new Dictionary<string, object>();
            outputLevelsMemoryParameters.Add("configuration", valueOutLevel);
            outputLevelsMemoryParameters.Add("slot", 0);
            Command outputCommand = new Command(CommandType.SetChannelOutputLevel, outputLevelsMemoryParameters);
            outputCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(outputCommand);


            

            // Levels from each channel's "free" section, sent separately from the main output
            // levels.
            Dictionary<String, Object> freeOutput = new Dictionary<string, object>();
            freeOutput.Add("configuration", valuesFreeOutLevel);
            freeOutput.Add("slot", 0);
            Command freeOutputCommand = new Command(CommandType.SetChannelFreeOutputLevel, freeOutput);
            freeOutputCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(freeOutputCommand);


            // Phase values as read from each channel's "phase", one int per channel.
            Dictionary<String, Object> OutputPhaseMemoryParameters = new Dictionary<string, object>();
            OutputPhaseMemoryParameters.Add("configuration", valuePhase);
            OutputPhaseMemoryParameters.Add("slot", 0);
            Command OuputPhaseCommand = new Command(CommandType.SetChannelPhase, OutputPhaseMemoryParameters);
            OuputPhaseCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(OuputPhaseCommand);

              // Carries each channel's main "delay" from valueFreeDelay, not the free delay.
              Dictionary<String, Object> outputDelayMemoryParameters = new Dictionary<string, object>();
           outputDelayMemoryParameters.Add("configuration", valueFreeDelay);
            outputDelayMemoryParameters.Add("slot", 0);
            Command outputDelayCommand = new Command(CommandType.SetChannelDelay, outputDelayMemoryParameters);
            outputDelayCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(outputDelayCommand);

            Dictionary<String, Object> freeDelayMemoryParameters = new Dictionary<string, object>();
            
            // Carries the delay from each channel's "free" section.
            freeDelayMemoryParameters.Add("configuration", valuesFreeDelay);
            freeDelayMemoryParameters.Add("slot", 0);
            Command freeDelayCommand = new Command(CommandType.SetChannelFreeDelay, freeDelayMemoryParameters);
            freeDelayCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(freeDelayCommand);

            Dictionary<String, Object> delayBypasMemoryParameters = new Dictionary<string, object>();
            // Delay bypass flags, 1 for bypassed and 0 otherwise, as flattened from the JSON
            // booleans.
            delayBypasMemoryParameters.Add("configuration", valuesDelayBypass);
            delayBypasMemoryParameters.Add("slot", 0);
            Command delayBypassCommand = new Command(CommandType.SetChannelDelayBypass, delayBypasMemoryParameters);
            delayBypassCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(delayBypassCommand);


            Dictionary<String, Object> EqBypassMemoryParameters = new Dictionary<string, object>();
            // The per-channel "bypassEQs" flags are sent with SetBandBypass.
            EqBypassMemoryParameters.Add("configuration", valuesEQsBypass);
            EqBypassMemoryParameters.Add("slot", 0);
            Command eqBypassCommand = new Command(CommandType.SetBandBypass, EqBypassMemoryParameters);
            eqBypassCommand.TypeChange = TypeChangeEnum.NoneChange;
            Connector.GetInstance().sendCommand(eqBypassCommand);


            // Second phase: each low-pass preset becomes three SetxOverConfiguration commands,
            // "bench" 0, 1 and 2. Each carries five of the fifteen coefficients and the preset's
            // shared channel mask.
            foreach (Dictionary<String, Object> preset in lowPassPresets)
            {
                int fc = (int)preset["fc"];
                int slope = (int)preset["slope"];


                int chMask = (int)preset["chMask"];


                int bypass = (int)preset["bypass"];
                FilterType type;
                // Type codes map as 1 Butterworth, 2 Bessel, 3 Chebyshev and 4 Linkwitz. Any other
                // code falls back to Butterworth, so the preset is still sent.
                switch ((int)preset["type"])
                {
                    case 1:
                        type = ButterworthType.GetInstance();
                        break;
                    case 2:
                        type = BesselType.GetInstance();
                        break;
                    case 3:
                        type = ChebyshevType.GetInstance();
                        break;
                    case 4:
                        type = LinkwitzType.GetInstance();
                        break;
                    default:
                        type = ButterworthType.GetInstance();
                        break;
                }

                // A fresh LowPassFilter is built from the preset values. It is used for the
                // coefficient calculation and passed as "filter" in all three commands.
                Filter lowPass = new LowPassFilter(fc, slope, type);
                lowPass.Bypass = Convert.ToBoolean(bypass);

                double[] coeffs;
                // When bypassed, no coefficients are computed. A fixed fifteen-value pattern is
                // used instead: all zeros except a 1 at indices 2, 7 and 12, which is the third
                // value of each five-value group.
                if (lowPass.Bypass)
                {
                    coeffs = new double[15];
                    for (int i = 0; i < coeffs.Count(); i++)
                    {
                        coeffs[i] = 0;
                    }
                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    // Otherwise the coefficients come from the selected FilterType for this
                    // filter's cutoff and slope.
                    coeffs = type.getFilterCoeffs(lowPass, fc, slope);
                }

                double[] temp1 = new double[5];
                double[] temp2 = new double[5];
                double[] temp3 = new double[5];
                // Splits the flat array into three groups: indices 0-4 go to temp1, 5-9 to temp2
                // and 10-14 to temp3. If fewer than fifteen values come back, the missing tail
                // stays 0; any values past index 14 are dropped.
                for (int j = 0; j < coeffs.Length; j++)
                {
                    if (j >= 0 && j <= 4)
                    {
                        temp1[j] = coeffs[j];
                    }
                    else if (j >= 5 && j <= 9)
                    {
                        temp2[j - 5] = coeffs[j];
                    }
                    else if (j >= 10 && j <= 14)
                    {
                        temp3[j - 10] = coeffs[j];
                    }
                }

                Dictionary<String, Object> lowpassMemoryParameters = new Dictionary<string, object>();


                lowpassMemoryParameters.Add("filter", lowPass);
                lowpassMemoryParameters.Add("slot", 0);
                lowpassMemoryParameters.Add("coeffs", temp1);
                lowpassMemoryParameters.Add("slope", slope);
                lowpassMemoryParameters.Add("bypass", bypass);
                lowpassMemoryParameters.Add("channelMask", chMask);
                // "bench" names which five-value group this command carries: 0 goes with temp1.
                lowpassMemoryParameters.Add("bench", 0);
                // slopeValue uses integer division by 6, e.g. 24 gives 4 and 12 gives 2; a slope
                // that is not a multiple of 6 is truncated, e.g. 20 gives 3.
                lowpassMemoryParameters.Add("slopeValue", (slope / 6));
                // Alongside the raw cutoff in the filter object, the cutoff also goes out as the
                // step value from Filter.StepForFc.
                lowpassMemoryParameters.Add("fcValue", Filter.StepForFc(fc));
                lowpassMemoryParameters.Add("type", type);
                lowpassMemoryParameters.Add("notRemove", true);



                // 2nd phase
                Command xoverMemoryLowpassCommmand1 = new Command(CommandType.SetxOverConfiguration, lowpassMemoryParameters);
                xoverMemoryLowpassCommmand1.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(xoverMemoryLowpassCommmand1);



                Dictionary<String, Object> lowpassMemoryParameters2 = new Dictionary<string, object>();


                lowpassMemoryParameters2.Add("filter", lowPass);
                lowpassMemoryParameters2.Add("slot", 0);
                lowpassMemoryParameters2.Add("coeffs", temp2);
                lowpassMemoryParameters2.Add("slope", slope);
                lowpassMemoryParameters2.Add("bypass", bypass);
                lowpassMemoryParameters2.Add("channelMask", chMask);
                // The second command of the preset carries bench 1 with temp2; everything else
                // matches the first.
                lowpassMemoryParameters2.Add("bench", 1);
                lowpassMemoryParameters2.Add("slopeValue", (slope / 6));
                lowpassMemoryParameters2.Add("fcValue", Filter.StepForFc(fc));
                lowpassMemoryParameters2.Add("type", type);
                lowpassMemoryParameters2.Add("notRemove", true);



                // 2nd phase
                Command xoverMemoryLowpassCommmand2 = new Command(CommandType.SetxOverConfiguration, lowpassMemoryParameters2);
                xoverMemoryLowpassCommmand2.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(xoverMemoryLowpassCommmand2);



                Dictionary<String, Object> lowpassMemoryParameters3 = new Dictionary<string, object>();


                lowpassMemoryParameters3.Add("filter", lowPass);
                lowpassMemoryParameters3.Add("slot", 0);
                lowpassMemoryParameters3.Add("coeffs", temp3);
                lowpassMemoryParameters3.Add("slope", slope);
                lowpassMemoryParameters3.Add("bypass", bypass);
                lowpassMemoryParameters3.Add("channelMask", chMask);
                // The third command carries bench 2 with temp3. The three commands go out in bench
                // order before the next preset starts.
                lowpassMemoryParameters3.Add("bench", 2);
                lowpassMemoryParameters3.Add("slopeValue", (slope / 6));
                lowpassMemoryParameters3.Add("fcValue", Filter.StepForFc(fc));
                lowpassMemoryParameters3.Add("type", type);
                lowpassMemoryParameters3.Add("notRemove", true);



                // 2nd phase
                Command xoverMemoryLowpassCommmand3 = new Command(CommandType.SetxOverConfiguration, lowpassMemoryParameters3);
                xoverMemoryLowpassCommmand3.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(xoverMemoryLowpassCommmand3);

            }


            // High-pass presets follow the same three-command pattern with a HighPassFilter. The
            // keys are added in a slightly different order than for the low-pass, which does not
            // affect dictionary lookup.
            foreach (Dictionary<String, Object> preset in highPassPresets)
            {
                int fc = (int)preset["fc"];
                int slope = (int)preset["slope"];


                int chMask = (int)preset["chMask"];

                // Writes each high-pass preset's channel mask to the console before sending it,
                // e.g. 5 when channels 0 and 2 share it.
                System.Console.WriteLine("Invio hpf chMask " + chMask);
                int bypass = (int)preset["bypass"];
                FilterType type;
                // Uses the same type-code mapping and Butterworth fallback as the low-pass loop.
                switch ((int)preset["type"])
                {
                    case 1:
                        type = ButterworthType.GetInstance();
                        break;
                    case 2:
                        type = BesselType.GetInstance();
                        break;
                    case 3:
                        type = ChebyshevType.GetInstance();
                        break;
                    case 4:
                        type = LinkwitzType.GetInstance();
                        break;
                    default:
                        type = ButterworthType.GetInstance();
                        break;
                }

                Filter highPass = new HighPassFilter(fc, slope, type);
                highPass.Bypass = Convert.ToBoolean(bypass);

                double[] coeffs;
                // Uses the same fixed bypass pattern, with a 1 at indices 2, 7 and 12, as the
                // low-pass loop.
                if (highPass.Bypass)
                {
                    coeffs = new double[15];
                    for (int i = 0; i < coeffs.Count(); i++)
                    {
                        coeffs[i] = 0;
                    }
                    coeffs[2] = 1;
                    coeffs[7] = 1;
                    coeffs[12] = 1;
                }
                else
                {
                    coeffs = type.getFilterCoeffs(highPass, fc, slope);
                }

                double[] temp1 = new double[5];
                double[] temp2 = new double[5];
                double[] temp3 = new double[5];
                // Splits into the same three five-value groups as the low-pass loop, with the same
                // zero-fill or truncation when the length is not fifteen.
                for (int j = 0; j < coeffs.Length; j++)
                {
                    if (j >= 0 && j <= 4)
                    {
                        temp1[j] = coeffs[j];
                    }
                    else if (j >= 5 && j <= 9)
                    {
                        temp2[j - 5] = coeffs[j];
                    }
                    else if (j >= 10 && j <= 14)
                    {
                        temp3[j - 10] = coeffs[j];
                    }
                }

                Dictionary<String, Object> highpassMemoryParameters = new Dictionary<string, object>();


                highpassMemoryParameters.Add("filter", highPass);
                highpassMemoryParameters.Add("slot", 0);
                highpassMemoryParameters.Add("coeffs", temp1);
                highpassMemoryParameters.Add("slope", slope);
                highpassMemoryParameters.Add("bypass", bypass);
                highpassMemoryParameters.Add("channelMask", chMask);
                highpassMemoryParameters.Add("bench", 0);
                highpassMemoryParameters.Add("slopeValue", (slope / 6));
                highpassMemoryParameters.Add("fcValue", Filter.StepForFc(fc));
                highpassMemoryParameters.Add("type", type);
                highpassMemoryParameters.Add("notRemove", true);



                // 2nd phase
                Command xoverMemoryHighpassCommmand1 = new Command(CommandType.SetxOverConfiguration, highpassMemoryParameters);
                xoverMemoryHighpassCommmand1.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(xoverMemoryHighpassCommmand1);



                Dictionary<String, Object> highpassMemoryParameters2 = new Dictionary<string, object>();


                highpassMemoryParameters2.Add("filter", highPass);
                highpassMemoryParameters2.Add("slot", 0);
                highpassMemoryParameters2.Add("coeffs", temp2);
                highpassMemoryParameters2.Add("bypass", bypass);
                highpassMemoryParameters2.Add("slope", slope);
                highpassMemoryParameters2.Add("channelMask", chMask);
                highpassMemoryParameters2.Add("bench", 1);
                highpassMemoryParameters2.Add("slopeValue", (slope / 6));
                highpassMemoryParameters2.Add("fcValue", Filter.StepForFc(fc));
                highpassMemoryParameters2.Add("type", type);
                highpassMemoryParameters2.Add("notRemove", true);



                // 2nd phase
                Command xoverMemoryHighpassCommmand2 = new Command(CommandType.SetxOverConfiguration, highpassMemoryParameters2);
                xoverMemoryHighpassCommmand2.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(xoverMemoryHighpassCommmand2);



                Dictionary<String, Object> highpassMemoryParameters3 = new Dictionary<string, object>();


                highpassMemoryParameters3.Add("filter", highPass);
                highpassMemoryParameters3.Add("slot", 0);
                highpassMemoryParameters3.Add("coeffs", temp3);
                highpassMemoryParameters3.Add("bypass", bypass);
                highpassMemoryParameters3.Add("slope", slope);
                highpassMemoryParameters3.Add("channelMask", chMask);
                highpassMemoryParameters3.Add("bench", 2);
                highpassMemoryParameters3.Add("slopeValue", (slope / 6));
                highpassMemoryParameters3.Add("fcValue", Filter.StepForFc(fc));
                highpassMemoryParameters3.Add("type", type);
                highpassMemoryParameters3.Add("notRemove", true);



                // 2nd phase
                Command xoverMemoryhighpassCommmand3 = new Command(CommandType.SetxOverConfiguration, highpassMemoryParameters3);
                xoverMemoryhighpassCommmand3.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(xoverMemoryhighpassCommmand3);
            }


            // Third phase: each main-band preset becomes one SetBandConfiguration command carrying
            // its channel mask.
            foreach (Dictionary<String, Object> preset in bandsPresets)
            {
                int bandId = (int)preset["id"];
                int bandGain = (int)preset["gain"];
                double bandQ = (double)preset["q"];
                int bandDelta = (int)preset["delta"];

                int chMask = (int)preset["chMask"];
                // The base band, and its Fo, come from position bandId on DSPDevice
                // SelectedChannel. That same band object is passed as "eq".
                ParametricEq selectedBand = DSPDevice.GetInstance().SelectedChannel.Bands.ElementAt<ParametricEq>(bandId);
                // Delta is a percentage offset from Fo, computed in integer math. For example, Fo
                // 1000 with delta 10 gives 1000 + 10000/100 = 1100, and delta -25 gives 750. Fo 33
                // with delta 10 gives 33 + 330/100 = 36, because the division truncates.
                int finalFo = selectedBand.Fo + ((selectedBand.Fo * bandDelta) / 100);
                // Coefficients are computed from the gain, the shifted frequency and Q narrowed to
                // float, with the last argument false.
                double[] bandEqCoeffs = ParametricEq.ComputeParametricCoeffs(bandGain, finalFo, (float)bandQ, false);
                Dictionary<String, Object> bandsMemoryParameters = new Dictionary<string, object>();


                // Q, delta and gain are also sent as step values from the ParametricEq helpers,
                // alongside the computed coefficients.
                bandsMemoryParameters.Add("qFactorStep", ParametricEq.StepForQFactor(bandQ));
                bandsMemoryParameters.Add("deltaStep", ParametricEq.StepForDelta(bandDelta));
                bandsMemoryParameters.Add("gainStep", ParametricEq.StepForGain(bandGain));
                bandsMemoryParameters.Add("slot", 0);
                bandsMemoryParameters.Add("eq", selectedBand);
                bandsMemoryParameters.Add("coeffs", bandEqCoeffs);
                bandsMemoryParameters.Add("notRemove", true);
                bandsMemoryParameters.Add("channelMask", chMask);

                

                Command MemoryBandParametricEQCommand = new Command(CommandType.SetBandConfiguration, bandsMemoryParameters);
                MemoryBandParametricEQCommand.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(MemoryBandParametricEQCommand);

            }

            

            // Free-band presets are sent the same way, with SetFreeBandConfiguration. Their base
            // band comes from SelectedChannel FreeBands at position bandId.
            foreach (Dictionary<String, Object> preset in freeBandsPresets)
            {
                int bandId = (int)preset["id"];
                int bandGain = (int)preset["gain"];
                double bandQ = (double)preset["q"];
                int bandDelta = (int)preset["delta"];

                int chMask = (int)preset["chMask"];
                ParametricEq selectedBand = DSPDevice.GetInstance().SelectedChannel.FreeBands.ElementAt<ParametricEq>(bandId);
                // Applies the same integer percentage shift as the main bands, e.g. Fo 200 with
                // delta -10 gives 200 + (-2000/100) = 180.
                int finalFo = selectedBand.Fo + ((selectedBand.Fo * bandDelta) / 100);
                double[] bandEqCoeffs = ParametricEq.ComputeParametricCoeffs(bandGain, finalFo, (float)bandQ, false);
                Dictionary<String, Object> freeBandsMemoryParameters = new Dictionary<string, object>();


                freeBandsMemoryParameters.Add("qFactorStep", ParametricEq.StepForQFactor(bandQ));
                freeBandsMemoryParameters.Add("deltaStep", ParametricEq.StepForDelta(bandDelta));
                freeBandsMemoryParameters.Add("gainStep", ParametricEq.StepForGain(bandGain));
                freeBandsMemoryParameters.Add("slot", 0);
                freeBandsMemoryParameters.Add("eq", selectedBand);
                freeBandsMemoryParameters.Add("coeffs", bandEqCoeffs);
                freeBandsMemoryParameters.Add("notRemove", true);
                freeBandsMemoryParameters.Add("channelMask", chMask);


                Command MemoryBandParametricEQCommand = new Command(CommandType.SetFreeBandConfiguration, freeBandsMemoryParameters);
                MemoryBandParametricEQCommand.TypeChange = TypeChangeEnum.NoneChange;
                Connector.GetInstance().sendCommand(MemoryBandParametricEQCommand);

            }

            // Last, the whole jsonConfiguration is passed under "jsonConf" in a FWVersionCommand.
            // This is the only command in the method whose TypeChange is PresetConfigurationSend.
            Dictionary<String, Object> jsonMemoryParameters = new Dictionary<string, object>();
            jsonMemoryParameters.Add("jsonConf", jsonConfiguration);
            Command jsonCommand = new Command(CommandType.FWVersionCommand, jsonMemoryParameters);
            jsonCommand.TypeChange = TypeChangeEnum.PresetConfigurationSend;
            Connector.GetInstance().sendCommand(jsonCommand);
        }
    }
}
