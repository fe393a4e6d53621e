/*
 * Base of the connection state machine: the Connector held in _subject keeps the current state and
 * forwards serial-port and DSPSocket events to it. Incoming bytes are joined with any incomplete
 * tail from the previous read and cut into frames at each 0xAA 0x55 header. Each frame is routed
 * by its type byte: pushed data goes to DSPDevice, and replies are checked for preamble, length,
 * command id and serial bytes before the subclass's SelfHandleData override runs. Subclasses
 * advance the connection by installing a new state on _subject, so Subject must be set before any
 * event reaches a state.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using DaldeLor.Help;

namespace DaldeLor.Logic.Connection.States
{
    public abstract class ConnectionState
    {
        public Connector Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        public void HandleSerialPortError(SerialPort serialPort)
        {
            handleError();

        }
        public void HandleSpaceAvailableOnSerialPort(SerialPort serialPort)
        {

        }
        public void HandleSerialPortOpen(SerialPort serialPort)
        {
            SelfHandleSerialPortOpen(serialPort);
        }
        public void HandleDataFromSerialPort(SerialPort serialPort)
        {

            // The event thread gets the app's chosen culture so that text localized or formatted
            // while handling this read follows it.
            Thread.CurrentThread.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture; 


            // Reads what the port reports as available; Read can return fewer bytes, so the array
            // is shrunk to the count actually read.
            int bufferLenght = serialPort.BytesToRead;
            byte[] buffer = new byte[bufferLenght];
            int bytesRead = serialPort.Read(buffer, 0, bufferLenght);
            if (bytesRead < bufferLenght) Array.Resize(ref buffer, bytesRead);
            handleHasByte(buffer, serialPort, null);
        }


        public void HandleSocketEventOpenCompleted(DSPSocket socket)
        {
            SelfHandleSocketEventOpen(socket);
        }
        public void HandleSocketEventHasBytesAvailabl(DSPSocket socket)
        {

            Thread.CurrentThread.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;


            byte[] buffer = socket.readInputBuffer();
            handleHasByte(buffer, null, socket);


        }


        public void HandleSocketEventErrorOccurred(DSPSocket socket)
        {
            handleError();
        }
        /// <summary>
        /// Frames with type byte 0xF0 arrive here. Byte 3 is the id of the pushed command and is
        /// passed with the parsed values to DSPDevice; bad frames are only logged.
        /// </summary>
        public void SelfHandleDataFromDSP(byte[] buffer, int bufferLenght)
        {
            int cmdId = buffer[3];
            if (CheckPreamble(buffer))
            {
                if (CheckLenght(buffer, bufferLenght))
                {
                    Dictionary<string, object> dspDataValues = Command.DataValuesForBufferFromDSP(buffer);
                    DSPDevice.GetInstance().commandCameFromDSP(cmdId, dspDataValues);
                }
                else
                {
                    Console.WriteLine("errore lenght dati DSP");
                }
            }
            else
            {
                Console.WriteLine("errore preambolo dati DSP");
            }
        }
        private void handleHasByte(byte[] buffer, SerialPort serialPort, DSPSocket socket)
        {
            // A frame cut off by the previous read was kept in _pendingBytes; it is prepended so
            // the frame can be completed, then cleared.
            if (_pendingBytes != null && buffer != null)
            {
                byte[] joined = new byte[_pendingBytes.Length + buffer.Length];
                Buffer.BlockCopy(_pendingBytes, 0, joined, 0, _pendingBytes.Length);
                Buffer.BlockCopy(buffer, 0, joined, _pendingBytes.Length, buffer.Length);
                buffer = joined;
                _pendingBytes = null;
            }

            if (buffer != null)
                _readBuffer = buffer;

            // Frame layout: 0xAA 0x55, a type byte, an id byte, a length byte N, then N data
            // bytes, so a frame is 5+N bytes long. Example: a 12-byte read starting AA 55 00 07 03
            // holds an 8-byte frame at index 0, and the scan resumes at 8. A header found at index
            // 10 gets N=255, and since 10+5+255 > 12, the two trailing bytes become _pendingBytes.
            int lastRead = buffer.Length;
            if (lastRead > 0)
            {
                int index = 0;
                while (index < lastRead)
                {
                    // An 0xAA as the very last byte also counts as a header start, since its 0x55
                    // may come with the next read.
                    if (buffer[index] == 0xaa && (index + 1 == lastRead || buffer[index + 1] == 0x55))
                    {
                        // a header split by the read counts as the longest frame, so it is kept too
                        int dataLength = index + 4 < lastRead ? buffer[index + 4] : byte.MaxValue;

                        if (index + 5 + dataLength > lastRead)
                        {
                            Debuger.SharedDebuger().StreamOutput("index " + index + " + " + (5 + dataLength) + " numberRead " + lastRead, DebugType.DebugError);
                            _pendingBytes = new byte[lastRead - index];
                            Buffer.BlockCopy(buffer, index, _pendingBytes, 0, lastRead - index);
                            break;
                        }
                        else
                        {

                            byte[] bufferData = new byte[5 + dataLength];
                            Buffer.BlockCopy(buffer, index, bufferData, 0, 5 + dataLength);
                            processesBuffer(bufferData, 5 + dataLength, serialPort, socket);
                        }

                        // Reached only after a complete frame, because the incomplete case breaks
                        // out; jumping 5+N bytes avoids rescanning data bytes that could contain
                        // AA 55.
                        index += (4 + dataLength + 1);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// The default closes the connection and tells the user; ConnectedState overrides it.
        /// </summary>
        protected virtual void handleError()
        {
            _subject.disconnect();
            string message = DaldeLor.Help.LocalizerStrings.LocalizeString("Error on socket. Connection closed", "Error on socket. Connection closed");
            System.Windows.Forms.MessageBox.Show(message);
        }
        /// <summary>
        /// Byte 2 picks the route: 0xF0 is data pushed by the DSP, 0x00 or 0x01 is a reply to a
        /// sent command, and anything else is dropped. The Connector is told a reply arrived before
        /// any check runs, and the frame is logged in hex.
        /// </summary>
        private void processesBuffer(byte[] buffer, int bufferLength, SerialPort serialPort, DSPSocket socket)
        {

            if (buffer[2] == 0xF0)
            {
                //RICEVUTI DATI DA DSP
                SelfHandleDataFromDSP(buffer, bufferLength);
            }
            else if (buffer[2] == 0x00 || buffer[2] == 0x01)
            {

                //RICEVUTE RISPOSTE ALLE ISTRUZIONI
                _subject.dspAnweredToCommand();
                Debuger.SharedDebuger().StreamOutput("DATA IN(" + bufferLength + "): " + BitConverter.ToString(buffer));
               



                if (CheckPreamble(buffer))
                {

                    if (CheckLenght(buffer, bufferLength))
                    {

                        if (CheckCommandId(buffer))
                        {
                            // A frame that passes every check goes to the state's own handler for
                            // the transport it came from.
                            if (CheckSerialNumber(buffer))
                            {
                                if (socket != null) SelfHandleDataFromSocket(buffer, bufferLength, socket);
                                else SelfHandleDataFromSerialPort(buffer, bufferLength, serialPort);
                            }
                            else
                            {
                                throw new System.ArgumentException("Broadcast serial detected on data received", "DSPSerialException");
                            }
                        }
                        else
                        {
                            // On a wrong id, the frame is ignored if there is no current command.
                            // Otherwise the command is resent while Attempts is below 10, counting
                            // each resend; after that the user is told and the link is closed.
                            Command currentCommand = _subject.Currentcommand;
                            if (currentCommand == null) return;
                            if (currentCommand.Attempts < 10)
                            {
                                currentCommand.Attempts++;
                                _subject.reSendCurrentCommand();
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Command ID error. Connection closed.");
                                _subject.disconnect();
                            }
                        }
                    }
                    else
                    {
                        // A length mismatch uses the same resend counter, but running out of
                        // attempts throws instead of disconnecting.
                        Command currentCommand = _subject.Currentcommand;
                        if (currentCommand.Attempts < 10)
                        {
                            currentCommand.Attempts++;
                            _subject.reSendCurrentCommand();
                        }
                        else
                        {
                            throw new System.ArgumentException("Data lenght error", "DSPLengthMessageException");
                        }


                    }
                }
                else
                {

                    // A bad preamble follows the same resend rule and throws once Attempts has
                    // reached 10.
                    Command currentCommand = _subject.Currentcommand;
                    if (currentCommand.Attempts < 10)
                    {
                        currentCommand.Attempts++;
                        _subject.reSendCurrentCommand();
                    }
                    else
                    {
                        throw new System.ArgumentException("Preamble data error", "DSPPReambleException");
                    }
                }




            }


        }
        /// <summary>
        /// True only when bytes 0 and 1 are 0xAA 0x55; a buffer too short to index is rethrown as
        /// IndexOutOfRangeException.
        /// </summary>
        protected bool CheckPreamble(byte[] recivedBuffer)
        {
            bool isPreambleOK = false;
            try
            {
                if (recivedBuffer[0] == 0xaa && recivedBuffer[1] == 0x55) isPreambleOK = true;
            }
            catch (Exception)
            {
                isPreambleOK = false;
                throw new System.IndexOutOfRangeException("ewew");
            }
            return isPreambleOK;
        }
        /// <summary>
        /// Byte 4 gives the data length; the check passes when it equals the frame length minus the
        /// 5 header bytes, for example 3 for an 8-byte frame.
        /// </summary>
        protected bool CheckLenght(byte[] recivedBuffer, int bufferLength)
        {
            bool isLenghtOK = false;
            int byteNumber = Convert.ToInt16(recivedBuffer[4]);
            if (bufferLength - 5 == byteNumber) isLenghtOK = true;
            return isLenghtOK;

        }
        /// <summary>
        /// Matches the reply to _subject.Currentcommand according to its CommandMask. Mask 0 needs
        /// type byte 0 and an id byte equal to CommandId, or, for CommandId 2 to 6 and 12, an id
        /// byte of 0xFF. Mask 1 accepts only id 0xFF. Any other mask, or no current command, fails.
        /// </summary>
        protected bool CheckCommandId(byte[] recivedBuffer)
        {
            bool isIdOK = false;
            byte commandTypeByte = recivedBuffer[2];
            byte commandIdByte = recivedBuffer[3];


            Command currentCommand = _subject.Currentcommand;
            if (currentCommand == null) return false;
            if (currentCommand.CommandMask == 0)
            {
                if (commandTypeByte == currentCommand.CommandMask && commandIdByte == currentCommand.CommandId) isIdOK = true;
                else if (currentCommand.CommandId == 2 || currentCommand.CommandId == 3 || currentCommand.CommandId==4 || currentCommand.CommandId == 5 || currentCommand.CommandId == 6 || currentCommand.CommandId == 12)
                {
                    if (commandIdByte == 0xFF)
                    {
                        isIdOK = true;
                    }
                }

            }
            else if (currentCommand.CommandMask == 1)
            {
                if (commandIdByte == 0xFF)
                    isIdOK = true;
            }

            return isIdOK;
        }

        /// <summary>
        /// A true result lets the frame through: it is true unless bytes 5 and 6 are both 0xFF.
        /// Frames shorter than 7 bytes give false, which processesBuffer rejects by throwing.
        /// </summary>
        protected bool CheckSerialNumber(byte[] recivedBuffer)
        {
            bool errorSerialNumber = false;
            if (recivedBuffer.Length < 7)
                return errorSerialNumber;
            byte serialByte1 = recivedBuffer[5];
            byte serialByte2 = recivedBuffer[6];

            if (serialByte1 == serialByte2 && serialByte2 == 0xff)
            {
                errorSerialNumber = false;
            }
            else
            {
                errorSerialNumber = true;
            }
            return errorSerialNumber;
        }

        protected abstract void SelfHandleSerialPortOpen(SerialPort serialPort);
        protected abstract void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort);
        protected abstract void SelfHandleSocketEventOpen(DSPSocket socket);
        protected abstract void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket);

        /// <summary>
        /// The latest joined read at full length, visible to subclasses; ConnectedState stores it
        /// as dspData.
        /// </summary>
        protected byte[] _readBuffer;
        protected Connector _subject;
        /// <summary>
        /// The tail of a read that ended mid-frame, from its 0xAA onward; null when no partial
        /// frame is waiting.
        /// </summary>
        private byte[] _pendingBytes;
    }
}
