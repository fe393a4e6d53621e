/*
 * Runs the manual production test as a ten-step sequence driven by the shared field step. The
 * start button pushes a test configuration to the device, or applies it locally when no connection
 * exists. It then opens step 1 through start, either directly or when the device's change event
 * reports EnableManualMassProduction. Each AVANTI press reads step, sends a volume or routing
 * change and unlocks one checkbox; checking that box runs CheckBox_CheckedChanged, which advances
 * step and re-enables AVANTI. After the ninth check, AVANTI sends the default configuration and
 * the reset handler returns all controls to their initial state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections;
using DaldeLor.Logic;
using DaldeLor.Logic.Inputs;
using DaldeLor.Logic.Connection;
using Newtonsoft.Json;

namespace ELTETO.MassProduction
{
    /// <summary>
    /// Logica di interazione per ManualMassProductionWindow.xaml
    /// </summary>
    public partial class ManualMassProductionWindow : Window
    {

        /// <summary>
        /// Raised by Window_Closing with this window as the source; MassProductionTester uses it to
        /// drop its reference, so the next open creates a fresh window.
        /// </summary>
        public event ManualMassProductionWindowClosing closingEvent;


        /// <summary>
        /// Index of the check that the next AVANTI press starts: 0 to 8, then 9 for restoring the
        /// defaults. Reset and start set it to 0, and only CheckBox_CheckedChanged increases it.
        /// </summary>
        int step = 0;

        public ManualMassProductionWindow()
        {
            InitializeComponent();
            // Subscribes to the shared DSPDevice instance so the window hears the
            // EnableManualMassProduction change that begins the test when connected.
            DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the controls in their initial state; the null arguments are fine because the
            // handler reads neither.
            resetButton_Click(null, null);
            // Stays true for as long as the window is open; Window_Closing sets it back to false.
            Connector.GetInstance().NotRemoveAll = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Connector.GetInstance().NotRemoveAll = false;
            DSPDevice.GetInstance().changeEvent -= DSPDevice_changeEvent;
            closingEvent?.Invoke(this);
        }

        /// <summary>
        /// Returns the window to its pre-start state: only AVVIO is clickable, step is 0, and every
        /// checkbox is cleared, disabled and ignores clicks. Also called at the end of step 9.
        /// </summary>
        private void resetButton_Click(object sender, RoutedEventArgs e)
        {


            startupButton.IsEnabled = true;
            nextButton.IsEnabled = false;
            step = 0;
            checkBoxV9.IsChecked = false;
            checkBoxV5.IsChecked = false;
            checkBoxV0.IsChecked = false;
            checkBoxUSB.IsChecked = false;
            checkBoxToslink.IsChecked = false;
            checkBoxOutput.IsChecked = false;
            checkBoxAnalog12.IsChecked = false;
            checkBoxAnalog34.IsChecked = false;
            checkBoxAnalog56.IsChecked = false;

            checkBoxV9.Checked -= CheckBox_CheckedChanged;
            checkBoxV5.Checked -= CheckBox_CheckedChanged;
            checkBoxV0.Checked -= CheckBox_CheckedChanged;
            checkBoxUSB.Checked -= CheckBox_CheckedChanged;
            checkBoxToslink.Checked -= CheckBox_CheckedChanged;
            checkBoxOutput.Checked -= CheckBox_CheckedChanged;
            checkBoxAnalog12.Checked -= CheckBox_CheckedChanged;
            checkBoxAnalog34.Checked -= CheckBox_CheckedChanged;
            checkBoxAnalog56.Checked -= CheckBox_CheckedChanged;

            checkBoxV9.IsHitTestVisible = false;
            checkBoxV5.IsHitTestVisible = false;
            checkBoxV0.IsHitTestVisible = false;
            checkBoxUSB.IsHitTestVisible = false;
            checkBoxToslink.IsHitTestVisible = false;
            checkBoxOutput.IsHitTestVisible = false;
            checkBoxAnalog12.IsHitTestVisible = false;
            checkBoxAnalog34.IsHitTestVisible = false;
            checkBoxAnalog56.IsHitTestVisible = false;

            checkBoxV9.IsEnabled = false;
            checkBoxV5.IsEnabled = false;
            checkBoxV0.IsEnabled = false;
            checkBoxUSB.IsEnabled = false;
            checkBoxToslink.IsEnabled = false;
            checkBoxOutput.IsEnabled = false;
            checkBoxAnalog12.IsEnabled = false;
            checkBoxAnalog34.IsEnabled = false;
            checkBoxAnalog56.IsEnabled = false;
        }

        /// <summary>
        /// Opens step 1 once the device is ready; called directly when offline, or through
        /// DSPDevice_changeEvent after the unlock command when connected.
        /// </summary>
        private void start()
        {
            step = 0;
            startupButton.IsEnabled = false;
            nextButton.IsEnabled = true;
            userOutputLabel.Content = "STEP 1: Controllo alimentazione volume -8 dB. Premere AVANTI";
        }

        private void startupButton_Click(object sender, RoutedEventArgs e)
        {
            userOutputLabel.Content = "Inializzazione in corso. Attendere";


            //resetta l'apparecchio per riportarsi a uno stato iniziale
            Dictionary<String, Object> accessoryData = new Dictionary<String, Object>();
            accessoryData.Add("updateSlider", true);
            accessoryData.Add("notRemove", true);
            // Master volume -24 is what the STEP 4 message reports as -12 dB; the same
            // accessoryData keys go with every volume change in this window.
            DSPDevice.GetInstance().changeMasterVolume(-24, accessoryData);
            DSPDevice.GetInstance().changeSubVolume(0, accessoryData);

            // inizio il test
            Dictionary<string, object> defaultConfiguration = DSPDevice.GetInstance().getConfigurationForManualMassProduction();

            // Slot and setup are read before the configuration is applied, so the offline branch
            // selects the setup for the currently selected preset.
            int slot = DSPDevice.GetInstance().SelectedPreset;
            Setup setup = DSPDevice.GetInstance().SelectedSetup;
            Dictionary<string, object> userinfo = new Dictionary<string, object> { { "setup" , setup } , { "jsonConf", defaultConfiguration} };
            Command command = new Command(CommandType.Nothing, userinfo);
            command.TypeChange = TypeChangeEnum.ChangeNameForManualMassProduction;

            // When connected, the configuration and the command go out through Connector;
            // otherwise the same configuration goes to DSPDevice.selectSetupForSlot and the
            // command is handed to commandPosted.
            if(Connector.Connected())
            {
                PresetConfigurationSender.SendJSONConfigurationToDSP(defaultConfiguration);
                Connector.GetInstance().sendCommand(command);
            }
            else
            {
                DSPDevice.GetInstance().selectSetupForSlot(defaultConfiguration, slot);
                DSPDevice.GetInstance().commandPosted(command);
            }
           



            // invio dati per sbloccare il test
            if (Connector.Connected())
            {
                // When connected, start is not called here; the test opens only when DSPDevice
                // raises an EnableManualMassProduction change, which is handled in
                // DSPDevice_changeEvent.
                Command unlockCommand = new Command(CommandType.Nothing, null);
                unlockCommand.TypeChange = TypeChangeEnum.EnableManualMassProduction;
                Connector.GetInstance().sendCommand(unlockCommand);
            }
            else
            {
                start();
            }
        }

        /// <summary>
        /// The current step picks one case. Each case shows the instruction, makes that step's
        /// checkbox clickable, disables AVANTI until the operator confirms, and sends the change
        /// under test. Case 9 runs only after the last checkbox has advanced step to 9.
        /// </summary>
        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            switch (step)
            {
                case 0:
                    userOutputLabel.Content = "Invio volume a -8 dB. Test superato?";
                    checkBoxV9.IsHitTestVisible = true;
                    checkBoxV9.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    // Attached once per step, since AVANTI is disabled right after; the handler
                    // detaches itself, so each check advances step exactly once.
                    checkBoxV9.Checked += CheckBox_CheckedChanged;

                    Dictionary<String, Object> accessoryData = new Dictionary<String, Object>();
                    accessoryData.Add("updateSlider", true);
                    accessoryData.Add("notRemove", true);
                    // Each message shows half of the value passed: -16 appears as -8 dB, -10 as -5
                    // dB, 0 as 0 dB and -24 as -12 dB.
                    DSPDevice.GetInstance().changeMasterVolume(-16, accessoryData);
                    break;

                case 1:
                    userOutputLabel.Content = "Invio volume a -5 dB. Test superato?";
                    checkBoxV5.IsHitTestVisible = true;
                    checkBoxV5.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxV5.Checked += CheckBox_CheckedChanged;

                    Dictionary<String, Object> accessoryData1 = new Dictionary<String, Object>();
                    accessoryData1.Add("updateSlider", true);
                    accessoryData1.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(-10, accessoryData1);
                    break;

                case 2:
                    userOutputLabel.Content = "Invio volume a 0 dB. Test superato?";
                    checkBoxV0.IsHitTestVisible = true;
                    checkBoxV0.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxV0.Checked += CheckBox_CheckedChanged;

                    Dictionary<String, Object> accessoryData2 = new Dictionary<String, Object>();
                    accessoryData2.Add("updateSlider", true);
                    accessoryData2.Add("notRemove", true);
                    DSPDevice.GetInstance().changeMasterVolume(0, accessoryData2);
                    break;

                case 3:
                    userOutputLabel.Content = "Inviare segnale su USB. Test superato?";
                    checkBoxUSB.IsHitTestVisible = true;
                    checkBoxUSB.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxUSB.Checked += CheckBox_CheckedChanged;

                    // imposto il volume a 12 per non fare danni
                    Dictionary<String, Object> accessoryData3 = new Dictionary<String, Object>();
                    accessoryData3.Add("updateSlider", true);
                    accessoryData3.Add("notRemove", true);
                    // Brings the volume back from 0 to -24 after the volume checks, before any
                    // input is switched.
                    DSPDevice.GetInstance().changeMasterVolume(-24, accessoryData3);

                    // invio routing USB
                    Input di = (Input)DSPDevice.GetInstance().InputsList[1];
                    // InputsList index 1 is used for USB, 2 for Toslink and 0 for the analog
                    // input; each is selected with its own current routing.
                    DSPDevice.GetInstance().setCurrentInput(di, di.InputRouting);
                    break;

                case 4:
                    userOutputLabel.Content = "Inviare segnale su Toslink. Test superato?";
                    checkBoxToslink.IsHitTestVisible = true;
                    checkBoxToslink.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxToslink.Checked += CheckBox_CheckedChanged;

                    // invio routing Toslink
                    Input di1 = (Input)DSPDevice.GetInstance().InputsList[2];
                    DSPDevice.GetInstance().setCurrentInput(di1, di1.InputRouting);


                    break;

                case 5:
                    userOutputLabel.Content = "Verificare anche le singole uscite, lasciare i cavi su uscita 7 e 8. Test superato?";
                    checkBoxOutput.IsHitTestVisible = true;
                    checkBoxOutput.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxOutput.Checked += CheckBox_CheckedChanged;

                    Dictionary<String, Object> accessoryData5 = new Dictionary<String, Object>();
                    accessoryData5.Add("updateSlider", true);
                    accessoryData5.Add("notRemove", true);
                    // No later case changes the master volume, so the remaining checks run at -24
                    // until the defaults are restored.
                    DSPDevice.GetInstance().changeMasterVolume(-24, accessoryData5);

                    // invio routing analogico
                    Input di4 = (Input)DSPDevice.GetInstance().InputsList[0];
                    DSPDevice.GetInstance().setCurrentInput(di4, di4.InputRouting);
                    break;

                case 6:
                    userOutputLabel.Content = "Inviare segnale ingressi analogici canali 1 e 2. Test superato?";
                    checkBoxAnalog12.IsHitTestVisible = true;
                    checkBoxAnalog12.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxAnalog12.Checked += CheckBox_CheckedChanged;

                    // invio routing analogico
                    Input di5 = (Input)DSPDevice.GetInstance().InputsList[0];
                    // The routing for channels 1 and 2 was already set by CheckBox_CheckedChanged
                    // when step reached 6; this only selects the analog input again.
                    DSPDevice.GetInstance().setCurrentInput(di5, di5.InputRouting);
                    break;

                case 7:
                    userOutputLabel.Content = "Inviare segnale ingressi analogici canali 3 e 4. Test superato?";
                    checkBoxAnalog34.IsHitTestVisible = true;
                    checkBoxAnalog34.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxAnalog34.Checked += CheckBox_CheckedChanged;

                    // invio routing analogico
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 0, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 1, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 2, 100);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 3, 100);
                    break;

                case 8:
                    userOutputLabel.Content = "Inviare segnale ingressi analogici canali 5 e 6. Test superato?";
                    checkBoxAnalog56.IsHitTestVisible = true;
                    checkBoxAnalog56.IsEnabled = true;
                    nextButton.IsEnabled = false;
                    checkBoxAnalog56.Checked += CheckBox_CheckedChanged;

                    // invio routing analogico
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 2, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 3, 0);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 4, 100);
                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 5, 100);
                    break;
                // Restores the defaults the same way AVVIO applied the test configuration, but
                // with getDefaultJSONConfiguration and a Preset_Slot_Changed command.
                case 9:
                    {
                        // imposto la configurazione di default e la invio al dsp
                        int slot = DSPDevice.GetInstance().SelectedPreset;
                        Setup setup = DSPDevice.GetInstance().SelectedSetup;
                        Dictionary<string, object> defaultConfiguration = DSPDevice.GetInstance().getDefaultJSONConfiguration();

                        Dictionary<string, object> userinfo = new Dictionary<string, object> { { "setup" , setup } ,{ "jsonConf", defaultConfiguration } };
                        Command command = new Command(CommandType.Nothing, userinfo);
                        command.TypeChange = TypeChangeEnum.Preset_Slot_Changed;

                        if (Connector.Connected())
                        {
                            PresetConfigurationSender.SendJSONConfigurationToDSP(defaultConfiguration);
                            Connector.GetInstance().sendCommand(command);
                        }
                        else
                        {
                            DSPDevice.GetInstance().selectSetupForSlot(defaultConfiguration, slot);
                            DSPDevice.GetInstance().commandPosted(command);
                        }

                        // Resetting last leaves AVVIO enabled and step at 0, so a new unit can be
                        // tested without reopening the window.
                        resetButton_Click(null, null);
                        break;
                    }

                       

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs when an unlocked checkbox is checked. It detaches itself and blocks further clicks,
        /// so the box stays checked and the step cannot be counted twice.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            c.Checked -= CheckBox_CheckedChanged;
            c.IsHitTestVisible = false;


            // Steps 0 to 7 advance to the next instruction; for example, checking Volume -8 dB at
            // step 0 makes step 1 and shows the STEP 2 message.
            if (step < 8)
            {
                step++;
                nextButton.IsEnabled = true;
                switch (step)
                {
                    case 1:
                        userOutputLabel.Content = "STEP 2: Controllo alimentazione volume -5 dB. Premere AVANTI";
                        break;
                    case 2:
                        userOutputLabel.Content = "STEP 3: Controllo alimentazione volume 0 dB. Premere AVANTI";
                        break;
                    case 3:
                        userOutputLabel.Content = "STEP 4: Controllo ingresso USB (Volume impostato su -12 dB). Premere AVANTI";
                        break;
                    case 4:
                        userOutputLabel.Content = "STEP 5: Controllo ingresso Toslink. Premere AVANTI";
                        break;
                    case 5:
                        userOutputLabel.Content = "STEP 6: Controllo uscite. Premere AVANTI";
                        break;
                    case 6:

                        // Before the step 7 instruction, every nonzero weight of the analog input
                        // is set to 0, so only the two entries set below remain nonzero. Weights
                        // is read as an ArrayList of ArrayLists of boxed ints, indexed as the
                        // first and second arguments of changeAnalogInputRoutingChange.
                        AnalogInput di5 = (AnalogInput)DSPDevice.GetInstance().InputsList[0];
                        ArrayList weights = di5.Weights;
                        for (int i = 0; i < weights.Count; i++)
                        {
                            ArrayList routingForChannel = (ArrayList)weights[i];
                            for (int j = 0; j < routingForChannel.Count; j++)
                            {
                                int val = (int)routingForChannel[j];
                                if (val != 0)
                                {
                                    DSPDevice.GetInstance().changeAnalogInputRoutingChange(i, j, 0);
                                }
                            }
                        }

                        // Routes second indexes 0 and 1 (channels 1 and 2) at weight 100 to first
                        // indexes 6 and 7, the pair that steps 7 and 8 keep using.
                        DSPDevice.GetInstance().changeAnalogInputRoutingChange(6, 0, 100);
                        DSPDevice.GetInstance().changeAnalogInputRoutingChange(7, 1, 100);
                        userOutputLabel.Content = "STEP 7: Controllo ingresso analogici canali 1 e 2. Premere AVANTI";

                        break;
                    case 7:
                        userOutputLabel.Content = "STEP 8: Controllo ingresso analogici canali 3 e 4. Premere AVANTI";
                        break;
                    case 8:
                        userOutputLabel.Content = "STEP 9: Controllo ingresso analogici canali 5 e 6. Premere AVANTI";
                        break;

                    default:
                        break;
                }



            }
            else
            {
                // Reached only when the ninth checkbox is checked at step 8; step becomes 9, so
                // the next AVANTI press runs the restore case.
                step++;
                userOutputLabel.Content = "Test concluso! Premere AVANTI per resettare la configurazione";
                nextButton.IsEnabled = true;
                System.Console.WriteLine("step " + step);
            }

        }

        #region DSPDeviceDelegate2

        /// <summary>
        /// Only EnableManualMassProduction is handled. Dispatcher.Invoke runs start on the window's
        /// thread because start sets control properties, and it blocks until start finishes.
        /// </summary>
        private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<String, object> accessoryData)
        {

            switch (change)
            {
                case TypeChangeEnum.EnableManualMassProduction:
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        start();
                    }));
                    break;

                default:
                    break;
            }
        }
        #endregion
    }

}
