// Stand-in for WebKit.WebKitBrowser, the browser engine of WebKit.NET (a renderer, not served here).
// It runs none of the page's scripts: it prints "page: open <url>" when the program navigates and
// "page< <script>" for every script the program evaluates in the page, and shows both in the window.
// "title <text>" on standard input (see StandIn.StandInInput) plays the page setting its title.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WebKit
{
    public class WebKitBrowser : Control
    {
        static readonly List<WebKitBrowser> browsers = new List<WebKitBrowser>();
        readonly TextBox view = new TextBox();
        Uri url;

        public event EventHandler DocumentTitleChanged;
        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        public WebKitBrowser()
        {
            view.Multiline = true;
            view.ReadOnly = true;
            view.ScrollBars = ScrollBars.Vertical;
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
            lock (browsers)
            {
                browsers.Add(this);
            }
            StandIn.StandInInput.Start();
        }

        public bool IsWebBrowserContextMenuEnabled { get; set; }

        public string DocumentTitle { get; private set; }

        public Uri Url
        {
            get { return url; }
            set
            {
                url = value;
                if (value == null)
                {
                    return;
                }
                Print("page: open " + value);
                if (DocumentCompleted != null)
                {
                    DocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(value));
                }
            }
        }

        public string StringByEvaluatingJavaScriptFromString(string script)
        {
            Print("page< " + script);
            return "";
        }

        void Print(string line)
        {
            Console.WriteLine(line);
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AddLine), line);
            }
            else
            {
                AddLine(line);
            }
        }

        void AddLine(string line)
        {
            view.AppendText(line + Environment.NewLine);
        }

        internal static void SetTitle(string title)
        {
            List<WebKitBrowser> all;
            lock (browsers)
            {
                all = new List<WebKitBrowser>(browsers);
            }
            foreach (WebKitBrowser browser in all)
            {
                while (!browser.IsHandleCreated && !browser.IsDisposed)
                {
                    Form form = browser.FindForm();
                    if (form != null && form.IsHandleCreated && !browser.Visible)
                    {
                        // the window is up and the web view is hidden (RF-test panel): no page to set a title
                        Console.WriteLine("stand-in: the web view is not shown, title dropped: " + title);
                        break;
                    }
                    System.Threading.Thread.Sleep(50);
                }
                if (browser.IsDisposed || !browser.IsHandleCreated)
                {
                    continue;
                }
                browser.Invoke(new Action(() =>
                {
                    browser.DocumentTitle = title;
                    if (browser.DocumentTitleChanged != null)
                    {
                        browser.DocumentTitleChanged(browser, EventArgs.Empty);
                    }
                }));
            }
        }
    }
}
