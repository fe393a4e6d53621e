/*
 * Runs the setup phase of a DSP connection as a chain of request and reply steps. Each reply, from
 * a socket or a serial port, goes to one handler that switches on the type of the command pending
 * in _subject. The handler reads fixed byte offsets of the reply into the DSPDevice singleton,
 * drops the answered command and forces the next request. The chain covers the setup status, the
 * per-slot titles and owners, then timing, input, gain, channel and volume settings, and hands
 * control to a ConfigurationGrabberState. The grabber's callbacks either move to ConnectedState or
 * offer to delete the slot, which brings control back here until the DeleteSlot reply closes the
 * connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = System.Windows.Forms.MessageBoxButtons;
using MessageBoxImage = System.Windows.Forms.MessageBoxIcon;
using MessageBoxResult = System.Windows.Forms.DialogResult;
using DaldeLor.Logic;
using DaldeLor.Logic.Inputs;
using DaldeLor.Logic.Channels;

namespace DaldeLor.Logic.Connection.States
{
    /// <summary>
    /// Purely reply-driven: before each reply arrives the next command must already have been
    /// forced on _subject, because every case reads _subject.Currentcommand to decide how to parse
    /// the bytes.
    /// </summary>
    public class SetupStatusState: ConnectionState
    {
        /// <summary>
        /// Slot number taken from byte 7 of the GetSelectedInput reply; it stays 0 until that reply
        /// arrives and is later used for the grabber's SlotForTitleAndOwner and for both grabber
        /// callbacks.
        /// </summary>
        private int _slotInUse = 0;

        /// <summary>
        /// Opening a transport needs no action in this state; work starts only when reply bytes
        /// arrive.
        /// </summary>
        protected override void SelfHandleSerialPortOpen(SerialPort serialPort)
        {
        }

        /// <summary>
        /// Same as the serial case: a socket opening triggers nothing here.
        /// </summary>
        protected override void SelfHandleSocketEventOpen(DSPSocket socket)
        {
        }

        /// <summary>
        /// Both transports funnel into one parser, passing null for the transport that did not
        /// deliver the data.
        /// </summary>
        protected override void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket)
        {
            selfHandleHasByte(buffer, bufferLenght, null, socket);
        }

        /// <summary>
        /// Serial data takes the same path as socket data, with a null socket.
        /// </summary>
        protected override void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort)
        {
            selfHandleHasByte(buffer, bufferLenght, serialPort, null);
        }

        /// <summary>
        /// Every case indexes the buffer at fixed offsets starting at 7, so a reply shorter than
        /// the case expects throws; only the GetSetupStatus case catches that, and exceptions from
        /// any other case propagate to the caller.
        /// </summary>
        private void selfHandleHasByte(byte[] buffer, int bufferLenght, SerialPort serialPort, DSPSocket socket)
        {
            // The reply bytes are never checked for their own type: the pending command alone
            // picks the case. A command type with no case here leaves the command pending and
            // forces nothing.
            Command currentCommand = _subject.Currentcommand;


            switch (currentCommand.Type)
            {
              
                
                // Reads 15 barcode bytes from offset 7, and 255 or 0 bytes become the character
                // '0'. For example, bytes 'A','1',255,0 followed by digits give "A100" followed by
                // those digits.
                case CommandType.GetBarcode:
                    byte[] barcode = new byte[15];
                    for(int i = 0; i < 15; i++)
                        if (buffer[7 + i] == 255 || buffer[7 + i] == 0)
                            barcode[i] = (byte) '0';
                        else
                            barcode[i] = buffer[7 + i];

                    string barcodeString = Encoding.UTF8.GetString(barcode);

                    // The barcode command is removed before the next one is forced, so that
                    // GetSetupStatus becomes the pending command that parses the next reply.
                    _subject.removeCurrentCommandFromTail();
                    DSPDevice device = DSPDevice.GetInstance();
                    device.Barcode = barcodeString;
                    // The barcode is stored on the device before status updating is started on it.
                    device.startUpdatingStatus();

                    Command statusCommand = new Command(CommandType.GetSetupStatus, null);
                    _subject.forceCommand(statusCommand);
                    break;

              
                // A GetRemoteSetup reply carries nothing this state reads; it only restarts the
                // chain at GetSetupStatus.
                case CommandType.GetRemoteSetup:
                    _subject.removeCurrentCommandFromTail();

                    Command command = new Command(CommandType.GetSetupStatus, null);
                    _subject.forceCommand(command);
                    break;

               
                // The only case wrapped in try: any exception while reading the six slot bytes
                // disconnects the connection instead of propagating.
                case CommandType.GetSetupStatus:
                    try{
                    int slotMask = 0;
                    // Builds a bit mask from bytes 7 to 12, where a byte equal to 1 sets bit i.
                    // For example, bytes 1,0,1,0,0,1 give 1 + 4 + 32 = 37, and any value other
                    // than 1 leaves the bit clear.
                    for (int i = 0; i < 6; i++)
                        if (buffer[i + 7] == 1)
                        {
                            slotMask += (int)Math.Pow(2, i);
                        }

                    System.Console.WriteLine("slotMask " + slotMask);

                    DSPDevice dspDevice = DSPDevice.GetInstance();
                    // The device keeps the full mask; the loop below then shifts only the local
                    // copy, and later cases reload the full mask from DSPDevice.
                    dspDevice.SlotMask = slotMask;

                        _subject.removeCurrentCommandFromTail();
                    // With no slot set, titles and owners are skipped entirely and the chain jumps
                    // straight to the switch on/off delay.
                    if (slotMask > 0)
                    {
                        int firstSlot;
                        // Finds the lowest set bit. For example, mask 4 (binary 100) is shifted to
                        // 2 and then to 1 while firstSlot counts 0, 1, 2, and the loop stops at
                        // slot 2.
                        for (firstSlot = 0; slotMask > 0; slotMask >>= 1, firstSlot++)
                        {
                            if ((slotMask & 1) == 1)
                                break;
                        }


                        System.Console.WriteLine("cerco i titoli slot " + firstSlot);

                        Dictionary<string, object> data = new Dictionary<string, object>();
                        data.Add("slot", firstSlot);

                        Command titleCommand = new Command(CommandType.GetSetupTitle, data);
                        // The TypeChange tag travels with the title request; the reply is parsed
                        // by the GetSetupTitle case below.
                        titleCommand.TypeChange = TypeChangeEnum.SlotTitleReaded;
                        _subject.forceCommand(titleCommand);
                    }
                    else
                    {
                        // Progress text for the caller; the no-slot path reports 60%, while paths
                        // that read titles or owners report 80% later.
                        _subject.stringOutput("60%");

                        Command switchOffOnCommand = new Command(CommandType.GetDSPSwitchOnOffDelay, null);
                        _subject.forceCommand(switchOffOnCommand);

                    }
                    }
                    catch(Exception ex){
                        Console.WriteLine("EXCEPTION STATUSSTATE : " + ex.Message);
                        _subject.disconnect();
                    }
                    break;

                case CommandType.GetSetupTitle:
                    
                    // The answered title request is removed before any follow-up request is
                    // forced.
                    _subject.removeCurrentCommandFromTail();

                    int slotsMask = DSPDevice.GetInstance().SlotMask;

                  
                    // The slot number is taken from the reply itself rather than from the request
                    // data, and it drives both where the title is stored and which slot comes
                    // next.
                    int slotReaded = (int)buffer[7];
                    int firstSlotForTitle = slotReaded + 1;
                    System.Console.WriteLine("GetSetupTitle slotsMask " + slotsMask);
                    System.Console.WriteLine("GetSetupTitle slotReaded " + slotReaded);
                    System.Console.WriteLine("GetSetupTitle firstSlot " + firstSlotForTitle);
                    // Discards the bits up to and including the answered slot. For example, mask
                    // 37 (slots 0, 2, 5) after slot 0 becomes 18, and the search below starts at
                    // slot 1 and lands on slot 2; after slot 5 it becomes 0, which ends the title
                    // pass.
                    slotsMask >>= slotReaded + 1;

                    System.Console.WriteLine("GetSetupTitle new slotsMask " + slotsMask);
                    

                    bool titleHasValidData = false;
                    int titleSize = 0;
                    // Counts the bytes at offsets 8 to 15 that are neither 0 nor 255. The count,
                    // not their position, sets the title length.
                    for(int i = 0; i < 8; i++){
                        byte titleByte = buffer[i + 8];
                        if(titleByte != 255 && titleByte != 0){
                            titleSize++;
                            titleHasValidData = true;
                        }
                    }

                    // Copies the first titleSize bytes from offset 8, so the valid bytes are
                    // expected to come first. For example, 'L','O','W',0,0,0,0,0 gives "LOW".
                    byte[] slotTitle = new byte[titleSize];
                    for(int i = 0; i < titleSize; i++){
                        slotTitle[i] = buffer[i + 8];
                    }

                    string slotTitleString = "";
                    // A title with no valid bytes is stored as an empty string, not as null.
                    if(titleHasValidData)
                        slotTitleString = Encoding.UTF8.GetString(slotTitle);
                    Debuger.SharedDebuger().StreamOutput(String.Format("slotTitle {0} per slot {1}", BitConverter.ToString(slotTitle), slotReaded));
                    Debuger.SharedDebuger().StreamOutput(String.Format("slotTitle {0} per slot {1}", slotTitleString, slotReaded));
                    System.Console.WriteLine("GetSetupTitle slotReaded " + slotReaded);
                    DSPDevice.GetInstance().setTitleForSlot(slotTitleString, slotReaded);

                    // The slot is at most 5 because the mask built from six bytes has bits 0 to 5
                    // only; a positive shifted mask means a later slot still needs its title.
                    if (slotReaded <= 5 && slotsMask > 0)
                    {


                        // Continues counting from slotReaded + 1 until the shifted mask's low bit
                        // is set, which gives the absolute number of the next set slot.
                        for (; slotsMask > 0; slotsMask >>= 1, firstSlotForTitle++)
                        {
                            if ((slotsMask & 1) == 1)
                                break;
                        }

                        System.Console.WriteLine("cerco i titoli slot " + firstSlotForTitle);
                        Dictionary<string, object> newObject = new Dictionary<string, object>();
                        newObject.Add("slot", firstSlotForTitle);

                        Command titleCommand = new Command(CommandType.GetSetupTitle, newObject);
                        titleCommand.TypeChange = TypeChangeEnum.SlotTitleReaded;

                        _subject.forceCommand(titleCommand);
                    }
                    else
                    {
                        // Reloads the full mask, since the local copy was shifted; the owner pass
                        // then starts again from the lowest set slot.
                        slotsMask = DSPDevice.GetInstance().SlotMask;

                        // The mask is positive whenever titles were requested, so this else branch
                        // runs only if the stored SlotMask is 0 at this point.
                        if (slotsMask > 0)
                        {
                            System.Console.WriteLine("cerco i proprietari");
                            int firstSlot;
                            for (firstSlot = 0; slotsMask > 0; slotsMask >>= 1, firstSlot++)
                            {
                                if ((slotsMask & 1) == 1)
                                    break;
                            }

                            Dictionary<string, object> data = new Dictionary<string, object>();
                            data.Add("slot", firstSlot);

                            Command ownerCommand = new Command(CommandType.GetPresetOwner, data);
                            ownerCommand.TypeChange = TypeChangeEnum.PresetOwnerReaded;
                            _subject.forceCommand(ownerCommand);
                        }else{
                            _subject.stringOutput("80%");

                            Command switchOffOnCommand = new Command(CommandType.GetDSPSwitchOnOffDelay, null);
                            _subject.forceCommand(switchOffOnCommand);

                        }

                    }

                    break;

                
                case CommandType.GetPresetOwner:
                    _subject.removeCurrentCommandFromTail();

                    // The owner pass walks the slots in the same way as the title pass, starting
                    // from the full mask kept on the device.
                    int ownerSlotsMask = DSPDevice.GetInstance().SlotMask;

                    slotReaded = (int)buffer[7];
                    int firstOwnerSlot = slotReaded + 1;
                    ownerSlotsMask >>= slotReaded + 1;

                        System.Console.WriteLine("GetPresetOwner slotReaded " + slotReaded);

                    // Reads 32 bytes from offset 8. All of them must lie in 48 to 57 or 97 to 102
                    // (ASCII digits and lowercase a to f), and the first byte outside these ranges
                    // marks the owner as absent.
                    byte[] ownerBytes = new byte[32];
                    bool ownerIdPresent = true;
                    for (int i = 0; i < 32; i++)
                    {
                        if (((buffer[8 + i] >= 48) && (buffer[8 + i] <= 57)) ||
                             ((buffer[8 + i] >= 97)) && ((buffer[8 + i] <= 102)))
                        {
                            ownerBytes[i] = buffer[8 + i];
                        }else{
                            ownerIdPresent = false;
                            break;
                        }
                    }

                    string ownerId = null;
                    // An owner made only of '0' characters is also treated as no owner, so the
                    // device receives null in both cases.
                    if (ownerIdPresent)
                    {
                        string ownerIdTemp = Encoding.UTF8.GetString(ownerBytes);
                        if (!ownerIdTemp.Equals("00000000000000000000000000000000"))
                            ownerId = ownerIdTemp;
                        System.Console.WriteLine("ownerId " + ownerId);
                    }else{
                        System.Console.WriteLine("No owner ");
                    }

                    DSPDevice.GetInstance().setOwnerForSlot(ownerId, slotReaded);

                    // Same successor search as the title pass; when no set slot remains, the chain
                    // moves on to the switch on/off delay.
                    if (slotReaded <= 5 && ownerSlotsMask > 0)
                    {
                        for (; ownerSlotsMask > 0; ownerSlotsMask >>= 1, firstOwnerSlot++)
                        {
                            if ((ownerSlotsMask & 1) == 1)
                                break;
                        }

                        Dictionary<string, object> newData = new Dictionary<string, object>();
                        newData.Add("slot", firstOwnerSlot);

                        Command titleCommand = new Command(CommandType.GetPresetOwner, newData);
                        titleCommand.TypeChange = TypeChangeEnum.PresetOwnerReaded;
                        _subject.forceCommand(titleCommand);
                    }else{
                        _subject.stringOutput("80%");

                        Command switchOffOnCommand = new Command(CommandType.GetDSPSwitchOnOffDelay, null);
                        _subject.forceCommand(switchOffOnCommand);
                    }

                    break;

                
                case CommandType.GetDSPSwitchOnOffDelay:
                    _subject.removeCurrentCommandFromTail();

                    // A byte of 255 is replaced with 1 for both delays; any other value, 0
                    // included, is stored unchanged.
                    int switchOff = buffer[7];
                    int switchOn = buffer[8];

                    if (switchOff == 255)
                        switchOff = 1;
                    if (switchOn == 255)
                        switchOn = 1;

                    DSPDevice.GetInstance().SwitchOff = switchOff;
                    DSPDevice.GetInstance().SwitchOn = switchOn;

                    Command autoremoteCommand = new Command(CommandType.GetDSPAutoremote, null);
                    _subject.forceCommand(autoremoteCommand);

                    break;

               
                case CommandType.GetDSPAutoremote:
                    _subject.removeCurrentCommandFromTail();

                    // Five settings read from bytes 7 to 11. A 255 in a threshold becomes 30 and a
                    // 255 in a time becomes 1, while the enabled byte is kept as received.
                    int kDSPAutoremoteEnabled = buffer[7];
                    int kDSPAutoremoteOnMinThreshold = buffer[8];
                    int kDSPAutoremoteOffMinThreshold = buffer[9];
                    int kDSPAutoremoteOnMinTime = buffer[10];
                    int kDSPAutoremoteOffMinTime = buffer[11];

                    if (kDSPAutoremoteOnMinThreshold == 255)
                        kDSPAutoremoteOnMinThreshold = 30;
                    if (kDSPAutoremoteOffMinThreshold == 255)
                        kDSPAutoremoteOffMinThreshold = 30;
                    if (kDSPAutoremoteOnMinTime == 255)
                        kDSPAutoremoteOnMinTime = 1;
                    if (kDSPAutoremoteOffMinTime == 255)
                        kDSPAutoremoteOffMinTime = 1;

                    Dictionary<string, int> autoremoteData = new Dictionary<string, int>();
                    autoremoteData.Add("kDSPAutoremoteEnabled", kDSPAutoremoteEnabled);
                    autoremoteData.Add("kDSPAutoremoteOnMinThreshold", kDSPAutoremoteOnMinThreshold);
                    autoremoteData.Add("kDSPAutoremoteOffMinThreshold", kDSPAutoremoteOffMinThreshold);
                    autoremoteData.Add("kDSPAutoremoteOnMinTime", kDSPAutoremoteOnMinTime);
                    autoremoteData.Add("kDSPAutoremoteOffMinTime", kDSPAutoremoteOffMinTime);

                    DSPDevice.GetInstance().AutoremoteData = autoremoteData;

                    Command autoswitchCommand = new Command(CommandType.GetAutomaticDigitalInputSwitch, null);
                    _subject.forceCommand(autoswitchCommand);

                    break;

                case CommandType.GetAutomaticDigitalInputSwitch:
                    _subject.removeCurrentCommandFromTail();

                    // Two bytes, stored under the dictionary keys shown; whatever reads
                    // AutoswitchData must look them up under exactly these keys.
                    int kDSPAutoswitchEnabled = buffer[7];
                    int kDSPAutoswitchTime = buffer[8];

                    Dictionary<string, int> autoswitchData = new Dictionary<string, int>();
                    autoswitchData.Add("kDSPAutoremoteEnabled", kDSPAutoswitchEnabled );
                    autoswitchData.Add("kDSPAutoswitchTime", kDSPAutoswitchTime);

                    DSPDevice.GetInstance().AutoswitchData = autoswitchData;

                    Command bypassCommandAutoswitch = new Command(CommandType.GetSpeakerTestBypass, null);
                    _subject.forceCommand(bypassCommandAutoswitch);

                    break;

                case CommandType.GetSpeakerTestBypass:
                    _subject.removeCurrentCommandFromTail();

                    // Any nonzero value means the bypass is on. This line reads the _readBuffer
                    // field instead of the buffer parameter.
                    bool speakerTestBypass = _readBuffer[7] == 0 ? false : true;
                    DSPDevice.GetInstance().SpeakerTestBypass = speakerTestBypass;

                    Command enabledInputCommand = new Command(CommandType.GetEnabledInput, null);
                    _subject.forceCommand(enabledInputCommand);

                    break;

                
                case CommandType.GetEnabledInput:
                    Debuger.SharedDebuger().StreamOutput("GetEnabledInput");
                    
                    // The array has 17 entries, but only the first 16 are filled from bytes 7 to
                    // 22, so the last entry stays 0.
                    int[] inputs = new int[17];
                    for (int i = 0; i < 16; i++)
                    {
                        inputs[i] = buffer[7 + i];
                    }

                    // The emitted command copies the type of the pending command, so it is read
                    // before that command is removed below.
                    Command command2 = _subject.Currentcommand;
                    Dictionary<string, object> data2 = new Dictionary<string, object>();
                    data2.Add("inputs", inputs);

                    Command commandToEmit = new Command(command2.Type, data2);
                    commandToEmit.TypeChange = TypeChangeEnum.InputDidChangeEnabled;
                    // The enabled inputs are posted to the device as a command tagged
                    // InputDidChangeEnabled instead of being set on a property.
                    DSPDevice.GetInstance().commandPosted(commandToEmit);

                    _subject.removeCurrentCommandFromTail();
                    Command selectedInputCommand = new Command(CommandType.GetSelectedInput, null);
                    _subject.forceCommand(selectedInputCommand);

                    break;

                
                case CommandType.GetSelectedInput:

                    // Byte 8 is cast straight to the routing enum, and byte 7 is the slot kept in
                    // _slotInUse for the configuration step.
                    InputRoutingEnum selectedInputIndex = (InputRoutingEnum)buffer[8];
                    _slotInUse = (int)buffer[7];

                    Input input = null;

                    ArrayList inputs2 = DSPDevice.GetInstance().InputsList;
                    // Hi/Low and RCA routings both map to the first entry of InputsList, Aux and
                    // Toslink to the third, and iPod to the second. Any other routing value leaves
                    // input null, and InputsList needs at least three entries.
                    if (selectedInputIndex == InputRoutingEnum.Hi_Low_Sum_6 ||
                        selectedInputIndex == InputRoutingEnum.Hi_Low_Sum_4 ||
                        selectedInputIndex == InputRoutingEnum.Hi_Low_Front_Rear ||
                        selectedInputIndex == InputRoutingEnum.Hi_Low_Stereo ||
                        selectedInputIndex == InputRoutingEnum.Hi_Low_8_Indipendent ||
                        selectedInputIndex == InputRoutingEnum.Hi_Low_Sum_8)
                        input = (Input)inputs2[0];
                    else if (selectedInputIndex == InputRoutingEnum.RCA_F_R_Sub_Center ||
                        selectedInputIndex == InputRoutingEnum.RCA_Front_Rear ||
                        selectedInputIndex == InputRoutingEnum.RCA_Stereo ||
                        selectedInputIndex == InputRoutingEnum.RCA_3_Ways)
                        input = (Input)inputs2[0];
                    else if (selectedInputIndex == InputRoutingEnum.Aux_Stereo ||
                        selectedInputIndex == InputRoutingEnum.Aux_Nav ||
                        selectedInputIndex == InputRoutingEnum.Aux_Phone)
                        input = (Input)inputs2[2];
                    else if (selectedInputIndex == InputRoutingEnum.iPod)
                        input = (Input)inputs2[1];
                    else if (selectedInputIndex == InputRoutingEnum.Toslink)
                        input = (Input)inputs2[2];

                    Dictionary<string,object> data3 = new Dictionary<string,object>();
                    data3.Add("inputIndex", selectedInputIndex);
                    data3.Add("input", input);
                    Command newCommandForLib = new Command(CommandType.SetSelectedInput, data3);
                    newCommandForLib.TypeChange = TypeChangeEnum.InputChange;
                    // The pending GetSelectedInput is removed before the SetSelectedInput command
                    // is posted to the device.
                    _subject.removeCurrentCommandFromTail();
                    DSPDevice deviceForEcu = DSPDevice.GetInstance();
                    deviceForEcu.commandPosted(newCommandForLib);

                    _subject.stringOutput("90%");

                    Command extraGainAnalogInputCommand = new Command(CommandType.GetExtraGain, null);
                    _subject.forceCommand(extraGainAnalogInputCommand);

                    break;

                
                case CommandType.GetExtraGain:
                    // The raw byte is stored as an int with no mapping of 255, unlike the delay
                    // and autoremote cases.
                    int extraGainAnalogInput = (int)buffer[7];

                    DSPDevice.GetInstance().ExtraGainAnalogInput = extraGainAnalogInput;

                    _subject.removeCurrentCommandFromTail();
                    Command extraGainDigitalInputCommand = new Command(CommandType.GetDigitalInputGain, null);
                    _subject.forceCommand(extraGainDigitalInputCommand);

                    break;

                
                case CommandType.GetDigitalInputGain:
                    int extraGainDigitalInput = (int)buffer[7];

                    DSPDevice.GetInstance().ExtraGainDigitalInput = extraGainDigitalInput;


                    _subject.removeCurrentCommandFromTail();
                    Command remoteControllerCommand = new Command(CommandType.GetRemoteControllerSourceGain, null);
                    _subject.forceCommand(remoteControllerCommand);

                    break;

                case CommandType.GetRemoteControllerSourceGain:
                    // The byte is cast to the enum without a range check, so an unknown value is
                    // stored as is.
                    DSPDeviceSubRemoteSelection remoteSourceGain = (DSPDeviceSubRemoteSelection)buffer[7];

                    DSPDevice.GetInstance().RemoteSelection = remoteSourceGain;


                    _subject.removeCurrentCommandFromTail();
                    Command bridgedChannelsCommand = new Command(CommandType.GetBridgedChannels, null);
                    _subject.forceCommand(bridgedChannelsCommand);
                    break;

                
                case CommandType.GetBridgedChannels:
                    // Eight per-channel bytes from offset 7, posted to the device as a
                    // BridgedChannelsChange command that carries the pending command's type.
                    int[] configuration = new int[8];
                    for (int i = 0; i < 8; i++)
                    {
                        configuration[i] = buffer[7 + i];
                    }

                    Dictionary<string, object> bridgedData = new Dictionary<string, object>();
                    bridgedData.Add("configuration", configuration);

                    Command bridgedCommand = _subject.Currentcommand;
                    Command commandBridgedChannels = new Command(bridgedCommand.Type, bridgedData);
                    commandBridgedChannels.TypeChange = TypeChangeEnum.BridgedChannelsChange;
                    DSPDevice.GetInstance().commandPosted(commandBridgedChannels);

                    _subject.removeCurrentCommandFromTail();
                    Command loadChannels = new Command(CommandType.GetLoadChannels, null);
                    _subject.forceCommand(loadChannels);

                    break;

               
                case CommandType.GetLoadChannels:
                    // Same layout as the bridged reply: eight bytes from offset 7, posted as
                    // LoadChannelsChange.
                    int[] configurationLoadChannels = new int[8];
                    for (int i = 0; i < 8; i++)
                    {
                        configurationLoadChannels[i] = buffer[7 + i];
                    }

                    Dictionary<string, object> dataLoadChannels = new Dictionary<string, object>();
                    dataLoadChannels.Add("configuration", configurationLoadChannels);

                    Command commandLoadChannels = _subject.Currentcommand;
                    Command newLoadChannels = new Command(commandLoadChannels.Type, dataLoadChannels);
                    newLoadChannels.TypeChange = TypeChangeEnum.LoadChannelsChange;
                    DSPDevice.GetInstance().commandPosted(newLoadChannels);

                    _subject.removeCurrentCommandFromTail();

                    Dictionary<string, object> muteData = new Dictionary<string, object>();
                    muteData.Add("slot", 0);

                    // The muting request always asks for slot 0, whatever slot is in use.
                    Command muteCommand = new Command(CommandType.GetChannelMuting, muteData);

                    _subject.forceCommand(muteCommand);


                    break;

                
                case CommandType.GetChannelMuting:
                    ArrayList channels = DSPDevice.GetInstance().Channels;
                    // Channel data starts at offset 8 here, one byte per channel, and any nonzero
                    // byte mutes. The device's Channels list needs at least eight entries.
                    for (int i = 0; i < 8; i++)
                    {
                        Channel channel = (Channel)channels[i];
                        int mute = (int)buffer[8 + i];
                        channel.Mute = mute != 0 ? true : false;
                    }

                    _subject.removeCurrentCommandFromTail();

                    Command volumeLockCommand = new Command(CommandType.GetVolumeLock, null);
                    _subject.forceCommand(volumeLockCommand);

                    break;

                
                case CommandType.GetVolumeLock:
                    int masterLock = (int)buffer[7];
                    int subLock = (int)buffer[8];

                    // Convert.ToBoolean maps 0 to false and any other value to true.
                    DSPDevice.GetInstance().lockMasterVolume(Convert.ToBoolean(masterLock));
                    DSPDevice.GetInstance().lockSubVolume(Convert.ToBoolean(subLock));

                    _subject.removeCurrentCommandFromTail();

                    Command volumeCommand = new Command(CommandType.GetMasterVolume, null);
                    _subject.forceCommand(volumeCommand);
                    break;

                
                case CommandType.GetMasterVolume:
                    // Each volume byte is negated, so byte 20 becomes -20 and the range is 0 down
                    // to -255.
                    int masterVolume = -1 * (int)buffer[7];
                    int subVolume = -1 * (int)buffer[8];

                    Dictionary<string, object> data5 = new Dictionary<string, object>();
                    data5.Add("masterVolume", masterVolume);
                    data5.Add("subVolume", subVolume);
                    data5.Add("updateSlider", true);

                    Command commandVolume = new Command(CommandType.SetMasterVolume, data5);
                    commandVolume.TypeChange = TypeChangeEnum.MasterVolumeChange;
                    DSPDevice device2 = DSPDevice.GetInstance();
                    device2.commandPosted(commandVolume);

                    _subject.removeCurrentCommandFromTail();

                    // The last setup reply hands over to the configuration grabber: it is given a
                    // slot number of -1 and a SlotForTitleAndOwner of _slotInUse - 1 (3 becomes
                    // 2), and it shares _subject.
                    ConfigurationGrabberState newState = new ConfigurationGrabberState();
                    newState.SlotNumber = -1;
                    newState.SlotForTitleAndOwner = _slotInUse - 1;                
                    newState.Subject = _subject;

                    // These handlers are attached before the grabber becomes current, so its
                    // results come back to this instance even after it is no longer the current
                    // state.
                    newState.foundConfiguration += new GrabberDidFoundConfiguration(newState_foundConfiguration);
                    newState.errorConfiguration += new GrabberDidFinishWithError(newState_errorConfiguration);
                    _subject.CurrentState = newState;
                    _subject.stringOutput("100%");
                    Dictionary<string, object> configurationObject = new Dictionary<string, object>();
                    configurationObject.Add("slot", 0);
                    Command conffiguratonCommand = new Command(CommandType.GetChannelConfiguration, configurationObject);
                    // The grabber is current by now, so the GetChannelConfiguration reply for slot
                    // 0 is parsed by the grabber, not by this state.
                    _subject.forceCommand(conffiguratonCommand);

                    break;


                // Reached only after the user agrees to reset the slot in the error path below.
                // Its reply ends the connection, moves to NotConnectedState and tells the device
                // the connection is disabled.
                case CommandType.DeleteSlot:
                    _subject.removeCurrentCommandFromTail();

                    System.Windows.Forms.MessageBox.Show(Help.LocalizerStrings.LocalizeString("Connection closed. Please reboot", "Connection closed. Please reboot"));

                    NotConnectedState notConnectedState = new NotConnectedState();
                    notConnectedState.Subject = _subject;
                    _subject.CurrentState = notConnectedState;

                    _subject.IsConnected = false;
                    DSPDevice.GetInstance().connectionDisabled();

                    break;

            }
        }

        /// <summary>
        /// Called by the grabber with the parsed setup. Setup.ValidateConfiguration throwing is
        /// what sends control to the catch block. The slot reported to the device is _slotInUse,
        /// not the numberSlot argument.
        /// </summary>
        private void newState_foundConfiguration(Dictionary<string, object> jsonSetup, int numberSlot)
        {
            try{
            Console.WriteLine("slot in uso " + _slotInUse.ToString());
                Setup.ValidateConfiguration(jsonSetup);
                // The state switches to ConnectedState before the configuration and the
                // connection-enabled notice are posted to the device.
                ConnectedState newState = new ConnectedState();
                newState.Subject = _subject;
                _subject.CurrentState = newState;

                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("jsonConf", jsonSetup);
                data.Add("numberSlot", _slotInUse);

                Command configurationCommand = new Command(CommandType.KeepAliveCommand, data);
                configurationCommand.TypeChange = TypeChangeEnum.NewSetupSelected;
                DSPDevice device = DSPDevice.GetInstance();
                device.commandPosted(configurationCommand);

                _subject.IsConnected = true;

                Command keepAliveCommand = new Command(CommandType.KeepAliveCommand, null);
                keepAliveCommand.TypeChange = TypeChangeEnum.ConnectionEnabled;
                DSPDevice.GetInstance().commandPosted(keepAliveCommand);

            }catch(Exception exce){

                MessageBoxButton button = MessageBoxButton.YesNo;
                MessageBoxImage image = MessageBoxImage.Warning;

                string messageBoxText = Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Do you want to reset this slot?", "Disconnect?");
                MessageBoxResult response = MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, image);

                if (response == MessageBoxResult.Yes)
                {
                    // This state becomes current again so that the DeleteSlot reply is parsed by
                    // the DeleteSlot case above.
                    _subject.CurrentState = this;

                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("slot", _slotInUse);

                    Command command = new Command(CommandType.DeleteSlot, data);
                    command.TypeChange = TypeChangeEnum.PresetDeleted; 
                    _subject.forceCommand(command);

                }else{
                    // Declining the reset disconnects first and then shows the closing message.
                    Console.WriteLine(exce.ToString());
                    _subject.disconnect();
                    System.Windows.Forms.MessageBox.Show(Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Connection closed", "Invalid data from DSP. Connection closed"));
                }

            }
        }

        /// <summary>
        /// The grabber's error message is logged and then appended to the localized text the user
        /// sees, after the connection has been closed.
        /// </summary>
        private void newState_errorConfiguration(string messageError)
        {
            Console.WriteLine("newState_errorConfiguration " + messageError);
            _subject.disconnect();
            System.Windows.Forms.MessageBox.Show(Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Connection closed", "Invalid data from DSP. Connection closed") + ". " + messageError);
        }
    }
}
