/*
 * Runs a borderless progress window that downloads files through a norsarioNet instance and
 * reports the result through the get_loadingnetfileEvent delegate. Each public entry point fills
 * the shared fields (target folder, wanted file name, list of local paths) and then starts one
 * transfer. Some entry points first fetch an index page and download either one named file or
 * every linked file. The others download a single given URL directly. All later steps run in
 * get_downloadevent, which reads the done flag and transfer type to start the next download,
 * advance the bar, or finish, with weblinksIndex carrying the remaining work between callbacks.
 */
namespace jalroRio
{
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class FormLoadingnetfile : Form
    {
        private IContainer components = null;
        /// <summary>
        /// Called directly, with no null check, on failure and on completion, so a subscriber must
        /// be attached before any download starts.
        /// </summary>
        public get_loadingnetfileEvent_t get_loadingnetfileEvent;
        private int Language;
        private Button button1;
        private Label labelNote;
        private ProgressBar progressBarDownload;
        /// <summary>
        /// Its download callback is hooked up once in the constructor and drives every later step
        /// of this form.
        /// </summary>
        private norsarioNet waninet = new norsarioNet();
        private Label label1;
        private Label labelfilenumber;
        private Label label2;
        private Label labelfilename;
        /// <summary>
        /// Number of links still to fetch in multi-file mode. In single-file mode it is reset to 0
        /// before the one download, so the completion callback takes the finish branch.
        /// </summary>
        private int weblinksIndex;
        private ArrayList weblinksList;
        /// <summary>
        /// Full local paths of the files started so far, in download order; this list is handed to
        /// the event subscriber.
        /// </summary>
        private ArrayList webfilesname;
        private string weblinksDownloadPath;
        /// <summary>
        /// Name that single-file mode looks for inside the links of the index page.
        /// </summary>
        private string webonlydownloadfilename;
        /// <summary>
        /// Raw text of the index page, searched later for each file's "namesize=N;" entry to size
        /// the progress bar.
        /// </summary>
        private string webpage_code;

        public FormLoadingnetfile()
        {
            this.InitializeComponent();
            this.waninet.get_downloadevent += new norsarioNet.get_downloadEvent(this.get_downloadevent);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Translates the two caption labels into the current Language through languageTable and
        /// clears the per-file labels until a download fills them.
        /// </summary>
        private void formlanguage_set()
        {
            languageTable table = new languageTable();
            this.label1.Text = table.get_languageText("Total files :", this.Language);
            this.label2.Text = table.get_languageText("Downloading file:", this.Language);
            this.labelfilename.Text = "";
            this.labelfilenumber.Text = "";
        }

        /// <summary>
        /// doneflag 0 means the transfer failed, 1 means it completed and 2 is a progress tick;
        /// state.dowmloadType tells which stage of which mode the callback belongs to.
        /// </summary>
        private void get_downloadevent(int doneflag, norsarioNet.RequestState state)
        {
            // Any failure, at any stage, shows a message box and reports WEBPAGE_CODEREADFAIL; the
            // form is left open here.
            if (doneflag == 0)
            {
                languageTable table = new languageTable();
                MessageBox.Show(table.get_languageText("Fail,please maysure your network flow", this.Language));
                this.get_loadingnetfileEvent(loadingnetfileEvent_t.WEBPAGE_CODEREADFAIL, this.webfilesname);
            }
            else
            {
                switch (state.dowmloadType)
                {
                    case norsarioNet.downloadType_t.WEBPAGECODEFILE_NETFILE:
                        // Only completion matters for the index page; progress ticks for it are
                        // ignored.
                        switch (doneflag)
                        {
                            case 1:
                                this.weblinksList = norsarioNet.GetHyperLinks(state.webpageCode);
                                this.webpage_code = state.webpageCode;
                                if (this.weblinksList.Count <= 0)
                                {
                                    this.get_loadingnetfileEvent(loadingnetfileEvent_t.WEBPAGE_NOFILELINK, this.webfilesname);
                                    return;
                                }
                                // A non-zero count marks that links are available, so
                                // start_webfileDownnloadClient searches them instead of finishing
                                // at once.
                                this.weblinksIndex = this.weblinksList.Count;
                                this.start_webfileDownnloadClient();
                                return;
                        }
                        return;

                    // The single file has finished downloading. Because weblinksIndex is 0 by now,
                    // the next call reports FILE_DOWNLOADFINISH and closes the form.
                    case norsarioNet.downloadType_t.WEBPAGEFILE_NETFILE:
                        if (doneflag != 1)
                        {
                            if (doneflag == 2)
                            {
                                this.processbar_update();
                            }
                            return;
                        }
                        this.start_webfileDownnloadClient();
                        return;

                    case norsarioNet.downloadType_t.WEBPAGECODEFILES_NETFILE:
                        if (doneflag == 1)
                        {
                            this.weblinksList = norsarioNet.GetHyperLinks(state.webpageCode);
                            this.webpage_code = state.webpageCode;
                            if (this.weblinksList.Count <= 0)
                            {
                                this.get_loadingnetfileEvent(loadingnetfileEvent_t.WEBPAGE_NOFILELINK, this.webfilesname);
                            }
                            else
                            {
                                // The count starts at the number of links and drops by one per
                                // file, so the links are fetched from the last to the first.
                                this.weblinksIndex = this.weblinksList.Count;
                                this.start_webfilesDownnloadClient();
                            }
                        }
                        return;

                    case norsarioNet.downloadType_t.WEBPAGEFILES_NETFILE:
                        if (doneflag == 2)
                        {
                            this.processbar_update();
                            return;
                        }
                        // Completion of one file starts the next one; the chain ends when
                        // weblinksIndex reaches 0.
                        if (doneflag == 1)
                        {
                            this.start_webfilesDownnloadClient();
                        }
                        return;
                }
            }
        }

        public void loading_productallinfo(int language, uint PID, string note)
        {
            // Clearing the low four bits groups related product IDs under one folder and URL. For
            // example, PID 37 becomes 32, which gives "P00000032"; PadLeft only adds zeros below
            // eight digits.
            uint newpid = PID & 0xfffffff0;
            this.labelNote.Text = note;

            string filepath = wanisharetoall.get_Workingpath() + @"\product\P" + newpid.ToString().PadLeft(8, '0');
            string url = wanisharetoall.get_Webdataroot() + @"P" + newpid.ToString().PadLeft(8, '0') + "/index.html";

            this.start_downloadwebpagefiles(language, note, url, filepath);
        }

        public void loading_productinfo(int language, uint PID, string note, string filename)
        {
            uint newpid = PID & 0xfffffff0;
            this.labelNote.Text = note;

            string filepath = wanisharetoall.get_Workingpath() + @"\product\P" + newpid.ToString().PadLeft(8, '0');
            string url = wanisharetoall.get_Webdataroot() + @"P" + newpid.ToString().PadLeft(8, '0') + "/index.html";

            this.start_downloadwebpagefile(language, note, url, filepath, filename);
        }

        public void loading_updatefile(int language, uint PID, string note, string url)
        {
            uint newpid = PID & 0xfffffff0;
            this.labelNote.Text = note;

            // The local folder is built from the unmasked PID, while the index URL below uses the
            // masked one.
            string filepath = wanisharetoall.get_productWorkingpath(PID) + @"\Update\";
            string weburl = wanisharetoall.get_Webdataroot() + @"P" + newpid.ToString().PadLeft(8, '0') + "/update.html";
            // The wanted file is the last path segment of the given URL; it is then looked up
            // among the links on update.html.
            string filename = url.Substring(url.LastIndexOf('/') + 1);
            this.start_downloadwebpagefile(language, note, weburl, filepath, filename);
        }

        public void loading_productList(int language, string note)
        {
            this.labelNote.Text = note;

            string filepath = wanisharetoall.get_Workingpath() + @"\proudctlist";
            string weburl = wanisharetoall.get_Webdataroot() + @"/productlist.html";
            string filename = "productlist.zip";
            // Fetches productlist.html and downloads the link that contains "productlist.zip".
            this.start_downloadwebpagefile(language, note, weburl, filepath, filename);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed layout with no window border, so the "X" button is the visible way to
        /// close the form. The file-name caption and value labels start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.labelNote = new Label();
            this.progressBarDownload = new ProgressBar();
            this.label1 = new Label();
            this.labelfilenumber = new Label();
            this.label2 = new Label();
            this.labelfilename = new Label();
            base.SuspendLayout();
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.button1.ForeColor = SystemColors.ControlDarkDark;
            this.button1.Location = new Point(520, 2);
            this.button1.Margin = new Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new Size(26, 34);
            this.button1.TabIndex = 0;
            this.button1.Text = "X";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.labelNote.AutoSize = true;
            this.labelNote.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.labelNote.ForeColor = Color.Tomato;
            this.labelNote.Location = new Point(94, 220);
            this.labelNote.Margin = new Padding(4, 0, 4, 0);
            this.labelNote.Name = "labelNote";
            this.labelNote.Size = new Size(346, 24);
            this.labelNote.TabIndex = 2;
            this.labelNote.Text = "正在加载信息，请保存网络畅通";
            this.progressBarDownload.Location = new Point(39, 135);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new Size(459, 45);
            this.progressBarDownload.TabIndex = 3;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label1.Location = new Point(42, 27);
            this.label1.Name = "label1";
            this.label1.Size = new Size(166, 24);
            this.label1.TabIndex = 4;
            this.label1.Text = "Total files :";
            this.labelfilenumber.AutoSize = true;
            this.labelfilenumber.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.labelfilenumber.ForeColor = Color.FromArgb(255, 128, 128);
            this.labelfilenumber.Location = new Point(220, 27);
            this.labelfilenumber.Name = "labelfilenumber";
            this.labelfilenumber.Size = new Size(22, 24);
            this.labelfilenumber.TabIndex = 5;
            this.labelfilenumber.Text = "1";
            this.label2.AutoSize = true;
            this.label2.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label2.ForeColor = SystemColors.ControlDarkDark;
            this.label2.Location = new Point(42, 87);
            this.label2.Name = "label2";
            this.label2.Size = new Size(214, 24);
            this.label2.TabIndex = 6;
            this.label2.Text = "Downloading file:";
            this.label2.Visible = false;
            this.labelfilename.AutoSize = true;
            this.labelfilename.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.labelfilename.ForeColor = SystemColors.ControlDarkDark;
            this.labelfilename.Location = new Point(260, 87);
            this.labelfilename.Name = "labelfilename";
            this.labelfilename.Size = new Size(70, 24);
            this.labelfilename.TabIndex = 7;
            this.labelfilename.Text = "a.txt";
            this.labelfilename.Visible = false;
            base.AutoScaleDimensions = new SizeF(9f, 18f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            base.ClientSize = new Size(549, 286);
            base.Controls.Add(this.labelfilename);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.labelfilenumber);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.progressBarDownload);
            base.Controls.Add(this.labelNote);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Margin = new Padding(4);
            base.Name = "FormLoadingnetfile";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormLoadingnetfile";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Download callbacks may arrive off the UI thread, so the call is marshalled back with a
        /// synchronous Invoke before touching the progress bar. Each progress tick advances the bar
        /// by its Step of 1.
        /// </summary>
        private void processbar_update()
        {
            if (base.InvokeRequired)
            {
                processbar_updateClient method = new processbar_updateClient(this.processbar_update);
                base.Invoke(method);
            }
            else
            {
                this.progressBarDownload.PerformStep();
            }
        }

        /// <summary>
        /// Downloads one file straight from url into the product's cfgfile folder, with no index
        /// page. formlable holds "count caption;name caption;note" separated by ';', and anything
        /// with fewer than three parts falls back to English defaults.
        /// </summary>
        public void start_downloadConfigfile(uint PID, string url, string filesize, string formlable)
        {
            if (url != "")
            {
                string filepath = wanisharetoall.get_productWorkingpath(PID) + @"\cfgfile\";
                string filename = url.Substring(url.LastIndexOf('/') + 1);
                // The name must be a single plain file name; otherwise joining it to the folder
                // could point outside it, so the form simply closes.
                if (!is_plainfilename(filename))
                {
                    base.Close();
                    return;
                }
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                this.Language = 0;
                this.weblinksDownloadPath = filepath;
                this.webonlydownloadfilename = filename;
                string[] labels = formlable.Split(';');
                if (labels.Length >= 3)
                {
                    this.label1.Text = labels[0];
                    this.labelfilenumber.Text = "1";
                    this.label2.Text = labels[1];
                    this.labelfilename.Text = filename;
                    this.labelNote.Text = labels[2];
                }
                else
                {
                    this.label1.Text = "File number:";
                    this.labelfilenumber.Text = "1";
                    this.label2.Text = "File Name:";
                    this.labelfilename.Text = "1." + filename;
                    this.labelNote.Text = "Downloading info file,Please keep network flow";
                }
                this.weblinksIndex = 0;
                this.webfilesname = new ArrayList();
                this.progressBarDownload.Value = 0;
                this.webfilesname.Add(this.weblinksDownloadPath + "\\" + filename);
                // The bar gets one unit per KiB plus one. For example, a filesize of "5000" gives
                // 5000/1024 = 4, so the Maximum is 5. int.Parse throws if filesize is not an
                // integer.
                this.progressBarDownload.Maximum = (int.Parse(filesize) / 1024) + 1;
                this.progressBarDownload.Step = 1;
                this.progressBarDownload.Value = 0;
                // Using the single-file type makes the completion callback go through
                // start_webfileDownnloadClient. With weblinksIndex at 0, that call reports
                // FILE_DOWNLOADFINISH with this one path.
                this.waninet.start_dowmload(url, this.weblinksDownloadPath + "\\" + filename, norsarioNet.downloadType_t.WEBPAGEFILE_NETFILE);
            }
            else
            {
                base.Close();
            }
        }

        /// <summary>
        /// Same sequence as start_downloadConfigfile, but the target folder is the product's Update
        /// folder.
        /// </summary>
        public void start_downloadUpdatefile(uint PID, string url, string filesize, string formlable)
        {
            if (url != "")
            {
                string filepath = wanisharetoall.get_productWorkingpath(PID) + @"\Update\";
                string filename = url.Substring(url.LastIndexOf('/') + 1);
                if (!is_plainfilename(filename))
                {
                    base.Close();
                    return;
                }
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                this.Language = 0;
                this.weblinksDownloadPath = filepath;
                this.webonlydownloadfilename = filename;
                string[] labels = formlable.Split(';');
                if (labels.Length >= 3)
                {
                    this.label1.Text = labels[0];
                    this.labelfilenumber.Text = "1";
                    this.label2.Text = labels[1];
                    this.labelfilename.Text = filename;
                    this.labelNote.Text = labels[2];
                }
                else
                {
                    this.label1.Text = "File number:";
                    this.labelfilenumber.Text = "1";
                    this.label2.Text = "File Name:";
                    this.labelfilename.Text = "1." + filename;
                    this.labelNote.Text = "Downloading info file,Please keep network flow";
                }
                this.weblinksIndex = 0;
                this.webfilesname = new ArrayList();
                this.progressBarDownload.Value = 0;
                this.webfilesname.Add(this.weblinksDownloadPath + "\\" + filename);
                this.progressBarDownload.Maximum = (int.Parse(filesize) / 1024) + 1;
                this.progressBarDownload.Step = 1;
                this.progressBarDownload.Value = 0;
                this.waninet.start_dowmload(url, this.weblinksDownloadPath + "\\" + filename, norsarioNet.downloadType_t.WEBPAGEFILE_NETFILE);
            }
            else
            {
                base.Close();
            }
        }

        /// <summary>
        /// Single-file mode: fetches the index page at url, and the callback then searches its
        /// links for filename. The folder is created first so the later file write has somewhere to
        /// go.
        /// </summary>
        public void start_downloadwebpagefile(int language, string note, string url, string filepath, string filename)
        {
            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
            }
            this.Language = language;
            this.labelNote.Text = note;
            this.weblinksDownloadPath = filepath;
            this.webonlydownloadfilename = filename;
            this.webfilesname = new ArrayList();
            this.progressBarDownload.Value = 0;
            this.formlanguage_set();
            this.waninet.start_downloadwebpage(url, norsarioNet.downloadType_t.WEBPAGECODEFILE_NETFILE);
        }

        /// <summary>
        /// Multi-file mode: fetches the index page and later downloads every link on it into
        /// filepath. Unlike the single-file entry, this one does not create the folder.
        /// </summary>
        public void start_downloadwebpagefiles(int language, string note, string url, string filepath)
        {
            this.Language = language;
            this.labelNote.Text = note;
            this.weblinksDownloadPath = filepath;
            this.webfilesname = new ArrayList();
            this.progressBarDownload.Value = 0;
            this.formlanguage_set();
            this.waninet.start_downloadwebpage(url, norsarioNet.downloadType_t.WEBPAGECODEFILES_NETFILE);
        }

        /// <summary>
        /// On the first call after the page loads, weblinksIndex is non-zero, so it picks a link
        /// and starts it. After setting the index to 0, the completion callback's second call
        /// reports the finish and closes.
        /// </summary>
        private void start_webfileDownnloadClient()
        {
            if (base.InvokeRequired)
            {
                start_webListDownnloadClient_t method = new start_webListDownnloadClient_t(this.start_webfileDownnloadClient);
                base.Invoke(method);
            }
            else if (this.weblinksIndex <= 0)
            {
                this.get_loadingnetfileEvent(loadingnetfileEvent_t.FILE_DOWNLOADFINISH, this.webfilesname);
                base.Close();
            }
            else
            {
                this.weblinksIndex = 0;
                string fileurl = "";
                foreach (string link in this.weblinksList)
                {
                    // The first link whose lowercase text contains the wanted name after its first
                    // character is chosen; a match at position 0 does not count.
                    if (link.ToLower().IndexOf(this.webonlydownloadfilename.ToLower()) > 0)
                    {
                        fileurl = link;
                        break;
                    }
                }
                if (fileurl != "")
                {
                    int index = fileurl.LastIndexOf('/');
                    // The link must not end in '/'. If it has no '/', LastIndexOf returns -1 and
                    // the whole link becomes the file name.
                    if (index < (fileurl.Length - 1))
                    {
                        string filename = fileurl.Substring(index + 1, (fileurl.Length - index) - 1);
                        if (!is_plainfilename(filename))
                        {
                            this.get_loadingnetfileEvent(loadingnetfileEvent_t.WEBPAGE_NOFILELINK, this.webfilesname);
                            base.Close();
                            return;
                        }
                        if (filename.IndexOf(".zip") >= 0)
                        {
                            Console.WriteLine("last file is {0}", filename);
                        }
                        this.webfilesname.Add(this.weblinksDownloadPath + "\\" + filename);
                        this.labelfilename.Text = "1." + filename;
                        this.labelfilenumber.Text = "1";
                        // Looks up the file's size in the page text as "<name>size=<digits>;".
                        // With no match the group is empty, TryParse leaves value at 0, and the
                        // bar Maximum becomes 1.
                        Match match = new Regex(Regex.Escape(filename) + "size=(\\d+);", RegexOptions.IgnoreCase).Match(this.webpage_code);
                        int value;
                        int.TryParse(match.Groups[1].Value, out value);
                        this.progressBarDownload.Maximum = (value / 1024) + 1;
                        this.progressBarDownload.Step = 1;
                        this.progressBarDownload.Value = 0;
                        this.waninet.start_dowmload(fileurl, this.weblinksDownloadPath + "\\" + filename, norsarioNet.downloadType_t.WEBPAGEFILE_NETFILE);
                    }
                }
                else
                {
                    this.get_loadingnetfileEvent(loadingnetfileEvent_t.WEBPAGE_NOFILELINK, this.webfilesname);
                    base.Close();
                }
            }
        }

        /// <summary>
        /// Each call takes the link at weblinksIndex-1 and decrements the index, so three links are
        /// fetched as the third, the second, then the first.
        /// </summary>
        private void start_webfilesDownnloadClient()
        {
            if (base.InvokeRequired)
            {
                start_webListDownnloadClient_t method = new start_webListDownnloadClient_t(this.start_webfilesDownnloadClient);
                base.Invoke(method);
            }
            else if (this.weblinksIndex <= 0)
            {
                // The form is closed before FILE_DOWNLOADFINISH is raised, which is the reverse of
                // the order used in single-file mode.
                base.Close();
                this.get_loadingnetfileEvent(loadingnetfileEvent_t.FILE_DOWNLOADFINISH, this.webfilesname);
            }
            else
            {
                string fileurl = this.weblinksList[this.weblinksIndex - 1] as string;
                this.weblinksIndex--;
                int index = fileurl.LastIndexOf('/');
                if (index < (fileurl.Length - 1))
                {
                    string filename = fileurl.Substring(index + 1, (fileurl.Length - index) - 1);
                    if (!is_plainfilename(filename))
                    {
                        // A link with an unusable name is skipped by recursing straight to the
                        // next link; the index has already been decremented, so the recursion
                        // ends.
                        this.start_webfilesDownnloadClient();
                        return;
                    }
                    if (filename.IndexOf(".zip") >= 0)
                    {
                        Console.WriteLine("last file is {0}", filename);
                    }
                    this.webfilesname.Add(this.weblinksDownloadPath + "\\" + filename);
                    // After the decrement this gives the 1-based position. For example, with 3
                    // links the first pass leaves the index at 2, so the label shows "1.name" with
                    // a total of 3.
                    int filenumber = this.weblinksList.Count - this.weblinksIndex;
                    this.labelfilename.Text = filenumber.ToString() + "." + filename;
                    this.labelfilenumber.Text = this.weblinksList.Count.ToString();
                    Match match = new Regex(Regex.Escape(filename) + "size=(\\d+);", RegexOptions.IgnoreCase).Match(this.webpage_code);
                    int value;
                    int.TryParse(match.Groups[1].Value, out value);
                    this.progressBarDownload.Maximum = (value / 1024) + 1;
                    this.progressBarDownload.Step = 1;
                    this.progressBarDownload.Value = 0;
                    this.waninet.start_dowmload(fileurl, this.weblinksDownloadPath + "\\" + filename, norsarioNet.downloadType_t.WEBPAGEFILES_NETFILE);
                }
            }
        }

        /// <summary>
        /// Rejects an empty name, "." and "..", and any character that Path.GetInvalidFileNameChars
        /// lists, which on Windows includes both path separators.
        /// </summary>
        private static bool is_plainfilename(string name)
        {
            return (name.Length > 0) && (name != ".") && (name != "..") && (name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        }

        /// <summary>
        /// The ArrayList passed to subscribers is webfilesname, which holds full local paths.
        /// </summary>
        public delegate void get_loadingnetfileEvent_t(loadingnetfileEvent_t type, ArrayList filename);

        /// <summary>
        /// This form raises WEBPAGE_CODEREADFAIL for any transfer failure, WEBPAGE_NOFILELINK when
        /// no usable link is found, and FILE_DOWNLOADFINISH at the end.
        /// </summary>
        public enum loadingnetfileEvent_t
        {
            NONE,
            WEBPAGE_CODEREADFAIL,
            WEBPAGE_DOWNLOADFAIL,
            WEBPAGE_NOFILELINK,
            FILE_DOWNLOADFINISH,
            FILE__DOWNLOADFAIL
        }

        private delegate void processbar_updateClient();

        private delegate void start_webListDownnloadClient_t();
    }
}
