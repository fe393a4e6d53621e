// A plain stand-in for the amplifier (the DSP board the program tunes), which this machine lacks.
// It speaks the board's wire protocol on a TCP port of this machine, as the board does behind its
// WiFi module: frames AA 55 mask id L, the board's serial (2 bytes, never FF FF), then L-2 bytes
// of payload; mask 00 reads and slot actions, 01 writes, F0 frames pushed by the board. It answers
// every read from the model it keeps (the live configuration, the read buffer the program reads
// as slot 1, six preset slots with title, owner and stored configuration, the board's settings),
// applies and acks every write, one answer per request in one write, and pushes F0 frames when
// told what happened on the board (Execute).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DspStandIn
{
    // One configuration of the board: a table per configuration command id, laid out as its read
    // answer carries it after the slot byte.
    public class Configuration
    {
        static readonly Dictionary<byte, int> Sizes = new Dictionary<byte, int>
        {
            { 0x20, 8 }, { 0x11, 6 }, { 0x28, 48 }, { 0x2A, 16 }, { 0x29, 16 }, { 0x21, 8 }, { 0x27, 8 },
            { 0x50, 8 }, { 0x53, 8 }, { 0x51, 16 }, { 0x52, 16 }, { 0x30, 48 }, { 0x32, 16 },
            { 0x40, 8 * 30 * 3 }, { 0x43, 8 * 7 * 3 }, { 0x44, 8 }
        };

        readonly Dictionary<byte, byte[]> tables = new Dictionary<byte, byte[]>();

        public Configuration()
        {
            foreach (var size in Sizes)
                tables[size.Key] = new byte[size.Value];
            for (int ch = 0; ch < 8; ch++)
            {
                tables[0x28][ch * 6 + ch % 6] = 100;
                tables[0x2A][ch * 2 + ch % 2] = 100;
                tables[0x29][ch * 2 + ch % 2] = 100;
                // Butterworth low pass at 20480 Hz and high pass at 20 Hz (cut-off step + 1), slope 0.
                new byte[] { 1, 0, 121, 1, 0, 1 }.CopyTo(tables[0x30], ch * 6);
            }
            // Flat bands: Q 4.5, delta 0, gain 0 as their steps (2 Q, delta + 7, gain + 61).
            for (int b = 0; b < tables[0x40].Length; b++)
                tables[0x40][b] = new byte[] { 9, 7, 61 }[b % 3];
            for (int b = 0; b < tables[0x43].Length; b++)
                tables[0x43][b] = new byte[] { 9, 7, 61 }[b % 3];
        }

        public static bool Holds(byte id)
        {
            return Sizes.ContainsKey(id);
        }

        public byte[] this[byte id]
        {
            get { return tables[id]; }
        }

        public Configuration Clone()
        {
            var copy = new Configuration();
            foreach (var table in tables)
                table.Value.CopyTo(copy.tables[table.Key], 0);
            return copy;
        }

        // Applies a write; p is its payload, slot byte first.
        public void Write(byte id, byte[] p)
        {
            switch (id)
            {
                case 0x28: case 0x2A: case 0x29:
                    tables[id][p[1] * (id == 0x28 ? 6 : 2) + p[2]] = p[3];
                    break;
                case 0x30:
                    // [mask, 0 low / 1 high pass, bench, 5 coefficients, type, slope / 6, step + 1, bypass]
                    for (int ch = 0; ch < 8 && p[2] < 2; ch++)
                        if ((p[1] >> ch & 1) == 1)
                        {
                            Array.Copy(p, 24, tables[0x30], ch * 6 + p[2] * 3, 3);
                            tables[0x32][ch * 2 + p[2]] = p[27];
                        }
                    break;
                case 0x40: case 0x43:
                    // [mask, band, 5 coefficients, Q step, delta step, gain step]
                    for (int ch = 0; ch < 8; ch++)
                        if ((p[1] >> ch & 1) == 1)
                            Array.Copy(p, 23, tables[id], ((id == 0x40 ? 30 : 7) * ch + p[2]) * 3, 3);
                    break;
                default:
                    Array.Copy(p, 1, tables[id], 0, Math.Min(tables[id].Length, p.Length - 1));
                    break;
            }
        }

        // The answer to a read after the slot byte; bands are read by channel and half (15 bands).
        public byte[] Read(byte id, byte[] p)
        {
            if (id != 0x40 && id != 0x43)
                return tables[id];
            int first = (id == 0x40 ? 30 * p[1] + (p[2] == 0 ? 0 : 15) : 7 * p[1]) * 3;
            return new[] { p[1], p[2] }.Concat(tables[id].Skip(first).Take(id == 0x40 ? 45 : 21)).ToArray();
        }
    }

    // A preset slot of the board.
    public class Preset
    {
        public bool Stored;
        public string Title = "";
        public string Owner = new string('0', 32);
        public Configuration Configuration = new Configuration();
    }

    public class Amplifier
    {
        public byte DeviceId = 0x02;
        public byte Variant = 0x01;
        public byte[] Serial = { 0x12, 0x34 };
        // ASCII digits, two per version part: "030200" is 3.2.0.
        public string Firmware = "030200";
        public Configuration Live;
        public Configuration Buffer = new Configuration();
        public readonly Preset[] Presets = Enumerable.Range(0, 6).Select(i => new Preset()).ToArray();
        public byte ActivePreset = 1;
        // InputRoutingEnum value of the selected input.
        public byte Input = 0;
        // The board's settings by the id of the command that reads and writes them.
        public readonly Dictionary<byte, byte[]> Settings = new Dictionary<byte, byte[]>
        {
            { 0x08, new byte[] { 1, 1 } },              // switch-off and switch-on delay, s
            { 0x09, new byte[] { 0, 30, 30, 1, 1 } },   // autoremote
            { 0x0A, new byte[1] },                      // input levels (RMS readback) pushed
            { 0x1A, new byte[1] },                      // output RMS readback
            { 0x0C, Encoding.ASCII.GetBytes("ALE802DE8041234") }, // barcode
            { 0x0E, new byte[1] },                      // extra analog gain
            { 0x0F, new byte[1] },                      // remote controller selection
            { 0x12, new byte[] { 0, 0, 1, 0, 0, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 } }, // analog, USB, Toslink enabled
            { 0x22, new byte[8] },                      // channel muting
            { 0x23, new byte[] { 20, 5 } },             // master and sub attenuation, dB
            { 0x24, new byte[2] },                      // master and sub volume locks
            { 0x2C, new byte[] { 0, 5 } },              // automatic digital input switch
            { 0x70, new byte[1] },                      // extra digital input gain
            { 0x80, new byte[1] },                      // power supply stage
            { 0xF1, new byte[8] },                      // bridged channels
            { 0xF2, new byte[8] },                      // channel loads
            { 0xF3, new byte[1] }                       // speaker test bypass
        };
        // Input levels in dB, pushed while the input RMS readback is on.
        public readonly double[] InputLevels = Enumerable.Repeat(-20.0, 8).ToArray();
        readonly int[] chipTemperature = new int[4];
        readonly bool[] chipClipping = new bool[4];
        readonly int[] speakerStatus = new int[8];
        readonly bool[] shortCircuit = new bool[8];

        readonly TcpListener listener;
        readonly Timer levelsTimer;
        readonly object sendLock = new object();
        TcpClient client;

        public Amplifier(string address, int port)
        {
            Presets[0].Stored = true;
            Presets[0].Title = "ROAD";
            Presets[2].Stored = true;
            Presets[2].Title = "CLUB";
            Presets[2].Owner = "5f0c2e7a9b1d4c3e8a6f0b2d4c6e8a0b";
            Live = Presets[0].Configuration.Clone();
            listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
            levelsTimer = new Timer(PushLevels, null, 200, 200);
        }

        public int Port { get; private set; }

        public void Stop()
        {
            levelsTimer.Dispose();
            listener.Stop();
            if (client != null)
                client.Close();
        }

        // Something happened on the board: updates the model and pushes the F0 frame that tells it.
        public string Execute(string line)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return "";
            double[] n = w.Skip(1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            lock (this)
            {
                switch (w[0])
                {
                    case "preset":      // preset N: stored preset N selected on the board
                        ActivePreset = (byte)n[0];
                        Live = Presets[ActivePreset - 1].Configuration.Clone();
                        Push(0x03, 0, ActivePreset);
                        break;
                    case "volume":      // volume MASTER SUB: attenuation in dB
                        Settings[0x23] = new[] { (byte)n[0], (byte)n[1] };
                        Push(0x23, Settings[0x23]);
                        break;
                    case "input":       // input R: InputRoutingEnum value
                        Input = (byte)n[0];
                        Push(0x10, ActivePreset, Input);
                        break;
                    case "mute":        // mute M0 .. M7: 1 muted
                        Settings[0x22] = n.Select(x => (byte)x).ToArray();
                        Push(0x22, new byte[] { 0 }.Concat(Settings[0x22]).ToArray());
                        break;
                    case "clip":        // clip 0|1: input clipping
                        Push(0x0B, (byte)n[0]);
                        break;
                    case "chip":        // chip C TEMPERATURE CLIPPING: chip 0-3, temperature level 0-3
                        chipTemperature[(int)n[0]] = (int)n[1];
                        chipClipping[(int)n[0]] = n[2] != 0;
                        PushChipStatus();
                        break;
                    case "speaker":     // speaker CH STATUS [SHORT]: status 0 ok, 1 open, 2 short circuit
                        speakerStatus[(int)n[0]] = (int)n[1];
                        shortCircuit[(int)n[0]] = n.Length > 2 && n[2] != 0;
                        PushChipStatus();
                        break;
                    case "battery":     // battery VOLTS CELSIUS [FLAGS]
                        PushBattery(n[0], n[1], n.Length > 2 ? (byte)n[2] : (byte)0);
                        break;
                    case "levels":      // levels DB0 .. DB7: input levels pushed while readback is on
                        n.CopyTo(InputLevels, 0);
                        break;
                    default:
                        return "unknown command " + w[0];
                }
            }
            return "ok";
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    client = c;
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        void Serve(TcpClient c)
        {
            var pending = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                int read;
                while ((read = c.GetStream().Read(chunk, 0, chunk.Length)) > 0)
                {
                    pending.AddRange(chunk.Take(read));
                    while (pending.Count >= 5)
                    {
                        if (pending[0] != 0xAA || pending[1] != 0x55)
                        {
                            pending.RemoveAt(0);
                            continue;
                        }
                        int length = 5 + pending[4];
                        if (pending.Count < length)
                            break;
                        byte[] frame = pending.Take(length).ToArray();
                        pending.RemoveRange(0, length);
                        Send(c, Answer(frame));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("DSP stand-in: " + e.Message);
            }
            c.Close();
        }

        byte[] Answer(byte[] f)
        {
            byte id = f[3];
            byte[] p = f.Skip(7).Take(f[4] - 2).ToArray();
            lock (this)
            {
                if (f[2] == 0x01)
                {
                    Write(id, p);
                    return Frame(0x01, 0xFF);
                }
                switch (id)
                {
                    case 0xFF: return Frame(0, id, DeviceId, Variant);
                    case 0x00: return Frame(0, id, Encoding.ASCII.GetBytes(Firmware));
                    case 0x01: return Frame(0, id, Presets.Select(s => (byte)(s.Stored ? 1 : 0)).ToArray());
                    case 0x02:
                        Buffer = Presets[p[0] - 1].Configuration.Clone();
                        return Frame(0, id);
                    case 0x03:
                        Live = Presets[p[0] - 1].Configuration.Clone();
                        ActivePreset = p[0];
                        return Frame(0, id);
                    case 0x04:
                        Presets[p[0] - 1].Configuration = Live.Clone();
                        Presets[p[0] - 1].Stored = true;
                        return Frame(0, id);
                    case 0x05:
                        Presets[p[0] - 1] = new Preset();
                        return Frame(0, id);
                    case 0x06:
                        Serial = p;
                        return Frame(0, id);
                    case 0x07:
                        byte[] title = new byte[8];
                        Encoding.UTF8.GetBytes(Presets[p[0]].Title).CopyTo(title, 0);
                        return Frame(0, id, new[] { p[0] }.Concat(title).ToArray());
                    case 0x0D: return Frame(0, id, new[] { p[0] }.Concat(Encoding.ASCII.GetBytes(Presets[p[0]].Owner)).ToArray());
                    case 0x10: return Frame(0, id, ActivePreset, Input);
                    case 0x22: return Frame(0, id, new[] { p[0] }.Concat(Settings[0x22]).ToArray());
                }
                if (Configuration.Holds(id))
                    return Frame(0, id, new[] { p[0] }.Concat((p[0] == 1 ? Buffer : Live).Read(id, p)).ToArray());
                return Frame(0, id, Settings.ContainsKey(id) ? Settings[id] : new byte[0]);
            }
        }

        void Write(byte id, byte[] p)
        {
            switch (id)
            {
                case 0x07: Presets[p[0]].Title = Encoding.UTF8.GetString(p, 1, 8).TrimEnd('\0'); break;
                case 0x0D: Presets[p[0]].Owner = Encoding.ASCII.GetString(p, 1, 32); break;
                case 0x10: Input = p[1]; break;
                case 0x70: Settings[0x70][0] = p[1]; break;
                case 0x22:
                    for (int ch = 0; ch < 8; ch++)
                        if ((p[1] >> ch & 1) == 1)
                            Settings[0x22][ch] = p[2];
                    break;
                default:
                    if (Configuration.Holds(id))
                        (p[0] == 1 ? Buffer : Live).Write(id, p);
                    else if (Settings.ContainsKey(id))
                        Array.Copy(p, Settings[id], Math.Min(p.Length, Settings[id].Length));
                    break;
            }
        }

        byte[] Frame(byte mask, byte id, params byte[] payload)
        {
            return new byte[] { 0xAA, 0x55, mask, id, (byte)(payload.Length + 2), Serial[0], Serial[1] }.Concat(payload).ToArray();
        }

        void Send(TcpClient to, byte[] frame)
        {
            lock (sendLock)
            {
                try
                {
                    to.GetStream().Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                }
            }
        }

        void Push(byte id, params byte[] payload)
        {
            if (client != null)
                Send(client, Frame(0xF0, id, payload));
        }

        // Chip byte: temperature level in bits 5-4, clipping in bit 2; channel byte: speaker status
        // in bits 2-1, short circuit in bit 0. Order: chip 0, channel 0, ... chip 3, channel 3, channels 4-7.
        void PushChipStatus()
        {
            byte[] p = new byte[12];
            for (int chip = 0; chip < 4; chip++)
                p[chip * 2] = (byte)(chipTemperature[chip] << 4 | (chipClipping[chip] ? 4 : 0));
            for (int ch = 0; ch < 8; ch++)
                p[ch < 4 ? ch * 2 + 1 : ch + 4] = (byte)(speakerStatus[ch] << 1 | (shortCircuit[ch] ? 1 : 0));
            Push(0x80, p);
        }

        // The board's ADC readings: battery V = adc * 3.3 / 4096 * 10 + 0.4; temperature in three ranges.
        void PushBattery(double volts, double celsius, byte flags)
        {
            int battery = (int)Math.Round((volts - 0.4) * 4096 / 33);
            int temperature = (int)Math.Round(celsius < 60 ? celsius * 36 + 939 : celsius <= 97 ? (celsius - 60) * 14 + 3038 : (celsius / 5 - 20) * 14 + 3601);
            Push(0x88, (byte)(battery >> 8), (byte)battery, (byte)(temperature >> 8), (byte)temperature, 0, 0, 0, 0, flags);
        }

        // Each level as a 4-byte linear value: integer byte, then 24 fraction bits.
        void PushLevels(object state)
        {
            byte[] p;
            lock (this)
            {
                if (Settings[0x0A][0] != 1)
                    return;
                p = InputLevels.SelectMany(db =>
                {
                    double v = Math.Pow(10, db / 20);
                    int fraction = (int)((v - Math.Floor(v)) * (1 << 24));
                    return new[] { (byte)v, (byte)(fraction >> 16), (byte)(fraction >> 8), (byte)fraction };
                }).ToArray();
            }
            Push(0x0A, p);
        }
    }
}
