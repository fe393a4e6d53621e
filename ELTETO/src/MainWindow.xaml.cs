/*
 * Hosts the amplifier tool's shell: it builds the six-tab navigation, swaps a freshly created page
 * into the content area on each tab change, and routes connect and disconnect requests from the
 * tab bar's power button to the connector. It listens to the device model, the connector, the WiFi
 * module, the theme monitor and the version tracker, and marshals their callbacks through the
 * Dispatcher before touching controls. A shared overlay with a waiting indicator blocks input
 * while a connection, preset read, download or firmware update runs; startAnimation shows it and
 * the completion callbacks hide it. Hidden keyboard shortcuts open debugging, serialization and
 * production-test tools.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using DaldeLor;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Connection;
using DaldeLor.VersionTracker;
using ELTETO.TabBar;
using ELTETO.Page;
using ELTETO.Graphic;
using ELTETO.Serializzation;
using ELTETO.MassProduction;

using WPFCustomMessageBox;

namespace ELTETO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, WiFiCloudDownloadProtocol, WiFiUpdateProgressInterface
    {
        /// <summary>
        /// Window position captured at the end of the constructor.
        /// </summary>
        private Point oldLocation;
        
        /// <summary>
        /// Raised with the start or stop state each time the blocking overlay is shown or hidden,
        /// so other views can follow the busy state.
        /// </summary>
        public event MainWindowWaitingBlockAnimation waitEvent;

        /// <summary>
        /// Swaps z-indices so pToMove rises above one sibling: it scans every UserControl child of
        /// pParent other than pToMove and keeps the last one, in Children order, whose z-index is
        /// higher than pToMove's. Only that single swap is made per call. Example: pToMove at 1,
        /// siblings at 3 and then 2 in that order: the sibling at 2 is picked, so pToMove ends at 2
        /// and that sibling at 1. Children that are not UserControls are ignored, and any exception
        /// is only written to the console.
        /// </summary>
        public static void BringToFront(Grid pParent, UserControl pToMove)
        {
            try
            {
                int zIndex = System.Windows.Controls.Panel.GetZIndex(pToMove);
                UserControl toDown = null;
                for (int i = 0; i < pParent.Children.Count; i++)
                {
                    if (pParent.Children[i] is UserControl)
                    {
                        if (pParent.Children[i] != pToMove)
                        {
                            UserControl ctrl = pParent.Children[i] as UserControl;
                            int z = System.Windows.Controls.Panel.GetZIndex(ctrl);
                            if (z > zIndex) toDown = ctrl;
                        }
                    }
                }

                // When no sibling sits above pToMove, no z-index changes.
                if(toDown != null)
                {
                    int zindDown = System.Windows.Controls.Panel.GetZIndex(toDown);
                    System.Windows.Controls.Panel.SetZIndex(toDown, zIndex);
                    System.Windows.Controls.Panel.SetZIndex(pToMove, zindDown);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("BringToFront error: "+ex.ToString());
            }
        }

        /// <summary>
        /// Last state reported by the version tracker; it stays Ok, and cloudVersion stays null,
        /// until a report with a non-null version arrives.
        /// </summary>
        public VTVersionTrackerState cloudState = VTVersionTrackerState.VTVersionTrackerStateOk;
        public VTVersion cloudVersion = null;

        /// <summary>
        /// Listeners on the device model and WiFi module are attached before the USB check and
        /// device initialization, so events raised during those calls reach this window. The tab
        /// items and current index must be set before updateContent reads tabBar.CurrentItem.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
            DSPDevice.GetInstance().dataFromDSPEvent += DSPDevice_dataFromDSPEvent;
            
            // English resources are the fallback; the next three calls register German, Italian
            // and French strings under their culture names.
            LocalizerStrings.DefaultLocalizedString = ELTETO.Properties.Resources.LocalizedStrings_en;

            LocalizerStrings.InitializeLocalizedString("de-DE", ELTETO.Properties.Resources.LocalizedStrings_de);
            LocalizerStrings.InitializeLocalizedString("it-IT", ELTETO.Properties.Resources.LocalizedStrings_it);
            LocalizerStrings.InitializeLocalizedString("fr-FR", ELTETO.Properties.Resources.LocalizedStrings_fr);

            WiFiModule.SharedModule().statusLocalFwEvent += MainWindow_statusEvent;
            // Registering in both lists makes the WiFi module call this window's
            // WiFiCloudDownloadProtocol and WiFiUpdateProgressInterface methods below during
            // firmware download and update.
            WiFiModule.SharedModule().donwloadInterfaceList.Add(this);
            WiFiModule.SharedModule().updateInterfaceList.Add(this);

            USBHost.SharedHost().checkConnection();
            InitVersionTracker();

            Connector.GetInstance().outputStringEvent += MainWindow_outputStringEvent;

            DSPDevice.GetInstance().initializeWithDeviceType(DSPDeviceEnum.DSPDeviceIXVEVIK_E800);

            ThemeMonitor.GetInstance().changeEvent += MainWindow_changeEvent;

            // Tab order here is the order shown in the bar; index 0 opens the tuning page on
            // start.
            ArrayList items = new ArrayList();
            TabBarItem itemTuning = new TabBarItem(TabBarItemType.TabBarItemTuning);
            TabBarItem itemInputs = new TabBarItem(TabBarItemType.TabBarItemInputs);
            TabBarItem itemDelays = new TabBarItem(TabBarItemType.TabBarItemDelays);
            TabBarItem itemOverview = new TabBarItem(TabBarItemType.TabBarItemOverview);
            TabBarItem itemAmp = new TabBarItem(TabBarItemType.TabBarItemAmp);
            TabBarItem itemSettings = new TabBarItem(TabBarItemType.TabBarItemSettings);
            items.Add(itemTuning);
            items.Add(itemInputs);
            items.Add(itemDelays);
            items.Add(itemOverview);
            items.Add(itemAmp);
            items.Add(itemSettings);
            tabBar.Items = items;
            tabBar.CurrentItemIndex = 0;
            // A selection rebuilds the content area; the power button goes through
            // TabBar_powerEvent.
            tabBar.selectionEvent += TabBar_selectionEvent;
            tabBar.powerEvent += TabBar_powerEvent;
            
            updateContent();
            updateBackground();

            System.Console.WriteLine( Constants.BuildVersion() );
            System.Console.WriteLine("Current cultre " + DSPCultures.GetInstance().CurrentCulture.TwoLetterISOLanguageName);
            
            oldLocation = new System.Windows.Point(System.Windows.Application.Current.MainWindow.Left, System.Windows.Application.Current.MainWindow.Top);
            
            updateTitle();
        }

        /// <summary>
        /// Runs when the WiFi module reports on its local firmware; only the Older status prompts
        /// the user. Accepting starts the download on the UI dispatcher, and its progress then
        /// comes back through the wifiCloud callbacks below.
        /// </summary>
        private void MainWindow_statusEvent(WiFiModule module)
        {
            if(WiFiModule.SharedModule().LocalFWStatus == WiFiLocalFWStatus.WiFiLocalFWStatusOlder)
            {
                string msgUpdateFW = string.Format(LocalizerStrings.LocalizeString("New WiFi module firmware available (%@). Whould you download it now?", "New WiFi module firmware available (%@). Whould you download it now?"),
                                                   WiFiModule.SharedModule().stringRemoteFWVersion());

                MessageBoxButton btn = MessageBoxButton.YesNo;
                MessageBoxImage img = MessageBoxImage.Exclamation;
                MessageBoxResult res = System.Windows.MessageBox.Show(msgUpdateFW, DSPDevice.GetDeviceName(), btn, img);
                if(res == MessageBoxResult.Yes)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate ()
                        {
                            WiFiModule.SharedModule().downloadLasteVersion();
                        }
                        ));
                }
            }
        }


        /// <summary>
        /// The window handle exists only after source initialization, so the message hook and the
        /// USB device-change registration cannot be done in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            USBHost.SharedHost().USBPort.RegisterForDeviceChange(true, source.Handle);
        }

        /// <summary>
        /// Hands every window message to the USB port, which may mark it handled; the return value
        /// is always zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            USBHost.SharedHost().USBPort.ProcessWindowsMessage(msg, wParam, lParam, ref handled);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Makes blockGrid visible; its semi-transparent fill covers the whole window and keeps
        /// clicks from the page beneath while the indicator spins. It must run on the UI thread,
        /// which is why most callers below go through the Dispatcher.
        /// </summary>
        public void startAnimation()
        {
            blockGrid.Visibility = Visibility.Visible;
            waitIndicator.StartAnimating();
            if (waitEvent != null) waitEvent(WaitingAnimation.AnimationStart);
        }

        /// <summary>
        /// Counterpart of startAnimation; hiding the overlay lets input reach the page again.
        /// </summary>
        public void stopAnimation()
        {
            blockGrid.Visibility = Visibility.Hidden;
            waitIndicator.StopAnimating();
            if (waitEvent != null) waitEvent(WaitingAnimation.AnimationStop);
        }


        /// <summary>
        /// Monitor window reference, reset to null when that window closes.
        /// </summary>
        private MonitorWindow monitorWindow = null;

        public MonitorWindow MonitorWindow
        {
            get { return monitorWindow; }
            set { monitorWindow = value; }
        }

        /// <summary>
        /// Attached to the monitor window's Closing event so the stored reference does not outlive
        /// the window.
        /// </summary>
        public void MonitorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            monitorWindow = null;
        }

        /// <summary>
        /// Subscribes before tracking starts so the first report reaches tracker_trackerEvent.
        /// </summary>
        private void InitVersionTracker()
        {
            VTVersionTracker tracker = VTVersionTracker.Tracker();
            tracker.trackerEvent += tracker_trackerEvent;
            VTVersionTracker.BeginTrackingVersion("APN_ELTETO_win.php", DSPGeneralSettings.GetInstance().stringForKey(Constants.kUpdateServerURLKey, Constants.kUpdateServerURL), 30);
            
        }

        /// <summary>
        /// The title follows the device name and is refreshed again after a setup save.
        /// </summary>
        private void updateTitle()
        {
            Title = DSPDevice.GetDeviceName();
        }

        /// <summary>
        /// Applies the selected culture to formatting and resource lookup on the calling thread
        /// only.
        /// </summary>
        private void updateCulture()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
        }

        /// <summary>
        /// The theme string is embedded in the resource name, so each theme needs a matching
        /// background image under Resources.
        /// </summary>
        private void updateBackground()
        {
            string theme = ThemeMonitor.GetInstance().stringCurrentTheme();
            backgroundImage.Source = new BitmapImage(new Uri("/Resources/background" + theme + ".png", UriKind.Relative));
        }

        /// <summary>
        /// Each call discards the current page and builds a new instance, so anything held only by
        /// the old page is lost on a tab change; an item type not matched below leaves the content
        /// area empty.
        /// </summary>
        private void updateContent()
        {
            contentGrid.Children.Clear();
            switch (tabBar.CurrentItem.ItemType)
            {
                case TabBarItemType.TabBarItemTuning:
                    TuningPage tunePage = new TuningPage();
                    contentGrid.Children.Add(tunePage);
                    break;
                case TabBarItemType.TabBarItemInputs:
                    InputsPage inputsPage = new InputsPage();
                    contentGrid.Children.Add(inputsPage);
                    break;
                case TabBarItemType.TabBarItemDelays:
                    DelaysPage delaysPage = new DelaysPage();
                    contentGrid.Children.Add(delaysPage);
                    break;
                case TabBarItemType.TabBarItemOverview:
                    OverviewPage overviewPage = new OverviewPage();
                    contentGrid.Children.Add(overviewPage);
                    break;
                case TabBarItemType.TabBarItemAmp:
                    AmpPage ampPage = new AmpPage();
                    contentGrid.Children.Add(ampPage);
                    break;
                case TabBarItemType.TabBarItemSettings:
                    SettingsPage settingsPage = new SettingsPage();
                    contentGrid.Children.Add(settingsPage);
                    break;
            }
        }

        private void TabBar_selectionEvent(TabBar.TabBar sender)
        {
            updateContent();
        }

        /// <summary>
        /// Needs either the device's WiFi network or a plugged USB link; otherwise only an OK
        /// notice is shown. With a live connection it asks to disconnect, otherwise it asks to
        /// connect, warning that previous slots will be lost.
        /// </summary>
        private void TabBar_powerEvent()
        {
            if (WiFiModule.IsConnectedToDSPWifi() || USBHost.SharedHost().IsPlugged)
            {
                if(Connector.GetInstance().IsConnected)
                {
                    MessageBoxButton btn = MessageBoxButton.YesNo;
                    MessageBoxImage img = MessageBoxImage.Exclamation;
                    string msg = string.Format(LocalizerStrings.LocalizeString("Disconnect %@?", "Disconnect %@?"),DSPDevice.GetDeviceName());
                    MessageBoxResult res = System.Windows.MessageBox.Show(msg, DSPDevice.GetDeviceName(), btn, img);
                    if (res == MessageBoxResult.Yes)
                    {
                        // Clears any overlay still up before the disconnect sequence is sent.
                        stopAnimation();

                        // Both RMS readback streams, output first and then input, are switched off
                        // by writing 0 before the disconnect command, so these writes go out while
                        // the link is still open.
                        Dictionary<string, object> mutess = new Dictionary<string, object>();
                        mutess.Add("kDSPOUTRMSReadbackEnable", 0);
                        Command muteoutcmd = new Command(CommandType.CommandTypeWriteOUTRMSReadback, mutess);
                        Connector.GetInstance().sendCommand(muteoutcmd);

                        Dictionary<string, object> muteinputs = new Dictionary<string, object>();
                        muteinputs.Add("kDSPRMSReadbackEnable", 0);
                        Command muteincmd = new Command(CommandType.CommandTypeWriteRMSReadback, muteinputs);
                        Connector.GetInstance().sendCommand(muteincmd);

                        Command cmd = new Command(CommandType.CommandTypeDisconnect,null);
                        cmd.TypeChange = TypeChangeEnum.TypeChangeToDisconnect;
                        Connector.GetInstance().sendCommand(cmd);
                    }
                }
                else
                {
                    MessageBoxButton btn = MessageBoxButton.YesNo;
                    MessageBoxImage img = MessageBoxImage.Exclamation;
                    string msg2 = string.Format(LocalizerStrings.LocalizeString("Connecting to %@ all previous slots will be lost. Are you sure?", "Connecting message"),DSPDevice.GetDeviceName());
                    MessageBoxResult res = System.Windows.MessageBox.Show(msg2, DSPDevice.GetDeviceName(), btn, img);
                    if (res == MessageBoxResult.Yes)
                    {
                        // The overlay stays up until DSPDevice_changeEvent reports one of its
                        // handled changes, such as TypeChangeToActiveDevice.
                        startAnimation();
                        Connector.GetInstance().connectToDevice();
                    }
                }
            }
            else
            {
                MessageBoxButton btn = MessageBoxButton.OK;
                MessageBoxImage img = MessageBoxImage.Exclamation;
                string msg2 = string.Format(LocalizerStrings.LocalizeString( "USB not plugged or you are not connected to %@ WiFi network" , "Unplugged message"),DSPDevice.GetDeviceName());
                MessageBoxResult res = System.Windows.MessageBox.Show(msg2, DSPDevice.GetDeviceName(), btn, img);

            }
        }

        /// <summary>
        /// Theme changes may be signalled from any thread; Invoke runs the background update on the
        /// UI thread and waits for it.
        /// </summary>
        private void MainWindow_changeEvent()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(()=>{ updateBackground(); }));
            
        }

        /// <summary>
        /// Stores every report with a non-null version; null versions return before the fields
        /// change. Mandatory and Optional states prompt on the UI thread, and any other state is
        /// only recorded.
        /// </summary>
        public void tracker_trackerEvent(VTVersionTrackerState state,VTVersion version)
        {
            if (version == null) return;

            System.Console.WriteLine("VTVersionTrackerState " + state + " version " + version.versionString);
            cloudVersion = version;
            cloudState = state;

            switch (state)
            {
                case VTVersionTrackerState.VTVersionTrackerStateMandatory:
                    {
                        Console.WriteLine( "DEVI AGGIORNARE ALLA VERSIONE " + version.versionString );
                        this.Dispatcher.Invoke(new Action(
                            delegate () {
                                MessageBoxButton btn = MessageBoxButton.OK;
                                MessageBoxImage img = MessageBoxImage.Exclamation;
                                string msg = string.Format(LocalizerStrings.LocalizeString("Mandatory update. New release %@ available, please update your software in order to continue" , "App mandatory update message"), version.versionString );
                                MessageBoxResult res = System.Windows.MessageBox.Show(msg,DSPDevice.GetDeviceName(), btn, img);
                                // Opens the install link only when it is an http or https address,
                                // then ends the process with exit code 0 whether or not a link was
                                // opened, so the app cannot be used past a mandatory update.
                                if (res == MessageBoxResult.OK)
                                {
                                    if (IsWebUrl(version.instalURL))
                                        System.Diagnostics.Process.Start(version.instalURL);
                                    System.Environment.Exit(0);
                                }
                            }
                            ));
                    }
                    break;
                case VTVersionTrackerState.VTVersionTrackerStateOptional:
                    {
                        System.Console.WriteLine("SI CONSIGLI DI AGGIORNARE ALLA VERSIONE " + version.versionString);
                        this.Dispatcher.Invoke(new Action(
                            delegate ()
                            {
                                MessageBoxButton btn = MessageBoxButton.OKCancel;
                                MessageBoxImage img = MessageBoxImage.Exclamation;
                                string msg = string.Format(LocalizerStrings.LocalizeString("New release %@ available, please update your software", "App update message"), version.versionString);
                                MessageBoxResult res = System.Windows.MessageBox.Show(msg, DSPDevice.GetDeviceName(), btn, img);
                                // The link opens only on OK and only for a web URL; Cancel or an
                                // unusable link leaves the app running unchanged.
                                if (res == MessageBoxResult.OK && IsWebUrl(version.instalURL))
                                {
                                    System.Diagnostics.Process.Start(version.instalURL);
                                }
                            }
                            ));
                    }
                    break;
            }
        }


        /// <summary>
        /// True only for absolute http or https URIs; a relative path, a file URI or an unparsable
        /// string, null included, gives false.
        /// </summary>
        internal static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Shows the overlay on which the download progress below is written.
        /// </summary>
        public void wifiCloudDidStartDownload()
        {
            startAnimation();
        }

        public void wifiCloudDidFinishDownload()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                            }
                            ));
        }

        public void wifiCloudDidError(String msgError)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();

                                MessageBoxButton btnDownUpdate1 = MessageBoxButton.OK;
                                MessageBoxImage imgDownUpdate1 = MessageBoxImage.Hand;
                                MessageBoxResult resDownUpdate1 = System.Windows.MessageBox.Show(msgError, DSPDevice.GetDeviceName(), btnDownUpdate1, imgDownUpdate1);
                            }
                            ));
        }

        /// <summary>
        /// Writes the downloaded share as a percentage with one decimal: 512 of 2048 bytes gives
        /// 100 × 0.25, shown as "25.0%". The casts to float make the division fractional rather
        /// than integer.
        /// </summary>
        public void wifiCloudDidDownload(long bytes, long total)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                waitIndicator.UpdateTitle((100d * ((float)bytes / (float)total)).ToString("0.0") + "%");
                            }
                            ));
        }


        /// <summary>
        /// Clears any caption left over from the download before the update runs.
        /// </summary>
        public void wifiUpdateDidStart()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                startAnimation();
                                waitIndicator.UpdateTitle("");
                            }
                            ));
        }
        public void wifiUpdateDidFinish()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                            }
                            ));
        }
        public void wifiUpdateDidError(String msgError)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                                MessageBoxButton btnDownUpdate1 = MessageBoxButton.OK;
                                MessageBoxImage imgDownUpdate1 = MessageBoxImage.Hand;
                                MessageBoxResult resDownUpdate1 = System.Windows.MessageBox.Show(msgError, DSPDevice.GetDeviceName(), btnDownUpdate1, imgDownUpdate1);
                            }
                            ));
        }
        /// <summary>
        /// Progress arrives as ready-made text and is shown unchanged.
        /// </summary>
        public void wifiUpdateDidProgress(string progressString)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                waitIndicator.UpdateTitle(progressString);
                            }
                            ));
        }
        public void wifiUpdateDidUpload(long bytes, long total)
        {

        }


        /// <summary>
        /// Connector status text: the overlay is started only if hidden, so a stream of messages
        /// updates the caption without restarting the animation.
        /// </summary>
        private void MainWindow_outputStringEvent(string text)
        {
            
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                if(blockGrid.Visibility == Visibility.Hidden)
                                    startAnimation();
                                waitIndicator.UpdateTitle(text);
                            }
                            ));
        }

        private static void MainWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                Console.WriteLine("Show debuger");
                Debuger.SharedDebuger().OpenDebug();
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                Console.WriteLine("Show Serializator");
                Serializator.SharedSerializator().OpenSerialization();
            }
            else if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && Connector.Connected())
            {
                MassProductionTester.SharedMassProductionTester().OpenManualMassProduction();
            }
            else if (e.Key == Key.I && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && Connector.Connected())
            {
                // Builds the configuration of the current preset, sends it as JSON, then sends a
                // command of type Disconnect tagged TypeChangeToActiveDevice that carries the
                // selected setup and that configuration.
                Dictionary<string,object> jsonConf = DSPDevice.GetInstance().getConfigurationForManualMassProduction();

                int currentSlot = DSPDevice.GetInstance().SelectedPreset;
                Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;

                Dictionary<string, object> paramsToSend = new Dictionary<string, object>();
                paramsToSend.Add("setup", currentSetup);
                paramsToSend.Add("jsonConf", jsonConf);
                Command comand = new Command(CommandType.CommandTypeDisconnect, paramsToSend);
                comand.TypeChange = TypeChangeEnum.TypeChangeToActiveDevice;

                if (Connector.Connected())
                {
                    PresetConfigurationSender.SendJSONConfigurationToDSP(jsonConf);
                    Connector.GetInstance().sendCommand(comand);
                }
                else
                {
                    DSPDevice.GetInstance().selectSetupForSlot(jsonConf, currentSlot);
                    DSPDevice.GetInstance().commandPosted(comand);
                }
            }
        }

        /// <summary>
        /// Every change listed ends the busy overlay on the UI thread; saved and forced-saved
        /// setups also refresh the power button and the title. Other change types are ignored.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, object> accessoryData)
        {
            switch (change)
            {
                case TypeChangeEnum.TypeChangeToActiveDevice:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                            }
                            ));
                    break;
                case TypeChangeEnum.TypeChangeToSetupDiagInformation:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                            }
                            ));
                    break;
                case TypeChangeEnum.TypeChangeToSavedSetup:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                                tabBar.updatePowerButton();
                                updateTitle();
                            }
                            ));
                    break;
                case TypeChangeEnum.TypeChangeToForcedSavedSetup:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                                tabBar.updatePowerButton();
                                updateTitle();
                            }
                            ));
                    break;
                case TypeChangeEnum.TypeChangeTypeDeviceSaveSlotWithClean:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                stopAnimation();
                            }
                            ));
                    break;
            }
        }



        /// <summary>
        /// accessoryData must hold a DataFromDSP value under "typeChange", or the cast throws; only
        /// slot reports are acted on.
        /// </summary>
        private void DSPDevice_dataFromDSPEvent(Dictionary<string, object> accessoryData)
        {
            DataFromDSP dataFromDSPType = (DataFromDSP)accessoryData["typeChange"];
            switch (dataFromDSPType)
            {
                case DataFromDSP.DataFromDSPSlot:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                Debuger.SharedDebuger().StreamOutput(string.Concat("preset selezionato ",accessoryData["slot"]));

                                // "slot" must hold a boxed int. Only values 1 to 254 are handled,
                                // and the setup tag is zero-based: slot 3 is looked up with tag 2,
                                // while the remote read is still asked for slot 3.
                                int slotIndex = (int)accessoryData["slot"];
                                System.Console.WriteLine("slotIndex " + slotIndex);
                                if(slotIndex > 0 && slotIndex < 255)
                                {
                                    Setup setupForThisSlot = DSPDevice.GetInstance().getSetupWithTag(slotIndex-1);
                                    // With unsaved local edits the slot is still read from the
                                    // device, and a message warns that those edits are lost;
                                    // BeginInvoke queues it after this callback instead of
                                    // blocking it. Without edits the slot is simply read with the
                                    // overlay shown.
                                    if (setupForThisSlot.Changed)
                                    {
                                        System.Windows.Application app = System.Windows.Application.Current;
                                        MainWindow mwin = (MainWindow)app.MainWindow;
                                        mwin.startAnimation();
                                        DSPDevice.GetInstance().readSetupForSlotFromRemote(slotIndex);
                                        
                                        string msg = string.Format(LocalizerStrings.LocalizeString("Preset n°%d has been selected from external switch. All unstored changes are lost","Lost changes"), slotIndex);
                                        this.Dispatcher.BeginInvoke((Action)(() => System.Windows.Forms.MessageBox.Show(msg)));
                                        
                                    }
                                    else
                                    {
                                        startAnimation();
                                        DSPDevice.GetInstance().readSetupForSlotFromRemote(slotIndex);
                                    }
                                }
                            }
                            ));
                    break;
            }
        }
    }
}
