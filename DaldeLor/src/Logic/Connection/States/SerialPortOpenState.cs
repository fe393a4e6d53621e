/*
 * Handles the reply to the knock probe. In restore mode, it goes straight to ConnectedState and
 * posts a connection-enabled change. Otherwise it reads the device and variant ids and accepts
 * only device 2 with variant 1 or 2, then moves to FirmwareState and requests the firmware
 * version. Anything else returns to NotConnectedState and tells the user.
 */
using System.IO.Ports;
using System.Windows.Forms;
using DaldeLor.Help;

namespace DaldeLor.Logic.Connection.States
{
    public class SerialPortOpenState : ConnectionState
    {
        protected override void SelfHandleSerialPortOpen(SerialPort serialPort) { }
        protected override void SelfHandleSocketEventOpen(DSPSocket socket) { }
        protected override void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket)
        {
            processBuffer(buffer, bufferLenght, null, socket);
        }
        protected override void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort)
        {
            processBuffer(buffer, bufferLenght, serialPort, null);
        }
        private void processBuffer(byte[] buffer, int bufferLenght, SerialPort serialPort, DSPSocket socket)
        {
            // Bytes 7 and 8 are read before the restore check, so the reply needs at least nine
            // bytes on either path.
            int deviceId = buffer[7];
            int variantId = buffer[8];
            if (_subject.IsForRestore)
            {
                _subject.removeCurrentCommandFromTail();
                ConnectedState newState = new ConnectedState();
                newState.Subject = _subject;
                _subject.CurrentState = newState;
                _subject.IsConnected = true;
                // The keepalive is not sent; it is only posted to DSPDevice to report the
                // ConnectionEnabled change.
                Command keepAlive = new Command(CommandType.KeepAliveCommand, null);
                keepAlive.TypeChange = TypeChangeEnum.ConnectionEnabled;
                DSPDevice.GetInstance().commandPosted(keepAlive);
            }
            else
            {
                if (deviceId == 0x2 && (variantId == 0x1 || variantId == 0x2))
                {
                    if (variantId == 0x1)
                        DSPDevice.GetInstance().DeviceType = DSPDeviceEnum.IXVEVIK_E800;
                    else
                        DSPDevice.GetInstance().DeviceType = DSPDeviceEnum.IXVEVIK_E802;

                    _subject.removeCurrentCommandFromTail();

                    // Progress report; FirmwareState reports 40% next.
                    _subject.stringOutput("20%");
                    FirmwareState newState = new FirmwareState();
                    newState.Subject = _subject;
                    // The state is switched before FWVersionCommand is forced so that its reply
                    // reaches FirmwareState.
                    _subject.CurrentState = newState;

                    Command cmd = new Command(CommandType.FWVersionCommand, null);
                    _subject.forceCommand(cmd);
                }
                else
                {

                    //NON SUPPORTATO
                    NotConnectedState newState = new NotConnectedState();
                    newState.Subject = _subject;
                    _subject.CurrentState = newState;
                    // IsConnected is cleared and DSPDevice notified before the message box, which
                    // blocks until it is dismissed.
                    _subject.IsConnected = false;
                    DSPDevice dev = DSPDevice.GetInstance();
                    dev.connectionDisabled();
                    MessageBox.Show(LocalizerStrings.LocalizeString("Current device is not compatible with this software", "Current device is not compatible with this software"));
                }
            }
        }
    }
}
