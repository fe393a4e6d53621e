/*
 * Lets staff type a 16-character serial, validates it, then prepares the device and stores a
 * 15-character form of it through the DSPDevice singleton. The save button runs the checks in
 * order and stops at the first one that fails with a message box; only after all pass are device
 * settings changed and saveBarCode called. The device answers through changeEvent, which this
 * window subscribes to while loaded: a BARCODE_ID change refreshes the text box and SAVE_BARCODE
 * shows the confirmation, so success is reported asynchronously rather than when the click handler
 * returns.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using DaldeLor.Logic;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Inputs;

// Window per salvare il seriale
namespace ELTETO.Serializzation
{
    /// <summary>
    /// Interaction logic for SerializatorWindow.xaml
    /// </summary>
    public partial class SerializatorWindow : Window
    {
        public SerializatorWindow()
        {
            InitializeComponent();
        }

        // Evento che viene sollevato alla creazione della finestra
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here and removing the handler on Unloaded keeps the singleton from
            // calling into this window after it is gone.
            DSPDevice.GetInstance().changeEvent += SerializatorWindow_changeEvent;
            this.serialTextBox.Text = DSPDevice.GetInstance().Barcode;
        }

        //evento che viene sollevato alla chiusura della finestra
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            DSPDevice.GetInstance().changeEvent -= SerializatorWindow_changeEvent;
        }

        // Evento che viene sollevato alla pressione del pulsante save
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            string serialNumber = serialTextBox.Text;
            // The length check must come first because the Substring calls below assume exactly 16
            // characters and would throw on shorter text; the text box already caps input at 16.
            if (serialNumber.Length != 16)
            {
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBoxResult result = MessageBox.Show("Lunghezza errata, il seriale deve avere 16 caratteri",
                    DSPDevice.GetDeviceName(), button, icon);
                return;
            }
            string model = serialNumber.Substring(0, 11);
            if (!model.Equals("ALE802DE804"))
            {
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBoxResult result =
                    MessageBox.Show("Il seriale deve iniziare con ALE802DE804", DSPDevice.GetDeviceName(),
                        button, icon);
                return;
            }
            // Characters at indexes 11 to 15 must parse as an int, so a serial such as
            // ALE802DE80412345 passes with 12345.
            string serialNumb = serialNumber.Substring(11, 5);
            int parsed;
            if (!int.TryParse(serialNumb, NumberStyles.None, CultureInfo.InvariantCulture, out parsed))
            {
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBoxResult result = MessageBox.Show("Gli ultimi 5 caratteri devono essere un numero",
                    DSPDevice.GetDeviceName(), button, icon);
                return;
            }
            // Format checks run before any device check, so a malformed serial is reported even
            // when disconnected.
            if (!Connector.Connected())
            {
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Warning;
                MessageBoxResult result = MessageBox.Show("Devi essere connesso al dsp",
                    DSPDevice.GetDeviceName(), button, icon);
                return;
            }
            // Any nonzero AutoremoteActive value blocks the save.
            if (DSPDevice.GetInstance().AutoremoteActive != (byte)0)
            {
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Warning;
                MessageBoxResult result = MessageBox.Show("Controllare l'autoremote",
                    DSPDevice.GetDeviceName(), button, icon);
                return;
            }

            // Drops the character at index 11 and keeps the 11-character prefix plus the last
            // four, so ALE802DE80412345 becomes ALE802DE8042345, which is what gets saved.
            string software = serialNumber.Substring(0, 11) + serialNumber.Substring(12, 4);
            System.Console.WriteLine("NUOVO SERIALE " + software);

            DSPDevice.GetInstance().muteAllChannel(false);
            // Sends a single switch command setting both delays to 1 whenever either current value
            // differs from 1; if both are already 1 nothing is sent.
            if (DSPDevice.GetInstance().SwitchOn != 1 || DSPDevice.GetInstance().SwitchOff != 1)
            {
                Command c = new Command(CommandType.GENERIC_SWITCH, new System.Collections.Generic.Dictionary<string, object>() { { "onDelay", (int)1 }, { "offDelay", (int)1 } });
                c.TypeChange = TypeChangeEnum.SWITCH_ELEMENTS;
                Connector.GetInstance().sendCommand(c);
            }

            // Only the NO_REMOTE state is changed; any other remote selection is left as it is.
            if (DSPDevice.GetInstance().RemoteSelection == DSPDeviceSubRemoteSelection.NO_REMOTE)
                DSPDevice.GetInstance().changeRemoteControllerSelection(DSPDeviceSubRemoteSelection.AMPLIFICATOR_REMOTE);

            if (DSPDevice.GetInstance().SpeakerTestBypass) DSPDevice.GetInstance().bypassSpeakerTest(false);

            // When the current input is not channel 0, the first entry of InputsList becomes the
            // current input with its own routing.
            if (DSPDevice.GetInstance().CurrentInput.InputChannel != 0)
            {
                AnalogInput input = (AnalogInput)DSPDevice.GetInstance().InputsList[0];
                DSPDevice.GetInstance().setCurrentInput(input, input.InputRouting);
            }

            // No success message is shown here; it appears when the device raises SAVE_BARCODE.
            DSPDevice.GetInstance().saveBarCode(software);



        }

        // Evento che cattura tutti i messaggi che provengono dal dispositivo
        private void SerializatorWindow_changeEvent(object source, TypeChangeEnum change,
            System.Collections.Generic.Dictionary<string, object> accessoryData)
        {
            DispatcherPriority priority = DispatcherPriority.Normal;
            switch (change)
            {
                case TypeChangeEnum.BARCODE_ID: //se cambio il barcode
                    // Dispatcher.Invoke runs the update on the window's UI thread, whichever
                    // thread raised the event, and waits for it to finish.
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        this.serialTextBox.Text = DSPDevice.GetInstance().Barcode;
                    }));
                    break;
                case TypeChangeEnum.SAVE_BARCODE:
                    this.Dispatcher.Invoke(priority, (Action)(() =>
                    {
                        MessageBoxButton button = MessageBoxButton.OK;
                        MessageBoxImage icon = MessageBoxImage.Warning;
                        MessageBoxResult result = MessageBox.Show("Seriale salvato", DSPDevice.GetDeviceName(), button, icon);

                    }));
                    break;
            }
        }
    }
}
