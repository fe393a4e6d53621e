/*
 * Collects the application's fixed values in one static class. These include value ranges and
 * defaults for volume, EQ, delay and Q settings, server paths and local folder names, UI fonts and
 * colors, settings and dictionary key strings, and the byte codes of the device protocol. Apart
 * from BuildVersion and To523, every member is a constant, a static field or a color property, so
 * nothing here holds changing state. To523 is the only conversion: it turns a double into four
 * big-endian bytes of signed fixed point with 24 fraction bits.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace DaldeLor
{
    public class Class1
    {
    }
    /// <summary>
    /// Const members are copied into callers as literals at compile time, so changing one means
    /// rebuilding every assembly that uses it. The color properties and the static color field are
    /// read at run time instead.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Returns the same literal on every call; the build label comes from this string and not
        /// from assembly metadata.
        /// </summary>
        static public String BuildVersion()
        {
            return "41B26";
        }

        //DP APP
        public const String kMinDSPFw = "3.1.26";                                           // Preset valid with current fw
        /// <summary>
        /// Samples per second, so one sample lasts 1/96000 s, about 10.4 microseconds.
        /// </summary>
        public const Int32 kSampleRate = 96000;                                             // Sample rate
        public const Double kSpeedOfSound = 346.95;                                         // Sound speed
        /// <summary>
        /// The three switch-on values describe the range 0..10 in steps of 1, which gives 11
        /// selectable settings.
        /// </summary>
        public const Int32 kSwitchOnVolumeMinTime = 0;                                      // Switch on volume force min time
        public const Int32 kSwitchOnVolumeMaxTime = 10;                                     // Switch on volume force max time
        public const Int32 kSwitchOnVolumeStepTime = 1;                                     // Switch on volume force step
        /// <summary>
        /// Both defaults sit inside their ranges below: -20 lies in -42..0 for the master volume
        /// and -5 in -15..0 for the sub volume. Changing a range without its default can leave the
        /// default outside it.
        /// </summary>
        public const Int32 kDefaultMasterVolume = -20;                                      // Default master volume
        public const Int32 kDefaultSubVolume = -5;                                          // Default sub volume
        public const Int32 kMinSubVolume = -15;                                             // Min sub volume
        public const Int32 kMaxSubVolume = 0;                                               // Max sub volume
        /// <summary>
        /// The maximum is declared before the minimum; code that clamps a frequency takes
        /// kMinFreqRange (16) as the lower bound and kMaxFreqRange (22050) as the upper.
        /// </summary>
        public const Int32 kMaxFreqRange = 22050;                                           // Max frequency
        public const Int32 kMinFreqRange = 16;                                              // Min frequency
        /// <summary>
        /// EQ gain spans -30..10, 40 units wide and not centred on zero, while output level spans
        /// -30..0. So a gain of +5 is valid for EQ but out of range for the output level.
        /// </summary>
        public const Int32 kMinEQGain = -30;                                                // Min eq value
        public const Int32 kMaxEQGain = 10;                                                 // Max eq value
        public const Int32 kMinOutlevelGain = -30;                                          // Min output level value
        public const Int32 kMaxOutlevelGain = 0;                                            // Max output level value
        public const Int32 kMinMasterVolume = -42;                                          // Min master volume value
        public const Int32 kMaxMasterVolume = 0;                                            // Max master volume value
        /// <summary>
        /// The attenuation limits span -12..6, 18 units; the offset value 6 equals
        /// kMaxAttenuationGain but is a separate constant.
        /// </summary>
        public const Int32 kMinAttenuationOffeset = 6;                                      // Min offset level for attenuation
        public const Int32 kMinAttenuationGain = -12;                                       // Min attenuation value 
        public const Int32 kMaxAttenuationGain = 6;                                         // Max attenuation value 
        /// <summary>
        /// Delta frequency spans -6..15, which is 22 integer values counting both ends.
        /// </summary>
        public const Int32 kMinDeltaFreq = -6;                                              // Min delta frequncy value 
        public const Int32 kMaxDeltaFreq = 15;                                              // Max delta frequncy value 
        /// <summary>
        /// Normal delay covers ticks 0..1299, 1300 values, and the free option narrows it to
        /// 0..229, 230 values. A delay above 229 set in normal mode therefore falls outside the
        /// free range.
        /// </summary>
        public const Int32 kMinDelayTick = 0;                                               // Min delay value in tick
        public const Int32 kMaxDelayTick = 1299;                                            // Max delay value in tick
        public const Int32 kMinFreeDelayTick = 0;                                           // Min delay value in tick when free option is selected
        public const Int32 kMaxFreeDelayTick = 229;                                         // Max delay value in tick when free option is selected
        /// <summary>
        /// The default 4.5 lies inside 1..15; these three limits are Double while the others are
        /// Int32, so Q checks compare floating-point values.
        /// </summary>
        public const Double kDefaultQFactor = 4.5;                                          // Default qFactore value for PEQ
        public const Double kMinQFactor = 1;                                                // Min qFactore value for PEQ
        public const Double kMaxQFactor = 15;                                               // Max qFactore value for PEQ
        /// <summary>
        /// There are 6 presets, and the two channel counts differ (8 and 6). kOutputCount below
        /// repeats the 8, and the per-channel keys Ch0..Ch7 cover that larger count.
        /// </summary>
        public const Int32 kNumberPresets = 6;                                              // Max number of presets
        public const Int32 k100x8NumberOutChannel = 8;                                      // Max number of ouput channel for IXVEVIK-100x8DSP
        public const Int32 kM18NumberOutChannel = 6;                                        // Max number of ouput channel for M18DSP    
        //MARK: HIDDEN
        //Query URLS
        public const String kVersionTrackerBase = "http://www.dspupdates.example/DSPCloud/EVDATIA_DSP_api/";
        /// <summary>
        /// These channel names are bare file names with no host part, unlike the two base constants
        /// around them.
        /// </summary>
        public const String kVersionTrackerChannel = "DALRELIO_ELTETO_win.php";
        public const String kVersionTrackerWiFiModuleChannel = "DALRELIO_ELTETO_WiFiModule.php";
        public const String kDSPVersionTrackerChannel = "device.php";
        /// <summary>
        /// Holds the same text as kVersionTrackerBase but is a separate constant, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public const String kBaseServerUrl = "http://www.dspupdates.example/DSPCloud/EVDATIA_DSP_api/";
        /// <summary>
        /// kAvatarFolderUrl ends with a slash, ready to have a file name appended; the two local
        /// folder names do not end with one.
        /// </summary>
        public const String kAvatarFolderUrl = "img/avatars/";
        public const String kAvatarLocalFolder = "avatars";
        public const String kFlagsLocalFolder = "Resources/flags";
        /// <summary>
        /// Each extension includes its leading dot, so it can be appended to or compared with a
        /// file name directly; .jpg and .jpeg are kept as separate values.
        /// </summary>
        public const String kJPGExtension = ".jpg";
        public const String kJPEGExtension = ".jpeg";
        public const String kPNGExtension = ".png";
        
        //Font size
        public const Int32 kTitleFontSize = 14;
        /// <summary>
        /// Button titles at 7 are the smallest size, below labels at 9 and titles at 14.
        /// </summary>
        public const Int32 kButtonTitleFontSize = 7;
        public const Int32 kLabelFontSize = 9;

        //Font
        public const String kFontFamily = "Sans-serif";

        //H style
        public const String kCheckmark = "✓";

        //AUTOSAVE
        public const Int32 kAutosaveInterval = 10;
        
        //Output count
        public const Int32 kOutputCount = 8;

        //Analog input count
        public const Int32 kAnalogInputCount = 6;
        
        //Product name
        public const String kProductName = "IXVEVIK-E80xDSP";
        public const String kELTETO_Name = "IXVEVIK-MELMEDEX";
        public const String kIXVEVIK_E802DSP_Name = "IXVEVIK-E802DSP";

        //MARK: macro definition
        public const String kTermPDF_DE = "http://www.dspupdates.example/WiDSP/help/de/widsp_DE.pdf";
        public const String kTermPDF_EN = "http://www.dspupdates.example/WiDSP/help/en/widsp_EN.pdf";
        public const String KeyI = "KEYI_PLACEHOLDER";
        public const String KeyII = "KEYII_PLACEHOLDER_00000000000000";
        /// <summary>
        /// Unlike the System.Windows.Media properties that follow, this is a System.Drawing.Color,
        /// for APIs that take the GDI+ color type. Its components match kLabelWhiteColor. It is an
        /// ordinary static field rather than a constant, so it can be reassigned at run time.
        /// </summary>
        public static System.Drawing.Color kBodeLabelWhiteColor = System.Drawing.Color.FromArgb(255, 222, 229, 236);
        /// <summary>
        /// Each expression-bodied property builds a new Color struct on every read, so a caller
        /// gets its own copy and cannot alter the shared value. Every color in this group uses
        /// alpha 255.
        /// </summary>
        public static Color kLabelWhiteColor => Color.FromArgb(255, 222, 229, 236); //For H style font color
        public static Color kLabelChannelSelectedColor => Color.FromArgb(255, 255, 243, 215); //For H style channel label color
        public static Color kLabelChannelNotSelectedColor => Color.FromArgb(255, 125, 137, 148); //For H style channel label color
        public static Color kLabelPresetSelectedColor => Color.FromArgb(255, 165, 179, 192);
        public static Color kLabelPresetNotSelectedColor => Color.FromArgb(255, 93, 104, 120);
        public static Color kGradientDarkColor => Color.FromArgb(255, 162, 100, 13); //For H style gradient label color
        public static Color kGradientLightColor => Color.FromArgb(255, 217, 169, 65); //For H style gradient label color
        public static Color kSelectedGradientColor => Color.FromArgb(255, 255, 10, 13);
        public static Color kBackgroundGradientColor1 => Color.FromArgb(255, 26, 26, 26); //First bacground color gradient
        public static Color kBackgroundGradientColor2 => Color.FromArgb(255, 24, 24, 24); //Second bacground color gradient
        public static Color kDisplayBackgroundGradientColor1 => Color.FromArgb(255, 15, 17, 19); //First background color display gradient
        public static Color kDisplayBackgroundGradientColor2 => Color.FromArgb(255, 24, 28, 33); //Second background color display gradient
        public static Color kDisplayBackgroundGradientColor3 => Color.FromArgb(255, 21, 24, 27); //Third background color display gradient

        //Colors palett example
        public static Color kEltarenColorLightBlue => Color.FromArgb(255,0,253,255);
        /// <summary>
        /// The palette follows the same pattern with alpha 255 throughout; the Day and Night pairs
        /// differ only in RGB, for example the waiting background is 100,100,100 by day and
        /// 50,50,50 by night.
        /// </summary>
        public static Color kEltarenColorLightBlueBorder => Color.FromArgb(255, 0, 100, 100);
        public static Color kEltarenColorFontDay => Color.FromArgb(255,1,1,1);
        public static Color kEltarenColorFontNight => Color.FromArgb(255,238,238,238);
        public static Color kEltarenColorButtonFont => Color.FromArgb(255,170,170,170);
        public static Color kEltarenColorFontActiviItem => Color.FromArgb(255,238,238,238);
        public static Color kEltarenColorFontNotActiviItem => Color.FromArgb(255,100,100,100);
        public static Color kEltarenColorBackgroundWaitingNight => Color.FromArgb(255, 50, 50, 50);
        public static Color kEltarenColorBackgroundWaitingDay => Color.FromArgb(255, 100, 100, 100);

        //MARK: HIDDEN DEVICE APP
        public const String kWiFiFirmwareMD5 = "kWiFiFirmwareMD5";
        public const String kIPAddress = "192.168.1.1";
        public const Int32 kPortNumber = 2001;
        /// <summary>
        /// Each key string repeats the name of the default it pairs with, minus the Key suffix;
        /// kIPAddressKey holds "kIPAddress". The key text is therefore distinct from the default
        /// values themselves.
        /// </summary>
        public const String kIPAddressKey = "kIPAddress";
        public const String kPortNumberKey = "kPortNumber";
        public const String kUpdateServerURLKey = "kUpdateServerURL";
        public const String kUpdateServerURL = "http://updates.example/DSPCloud/DSP_api/";
        public const String kWiFiSSIDRoot = "IXVEVIK-MELMEDEX";
        public const String kWiFiModuleAddressKey = "kWiFiModuleAddress";
        public const String kLastWiFiFirmware = "kLastWiFiFirmware";
        public const String kWiFiFirmwareName = "wSerivice.apw";
        /// <summary>
        /// There are four extensions, each with its leading dot; the folder names after them
        /// contain no path separators.
        /// </summary>
        public const String kSettingsFileExtention = ".dalrelio";
        public const String kSlotFormatExtention = ".apnpr";
        public const String kCultureFileExtention = ".apcl";
        public const String kCertificateFileExtention = ".alpcer";
        public const String kDocumentsFolderName = "Eltaren IXVEVIK-MELMEDEX";
        public const String kCertificatesFolderName = "Certificates";
        public const String kPresetFolderName = "Configurations";

        /// <summary>
        /// The numeric IDs equal these hex strings: 0x1D50 is 7504 and 0x5125 is 20773, so a change
        /// to one form has to be mirrored in the other.
        /// </summary>
        public const String kVendorIDString = "1D50";
        public const String kProductIDString = "5125";
        public const UInt32 kVendorID = 7504;
        public const UInt32 kProductID = 20773;

        /// <summary>
        /// In this block most keys hold their own identifier as text, which keeps them distinct
        /// from one another. The exceptions are the four DSP value keys below that use short
        /// lower-case words.
        /// </summary>
        public const String kDelayMeasuramentUnit = "kDelayMeasuramentUnit";
        public const String kDelayChannelList = "kDelayChannelList";
        public const String kGlobalChange = "kGlobalChange";
        public const String kLinkDeltaValue = "kLinkDeltaValue";
        public const String kMaskTail = "kMaskTail";
        /// <summary>
        /// Red, green and blue are stored under three separate keys rather than as one color value.
        /// </summary>
        public const String kRemoteControllerRedComponent = "kRemoteControllerRedComponent";
        public const String kRemoteControllerGreenComponent = "kRemoteControllerGreenComponent";
        public const String kRemoteControllerBlueComponent = "kRemoteControllerBlueComponent";

        /// <summary>
        /// Three remote input keys, numbered 0 to 2.
        /// </summary>
        public const String kRemoteControllerInput0 = "kRemoteControllerInput0";
        public const String kRemoteControllerInput1 = "kRemoteControllerInput1";
        public const String kRemoteControllerInput2 = "kRemoteControllerInput2";

        public const String kPublicOwnerId = "00000000000000000000000000000000";
        /// <summary>
        /// Only a lower bound is given for the autoswitch time.
        /// </summary>
        public const Int32 kDSPAutoswitchTimeMinValue = 5;
        /// <summary>
        /// Thresholds run 30..80 in steps of 10, giving six choices (30, 40, 50, 60, 70, 80). Since
        /// 80 - 30 = 50 is a whole multiple of the step, the maximum is reachable from the minimum.
        /// </summary>
        public const Int32 kDSPAutoremoteMinValueThreshold = 30;
        public const Int32 kDSPAutoremoteMaxValueThreshold = 80;
        public const Int32 kDSPAutoremoteThresholdStep = 10;
        /// <summary>
        /// Times run 1..5 in steps of 1, giving five choices.
        /// </summary>
        public const Int32 kDSPAutoremoteMinValueTime = 1;
        public const Int32 kDSPAutoremoteMaxValueTime = 5;
        public const Int32 kDSPAutoremoteTimeStep = 1;

        public const String kDSPAutoswitchTime = "kDSPAutoswitchTime";

        /// <summary>
        /// Autoremote settings come as an On and an Off pair, each with a threshold key and a time
        /// key.
        /// </summary>
        public const String kDSPAutoremoteOnMinThreshold = "kDSPAutoremoteOnMinThreshold";
        public const String kDSPAutoremoteOnMinTime = "kDSPAutoremoteOnMinTime";
        public const String kDSPAutoremoteOffMinThreshold = "kDSPAutoremoteOffMinThreshold";
        public const String kDSPAutoremoteOffMinTime = "kDSPAutoremoteOffMinTime";
        public const String kDSPAutoremoteEnabled = "kDSPAutoremoteEnabled";
        public const String kDSPRMSReadbackEnable = "kDSPRMSReadbackEnable";
        public const String kDSPOUTRMSReadbackEnable = "kDSPOUTRMSReadbackEnable";
        public const String kDSPRMSReadbackValues = "kDSPRMSReadbackValues";
        public const String kDSPRMSPowerReadbackValues = "kDSPRMSPowerReadbackValues";
        public const String kDSPInputClippingValues = "kDSPInputClippingValues";
        /// <summary>
        /// These four values repeat kOptionKeyMasterVolume, kOptionKeySubVolume,
        /// kOptionKeyInputIndex and kOptionKeySlot exactly. In one string-keyed dictionary, a DSP
        /// value and its matching option would therefore share an entry.
        /// </summary>
        public const String kDSPMasterVolumeValue = "masterVolume";
        public const String kDSPSubVolumeValue = "subVolume";
        public const String kDSPInputIndexValue = "inputIndex";
        public const String kDSPSlotIndexValue = "slot";
        public const String kDSPMutingValue = "kDSPMutingValue";
        /// <summary>
        /// Chip keys run from 0 to 3, four chips, for both clipping and temperature.
        /// </summary>
        public const String kDSPClippingChip0Value = "kDSPClippingChip0Value";
        public const String kDSPClippingChip1Value = "kDSPClippingChip1Value";
        public const String kDSPClippingChip2Value = "kDSPClippingChip2Value";
        public const String kDSPClippingChip3Value = "kDSPClippingChip3Value";
        public const String kDSPTempChip0Value = "kDSPTempChip0Value";
        public const String kDSPTempChip1Value = "kDSPTempChip1Value";
        public const String kDSPTempChip2Value = "kDSPTempChip2Value";
        public const String kDSPTempChip3Value = "kDSPTempChip3Value";

        /// <summary>
        /// Per-channel keys run from Ch0 to Ch7, eight entries, the same count as kOutputCount;
        /// adding channels means adding keys here.
        /// </summary>
        public const String kDSPSpeakerStatusCh0Value = "kDSPSpeakerStatusCh0Value";
        public const String kDSPSpeakerStatusCh1Value = "kDSPSpeakerStatusCh1Value";
        public const String kDSPSpeakerStatusCh2Value = "kDSPSpeakerStatusCh2Value";
        public const String kDSPSpeakerStatusCh3Value = "kDSPSpeakerStatusCh3Value";
        public const String kDSPSpeakerStatusCh4Value = "kDSPSpeakerStatusCh4Value";
        public const String kDSPSpeakerStatusCh5Value = "kDSPSpeakerStatusCh5Value";
        public const String kDSPSpeakerStatusCh6Value = "kDSPSpeakerStatusCh6Value";
        public const String kDSPSpeakerStatusCh7Value = "kDSPSpeakerStatusCh7Value";
        public const String kDSPTempBoardValue = "kDSPTempBoardValue";
        public const String kDSPBatteryValue = "kDSPBatteryValue";
        public const String kDSPPowerProtection = "kDSPPowerProtection";
        public const String kDSPTemperatureProtection = "kDSPTemperatureProtection";
        
        /// <summary>
        /// The short keys follow the same Ch0..Ch7 numbering as the speaker status keys.
        /// </summary>
        public const String kDSPShortCh0Value = "kDSPShortCh0Value";
        public const String kDSPShortCh1Value = "kDSPShortCh1Value";
        public const String kDSPShortCh2Value = "kDSPShortCh2Value";
        public const String kDSPShortCh3Value = "kDSPShortCh3Value";
        public const String kDSPShortCh4Value = "kDSPShortCh4Value";
        public const String kDSPShortCh5Value = "kDSPShortCh5Value";
        public const String kDSPShortCh6Value = "kDSPShortCh6Value";
        public const String kDSPShortCh7Value = "kDSPShortCh7Value";
        
        /// <summary>
        /// 255 is the largest value a Byte can hold, but the constant is typed Int32 and needs a
        /// cast wherever a Byte is stored.
        /// </summary>
        public const Int32 kRemoteInputNotUsed = 255;
        /// <summary>
        /// Writes param_dec into param_hex[0..3] as a 32-bit signed fixed-point number with 24
        /// fraction bits, most significant byte first. param_hex must have at least four elements
        /// and is filled in place. Example: 0.5 gives 0x00800000, bytes 00 80 00 00; -1.0 gives
        /// 0xFF000000 in two's complement, bytes FF 00 00 00.
        /// </summary>
        public static void To523(Double param_dec, Byte[] param_hex)
        {
           // Multiplying by 2^24 moves the fraction into the integer part, and the cast to long
           // drops what remains toward zero. So 0.1 becomes 1677721 (0x00199999) rather than being
           // rounded up.
           long value = (long)(param_dec * 1.6777216e7 /* 2^24 */);

           // Only the low 32 bits of value are kept, so inputs at or above 128, or below -128,
           // wrap around; 128.0 gives 0x80000000, which reads back as -128.
           param_hex[3] = (byte)((value >> 0) & 0xff);
           param_hex[2] = (byte)((value >> 8) & 0xff);
           param_hex[1] = (byte)((value >> 16) & 0xff);
           param_hex[0] = (byte)((value >> 24) & 0xff);
        }
 
        //Constant defined in the protocol definition
        public const Byte kPreambleFirstPart = 0xAA;
        /// <summary>
        /// The two preamble bytes are 0xAA then 0x55, each the bitwise complement of the other
        /// (10101010 and 01010101).
        /// </summary>
        public const Byte kPreambleSecondPart = 0x55;
        /// <summary>
        /// kFirstCommandMask, kCommandMaskIDGet and kFWVersionCommand all equal zero, so their
        /// value alone does not tell them apart.
        /// </summary>
        public const Byte kFirstCommandMask = 0;
        public const Byte kCommandMaskIDGet = 0x00;
        public const Byte kCommandMaskIDSet = 0x01;
        public const Byte kDataFromDSPMaskID = 0xF0;
        /// <summary>
        /// These codes mix hex and decimal literals: 26 is 0x1A, 34 is 0x22 (one below the volume
        /// code 0x23), 128 is 0x80 and 136 is 0x88. All fit in one byte and no two of the ten codes
        /// are equal.
        /// </summary>
        public const Byte kDataFromDSPRMSReadback = 0x0A;
        public const Byte kDataFromDSPInputClipping = 0x0B;
        public const Byte kDataFromDSPOUTRMSReadback = 26;
        public const Byte kDataFromDSPInputChange = 0x10;
        public const Byte kDataFromDSPVolumeChange = 0x23;
        public const Byte kDataFromDSPPresetChange = 0x3;
        public const Byte kDataFromDSPMutingChange = 34;
        public const Byte kDataFromDSPChipStatusChange = 128;
        public const Byte kDataFromDSPBatteryTempStatusChange = 136;

        public const Byte kFWVersionCommand = 0x00;
        /// <summary>
        /// 0xFF is the keep-alive code; kCommandAttemps gives a retry count of 10.
        /// </summary>
        public const Byte kKeepAliveCommand = 0xFF;
        public const Int32 kCommandAttemps = 10;
        /// <summary>
        /// kDSPCustomerID and kDSPProductPDPE802 share the value 0x02, so a bare 2 does not
        /// identify which one is meant.
        /// </summary>
        public const Byte kDSPCustomerID = 0x02;
        public const Byte kDSPProductPDPE800 = 0x01;
        public const Byte kDSPProductPDPE802 = 0x02;
        
        /// <summary>
        /// Both are Byte values, and the warning at 70 comes before the alert at 80; a two-stage
        /// check depends on keeping warning below alert.
        /// </summary>
        public const Byte kTemperatureWarningTreshold = 70;
        public const Byte kTemperatureAlertTreshold = 80;

        /// <summary>
        /// These keys are used inside preset data. Several share their text with option keys below
        /// (bypass, delay, gain, phase, slope, type, value, configuration). kPresetAttenuationsKey
        /// ("attenuetions") and kPresetOutputKey ("ouput") differ from kOptionKeyAttenuations and
        /// kOptionKeyOutput, so reading and writing must use the same constant.
        /// </summary>
        public const String kPresetAliasKey = "alias";
        public const String kPresetAttenuationsKey = "attenuetions";
        public const String kPresetAuthorKey = "author";
        public const String kPresetButtonKey = "button";
        public const String kPresetBypassKey = "bypass";
        public const String kPresetBypassEqsKey = "bypassEQs";
        public const String kPresetBypassDelayKey = "bypassDelay";
        public const String kPresetChannelsKey = "channels";
        public const String kPresetConfigurationKey = "configuration";
        public const String kPresetCutOffKey = "cutoff";
        public const String kPresetDelayKey = "delay";
        public const String kPresetDeltaKey = "delta";
        public const String kPresetDescriptionKey = "description";
        public const String kPresetEQsKey = "eqs";
        public const String kPresetFreeKey = "free";
        public const String kPresetGainKey = "gain";
        public const String kPresetHPFKey = "hpf";
        public const String kPresetIDKey = "id";
        public const String kPresetInfoKey = "info";
        public const String kPresetInputsKey = "inputs";
        public const String kPresetIsPrivateKey = "isPrivate";
        public const String kPresetLPFKey = "lpf";
        public const String kPresetMutingKey = "muting";
        public const String kPresetPhaseKey = "phase";
        public const String kPresetQKey = "q";
        public const String kPresetOutputKey = "ouput";
        public const String kPresetOutputLevelKey = "outlevel";
        public const String kPresetOwnerIdKey = "ownerId";
        public const String kPresetOwnerNameKey = "ownerName";
        public const String kPresetOwnerCompanyKey = "ownerCompany";
        public const String kPresetRoutingKey = "routing";
        public const String kPresetUSBRoutingKey = "usbRouting";
        public const String kPresetToslinkRoutingKey = "toslinkRouting";
        public const String kPresetSlopeKey = "slope";
        public const String kPresetTitleKey = "title";
        public const String kPresetTypeKey = "type";
        public const String kPresetUsernameKey = "username";
        public const String kPresetValueKey = "value";

        public const String kBodeMask = "kBodeMask";
        public const String kTypeChange = "typeChange";

        /// <summary>
        /// These keys are lower camel case words; kOptionKeyConfiguration and
        /// kPresetConfigurationKey share the text "configuration".
        /// </summary>
        public const String kOptionKeyAttenuations = "attenuations";
        public const String kOptionKeyBench = "bench";
        public const String kOptionKeyButton = "button";
        public const String kOptionKeyButtonTitle = "buttonTitle";
        public const String kOptionKeyBypass = "bypass";
        public const String kOptionKeyChannel = "channel";
        public const String kOptionKeyChannelMask = "channelMask";
        public const String kOptionKeyChannelsNewValue = "channelsNewValue";
        public const String kOptionKeyCoefficients = "coeffs";
        public const String kOptionKeyConfiguration = "configuration";
        public const String kOptionKeyDelay = "delay";
        public const String kOptionKeyDelta = "delta";
        public const String kOptionKeyDeltaStep = "deltaStep";
        public const String kOptionKeyDspData = "dspData";
        public const String kOptionKeyEq = "eq";
        public const String kOptionKeyEnabled = "enabled";
        public const String kOptionKeyFc = "fc";
        public const String kOptionKeyFcValue = "fcValue";
        public const String kOptionKeyGain = "gain";
        public const String kOptionKeyGainStep = "gainStep";
        public const String kOptionKeyGainToSend = "gainToSend";
        public const String kOptionKeyFilter = "filter";
        public const String kOptionKeyFrequency = "freq";
        public const String kOptionKeyHeaderCh = "headerCh";
        public const String kOptionKeyHalfBands = "halfBands";
        public const String kOptionKeyInChannel = "inChannel";
        public const String kOptionKeyInput = "input";
        public const String kOptionKeyInputIndex = "inputIndex";
        public const String kOptionKeyInputs = "inputs";
        /// <summary>
        /// The value contains an upper-case E mid-word, and string lookups are case-sensitive by
        /// default, so callers should use this constant rather than retyping the word.
        /// </summary>
        public const String kOptionIsFromRemote = "isFromREmote";
        public const String kOptionKeyJsonConf = "jsonConf";
        public const String kOptionKeyMasterVolume = "masterVolume";
        public const String kOptionKeyMasterVolumeLock = "masterVolumeLock";
        public const String kOptionKeyMute = "mute";
        public const String kOptionKeyMuteMask = "muteMask";
        public const String kOptionKeyNumberSlot = "numberSlot";
        public const String kOptionKeyNotApplyToAll = "notApplyToAll";
        public const String kOptionKeyNotRemove = "notRemove";
        public const String kOptionKeyOutChannel = "outChannel";
        public const String kOptionKeyOffDelay = "offDelay";
        public const String kOptionKeyOffTime = "offTime";
        public const String kOptionKeyOffThreshold = "offThreshold";
        public const String kOptionKeyOnDelay = "onDelay";
        public const String kOptionKeyOnTime = "onTime";
        public const String kOptionKeyOnThreshold = "onThreshold";
        public const String kOptionKeyOutput = "output";
        public const String kOptionKeyPhase = "phase";
        public const String kOptionKeyQFactor = "qFactor";
        public const String kOptionKeyQFactorStep = "qFactorStep";
        public const String kOptionKeySetup = "setup";
        public const String kOptionKeySetupButton = "setupButton";
        public const String kOptionKeySetupId = "setupId";
        public const String kOptionKeySetupNotes = "setupNotes";
        public const String kOptionKeySetupTitle = "setupTitle";
        public const String kOptionKeySlope = "slope";
        public const String kOptionKeySlopeValue = "slopeValue";
        public const String kOptionKeySlot = "slot";
        public const String kOptionKeySlotButton = "slotButton";
        public const String kOptionKeySubVolume = "subVolume";
        public const String kOptionKeySubVolumeLock = "subVolumeLock";
        public const String kOptionKeyType = "type";
        public const String kOptionKeyUpdateSlider = "updateSlider";
        public const String kOptionKeyValue = "value";

        //Custom types
        public const String kBarcodeValue = "kBarcodeValue";

    }
}
