/*
 * Connects the application to a DSP device over either a serial port or a Wi-Fi socket, then sends
 * it a queue of Command objects one at a time. A 10 ms polling timer (checkCommandToSend) makes
 * the head of _commandTail the current command once none is in flight and more than 40 ms have
 * passed since the last send. When the queue is empty for more than a second, it puts a keep-alive
 * at the head instead. sendBuffer writes the bytes, clears _resivedAnswer and restarts a 5000 ms
 * watchdog; checkTimeout resends the current command or disconnects. Incoming serial data and
 * socket events are forwarded to the current ConnectionState object, which is replaced by a fresh
 * NotConnectedState on each connect or disconnect. Queue edits, the current command and the
 * timer's pick are mostly guarded by locking _commandTail; dspAnweredToCommand and
 * removeCurrentCommandFromTail reopen the slot for the next pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using DaldeLor.Help;
using DaldeLor.Logic.Connection.States;
using DaldeLor.Logic.Channels;
using System.Windows.Forms;

namespace DaldeLor.Logic.Connection
{
    public class Connector
    {
        #region ivar
        /// <summary>
        /// Lazily created by GetInstance on first call and then returned to every caller.
        /// </summary>
        static Connector _instance = null;

        /// <summary>
        /// All transport callbacks (serial data, socket open/bytes/error) are delegated to this
        /// object; each state gets Subject set to this connector so it can call back into it.
        /// </summary>
        private ConnectionState _currentState;
        private SerialPort _serialPort;
        /// <summary>
        /// Candidate COM port names; _comIndex is the position openSerialPort will try next, and it
        /// is left one past the port that opened.
        /// </summary>
        private String[] _availablesCom;
        private int _comIndex;
        /// <summary>
        /// Polling timer that drives checkCommandToSend every 10 ms.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Answer watchdog: stopped and restarted after every send, so it fires 5000 ms after the
        /// most recent write unless stopped first.
        /// </summary>
        private System.Timers.Timer _timeout;
        private Command _currentCommand;
        /// <summary>
        /// Ticks of the last write; used both for the 40 ms gap between commands and the 1 second
        /// keep-alive idle threshold.
        /// </summary>
        private long _timeLastCommand;
        /// <summary>
        /// Ticks taken when a connection attempt starts; checkCommandToSend uses it to find the
        /// whole seconds elapsed since connecting.
        /// </summary>
        private long _connectionTime;
        private DSPSocket dspSocket;

        public event DataSendToDSP sendEvent;
        public event ConnectionStringOutput outputStringEvent;
        #endregion

        #region Singleton
        /// <summary>
        /// Returns the shared instance, creating it on the first call, which also builds the serial
        /// port and timers and starts polling.
        /// </summary>
        public static Connector GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Connector();
            }
            return _instance;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Reading returns the cached flag; writing also persists it under the "autosave" settings
        /// key so the field initializer below picks it up in later sessions.
        /// </summary>
        [Obsolete("Metodo obsoleto, non utilizzare")]
        public Boolean Autosave
        {
            get
            {
                return autosave;
            }
            set
            {
                autosave = value;
                DSPGeneralSettings.GetInstance().setBoolForKey("autosave", value);
            }
        }

        #endregion

        #region Public var
        public Boolean forceSend = false;
        /// <summary>
        /// Initialized from the persisted "autosave" setting, defaulting to false, before the
        /// constructor body runs.
        /// </summary>
        private Boolean autosave = DSPGeneralSettings.GetInstance().boolForKey("autosave", false);
        /// <summary>
        /// When true, sendCommand skips all coalescing and just appends every new command.
        /// </summary>
        public Boolean notRemoveAll = false;
        #endregion

        #region Private var
        /// <summary>
        /// Outgoing queue; index 0 is the command being sent or about to be sent, and the list
        /// itself is the lock object for queue access.
        /// </summary>
        private List<Command> _commandTail = null;
        private Boolean _connected = false;
        /// <summary>
        /// True means no answer is pending; it starts true so a watchdog tick before any send does
        /// nothing.
        /// </summary>
        private Boolean _resivedAnswer = true;

        /// <summary>
        /// When set, checkTimeout returns immediately, so unanswered commands are neither resent
        /// nor cause a disconnect.
        /// </summary>
        private Boolean bypassTimeout = false;
        private Boolean forRestore = false;
        /// <summary>
        /// Overwritten by connectToDevice; disconnect, resetConnection, knockKnock and sendBuffer
        /// branch on it.
        /// </summary>
        private ConnectionType connectionType = ConnectionType.ConnectionTypeWiFi;
        #endregion

        #region Constructor
        /// <summary>
        /// Sets up the 9600-baud serial port, the polling and watchdog timers and the initial
        /// NotConnectedState, then starts polling; no port or socket is opened here.
        /// </summary>
        public Connector()
        {
            _commandTail = new List<Command>();
            _serialPort = new SerialPort();
            _serialPort.BaudRate = 9600;
            _serialPort.ErrorReceived += serialPor_ErrorReceived;
            _serialPort.DataReceived += serialPort_DataReceived;

            _timer = new System.Timers.Timer();
            _timer.Elapsed += checkCommandToSend;
            // With a 10 ms tick, a queued command waits at most about one tick beyond the 40 ms
            // spacing rule in checkCommandToSend.
            _timer.Interval = 10;

            _timeout = new System.Timers.Timer();
            _timeout.Interval = 5000;
            _timeout.Elapsed += checkTimeout;

            _currentState = new NotConnectedState()
            {
                Subject = this
            };
            // Timer.Start returns at once, so this named background thread only starts the polling
            // timer and then ends.
            Thread t = new Thread(startTimer);
            t.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
			t.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            t.Name = "TRD-CheckCommandToSend";
            t.IsBackground = true;
            t.Start();
        }
        #endregion

        #region Getter Methods

        public Boolean IsForRestore
        {
            get { return forRestore; }
        }
        #endregion

        #region Setter Methods

        /// <summary>
        /// Moves to the next candidate port; the change takes effect on the next openSerialPort
        /// call.
        /// </summary>
        public void nextCom()
        {
            _comIndex++;
        }
        #endregion

        #region Read Only Properties
        /// <summary>
        /// Returns null when nothing is in flight; the lock is taken on the command object itself,
        /// the same object reSendCurrentCommand locks.
        /// </summary>
        public Command Currentcommand
        {
            get
            {
                if (_currentCommand == null) return null;
                lock (_currentCommand)
                {
                    return _currentCommand;
                }
            }
        }
        public ConnectionState CurrentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }

        public Boolean IsConnected
        {
            get { return _connected; }
            set { _connected = value; }
        }
        #endregion

        #region Methodss

        public Boolean BypassTimeout
        {
            get { return bypassTimeout; }
            set { bypassTimeout = value; }
        }

        public Boolean NotRemoveAll
        {
            get
            {
                return notRemoveAll;
            }
            set
            {
                notRemoveAll = value;
            }
        }

        #region FrontEnd Comunications methods_____
        /// <summary>
        /// Restituisce lo stato del device
        /// </summary>
        /// <returns>TRUE connesso | FALSE scollegato</returns>
        public static Boolean Connected()
        {
            // Static shortcut that reads the singleton's connected flag.
            return GetInstance().IsConnected;
        }

        /// <summary>
        /// Riceve un testo e lo manda in output al FrontEnd
        /// </summary>
        /// <param name="text"></param>
        public void stringOutput(String text)
        {
            // The text is only delivered when something has subscribed to outputStringEvent;
            // otherwise it is dropped.
            if (outputStringEvent != null) outputStringEvent(text);
        }
        #endregion

        /// <summary>
        /// <para>
        /// Imposta lo stato su Connecting,
        /// apre le porte COM disponibili finche non trova il dsp
        /// o tutte le porte sono state controllate senza esito.
        /// </para>
        /// <para>
        /// Una volta trovata la porta COM
        /// manda i dati al dsp per richiedere il venired.
        /// Rimane in ascolto della risposta, il venired contiente i dati su
        /// la versione software e firmware andando a creare uno status logico.
        /// Dopodichè manda i dati al dsp per richiedere lo stato attuale.
        /// </para>
        /// </summary>
        public void connectToDevice()
        {
            // A second call while connected is ignored; disconnect clears this flag.
            if (_connected) return;

            /******************************************
            *     Scelgo il tipo di connessione      
            * ******************************************/

            if (USBHost.SharedHost().IsPlugged)
            {
                String portName = USBHost.SharedHost().COMPort;
                if (portName != null)
                {
                    connectionType = ConnectionType.ConnectionTypeSerial;

                    // Restricting candidates to this single port means openSerialPort tries it
                    // alone, starting from index 0.
                    _availablesCom = new String[] { portName };

                    _comIndex = 0;

                    _currentState = new NotConnectedState()
                    {
                        Subject = this
                    };

                    // The handshake continues in the state's HandleSerialPortOpen and in the
                    // data-received path.
                    openSerialPort();

                    _connectionTime = DateTime.UtcNow.Ticks;
                }
            }
            else if (WiFiModule.IsConnectedToDSPWifi())
            {
                connectionType = ConnectionType.ConnectionTypeWiFi;

                // A new socket object is made for every Wi-Fi attempt; events from older sockets
                // are filtered out in dspSocket_streamEvent.
                initSocket();

                _connectionTime = DateTime.UtcNow.Ticks;
                // Completion is reported later through StreamEventOpenCompleted, which the current
                // state handles.
                dspSocket.openSocket();
            }
        }


        /// <summary>
        /// Marks the session as a restore session, readable through IsForRestore, before
        /// connecting; nothing in this class sets the flag back to false.
        /// </summary>
        public void connectForRestore()
        {
            forRestore = true;
            connectToDevice();
        }

        /// <summary>
        /// Builds the socket from the stored IP address and port, falling back to the Constants
        /// defaults, and subscribes to its stream events.
        /// </summary>
        private void initSocket()
        {
            dspSocket = new DSPSocket(DSPGeneralSettings.GetInstance().stringForKey(Constants.kIPAddressKey, Constants.kIPAddress), DSPGeneralSettings.GetInstance().intForKey(Constants.kPortNumberKey, Constants.kPortNumber));
            dspSocket.streamEvent += new DSPSocketStreamEvent(dspSocket_streamEvent);
        }

        void dspSocket_streamEvent(DSPSocket aSocket, DSPStreamEvent anEvent)
        {
            if (aSocket != dspSocket) return; // a replaced socket no longer speaks for the connection
            // Each socket event is forwarded to whatever state is current at that moment, so the
            // same event can mean different things during handshake and after connection.
            switch (anEvent)
            {
                case DSPStreamEvent.StreamEventOpenCompleted:
                    _currentState.HandleSocketEventOpenCompleted(aSocket);
                    break;
                case DSPStreamEvent.StreamEventHasBytesAvailable:
                    _currentState.HandleSocketEventHasBytesAvailabl(aSocket);
                    break;
                case DSPStreamEvent.StreamEventErrorOccurred:
                    _currentState.HandleSocketEventErrorOccurred(aSocket);
                    break;
                case DSPStreamEvent.StreamEventNone:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes any open port, resets to NotConnectedState and tries candidates from _comIndex
        /// onward. SerialPort.Open throws on failure, so a failed port exits through the catch
        /// block, which moves to the next index and calls itself again. For example, with ports
        /// COM3, COM4 and COM5 and _comIndex 0: COM3 throws, the catch sets the index to 1 and
        /// recurses; COM4 opens, the index becomes 2 and the state receives HandleSerialPortOpen.
        /// </summary>
        private void openSerialPort()
        {
            if (_serialPort.IsOpen) _serialPort.Close();

            _currentState = new NotConnectedState()
            {
                Subject = this
            };

            try
            {
                Debuger.SharedDebuger().StreamOutput("Ci sono " + _availablesCom.Count() + " seriali disponibili");
                // On success the index is advanced past the opened port, so a later call (from a
                // timeout or a data error during handshake) moves on to the following candidate.
                while (!_serialPort.IsOpen && (_comIndex < _availablesCom.Count()))
                {
                    Debuger.SharedDebuger().StreamOutput("Provo con la porta numero " + _comIndex + ": " + _availablesCom[_comIndex]);
                    _serialPort.PortName = _availablesCom[_comIndex];
                    Debuger.SharedDebuger().StreamOutput("apro porta " + _serialPort.PortName);
                    _serialPort.Open();
                    _comIndex++;
                }

                if (_serialPort.IsOpen)
                {
                    _currentState.HandleSerialPortOpen(_serialPort);
                }
                else
                {
                    // Reached when _comIndex already points past the last candidate on entry, so
                    // the loop never runs.
                    System.Windows.Forms.MessageBox.Show("No Serial Port open");
                    DSPDevice.GetInstance().connectionDisabled();
                }
            }
            catch (System.Exception e)
            {
				Debuger.SharedDebuger().StreamOutput("ECCEZIONE APERTURA: "+e.Message) ;
                Console.WriteLine(e.Message);
                Console.WriteLine(e.ToString());
                // Recursion continues only while a further candidate exists; an exception on the
                // last one, including one thrown by HandleSerialPortOpen, ends with the error box
                // and connectionDisabled.
                if ((_comIndex + 1) < _availablesCom.Count())
                {
                    _comIndex++;
                    openSerialPort();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("(#2) " + e.Message);
                    DSPDevice.GetInstance().connectionDisabled();
                }
            }
        }

        /// <summary>
        /// Returns everything to the not-connected baseline: fresh state, watchdog stopped, queue
        /// and current command cleared, transport closed and the device notified. _comIndex goes
        /// back to 0 so the next serial attempt starts from the first candidate.
        /// </summary>
        public void disconnect()
        {
            Console.WriteLine("disconnect");

            _currentState = new NotConnectedState()
            {
                Subject = this
            };


            if (_timeout.Enabled)
            {
                _timeout.Stop();
            }
            Console.WriteLine("reset all");
            // Marking the answer as received makes any watchdog tick already queued do nothing.
            _resivedAnswer = true;
            _connected = false;
            _comIndex = 0;
            Console.WriteLine("empty command tail");
            // Cleared under the queue lock so the polling timer cannot pick a command from the
            // list while it is being emptied.
            lock (_commandTail)
            {
                _currentCommand = null;
                _commandTail.Clear();
            }
            try
            {
                if (connectionType == ConnectionType.ConnectionTypeSerial)
                {
                    Console.WriteLine("close serial port");
                    if (_serialPort.IsOpen) _serialPort.Close();
                    Console.WriteLine("serial port closed");
                }
                else
                {
                    Console.WriteLine("close socket");
                    // Only the transport matching connectionType is closed.
                    if (dspSocket.isSocketConnected()) dspSocket.closeSocket();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            Console.WriteLine("send disconnection notification");
            // Notifications come after the transport is closed, and they are sent even if closing
            // threw and showed a message box.
            DSPDevice.GetInstance().connectionDisabled();
            Console.WriteLine("stop updating status");
            DSPDevice.GetInstance().stopUpdatingStatus();
        }

        /// <summary>
        /// Stops the watchdog, closes the current socket when the type is Wi-Fi and then creates
        /// and opens a new socket in every case. The state, queue and connected flag are left
        /// untouched.
        /// </summary>
        public void resetConnection()
        {
            if (_timeout.Enabled)
            {
                _timeout.Stop();
            }

            try
            {
                if (connectionType == ConnectionType.ConnectionTypeWiFi)
                {
                    Console.WriteLine("close socket");
                    if (dspSocket.isSocketConnected()) dspSocket.closeSocket();
                }
            }
            catch (Exception e)
            {
                Debuger.SharedDebuger().StreamOutput(e.ToString(), DebugType.DebugError);
            }

            initSocket();
            _connectionTime = DateTime.UtcNow.Ticks;
            dspSocket.openSocket();
        }

        /// <summary>
        /// <para>
        /// Se il timeout è attivo lo ferma e ne genera uno nuovo.
        /// Il thread che lo gestisce è impostato come background.
        /// </para>
        /// </summary>
        private void generateNewTimeout()
        {
            if (_timeout.Enabled)
            {
                _timeout.Stop();
            }
            Thread t = new Thread(startTimeout);
            t.CurrentCulture = DSPCultures.GetInstance().CurrentCulture;
			t.CurrentUICulture = DSPCultures.GetInstance().CurrentCulture;
            t.IsBackground = true;
            t.Name = "Thread del Timeout";
            t.Start();
        }

        /// <summary>
        /// <para>
        /// Se il comando passato come parametro è null viene inserito in testa
        /// alla coda un nuovo comando KeepAlive. Dopodichè il buffer del comando
        /// corrente viene inviato al DSP.
        /// </para>
        /// </summary>
        /// <param name="knock">Comando KeepAlive</param>
        public void knockKnock(Command knock)
        {
            try
            {
                Boolean isConnected = false;
                switch (connectionType)
                {
                    case ConnectionType.ConnectionTypeSerial:
                        isConnected = _serialPort.IsOpen;
                        break;
                    case ConnectionType.ConnectionTypeWiFi:
                        isConnected = dspSocket.isSocketConnected();
                        break;
                    default:
                        break;
                }
                if (isConnected)
                {
                    if (knock == null)
                    {
                        Command kaCommand = new Command(CommandType.KeepAliveCommand, null);
                        _commandTail.Insert(0, kaCommand);
                        _currentCommand = kaCommand;
                        // Counted here because sendBuffer does not touch Attempts; checkTimeout
                        // compares this count against its limit of 10.
                        _currentCommand.Attempts++;
                    }

                    byte[] data = _currentCommand.GetDataBuffer();
                    sendBuffer(data);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("No SerialPort open");
                    disconnect();
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
				System.Windows.Forms.MessageBox.Show("(#3) " + e.Message) ;
                _comIndex++;
                openSerialPort();
            }
        }

        /// <summary>
        /// Appends newCommand under the queue lock, first dropping queued commands it makes
        /// redundant. Coalescing applies only when notRemoveAll is false and DataValues is non-null
        /// and lacks the "notRemove" key; otherwise the command is simply appended, including when
        /// DataValues is null.
        /// </summary>
        public void sendCommand(Command newCommand)
        {
            lock (_commandTail)
            {
            Boolean sendall = false;
            if (!notRemoveAll)
            {
                if (newCommand.DataValues != null)
                {
                    if (!newCommand.DataValues.ContainsKey("notRemove")) sendall = true;
                }
            }
            if (sendall)
            {
                // Generic rule for every other type: walk from the tail down to index 1 (index 0,
                // the head, is never touched). Same-type commands whose Timestamp is less than
                // 2000000 before the new one are collected, and the walk stops at the first
                // same-type command that is older. Example: new T at 5000000 with queue [H,
                // T@2500000, U, T@3500000, T@4000000] removes the last two T entries and leaves
                // [H, T@2500000, U, new].
                if (newCommand.Type != CommandType.SetxOverConfiguration && newCommand.Type != CommandType.SetBandConfiguration)
                {

                    if (_commandTail.Count() > 1)
                    {
                        List<Command> list = new List<Command>();
                        for (int index = (_commandTail.Count() - 1); index > 0; index--)
                        {
                            Command commandPrev = _commandTail.ElementAt(index);

                            if (commandPrev.Type == newCommand.Type)
                            {
                                if ((newCommand.Timestamp - commandPrev.Timestamp) < 2000000)
                                {
                                    list.Add(commandPrev);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        try
                        {
                            foreach (Command c in list)
                            {
                                _commandTail.Remove(c);
                            }
                        }
                        catch (Exception e)
                        {
                            Debuger.SharedDebuger().StreamOutput(e.ToString(), DebugType.DebugError);
                        }
                        _commandTail.Add(newCommand);
                    }
                    else
                    {
                        // With at most one queued command there is nothing to coalesce; a lone
                        // same-type command without a successor is chained to the new one, which
                        // inherits its HeaderCommand, and the new command is appended either way.
                        if (_commandTail.Count > 0)
                        {
                            Command lastCommand = _commandTail.Last();
                            if (lastCommand.Type == newCommand.Type && lastCommand.NextCommand == null)
                            {
                                lastCommand.NextCommand = newCommand;
                                newCommand.HeaderCommand = lastCommand.HeaderCommand;
                            }
                        }
                        _commandTail.Add(newCommand);
                    }

                }
                else
                {
                    if (newCommand.Type == CommandType.SetBandConfiguration)
                    {
                        // Band commands carrying "kMaskTail" replace every queued kMaskTail band
                        // command for the same ChannelTag, checked down to index 0. A copy is
                        // iterated so removing from the live list is safe.
                        if (newCommand.DataValues.ContainsKey("kMaskTail"))
                        {
                            List<Command> imMemory = new List<Command>(_commandTail);
                            for (int index = (imMemory.Count - 1); index >= 0; index--)
                            {
                                Command com = imMemory[index];
                                if (com.Type == CommandType.SetBandConfiguration)
                                {
                                    if (com.DataValues.ContainsKey("kMaskTail"))
                                    {
                                        Channel newC = (Channel)newCommand.DataValues["channel"];
                                        Channel oldC = (Channel)com.DataValues["channel"];

                                        if (newC.ChannelTag == oldC.ChannelTag) _commandTail.Remove(com);
                                    }
                                }
                            }

                            _commandTail.Add(newCommand);
                        }
                        else
                        {
                            // Band commands without "kMaskTail" follow the same time-window and
                            // chaining rules as the generic branch above.
                            if (_commandTail.Count() > 1)
                            {
                                List<Command> list = new List<Command>();
                                for (int index = (_commandTail.Count() - 1); index > 0; index--)
                                {
                                    Command commandPrev = _commandTail.ElementAt(index);

                                    if (commandPrev.Type == newCommand.Type)
                                    {
                                        if ((newCommand.Timestamp - commandPrev.Timestamp) < 2000000)
                                        {
                                            list.Add(commandPrev);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }

                                foreach (Command c in list)
                                {
                                    _commandTail.Remove(c);
                                }
                                _commandTail.Add(newCommand);
                            }
                            else
                            {
                                if (_commandTail.Count > 0)
                                {
                                    Command lastCommand = _commandTail.Last();
                                    if (lastCommand.Type == newCommand.Type && lastCommand.NextCommand == null)
                                    {
                                        lastCommand.NextCommand = newCommand;
                                        newCommand.HeaderCommand = lastCommand.HeaderCommand;
                                    }
                                }
                                _commandTail.Add(newCommand);
                            }
                        }
                    }
                    else
                    {
                        if (newCommand.Type == CommandType.SetxOverConfiguration)
                        {
                            // Scans from the tail in groups of three while i > 3, so it runs only
                            // with at least five queued commands, and indexes 0 to 3 are never
                            // examined. A group is removed when it holds xOver commands with
                            // "bench" 2, 1, 0 reading from the tail. An all-xOver group with other
                            // bench values is kept and the scan continues; the first group with a
                            // non-xOver command stops it.
                            List<Command> imMemory = new List<Command>(_commandTail);
                            int i = imMemory.Count - 1;
                            while (i > 3)
                            {
                                Command commandZero = imMemory.ElementAt(i);
                                i--;

                                Command commandUno = imMemory.ElementAt(i);
                                i--;

                                Command commandDue = imMemory.ElementAt(i);
                                i--;

                                if (commandZero.Type == CommandType.SetxOverConfiguration && commandUno.Type == CommandType.SetxOverConfiguration && commandDue.Type == CommandType.SetxOverConfiguration)
                                {
                                    Dictionary<string, Object> vals0 = commandZero.DataValues;
                                    Dictionary<string, Object> vals1 = commandUno.DataValues;
                                    Dictionary<string, Object> vals2 = commandDue.DataValues;
                                    if ((int)vals0["bench"] == 2 && (int)vals1["bench"] == 1 && (int)vals2["bench"] == 0)
                                    {
                                        _commandTail.Remove(commandZero);
                                        _commandTail.Remove(commandUno);
                                        _commandTail.Remove(commandDue);
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            _commandTail.Add(newCommand);
                        }
                    }
                }
            }
            else
            {
                _commandTail.Add(newCommand);
            }
            }
        }

        /// <summary>
        /// Marking the answer received makes the next watchdog tick skip the resend; freeing the
        /// slot for the next command is left to removeCurrentCommandFromTail.
        /// </summary>
        public void dspAnweredToCommand()
        {
            _resivedAnswer = true;
        }
        #region Thread methods_____
        /// <summary>
        /// Runs on the background thread started by the constructor.
        /// </summary>
        private void startTimer()
        {
            if (_timer != null) _timer.Start();
        }

        private void startTimeout()
        {
            if (_timeout != null)
            {
                _timeout.Start();
            }
        }
        #endregion

        #region Timer methods_____

        #region SerialPort Event methods
        /// <summary>
        /// Raised on a thread other than the UI thread. During handshake a failure moves on to the
        /// next serial port; once connected it tears the connection down.
        /// </summary>
        private void serialPort_DataReceived(object source, SerialDataReceivedEventArgs e)
        {
            try
            {
                _currentState.HandleDataFromSerialPort(_serialPort);
            }
            catch (System.Exception f)
            {
                Console.WriteLine("Pippo " + f.ToString());
                if (!_connected)
                {
					Debuger.SharedDebuger().StreamOutput("eccezione dati ricevuti, passo alla porta successiva "+f.Message);
                    openSerialPort();
					Debuger.SharedDebuger().StreamOutput(f.ToString());
                }
                else
                {
					Debuger.SharedDebuger().StreamOutput("eccezione dati ricevuti, da connesso"+f.Message);
					Debuger.SharedDebuger().StreamOutput(f.ToString());
                    disconnect();
					System.Windows.Forms.MessageBox.Show("Comunication error: "+f.Message) ;
                }
            }
        }

        /// <summary>
        /// Any serial error event ends the connection before the message is shown.
        /// </summary>
        private void serialPor_ErrorReceived(object source, SerialErrorReceivedEventArgs e)
        {
            Console.WriteLine("Errore sulla porta");
            Debuger.SharedDebuger().StreamOutput("Errore sulla porta");
            disconnect();
            MessageBox.Show("Error on Serial Port");
        }
        #endregion

        /// <summary>
        /// Gestisce la coda dei comandi da mandare alla DSP
        /// </summary>
        /// <param name="source">oggetto che ha generato l'evento</param>
        /// <param name="e">evento generato</param>
        private void checkCommandToSend(object source, ElapsedEventArgs e)
        {
            byte[] toSend = null;
            lock (_commandTail)
            {
                if ((_connected && _currentState.GetType() == typeof(ConnectedState)) || forceSend)
                {
                    if (_currentCommand == null && _commandTail.Count() > 0)
                    {
                        try
                        {
                            long elapsedTicks = DateTime.UtcNow.Ticks - _timeLastCommand;
                            TimeSpan span = new TimeSpan(elapsedTicks);

                            // The 40 ms spacing is measured from the last write of any command,
                            // including keep-alives and resends.
                            if (span.TotalMilliseconds > 40)
                            {
                                _currentCommand = _commandTail.First();

                                byte[] data = _currentCommand.GetDataBuffer();
                                _currentCommand.Attempts++;
                                toSend = data;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            disconnect();
                            MessageBox.Show("(#6) " + ex.Message);
                            Console.WriteLine("(#6) " + ex.Message);
                            Console.WriteLine("(#6) " + ex.StackTrace);
                        }
                    }
                    else if (_currentCommand == null && _commandTail.Count() == 0)
                    {
                        #region Invio il KeepAlive
                        long elapsedTicks = DateTime.UtcNow.Ticks - _timeLastCommand;
                        TimeSpan span = new TimeSpan(elapsedTicks);

                        // An idle queue for over a second triggers a keep-alive to keep the link
                        // alive.
                        if (span.TotalSeconds > 1)
                        {
                            long elapsedTimeAfterConnection = DateTime.UtcNow.Ticks - _connectionTime;
                            TimeSpan timeAfterconnect = new TimeSpan(elapsedTimeAfterConnection);

                            // The setup is looked up with tag SelectedPreset - 1 on every idle
                            // second, whether autosave is on or not.
                            Setup setup = DSPDevice.GetInstance().getSetupWithTag(DSPDevice.GetInstance().SelectedPreset - 1);

                            // With autosave on, a changed setup and whole seconds since connecting
                            // divisible by 10, this tick sends nothing. For example, at 20.4 s the
                            // value 20 % 10 is 0, so the keep-alive is skipped until a later tick
                            // falls outside that second.
                            if (autosave && ((int)timeAfterconnect.TotalSeconds % 10) == 0 && setup.Changed)
                            {
                            }
                            else
                            {
                                Command kaCommand = new Command(CommandType.KeepAliveCommand, null);
                                kaCommand.TypeChange = TypeChangeEnum.NoneChange;
                                _commandTail.Insert(0, kaCommand);//Per il keepalive inserisco in testa alla coda dei comandi da inviare
                                _currentCommand = _commandTail.First();

                                byte[] data = _currentCommand.GetDataBuffer();
                                _currentCommand.Attempts++;
                                toSend = data;
                            }
                        }
                        #endregion
                    }
                }
            }
            // Sent outside the lock: a failed send reaches the UI thread, which may be waiting for the lock in sendCommand.
            if (toSend != null) sendBuffer(toSend);
        }



        /// <summary>
        /// evento scatenato dalla scadenza del timeout. se la risposta alla richietsta non è ancora stata ricevuta riinvia il comando corrente
        /// </summary>
        /// <param name="source">oggetto che ha generato l'evento</param>
        /// <param name="e">evento generato</param>
        private void checkTimeout(object source, ElapsedEventArgs e)
        {
            // se c'è il flag bypasstimeout allora modifico la logica di next command. se incappo in una condizione di timeout scaduto non effettuo risend 
            if (bypassTimeout) return;
            // altrimenti procedo
            long timeout = DateTime.UtcNow.Ticks;

            _timeout.Stop();
            Debuger.SharedDebuger().StreamOutput("Check timeout " + _resivedAnswer);

            if (!_resivedAnswer)
            {
                Debuger.SharedDebuger().StreamOutput("timeout scaduto, nessuna risposta");
                if (_connected)
                {
                    // Copied to a local so a concurrent removeCurrentCommandFromTail clearing the
                    // field cannot change which command is inspected here.
                    Command current = _currentCommand;
                    if (current == null) return;
                    long sendTime = current.SendTimestamp;
                    TimeSpan span = new TimeSpan(timeout - sendTime);

                    if (span.TotalMilliseconds > _timeout.Interval)
                    {
                        int attempts = current.Attempts;
                        if (attempts < 10)
                        {
                            Debuger.SharedDebuger().StreamOutput("reSendCurrentCommand", DebugType.DebugWarning);
                            current.Attempts++;
                            reSendCurrentCommand();
                        }
                        else
                        {
                            String message = "Time lapsed (ms) " + span.TotalMilliseconds;
                            disconnect();
                            System.Windows.Forms.MessageBox.Show("(#7) Connection timeout fired!\r\n" + message);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("timeout scaduto, passo alla porta successiva");
                    Debuger.SharedDebuger().StreamOutput("timeout scaduto, passo alla porta successiva");
                    // For serial, _comIndex already points past the port that did not answer, so
                    // openSerialPort moves on to the next one.
                    if (connectionType == ConnectionType.ConnectionTypeWiFi) disconnect();
                    else openSerialPort();
                }
            }
        }

        /// <summary>
        /// Forza l'invio di un comando con priorità massima inserendolo all'inzio della coda
        /// </summary>
        /// <param name="command">Comando da inviare</param>
        public void forceCommand(Command command)
        {
            byte[] data;
            lock (_commandTail)
            {
                _commandTail.Insert(0, command);
                _currentCommand = command;
                data = _currentCommand.GetDataBuffer();
                _currentCommand.Attempts++;
            }
            sendBuffer(data);
        }
        /// <summary>
        /// Rimuove il comando corrente dalla coda dei comandi da inviare al DSP
        /// </summary>
        public void removeCurrentCommandFromTail()
        {
            lock (_commandTail)
            {
                try
                {
                    _commandTail.Remove(_currentCommand);
                }
                catch (System.Exception e)
                {
                    Debuger.SharedDebuger().StreamOutput(e.ToString(), DebugType.DebugError);
                }
                _currentCommand = null;
            }
        }
        /// <summary>
        /// Invia un buffer alla DSP
        /// </summary>
        public void reSendCurrentCommand()
        {
            if (_currentCommand == null) return;
            lock (_currentCommand)
            {
                if (_currentCommand == null) return;
                byte[] data = _currentCommand.GetDataBuffer();
                sendBuffer(data);
            }
        }

        /// <summary>
        /// Invia i dati della lista dei comandi mettendo in coda il successivo comando in ascolto 
        /// </summary>
        /// <param name="buffer">Array di byte da scrivere sulla porta COM</param>
        private void sendBuffer(byte[] buffer)
        {
            try
            {
                _currentCommand.MarkSend();
                _resivedAnswer = false;
                _timeLastCommand = DateTime.UtcNow.Ticks;
                if (connectionType == ConnectionType.ConnectionTypeSerial)
                    _serialPort.Write(buffer, 0, buffer.Count());
                else
                    dspSocket.sendBuffer(buffer);

                // The condition reduces to buffer[3] != 255: buffer[2] never changes the outcome,
                // so only frames whose fourth byte is 255 are left out of the log.
                if ( !(buffer[2]==0 || buffer[3]==255) || (buffer[2]==0 && buffer[3] !=255) )
                {
                    Debuger.SharedDebuger().StreamOutput("DATA OUT : " + BitConverter.ToString(buffer), DebugType.DebugInfo);
                }
                if (sendEvent != null) sendEvent(this);
                // Restarts the 5000 ms answer watchdog after every successful write.
                generateNewTimeout();
            }
            catch (System.Exception e)
            {
                _resivedAnswer = true;
                MessageBox.Show("ERROR: " + e.Message);
                disconnect();
            }
        }

        /// <summary>
        /// Controlla se il buffer ha un preambolo corretto
        /// </summary>
        /// <param name="recivedBuffer">Buffer in entrata</param>
        /// <returns>TRUE preambolo corretto | FALSE preambolo non corretto</returns>
        private Boolean CheckPreamble(byte[] recivedBuffer)
        {
            Boolean preambleIsOk = false;
            if (recivedBuffer[0] == 170 && recivedBuffer[1] == 85)
                preambleIsOk = true;

            return preambleIsOk;
        }

        /// <summary>
        /// Controlla se la lunghezza del buffer è corretta
        /// </summary>
        /// <param name="recivedBuffer">Buffer in entrata</param>
        /// <returns>TRUE buffer corretto | FALSE buffer non corretto</returns>
        private Boolean CheckLenght(byte[] recivedBuffer)
        {
            Boolean lenghtIsOk = false;
            int payload = Convert.ToInt16(recivedBuffer[4]);
            if ((recivedBuffer.Count() - 5) == payload)
                lenghtIsOk = true;

            return lenghtIsOk;
        }

        /// <summary>
        /// Controlla se l'identificativo del buffer corrisponda con quello in ascolto
        /// </summary>
        /// <param name="recivedBuffer">Buffer in entrata</param>
        /// <returns>TRUE identificativi corrispondenti | FALSE identificativi non corrispondenti</returns>
        private Boolean CheckCommandId(byte[] recivedBuffer)
        {
            Boolean isRightCommand = false;

            byte CHECK_BYTE_1 = recivedBuffer[2];
            byte CHECK_BYTE_2 = recivedBuffer[3];


            if (_currentCommand.CommandMask == 0)
            {
                if ((CHECK_BYTE_1 == _currentCommand.CommandMask) && (CHECK_BYTE_2 == _currentCommand.CommandId))
                    isRightCommand = true;
            } 
            else if (_currentCommand.CommandMask == 1) 
            {
                if (CHECK_BYTE_2 == 255)
                    isRightCommand = true;
            } 

            if (!isRightCommand) Console.WriteLine("buffer in:" + BitConverter.ToString(recivedBuffer));
            return isRightCommand;
        }
        #endregion
        #endregion
    }
}
