/*
 * Holds the Wi-Fi module's shared vocabulary: firmware and local-firmware states, client or
 * access-point mode, encryption and channel. It also declares three events that carry the
 * WiFiModule that changed. Two callback interfaces report a cloud firmware download and a firmware
 * update, each with start, progress, finish and error calls.
 */
namespace DaldeLor.Logic
{
    public enum WifiFWStatus
    {
        /// <summary>
        /// No explicit numbers, so these run 0 to 4 in declaration order.
        /// </summary>
        WifiFWStatusNone,
        WifiFWStatusToUpdate,
        WifiFWStatusNewAvailableOnCloud,
        WifiFWStatusWaitingForUpdate,
        WifiFWStatusUpdated
    }

    public enum WiFiLocalFWStatus
    {
        WiFiLocalFWNone,
        WiFiLocalFWAvailableButNotDownloaded,
        WiFiLocalFWUpdated,

        // Front-end name of the same value.
        WiFiLocalFWStatusOlder = WiFiLocalFWAvailableButNotDownloaded
    }

    public enum WiFiMode
    {
        WiFiModeClient,
        WiFiModeAccessPoint
    }

    // The settings page casts its selector index (none, psk, psk2).
    public enum WiFiEncryption
    {
        WiFiEncryptionOpen = 0,
        WiFiEncryptionWPA = 1,
        WiFiEncryptionWPA2 = 2,
        /// <summary>
        /// Aliases share their numbers, so Enum.ToString may return either name for these values.
        /// </summary>
        none = WiFiEncryptionOpen,
        psk = WiFiEncryptionWPA,
        psk2 = WiFiEncryptionWPA2
    }

    // The number is the channel the module's settings carry; 0 is automatic.
    public enum WiFiChannel
    {
        WiFiChannelAuto = 0,
        /// <summary>
        /// Each member equals its channel number, so a channel cast from the settings value lands
        /// on its member, and 0 lands on WiFiChannelAuto.
        /// </summary>
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
        Channel5 = 5,
        Channel6 = 6,
        Channel7 = 7,
        Channel8 = 8,
        Channel9 = 9,
        Channel10 = 10,
        Channel11 = 11,
        auto = WiFiChannelAuto
    }

    public delegate void WifiFWStatusDidChengeEvent(WiFiModule module);

    public delegate void WifiFWSettingsDidChengeEvent(WiFiModule module);

    public delegate void WifiLocalFWStatusDidChengeEvent(WiFiModule module);

    public interface WiFiCloudDownloadProtocol
    {
        void wifiCloudDidStartDownload();
        /// <summary>
        /// Progress comes as two counts, bytes so far out of total.
        /// </summary>
        void wifiCloudDidDownload(long bytes, long total);
        void wifiCloudDidFinishDownload();
        void wifiCloudDidError(string msgError);
    }

    public interface WiFiUpdateProgressInterface
    {
        void wifiUpdateDidStart();
        void wifiUpdateDidProgress(string progressString);
        void wifiUpdateDidFinish();
        void wifiUpdateDidError(string msgError);
    }
}
