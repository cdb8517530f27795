using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTW1.Tests
{
    // The real main form, started once as Main starts it, with the stand-ins of stubs/ fed from here
    // and a static HTTP server on 127.0.0.1 as the vendor's web root.
    static class App
    {
        public const string Dongle = "1915:8901:3";
        public const string DfuDongle = "1915:8901:1";
        public static nRFreadyPairing.FormKeycodePairingApp Form;
        public static string WebRoot;
        public static string StartOutput;
        public static readonly Dictionary<string, byte[]> WebFiles = new Dictionary<string, byte[]>();
        static readonly StringBuilder output = new StringBuilder();
        static readonly List<KeyValuePair<int, string>> sent = new List<KeyValuePair<int, string>>();
        static int mark, scanned;

        public static void Start()
        {
            if (Form != null)
            {
                return;
            }
            // Settings found through XDG_CONFIG_HOME go to a fresh, empty directory, so each run
            // starts without settings left by an earlier one.
            string home = Path.Combine(Path.GetTempPath(), "ttw1-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            HttpListener web = new HttpListener();
            // The port is picked at random from 20000 to 39999; if it is already taken, web.Start
            // throws and no test can run.
            int port = 20000 + new Random().Next(20000);
            WebRoot = "http://127.0.0.1:" + port + "/";
            web.Prefixes.Add(WebRoot);
            web.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = web.GetContext();
                    byte[] body;
                    lock (WebFiles)
                    {
                        // The request path without its leading slash is the key, so "/a/b.html"
                        // looks up "a/b.html"; an unknown key gives 404.
                        WebFiles.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body);
                    }
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null)
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // This is written before the form is built, so the form finds init.cfg already
            // pointing at the local server when it starts.
            WriteInit("@netaddress " + WebRoot + ";\r\n");
            Console.SetOut(new Output());
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                Form = new nRFreadyPairing.FormKeycodePairingApp();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // Windows Forms needs a single-threaded apartment on the thread that runs the form.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            shown.WaitOne(20000);
            StartOutput = Text();
        }

        public static void WriteInit(string extra)
        {
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "init.cfg", "@width 800;\r\n@height 600;\r\n" + extra);
        }

        class Output : TextWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
            public override void Write(char value)
            {
                lock (output)
                {
                    output.Append(value);
                }
            }
        }

        public static string Text()
        {
            lock (output)
            {
                return output.ToString(mark, output.Length - mark);
            }
        }

        // what comes after this call is what the next waits look at
        public static void Mark()
        {
            lock (output)
            {
                mark = output.Length;
            }
            Rf.Answered = 0;
        }

        // the reports sent to that device since the mark, in order
        public static List<byte[]> Sent(string device)
        {
            List<byte[]> reports = new List<byte[]>();
            lock (output)
            {
                // Only whole lines up to the last newline are parsed; a line still being written
                // is read on a later call.
                int end = output.ToString(scanned, output.Length - scanned).LastIndexOf('\n');
                if (end >= 0)
                {
                    foreach (string line in output.ToString(scanned, end + 1).Split('\n'))
                    {
                        if (line.IndexOf(" > ") > 0)
                        {
                            // The line's start offset is stored, so a later Mark can drop earlier
                            // reports without parsing again.
                            sent.Add(new KeyValuePair<int, string>(scanned, line.Trim()));
                        }
                        scanned += line.Length + 1;
                    }
                    // Split leaves an empty piece after the final newline, and its +1 counts one
                    // character too many. From 0 over "a\nb\n": 2+2+1=5, less 1 gives 4.
                    scanned--;
                }
                foreach (KeyValuePair<int, string> line in sent)
                {
                    int at = line.Value.IndexOf(device + " > ");
                    if (line.Key >= mark && at >= 0)
                    {
                        // The + 3 skips the " > " separator.
                        string[] hex = line.Value.Substring(at + device.Length + 3).Split(' ');
                        reports.Add(Array.ConvertAll(hex, h => Convert.ToByte(h, 16)));
                    }
                }
            }
            return reports;
        }

        public static byte[] WaitSent(string device, byte command)
        {
            byte[] report = null;
            // FindLast picks the most recent report since the mark whose first byte is the
            // command.
            Until(() => (report = Sent(device).FindLast(r => r[0] == command)) != null, "not sent: " + command.ToString("x2"), 8);
            return report;
        }

        // calls `done` until it returns true, failing with `what` after that many seconds
        public static void Until(Func<bool> done, string what, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, what + "\n--- output:\n" + Text());
                Thread.Sleep(10);
            }
        }

        public static void Feed(string line)
        {
            StandIn.StandInInput.Feed(line);
        }

        public static string WaitFor(string text)
        {
            Until(() => Text().IndexOf(text) >= 0, "not seen: " + text, 8);
            return Text();
        }

        public static void Title(string title)
        {
            Feed("title " + title);
        }

        public static void OnUi(Action action)
        {
            Form.Invoke(action);
        }
    }
}
