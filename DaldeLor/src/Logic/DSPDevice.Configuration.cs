/*
 * Builds and reads device configurations held as nested dictionaries and ArrayLists in the shape
 * that JavaScriptSerializer produces and consumes. Each builder returns an "info" block and a
 * "configuration" block. The configuration block holds routing, usbRouting, toslinkRouting, inputs
 * and channels, and each channel carries lpf, hpf, eqs and free sections.
 * getDefaultJSONConfiguration starts from an embedded resource chosen by device type,
 * getCurrentConfiguration takes a snapshot of the live device, and the two production builders
 * write fixed test values. setConfiguration reads that same shape back into attenuations, input
 * weights and channels. The rest selects a channel and raises the change event, maps the slot
 * bitmask onto setups, and copies a channel's settings along its linked channels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = System.Windows.Forms.MessageBoxButtons;
using MessageBoxImage = System.Windows.Forms.MessageBoxIcon;
using MessageBoxResult = System.Windows.Forms.DialogResult;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using DaldeLor.Logic.Inputs;
using DaldeLor.Properties;

namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        /// <summary>
        /// Builds a neutral configuration from the embedded resource. Routing and per-input
        /// attenuations come from the resource. Each channel gets its filter settings and output
        /// level from the resource preset, and everything else is set to zero, false or null. Only
        /// IXVEVIK_E800, IXVEVIK_E802 and M18 select a resource. The key names read below
        /// ("attenuetions", "routing", "configuration" and so on) must match the resource text
        /// exactly as written.
        /// </summary>
        public Dictionary<string, object> getDefaultJSONConfiguration()
        {
            String jsonData = "";
            if (this.deviceType == DSPDeviceEnum.IXVEVIK_E800 || this.deviceType == DSPDeviceEnum.IXVEVIK_E802)
                jsonData = Resources.dsp_100_8_conf;
            else if (this.deviceType == DSPDeviceEnum.M18)
                jsonData = Resources.dsp_m18_conf;

            StringReader reader = new StringReader(jsonData);

            // ReadToEnd returns the whole resource string unchanged. JSON parsing happens in the
            // next steps.
            string json = reader.ReadToEnd();

            JavaScriptSerializer deserialazer = new JavaScriptSerializer();

            // JavaScriptSerializer turns JSON objects into Dictionary<string, object>, arrays into
            // ArrayList and whole numbers into int. The direct casts below depend on this, so a
            // preset field written as a fraction or a string would throw InvalidCastException.
            var dictionaryFromJson = deserialazer.Deserialize<Dictionary<string, object>>(json);

            ArrayList dspAttenuations = (ArrayList)dictionaryFromJson["attenuetions"];
            ArrayList analogRouting = (ArrayList)dictionaryFromJson["routing"];
            ArrayList usbRouting = (ArrayList)dictionaryFromJson["usbRouting"];
            ArrayList toslinkRouting = (ArrayList)dictionaryFromJson["toslinkRouting"];

            ArrayList dspPresets = (ArrayList)dictionaryFromJson["configuration"];

            // title and description are null here, while button is an empty string.
            // getCurrentConfiguration uses null for all three.
            string title = null;
            string button = "";
            string description = null;

            Dictionary<string, object> json_format = new Dictionary<string, object>();

            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("title", title);
            info.Add("button", button);
            info.Add("description", description);
            info.Add("ownerId", null);
            info.Add("ownerName", null);
            info.Add("ownerCompany", null);
            info.Add("isPrivate", false);

            Dictionary<string, object> configutation = new Dictionary<string, object>();

            ArrayList inputs = new ArrayList();
            // Turns the flat attenuation array into id/value entries, with the array index as the
            // id. For example, [-12, -6] becomes {id 0, value -12} and {id 1, value -6}.
            // setConfiguration uses that id as the list index.
            for (int j = 0; j < dspAttenuations.Count; j++)
            {
                int attenuation = (int)dspAttenuations[j];
                Dictionary<string, object> inputConfiguration = new Dictionary<string, object>();
                inputConfiguration.Add("id", j);
                inputConfiguration.Add("value", attenuation);
                inputs.Add(inputConfiguration);
            }


            // These are the deserialized lists themselves and are stored without copying.
            configutation.Add("routing", analogRouting);
            configutation.Add("usbRouting", usbRouting);
            configutation.Add("toslinkRouting", toslinkRouting);
            configutation.Add("inputs", inputs);

            // channels
            ArrayList channels = new ArrayList();

            // Makes one channel entry per preset in the resource. The preset's id selects the
            // device channel whose band lists decide how many EQ entries are written.
            for (int i = 0; i < dspPresets.Count; i++)
            {
                Dictionary<string, object> dspPreset = (Dictionary<string, object>)dspPresets[i];
                // All preset fields are cast straight to int, so a missing key throws
                // KeyNotFoundException and the method has no handling for it.
                int id = (int)dspPreset["id"];
                int lpfCutOff = (int)dspPreset["lpfCutOff"];
                int lpfSlope = (int)dspPreset["lpfSlope"];
                int lpfType = (int)dspPreset["lpfType"];

                int hpfCutOff = (int)dspPreset["hpfCutOff"];
                int hpfSlope = (int)dspPreset["hpfSlope"];
                int hpfType = (int)dspPreset["hpfType"];

                int outLevel = (int)dspPreset["outLevel"];


                Dictionary<string, object> channelConfigutation = new Dictionary<string, object>();


                channelConfigutation.Add("id", id);
                // The key is spelled "ouput" in every builder and in setConfiguration, and reader
                // and writers must keep the same spelling.
                channelConfigutation.Add("ouput", OutputChannelEnum.Stereo);
                channelConfigutation.Add("outlevel", outLevel);
                channelConfigutation.Add("phase", 0);
                channelConfigutation.Add("delay", 0);
                channelConfigutation.Add("alias", null);
                channelConfigutation.Add("bypassEQs", false);
                channelConfigutation.Add("bypassDelay", false);


                // lpf
                Dictionary<string, object> lpf = new Dictionary<string, object>();


                lpf.Add("type", lpfType);
                // Bypass is stored as the int 0 or 1, not as a bool. setConfiguration reads it
                // back with an int cast and treats any non-zero value as bypassed.
                lpf.Add("bypass", 0);
                lpf.Add("cutoff", lpfCutOff);
                lpf.Add("slope", lpfSlope);

                // hpf
                Dictionary<string, object> hpf = new Dictionary<string, object>();

                hpf.Add("type", hpfType);
                hpf.Add("bypass", 0);
                hpf.Add("cutoff", hpfCutOff);
                hpf.Add("slope", hpfSlope);

                // eqs
                ArrayList eqs = new ArrayList();

                // The preset id is used as an index into this.channels, so the resource ids must
                // be valid positions in that list.
                Channel channel = (Channel)this.channels[id];

                // Writes one flat band per channel band: gain 0, delta 0 and Q 4.5. The band's
                // EQTag becomes the id, and setConfiguration later uses that id as a position in
                // Bands.
                foreach (ParametricEq parametricEq in channel.Bands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", 0);
                    eq.Add("delta", 0);
                    eq.Add("q", Convert.ToDecimal(4.5));

                    eqs.Add(eq);
                }

                // free

                Dictionary<string, object> free = new Dictionary<string, object>();

                free.Add("outlevel", 0);
                free.Add("delay", 0);

                ArrayList freeEqs = new ArrayList();

                // Free bands get the same flat defaults and are stored under "free", next to the
                // free output level and delay, both 0.
                foreach (ParametricEq parametricEq in channel.FreeBands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", 0);
                    eq.Add("delta", 0);
                    eq.Add("q", Convert.ToDecimal(4.5));

                    freeEqs.Add(eq);
                }
                free.Add("eqs", freeEqs);

                channelConfigutation.Add("free", free);


                channelConfigutation.Add("lpf", lpf);
                channelConfigutation.Add("hpf", hpf);
                channelConfigutation.Add("eqs", eqs);

                channels.Add(channelConfigutation);
            }

            // The channel list is added only after every channel is built, so a cast failure
            // partway through leaves the caller with no configuration at all.
            configutation.Add("channels", channels);


            // all
            json_format.Add("info", info);
            json_format.Add("configuration", configutation);

            return json_format;
        }

        /// <summary>
        /// Sets the current channel first and then notifies subscribers, so a handler that reads
        /// the current channel sees the new one. The null check skips the call when nothing is
        /// subscribed.
        /// </summary>
        public void selectChannel(Channel aChannel)
        {
            this.currentChannel = aChannel;
            if (this.changeEvent != null)
            {
                changeEvent(this, TypeChangeEnum.NewChannelSelected, null);
            }
        }

        /// <summary>
        /// Marks which setups are stored on the device, using slotMask as a bitmask. Bit 0 belongs
        /// to the first setup in enumeration order, bit 1 to the second, and so on. While no
        /// connection exists, every setup is marked as not in the DSP and has StoredDSP set.
        /// </summary>
        private void updateSlotInDSP()
        {
            Console.WriteLine("updateSlotInDSP connected " + Connector.Connected().ToString());
            if (Connector.Connected())
            {
                Console.WriteLine("updateSlotInDSP slotMask " + slotMask);
                // The loop works on a copy, so shifting it leaves slotMask unchanged.
                int temporalSlotMask = slotMask;
                foreach (Setup setup in setups)
                {
                    // Worked example: slotMask 5 (binary 101) marks the first and third setups as
                    // in the DSP and the second as not. For a non-negative mask, every setup past
                    // the highest set bit is marked false.
                    int result = temporalSlotMask & 1;
                    if (result == 1)
                    {
                        setup.IsInDSP = true;
                    }
                    else
                    {
                        setup.IsInDSP = false;
                    }
                    // Shifting right moves the next setup's bit into the lowest position.
                    temporalSlotMask = temporalSlotMask >> 1;
                }
            }
            else
            {
                foreach (Setup setup in setups)
                {
                    setup.IsInDSP = false;
                    setup.StoredDSP = true;
                }
            }
        }


        #region Storing Configurations
        /// <summary>
        /// Takes a snapshot of the live device state in the same shape that setConfiguration reads.
        /// Attenuations and channels come from GetInstance(), and the three inputs come from
        /// this.inputsList.
        /// </summary>
        public Dictionary<string, object> getCurrentConfiguration()
        {
            Console.WriteLine("currentPresetConfiguration");
            String title = null;
            String button = null;
            String description = null;

            Dictionary<string, object> json_format = new Dictionary<string, object>();

            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("title", title);
            info.Add("button", button);
            info.Add("description", description);
            info.Add("ownerId", null);
            info.Add("isPrivate", false);

            Dictionary<string, object> configutation = new Dictionary<string, object>();

            ArrayList inputs = new ArrayList();
            // Input ids are list positions, so entry j records the attenuation at index j, which
            // is where setConfiguration writes it back.
            ArrayList atts = GetInstance().AttenuationForAllChannels;
            for (int j = 0; j < atts.Count; j++)
            {
                Dictionary<string, object> inputConfiguration = new Dictionary<string, object>();
                inputConfiguration.Add("id", j);
                inputConfiguration.Add("value", atts[j]);
                inputs.Add(inputConfiguration);
            }

            // inputsList has a fixed order: index 0 analog, 1 USB, 2 Toslink. Any other order
            // makes these casts throw. setConfiguration depends on the same order.
            AnalogInput analoguInput = (AnalogInput)this.inputsList[0];
            USBInput usbInput = (USBInput)this.inputsList[1];
            ToslinkInput toslinkInput = (ToslinkInput)this.inputsList[2];

            // The ArrayList constructor copies the weights into a new list, so later changes to an
            // input's Weights do not alter this snapshot.
            configutation.Add("routing", new ArrayList(analoguInput.Weights));  //weigth
            configutation.Add("usbRouting", new ArrayList(usbInput.Weights));
            configutation.Add("toslinkRouting", new ArrayList(toslinkInput.Weights));
            configutation.Add("inputs", inputs);

            // channels
            ArrayList channels = new ArrayList();

            foreach (Channel subChannel in GetInstance().Channels)
            {
                Dictionary<string, object> channelConfigutation = new Dictionary<string, object>();


                // Channel values are written as the channel holds them. ChannelTag becomes the id
                // that setConfiguration uses to index the channel list, and the output type is
                // written as the enum value itself.
                channelConfigutation.Add("id", subChannel.ChannelTag);
                channelConfigutation.Add("ouput", subChannel.OutputChannelType);
                channelConfigutation.Add("outlevel", subChannel.OutputLevel);
                channelConfigutation.Add("phase", subChannel.Phase);
                channelConfigutation.Add("delay", subChannel.Delay);
                channelConfigutation.Add("alias", subChannel.Alias);
                channelConfigutation.Add("bypassEQs", subChannel.BypassEQs);
                channelConfigutation.Add("bypassDelay", subChannel.BypassDelay);


                // lpf
                Filter aux = subChannel.LowPassFilter;                        
                Dictionary<string, object> lpf = new Dictionary<string, object>();
                // FilterTag is the type code that setConfiguration maps back: 1 Butterworth, 2
                // Bessel, 3 Chebyshev, 4 Linkwitz.
                lpf.Add("type", aux.CurrentType.FilterTag);
                lpf.Add("cutoff", aux.Fc);
                lpf.Add("slope", aux.Slope);
                // The bool is converted to 0 or 1 to match the int form that setConfiguration
                // reads.
                lpf.Add("bypass", aux.Bypass? 1: 0);

                // hpf
                aux = subChannel.HighPassFilter;

                Dictionary<string, object> hpf = new Dictionary<string, object>();
                hpf.Add("type", aux.CurrentType.FilterTag);
                hpf.Add("cutoff", aux.Fc);
                hpf.Add("slope", aux.Slope);
                hpf.Add("bypass", aux.Bypass ? 1 : 0);


                // eqs
                ArrayList eqs = new ArrayList();

                // Bands are written in enumeration order with their EQTag as id. setConfiguration
                // finds each band by using that id as a position, so the tags have to match the
                // band positions.
                foreach (ParametricEq parametricEq in subChannel.Bands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", parametricEq.BandGain);
                    eq.Add("delta", parametricEq.Delta);
                    // QFactor is stored as a decimal, as in the other builders, and is turned back
                    // into a double on load.
                    eq.Add("q", Convert.ToDecimal(parametricEq.QFactor));

                    eqs.Add(eq);
                }

                // free

                Dictionary<string, object> free = new Dictionary<string, object>();

                // The free section has its own output level and delay, separate from the channel's
                // main OutputLevel and Delay.
                free.Add("outlevel", subChannel.FreeOutputLevel);
                free.Add("delay", subChannel.FreeDelay);

                ArrayList freeEqs = new ArrayList();

                foreach (ParametricEq parametricEq in subChannel.FreeBands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", parametricEq.BandGain);
                    eq.Add("delta", parametricEq.Delta);
                    eq.Add("q", Convert.ToDecimal(parametricEq.QFactor));

                    freeEqs.Add(eq);
                }
                free.Add("eqs", freeEqs);

                channelConfigutation.Add("free", free);

                channelConfigutation.Add("lpf", lpf);
                channelConfigutation.Add("hpf", hpf);
                channelConfigutation.Add("eqs", eqs);

                channels.Add(channelConfigutation);
            }

            configutation.Add("channels", channels);


            // all
            json_format.Add("info", info);
            json_format.Add("configuration", configutation);

            return json_format;
        }

        /// <summary>
        /// Builds a test configuration that keeps the device's channel ids, aliases, routing
        /// weights, filter types and cutoffs, but sets all other values to fixed ones. Those fixed
        /// values are: every input attenuation -12, output level -60, filter slopes 0, filters not
        /// bypassed, and flat EQ bands with Q 4.5. It differs from getConfigurationForBurnIn only
        /// in the channel output level, which is -60 here and 0 there.
        /// </summary>
        public Dictionary<string, object> getConfigurationForManualMassProduction()
        {

            Console.WriteLine("currentPresetConfiguration");
            String title = null;
            String button = null;
            String description = null;

            Dictionary<string, object> json_format = new Dictionary<string, object>();

            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("title", title);
            info.Add("button", button);
            info.Add("description", description);
            info.Add("ownerId", null);
            info.Add("isPrivate", false);

            Dictionary<string, object> configutation = new Dictionary<string, object>();

            ArrayList inputs = new ArrayList();
            ArrayList atts = GetInstance().AttenuationForAllChannels;
            for (int j = 0; j < atts.Count; j++)
            {
                Dictionary<string, object> inputConfiguration = new Dictionary<string, object>();
                inputConfiguration.Add("id", j);
                // The number of entries follows the device's attenuation list, but every value is
                // fixed at -12.
                inputConfiguration.Add("value", -12);
                inputs.Add(inputConfiguration);
            }

            AnalogInput analoguInput = (AnalogInput)this.inputsList[0];
            USBInput usbInput = (USBInput)this.inputsList[1];
            ToslinkInput toslinkInput = (ToslinkInput)this.inputsList[2];

            // Routing is copied from the live inputs, so test setups still follow the device's
            // current routing.
            configutation.Add("routing", new ArrayList(analoguInput.Weights));  //weigth
            configutation.Add("usbRouting", new ArrayList(usbInput.Weights));
            configutation.Add("toslinkRouting", new ArrayList(toslinkInput.Weights));
            configutation.Add("inputs", inputs);

            // channels
            ArrayList channels = new ArrayList();

            foreach (Channel subChannel in GetInstance().Channels)
            {
                Dictionary<string, object> channelConfigutation = new Dictionary<string, object>();


                channelConfigutation.Add("id", subChannel.ChannelTag);
                // The output type is always Stereo, whatever each channel currently uses.
                channelConfigutation.Add("ouput", OutputChannelEnum.Stereo);
                // The output level is -60 here, while the burn-in configuration writes 0.
                channelConfigutation.Add("outlevel", -60);
                channelConfigutation.Add("phase", 0);
                channelConfigutation.Add("delay", 0);
                channelConfigutation.Add("alias", subChannel.Alias);
                channelConfigutation.Add("bypassEQs", false);
                channelConfigutation.Add("bypassDelay", false);


                // lpf
                Filter aux = subChannel.LowPassFilter;
                Dictionary<string, object> lpf = new Dictionary<string, object>();
                lpf.Add("type", aux.CurrentType.FilterTag);
                lpf.Add("cutoff", aux.Fc);
                // Slope is set to 0 while the type and cutoff come from the live filter.
                lpf.Add("slope", 0);
                lpf.Add("bypass", 0);

                // hpf
                aux = subChannel.HighPassFilter;

                Dictionary<string, object> hpf = new Dictionary<string, object>();
                hpf.Add("type", aux.CurrentType.FilterTag);
                hpf.Add("cutoff", aux.Fc);
                hpf.Add("slope", 0);
                hpf.Add("bypass", 0);


                // eqs
                ArrayList eqs = new ArrayList();

                // Every band is flattened, with gain 0, delta 0 and Q 4.5, and only the EQTag ids
                // are kept.
                foreach (ParametricEq parametricEq in subChannel.Bands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", 0);
                    eq.Add("delta", 0);
                    eq.Add("q", Convert.ToDecimal(4.5));

                    eqs.Add(eq);
                }

                // free
                Dictionary<string, object> free = new Dictionary<string, object>();

                free.Add("outlevel", 0);
                free.Add("delay", 0);

                ArrayList freeEqs = new ArrayList();

                foreach (ParametricEq parametricEq in subChannel.FreeBands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", 0);
                    eq.Add("delta", 0);
                    eq.Add("q", Convert.ToDecimal(4.5));

                    freeEqs.Add(eq);
                }
                free.Add("eqs", freeEqs);

                channelConfigutation.Add("free", free);

                channelConfigutation.Add("lpf", lpf);
                channelConfigutation.Add("hpf", hpf);
                channelConfigutation.Add("eqs", eqs);

                channels.Add(channelConfigutation);
            }

            configutation.Add("channels", channels);


            // all
            json_format.Add("info", info);
            json_format.Add("configuration", configutation);

            return json_format;
        }

        /// <summary>
        /// Builds the burn-in test configuration. It has the same structure and fixed values as the
        /// manual mass-production builder, except that each channel's output level is 0. Routing,
        /// aliases, filter types and cutoffs are taken from the device.
        /// </summary>
        public Dictionary<string, object> getConfigurationForBurnIn()
        {

            Console.WriteLine("currentPresetConfiguration");
            String title = null;
            String button = null;
            String description = null;

            Dictionary<string, object> json_format = new Dictionary<string, object>();

            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("title", title);
            info.Add("button", button);
            info.Add("description", description);
            info.Add("ownerId", null);
            info.Add("isPrivate", false);

            Dictionary<string, object> configutation = new Dictionary<string, object>();

            ArrayList inputs = new ArrayList();
            ArrayList atts = GetInstance().AttenuationForAllChannels;
            for (int j = 0; j < atts.Count; j++)
            {
                Dictionary<string, object> inputConfiguration = new Dictionary<string, object>();
                inputConfiguration.Add("id", j);
                // The number of entries follows the device's attenuation list, but every value is
                // fixed at -12.
                inputConfiguration.Add("value", -12);
                inputs.Add(inputConfiguration);
            }

            AnalogInput analoguInput = (AnalogInput)this.inputsList[0];
            USBInput usbInput = (USBInput)this.inputsList[1];
            ToslinkInput toslinkInput = (ToslinkInput)this.inputsList[2];

            configutation.Add("routing", new ArrayList(analoguInput.Weights));  //weigth
            configutation.Add("usbRouting", new ArrayList(usbInput.Weights));
            configutation.Add("toslinkRouting", new ArrayList(toslinkInput.Weights));
            configutation.Add("inputs", inputs);

            // channels
            ArrayList channels = new ArrayList();

            foreach (Channel subChannel in GetInstance().Channels)
            {
                Dictionary<string, object> channelConfigutation = new Dictionary<string, object>();


                channelConfigutation.Add("id", subChannel.ChannelTag);
                channelConfigutation.Add("ouput", OutputChannelEnum.Stereo);
                // Output level 0 is the only value that differs from
                // getConfigurationForManualMassProduction.
                channelConfigutation.Add("outlevel", 0);
                channelConfigutation.Add("phase", 0);
                channelConfigutation.Add("delay", 0);
                channelConfigutation.Add("alias", subChannel.Alias);
                channelConfigutation.Add("bypassEQs", false);
                channelConfigutation.Add("bypassDelay", false);


                // lpf
                Filter aux = subChannel.LowPassFilter;
                Dictionary<string, object> lpf = new Dictionary<string, object>();
                lpf.Add("type", aux.CurrentType.FilterTag);
                lpf.Add("cutoff", aux.Fc);
                // Slope and bypass are both set to 0, while type and cutoff come from the live
                // filter.
                lpf.Add("slope", 0);
                lpf.Add("bypass", 0);

                // hpf
                aux = subChannel.HighPassFilter;

                Dictionary<string, object> hpf = new Dictionary<string, object>();
                hpf.Add("type", aux.CurrentType.FilterTag);
                hpf.Add("cutoff", aux.Fc);
                hpf.Add("slope", 0);
                hpf.Add("bypass", 0);


                // eqs
                ArrayList eqs = new ArrayList();

                // Bands and free bands are flattened the same way as in the other fixed builders.
                foreach (ParametricEq parametricEq in subChannel.Bands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", 0);
                    eq.Add("delta", 0);
                    eq.Add("q", Convert.ToDecimal(4.5));

                    eqs.Add(eq);
                }

                // free
                Dictionary<string, object> free = new Dictionary<string, object>();

                free.Add("outlevel", 0);
                free.Add("delay", 0);

                ArrayList freeEqs = new ArrayList();

                foreach (ParametricEq parametricEq in subChannel.FreeBands)
                {
                    Dictionary<string, object> eq = new Dictionary<string, Object>();
                    eq.Add("id", parametricEq.EQTag);
                    eq.Add("gain", 0);
                    eq.Add("delta", 0);
                    eq.Add("q", Convert.ToDecimal(4.5));

                    freeEqs.Add(eq);
                }
                free.Add("eqs", freeEqs);

                channelConfigutation.Add("free", free);

                channelConfigutation.Add("lpf", lpf);
                channelConfigutation.Add("hpf", hpf);
                channelConfigutation.Add("eqs", eqs);

                channels.Add(channelConfigutation);
            }

            configutation.Add("channels", channels);


            // all
            json_format.Add("info", info);
            json_format.Add("configuration", configutation);

            return json_format;
        }



        /// <summary>
        /// Applies a configuration dictionary to the device in this order: attenuations, routing
        /// weights, then each channel. Any missing key, wrong type or out-of-range id throws, and
        /// the catch block reports it in a message box. Changes applied before the failing entry
        /// stay in place, and the rest are skipped.
        /// </summary>
        private void setConfiguration(Dictionary<string, object> jsonConfiguration)
        {
            try
            {
                Dictionary<string, object> configuration = (Dictionary<string, object>)jsonConfiguration["configuration"];
                ArrayList dspInputs = (ArrayList)configuration["inputs"];

                foreach (Dictionary<string, object> dspInput in dspInputs)
                {
                    int id = (int)dspInput["id"];
                    int value = (int)dspInput["value"];


                    // Replaces the value at position id and keeps the list length the same. The id
                    // must already be a valid index, so a configuration cannot add attenuations,
                    // only overwrite them.
                    this.attenuations.RemoveAt(id);
                    this.attenuations.Insert(id, value);

                }

                AnalogInput analoguInput = (AnalogInput)this.inputsList[0];
                USBInput usbInput = (USBInput)this.inputsList[1];
                ToslinkInput toslinkInput = (ToslinkInput)this.inputsList[2];


                ArrayList routingValues = (ArrayList)configuration["routing"];
                ArrayList usbRoutingValues = (ArrayList)configuration["usbRouting"];
                ArrayList toslinkRoutingValues = (ArrayList)configuration["toslinkRouting"];


                // Each input gets its own copy of the incoming list, so later edits to the
                // configuration dictionary do not reach the input.
                analoguInput.Weights = new ArrayList(routingValues);
                usbInput.Weights = new ArrayList(usbRoutingValues);
                toslinkInput.Weights = new ArrayList(toslinkRoutingValues);

                // channels

                ArrayList dspChannels = (ArrayList)configuration["channels"];


                foreach (Dictionary<string, object> dspChannel in dspChannels)
                {
                    int id = (int)dspChannel["id"];
                    // Unboxing works for both a boxed OutputChannelEnum, as written by the
                    // builders, and a boxed int, as produced by deserialized JSON.
                    OutputChannelEnum chann = (OutputChannelEnum)dspChannel["ouput"];
                    int outlevel = (int)dspChannel["outlevel"];
                    int delay = (int)dspChannel["delay"];
                    int phase = (int)dspChannel["phase"];
                    string alias = (string)dspChannel["alias"];
                    bool bypassEQs = (bool)dspChannel["bypassEQs"];
                    bool bypassDelay = (bool)dspChannel["bypassDelay"];

          
                    // The channel id is used as a position in this.channels.
                    Channel subChannel = (Channel)this.channels[id];
            
                    subChannel.OutputChannelType = chann;
                    subChannel.OutputLevel = outlevel;
                    subChannel.Delay = delay;
                    subChannel.Phase = phase;
                    subChannel.BypassEQs = bypassEQs;
                    subChannel.BypassDelay = bypassDelay;
                 

                    // An empty alias is stored as null, so a cleared alias and a missing alias end
                    // up the same. Any other value, including null, is stored as given.
                    if (alias != null && alias.Length == 0)
                        subChannel.Alias = null;
                    else
                        subChannel.Alias = alias;

                    // lpf
                    Dictionary<string, object> lpfValues = (Dictionary<string, object>)dspChannel["lpf"];
                    Filter aux = subChannel.LowPassFilter;
                    aux.Fc = (int)lpfValues["cutoff"];
                    aux.Slope = (int)lpfValues["slope"];
                    // Any non-zero bypass value counts as bypassed.
                    aux.Bypass = ((int)lpfValues["bypass"] == 0) ? false : true;
                    // Only type codes 1 to 4 change the filter type. Any other code leaves
                    // CurrentType as it was, while cutoff, slope and bypass above are still
                    // applied.
                    switch ((int)lpfValues["type"])
                    {
                        case 1:
                            aux.CurrentType = ButterworthType.GetInstance();
                            break;
                        case 2:
                            aux.CurrentType = BesselType.GetInstance();
                            break;
                        case 3:
                            aux.CurrentType = ChebyshevType.GetInstance();
                            break;
                        case 4:
                            aux.CurrentType = LinkwitzType.GetInstance();
                            break;
                    }


                    // hpf
                    Dictionary<string, object> hpfValues = (Dictionary<string, object>)dspChannel["hpf"];
                    aux = subChannel.HighPassFilter;
                    aux.Fc = (int)hpfValues["cutoff"];
                    aux.Slope = (int)hpfValues["slope"];
                    aux.Bypass = ((int)hpfValues["bypass"] == 0) ? false : true;
                    // Uses the same type-code mapping as the low-pass filter, and an unknown code
                    // again leaves the type unchanged.
                    switch ((int)hpfValues["type"])
                    {
                        case 1:
                            aux.CurrentType = ButterworthType.GetInstance();
                            break;
                        case 2:
                            aux.CurrentType = BesselType.GetInstance();
                            break;
                        case 3:
                            aux.CurrentType = ChebyshevType.GetInstance();
                            break;
                        case 4:
                            aux.CurrentType = LinkwitzType.GetInstance();
                            break;
                    }

                    // eqs

                    ArrayList dspEqs = (ArrayList)dspChannel["eqs"];


                    // Only the bands listed in the configuration are updated, and bands it leaves
                    // out keep their current values.
                    foreach (Dictionary<string, object> dspEq in dspEqs)
                    {
                        int eqId = (int)dspEq["id"];
                        // ElementAt treats the id as a position in Bands. An id beyond the last
                        // band throws ArgumentOutOfRangeException, which ends up in the catch
                        // block.
                        ParametricEq eq = subChannel.Bands.ElementAt(eqId);

                        eq.Delta = (int)dspEq["delta"];
                        eq.BandGain = (int)dspEq["gain"];
                        eq.QFactor = Convert.ToDouble(dspEq["q"]);
                    }


                    // Free Configuration

                    Dictionary<string, object> dspFree = (Dictionary<string, object>)dspChannel["free"];

                    int freeOutputLevel = (int)dspFree["outlevel"];
                    int freeDelay = (int)dspFree["delay"];

                    // The free output level and delay are set on the channel separately from its
                    // main OutputLevel and Delay set above.
                    subChannel.FreeOutputLevel = freeOutputLevel;
                    subChannel.FreeDelay = freeDelay;


                    ArrayList freeEqs = (ArrayList)dspFree["eqs"];

                    foreach (Dictionary<string, object> dspEq in freeEqs)
                    {

                        int eqId = (int)dspEq["id"];
                        // Free bands are also found by position, so free-band ids must be valid
                        // indices into FreeBands.
                        ParametricEq eq = subChannel.FreeBands.ElementAt(eqId);

                        eq.Delta = (int)dspEq["delta"];
                        eq.BandGain = (int)dspEq["gain"];
                        eq.QFactor = Convert.ToDouble(dspEq["q"]);
                    }
                }

            }
            catch (Exception exception)
            {
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Warning;
                // The message shows only the exception text. The full exception, including the
                // stack trace, goes to the console below.
                var value = string.Format("Invalid configuration. (DEBUG: Error:{0}", exception.Message);
                MessageBoxResult result = MessageBox.Show(value.ToString(), "Error", button, icon);
            
                Console.WriteLine(exception.ToString());
            }
        }

        #endregion Storing Configurations

        /// <summary>
        /// Copies aChannel's configuration to every channel linked to it. It walks NextChannel
        /// forward to the end of the chain, then PreviousChannel backward, and calls
        /// applyConfigurationOfChannel with false for each channel it reaches.
        /// </summary>
        private void applyChangeToAllLinkedChannelOf(Channel aChannel)
        {
            Channel aux = aChannel.NextChannel;
            while (aux != null)
            {
                // This check stops the source channel from being applied onto itself if the chain
                // leads back to it.
                if (aux != aChannel)
                {
                    applyConfigurationOfChannel(aChannel, aux, false);
                }

                aux = aux.NextChannel;
            }

            // Starts the second walk from aChannel again, so channels on both sides of it are
            // covered.
            aux = aChannel.PreviousChannel;
            while (aux != null)
            {
                if (aux != aChannel)
                {
                    applyConfigurationOfChannel(aChannel, aux, false);
                }

                aux = aux.PreviousChannel;
            }
        }
    }
}
