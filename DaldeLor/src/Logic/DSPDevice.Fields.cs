/*
 * Declares DSPDevice's private state with its initial values and handles the outcome of reading a
 * configuration from the amplifier. newState_foundConfiguration validates the received JSON setup,
 * marks the matching slot's Setup as stored, moves the connector into ConnectedState and applies
 * the setup. It then either raises SlotLoaded locally for a remote grab or sends a LoadSLot
 * command. On any exception it asks the user whether to restore the slot or drop the connection.
 * newState_errorConfiguration disconnects and reports the message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = System.Windows.Forms.MessageBoxButtons;
using MessageBoxImage = System.Windows.Forms.MessageBoxIcon;
using MessageBoxResult = System.Windows.Forms.DialogResult;

namespace DaldeLor.Logic
{
    public partial class DSPDevice
    {
        #region Private Variables

        private DSPDeviceSubRemoteSelection subRemoteSelection = DSPDeviceSubRemoteSelection.Sub;
        private static DSPDevice instance = null;
        private string barcode = "";
        private Dictionary<string, int> autoremoteData = new Dictionary<string, int>();
        private bool autoremoteActive = false;
        private Dictionary<string, int> autoswitchData = new Dictionary<string, int>();
        private bool externalSwithSelectionEnabled = false;
        private int switchOffDelay = 1;
        private int switchOnDelay = 1;
        private int extraAnalogInputGain = 0;
        private int extraDigitalInputGain = 0;
        /// <summary>
        /// The methods in the other part index this list both by position 0..7 and by ChannelTag.
        /// </summary>
        private readonly ArrayList channels = new ArrayList();
        private ArrayList inputsList = new ArrayList();
        private ArrayList attenuations = new ArrayList();
        /// <summary>
        /// These starting volumes are overwritten whenever the DSP reports a volume change.
        /// </summary>
        private int masterVolume = -40;
        private int subVolume = -10;
        private bool masterVolumeLock = false;
        private bool subVolumeLock = false;
        private double temperatureLevel = 0;
        private bool inputClippingStatus = false;
        private double batteryLevel = 0;
        private bool powerProtection = false;
        private bool temperatureProtection = false;
        /// <summary>
        /// Holds one entry per amplifier chip, filled from chip-status notifications.
        /// </summary>
        private int[] chipTemperatureValue = new int[4] { 0, 0, 0, 0 };
        private ArrayList setups = new ArrayList();
        private int selectedPreset = 1;
        private bool speakerTestBypass = false;
        public DelayUnit globalDelayUnit = DelayUnit.MS;
        #endregion
        public DSPDevice()
        {
            
        }


        #region Application functions

        /**
         * Richiama la configurazione ricevuta dall'amplificatore
         * */
        private void newState_foundConfiguration(Dictionary<string, object> jsonSetup, int numberSlot)
        {
            // Any exception thrown anywhere below, including from validation or
            // selectSetupForSlot, ends in the reset-or-disconnect prompt.
            try
            {
                #region Get the configuration
                bool isFromRemote = false;
                // The check uses an exact GetType() comparison, so only a
                // ConfigurationGrabberState itself, and not a subclass, sets isFromRemote.
                if (Connection.Connector.GetInstance().CurrentState.GetType() == typeof(Connection.States.ConfigurationGrabberState))
                {
                    Connection.States.ConfigurationGrabberState currentState = (Connection.States.ConfigurationGrabberState)Connection.Connector.GetInstance().CurrentState;
                    isFromRemote = currentState.IsFromRemote;
                }
                Console.WriteLine("Recuperata configurazione per numberSlot " + numberSlot);
                Setup.ValidateConfiguration(jsonSetup);

                // Slot numbers are 1-based: slot 1 maps to setups[0], and slot 0 would throw.
                Setup setup = (Setup)setups[numberSlot - 1];
                setup.Changed = false;

                setup.StoredDSP = true;
                // The connector moves to ConnectedState before the setup is applied and before any
                // LoadSLot command is sent.
                Connection.States.ConnectedState connectedState = new Connection.States.ConnectedState();
            connectedState.Subject = Connection.Connector.GetInstance();
            Connection.Connector.GetInstance().CurrentState = connectedState;
                #endregion
                Console.WriteLine("Conf letta per slot {0}", numberSlot);
            selectSetupForSlot(jsonSetup, numberSlot);
            Dictionary<string, object> infos = new Dictionary<string, object>();
            infos.Add("slot", numberSlot);
                if (isFromRemote)
                {
                    // changeEvent is invoked without a null check here, unlike the ?.Invoke calls
                    // elsewhere.
                    changeEvent(this, TypeChangeEnum.SlotLoaded, infos);
            } else
            {
                Console.WriteLine("**********************************");
                Console.WriteLine("**********************************");
                Console.WriteLine("**********************************");
                Console.WriteLine("isFromRemote " + isFromRemote);
                Console.WriteLine("LoadSLot");
                Console.WriteLine("**********************************");
                Console.WriteLine("**********************************");
                Console.WriteLine("**********************************");
                // For a non-remote load, the slot number is sent back to the device in a LoadSLot
                // command tagged SlotLoaded.
                Connection.Command command = new Connection.Command(Connection.CommandType.LoadSLot, infos);
                command.TypeChange = TypeChangeEnum.SlotLoaded;
                Connection.Connector.GetInstance().sendCommand(command);
            }
            
            }
            catch(Exception ex)
            {
                MessageBoxButton button = MessageBoxButton.YesNo;
                MessageBoxImage info = MessageBoxImage.Warning;
                string messageBoxText = Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Do you want to reset this slot?", "Disconnect DSP?");
                MessageBoxResult confirmarSottrazione = MessageBox.Show(messageBoxText, GetDeviceName(), button, info);
                if (confirmarSottrazione == MessageBoxResult.Yes)
                {
                    // On Yes, a PresetRestoreState becomes the connector's current state and
                    // restores the failed slot.
                    Connection.States.PresetRestoreState presetRestoreState = new Connection.States.PresetRestoreState();
                    presetRestoreState.Subject = Connection.Connector.GetInstance();
                    Connection.Connector.GetInstance().CurrentState = presetRestoreState;
                    presetRestoreState.restoreSlot(numberSlot);
                }
                else
                {
                    // On No, the connector is set to NotConnectedState and IsConnected is cleared
                    // before connectionDisabled runs and the exception text is shown.
                    Connection.States.NotConnectedState notConnectedState = new Connection.States.NotConnectedState();
                    notConnectedState.Subject = Connection.Connector.GetInstance();
                    Connection.Connector.GetInstance().CurrentState = notConnectedState;
                    Connection.Connector.GetInstance().IsConnected = false;
                    connectionDisabled();
                    System.Windows.Forms.MessageBox.Show(Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Connection closed", "Invalid data from DSP. Connection closed") + ". " + ex.Message);
            }
        }
        }


        /**
         * Segnala un errore sulla configurazione
         * */
        private void newState_errorConfiguration(String messageError)
        {
            
            // Disconnects first, then disables the connection on the device and shows the
            // localized message followed by the error text.
            Connection.Connector.GetInstance().disconnect();
            GetInstance().connectionDisabled();
            System.Windows.Forms.MessageBox.Show(Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Connection closed", "Invalid data from DSP. Connection closed") + ". " + messageError);
        }


        #endregion

    }
}
