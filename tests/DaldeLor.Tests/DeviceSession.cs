using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DaldeLor.Help;
using DaldeLor.Logic;
using DaldeLor.Logic.Connection;
using DspStandIn;
using Xunit;

namespace DaldeLor.Tests
{
    // The amplifier and WiFi module stand-ins on free ports of this machine, the settings that point
    // the library at them, and a fresh device model whose change events are recorded.
    public class DeviceSession : IDisposable
    {
        public readonly Amplifier Dsp = new Amplifier("127.0.0.1", 0);
        public readonly WiFiModuleServer Module;
        public readonly DSPDevice Device;
        readonly List<TypeChangeEnum> changes = new List<TypeChangeEnum>();
        bool connecting;
        Process socat;
        bool pumping;

        public DeviceSession()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int httpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Module = new WiFiModuleServer("127.0.0.1", httpPort);
            DSPGeneralSettings settings = DSPGeneralSettings.GetInstance();
            settings.setStringForKey(Constants.kIPAddressKey, "127.0.0.1");
            settings.setIntForKey(Constants.kPortNumberKey, Dsp.Port);
            settings.setStringForKey(Constants.kWiFiModuleAddressKey, "127.0.0.1:" + httpPort);
            Device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            Device.changeEvent += (source, change, data) => { lock (changes) changes.Add(change); };
            WiFiModule.SharedModule().checkWiFiConnection();
        }

        public bool Saw(TypeChangeEnum change)
        {
            lock (changes)
                return changes.Contains(change);
        }

        public void Forget()
        {
            lock (changes)
                changes.Clear();
        }

        // Connects as the power button does and waits until the connection is enabled.
        public void Connect()
        {
            connecting = true;
            Connector.GetInstance().connectToDevice();
            Wait(() => Saw(TypeChangeEnum.ConnectionEnabled), 20000);
        }

        public static void Wait(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        // Bridges a pseudo-terminal to the stand-in's DSP port with socat and names it as the USB
        // serial port. Mono's SerialPort never raises DataReceived, so this raises it whenever bytes
        // are waiting, as the .NET Framework does.
        public void UseSerialPort()
        {
            string path = Path.Combine(Path.GetTempPath(), "dsp-standin-" + Dsp.Port);
            socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + path + ",raw,echo=0 tcp:127.0.0.1:" + Dsp.Port) { UseShellExecute = false });
            Wait(() => File.Exists(path));
            DSPGeneralSettings.GetInstance().setStringForKey(USBClass.SerialPortKey, path);
            USBHost.SharedHost().checkConnection();
            var port = (SerialPort)typeof(Connector).GetField("_serialPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connector.GetInstance());
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            pumping = true;
            new Thread(() =>
            {
                while (pumping)
                {
                    try
                    {
                        if (port.IsOpen && port.BytesToRead > 0)
                            raise.Invoke(port, new object[] { null });
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(5);
                }
            }) { IsBackground = true }.Start();
        }

        public virtual void Dispose()
        {
            Connector.GetInstance().forceSend = false;
            if (connecting)
                Connector.GetInstance().disconnect();
            if (socat != null)
            {
                pumping = false;
                socat.Kill();
                socat.WaitForExit();
                DSPGeneralSettings.GetInstance().setStringForKey(USBClass.SerialPortKey, "");
                USBHost.SharedHost().checkConnection();
            }
            Dsp.Stop();
            Module.Stop();
            DSPGeneralSettings settings = DSPGeneralSettings.GetInstance();
            settings.setStringForKey(Constants.kIPAddressKey, Constants.kIPAddress);
            settings.setIntForKey(Constants.kPortNumberKey, Constants.kPortNumber);
            settings.setStringForKey(Constants.kWiFiModuleAddressKey, "");
        }
    }

    // A session connected once for all the tests of a class.
    public class ConnectedDevice : DeviceSession
    {
        public ConnectedDevice()
        {
            Connect();
        }
    }

    // Mono (6.8) opens a pseudo-terminal as a serial port only with ptyshim.c preloaded, as
    // .ci/run does; without it the serial test is skipped.
    public sealed class SerialFactAttribute : FactAttribute
    {
        public SerialFactAttribute()
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("ptyshim", StringComparison.Ordinal) < 0)
                Skip = "needs tests/DaldeLor.Tests/ptyshim.c preloaded, as .ci/run does";
        }
    }
}
