/*
 * Handles the reply to the firmware version request. It records the device serial number and
 * firmware string, then either rejects firmware older than 3.1.26 by disconnecting, or moves to
 * SetupStatusState and requests the barcode.
 */
using DaldeLor.Help;
using System;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace DaldeLor.Logic.Connection.States
{
    public class FirmwareState : ConnectionState
    {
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

            // The reply is treated as the answer to the current command without checking its type.
            _subject.removeCurrentCommandFromTail();

            _subject.stringOutput("40%");
            try
            {

                int lenght = buffer[4];
               
                byte[] serialRead = new byte[2];
               

                // Bytes 5 and 6 hold the serial, with byte 5 as the high byte: 01 2C gives
                // SerialNumber 300 and Serial "2C-01", because serialRead holds them swapped.
                serialRead[0] = buffer[6];
                serialRead[1] = buffer[5];
                System.Console.WriteLine("Seriale letto [1] = " + serialRead[1] + " [0] = " + serialRead[0]);
                string serialString = BitConverter.ToString(serialRead);

                DSPDevice dev = DSPDevice.GetInstance();
                dev.SerialNumber = (serialRead[1] << 8) + serialRead[0];
                dev.Serial = serialString;
                System.Console.WriteLine("serial " + serialString);

                StringBuilder firmwareVersion = new StringBuilder();

                
                // The remaining N-2 data bytes from index 7 are read as characters, with a dot
                // after each pair except the last: six bytes "031026" become "03.10.26".
                int bytesToReadForFW = lenght - 2;

                for (int j = 0; j < bytesToReadForFW; j++)
                {
                    firmwareVersion.Append(Convert.ToChar(buffer[7 + j]));
                    if (j % 2 == 1 && !(j == bytesToReadForFW - 1))
                        firmwareVersion.Append(".");
                }

                System.Console.WriteLine("ver " + firmwareVersion.ToString());

                Version minimum = new Version("3.1.26");
                // Version parses components as numbers, so 03.10.26 is 3.10.26 and beats 3.1.26. A
                // string with no dot, or with more than four parts, throws and is caught below.
                Version actual = new Version(firmwareVersion.ToString());

                var result = actual.CompareTo(minimum);
                if (result < 0)
                {
                    _subject.disconnect();

                    string title = string.Format(LocalizerStrings.LocalizeString("DSP Error %d", "DSP Error %d"), 11);
                    string messageFWMinor = string.Format(LocalizerStrings.LocalizeString("%@ must have at least firmware %@", "DSP minor FW"), DSPDevice.GetDeviceName(), "3.1.26");
                    MessageBox.Show(messageFWMinor, title);

                }
                else
                {
                    dev.Firmware = firmwareVersion.ToString();

                    // Installed before GetBarcode is forced so that its reply goes to
                    // SetupStatusState.
                    SetupStatusState setupState = new SetupStatusState();
                    setupState.Subject = _subject;
                    _subject.CurrentState = setupState;

                    Command cmd = new Command(CommandType.GetBarcode, null);
                    _subject.forceCommand(cmd);
                }
            }
            catch (Exception e)
            {
                // Any reply that is too short or cannot be parsed ends the connection.
                System.Console.WriteLine("EXCEPTION FWSTATUS : " + e.ToString());
                _subject.disconnect();
            }

        }
    }
}
