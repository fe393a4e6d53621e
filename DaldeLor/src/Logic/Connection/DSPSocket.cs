/*
 * Wraps a blocking IPv4 TCP socket and delivers incoming data through events driven by a 50 ms
 * polling timer. openSocket connects, raises OpenCompleted and starts the timer, whose ticks read
 * any waiting bytes into readBuffer and raise HasBytesAvailable. After one chunk arrives, no more
 * reads happen until the consumer calls readInputBuffer, which hands over the chunk and lets the
 * next tick read again. Failures on connect, send or receive, and a remote close, are reported as
 * StreamEventErrorOccurred.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Timers;




namespace DaldeLor.Logic.Connection
{
    public class DSPSocket
    {
        private Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPEndPoint ep;
        private string ipHost;
        private int port;
        public event DSPSocketStreamEvent streamEvent = null;
        private MemoryStream inputBuffer;
        private System.Timers.Timer checkDataTimer;
        byte[] readBuffer;
        /// <summary>
        /// When true, the next timer tick may receive. It is cleared once a chunk is delivered and
        /// set again by readInputBuffer.
        /// </summary>
        private bool available = true;
        private readonly object receiveLock = new object();
        public DSPSocket(string host, int port)
        {
            this.ipHost = host;
            this.port = port;

            inputBuffer = new MemoryStream(512);

            checkDataTimer = new System.Timers.Timer();
            checkDataTimer.Elapsed += new ElapsedEventHandler(checkIncomingData);
            // The timer is only configured here. It is started after a successful connect in
            // openSocket.
            checkDataTimer.Interval = 50;
        }
        public void openSocket()
        {
            // A malformed host makes IPAddress.Parse throw here, outside the try, so the exception
            // reaches the caller instead of the error event.
            ep = new IPEndPoint(IPAddress.Parse(ipHost), port);
            try
            {
                socket.Connect(ep);
                if (socket.Connected)
                {
                    if (streamEvent != null)
                        streamEvent(this, DSPStreamEvent.StreamEventOpenCompleted);

                    // The timer is started on a background thread only after the open-completed
                    // handlers have returned.
                    Thread thread = new Thread(new ThreadStart(this.startTimer));
                    thread.IsBackground = true;
                    thread.Start();

                }
            }
            catch (Exception)
            {
                if (streamEvent != null)
                    streamEvent(this, DSPStreamEvent.StreamEventErrorOccurred);
            }

        }
        public void closeSocket()
        {
            stopTimer();
            socket.Close();
        }
        public bool isSocketConnected()
        {
            return socket.Connected;
        }
        public void sendBuffer(byte[] buffer)
        {
            try
            {
                int sendBytes = socket.Send(buffer);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Debuger.SharedDebuger().StreamOutput(ex.ToString(), DebugType.DebugError);
                if (streamEvent != null)
                    streamEvent(this, DSPStreamEvent.StreamEventErrorOccurred);
            }
        }
        /// <summary>
        /// Returns the chunk from the last receive and lets the next tick read. If no data has
        /// arrived yet, it returns a new zero-filled 512-byte array.
        /// </summary>
        public byte[] readInputBuffer()
        {
            if (readBuffer == null)
                readBuffer = new byte[512];

            setAvailable(true);
            return readBuffer;
        }


        private long remainBytes()
        {
            return inputBuffer.Length - inputBuffer.Position;
        }

        private void setAvailable(bool value)
        {
            available = value;
        }
        private bool isAvailable()
        {
            return available;
        }
        private void startTimer()
        {
            if (checkDataTimer != null)
                if (!checkDataTimer.Enabled)
                    checkDataTimer.Start();
        }
        private void stopTimer()
        {
            if (checkDataTimer.Enabled)
                checkDataTimer.Stop();
        }
        private void checkIncomingData(object source, ElapsedEventArgs e)
        {
            // A tick that fires while an earlier one still holds the lock is dropped rather than
            // queued, so receives never overlap.
            if (!Monitor.TryEnter(receiveLock)) return;
            try
            {
            if (socket.Connected && isAvailable())
            {
                try
                {
                    int numberBytes = socket.Available;
                    if (numberBytes > 0)
                    {
                        // Each receive gets a new array sized to the bytes reported as waiting, so
                        // a chunk already handed out is not overwritten.
                        readBuffer = new byte[numberBytes];
                        int receivedBytes = socket.Receive(readBuffer);

                        if (receivedBytes > 0)
                        {
                            setAvailable(false);
                            if (streamEvent != null)
                                streamEvent(this, DSPStreamEvent.StreamEventHasBytesAvailable);
                        }
                    }
                    else if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                    {
                        // The socket is readable but has nothing to read, which means the peer
                        // closed the connection. Polling stops and an error is raised.
                        stopTimer();
                        if (streamEvent != null)
                            streamEvent(this, DSPStreamEvent.StreamEventErrorOccurred);
                    }
                }
                catch (Exception ex)
                {
                    // Receive failures are logged and reported, but the timer keeps running, so
                    // later ticks try again.
                    Console.WriteLine(ex.ToString());
                    if (streamEvent != null)
                        streamEvent(this, DSPStreamEvent.StreamEventErrorOccurred);
                }
            }
            }
            finally { Monitor.Exit(receiveLock); }
        }
    }
}
