/*
 * Wraps a USB HID port: device arrival and removal are relayed as Connected and Disconnected, and
 * each received report is stored in the public buffer and size fields before On_usbDataReceive
 * fires, so handlers read those fields.
 */
using System;
using UsbLibrary;

namespace nRFReadyDongleLibrary
{
    class nRFReadyDongle
    {
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler On_usbDataReceive;

        public byte[] usbReceiveDatabuffer = new byte[64];
        public int usbReceiveDatasize;

        UsbHidPort usbPort;

        public nRFReadyDongle(UsbHidPort port)
        {
            usbPort = port;
            usbPort.DeviceArrived += (sender, e) => raise_event(Connected, e);
            usbPort.DeviceRemoved += (sender, e) => raise_event(Disconnected, e);
            usbPort.ReportReceived += (sender, report) =>
            {
                usbReceiveDatabuffer = report;
                // The size counts one more than the report length, for the report ID; a 64-byte
                // report gives 65.
                usbReceiveDatasize = report.Length + 1;//report ID + report
                raise_event(On_usbDataReceive, EventArgs.Empty);
            };
        }

        void raise_event(EventHandler handler, EventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //false: the report went out, true: it could not (no device)
        public bool usbSendData(byte[] data)
        {
            return !usbPort.SendReport(data);
        }
    }
}
