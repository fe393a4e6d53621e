/*
 * Restores a preset slot by asking the DSP to delete it. Once the deletion is acknowledged, the
 * connection is marked closed, DSPDevice is told it is disabled and the user is asked to reboot
 * the device.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace DaldeLor.Logic.Connection.States
{
    class PresetRestoreState : ConnectionState
    {
        /// <summary>
        /// Needs Subject to be set first. The DeleteSlot command is forced and tagged
        /// PresetDeleted, and its reply arrives in selfHandleHasByte.
        /// </summary>
        public void restoreSlot(int slot)
        {
            slotToRestore = slot;
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("slot", slotToRestore);
            Command cc = new Command(CommandType.DeleteSlot, values);
            cc.TypeChange = TypeChangeEnum.PresetDeleted;
            _subject.forceCommand(cc);
        }

        

        protected override void SelfHandleSerialPortOpen(SerialPort serialPort) { }
        protected override void SelfHandleSocketEventOpen(DSPSocket socket) { }
        protected override void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket)
        {
            selfHandleHasByte(buffer, bufferLenght, null, socket);
        }
        protected override void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort)
        {
            selfHandleHasByte(buffer, bufferLenght, serialPort, null);
        }
        private void selfHandleHasByte(byte[] buffer, int bufferLenght, SerialPort serialPort, DSPSocket socket)
        {
            Command currentCommand = _subject.Currentcommand;
            // Only a DeleteSlot reply is acted on; any other reply leaves the current command in
            // the queue.
            switch (currentCommand.Type)
            {
                case CommandType.DeleteSlot:
                {
                    _subject.removeCurrentCommandFromTail();

                    MessageBox.Show(string.Format(DaldeLor.Help.LocalizerStrings.LocalizeString("Connection closed. Please reboot %@", "Connection closed. Please reboot %@"), DSPDevice.GetDeviceName()));

                    // Moving to NotConnectedState means the next time the transport opens,
                    // identification starts again.
                    NotConnectedState newState = new NotConnectedState();
                    newState.Subject = _subject; 
                    _subject.CurrentState = newState;
                    _subject.IsConnected = false;

                    DSPDevice dev = DSPDevice.GetInstance();
                    dev.connectionDisabled();
                }
                break;
            }        
        }




        private int slotToRestore;
    }
}
