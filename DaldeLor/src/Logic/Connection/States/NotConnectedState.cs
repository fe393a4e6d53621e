/*
 * Ignores incoming data until the serial port or socket opens, then starts device identification.
 */
using System.IO.Ports;

namespace DaldeLor.Logic.Connection.States
{
    public class NotConnectedState : ConnectionState
    {
        /// <summary>
        /// Data arriving before the transport opens is dropped.
        /// </summary>
        protected override void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort) { }
        protected override void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket) { }
        protected override void SelfHandleSocketEventOpen(DSPSocket socket)
        {
            System.Console.WriteLine("NotConnectedState knockKnock");
            knockKnock();
        }
        protected override void SelfHandleSerialPortOpen(SerialPort serialPort)
        {
            knockKnock();
        }
        /// <summary>
        /// The new state is installed before knockKnock sends the probe, so the reply is handled by
        /// SerialPortOpenState.
        /// </summary>
        private void knockKnock()
        {
            SerialPortOpenState nextState = new SerialPortOpenState();
            nextState.Subject = _subject;
            _subject.CurrentState = nextState;
            _subject.knockKnock(null);
        }


        


    }
}
