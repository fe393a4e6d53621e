/*
 * Runs the settings page: on Loaded it subscribes to the culture, device, theme, version-tracker
 * and WiFi-module singletons, fills the selectors and draws every panel, and each later
 * notification is moved onto the UI thread and re-runs only the matching update method. WiFi
 * settings are edited through a working copy held in fields: updateWiFiSettingsData loads it from
 * the module, updateWiFiSettings draws the controls from it, and the selection handlers copy
 * control contents back into it before redrawing. Apply builds a key/value dictionary from that
 * copy and the text boxes and hands it to the module. Several selectors rely on list position
 * equalling an enum's integer value, so item order must not change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELTETO.Graphic;
using ELTETO.Graphic.Panels;
using DaldeLor.Help;
using DaldeLor;
using DaldeLor.Logic;
using DaldeLor.Logic.Connection;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Diagnostics;
using DaldeLor.VersionTracker;

namespace ELTETO.Page
{
	/// <summary>
	/// Interaction logic for SettingsPage.xaml
	/// </summary>
	public partial class SettingsPage : UserControl, WiFiCloudDownloadProtocol, WiFiUpdateProgressInterface
	{
        #region ---------- CLASS MEMBERS ----------
        /// <summary>
        /// Holds the one open certificates window; null means none is open, which
        /// CertificatesButton_clickEvent uses to block a second window and
        /// CertificatesWindow_closeEvent restores.
        /// </summary>
        private CertificatesWindow certificatesWindow = null;

        #region WIFI SETTINGS
        //---- WiFi ----/
        private string ssidString;
        /// <summary>
        /// Together with ssidString, these fields are the unsaved working copy of the WiFi settings
        /// that updateWiFiSettings draws from; they are reloaded from the module only by
        /// updateWiFiSettingsData, so edits survive redraws until Undo or a module notification.
        /// </summary>
        private string keyString;
        private WiFiEncryption wifiEncryption;
        /// <summary>
        /// Read from the module but not shown or sent; Apply always writes the mode as "ap".
        /// </summary>
        private WiFiMode wifiMode;
        private WiFiChannel wifiChannel;


        #endregion

        #endregion

        #region ---------- LIFE CYCLE ----------
        /// <summary>
        /// Channel and encryption lists are filled once here rather than on Loaded, so their
        /// positions exist before any code sets SelectedIndex from the stored channel or
        /// encryption.
        /// </summary>
        public SettingsPage()
		{
			InitializeComponent();
            initChannels();
            initEncryption();
        }

		/// <summary>
		/// Loaded does the wiring and the first full draw; both depend on the shared singletons,
		/// which is why the subscriptions come before the update calls that read them.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            DSPCultures.GetInstance().cultureChangeEvent +=
                        new DSPCultureDidChange(SettingsPage_cultureChangeEvent);
            DSPDevice.GetInstance().changeEvent +=
                        new DSPDevicetDataDidChange(DSPDevice_changeEvent);

			ThemeMonitor.GetInstance().changeEvent += new ThemeDidChange(SettingsPage_changeEvent);

            VTVersionTracker.Tracker().trackerEvent +=
                        new VTVersionTrackerDelegate(SettingsPage_trackerEvent);

            WiFiModule.SharedModule().statusEvent +=
                        new WifiFWStatusDidChengeEvent(SettingsPage_statusEventWiFiModule);
            // Registers this page as a receiver of firmware download and update callbacks; the
            // module calls the WiFiCloudDownloadProtocol and WiFiUpdateProgressInterface methods
            // further below.
            WiFiModule.SharedModule().donwloadInterfaceList.Add(this);
            WiFiModule.SharedModule().updateInterfaceList.Add(this);

            autoremoteButton.clickEvent += AutoremoteButton_clickEvent;
            autoSwitchButton.clickEvent += AutoswitchButton_clickEvent;
	        fwDownloadButton.clickEvent += FwDownloadButton_clickEvent;
            swDownloadButton.clickEvent += SwDownloadButton_clickEvent;

	        // Item order must match the Theme enum: index 0 is Day and index 1 is Night, because
	        // ThemeButton_selectionEvent casts the index to Theme and updateSoftwareInfo casts
	        // back.
	        themeButton.clearItemsList();
	        themeButton.addItem(LocalizerStrings.LocalizeString("Day", "Day"));
            themeButton.addItem(LocalizerStrings.LocalizeString("Night", "Night"));
            themeButton.selectionEvent += ThemeButton_selectionEvent;

            channelButton.selectionEvent += ChannelButton_selectionEvent;
            encryptionButton.selectionEvent += EncryptionButton_selectionEvent;
            certificatesButton.clickEvent += CertificatesButton_clickEvent;

            wifiFwDownloadButton.clickEvent += WifiFwDownloadButton_clickEvent;
            wifiFwUploadButton.clickEvent += WifiFwUploadButton_clickEvent;
            wifiUndoButton.clickEvent += WifiUndoButton_clickEvent;
            wifiApplyButton.clickEvent += WifiApplyButton_clickEvent;
            ssidValueTextBox.TextChanged += SsidTextBox_TextChanged;

	        // The language list keeps the order returned by getAvailableCultures;
	        // LangButton_selectionEvent fetches the list again and picks by the same index, so
	        // both calls must return cultures in the same order.
	        langButton.clearItemsList();
	        List<System.Globalization.CultureInfo> languajes = DSPCultures.GetInstance().getAvailableCultures();
	        foreach (var culture in languajes)
	        {

                langButton.addItem(DSPCultures.LanguageName(culture.Name));;
            }
            langButton.selectionEvent += LangButton_selectionEvent;

	        // Eleven items, "0s" to "10s", so the list index equals the delay in seconds: choosing
	        // "3s" is index 3 and sends changeSwitchOnDelay(3), and a device value of 3 selects
	        // "3s".
	        switchOnButton.clearItemsList();
	        for (int i = 0; i <= 10; i++)
	        {
                switchOnButton.addItem(i.ToString() + "s");
            }
            switchOnButton.selectionEvent += SwitchOnButton_selectionEvent;
            switchOffButton.clearItemsList();

            for (int i = 0; i <= 10; i++)
            {
                switchOffButton.addItem(i.ToString() + "s");
            }
            switchOffButton.selectionEvent += SwitchOffButton_selectionEvent;

            updateLabel();
            updateTheme();
            updateAutoremoteButton();
            updateAutoswitchButton();
            updateLanguageSelector();
            updateDSPStatusInfo();
            updateSoftwareInfo();

            // Must run before updateWiFiSettings, which fills the WiFi text boxes and selectors
            // from the fields loaded here.
            updateWiFiSettingsData();

            updateWiFiFWInfo();
            updateWiFiInfo();
            updateWiFiSettings();
            updateSwitchOnOff();
            updateWiFiFWButton();
		}

		/// <summary>
		/// Removal works even though new delegate instances are built, because delegates compare
		/// equal when they wrap the same method on the same target.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
            DSPCultures.GetInstance().cultureChangeEvent -=
                        new DSPCultureDidChange(SettingsPage_cultureChangeEvent);
            DSPDevice.GetInstance().changeEvent -=
                        new DSPDevicetDataDidChange(DSPDevice_changeEvent);

            ThemeMonitor.GetInstance().changeEvent -= new ThemeDidChange(SettingsPage_changeEvent);

            VTVersionTracker.Tracker().trackerEvent -=
                        new VTVersionTrackerDelegate(SettingsPage_trackerEvent);

            WiFiModule.SharedModule().statusEvent -=
                        new WifiFWStatusDidChengeEvent(SettingsPage_statusEventWiFiModule);
            WiFiModule.SharedModule().donwloadInterfaceList.Remove(this);
            WiFiModule.SharedModule().updateInterfaceList.Remove(this);

            autoremoteButton.clickEvent -= AutoremoteButton_clickEvent;
            autoSwitchButton.clickEvent -= AutoswitchButton_clickEvent;
            swDownloadButton.clickEvent -= SwDownloadButton_clickEvent;
            fwDownloadButton.clickEvent -= FwDownloadButton_clickEvent;
            themeButton.selectionEvent -= ThemeButton_selectionEvent;
            channelButton.selectionEvent -= ChannelButton_selectionEvent;
            encryptionButton.selectionEvent -= EncryptionButton_selectionEvent;
            certificatesButton.clickEvent -= CertificatesButton_clickEvent;
            wifiFwDownloadButton.clickEvent -= WifiFwDownloadButton_clickEvent;
            wifiFwUploadButton.clickEvent -= WifiFwUploadButton_clickEvent;
            wifiUndoButton.clickEvent -= WifiUndoButton_clickEvent;
            wifiApplyButton.clickEvent -= WifiApplyButton_clickEvent;
            ssidValueTextBox.TextChanged -= SsidTextBox_TextChanged;
            langButton.selectionEvent -= LangButton_selectionEvent;
            switchOnButton.selectionEvent -= SwitchOnButton_selectionEvent;
            switchOffButton.selectionEvent -= SwitchOffButton_selectionEvent;
		}
        #endregion

        #region ---------- UI HELPER ----------
        /// <summary>
        /// Shared by both WiFi text boxes through the XAML; the box being edited gets the highlight
        /// colour, and LostFocus puts back the normal active-item colour.
        /// </summary>
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Foreground = new SolidColorBrush(Constants.kEltarenColorLightBlue);
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Foreground = new SolidColorBrush(Constants.kEltarenColorFontActiviItem);
        }
        #endregion

        #region ---------- INTERNALS ----------
        /// <summary>
        /// Casts each position to WiFiChannel, so position i shows channel value i;
        /// ChannelButton_selectionEvent and updateWiFiSettings rely on this one-to-one mapping
        /// between list index and enum value.
        /// </summary>
        private void initChannels()
        {
            for (int i = 0; i <= 11; i++)
            {
                channelButton.addItem(channelName((WiFiChannel)i));
            }
        }

		/// <summary>
		/// Positions 0, 1 and 2 stand for WiFiEncryption.none, psk and psk2; the same mapping is
		/// hard-coded in updateWiFiSettings and EncryptionButton_selectionEvent, so all three must
		/// change together.
		/// </summary>
		private void initEncryption()
		{
			encryptionButton.addItem(LocalizerStrings.LocalizeString("Open", "Open"));
			encryptionButton.addItem("WPA");
			encryptionButton.addItem("WPA2");
		}

		/// <summary>
		/// Builds the display text for a channel; only the automatic entry is localized, and any
		/// value outside the listed cases gets an empty label.
		/// </summary>
		private string channelName(WiFiChannel channel)
		{
			switch (channel)
			{
				case WiFiChannel.auto:
					return LocalizerStrings.LocalizeString("Automatic", "Automatic");
				case WiFiChannel.Channel1:
					return "1 - 2.412 GHz";
				case WiFiChannel.Channel2:
					return "2 - 2.417 GHz";
				case WiFiChannel.Channel3:
					return "3 - 2.422 GHz";
				case WiFiChannel.Channel4:
					return "4 - 2.427 GHz";
				case WiFiChannel.Channel5:
					return "5 - 2.432 GHz";
				case WiFiChannel.Channel6:
					return "6 - 2.437 GHz";
				case WiFiChannel.Channel7:
					return "7 - 2.442 GHz";
				case WiFiChannel.Channel8:
					return "8 - 2.447 GHz";
				case WiFiChannel.Channel9:
					return "9 - 2.452 GHz";
				case WiFiChannel.Channel10:
					return "10 - 2.457 GHz";
				case WiFiChannel.Channel11:
					return "11 - 2.462 GHz";
			}
			return "";
		}

        private void downloadFW()
        {
            WiFiModule.SharedModule().downloadLasteVersion();
        }
        /// <summary>
        /// Re-applies every localized caption; it runs on Loaded and again whenever the culture
        /// changes.
        /// </summary>
        private void updateLabel()
        {
            #region ---------- DSP STATUS ----------
            dspStatusTextBlock.Text = LocalizerStrings.LocalizeString("DSP Status", "DSP Status");
            modelLabel.Content = LocalizerStrings.LocalizeString("Model", "Model");
            serialLabel.Content = LocalizerStrings.LocalizeString("Serial number", "Serial number");
            firmwareLabel.Content = LocalizerStrings.LocalizeString("DSP firmware", "DSP firmware");

            switchOnLabel.Content = LocalizerStrings.LocalizeString("Switch ON delay", "Switch ON delay");
            switchOffLabel.Content = LocalizerStrings.LocalizeString("Switch OFF delay", "Switch OFF delay");
            autoremoteLabel.Content = LocalizerStrings.LocalizeString("Autoremote", "Autoremote");

            dspNewFwTextBlock.Text = LocalizerStrings.LocalizeString("*Available new DSP firmware", "*Available new DSP firmware");
            fwDownloadButton.Title = LocalizerStrings.LocalizeString("Download", "Download");
            #endregion
            #region ---------- SW STATUS ----------
            swStatusTextBlock.Text = LocalizerStrings.LocalizeString("Software Status", "Software Status");
            swLabel.Content = LocalizerStrings.LocalizeString("Software version", "Software version");
            buildLabel.Content = LocalizerStrings.LocalizeString("Build version", "Build version");
            themeLabel.Content = LocalizerStrings.LocalizeString("Theme", "Theme");
            langLabel.Content = LocalizerStrings.LocalizeString("Language", "Language");
            newSwTextBlock.Text = LocalizerStrings.LocalizeString("*Available new Software version", "*Available new Software version"); ;
            swDownloadButton.Title = LocalizerStrings.LocalizeString("Download", "Download");
            #endregion
            #region ---------- WIFI STATUS ----------
            wifiStatusTextBlock.Text = LocalizerStrings.LocalizeString("WiFi Status", "WiFi Status");
            wifiCurrentLabel.Content = LocalizerStrings.LocalizeString("WiFi firmware", "WiFi firmware");
            wifiLocalLabel.Content = LocalizerStrings.LocalizeString("Available firmware", "Available firmware");
            #endregion
            #region ---------- WIFI SETTINGS ----------
            ssidLabel.Content = LocalizerStrings.LocalizeString("SSID", "SSID");
            encryptionLabel.Content = LocalizerStrings.LocalizeString("Encryption", "Encryption");
            keyLabel.Content = LocalizerStrings.LocalizeString("Key", "Key");
            channelLabel.Content = LocalizerStrings.LocalizeString("Channel", "Channel");
            swDownloadButton.Title = LocalizerStrings.LocalizeString("Download", "Download");
            wifiApplyButton.Title = LocalizerStrings.LocalizeString("Apply", "Apply");
            wifiUndoButton.Title = LocalizerStrings.LocalizeString("Discard changes", "Discard changes");
            certificatesButton.Title = LocalizerStrings.LocalizeString("Certificates", "Certificates");
            #endregion
            updateWiFiFWButton();

	        // The theme list holds localized text, so it is rebuilt in the new language; the
	        // selected index is saved first and restored afterwards so the current theme stays
	        // selected.
	        int i = themeButton.SelectedIndex;
			themeButton.clearItemsList();
			themeButton.addItem(LocalizerStrings.LocalizeString("Day", "Day"));
			themeButton.addItem(LocalizerStrings.LocalizeString("Night", "Night"));
			themeButton.SelectedIndex = i;
        }

        /// <summary>
        /// Picks the day or night font colour once and gives each label its own brush, then reloads
        /// the panel backgrounds and icons for the theme.
        /// </summary>
        private void updateTheme()
        {
            Color textColor = (ThemeMonitor.GetInstance().CurrentTheme == Theme.Day) ?
	            Constants.kEltarenColorFontDay : Constants.kEltarenColorFontNight;

            #region ---------- COLOR ----------
            dspStatusTextBlock.Foreground = new SolidColorBrush(textColor);
            modelLabel.Foreground = new SolidColorBrush(textColor);
            serialLabel.Foreground = new SolidColorBrush(textColor);
            firmwareLabel.Foreground = new SolidColorBrush(textColor);

            switchOnLabel.Foreground = new SolidColorBrush(textColor);
            switchOffLabel.Foreground = new SolidColorBrush(textColor);
            autoremoteLabel.Foreground = new SolidColorBrush(textColor);

            dspNewFwTextBlock.Foreground = new SolidColorBrush(textColor);
            wifiStatusTextBlock.Foreground = new SolidColorBrush(textColor);
            wifiSettingsTextBlock.Foreground = new SolidColorBrush(textColor);
            swStatusTextBlock.Foreground = new SolidColorBrush(textColor);
            swLabel.Foreground = new SolidColorBrush(textColor);
            buildLabel.Foreground = new SolidColorBrush(textColor);
            themeLabel.Foreground = new SolidColorBrush(textColor);
            langLabel.Foreground = new SolidColorBrush(textColor);
            newSwTextBlock.Foreground = new SolidColorBrush(textColor);
            wifiCurrentLabel.Foreground = new SolidColorBrush(textColor);
            wifiLocalLabel.Foreground = new SolidColorBrush(textColor);

            ssidLabel.Foreground = new SolidColorBrush(textColor);
            encryptionLabel.Foreground = new SolidColorBrush(textColor);
            keyLabel.Foreground = new SolidColorBrush(textColor);
            channelLabel.Foreground = new SolidColorBrush(textColor);
            #endregion

            String imageTheme = ThemeMonitor.GetInstance().stringCurrentTheme();
            // Image paths are formed as base name + theme suffix + ".png"; with a suffix S, the
            // DSP panel loads "/Resources/back_5_row_panel" + S + ".png". A relative Uri resolves
            // against the application's resources, so a file for each theme suffix must exist.
            DSPStatusBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_5_row_panel"	+ ThemeMonitor.GetInstance().stringCurrentTheme() +".png", UriKind.Relative));
            swStatusBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_bridge_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            wifiStatusBackgroundImage.Source = new BitmapImage(new Uri("/Resources/back_3_row_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            wifiSettingsBackgroundImage.Source = new BitmapImage (new Uri("/Resources/back_bridge_panel" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));

            dspStatusBackIconImage.Source = new BitmapImage (new Uri("/Resources/rounded_back_icon_big" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            swStatusBackIconImage.Source = new BitmapImage  (new Uri("/Resources/rounded_back_icon_big" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
            wifiStatusBackIconImage.Source = new BitmapImage(new Uri("/Resources/rounded_back_icon_big" + ThemeMonitor.GetInstance().stringCurrentTheme() + ".png", UriKind.Relative));
        }

        private void updateLanguageSelector()
        {
            langButton.SelectedIndex =  DSPCultures.GetInstance().indexOfCurrentCulture();
        }

        #region UPDATE DATA
        /// <summary>
        /// Fills the model, serial and firmware fields only while connected; when disconnected they
        /// are blanked and the firmware download button is disabled.
        /// </summary>
        private void updateDSPStatusInfo()
        {
            if (Connector.Connected())
            {
                String barcode = DSPDevice.GetInstance().Barcode;
	            // Shows only the last four characters of the barcode, so "ABC12345" appears as
	            // "2345"; Substring throws if the barcode is shorter than four characters.
	            serialValueLabel.Content = barcode.Substring(barcode.Length - 4, 4);
                firmwareValueTextBlock.Content = DSPDevice.GetInstance().Firmware;

                // Firmware download stays disabled while the device reports its firmware as the
                // latest version and becomes clickable otherwise.
                if (DSPDevice.GetInstance().isFWLastVersion)
                    fwDownloadButton.State = ButtonState.Disabled;
                else
                    fwDownloadButton.State = ButtonState.NotSelected;

                // Only these two device types set the model text; any other type leaves the label
                // as it was.
                if (DSPDevice.GetInstance().DeviceType == DSPDeviceEnum.IXVEVIK_E800)
                    modelValueLabel.Content = "IXVEVIK-MELMEDEX";
                else if (DSPDevice.GetInstance().DeviceType == DSPDeviceEnum.IXVEVIK_E802)
                    modelValueLabel.Content = "IXVEVIK-E802 DSP";
            }

            else
            {
                modelValueLabel.Content = "";
                serialValueLabel.Content = "";
                firmwareValueTextBlock.Content = "";
                fwDownloadButton.State = ButtonState.Disabled;
            }

            switchOnButton.SelectedIndex = DSPDevice.GetInstance().SwitchOn;
        }

        /// <summary>
        /// Selector index equals the delay in seconds, matching the "0s"–"10s" items added on
        /// Loaded.
        /// </summary>
        private void updateSwitchOnOff()
        {
            switchOnButton.SelectedIndex = DSPDevice.GetInstance().SwitchOn;
            switchOffButton.SelectedIndex = DSPDevice.GetInstance().SwitchOff;
        }

        /// <summary>
        /// Any autoremote value other than OFF shows the button selected with the title "ON".
        /// </summary>
        private void updateAutoremoteButton()
        {
            autoremoteButton.State = ((DSPDevice.GetInstance().AutoremoteActive == DSPDeviceAutoremote.OFF) ? ButtonState.NotSelected : ButtonState.Selected);
            autoremoteButton.Title = (DSPDevice.GetInstance().AutoremoteActive == DSPDeviceAutoremote.OFF) ? "OFF" : "ON";
        }

        private void updateAutoswitchButton()
        {
            autoSwitchButton.State = ((DSPDevice.GetInstance().AutoswitchActive == DSPDeviceAutoremote.OFF) ? ButtonState.NotSelected : ButtonState.Selected);
            autoSwitchButton.Title = (DSPDevice.GetInstance().AutoswitchActive == DSPDeviceAutoremote.OFF) ? "OFF" : "ON";
        }

        /// <summary>
        /// The software version comes from the running assembly and the build text from Constants;
        /// the theme selector is set by casting the current Theme to its list index.
        /// </summary>
        private void updateSoftwareInfo()
        {
            swValueLabel.Content = getRunningVersion().ToString();

            buildValueTextBlock.Content = Constants.BuildVersion();
            themeButton.SelectedIndex = (int)ThemeMonitor.GetInstance().CurrentTheme;

            // Both hasNewVersion and finishCheck hide the new-software notice and disable its
            // download button; every other tracker state shows them.
            if ((VTVersionTracker.Tracker().currentState == VTVersionTrackerState.hasNewVersion) ||
                (VTVersionTracker.Tracker().currentState == VTVersionTrackerState.finishCheck))
            {
                newSwTextBlock.Visibility = Visibility.Hidden;
                swDownloadButton.State = ButtonState.Disabled;
            }

            else
            {
                newSwTextBlock.Visibility = Visibility.Visible;
                swDownloadButton.State = ButtonState.NotSelected;
            }
        }

        private void updateWiFiFWInfo()
        {
            wifiLocalValueLabel.Content = WiFiModule.SharedModule().stringLocalFWVersion();
            updateWiFiFWButton();
        }

        /// <summary>
        /// Copies the module's current SSID, key, channel, encryption and mode into the working
        /// fields; this discards any unsaved edits.
        /// </summary>
        private void updateWiFiSettingsData()
        {
            WiFiModule module = WiFiModule.SharedModule();
            ssidString = module.getWiFiSSID();
            keyString = module.getWiFiKey();
            wifiChannel = module.getWiFiChannel();
            wifiEncryption = module.getWiFiEncryption();
            wifiMode = module.getWiFiMode();
        }

        private void updateWiFiInfo()
        {
            // The module's firmware version is read only when the PC is on the DSP's WiFi network
            // and no USB host is plugged in; otherwise "---" is shown.
            if ((WiFiModule.IsConnectedToDSPWifi()) && (!USBHost.SharedHost().IsPlugged))
            {
                wifiCurrentValueLabel.Content = WiFiModule.SharedModule().getModuleVersion();
            }
            else
            {
                wifiCurrentValueLabel.Content = "---";
            }
            updateWiFiFWButton();
        }

        /// <summary>
        /// Draws the WiFi settings controls from the working fields; edits are allowed only under
        /// the same WiFi-and-no-USB condition, and in the other case the text boxes are cleared and
        /// locked and Apply is disabled.
        /// </summary>
        private void updateWiFiSettings()
        {
            if ((WiFiModule.IsConnectedToDSPWifi()) && (!USBHost.SharedHost().IsPlugged))
            {
                wifiApplyButton.State = ButtonState.NotSelected;
                wifiUndoButton.State = ButtonState.NotSelected;
                ssidValueTextBox.IsEnabled = true;
                encryptionButton.Enabled = true;
                keyValueTextBox.IsEnabled = true;
                channelButton.Enabled = true;
                ssidValueTextBox.Text = ssidString;
                // Encryption maps to selector positions 0, 1 and 2; for none the key box is
                // emptied, while psk and psk2 show the stored key.
                switch (wifiEncryption)
                {
                    case WiFiEncryption.none:
                        encryptionButton.SelectedIndex = 0;
                        keyValueTextBox.Text = "";
                        keyValueTextBox.IsEnabled = true;
                        break;
                    case WiFiEncryption.psk:
                        encryptionButton.SelectedIndex = 1;
                        keyValueTextBox.Text = keyString;
                        keyValueTextBox.IsEnabled = true;
                        break;
                    case WiFiEncryption.psk2:
                        encryptionButton.SelectedIndex = 2;
                        keyValueTextBox.Text = keyString;
                        keyValueTextBox.IsEnabled = true;
                        break;
                }
                // Relies on the channel list position equalling the enum value, as set up in
                // initChannels.
                channelButton.SelectedIndex = (int)wifiChannel;
            }

            else
            {
                wifiApplyButton.State = ButtonState.Disabled;
                wifiUndoButton.State = ButtonState.NotSelected;
                ssidValueTextBox.Text = "";
                keyValueTextBox.Text = "";
                ssidValueTextBox.IsEnabled = false;
                encryptionButton.Enabled = false;
                keyValueTextBox.IsEnabled = false;
                channelButton.Enabled = false;
            }
        }

        /// <summary>
        /// The check button is always clickable; Update is enabled only when the PC is on the DSP's
        /// WiFi, both versions are known, and the locally downloaded firmware is strictly newer
        /// than the module's.
        /// </summary>
        private void updateWiFiFWButton()
        {
            WiFiModule module = WiFiModule.SharedModule();
            wifiFwDownloadButton.State = ButtonState.NotSelected;
            wifiFwDownloadButton.Title = LocalizerStrings.LocalizeString("Check new firmware", "Check new firmware");
            wifiFwUploadButton.Title = LocalizerStrings.LocalizeString("Update", "Update");
            if (!WiFiModule.IsConnectedToDSPWifi())
            {
                wifiFwUploadButton.State = ButtonState.Disabled;
            }
            else
            {
                if ((module.getModuleVersion() == null) || (module.stringLocalFWVersion() == null))
                {
                    wifiFwUploadButton.State = ButtonState.Disabled;
                }
                else
                {
                    // Version parsing expects dotted numeric text and throws on anything else.
                    Version currentVersion = new Version(module.getModuleVersion());
                    Version localVersion = new Version(module.stringLocalFWVersion());
                    // Example: module "1.2.0" and local "1.3.0" compare greater than zero, so
                    // Update is enabled; equal versions or an older local copy keep it disabled.
                    if (localVersion.CompareTo(currentVersion) > 0)
                        wifiFwUploadButton.State = ButtonState.NotSelected;
                    else
                        wifiFwUploadButton.State = ButtonState.Disabled;
                }
            }
        }
        #endregion

        private Version getRunningVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
        #endregion

        #region ---------- INTERFACE_WiFiCloudDownloadProtocol & WiFiUpdateProgressInterface ----------
        public void wifiCloudDidStartDownload()
        {

        }
        /// <summary>
        /// Download callbacks are marshalled with Dispatcher.Invoke because WPF controls may only
        /// be touched on their own thread; Invoke blocks the caller until the refresh has run.
        /// </summary>
        public void wifiCloudDidFinishDownload()
        {
            Action action = new Action(() =>
            {
                // Refreshes the available-firmware label and the Update button state after a
                // download.
                updateWiFiFWInfo();
            });
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        public void wifiCloudDidError(string msgError)
        {
            Action action = new Action(() =>
            {
            });
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }
        public void wifiCloudDidDownload(long bytes, long total)
        {
            Action action = new Action(() =>
            {

            });
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        public void wifiUpdateDidStart()
        {

        }
        /// <summary>
        /// After an update finishes, the working copy is reloaded from the module and redrawn,
        /// replacing any unsaved edits.
        /// </summary>
        public void wifiUpdateDidFinish()
        {
            Action action = new Action(() =>
            {
                updateWiFiSettingsData();
                updateWiFiSettings();
            });
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        public void wifiUpdateDidError(string msgError)
        {
        }
        public void wifiUpdateDidProgress(string progressString)
        {
        }
        public void wifiUpdateDidUpload(long bytes, long total)
        {
            
        }
        #endregion

        #region ---------- ACTIONS ----------
        #region DSP STATUS ACTIONS
        /// <summary>
        /// The index is the delay in seconds because items run "0s" to "10s" in order.
        /// </summary>
        private void SwitchOnButton_selectionEvent(SelectorButton source, int index)
        {
            DSPDevice.GetInstance().changeSwitchOnDelay(index);
        }

        private void SwitchOffButton_selectionEvent(SelectorButton source, int index)
        {
            DSPDevice.GetInstance().changeSwitchOffDelay(index);
        }

        /// <summary>
        /// Creates a new AutoremotePanel in a popup below the button each time; StaysOpen false
        /// closes it on a click outside.
        /// </summary>
        private void AutoremoteButton_clickEvent(BasicButton sender)
        {
            AutoremotePanel panel = new AutoremotePanel();
            Popup popup = new Popup();
            popup.PopupAnimation = PopupAnimation.Fade;
            popup.Placement = PlacementMode.Bottom;
            popup.VerticalOffset = 5;
            // With the 120-wide button this is 120 − 340 = −220, moving the popup 220 units left
            // of the button's left edge.
            popup.HorizontalOffset = autoremoteButton.Width - 340;
            popup.Child = panel;
            popup.PlacementTarget = autoremoteButton;
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }

        private void AutoswitchButton_clickEvent(BasicButton sender)
        {
            AutoswitchPanel panel = new AutoswitchPanel();
            Popup popup = new Popup();
            popup.PopupAnimation = PopupAnimation.Fade;
            popup.Placement = PlacementMode.Bottom;
            popup.VerticalOffset = 5;
            popup.HorizontalOffset = autoSwitchButton.Width - 340;
            popup.Child = panel;
            popup.PlacementTarget = autoSwitchButton;
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Opens the device's cloud URL with the shell's default handler for that address.
        /// </summary>
        private void FwDownloadButton_clickEvent(BasicButton sender)
        {
            Process.Start(DSPDevice.GetInstance().CloudURL);
        }

        /// <summary>
        /// Opens the install address of the software version MainWindow last got from the version
        /// tracker, with the same web-address check as MainWindow's update prompt.
        /// </summary>
        private void SwDownloadButton_clickEvent(BasicButton sender)
        {
            VTVersion version = ((MainWindow)Application.Current.MainWindow).cloudVersion;
            if (version != null && MainWindow.IsWebUrl(version.instalURL))
                Process.Start(version.instalURL);
        }
        #endregion
        #region WIFI STATUS ACTIONS
        /// <summary>
        /// Asks the module to look for newer remote firmware; its results come back through the
        /// download callbacks and status event.
        /// </summary>
        private void WifiFwDownloadButton_clickEvent(BasicButton sender)
        {
            WiFiModule.SharedModule().checkRemoteFirmware();
        }

        /// <summary>
        /// An update is refused while the device connection is open; otherwise the user must
        /// confirm with Yes before updateWiFiFW is called.
        /// </summary>
        private void WifiFwUploadButton_clickEvent(BasicButton sender)
        {
            if (Connector.GetInstance().IsConnected)
            {


				var messageBoxStandardButtons = MessageBoxButton.OK;
                var messageBoxImage = MessageBoxImage.Exclamation;
                var message = String.Format(LocalizerStrings
                 .LocalizeString("Sorry but you have to disconnect from %@ first", "Disconnect first message"),
                 DSPDevice.GetDeviceName());
                var result = MessageBox.Show(message, DSPDevice.GetDeviceName(), messageBoxStandardButtons, messageBoxImage);
            }
            else
            {

				var messageBoxStandardButtons = MessageBoxButton.YesNo;
                var messageBoxImage = MessageBoxImage.Question;
                var message = String.Format(LocalizerStrings
                    .LocalizeString("In order to update WiFi module please don't remove power supply to %@ and to WiFi module. Alfter update process, system will rebooted. Are you sure?", "WiFi Fw update message"),
                    DSPDevice.GetDeviceName());
                var result = MessageBox.Show(message, DSPDevice.GetDeviceName(), messageBoxStandardButtons, messageBoxImage);
                if (result == MessageBoxResult.Yes)
                {
                    WiFiModule.SharedModule().updateWiFiFW();
                }
            }
        }

        /// <summary>
        /// Discards edits by reloading the working copy from the module and redrawing the controls.
        /// </summary>
        private void WifiUndoButton_clickEvent(BasicButton sender)
        {
            updateWiFiSettingsData();
            updateWiFiSettings();
        }

        /// <summary>
        /// Three outcomes: refuse while the device connection is open, refuse when an encrypted
        /// mode has a key shorter than eight characters, otherwise ask for confirmation and send
        /// the settings.
        /// </summary>
        private void WifiApplyButton_clickEvent(BasicButton sender)
        {
            if (Connector.GetInstance().IsConnected)
            {
                var messageBoxStandardButtons = MessageBoxButton.OK;
                var messageBoxImage = MessageBoxImage.Exclamation;
                var message = String.Format(LocalizerStrings
                .LocalizeString("Please disconnect %@ first", "Please disconnect %@ first"),
                DSPDevice.GetDeviceName());
                var result = MessageBox.Show(message, DSPDevice.GetDeviceName(), messageBoxStandardButtons, messageBoxImage);
            }
            else if (wifiEncryption != WiFiEncryption.none && keyValueTextBox.Text.Length < 8)
            {
                var messageBoxStandardButtons = MessageBoxButton.OK;
                var messageBoxImage = MessageBoxImage.Exclamation;
                var message = LocalizerStrings
                  .LocalizeString("Encryption key must be 8 characters at least", "Key length");
				MessageBox.Show(message, DSPDevice.GetDeviceName(), messageBoxStandardButtons, messageBoxImage);
			}
                else
            {
				var messageBoxStandardButtons = MessageBoxButton.YesNo;
                var messageBoxImage = MessageBoxImage.Question;
                var message = LocalizerStrings
                    .LocalizeString("WiFI settings are going to be updated, please don't disconnect WiFi network. Are you sure?", "WiFi settings update message");
                var result = MessageBox.Show(message, DSPDevice.GetDeviceName(), messageBoxStandardButtons, messageBoxImage);
                if (result == MessageBoxResult.Yes)
                {
                    // Keys sent are ssid, mode, channel, encryption and key; SSID and key come
                    // from the text boxes, while channel and encryption come from the working
                    // fields.
                    Dictionary<String, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add("ssid", ssidValueTextBox.Text);
                    dictionary.Add("mode", "ap");
                    // The automatic channel is sent as "auto"; any other channel is sent as its
                    // integer value in text, the same number as its position in the channel list.
                    if (wifiChannel == WiFiChannel.auto)
                        dictionary.Add("channel", "auto");
                    else
                        dictionary.Add("channel", (int)wifiChannel + "");

                    // The encryption word is chosen from the working field; "none" always sends an
                    // empty key regardless of the key box.
                    switch (wifiEncryption)
                    {
                        case WiFiEncryption.none:
                            dictionary.Add("encryption", "none");
                            dictionary.Add("key", "");
                            break;
                        case WiFiEncryption.psk:
                            dictionary.Add("encryption", "psk");
                            dictionary.Add("key", keyValueTextBox.Text);
                            break;
                        case WiFiEncryption.psk2:
                            dictionary.Add("encryption", "psk2");
                            dictionary.Add("key", keyValueTextBox.Text);
                            break;
                    }
                    WiFiModule.SharedModule().saveWiFiSettings(dictionary);
                }
            }
        }

        /// <summary>
        /// Keeps the SSID starting with "IXVEVIK-MELMEDEX": "IXVEVIK-MELMEDEX-Car" is kept, while "MyNet" or
        /// "x IXVEVIK-MELMEDEX" (prefix found at index 2) is reset to the bare prefix with the caret at
        /// the end.
        /// </summary>
        private void SsidTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textEnry = ssidValueTextBox.Text;
            if (!textEnry.Contains("IXVEVIK-MELMEDEX") || textEnry.IndexOf("IXVEVIK-MELMEDEX") > 0)
            {
                // Setting Text here raises TextChanged again; that second pass finds the prefix at
                // index 0 and stops. The handler also runs when the page itself assigns Text, so
                // those values are normalized the same way.
                ssidValueTextBox.Text = "IXVEVIK-MELMEDEX";
                ssidValueTextBox.SelectionStart = ssidValueTextBox.Text.Length;
            }
            ssidString = ssidValueTextBox.Text;
        }

        /// <summary>
        /// Copies the current channel, key and SSID from the controls into the working fields
        /// before redrawing, because updateWiFiSettings rewrites the controls from those fields and
        /// would otherwise drop edits not yet stored.
        /// </summary>
        private void EncryptionButton_selectionEvent(SelectorButton source, int index)
        {
            switch (encryptionButton.SelectedIndex)
            {
                // Position 0 is open encryption, so the stored key is cleared.
                case 0:
                    wifiChannel = (WiFiChannel)channelButton.SelectedIndex;
                    keyString = "";
                    ssidString = ssidValueTextBox.Text;
                    wifiEncryption = WiFiEncryption.none;
                    break;
                case 1:
                    wifiChannel = (WiFiChannel)channelButton.SelectedIndex;
                    keyString = keyValueTextBox.Text;
                    ssidString = ssidValueTextBox.Text;
                    wifiEncryption = WiFiEncryption.psk;
                    break;
                case 2:
                    wifiChannel = (WiFiChannel)channelButton.SelectedIndex;
                    keyString = keyValueTextBox.Text;
                    ssidString = ssidValueTextBox.Text;
                    wifiEncryption = WiFiEncryption.psk2;
                    break;
            }
            updateWiFiSettings();
        }

        /// <summary>
        /// Takes the same snapshot as the encryption handler so redrawing keeps the typed SSID and
        /// key, and stores the channel by casting the list index to WiFiChannel.
        /// </summary>
        private void ChannelButton_selectionEvent(SelectorButton source, int index)
        {
            wifiChannel = (WiFiChannel)channelButton.SelectedIndex;
            keyString = keyValueTextBox.Text;
            ssidString = ssidValueTextBox.Text;
            updateWiFiSettings();
        }

        /// <summary>
        /// Opens at most one certificates window; while it is open, clicks do nothing and the
        /// button stays selected.
        /// </summary>
        private void CertificatesButton_clickEvent(BasicButton sender)
        {
			if (certificatesWindow == null)
			{
				certificatesWindow = new CertificatesWindow();
				certificatesWindow.closeEvent += CertificatesWindow_closeEvent;
				certificatesWindow.Show();
				certificatesButton.State = ButtonState.Selected;
			}
        }
        #endregion
        #region SW STATUS
        /// <summary>
        /// The index casts directly to Theme (0 Day, 1 Night); ThemeMonitor then raises its change
        /// event, which redraws colours through SettingsPage_changeEvent.
        /// </summary>
        private void ThemeButton_selectionEvent(SelectorButton source, int index)
        {
            ThemeMonitor.GetInstance().CurrentTheme = (Theme)index;
        }

		private void SettingsPage_changeEvent()
		{
			updateTheme();
		}

		private void SettingsPage_cultureChangeEvent()
		{
			updateLabel();
		}

		/// <summary>
		/// Clears the reference so the next click can open a new window, and unselects the button.
		/// </summary>
		private void CertificatesWindow_closeEvent()
		{
			certificatesWindow = null;
			certificatesButton.State = ButtonState.NotSelected;
		}

		/// <summary>
		/// Setting CurrentCulture triggers the culture change event, which re-runs updateLabel.
		/// </summary>
		private void LangButton_selectionEvent(SelectorButton source, int index)
		{
			var languages = DSPCultures.GetInstance().getAvailableCultures();
			DSPCultures.GetInstance().CurrentCulture = languages.ElementAt(index);
		}

		#endregion
		#endregion

        #region ---------- NOTIFICATIONS ----------
        /// <summary>
        /// Tracker notifications are moved onto the UI thread before the software panel is
        /// refreshed.
        /// </summary>
        private void SettingsPage_trackerEvent(VTVersionTrackerState state, VTVersion version)
        {
            Dispatcher.Invoke(() =>
            {
                updateSoftwareInfo();
            });
        }

        /// <summary>
        /// Any module status change reloads the working copy first, then redraws the firmware
        /// labels, version, settings and buttons that read from it.
        /// </summary>
        private void SettingsPage_statusEventWiFiModule(WiFiModule module)
        {
            Action action = new Action(() =>
            {
                updateWiFiSettingsData();
                updateWiFiFWInfo();
                updateWiFiInfo();
                updateWiFiSettings();
                updateWiFiFWButton();
            });
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Each change kind refreshes only its part of the page on the UI thread; allDataChanged
        /// refreshes autoremote, autoswitch and DSP status together, and other kinds are ignored.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<String, object> accessoryData)
        {
            System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Normal;

            switch (change)
            {
                // updateSwitchOnOff sets both the on and off selectors, so this one case covers
                // both delays.
                case TypeChangeEnum.switchDelaysOnChange:
                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        updateSwitchOnOff();
                    }));
                    break;
                case TypeChangeEnum.autoremoteSettingsChange:
                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        updateAutoremoteButton();
                    }));
                    break;
                case TypeChangeEnum.autoswitchSettingsChange:
                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        updateAutoswitchButton();
                    }));
                    break;
                case TypeChangeEnum.dspInformationChanged:
                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        updateDSPStatusInfo();
                    }));
                    break;
                case TypeChangeEnum.allDataChanged:
                    Dispatcher.Invoke(priority, new Action(() =>
                    {
                        updateAutoremoteButton();
                        updateAutoswitchButton();
                        updateDSPStatusInfo();
                    }));
                    break;
            }
        }
        #endregion
    }
}
