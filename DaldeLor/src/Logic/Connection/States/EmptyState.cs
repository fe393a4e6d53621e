/*
 * A state whose replies mostly just take the current command off the queue. A reply to
 * KeepAliveCommand also starts reading the device configuration through a
 * ConfigurationGrabberState, whose events come back to this object. On success, the setup for
 * slotIndex is selected, the connection moves to ConnectedState and a slot-loaded change is
 * posted; on failure, the connection is closed and the user informed.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace DaldeLor.Logic.Connection.States
{
    class EmptyState : ConnectionState
    {
        protected override void SelfHandleSerialPortOpen(SerialPort serialPort) { }
        protected override void SelfHandleSocketEventOpen(DSPSocket socket) { }
        protected override void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort)
        {
            selfHandleHasByte(buffer, bufferLenght, serialPort, null);
        }
        protected override void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket)
        {
            selfHandleHasByte(buffer, bufferLenght, null, socket);
        }
        private void selfHandleHasByte(byte[] buffer, int bufferLenght, SerialPort serialPort, DSPSocket socket)
        {
            Command currentCommand = _subject.Currentcommand;
            Console.WriteLine("EmptyState " + currentCommand.Type);
            // Any command type other than KeepAliveCommand is only removed from the queue.
            switch (currentCommand.Type)
            {
                default:
                {
                    _subject.removeCurrentCommandFromTail();
                }
                break;
                case CommandType.KeepAliveCommand:
                {
                    _subject.removeCurrentCommandFromTail();

                    //arrivata risposta al keepalive di readSetupForSlotFromRemote
                    //leggo le configurazioni da DSP
                    ConfigurationGrabberState newState = new ConfigurationGrabberState();
                    // SlotForTitleAndOwner turns the 1-based slotIndex into a 0-based slot: with
                    // the default of 1, it is 0.
                    newState.SlotNumber = -1;
                    newState.SlotForTitleAndOwner = slotIndex-1;
                    newState.Subject = Connector.GetInstance();
                    // Handlers are attached before the state is installed and the first command
                    // sent, so no result can arrive unobserved.
                    newState.foundConfiguration += newState_foundConfiguration;
                    newState.errorConfiguration += newState_errorConfiguration;
                    newState.IsFromRemote = true;
                    _subject.CurrentState = newState;
                    Dictionary<string, object> valuesManual = new Dictionary<string, object>();
                    valuesManual.Add("slot", 0);
                    Command commandGetAll = new Command(CommandType.GetChannelConfiguration, valuesManual);
                    // forceSend stays set for the whole configuration read and is cleared by both
                    // handlers.
                    Connector.GetInstance().forceSend = true;
                    Connector.GetInstance().sendCommand(commandGetAll);
                }
                break;
            }
        }
        void newState_foundConfiguration(System.Collections.Generic.Dictionary<string, object> jsonSetup, int numberSlot)
        {
            // Cleared first so it is reset even if validation below throws.
            Connector.GetInstance().forceSend = false;
            try
            {
                System.Console.WriteLine("Recuperata configurazione per numberSlot " + numberSlot);
                string result = Newtonsoft.Json.JsonConvert.SerializeObject(jsonSetup, Newtonsoft.Json.Formatting.Indented);
                // If ValidateConfiguration throws, control goes to the catch, which disconnects.
                Setup.ValidateConfiguration(jsonSetup);

                // SetupList is indexed from 0, hence slotIndex-1; the stored setup is marked
                // unchanged and in step with the DSP.
                Setup actualSetup = (Setup)DSPDevice.GetInstance().SetupList[slotIndex - 1];
                actualSetup.Changed = false;
                actualSetup.StoredDSP = true;

                ConnectedState connectionStateReady = new ConnectedState();
                connectionStateReady.Subject = Connector.GetInstance();

                Connector.GetInstance().CurrentState = connectionStateReady;
                System.Console.WriteLine("Conf letta per slot {0}", slotIndex);

                // ConnectedState is installed before the setup is selected and LoadSLot posted, so
                // later replies take the normal path. LoadSLot uses numberSlot from the event, not
                // slotIndex.
                DSPDevice.GetInstance().selectSetupForSlot(jsonSetup, slotIndex);

                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("slot", numberSlot);
                Command cc = new Command(CommandType.LoadSLot, values);
                cc.TypeChange = TypeChangeEnum.SlotLoaded;
                DSPDevice.GetInstance().commandPosted(cc);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine( ex.ToString());
                Connector.GetInstance().disconnect();
                DSPDevice.GetInstance().connectionDisabled();
                string message = ex.Message;

                MessageBox.Show(DaldeLor.Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Connection closed", "Invalid data from DSP. Connection closed") + ". " + message);

            }
        }
        void newState_errorConfiguration(string messageError)
        {
            Connector.GetInstance().forceSend = false;
            Connector.GetInstance().disconnect();
            DSPDevice.GetInstance().connectionDisabled();
            MessageBox.Show(DaldeLor.Help.LocalizerStrings.LocalizeString("Invalid data from DSP. Connection closed", "Invalid data from DSP. Connection closed") + ". " + messageError);
        }
        /// <summary>
        /// The 1-based slot read after a remote keepalive reply; it defaults to the first.
        /// </summary>
        public int slotIndex = 1;

    }
}
