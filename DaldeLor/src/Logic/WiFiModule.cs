/*
 * Monitors a WiFi module reached over HTTP, reads and writes its settings, and manages firmware
 * for it: it checks a server for newer releases, downloads and stores an encrypted copy locally,
 * and uploads that copy to the module. The shared instance from SharedModule starts a 20-second
 * timer whose handler polls the module's /wifi endpoint, caches the parsed settings and decides
 * the connection state from the SSID. A change to connected triggers background version and MAC
 * lookups. Long operations run on their own threads and report through three events and two
 * listener lists. The stored firmware version and its MD5 persist in DSPGeneralSettings, and a
 * one-second countdown after an upload or settings save signals completion.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security;
using System.Web;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = System.Windows.Forms.MessageBoxButtons;
using MessageBoxImage = System.Windows.Forms.MessageBoxIcon;
using MessageBoxResult = System.Windows.Forms.DialogResult;
using System.Collections;
using System.Text;
using System.Globalization;

using DaldeLor.Help;
using DaldeLor.VersionTracker;
using PelriLor.Help;
using System.Web.Script.Serialization;
using Timer = System.Timers.Timer;
using TimersElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace DaldeLor.Logic
{
    public class WiFiModule
    {

        #region Static Variable
        private static WiFiModule instance = null;
        #endregion


        #region New Shared
        public static WiFiModule SharedModule()
        {
            if (instance == null)
                instance = new WiFiModule();
            return instance;
        }
        #endregion


        public event WifiFWStatusDidChengeEvent statusEvent;
        public event WifiFWSettingsDidChengeEvent settingsEvent;
        public event WifiLocalFWStatusDidChengeEvent statusLocalFwEvent;
        /// <summary>
        /// Entries are cast to WiFiCloudDownloadProtocol in each notifying foreach, so an entry of
        /// any other type throws when a download event is reported.
        /// </summary>
        public ArrayList donwloadInterfaceList = new ArrayList();
        /// <summary>
        /// Entries are cast to WiFiUpdateProgressInterface; they receive start, countdown, finish
        /// and error callbacks from the upload, settings and remote-check work.
        /// </summary>
        public ArrayList updateInterfaceList = new ArrayList();


        #region Internal Variable
        /// <summary>
        /// Set by grabFWVersion from comparing the module's firmware with the local and remote
        /// versions; set back to None when the module's WiFi is lost.
        /// </summary>
        private WifiFWStatus moduleStatus = WifiFWStatus.WifiFWStatusNone;
        /// <summary>
        /// Whether the locally stored firmware file matches the newest remote release; set by the
        /// remote check and after a successful download and save.
        /// </summary>
        private WiFiLocalFWStatus localFWStatus = WiFiLocalFWStatus.WiFiLocalFWNone;
        private bool fwInDownload = false;
        /// <summary>
        /// Module firmware version from /ver. It is null until fetched and reset to null on
        /// disconnect or on a failed fetch; together with address being null, this lets the next
        /// connect start the lookups again.
        /// </summary>
        private string version = null;
        private VTVersion remoteFWVersion = null;
        /// <summary>
        /// MAC address from /mac, with the same null rules as version.
        /// </summary>
        private string address = null;
        /// <summary>
        /// Last JSON object parsed from the module's /wifi reply. It is null when the module is
        /// deemed unreachable, and every getWiFi getter then returns its default.
        /// </summary>
        private Dictionary<string, object> wifiSettings = null;

        /// <summary>
        /// Seconds left in the countdown after an upload or settings save; decremented once per
        /// refreshTimer tick.
        /// </summary>
        private int countDown;

        /// <summary>
        /// Consecutive tolerated poll failures. With 2, the counter goes 0 to 1 to 2 on the first
        /// two failures, and the third consecutive failure clears the connection state.
        /// </summary>
        private const int maxConnectionAttemps = 2;

        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, so polls run off the
        /// thread that created the module.
        /// </summary>
        private Timer connectionTimer;


        /// <summary>
        /// One-second ticker created for each upload or settings save and dropped when countDown
        /// reaches 0.
        /// </summary>
        private Timer refreshTimer;
        #endregion



        #region Initialization
        public WiFiModule()
        {       
         
            // Polls every 20000 ms; the handler is the same routine checkWiFiConnection calls
            // directly.
            connectionTimer = new Timer();
            connectionTimer.Elapsed += new ElapsedEventHandler(routineModuleConnectedToDSPWiFi);
            connectionTimer.Interval = 20000;
            

            // Starting the timer only enables it, and the first tick comes one interval later, so
            // the synchronous poll below covers the gap.
            Thread tConnectionStatusChngeStart = new Thread(StartConnectionTimer);
            tConnectionStatusChngeStart.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            tConnectionStatusChngeStart.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            tConnectionStatusChngeStart.Name = "TRD-ModuleConnectedToDSPWiFi";
            tConnectionStatusChngeStart.IsBackground = true;
            tConnectionStatusChngeStart.Start();

            // This first poll runs on the constructing thread; with an unreachable module it
            // blocks until the 5-second request timeout or an earlier network error.
            checkWiFiConnection();
            
        }
        #endregion


        #region Public Method
        public WifiFWStatus ModuleStatus
        {
            get
            {
                return moduleStatus;
            }
        }

        public WiFiLocalFWStatus LocalFWStatus
        {
            get
            {
                return localFWStatus;
            }
        }

        public bool IsFwInDownload
        {
            get
            {
                return fwInDownload;
            }
        }

        public string getModuleVersion()
        {
            return version;
        }

        public string getModuleMACAddress()
        {
            return address;
        }

        public string getModuleIPAddress()
        {
            string moduleAddress = DSPGeneralSettings.GetInstance().stringForKey(Constants.kWiFiModuleAddressKey, null);
            if (!string.IsNullOrEmpty(moduleAddress))
                return moduleAddress;
            IPAddress add = getIPAddress();
            if (add != null)
            {
                IPAddress mask = getSubnetMask(add);
                byte[] address = add.GetAddressBytes();
                byte[] networkMask = mask.GetAddressBytes();
                int[] moduleOctets = new int[4];
                moduleOctets[0] = address[0] & networkMask[0];
                moduleOctets[1] = address[1] & networkMask[1];
                moduleOctets[2] = address[2] & networkMask[2];
                // The fourth octet is not masked; it is 1 whatever the mask is.
                moduleOctets[3] = 1;
                string value = "";
                for (int i = 0; i < moduleOctets.Length; i++)
                {
                    int num = moduleOctets[i];
                    value = value + num.ToString();
                    if (i < 3)
                        value = value + ".";
                }
                return value;
            }
            return null;
        }

        public string getWiFiSSID()
        {
            if (wifiSettings == null)
                return "";
            else
                if (wifiSettings.ContainsKey("ssid"))
                    return (string)wifiSettings["ssid"];
                else
                    return "";
        }

        /// <summary>
        /// With no settings read, this reports Client. When settings exist without a mode key it
        /// reports AccessPoint, and only the exact value ap maps to AccessPoint.
        /// </summary>
        public WiFiMode getWiFiMode()
        {
            if (wifiSettings == null)
                return WiFiMode.WiFiModeClient;
            else
                if (!wifiSettings.ContainsKey("mode"))
                    return WiFiMode.WiFiModeAccessPoint;
                else
                    return ((string)wifiSettings["mode"]).Equals("ap") ? WiFiMode.WiFiModeAccessPoint : WiFiMode.WiFiModeClient;
        }

        /// <summary>
        /// psk maps to WPA and psk2 to WPA2; any other value, a missing key or missing settings
        /// gives Open.
        /// </summary>
        public WiFiEncryption getWiFiEncryption()
        {
            if (wifiSettings == null)
                return WiFiEncryption.WiFiEncryptionOpen;
            else
                if (!wifiSettings.ContainsKey("encryption"))
                    return WiFiEncryption.WiFiEncryptionOpen;
                else
                    if (((string)wifiSettings["encryption"]).Equals("psk"))
                    return WiFiEncryption.WiFiEncryptionWPA;
                else
                        if (((string)wifiSettings["encryption"]).Equals("psk2"))
                        return WiFiEncryption.WiFiEncryptionWPA2;
                    else
                        return WiFiEncryption.WiFiEncryptionOpen;
        }

        public string getWiFiKey()
        {
            if (wifiSettings == null)
                return "";
            else
                if (!wifiSettings.ContainsKey("key"))
                return "";
            else
                return (string)wifiSettings["key"];
        }

        /// <summary>
        /// A missing, empty or auto value gives Auto. Otherwise the string is parsed as an integer
        /// and cast, so 6 becomes WiFiChannel value 6, while a non-numeric string throws
        /// FormatException to the caller.
        /// </summary>
        public WiFiChannel getWiFiChannel()
        {
            if (wifiSettings == null)
                return WiFiChannel.WiFiChannelAuto;
            else
            {
                if (!wifiSettings.ContainsKey("channel"))
                    return WiFiChannel.WiFiChannelAuto;
                if (((string)wifiSettings["channel"]).Equals("auto"))
                    return WiFiChannel.WiFiChannelAuto;
                if (((string)wifiSettings["channel"]).Length == 0)
                    return WiFiChannel.WiFiChannelAuto;

                return (WiFiChannel)int.Parse((string)wifiSettings["channel"]);
            }
        }

        /// <summary>
        /// Version recorded for the stored firmware file, or 0.0 when never set or after
        /// checkLocalFirmware has reset it.
        /// </summary>
        public string stringLocalFWVersion()
        {
            return DSPGeneralSettings.GetInstance().stringForKey("kLastWiFiFirmware", "0.0");
        }

        /// <summary>
        /// Null until a remote check has returned a release.
        /// </summary>
        public string stringRemoteFWVersion()
        {
            if (remoteFWVersion != null)
                return remoteFWVersion.versionString;

            return null;
        }

        /// <summary>
        /// Runs one poll on the calling thread; the handler ignores the null timer arguments.
        /// </summary>
        public void checkWiFiConnection()
        {
            routineModuleConnectedToDSPWiFi(null, null);
        }

        /// <summary>
        /// Check remote update from internet
        /// </summary>
        public void checkRemoteFirmware()
        {
            // The local check runs first, on this thread, so the stored version is validated or
            // reset to 0.0 before the worker compares it with the server's.
            checkLocalFirmware();
            Thread tCheckRemote = new Thread(() => startCheckRemoteFirmware());
            tCheckRemote.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            tCheckRemote.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            tCheckRemote.Start();
        }

        /// <summary>
        /// Download last version from internet
        /// </summary>
        public void downloadLasteVersion()
        {
            // Needs a prior successful checkRemoteFirmware, because remoteFWVersion supplies both
            // the URL here and the version recorded on completion.
            Console.WriteLine("Download cloud fw " + remoteFWVersion.instalURL);
            foreach (WiFiCloudDownloadProtocol l in donwloadInterfaceList)
                l.wifiCloudDidStartDownload();
            WebClient client = new WebClient();
            client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(Client_DownloadDataCompleted);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
            // Returns at once; progress and completion arrive through the two handlers below.
            client.DownloadDataAsync(new Uri(remoteFWVersion.instalURL));
        }

        /// <summary>
        /// Forwards raw byte counts; WebClient reports TotalBytesToReceive as -1 when the server
        /// sends no length.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            foreach (WiFiCloudDownloadProtocol l in donwloadInterfaceList)
                l.wifiCloudDidDownload(e.BytesReceived, e.TotalBytesToReceive);
        }

        private void Client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // On success the bytes are encrypted and saved. Only a successful save marks the local
            // firmware Updated and records the remote version as the local one. Listeners get
            // wifiCloudDidFinishDownload whether or not the save worked.
            if (e.Error == null)
            {
                Byte[] data = e.Result;
                if (saveFirmwareData(data))
                {
                    localFWStatus = WiFiLocalFWStatus.WiFiLocalFWUpdated;
                    DSPGeneralSettings.GetInstance().setStringForKey("kLastWiFiFirmware", remoteFWVersion.versionString);
                    notifyLocalFwStatusDidChange();
                    Console.WriteLine("TUTTO OK");
                }
                else
                {
                    Console.WriteLine("Errore salvataggio");
                }

                foreach (WiFiCloudDownloadProtocol l in donwloadInterfaceList)
                    l.wifiCloudDidFinishDownload();
            }
            else
            {
                // On a transfer error only the message is passed on; the local status and stored
                // version stay as they were.
                foreach (WiFiCloudDownloadProtocol l in donwloadInterfaceList)
                    l.wifiCloudDidError(e.Error.Message);
            }
        }

        /// <summary>
        /// Cancel the last version download from internet
        /// </summary>
        public void cancelLastVersionDownload()
        {

        }

        /// <summary>
        /// Update WiFi Module with lastest version avaible in app
        /// </summary>
        public void updateWiFiFW()
        {
            // Start thread
            Thread tUpdate = new Thread(() => startUpdateWiFiFW());
            // The worker gets the app's culture, so localized strings and number formatting on it
            // match the rest of the app.
            tUpdate.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            tUpdate.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            tUpdate.Start();
        }

        /// <summary>
        /// Save wifi settings to the module
        /// </summary>
        /// <param name="settings"></param>
        public void saveWiFiSettings(Dictionary<string, object> settings)
        {
            // The lambda captures the dictionary and reads it later on the worker, so changes the
            // caller makes after this call can show up in the request.
            Thread tSettings = new Thread(() => startWifiSettingsUpdate(settings));
            tSettings.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            tSettings.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            tSettings.Start();
        }

        #endregion


        #region Private Methods
        private string getFirmwarePath()
        {
            // Firmware lives in a fixed subfolder of the user's Personal folder, which is created
            // on first use; the returned path is the folder, not the file.
            string myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String dirPath = System.IO.Path.Combine(myDocsPath.ToString(), "Eltaren IXVEVIK-MELMEDEX");

            bool isExists = System.IO.Directory.Exists(dirPath);
            if (!isExists)
            {
                System.IO.Directory.CreateDirectory(dirPath);
                isExists = System.IO.File.Exists(dirPath);
            }
            return dirPath;
        }

        /// <summary>
        /// Ceck local FW MD5 and status
        /// </summary>
        private void checkLocalFirmware()
        {
            // Checks the stored firmware file against the version and MD5 recorded in settings. If
            // either setting is missing, nothing happens. If the file is gone, cannot be read or
            // decrypted, or its decrypted content has a different MD5, both settings are reset, so
            // the version reads 0.0 and the next remote check treats any server release above 0.0
            // as newer.
            string localVersion = DSPGeneralSettings.GetInstance().stringForKey("kLastWiFiFirmware", null);
            string localMD5 = DSPGeneralSettings.GetInstance().stringForKey("kWiFiFirmwareMD5", null);

            if (localVersion == null || localMD5 == null)
                return;

            string savePath = System.IO.Path.Combine(getFirmwarePath(), "wSerivice.apw");
            try
            {
                if (!File.Exists(savePath))
                {
                    DSPGeneralSettings.GetInstance().setStringForKey("kLastWiFiFirmware", "0.0");
                    DSPGeneralSettings.GetInstance().setStringForKey("kWiFiFirmwareMD5", "");
                    return;
                }

                // Read and decrypt data
                var data = File.ReadAllBytes(savePath);
                // Uses the same key and IV as saveFirmwareData and startUpdateWiFiFW; all three
                // must agree or decryption fails or yields different bytes.
                Byte[] ENCKey = Encoding.ASCII.GetBytes("ENC_KEY_PLACEHLD");
                Byte[] ENCIV = Encoding.ASCII.GetBytes("ENC_IV_PLACEHOLDER_0000000000000");
                // The hash is taken over the decrypted bytes, which matches saveFirmwareData
                // hashing the plain data before encrypting it.
                var deData = BinaryEncDec.Decrypt(data, ENCIV, ENCKey);


                MD5 md5 = MD5.Create();
                var hash = md5.ComputeHash(deData);
                // BitConverter.ToString gives uppercase hex pairs joined by hyphens, such as
                // 3F-A0-…; both sides use this format, so an exact string comparison is enough.
                string fileMD5 = BitConverter.ToString(hash);
                if (!fileMD5.Equals(localMD5))
                {
                    // Reset settings
                    DSPGeneralSettings.GetInstance().setStringForKey("kLastWiFiFirmware", "0.0");
                    DSPGeneralSettings.GetInstance().setStringForKey("kWiFiFirmwareMD5", "");
                }
            }
            catch (Exception e)
            {

                // Reset settings
                DSPGeneralSettings.GetInstance().setStringForKey("kLastWiFiFirmware", "0.0");
                DSPGeneralSettings.GetInstance().setStringForKey("kWiFiFirmwareMD5", "");
                Console.WriteLine("RESETTO IL LOCAL FW " + e.ToString());
            }
        }

        /// <summary>
        /// Save firmware in the file system
        /// </summary>
        /// <param name="data">Firmware data</param>
        private Boolean saveFirmwareData(Byte[] data)
        {
            // Hashes the plain firmware, encrypts it and writes only the ciphertext to disk. The
            // caller records the version only when this returns true.
            MD5 md5 = MD5.Create();
            var hash = md5.ComputeHash(data);
            string fileMD5 = BitConverter.ToString(hash);

            Byte[] ENCKey = Encoding.ASCII.GetBytes("ENC_KEY_PLACEHLD");
            Byte[] ENCIV = Encoding.ASCII.GetBytes("ENC_IV_PLACEHOLDER_0000000000000");

            var cryptedData = BinaryEncDec.Encrypt(data, ENCIV, ENCKey);

            // store
            DSPGeneralSettings.GetInstance().setStringForKey("kWiFiFirmwareMD5", fileMD5);
            // The MD5 setting is written before the file; if the write then fails, the next
            // checkLocalFirmware finds a mismatch or a missing file and resets both settings.
            string savePath = System.IO.Path.Combine(getFirmwarePath(), "wSerivice.apw");
            try
            {
                // File.Create replaces any existing file of that name; the buffer size is set to
                // the data length.
                FileStream fs = File.Create(savePath, cryptedData.Length, FileOptions.None);
                BinaryWriter writer = new BinaryWriter(fs);
                writer.Write(cryptedData, 0, cryptedData.Length);
                writer.Close();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Check remote version and the state of the local FW
        /// </summary>
        private void startCheckRemoteFirmware()
        {
            try
            {
                // Fetches the newest release descriptor from the configured update server, falling
                // back to the default URL constant; a null result is reported to the user as no
                // internet connection.
                remoteFWVersion = VTVersion.LastestRemoteVersion("DALRELIO_ELTETO_WiFiModule.php", DSPGeneralSettings.GetInstance().stringForKey(Constants.kUpdateServerURLKey, Constants.kUpdateServerURL));
                if (remoteFWVersion != null)
                {
                    string local = DSPGeneralSettings.GetInstance().stringForKey("kLastWiFiFirmware", "0.0");
                    string remote = remoteFWVersion.versionString;
                    // System.Version needs two to four numeric parts, so a string such as 2 or 1.a
                    // throws here; the catch then reports the message to update listeners.
                    Version vLocal = new Version(local);
                    Version vremote = new Version(remote);

                    // Parts are compared as integers, so local 1.2 against remote 1.10 counts as
                    // an update, since 10 > 2.
                    if (vremote.CompareTo(vLocal) > 0)
                    {
                        localFWStatus = WiFiLocalFWStatus.WiFiLocalFWAvailableButNotDownloaded;
                    }
                    else
                    {
                        localFWStatus = WiFiLocalFWStatus.WiFiLocalFWUpdated;

                        // The message box is shown from this worker and blocks it until dismissed,
                        // so the local-status event below fires only afterwards.
                        string messageBoxText = LocalizerStrings.LocalizeString("No new firmware available", "New new firmware available");
                        MessageBoxButton btnMessageBox = MessageBoxButton.OK;
                        MessageBoxImage icnMessageBox = MessageBoxImage.Exclamation;
                        MessageBoxResult rsltMessageBox = MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), btnMessageBox, icnMessageBox);
                    }
                    // Raised for both outcomes so listeners can refresh the local firmware status.
                    notifyLocalFwStatusDidChange();
                }
                else
                {
                    Console.WriteLine("no remote");
                    string messageBoxText = LocalizerStrings.LocalizeString("No internet connection", "No internet connection");
                    MessageBoxButton btnMessageBox = MessageBoxButton.OK;
                    MessageBoxImage icnMessageBox = MessageBoxImage.Hand;
                    MessageBoxResult rsltMessageBox = MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), btnMessageBox, icnMessageBox);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                foreach (WiFiUpdateProgressInterface l in updateInterfaceList)
                    l.wifiUpdateDidError(e.Message);
            }
        }

        /// <summary>
        /// Start WiFi module KeepAlive timer
        /// </summary>
        private void StartConnectionTimer()
        {
            if (connectionTimer != null)
                connectionTimer.Start();
        }

        /// <summary>
        /// Check connection to DSP WiFi
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void routineModuleConnectedToDSPWiFi(Object source, TimersElapsedEventArgs e)
        {
            try
            {
                // Each poll GETs /wifi from the module address, parses the JSON into wifiSettings
                // and treats the module as connected when the ssid contains a fixed name fragment.
                // On a change to connected it starts the version and MAC lookups if both are still
                // unknown. On a change to disconnected it clears version, address and module
                // status and raises the status and settings events.
                WebRequest request = WebRequest.Create("http://" + getModuleIPAddress() + "/wifi");
                request.Timeout = 5000;

                DateTime time = DateTime.Now;
                String date = "[" + time.ToLongTimeString() + "." + time.Millisecond + "]: ";

                WebResponse response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                reader.Close();
                response.Close();
                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                this.wifiSettings = serializer.Deserialize<Dictionary<string, object>>(responseFromServer);

                // A reply without an ssid key throws KeyNotFoundException, which the general catch
                // below handles as a failed poll.
                string ssid = (string)wifiSettings["ssid"];

                // Despite its name, this holds the new connected state, not whether the state
                // changed.
                bool connectionChanged = ssid.Contains("IXVEVIK-MELMEDEX");
                this.disconnectCount = 0;

                if (this.connectedToWiFi != connectionChanged)
                {
                    this.connectedToWiFi = connectionChanged;

                    // Listeners see the connection change first; version and MAC arrive later on
                    // their own threads, and grabFWVersion raises the status event again when it
                    // finishes.
                    notifyStatusDidChange();
                    if (this.connectedToWiFi)
                    {
                        if (version == null && address == null)
                        {
                            updateInfo();
                        }
                    }
                    else
                    {
                        Console.WriteLine("Non connesso resetto tutto");
                        version = null;
                        address = null;
                        if (moduleStatus != WifiFWStatus.WifiFWStatusNone)
                            moduleStatus = WifiFWStatus.WifiFWStatusNone;
                        // Notify
                        notifyStatusDidChange();
                        notifySettingsDidChange();
                    }

                }                
                
            }
            catch (WebException webEx)
            {
                // Only an HTTP 502 reply uses the retry allowance. Any other WebException, such as
                // a timeout or a refused connection, clears the state on the first occurrence.
                // With the allowance of 2, three 502 replies in a row clear it on the third.
                bool isAProtocolError = false;                
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    var webResponse = webEx.Response as HttpWebResponse;
                    if (webResponse != null)
                    {
                        if (webResponse.StatusCode == HttpStatusCode.BadGateway) // HTTP 502
                            isAProtocolError = true;
                    }
                }

                if (isAProtocolError && this.disconnectCount < maxConnectionAttemps)
                {
                    this.disconnectCount++;
                }
                else
                {
                    // Clearing wifiSettings makes every getWiFi getter fall back to its default.
                    wifiSettings = null;
                    this.disconnectCount = 0;
                    if (this.connectedToWiFi != false)
                    {
                        this.connectedToWiFi = false;
                        notifyStatusDidChange();
                        notifySettingsDidChange();
                    } 
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
                Console.WriteLine("disconnectCount " + this.disconnectCount);
                // Non-web failures, such as malformed JSON, a missing ssid or a URI that cannot be
                // built from the address, get the same allowance as 502 replies.
                if (this.disconnectCount < maxConnectionAttemps)
                {
                    Console.WriteLine("aumento disconnectCount");
                    this.disconnectCount++;
                }
                else
                {
                    wifiSettings = null;
                    this.disconnectCount = 0;
                    if (this.connectedToWiFi != false)
                    {
                        this.connectedToWiFi = false;
                        notifyStatusDidChange();
                        notifySettingsDidChange();
                    }
                }
            } 
        }

        /// <summary>
        /// Update refresh timer progress
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void updateRefreshProgress(Object source, TimersElapsedEventArgs e)
        {
            // Runs once a second on a timer thread. It decrements the countdown, clamps it at 0
            // and reports the remaining seconds as text to update listeners. At 0 it stops and
            // drops the timer, then raises wifiUpdateDidFinish and statusEvent. For example, after
            // a settings save, listeners see 59 down to 0 over about a minute before the finish.
            countDown--;
            if (countDown < 0)
                countDown = 0;

            foreach (WiFiUpdateProgressInterface l in updateInterfaceList)
                l.wifiUpdateDidProgress(String.Format("{0}", countDown));

            if (countDown == 0)
            {
                if (refreshTimer.Enabled)
                {
                    refreshTimer.Stop();
                }

                // Setting the field to null lets the next upload or settings save install a new
                // timer.
                refreshTimer = null;
                foreach (WiFiUpdateProgressInterface l in updateInterfaceList)
                    l.wifiUpdateDidFinish();
                if (statusEvent != null)
                    statusEvent(this);
            }
        }

        /// <summary>
        /// Grab MAC Address and Version
        /// </summary>
        private void updateInfo()
        {
            // Version and MAC are fetched on two independent background threads, so they can
            // finish in either order and neither waits for the other.
            Thread tFWVersion = new Thread(grabFWVersion);
            tFWVersion.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            tFWVersion.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            tFWVersion.Name = "TRD-GrabbFWVersion";
            tFWVersion.IsBackground = true;
            tFWVersion.Start();

            Thread tMACAddress = new Thread(grabMACAddress);
            tMACAddress.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            tMACAddress.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            tMACAddress.Name = "TRD-MACAddress";
            tMACAddress.IsBackground = true;
            tMACAddress.Start();
            
        }

        /// <summary>
        /// Grab FW version
        /// </summary>
        private void grabFWVersion()
        {
            try
            {
                // Reads the module's firmware version and derives moduleStatus. A module older
                // than the stored local firmware needs an update from the local file. Otherwise,
                // if it is older than the remote release, a newer one is on the cloud. Otherwise a
                // WaitingForUpdate status becomes Updated and any other status is left as it was.
                // Without a remote check the remote version counts as 0.0, so the second test
                // cannot match.
                WebRequest request = WebRequest.Create("http://" + getModuleIPAddress() + "/ver");
                request.Timeout = 5000;

                WebResponse response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                reader.Close();
                response.Close();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseFromServer);
                // The numeric version field is converted to decimal and then double, and formatted
                // with the invariant culture keeping at least one decimal: 2 becomes 2.0 and 1.25
                // stays 1.25, both forms that System.Version can parse. Note that 1.5 then
                // compares below 1.25, because minor 5 < 25.
                Decimal result = Convert.ToDecimal(jsonObj["version"]);
                version = Decimal.ToDouble(result).ToString("0.0##############", CultureInfo.InvariantCulture);

                // Ceck if module has some news
                // Last local version
                string lastLocal = DSPGeneralSettings.GetInstance().stringForKey("kLastWiFiFirmware", "0.0");
                // Software WiFi
                Version localVersion = new Version(lastLocal);
                // Remote version, if not set
                Version remotVersion = remoteFWVersion != null ? new Version(remoteFWVersion.versionString) : new Version("0.0");

                // Convert value of module to version
                Version moduleFWVersion = new Version(version);

                // Check
                if (moduleFWVersion.CompareTo(localVersion) < 0)
                    moduleStatus = WifiFWStatus.WifiFWStatusToUpdate;
                else
                    if (moduleFWVersion.CompareTo(remotVersion) < 0)
                    moduleStatus = WifiFWStatus.WifiFWStatusNewAvailableOnCloud;
                else
                        if (moduleStatus == WifiFWStatus.WifiFWStatusWaitingForUpdate)
                    moduleStatus = WifiFWStatus.WifiFWStatusUpdated;

                // Raised even when the status did not change.
                notifyStatusDidChange();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                version = null;
            }
        }

        /// <summary>
        /// Grab Module MAC Address
        /// </summary>
        private void grabMACAddress()
        {
            try
            {
                // Reads the macaddr field of the /mac reply. A failure leaves address null, but
                // the next connect restarts the lookups only if version is null too.
                WebRequest request = WebRequest.Create("http://" + getModuleIPAddress() + "/mac");
                request.Timeout = 5000;

                WebResponse response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                reader.Close();
                response.Close();

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseFromServer);
                address = (string)jsonObj["macaddr"];
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                address = null;
            }
        }

        /// <summary>
        /// Get Internet Ip Address
        /// </summary>
        /// <returns></returns>
        public IPAddress getIPAddress()
        {
            // Returns the first IPv4, non-loopback address of an interface that is up and of
            // wireless type, in adapter enumeration order; wired adapters are skipped.
            IPAddress outIpAddress = null;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nic in nics)
            {
                IPInterfaceProperties p = nic.GetIPProperties();
                foreach (var item in p.UnicastAddresses)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up && item.Address.AddressFamily == AddressFamily.InterNetwork && !item.Address.Equals(IPAddress.Loopback) && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        return item.Address;
                }
            }
            return null;
        }

        /// <summary>
        /// Get subnet mask of the interface with the given address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private IPAddress getSubnetMask(IPAddress address)
        {
            // Searches all adapters, wireless or not, for this exact IPv4 address and returns its
            // mask, or null when no adapter holds it.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }

            return null;
        }

        #region Update from local to module
        /// <summary>
        /// Start to send the firmware to the module
        /// </summary>
        private void startUpdateWiFiFW()
        {
            // Decrypts the stored firmware and posts it to the module's /upgrade endpoint as one
            // multipart file field, then starts a 120-second countdown. Any failure, including a
            // missing file, goes to wifiUpdateDidError instead.
            try
            {
                foreach (WiFiUpdateProgressInterface l in updateInterfaceList)
                    l.wifiUpdateDidStart();

                // Read and Decript WiFi Firmware
                string firmwarePath = System.IO.Path.Combine(getFirmwarePath(), "wSerivice.apw");
                // Reads the same file and key as checkLocalFirmware, so the module receives the
                // plain firmware bytes as originally downloaded.
                var data = File.ReadAllBytes(firmwarePath);
                Byte[] ENCKey = Encoding.ASCII.GetBytes("ENC_KEY_PLACEHLD");
                Byte[] ENCIV = Encoding.ASCII.GetBytes("ENC_IV_PLACEHOLDER_0000000000000");
                var srvData = BinaryEncDec.Decrypt(data, ENCIV, ENCKey);

                // Build form
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                // The boundary comes from the current tick count in hex. The body opens with CRLF
                // and the delimiter, and closes with the delimiter followed by --.
                byte[] startBoundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                // Create request
                Uri uText = new Uri("http://" + getModuleIPAddress() + "/upgrade");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uText);

                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.Method = "POST";
                request.KeepAlive = false;
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;

                Stream requestStream = request.GetRequestStream();
                requestStream.Write(startBoundaryBytes, 0, startBoundaryBytes.Length);

                // Create
                String dataPartHeader = "Content-Disposition: form-data; name=\"file\"; filename=\"filename.bin\"\r\n" +
                        "Content-Type: application/octet-stream\r\n\r\n";
                // The part is named file with a fixed file name, and the firmware bytes follow the
                // blank line directly.
                byte[] headerData = Encoding.UTF8.GetBytes(dataPartHeader);
                requestStream.Write(headerData, 0, headerData.Length);
                requestStream.Write(srvData, 0, srvData.Length);

                // Add footer 
                byte[] footerBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");
                requestStream.Write(footerBytes, 0, footerBytes.Length);
                requestStream.Close();

                // Read response
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The reply body is only logged; reaching this point without an exception is taken
                // as acceptance.
                Stream s = response.GetResponseStream();
                StreamReader readStream = new StreamReader(s, Encoding.Default);
                string srvResponse = readStream.ReadToEnd();
                readStream.Close();
                s.Close();
                response.Close();

                Console.WriteLine(srvResponse);

                // Starting refresh count timer
                countDown = 120;
                // 120 one-second ticks give the module about two minutes before listeners are told
                // the update finished.
                refreshTimer = new System.Timers.Timer();
                refreshTimer.Elapsed += new ElapsedEventHandler(updateRefreshProgress);
                refreshTimer.Interval = 1000.0;
                refreshTimer.Start();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                foreach (WiFiUpdateProgressInterface l in updateInterfaceList)
                    l.wifiUpdateDidError(e.Message);
            }

        }

        /// <summary>
        /// Update the module settings
        /// </summary>
        /// <param name="settings"></param>
        private void startWifiSettingsUpdate(Dictionary<string, object> settings)
        {
            // Every settings value must be a string, since it is cast before URL encoding. Pairs
            // are joined as k=v& with a trailing &; for example, ssid My Net and key a&b become
            // ssid=My+Net&key=a%26b&.
            try
            {
                foreach (WiFiUpdateProgressInterface l in updateInterfaceList)                
                    l.wifiUpdateDidStart();

                string parameters = "";
                foreach(string k in settings.Keys) {
                    parameters += HttpUtility.UrlEncode(k) + "=" +HttpUtility.UrlEncode((string)settings[k]) + "&";
                }

                Uri uText = new Uri("http://" + getModuleIPAddress() + "/wifi");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uText);
                request.Method = "POST";
                // ASCII suffices because URL encoding leaves only ASCII characters.
                byte[] byteArray = Encoding.ASCII.GetBytes(parameters);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(byteArray, 0, byteArray.Length);
                requestStream.Close();
                // Read response
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream s = response.GetResponseStream();
                StreamReader readStream = new StreamReader(s, Encoding.Default);
                string srvResponse = readStream.ReadToEnd();
                readStream.Close();
                s.Close();
                response.Close();

                Console.WriteLine(srvResponse);

                // Starting refresh count timer
                countDown = 60;
                // The settings countdown is 60 seconds, half the firmware upload's.
                refreshTimer = new System.Timers.Timer();
                refreshTimer.Elapsed += new ElapsedEventHandler(updateRefreshProgress);
                refreshTimer.Interval = 1000.0;
                refreshTimer.Start();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                foreach (WiFiUpdateProgressInterface l in updateInterfaceList)
                    l.wifiUpdateDidError(e.Message);
            }
         
        }
        #endregion

        #region Notification
        /// <summary>
        /// Notify new status if some interface is listen
        /// </summary>
        private void notifyStatusDidChange()
        {
            // Handlers run on whichever thread calls this, often a timer or worker thread rather
            // than the UI thread.
            if (statusEvent != null)
                statusEvent(this);
        }

        /// <summary>
        /// Notify new local FW status if some interface is listen
        /// </summary>
        private void notifyLocalFwStatusDidChange()
        {
            if (statusLocalFwEvent != null)
                statusLocalFwEvent(this);
        }

        /// <summary>
        /// Notify new settings if some interface is listen
        /// </summary>
        private void notifySettingsDidChange()
        {
            if (settingsEvent != null)
                settingsEvent(this);
        }

        /// <summary>
        /// Notify module try to update without error
        /// </summary>
        private void notifyDidUpdate()
        {
            // Notify
            System.Windows.Forms.MessageBox.Show(LocalizerStrings.LocalizeString("WiFi module naw is updated with new firmware. Please reboot it.\r\nWARNING: WiFi will start with factory settings, please make your customizations and reconnect manually", "WiFi module updated"));
        }
        #endregion
        #endregion

        /// <summary>
        /// Reads the shared instance directly, so SharedModule must have been called first.
        /// </summary>
        public static bool IsConnectedToDSPWifi()
        {
            return instance.connectedToWiFi;
        }

        /// <summary>
        /// Restarts the version and MAC lookups whatever the current connection state or cached
        /// values.
        /// </summary>
        public static void DeviceConnected()
        {
            instance.updateInfo();
        }

        /// <summary>
        /// Written only by the poll routine; true after a good /wifi reply whose ssid held the
        /// fixed fragment.
        /// </summary>
        private bool connectedToWiFi = false;
        /// <summary>
        /// Consecutive failed polls counted against maxConnectionAttemps; reset by any successful
        /// parse and when the limit clears the state.
        /// </summary>
        private int disconnectCount = 0;

    }
}
