/*
 * Builds command reports for a USB dongle, sends them, and routes the dongle's replies. Requests
 * go out through usb_send, and many first pass through update_cmdEncode, which XORs bytes 1–15
 * with an AES-derived mask built from usb_rng. Replies enter on_usb_data_receive, which copies
 * them into one shared 64-byte buffer and dispatches on the first byte. The handlers parse fields
 * into usbInfo, usb_id, usb_specid, sndata or pair_data and raise cmd_event_do, while RF data and
 * device-DFU reports go to norsarioDevice. get_hostID_request must run first because it fills
 * usb_rng, and its reply chains straight into get_hostName_request.
 */
using System;

using System.Text;

using jalroRio;



using nRFReadyDongleLibrary;

using System.IO.Ports;

using System.Windows.Forms;


namespace pelbenix

{
    class pelbenixCMD

    {

        #region public Variables

        /// <summary>
        /// Codes passed to cmd_event_do subscribers so they can tell which reply or failure just
        /// happened; ERROR_EVENT is raised when a request's usb_send returns false.
        /// </summary>
        public enum EVENTCODE : int
        {
            ERROR_EVENT = 100,
            GET_USB_ID_EVENT = 101,
            GET_USB_HWFWID_EVENT = 102,
            GET_USB_NAME_EVENT = 103,
            GET_USB_SPECID_EVENT = 104,
            SET_USB_NAME_EVENT = 105,
            START_RFTEST_EVENT = 106,
            STOP_RFTEST_EVENT = 107,
            START_PAIR_EVENT = 108,
            DEVICE_PAIR_REQUEST_EVENT = 109,
            DEVICE_PAIR_DONE_EVENT = 110,
            STOP_PAIR_EVENT = 111,
            GET_DEVICEINFO_EVENT = 112,
        };
        /// <summary>
        /// Sub-command codes in the range 0x11–0x27.
        /// </summary>
        public enum TESTCMD : int
        {
            RF_TEST_NONE = 0x11,
            RF_SET_ANGLE = 0x12,
            RF_PAIR_COMMAND = 0x13,
            RF_ACTIVE_CMD = 0x14,
            RF_ACTIVE_SAVE = 0x15,
            RF_TEST_PER_LINK = 0x16,
            RF_TEST_PER_ING = 0x17,
            RF_TEST_PER_RESULT = 0x18,
            RF_TESTSELF_NOCARRIED = 0x19,
            RF_TESTSELF_CARRIED = 0x1a,
            RF_TESTSLEF_RXMODE = 0x1b,
            RF_TESTSELF_RXCARRIED = 0x1c,
            RF_TESTSELF_ALL_CARRIED = 0x1d,
            RF_TESTOTHER_NOCARRIED = 0x1e,
            RF_TESTOTHER_CARRIED = 0x1f,
            RF_TESTOTHER_RXMODE = 0x20,
            RF_TESTOTHER_RXCARRIED = 0x21,
            RF_TESTOTHER_ALL_CARRIED = 0x22,
            RF_READ_PAIR_ADDRESS = 0x23,
            RF_SYSTEM_INFO = 0x24,
            RF_READ_HEX = 0x25,
            RF_BUILD_DYRO = 0x26,
            RF_TEST_END = 0x27,
        };
        /// <summary>
        /// Command codes carried in byte 0 of every report, both when building requests and when
        /// on_usb_data_receive dispatches replies.
        /// </summary>
        public enum PELBENIXCMD : int
        {
            AG_USB_DONGLE_CMDCLR = 0x01,
            AG_USB_DONGLE_REPORT = 0x02,
            AG_USB_DONGLE_VERSION = 0x03,
            AG_USB_DONGLE_GAMESPEED = 0x04,
            AG_USB_DONGLE_DFU_START = 0x05,
            AG_USB_DEVICE_DFU_START = 0x06,
            AG_USB_DEVICE_DFU_STOP = 0x07,
            AG_USB_DEVICE_DFU_DATA = 0x08,
            AG_USB_TESTMODE_START = 0x09,
            AG_USB_TESTMODE_STOP = 0x0a,
            AG_USB_TESTMODE_DATA = 0x0b,
            AG_USB_DONGLE_PAIR_START = 0x0c,
            AG_USB_DONGLE_PAIR_STOP = 0x0d,
            AG_USB_DEVICE_DFU_ENABLE = 0x0e,
            AG_USB_DEVICE_DFU_HWNAME = 0x0f,
            AG_USB_DEVICE_DFU_CLR = 0x10,
            AG_USB_DEVICE_DFU_HEAD = 0x11,
            AG_USB_DEVICE_DFU_WRITE = 0x12,
            AG_USB_DEVICE_DFU_ACK = 0x13,
            AG_MP_NEW_MD5_USB = 0x14,
            AG_MP_MD5_READ = 0x15,
            AG_MP_HW_READ = 0x16,
            AG_MP_MD5_SAVE = 0x17,
            AG_MP_HW_SAVE = 0x18,
            AG_MP_END = 0x19,
            AG_USB_DEVICE_DFU_RESET = 0x1a,
            AG_USB_DONGLE_PAIR_DEVICEREQUEST = 0x1b,
            AG_USB_DONGLE_PAIR_ALLOW = 0x1c,
            AG_USB_DONGLE_PAIR_SUCCESS = 0x1d,

            AG_USB_DONGLE_VERSIONALL = 0xe0,
            AG_USB_DONGLE_NAME = 0xe1,
            AG_USB_DONGLE_NAME_NEW = 0xe2,
            AG_USB_DONGLE_SPECID = 0xe3,
            AG_SYSINFO_WORKING_STATE = 0xe4,

            AG_USB_PIPE_BUSY = 0xf0,
            AG_USB_RF_DATASTART = 0xf1,
            AG_USB_RF_DATA = 0xf2,
            AG_USB_DATA_RF_SENT = 0xf3,
            AG_USB_DEVICE_ACK = 0xf4,
            AG_USB_OTHERRF_START = 0xf5,
            AG_USB_OTHERRF_DATA = 0xf6,
            AG_USB_CMD_START = 0xfd,
            AG_USB_PIPE_IDLE = 0xfe,
            AG_USB_DATA_ERROR = 0xff,
        };
        public delegate void cmd_event(int event_code);
        public delegate void dfu_start_event(uint pid);

        #endregion
        #region private Variables

        /// <summary>
        /// Invoked without a null check throughout this class, so at least one handler must be
        /// subscribed before any request is sent or any reply arrives.
        /// </summary>
        public event cmd_event cmd_event_do;
        public event dfu_start_event dfu_start_event_do;

        public int firmwareLanguage;

        public string deviceinfo = "";
        /// <summary>
        /// Filled piecewise: version fields by get_hostID, then sn and Name by get_hostName.
        /// </summary>
        public norsarioDevice.device_info usbInfo;
        /// <summary>
        /// Set to size - 1 on every received report.
        /// </summary>
        int usbReportSize = 32;
        /// <summary>
        /// Shared receive buffer that every reply handler reads by fixed offsets; bytes past the
        /// latest copied length keep values from earlier reports.
        /// </summary>
        byte[] usbDataRevceiveBuffer = new byte[64];

        /// <summary>
        /// Five random bytes from get_hostID_request; they seed update_cmdEncode's mask and the
        /// request bodies for name, spec ID and device info.
        /// </summary>
        public byte[] usb_rng = new byte[5];
        public byte[] usb_id = new byte[5];
        /// <summary>
        /// Filled by get_hostSpecID or set_randomPair and embedded at bytes 26–30 of the set-name
        /// request.
        /// </summary>
        public byte[] usb_specid = new byte[5];
        /// <summary>
        /// Holds the first 32 bytes of the latest pair-request or pair-done report, command byte
        /// included, for event handlers to read.
        /// </summary>
        public byte[] pair_data = new byte[32];

        public byte usbactiveSate;

        public nRFReadyDongleLibrary.nRFReadyDongle usbDongle;

        public norsarioHexfile wanihexfile;

        public norsarioDevice norsarioDevice = new norsarioDevice();

        /// <summary>
        /// Bytes 0–10 come from the version reply (get_hostID) and bytes 11–15 from the name reply
        /// (get_hostName); usbInfo.sn is decoded from the whole 16.
        /// </summary>
        byte[] sndata = new byte[16];

        #endregion
        #region norsarioDEVICE initialization
        /// <summary>
        /// Links norsarioDevice back to this object and forwards its callbacks. The cmd_event
        /// lambda reads cmd_event_do each time it fires, so later subscribers are reached.
        /// dfu_start_event_do, however, is copied as it stands now, so handlers added to it after
        /// this call are not forwarded.
        /// </summary>
        public void pelbenixCMD_init(int language)
        {
            norsarioDevice.pelbenixCMD = this;
            norsarioDevice.cmd_event = e => cmd_event_do((int)e);
            norsarioDevice.dfu_start_event = dfu_start_event_do;
            firmwareLanguage = language;
        }

        public void on_usbconnect()
        {

        }

        public void on_usb_disconnect()
        {

        }

        /// <summary>
        /// size counts one byte more than the payload, so size must be between 1 and 65 for the
        /// copy into the 64-byte buffer to succeed. For example, size 33 copies 32 bytes. The DFU
        /// cases pass the raw usbData rather than the buffer copy.
        /// </summary>
        public void on_usb_data_receive(byte[] usbData, int size)
        {
            usbReportSize = size - 1; System.Array.Copy(usbData, usbDataRevceiveBuffer, usbReportSize);

            switch (usbDataRevceiveBuffer[0]) //CMD
            {
                case (byte)PELBENIXCMD.AG_USB_DONGLE_VERSIONALL:
                    {
                        get_hostID();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_NAME:
                    {
                        get_hostName();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_SPECID:
                    {
                        get_hostSpecID();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_NAME_NEW:
                    {
                        set_hostName();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_DFU_START:
                    {

                        start_usb_DFU();
                        break;
                    }

                case (byte)PELBENIXCMD.AG_USB_TESTMODE_START:
                    {

                        startTestmode();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_TESTMODE_STOP:
                    {

                        stopTestmode();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_PAIR_START:
                    {

                        startPairmode();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_PAIR_DEVICEREQUEST:
                    {
                        getDevicePairRequest(usbDataRevceiveBuffer);
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_PAIR_SUCCESS:
                    {
                        getDevicePairDone(usbDataRevceiveBuffer);
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_DONGLE_PAIR_STOP:
                    {

                        stopPairmode();
                        break;
                    }
                case (byte)PELBENIXCMD.AG_USB_RF_DATA:
                    {
                        norsarioDevice.on_usbDataReceive(usbDataRevceiveBuffer);
                        break;

                    }
                case (byte)PELBENIXCMD.AG_USB_DEVICE_DFU_START:
                case (byte)PELBENIXCMD.AG_USB_DEVICE_DFU_STOP:
                case (byte)PELBENIXCMD.AG_USB_DEVICE_DFU_ACK:
                    {
                        norsarioDevice.on_device_DFU(usbData);
                        break;

                    }
                case (byte)PELBENIXCMD.AG_SYSINFO_WORKING_STATE: {
                        get_workingDevice_info();
                        break;
                    }

            }

            // Runs after every report, including command codes that match no case.
            norsarioDevice.on_activeMode();

        }



        /// <summary>
        /// Returns the negation of usbSendData's result. With no dongle assigned, ret stays true
        /// and the method returns false, which callers such as get_hostID_request treat as failure.
        /// </summary>
        public bool usb_send(byte[] cmd_data)
        {
            bool ret = true;
            if (usbDongle != null)
            {
                ret = usbDongle.usbSendData(cmd_data);
            }

            return !ret;
        }
        #endregion
        /// <summary>
        /// Builds the mask from usb_rng bytes 0, 3, 2, 1 followed by twelve constant bytes, runs it
        /// through AES_Encrypt, and XORs it into cmdData in place. Byte 0 stays readable so the
        /// receiver can dispatch. Only indices 1–15 change. A 9-byte command has bytes 1–8 masked,
        /// and a 32-byte command keeps bytes 16–31 as they were. Because the mask depends on
        /// usb_rng, get_hostID_request must have run beforehand.
        /// </summary>
        public byte[] update_cmdEncode(byte[] cmdData)
        {
            byte[] sn = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] tkey = new byte[16] { usb_rng[0], usb_rng[3], usb_rng[2], usb_rng[1], 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            aes a = new aes();

            tkey = a.AES_Encrypt(tkey, sn);



            int len = cmdData.Length;
            if (len > 16)
                len = 16;
            for (int i = 1; i < len; i++)
            {
                cmdData[i] ^= tkey[i];
            }

            return cmdData;

        }
        #region pelbenixCMD function

        public bool clear_usbCMD_Request()
        {
            // Sent unencoded. The first byte equals AG_USB_DONGLE_CMDCLR.
            byte[] cmdData = new byte[4] { 0x01, 0x01, 0x02, 0x00 };
            return usb_send(cmdData);
        }
        void clear_usbCMD()
        {

        }



        public bool strat_usbCMD_Request()
        {
            byte state = 0x00;
            byte product = 1;

            // Sent unencoded: command, the constant 0x02, then state and product bytes.
            byte[] cmdData = new byte[4] { (byte)(PELBENIXCMD.AG_USB_CMD_START), 0x02, state, product };
            return usb_send(cmdData);
        }

        void strat_usbCMD()
        {

        }


        public bool set_gameSpeed_Request(byte timer_ms)
        {
            // Byte 1 is 0x01, followed by the single timer_ms byte; the report is not masked.
            byte[] cmdData = new byte[3] { (byte)(PELBENIXCMD.AG_USB_DONGLE_GAMESPEED), 0x01, timer_ms };
            return usb_send(cmdData);
        }
        void set_gameSpeed()
        {

        }



        /// <summary>
        /// Draws fresh usb_rng bytes and sends them in clear after the command byte. This changes
        /// the mask update_cmdEncode will use from now on.
        /// </summary>
        public void get_hostID_request()
        {

            using (System.Security.Cryptography.RNGCryptoServiceProvider r = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                r.GetBytes(usb_rng);
            }

            byte[] cmdData = new byte[6] { (byte)(PELBENIXCMD.AG_USB_DONGLE_VERSIONALL), usb_rng[0], usb_rng[1], usb_rng[2], usb_rng[3], usb_rng[4] };
            if (usb_send(cmdData) == false)
            {
                cmd_event_do((int)EVENTCODE.ERROR_EVENT);
            }

        }

        /// <summary>
        /// Decrypts only bytes 4–19 in place, then checks that bytes 4 and 5 are 0x01 and 0x02
        /// before accepting the reply. GET_USB_ID_EVENT fires before the fields are parsed, so its
        /// handlers still see the previous values. GET_USB_HWFWID_EVENT fires after parsing.
        /// </summary>
        void get_hostID()
        {
            byte[] sn = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] outdata = new byte[16];
            byte[] gReportIn;

            aes a = new aes();
            System.Array.Copy(usbDataRevceiveBuffer, 4, outdata, 0, 16);
            gReportIn = a.AES_Decrypt(outdata, sn);
            System.Array.Copy(gReportIn, 0, usbDataRevceiveBuffer, 4, 16);


            if ((usbDataRevceiveBuffer[4] == 0x01) && (usbDataRevceiveBuffer[5] == 0x02))
            {
                cmd_event_do((int)EVENTCODE.GET_USB_ID_EVENT);

                usbactiveSate = usbDataRevceiveBuffer[2];
                System.Array.Copy(usbDataRevceiveBuffer, 6, usb_id, 0, 5);
                usbInfo.version.valid = true;

                // Fields from offset 11 are little-endian: productType at 11–12, PID at 13–16,
                // HWVersion at 17–18, FWVersion at 19–20. For example, PID bytes 34 12 00 00 give
                // 0x1234, and pid becomes 0x123.
                int i = 11;
                usbInfo.version.productType = ((ushort)(usbDataRevceiveBuffer[i + 0] | usbDataRevceiveBuffer[i + 1] << 8));
                usbInfo.version.PID = ((uint)(usbDataRevceiveBuffer[i + 2] | usbDataRevceiveBuffer[i + 3] << 8 | usbDataRevceiveBuffer[i + 4] << 16 | usbDataRevceiveBuffer[i + 5] << 24));
                usbInfo.version.HWVersion = ((ushort)(usbDataRevceiveBuffer[i + 6] | usbDataRevceiveBuffer[i + 7] << 8));
                usbInfo.version.FWVersion = ((ushort)(usbDataRevceiveBuffer[i + 8] | usbDataRevceiveBuffer[i + 9] << 8));
                usbInfo.version.pid = usbInfo.version.PID >> 4;

                // Bytes 21–31 fill sndata[0..10]; get_hostName adds the other five.
                System.Array.Copy(usbDataRevceiveBuffer, i + 10, sndata, 0, 11);
                cmd_event_do((int)EVENTCODE.GET_USB_HWFWID_EVENT);
                // Chains the name request, so a successful version reply always leads to a name
                // query.
                get_hostName_request();
            }
            return;
        }



        /// <summary>
        /// Returns false without sending when the UTF-8 form exceeds 22 bytes, which is the room
        /// between offsets 4 and 25. Layout: command, 0x01, 0x02, length, name bytes, then
        /// usb_specid at 26–30. Masking changes only bytes 1–15, so a long name's tail and the spec
        /// ID go out unmasked.
        /// </summary>
        public bool set_hostName_request(string strName)
        {
            byte[] cmdData = Encoding.UTF8.GetBytes(strName);
            if (cmdData.Length > 22)
                return false;

            byte[] temp = new byte[32];
            temp[0] = (byte)(PELBENIXCMD.AG_USB_DONGLE_NAME_NEW);
            temp[1] = 0x01;
            temp[2] = 0x02;
            temp[3] = (byte)cmdData.Length;
            for (int i = 0; i < cmdData.Length; i++)
            {
                temp[4 + i] = cmdData[i];
            }

            System.Array.Copy(usb_specid, 0, temp, 26, 5); //change random pair

            temp = update_cmdEncode(temp);

            if (usb_send(temp) == true)
                return true;

            return false;
        }

        void set_hostName()
        {
            cmd_event_do((int)EVENTCODE.SET_USB_NAME_EVENT);
        }

        /// <summary>
        /// The body is one fixed byte followed by usb_rng repeated three times, filling bytes 1–15.
        /// It is passed through AES_Decrypt, and only the first 5 output bytes are sent, after a
        /// length byte of 5.
        /// </summary>
        void get_hostName_request()
        {
            byte[] body = new byte[16];
            body[0] = 0x20;
            for (int i = 0; i < 5; i++)
            {
                body[i + 1] = usb_rng[i];
                body[i + 6] = usb_rng[i];
                body[i + 11] = usb_rng[i];
            }
            byte[] tkey = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            aes a = new aes();
            byte[] encodeBody = a.AES_Decrypt(body, tkey);



            byte[] cmdData = new byte[7] { (byte)(PELBENIXCMD.AG_USB_DONGLE_NAME), 0x05, encodeBody[0], encodeBody[1], encodeBody[2], encodeBody[3], encodeBody[4] };
            if (usb_send(cmdData) == false)
            {
                cmd_event_do((int)EVENTCODE.ERROR_EVENT);
            }


        }

        /// <summary>
        /// Accepts the reply only when byte 1 is at most 30. Bytes 2–6 complete sndata, and the
        /// serial string is taken up to the first 0x00 or 0xff, so it may be empty. The name length
        /// sits at byte 7 and the name starts at byte 8; for example, length 4 reads bytes 8–11.
        /// </summary>
        void get_hostName()
        {
            if (usbDataRevceiveBuffer[1] <= 30)
            {
                System.Array.Copy(usbDataRevceiveBuffer, 2, sndata, 11, 5);
                int count = 0;
                for (count = 0; count < sndata.Length; count++)
                {
                    if (sndata[count] == 0xff || sndata[count] == 0x00)
                        break;
                }
                usbInfo.sn = "";
                if (count > 0)
                {
                    byte[] tempdata = new byte[count];
                    System.Array.Copy(sndata, 0, tempdata, 0, tempdata.Length);
                    // Decoded with the system default code page, unlike the name below, which is
                    // decoded as UTF-8.
                    usbInfo.sn += System.Text.Encoding.Default.GetString(tempdata);
                }

                int ilen = 7;
                byte[] name = new byte[usbDataRevceiveBuffer[ilen]];
                System.Array.Copy(usbDataRevceiveBuffer, ilen + 1, name, 0, usbDataRevceiveBuffer[ilen]);
                usbInfo.Name = System.Text.Encoding.UTF8.GetString(name);



                cmd_event_do((int)EVENTCODE.GET_USB_NAME_EVENT);

                Console.WriteLine("usb_name:{0}", usbInfo.Name);

            }
        }

        /// <summary>
        /// Same body construction as get_hostName_request, but sent with AG_SYSINFO_WORKING_STATE.
        /// </summary>
        public void get_deviceinfo_request()
        {
            byte[] body = new byte[16];
            body[0] = 0x20;
            for (int i = 0; i < 5; i++)
            {
                body[i + 1] = usb_rng[i];
                body[i + 6] = usb_rng[i];
                body[i + 11] = usb_rng[i];
            }
            byte[] tkey = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            aes a = new aes();
            byte[] encodeBody = a.AES_Decrypt(body, tkey);



            byte[] cmdData = new byte[7] { (byte)(PELBENIXCMD.AG_SYSINFO_WORKING_STATE), 0x05, encodeBody[0], encodeBody[1], encodeBody[2], encodeBody[3], encodeBody[4] };
            if (usb_send(cmdData) == false)
            {
                cmd_event_do((int)EVENTCODE.ERROR_EVENT);
            }

        }

        /// <summary>
        /// Byte 1 gives the payload length (at most 30). The payload starts at byte 2 and is stored
        /// as a hex string in deviceinfo.
        /// </summary>
        void get_workingDevice_info()
        {
            if (usbDataRevceiveBuffer[1] <= 30)
            {
                byte[] info = new byte[usbDataRevceiveBuffer[1]];
                System.Array.Copy(usbDataRevceiveBuffer, 2, info, 0, usbDataRevceiveBuffer[1]);
                deviceinfo = wanisharetoall.ToHexString(info);

                cmd_event_do((int)EVENTCODE.GET_DEVICEINFO_EVENT);
                Console.WriteLine("Device Version:{0}", deviceinfo);

            }
        }

        /// <summary>
        /// Next(0, 255) has an exclusive upper bound, so each byte falls in 0–254. The result is
        /// not sent until set_hostName_request.
        /// </summary>
        public void  set_randomPair()
        {
            Random rd = new Random();
            usb_specid[0] = (byte)rd.Next(0, 255);
            usb_specid[1] = (byte)rd.Next(0, 255);
            usb_specid[2] = (byte)rd.Next(0, 255);
            usb_specid[3] = (byte)rd.Next(0, 255);
            usb_specid[4] = (byte)rd.Next(0, 255);
        }

        /// <summary>
        /// Same body construction as get_hostName_request, sent with AG_USB_DONGLE_SPECID.
        /// </summary>
        public void get_hostSpecID_request()
        {
           
            byte[] body = new byte[16];
            body[0] = 0x20;
            for (int i = 0; i < 5; i++)
            {
                body[i + 1] = usb_rng[i];
                body[i + 6] = usb_rng[i];
                body[i + 11] = usb_rng[i];
            }
            byte[] tkey = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            aes a = new aes();
            byte[] encodeBody = a.AES_Decrypt(body, tkey);
            



            byte[] cmdData = new byte[7] { (byte)(PELBENIXCMD.AG_USB_DONGLE_SPECID), 0x05, encodeBody[0], encodeBody[1], encodeBody[2], encodeBody[3], encodeBody[4] };
            if (usb_send(cmdData) == false)
            {
                cmd_event_do((int)EVENTCODE.ERROR_EVENT);
            }
        }

        /// <summary>
        /// Accepts only a 5-byte payload (byte 1 == 5), which it copies from bytes 2–6 into
        /// usb_specid.
        /// </summary>
        void get_hostSpecID()
        {
            if (usbDataRevceiveBuffer[1] == 5)
            {
                System.Array.Copy(usbDataRevceiveBuffer, 2, usb_specid, 0, 5);
                cmd_event_do((int)EVENTCODE.GET_USB_SPECID_EVENT);
                Console.WriteLine("usb_name:{0}", wanisharetoall.ToHexString(usb_specid));

            }
        }
        /// <summary>
        /// Layout: command, 0x01, 0x02, dfutype, then five bytes from Next(255), each in 0–254. All
        /// eight bytes after the command are masked.
        /// </summary>
        public bool start_usb_DFU_Request(byte[] usbAdd, byte dfutype)
        {
            Random r = new Random();
            byte[] cmdData = new byte[9] { (byte)(PELBENIXCMD.AG_USB_DONGLE_DFU_START), 0x01, 0x02, dfutype, 0x00, 0x00, 0x00, 0x00, 0x00 };

            for (int i = 0; i < 5; i++)
            {
                cmdData[4 + i] = (byte)r.Next(255);
            }
            
            cmdData = update_cmdEncode(cmdData);
            return usb_send(cmdData);
        }

        void start_usb_DFU()
        {

        }

        /// <summary>
        /// testInfo must hold at least 6 bytes; they are placed at offsets 3–8 before masking.
        /// </summary>
        public bool startTestmode_request(byte[] testInfo)
        {
            byte[] cmdbuffer = new byte[9] { (byte)(PELBENIXCMD.AG_USB_TESTMODE_START), 0x01, 0x02, testInfo[0], testInfo[1], testInfo[2], testInfo[3], testInfo[4], testInfo[5] };
            cmdbuffer = update_cmdEncode(cmdbuffer);
            return usb_send(cmdbuffer);
        }

        void startTestmode()
        {
            cmd_event_do((int)EVENTCODE.START_RFTEST_EVENT);
        }
        public bool stopTestmode_request()
        {
            byte[] cmdbuffer = new byte[4] { (byte)(PELBENIXCMD.AG_USB_TESTMODE_STOP), 0x01, 0x02, 0x00 };
            cmdbuffer = update_cmdEncode(cmdbuffer);
            return usb_send(cmdbuffer);
        }
        void stopTestmode()
        {
            cmd_event_do((int)EVENTCODE.STOP_RFTEST_EVENT);
        }

        public bool startPairmode_request()
        {
            byte[] data = new byte[4] { (byte)(PELBENIXCMD.AG_USB_DONGLE_PAIR_START), 0x01, 0x02, 0x00 };
            data = update_cmdEncode(data);
            return usb_send(data);
        }
        void startPairmode()
        {
            cmd_event_do((int)EVENTCODE.START_PAIR_EVENT);
        }

        /// <summary>
        /// DeviceAddress must hold at least 5 bytes. Byte 3 carries that count (5) and bytes 4–8
        /// the address.
        /// </summary>
        public bool allowDevice_pair( byte[] DeviceAddress)
        {
            byte[] data = new byte[9] { (byte)(PELBENIXCMD.AG_USB_DONGLE_PAIR_ALLOW), 0x01, 0x02,5, DeviceAddress[0], DeviceAddress[1], DeviceAddress[2], DeviceAddress[3], DeviceAddress[4] };
            data = update_cmdEncode(data);
            return usb_send(data);

        }
        void getDevicePairRequest(byte[] data)
        {
            // Copies 32 bytes from the shared buffer, so a handler reading pair_data sees byte 0
            // as the command code.
            System.Array.Copy(data, pair_data, 32);
            cmd_event_do((int)EVENTCODE.DEVICE_PAIR_REQUEST_EVENT);
        }

        void getDevicePairDone(byte[] data)
        {
            System.Array.Copy(data, pair_data, 32);
            Console.WriteLine("Pair Done:{0}",wanisharetoall.ToHexString( pair_data));
            cmd_event_do((int)EVENTCODE.DEVICE_PAIR_DONE_EVENT);
        }

        public bool stopPairmode_request()
        {
            byte[] data = new byte[4] { (byte)(PELBENIXCMD.AG_USB_DONGLE_PAIR_STOP), 0x01, 0x02, 0x00 };
            data = update_cmdEncode(data);
            return usb_send(data);
        }
        void stopPairmode()
        {
            cmd_event_do((int)EVENTCODE.STOP_PAIR_EVENT);
        }

        /// <summary>
        /// Byte 4 is 0x01 unless usbID[0] is 0x28, in which case it is 0x00. When flag is false,
        /// bytes 4–6 become 0x00, 0x00, 0x01, which overwrites usbID[0] and usbID[1] in the report.
        /// The whole 10-byte report is masked.
        /// </summary>
        public bool start_device_DFU_Request(bool flag,byte[] usbID)
        {
            byte[] cmdData = new byte[10] { (byte)(PELBENIXCMD.AG_USB_DEVICE_DFU_START), 0x01, 0x02, 0x06, 0x01, usbID[0],usbID[1],usbID[2],usbID[3],usbID[4]};
            if (usbID[0] == 0x28)
                cmdData = new byte[10] { (byte)(PELBENIXCMD.AG_USB_DEVICE_DFU_START), 0x01, 0x02, 0x06,0x00, usbID[0], usbID[1], usbID[2], usbID[3], usbID[4] };
            if(flag == false)
            {
                cmdData[4] = 0x00;
                cmdData[5] = 0x00;
                cmdData[6] = 0x01;
            }

            cmdData = update_cmdEncode(cmdData);
            return usb_send(cmdData);
        }
        /// <summary>
        /// Sends dfuData exactly as given, without update_cmdEncode; the caller formats the report.
        /// </summary>
        public bool send_device_DFU_data(byte[] dfuData)
        {
            return usb_send(dfuData);
        }
        void start_device_DFU()
        {

        }
        public bool stop_device_DFU_Request()
        {
            byte[] cmdbuffer = new byte[4] { (byte)(PELBENIXCMD.AG_USB_DEVICE_DFU_STOP), 0x01, 0x02, 0x00 };
            cmdbuffer = update_cmdEncode(cmdbuffer);
            return usb_send(cmdbuffer);
        }
        void stop_device_DFU()
        {

        }

        #endregion

        /// <summary>
        /// Requires wanihexfile to be assigned; it formats the version that get_hostID parsed into
        /// usbInfo.
        /// </summary>
        public string get_Version()
        {
            return wanihexfile.get_Version(usbInfo.version);
        }



    }
}
