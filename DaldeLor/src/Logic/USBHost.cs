/*
 * Tracks whether one USB device, identified by fixed vendor and product IDs, is present, and
 * reports its COM port. The constructor subscribes to USBClass attach and remove events. Those
 * handlers, or a direct checkConnection call, re-query the device and compare the result with the
 * cached plugged flag. Only a change updates the flag and raises statusEvent with the host as
 * sender.
 */
using System;
using System.Collections.Generic;

using DaldeLor.Logic.Connection;

namespace DaldeLor.Logic
{
    public class USBHost
    {
        private static USBHost instance = null;

        public static USBHost SharedHost()
        {
            if (instance == null)
                instance = new USBHost();
            return instance;
        }
        private bool plugged = false;

        private USBClass usbPort;
        private List<USBClass.DeviceProperties> ListOfUSBDeviceProperties;

        public event USBHostStatusDidChengeEvent statusEvent;

        public USBHost()
        {
            usbPort = new USBClass();
            ListOfUSBDeviceProperties = new List<USBClass.DeviceProperties>();
            usbPort.USBDeviceAttached += new USBClass.USBDeviceEventHandler(USBPort_USBDeviceAttached);
            usbPort.USBDeviceRemoved += new USBClass.USBDeviceEventHandler(USBPort_USBDeviceRemoved);
        }

        public USBClass USBPort
        {
            get
            {
                return usbPort;
            }
        }

        public bool IsPlugged
        {
            get
            {
                return plugged;
            }
        }

        public string COMPort
        {
            get
            {
                // Port of the first device from the last query, or null when none was found.
                if (ListOfUSBDeviceProperties != null)
                {
                    if (ListOfUSBDeviceProperties.Count > 0)
                    {
                        return ListOfUSBDeviceProperties[0].COMPort;
                    }
                }
                return null;
            }
        }

        public void checkConnection()
        {
            try
            {
                // The device list is passed by reference so the query can refill it; an exception
                // is only logged and leaves plugged unchanged.
                bool connected = USBClass.GetUSBDevice(0x1D50, 0x5125, ref ListOfUSBDeviceProperties, true, null);
                if (connected != this.plugged)
                {
                    this.plugged = connected;
                    if (statusEvent != null)
                        statusEvent(this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void USBPort_USBDeviceAttached(object sender, USBClass.USBDeviceEventArgs e)
        {
            Console.WriteLine("USBPort_USBDeviceAttached");
            // Check if DSP is plugged
            if (!plugged)
            {
                // The event arguments are not inspected, so any attach while unplugged triggers a
                // re-query; removals do the same while plugged.
                checkConnection();                
            }
        }

        private void USBPort_USBDeviceRemoved(object sender, USBClass.USBDeviceEventArgs e)
        {
            Console.WriteLine("USBPort_USBDeviceRemoved");
            if (plugged)
            {
                checkConnection();                
            }
        }
    }
}
