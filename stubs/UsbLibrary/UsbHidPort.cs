// Stand-in for UsbLibrary.UsbHidPort, the outside USB HID component (not served here; no USB
// device can be attached). Devices are played from standard input (see StandIn.StandInInput):
// "<vid>:<pid>:<interface> +" plugs a device in, "-" removes it, hex bytes are an input report.
// Every report the program sends is printed as "<vid>:<pid>:<interface> > <hex bytes>".
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace UsbLibrary
{
    public class UsbHidPort
    {
        const int ReportLength = 32;
        static readonly List<UsbHidPort> ports = new List<UsbHidPort>();
        static readonly List<string> present = new List<string>();
        bool attached;

        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public int PreferredInterface { get; set; }

        public event EventHandler DeviceArrived;
        public event EventHandler DeviceRemoved;
        public event EventHandler<byte[]> ReportReceived;

        string Key
        {
            get { return KeyOf(VendorId, ProductId, PreferredInterface); }
        }

        static string KeyOf(int vid, int pid, int iface)
        {
            return string.Format("{0:x4}:{1:x4}:{2:x}", vid, pid, iface);
        }

        public void RegisterHandle(IntPtr handle)
        {
            lock (ports)
            {
                ports.Add(this);
            }
            StandIn.StandInInput.Start();
            if (present.Contains(Key))
            {
                SetAttached(true);
            }
        }

        public void ParseMessages(ref Message m)
        {
            // no Windows device messages here: arrival and removal come from standard input
        }

        public bool SendReport(byte[] data)
        {
            if (!attached)
            {
                return false;
            }
            Console.WriteLine("{0} > {1}", Key, BitConverter.ToString(data).Replace('-', ' ').ToLower());
            return true;
        }

        void SetAttached(bool plugged)
        {
            attached = plugged;
            EventHandler handler = plugged ? DeviceArrived : DeviceRemoved;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal static void DeviceEvent(int vid, int pid, int iface, string text)
        {
            string key = KeyOf(vid, pid, iface);
            if (text == "+" && !present.Contains(key))
            {
                present.Add(key);
            }
            else if (text == "-")
            {
                present.Remove(key);
            }
            List<UsbHidPort> listening;
            lock (ports)
            {
                listening = ports.FindAll(p => p.Key == key);
            }
            foreach (UsbHidPort port in listening)
            {
                if (text == "+" || text == "-")
                {
                    if (port.attached != (text == "+"))
                    {
                        port.SetAttached(text == "+");
                    }
                }
                else if (port.attached && port.ReportReceived != null)
                {
                    string[] hex = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    byte[] report = new byte[Math.Max(hex.Length, ReportLength)];
                    for (int i = 0; i < hex.Length; i++)
                    {
                        report[i] = Convert.ToByte(hex[i], 16);
                    }
                    port.ReportReceived(port, report);
                }
            }
        }
    }
}
