// Stand-in for the Windows USB device enumeration class (SetupAPI and window-message based),
// which can't run here. It reports the DSP (VID 0x1D50, PID 0x5125) as plugged, with its serial
// port in DeviceProperties.COMPort, when the serial port named by the setting kUSBSerialPort
// (DSPGeneralSettings) exists on this machine, e.g. a pseudo-terminal made by socat.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

using DaldeLor.Help;

namespace DaldeLor.Logic
{
    public class USBClass
    {
        public const string SerialPortKey = "kUSBSerialPort";

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public class DeviceProperties
        {
            public string COMPort;
        }

        public class USBDeviceEventArgs : EventArgs
        {
        }

        public delegate void USBDeviceEventHandler(object sender, USBDeviceEventArgs e);

        public event USBDeviceEventHandler USBDeviceAttached;
        public event USBDeviceEventHandler USBDeviceRemoved;

        public bool RegisterForDeviceChange(bool register, IntPtr windowHandle)
        {
            return true;
        }

        public void ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_DEVICECHANGE)
                return;
            if (wParam.ToInt32() == DBT_DEVICEARRIVAL)
                USBDeviceAttached?.Invoke(this, new USBDeviceEventArgs());
            else if (wParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                USBDeviceRemoved?.Invoke(this, new USBDeviceEventArgs());
        }

        public static bool GetUSBDevice(uint vendorID, uint productID, ref List<DeviceProperties> list, bool getCOMPort, string serialNumber)
        {
            list.Clear();
            string port = DSPGeneralSettings.GetInstance().stringForKey(SerialPortKey, null);
            if (vendorID != Constants.kVendorID || productID != Constants.kProductID || string.IsNullOrEmpty(port))
                return false;
            if (!File.Exists(port) && !SerialPort.GetPortNames().Contains(port))
                return false;
            list.Add(new DeviceProperties { COMPort = getCOMPort ? port : null });
            return true;
        }
    }
}
