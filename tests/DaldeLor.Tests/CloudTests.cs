using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.VersionTracker;
using Xunit;

namespace DaldeLor.Tests
{
    // The cloud jobs against the update server stand-in, which the setting kUpdateServerURL points
    // at. No test takes a path that shows a MessageBox: the WiFi check is only run with a remote
    // firmware newer than the stored one ("No new firmware available" and "No internet
    // connection" are shown otherwise).
    public class CloudTests : IDisposable, WiFiCloudDownloadProtocol
    {
        private const string AppChannel = "APN_ELTETO_win.php";
        private const string WiFiChannel = "DALRELIO_ELTETO_WiFiModule.php";
        private const string Local = "{'en':'https://x/en','de':'https://x/de','fr':'https://x/fr','it':'https://x/it'}";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string savedURL = Settings.stringForKey(Constants.kUpdateServerURLKey, Constants.kUpdateServerURL);
        private readonly byte[] firmware = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        private readonly AutoResetEvent localFWChecked = new AutoResetEvent(false);
        private readonly AutoResetEvent downloadEnded = new AutoResetEvent(false);
        private string downloadError;
        private UpdateServer.Server server;

        private static DSPGeneralSettings Settings { get { return DSPGeneralSettings.GetInstance(); } }
        private static string Base { get { return Settings.stringForKey(Constants.kUpdateServerURLKey, Constants.kUpdateServerURL); } }
        private static string StoredFirmware { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.kDocumentsFolderName, Constants.kWiFiFirmwareName); } }

        public CloudTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "wifi.bin"), firmware);
            WiFiModule.SharedModule().statusLocalFwEvent += LocalFWChecked;
            WiFiModule.SharedModule().donwloadInterfaceList.Add(this);
        }

        public void Dispose()
        {
            WiFiModule.SharedModule().statusLocalFwEvent -= LocalFWChecked;
            WiFiModule.SharedModule().donwloadInterfaceList.Remove(this);
            if (server != null)
                server.Stop();
            Settings.setStringForKey(Constants.kUpdateServerURLKey, savedURL);
            Directory.Delete(folder, true);
        }

        // Starts the stand-in on a free port with the given versions (JSON, quotes as ') and
        // points the setting at it; null leaves the setting at a port nobody listens on.
        private void Serve(string versions)
        {
            if (server != null)
                server.Stop();
            server = null;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(folder, "versions.json"), versions ?? "{}");
            if (versions != null)
                server = new UpdateServer.Server(port, Path.Combine(folder, "versions.json"));
            Settings.setStringForKey(Constants.kUpdateServerURLKey, "http://127.0.0.1:" + port + "/");
        }

        private void ServeWiFi(string number)
        {
            Serve("{'track':{'" + WiFiChannel + "':{'number':'" + number + "','mandatory':false,'file':'wifi.bin'}}}");
        }

        // Polls a condition read while a status poll may be filling the device's cloud data.
        private static void WaitFor(Func<bool> condition)
        {
            Func<bool> done = () => { try { return condition(); } catch (KeyNotFoundException) { return false; } };
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }

        // Tracks as MainWindow does, but checks every 0.1 s (BeginTrackingVersion's first check
        // comes only after 10 s), and returns the states reported within a second.
        private List<VTVersionTrackerState> Track(List<VTVersion> versions)
        {
            List<VTVersionTrackerState> states = new List<VTVersionTrackerState>();
            VTVersionTrackerDelegate handler = (state, version) => { lock (states) { states.Add(state); versions.Add(version); } };
            VTVersionTracker.Tracker().currentState = VTVersionTrackerState.VTVersionTrackerStateUnknown;
            VTVersionTracker.Tracker().trackerEvent += handler;
            VTVersionTracker.BeginTrackingVersion(AppChannel, Base, 0.1);
            Thread.Sleep(1000);
            VTVersionTracker.Tracker().StopTracking();
            VTVersionTracker.Tracker().trackerEvent -= handler;
            lock (states)
                return states.ToList();
        }

        private void LocalFWChecked(WiFiModule module) { localFWChecked.Set(); }
        public void wifiCloudDidStartDownload() { }
        public void wifiCloudDidDownload(long bytes, long total) { }
        public void wifiCloudDidFinishDownload() { downloadEnded.Set(); }
        public void wifiCloudDidError(string msgError) { downloadError = msgError; downloadEnded.Set(); }

        [Theory]
        [InlineData("99.0", false, VTVersionTrackerState.VTVersionTrackerStateOptional)]
        [InlineData("99.0", true, VTVersionTrackerState.VTVersionTrackerStateMandatory)]
        [InlineData(null, false, VTVersionTrackerState.VTVersionTrackerStateOk)]
        public void TrackerReportsTheAppVersionStateTheFrontEndChecks(string number, bool mandatory, VTVersionTrackerState expected)
        {
            number = number ?? VTVersion.CurrentLocalVersion().versionString;
            Serve("{'track':{'" + AppChannel + "':{'number':'" + number + "','mandatory':" + mandatory.ToString().ToLower() + ",'install_url':'https://x/setup.exe'}}}");

            List<VTVersion> versions = new List<VTVersion>();
            VTVersionTrackerState state = Track(versions)[0];

            Assert.Equal(expected, state);
            Assert.Equal(number, versions[0].versionString);
            Assert.Equal("https://x/setup.exe", versions[0].instalURL);
            // The settings page hides its new-software notice for these two states only.
            bool hidden = state == VTVersionTrackerState.hasNewVersion || state == VTVersionTrackerState.finishCheck;
            Assert.Equal(expected == VTVersionTrackerState.VTVersionTrackerStateOk, hidden);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TrackerRepeatsOnlyMandatoryUpdates(bool mandatory)
        {
            Serve("{'track':{'" + AppChannel + "':{'number':'99.0','mandatory':" + mandatory.ToString().ToLower() + ",'install_url':'https://x/setup.exe'}}}");

            List<VTVersionTrackerState> states = Track(new List<VTVersion>());

            Assert.Equal(mandatory, states.Count > 1);
        }

        [Fact]
        public void TrackerReportsOkWithNoVersionWhenTheServerIsDown()
        {
            Serve(null);

            List<VTVersion> versions = new List<VTVersion>();
            List<VTVersionTrackerState> states = Track(versions);

            Assert.Equal(VTVersionTrackerState.VTVersionTrackerStateOk, states[0]);
            Assert.Null(versions[0]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CheckConnectionSaysWhetherTheServerAnswers(bool up)
        {
            Serve(up ? "{}" : null);

            Assert.Equal(up, Helper.checkConnection());
        }

        [Fact]
        public void CheckRemoteFirmwareOffersANewerWiFiFirmwareForDownload()
        {
            Settings.setStringForKey(Constants.kLastWiFiFirmware, "0.0");
            ServeWiFi("1.3");

            WiFiModule.SharedModule().checkRemoteFirmware();

            Assert.True(localFWChecked.WaitOne(5000));
            Assert.Equal(WiFiLocalFWStatus.WiFiLocalFWStatusOlder, WiFiModule.SharedModule().LocalFWStatus);
            Assert.Equal("1.3", WiFiModule.SharedModule().stringRemoteFWVersion());
        }

        private void CheckAndDownload(string number)
        {
            Settings.setStringForKey(Constants.kLastWiFiFirmware, "0.0");
            ServeWiFi(number);
            WiFiModule.SharedModule().checkRemoteFirmware();
            Assert.True(localFWChecked.WaitOne(5000));
            WiFiModule.SharedModule().downloadLasteVersion();
            Assert.True(downloadEnded.WaitOne(5000));
            localFWChecked.Reset();
        }

        [Fact]
        public void DownloadStoresTheWiFiFirmwareEncryptedWithItsMD5AndVersion()
        {
            CheckAndDownload("1.3");

            Assert.Null(downloadError);
            Assert.Equal(WiFiLocalFWStatus.WiFiLocalFWUpdated, WiFiModule.SharedModule().LocalFWStatus);
            Assert.Equal("1.3", WiFiModule.SharedModule().stringLocalFWVersion());
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(firmware)), Settings.stringForKey(Constants.kWiFiFirmwareMD5, null));
            byte[] stored = File.ReadAllBytes(StoredFirmware);
            Assert.NotEqual(firmware, stored.Take(firmware.Length));
        }

        [Fact]
        public void TheDownloadedFirmwareIsUploadedToTheWiFiModule()
        {
            CheckAndDownload("1.3");
            using (var s = new DeviceSession())
            {
                WiFiModule.SharedModule().updateWiFiFW();

                DeviceSession.Wait(() => s.Module.Firmware != null);
                Assert.Equal(firmware, s.Module.Firmware);
            }
        }

        // checkLocalFirmware, run by each check, keeps the stored version only while the file is
        // there and its content still has the stored MD5.
        [Theory]
        [InlineData("intact", "1.3")]
        [InlineData("altered", "0.0")]
        [InlineData("other MD5", "0.0")]
        [InlineData("missing", "0.0")]
        public void CheckKeepsTheStoredFirmwareOnlyWhileItsMD5Matches(string file, string expected)
        {
            CheckAndDownload("1.3");
            if (file == "altered")
                File.WriteAllBytes(StoredFirmware, new byte[5008]);
            if (file == "other MD5")
                Settings.setStringForKey(Constants.kWiFiFirmwareMD5, BitConverter.ToString(new byte[16]));
            if (file == "missing")
                File.Delete(StoredFirmware);

            ServeWiFi("1.4");
            WiFiModule.SharedModule().checkRemoteFirmware();

            Assert.True(localFWChecked.WaitOne(5000));
            Assert.Equal(expected, WiFiModule.SharedModule().stringLocalFWVersion());
            Assert.Equal(WiFiLocalFWStatus.WiFiLocalFWStatusOlder, WiFiModule.SharedModule().LocalFWStatus);
        }

        [Fact]
        public void DownloadReportsAnErrorWhenTheServerIsDown()
        {
            Settings.setStringForKey(Constants.kLastWiFiFirmware, "0.0");
            ServeWiFi("1.3");
            WiFiModule.SharedModule().checkRemoteFirmware();
            Assert.True(localFWChecked.WaitOne(5000));
            Serve(null);

            WiFiModule.SharedModule().downloadLasteVersion();

            Assert.True(downloadEnded.WaitOne(5000));
            Assert.NotNull(downloadError);
            Assert.Equal("0.0", WiFiModule.SharedModule().stringLocalFWVersion());
        }

        // What the connect does once it has read the serial and firmware (SetupStatusState).
        private DSPDevice Connected(string fw, List<TypeChangeEnum> changes)
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            device.Serial = "34-12";
            device.Firmware = fw;
            device.changeEvent += (source, change, data) => { lock (changes) changes.Add(change); };
            device.startUpdatingStatus();
            return device;
        }

        [Theory]
        [InlineData("3.2.0", true)]
        [InlineData("3.2.1", false)]
        [InlineData("3.3.0", false)]
        public void StatusAfterConnectRaisesUpdateAvailableWhenTheFirmwareIsOlder(string fw, bool older)
        {
            Serve("{'device':{'version':'3.2.1','mandatory':false,'link':'https://x/fw'}}");
            List<TypeChangeEnum> changes = new List<TypeChangeEnum>();

            DSPDevice device = Connected(fw, changes);
            WaitFor(() => device.isFWLastVersion || changes.Count > 0);
            device.stopUpdatingStatus();

            Assert.Equal(older, changes.Contains(TypeChangeEnum.DSPFWUpdateAvailable));
        }

        [Fact]
        public void UpdateAvailableIsRaisedOnceWhileConnected()
        {
            Serve("{'device':{'version':'3.2.1','mandatory':false,'link':'https://x/fw'}}");
            List<TypeChangeEnum> changes = new List<TypeChangeEnum>();
            DSPDevice device = Connected("3.2.0", changes);
            WaitFor(() => changes.Count > 0);

            Serve("{'device':{'version':'3.2.2','mandatory':false,'link':'https://x/fw'}}");
            device.startUpdatingStatus();
            WaitFor(() => device.CloudFirmware == "3.2.2");
            Thread.Sleep(200);
            device.stopUpdatingStatus();

            Assert.Single(changes);
        }

        [Theory]
        [InlineData("de-DE", Local, "https://x/de")]
        [InlineData("fr-FR", Local, "https://x/fr")]
        [InlineData("de-DE", null, "https://x/fw")]
        public void CloudURLIsTheLinkForTheUserLanguage(string culture, string local, string expected)
        {
            Serve("{'device':{'version':'3.2.1','mandatory':false,'link':'https://x/fw'" + (local != null ? ",'local':" + local : "") + "}}");
            CultureInfo saved = DSPCultures.GetInstance().CurrentCulture;
            List<TypeChangeEnum> changes = new List<TypeChangeEnum>();
            DSPDevice device = Connected("3.2.0", changes);
            WaitFor(() => changes.Count > 0);
            device.stopUpdatingStatus();

            DSPCultures.GetInstance().CurrentCulture = new CultureInfo(culture);
            string url = device.CloudURL;
            DSPCultures.GetInstance().CurrentCulture = saved;

            Assert.Equal(expected, url);
        }

        [Fact]
        public void StatusCountsTheFirmwareAsCurrentWhenTheServerIsDown()
        {
            Serve(null);
            List<TypeChangeEnum> changes = new List<TypeChangeEnum>();

            DSPDevice device = Connected("3.2.0", changes);
            WaitFor(() => device.isFWLastVersion);
            device.stopUpdatingStatus();

            Assert.Empty(changes);
            Assert.Null(device.CloudURL);
        }
    }
}
