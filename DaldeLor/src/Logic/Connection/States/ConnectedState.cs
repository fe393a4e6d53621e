/*
 * Handles the connection once it is up: each validated reply completes the current command in the
 * Connector queue, and a chained command is pushed ahead before the device is told. A reopened
 * socket resends the command that was waiting, and a transport error either resets the link or
 * closes it, depending on the Wi-Fi state.
 */
using System.IO.Ports;

namespace DaldeLor.Logic.Connection.States
{
    public class ConnectedState : ConnectionState
    {
        protected override void SelfHandleSerialPortOpen(SerialPort serialPort) { }
        /// <summary>
        /// The socket reopened after a reset, so the command that was waiting for a reply is sent
        /// again rather than dropped.
        /// </summary>
        protected override void SelfHandleSocketEventOpen(DSPSocket socket)
        {
            _subject.reSendCurrentCommand();
        }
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
            currentCommand.MarkRecived();

            if (currentCommand.DataValues!=null)
            {
                // _readBuffer holds the whole joined read from handleHasByte, not only this frame;
                // an existing dspData entry is kept.
                if (!currentCommand.DataValues.ContainsKey("dspData")) currentCommand.DataValues.Add("dspData", _readBuffer);
            }

            // A chained NextCommand is forced right after the finished command is removed, so it
            // goes out before commandPosted runs for the finished one.
            if (currentCommand.NextCommand != null)
            {
                Command toBePosted = currentCommand.NextCommand;
                _subject.removeCurrentCommandFromTail();
                _subject.forceCommand(toBePosted);

                DSPDevice device = DSPDevice.GetInstance();
                device.commandPosted(currentCommand);
            }
            else
            {
                _subject.removeCurrentCommandFromTail();

                DSPDevice device = DSPDevice.GetInstance();
                device.commandPosted(currentCommand);
            }

        }
        protected override void handleError()
        {
            // Wi-Fi status is refreshed first so IsConnectedToDSPWifi reflects the current link;
            // if it is still on the device network, the socket is reset instead of closed.
            WiFiModule.SharedModule().checkWiFiConnection();
            if (WiFiModule.IsConnectedToDSPWifi())
            {
                _subject.resetConnection();
            }
            else
            {
                _subject.disconnect();
                string message = DaldeLor.Help.LocalizerStrings.LocalizeString("Error on socket. Connection closed", "Error on socket. Connection closed");
                System.Windows.Forms.MessageBox.Show(message);
            }
        }
    }
}
