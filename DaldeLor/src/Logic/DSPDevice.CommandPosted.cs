/*
 * Applies one posted Command to the in-memory DSP device model and then tells the single
 * changeEvent listener what changed. commandPosted does nothing at all unless a listener is
 * attached; otherwise it switches on the command's TypeChange, reads typed values from the
 * command's DataValues dictionary by string key, and writes them into device fields, channels,
 * inputs, filters, EQ bands or stored setups. Several cases also act beyond the model: they push a
 * change to linked channels through applyChangeToAllLinkedChannelOf, recompute slot bookkeeping
 * through updateSlotInDSP, or drive the Connector singleton (disconnect, install a new connection
 * state, force a command). After the switch the listener is raised once with the command's
 * TypeChange, which one case rewrites, and an info dictionary that stays null unless a case fills
 * it.
 */
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Connection.States;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using DaldeLor.Logic.Inputs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        /// <summary>
        /// Entry point for every posted Command. Each case unboxes DataValues entries with direct
        /// casts, so a missing key throws KeyNotFoundException and a value boxed as a different
        /// type (for example an int where a double is expected) throws InvalidCastException. Both
        /// happen before the listener is raised, so a bad payload leaves the model partly updated
        /// and sends no notification.
        /// </summary>
        public void commandPosted(Command command)
        {
            // The whole update is gated on a listener being attached: with no subscriber, no
            // field, channel or setup is touched, and nothing is sent to the Connector.
            if (changeEvent != null)
            {
                // Most cases check values for null before reading it. NewSetupSelected,
                // PresetDeleted, DSPAutoremoteChange and DSPAutoswitchChange read it directly, so
                // a null payload throws there.
                Dictionary<string, Object> values = command.DataValues;
                // Stays null for most cases. Cases that need to pass extra data, or just a
                // non-null marker, to the listener replace it; the same object is handed to
                // changeEvent at the end.
                Dictionary<string, Object> info = null;

                // Each case owns its payload keys. The keys read in a case are the contract that
                // the code building the Command for that TypeChange must follow.
                switch (command.TypeChange)
                {
                    case TypeChangeEnum.SpeakerTestBypassed:
                        // The cast is unboxing, so the "enabled" entry must hold a boxed bool; a
                        // boxed int here throws.
                        if(values != null)
                            speakerTestBypass = (bool)values["enabled"];
                        break;
                    case TypeChangeEnum.DigitalInputGainChange:
                        if(values != null){
                            // The gain value is taken from the "enabled" key, unlike
                            // ExtraGainChange below, which reads "value"; the sender must use this
                            // exact key.
                            extraDigitalInputGain = (int)values["enabled"];
                        }
                        break;
                    case TypeChangeEnum.SubRemoteSelectionChange:
                        if(values != null){
                            // Unboxing straight to the enum works when the stored object is a
                            // boxed DSPDeviceSubRemoteSelection or a boxed value of its underlying
                            // type.
                            subRemoteSelection = (DSPDeviceSubRemoteSelection)values["value"];
                        }
                        break;
                    case TypeChangeEnum.ExtraGainChange:
                        if(values != null){
                            extraAnalogInputGain = (int)values["value"];
                        }
                        break;
                    case TypeChangeEnum.DSPSwitchOnOffDelayChange:
                        if(values != null){
                            // Both delays are read before either field changes, so a missing
                            // "onDelay" throws after switchOffDelay has already been set.
                            switchOffDelay = (int)values["offDelay"];
                            switchOnDelay = (int)values["onDelay"];
                        }
                        break;
                    case TypeChangeEnum.BarcodeChange:
                        if (values != null)
                        {
                            // The value is unboxed as string and stored as is; a null entry sets
                            // barcode to null.
                            var newBarcode = (string)values["kBarcodeValue"];
                            barcode = newBarcode;
                        }
                        break;
                    case TypeChangeEnum.SerialNumberSaved:
                        if (values != null)
                        {
                            var newSerialNumber = (int)values["value"];
                            serialNumber = newSerialNumber;
                        }
                        break;
                    case TypeChangeEnum.Disconnect:
                        // Only asks the Connector singleton to disconnect; no device field is
                        // cleared here, and the listener is still raised afterwards with a null
                        // info.
                        Connector.GetInstance().disconnect();
                        break;
                    case TypeChangeEnum.AttenuationDidChange:
                        if (values != null)
                        {
                            int channel = (int)values["channel"];
                            int newValue = (int)values["value"];

                            // RemoveAt followed by Insert at the same index replaces one element
                            // and keeps the list length. For channel 2 in a list [a,b,c,d], the
                            // list becomes [a,b,newValue,d]. An index outside 0..Count-1 throws at
                            // RemoveAt before anything changes.
                            attenuations.RemoveAt(channel);
                            attenuations.Insert(channel, newValue);
                        }
                        break;
                    case TypeChangeEnum.InputDidChangeEnabled:
                        if (values != null)
                        {
                            if(values.ContainsKey("inputs"))
                            {
                                // The array is read by position: entry 2 drives the analog input,
                                // entry 5 the USB input and entry 6 the Toslink input, so it needs
                                // at least 7 elements. The other positions are ignored here.
                                int[] inputsArray = (int[]) values["inputs"];

                                // inputsList is used positionally throughout this method: index 0
                                // is cast to AnalogInput, index 1 is the USB input and index 2 the
                                // Toslink input. Reordering that list breaks every input case.
                                AnalogInput analog = (AnalogInput) inputsList[0];
                                Input usb = (Input) inputsList[1];
                                Input toslink = (Input) inputsList[2];

                                // Only the exact value 1 enables; 0, 2 or any other value
                                // disables. Each branch also writes a console trace.
                                if (inputsArray[2] == 1)
                                {
                                    analog.Enabled = true;
                                    Console.WriteLine("abilito analogInput");
                                }

                                else
                                {
                                    analog.Enabled = false;
                                    Console.WriteLine("disabilito analogInput");
                                }

                                if (inputsArray[5] == 1)
                                {
                                    usb.Enabled = true;
                                    Console.WriteLine("abilito USB");
                                }
                                else
                                {
                                    usb.Enabled = false;
                                    Console.WriteLine("disabilito USB");
                                }

                                if (inputsArray[6] == 1)
                                {
                                    toslink.Enabled = true;
                                    Console.WriteLine("abilito TOS");
                                }
                                else
                                {
                                    toslink.Enabled = false;
                                    Console.WriteLine("disabilito TOS");
                                }
                            }
                        }
                        break;
                    case TypeChangeEnum.InputChange:
                            // The debug trace runs before the null check, so it is written even
                            // when no payload is attached.
                            Debuger.SharedDebuger().StreamOutput("NOTIFICO cambio input");
                        if (values != null)
                        {
                            // Sets the new routing on the passed Input object itself and then
                            // makes that same object the device's currentInput, so both references
                            // share the updated routing.
                            Input input = (Input)values["input"];
                            InputRoutingEnum nextFocusedInput = (InputRoutingEnum)values["inputIndex"];
                            input.InputRouting = nextFocusedInput;
                            currentInput = input;
                        }

                        break;
                    case TypeChangeEnum.AnalogWeightDidChange:
                        if (values != null)
                        {
                            int outChannel = (int)values["outChannel"];
                            int inChannel = (int)values["inChannel"];
                            int newValue = (int)values["value"];

                            AnalogInput analog = (AnalogInput)inputsList[0];
                            // Weights is indexed first by output channel, giving an ArrayList of
                            // per-input weights, then by input channel. For outChannel 1,
                            // inChannel 0 and value 40, Weights[1][0] becomes 40. The value is
                            // stored boxed as int.
                            ArrayList innerList = (ArrayList)analog.Weights[outChannel];
                            innerList[inChannel] = newValue;
                        }
                        break;
                    case TypeChangeEnum.USBWeightDidChange:
                        if (values != null)
                        {
                            int outChannel = (int)values["outChannel"];
                            int inChannel = (int)values["inChannel"];
                            int newValue = (int)values["value"];

                            USBInput usb = (USBInput)inputsList[1];
                            // Same two-level layout as the analog case, applied to the input at
                            // inputsList[1] cast to USBInput.
                            ArrayList innerList = (ArrayList)usb.Weights[outChannel];
                            innerList[inChannel] = newValue;
                        }
                        break;
                    case TypeChangeEnum.ToslinkWeightDidChange:
                        if (values != null)
                        {
                            int outChannel = (int)values["outChannel"];
                            int inChannel = (int)values["inChannel"];
                            int newValue = (int)values["value"];


                            ToslinkInput tos = (ToslinkInput)inputsList[2];
                            // Same two-level layout again, for the input at inputsList[2] cast to
                            // ToslinkInput. The three weight cases differ only in which inputsList
                            // slot they use.
                            ArrayList innerList = (ArrayList)tos.Weights[outChannel];
                            innerList[inChannel] = newValue;
                        }
                        break;
                    case TypeChangeEnum.MasterSubVolumeLocked:
                        if (values != null)
                        {
                            // Both locks are set from one payload, so a sender that changes one
                            // lock must also send the current value of the other.
                            masterVolumeLock = (bool)values["masterVolumeLock"];
                            subVolumeLock = (bool)values["subVolumeLock"];
                        }
                        break;
                    case TypeChangeEnum.MasterVolumeChange:
                        if (values != null)
                        {
                            masterVolume = (int)values["masterVolume"];
                            subVolume = (int)values["subVolume"];
                            // The whole incoming payload is forwarded to the listener as info, so
                            // any extra keys the sender added reach the listener unchanged.
                            info = values;
                        }
                        break;
                    case TypeChangeEnum.MuteChannel:
                        if (values != null)
                        {
                            int mute = (int)values["mute"];
                            // Convert.ToBoolean on an int returns false for 0 and true for any
                            // other value, so a mute of 2 also mutes.
                            bool boolMute = Convert.ToBoolean(mute);
                            Channel channel = (Channel)values["channel"];
                            channel.Mute = boolMute;
                            // Propagation is on unless the "notApplyToAll" key is present. Only
                            // the key's presence is tested, not its value, so even a false value
                            // suppresses the linked update.
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(channel);
                            }
                        }
                        break;
                    case TypeChangeEnum.MuteAllChannel:
                        if (values != null)
                        {
                            int mute = (int)values["mute"];
                            bool boolMute = Convert.ToBoolean(mute);

                            // The branch is chosen by the presence of "muteMask", but the mask
                            // itself is read from "channelMask", so a masked payload must carry
                            // both keys.
                            if (values.ContainsKey("muteMask"))
                            {
                                int mask = (int)values["channelMask"];
                                int count = 0;

                                // Walks the mask from its lowest bit, with bit n selecting
                                // channels[n]. For mask 5 (binary 101): channel 0 changes, channel
                                // 1 is skipped, channel 2 changes, and the mask reaches 0, ending
                                // the loop. Bits beyond channels.Count are ignored, and a zero or
                                // negative mask changes nothing.
                                while (mask > 0 && count < channels.Count)
                                {
                                    // Only selected channels get the new state. Unselected
                                    // channels keep their current mute and are not set to the
                                    // opposite value.
                                    if ((mask & 1) == 1)
                                    {
                                        Channel ch = (Channel)channels[count];
                                        ch.Mute = boolMute;
                                    }

                                    mask >>= 1;
                                    count++;
                                }
                            }
                            else
                            {
                                foreach (Channel ch in channels)
                                {
                                    ch.Mute = boolMute;
                                }
                            }
                            // The command is rewritten so that the final notification reports
                            // MuteChannel instead of MuteAllChannel. The info dictionary carries
                            // the same type under "typeChange" for listeners that read it there.
                            command.TypeChange = TypeChangeEnum.MuteChannel;
                            info = new Dictionary<string, object>();
                            info.Add("typeChange", TypeChangeEnum.MuteChannel);
                        }
                        break;

                    case TypeChangeEnum.NewSetupSelected:
                        // No null check in this case: values must contain "jsonConf" and a 1-based
                        // "numberSlot", or the cast or lookup throws.
                        var conf = (Dictionary<string, Object>)values["jsonConf"];
                        int numSlot = (int)values["numberSlot"];
                        Console.WriteLine("NewSetupSelected numberSlot " + numSlot);

                        setConfiguration(conf);
                        info = new Dictionary<string, Object>();
                        info.Add("jsonConf", conf);
                        info.Add("numberSlot", numSlot);

                        // numberSlot is 1-based, so slot 1 maps to setups[0]. A slot of 0 or one
                        // above setups.Count throws after setConfiguration has already been
                        // applied.
                        var newSetupSelected = ((Setup)setups[numSlot - 1]);
                        // The configuration is stored through a new Dictionary built from conf, so
                        // adding or removing top-level keys in conf later does not change the
                        // saved setup. Nested objects are still shared.
                        newSetupSelected.SetupJSON = new Dictionary<string, object>(conf);

                        Console.WriteLine("have conf " + newSetupSelected.haveConfiguration().ToString());

                        // selectedPreset keeps the 1-based slot number, not the setups index.
                        selectedPreset = numSlot;


                        break;
                    case TypeChangeEnum.PresetDeleted:
                        // Reads the 1-based "slot" without a null check. setups[slot - 1] is the
                        // setup being cleared.
                        int slotDeleted = (int)values["slot"];
                        var setupToBeDeleted = (Setup)setups[slotDeleted - 1];
                        // Subtracting 2^(slot-1) clears that slot's bit when it is set. For slot 3
                        // with slotMask 7 (binary 111), 4 is subtracted and the mask becomes 3
                        // (binary 011).
                        slotMask -= (int)Math.Pow(2, (slotDeleted - 1));
                        setupToBeDeleted.IsInDSP = false;
                        setupToBeDeleted.StoredDSP = false;
                        setupToBeDeleted.IsPrivate = false;
                        setupToBeDeleted.OwnerId = null;
                        // Called after both the mask and the setup flags have changed, so whatever
                        // it recomputes sees the slot as empty, public and unowned.
                        updateSlotInDSP();
                        break;
                    case TypeChangeEnum.SlotReaded:
                        if (values != null)
                        {
                            if (values.ContainsKey("slot"))
                            {
                                Console.WriteLine("Slot " + (int)values["slot"] + " caricato in memoria");

                                // Builds a fresh grabber state for the slot just read. SlotNumber
                                // keeps the 1-based slot and SlotForTitleAndOwner the 0-based one;
                                // slot 4 gives 4 and 3.
                                ConfigurationGrabberState grabberState = new ConfigurationGrabberState();
                                grabberState.SlotNumber = (int)values["slot"];
                                grabberState.SlotForTitleAndOwner = (int)values["slot"] - 1;
                                grabberState.Subject = Connector.GetInstance();
                                // Both result handlers are attached before the state is handed to
                                // the Connector, so the state is fully wired by the time it
                                // becomes the current one.
                                grabberState.foundConfiguration += newState_foundConfiguration;
                                grabberState.errorConfiguration += newState_errorConfiguration;
                                // The flag is read from the key spelled "isFromREmote"; a sender
                                // using any other spelling leaves IsFromRemote at its default.
                                if (values.ContainsKey("isFromREmote")) grabberState.IsFromRemote = (bool)values["isFromREmote"];
                                // Replaces the Connector's current state with the grabber. The
                                // command below is forced while that state is active.
                                Connector.GetInstance().CurrentState = grabberState;

                                var innerConf = new Dictionary<String, Object>();
                                innerConf.Add("slot", 1);

                                // The forced GetChannelConfiguration command always carries slot
                                // 1, whatever slot was reported as read.
                                Command titleButtonOwnerCommand = new Command(CommandType.GetChannelConfiguration, innerConf);
                                Connector.GetInstance().forceCommand(titleButtonOwnerCommand);
                            }

                        }
                        break;
                    case TypeChangeEnum.ConfigurationImported:
                        if (values != null)
                        {
                            if (values.ContainsKey("setup"))
                            {
                                var setup = (Setup)values["setup"];
                                // Copies identity, JSON, notes, title and button title into the
                                // passed Setup from separate keys. Every one of them must be
                                // present, or a later assignment throws after earlier ones have
                                // already applied.
                                setup.SetupId = (int)values["setupId"];
                                setup.SetupJSON = (Dictionary<string, object>)values["jsonConf"];
                                setup.setNewNotes((string)values["setupNotes"]);
                                setup.setNewTitle((string)values["setupTitle"]);
                                setup.setNewButtonTitle((string)values["setupButton"]);
                                // setupImported runs only after every imported field is set, so it
                                // sees the complete new data.
                                setup.setupImported();
                                // An empty, non-null info is sent, so listeners can tell a handled
                                // import from a payload without "setup", which leaves info null.
                                info = new Dictionary<string, Object>();
                            }
                        }
                        break;

                    case TypeChangeEnum.PresetConfigurationSend:
                        if (values != null)
                        {
                            if (values.ContainsKey("jsonConf"))
                            {
                                // Applies the configuration through setConfiguration only. Unlike
                                // NewSetupSelected, no setup slot, selectedPreset or info is
                                // updated.
                                setConfiguration((Dictionary<string, Object>)values["jsonConf"]);
                            }
                        }
                        break;
                    case TypeChangeEnum.DefaultConfiguration:
                        Console.WriteLine("DefaultConfiguration");
                        if(values != null)
                        {
                            Console.WriteLine("c'è values");

                            if (values.ContainsKey("setup"))
                            {
                                Console.WriteLine("c'è setup");

                                Setup setup = (Setup)values["setup"];
                                setup.SetupJSON = (Dictionary<string, object>)values["jsonConf"];
                                // The default JSON replaces the setup's configuration, and Changed
                                // is set so the setup is marked as modified. Both writes happen
                                // only when "setup" is present; "jsonConf" is then required.
                                setup.Changed = true;
                                // An empty info marks that a setup was actually reset. Payloads
                                // without "setup" notify with null.
                                info = new Dictionary<string, object>();
                            }
                        }
                        break;
                    case TypeChangeEnum.ConnectionEnabled:
                        // Copies slotMask so the field itself is not shifted. Bit 0 belongs to the
                        // first setup in enumeration order. For slotMask 6 (binary 110), setups 2
                        // and 3 are marked stored and setup 1 is left as it was.
                        int shiftSlot = slotMask;
                        foreach(Setup s in setups)
                        {
                            // Setups whose bit is 0 are not reset; their Changed and StoredDSP
                            // stay as they were.
                            int slot = shiftSlot & 1;
                            if (slot == 1)
                            {
                                s.Changed = false;
                                s.StoredDSP = true;
                            }
                            shiftSlot >>= 1;
                        }
                        // Runs once after every setup has been visited, not once per slot.
                        updateSlotInDSP();
                        break;
                    case TypeChangeEnum.SlotTitleSaved:
                        if (values != null)
                        {
                            Setup setup = (Setup)values["setup"];
                            // A payload without "buttonTitle" clears the button title to an empty
                            // string instead of leaving it unchanged. "setup" is always required.
                            if(values.ContainsKey("buttonTitle"))
                                setup.setNewButtonTitle((string)values["buttonTitle"]);
                            else
                                setup.setNewButtonTitle("");
                        }
                        break;
                    case TypeChangeEnum.PresetSaved:
                        if (values != null)
                        {
                            if (values.ContainsKey("slot"))
                            {
                                int slot = (int)values["slot"];
                                Setup setup = (Setup)setups[slot - 1];

                                Console.WriteLine("slotMask before " + slotMask + " slot " + (slot - 1));

                                // Shifts the slot's bit down to position 0 to test it. For slot 2
                                // with slotMask 5 (binary 101): 5 >> 1 = 2, 2 & 1 = 0, so the slot
                                // is not yet set.
                                int tmpSlotMask = (slotMask >> (slot - 1));
                                Console.WriteLine("slotMask " + tmpSlotMask);
                                int checkSlot = tmpSlotMask & 1;
                                //if only if setup is not yet saved in DSP
                                if (checkSlot == 0)
                                {
                                    // Adding 2^(slot-1) sets the bit only because the check above
                                    // found it clear. Continuing the slot 2 example, 5 + 2 = 7
                                    // (binary 111). Saving an already set slot again leaves the
                                    // mask unchanged.
                                    slotMask += (int)Math.Pow(2, (slot - 1));
                                }

                                Console.WriteLine("slotMask after " + slotMask);
                                // The flags are updated whether or not the bit was newly set, so
                                // re-saving a slot still clears Changed.
                                setup.Changed = false;
                                setup.IsInDSP = true;
                                setup.StoredDSP = true;
                                updateSlotInDSP();

                            }
                        }
                        break;
                    case TypeChangeEnum.PresetOwnerStored:
                        if (values != null)
                        {
                            if (values.ContainsKey("slot"))
                            {
                                int slot = (int)values["slot"];
                                String value = (string)values["value"];
                                Setup setup = (Setup)setups[slot];
                                Console.WriteLine("Imposto ownerId " + value);

                                // The value is compared by exact string equality. A match clears
                                // IsPrivate and OwnerId; any other string, including one that
                                // differs only in letter case, makes the setup private with that
                                // string as its owner.
                                if (value.Equals("00000000000000000000000000000000"))
                                {
                                    Console.WriteLine("è pubblico");

                                    setup.IsPrivate = false;
                                    setup.OwnerId = null;
                                }
                                else
                                {
                                    Console.WriteLine("è privato");

                                    setup.IsPrivate = true;
                                    setup.OwnerId = value;
                                }
                            }
                        }

                        break;
                    case TypeChangeEnum.ChannelOutputChange:
                        if (values != null)
                        {
                            Channel channel = (Channel)values["channel"];
                            OutputChannelEnum output = (OutputChannelEnum)values["output"];

                            // Sets the output type on the Channel object passed in the payload. No
                            // linked-channel propagation or info is produced.
                            channel.OutputChannelType = output;
                        }
                        break;
                    case TypeChangeEnum.ChannelOutputLevelChange:
                        if (values != null)
                        {
                            // info is created before the array is applied, so a handled payload
                            // always notifies with a non-null dictionary, even when it has no
                            // "configuration".
                            info = new Dictionary<String, Object>();

                            if (values.ContainsKey("configuration"))
                            {
                                int[] newValues = (int[])values["configuration"];

                                // Element i of the array goes to channels[i], so the array may be
                                // shorter than the channel list but not longer; extra entries make
                                // the ArrayList index throw.
                                for (int index = 0; index < newValues.Count(); index++)
                                {
                                    int newValue = newValues[index];
                                    Channel channel = (Channel)channels[index];

                                    channel.OutputLevel = newValue;
                                }
                            }

                            // "updateSlider" is forwarded to the listener as is, without being
                            // interpreted.
                            if (values.ContainsKey("updateSlider"))
                                info.Add("updateSlider", values["updateSlider"]);

                        }


                        break;
                    case TypeChangeEnum.ChannelFreeOutputLevelChange:
                        if (values != null)
                        {
                                // Same flow as ChannelOutputLevelChange, but it writes
                                // FreeOutputLevel instead of OutputLevel.
                                info = new Dictionary<String, Object>();

                                if (values.ContainsKey("configuration"))
                                {
                                    int[] newValues = (int[])values["configuration"];

                                    for (int index = 0; index < newValues.Count(); index++)
                                    {
                                        int newValue = newValues[index];
                                        Channel channel = (Channel)channels[index];

                                        channel.FreeOutputLevel = newValue;
                                    }
                                }

                            if (values.ContainsKey("updateSlider"))
                                info.Add("updateSlider", values["updateSlider"]);

                        }


                        break;
                    case TypeChangeEnum.DelayBypassChange:
                            if (values != null)
                            {
                                info = new Dictionary<String, Object>();
                                var delays = (int[])values["configuration"];
                                // Exactly eight channels are updated from the first eight array
                                // entries, so both channels and "configuration" must hold at least
                                // eight items. Any nonzero entry bypasses that channel's delay.
                                for (int i = 0; i < 8; i++)
                                {
                                    var ch = (Channel)channels[i];
                                    ch.BypassDelay = delays[i] != 0 ? true : false;
                                }
                            }

                        break;
                    case TypeChangeEnum.DelayChange:
                        if (values != null)
                        {
                            info = new Dictionary<String, Object>();
                            // The presence of "kGlobalChange" selects between a per-channel array
                            // and a single channel. Its value is never read.
                            if (values.ContainsKey("kGlobalChange"))
                            {
                                // The global path expects a ushort[] and maps index i to
                                // channels[i]. An int[] here throws on the cast.
                                ushort[] newValues = (ushort[])values["configuration"];
                                for (int index = 0; index < newValues.Count(); index++)
                                {
                                    ushort newValue = newValues[index];
                                    Channel channel = (Channel)channels[index];

                                    channel.Delay = newValue;
                                }
                                if (values.ContainsKey("updateSlider"))
                                    info.Add("updateSlider", values["updateSlider"]);
                            }
                            else
                            {
                                // The single-channel path reads an int "delay" for the Channel
                                // object in the payload. The two paths use different element types
                                // for the same property.
                                Channel channel = (Channel)values["channel"];
                                int newValue = (int)values["delay"];

                                channel.Delay = newValue;
                                if (values.ContainsKey("updateSlider"))
                                    info.Add("updateSlider", values["updateSlider"]);
                            }
                        }


                        break;
                    case TypeChangeEnum.DelayFreeChange:
                        if (values != null)
                        {
                            info = new Dictionary<String, Object>();
                            if (values.ContainsKey("kGlobalChange"))
                            {
                                // Mirrors DelayChange, but writes FreeDelay instead of Delay, with
                                // the same ushort[] versus int split between the global and
                                // single-channel paths.
                                ushort[] newValues = (ushort[])values["configuration"];

                                for (int index = 0; index < newValues.Count(); index++)
                                {
                                    ushort newValue = newValues[index];
                                    Channel channel = (Channel)channels[index];

                                    channel.FreeDelay = newValue;
                                }
                                if (values.ContainsKey("updateSlider"))
                                    info.Add("updateSlider", values["updateSlider"]);
                            }
                            else
                            {
                                Channel channel = (Channel)values["channel"];
                                int newValue = (int)values["delay"];

                                channel.FreeDelay = newValue;
                                if (values.ContainsKey("updateSlider"))
                                    info.Add("updateSlider", values["updateSlider"]);
                            }
                        }


                        break;
                    case TypeChangeEnum.PhaseChange:
                        if (values != null)
                        {
                            // As for delays, "kGlobalChange" selects the array path. Here both
                            // paths use int. Phase changes never fill info, so the listener gets
                            // null.
                            if (values.ContainsKey("kGlobalChange"))
                            {
                                int[] newValues = (int[])values["configuration"];

                                for (int index = 0; index < newValues.Count(); index++)
                                {
                                    int newValue = newValues[index];
                                    Channel channel = (Channel)channels[index];

                                    channel.Phase = newValue;
                                }
                            }
                            else
                            {
                                Channel channel = (Channel)values["channel"];
                                int newValue = (int)values["phase"];

                                channel.Phase = newValue;
                            }
                        }


                        break;
                    case TypeChangeEnum.FilterBypassChange:
                        if (values != null)
                        {
                            Channel channel = (Channel)values["channel"];
                            Filter filter = (Filter)values["filter"];
                            // "bypass" must be a boxed int; 0 clears the bypass and any other
                            // value sets it.
                            bool bypass = Convert.ToBoolean((int)values["bypass"]);
                            filter.Bypass = bypass;

                            // Propagation starts from the payload's channel after the filter is
                            // updated, so linked channels receive the new bypass state.
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(channel);
                            }
                        }
                        break;
                    case TypeChangeEnum.CutoffChange:
                        if (values != null)
                        {
                            Filter filter = (Filter)values["filter"];
                            Channel headerCh = (Channel)values["headerCh"];
                            int fc = (int)values["fc"];
                            // The filter object is updated directly. headerCh only names the
                            // channel whose links get the change.
                            filter.Fc = fc;

                            if (values.ContainsKey("updateSlider"))
                            {
                                info = new Dictionary<String, Object>();
                                info.Add("updateSlider", values["updateSlider"]);
                            }
                            // Runs after filter.Fc is set, so linked channels copy the new cutoff.
                            // The info with "updateSlider" is independent of this step.
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(headerCh);
                            }
                        }
                        break;
                    case TypeChangeEnum.SlopeChange:
                        if (values != null)
                        {

                            Filter filter = (Filter)values["filter"];
                            Channel headerCh = (Channel)values["headerCh"];
                            int slope = (int)values["slope"];
                            filter.Slope = slope;
                            if (values.ContainsKey("updateSlider"))
                            {
                                info = new Dictionary<String, Object>();
                                info.Add("updateSlider", values["updateSlider"]);
                            }
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(headerCh);
                            }
                        }
                        break;
                    case TypeChangeEnum.FilterTypeChange:
                        if (values != null)
                        {
                            Channel headerChannel = (Channel)values["channel"];
                            Filter newCurrentFilter = (Filter)values["filter"];
                            FilterType newFilterType = (FilterType)values["type"];
                            // The filter type is changed in place on the passed filter object and
                            // then propagated from the header channel unless "notApplyToAll" is
                            // present.
                            newCurrentFilter.CurrentType = newFilterType;
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(headerChannel);
                            }
                        }
                        break;
                    case TypeChangeEnum.xOverCopied:
                        if (values != null)
                        {
                            Filter newCurrentFilter = (Filter)values["filter"];
                            FilterType newFilterType = (FilterType)values["type"];
                            // Copies bypass, type, cutoff and slope onto one filter. Every key is
                            // read unconditionally, so a partial payload throws part-way through
                            // with some fields already set.
                            bool bypass = Convert.ToBoolean((int)values["bypass"]);
                            newCurrentFilter.Bypass = bypass;
                            newCurrentFilter.CurrentType = newFilterType;

                            var headerCh = (Channel)values["headerCh"];
                            int slope = (int)values["slope"];
                            int fc = (int)values["fc"];
                            newCurrentFilter.Fc = fc;
                            newCurrentFilter.Slope = slope;
                            if (values.ContainsKey("updateSlider"))
                            {
                                info = new Dictionary<String, Object>();
                                info.Add("updateSlider", values["updateSlider"]);
                            }
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(headerCh);
                            }
                        }


                        break;
                    // Accepted but changes no state; the listener is still raised with a null
                    // info.
                    case TypeChangeEnum.DefaultBandSend:
                        if (values != null)
                        {
                        }

                        break;
                    case TypeChangeEnum.BandBypassChange:
                        if (values != null)
                        {
                            info = new Dictionary<String, Object>();
                            var bypass = (int[])values["configuration"];
                            // Same eight-channel layout as DelayBypassChange: entry i drives
                            // channels[i].BypassEQs, and any nonzero entry bypasses.
                            for (int i = 0; i < 8; i++)
                            {
                                var ch = (Channel)channels[i];
                                ch.BypassEQs = bypass[i] != 0 ? true : false;
                            }
                        }


                        break;
                    case TypeChangeEnum.BandGainChange:
                        if (values != null)
                        {
                            // gain, delta and qFactor are read before the branch, so they are
                            // required even on the linked path, which does not use them. qFactor
                            // must be a boxed double.
                            int gain = (int)values["gain"];
                            int delta = (int)values["delta"];
                            double qFactor = (double)values["qFactor"];
                            // With "kLinkDeltaValue" present, each entry of "channelsNewValue" is
                            // a dictionary that holds its own ParametricEq and target gain. Only
                            // BandGain is written there; delta, Q and linked propagation are not
                            // applied.
                            if (values.ContainsKey("kLinkDeltaValue")) //only for apply all channel
                            {
                                // Every element must be a Dictionary<String, Object>; the foreach
                                // casts each element and throws on anything else.
                                ArrayList channelsNewValue = (ArrayList)values["channelsNewValue"];
                                foreach (Dictionary<String, Object> dict in channelsNewValue)
                                {
                                    ParametricEq e = (ParametricEq)dict["eq"];
                                    int g = (int)dict["gainToSend"];
                                    e.BandGain = g;
                                }
                            }
                            else
                            {
                                // Single-band path: gain, delta and Q are written to the one EQ,
                                // then linked channels are updated from headerCh unless
                                // "notApplyToAll" is present.
                                Channel headerChannel = (Channel)values["headerCh"];
                                ParametricEq eq = (ParametricEq)values["eq"];
                                eq.BandGain = gain;
                                eq.Delta = delta;
                                eq.QFactor = qFactor;
                                if (values.ContainsKey("updateSlider"))
                                {
                                    info = new Dictionary<String, Object>();
                                    info.Add("updateSlider", values["updateSlider"]);
                                }
                                if (!values.ContainsKey("notApplyToAll"))
                                {
                                    applyChangeToAllLinkedChannelOf(headerChannel);
                                }
                            }
                        }

                        break;
                    case TypeChangeEnum.FreeBandGainChange:
                        if (values != null)
                        {
                            // Same as the single-band path of BandGainChange, with no linked-delta
                            // branch; every key here is required.
                            int gain = (int)values["gain"];
                            int delta = (int)values["delta"];
                            double qFactor = (double)values["qFactor"];
                            Channel headerChannel = (Channel)values["headerCh"];
                            ParametricEq eq = (ParametricEq)values["eq"];
                            eq.BandGain = gain;
                            eq.Delta = delta;
                            eq.QFactor = qFactor;
                            if (values.ContainsKey("updateSlider"))
                            {
                                info = new Dictionary<String, Object>();
                                info.Add("updateSlider", values["updateSlider"]);
                            }
                            if (!values.ContainsKey("notApplyToAll"))
                            {
                                applyChangeToAllLinkedChannelOf(headerChannel);
                            }
                        }
                        break;
                    case TypeChangeEnum.LoadChannelsChange:
                        if (values != null)
                        {
                            var loads = (int[])values["configuration"];
                            // Eight fixed channels again. Each int is cast to ChannelLoadEnum
                            // without a range check, so a value with no named member is stored as
                            // is.
                            for (int i = 0; i < 8; i++)
                            {
                                var ch = (Channel)channels[i];
                                ch.Load = (ChannelLoadEnum)loads[i];
                            }
                        }

                        break;
                    case TypeChangeEnum.BridgedChannelsChange:
                        if (values != null)
                        {
                            var bridges = (int[])values["configuration"];
                            for (int i = 0; i < 8; i++)
                            {
                                var ch = (Channel)channels[i];
                                // Same unchecked int-to-enum cast, this time to ChannelBridgedEnum
                                // for each of the first eight channels.
                                ch.BridgedChannel = (ChannelBridgedEnum)bridges[i];
                            }
                        }

                        break;
                    case TypeChangeEnum.DSPAutoremoteChange:
                        // All five keys must be present for the update; if any is missing,
                        // autoremoteData keeps its previous dictionary and nothing throws. values
                        // is not null-checked here.
                        if (values.ContainsKey("onThreshold") && values.ContainsKey("offThreshold") && values.ContainsKey("onTime") && values.ContainsKey("offTime") && values.ContainsKey("enabled"))
                        {
                            var dictAutoremote = new Dictionary<String, int>();
                            dictAutoremote.Add("kDSPAutoremoteEnabled", (int)values["enabled"]);
                            dictAutoremote.Add("kDSPAutoremoteOnMinThreshold", (int)values["onThreshold"]);
                            dictAutoremote.Add("kDSPAutoremoteOffMinThreshold", (int)values["offThreshold"]);
                            dictAutoremote.Add("kDSPAutoremoteOnMinTime", (int)values["onTime"]);
                            dictAutoremote.Add("kDSPAutoremoteOffMinTime", (int)values["offTime"]);
                            // A new dictionary replaces the old one as a whole, so code holding
                            // the previous autoremoteData reference keeps the old values.
                            autoremoteData = dictAutoremote;
                        }
                        break;
                    case TypeChangeEnum.DSPAutoswitchChange:
                        // Both keys are required; a partial payload leaves autoswitchData
                        // unchanged.
                        if (values.ContainsKey("value") && values.ContainsKey("enabled"))
                        {
                            var dictAutoswitch = new Dictionary<String, int>();
                            // The enabled flag is stored under "kDSPAutoremoteEnabled", the same
                            // key name used in the autoremote dictionary, so readers of
                            // autoswitchData must use that key.
                            dictAutoswitch.Add("kDSPAutoremoteEnabled", (int)values["enabled"]);
                            dictAutoswitch.Add("kDSPAutoswitchTime", (int)values["value"]);
                            autoswitchData = dictAutoswitch;
                        }
                        break;
                }


                                // Raised once per command, including for unknown types and empty
                                // cases. It reports command.TypeChange as it is now, which
                                // MuteAllChannel has changed to MuteChannel, and info, which may
                                // be null.
                                changeEvent(this, command.TypeChange, info);
            }
        }
    }
}
