/*
 * Holds the process-wide model of one DSP unit: its type, inputs, output channels with their EQ
 * bands and crossover filters, six setup slots, warning readings and cloud firmware status.
 * GetInstance creates the single instance, and initializeWithDeviceType must then be called once
 * to build inputs, setups and channels from the JSON configuration embedded for that device type.
 * connectionEnabled and connectionDisabled react to link changes by erasing the setups flagged in
 * the slot mask, calling updateSlotInDSP and raising changeEvent. startUpdatingStatus polls the
 * update server at once and then every two minutes, storing firmware info in fwInfo and raising
 * changeEvent a single time when a newer version is reported, until stopUpdatingStatus or
 * removeCurrentDevice stops the timer.
 */
using DaldeLor.Help;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using DaldeLor.Logic.Inputs;
using DaldeLor.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web.Script.Serialization;

namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        /// <summary>
        /// Settings key under which the global delay unit is stored; initDSPDevice reads it with a
        /// default of 0.
        /// </summary>
        private const string DelayUnitKey = "DelayUnitKey";
        private DSPDeviceEnum deviceType;
        private String serialString;
        private int serialNumber;
        private String firmware;
        private int slotMask;
        /// <summary>
        /// Firmware info from the last successful server poll, with "version", "mandatory", "link"
        /// and optionally "local"; null until a poll succeeds and again after any poll fails, which
        /// makes CloudFirmware and CloudURL return null.
        /// </summary>
        private Dictionary<String, Object> fwInfo;
        /// <summary>
        /// True unless the last poll reported a firmware newer than the device's; every failure
        /// path sets it back to true.
        /// </summary>
        private Boolean lastVersion;
        /// <summary>
        /// Latches after the first update notification so later timer ticks don't raise
        /// DSPFWUpdateAvailable again; only stopUpdatingStatus clears it.
        /// </summary>
        private Boolean updateNotificated;
        /// <summary>
        /// Drives periodic calls to updateStatus; created in initDSPDevice, so starting or stopping
        /// status polling before initialization does nothing to it.
        /// </summary>
        private System.Timers.Timer timer;
        private Channel currentChannel;
        private Input currentInput;

        public event DSPDevicetDataDidChange changeEvent;

        public event DSPDeviceDataFromDSP dataFromDSPEvent;

        public event GlobalDelayUnitDidChange globalDelayUnitEvent;

        /// <summary>
        /// Lazily creates the shared device; after removeCurrentDevice clears the instance, the
        /// next call returns a new, uninitialized device that needs initializeWithDeviceType again.
        /// </summary>
        public static DSPDevice GetInstance()
        {
            if (instance == null)
                instance = new DSPDevice();
            return instance;
        }

        /// <summary>
        /// Picks the display name from the current device type while a connection exists; when
        /// disconnected, or for any other type such as M18, the generic name is returned.
        /// </summary>
        public static String GetDeviceName()
        {
            if (DaldeLor.Logic.Connection.Connector.Connected())
            {
                if (instance.deviceType == DSPDeviceEnum.IXVEVIK_E800)
                    return "IXVEVIK-MELMEDEX";
                else if (instance.deviceType == DSPDeviceEnum.IXVEVIK_E802)
                    return "IXVEVIK-E802DSP";
                else
                    return "IXVEVIK-E80xDSP";

            }
            else
            {
                return "IXVEVIK-E80xDSP";
            }
        }

        /// <summary>
        /// Stores the type before building, because initDSPDevice selects the configuration
        /// resource from it.
        /// </summary>
        public void initializeWithDeviceType(DSPDeviceEnum type)
        {
            this.deviceType = type;
            initDSPDevice();
        }
        private void initDSPDevice()
        {
            // None has no configuration resource, so initialization is refused.
            if (this.deviceType == DSPDeviceEnum.None) throw new ArgumentException();

            timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(this.updateStatus);
            // Interval in milliseconds, so updateStatus fires every two minutes; the timer keeps
            // its default auto-reset and repeats until stopped.
            timer.Interval = 120000;

            // Dictionary.Add throws on a duplicate key, so initialization can run only once per
            // instance; a second call raises ArgumentException here.
            this.autoremoteData.Add("kDSPAutoremoteEnabled", 0);
            this.autoremoteData.Add("kDSPAutoremoteOnMinThreshold", 30);
            this.autoremoteData.Add("kDSPAutoremoteOffMinThreshold", 30);
            this.autoremoteData.Add("kDSPAutoremoteOnMinTime", 1);
            this.autoremoteData.Add("kDSPAutoremoteOffMinTime", 1);

            // Autoswitch reuses the "kDSPAutoremoteEnabled" key for its own enabled flag, which is
            // what AutoswitchActive reads and writes in this dictionary.
            this.autoswitchData.Add("kDSPAutoremoteEnabled", 0);
            this.autoswitchData.Add("kDSPAutoswitchTime", 5);

            globalDelayUnit = (DelayUnit)DSPGeneralSettings.GetInstance().intForKey(DelayUnitKey, 0);

            // Six setups tagged 0 to 5, so a setup's tag equals its index in the list, which
            // getSetupWithTag and the slot-mask walk in connectionEnabled rely on.
            for(int s = 0; s < 6; s++)
            {
                Setup setup = new Setup();
                setup.SetupTag = s;
                this.setups.Add(setup);
            }

            AnalogInput input1 = new AnalogInput(InputChannelEnum.Analog);
            USBInput input2 = new USBInput(InputChannelEnum.USB);
            ToslinkInput input3 = new ToslinkInput(InputChannelEnum.Toslink);
            this.inputsList.Add(input1);
            this.inputsList.Add(input2);
            this.inputsList.Add(input3);
            // Analog is the selected input after initialization.
            currentInput = input1;

            //Read json config file
            String json = "";
            // E800 and E802 share one configuration resource; M18 has its own.
            if (deviceType == DSPDeviceEnum.IXVEVIK_E800 || deviceType == DSPDeviceEnum.IXVEVIK_E802)
                json =  Resources.dsp_100_8_conf;
            else if (deviceType == DSPDeviceEnum.M18)
                json = Resources.dsp_m18_conf;

            StringReader reader = new StringReader(json);
            String configData = reader.ReadToEnd();
            // JavaScriptSerializer yields JSON arrays as ArrayList, objects as Dictionary<string,
            // object> and whole numbers as int, which is why the casts below are direct.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> configObject = serializer.Deserialize<Dictionary<string, object>>(configData);

            ArrayList attenArray = (ArrayList)configObject["attenuetions"];
            ArrayList routing1Array = (ArrayList)configObject["routing"];
            ArrayList routing2Array = (ArrayList)configObject["usbRouting"];
            ArrayList routing3Array = (ArrayList)configObject["toslinkRouting"];
            ArrayList configurationArray = (ArrayList)configObject["configuration"];

            // Each input gets its own copy of the routing list, so edits to one input's weights
            // don't change the parsed configuration or another input.
            input1.Weights = new ArrayList(routing1Array);
            input2.Weights = new ArrayList(routing2Array);
            input3.Weights = new ArrayList(routing3Array);

            // Attenuations keep the configuration's order and are looked up by channel index in
            // getAttenuationForChannel.
            for (int a = 0; a < attenArray.Count; a++)
            {
                int atten = (int)attenArray[a];
                this.attenuations.Add(atten);
            }

            for (int c = 0; c < configurationArray.Count; c++)
            {
                Dictionary<string, object> channelObject = (Dictionary<string, object>)configurationArray[c];
                int id = (int)channelObject["id"];
                int lpfCutOff = (int)channelObject["lpfCutOff"];
                int lpfSlope = (int)channelObject["lpfSlope"];
                int lpfType = (int)channelObject["lpfType"];
                int hpfCutOff = (int)channelObject["hpfCutOff"];
                int hpfSlope = (int)channelObject["hpfSlope"];
                int hpfType = (int)channelObject["hpfType"];
                int outLevel = (int)channelObject["outLevel"];

                // Each configured channel starts as Stereo with fresh band lists and Butterworth
                // low- and high-pass filters built from the cutoff and slope values read above.
                Channel ch = new Channel(OutputChannelEnum.Stereo, generateNewBandList(), generateNewFreeBandList(), new LowPassFilter(lpfCutOff, lpfSlope, ButterworthType.GetInstance()), new HighPassFilter(hpfCutOff, hpfSlope, ButterworthType.GetInstance()), id);
                ch.OutputLevel = outLevel;
                this.channels.Add(ch);
            }

            // The configuration must contain at least one channel, since the first one becomes the
            // selected channel here.
            currentChannel = (Channel)this.channels[0];

        }

        /// <summary>
        /// Builds 30 bands at fixed center frequencies from 25 to 20000, each tagged with its index
        /// 0 to 29; a new list and new band objects are made per call, so channels never share
        /// bands.
        /// </summary>
        private List<ParametricEq> generateNewBandList()
        {
            List<ParametricEq> tempBandList = new List<ParametricEq>();
            for (int i = 0; i < 30; i++)
            {
                ParametricEq band = null;
                switch (i)
                {
                    case 0: band = new ParametricEq(25); break;
                    case 1: band = new ParametricEq(32); break;
                    case 2: band = new ParametricEq(40); break;
                    case 3: band = new ParametricEq(50); break;
                    case 4: band = new ParametricEq(63); break;
                    case 5: band = new ParametricEq(80); break;
                    case 6: band = new ParametricEq(100); break;
                    case 7: band = new ParametricEq(125); break;
                    case 8: band = new ParametricEq(160); break;
                    case 9: band = new ParametricEq(200); break;
                    case 10: band = new ParametricEq(250); break;
                    case 11: band = new ParametricEq(315); break;
                    case 12: band = new ParametricEq(400); break;
                    case 13: band = new ParametricEq(500); break;
                    case 14: band = new ParametricEq(630); break;
                    case 15: band = new ParametricEq(800); break;
                    case 16: band = new ParametricEq(1000); break;
                    case 17: band = new ParametricEq(1250); break;
                    case 18: band = new ParametricEq(1600); break;
                    case 19: band = new ParametricEq(2000); break;
                    case 20: band = new ParametricEq(2500); break;
                    case 21: band = new ParametricEq(3200); break;
                    case 22: band = new ParametricEq(4000); break;
                    case 23: band = new ParametricEq(5000); break;
                    case 24: band = new ParametricEq(6400); break;
                    case 25: band = new ParametricEq(8000); break;
                    case 26: band = new ParametricEq(10000); break;
                    case 27: band = new ParametricEq(12500); break;
                    case 28: band = new ParametricEq(16000); break;
                    case 29: band = new ParametricEq(20000); break;
                }
                band.EQTag = i;
                tempBandList.Add(band);
            }
            return tempBandList;
        }

        /// <summary>
        /// Builds 7 free bands whose start frequencies double each step, 100, 200, 400 and so on up
        /// to 6400, tagged 0 to 6.
        /// </summary>
        private List<ParametricEq> generateNewFreeBandList()
        {
            List<ParametricEq> tempBandList = new List<ParametricEq>();


            for (int i = 0; i < 7; i++)
            {
                ParametricEq band = null;
                switch (i)
                {
                    case 0: band = new ParametricEq(100); break;
                    case 1: band = new ParametricEq(200); break;
                    case 2: band = new ParametricEq(400); break;
                    case 3: band = new ParametricEq(800); break;
                    case 4: band = new ParametricEq(1600); break;
                    case 5: band = new ParametricEq(3200); break;
                    case 6: band = new ParametricEq(6400); break;
                }
                band.EQTag = i;
                tempBandList.Add(band);
            }
            return tempBandList;
        }

        /// <summary>
        /// Clears every warning reading after a disconnect; with battery and temperature at 0,
        /// BatteryStatus and Temperature then report NotPlugged.
        /// </summary>
        private void resetWarning()
        {
            this.batteryLevel = 0;
            this.temperatureLevel = 0;
            this.powerProtection = false;
            this.temperatureProtection = false;
            this.inputClippingStatus = false;

            // The chip temperature array is indexed 0 to 3 here, matching the codes
            // getChipTemperature reads.
            this.chipTemperatureValue[0] = 0;
            this.chipTemperatureValue[1] = 0;
            this.chipTemperatureValue[2] = 0;
            this.chipTemperatureValue[3] = 0;

            foreach (Channel ch in this.channels)
            {
                ch.IsClipping = false;
                ch.Overcurrent = false;
                ch.SpeakerStatus = SpeakerStatusEnum.OK;
            }
        }

        public DSPDeviceEnum DeviceType
        {
            get { return deviceType; }
            set { this.deviceType = value; }
        }

        public String Barcode
        {
            get { return barcode; }
            set { this.barcode = value; }
        }

        public bool IsExternaSwitchEnabled
        {
            get { return externalSwithSelectionEnabled; }
            set { this.externalSwithSelectionEnabled = value; }
        }

        public DSPDeviceSubRemoteSelection RemoteSelection
        {
            get { return subRemoteSelection; }
            set { this.subRemoteSelection = value; }
        }

        public int SwitchOff
        {
            get { return switchOffDelay; }
            set { this.switchOffDelay = value; }
        }

        public int SwitchOn
        {
            get { return switchOnDelay; }
            set { this.switchOnDelay = value; }
        }

        public Boolean SpeakerTestBypass
        {
            get { return speakerTestBypass; }
            set { this.speakerTestBypass = value; }
        }

        /// <summary>
        /// Stores the mode as an int in autoremoteData and casts it back to the enum; if the
        /// dictionary was replaced through AutoremoteData and lacks the key, Disabled is returned.
        /// </summary>
        public DSPDeviceAutoremote AutoremoteActive
        {
            get {
                if (this.autoremoteData.ContainsKey("kDSPAutoremoteEnabled"))
                    return (DSPDeviceAutoremote)this.autoremoteData["kDSPAutoremoteEnabled"];
                else
                    return DSPDeviceAutoremote.Disabled;
            }
            set { this.autoremoteData["kDSPAutoremoteEnabled"] = (int)value; }
        }

        public Dictionary<string, int> AutoremoteData
        {
            get { return autoremoteData; }
            set { this.autoremoteData = value; }
        }

        public DSPDeviceAutoremote AutoswitchActive
        {
            get
            {
                if (autoswitchData.ContainsKey("kDSPAutoremoteEnabled"))
                    return (DSPDeviceAutoremote)autoswitchData["kDSPAutoremoteEnabled"];
                else
                    return DSPDeviceAutoremote.Disabled;
            }
            set { autoswitchData["kDSPAutoremoteEnabled"] = (int)value; }
        }

        public Dictionary<string, int> AutoswitchData
        {
            get { return autoswitchData; }
            set { this.autoswitchData = value; }
        }

        public int ExtraGainAnalogInput
        {
            get { return extraAnalogInputGain; }
            set { this.extraAnalogInputGain = value; }
        }

        public int ExtraGainDigitalInput
        {
            get { return extraDigitalInputGain; }
            set { this.extraDigitalInputGain = value; }
        }

        public ArrayList InputsList
        {
            get { return this.inputsList; }
        }

        public ArrayList AttenuationForAllChannels
        {
            get { return this.attenuations; }
        }

        /// <summary>
        /// Out-of-range channel indexes read as 0 attenuation, e.g. channel 9 with 8 entries
        /// returns 0.
        /// </summary>
        public int getAttenuationForChannel(int ch)
        {
            if (ch < this.attenuations.Count)
            {
                return (int)this.attenuations[ch];
            }
            else
            {
                return 0;
            }
        }
        
        public int SelectedPreset
        {
            get { return this.selectedPreset; }
            set { this.selectedPreset = value; }
        }

        public int MasterVolume
        {
            get { return this.masterVolume;}
            set { this.masterVolume = value; }
        }

        public int SubVolume
        {
            get { return this.subVolume; }
            set { this.subVolume = value; }
        }

        public ArrayList SetupList
        {
            get { return this.setups; }
        }


        public Input CurrentInput
        {
            get { return this.currentInput; }
            set { this.currentInput = value; }
        }

        public ArrayList Channels
        {
            get { return this.channels; }
        }

        public Channel SelectedChannel
        {
            get { return this.currentChannel; }
            set { this.currentChannel = value; }
        }

        /// <summary>
        /// Presets are numbered from 1, so selectedPreset 1 returns setups[0] and 6 returns
        /// setups[5].
        /// </summary>
        public Setup SelectedSetup
        {
            get {
                if (this.setups.Count == 0)
                    return null;
                else
                    return (Setup)this.setups[this.selectedPreset - 1];
            }
        }

        /// <summary>
        /// Tags outside 0 to Count-1 fall back to the first setup, e.g. tag 9 returns the setup
        /// tagged 0; null is returned only when the list is empty.
        /// </summary>
        public Setup getSetupWithTag(int setupTag)
        {
            if (setupTag >= 0 && setupTag < this.setups.Count)
                return (Setup)this.setups[setupTag];
            else if (this.setups.Count > 0)
                return (Setup)this.setups[0];
            else
                return null;
        }

        /// <summary>
        /// Builds a bit mask with one bit per channel tag, covering the channel and every channel
        /// reachable through its NextChannel and PreviousChannel links; e.g. tag 1 linked to tag 3
        /// gives 2 + 8 = 10.
        /// </summary>
        private int getChannelMask(Channel channel)
        {

            int mask = (int)Math.Pow(2, channel.ChannelTag);
            Channel linkedChannel = channel.NextChannel;
            while (linkedChannel != null)
            {
                if (linkedChannel != channel)
                {
                    mask += (int)Math.Pow(2, linkedChannel.ChannelTag);
                }
                linkedChannel = linkedChannel.NextChannel;
            }
            linkedChannel = channel.PreviousChannel;
            while (linkedChannel != null)
            {
                if (linkedChannel != channel)
                {
                    mask += (int)Math.Pow(2, linkedChannel.ChannelTag);
                }
                linkedChannel = linkedChannel.PreviousChannel;
            }
            return mask;
        }

        public Boolean IsMasterVolumeLocked
        {
            get { return masterVolumeLock; }
        }

        public Boolean IsSubVolumeLocked
        {
            get { return subVolumeLock; }
        }

        /// <summary>
        /// Returns true for an empty channel list as well, since no channel is found unmuted.
        /// </summary>
        public Boolean areAllChannelMuted()
        {
            foreach (Channel ch in channels)
            {
                if (ch.Mute == false)
                    return false;
            }
            return true;
        }

        public Boolean isSubAvailable()
        {
            foreach (Channel ch in channels)
            {
                if (ch.OutputChannelType == OutputChannelEnum.Sub)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Maps the reading to a status: 0 means no sensor, up to 70 is Normal, above 70 and below
        /// 95 is Hot, and 95 or more is Burn; e.g. 80 gives Hot.
        /// </summary>
        public DSPDeviceTemperatureStatus Temperature
        {
            get
            {
                if (temperatureLevel == 0)
                    return DSPDeviceTemperatureStatus.NotPlugged;
                else if (temperatureLevel <= 70.0)
                    return DSPDeviceTemperatureStatus.Normal;
                else if (70.0 < temperatureLevel && temperatureLevel < 95.0)
                    return DSPDeviceTemperatureStatus.Hot;
                else
                    return DSPDeviceTemperatureStatus.Burn;
            }
        }

        /// <summary>
        /// Chip readings are codes rather than degrees: 0 to 3 map to Normal, Hot, Burn and Broken;
        /// an index past the array, no connection or any other code gives NotPlugged.
        /// </summary>
        public DSPDeviceTemperatureStatus getChipTemperature(int chipIndex)
        {
            if (chipIndex > this.chipTemperatureValue.Length - 1)
                return DSPDeviceTemperatureStatus.NotPlugged;
            else if (!DaldeLor.Logic.Connection.Connector.Connected())
                return DSPDeviceTemperatureStatus.NotPlugged;
            else
            {
                switch (this.chipTemperatureValue[chipIndex])
                {
                    case 0: return DSPDeviceTemperatureStatus.Normal;
                    case 1: return DSPDeviceTemperatureStatus.Hot;
                    case 2: return DSPDeviceTemperatureStatus.Burn;
                    case 3: return DSPDeviceTemperatureStatus.Broken;
                }
            }

            return DSPDeviceTemperatureStatus.NotPlugged;
        }

        public Boolean IsInputClipping
        {
            get { return this.inputClippingStatus; }
            set { this.inputClippingStatus = value; }
        }

        /// <summary>
        /// True as soon as any one channel reports clipping; the following properties aggregate
        /// overcurrent and speaker status in the same way.
        /// </summary>
        public Boolean IsOutputClipping
        {
            get
            {
                foreach (Channel ch in channels)
                {
                    if (ch.IsClipping == true)
                        return true;
                }
                return false;
            }
        }

        public Boolean IsOutputShortcutted
        {
            get
            {
                foreach (Channel ch in channels)
                {
                    if (ch.Overcurrent == true)
                        return true;
                }
                return false;
            }
        }

        public Boolean AreOutputSpeakersOpen
        {
            get
            {
                foreach (Channel ch in channels)
                {
                    if (ch.SpeakerStatus == SpeakerStatusEnum.OpenCircuit)
                        return true;
                }
                return false;
            }
        }

        public Boolean AreOutputSpeakersShortcutted
        {
            get
            {
                foreach (Channel ch in channels)
                {
                    if (ch.SpeakerStatus == SpeakerStatusEnum.ShortCircuit)
                        return true;
                }
                return false;
            }
        }

        public double TemperatureLevel
        {
            get { return this.temperatureLevel; }
        }

        public double BatteryLevel
        {
            get { return this.batteryLevel; }
        }


        /// <summary>
        /// A reading of 0 means no battery data; below 11.5 is Low, e.g. 11.2 gives Low and 12.0
        /// gives Normal.
        /// </summary>
        public DSPDeviceBatteryStatus BatteryStatus
        {
            get
            {
                if (batteryLevel == 0)
                    return DSPDeviceBatteryStatus.NotPlugged;
                else if (batteryLevel < 11.5)
                    return DSPDeviceBatteryStatus.Low;
                else
                    return DSPDeviceBatteryStatus.Normal;
            }
        }

        public Boolean PowerProtection
        {
            get { return this.powerProtection; }
        }

        public Boolean TemperatureProtection
        {
            get { return this.temperatureProtection; }
        }

        /// <summary>
        /// Stops polling before dropping the singleton, so the old instance's timer no longer calls
        /// updateStatus.
        /// </summary>
        public void removeCurrentDevice()
        {
            this.stopUpdatingStatus();
            instance = null;
        }

        public Boolean isFWLastVersion
        {
            get { return this.lastVersion; }
        }

        public int SerialNumber
        {
            get { return serialNumber; }
            set { Console.WriteLine("Imost seriale " + value); serialNumber = value; }
        }

        public String Serial
        {
            get { return serialString; }
            set { serialString = value; }
        }

        public String Firmware
        {
            get { return firmware; }
            set { firmware = value; }
        }

        public int SlotMask
        {
            get { return slotMask; }
            set { slotMask = value; }
        }

        /// <summary>
        /// Returns the version string stored by updateStatus, or null when no poll has succeeded.
        /// </summary>
        public string CloudFirmware
        {
            get
            {
                    if (fwInfo != null)
                        return (string)fwInfo["version"];
                    else
                        return null;
                }
        }

        public string CloudURL
        {
            get
            {
                if (fwInfo != null)
                {
                    // Without a "local" entry from updateStatus, or when the current UI language
                    // has no localized link, the generic link is used.
                    if (fwInfo.ContainsKey("local"))
                    {
                        Dictionary<String, Object> localData = (Dictionary<String, Object>)fwInfo["local"];
                        if (localData.ContainsKey(DSPCultures.GetInstance().CurrentCulture.TwoLetterISOLanguageName))
                            return (string)localData[DSPCultures.GetInstance().CurrentCulture.TwoLetterISOLanguageName];
                    }
                    return (string)fwInfo["link"];
                }
                else
                    return null;
            }
        }



        /// <summary>
        /// Walks slotMask from its lowest bit, one bit per setup in list order, erasing setups
        /// whose bit is set; e.g. slotMask 5 (binary 101) erases setups 0 and 2.
        /// </summary>
        public void connectionEnabled() {
            Console.WriteLine("connesso");
            int MASK = this.slotMask;
            foreach (Setup setup in this.setups)
            {
                int tagSetup = MASK & 0x01;
                if (tagSetup == 1)
                {
                    setup.eraseSetup();
                }
                MASK = MASK >> 1;
            }

            // Slots are updated only after the erasures, and listeners are notified last, so they
            // see the updated setups.
            this.updateSlotInDSP();

            if (this.changeEvent != null)
                this.changeEvent.Invoke(this, TypeChangeEnum.ConnectionEnabled, null);
        }

        /// <summary>
        /// Slots are updated and warnings cleared before listeners are told of the disconnect.
        /// </summary>
        public void connectionDisabled() {
            Console.WriteLine("DISCONNESSO");
            
            this.updateSlotInDSP();

            this.resetWarning();
          
            if (this.changeEvent != null)
                this.changeEvent.Invoke(this, TypeChangeEnum.ConnectionDisabled, null);
        }

        /// <summary>
        /// Starts the repeating timer on a background thread and runs one status poll right away on
        /// a separate thread, so the first check doesn't wait two minutes and the caller isn't
        /// blocked by the network request.
        /// </summary>
        public void startUpdatingStatus()
        {
            Thread startTimerThread = new Thread(new ThreadStart(startTimer));
            startTimerThread.IsBackground = true;
            startTimerThread.Start();
            Thread updateStatusThread = new Thread(new ThreadStart(() => updateStatus(null, null)));
            updateStatusThread.Start();
        }

        /// <summary>
        /// Resets the version flags so a later start reports an update again; the timer is stopped
        /// only if it exists and is running.
        /// </summary>
        public void stopUpdatingStatus()
        {
            this.lastVersion = true;
            this.updateNotificated = false;
            if (timer != null)
                if (timer.Enabled)
                    timer.Stop();
            
        }

        private void startTimer()
        {
            if (timer != null)
            {
                if (!timer.Enabled)
                    timer.Start();
            }
        }

        /// <summary>
        /// Runs on a timer or worker thread; queries the update server with the device's serial and
        /// firmware, stores the reply in fwInfo and compares versions to decide whether to raise
        /// DSPFWUpdateAvailable.
        /// </summary>
        private void updateStatus(object source, ElapsedEventArgs e)
        {
            try
            {
                if (Help.Helper.checkConnection())
                {
                    // The server base URL comes from settings with a built-in default, followed by
                    // the status request carrying serial and firmware as query values.
                    String URL = DSPGeneralSettings.GetInstance().stringForKey(Constants.kUpdateServerURLKey, Constants.kUpdateServerURL) + "device.php?c=statusUpdate&serial=" + this.serialString + "&fw=" + this.firmware;
                    WebRequest request = WebRequest.Create(URL);
                    WebResponse response = request.GetResponse();
                    Stream streamResponse = response.GetResponseStream();
                    UTF8Encoding str = new UTF8Encoding();
                    StreamReader reader = new StreamReader(streamResponse, str);
                    String responseS = reader.ReadToEnd();
                    reader.Close();
                    response.Close();

                    JToken obj = JObject.Parse(responseS);

                    fwInfo = new Dictionary<string, object>();

                    fwInfo["version"] = obj["version"].ToObject<String>();
                    fwInfo["mandatory"] = (obj["mandatory"].ToObject<int>() == 1 ? true : false);
                    fwInfo["link"] = obj["link"].ToObject<String>();
                    // The localized links are optional; if "local" or any of its four languages is
                    // missing, the null token throws here, the inner catch drops only the "local"
                    // entry, and CloudURL falls back to "link".
                    try
                    {
                        JToken localLink = obj["local"];
                        if (localLink != null)
                        {
                            Dictionary<String, Object> localDict = new Dictionary<String, Object>();
                            localDict["en"] = localLink["en"].ToObject<String>();
                            localDict["de"] = localLink["de"].ToObject<String>();
                            localDict["fr"] = localLink["fr"].ToObject<String>();
                            localDict["it"] = localLink["it"].ToObject<String>();
                            fwInfo["local"] = localDict;
                        }
                    }
                    catch (Exception ex) {
                        Console.WriteLine(ex.ToString());
                    }

                    int mandatoryInt = (int)obj["mandatory"].ToObject<int>();
                    Boolean mandatoryBool = (mandatoryInt == 1 ? true : false);

                    // System.Version compares each part numerically, e.g. firmware "1.2" against
                    // cloud "1.10" gives a negative result because 2 < 10, so an update is
                    // reported; a firmware string Version cannot parse throws and lands in the
                    // outer catch.
                    Version versionOld = new Version(this.firmware);
                    Version versionNew = new Version((string)fwInfo["version"]);
                    int result = versionOld.CompareTo(versionNew);

                    Console.WriteLine("result " + result);

                    // Only an older device firmware clears lastVersion; equal or newer versions
                    // count as current.
                    if (result > 0)
                        lastVersion = true;
                    else if (result < 0)
                        lastVersion = false;
                    else
                        lastVersion = true;
                    // The event carries fwInfo so listeners get the version, mandatory flag and
                    // links together.
                    if (!lastVersion)
                    {
                        if (!this.updateNotificated)
                        {
                            updateNotificated = true;
                            if (changeEvent != null)
                            {
                                changeEvent.Invoke(this, TypeChangeEnum.DSPFWUpdateAvailable, fwInfo);
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("NO INTERNET!");
                    // Without internet the device is treated as current, but fwInfo keeps any
                    // earlier poll's data.
                    lastVersion = true;
                }
            }
            catch(Exception ex) {
                Console.WriteLine (ex.ToString());
                lastVersion = true;
                fwInfo = null;
            }

        }


        /// <summary>
        /// Sends the power-supply stage to the unit under the "value" key, tagged
        /// PowerSupplyChanged; when not connected the request is silently dropped.
        /// </summary>
        public void changePowerSupply(PowerSupplyStage stage)
        {
            if(Connector.Connected())
            {
                Dictionary<String, Object> inPars = new Dictionary<string, object>();
                inPars.Add("value", stage);
                Command command = new Command(CommandType.SetPowerSupply, inPars);
                command.TypeChange = TypeChangeEnum.PowerSupplyChanged;
                Connector.GetInstance().sendCommand(command);
            }
        }
    }
}
