/*
 * Binds six preset buttons to the shared DSPDevice singleton and turns each button's events
 * (select, export, import, factory restore, copy, load, store, delete) into device calls, DSP
 * transmissions and confirmation dialogs. On Loaded it pairs each button with the setup at a
 * zero-based tag, gives it a one-based slot number, marks the device's selected preset and
 * subscribes to the device's change event; Unloaded removes that subscription. Device changes come
 * back through DSPDevice_changeEvent, which runs on the UI thread and either refreshes whole
 * buttons, refreshes only their in-DSP icons, or moves the selection. Most actions branch on the
 * connector's connection state: connected paths start the main window's animation and send JSON to
 * the DSP, while offline paths only select the setup locally through the device.
 */
using DaldeLor;
using DaldeLor.CertificationCenter;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Connection;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELTETO.Graphic.Panels
{

    public partial class TuningPresetPanel : UserControl
    {
        /// <summary>
        /// Holds the six PresetButton controls in slot order, so index i is the button whose
        /// SlotTag is i + 1. Every handler casts items back to PresetButton, so nothing else may be
        /// added. It is filled once, and the Count check in initButtons relies on it never being
        /// cleared.
        /// </summary>
        ArrayList presetButtonList = new ArrayList();
 

        public TuningPresetPanel()
        {
            // The list stays empty here; it is filled on Loaded, once the XAML buttons created by
            // InitializeComponent exist.
            InitializeComponent();
      
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Buttons are bound before the subscription, so any change event handled after this
            // line finds the list already filled.
            initButtons();
            // Loaded can fire again after Unloaded when the control is re-shown; each Loaded adds
            // one handler and each Unloaded removes one, so there is a single subscription as long
            // as the two alternate.
            DSPDevice.GetInstance().changeEvent += new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate still removes the handler added in Loaded, because delegates compare
            // equal by target and method. Without this the singleton would keep calling into the
            // panel after it leaves the visual tree.
            DSPDevice.GetInstance().changeEvent -= new DSPDevicetDataDidChange(DSPDevice_changeEvent);
        }

    
        /// <summary>
        /// Binds the buttons only on the first call, but re-applies the device's selected preset on
        /// every call, so each Loaded marks the current slot again.
        /// </summary>
        private void initButtons()
        {
            
            //Load and Store preset buttons on Tuning view
            if (presetButtonList.Count == 0)
            {
                // The insertion order defines each button's slot number and setup tag in the loop
                // below, so presetButton0 must come first.
                presetButtonList.Add(presetButton0);
                presetButtonList.Add(presetButton1);
                presetButtonList.Add(presetButton2);
                presetButtonList.Add(presetButton3);
                presetButtonList.Add(presetButton4);
                presetButtonList.Add(presetButton5);

                // Worked example: i = 0 gives setup tag 0 and SlotTag 1; i = 5 gives setup tag 5
                // and SlotTag 6.
                for (int i = 0; i < presetButtonList.Count; i++)
                {
                    PresetButton b = (PresetButton)presetButtonList[i];
                    // getSetupWithTag is zero-based while SlotTag is one-based; Button_copyEvent
                    // (toSlotTag - 1) and Button_deleteEvent (SlotTag - 1) keep the same offset.
                    b.Setup = DSPDevice.GetInstance().getSetupWithTag(i);
                    b.SlotTag = i + 1;
                    // All eight handlers are attached only inside the Count == 0 guard, so
                    // repeated Loaded events never attach duplicates that would run an action
                    // twice per click.
                    b.selectionEvent += new PresetSelectionEvent(Button_selectionEvent);
                    b.exportEvent += new PresetExportEvent(Button_exportEvent);
                    b.importEvent += new PresetImportEvent(Button_importEvent);
                    b.factoryEvent += new PresetFactoryConfigurationEvent(Button_factoryEvent);
                    b.copyEvent += new PresetConfigurationCopyEvent(Button_copyEvent);
                    b.loadEvent += new PresetLoadFromDSPEvent(Button_loadEvent);
                    b.storeEvent += new PresetStoreToDSPEvent(Button_storeEvent);
                    b.deleteEvent += new PresetDeleteFromDSPEvent(Button_deleteEvent);
                }
            }
            // SelectedPreset is read as a one-based slot; it must lie in 1..6, otherwise the
            // ArrayList index below throws ArgumentOutOfRangeException.
            int selectedSlot = DSPDevice.GetInstance().SelectedPreset;

            // Example: SelectedPreset 3 maps to index 2, which is presetButton2 with SlotTag 3.
            PresetButton presetButton = (PresetButton)presetButtonList[selectedSlot-1];
            // Only this button's state is set here; the other buttons keep whatever state they
            // already had.
            presetButton.State = ButtonState.Selected;
            // When the selected setup has no configuration yet, it is filled in, and Changed is
            // then cleared so the fill is not treated as a user edit by paths that test Changed
            // first, such as Button_selectionEvent.
            if (!presetButton.Setup.haveConfiguration())
            {
                presetButton.Setup.updateConfiguration();
                presetButton.Setup.Changed = false;
            }
        }

        /// <summary>
        /// Fully refreshes every button; used for change types that affect what the buttons show,
        /// such as name, notes, owner and lock state.
        /// </summary>
        private void updatePresetButton()
        {
            foreach (PresetButton b in presetButtonList)
            {
                b.updateButton();
            }
        }

        /// <summary>
        /// Refreshes only the in-DSP icon of each button; used for the per-slot and per-device
        /// status changes reported by the DSP.
        /// </summary>
        private void updateIndDSPPresetButton()
        {
            foreach (PresetButton b in presetButtonList)
            {
                b.updateInDSPIcon();
            }
        }

        /// <summary>
        /// Clicking a button that is already Selected does nothing. When connected, the cases are
        /// tried in this order: local edits (Changed) are sent; a setup stored in the DSP is read
        /// back; a setup in the DSP but not stored is sent; a setup with a configuration is sent;
        /// otherwise either the default is applied or the slot is taken over locally. When offline,
        /// the setup is only selected through the device.
        /// </summary>
        private void Button_selectionEvent(Object sender)
        {
            PresetButton presetSelected = (PresetButton)sender;
            Setup selectedSetup = presetSelected.Setup;
            Console.WriteLine("Button_selectionEvent button " + presetSelected.SlotTag + " setup " + selectedSetup.SetupTag);
            if (Connector.Connected() && presetSelected.State != ButtonState.Selected)
            {
                // Changed is tested before IsInDSP, so unsaved edits are sent to the DSP even when
                // the slot is also stored there.
                if (selectedSetup.Changed)
                {
                    Console.WriteLine("DOVREI INVIARE QUESTA CONFIGURAZIONE AL DSP");


                    // startAnimation
                    MainWindow window = (MainWindow)Application.Current.MainWindow;
                    window.startAnimation();
                    // The selection loop below runs right after sending, so the buttons and
                    // SelectedPreset change without waiting for any change event from the device.
                    PresetConfigurationSender.SendJSONConfigurationToDSP(selectedSetup.SetupJSON);
                    // Marks exactly one button Selected and stores its one-based SlotTag in the
                    // device's SelectedPreset; every other button is set to NotSelected.
                    foreach (PresetButton b in presetButtonList)
                    {
                        if (b != presetSelected)
                        {
                            b.State = ButtonState.NotSelected;
                        }
                        else
                        {
                            presetSelected.State = ButtonState.Selected;
                            DSPDevice.GetInstance().SelectedPreset = Convert.ToInt16(b.SlotTag);
                        }
                    }
                }
                else
                {
                    // On the StoredDSP path no button state changes; in this panel only the
                    // CONFIGURATION_SLOT case of DSPDevice_changeEvent moves the selection from
                    // device data.
                    if (selectedSetup.IsInDSP)
                    {
                        if (selectedSetup.StoredDSP)
                        {
                            MainWindow window = (MainWindow)Application.Current.MainWindow;
                            window.startAnimation();
                            DSPDevice.GetInstance().readSetupForSlot(Convert.ToInt16(presetSelected.SlotTag));
                        }
                        else
                        {
                            MainWindow window = (MainWindow)Application.Current.MainWindow;
                            window.startAnimation();
                            // A setup present in the DSP but not stored there is handled like an
                            // edited one: its JSON is sent and the selection is updated locally.
                            PresetConfigurationSender.SendJSONConfigurationToDSP(selectedSetup.SetupJSON);
                            foreach (PresetButton b in presetButtonList)
                            {
                                // Comparing with sender is the same as comparing with
                                // presetSelected, since presetSelected is sender cast to
                                // PresetButton.
                                if (b != sender)
                                {
                                    b.State = ButtonState.NotSelected;
                                }
                                else
                                {
                                    presetSelected.State = ButtonState.Selected;
                                    DSPDevice.GetInstance().SelectedPreset = Convert.ToInt16(presetSelected.SlotTag);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A setup not known to the DSP but holding a configuration is sent as it
                        // is.
                        if (selectedSetup.haveConfiguration())
                        {
                            MainWindow window = (MainWindow)Application.Current.MainWindow;
                            window.startAnimation();

                            Console.WriteLine("DOVREI INVIARE QUESTA CONFIGURAZIONE AL DSP 2");
                            PresetConfigurationSender.SendJSONConfigurationToDSP(selectedSetup.SetupJSON);
                            foreach (PresetButton b in presetButtonList)
                            {
                                if (b != presetSelected)
                                {
                                    b.State = ButtonState.NotSelected;
                                }
                                else
                                {
                                    presetSelected.State = ButtonState.Selected;
                                    DSPDevice.GetInstance().SelectedPreset = Convert.ToInt16(presetSelected.SlotTag);
                                }
                            }

                        }
                        else
                        {
                            // With no configuration in the clicked slot, permission is read from
                            // the device's currently selected setup, the one being switched away
                            // from, not from the clicked slot.
                            Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
                            if (!currentSetup.areChangesAllowed())
                            {
                                MessageBoxButton button = MessageBoxButton.OK;
                                MessageBoxImage icon = MessageBoxImage.Exclamation;
                                String messageBoxText = LocalizerStrings.LocalizeString("Sorry, you can't start new preset from this one, you have no permissions. Default configuration will be set", "New preset from private message");
                                // The dialog offers only OK and its result is not read; the
                                // default configuration is applied whatever the user does.
                                MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

                                var jsonDefault = DSPDevice.GetInstance().getDefaultJSONConfiguration();
                                MainWindow window = (MainWindow)Application.Current.MainWindow;
                                window.startAnimation();

                                Console.WriteLine("DOVREI INVIARE QUESTA CONFIGURAZIONE AL DSP 2");
                                // The default is stored in the clicked slot locally before
                                // jsonDefault is sent to the DSP; button states are not changed on
                                // this path.
                                DSPDevice.GetInstance().selectSetupForSlot(DSPDevice.GetInstance().getDefaultJSONConfiguration(), presetSelected.SlotTag);
                                PresetConfigurationSender.SendJSONConfigurationToDSP(jsonDefault);
                            }
                            else
                            {

                                // When changes are allowed nothing is sent; checkOriginal is
                                // called on the clicked setup and the selection is then moved to
                                // it locally.
                                selectedSetup.checkOriginal();
                                foreach (PresetButton b in presetButtonList)
                                {
                                    if (b != presetSelected)
                                    {
                                        b.State = ButtonState.NotSelected;
                                    }
                                    else
                                    {
                                        presetSelected.State = ButtonState.Selected;
                                        DSPDevice.GetInstance().SelectedPreset = Convert.ToInt16(presetSelected.SlotTag);
                                    }
                                }

                            }

                        }


                    }

                }
            }
            else if (presetSelected.State != ButtonState.Selected)
            {
                Console.WriteLine("seleziona slot " + presetSelected.SlotTag);

                // Offline path: nothing is sent to the DSP and no button state is set here, so the
                // buttons change only if the device later reports it.
                if (selectedSetup.haveConfiguration())
                {
                    DSPDevice.GetInstance().selectSetupForSlot(selectedSetup.SetupJSON, presetSelected.SlotTag);
                }
                else
                {
                    Setup currentSetup = DSPDevice.GetInstance().SelectedSetup;
                    // Same permission rule as the connected path: the currently selected setup
                    // decides whether the clicked empty slot may start from it.
                    if (!currentSetup.areChangesAllowed())
                    {
                        
                        MessageBoxButton button = MessageBoxButton.OK;
                        MessageBoxImage icon = MessageBoxImage.Exclamation;
                        String messageBoxText = LocalizerStrings.LocalizeString("Sorry, you can't start new preset from this one, you have no permissions. Default configuration will be set", "New preset from private message");
                        MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

                        // Without permission the clicked slot receives the device's default
                        // configuration after the user dismisses the message.
                        DSPDevice.GetInstance().selectSetupForSlot(DSPDevice.GetInstance().getDefaultJSONConfiguration(), presetSelected.SlotTag);
                    }
                    else
                    {
                        // This call is the same as the one for a slot that has a configuration;
                        // both pass the clicked setup's own SetupJSON.
                        DSPDevice.GetInstance().selectSetupForSlot(selectedSetup.SetupJSON, presetSelected.SlotTag);
                    }
                   
                }

            }
        }


        /// <summary>
        /// A null certificate exports the preset as public with a null owner; a certificate makes
        /// it private and records the certificate ID as owner. The "info" entry must exist and be a
        /// Dictionary&lt;string, Object&gt;, otherwise the lookup or cast throws before anything is
        /// exported.
        /// </summary>
        private void Button_exportEvent(Object sender, Certificate certificate)
        {

            PresetButton presetSelected = (PresetButton)sender;
            Dictionary<string, Object> json = presetSelected.Setup.SetupJSON;
            Dictionary<string,Object> info = (Dictionary<string,Object>)json["info"];
            if (certificate == null)
            {    
                info["ownerId"] = null;
                info["isPrivate"] = false;
            }
            else
            {
                info["ownerId"] = certificate.ID;
                info["isPrivate"] = true;
            }
            // The dictionary with the ownership fields just written is passed together with the
            // setup, so the export carries this ownership.
            DSPDevice.GetInstance().exportConfiguration(json, presetSelected.Setup);

                   


        }

        /// <summary>
        /// Reads a preset file chosen by the user, decrypts and parses it, validates it, and
        /// applies it to the clicked slot through a command of type IMPORT_CONFIGURATION_DEVICE.
        /// Cancelling the dialog does nothing.
        /// </summary>
        private void Button_importEvent(Object sender)
        {

            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Filter = DSPDevice.GetDeviceName() + " Preset (*.apnpr)|*.apnpr";


            openFileDialog1.InitialDirectory = FileSystemManager.ExportPath();
            // ShowDialog returns a nullable bool, so the comparison with true also treats a null
            // result as a cancel.
            if (openFileDialog1.ShowDialog() == true)
            {
                PresetButton presetSelected = (PresetButton)sender;
                // The file is read before the try block, so errors from opening or reading it are
                // not turned into the error message box below.
                StreamReader streamReader = new System.IO.StreamReader(openFileDialog1.FileName);
                String jsonDecrypt = streamReader.ReadToEnd();
                streamReader.Close();
                try
                {
                    // The file holds encrypted text; it is decrypted to a JSON string before
                    // JavaScriptSerializer turns it into nested dictionaries.
                    String json = PelriLor.Help.BinaryEncDec.Decrypt(jsonDecrypt, "");
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Dictionary<string, dynamic> dictionary = serializer.Deserialize<Dictionary<string, dynamic>>(json);
                    // Validation runs before any device or button change, so a file that fails to
                    // decrypt, parse or validate ends in the catch block and nothing is applied.
                    Setup.ValidateConfiguration(dictionary);
                    Console.WriteLine("tutto ok");
                    DSPDevice device = DSPDevice.GetInstance();
                    Setup currentSetup = presetSelected.Setup;
                    Console.WriteLine("tutto ok");
                    // The imported Setup only supplies the title, button title and notes for the
                    // command; the target is the button's current setup stored under "setup".
                    Setup importedSetup = new Setup(dictionary);

                    Dictionary<string, dynamic> accessory = new Dictionary<string, dynamic>();
                    accessory.Add("setupId", -1);
                    accessory.Add("setup", currentSetup);
                    accessory.Add("jsonConf", dictionary);
                    accessory.Add("setupTitle", importedSetup.getSetupTitle());
                    accessory.Add("setupButton", importedSetup.getButtonTitle());
                    accessory.Add("setupNotes", importedSetup.getSetupNotes());

                    Console.WriteLine("title " + importedSetup.getButtonTitle());
                    Command command = new Command(CommandType.CONFIGURATION, accessory);
                    command.TypeChange = TypeChangeEnum.IMPORT_CONFIGURATION_DEVICE;

                    // Connected: the parsed dictionary is sent to the DSP and then the command is
                    // posted. Offline: the dictionary is only selected into the slot locally
                    // before the same command is posted.
                    if (Connector.GetInstance().IsConnected)
                    {
                        // startAnimation
                        MainWindow window = (MainWindow)Application.Current.MainWindow;
                        window.startAnimation();
                        PresetConfigurationSender.SendJSONConfigurationToDSP(dictionary);
                        device.commandPosted(command);
                    }
                    else
                    {
                        device.selectSetupForSlot(dictionary, presetSelected.SlotTag);
                        device.commandPosted(command);


                    }







                }
                catch (Exception ex)
                {
                    // Any exception from decryption, parsing, validation or the apply steps is
                    // logged to the console and its message is shown as an error box.
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    MessageBoxButton button = MessageBoxButton.OK;
                    MessageBoxImage icon = MessageBoxImage.Error;
                    String messageBoxText = ex.Message;
                    MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);
                }

            }
        }

        /// <summary>
        /// Builds a candidate configuration for the chosen restore type, asks for confirmation, and
        /// only on Yes applies it, either by sending it to the DSP or by selecting it locally.
        /// </summary>
        private void Button_factoryEvent(Object sender, PresetDefaultType type)
        {
            PresetButton presetSelected = (PresetButton)sender;
            Setup selectedSetup = presetSelected.Setup;


            var jsonDefault = DSPDevice.GetInstance().getDefaultJSONConfiguration();


            Dictionary<string, dynamic> defaultConfiguration = (Dictionary<string, dynamic>)jsonDefault["configuration"];

            // Serializing with Newtonsoft and parsing again with JavaScriptSerializer yields a
            // separate copy of the setup's JSON, so the partial cases can replace a section
            // without touching the setup's own dictionaries before the user answers.
            String jsonString = JsonConvert.SerializeObject((Dictionary<string, dynamic>)selectedSetup.SetupJSON, Formatting.Indented);
            String jsonStringDefault = JsonConvert.SerializeObject(jsonDefault, Formatting.Indented);

            // The full default JSON is streamed to the debugger output on every call, whatever the
            // restore type.
            Debuger.SharedDebuger().StreamOutput(jsonStringDefault, DebugType.JSON);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, dynamic> currentConfiguration = serializer.Deserialize<Dictionary<string, dynamic>>(jsonString);

            // JavaScriptSerializer produces Dictionary<string, object> for objects, which is the
            // runtime type of Dictionary<string, dynamic>, so this assignment and the section
            // writes below work on the copy.
            Dictionary<string, dynamic> configuration = currentConfiguration["configuration"];

            String messageBoxText;
            Dictionary<string, dynamic> jsonFactory;
            // The four partial types replace one section of the copy with the default's section
            // and keep the rest; All and any other value use the entire default JSON, which is why
            // only those branches warn that a private preset will become public.
            switch (type)
            {

                case PresetDefaultType.AnalogInputRouting:

                    ArrayList defaultRouting = (ArrayList)defaultConfiguration["routing"];
                    // Example: AnalogInputRouting replaces only configuration["routing"], so
                    // usbRouting, toslinkRouting, channels and info keep the current values in
                    // jsonFactory.
                    configuration["routing"] = defaultRouting;
                    jsonFactory = currentConfiguration;
                    messageBoxText = LocalizerStrings.LocalizeString("Do you want to restore the routing for analog inputs to factory's configuration?", "Factory question 1");
                    break;
                case PresetDefaultType.USBInputRouting:

                    ArrayList defaultUsbRouting = (ArrayList)defaultConfiguration["usbRouting"];
                    configuration["usbRouting"] = defaultUsbRouting;
                    jsonFactory = currentConfiguration;
                    messageBoxText = LocalizerStrings.LocalizeString("Do you want to restore the routing for USB input to factory's configuration?", "Factory question 1");
                    break;
                case PresetDefaultType.ToslinkInputRouting:

                    ArrayList defaultToslinkRouting = (ArrayList)defaultConfiguration["toslinkRouting"];
                    configuration["toslinkRouting"] = defaultToslinkRouting;
                    jsonFactory = currentConfiguration;
                    messageBoxText = LocalizerStrings.LocalizeString("Do you want to restore the routing for toslink input to factory's configuration?", "Factory question 1");

                    break;

                case PresetDefaultType.ChannelsConfiguration:
                    ArrayList defualtChannels = (ArrayList)defaultConfiguration["channels"];
                    configuration["channels"] = defualtChannels;
                    jsonFactory = currentConfiguration;
                    messageBoxText = LocalizerStrings.LocalizeString("Do you want to restore channels configurations to factor's configuration?", "Factory question 2");

                    break;
                case PresetDefaultType.All:
                    if (selectedSetup.IsPrivate)
                        messageBoxText = string.Format(LocalizerStrings.LocalizeString("This preset is private, restoring factory configuration it will become public. Are you sure?", "Factory question 2"), DSPDevice.GetDeviceName());
                    else
                        messageBoxText = LocalizerStrings.LocalizeString("Do you want to restore the entire configuration to factory's configuration?", "Factory question 3");
                    // A full restore takes the default JSON unchanged, replacing the info section
                    // as well as the configuration.
                    jsonFactory = jsonDefault;
                    break;

                default:
                    // Any restore type not listed above is treated as a full restore.
                    jsonFactory = jsonDefault;
                    if (selectedSetup.IsPrivate)
                        messageBoxText = string.Format(LocalizerStrings.LocalizeString("This preset is private, restoring factory configuration it will become public. Are you sure?", "Factory question 2"), DSPDevice.GetDeviceName());
                    else
                        messageBoxText = LocalizerStrings.LocalizeString("Do you want to restore the entire configuration to factory's configuration?", "Factory question 3");
                    break;

            }

            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            // The command below is built before the answer is checked, but it is used only when
            // the user picks Yes.
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

            Dictionary<string, dynamic> accessory = new Dictionary<string, dynamic>();
            accessory.Add("setup", presetSelected.Setup);
            accessory.Add("jsonConf", jsonFactory);

            Command command = new Command(CommandType.CONFIGURATION, accessory);
            command.TypeChange = TypeChangeEnum.RESTORE_CONFIGURATION;

            if (result == MessageBoxResult.Yes)
            {
                // Connected: jsonFactory is sent to the DSP and the command goes through the
                // Connector. Offline: jsonFactory is selected into the slot and the command is
                // posted to the device instead.
                if (Connector.Connected())
                {
                    // startAnimation
                    MainWindow window = (MainWindow)Application.Current.MainWindow;
                    window.startAnimation();
                    PresetConfigurationSender.SendJSONConfigurationToDSP(jsonFactory);
                    Connector.GetInstance().sendCommand(command);
                }
                else
                {
                    DSPDevice.GetInstance().selectSetupForSlot(jsonFactory, presetSelected.SlotTag);
                    DSPDevice.GetInstance().commandPosted(command);
                }
                // muteAllChannel(false) is called after every confirmed partial restore, connected
                // or offline, and never after a full restore.
                if (type != PresetDefaultType.All)
                    DSPDevice.GetInstance().muteAllChannel(false);
            }

        }

        /// <summary>
        /// toSlotTag is one-based like SlotTag; the target setup is looked up with toSlotTag - 1,
        /// so copying to slot 4 reads getSetupWithTag(3), the setup of presetButton3.
        /// </summary>
        private void Button_copyEvent(Object sender, int toSlotTag)
        {
            PresetButton presetSelected = (PresetButton)sender;
            Setup selectedSetup = presetSelected.Setup;
            Console.WriteLine("Copia preset slot " + presetSelected.SlotTag + " su slot " + toSlotTag);

            Setup setup = DSPDevice.GetInstance().getSetupWithTag(toSlotTag - 1);

            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            // This text is always replaced below: a private target gets the warning message and a
            // public one gets the copy message.
            String messageBoxText = LocalizerStrings.LocalizeString("Copy configuration of SLOT %d to SLOT %d", "Copy SLOT msg");
            if (setup.IsPrivate)
            {
                messageBoxText = string.Format(LocalizerStrings.LocalizeString("Slot %d has a private configutration, this slot will become public. Are you sure?", "Copy SLOT msg 2"), toSlotTag);
            }
            else
            {
                messageBoxText = string.Format(LocalizerStrings.LocalizeString("Copy configuration of SLOT %d to SLOT %d", "Copy SLOT msg 1"), presetSelected.SlotTag, toSlotTag);
            }


            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

            if (result == MessageBoxResult.Yes)
            {
                // The copy is done by the device with both one-based slot numbers, and only after
                // the user confirms.
                DSPDevice.GetInstance().copyConfigurationFromSlot(presetSelected.SlotTag, toSlotTag);


            }
        }

        private void Button_loadEvent(Object sender)
        {
            PresetButton presetSelected = (PresetButton)sender;
            // Uses the setup's button title when it is non-empty, otherwise the localized word for
            // preset plus the slot number; example: slot 2 with an empty title gives "Preset 2" in
            // English.
            String setupString = presetSelected.Setup.getButtonTitle().Length > 0 ? presetSelected.Setup.getButtonTitle() : LocalizerStrings.LocalizeString("Preset", "Preset") + " " + presetSelected.SlotTag;

            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            String messageBoxText = string.Format(LocalizerStrings.LocalizeString("Reload %@ from %@?", "Reload %@ from %@?"), setupString, DSPDevice.GetDeviceName());
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

            if (result == MessageBoxResult.Yes)
            {
                MainWindow window = (MainWindow)Application.Current.MainWindow;
                window.startAnimation();
                // The slot is read back from the device using its one-based SlotTag after the
                // animation starts; no button state is changed here.
                DSPDevice.GetInstance().readSetupForSlot(presetSelected.SlotTag);

            }
        }

        /// <summary>
        /// ownerId comes from the button's store event and is passed unchanged to storePreset.
        /// </summary>
        private void Button_storeEvent(Object sender, String ownerId)
        {
            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            String messageBoxText = LocalizerStrings.LocalizeString("Are you sure to store this preset in DSP?", "Are you sure to store this preset in DSP?");
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

            if (result == MessageBoxResult.Yes)
            {
                PresetButton presetSelected = (PresetButton)sender;

                Console.WriteLine("Home Store slot " + presetSelected.SlotTag);

                // The title is saved for the slot before the preset is stored, so storePreset runs
                // after the title is updated.
                DSPDevice.GetInstance().saveTitleForSlot(presetSelected.Setup.getButtonTitle(), presetSelected.Setup, presetSelected.SlotTag);


                DSPDevice.GetInstance().storePreset(Convert.ToInt32(presetSelected.SlotTag), ownerId);
            }
        }

        private void Button_deleteEvent(Object sender)
        {
            PresetButton presetSelected = (PresetButton)sender;
            
            String setupString = presetSelected.Setup.getButtonTitle().Length > 0 ? presetSelected.Setup.getButtonTitle() : LocalizerStrings.LocalizeString("Preset", "Preset") + " " + presetSelected.SlotTag;

            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            String messageBoxText;
            // A setup that does not allow changes counts as private; erasing it also restores the
            // default configuration, and the confirmation text says so.
            Boolean privateErease = !presetSelected.Setup.areChangesAllowed();

            if (privateErease)
                messageBoxText = string.Format(LocalizerStrings.LocalizeString("%@ is private, erasing it from %@ default configuration will be sent. Are you sure?", "Private erase message"), setupString, DSPDevice.GetDeviceName());
            else
                messageBoxText = string.Format(LocalizerStrings.LocalizeString("Are you sure to erase %@ from %@?", "Erase message"), setupString, DSPDevice.GetDeviceName());



            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, DSPDevice.GetDeviceName(), button, icon);

            if (result == MessageBoxResult.Yes)
            {
                
                Dictionary<string, dynamic> accessory = new Dictionary<string, dynamic>();
                // The command takes a zero-based slot while saveTitleForSlot and deletePreset
                // below take the one-based SlotTag; example: SlotTag 6 sends slot 5 and calls
                // deletePreset(6).
                accessory.Add("slot", presetSelected.SlotTag - 1);
                accessory.Add("value", "00000000000000000000000000000000");

                Command command = new Command(CommandType.STORE_IN_SLOT, accessory);
                command.TypeChange = TypeChangeEnum.ERASE_PRESET_FROM_SLOT;
                // The erase command goes straight to the Connector; unlike the other handlers,
                // this path does not test the connection first.
                Connector.GetInstance().sendCommand(command);
                // The slot's title is cleared together with the erase.
                DSPDevice.GetInstance().saveTitleForSlot("", presetSelected.Setup, presetSelected.SlotTag);
                DSPDevice.GetInstance().deletePreset(Convert.ToInt32(presetSelected.SlotTag));


                // Only for the ampLib2050 device type and only when slot 6 is erased, external
                // switch selection is disabled.
                if (DSPDevice.GetInstance().DeviceType == DSPDeviceEnum.ampLib2050 && presetSelected.SlotTag == 6)
                    DSPDevice.GetInstance().enableExternalSwitchSelection(false);

                // After a private erase the default configuration is sent to the DSP and a
                // RESTORE_CONFIGURATION command is sent for the same setup, as in a full factory
                // restore.
                if (privateErease)
                {
                    var jsonDefault = DSPDevice.GetInstance().getDefaultJSONConfiguration();
                    
                    Dictionary<string, dynamic> accessory2 = new Dictionary<string, dynamic>();
                    accessory2.Add("setup", presetSelected.Setup);
                    accessory2.Add("jsonConf", jsonDefault);

                    Command command2 = new Command(CommandType.CONFIGURATION, accessory2);
                    command2.TypeChange = TypeChangeEnum.RESTORE_CONFIGURATION;

                    // startAnimation
                    MainWindow window = (MainWindow)Application.Current.MainWindow;
                    window.startAnimation();
                    PresetConfigurationSender.SendJSONConfigurationToDSP(jsonDefault);
                    Connector.GetInstance().sendCommand(command2);
                }
            }
        }

       

        //MARK : - DSPDevice event callbacks
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<string, Object> accessoryData)
        {


            // Dispatcher.Invoke runs each update on the panel's UI thread and blocks the raising
            // thread until it finishes; change types not listed in the switch are ignored.
            DispatcherPriority priority = DispatcherPriority.Normal;
            switch (change)
            {
                // Name, notes, import, restore, owner, lock, unlock, erase, password and DSP
                // configuration changes all need a full refresh of every button.
                case TypeChangeEnum.CHANGED_CONFIGURATION_NAME:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.CHANGED_CONFIGURATION_NOTES:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.IMPORT_CONFIGURATION_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.RESTORE_CONFIGURATION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.CHANGED_OWNER_ID:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.LOCKED_CONFIGURATION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.UNLOCKED_CONFIGURATION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.ERASE_PRESET_FROM_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.PRIVATE_PASSWORD_SETTED:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                case TypeChangeEnum.CONFIGURATION_DSP:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));

                    break;
                // numberSlot is compared with the one-based SlotTag; example: numberSlot 2 makes
                // presetButton1 Selected and every other button NotSelected. With null data or no
                // numberSlot key nothing changes, and a value that is not a boxed int throws
                // InvalidCastException inside the Invoke.
                case TypeChangeEnum.CONFIGURATION_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        if (accessoryData != null)
                        {
                            if (accessoryData.ContainsKey("numberSlot"))
                            {
                                int numberSlot = (int)accessoryData["numberSlot"];
                                foreach (PresetButton b in presetButtonList)
                                {
                                    b.State = (numberSlot == b.SlotTag) ? ButtonState.Selected : ButtonState.NotSelected;
                                }
                            }
                        }
                    }));

                    break;
                // From here on, routing, copy, title, notes, owner, access, lock, private,
                // password and external switch changes refresh only the in-DSP icons.
                case TypeChangeEnum.USB_IN_DSP_CONFIGURATION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.OUTPUT_ROUTING_IN_DSP_CONFIGURATION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.INPUT_ROUTING_IN_DSP_CONFIGURATION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.COPY_OF_CONFIGURATION_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                // Title and notes changes for a slot or the device refresh only the icons; the
                // CHANGED_CONFIGURATION_NAME and CHANGED_CONFIGURATION_NOTES cases above are the
                // ones that refresh the full buttons.
                case TypeChangeEnum.SETUP_TITLE_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_TITLE_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_NOTES_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_NOTES_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_OWNER_ID_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_OWNER_ID_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_CODE_WRITE_ACCESS_ENABLED:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_CODE_WRITE_ACCESS_DISABLED:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_CODE_READ_ACCESS_ENABLED:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_CODE_READ_ACCESS_DISABLED:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_CODE_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_LOCK_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_LOCK_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_UNLOCK_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_PRIVATE_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_PRIVATE_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_PASSWORD_DEVICE:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.SETUP_PASSWORD_SLOT:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));

                    break;
                case TypeChangeEnum.PRIVATE_AUTH_LOCK:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));
                    break;

                // External switch preset selection changes only the icons; the selection itself
                // moves only through the CONFIGURATION_SLOT case.
                case TypeChangeEnum.EXTERNAL_SWITCH_PRESET_SELECTION:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updateIndDSPPresetButton();
                    }));
                    break;


                // A preset imported over the network needs a full refresh, like a local import.
                case TypeChangeEnum.PRESET_IMPORTED_BY_NETWORK:
                    Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        updatePresetButton();
                    }));
                    break;
            }
        }
    }
}
