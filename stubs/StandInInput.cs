// Stand-in input for the stand-ins of this folder (not the vendor's code): one line of the
// program's standard input is one event - "title <text>" for the web view (WebKit.WebKitBrowser),
// "<vid>:<pid>:<interface> +", "... -" or "... <hex bytes>" for the USB HID port (UsbLibrary.UsbHidPort).
using System;
using System.Threading;

namespace StandIn
{
    public static class StandInInput
    {
        static Thread reader;

        internal static void Start()
        {
            lock (typeof(StandInInput))
            {
                if (reader != null)
                {
                    return;
                }
                reader = new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        try
                        {
                            Feed(line);
                        }
                        catch (Exception e)
                        {
                            // as a window's unhandled-exception dialog would: say it, and go on
                            Console.WriteLine("stand-in: " + (e.InnerException ?? e).Message);
                        }
                    }
                });
                reader.IsBackground = true;
                reader.Start();
            }
        }

        public static void Feed(string line)
        {
            line = line.Trim();
            if (line.StartsWith("title "))
            {
                WebKit.WebKitBrowser.SetTitle(line.Substring(6));
                return;
            }
            int space = line.IndexOf(' ');
            string[] ids = space > 0 ? line.Substring(0, space).Split(':') : new string[0];
            if (ids.Length != 3)
            {
                Console.WriteLine("stand-in: not understood: " + line);
                return;
            }
            UsbLibrary.UsbHidPort.DeviceEvent(Convert.ToInt32(ids[0], 16), Convert.ToInt32(ids[1], 16), Convert.ToInt32(ids[2], 16), line.Substring(space + 1).Trim());
        }
    }
}
