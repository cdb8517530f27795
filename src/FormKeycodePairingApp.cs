/*
 * Hosts a WebKit page that drives the whole tool: the page writes commands into its document title
 * as '#'-separated fields, webKitBrowser1_DocumentTitleChanged parses them, and results go back to
 * the page through jalroRio.waniweb calls. Two HID ports are watched at once: usbHidPort1 feeds
 * pelbenixCMD for normal device commands and usbHidPort2 feeds pelbenixDFU for USB firmware
 * download, and both report through the single cmd_event switch. Key, DPI and state tables are
 * edited in local arrays; save_newkeysinfo finds the changed byte ranges and run_tableupdateDevice
 * writes them one chunk per completion event. Timer callbacks start background threads that
 * marshal onto the UI thread with Invoke before touching controls or device objects. A WinForms
 * panel offers the same firmware update from a local file, chosen by updatefromFile.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Timers;
using System.Drawing.Printing;
using UsbLibrary;
using nRFReadyDongleLibrary;
using nRFreadyPairing;

namespace nRFreadyPairing
{
    public partial class FormKeycodePairingApp : Form
    {
        /// <summary>
        /// Every console message in this form goes through this helper, which hands back its
        /// argument unchanged, so the text is printed exactly as written at the call site.
        /// </summary>
        private string get_languageText(string type)
        {
            return type;
        }

        /// <summary>
        /// One hex-file parser shared by pelbenixCMD and pelbenixDFU (the constructor hands the
        /// same instance to both), so flash_lowAdd and flash_highAdd read here after a file is
        /// checked describe the file the device objects just parsed; the progress-bar sizes are
        /// derived from them.
        /// </summary>
        pelbenix.norsarioHexfile wanihexfile = new pelbenix.norsarioHexfile();
        /// <summary>
        /// Tick timer for the USB DFU download; dfuTimer_start(200) arms it and each tick adds 200
        /// to dfuusb_timerout in ThreadupdateFirmware.
        /// </summary>
        System.Timers.Timer dfutimer = new System.Timers.Timer();
        /// <summary>
        /// Only ON_DEVICE_FIND is ever compared, in the CMD_TIME_OUT case of cmd_event, where it
        /// makes the form send a new find request.
        /// </summary>
        enum WORKING_STATE { ON_LANGUAGE, ON_HELLO, ON_DEVICE_FIND, ON_DEVICE };    
        WORKING_STATE working_state = WORKING_STATE.ON_HELLO;
        /// <summary>
        /// Five random bytes picked in wanistartfindDevice and passed unchanged to every
        /// norsarioDevice_find call of the same search, whether the call comes from the timer, a
        /// find result or a command timeout.
        /// </summary>
        private byte[] findrng = new byte[5];
        /// <summary>
        /// Up to 20 distinct devices from the current search; findDeviceNumber counts the filled
        /// slots, and results arriving after the 20th are logged but not stored or shown on the
        /// page.
        /// </summary>
        pelbenix.norsarioDevice.device_info[] findDeviceInfo = new pelbenix.norsarioDevice.device_info[20];
        /// <summary>
        /// Hex addresses of the devices already listed, each followed by ';', so a repeated find
        /// result can be spotted with one substring search; cleared whenever findDeviceNumber is 0.
        /// </summary>
        string findDeviceAddressStr = "";
        /// <summary>
        /// Flash base address for sensordpi_table writes; a changed offset in the local table is
        /// added to it when run_tableupdateDevice sends table 6.
        /// </summary>
        const uint SENSOR_DPI_TABLE_ADDRESS = 0x30C00;
        /// <summary>
        /// Base of the three OS key tables and the special-key table, laid out back to back in
        /// steps of 0xC00 (3072 bytes, the size of each 8*64*6 table): windows at 0x32800, apple at
        /// 0x33400, android at 0x34000, special keys at 0x34C00.
        /// </summary>
        const uint WINDOWTABLE_STARTADDRESS = 0x32800;
        /// <summary>
        /// Staging address passed as the first flash address of every norsarioDevie_updateTable
        /// call made by run_tableupdateDevice.
        /// </summary>
        const uint FIFO_STARTADDRESS = 0x3F400;
        
        /// <summary>
        /// Language number; reload_thewebpage appends it to the page name when it is above 0, and
        /// the web page receives it when a device search starts.
        /// </summary>
        int firmwareLanguage=0;
        /// <summary>
        /// Becomes true once a language has been read from the config file or chosen on the page
        /// ("1#n" title); while false the language.html page is loaded instead of the main page.
        /// </summary>
        bool languagefileflag = false;
        bool loginFlag;
        /// <summary>
        /// Set when the page sends "0#1"; until then no USB name, version or serial is pushed to
        /// the page from connect, disconnect or page-load events.
        /// </summary>
        bool webpage_home_flag = false;


        /// <summary>
        /// Wrapper for the normal HID interface (usbHidPort1); its data is handed to pelbenixCMD
        /// and its connect state is tracked in pelbenix_onFlag.
        /// </summary>
        nRFReadyDongle pelbenixDongle;
        pelbenix.pelbenixCMD pelbenixCMD;
        /// <summary>
        /// True from the Connected event to the Disconnected event of usbHidPort1; it gates data
        /// handling, the 100 ms host-ID request, most page commands and whether usbHidPort2 still
        /// parses window messages in WndProc.
        /// </summary>
        private bool pelbenix_onFlag = false;
        bool pelbenixName_readFlag = false;
        /// <summary>
        /// Repeats the device-find request every 2000 ms while a search runs, on top of the request
        /// chained after each find result.
        /// </summary>
        System.Timers.Timer findDeviceTimer = new System.Timers.Timer();
        /// <summary>
        /// One-shot timer: pelbenix_timerdo stops it on its first tick, so each start yields a
        /// single host-ID request about 100 ms after a connect.
        /// </summary>
        System.Timers.Timer pelbenix_intimer = new System.Timers.Timer();
        /// <summary>
        /// Working copy of the device state bytes edited by the "5#9", "5#10", "5#24", "5#29" and
        /// "5#30" commands; GET_DEVICE_ALL_EVENT and "5#5#1" replace this reference with
        /// workState.out_data().
        /// </summary>
        byte[] devicestate_data = new byte[40];
        /// <summary>
        /// Local sys-mode/DPI bytes edited by the page; save_newkeysinfo marks the whole array
        /// dirty when any byte differs from the device copy.
        /// </summary>
        byte[] sys_mode_dpiData = new byte[pelbenix.norsarioDevice.SYSMODEDPIDATASIZE];
        /// <summary>
        /// 8*128 = 1024 bytes of sensor DPI records; level 1 records start at offset 512 and each
        /// page spans 64 bytes of 8-byte entries.
        /// </summary>
        public byte[] sensordpi_table = new byte[8 * 128];
        /// <summary>
        /// 3072-byte key table per OS (windows here, apple and android below) plus the special-key
        /// table; all four are the same size, which save_newkeysinfo relies on when it walks them
        /// with one index.
        /// </summary>
        private byte[] windowkeyboard_table = new byte[8 * 64 * 6];
        private byte[] applekeyboard_table = new byte[8 * 64 * 6];
        private byte[] androidkeyboard_table = new byte[8 * 64 * 6];
        private byte[] specialkeys_table = new byte[8 * 64 * 6];
        /// <summary>
        /// Changed range per table, indexed 0 windows, 1 apple, 2 android, 3 special keys, 4
        /// sys-mode/DPI, 5 work state, 6 sensor DPI. Min 0xffffffff with Max 0 means nothing left
        /// to send; run_tableupdateDevice raises Min past Max as chunks succeed.
        /// </summary>
        uint[] tableupdateaddressMin = new uint[7];
        uint[] tableupdateaddressMax = new uint[7];
        /// <summary>
        /// Staging buffer for one table chunk; a chunk length computed above 2048 is cut to 2048
        /// and the rest is sent by later passes.
        /// </summary>
        private byte[] tableupdateData = new byte[2048];
        /// <summary>
        /// Wrapper for the DFU HID interface (usbHidPort2), whose data is fed to pelbenixDFU;
        /// dfuusb_onFlag tracks its connect state.
        /// </summary>
        nRFReadyDongle dfuusbDongle;
        pelbenix.pelbenixDFU pelbenixDFU;
        bool dfuusb_onFlag = false;
        /// <summary>
        /// Milliseconds counted without DFU data: every 200 ms tick adds 200, every received DFU
        /// packet resets it, and 600000 (ten minutes) aborts the download.
        /// </summary>
        int dfuusb_timerout = 0;
        bool dfuusbName_readFlag = false;
        /// <summary>
        /// Config-file helper used for saving, reading, MD5 checking, unzipping and version reading
        /// of .wcfg files.
        /// </summary>
        jalroRio.Wanifile wanifile = new jalroRio.Wanifile();
        /// <summary>
        /// Key-capture log of at most 30 events: the key value, when it happened and whether it was
        /// a press (true) or a release (false) share the same index.
        /// </summary>
        private int[] capture_keys = new int[30];
        private DateTime[] capture_time = new DateTime[30];
        private bool[] capture_flag = new bool[30];
        private string capturenotifystr = "";
        /// <summary>
        /// Capture record being built: three header bytes, then the 128-byte special-key record
        /// that buttonsave_Click copies out from offset 3 (bytes 3 to 130 of 131).
        /// </summary>
        public byte[] keyboard_speckeys = new byte[131];
        /// <summary>
        /// Zero-based special-key slot that the capture panel writes into, one less than the index
        /// the page sent.
        /// </summary>
        int capturekeyindex;
        /// <summary>
        /// Number of events in the capture log and the index of the next one to record.
        /// </summary>
        int captureIndex;
        public UsbHidPort usbHidPort1 = new UsbHidPort();
        public UsbHidPort usbHidPort2 = new UsbHidPort();
        /// <summary>
        /// start_dfu_flag marks a USB update in progress and keeps the normal-interface disconnect
        /// from clearing the page; finish_dfu_flag is raised when DFU finishes and consumed by the
        /// next normal-interface connect; dfuTimer_start_flag tells dfuTimer_stop whether the timer
        /// is running.
        /// </summary>
        bool start_dfu_flag = false, finish_dfu_flag = false,dfuTimer_start_flag=false;
        Thread thread;
        Thread dfuconnectThread;
        bool dfuthread_flag;
        Thread waniconnectThread;
        bool wanithread_flag;
        /// <summary>
        /// Chooses how a device update starts in startFirmwareUpdatestart: false sends the request
        /// with the fixed state bytes, true sends it to selectDeviceInfo.Address.
        /// </summary>
        bool devicefind_flag = false;
        /// <summary>
        /// Set when all device tables have been read (GET_DEVICE_ALL_EVENT), cleared when a new
        /// read starts.
        /// </summary>
        bool deviceloaded_flag = false;
        pelbenix.norsarioDevice.device_info selectDeviceInfo;
        int findDeviceNumber=0;
        Thread findDeviceTimerThread;
        /// <summary>
        /// True while a table write sequence runs; run_tableupdateDevice does nothing when it is
        /// false and clears it when every range is sent.
        /// </summary>
        bool tableupdateFlag = false;
        /// <summary>
        /// Length of the chunk last sent; on success it is added to the Min of the current table so
        /// the next pass starts after it.
        /// </summary>
        uint tableupdateLentgh = 0;
        /// <summary>
        /// Which of the seven ranges the chunk in flight belongs to, so a completion event commits
        /// the data to the matching device-side copy.
        /// </summary>
        int tableupdateindex = 0;
        /// <summary>
        /// State of the current or last firmware update; a struct, so it is always changed through
        /// this field and never through copies.
        /// </summary>
        private FormKeycodePairingApp.firmwareupdate_t firmwareupdateInfo=new firmwareupdate_t();

       
        /// <summary>
        /// Count of config files shown on the page; the next file added to the list is given number
        /// cfgfile_number + 1.
        /// </summary>
        int cfgfile_number = 0;
        string[,] cfg_file;
        /// <summary>
        /// Set when the page sends "0#0"; afterwards USB name events ask the page for its current
        /// page rather than pushing the USB info.
        /// </summary>
        bool welcomflag = false;
        /// <summary>
        /// True when the update was started from the WinForms update panel; progress and status
        /// then go to progressBarUpdate and its labels instead of the web page.
        /// </summary>
        bool updatefromFile = false;

        /// <summary>
        /// Everything one update needs: updatetype 1 is the USB dongle and 2 the device; PID and
        /// PID2 carry the product ID with low four bits that the checks shift or mask off; filename
        /// and hexstring (and the second pair) are the file name and its downloaded text.
        /// </summary>
        private struct firmwareupdate_t
        {
            public string ledtable;
            public int updatetype;
            public ushort FWversion;
            public string newFWversion;
            public uint PID;
            public string filename;
            public string hexstring;
            public uint PID2;
            public string filename2;
            public string hexstring2;
        }

        /// <summary>
        /// Wires both HID ports to their dongle wrappers before any device can connect, then loads
        /// the config and the first page. The order matters: pelbenixCMD and pelbenixDFU need their
        /// dongles and shared hex parser before events arrive, the language must be known before
        /// reload_thewebpage picks a page, and pelbenixCMD_init gets that same language.
        /// </summary>
        public FormKeycodePairingApp()
        {
            InitializeComponent();

            BackColor =Color.WhiteSmoke;
            // VID and PID of the normal interface come from jalroRio.wanisharetoall; the DFU
            // interface below gets its own pair.
            this.usbHidPort1.VendorId = jalroRio.wanisharetoall.get_usbVID();
            this.usbHidPort1.ProductId = jalroRio.wanisharetoall.get_usbPID();//产品ID        
            this.usbHidPort1.PreferredInterface = 3;//interface 3可以枚举出来
            this.pelbenixDongle = new nRFReadyDongle(usbHidPort1);
            this.pelbenixDongle.Connected += new EventHandler(pelbenixDongle_Connected);
            this.pelbenixDongle.Disconnected += new EventHandler(pelbenixDongle_Disconnected);
            this.pelbenixDongle.On_usbDataReceive += new System.EventHandler(this.pelbenixDongle_Datareceive);

            // pelbenixCMD sends commands through pelbenixDongle and raises cmd_event for results
            // and dfu_start_event when a device asks for its firmware file.
            this.pelbenixCMD = new pelbenix.pelbenixCMD();
            this.pelbenixCMD.wanihexfile=wanihexfile;
            this.pelbenixCMD.usbDongle = this.pelbenixDongle;
            this.pelbenixCMD.cmd_event_do += new pelbenix.pelbenixCMD.cmd_event(this.cmd_event);
            this.pelbenixCMD.dfu_start_event_do += new pelbenix.pelbenixCMD.dfu_start_event(this.dfu_start_event);

            this.usbHidPort2.VendorId = jalroRio.wanisharetoall.get_usbdfuVID();
            this.usbHidPort2.ProductId = jalroRio.wanisharetoall.get_usbdfuPID();//产品ID        
            this.usbHidPort2.PreferredInterface = 1;
            this.dfuusbDongle = new nRFReadyDongle(usbHidPort2);
            dfuusbDongle.Connected += new EventHandler(usbDongle_Connected);
            dfuusbDongle.Disconnected += new EventHandler(usbDongle_Disconnected);
            dfuusbDongle.On_usbDataReceive += new System.EventHandler(this.usbDongle_Datareceive);
            
            this.pelbenixDFU = new pelbenix.pelbenixDFU();
            this.pelbenixDFU.wanihexfile = wanihexfile;
            this.pelbenixDFU.usbDongle = this.dfuusbDongle;
            // DFU events go to the same cmd_event as normal ones, so that switch mixes EVENTCODE
            // values from pelbenixCMD, pelbenixDFU and norsarioDevice; a C# switch refuses
            // duplicate case labels, so any new code in one of those enums must not reuse a value
            // of another.
            this.pelbenixDFU.dfu_event += new pelbenix.pelbenixDFU.firmware_update_event(cmd_event);
            // Creates an application folder under the user's roaming AppData if it is missing;
            // Directory.CreateDirectory also builds any missing parent folders.
            string path1 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ELDEDOR";
            if (!Directory.Exists(path1))//1、判断目标目录是否存在
            {
                Directory.CreateDirectory(path1); //2、创建目标目录
            }

            // Writes a config file with four empty values the first time, so the language read
            // below always has a file to read.
            if (!System.IO.File.Exists(jalroRio.appConfig.get_sysconfigFilename()))
            {
                jalroRio.appConfig.create_sysconfigData("", "", "", "");
            }
            firmwareLanguage = jalroRio.wanisharetoall.get_defaultLanguae();
            string language_str = jalroRio.appConfig.get_sysconfigLanuage();
            // An empty stored language keeps the default from get_defaultLanguae and leaves
            // languagefileflag false so the language page is shown; a stored value that is not a
            // whole number makes Int32.Parse throw here.
            if (language_str != "")
            {
                firmwareLanguage = Int32.Parse(language_str);
                languagefileflag = true;
            }

           
           // Picks the panel and page before pelbenixCMD_init runs with the language loaded above.
           reload_thewebpage();
            pelbenixCMD.pelbenixCMD_init(firmwareLanguage);
            // The working folder is created here too, so later per-product paths built from it
            // have a parent folder.
            path1 = jalroRio.wanisharetoall.get_Workingpath();
            if (!Directory.Exists(path1))//1、判断目标目录是否存在
            {
                Directory.CreateDirectory(path1); //2、创建目标目录
            }

            // Stretches the browser over the whole form at start; SizeChanged repeats this on
            // every resize.
            window_resize();
        }

        /// <summary>
        /// Chooses what the form shows: work mode "1" gives only the RF test panel, anything else
        /// gives the web panel with either language.html or the main page for the chosen language.
        /// Also hides the no-network panel, which makes this the Retry handler.
        /// </summary>
        private void reload_thewebpage()
        {
            // Returns before any URL is set, so in RF test mode the browser never loads a page.
            if (jalroRio.wanisharetoall.get_workmode() == "1")
            {
                groupBoxRFtest.Visible = true;
                
                groupBoxweb.Visible = false;
                groupBoxUpdate.Visible = false;
                return;
            }
            groupBoxweb.Visible = true;
            groupBoxRFtest.Visible = false;
            groupBoxUpdate.Visible = false;

            // Example of the name built below: with a page name N and language 2 the URL ends in
            // N2.html; with language 0 it ends in N.html.
            if (!languagefileflag)
            {
                webKitBrowser1.Url = new System.Uri(jalroRio.wanisharetoall.get_customerwebpath() + "language.html", System.UriKind.Absolute);
            }
            else
            {
                string filename = jalroRio.wanisharetoall.get_webpagename();
                if (firmwareLanguage > 0)
                {
                    filename += firmwareLanguage.ToString();
                }
                filename += ".html"; 
                this.webKitBrowser1.Url = new System.Uri(jalroRio.wanisharetoall.get_customerwebpath() + filename, System.UriKind.Absolute);
            }
            groupBoxNonetwork.Visible = false;
            groupBoxweb.Visible = true;
        }

     

        /// <summary>
        /// Sizes the web group box and the browser to the form's outer Size (borders and title bar
        /// included) and pins both to the top-left corner.
        /// </summary>
        private void window_resize()
        {
            this.groupBoxweb.Size = this.Size;
            this.groupBoxweb.Top = 0;
            this.groupBoxweb.Left = 0;
            this.webKitBrowser1.Size = this.Size;
            this.webKitBrowser1.Top = 0;
            this.webKitBrowser1.Left = 0;
        }
        /***************************USB HID process*****************************************/
        #region USB_HIDprocess
        private void finddeviceTimer_start(int timems)
        {
            // Returns at once if a search timer already runs, so starting a search twice keeps the
            // first interval and does not restart the count.
            if (findDeviceTimer.Enabled == true) return;  //如果已经开启定时器，则直接跳出

            findDeviceTimer.Stop();                    //定时器处于关闭状态
            // Removing the handler before adding it keeps exactly one subscription however many
            // times the timer is started.
            findDeviceTimer.Elapsed -= new ElapsedEventHandler(finddevicetimer_Elapsed);
            findDeviceTimer.Elapsed += new ElapsedEventHandler(finddevicetimer_Elapsed);//定时器工作，绑定函数
            findDeviceTimer.Interval = timems;  //设置定时时间间隔（毫秒）
            findDeviceTimer.Start();                   //开启定时器
            findDeviceTimer.Enabled = true;
        }

        private void finddeviceTimer_stop()
        {
            if (findDeviceTimer.Enabled == true)
            {
                findDeviceTimer.Stop();
                findDeviceTimer.Enabled = false;
            }
        }
        /// <summary>
        /// System.Timers fires on a thread-pool thread; a new background thread then calls into the
        /// UI thread, and being a background thread it does not keep the process alive after the
        /// form closes.
        /// </summary>
        private void finddevicetimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Console.WriteLine("finddevicetimer_Elapsed");
            findDeviceTimerThread = new Thread(new ParameterizedThreadStart(finddevicetimerFlush));
            findDeviceTimerThread.IsBackground = true;
            findDeviceTimerThread.Start(sender);
        }
        delegate void findDeviceTimerFlushClient(object obj);
        delegate void findDeviceFlushClient(object obj);
        private void finddevicetimerFlush(object obj)
        {
            ThreadTofindDevice(obj);
        }
        private void ThreadTofindDevice(object obj)
        {
            // Off the UI thread this calls itself again through Invoke, which blocks the worker
            // until the UI thread has sent the find request.
            if (this.InvokeRequired)
            {
                findDeviceTimerFlushClient myupdate = new findDeviceTimerFlushClient(ThreadTofindDevice);
                this.Invoke(myupdate, new object[] { obj });//跨线程调用此控件;
            }
            else
            {
                // Resends the find request with the same random bytes as the search already
                // running.
                pelbenixCMD.norsarioDevice.norsarioDevice_find(0, findrng);
            }
        }

        /// <summary>
        /// Unlike the find timer this always stops and restarts, so a second call restarts the 200
        /// ms interval; the flag lets dfuTimer_stop skip a timer that is not running.
        /// </summary>
        private void dfuTimer_start(int timems)
        {
            dfutimer.Stop();                    //定时器处于关闭状态
            dfutimer.Elapsed -= new ElapsedEventHandler(timer_UpdateFirmware);
            dfutimer.Elapsed += new ElapsedEventHandler(timer_UpdateFirmware);//定时器工作，绑定函数
            dfutimer.Interval = timems;  //设置定时时间间隔（毫秒）
            dfutimer.Start();                   //开启定时器
            dfutimer.Enabled = true;
            // Records that the timer runs; dfuTimer_stop checks this flag rather than the timer's
            // Enabled state.
            dfuTimer_start_flag=true;
        }

        private void dfuTimer_stop()
        {
            if (dfuTimer_start_flag == true)
            {
                dfuTimer_start_flag = false;
                dfutimer.Stop();
            }
        }

        /// <summary>
        /// Same pattern as the find timer: the tick spawns a background thread that reaches the UI
        /// thread through ThreadupdateFirmware.
        /// </summary>
        private void timer_UpdateFirmware(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Console.Write("timer_UpdateFirmware/n/r");
            thread = new Thread(new ParameterizedThreadStart(updateFirmwareFlush));
            thread.IsBackground = true;
            thread.Start(sender);
        }
        delegate void updateFirmwareFlushClient(object obj);
        private void updateFirmwareFlush(object obj)
        {
            ThreadupdateFirmware(obj);
        }
        /// <summary>
        /// Counts DFU silence on the UI thread: each tick adds 200 ms, and once the DFU interface
        /// has reported its name a total above 600000 ms (3000 ticks with no DFU data in between)
        /// stops the download and shows tooltip 2 on the page.
        /// </summary>
        private void ThreadupdateFirmware(object obj)
        {
            if (this.InvokeRequired)
            {
                updateFirmwareFlushClient myupdate = new updateFirmwareFlushClient(ThreadupdateFirmware);
                this.Invoke(myupdate, new object[] { obj });//跨线程调用此控件;
            }
            else
            {
                // The step is fixed at 200 to match the dfuTimer_start(200) interval; a different
                // interval would need a matching step here.
                dfuusb_timerout += 200;
                if (dfuusbName_readFlag == true)
                {
                    // Before the DFU name is read the count still grows but no timeout is raised.
                    if (dfuusb_timerout > (10 * 60 * 1000))
                    {
                        dfuusb_timerout = 0;
                        pelbenixDFU.stop_dfu();
                        dfuTimer_stop();
                        jalroRio.waniweb.web_usbUpdatetooltrip(webKitBrowser1, 2);
                    }
                }
            }
        }

        delegate void dfuconnectFlushClient(object obj);
        private void dfuFirmwareFlush(object obj)
        {
            dfuFirmwareThread(obj);
        }
        /// <summary>
        /// Runs once per one-shot tick on the UI thread; dfuthread_flag is set just before the
        /// thread starts and cleared here, so one tick yields at most one host-ID request on the
        /// DFU interface.
        /// </summary>
        private void dfuFirmwareThread(object obj)
        {
            if (this.InvokeRequired)
            {
                waniconnectFlushClient myupdate = new waniconnectFlushClient(dfuFirmwareThread);
                this.Invoke(myupdate, new object[] { obj });//跨线程调用此控件;
            }
            else
            {
                if (dfuthread_flag == true)
                {
                    dfuthread_flag = false;
                    pelbenixDFU.get_hostID_request();
                }
            }
        }

        private void norsarioFirmwareFlush(object obj)
        {
            norsarioFirmwareThread(obj);
        }
        delegate void waniconnectFlushClient(object obj);
        /// <summary>
        /// Same as dfuFirmwareThread but for the normal interface: one host-ID request through
        /// pelbenixCMD per one-shot tick.
        /// </summary>
        private void norsarioFirmwareThread(object obj)
        {
            if (this.InvokeRequired)
            {
                waniconnectFlushClient myupdate = new waniconnectFlushClient(norsarioFirmwareThread);
                this.Invoke(myupdate, new object[] { obj });//跨线程调用此控件;
            }
            else
            {

                if (wanithread_flag == true)
                {
                    wanithread_flag = false;
                    pelbenixCMD.get_hostID_request();

                }
            }
        }

        /// <summary>
        /// Handles loss of the normal interface: the search timer stops, the connect flags clear
        /// and pelbenixCMD is told. Outside a USB update, and once the page has reported its home
        /// state, the page gets an empty name, version and serial with PID 0 so it shows no device;
        /// during an update that step is skipped.
        /// </summary>
        private void pelbenixDongle_Disconnected(object sender, EventArgs e)
        {
            // The connection to the device was lost.
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(pelbenixDongle_Disconnected), new object[] { sender, e });
            }
            else
            {
                finddeviceTimer_stop();
                norsario_usb_disconnect();
                pelbenixCMD.on_usb_disconnect();
                // start_dfu_flag is true while the dongle is switching to its DFU interface, so
                // this disconnect is part of the update and the page keeps its device view.
                if (start_dfu_flag == false)
                {
                    System.Console.WriteLine(get_languageText("USB disconnected!"));
                    if (webpage_home_flag == true)
                    {
                        string name_sendstr = "";
                        string version_sendstr = "";
                        string snstr = "";
                        uint pid = 0;
                        jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                    }
                }
            }
        }

        /// <summary>
        /// On a normal-interface connect the flag is set first so data arriving next is accepted;
        /// if a DFU run has just finished, the page is told the update ended with the new version;
        /// a host-ID request then follows in about 100 ms.
        /// </summary>
        private void pelbenixDongle_Connected(object sender, EventArgs e)
        {
            // The connection to the device was made.
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(pelbenixDongle_Connected), new object[] { sender, e });
            }
            else
            {
                pelbenix_onFlag = true;
                // finish_dfu_flag is raised in DFU_FINISH_EVENT and consumed here, so the finish
                // message is sent once, on the first reconnect after the update.
                if (finish_dfu_flag == true)
                {
                    finish_dfu_flag = false;
                    jalroRio.waniweb.web_usbUpdatefinish(webKitBrowser1, firmwareupdateInfo.newFWversion);
                }
                pelbenixCMD.on_usbconnect();
                // Shared one-shot timer; pelbenix_timerdo checks both connect flags, so a DFU
                // interface connected at the same moment is served by the same tick.
                pelbenixTimer_start(100);                
            }
        }

        /// <summary>
        /// Data from the normal interface is dropped until the Connected event has set
        /// pelbenix_onFlag; after the Invoke, the buffer and size are read from the dongle on the
        /// UI thread and handed to pelbenixCMD.
        /// </summary>
        private void pelbenixDongle_Datareceive(object sender, EventArgs e)
        {
            // This check runs on the receiving thread, before the marshal.
            if (pelbenix_onFlag == false) return;
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(pelbenixDongle_Datareceive), new object[] { sender, e });
            }
            else
            {
                pelbenixCMD.on_usb_data_receive(pelbenixDongle.usbReceiveDatabuffer, pelbenixDongle.usbReceiveDatasize);
            }
        }

        /// <summary>
        /// Handles loss of the DFU interface: timer and flags are cleared and pelbenixDFU is told.
        /// The page is cleared only when pelbenixDFU did not report success, and a warning is
        /// logged while its start flag is still set.
        /// </summary>
        private void usbDongle_Disconnected(object sender, EventArgs e)
        {
            // The connection to the device was lost.
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(usbDongle_Disconnected), new object[] { sender, e });
            }
            else
            {
                dfu_usb_disconnect();
                pelbenixDFU.on_usb_disconnect();

                if (pelbenixDFU.dfu_success_flag == false)
                {
                    System.Console.WriteLine(get_languageText("USB disconnected!"));
                    if (webpage_home_flag == true)
                    {                        
                        string name_sendstr = "";
                        string version_sendstr = "";
                        string snstr="";
                        uint pid = 0;
                        jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                    }
                }
                if (pelbenixDFU.dfu_start_flag == true)
                {
                    System.Console.WriteLine(get_languageText("Please don't remove USB!"));
                }
            }
        }

        /// <summary>
        /// On a DFU-interface connect the name flag is cleared and the DFU timer stopped, so the
        /// ten-minute timeout only counts again once GET_USB_NAME_EVENT is seen and a download
        /// restarts the timer.
        /// </summary>
        private void usbDongle_Connected(object sender, EventArgs e)
        {
            // The connection to the device was made.
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(usbDongle_Connected), new object[] { sender, e });
            }
            else
            {
                dfuusb_onFlag = true;
                dfuusbName_readFlag = false;
                dfuTimer_stop();
                pelbenixDFU.on_usbconnect();
                pelbenixTimer_start(100);
            }
        }

        /// <summary>
        /// Always restarts the 100 ms one-shot; a second call before the tick pushes the tick back.
        /// </summary>
        private void pelbenixTimer_start(int timems)
        {
            pelbenix_intimer.Stop();                    //定时器处于关闭状态
            pelbenix_intimer.Elapsed -= new ElapsedEventHandler(pelbenix_timerdo);
            pelbenix_intimer.Elapsed += new ElapsedEventHandler(pelbenix_timerdo);//定时器工作，绑定函数
            pelbenix_intimer.Interval = timems;  //设置定时时间间隔（毫秒）
            pelbenix_intimer.Start();                   //开启定时器
            pelbenix_intimer.Enabled = true;
        }

        /// <summary>
        /// Stops itself on the first tick, so it fires once per start, then starts one host-ID
        /// thread per connected interface; with both flags set, both threads start.
        /// </summary>
        private void pelbenix_timerdo(object sender, System.Timers.ElapsedEventArgs e)
        {           
            
            pelbenix_intimer.Stop();
            pelbenix_intimer.Enabled = false;
            if(pelbenix_onFlag)
            {
                wanithread_flag = true;
                waniconnectThread = new Thread(new ParameterizedThreadStart(norsarioFirmwareFlush));
                waniconnectThread.IsBackground = true;
                waniconnectThread.Start(sender);
            }
            if (dfuusb_onFlag)
            {
                dfuthread_flag = true;
                dfuconnectThread = new Thread(new ParameterizedThreadStart(dfuFirmwareFlush));
                dfuconnectThread.IsBackground = true;
                dfuconnectThread.Start(sender);
            }
        }

        /// <summary>
        /// Any exception from the DFU handler is swallowed here; Control.Invoke rethrows exceptions
        /// from the UI thread on the calling thread, so this also covers errors inside
        /// pelbenixDFU.on_usb_data_receive.
        /// </summary>
        private void usbDongle_Datareceive(object sender, EventArgs e)
        {
            try
            {
                if (dfuusb_onFlag == false) return;
                if (InvokeRequired)
                {
                    Invoke(new System.EventHandler(usbDongle_Datareceive), new object[] { sender, e });
                }
                else
                {
                    // Any DFU packet resets the silence count used by the ten-minute timeout.
                    dfuusb_timerout = 0;
                    pelbenixDFU.on_usb_data_receive(dfuusbDongle.usbReceiveDatabuffer, dfuusbDongle.usbReceiveDatasize);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both ports need the window handle to receive device notifications, so registration waits
        /// until the handle exists; WndProc then passes each message to them.
        /// </summary>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            usbHidPort1.RegisterHandle(this.Handle);
            usbHidPort2.RegisterHandle(this.Handle);
        }

        /// <summary>
        /// Each port sees window messages only while the other interface is not connected:
        /// usbHidPort1 stops parsing once the DFU interface is up and usbHidPort2 stops once the
        /// normal one is up; with neither connected both parse every message, and base.WndProc
        /// always runs.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (dfuusb_onFlag == false)
            {
                this.usbHidPort1.ParseMessages(ref m);
            }
            if (pelbenix_onFlag == false)
            {
                this.usbHidPort2.ParseMessages(ref m);
            }
            base.WndProc(ref m);
        }
        #endregion       
        /// <summary>
        /// Clears DFU interface state; called from its disconnect and from DFU_FINISH_EVENT, so the
        /// flags drop as soon as the download ends.
        /// </summary>
        private void dfu_usb_disconnect()
        {
            dfuTimer_stop();           
            dfuusbName_readFlag = false;
            dfuusb_onFlag = false;

        }
        private void norsario_usb_disconnect()
        {
            pelbenixName_readFlag = false;
            pelbenix_onFlag = false;
        }
        /// <summary>
        /// Called when a device asks for its firmware during a device update; the reported pid is
        /// compared with the stored PIDs shifted right by 4, so PID 0x1230 matches a report of
        /// 0x123. The matching file (first or second) is parsed with a 256 KB limit; an unknown pid
        /// resets the parser's pid and shows a file error.
        /// </summary>
        private void dfu_start_event(uint pid)
        {
            if (pid == firmwareupdateInfo.PID>>4)
            {
                System.Console.WriteLine(get_languageText("firmwareupdateInfo.PID2")+" {0}", pid);
                // On success the progress bar is sized in kilobytes of flash: for example a file
                // spanning 0x10000 to 0x30000 gives 0x20000 / 1024 = 128 steps.
                if(pelbenixCMD.norsarioDevice.start_deviceDFU_loadhex(firmwareupdateInfo.filename, firmwareupdateInfo.hexstring, 256*1024, true))
                {
                    jalroRio.waniweb.webbarinit((int)((wanihexfile.flash_highAdd - wanihexfile.flash_lowAdd) / 1024));                  
                }
                else
                {
                    jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
                }
            }
            else if (pid == firmwareupdateInfo.PID2>>4)
            {
                System.Console.WriteLine(get_languageText("firmwareupdateInfo.PID2") + " {0}", pid);
                if (pelbenixCMD.norsarioDevice.start_deviceDFU_loadhex(firmwareupdateInfo.filename2, firmwareupdateInfo.hexstring2, 256 * 1024, true))
                {
                    jalroRio.waniweb.webbarinit((int)((wanihexfile.flash_highAdd - wanihexfile.flash_lowAdd) / 1024));
                }
                else
                {
                    jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
                }
            }
            else
            {
                wanihexfile.hexfileInfo.pid = 0;
                jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
            }
        }

        /// <summary>
        /// Single sink for events from pelbenixCMD, pelbenixDFU and norsarioDevice; every case runs
        /// on the thread that raised it, and several cases go on to start the next request, which
        /// keeps the find and table-write chains moving.
        /// </summary>
        private void cmd_event(int event_code)
        {            
            switch (event_code)
            {
                case (int)pelbenix.pelbenixCMD.EVENTCODE.ERROR_EVENT:
                    System.Console.WriteLine(get_languageText("USB cannot send out data"));
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.GET_USB_NAME_EVENT:
                    // The normal interface has named itself; the host spec ID is requested next,
                    // and Name.Substring(1) needs a name of at least one character or it throws.
                    pelbenixName_readFlag = true;
                    
                    pelbenixCMD.get_hostSpecID_request();
                    if (webpage_home_flag == true)
                    {                       
                        string name_sendstr = pelbenixCMD.usbInfo.Name.Substring(1);
                        string version_sendstr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixCMD.usbInfo.version.FWVersion);
                        string snstr = pelbenixCMD.usbInfo.sn;
                        uint pid = pelbenixCMD.usbInfo.version.pid;
                        jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                    }
                    // After the welcome page has started a search, the page is asked for its
                    // current page so it can refresh itself.
                    if (welcomflag)
                    {                         
                        jalroRio.waniweb.webgetcurrentPage(webKitBrowser1);
                    }
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.GET_DEVICEINFO_EVENT:
                    if (webpage_home_flag == true)
                    {
                        jalroRio.waniweb.webSenddeviceinfo(webKitBrowser1, pelbenixCMD.deviceinfo);//用于更新升级后的显示
                    }                  
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.SET_USB_NAME_EVENT:
                    System.Console.WriteLine(get_languageText("USB name has been updated"));                                            
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.START_RFTEST_EVENT:
                    System.Console.WriteLine(get_languageText("Set RF test  parameter success"));                                            
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.STOP_RFTEST_EVENT:
                    System.Console.WriteLine(get_languageText("Stop RF test!"));
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.START_PAIR_EVENT:
                    System.Console.WriteLine(get_languageText("Enable Pair mode"));
                    break;
                case (int)pelbenix.pelbenixCMD.EVENTCODE.STOP_PAIR_EVENT:
                    System.Console.WriteLine(get_languageText("Disable Pair mode"));
                    break;
                               
                case (int)pelbenix.pelbenixDFU.EVENTCODE.ERROR_EVENT:
                    System.Console.WriteLine(get_languageText("USB cannot send out data"));
                    break;
                // Reaching this case means the DFU download finished; start_dfu_flag is cleared
                // and finish_dfu_flag set, so the next normal-interface connect reports the finish
                // to the page.
                case (int)pelbenix.pelbenixDFU.EVENTCODE.DFU_FINISH_EVENT://jump to bootload mode success
                    System.Console.WriteLine(get_languageText("Reconnecting.."));
                    jalroRio.waniweb.web_usbUpdatetooltrip(webKitBrowser1, 3);
                    start_dfu_flag = false;
                    finish_dfu_flag = true;
                    dfu_usb_disconnect();
                    break;
                case (int)pelbenix.pelbenixDFU.EVENTCODE.DFU_FAILCRC_EVENT://jump to hostlist false
                    jalroRio.waniweb.web_usbUpdateFail(webKitBrowser1);
                    break;

                // The DFU interface has named itself. If an update was requested while only the
                // normal interface was present (start_dfu_flag set in startFirmwareUpdatestart),
                // it restarts as type 1; dfuusb_onFlag is now true, so the DFU branch loads the
                // file and starts the download. Otherwise the page is refreshed as for a normal
                // connect.
                case (int)pelbenix.pelbenixDFU.EVENTCODE.GET_USB_NAME_EVENT:
                    dfuusbName_readFlag = true;
                    dfuTimer_stop();
                    if (start_dfu_flag == true)
                    {
                        startFirmwareUpdate_delegate(1, firmwareupdateInfo.filename);
                    }
                    else
                    {
                        if (welcomflag)
                        {
                            jalroRio.waniweb.webgetcurrentPage(webKitBrowser1);
                        }
                        else
                        {
                            if (webpage_home_flag == true)
                            {
                                string name_sendstr = pelbenixDFU.usbInfo.Name.Substring(1);
                                string version_sendstr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixDFU.usbInfo.version.FWVersion);
                                string sstr = pelbenixDFU.usbInfo.sn;
                                uint pid = pelbenixDFU.usbInfo.version.pid;
                                jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, sstr, pid);
                            }
                        }
                    }
                    // Logged in every branch, so the name must also be at least one character
                    // here.
                    System.Console.WriteLine(get_languageText("Find DFU USB: ") + pelbenixDFU.usbInfo.Name.Substring(1));
                    break;
                case (int)pelbenix.pelbenixDFU.EVENTCODE.SET_USB_NAME_EVENT:
                    System.Console.WriteLine(get_languageText("USB name has been updated"));
                    break;


                // DFU progress goes either to the page bar or to the local bar; DFU_STED_START
                // resets it, each DFU_STED step adds one and DFU_STED_END fills the local bar.
                case (int)pelbenix.pelbenixDFU.EVENTCODE.DFU_STED_START_EVENT:
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.web_findbar_setPer(webKitBrowser1, 0);
                    }
                    else
                    {
                        this.progressBarUpdate.Value =0;    
                    }
                    break;
                case (int)pelbenix.pelbenixDFU.EVENTCODE.DFU_STED_EVENT:
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.web_findbar_performStep(webKitBrowser1);
                    }
                    else
                    {
                        this.progressBarUpdate.PerformStep();
                    }
                    break;
                case (int)pelbenix.pelbenixDFU.EVENTCODE.DFU_STED_END_EVENT:
                    if (updatefromFile == true)
                    {
                        this.progressBarUpdate.Value = this.progressBarUpdate.Maximum;
                        this.labelUpdatefinish.Text = "Finish";
                        this.buttonUpdate.Text = "Start";
                    }
                    break;

                // A device answered a search. Its hex address plus ';' is looked up in
                // findDeviceAddressStr; a new address is stored in the next free slot, added to
                // the string and sent to the page with its 1-based number, and a new find request
                // always follows so the search keeps running.
                case (int)pelbenix.norsarioDevice.EVENTCODE.FIND_DEVICE_EVENT:
                    {
                        bool addflag = true;
                        // A count of 0 means a fresh search, so stale addresses from an earlier
                        // one are dropped before the duplicate check.
                        if(findDeviceNumber==0)
                        {
                            findDeviceAddressStr = "";
                        }
                        string findstr=jalroRio.wanisharetoall.ToHexString(pelbenixCMD.norsarioDevice.deviceInfo.Address)+";";
                        
                        if(findDeviceAddressStr.IndexOf(findstr)>=0)
                        {
                            addflag = false;
                        }
                        if (addflag)
                        {
                            System.Console.WriteLine(get_languageText("Find a device"));
                            System.Console.WriteLine(pelbenixCMD.norsarioDevice.deviceInfo.Name);
                            // Results past the 20 slots are logged but not stored or listed.
                            if (findDeviceNumber<this.findDeviceInfo.Length)
                            {
                                findDeviceInfo[findDeviceNumber] = pelbenixCMD.norsarioDevice.deviceInfo;
                                findDeviceInfo[findDeviceNumber].Address = new byte[5];
                                Array.Copy(pelbenixCMD.norsarioDevice.deviceInfo.Address, findDeviceInfo[findDeviceNumber].Address, 5);

                                findDeviceAddressStr = findDeviceAddressStr + jalroRio.wanisharetoall.ToHexString(pelbenixCMD.norsarioDevice.deviceInfo.Address) + ";";

                                findDeviceNumber++;
                                jalroRio.waniweb.webAddnewfindDevice(webKitBrowser1, findDeviceNumber, pelbenixCMD.norsarioDevice.deviceInfo.version.PID.ToString(), jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixCMD.norsarioDevice.deviceInfo.version.FWVersion), pelbenixCMD.norsarioDevice.deviceInfo.Name, pelbenixCMD.norsarioDevice.deviceInfo.batery, pelbenixCMD.norsarioDevice.deviceInfo.Address);
                             
                            }
                        }
                        // Chaining: each result triggers the next request, so devices keep being
                        // reported until wanistopFindDevice stops the timer and clears pending
                        // commands.
                        pelbenixCMD.norsarioDevice.norsarioDevice_find(0, findrng);
                    }
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.UPDATE_NAME_EVENT:
                    System.Console.WriteLine(get_languageText("Device name has been updated")+":" + pelbenixCMD.norsarioDevice.deviceInfo.Name);
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.DEVICE_ALL_BAR_EVENT:
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.web_findbar_performStep(webKitBrowser1);
                    }
                    else
                    {
                        this.progressBarUpdate.PerformStep();
                    }
                    break;

                // The full device read is complete. Array.Copy gives the form its own copies of
                // every table, so edits from the page change only these arrays until
                // save_newkeysinfo compares them with the device-side copies; the page then opens
                // the device page for this PID.
                case (int)pelbenix.norsarioDevice.EVENTCODE.GET_DEVICE_ALL_EVENT:
                    deviceloaded_flag = true;
                    this.devicestate_data = pelbenixCMD.norsarioDevice.workState.out_data();
                    Array.Copy(pelbenixCMD.norsarioDevice.sys_mode_dpiData, sys_mode_dpiData, sys_mode_dpiData.Length);
                    Array.Copy(pelbenixCMD.norsarioDevice.sensordpi_table, sensordpi_table, sensordpi_table.Length);
                    Array.Copy(pelbenixCMD.norsarioDevice.windowkeyboard_table, windowkeyboard_table, windowkeyboard_table.Length);
                    Array.Copy(pelbenixCMD.norsarioDevice.applekeyboard_table, applekeyboard_table, applekeyboard_table.Length);
                    Array.Copy(pelbenixCMD.norsarioDevice.androidkeyboard_table, androidkeyboard_table, androidkeyboard_table.Length);
                    Array.Copy(pelbenixCMD.norsarioDevice.specialkeys_table, specialkeys_table, specialkeys_table.Length);
                    System.Console.WriteLine(get_languageText("Finish to read device info"));
                    
                    jalroRio.waniweb.webopen_devicepage(webKitBrowser1, pelbenixCMD.norsarioDevice.deviceInfo.version.PID);
                    break;

                // Steps the page's device loading bar once per chunk read during
                // norsarioDevice_readall.
                case (int)pelbenix.norsarioDevice.EVENTCODE.LOADERBAR_UPDATESTEP_EVENT:
                    jalroRio.waniweb.webbar_devicebar_performStep(webKitBrowser1);
                    break;

                // The device entered its update mode; the page or the local labels switch to the
                // updating state.
                case (int)pelbenix.norsarioDevice.EVENTCODE.DFU_UPDATE_START://jump to boot mode success
                    System.Console.WriteLine(get_languageText("Start to update the Device firmware"));
               
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.web_startDeviceOTA(webKitBrowser1, firmwareupdateInfo.newFWversion);
                    }
                    else
                    {
                        this.labelUpdatefinish.Text = "Updating...";
                        this.buttonUpdate.Text = "Re-start";
                    }
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.DFU_WAITFORDEVICERESET:
                    System.Console.WriteLine("wait for device reset");
                    break;
                // Device firmware update done: the page shows the new version, or the local panel
                // returns to Start and shows Finish.
                case (int)pelbenix.norsarioDevice.EVENTCODE.DFU_UPDATE_SUCCESS:
                    System.Console.WriteLine(get_languageText("Device firmware update finish"));
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.web_deviceUpdatefinish(webKitBrowser1, firmwareupdateInfo.newFWversion);
                    }
                    else
                    {
                        this.buttonUpdate.Text = "Start";
                        this.labelUpdatefinish.Text = "Finish";
                    }
                   
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.DFU_STED_EVENT:
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.webbar_devicebar_performStep(webKitBrowser1);
                    }
                    else
                    {
                        this.progressBarUpdate.PerformStep();
                      
                    }
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.DFU_STED_END_EVENT:
                    if (updatefromFile == true)
                    {
                        this.progressBarUpdate.Value = this.progressBarUpdate.Maximum;
                    }
                    break;
                // The hex file does not match the device; the page shows device tooltip 3.
                case (int)pelbenix.norsarioDevice.EVENTCODE.HEXFILE_ID_ERROR:
                    {
                        jalroRio.waniweb.web_deviceUpdatetooltrip(webKitBrowser1, 3);
                        break;
                    }
                // A device command timed out; during a search the find request is sent again so
                // the search does not stall.
                case (int)pelbenix.norsarioDevice.EVENTCODE.CMD_TIME_OUT:
                    System.Console.WriteLine(get_languageText("Device cmd time out"));
                    if (working_state == WORKING_STATE.ON_DEVICE_FIND)
                    {
                        pelbenixCMD.norsarioDevice.norsarioDevice_find(0, findrng);
                    }
                    break;
                // A chunk was written and verified; run_tableupdateDevice(true) commits it to the
                // device-side copy and sends the next one.
                case (int)pelbenix.norsarioDevice.EVENTCODE.FLASH_CRC_RIGHT:
                    System.Console.WriteLine("FLASH_CRC_RIGHT");
                    run_tableupdateDevice(true);
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.FLASH_CRC_WRONG:
                    System.Console.WriteLine("FLASH_CRC_WRONG");
                    System.Console.WriteLine(get_languageText("Data update crc wrong"));
                    // With false the finished chunk is not committed and Min does not move, so the
                    // same chunk is computed and sent again.
                    run_tableupdateDevice(false);
                    break;
                // Work-state and DPI writes confirm through their own events and continue the same
                // chain as a good CRC.
                case (int)pelbenix.norsarioDevice.EVENTCODE.WORKSTATE_UPDATE_EVENT:
                    run_tableupdateDevice(true);
                    break;
                case (int)pelbenix.norsarioDevice.EVENTCODE.DPI_UPDATE_EVENT:
                    run_tableupdateDevice(true);
                    break;
                default:
                    break;
            }
        }
        
        private void findDeviceFlush(object obj)
        {
        }
    
        /// <summary>
        /// Starts a device search on the normal interface: pending commands are cleared, new random
        /// bytes are drawn (Random.Next(0, 255) yields 0 to 254), the found list is emptied, the
        /// first request is sent and the 2000 ms repeat timer is started.
        /// </summary>
        private void wanistartfindDevice()
        {
            if (!pelbenix_onFlag) return;
           
            // Clearing pending commands first keeps earlier queued requests from interleaving with
            // the search.
            pelbenixCMD.clear_usbCMD_Request();
            devicefind_flag = false;
            Random findrngrandom = new Random();
            
            for (int i = 0; i < 5; i++)
            {
                findrng[i] = (byte)findrngrandom.Next(0, 255);
            }
            findDeviceNumber = 0;
            findDeviceAddressStr = "";
            pelbenixCMD.norsarioDevice.norsarioDevice_find(0, findrng);
            finddeviceTimer_start(2000);
        }
        /// <summary>
        /// Stops the repeat timer and clears pending commands; the chained requests end once no
        /// command is outstanding.
        /// </summary>
        private void wanistopFindDevice()
        {
            if (!pelbenix_onFlag) return;
            finddeviceTimer_stop();
            pelbenixCMD.clear_usbCMD_Request();
        }
       

        /// <summary>
        /// Stops the search, then finds the stored device whose hex address equals address_str,
        /// makes it the current device and reads all its tables, which ends in
        /// GET_DEVICE_ALL_EVENT. A device not marked active only raises a message box; the read
        /// still goes ahead.
        /// </summary>
        private void start_downloaddevice(int selindex,string address_str)
        {
            wanistopFindDevice();

           
            // Addresses are unique in the list because FIND_DEVICE_EVENT skips duplicates, so at
            // most one entry matches.
            for(int i=0;i< findDeviceNumber;i++)
            {                
                if (jalroRio.wanisharetoall.ToHexString(findDeviceInfo[i].Address) == address_str)
                {
                    selectDeviceInfo = findDeviceInfo[i];
                    pelbenixCMD.norsarioDevice.deviceInfo = selectDeviceInfo;
                    if (selectDeviceInfo.actived == 0)
                    {
                        MessageBox.Show(get_languageText("Device is not actived"));
                    }
                    deviceloaded_flag = false;
                    pelbenixCMD.norsarioDevice.norsarioDevice_readall();
                }
            }
        }

       
        /// <summary>
        /// Removes rows one at a time from the top, as many times as there were rows when it
        /// started.
        /// </summary>
        private void dataGridView_clearRows(ref DataGridView dview)
        {
            if (dview.Rows.Count > 0)
            {
                int rows_number = dview.Rows.Count;
               
                for (int i = 0; i < rows_number; i++)
                {
                    dview.Rows.RemoveAt(0);
                }
            }
        }
       

        /// <summary>
        /// One step of the table write chain. With senddoneFlag true, the chunk just sent is copied
        /// into the matching norsarioDevice table and Min moves past it; then the first table, in
        /// order 0 to 6, whose Min is still at or below Max gets its next chunk sent. When all
        /// ranges are done the device is told, the state reset and the page told the update
        /// finished.
        /// </summary>
        private void run_tableupdateDevice(bool senddoneFlag)
        {
            
            // Every completion event calls this; outside a write sequence it does nothing.
            if (this.tableupdateFlag)
            {
                // Committing to norsarioDevice's copy keeps it equal to what the device now holds,
                // so the next save_newkeysinfo sees only new edits.
                if (senddoneFlag)
                {
                    uint flashAddress_start = 0;
                    // Rounds down to a 1024-byte boundary: the value is widened to 64 bits, the
                    // mask clears the low 10 bits and the result is cast back, so 0x410 becomes
                    // 0x400.
                    flashAddress_start = (uint)(tableupdateaddressMin[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    // Each index commits to its own table; 4 and 5 copy whole buffers, as their
                    // chunks are whole buffers too.
                    switch (tableupdateindex)
                    {
                        case 0:
                            Array.Copy(tableupdateData, 0, pelbenixCMD.norsarioDevice.windowkeyboard_table, flashAddress_start, tableupdateLentgh);
                            break;
                        case 1:
                            Array.Copy(tableupdateData, 0, pelbenixCMD.norsarioDevice.applekeyboard_table, flashAddress_start, tableupdateLentgh);
                            break;
                        case 2:
                            Array.Copy(tableupdateData, 0, pelbenixCMD.norsarioDevice.androidkeyboard_table, flashAddress_start, tableupdateLentgh);
                            break;
                        case 3:
                            Array.Copy(tableupdateData, 0, pelbenixCMD.norsarioDevice.specialkeys_table, flashAddress_start, tableupdateLentgh);
                            break;
                        case 4:
                            Array.Copy(this.sys_mode_dpiData,pelbenixCMD.norsarioDevice.sys_mode_dpiData, sys_mode_dpiData.Length);
                            break;
                        case 5:
                            pelbenixCMD.norsarioDevice.workState.get_data(this.devicestate_data);
                            break;
                        case 6:
                            Array.Copy(tableupdateData, 0, pelbenixCMD.norsarioDevice.sensordpi_table, flashAddress_start, tableupdateLentgh);
                            break;
                        default:
                            break;
                    }
                    // Min advances from its unrounded value by the chunk length; the next pass
                    // rounds it down again. With Min 0x410 and a 2048-byte chunk, Min becomes
                    // 0xC10.
                    tableupdateaddressMin[tableupdateindex] += tableupdateLentgh;
                }
                // Tables go strictly in index order and each pass sends a single chunk, so a table
                // is finished before the next begins.
                if (tableupdateaddressMin[0] <= tableupdateaddressMax[0])
                {
                    tableupdateindex = 0;
                    uint address_start=(uint)(tableupdateaddressMin[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    uint address_end = (uint)(tableupdateaddressMax[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    // Length covers whole 1024-byte blocks from the block holding Min to the block
                    // holding Max. Example: Min 0x410, Max 0x90F gives start 0x400, end 0x800 and
                    // 1024 + 0x400 = 2048 bytes, written at 0x32800 + 0x400; the commit then moves
                    // Min to 0xC10, past Max.
                    tableupdateLentgh = (uint)(1*1024 + address_end - address_start);
                    
                    // Longer ranges are split: Min 0 and Max 0xBFF would need 3072 bytes, so 2048
                    // go first and the last 1024 bytes go on the next pass.
                    if(tableupdateLentgh>tableupdateData.Length)
                    {
                        tableupdateLentgh = (uint)tableupdateData.Length;
                    }
                    // The chunk comes from the local edited table at the rounded offset and goes
                    // to the same offset above the table's flash base.
                    Array.Copy(windowkeyboard_table, address_start, tableupdateData, 0, tableupdateLentgh);
                    // The two true flags are passed on every table chunk; their meaning lies in
                    // norsarioDevie_updateTable.
                    pelbenixCMD.norsarioDevice.norsarioDevie_updateTable(ref tableupdateData, FIFO_STARTADDRESS, WINDOWTABLE_STARTADDRESS +address_start, (int)tableupdateLentgh, true, true);
                }
                else if (tableupdateaddressMin[1] <= tableupdateaddressMax[1])
                {
                    tableupdateindex = 1;
                    uint address_start = (uint)(tableupdateaddressMin[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    uint address_end = (uint)(tableupdateaddressMax[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    tableupdateLentgh = (uint)(1 * 1024 + address_end - address_start);
                    if (tableupdateLentgh > tableupdateData.Length)
                    {
                        tableupdateLentgh = (uint)tableupdateData.Length;
                    }
                    Array.Copy(applekeyboard_table, address_start, tableupdateData, 0, tableupdateLentgh);
                    // Apple table sits 0xC00 above the windows table, so its offset is added to
                    // 0x33400.
                    pelbenixCMD.norsarioDevice.norsarioDevie_updateTable(ref tableupdateData, FIFO_STARTADDRESS, WINDOWTABLE_STARTADDRESS + 0xC00 + address_start, (int)tableupdateLentgh, true, true);
                }
                else if (tableupdateaddressMin[2] <= tableupdateaddressMax[2])
                {
                    tableupdateindex = 2;
                    uint address_start = (uint)(tableupdateaddressMin[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    uint address_end = (uint)(tableupdateaddressMax[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    tableupdateLentgh = (uint)(1 * 1024 + address_end - address_start);
                    if (tableupdateLentgh > tableupdateData.Length)
                    {
                        tableupdateLentgh = (uint)tableupdateData.Length;
                    }
                    Array.Copy(androidkeyboard_table, address_start, tableupdateData, 0, tableupdateLentgh);
                    // Android table sits two 0xC00 steps up, at 0x34000.
                    pelbenixCMD.norsarioDevice.norsarioDevie_updateTable(ref tableupdateData, FIFO_STARTADDRESS, WINDOWTABLE_STARTADDRESS + 0xC00 + 0xC00 + address_start, (int)tableupdateLentgh, true, true);
                }
                else if (tableupdateaddressMin[3] <= tableupdateaddressMax[3])
                {
                    tableupdateindex = 3;
                    uint address_start = (uint)(tableupdateaddressMin[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    uint address_end = (uint)(tableupdateaddressMax[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    tableupdateLentgh = (uint)(1 * 1024 + address_end - address_start);
                    if (tableupdateLentgh > tableupdateData.Length)
                    {
                        tableupdateLentgh = (uint)tableupdateData.Length;
                    }
                    Array.Copy(specialkeys_table, address_start, tableupdateData, 0, tableupdateLentgh);
                    // Special-key table sits three 0xC00 steps up, at 0x34C00.
                    pelbenixCMD.norsarioDevice.norsarioDevie_updateTable(ref tableupdateData, FIFO_STARTADDRESS, WINDOWTABLE_STARTADDRESS + 0xC00 + 0xC00 + 0xC00 + address_start, (int)tableupdateLentgh, true, true);
                }
                else if (tableupdateaddressMin[4] <= tableupdateaddressMax[4])
                {
                    tableupdateindex = 4;
                    int dpisize=sys_mode_dpiData.Length;
                    tableupdateLentgh = (uint)dpisize;
                    // The whole sys-mode/DPI buffer is sent; DPI_UPDATE_EVENT then commits it, and
                    // Min moves from 0 to the buffer length, past Max.
                    pelbenixCMD.norsarioDevice.norsarioDevice_dpiUpdate(sys_mode_dpiData);
                }
                else if (tableupdateaddressMin[5] <= tableupdateaddressMax[5])
                {
                    tableupdateindex = 5;
                    int dpisize = devicestate_data.Length;
                    tableupdateLentgh =(uint)dpisize;
                    // The whole state buffer is sent; WORKSTATE_UPDATE_EVENT commits it through
                    // workState.get_data.
                    pelbenixCMD.norsarioDevice.norsarioDevice_workStateUpdate(devicestate_data);
                }
                else
                    if (tableupdateaddressMin[6] <= tableupdateaddressMax[6])
                {
                    tableupdateindex = 6;
                    uint address_start = (uint)(tableupdateaddressMin[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    uint address_end = (uint)(tableupdateaddressMax[tableupdateindex] & 0xFFFFFFFFFFFFFC00);
                    tableupdateLentgh = (uint)(1 * 1024 + address_end - address_start);
                    if (tableupdateLentgh > tableupdateData.Length)
                    {
                        tableupdateLentgh = (uint)tableupdateData.Length;
                    }
                    Array.Copy(sensordpi_table, address_start, tableupdateData, 0, tableupdateLentgh);
                    // Sensor DPI chunks go to their own flash base instead of the key-table area.
                    pelbenixCMD.norsarioDevice.norsarioDevie_updateTable(ref tableupdateData, FIFO_STARTADDRESS, SENSOR_DPI_TABLE_ADDRESS + address_start, (int)tableupdateLentgh, true, true);
                }
                else
                {                  
                    // Nothing left to send: the device is told the sequence ended, the chunk state
                    // resets, and the flag clears so later completion events are ignored.
                    pelbenixCMD.norsarioDevice.clear_wanidevicedisclose();
                    tableupdateindex = 0;
                    tableupdateLentgh = 0;
                    tableupdateFlag = false;
                    jalroRio.waniweb.websend_finishUpdateData(webKitBrowser1);
                }
            }
        }

        private void FormKeycodePairingApp_SizeChanged(object sender, EventArgs e)
        {
            window_resize();
        }

        /// <summary>
        /// Saves all local tables and the current device info as a new .wcfg in the product's
        /// cfgfile folder. An existing name is refused with page message 1; otherwise the file is
        /// written and listed on the page as number cfgfile_number + 1.
        /// </summary>
        private void cfg_savecurrent(string filename)
        {
            string cfgfilepath = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID);
            cfgfilepath = cfgfilepath + "\\cfgfile";
            if (!Directory.Exists(cfgfilepath))//1、判断目标目录是否存在
            {
                Directory.CreateDirectory(cfgfilepath); //2、创建目标目录
            }
            // File names come from the page without an extension; ".wcfg" is added here and in
            // every other config-file helper.
            if (File.Exists(cfgfilepath + "\\" + filename + ".wcfg"))
            {
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 1);//1-注意！文件名已经存在
                return;
            }
            wanifile.savecfgFile(cfgfilepath + "\\" + filename + ".wcfg", pelbenixCMD.norsarioDevice.deviceInfo, sys_mode_dpiData, ref windowkeyboard_table, ref applekeyboard_table, ref androidkeyboard_table, ref specialkeys_table, ref sensordpi_table,ref devicestate_data);
            jalroRio.waniweb.web_addcfgfileintoList(webKitBrowser1,cfgfile_number+1, filename);
            cfgfile_number++;
        }
        /// <summary>
        /// Lists the product's .wcfg files on the page. Files that fail the MD5 check against the
        /// device pid are skipped, as are names containing "NORSARIO-CFG-P"; the count restarts at
        /// 0 only when at least one file exists, and a missing folder leaves the page list and
        /// count as they were.
        /// </summary>
        private void list_webconfigurFile()
        {
            int filenumber = 0;
            string cfgfilepath = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID) + "\\cfgfile";
            if (Directory.Exists(cfgfilepath))
            {
                string[] files = Directory.GetFiles(cfgfilepath, "*.wcfg");
                foreach (string file in files)
                {
                    filenumber++;
                }
                filenumber = files.Length;
                if (filenumber > 0)
                {
                    cfg_file = new string[filenumber, 3];
                    System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(cfgfilepath);
                    cfgfile_number = 0;
                    foreach (System.IO.FileInfo f in dir.GetFiles("*.wcfg"))
                    {
                        // Checked before reading the header, so only files bound to this device's
                        // pid are read further.
                        if(wanifile.check_cfgfileMD5(f.FullName, pelbenixCMD.norsarioDevice.deviceInfo.version.pid)==false)
                        {
                            continue;
                        }
                        // Header fields are read little-endian at offsets 1, 3, 7 and 9 of the
                        // version block, which must be at least 11 bytes long.
                        byte[] file_version = wanifile.readVersion(f.FullName);
                        UInt16 length = BitConverter.ToUInt16(file_version, 1);
                        UInt32 pid = BitConverter.ToUInt32(file_version, 3);
                        UInt16 vid = BitConverter.ToUInt16(file_version, 7);
                        UInt16 fversion = BitConverter.ToUInt16(file_version, 9);
                        // Drops the five characters of ".wcfg" so the page sees the bare name.
                        string filename = f.Name.Substring(0,f.Name.Length-5);
                        if(filename.IndexOf("NORSARIO-CFG-P")<0)
                        {
                            jalroRio.waniweb.web_addcfgfileintoList(webKitBrowser1,cfgfile_number+1, filename);                          
                            cfgfile_number++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a firmware file only if its name carries the product ID and its content passes
        /// the MD5 check. The low four PID bits are cleared, the name is cut after the last '\' or
        /// '/', and the text left after removing the first 12 and last 12 characters must equal "P"
        /// plus the decimal PID padded to eight digits.
        /// </summary>
        private bool check_updatefilesname(uint PID, string filefullname, string hexdata)
        {
            bool returnvalue = false;
            // Example: PID 0x12345 becomes 0x12340 = 74560, so the name's middle must read
            // "P00074560".
            uint pid = PID & 0xfffffff0;
            string filename = filefullname.Substring(filefullname.LastIndexOf('\\') + 1);
            filename = filename.Substring(filename.LastIndexOf('/') + 1);
            // Names under 32 characters are refused before the cuts below; a match needs exactly
            // 24 characters more than the "P" string, which is 33 for an eight-digit PID.
            if(filename.Length<32)
            {
                return false;
            } 
            string pid_size = "P" + pid.ToString().PadLeft(8, '0');
            if((filename.Remove(filename.Length-12).Remove(0, 12)==pid_size)&&
                jalroRio.wanisharetoall.check_fileMD5(filefullname, hexdata)==true)
            {
                returnvalue = true;
            }
            return returnvalue;
        }
        /// <summary>
        /// Renames a config file in the product folder. If the new name exists the page gets
        /// message 1 and nothing moves; if the old file is gone the page gets message 4; on success
        /// the list entry at the page's index is renamed.
        /// </summary>
        private void cfgfile_rename(int index,string filename,string newfilename)
        {
            string cfgfilepath = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID) + "\\cfgfile\\";

            string newpathname = cfgfilepath + newfilename + ".wcfg";
            if (File.Exists(newpathname))
            {
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 1);
                return;
            }
            string pathname = cfgfilepath + filename + ".wcfg";
            if (File.Exists(pathname))
            {
                File.Move(pathname, newpathname);
                jalroRio.waniweb.web_updatecfgfileinList(webKitBrowser1, index,newfilename);
            }
            else
            {
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 4);
            }
        }
        private void buttonMousecfgImport_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Copies a .wcfg picked by the user into the product folder, only if it passes the MD5
        /// check for this device's pid (message 3 otherwise); an existing file of the same name is
        /// not overwritten (message 2). The copy is listed with the next number.
        /// </summary>
        private void cfgfile_import()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "*.wcfg | *.wcfg";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string pathname = ofd.FileName;
                if (wanifile.check_cfgfileMD5(pathname, pelbenixCMD.norsarioDevice.deviceInfo.version.pid))
                {
                    string pname = Path.GetFileName(pathname);
                    string targetname = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID) + "\\cfgfile\\" + pname;
                    if (File.Exists(targetname))
                    {
                        jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 2);
                        return;
                    }
                    File.Copy(pathname, targetname);
                    string filename = pname;
                    // Strips the five characters of ".wcfg"; a picked file is assumed to end in
                    // that extension through the dialog filter.
                    filename = filename.Substring(0, filename.Length - 5);
                    jalroRio.waniweb.web_addcfgfileintoList(webKitBrowser1, cfgfile_number + 1, filename);
                    cfgfile_number++;
                }
                else
                {
                    jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 3);
                }
            }
        }
        /// <summary>
        /// Copies a stored config file to a place the user picks; page message 7 on success, 4 if
        /// the stored file is missing, 8 if the dialog is cancelled.
        /// </summary>
        private void cfgfile_export(string filename)
        {
           string cfgfilepath = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID) + "\\cfgfile\\" + filename + ".wcfg";
            SaveFileDialog sfd = new SaveFileDialog();            
            sfd.Filter = "*.wcfg | *.wcfg";
            sfd.FileName = filename + ".wcfg";
           
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                
                System.Console.WriteLine("{0}", sfd.FileName);
                if (File.Exists(cfgfilepath))
                {
                    // An existing target is deleted first because File.Copy without overwrite
                    // throws when the target exists.
                    if (File.Exists(sfd.FileName))
                    {
                        File.Delete(sfd.FileName);
                    }
                    File.Copy(cfgfilepath, sfd.FileName);
                    jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 7);
                }
                else
                {
                    jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 4);
                }
            }
            else
            {
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 8);
            }
        }
        private void buttonMousecfgExport_Click(object sender, EventArgs e)
        {
        }

        private void buttonMouseCfgUsed_Click(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Builds the stored file's path and loads it into the device.
        /// </summary>
        private void cfgfile_upload(string filename)
        {
            string cfgfilepath = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID);
            cfgfilepath = cfgfilepath + "\\cfgfile\\" + filename + ".wcfg";
            cfgfile_upload_start(cfgfilepath);

        }

        /// <summary>
        /// Loads a .wcfg into the local tables and writes the changes to the device. The file must
        /// exist (message 4), pass the MD5 check for this pid and be read with result 0 (message 3
        /// otherwise).
        /// </summary>
        private void cfgfile_upload_start(string fullfilename)
        {
            if (File.Exists(fullfilename))
            {
                if (wanifile.check_cfgfileMD5(fullfilename, pelbenixCMD.norsarioDevice.deviceInfo.version.pid))
                {
                    // readcfgFile fills the local tables by ref; the device-side copies stay as
                    // they were, which gives save_newkeysinfo its differences.
                    if (wanifile.readcfgFile(fullfilename, pelbenixCMD.norsarioDevice.deviceInfo, ref sys_mode_dpiData, ref windowkeyboard_table, ref applekeyboard_table, ref androidkeyboard_table, ref specialkeys_table, ref sensordpi_table, ref devicestate_data, 0)==0)
                    {
                        // Compares and writes only the bytes the file changed; an identical file
                        // ends in page message 6.
                        save_newkeysinfo();
                        jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                    }
                    else {
                        jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 3);
                    }                    
                }
                else
                {
                    jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 3);
                }
            }
            else
            {
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 4);
            }
        }

        /// <summary>
        /// Deletes a stored config file; page message 5 on success, 4 if it was not found.
        /// </summary>
        private void cfgfile_delete(string filename)
        {
            string cfgfilepath = jalroRio.wanisharetoall.get_productWorkingpath(pelbenixCMD.norsarioDevice.deviceInfo.version.PID);
            cfgfilepath = cfgfilepath + "\\cfgfile\\" + filename + ".wcfg";
            if (File.Exists(cfgfilepath))
            {
                File.Delete(cfgfilepath);
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 5);
            }
            else
            {
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 4);
            }
        }
        /// <summary>
        /// Fixes column widths to their content size: AllCells measures each column, Fill is
        /// switched on, then the measured widths are set back. col must not exceed the number of
        /// columns.
        /// </summary>
        private void set_datagridviewAutosize(ref DataGridView view, int col)
        {
            int[] wide = new int[col];
            view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells; //根据内容计算出列表的宽度 
            for (int i = 0; i < col; i++)     //保存自动计算出的列宽 
            {
                wide[i] = view.Columns[i].Width;
            }
            view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;    //列表宽度设置为自动适应
            for (int i = 0; i < col; i++)    //将自动计算出的宽度设置为固定值 
            {
                view.Columns[i].Width = wide[i];
            }
        }

        /// <summary>
        /// Clears pending commands while the normal interface is still connected, then drops both
        /// connect flags so late data events are ignored during shutdown.
        /// </summary>
        private void FormKeycodePairingApp_FormClosing(object sender, FormClosingEventArgs e)
        {
            
            if(pelbenix_onFlag)
            {
                pelbenixCMD.clear_usbCMD_Request();
            }
            pelbenix_onFlag = false;
            dfuusb_onFlag = false;
        }
        /// <summary>
        /// Validates a USB firmware file and sizes the progress bar before starting; type 2 skips
        /// these checks and goes straight to the start. Any failed check reports a file error to
        /// the page, or to the local panel with a message box, and returns.
        /// </summary>
        private void start_firmwareUpdate(int type, string hexfilename)
        {
            
            // The name check repeats the one done on download, using the shortened name; swapping
            // ".txt" for ".wch" keeps the length, so the 12-character cuts still land on the same
            // characters.
            if (type == 1)
            {
                if(check_updatefilesname(firmwareupdateInfo.PID,firmwareupdateInfo.filename,firmwareupdateInfo.hexstring)==false)
                {
                    if(updatefromFile==false)
                    {
                        jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
                    }
                    else
                    {
                        buttonUpdate.Text = "Start";                     
                        this.labelUpdatefinish.Text = "File Error";
                        System.Windows.Forms.MessageBox.Show(get_languageText("The Firmware file is invalid"));
                    }
                    return;
                }
                bool fileright = false;
                // The TI PID uses the TI page size and counts the bar in 1 KB units (flash_highAdd
                // >> 10); other PIDs count in 512-byte units (>> 9). A top address of 0x20000
                // gives 128 or 256 steps.
                if (firmwareupdateInfo.PID == pelbenixDFU.TI_USB_PID)
                {
                    fileright = pelbenixCMD.wanihexfile.is_hexfileValid(firmwareupdateInfo.filename, firmwareupdateInfo.hexstring, pelbenix.pelbenixDFU.TIFLASH_PAGE_SIZE, 32*1024);
                    if(updatefromFile == false)
                    {
                        // wanihexfile is the same object as pelbenixCMD.wanihexfile, so
                        // flash_highAdd is the one just set by is_hexfileValid.
                        jalroRio.waniweb.webbarinit((int)(wanihexfile.flash_highAdd>>10));
                    }
                    else
                    {
                        this.progressBarUpdate.Maximum = (int)(wanihexfile.flash_highAdd >> 10);
                    }
                }
                else
                {
                    // Both checks cap the file at 32 * 1024 bytes.
                    fileright = pelbenixCMD.wanihexfile.is_hexfileValid(firmwareupdateInfo.filename, firmwareupdateInfo.hexstring, pelbenix.pelbenixDFU.FLASH_PAGE_SIZE, 32*1024);
                    if (updatefromFile == false)
                    {
                        jalroRio.waniweb.webbarinit((int)(wanihexfile.flash_highAdd >> 9));
                    }
                    else
                    {
                        this.progressBarUpdate.Maximum = (int)(wanihexfile.flash_highAdd >> 9);
                    }
                }
                if (fileright == false)
                {
                    if(updatefromFile==false)
                    {
                        jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
                    }
                    else
                    {
                        buttonUpdate.Text = "Start";
                        this.labelUpdatefinish.Text = "File Error";
                        System.Windows.Forms.MessageBox.Show(get_languageText("The Firmware file is invalid"));
                    }
                    return;
                }
            }
            // Reached only when type 1 passed both checks, or for any other type.
            startFirmwareUpdate_delegate(type, hexfilename);
        }

        delegate void startFirmwareUpdateClient(object obj);
        /// <summary>
        /// Stores the type in the field; the struct then goes through Invoke boxed as an object,
        /// but the worker reads the type from the field itself.
        /// </summary>
        private void startFirmwareUpdate_delegate(int type, string hexfilename)
        {
            firmwareupdateInfo.updatetype = type;
            startFirmwareUpdatestart(firmwareupdateInfo);
        }
        
        /// <summary>
        /// Starts the update on the UI thread. Type 1 with the DFU interface present loads the file
        /// and starts the 200 ms watchdog; with only the normal interface it asks the dongle to
        /// switch to DFU and marks start_dfu_flag so GET_USB_NAME_EVENT restarts this once the DFU
        /// interface appears. Type 2 builds the LED table and starts the device update.
        /// </summary>
        private void startFirmwareUpdatestart(object obj)
        {
            if (this.InvokeRequired)
            {
                startFirmwareUpdateClient myupdate = new startFirmwareUpdateClient(startFirmwareUpdatestart);
                this.Invoke(myupdate, new object[] { obj });//跨线程调用此控件;
            }
            else
            {
                // Read again from the field, so a type changed between call and marshal is the one
                // acted on.
                int updatetype = firmwareupdateInfo.updatetype;
                switch(updatetype)
                {
                    case 1:
                        {
                            // The DFU interface wins when both are connected.
                            if (dfuusb_onFlag)
                            {
                                start_dfu_flag = true;
                                if (updatefromFile == false)
                                {
                                    jalroRio.waniweb.web_startusbOTA(webKitBrowser1, firmwareupdateInfo.newFWversion);
                                }

                                pelbenixDFU.load_usbdfuhexfile(firmwareupdateInfo.filename, firmwareupdateInfo.hexstring);
                                pelbenixDFU.start_dfu();
                                // The watchdog starts counting silence from here;
                                // usbDongle_Datareceive resets it on each packet.
                                dfuTimer_start(200);
                            }
                            else if (pelbenix_onFlag)
                            {
                                // Only the switch request is sent now; the download itself starts
                                // from GET_USB_NAME_EVENT of the DFU interface.
                                pelbenixCMD.start_usb_DFU_Request(pelbenixCMD.usb_id, 1);
                                start_dfu_flag = true;
                                if (updatefromFile == false)
                                {
                                    jalroRio.waniweb.web_usbUpdatetooltrip(webKitBrowser1, 1);
                                    
                                }
                            }
                            break;
                        }
                    case 2:
                        {
                            // The LED table stays at its default unless the stored string has
                            // exactly nine ';' fields: four bytes followed by five UInt16 values,
                            // as in "1;1;31;1;500;50;100;0;0".
                            pelbenix.norsarioDevice.dfu_ledTable_t ledtable;
                            ledtable = new pelbenix.norsarioDevice.dfu_ledTable_t();
                            byte[] workingstate = new byte[5] ;
                            workingstate[0] = 0x28;
                            workingstate[1] = 0xc4;
                            workingstate[2] = 0x48;
                            workingstate[3] = 0x83;
                            workingstate[4] = 0xe2;
                            // Split on a null ledtable throws, so every path that reaches type 2
                            // sets the string first.
                            string[] arystr = firmwareupdateInfo.ledtable.Split(';');
                            if (arystr.Length == 9)
                            {
                                ledtable.setledTable(byte.Parse(arystr[0]), byte.Parse(arystr[1]), byte.Parse(arystr[2]), byte.Parse(arystr[3]),
                                    UInt16.Parse(arystr[4]), UInt16.Parse(arystr[5]), UInt16.Parse(arystr[6]), UInt16.Parse(arystr[7]), UInt16.Parse(arystr[8]));
                            }
                            // Without a chosen device the request goes out with the fixed state
                            // bytes above and the user is told to power the device up near the
                            // USB; with one, it goes to the chosen device's address.
                            if (devicefind_flag == false)
                            {
                                if (updatefromFile == false)
                                {
                                    jalroRio.waniweb.web_deviceUpdatetooltrip(webKitBrowser1, 1);
                                }
                                // Both calls pass the same 256 KB limit and the file name only;
                                // the text stays in firmwareupdateInfo for dfu_start_event.
                                pelbenixCMD.norsarioDevice.start_deviceDFU(workingstate, ledtable, firmwareupdateInfo.filename, 256 * 1024, true);
                                System.Console.WriteLine(get_languageText("Update mode has started，repower you device close with USB"));
                            }
                            else
                            {                               
                                pelbenixCMD.norsarioDevice.start_deviceDFU(selectDeviceInfo.Address, ledtable, firmwareupdateInfo.filename, 256 * 1024, true);
                            }
                            break;
                        }
                    default:
                        break;

                }                
            }
        }

        /// <summary>
        /// The pair mode is the constant "0".
        /// </summary>
        private string get_USBpairmode()
        {

            return "0";
        }
        
        /// <summary>
        /// Starts a USB firmware update requested by the page: the search stops, the update state
        /// resets, the PID and current version are taken from the connected interface, the file is
        /// fetched over HTTP and checked, and start_firmwareUpdate(1) takes over. A failed check
        /// empties the name, so the page gets a file error.
        /// </summary>
        private void start_usbupdateFW(string url,string size,string formlabeltext,string newFWvesion,string ledtable)
        {
            wanistopFindDevice();
            firmwareupdateInfo.PID = 0;
            firmwareupdateInfo.PID2 = 0;
            firmwareupdateInfo.filename = "";
            firmwareupdateInfo.filename2 = "";
            firmwareupdateInfo.hexstring = "";
            firmwareupdateInfo.hexstring2 = "";
            // The DFU interface, when present, supplies the PID; otherwise the normal interface
            // does.
            if (dfuusb_onFlag)
            {
                firmwareupdateInfo.PID = pelbenixDFU.usbInfo.version.PID;
                firmwareupdateInfo.FWversion = pelbenixDFU.usbInfo.version.FWVersion;
            }
            else
            {
                firmwareupdateInfo.PID = pelbenixCMD.usbInfo.version.PID;
                firmwareupdateInfo.FWversion = pelbenixCMD.usbInfo.version.FWVersion;
            }
            if (dfuusb_onFlag)
            {
                firmwareupdateInfo.PID = pelbenixDFU.usbInfo.version.PID;
                firmwareupdateInfo.FWversion = pelbenixDFU.usbInfo.version.FWVersion;
            }
            // New version and LED table are kept for the page messages and the device path.
            firmwareupdateInfo.newFWversion = newFWvesion;
            firmwareupdateInfo.ledtable = ledtable;
            firmwareupdateInfo.filename = url;
            if (firmwareupdateInfo.filename != "")
            {
                // The text body is downloaded now; get_webfile returns "" on a failed request,
                // which the MD5 check then has to pass or reject.
                firmwareupdateInfo.hexstring = this.get_webfile(firmwareupdateInfo.filename);
                // A rejected file clears the name and sets PID to 0xffffffff, so later PID
                // comparisons cannot match.
                if(check_updatefilesname(firmwareupdateInfo.PID, firmwareupdateInfo.filename, firmwareupdateInfo.hexstring) ==false)
                {
                    firmwareupdateInfo.filename = "";
                    firmwareupdateInfo.PID = 0xffffffff;
                }
                else
                {
                    // Keeps the part after the last '/' and turns ".txt" or ".zip" into ".wch": a
                    // URL ending "fw/A.txt" is stored as "A.wch".
                    firmwareupdateInfo.filename = firmwareupdateInfo.filename.Substring(firmwareupdateInfo.filename.LastIndexOf("/") + 1);
                    firmwareupdateInfo.filename = firmwareupdateInfo.filename.Replace(".txt", ".wch");
                    firmwareupdateInfo.filename = firmwareupdateInfo.filename.Replace(".zip", ".wch");
                }
            }            
            // An empty name here means no URL or a rejected file.
            if (firmwareupdateInfo.filename == "")
            {
                jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
                return;
            }
            start_firmwareUpdate(1, firmwareupdateInfo.filename);
        }

        /// <summary>
        /// Starts a device update from the page. A single URL with a single PID sets up one file; a
        /// URL and PID that both contain ';' set up two, the second for PID2. A mix of the two
        /// forms sets up none and ends in a file error. Each file is fetched and checked; a bad
        /// second file is dropped alone while the first still runs.
        /// </summary>
        private void start_deviceupdateFW(string url, string size, string formlabeltext, string newFWvesion, string ledtable,string PID)
        {
            wanistopFindDevice();

            // 0xffffffff marks an unset PID, so dfu_start_event cannot match a file that is not
            // loaded.
            firmwareupdateInfo.PID = 0xffffffff;
            firmwareupdateInfo.PID2 = 0xffffffff;
            firmwareupdateInfo.filename = "";
            firmwareupdateInfo.filename2 = "";
            firmwareupdateInfo.hexstring = "";
            firmwareupdateInfo.hexstring2 = "";

            // PIDs are parsed as decimal text; a ';' at index 0 satisfies neither test, as IndexOf
            // returns 0.
            if (url.IndexOf(';') < 0 && PID.IndexOf(";") < 0)
            {
                firmwareupdateInfo.PID = UInt32.Parse(PID);
                firmwareupdateInfo.FWversion = pelbenixCMD.norsarioDevice.deviceInfo.version.FWVersion;
                firmwareupdateInfo.newFWversion = newFWvesion;
                firmwareupdateInfo.ledtable = ledtable;
                firmwareupdateInfo.filename = url;
            }
            // Only the first two entries of each list are used.
            if (url.IndexOf(';') > 0 && PID.IndexOf(";") > 0)
            {
                string[] ary = url.Split(';');
                string[] pid_ary = PID.Split(';');                
                firmwareupdateInfo.PID = UInt32.Parse(pid_ary[0]);
                firmwareupdateInfo.FWversion = pelbenixCMD.norsarioDevice.deviceInfo.version.FWVersion;
                firmwareupdateInfo.newFWversion = newFWvesion;
                firmwareupdateInfo.ledtable = ledtable;
                firmwareupdateInfo.filename = ary[0];
                firmwareupdateInfo.PID2 = UInt32.Parse(pid_ary[1]);
                firmwareupdateInfo.filename2 = ary[1];
            }
            // Same fetch, check and rename steps as the USB path.
            if (firmwareupdateInfo.filename != "")
            {
                firmwareupdateInfo.hexstring = get_webfile(firmwareupdateInfo.filename);
                if (check_updatefilesname(firmwareupdateInfo.PID, firmwareupdateInfo.filename, firmwareupdateInfo.hexstring) == false)
                {
                    firmwareupdateInfo.filename = "";
                    firmwareupdateInfo.PID = 0xffffffff;
                }
                else
                {
                    firmwareupdateInfo.filename = firmwareupdateInfo.filename.Substring(firmwareupdateInfo.filename.LastIndexOf("/") + 1);
                    firmwareupdateInfo.filename = firmwareupdateInfo.filename.Replace(".txt", ".wch");
                    firmwareupdateInfo.filename = firmwareupdateInfo.filename.Replace(".zip", ".wch");
                }
            }
            // The second file is optional; losing it only disables the PID2 branch of
            // dfu_start_event.
            if (firmwareupdateInfo.filename2 != "")
            {
                firmwareupdateInfo.hexstring2 = get_webfile(firmwareupdateInfo.filename2);
                if (check_updatefilesname(firmwareupdateInfo.PID2, firmwareupdateInfo.filename2, firmwareupdateInfo.hexstring2) == false)
                {
                    firmwareupdateInfo.filename2 = "";
                    firmwareupdateInfo.PID2 = 0xffffffff;
                }
                else
                {
                    firmwareupdateInfo.filename2 = firmwareupdateInfo.filename2.Substring(firmwareupdateInfo.filename2.LastIndexOf("/") + 1);
                    firmwareupdateInfo.filename2 = firmwareupdateInfo.filename2.Replace(".txt", ".wch");
                    firmwareupdateInfo.filename2 = firmwareupdateInfo.filename2.Replace(".zip", ".wch");
                }
            }
            // Only a missing first file stops the update.
            if (firmwareupdateInfo.filename == "")
            {
                jalroRio.waniweb.web_usbOTAfileError(webKitBrowser1);
                return;
            }
            start_firmwareUpdate(2, firmwareupdateInfo.filename);
        }
        /// <summary>
        /// Page command "5#17" carries no PID, so the current device's PID is used in its decimal
        /// form.
        /// </summary>
        private void start_deviceupdateFW(string url, string size, string formlabeltext, string newFWvesion, string ledtable)
        {
            start_deviceupdateFW(url, size, formlabeltext, newFWvesion, ledtable, pelbenixCMD.norsarioDevice.deviceInfo.version.PID.ToString());
        }

        /// <summary>
        /// Fetches a zipped config file through the download form; a URL is acted on only when
        /// ".zip" appears after its first character, and the downloaded file comes back through
        /// get_configfilefromnet_event.
        /// </summary>
        private void start_loadingdeviceCFGFromnet(string name,string url, string size, string PID,string formlabeltext)
        {
            // The PID text must be decimal, or UInt32.Parse throws before the download starts.
            if (url.IndexOf(".zip") > 0)
            {
                jalroRio.FormLoadingnetfile downloadcfgfileform = new jalroRio.FormLoadingnetfile();
                downloadcfgfileform.get_loadingnetfileEvent += new jalroRio.FormLoadingnetfile.get_loadingnetfileEvent_t(get_configfilefromnet_event);
                downloadcfgfileform.start_downloadConfigfile(UInt32.Parse(PID),url, size, formlabeltext);
            }
        }

        /// <summary>
        /// When the download finishes, a .zip is unpacked beside itself, deleted, and the .wcfg of
        /// the same base name is loaded into the device.
        /// </summary>
        private void get_configfilefromnet_event(jalroRio.FormLoadingnetfile.loadingnetfileEvent_t type, System.Collections.ArrayList filename)
        {
            if (type == jalroRio.FormLoadingnetfile.loadingnetfileEvent_t.FILE_DOWNLOADFINISH)
            {
                string fullname = filename[0] as string;
                // The name needs at least four characters for the extension test.
                if (fullname.ToLower().Substring(fullname.Length - 4) == ".zip")
                {
                    // Keeps the folder with its trailing '\' as the unpack target.
                    string src_path = fullname.Substring(0, fullname.LastIndexOf('\\') + 1);
                    wanifile.UnZipFile(fullname, src_path);
                    System.IO.File.Delete(fullname);
                    // Swaps the last three characters "zip" for "wcfg": "a.zip" becomes "a.wcfg";
                    // the archive must hold a file of that name, or the load reports message 4.
                    string newfilename = fullname.Substring(0, fullname.Length - 3) + "wcfg";
                    cfgfile_upload_start(newfilename);
                }
            }
        }
        
        /// <summary>
        /// Sets the window size from the config, centres the form in the working area and centres
        /// the hidden panels within the form.
        /// </summary>
        private void FormKeycodePairingApp_Load(object sender, EventArgs e)
        {
            this.Width = jalroRio.wanisharetoall.get_winwidth();
            this.Height = jalroRio.wanisharetoall.get_winheight();
            
            groupBoxNonetwork.Top = (this.Height - groupBoxNonetwork.Height) / 2;
            groupBoxNonetwork.Left= (this.Width - groupBoxNonetwork.Width) /2;
            this.Left = (SystemInformation.WorkingArea.Width - this.Width) / 2;
            this.Top = (SystemInformation.WorkingArea.Height - this.Height) / 2;

            groupBoxUpdate.Top = (this.Height - groupBoxRFtest.Height) / 2;
            groupBoxUpdate.Left = (this.Width - groupBoxRFtest.Width) / 2;
            groupBoxRFtest.Top = (this.Height - groupBoxRFtest.Height) / 2;
            groupBoxRFtest.Left = (this.Width - groupBoxRFtest.Width) / 2;

        }

        /// <summary>
        /// Writes one key code from the page into the OS key table. keycode is "id;hex", so
        /// "5;0304" gives id 5 and code 0x0304. osind 0, 1 and 2 pick windows, apple and android;
        /// other values change nothing.
        /// </summary>
        private void set_newkeycodeinfo(string keyindstr, string osindstr, string cfgindstr, string pageindstr, string pagekeysnumstr, string keycode)
        {
            // Both parts are required; a missing part or bad number throws.
            string[] keyary = keycode.Split(';');//5,0304

            int id=  Int32.Parse(keyary[0]);
            UInt16 keycode_value= UInt16.Parse(keyary[1], System.Globalization.NumberStyles.HexNumber);

            int keyind = Int32.Parse(keyindstr);
            int osind = Int32.Parse(osindstr);//0=window,1=apple,2=android,
            int cfgind = Int32.Parse(cfgindstr);
            int pageind = Int32.Parse(pageindstr);
            int pagekeysnum = Int32.Parse(pagekeysnumstr);
            // Page config indices 2, 3 and 4 map to table indices 3, 4 and 2; 0, 1 and higher
            // values pass through.
            int cfgindex = cfgind;
            if (cfgind == 2)
            {
                cfgindex = 3;
            }
            else if (cfgind == 3)
            {
                cfgindex = 4;
            }
            else if (cfgind == 4)
            {
                cfgindex = 2;
            }
            if (osind == 0)
            {
                this.pelbenixCMD.norsarioDevice.add_newkeyscode(pageind, pagekeysnum, cfgindex, keyind, id, keycode_value, ref windowkeyboard_table);
            }
            else if (osind == 1)
            {
                this.pelbenixCMD.norsarioDevice.add_newkeyscode(pageind, pagekeysnum, cfgindex, keyind, id, keycode_value, ref applekeyboard_table);
            }
            else if (osind == 2)
            {
                this.pelbenixCMD.norsarioDevice.add_newkeyscode(pageind, pagekeysnum, cfgindex, keyind, id, keycode_value, ref androidkeyboard_table);
            }
        }

        /// <summary>
        /// Reads one key entry for the page as "id;XXXX" strings. An entry is eight bytes at
        /// (pageind * pagekeysnum + keyind) * 8 with eight more 1408 bytes further on; pageind 1,
        /// pagekeysnum 22, keyind 3 reads offsets 200 and 1608. Slot 0 is the requested config,
        /// slots 1 and 2 the fixed parts of each half.
        /// </summary>
        private string[] get_webkeycodeinfo(int keyind, int osind, int cfgind, int pageind, int pagekeysnum)
        {
            string[] returnvalue = new string[] { "","",""};
            byte[] item_data = new byte[16];

            if (osind == 0)
            {
                // Other OS values fall through to the android table.
                Array.Copy(windowkeyboard_table, (pageind * pagekeysnum * 8 + keyind * 8), item_data, 0, 8);
                Array.Copy(windowkeyboard_table, 1408 + (pageind * pagekeysnum * 8 + keyind * 8), item_data, 8, 8);
            }
            else if (osind == 1)
            {
                Array.Copy(applekeyboard_table, (pageind * pagekeysnum * 8 + keyind * 8), item_data, 0, 8);
                Array.Copy(applekeyboard_table, 1408 + (pageind * pagekeysnum * 8 + keyind * 8), item_data, 8, 8);
            }
            else
            {
                Array.Copy(androidkeyboard_table, (pageind * pagekeysnum * 8 + keyind * 8), item_data, 0, 8);
                Array.Copy(androidkeyboard_table, 1408 + (pageind * pagekeysnum * 8 + keyind * 8), item_data, 8, 8);
            }
            // The first two bytes of each half form a little-endian word of packed ids: bits 0 to
            // 3, bits 5 and up, and bits 10 to 13.
            UInt16 tempvalue = (UInt16)(item_data[0] | (item_data[1] << 8));
            // Example: bytes 0x05 0x0C give 0x0C05, so bits 10 to 13 hold 3; bytes 6 and 7 of 0x04
            // 0x03 print as "0304".
            returnvalue[1] = ((tempvalue >> 10) & 0xf).ToString() + ";" + ((UInt16)(item_data[6] | (item_data[7] << 8))).ToString("X4");           
            // Config 0 reads bits 0 to 3 with bytes 2 and 3, config 1 bits 5 and up with bytes 4
            // and 5.
            if (cfgind == 0)
            {
                returnvalue[0] = ((tempvalue >> 0) & 0xf).ToString() + ";" + ((UInt16)(item_data[2] | (item_data[3] << 8))).ToString("X4");
            }
            else if (cfgind == 1)
            {
                returnvalue[0] = ((tempvalue >> 5) & 0x1f).ToString() + ";" + ((UInt16)(item_data[4] | (item_data[5] << 8))).ToString("X4");
            }

            tempvalue = (UInt16)(item_data[8] | (item_data[9] << 8));
            returnvalue[2] = ((tempvalue >> 10) & 0xf).ToString() + ";" + ((UInt16)(item_data[14] | (item_data[15] << 8))).ToString("X4");
            // Configs 2 and 3 come from the second half, which also fills slot 2.
            if (cfgind == 2)
            {
                returnvalue[0] = ((tempvalue >> 0) & 0xf).ToString() + ";" + ((UInt16)(item_data[10] | (item_data[11] << 8))).ToString("X4");              
            }
            else if (cfgind == 3)
            {
                returnvalue[0] = ((tempvalue >> 5) & 0xf).ToString() + ";" + ((UInt16)(item_data[12] | (item_data[13] << 8))).ToString("X4");
            }
            else if (cfgind == 4)
            {
                // Config 4 returns only slot 1.
                returnvalue[0] = "";
                returnvalue[2] = "";
            }
            else if (cfgind == 5)
            {
                // Config 5 returns only slot 2.
                returnvalue[0] = "";
                returnvalue[1] = "";
            }

            return returnvalue;
        }
        /// <summary>
        /// Shows the page's loading bar and tells the device the total bytes to be written, so
        /// progress steps can be counted against it.
        /// </summary>
        private void start_webpageUpdatebar()
        {
            int barmax = 0;
            if (tableupdateFlag)
            {
                // Uses the same whole-block sum as run_tableupdateDevice for the four key tables:
                // Min 0x410 and Max 0x90F add 2048.
                for(int i=0;i<4;i++)
                {
                    if (tableupdateaddressMin[i] <= tableupdateaddressMax[i])
                    {
                        int flashAddress_start = (int)(tableupdateaddressMin[i] & 0xFFFFFFFFFFFFFC00);
                        int address_end = (int)(tableupdateaddressMax[i] & 0xFFFFFFFFFFFFFC00);
                        barmax += 1 * 1024 + address_end - flashAddress_start;
                    }
                }
                // A dirty DPI or state buffer has Min 0 and Max length - 1, so it adds its full
                // length.
                barmax += (int)(tableupdateaddressMax[4]-tableupdateaddressMin[4]+1);              
                barmax += (int)(tableupdateaddressMax[5] - tableupdateaddressMin[5]+1);
                if (barmax > 0)
                {
                    jalroRio.waniweb.web_showcfgloadingbar(webKitBrowser1);
                    // Only a positive total shows the bar and starts the write sequence on the
                    // device.
                    pelbenixCMD.norsarioDevice.norsarioDevice_setupdatesize(barmax);
                    pelbenixCMD.norsarioDevice.set_wanidevicedisclose();
                }
            }
            else
            {                
                jalroRio.waniweb.websend_finishUpdateData(webKitBrowser1);
            }
        }
        /// <summary>
        /// Finds what the page changed and starts writing it. Each local table is compared byte by
        /// byte with the norsarioDevice copy: key and sensor tables record the first and last
        /// differing offsets, while the DPI and state buffers are marked whole on any difference.
        /// If anything differs the bar starts and the first chunk is sent; otherwise the page gets
        /// message 6.
        /// </summary>
        private void save_newkeysinfo()
        {
            byte[] eeconfigtable;
            byte[] workdata;
            // Resets every range to the clean form, Min 0xffffffff and Max 0.
            for (int i = 0; i < tableupdateaddressMin.Length; i++)
            {
                tableupdateaddressMin[i] = 0xffffffff;
                tableupdateaddressMax[i] = 0;
            }            
            // One loop walks all four key tables, which works because each is 3072 bytes like the
            // windows table.
            for (uint k = 0; k < windowkeyboard_table.Length; k++)
            {
                if (windowkeyboard_table[k] != pelbenixCMD.norsarioDevice.windowkeyboard_table[k])
                {
                    if (k < tableupdateaddressMin[0])
                    {
                        tableupdateaddressMin[0] = k;
                    }
                    if(k>tableupdateaddressMax[0])
                    {
                        tableupdateaddressMax[0] = k;
                    }
                }
                if (applekeyboard_table[k] != pelbenixCMD.norsarioDevice.applekeyboard_table[k])
                {
                    if (k < tableupdateaddressMin[1])
                    {
                        tableupdateaddressMin[1] = k;
                    }
                    if (k > tableupdateaddressMax[1])
                    {
                        tableupdateaddressMax[1] = k;
                    }
                }
                if (androidkeyboard_table[k] != pelbenixCMD.norsarioDevice.androidkeyboard_table[k])
                {
                    if (k < tableupdateaddressMin[2])
                    {
                        tableupdateaddressMin[2] = k;
                    }
                    if (k > tableupdateaddressMax[2])
                    {
                        tableupdateaddressMax[2] = k;
                    }
                }
                if (specialkeys_table[k] != pelbenixCMD.norsarioDevice.specialkeys_table[k])
                {
                    if (k < tableupdateaddressMin[3])
                    {
                        tableupdateaddressMin[3] = k;
                    }
                    if (k > tableupdateaddressMax[3])
                    {
                        tableupdateaddressMax[3] = k;
                    }
                }
            }
            // Any single difference marks the whole DPI buffer dirty.
            eeconfigtable = pelbenixCMD.norsarioDevice.sys_mode_dpiData;
            for (uint k = 0; k < sys_mode_dpiData.Length; k++)
            {
                if (sys_mode_dpiData[k] != eeconfigtable[k])
                {
                    tableupdateaddressMin[4] = 0;
                    tableupdateaddressMax[4] = (uint)(sys_mode_dpiData.Length - 1);
                    break;
                }
            }
            // out_data() gives the device's state bytes to compare with the local ones.
            workdata = pelbenixCMD.norsarioDevice.workState.out_data();
            // The first and last state bytes are left out of the comparison, so edits to them
            // alone start no write.
            for (uint k = 1; k < workdata.Length - 1; k++)
            {
                if (workdata[k] != devicestate_data[k])
                {
                    tableupdateaddressMin[5] = 0;
                    tableupdateaddressMax[5] = (uint)(devicestate_data.Length - 1);
                    break;
                }
            }
            // Sensor DPI differences are tracked by offset like the key tables.
            for (uint k = 0; k < sensordpi_table.Length; k++)
            {
                if (sensordpi_table[k] != pelbenixCMD.norsarioDevice.sensordpi_table[k])
                {
                    if (k < tableupdateaddressMin[6])
                    {
                        tableupdateaddressMin[6] = k;
                    }
                    if (k > tableupdateaddressMax[6])
                    {
                        tableupdateaddressMax[6] = k;
                    }
                }
            }

            // Any Min moved below 0xffffffff means there is something to send.
            for (int i = 0; i < tableupdateaddressMin.Length; i++)
            {
                if (tableupdateaddressMin[i] != 0xffffffff)
                {
                    tableupdateFlag = true;
                    break;
                }
            }
            if(tableupdateFlag)
            {
                start_webpageUpdatebar();
                // false because no chunk has been sent yet, so there is nothing to commit before
                // the first one is picked.
                run_tableupdateDevice(false);
            }
            else
            {
                // Message 6 goes to the page when nothing changed.
                jalroRio.waniweb.web_cfgfilemsgBox(webKitBrowser1, 6);
            }
        }

        /// <summary>
        /// Command channel from the page: the page sets its title to fields separated by '#', the
        /// first field choosing the command. A title with no '#', or one starting with '#', is
        /// ignored. Many branches reset the title afterwards so the page can send the same command
        /// again and raise a new change.
        /// </summary>
        private void webKitBrowser1_DocumentTitleChanged(object sender, EventArgs e)
        {
            // Index 0 is excluded, so the first field is never empty.
            if (webKitBrowser1.DocumentTitle.IndexOf('#') > 0)
            {
                string[] thenewTtitle = webKitBrowser1.DocumentTitle.Split('#');
                switch (thenewTtitle[0])
                {
                    // "222" clears pending commands on the normal interface.
                    case "222":
                        {
                            pelbenixCMD.clear_usbCMD_Request();
                            break;
                        }
                    // "200#0" stops the RF test; any other second field takes fields 2 to 7 as six
                    // decimal bytes of test settings, and a missing or out-of-range field throws.
                    case "200":
                        {
                            if (thenewTtitle[1] == "0")
                            {
                                pelbenixCMD.stopTestmode_request();
                            }
                            else
                            {
                                // Same six-byte layout that button3_Click builds from the RF test
                                // panel.
                                byte[] rftestdata = new byte[6];
                                rftestdata[0] = Byte.Parse(thenewTtitle[2]);
                                rftestdata[1] = Byte.Parse(thenewTtitle[3]);
                                rftestdata[2] = Byte.Parse(thenewTtitle[4]);
                                rftestdata[3] = Byte.Parse(thenewTtitle[5]);
                                rftestdata[4] = Byte.Parse(thenewTtitle[6]);
                                rftestdata[5] = Byte.Parse(thenewTtitle[7]);
                                pelbenixCMD.startTestmode_request(rftestdata);
                            }
                            break;
                        }
                    // "0#..." reports page state: 0 starts a device search for the language and
                    // sets welcomflag, 1 marks the home page, 2 sends the current host's info.
                    case "0":
                        {
                            string thearg = thenewTtitle[1];
                            switch (thearg)
                            {
                                case "0":
                                    jalroRio.waniweb.webStartfinddevice(webKitBrowser1, firmwareLanguage);
                                    welcomflag = true;
                                    break;
                                case "1":
                                    // From now on connects, disconnects and page loads push USB
                                    // info to the page.
                                    webpage_home_flag = true;
                                    break;
                                case "2":
                                    if (pelbenix_onFlag)
                                    {
                                        web_send_deviceinfo(pelbenixCMD.norsarioDevice.workState.host_index);
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // The title is reset and the method returns, skipping the handlers
                            // below.
                            jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                            return;
                        }
                    // "1#n" saves language n in the config and starts a search with it.
                    case "1":
                        {
                            // Stored before parsing, so a non-numeric value is saved and then
                            // makes Int32.Parse throw.
                            jalroRio.appConfig.update_sysconfigData("Language", thenewTtitle[1]);
                            firmwareLanguage = Int32.Parse(thenewTtitle[1]);
                            languagefileflag = true;
                            jalroRio.waniweb.webStartfinddevice(webKitBrowser1, firmwareLanguage);
                            break;
                        }
                    // "2#..." are dongle commands; with neither interface connected the title is
                    // only reset.
                    case "2":
                        {
                            // The DFU interface alone is enough to pass this check, so each case
                            // below checks what it needs.
                            if (pelbenix_onFlag == false && dfuusb_onFlag == false)
                            {
                                jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                                return;
                            }
                            // 1 pushes USB info, 3 starts a search, 4 opens a found device, 5
                            // enables pairing, 10 starts a USB update, 11 requests device info.
                            switch (thenewTtitle[1])
                            {
                                case "1":
                                    {
                                        if (webpage_home_flag == true)
                                        {
                                            string name_sendstr = "";
                                            string version_sendstr = "";
                                            string snstr = "";
                                            uint pid = 0;
                                            if(pelbenix_onFlag==true)
                                            {
                                                name_sendstr = pelbenixCMD.usbInfo.Name.Substring(1);
                                                version_sendstr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixCMD.usbInfo.version.FWVersion);
                                                snstr = pelbenixCMD.usbInfo.sn;
                                                pid = pelbenixCMD.usbInfo.version.pid;
                                                jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                                            }
                                            else if (dfuusb_onFlag == true)
                                            {
                                                name_sendstr = pelbenixDFU.usbInfo.Name.Substring(1);
                                                version_sendstr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixDFU.usbInfo.version.FWVersion);
                                                snstr = pelbenixDFU.usbInfo.sn;
                                                pid = pelbenixDFU.usbInfo.version.pid;
                                                jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                                            }
                                        }
                                        break;
                                    }
                                // Searching needs the normal interface.
                                case "3":
                                    {
                                        if (pelbenix_onFlag == false) break;
                                        wanistartfindDevice();
                                        break;
                                    }
                                case "4":
                                    {
                                        if (pelbenix_onFlag == false) break;
                                        // "2#4#n#address": the 1-based list number becomes
                                        // zero-based and the device is found by its hex address.
                                        start_downloaddevice(Int32.Parse(thenewTtitle[2]) - 1, thenewTtitle[3]);
                                        break;
                                    }
                                case "5":
                                    {
                                        pelbenixCMD.startPairmode_request();
                                        break;
                                    }
                                case "10":
                                    {
                                        // "2#10#url#size#label#version#ledtable".
                                        start_usbupdateFW(thenewTtitle[2], thenewTtitle[3], thenewTtitle[4], thenewTtitle[5], thenewTtitle[6]);
                                        break;
                                    }
                                case "11":
                                    {
                                        pelbenixCMD.get_deviceinfo_request();
                                        break;
                                    }
                                default:
                                    break;
                            }
                            // Every "2#" command ends by resetting the title.
                            jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                            return;
                        }
                    // "3" reloads the start page: language.html until a language is set,
                    // welcome.html after.
                    case "3":
                        {
                            if (!languagefileflag)
                            {
                                webKitBrowser1.Url = new System.Uri(jalroRio.wanisharetoall.get_customerwebpath() + "language.html", System.UriKind.Absolute);
                            }
                            else
                            {
                                webKitBrowser1.Url = new System.Uri(jalroRio.wanisharetoall.get_customerwebpath() + "welcome.html", System.UriKind.Absolute);
                            }
                            break;
                        }
                    // "4" repeats the last update with the stored type and file.
                    case "4":
                        {
                            start_firmwareUpdate(firmwareupdateInfo.updatetype, firmwareupdateInfo.filename);
                            break;
                        }
                    // "5#..." commands work on the normal interface's device and are ignored
                    // without it; none of them reset the title unless stated.
                    case "5":
                        {
                            if (pelbenix_onFlag)
                            {
                                switch (thenewTtitle[1])
                                {
                                    case "2":
                                        {
                                            // "5#2#host" sends the info for one host index.
                                            web_send_deviceinfo(Int32.Parse(thenewTtitle[2]));
                                            break;
                                        }
                                    case "4":
                                        {
                                            // "5#4#key#os#cfg#page#keyspage" reads one key entry
                                            // for the page.
                                            string[] keycodestr = get_webkeycodeinfo(Int32.Parse(thenewTtitle[2]), Int32.Parse(thenewTtitle[3]), Int32.Parse(thenewTtitle[4]), Int32.Parse(thenewTtitle[5]), Int32.Parse(thenewTtitle[6]));
                                            jalroRio.waniweb.websend_keyinfo(webKitBrowser1, keycodestr[0],keycodestr[1], keycodestr[2]);
                                            break;
                                        }
                                    case "5":
                                        {
                                            // "5#5#1#host" drops local edits by copying every
                                            // device-side table back, then sends the host info;
                                            // "5#5#2" writes the edits to the device.
                                            if (thenewTtitle[2] == "1")
                                            {
                                                devicestate_data = pelbenixCMD.norsarioDevice.workState.out_data();
                                                Array.Copy(pelbenixCMD.norsarioDevice.sys_mode_dpiData, sys_mode_dpiData, sys_mode_dpiData.Length);
                                                Array.Copy(pelbenixCMD.norsarioDevice.windowkeyboard_table, windowkeyboard_table, windowkeyboard_table.Length);
                                                Array.Copy(pelbenixCMD.norsarioDevice.applekeyboard_table, applekeyboard_table, applekeyboard_table.Length);
                                                Array.Copy(pelbenixCMD.norsarioDevice.androidkeyboard_table, androidkeyboard_table, androidkeyboard_table.Length);
                                                Array.Copy(pelbenixCMD.norsarioDevice.specialkeys_table, specialkeys_table, specialkeys_table.Length);
                                                Array.Copy(pelbenixCMD.norsarioDevice.sensordpi_table, sensordpi_table, sensordpi_table.Length);

                                                web_send_deviceinfo(Int32.Parse(thenewTtitle[3]));
                                            }
                                            else if (thenewTtitle[2] == "2")
                                            {
                                                save_newkeysinfo();
                                                jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                                            }
                                            break;
                                        }
                                    case "8":
                                        {
                                            // "5#8" needs eight fields; the key index comes from
                                            // field 6 and the OS from field 2, in a different
                                            // order from the parameters below.
                                            if (thenewTtitle.Length < 8) break;
                                            // Field 7 holds the "id;hex" code.
                                            set_newkeycodeinfo(thenewTtitle[6], thenewTtitle[2], thenewTtitle[3], thenewTtitle[4], thenewTtitle[5], thenewTtitle[7]);
                                            jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                                            break;
                                        }
                                    case "9":
                                        {
                                            // "5#9#key#status": state byte 23 + key keeps bits 0
                                            // to 5 and takes the status in bits 6 and 7; key 2
                                            // with status 1 sets byte 25 to (old & 0x3F) | 0x40.
                                            // The page gets an ack with the command number.
                                            byte key_index = byte.Parse(thenewTtitle[2]);
                                            byte led_status = byte.Parse(thenewTtitle[3]);
                                            // No bounds check; a key index past the state array
                                            // throws.
                                            devicestate_data[23 + key_index] &= (0x3f);
                                            devicestate_data[23 + key_index] |= (byte)(led_status << 6);
                                            jalroRio.waniweb.web_ack(webKitBrowser1, thenewTtitle[1]);
                                            break;
                                        }
                                    case "10":
                                        {
                                            byte key_index = byte.Parse(thenewTtitle[2]);
                                            byte led_status = byte.Parse(thenewTtitle[3]);
                                            // "5#10" puts the status in bits 3 to 5 of the same
                                            // byte.
                                            devicestate_data[23 + key_index] &= (0xc7);
                                            devicestate_data[23 + key_index] |= (byte)(led_status << 3);
                                            jalroRio.waniweb.web_ack(webKitBrowser1, thenewTtitle[1]);
                                            break;
                                        }
                                    case "30":
                                        {
                                            byte key_index = byte.Parse(thenewTtitle[2]);
                                            byte led_status = byte.Parse(thenewTtitle[3]);
                                            // "5#30" puts the status in bits 0 to 2, OR'd
                                            // unshifted.
                                            devicestate_data[23 + key_index] &= (0xf8);
                                            devicestate_data[23 + key_index] |= led_status;
                                            jalroRio.waniweb.web_ack(webKitBrowser1, thenewTtitle[1]);
                                            break;
                                        }
                                    case "12":
                                        {
                                            // "5#12#1" lists the game-mode entries of the three OS
                                            // tables as special items 201 to 203 and the first 22
                                            // special keys as items 1 to 22; "5#12#2" lists 32
                                            // wheel entries; "5#12#3" lists 64 flash DPI entries.
                                            if (thenewTtitle[2] == "1")
                                            {
                                                byte[] gamemodedata = new byte[20];
                                                Array.Copy(windowkeyboard_table, jalroRio.wanidef.GAMEMODEKEY_START, gamemodedata, 0, 20);
                                                string[] gamemodeinfo = pelbenixCMD.norsarioDevice.get_webgamemodekeyInfo(0, gamemodedata);
                                                jalroRio.waniweb.webadd_listspecial(webKitBrowser1, 201, gamemodeinfo[1], gamemodeinfo[0]);
                                                Array.Copy(applekeyboard_table, jalroRio.wanidef.GAMEMODEKEY_START, gamemodedata, 0, 20);
                                                gamemodeinfo = pelbenixCMD.norsarioDevice.get_webgamemodekeyInfo(0, gamemodedata);
                                                jalroRio.waniweb.webadd_listspecial(webKitBrowser1, 202, gamemodeinfo[1], gamemodeinfo[0]);
                                                Array.Copy(androidkeyboard_table, jalroRio.wanidef.GAMEMODEKEY_START, gamemodedata, 0, 20);
                                                gamemodeinfo = pelbenixCMD.norsarioDevice.get_webgamemodekeyInfo(0, gamemodedata);
                                                jalroRio.waniweb.webadd_listspecial(webKitBrowser1, 203, gamemodeinfo[1], gamemodeinfo[0]);
                                                // Item numbers sent to the page are 1-based.
                                                for (int i = 0; i < 22; i++)
                                                {
                                                    string[] speckeyinfo = pelbenixCMD.norsarioDevice.get_webspeckeysInfo(0, i);
                                                    jalroRio.waniweb.webadd_listspecial(webKitBrowser1, i + 1, speckeyinfo[1], speckeyinfo[0]);
                                                }
                                            }
                                            else if (thenewTtitle[2] == "2")
                                            {
                                                for (int i = 0; i < 32; i++)
                                                {
                                                    string wheelinfo = pelbenixCMD.norsarioDevice.get_specwheelinfo(i);
                                                    jalroRio.waniweb.webadd_listspecialWheel(webKitBrowser1, i, wheelinfo);
                                                }
                                            }
                                            else if (thenewTtitle[2] == "3")
                                            {
                                                for (int i = 0; i < 64; i++)
                                                {
                                                    string dpiinfo = pelbenixCMD.norsarioDevice.get_flashdpiinfo(i);
                                                    jalroRio.waniweb.webadd_listflashdpitable(webKitBrowser1, i, dpiinfo);
                                                }
                                            }
                                            break;
                                        }
                                    case "13":
                                        {
                                            // "5#13#n#..." stores a special key built by the page.
                                            // n - 1 below 200 is a special-key slot of 128 bytes;
                                            // 200, 201 and 202 are the game-mode keys of the
                                            // windows, apple and android tables. The page's list
                                            // entry n is then refreshed.
                                            int speckey_index = Int32.Parse(thenewTtitle[2]) - 1;
                                            // The built record holds the 128-byte key record from
                                            // offset 3 and the 20-byte game-mode block from offset
                                            // 4.
                                            byte[] newspeckeycode = jalroRio.waniweb.webget_newSpeckeyCode(thenewTtitle[2], thenewTtitle[3], thenewTtitle[4]);
                                            byte[] speckeydata = new byte[128];
                                            string[] speckeyinfo = new string[] { "", "" };
                                            Array.Copy(newspeckeycode, 3, speckeydata, 0, 128);
                                            // Slot 5 lands at offset 640; the 3072-byte table
                                            // holds slots 0 to 23, and a higher slot makes
                                            // Array.Copy throw.
                                            if (speckey_index < 200)
                                            {
                                                Array.Copy(newspeckeycode, 3, specialkeys_table, speckey_index * 128, 128);
                                                speckeyinfo = pelbenixCMD.norsarioDevice.get_webspeckeyinfo(0, speckeydata);
                                            }
                                            else
                                            {
                                                byte[] gamemodedata = new byte[20];
                                                // Indices above 202 change nothing but still refresh
                                                // the page with empty text.
                                                if (speckey_index == 200)
                                                {
                                                    Array.Copy(newspeckeycode, 4, windowkeyboard_table, jalroRio.wanidef.GAMEMODEKEY_START, 20);
                                                    Array.Copy(newspeckeycode, 4, gamemodedata, 0, 20);
                                                    speckeyinfo = pelbenixCMD.norsarioDevice.get_webgamemodekeyInfo(0, gamemodedata);
                                                }
                                                else if (speckey_index == 201)
                                                {
                                                    Array.Copy(newspeckeycode, 4, applekeyboard_table, jalroRio.wanidef.GAMEMODEKEY_START, 20);
                                                    Array.Copy(newspeckeycode, 4, gamemodedata, 0, 20);
                                                    speckeyinfo = pelbenixCMD.norsarioDevice.get_webgamemodekeyInfo(0, gamemodedata);
                                                }
                                                else if (speckey_index == 202)
                                                {
                                                    Array.Copy(newspeckeycode, 4, androidkeyboard_table, jalroRio.wanidef.GAMEMODEKEY_START, 20);
                                                    Array.Copy(newspeckeycode, 4, gamemodedata, 0, 20);
                                                    speckeyinfo = pelbenixCMD.norsarioDevice.get_webgamemodekeyInfo(0, gamemodedata);
                                                }
                                            }
                                            jalroRio.waniweb.webadd_updatespecial(webKitBrowser1, speckey_index + 1, speckeyinfo[1], speckeyinfo[0]);
                                            break;
                                        }
                                    case "15":
                                        {
                                            // "5#15#index#texts" opens the key-capture panel with
                                            // the page's labels.
                                            open_capturewindow(thenewTtitle[3], Int32.Parse(thenewTtitle[2]));
                                            jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                                            break;
                                        }
                                    case "17":
                                        {
                                            // "5#17" updates the device using its own PID; "5#22"
                                            // passes the PID list in field 7.
                                            start_deviceupdateFW(thenewTtitle[2], thenewTtitle[3], thenewTtitle[4], thenewTtitle[5], thenewTtitle[6]);
                                            break;
                                        }
                                    case "22":
                                        {
                                            start_deviceupdateFW(thenewTtitle[2], thenewTtitle[3], thenewTtitle[4], thenewTtitle[5], thenewTtitle[6], thenewTtitle[7]);
                                            break;
                                        }
                                    case "18":
                                        {
                                            // "5#18#op#...": 0 lists, 1 saves, 2 imports, 3 loads
                                            // into the device, 4 exports, 5 deletes, 6 renames, 7
                                            // downloads config files.
                                            switch (thenewTtitle[2])
                                            {
                                                case "0":
                                                    {
                                                        list_webconfigurFile();
                                                        break;
                                                    }
                                                case "1":
                                                    {
                                                        cfg_savecurrent(thenewTtitle[3]);                                                   
                                                        break;
                                                    }
                                                case "2":
                                                    {                                                  
                                                        cfgfile_import();
                                                        break;
                                                    }
                                                case "3":
                                                    {                                                   
                                                        cfgfile_upload(thenewTtitle[3]);
                                                        break;
                                                    }
                                                case "4":
                                                    {
                                                        cfgfile_export(thenewTtitle[3]);
                                                        break;
                                                    }
                                                case "5":
                                                    {
                                                        cfgfile_delete(thenewTtitle[3]);
                                                        break;
                                                    }
                                                case "6":
                                                    {
                                                        cfgfile_rename(Int32.Parse(thenewTtitle[3]), thenewTtitle[4], thenewTtitle[5]);
                                                        break;
                                                    }
                                                case "7":
                                                    {
                                                        start_loadingdeviceCFGFromnet(thenewTtitle[3], thenewTtitle[4], thenewTtitle[5], thenewTtitle[6], thenewTtitle[7]);
                                                        break;
                                                    }
                                                default:
                                                    break;
                                            }
                                            // Every config command resets the title afterwards.
                                            jalroRio.waniweb.websetdefaultTitle(webKitBrowser1);
                                            break;
                                        }
                                    case "24":
                                        {
                                            // "5#24#1" sends the state bytes as hex separated by
                                            // spaces; "{0:X}" drops leading zeros, so 0x0A prints
                                            // "A".
                                            if (thenewTtitle[2] == "1")
                                            {
                                                string sendstr = "";
                                                for(int i=0;i< devicestate_data.Length-1;i++)
                                                {
                                                    sendstr += string.Format("{0:X}", devicestate_data[i])+" ";
                                                }
                                                sendstr += string.Format("{0:X}", devicestate_data[devicestate_data.Length-1]);
                                                jalroRio.waniweb.web_listDeviceState(webKitBrowser1, sendstr);                                           
                                            }
                                            else if (thenewTtitle[2] == "3")//更新并且保存设备状态
                                            {
                                                // "5#24#3#bytes" needs at least 32 hex tokens and
                                                // stores them in state bytes 7 to 38; fewer tokens
                                                // leave the state as it was.
                                                string[] ary = thenewTtitle[3].Split(' ');
                                                if (ary.Length < 32) break;
                                                for (int i = 0; i < 32; i++)
                                                {
                                                    devicestate_data[7+i] = byte.Parse(ary[i], System.Globalization.NumberStyles.HexNumber);
                                                }                                                                                                                    
                                            }
                                            break;
                                        }
                                    case "25":
                                        {
                                            // Drops the five characters of "5#25#", so the rest of
                                            // the title, '#' included, is the URL.
                                            string url = webKitBrowser1.DocumentTitle.Substring(5);
                                            Uri target;
                                            // Only absolute http or https URLs are opened, with
                                            // xdg-open on Unix and through the shell elsewhere.
                                            if (Uri.TryCreate(url, UriKind.Absolute, out target) &&
                                                (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                                            {
                                                if (Environment.OSVersion.Platform == PlatformID.Unix)
                                                {
                                                    System.Diagnostics.Process.Start("xdg-open", url);
                                                }
                                                else
                                                {
                                                    System.Diagnostics.Process.Start(url);
                                                }
                                            }
                                            break;
                                        }
                                    case "26":
                                        {
                                            // "5#26#path" stores the page root in the config.
                                            jalroRio.appConfig.update_sysconfigData("Webcutomerroot", thenewTtitle[2]);                                                                              
                                            break;
                                        }
                                    case "27":
                                        {
                                            byte keycode = 0;
                                            byte[] keydata = new byte[8];
                                            byte keycode2 = 0;
                                            byte[] keydata2 = new byte[8];
                                            byte keycode3 = 0;
                                            byte[] keydata3 = new byte[8];
                                            byte[] keytable;
                                            // "5#27#1" reads wheel codes; "5#27#3" sets one;
                                            // "5#27#4" sets an 8-byte special wheel record. Field
                                            // order differs: for 1 the OS, config and page are
                                            // fields 3, 5 and 6, for 3 they are 6, 4 and 5.
                                            if (thenewTtitle[2] == "1")
                                            {
                                                byte os_index = byte.Parse(thenewTtitle[3]);
                                                byte cfg_index = byte.Parse(thenewTtitle[5]);
                                                // Config indices 2, 3 and 4 map to 3, 4 and 2, as in
                                                // set_newkeycodeinfo.
                                                if (cfg_index == 4)
                                                {
                                                    cfg_index = 2;
                                                }
                                                else if (cfg_index == 2)
                                                {
                                                    cfg_index = 3;
                                                }
                                                else if (cfg_index == 3)
                                                {
                                                    cfg_index = 4;
                                                }
                                                byte page_index = byte.Parse(thenewTtitle[6]);
                                                if (os_index == 0)
                                                {
                                                    keytable = windowkeyboard_table;
                                                }
                                                else if (os_index == 1)
                                                {
                                                    keytable = applekeyboard_table;
                                                }
                                                else
                                                {
                                                    keytable = androidkeyboard_table;
                                                }
                                                // Each page has eight wheel bytes; besides the
                                                // requested one, slots 2 and 5 are always sent.
                                                keycode = keytable[jalroRio.wanidef.WHEEL_TABLE_ADDRESS + page_index * 8 + cfg_index];
                                                // Codes from 128 up name special wheel records: code
                                                // 130 reads record 2, 16 bytes past
                                                // SPECWHEEL_TABLE_ADDRESS. Lower codes send eight
                                                // zero bytes.
                                                if (keycode >= 128)
                                                {
                                                    Array.Copy(specialkeys_table, jalroRio.wanidef.SPECWHEEL_TABLE_ADDRESS + (keycode - 128) * 8, keydata, 0, 8);
                                                }
                                                keycode2 = keytable[jalroRio.wanidef.WHEEL_TABLE_ADDRESS + page_index * 8 + 2];
                                                if (keycode2 >= 128)
                                                {
                                                    Array.Copy(specialkeys_table, jalroRio.wanidef.SPECWHEEL_TABLE_ADDRESS + (keycode2 - 128) * 8, keydata2, 0, 8);
                                                }
                                                keycode3 = keytable[jalroRio.wanidef.WHEEL_TABLE_ADDRESS + page_index * 8 + 5];
                                                if (keycode3 >= 128)
                                                {
                                                    Array.Copy(specialkeys_table, jalroRio.wanidef.SPECWHEEL_TABLE_ADDRESS + (keycode3 - 128) * 8, keydata3, 0, 8);
                                                }
                                                // Reply format: "code,hex#code,hex#code,hex".
                                                string wheelstr = keycode.ToString() + "," + jalroRio.wanisharetoall.ToHexString(keydata);
                                                wheelstr = wheelstr + "#" + keycode2.ToString() + "," + jalroRio.wanisharetoall.ToHexString(keydata2);
                                                wheelstr = wheelstr + "#" + keycode3.ToString() + "," + jalroRio.wanisharetoall.ToHexString(keydata3);
                                                jalroRio.waniweb.web_listWheelData(webKitBrowser1, wheelstr);
                                            }
                                            else if (thenewTtitle[2] == "3")
                                            {
                                                // Stores field 7 as one hex byte in the wheel table.
                                                byte os_index = byte.Parse(thenewTtitle[6]);
                                                byte cfg_index = byte.Parse(thenewTtitle[4]);
                                                if (cfg_index == 4)
                                                {
                                                    cfg_index = 2;
                                                }
                                                else if (cfg_index == 2)
                                                {
                                                    cfg_index = 3;
                                                }
                                                else if (cfg_index == 3)
                                                {
                                                    cfg_index = 4;
                                                }
                                                byte page_index = byte.Parse(thenewTtitle[5]);
                                                if (os_index == 0)
                                                {
                                                    keytable = windowkeyboard_table;
                                                }
                                                else if (os_index == 1)
                                                {
                                                    keytable = applekeyboard_table;
                                                }
                                                else
                                                {
                                                    keytable = androidkeyboard_table;
                                                }
                                                keytable[jalroRio.wanidef.WHEEL_TABLE_ADDRESS + page_index * 8 + cfg_index] = byte.Parse(thenewTtitle[7], System.Globalization.NumberStyles.HexNumber);
                                            }
                                            else if (thenewTtitle[2] == "4")
                                            {
                                                // Field 7 must hold 16 hex characters, two per
                                                // record byte.
                                                byte page_index = byte.Parse(thenewTtitle[6]);
                                                for (int i = 0; i < 8; i++)
                                                {
                                                    keydata[i] = byte.Parse(thenewTtitle[7].Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
                                                }
                                                // Record page_index goes 8 * page_index past
                                                // SPECWHEEL_TABLE_ADDRESS.
                                                Array.Copy(keydata, 0, specialkeys_table, jalroRio.wanidef.SPECWHEEL_TABLE_ADDRESS + page_index * 8, 8);
                                            }
                                            break;
                                        }
                                    case "28":
                                        {
                                            byte dpicode = 0;
                                            byte[] dpidata = new byte[8];
                                            byte dpicode2 = 0;
                                            byte[] dpidata2 = new byte[8];
                                            byte dpicode3 = 0;
                                            byte[] dpidata3 = new byte[8];
                                            // "5#28" covers DPI: 1 reads the codes, 3 sets a code,
                                            // 4 sets an 8-byte DPI record, 6 lists a page.
                                            if (thenewTtitle[2] == "1")
                                            {
                                                byte level = byte.Parse(thenewTtitle[3]);
                                                byte cfg_index = byte.Parse(thenewTtitle[5]);
                                                if (cfg_index == 4)
                                                {
                                                    cfg_index = 2;
                                                }
                                                else if (cfg_index == 2)
                                                {
                                                    cfg_index = 3;
                                                }
                                                else if (cfg_index == 3)
                                                {
                                                    cfg_index = 4;
                                                }
                                                byte page_index = byte.Parse(thenewTtitle[6]);
                                                // Six sys-mode bytes per page; each byte keeps the
                                                // level 0 code in its low nibble and the level 1
                                                // code in its high nibble.
                                                dpicode = sys_mode_dpiData[page_index * 6 + cfg_index];
                                                dpicode2 = sys_mode_dpiData[page_index * 6 + 2];
                                                dpicode3 = sys_mode_dpiData[page_index * 6 + 5];
                                                uint table_offset = 0;
                                                // Level 1 records start at 512 in sensordpi_table;
                                                // page 1, level 1, code 3 reads offset 512 + 64 + 24
                                                // = 600.
                                                if (level == 1)
                                                {
                                                    table_offset = 512;
                                                    dpicode = (byte)((dpicode >> 4) & 15);
                                                    dpicode2 = (byte)((dpicode2 >> 4) & 15);
                                                    dpicode3 = (byte)((dpicode3 >> 4) & 15);
                                                }
                                                else
                                                {
                                                    dpicode &= 15;
                                                    dpicode2 &= 15;
                                                    dpicode3 &= 15;
                                                }
                                                // Each page spans 64 bytes of eight 8-byte records,
                                                // so codes 0 to 7 stay in the page.
                                                Array.Copy(sensordpi_table, table_offset + page_index * 64 + dpicode * 8, dpidata, 0, 8);
                                                Array.Copy(sensordpi_table, table_offset + page_index * 64 + dpicode2 * 8, dpidata2, 0, 8);
                                                Array.Copy(sensordpi_table, table_offset + page_index * 64 + dpicode3 * 8, dpidata3, 0, 8);
                                                string dpistr = dpicode.ToString() + "," + jalroRio.wanisharetoall.ToHexString(dpidata);
                                                dpistr = dpistr + "#" + dpicode2.ToString() + "," + jalroRio.wanisharetoall.ToHexString(dpidata2);
                                                dpistr = dpistr + "#" + dpicode3.ToString() + ",  " + jalroRio.wanisharetoall.ToHexString(dpidata3);
                                                jalroRio.waniweb.web_listDPIData(webKitBrowser1, dpistr);
                                            }
                                            else if (thenewTtitle[2] == "3")
                                            {
                                                // For "5#28#3" the level is field 6, the config
                                                // field 4 and the page field 5; field 7 is one hex
                                                // digit.
                                                byte level = byte.Parse(thenewTtitle[6]);
                                                byte cfg_index = byte.Parse(thenewTtitle[4]);
                                                if (cfg_index == 4)
                                                {
                                                    cfg_index = 2;
                                                }
                                                else if (cfg_index == 2)
                                                {
                                                    cfg_index = 3;
                                                }
                                                else if (cfg_index == 3)
                                                {
                                                    cfg_index = 4;
                                                }
                                                byte page_index = byte.Parse(thenewTtitle[5]);
                                                dpicode = sys_mode_dpiData[page_index * 6 + cfg_index];
                                                // Level 0 replaces the low nibble; any other level
                                                // shifts the value into the high nibble.
                                                if (level == 0)
                                                {
                                                    dpicode &= 240;
                                                    dpicode |= byte.Parse(thenewTtitle[7], System.Globalization.NumberStyles.HexNumber);
                                                }
                                                else
                                                {
                                                    dpicode &= 15;
                                                    dpicode |= (byte)(byte.Parse(thenewTtitle[7], System.Globalization.NumberStyles.HexNumber) << 4);
                                                }
                                                sys_mode_dpiData[page_index * 6 + cfg_index] = dpicode;
                                            }
                                            else if (thenewTtitle[2] == "4")
                                            {
                                                // Field 8 must hold 16 hex characters.
                                                byte page_index = byte.Parse(thenewTtitle[5]);
                                                byte level = byte.Parse(thenewTtitle[6]);
                                                byte dpi_index = byte.Parse(thenewTtitle[7]);
                                                uint table_offset = 0;
                                                if (level == 1)
                                                {
                                                    table_offset = 512;
                                                }
                                                for (int i = 0; i < 8; i++)
                                                {
                                                    dpidata[i] = byte.Parse(thenewTtitle[8].Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
                                                }
                                                // Same offset rule as the read above.
                                                Array.Copy(dpidata, 0, sensordpi_table, table_offset + page_index * 64 + dpi_index * 8, 8);
                                            }
                                            else if (thenewTtitle[2] == "6")
                                            {
                                                // The table is passed by ref for the page listing.
                                                jalroRio.waniweb.web_listDPIpageData(webKitBrowser1, thenewTtitle[3], thenewTtitle[4], ref sensordpi_table);
                                            }
                                            break;
                                        }
                                    case "29":
                                        {
                                            // "5#29" edits state and DPI bits: 1 sets the low
                                            // nibble of state byte 7 + i; 2 sets bits 4 to 6; 3
                                            // applies an AND then an OR mask to a DPI byte; 4 sets
                                            // a host bit; 5 sets bit 7 of state byte 6.
                                            int state_index = Int32.Parse(thenewTtitle[3]);
                                            if (thenewTtitle[2] == "1")
                                            {
                                                devicestate_data[7 + state_index] &= 240;
                                                devicestate_data[7 + state_index] |= byte.Parse(thenewTtitle[4]);
                                            }
                                            else if (thenewTtitle[2] == "2")
                                            {
                                                // 143 is 0x8F, which clears bits 4 to 6 and keeps
                                                // bit 7.
                                                devicestate_data[7 + state_index] &= 143;
                                                devicestate_data[7 + state_index] |= (byte)(byte.Parse(thenewTtitle[4]) << 4);
                                            }
                                            else if (thenewTtitle[2] == "3")
                                            {
                                                int dpi_index = Int32.Parse(thenewTtitle[3]);
                                                // Only this branch checks its index against the
                                                // array length.
                                                if (dpi_index < sys_mode_dpiData.Length)
                                                {
                                                    // Both masks are hex; clearing a field and setting
                                                    // it in one command takes an AND mask with the
                                                    // field's bits cleared.
                                                    sys_mode_dpiData[dpi_index] &= byte.Parse(thenewTtitle[4], System.Globalization.NumberStyles.HexNumber);
                                                    sys_mode_dpiData[dpi_index] |= byte.Parse(thenewTtitle[5], System.Globalization.NumberStyles.HexNumber);
                                                }
                                            }
                                            else if (thenewTtitle[2] == "4")
                                            {
                                                // Bits 0 to 15 map to state bytes 2 and 3, and their
                                                // enable bits to bytes 4 and 5: bit 10 is bit 2 of
                                                // byte 3, with its enable in byte 5.
                                                int bit_index = Int32.Parse(thenewTtitle[3]);
                                                int byte_index = 2;
                                                if (bit_index >= 8)
                                                {
                                                    bit_index -= 8;
                                                    byte_index = 3;
                                                }
                                                int bit_value = byte.Parse(thenewTtitle[4]);
                                                // A value above 1 leaves the bit as it was, while
                                                // the enable bit below is still written.
                                                if (bit_value <= 1)
                                                {
                                                    devicestate_data[byte_index] &= (byte)(255 - (1 << bit_index));
                                                    devicestate_data[byte_index] |= (byte)(bit_value << bit_index);
                                                }
                                                // Any value above 0 in field 5 sets the enable bit;
                                                // 0 clears it.
                                                if (byte.Parse(thenewTtitle[5]) > 0)
                                                {
                                                    devicestate_data[byte_index + 2] &= (byte)(255 - (1 << bit_index));
                                                    devicestate_data[byte_index + 2] |= (byte)(1 << bit_index);
                                                }
                                                else
                                                {
                                                    devicestate_data[byte_index + 2] &= (byte)(255 - (1 << bit_index));
                                                }
                                            }
                                            else if (thenewTtitle[2] == "5")
                                            {
                                                // Only bit 0 of the value reaches bit 7; higher bits
                                                // are cut by the byte cast.
                                                int key_value = Int32.Parse(thenewTtitle[3]);
                                                devicestate_data[6] &= 0x7f;
                                                devicestate_data[6] |= (byte)(key_value << 7);
                                            }
                                            break;
                                        }
                                    case "31":
                                        {
                                            // "5#31#start#count#hex" copies count bytes of the hex
                                            // string into the DPI buffer at start, only when start
                                            // + count is at most 64.
                                            int cfgstart = Int32.Parse(thenewTtitle[2]);
                                            int cfgcount = Int32.Parse(thenewTtitle[3]);
                                            if (cfgstart + cfgcount <= 64)
                                            {
                                                byte[] cfg_data = new byte[64];
                                                // Two hex characters per byte; the string must have
                                                // even length.
                                                for (int i = 0; i < thenewTtitle[4].Length; i += 2)
                                                {
                                                    cfg_data[i / 2] = Byte.Parse(thenewTtitle[4].Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                                                }
                                                // Copies count bytes from the start of the parsed
                                                // data, not from start.
                                                Array.Copy(cfg_data, 0, sys_mode_dpiData, cfgstart, cfgcount);                                               
                                            }
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// After each page load, and once the page has reported its home state, the connected
        /// interface's name, version, serial and PID go to the page; the normal interface is
        /// preferred when both are up.
        /// </summary>
        private void webKitBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            System.Console.WriteLine("web loaded");
            if (webpage_home_flag == true)
            {
                string name_sendstr = "";
                string version_sendstr = "";
                string snstr = "";
                uint pid = 0;
                if (pelbenix_onFlag)
                {
                    name_sendstr = pelbenixCMD.usbInfo.Name.Substring(1);
                    version_sendstr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixCMD.usbInfo.version.FWVersion);
                    snstr = pelbenixCMD.usbInfo.sn;
                    pid = pelbenixCMD.usbInfo.version.pid;
                    jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                }
                else if (dfuusb_onFlag)
                {
                    name_sendstr = pelbenixDFU.usbInfo.Name.Substring(1);
                    version_sendstr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixDFU.usbInfo.version.FWVersion);
                    snstr = pelbenixDFU.usbInfo.sn;
                    pid = pelbenixDFU.usbInfo.version.pid;
                    jalroRio.waniweb.webSendusbname(webKitBrowser1, name_sendstr, version_sendstr, snstr, pid);
                }
            }
        }

        /// <summary>
        /// Fills the capture panel's labels from seven ';' fields (title, Clear, Save, Cancel,
        /// full-log notice, checkbox, time unit), resets the capture log and record header, and
        /// shows the panel centred on the form.
        /// </summary>
        private void open_capturewindow(string languagestr,int index)
        {
            // Fewer than seven fields makes the array reads throw before the panel opens.
            string[] ary = languagestr.Split(';');
            labelStudytitle.Text = ary[0];
            buttonClear.Text = ary[1];
            buttonsave.Text = ary[2];
            buttonCancel.Text = ary[3];
            this.capturenotifystr = ary[4];
            this.checkBoxStudy.Text= ary[5];
            labelStudytime.Text = ary[6];
            this.captureIndex = 0;
            Array.Clear(keyboard_speckeys, 0, keyboard_speckeys.Length);
            // Header: byte 0 is 3, bytes 1 and 2 are the key index little-endian, byte 3 is 4; as
            // the record is copied from offset 3, the 128-byte record starts with that 4. Index 5
            // gives 3, 5, 0, 4.
            keyboard_speckeys[0] = 3;
            keyboard_speckeys[1] = (byte)(index & 0xff);
            keyboard_speckeys[2] = (byte)((index >> 8) & 0xff);
            keyboard_speckeys[3] = 4;
            // The page counts slots from 1; the table from 0.
            capturekeyindex = index-1;
            this.groupBoxStudy.Left = (this.Width - this.groupBoxStudy.Width) / 2;
            this.groupBoxStudy.Top = (this.Height- this.groupBoxStudy.Height) / 2;
            // Clearing the text raises TextChanged, which only moves the caret.
            textBoxCapture.Text = "";
            captureIndex = 0;
            this.groupBoxStudy.Visible = true;
        }

        /// <summary>
        /// Turns the capture log into a special-key record and stores it. Byte 4 is 2 + 4 per
        /// event, bytes 5 and 6 the repeat time high byte first, then four bytes per event from
        /// byte 7: delay from the previous event low byte first, modifier bits, key code. Nothing
        /// happens with an empty log, and the panel stays open.
        /// </summary>
        private void buttonsave_Click(object sender, EventArgs e)
        {
            nRFreadyKeycodePairing.tableData tabledata = new nRFreadyKeycodePairing.tableData();
            if (this.captureIndex > 0)
            {
                // Three events give 2 + 12 = 14; thirty events end at byte 126, inside the record.
                keyboard_speckeys[4] = (byte)(2 + this.captureIndex * 4);
                // An empty time or a value above 65535 makes Convert.ToUInt16 throw.
                UInt16 temptime = System.Convert.ToUInt16(textBoxStudytime.Text);
                keyboard_speckeys[5] = (byte)(temptime >> 8);
                keyboard_speckeys[6] = (byte)(temptime&0x00ff);
                // The first event keeps delay 0 from the cleared header.
                for (int i = 0; i < this.captureIndex; i++)
                {
                    int index = 7 + i * 4;
                    if (i > 0)
                    {
                        // Delays are capped at 50000 ms so they fit two bytes; 1200 ms is stored
                        // as 0xB0 then 0x04.
                        TimeSpan ts = this.capture_time[i] - this.capture_time[i - 1];
                        int es = (int)(ts.TotalMilliseconds);
                        if (es > 50000)
                        {
                            es = 50000;
                        }
                        keyboard_speckeys[index + 1] = (byte)((es >>8) & 0xff);
                        keyboard_speckeys[index + 0] = (byte)(es & 0xff);
                    }
                    // Length / 2 is the row count of the two-column table: Keys value as decimal
                    // text, then the device code as hex.
                    for (int j = 0; j < ((tabledata.enumKeys_Table.Length) / 2) ; j++)
                    {                        
                        if (this.capture_keys[i] == int.Parse(tabledata.enumKeys_Table[j, 0]))
                        {
                            byte newvalue = byte.Parse(tabledata.enumKeys_Table[j, 1], System.Globalization.NumberStyles.HexNumber);                           
                            // 16, 17, 18, 91 and 92 are the WinForms Keys values ShiftKey,
                            // ControlKey, Menu, LWin and RWin; their code is OR'd into the
                            // modifier byte, while any other key sets the key byte.
                            if (this.capture_keys[i] == 16 || this.capture_keys[i] == 17 || this.capture_keys[i] == 18
                                || this.capture_keys[i] == 91 || this.capture_keys[i] == 92)//左右modifity。
                            {
                                keyboard_speckeys[index + 2] |= newvalue;                                              
                                break;
                            }
                            // A key missing from the table leaves both bytes as they were.
                            keyboard_speckeys[index + 3] = newvalue;
                            break;
                        }
                    }                    
                }                
                this.groupBoxStudy.Visible = false;
                byte[] temp;
                temp = new byte[128];                
                Array.Copy(keyboard_speckeys, 3, temp, 0, 128);                
                // The record goes into the local special-key table only; writing to the device
                // waits for save_newkeysinfo.
                Array.Copy(keyboard_speckeys, 3, specialkeys_table, this.capturekeyindex * 128, 128);
                string[] ary = pelbenixCMD.norsarioDevice.get_webspeckeyinfo(0,temp);
                jalroRio.waniweb.webadd_updatespecial(webKitBrowser1, this.capturekeyindex + 1, ary[1], ary[0]);
            }
        } 
        /// <summary>
        /// Empties the text and the log; the header built on opening stays.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs e)
        {
            textBoxCapture.Text = "";
            captureIndex = 0;
        }
        /// <summary>
        /// Hides the panel without storing anything and tells the page it was cancelled.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.groupBoxStudy.Visible = false;
            jalroRio.waniweb.web_sendCancelmsg(webKitBrowser1, 1);
        }

        /// <summary>
        /// Keeps the caret at the end so new lines stay in view.
        /// </summary>
        private void textBoxCapture_TextChanged(object sender, EventArgs e)
        {
            textBoxCapture.Select(this.textBoxCapture.TextLength, 0);
        }     

        /// <summary>
        /// Logs the key press into the capture list; Handled keeps the key from acting on the box.
        /// </summary>
        private void textBoxCapture_KeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine("textBoxCurrentkey_KeyDown: {0},{1}", e.KeyValue, e.KeyCode);
            add_newcaptureKey(e.KeyCode, (int)e.KeyCode,true);
            // Focus stays in the read-only box, so all key presses arrive here.
            e.Handled = true;
        }

        /// <summary>
        /// Drops every character so nothing is typed even by keys that make text.
        /// </summary>
        private void textBoxCapture_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Logs the release the same way as the press.
        /// </summary>
        private void textBoxCapture_KeyUp(object sender, KeyEventArgs e)
        {
            Console.WriteLine("textBoxCurrentkey_KeyUp: {0},{1}", e.KeyValue, e.KeyCode);
            add_newcaptureKey(e.KeyCode, (int)e.KeyCode,false);
            e.Handled = true;
        }

        /// <summary>
        /// Appends the text plus a new line, colours the added part and scrolls to the end.
        /// </summary>
        private void WriteCurrentKey(string text, Color color)
        {
            // The text being written is appended to the text already present.
            int position = textBoxCapture.Text.Length;
            // AppendText places the caret after the new text.
            textBoxCapture.AppendText(text + Environment.NewLine);

            // This line selects the text from the position up through the end of the text.
            textBoxCapture.Select(position, textBoxCapture.Text.Length - 1);

            // Colour applies to the selection made above.
            textBoxCapture.SelectionColor = color;

            textBoxCapture.DeselectAll();
            textBoxCapture.ScrollToCaret();
        }

        /// <summary>
        /// Records a key event if it changes that key's state. A press counts when the key was
        /// never seen or its latest event was a release, so auto-repeat presses are dropped; a
        /// release counts only when the key's latest event was a press. The first event must be a
        /// press, which also clears the text. Each recorded event shows its delay and direction; a
        /// full log (30) raises the page's notice.
        /// </summary>
        private void add_newcaptureKey(Keys keycode, int newkey,bool pressdownflag)
        {
            bool captureflag = false;
            // 30 events fit; once full, every event only shows the notice.
            if (this.captureIndex < this.capture_keys.Length)
            {
                if (pressdownflag)
                {
                    if (this.captureIndex > 0)
                    {
                        bool capturent = true;
                        // Searches back for this key's latest event only.
                        for (int i = this.captureIndex - 1; i >=0; i--)
                        {
                            if(this.capture_keys[i]==newkey)
                            {
                                capturent = false;
                                if (this.capture_flag[i] == false)//keyup 状态
                                {
                                    captureflag = true;
                                }
                                break;
                            }
                        }
                        if(capturent)
                        {
                            captureflag = true;
                        }
                    }
                    else
                    {                        
                        // A first press starts a new log, so old text is cleared.
                        textBoxCapture.Text = "";
                        captureflag = true;
                    }                 
                }
                else
                {
                    // A release before any press is ignored.
                    if(this.captureIndex > 0)
                    {
                        for (int i = this.captureIndex - 1; i >= 0; i--)
                        {
                            if (this.capture_keys[i] == newkey)
                            {
                                if (this.capture_flag[i] == true)//keydown 状态
                                {
                                    captureflag = true;
                                }
                                break;
                            }
                        }
                    }
                }
                if(captureflag)
                {
                    this.capture_keys[this.captureIndex] = newkey;
                    this.capture_flag[this.captureIndex] = pressdownflag;
                    this.capture_time[this.captureIndex] = DateTime.Now;

                    // Shows the delay from the previous recorded event, matching what
                    // buttonsave_Click stores.
                    if (captureIndex > 0)
                    {
                        TimeSpan ts = this.capture_time[this.captureIndex] - this.capture_time[this.captureIndex - 1];
                        int es = (int)(ts.TotalMilliseconds);
                        this.WriteCurrentKey(es.ToString()+" ms\n", Color.Red);
                    }
                    else
                    {
                        this.WriteCurrentKey("\n", Color.Green);
                    }
                    if (pressdownflag == true)
                    {
                        this.WriteCurrentKey(keycode.ToString() + "(Key Down)\n", Color.Green);
                    }
                    else
                    {
                        this.WriteCurrentKey(keycode.ToString() + "(Key up)\n", Color.Blue);
                    }
                    // Advances only for recorded events, so ignored repeats leave no gaps.
                    this.captureIndex++;
                }
            }
            else
            {
                MessageBox.Show(this.capturenotifystr);
            }
        }

        /// <summary>
        /// Only digits and Backspace (char 8) can be typed into the repeat time.
        /// </summary>
        private void textBoxStudytime_KeyPress(object sender, KeyPressEventArgs e)
        {
            //如果输入的不是数字键，也不是Backspace键，则取消该输入
            if (!(Char.IsNumber(e.KeyChar)) && e.KeyChar != (char)8 )
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sends one host's settings to the page. The host's page byte at host + 16 packs proxy in
        /// bits 6 and 7, DPI in bits 3 to 5 and report rate in bits 0 to 2; 0xCA gives proxy 3
        /// shown as 0, DPI 1 and rate 2. Indices 16 and up fall back to host 0.
        /// </summary>
        private void web_send_deviceinfo(int hostindex)
        {
            if (hostindex >= 16)
            {
                hostindex = 0;
            }
            // fnoskeymousepage needs at least 32 entries for host 15.
            byte temp = pelbenixCMD.norsarioDevice.workState.fnoskeymousepage[hostindex + 16];
            // The top values 3 and 7 are sent as 0.
            int proxy_index = ((temp >> 6) & 3);
            if (proxy_index == 3) proxy_index = 0;
            int dpi_index = (((temp >> 3) & 7));
            if (dpi_index == 7) dpi_index = 0;
            int report_rate = ((temp >> 0) & 7);
            byte batery = pelbenixCMD.norsarioDevice.deviceInfo.batery;
            string firmwarestr = jalroRio.DeviceTable.get_devicefirmwareVersionl(pelbenixCMD.norsarioDevice.deviceInfo.version.FWVersion);
            string snstr = pelbenixCMD.norsarioDevice.deviceInfo.sn;
            // The host's ag_mode bit is sent as 0 or 1.
            int ag_mode = (pelbenixCMD.norsarioDevice.workState.ag_mode & (1 << hostindex));
            if (ag_mode>0)
            {
                ag_mode = 1;
            }
            // The host's radio_power bit is sent as 0 or 4.
            int radio_power = (pelbenixCMD.norsarioDevice.workState.radio_power & (1 << hostindex));
            if (radio_power>0)
            {
                radio_power = 4;
            }
            // Extra fields joined by '#': the host's two page bytes, ag mode, power, the DPI flag
            // byte and the high nibble of last_host_index.
            string otherstr = pelbenixCMD.norsarioDevice.workState.fnoskeymousepage[hostindex].ToString()+"#"+ pelbenixCMD.norsarioDevice.workState.fnoskeymousepage[hostindex+16].ToString();
            otherstr += "#"+ag_mode.ToString()+"#"+ radio_power.ToString()+"#"+ pelbenixCMD.norsarioDevice.sys_mode_dpiData[pelbenix.norsarioDevice.PARAM_FLAG].ToString()+ "#" + (pelbenixCMD.norsarioDevice.workState.last_host_index&0xf0).ToString();

            // The field after the report rate is sent as the literal "NC".
            jalroRio.waniweb.websend_currentDeviceinfo(webKitBrowser1,
                hostindex, proxy_index, dpi_index, report_rate, "NC", batery, firmwarestr,snstr, otherstr);
        }

        //升级固件
        private void button2_Click(object sender, EventArgs e)
        {
            // Start button of the local update panel. For USB it confirms, refuses while updating,
            // needs a file picked with "...", takes the PID from the connected interface and
            // starts type 1. For KEYBOARD the button text is its state: Start or Re-start begins a
            // type 2 update, any other text cancels pending commands and resets the panel.
            this.progressBarUpdate.Value = 0;//先设置百分比为0
            // The device is chosen by the combo box text, so typed text other than the two items
            // does nothing.
            if (this.comboBoxUpdateDevice.Text == "USB")
            {
                if (MessageBox.Show("Do you want to update the firmware of "+comboBoxUpdateDevice.Text, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    return;
                }
                // The label text is the only busy marker for the local panel.
                if (labelUpdatefinish.Text == "Updating...")
                {
                    MessageBox.Show("Firmware is updating!");
                    return;
                }
                // Without a picked file the panel stops and later progress goes back to the page.
                if (firmwareupdateInfo.filename =="")
                {
                    this.updatefromFile = false;
                    return;
                }
                // From here on, progress events update the local bar and labels.
                this.updatefromFile = true;
                firmwareupdateInfo.PID = pelbenixCMD.usbInfo.version.PID;
                firmwareupdateInfo.FWversion = pelbenixCMD.usbInfo.version.FWVersion;
                if (dfuusb_onFlag)
                {
                    firmwareupdateInfo.PID = pelbenixDFU.usbInfo.version.PID;
                    firmwareupdateInfo.FWversion = pelbenixDFU.usbInfo.version.FWVersion;
                }
                // The PID box shows the PID without its low four bits: 0x1230 shows as 291
                // (0x123).
                uint usbpid =firmwareupdateInfo.PID>>4;
                this.textBoxpid.Text= usbpid.ToString();
                firmwareupdateInfo.ledtable = "";
                this.labelUpdatefinish.Text = "Updating...";
                this.buttonUpdate.Text = "Updating...";
                start_firmwareUpdate(1,firmwareupdateInfo.filename);
            }
            else if (this.comboBoxUpdateDevice.Text == "KEYBOARD")
            {
                // Only a Start press asks for confirmation; Re-start and Stop go on without it.
                if (this.buttonUpdate.Text == "Start")
                {
                    if (MessageBox.Show("Do you want to update the firmware of " + comboBoxUpdateDevice.Text, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                }
                // Without a file, while still updating, the last stored update is repeated.
                if (firmwareupdateInfo.filename == "")
                {
                    if (this.labelUpdatefinish.Text == "Updating...")
                    {
                        start_firmwareUpdate(firmwareupdateInfo.updatetype, firmwareupdateInfo.filename);
                    }
                    else
                    {
                        this.updatefromFile = false;
                    }
                    return;
                }
                this.updatefromFile = true;
                // Type 2 is forced even if a USB update ran before.
                firmwareupdateInfo.updatetype = 2;
                // The box value is shifted left by four, so 30 gives 480 (0x1E0); non-numeric text
                // makes UInt32.Parse throw.
                firmwareupdateInfo.PID =UInt32.Parse(this.textBoxpid.Text)<<4;
                firmwareupdateInfo.FWversion = 0;
                // Fixed nine-field LED table, so startFirmwareUpdatestart always applies it for
                // panel updates.
                firmwareupdateInfo.ledtable = "1;1;31;1;500;50;100;0;0";
                // While "Updating..." is shown the button text stays and the update request is
                // sent again.
                if (this.buttonUpdate.Text == "Re-start" || this.buttonUpdate.Text == "Start")
                {
                    if (this.labelUpdatefinish.Text != "Updating...")
                    {
                        this.buttonUpdate.Text = "Stop";
                        this.labelUpdatefinish.Text = "Please re-power up your " + comboBoxUpdateDevice.Text;
                    }
                    start_firmwareUpdate(2, firmwareupdateInfo.filename);
                }
                else
                {
                    // Stop: the panel resets and pending commands on the normal interface are
                    // cleared.
                    this.buttonUpdate.Text = "Start";                   
                    this.labelUpdatefinish.Text = "";
                    pelbenixCMD.clear_usbCMD_Request();
                }
            }
            

        }
        private void button1_Click(object sender, EventArgs e)
        {
            
        }


        /// <summary>
        /// Picks a local .wch file and reads the new version from its name: the first two
        /// characters, third and fourth are hex digits, so a name beginning "0A13" gives 10.1.3.
        /// Picking is refused while updating.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "*.wch | *.wch";
            // Checked before the dialog opens, so a running update keeps its file.
            if (this.labelUpdatefinish.Text == "Updating...")
            {
                MessageBox.Show("Firmware is updating!");
                return;
            }
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                firmwareupdateInfo.filename = ofd.FileName;
                string[] pnames = ofd.FileName.Split('\\');
                this.textBoxUpdatefile.Text = pnames[pnames.Length - 1];
                // A name shorter than four characters, or not hex there, makes these parses throw
                // after the file is already stored.
                int h=int.Parse(pnames[pnames.Length - 1].Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                int w=int.Parse(pnames[pnames.Length - 1].Substring(2, 1), System.Globalization.NumberStyles.HexNumber);
                int f = int.Parse(pnames[pnames.Length - 1].Substring(3, 1), System.Globalization.NumberStyles.HexNumber);
                firmwareupdateInfo.newFWversion = h.ToString()+"."+w.ToString()+"."+f.ToString();
                this.labelNewversion.Text ="Ver:"+ firmwareupdateInfo.newFWversion;
                this.labelUpdatefinish.Text = "";
            }
        }

        /// <summary>
        /// Puts the default PID for each device into the box; Start shifts it left by four, so 10
        /// becomes 160 and 30 becomes 480.
        /// </summary>
        private void comboBoxUpdateDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
             switch (this.comboBoxUpdateDevice.Text)
            {
                case "USB":
                    {                        
                        this.textBoxpid.Text = "10";
                        break;
                    }
                case "KEYBOARD":
                    {                        
                        this.textBoxpid.Text = "30";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }    
        }

      /// <summary>
      /// Retry reloads the page choice and hides the no-network panel.
      /// </summary>
      private void buttonnonetwork_Click(object sender, EventArgs e)
        {
            reload_thewebpage();
        }

        /// <summary>
        /// Packet TX shows the hex value field; the sweep hides the channel box, as it covers
        /// channels 2 to 76 itself.
        /// </summary>
        private void comboBoxTesttype_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.comboBoxTesttype.Text =="Packet TX")
            {
                this.labeltestvalue.Visible = true;
                this.textBoxtestValue.Visible = true;
            }
            else
            {
                this.labeltestvalue.Visible = false;
                this.textBoxtestValue.Visible = false;
            }
            if(this.comboBoxTesttype.Text == "Continuous TX Sweep")
            {
                this.labeltestchanel.Text = "Chanel:2-76";
                this.textBoxtestChannel.Visible = false;                
            }
            else
            {
                this.labeltestchanel.Text = "Chanel";
                this.textBoxtestChannel.Visible = true;
            }
        }

        /// <summary>
        /// Builds the six RF test bytes from the panel: byte 1 the test type, byte 3 the power
        /// setting of the chosen option, byte 4 the channel, byte 5 the packet value; bytes 0 and 2
        /// stay 0, and unknown combo text leaves its byte 0.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            byte[] rftestdata = new byte[6];
            switch(this.comboBoxTesttype.Text)
            {
                case "Continuous TX":
                    {
                        rftestdata[1] = (byte)pelbenix.pelbenixCMD.TESTCMD.RF_TESTSELF_CARRIED;
                        break;
                    }
                case "Continuous TX Sweep":
                    {
                        rftestdata[1] = (byte)pelbenix.pelbenixCMD.TESTCMD.RF_TESTSELF_ALL_CARRIED;
                        break;
                    }
                case "Continuous RX":
                    {
                        rftestdata[1] = (byte)pelbenix.pelbenixCMD.TESTCMD.RF_TESTSELF_RXCARRIED;
                        break;
                    }
                case "Packet TX":
                    {
                        rftestdata[1] = (byte)pelbenix.pelbenixCMD.TESTCMD.RF_TESTSELF_NOCARRIED;
                        break;
                    }
                case "Packet RX":
                    {
                        rftestdata[1] = (byte)pelbenix.pelbenixCMD.TESTCMD.RF_TESTSLEF_RXMODE;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            switch (this.comboBoxtestPower.Text)
            {
                case "4dbm":
                    {
                        rftestdata[3] = 0xe5;
                        break;
                    }
                case "0dbm":
                    {
                        rftestdata[3] = 0xb5;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Parsed even when the box is hidden; text that is empty, not a number or above 255
            // makes byte.Parse throw.
            rftestdata[4] = byte.Parse(textBoxtestChannel.Text);
            
            // Hex, so the default "FF" gives 255; also parsed when hidden.
            rftestdata[5] = byte.Parse(textBoxtestValue.Text, System.Globalization.NumberStyles.HexNumber);
            // Same request as the page's "200" command.
            pelbenixCMD.startTestmode_request(rftestdata);

        }

        /// <summary>
        /// Stops the RF test on the device.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            pelbenixCMD.stopTestmode_request();
        }

        /// <summary>
        /// Downloads a firmware file's text from the page root. ".zip" and ".wch" names are turned
        /// into ".txt" first, the body is read in 1024-byte blocks and decoded as ASCII, and any
        /// error is logged and whatever was read so far (possibly "") is returned.
        /// </summary>
        private string get_webfile(string filename)
        {
            string returnvalue="";
            // Both replaces apply anywhere in the name, not only at its end.
            filename = filename.Replace(".zip", ".txt");
            filename = filename.Replace(".wch", ".txt");
            // An invalid root or name makes the Uri constructor throw here, outside the try.
            System.Uri httpUrl = new System.Uri(jalroRio.wanisharetoall.get_customerwebpath() + filename, System.UriKind.Absolute);
            try
            {
                byte[] buf = new byte[1024];
                using (WebClient wc = new WebClient())
                using (HttpWebResponse response = ((HttpWebRequest)WebRequest.Create(httpUrl)).GetResponse() as HttpWebResponse)
                using (Stream stream = response.GetResponseStream())
                {
                    //打开网络连接
                    int count = stream.Read(buf, 0, buf.Length);
                    // Read returns 0 only at the end of the stream, which ends the loop.
                    while (count > 0)
                    {
                        // ASCII decoding turns any byte above 0x7F into '?'.
                        returnvalue += Encoding.ASCII.GetString(buf, 0, count);
                        count = stream.Read(buf, 0, buf.Length);
                    }
                }
            }
            catch (Exception error)
            {
                // Errors are logged only; callers see a short or empty text and leave it to the
                // MD5 check to reject it.
                Console.WriteLine(error.Message);
            }
            return returnvalue;
        }
    }
}
