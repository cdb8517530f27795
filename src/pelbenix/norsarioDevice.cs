/*
 * Drives a wireless device by sending framed commands through pelbenixCMD.usb_send and reading its
 * replies. Each request is cut into bags of at most device_ackmaxsize payload bytes. Each reply
 * frame passed to on_usbDataReceive acknowledges the current bag and appends its payload to
 * rx_buffer until a frame carries the 0x80 last-bag flag. Configuration requests (name, work
 * state, color, DPI, serial number, flash tables, read-all) store a mode, a step and the command
 * data, then call on_activeMode, which moves at most one step per call and waits on tx_finish_flag
 * and rx_finish_flag, so it has to be called again as replies arrive. Firmware update and MP mode
 * keep their own step fields, which on_device_DFU and on_device_MPmode change from device acks
 * while on_activeMode sends the frame for the current step. Results go out through cmd_event (and
 * dfu_start_event), so pelbenixCMD and cmd_event must be assigned before any request.
 */
using System;
using System.Text;
using ICSharpCode;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Security.Cryptography;
using jalroRio;

namespace pelbenix
{
    class norsarioDevice
    {

        //全部设定名称
        public  static int SENSORDPI_START = 0;					// 0
        /// <summary>
        /// Byte offsets into sys_mode_dpiData, each built from the one before it in the static
        /// initializer: MOUSEINDEX = 0 + 48, up to DPIDATANC2 = 59, and MOUSESAMPLETIME + 2 leaves
        /// offset 54 unnamed. The chain is evaluated once, so assigning one of these public fields
        /// at run time does not move the ones after it.
        /// </summary>
        public  static int MOUSEINDEX = SENSORDPI_START+48;		// 48
        public  static int MOUSEPAGEMAX = MOUSEINDEX+1;			// 49
        public  static int RTC_TIME_MS = MOUSEPAGEMAX + 1;			// 50
        public  static int KEYSCANTIME = RTC_TIME_MS + 1;    		// 51
        public  static int BATSCANTIME = KEYSCANTIME + 1;          // 52
        public  static int MOUSESAMPLETIME = BATSCANTIME + 1 ;     //   53
        public  static int ZOOMKEYTIMEL = MOUSESAMPLETIME + 2;     // 55
        public  static int ZOOMKEYTIMEH = ZOOMKEYTIMEL + 1;		//56
        public  static int SENSOROPENFLAG = ZOOMKEYTIMEH + 1;  //57
        public  static int PARAM_FLAG = SENSOROPENFLAG + 1;  //58
        public  static int DPIDATANC2 = PARAM_FLAG + 1;  //59
        /// <summary>
        /// SYSMODEDPIDATASIZE = 59 + 4 = 63, the length of sys_mode_dpiData and so the number of
        /// bytes taken from a DPI read reply.
        /// </summary>
        public  static int SYSMODEDPIDATASIZE = DPIDATANC2 + 4;

        //USB-DFU设定
        #region 设备主动模式


        private WANIDEVICEACTIVE_MODE norsario_avticeMode;
        /// <summary>
        /// Current firmware-update step. on_device_DFU moves it as acks arrive, and each
        /// on_activeMode call in DEVICE_DFU_MODE sends the frame for whatever step it holds, so a
        /// step's frame goes out again on every call until its ack changes the step.
        /// </summary>
        private DFU_STED_T dfu_step;
        /// <summary>
        /// Current MP-mode step: advanced by on_device_MPmode, set back to ENABLE by
        /// mpMode_timerout, and turned into a frame by on_activeMode in MP_MODE_SETTING.
        /// </summary>
        private MPMODE_STED_T mp_step;
        /// <summary>
        /// Caller's buffer from start_MPMode_Setting, held by reference and written in place.
        /// Replies fill bytes 0-39 and 42-51, DATA1_SAVE sends bytes 0-23 and DATA2_SAVE sends
        /// bytes 24-51, so it needs at least 52 bytes.
        /// </summary>
        private byte[] mp_hwdata;
        /// <summary>
        /// Bit flags from start_MPMode_Setting that steer MP mode. Bit 0x01 picks MD5_NEWFROMUSB
        /// after boot-enable and keeps bytes 0-15 from the device MD5 read. Bit 0x02 keeps bytes
        /// 16-23 and decides whether the USB MD5 is followed by a device MD5 read. Bit 0x04 skips
        /// SN_READ and keeps bytes 24-39. With 0x01 and 0x02 both clear, boot-enable also fills
        /// bytes 44-49. The USB-MD5 ack sets 0x01 itself.
        /// </summary>
        int mp_flag=0;
        private String dfu_hexfileName;
        private bool read_hex_flag;
        private bool hexdata_end_flag;
        private bool heddata_error_flag;
        byte[] hexlinedata = new byte[16];
        private int hexlinedatacnt;
        private UInt32 hexlineaddress;
        /// <summary>
        /// Five-byte address of the device being updated. start_deviceDFU replaces this array with
        /// the caller's own, and a boot-enable ack copies the reported address into it, so that
        /// caller's array gets overwritten.
        /// </summary>
        byte[] dfuDevice_address = new byte[5];
        /// <summary>
        /// LED settings that out_data serializes into bytes 9-22 of the enable frame before those
        /// bytes are masked.
        /// </summary>
        private dfu_ledTable_t dfu_ledTable;
        /// <summary>
        /// Five random bytes drawn in start_deviceDFU. They are sent in clear in bytes 2-6 of the
        /// enable frame and are the only variable input to the masking key. A boot-enable ack is
        /// accepted only when its bytes 10-14 equal them.
        /// </summary>
        byte[] dfu_rngdata = new byte[5];
        /// <summary>
        /// Byte address of the 1024-byte page being written. It starts at the hex file's
        /// flash_lowAdd and moves in steps of 1024; divided by 1024 it indexes hexfiledataenable.
        /// </summary>
        uint hex_page_address;
        /// <summary>
        /// Chunk number within the current page. It is sent in byte 1 of each write frame and
        /// matched against byte 3 of the write ack; a page takes 35 chunks, indices 0-34.
        /// </summary>
        byte dfu_page_index;
        /// <summary>
        /// Byte offset of the next chunk inside the current page, stepping by 30 through 0, 30, …,
        /// 1020. The ack after 1020 takes it to 1050, which ends the page.
        /// </summary>
        int dfu_data_index;
        /// <summary>
        /// When set, empty pages are not skipped: every page from low to high address gets a
        /// header, with byte 2 set to 1 for pages that hold no hex data.
        /// </summary>
        bool dfu_bank_page_erase_flag;
        /// <summary>
        /// True once the target address is known. start_deviceDFU sets it when the given address
        /// differs in any byte from its built-in default. Otherwise the first boot-enable ack that
        /// echoes the random bytes supplies the address and sets it.
        /// </summary>
        private bool dfu_address_flag;
        /// <summary>
        /// Lets the hex file's settings page be sent once per run. FLASH_HEAD sets it when it jumps
        /// to dfu_setting_address after the last main page; DFU_SETTING_CLR and start_deviceDFU
        /// clear it.
        /// </summary>
        private bool dfu_setting_flag;
        /// <summary>
        /// Firmware-update steps. The usual path is DEVICE_START_DFU, then DFU_ENABLE after the
        /// start reply, back to DEVICE_START_DFU when the address is first learned, and DFU_ENABLE
        /// again. After that come DFU_SETTING_CLR, DFU_FLASH_HEAD and DFU_FLASH_WRITE alternating
        /// per page, and finally DFU_RESET. NONE and DFU_ERROR have no case in on_activeMode, so
        /// nothing is sent while the step holds them.
        /// </summary>
        public enum DFU_STED_T
        {
            NONE,
            DEVICE_START_DFU,
            DFU_ENABLE,
            DFU_HWNAME,
            DFU_SETTING_CLR,    
            DFU_FLASH_HEAD,
	        DFU_FLASH_WRITE,
            DFU_RESET,
            DFU_ERROR
        };

        /// <summary>
        /// MP-mode steps. mpMode_timerout tests them with &gt; ENABLE, so declaration order
        /// matters: every step declared after ENABLE counts as already started.
        /// </summary>
        public enum MPMODE_STED_T
        {
            NONE,
            DEVICE_MPMODE_START,
            ENABLE,
            MD5_NEWFROMUSB,
            MD5_READFROMDEVICE,
            SN_READ,
            DATA1_SAVE,
            DATA2_SAVE,
            END,
            ERROR
        };


        /// <summary>
        /// Selects the state machine on_activeMode runs. NONE matches no case, so on_activeMode
        /// does nothing until a request method sets another value.
        /// </summary>
        public enum WANIDEVICEACTIVE_MODE
        {
            NONE,
            UPDATE_THE_NAME,
            READ_WORK_STATE,
            UPDATE_WORK_STATE,
            READ_COLOR_DATA,
            UPDATE_COLOR_DATA,
            SAVE_COLOR_DATA,
            CLEAR_COLOR_DATA,
            READ_DPI_DATA,
            UPDATE_DPI_DATA,
            READ_FLASH_TABLE,
            UPDATE_FLASH_TABLE,
            DEVICE_DFU_MODE,
            DEVICE_READ_ALL,
            READ_DEVICE_SN,

            MP_MODE_SETTING
        };
        /// <summary>
        /// Codes carried in byte 2 of a DFU ack frame (ackData[2]); on_device_DFU and
        /// on_device_MPmode switch on them.
        /// </summary>
        public enum AG_DEVICE_DFU_CMD
        { 
            AGLL_BOOT_ENABLE    		= 1,	//开启 BOOT LDR 
	        AGLL_DFU_BONDNONE    		= 2,	//蓝牙连接设备断开
	        AGLL_DFU_HW_READ     		= 3,	//读取设备硬件ID
	        AGLL_DFU_HW_SAVE     		= 4,	//对比设备硬件ID -是否需要强制升级
	        AGLL_DFU_MD5_READ     		= 5,	//读取设备MD5
	        AGLL_DFU_MD5_SAVE     		= 6,	//对比设备MD5  -是否需要强制升级
	        AGLL_NEW_MD5_USB     		= 7,	//返回USB MD5
	        AGLL_MP_MODE_END	     		= 8,	//MP模式结束

            AGLL_DEVICE_DFU_HWNAME      = 9,	//读取设备HW NAME信息
	        AGLL_DFU_SETTING_CLR        = 10,	//擦除数据区
	        AGLL_DFU_FLASH_HEAD         = 11,	//写入一页数据前的头
	        AGLL_DFU_FLASH_WRITE        = 12,	//写入一页数据
	        AGLL_DFU_RESET              = 13,	//重启
	        AGLL_DFU_ERROR              = 14,   //返回错误信息

            AGLL_DFU_RESET_RESTART      = 15,
        };

        /// <summary>
        /// LED settings as a 14-byte little-endian record: four single bytes, then five 16-bit
        /// values at offsets 4, 6, 8, 10 and 12.
        /// </summary>
        public struct dfu_ledTable_t
        {
            public byte enable;
            public byte led_type;
            public byte led_pin;
            public byte led_pin_active;
            public ushort led_sucess_time;
            public ushort led_pin_on;
            public ushort led_pin_off;
            public ushort led_pwm_on;
            public ushort led_pwm_off;
            public void setledTable(byte enable, byte type, byte pin, byte active, ushort successTime, ushort led_onTime, ushort led_offTime, ushort pwm_onTime, ushort pwm_offTime)
            {
                this.enable = enable;
                this.led_type = type;
                this.led_pin = pin;
                this.led_pin_active = active;
                this.led_sucess_time = successTime;
                this.led_pin_on = led_onTime;
                this.led_pin_off = led_offTime;
                this.led_pwm_on = pwm_onTime;
                this.led_pwm_off = pwm_offTime;
            }
            /// <summary>
            /// Reads the 14-byte layout, so data must hold at least 14 bytes. BitConverter uses the
            /// host byte order, which matches out_data's explicit low-byte-first order on
            /// little-endian machines.
            /// </summary>
            public void get_data(byte[] data)
            {
                this.enable = data[0];
                this.led_type = data[1];
                this.led_pin = data[2];
                this.led_pin_active = data[3];
                this.led_sucess_time = BitConverter.ToUInt16(data, 4);
                this.led_pin_on = BitConverter.ToUInt16(data, 6);
                this.led_pin_off = BitConverter.ToUInt16(data, 8);
                this.led_pwm_on = BitConverter.ToUInt16(data, 10);
                this.led_pwm_off = BitConverter.ToUInt16(data, 12);
            }
            /// <summary>
            /// Writes each 16-bit field low byte first; for example, led_pin_on = 0x01F4 becomes
            /// 0xF4, 0x01 at offsets 6 and 7.
            /// </summary>
            public byte[] out_data()
            {
                return new byte[] {
                    this.enable, this.led_type, this.led_pin, this.led_pin_active,
                    (byte)(this.led_sucess_time & 0xff), (byte)((this.led_sucess_time >> 8) & 0xff),
                    (byte)(this.led_pin_on & 0xff), (byte)((this.led_pin_on >> 8) & 0xff),
                    (byte)(this.led_pin_off & 0xff), (byte)((this.led_pin_off >> 8) & 0xff),
                    (byte)(this.led_pwm_on & 0xff), (byte)((this.led_pwm_on >> 8) & 0xff),
                    (byte)(this.led_pwm_off & 0xff), (byte)((this.led_pwm_off >> 8) & 0xff) };
            }
        }

        #endregion

        
        /*--------------------------------------------------------------------蓝牙模式-----------------------------------------*/
        #region 蓝牙设备模式

        public enum WANIDEVICECMD
        {
	        CUSTOMER_ERROR_CMD ,            // 命令失败
	        CUSTOMER_ACK_CMD ,			    // 超过接受能力的BAG命令
	        CUSTOMER_ACK_NONE,			    // 不需要回复
	        CUSTOMER_DEVICE_FIND  ,		    // 搜索设备
	        CUSTOMER_DEVICE_FIND_ACK ,      // 搜索设备返回
	        CUSTOMER_NAME_CMD_READ ,        // 读取设备名称
	        CUSTOMER_NAME_CMD_READ_ACK, 	// 读取设备名称返回
	        CUSTOMER_DEVICE_OPEN ,		    // 设备连接
	        CUSTOMER_DEVICE_OPEN_ACK ,      // 设备连接命令返回
            CUSTOMER_DEVICE_CLOSE ,		    // 设备关闭

	        CUSTOMER_NAME_CMD_UPDATE ,      // 更新设备名称

	        CUSTOMER_TABLE_DATA_READ ,      // 读取指定的FLASH中数据

	        CUSTOMER_TABLEUPATE_CMD ,       // Flash数据更新命令
	        CUSTOMER_TABLEUPATE_DATA ,      // Flash数据分块发送
	        CUSTOMER_TABLEUPATE_CLEAR ,     // Flash数据清除数据

	        CUSTOMER_TABLEUPDATE_CRC ,      // Flash数据检验

	        CUSTOMER_TABLE_COPY ,		    // 从源地址复制Flash数据到目标地址

	        CUSTOMER_SYSTEM_DATA_READ ,     // 读取系统状态
	        CUSTOMER_SYSTEM_DATA_UPDATE ,   // 写入系统状态

	        CUSTOMER_COLOR_CMD_READ ,       // 读取RGB数据
	        CUSTOMER_COLOR_CMD_UPDATE ,     // 写入RGB数据命令
	        CUSTOMER_COLOR_CMD_SAVE ,       // 写入RGB数据保存在FLASH中
	        CUSTOMER_COLOR_CMD_CLEAR ,      // 擦除FLASH数据

	        CUSTOMER_DPI_CMD_READ ,         // 读取指定的DPI 模式
	        CUSTOMER_DPI_CMD_UPDATE ,       // 更新指定DPI模式
            
            /// <summary>
            /// Takes the next implicit value, 25. Replies are matched on the command byte masked
            /// with 0x3f, so every value sent as a command must stay below 64. The 0xFE member is
            /// only compared against a payload byte of an error reply.
            /// </summary>
            CUSTOMER_SN_CMD_READ,
	

	        // 0xFE 系统命令
	        CUSTOMER_CMD_TIME_OUT = 0xFE,      // 命令传送失败
	        CUSTOMER_DATA_BANK = 0xFF        // 什么都不做
        }; //keyboard mode
        #endregion
        const byte CUSTOMER_READ = 0x40;								/*写入读取标志		读=1	写=0	*/
        const byte FWUPDATE_DISAUTO_FLAG = 0x01;						/*禁止自动升级的标志*/
        /// <summary>
        /// Set true only by an open-acknowledge reply. It is cleared by a close reply, by
        /// on_usbDisconnect, at the end of single-command and flash-update requests, and by each
        /// configuration request method before it starts, so every such request begins by opening
        /// the link.
        /// </summary>
        public bool norsarioDevice_openFlag=false;
        /// <summary>
        /// Offsets inside an RF data frame: byte 0 is the USB command and byte 1 the length. Byte 2
        /// is the device command, with bit 0x80 marking the last bag. Byte 3 is the bag index, byte
        /// 4 the payload size, and the payload starts at byte 5.
        /// </summary>
        const byte WANIDEVIE_CMD_TYPE = 2;						
        const byte WANIDEVIE_BAG_INDEX = 3;
        const byte WANIDEVIE_BAG_SIZE = 4;
        const byte WANIDEVIE_BAG_DATA = 5;




        /// <summary>
        /// Set when a find-acknowledge arrives, so the name reply that follows raises
        /// FIND_DEVICE_EVENT instead of GET_NAME_EVENT; norsarioDevice_open clears it.
        /// </summary>
        bool findDevice_flag=false;
        /// <summary>
        /// Facts about the connected device. Address and the version fields come from a
        /// find-acknowledge or a DFU boot-enable ack, Name from a name read, and sn from a
        /// serial-number read.
        /// </summary>
        public struct device_info
        {
            public string Name;
            public byte[] Address;
            public byte batery;
            public norsarioHexfile.FIRMWARE_INFO version;
            public string sn;
            public byte actived;
        }
        /// <summary>
        /// Transport for every frame this class sends and holder of the loaded hex file; it must be
        /// assigned before any request or DFU call.
        /// </summary>
        public pelbenixCMD pelbenixCMD;               //命令类实例
        /// <summary>
        /// Called synchronously with each result, progress and error code. Every path calls it
        /// without a null check, so it must be set.
        /// </summary>
        public Action<EVENTCODE> cmd_event;      //命令类开启命令
        /// <summary>
        /// Called with the device PID shifted right by 4, once a boot-enable ack from the known
        /// address has been parsed.
        /// </summary>
        public pelbenixCMD.dfu_start_event dfu_start_event;//命令类DFU升级命令
        public device_info deviceInfo;              //设备信息
        /// <summary>
        /// System work state as a 40-byte record: a start byte, the host index, two little-endian
        /// 16-bit words at 2 and 4, the last host index at 6, 32 bytes at 7-38 and an end byte at
        /// 39.
        /// </summary>
        public struct device_workstae_t
        {
            public byte start;
            public byte host_index;
            public ushort ag_mode;
            public ushort radio_power;
            public byte last_host_index;
            public byte[] fnoskeymousepage;
            public byte end;
            /// <summary>
            /// Reads bytes 1-38 of a reply; bytes 0 and 39 are not read but set to 0x01.
            /// fnoskeymousepage must already be a 32-byte array, as the constructor makes it for
            /// workState.
            /// </summary>
            public void get_data(byte[] data)
            {
                this.start = 0x01;
                this.host_index = data[1];
                this.ag_mode = (ushort)((data[3] << 8) | data[2]);
                this.radio_power = (ushort)((data[5] << 8) | data[4]);
                this.last_host_index = data[6];
                Array.Copy(data, 7, this.fnoskeymousepage, 0, 32);
                this.end = 0x01;
            }
            /// <summary>
            /// Inverse of get_data, writing start and end into bytes 0 and 39; fnoskeymousepage
            /// must hold 32 bytes.
            /// </summary>
            public byte[] out_data()
            {
                byte[] temp = new byte[40];
                temp[0] = this.start;
                temp[1] = this.host_index;
                temp[2] = (byte)(this.ag_mode & 0x00ff);
                temp[3] = (byte)((this.ag_mode >> 8) & 0x00ff);
                temp[4] = (byte)(this.radio_power & 0x00ff);
                temp[5] = (byte)((this.radio_power >> 8) & 0x00ff);
                temp[6] = this.last_host_index;
                Array.Copy(this.fnoskeymousepage, 0, temp, 7, 32);
                temp[39] = this.end;
                return temp;
            }
        }                                           //设备工作状态                                      
        /// <summary>
        /// Color/PWM settings as a 32-byte record: a 32-bit period at 0, four single bytes at 4-7,
        /// then three arrays of four 16-bit values at 8, 16 and 24.
        /// </summary>
        public struct color_data_t
        {
            public uint color_time_zhouqi;
            public byte color_datatype;
            public byte color_auto_pipe;
            public byte color_typestep;
            public byte color_dimmingstep;
            public ushort[] color_pwm;
            public ushort[] color_pwm_min;
            public ushort[] color_pwm_max;
            /// <summary>
            /// Needs data of at least 32 bytes and the three arrays already allocated with four
            /// entries each. The constructor does this only for colorledData, so a fresh instance
            /// needs its own arrays.
            /// </summary>
            public void get_data(byte[] data)
            {
                this.color_time_zhouqi = BitConverter.ToUInt32(data, 0);
                this.color_datatype = data[4];
                this.color_auto_pipe = data[5];
                this.color_typestep = data[6];
                this.color_dimmingstep = data[7];
                for (int i = 0; i < 4; i++)
                {
                    this.color_pwm[i] = BitConverter.ToUInt16(data, 8 + i * 2);
                    this.color_pwm_min[i] = BitConverter.ToUInt16(data, 16 + i * 2);
                    this.color_pwm_max[i] = BitConverter.ToUInt16(data, 24 + i * 2);
                }

            }
            /// <summary>
            /// Builds the same 32-byte layout with BitConverter, so the 16-bit and 32-bit fields
            /// come out in host byte order.
            /// </summary>
            public byte[] out_rdata()
            {

                byte[] temp = new byte[32];
                Array.Copy(BitConverter.GetBytes(this.color_time_zhouqi), 0, temp, 0, 4);
                temp[4] = this.color_datatype;
                temp[5] = this.color_auto_pipe;
                temp[6] = this.color_typestep;
                temp[7] = this.color_dimmingstep;

                for (int i = 0; i < 4; i++)
                {
                    Array.Copy(BitConverter.GetBytes(this.color_pwm[i]), 0, temp, 8 + i * 2, 2);
                    Array.Copy(BitConverter.GetBytes(this.color_pwm_min[i]), 0, temp, 16 + i * 2, 2);
                    Array.Copy(BitConverter.GetBytes(this.color_pwm_max[i]), 0, temp, 24 + i * 2, 2);
                }
                return temp;
            }
        }                                           //PWM控制

        public System.Windows.Forms.ProgressBar progressBarLoading;
        public device_workstae_t workState;              //设备工作状态
        public color_data_t colorledData;           //PWM控制

        /// <summary>
        /// Filled by copying 63 bytes of rx_buffer after a DPI read, either alone or during
        /// read-all; the offset constants above index into it.
        /// </summary>
        public byte[] sys_mode_dpiData = new byte[SYSMODEDPIDATASIZE];      //系统模式下对应的DPI值
        /// <summary>
        /// Read-all fills this with 1024 bytes from device address 0x00030C00; get_flashdpiinfo
        /// reads it as 8-byte records.
        /// </summary>
        public byte[] sensordpi_table = new byte[1024];
        /// <summary>
        /// Read-all fills this with 3072 bytes from device address 0x00032800. The apple, android
        /// and special-key tables follow at 0x00033400, 0x00034000 and 0x00034C00, each 3072
        /// (0xC00) bytes further on.
        /// </summary>
        public byte[] windowkeyboard_table = new byte[3072];

        public byte[] applekeyboard_table = new byte[3072];
        public byte[] androidkeyboard_table = new byte[3072];
        /// <summary>
        /// Indexed in 128-byte records by get_speckeysInfo and get_webspeckeysInfo, and in 8-byte
        /// records from wanidef.SPECWHEEL_TABLE_ADDRESS by get_specwheelinfo.
        /// </summary>
        public byte[] specialkeys_table = new byte[3072];


        /// <summary>
        /// Default transmit buffer. The copying sendStart overloads copy the payload here, so such
        /// a payload must fit in its 1024 bytes.
        /// </summary>
        public byte[] rf_tx_buffer = new byte[1024];                //发送的数据
        /// <summary>
        /// Default receive buffer that reply payloads are appended to. A longer reply has to be
        /// read into a caller's array through the rxbuffer overload.
        /// </summary>
        public byte[] rf_rx_buffer = new byte[1024];                //接收到的数据

        /// <summary>
        /// Copy of the last accepted reply frame, usbData[1] + 2 bytes long, so that count must not
        /// exceed 64.
        /// </summary>
        public byte[] last_rxbag = new byte[64];
        /*-----------------------------------------------------------------蓝牙UDF模式 开始------------*/
        bool wanidevicedisclose = false;
        const byte CUSTOMER_MIN_EP_DATA_SIZE = 16;                  //最大数据块  
        /// <summary>
        /// Payload bytes per bag, used for sending and for the progress-bar ranges.
        /// norsarioDevice_open overwrites it with its argument, and every call site here passes 20.
        /// </summary>
        byte device_ackmaxsize=20;                                  //最大数据块

        bool norsarioDeviceCMD_reSendflag = false;                      //RE-SEND FLAG

        /// <summary>
        /// Total payload bytes of the request in flight. sendStart sets it, and on_usbDataReceive
        /// zeroes it when the last bag is acknowledged and the reply is complete; after that, send
        /// calls only set tx_finish_flag.
        /// </summary>
        int tx_length;                                              //发送数据总长度
        byte tx_deviceCmd;                                          //发送命令
        /// <summary>
        /// Offset in tx_buffer of the bag being sent. It advances by device_ackmaxsize each time a
        /// bag is acknowledged while more than one bag's worth remains.
        /// </summary>
        int tx_dataIndex;                                           //发送数据BAG单位个数
        /// <summary>
        /// Index written into byte 3 of each sent bag. It rises by one per acknowledged bag,
        /// including the repeats of the last bag while a long reply is still arriving.
        /// </summary>
        byte tx_bagIndex;                                           //发送的BAG 号码 
        /// <summary>
        /// Not a frame check: the byte sum of the flash data to update, carried in the update-init
        /// payload.
        /// </summary>
        uint tx_crc;
        /// <summary>
        /// Bytes appended to rx_buffer so far; reset to 0 when a reply frame with bag index 0 or
        /// 0xFF arrives.
        /// </summary>
        int rx_length ;                                             //接受数据总长度
        int rx_dataIndex;                                           //接收数据BAG单位个数
        byte rx_bagIndex;                                           //接受的BAG号码
        uint rx_crc;


        /// <summary>
        /// Both flags are cleared by every sendStart, and the steps in on_activeMode wait until
        /// both are true before sending the next command.
        /// </summary>
        bool tx_finish_flag;                                        //发送完成标志
        bool rx_finish_flag;                                        //接受完成标志

       
        /// <summary>
        /// Point at rf_tx_buffer or rf_rx_buffer, or at a caller's array, depending on the
        /// sendStart overload used.
        /// </summary>
        public byte[] tx_buffer;                                    //发送缓冲区
        public byte[] rx_buffer;                                    //接收缓冲区




        /// <summary>
        /// Step of the single-command modes: open, command, close, then completion.
        /// </summary>
        MODE_STED_T mode_sted;                                      //模式状态
        enum MODE_STED_T
        { 
             NONE,
	        DEVICE_OPEN,
	        DEVICE_CMD,
	        DEVICE_CLOSE,
	        DEVICE_CLOSE_DONE,
            DEVICE_MODE_EXIT,
        }
        /// <summary>
        /// Step of a flash-table update: open, init (address, size, checksum), data, optional CRC
        /// check, optional copy, close.
        /// </summary>
        FLASH_UPDATE_MODE_STED_T flash_mode_sted;                   //模式状态
        enum FLASH_UPDATE_MODE_STED_T
        {
            NONE,  
	        DEVICE_OPEN,
            FLASH_UPDATE_INIT,
	        FLASH_UPDATE_WRITE,
	        FLASH_UPDATE_CRC,
	        FLASH_UPDATE_COPY,
	        DEVICE_CLOSE,
	        DEVICE_CLOSE_DONE,
            DEVICE_MODE_EXIT,
        }

        /// <summary>
        /// Command, payload and receive buffer for the single-command modes. The request methods
        /// store them, and on_activeMode uses them when it reaches DEVICE_CMD.
        /// </summary>
        WANIDEVICECMD mode_cmd;                                     //当前发送的命令
        byte[] mode_rx_data;                                        //已经确定的接受数据buffer
        byte[] mode_cmd_data = new byte[32];                        //发送命令数据

        /// <summary>
        /// Step of read-all. Each step parses the previous reply before sending the next read,
        /// because the one-byte reads share rf_rx_buffer.
        /// </summary>
        DEVICE_ALLREAD_MODE_STED_T device_readall_sted;                  //模式状态
        enum DEVICE_ALLREAD_MODE_STED_T
        {
            NONE,
            DEVICE_OPEN,
            DEVICE_READ_STATE,
            DEVICE_READ_COLOR,
            DEVICE_READ_DPI,
            DEVICE_READ_SN,
            DEVICE_READ_WINDOWKEYBOARD,
            DEVICE_READ_APPLEKEYBOARD,
            DEVICE_READ_ANDROIDKEYBOARD,
            DEVICE_READ_SPECIALKEYS,
            DEVICE_READ_SENSORDPITABLE,
            DEVICE_CLOSE,
            DEVICE_CLOSE_DONE,
            DEVICE_MODE_EXIT,
        }
        /// <summary>
        /// Set per flash update: whether a copy to flash_copy_address is wanted, whether a CRC
        /// check is wanted, and the CRC reply verdict (true when byte 5 of the reply is 0).
        /// </summary>
        bool flash_copy_needflag;                               //拷贝数据类
        bool flash_crc_needflag;                                //CRC是否需要
        bool flash_isright_flag;                                //数据是否死正确的 
        /// <summary>
        /// Source address, copy target, size and data of the current flash update, all stored by
        /// norsarioDevie_updateTable.
        /// </summary>
        uint flash_update_address;                              //需要更新的地址
        uint flash_copy_address;                                //CRC校验通过后的目标地址
        int flash_update_size;                                  //需要更新的大小
        byte[] flash_updateData;                                //更新的数据
        #region USB状态设定转

        /// <summary>
        /// Codes passed to cmd_event. They start at 200, and each later member takes the next
        /// value.
        /// </summary>
        public enum EVENTCODE
        {
            ERROR_EVENT=200,
            CMD_TIME_OUT,
            FIND_DEVICE_EVENT,
            GET_NAME_EVENT,
            UPDATE_NAME_EVENT,
            OPEN_DEVICE_EVENT,
            CLOSE_DEVICE_EVNET,
            START_DEVICE_ALL_EVENT,
            GET_DEVICE_ALL_EVENT,
            WORKSTATE_READ_EVENT,
            WORKSTATE_UPDATE_EVENT,
            COLOR_READ_EVENT,
            COLOR_UPDATE_EVENT,
            COLOR_SAVE_EVENT,
            COLOR_CLEAR_EVENT,
            DPI_READ_EVENT,
            DPI_UPDATE_EVENT,
            FLASH_TABLE_READ_EVENT,
            FLASH_TABLE_UPDATE_EVNET,

            FLASH_CRC_RIGHT,
            FLASH_CRC_WRONG,
            FLASH_COPY_DONE,

            DFU_UPDATE_START,
            DFU_UPDATE_STRAT_DEFAULT,
            DFU_UPDATE_SUCCESS,
            DFU_UPDATE_ERROR,
            DFU_UPDATE_STOP,
            DFU_STED_START_EVENT,
            DFU_STED_EVENT,

            DFU_STED_END_EVENT,
            HEXFILE_ID_ERROR,
            DEVICE_SN_EVENT,
            MP_MODE_START,
            MP_MODE_END,
            MP_MODE_ERROR,

            MP_MODE_UPDATE,

            DEVICE_ALL_BAR_EVENT,
            LOADERBAR_UPDATESTEP_EVENT,
            DFU_WAITFORDEVICERESET,
            DFU_GET_DEVICEPID_START,

        }


        #endregion

        /// <summary>
        /// Key-name lookup used by the string getters, with the firmware language taken from
        /// pelbenixCMD.
        /// </summary>
        private nRFreadyKeycodePairing.tableData tabledata = new nRFreadyKeycodePairing.tableData();

        /// <summary>
        /// Allocates the arrays inside the struct fields, because the get_data and out_data methods
        /// copy into and out of them without allocating.
        /// </summary>
        public norsarioDevice()
        {
            deviceInfo.Address = new byte[5];
            workState.fnoskeymousepage = new byte[32];
            colorledData.color_pwm = new ushort[4];
            colorledData.color_pwm_min = new ushort[4];
            colorledData.color_pwm_max = new ushort[4];
        }

        #region USB状态响应函数

        public enum bootloader_bank_code_t
        {
            BANK_VALID_APP = 0x01,
            BANK_VALID_TABLE = 0x02,
            BANK_VALID_SD = 0xa5,
            BANK_VALID_BOOT = 0xaa,
            BANK_ERASED = 0xfe,        // Magic number for when we've only erased, not written an image
            BANK_INVALID_APP = 0xff
        };


        /// <summary>
        /// Only marks the link closed; the mode and step fields are left as they are.
        /// </summary>
        public void on_usbDisconnect()
        {
            this.norsarioDevice_openFlag = false;
        }


        /*更新mODE*/
        public void  on_activeMode()
        {
            // Each call performs at most one step of the active mode: it sends a frame, waits for
            // both finish flags, or finishes the request. The step field records where the next
            // call resumes.
            switch(norsario_avticeMode)
            {
                // The single-command modes share one open, command, close sequence driven by
                // mode_sted; the command itself was stored by the request method.
                case WANIDEVICEACTIVE_MODE.UPDATE_THE_NAME:
                case WANIDEVICEACTIVE_MODE.READ_WORK_STATE:
                case WANIDEVICEACTIVE_MODE.UPDATE_WORK_STATE:
                case WANIDEVICEACTIVE_MODE.READ_COLOR_DATA:
                case WANIDEVICEACTIVE_MODE.UPDATE_COLOR_DATA:
                case WANIDEVICEACTIVE_MODE.SAVE_COLOR_DATA:
                case WANIDEVICEACTIVE_MODE.CLEAR_COLOR_DATA:
                case WANIDEVICEACTIVE_MODE.READ_DPI_DATA:
                case WANIDEVICEACTIVE_MODE.UPDATE_DPI_DATA:
                case WANIDEVICEACTIVE_MODE.READ_FLASH_TABLE:
                case WANIDEVICEACTIVE_MODE.READ_DEVICE_SN:
                    switch(mode_sted)
                    {
                        case MODE_STED_T.DEVICE_OPEN:
                            // If the link is already open, the same call moves on to the command.
                            // Otherwise the open request is sent and the step stays here, so each
                            // further call sends it again until the open-acknowledge sets the
                            // flag.
                            if (norsarioDevice_openFlag)
                            {
                                goto case MODE_STED_T.DEVICE_CMD;
                            }
                            else
                            {
                                Console.WriteLine("DEVICE_OPEN");
                                this.norsarioDevice_open(deviceInfo.Address, 20);
                            }
                        return;
                        case MODE_STED_T.DEVICE_CMD:
                            Console.WriteLine("DEVICE_CMD");
                            // Sends with mode_rx_data as the receive buffer, so a table read lands
                            // directly in the caller's array.
                            this.norsarioDevice_sendStart((byte)mode_cmd, this.mode_cmd_data,ref this.mode_rx_data);
                            mode_sted = MODE_STED_T.DEVICE_CLOSE;
                        return;
                        case MODE_STED_T.DEVICE_CLOSE:
                            // Waits for the last bag to be acknowledged and the reply to be
                            // complete. The close is then sent, but the request completes in this
                            // same call without waiting for the close reply.
                            if (tx_finish_flag && rx_finish_flag)
                            {

                                if (norsarioDevice_openFlag)
                                {
                                    Console.WriteLine("DEVICE_CLOSE");
                                    this.norsarioDevice_close();
                                }
                                break;
                            }
                        return;
                        case MODE_STED_T.DEVICE_CLOSE_DONE:
                            if (tx_finish_flag && rx_finish_flag == true)
                            {
                                tx_finish_flag = false;
                                rx_finish_flag = false;
                                break;
                            }
                        return;
                        case MODE_STED_T.DEVICE_MODE_EXIT:
                        break;
                        default:
                        return;
                    }
                    // The mode is saved and cleared before any event fires, so a cmd_event handler
                    // can start the next request without this code overwriting its setup.
                    WANIDEVICEACTIVE_MODE done_mode = norsario_avticeMode;
                    this.norsarioDevice_openFlag = false;
                    norsario_avticeMode = WANIDEVICEACTIVE_MODE.NONE;
                    mode_sted = MODE_STED_T.NONE;
                    this.pelbenixCMD.clear_usbCMD_Request();
                    switch (done_mode)
                    {
                        case WANIDEVICEACTIVE_MODE.UPDATE_THE_NAME:
                            this.cmd_event(EVENTCODE.UPDATE_NAME_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.READ_WORK_STATE:
                            Console.Write("CUSTOMER_SYSTEM_DATA_READ\n\r");
                            // Replies are parsed from rx_buffer. Any close just sent copied its
                            // payload only into rf_tx_buffer, so the reply bytes are still in
                            // place.
                            this.workState.get_data(this.rx_buffer);
                            this.cmd_event(EVENTCODE.WORKSTATE_READ_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.UPDATE_WORK_STATE:
                            this.cmd_event(EVENTCODE.WORKSTATE_UPDATE_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.READ_COLOR_DATA:
                            this.colorledData.get_data(this.rx_buffer);
                            this.cmd_event(EVENTCODE.COLOR_READ_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.UPDATE_COLOR_DATA:
                            this.cmd_event(EVENTCODE.COLOR_UPDATE_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.SAVE_COLOR_DATA:
                            this.cmd_event(EVENTCODE.COLOR_SAVE_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.CLEAR_COLOR_DATA:
                            this.cmd_event(EVENTCODE.COLOR_CLEAR_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.READ_DPI_DATA:
                            // Takes 63 (SYSMODEDPIDATASIZE) bytes from rx_buffer whatever the
                            // reply length was.
                            System.Array.Copy(this.rx_buffer,this.sys_mode_dpiData,this.sys_mode_dpiData.Length);
                            this.cmd_event(EVENTCODE.DPI_READ_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.UPDATE_DPI_DATA:
                            this.cmd_event(EVENTCODE.DPI_UPDATE_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.READ_FLASH_TABLE:
                            // The table bytes are already in the buffer passed to
                            // norsarioDevice_readTable, so only the event is raised.
                            this.cmd_event(EVENTCODE.FLASH_TABLE_READ_EVENT);
                            break;
                        case WANIDEVICEACTIVE_MODE.UPDATE_FLASH_TABLE:
                            this.cmd_event(EVENTCODE.FLASH_TABLE_UPDATE_EVNET);
                            break;
                        case WANIDEVICEACTIVE_MODE.READ_DEVICE_SN:
                            // The serial number is the reply's leading bytes up to the first 0x00
                            // or 0xFF, at most 16, decoded with Encoding.Default. For example,
                            // 'AB12' followed by 0xFF gives a 4-character string, and a leading
                            // 0x00 gives an empty one.
                            int i;
                            for (i = 0; i < 16; i++)
                            {
                                if(this.rx_buffer[i]==0xff||this.rx_buffer[i]==0)
                                {
                                    break;
                                }
                            }
                            this.deviceInfo.sn = "";
                                if (i > 0)
                                {
                                    byte[] data = new byte[i];
                                    Array.Copy(this.rx_buffer, 0, data, 0, data.Length);
                                    this.deviceInfo.sn += System.Text.Encoding.Default.GetString(data);
                                }
                            
                            this.cmd_event(EVENTCODE.DEVICE_SN_EVENT);
                            break;
                    }
                    
                    break;
                // Read-all works over one open link. System state, color, DPI and serial number
                // come into the shared reply buffer; the four 3072-byte key tables and the
                // 1024-byte sensor DPI table go straight into their arrays; then the link is
                // closed.
                case WANIDEVICEACTIVE_MODE.DEVICE_READ_ALL:
                    switch (device_readall_sted)
                    {
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_OPEN:
                            if (norsarioDevice_openFlag)
                            {
                                goto case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_STATE;
                            }
                            else
                            {
                                this.norsarioDevice_open(this.deviceInfo.Address, 20);
                            }
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_STATE:
                            // A single zero byte is the whole request for the one-byte reads.
                            this.mode_cmd_data=new byte[1];
                            this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_SYSTEM_DATA_READ, mode_cmd_data);
                            device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_COLOR;
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_COLOR:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                // Each step first parses the reply to the read sent by the
                                // previous step, because the next sendStart points rx_buffer back
                                // at rf_rx_buffer and the new reply overwrites it.
                                this.workState.get_data(this.rx_buffer);
                                this.mode_cmd_data=new byte[1];
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_COLOR_CMD_READ, mode_cmd_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_DPI;
                            }
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_DPI:
                            if (tx_finish_flag && rx_finish_flag)
                            {

                                this.colorledData.get_data(this.rx_buffer);
                                this.mode_cmd_data=new byte[1];
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_DPI_CMD_READ, mode_cmd_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_SN;
                            }
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_SN:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                            System.Array.Copy(this.rx_buffer, this.sys_mode_dpiData, this.sys_mode_dpiData.Length);
                                this.mode_cmd_data = new byte[1];
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_SN_CMD_READ, mode_cmd_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_WINDOWKEYBOARD;
                            }
                            return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_WINDOWKEYBOARD:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                int i;
                                for (i = 0; i < 16; i++)
                                {
                                    if (this.rx_buffer[i] == 0xff || this.rx_buffer[i] == 0)
                                    {
                                        break;
                                    }
                                }
                                this.deviceInfo.sn = "";
                                if (i > 0)
                                {
                                    byte[] data = new byte[i];
                                    Array.Copy(this.rx_buffer, 0, data, 0, data.Length);
                                    this.deviceInfo.sn += System.Text.Encoding.Default.GetString(data);
                                }
                                this.mode_rx_data = this.windowkeyboard_table;
                                // Table-read request in the norsarioDevice_readTable layout. Byte
                                // 0 is the bag size, bytes 3-6 the little-endian address
                                // (0x00032800 here) and bytes 7-10 the size, 12 << 8 = 3072 bytes.
                                this.mode_cmd_data = new byte[11] { (byte)device_ackmaxsize, 0x00, 0x00, 0x00, 0x28, 0x03, 0x00, 0x00, 12, 0x00, 0x00 };
                                this.mode_cmd = WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ;
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ, mode_cmd_data,ref this.mode_rx_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_APPLEKEYBOARD;
                            }
                            return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_APPLEKEYBOARD:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                this.mode_rx_data=this.applekeyboard_table;
                                // Same request for address 0x00033400, 0xC00 bytes past the
                                // previous table.
                                this.mode_cmd_data = new byte[11] { (byte)device_ackmaxsize, 0x00, 0x00, 0x00, 0x34, 0x03, 0x00, 0x00, 12, 0x00, 0x00 };
                                this.mode_cmd = WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ;
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ, mode_cmd_data,ref this.mode_rx_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_ANDROIDKEYBOARD;
                            }
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_ANDROIDKEYBOARD:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                this.mode_rx_data = this.androidkeyboard_table;
                                // Same request for address 0x00034000.
                                this.mode_cmd_data = new byte[11] { (byte)device_ackmaxsize, 0x00, 0x00, 0x00, 0x40, 0x03, 0x00, 0x00, 12, 0x00, 0x00 };
                                this.mode_cmd = WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ;
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ, mode_cmd_data, ref this.mode_rx_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_SPECIALKEYS;
                            }
                            return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_SPECIALKEYS:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                this.mode_rx_data = specialkeys_table;
                                // Same request for address 0x00034C00.
                                this.mode_cmd_data = new byte[11] { (byte)device_ackmaxsize, 0x00, 0x00, 0x00, 0x4C, 0x03, 0x00, 0x00, 12, 0x00, 0x00 };
                                this.mode_cmd = WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ;
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ, mode_cmd_data, ref this.mode_rx_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_SENSORDPITABLE;
                            }
                            return;
                            case DEVICE_ALLREAD_MODE_STED_T.DEVICE_READ_SENSORDPITABLE:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                this.mode_rx_data = sensordpi_table;
                                // Address 0x00030C00 with size 0x0400 = 1024 bytes, the length of
                                // sensordpi_table.
                                this.mode_cmd_data = new byte[11] { (byte)device_ackmaxsize, 0x00, 0x00, 0x00, 0x0C, 0x03, 0x00, 0x00, 0x04, 0x00, 0x00 };
                                this.mode_cmd = WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ;
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ, mode_cmd_data, ref this.mode_rx_data);
                                device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_CLOSE;
                            }
                                return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_CLOSE:
                            // Closes once the sensor table is in. Completion does not clear
                            // norsario_avticeMode or the open flag, but with the step at NONE
                            // later calls reach default and do nothing.
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                if (norsarioDevice_openFlag)
                                {
                                    this.norsarioDevice_close();
                                }
                                break;
                            }
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_CLOSE_DONE:
                            if (tx_finish_flag && rx_finish_flag == true)
                            {
                                tx_finish_flag = false;
                                rx_finish_flag = false;
                                break;
                            }
                        return;
                        case DEVICE_ALLREAD_MODE_STED_T.DEVICE_MODE_EXIT:
                        break;
                        default:
                        return;
                    }
                    device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.NONE;
                    this.cmd_event(EVENTCODE.GET_DEVICE_ALL_EVENT);
                    break;
                // Flash update sequence: open the link, send address, size and checksum, stream
                // the data, optionally ask for a CRC verdict, optionally copy the data to its
                // target, then close.
                case WANIDEVICEACTIVE_MODE.UPDATE_FLASH_TABLE:
                    switch (flash_mode_sted)
                    {
                        case FLASH_UPDATE_MODE_STED_T.DEVICE_OPEN:
                            if (norsarioDevice_openFlag)
                            {
                                goto case FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_INIT;
                            }
                            else
                            {
                                this.norsarioDevice_open(deviceInfo.Address, 20);
                            }
                            return;
                        case FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_INIT:
                            // Init payload of three little-endian 32-bit words: address, size and
                            // the byte sum computed in norsarioDevie_updateTable. For address
                            // 0x00032800 the first four bytes are 00 28 03 00.
                            this.mode_cmd_data = new byte[12] { 
                                (byte)(this.flash_update_address & 0x000000ff),(byte)((this.flash_update_address>>8) & 0x000000ff),(byte)((this.flash_update_address>>16) & 0x000000ff),(byte)((this.flash_update_address>>24) & 0x000000ff),
                                (byte)(this.flash_update_size & 0x000000ff),(byte)((this.flash_update_size>>8) & 0x000000ff),(byte)((this.flash_update_size>>16) & 0x000000ff),(byte)((this.flash_update_size>>24) & 0x000000ff),
                                (byte)(this.tx_crc & 0x000000ff),(byte)((this.tx_crc>>8) & 0x000000ff),(byte)((this.tx_crc>>16) & 0x000000ff),(byte)((this.tx_crc>>24) & 0x000000ff)
                                };
                            this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLEUPATE_CMD, this.mode_cmd_data);
                            flash_mode_sted = FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_WRITE;
                            return;
                        case FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_WRITE:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                // Sends flash_updateData in place through the ref overload, so the
                                // byte count comes from that array's Length. Each acknowledged bag
                                // raises LOADERBAR_UPDATESTEP_EVENT.
                                this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLEUPATE_DATA, ref this.flash_updateData);
                                flash_mode_sted = FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_CRC;
                            }
                            return;
                        case FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_CRC:
                            // Without a CRC request, this step passes straight to the copy step in
                            // the same call.
                            if (flash_crc_needflag)
                            {
                                if (tx_finish_flag && rx_finish_flag)
                                {
                                    this.mode_cmd_data = new byte[1];
                                    this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLEUPDATE_CRC, mode_cmd_data);
                                    flash_mode_sted = FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_COPY;
                                }
                                return;
                            }
                            goto case FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_COPY;
                        case FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_COPY:
                            // The copy is sent only when asked for and when either the CRC reply
                            // said the data is right or no CRC was asked for; otherwise the step
                            // drops through to closing.
                            if (flash_copy_needflag && (flash_isright_flag || !flash_crc_needflag))
                            {
                                if (tx_finish_flag && rx_finish_flag)
                                {
                                    // Copy payload: two fixed leading 32-bit words, 2 and 1, then
                                    // the source and target addresses, each little-endian.
                                    this.mode_cmd_data = new byte[] {
                                        2,0,0,0,
                                        1,0,0,0,
                                        (byte)(this.flash_update_address & 0x000000ff),(byte)((this.flash_update_address>>8) & 0x000000ff),(byte)((this.flash_update_address>>16) & 0x000000ff),(byte)((this.flash_update_address>>24) & 0x000000ff),
                                        (byte)(this.flash_copy_address & 0x000000ff),(byte)((this.flash_copy_address>>8) & 0x000000ff),(byte)((this.flash_copy_address>>16) & 0x000000ff),(byte)((this.flash_copy_address>>24) & 0x000000ff),
                                        };
                                    this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_TABLE_COPY, mode_cmd_data);
                                    flash_mode_sted = FLASH_UPDATE_MODE_STED_T.DEVICE_CLOSE;
                                }
                                return;
                            }
                            goto case FLASH_UPDATE_MODE_STED_T.DEVICE_CLOSE;
                        case FLASH_UPDATE_MODE_STED_T.DEVICE_CLOSE:
                            if (tx_finish_flag && rx_finish_flag)
                            {
                                // The close is skipped while wanidevicedisclose is set, leaving
                                // the link open.
                                if (norsarioDevice_openFlag&&!wanidevicedisclose)
                                {
                                    this.norsarioDevice_close();
                                }
                                break;
                            }
                            return;
                        case FLASH_UPDATE_MODE_STED_T.DEVICE_CLOSE_DONE:
                            if (tx_finish_flag && rx_finish_flag == true)
                            {
                                tx_finish_flag = false;
                                rx_finish_flag = false;
                                break;
                            }
                            return;
                        case FLASH_UPDATE_MODE_STED_T.DEVICE_MODE_EXIT:
                            break;
                        default:
                            return;
                    }
                    // FLASH_TABLE_UPDATE_EVNET fires first. A CRC verdict event follows only when
                    // a CRC was requested: RIGHT or WRONG, according to the reply's byte 5.
                    this.cmd_event(EVENTCODE.FLASH_TABLE_UPDATE_EVNET);
                    this.pelbenixCMD.clear_usbCMD_Request();

                    norsarioDevice_openFlag = false;
                    norsario_avticeMode = WANIDEVICEACTIVE_MODE.NONE;
                    flash_mode_sted = FLASH_UPDATE_MODE_STED_T.NONE;

                    if (flash_isright_flag&&flash_crc_needflag)
                    {
                        this.cmd_event(EVENTCODE.FLASH_CRC_RIGHT);
                        break;
                    }
                    else if (flash_crc_needflag)
                    {
                        this.cmd_event(EVENTCODE.FLASH_CRC_WRONG);
                        break;
                    }
                    break;
                // Firmware update: each call sends the frame for dfu_step, and on_device_DFU
                // advances the step from the acks, so an unacknowledged frame goes out again on
                // the next call.
                case WANIDEVICEACTIVE_MODE.DEVICE_DFU_MODE:     //开启设备升级
                    switch (dfu_step)
                    {
                        case DFU_STED_T.DEVICE_START_DFU:
                            // Asks the USB side to start DFU, passing whether the target address
                            // is known and the address itself.
                            this.pelbenixCMD.start_device_DFU_Request(this.dfu_address_flag, this.dfuDevice_address);
                            break;
                        case DFU_STED_T.DFU_ENABLE:
                            // Enable frame: command, payload length 21, the five random bytes, two
                            // fixed bytes at 7-8 and the 14-byte LED table at 9-22.
                            byte[] dfu_enableData = new byte[21+2];
                            dfu_enableData[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_ENABLE;
                            dfu_enableData[1] = 21;

                            dfu_enableData[2] = this.dfu_rngdata[0];
                            dfu_enableData[3] = this.dfu_rngdata[1];
                            dfu_enableData[4] = this.dfu_rngdata[2];
                            dfu_enableData[5] = this.dfu_rngdata[3];
                            dfu_enableData[6] = this.dfu_rngdata[4];
               
                            dfu_enableData[7] = 0x01;
                            dfu_enableData[8] = 0x02;
                            Array.Copy(this.dfu_ledTable.out_data(), 0, dfu_enableData, 9, 14);

                            // Both 16-byte inputs to AES_Encrypt are built only from the random
                            // bytes. This one is random bytes 0, 3, 2, 1 followed by twelve zeros.
                            // The other is those four bytes, zeros, random bytes 1 and 0 at
                            // positions 8-9, and random bytes 1, 3, 4 at positions 13-15.
                            byte[] defaultHashKey = new byte[]{
	                            dfu_rngdata[0],dfu_rngdata[3],dfu_rngdata[2],dfu_rngdata[1],
	                            0x00, 0x00, 0x00, 0x00 ,0x00, 0x00, 0x00, 0x00 ,0x00, 0x00,
	                            0x00,0x00};
                            defaultHashKey[8] = 0;
                            defaultHashKey[9] = 0;
                            byte[] wanikey = new byte[]{
	                                    dfu_rngdata[0],dfu_rngdata[3],dfu_rngdata[2],dfu_rngdata[1],
	                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,0x00,
	                                    dfu_rngdata[1],dfu_rngdata[3],dfu_rngdata[4]};
                            wanikey[8] = dfu_rngdata[1];
                            wanikey[9] = dfu_rngdata[0];
                            aes aes_class = new aes();
                            wanikey=aes_class.AES_Encrypt(wanikey,defaultHashKey);
                            // The first 16 bytes of the result are XORed over bytes 7-22, masking
                            // the fixed bytes and the LED table while the random bytes stay
                            // readable in bytes 2-6.
                            for (int i = 0; i < 16; i++)
                            {
                                dfu_enableData[i + 7] ^= wanikey[i];
                            }

                            this.pelbenixCMD.send_device_DFU_data(dfu_enableData);
                        break;
                        case DFU_STED_T.DFU_HWNAME:
                            byte[] dfu_hwnameData = new byte[3];
                            dfu_hwnameData[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_HWNAME;
                            dfu_hwnameData[1] = 0;
                            dfu_hwnameData[2] = 0;
                            this.pelbenixCMD.send_device_DFU_data(dfu_hwnameData);
                            break;
                        case DFU_STED_T.DFU_SETTING_CLR:
                            byte[] dfu_settingClrData = new byte[3];
                            dfu_settingClrData[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_CLR;
                            dfu_settingClrData[1] = 0;
                            dfu_settingClrData[2] = 0;
                            this.pelbenixCMD.send_device_DFU_data(dfu_settingClrData);
                            // Clearing this lets the settings page be sent once more after the
                            // main pages of this run.
                            this.dfu_setting_flag = false;
                            break;
                        case DFU_STED_T.DFU_FLASH_HEAD:
                            // Skips forward over pages whose hexfiledataenable entry is not 1,
                            // unless empty pages are to be erased. Example: range 0x0000-0x4000
                            // with data only in pages 0 and 3; after page 0 the address 0x0400
                            // moves on to 0x0C00.
                            while (hex_page_address < this.pelbenixCMD.wanihexfile.flash_highAdd && (this.pelbenixCMD.wanihexfile.hexfiledataenable[hex_page_address / 1024 ] != 1) && !dfu_bank_page_erase_flag)//if the page no data we erase
                                    hex_page_address += 1024;
                            bool dfu_setting_endFlag=false;
                           
                            // After the main range is done, the hex file's settings page, if it
                            // has one, is sent once from dfu_setting_address.
                            if (hex_page_address >= this.pelbenixCMD.wanihexfile.flash_highAdd && this.pelbenixCMD.wanihexfile.dfu_setting_flag && !dfu_setting_flag)
                            {
                                dfu_setting_flag = true;
                                dfu_setting_endFlag = true;
                                hex_page_address = this.pelbenixCMD.wanihexfile.dfu_setting_address;
                            }
                            if (hex_page_address < this.pelbenixCMD.wanihexfile.flash_highAdd||dfu_setting_endFlag)
                            {
                                uint page_crc32 = 0;
                                // The page checksum is the plain 32-bit sum of the page's 1024
                                // bytes, at most 1024 × 255 = 261120, and 0 for a page without
                                // data.
                                if (this.pelbenixCMD.wanihexfile.hexfiledataenable[hex_page_address / 1024] == 1)
                                {
                                    for (int i = 0; i < 1024; i++)
                                        page_crc32 += this.pelbenixCMD.wanihexfile.hexfiledata[i + hex_page_address];
                                }
                                Console.WriteLine("hex_page_address:{0}",hex_page_address/1024);
                                // Header frame: command, length 9, erase marker, then page address
                                // and page sum, each little-endian, then a 16-bit sum of bytes
                                // 2-10. Example: page 0x1000 with sum 0x0001F3A2 gives 0x10 + 0xA2
                                // + 0xF3 + 0x01 = 0x01A6, stored as A6 01.
                                byte[] dfu_flashHeadDataDefault = new byte[13];
                                dfu_flashHeadDataDefault[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_HEAD;
                                dfu_flashHeadDataDefault[1] = 9;
                                dfu_flashHeadDataDefault[2] = 0;
                                dfu_flashHeadDataDefault[3] = (byte)(hex_page_address & 0xff);
                                dfu_flashHeadDataDefault[4] = (byte)((hex_page_address >> 8) & 0xff);
                                dfu_flashHeadDataDefault[5] = (byte)((hex_page_address >> 16) & 0xff);
                                dfu_flashHeadDataDefault[6] = (byte)((hex_page_address >> 24) & 0xff);
                                dfu_flashHeadDataDefault[7] = (byte)(page_crc32 & 0xff);
                                dfu_flashHeadDataDefault[8] = (byte)((page_crc32 >> 8) & 0xff);
                                dfu_flashHeadDataDefault[9] = (byte)((page_crc32 >> 16) & 0xff);
                                dfu_flashHeadDataDefault[10] = (byte)((page_crc32 >> 24) & 0xff);
                                dfu_flashHeadDataDefault[11] = 0;
                                dfu_flashHeadDataDefault[12] = 0;
                                // Byte 2 = 1 marks a header for an empty page that is only to be
                                // erased.
                                if (dfu_bank_page_erase_flag && this.pelbenixCMD.wanihexfile.hexfiledataenable[hex_page_address / 1024] == 0)
                                {
                                    dfu_flashHeadDataDefault[2] = 1;
                                }
                                int crc16 = 0;
                                for (int i = 2;i<dfu_flashHeadDataDefault.Length-2;i++)
                                {
                                    crc16 += dfu_flashHeadDataDefault[i];
                                }
                                dfu_flashHeadDataDefault[11] = (byte)(crc16 & 0xFF);
                                dfu_flashHeadDataDefault[12] = (byte)((crc16 >> 8) & 0xFF);
                                // The chunk counters restart with each header, so going back to a
                                // header resends that page from its start.
                                dfu_data_index = 0;
                                dfu_page_index = 0;
                                this.pelbenixCMD.send_device_DFU_data(dfu_flashHeadDataDefault);
                                break;
                            }
                            // No page is left, so the same call moves on and sends the reset
                            // frame.
                            dfu_step = DFU_STED_T.DFU_RESET;
                            goto case DFU_STED_T.DFU_RESET;
                        case DFU_STED_T.DFU_FLASH_WRITE:

                            // Fixed 32-byte write frame with up to 30 data bytes from offset 2.
                            // The count is clamped to the bytes left in the page (4 for the chunk
                            // at 1020). Byte 1 first holds that count for the copy, then is
                            // overwritten with dfu_page_index.
                            byte[] dfu_flashDataDefault = new byte[32];
                            dfu_flashDataDefault[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_WRITE;
                            dfu_flashDataDefault[1] = 30;

                            if ((1024 - dfu_data_index) < dfu_flashDataDefault[1])
                            {
                                dfu_flashDataDefault[1] = (byte)((1024 - dfu_data_index) & 0xff);
                            }
                            Array.Copy(this.pelbenixCMD.wanihexfile.hexfiledata, hex_page_address + dfu_data_index,
                                       dfu_flashDataDefault, 2, dfu_flashDataDefault[1]);
                            dfu_flashDataDefault[1] = dfu_page_index;
                            this.pelbenixCMD.send_device_DFU_data(dfu_flashDataDefault);
                            break;
                        case DFU_STED_T.DFU_RESET:
                            // Reset frame: product type, PID, hardware and firmware versions of
                            // the loaded hex file, little-endian. The frame and
                            // DFU_WAITFORDEVICERESET repeat on each call until the reset ack sets
                            // the step to NONE.
                            byte[] dfu_resetDataDefault = new byte[12];
                            dfu_resetDataDefault[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_RESET;
                            dfu_resetDataDefault[1] = 10;
                            dfu_resetDataDefault[2] = (byte)(this.pelbenixCMD.wanihexfile.hexfileInfo.productType & 0xff);
                            dfu_resetDataDefault[3] = (byte)((this.pelbenixCMD.wanihexfile.hexfileInfo.productType >> 8) & 0xff);
                            dfu_resetDataDefault[4] = (byte)(this.pelbenixCMD.wanihexfile.hexfileInfo.PID & 0xff);
                            dfu_resetDataDefault[5] = (byte)((this.pelbenixCMD.wanihexfile.hexfileInfo.PID >> 8) & 0xff);
                            dfu_resetDataDefault[6] = (byte)((this.pelbenixCMD.wanihexfile.hexfileInfo.PID >> 16) & 0xff);
                            dfu_resetDataDefault[7] = (byte)((this.pelbenixCMD.wanihexfile.hexfileInfo.PID >> 24) & 0xff);
                           
                            dfu_resetDataDefault[8] = (byte)(this.pelbenixCMD.wanihexfile.hexfileInfo.HWVersion &0xff);
                            dfu_resetDataDefault[9] = (byte)((this.pelbenixCMD.wanihexfile.hexfileInfo.HWVersion>>8)&0xff);
                            dfu_resetDataDefault[10] = (byte)(this.pelbenixCMD.wanihexfile.hexfileInfo.FWVersion & 0xff);
                            dfu_resetDataDefault[11] = (byte)((this.pelbenixCMD.wanihexfile.hexfileInfo.FWVersion >> 8) & 0xff);

                            this.pelbenixCMD.send_device_DFU_data(dfu_resetDataDefault);

                            this.cmd_event(EVENTCODE.DFU_WAITFORDEVICERESET);
                            break;
                    }
                    break;
                // MP mode reuses the DFU start and enable frames, then exchanges MD5, serial and
                // save frames in an order that on_device_MPmode sets from mp_flag.
                case WANIDEVICEACTIVE_MODE.MP_MODE_SETTING:
                    switch (mp_step)
                    {
                        case MPMODE_STED_T.DEVICE_MPMODE_START:
                            // Uses dfu_address_flag and dfuDevice_address as they stand;
                            // start_MPMode_Setting does not reset them.
                            this.pelbenixCMD.start_device_DFU_Request(this.dfu_address_flag, this.dfuDevice_address);
                            break;
                        case MPMODE_STED_T.ENABLE:
                            byte[] dfu_enableData = new byte[21 + 2];
                            dfu_enableData[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_ENABLE;
                            dfu_enableData[1] = 21;

                            dfu_enableData[2] = this.dfu_rngdata[0];
                            dfu_enableData[3] = this.dfu_rngdata[1];
                            dfu_enableData[4] = this.dfu_rngdata[2];
                            dfu_enableData[5] = this.dfu_rngdata[3];
                            dfu_enableData[6] = this.dfu_rngdata[4];

                            dfu_enableData[7] = 0x01;
                            dfu_enableData[8] = 0x02;
                            Array.Copy(this.dfu_ledTable.out_data(), 0, dfu_enableData, 9, 14);

                            byte[] defaultHashKey = new byte[]{
	                            dfu_rngdata[0],dfu_rngdata[3],dfu_rngdata[2],dfu_rngdata[1],
	                            0x00, 0x00, 0x00, 0x00 ,0x00, 0x00, 0x00, 0x00 ,0x00, 0x00,
	                            0x00,0x00};
                            defaultHashKey[8] = 0;
                            defaultHashKey[9] = 0;
                            byte[] wanikey = new byte[]{
	                                    dfu_rngdata[0],dfu_rngdata[3],dfu_rngdata[2],dfu_rngdata[1],
	                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,0x00,
	                                    dfu_rngdata[1],dfu_rngdata[3],dfu_rngdata[4]};
                            wanikey[8] = dfu_rngdata[1];
                            wanikey[9] = dfu_rngdata[0];
                            aes aes_class = new aes();
                            wanikey = aes_class.AES_Encrypt(wanikey, defaultHashKey);
                            for (int i = 0; i < 16; i++)
                            {
                                dfu_enableData[i + 7] ^= wanikey[i];
                            }

                            this.pelbenixCMD.send_device_DFU_data(dfu_enableData);
                            break;
                        case MPMODE_STED_T.MD5_NEWFROMUSB:
                            // Carries the five-byte device address after the command and length 5.
                            byte[] mp_md5UsbData = new byte[2 + 5] { (byte)pelbenixCMD.PELBENIXCMD.AG_MP_NEW_MD5_USB, 5, dfuDevice_address[0], dfuDevice_address[1], dfuDevice_address[2], dfuDevice_address[3], dfuDevice_address[4] };
                            this.pelbenixCMD.send_device_DFU_data(mp_md5UsbData);
                            break;
                        case MPMODE_STED_T.MD5_READFROMDEVICE:
                            byte[] mp_md5ReadData = new byte[3] { (byte)pelbenixCMD.PELBENIXCMD.AG_MP_MD5_READ, 0, 0 };
                            this.pelbenixCMD.send_device_DFU_data(mp_md5ReadData);
                            break;
                        case MPMODE_STED_T.SN_READ:
                            byte[] mp_snReadData = new byte[3] { (byte)pelbenixCMD.PELBENIXCMD.AG_MP_HW_READ, 0, 0 };
                            this.pelbenixCMD.send_device_DFU_data(mp_snReadData);
                            break;

                        case MPMODE_STED_T.DATA1_SAVE:
                            // Sends mp_hwdata bytes 0-23. The ack must echo them, or the step
                            // stays here and they are sent again.
                            byte[] mp_data1Data = new byte[24 + 2];
                            mp_data1Data[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_MP_MD5_SAVE;
                            mp_data1Data[1] = 24;
                            Array.Copy(this.mp_hwdata, 0, mp_data1Data, 2, 24);
                            this.pelbenixCMD.send_device_DFU_data(mp_data1Data);
                            break;
                        case MPMODE_STED_T.DATA2_SAVE:
                            // Sends mp_hwdata bytes 24-51, echoed and compared the same way.
                            byte[] mp_data2Data = new byte[28 + 2];
                            mp_data2Data[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_MP_HW_SAVE;
                            mp_data2Data[1] = 28;
                            Array.Copy(this.mp_hwdata, 24, mp_data2Data, 2, 28);
                            this.pelbenixCMD.send_device_DFU_data(mp_data2Data);
                            break;
                        case MPMODE_STED_T.END:
                            byte[] mp_endData = new byte[3] { (byte)pelbenixCMD.PELBENIXCMD.AG_MP_END, 0, 0 };
                            this.pelbenixCMD.send_device_DFU_data(mp_endData);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles one RF reply frame. A reply whose command matches the one in flight acknowledges
        /// the current bag and appends its payload to rx_buffer. An error reply is reported and
        /// ends the USB request. A reply for any other command restarts sending from the first bag.
        /// usbData must hold bytes 0-4 plus the payload.
        /// </summary>
        public void on_usbDataReceive(byte[] usbData)
        {
            // Bit 0x80 (last bag) and bit 0x40 are masked off before matching.
            byte cmd = (byte)(usbData[WANIDEVIE_CMD_TYPE] & 0x3f);
            byte deviceCmd = this.tx_deviceCmd;
            // Commands up to CUSTOMER_DEVICE_OPEN_ACK (8) are answered with the next code, e.g.
            // find (3) by find-ack (4) and open (7) by open-ack (8). Higher commands, such as
            // close (9), are answered with their own code.
            if (deviceCmd <= (byte)WANIDEVICECMD.CUSTOMER_DEVICE_OPEN_ACK)
            {
                deviceCmd += 1;
            }
            Console.WriteLine("deviceCMD {2}-ackCMD {2},tx_bagIndex{0},rx_bagIndex{1}",tx_bagIndex,usbData[WANIDEVIE_BAG_INDEX],cmd,deviceCmd);

            if (cmd == deviceCmd)
            {
                // Bag index 0 is accepted whatever tx_bagIndex is, since it starts a reply; any
                // other index must equal the bag index just sent.
                if ((usbData[WANIDEVIE_BAG_INDEX] == tx_bagIndex) || (usbData[WANIDEVIE_BAG_INDEX] == 0))
                {
                    rx_bagIndex = usbData[WANIDEVIE_BAG_INDEX];
                    // Index 0 or 0xFF starts a new reply, so the append position goes back to 0.
                    if ((usbData[WANIDEVIE_BAG_INDEX] == 0) || (usbData[WANIDEVIE_BAG_INDEX] == 0xff))
                        rx_length = 0;
                    if (usbData[WANIDEVIE_BAG_SIZE] > 0)
                        Array.Copy(usbData, WANIDEVIE_BAG_DATA, rx_buffer, rx_length,usbData[WANIDEVIE_BAG_SIZE] );
                    // The last-bag flag completes the reply. rx_length still grows by this bag's
                    // size below, so it ends as the full reply length.
                    if ((usbData[WANIDEVIE_CMD_TYPE] & 0x80) == 0x80)
                    {
                        rx_bagIndex = 0;
                        rx_finish_flag = true;
                    }
                    rx_length += usbData[WANIDEVIE_BAG_SIZE];

                    if (tx_finish_flag == false)
                    {
                        // A matching index acknowledges the bag just sent. Once the final request
                        // bag has gone out, sending finishes only when the reply is complete;
                        // until then that bag is resent with the next index. So with 20-byte reply
                        // bags, a 3072-byte table arrives as 154 reply bags, each answered with
                        // one repeated request bag.
                        if (usbData[WANIDEVIE_BAG_INDEX] == tx_bagIndex)
                        {
                            if (this.norsario_avticeMode == WANIDEVICEACTIVE_MODE.DEVICE_READ_ALL)
                                this.cmd_event(EVENTCODE.DEVICE_ALL_BAR_EVENT);
                            if (this.norsario_avticeMode == WANIDEVICEACTIVE_MODE.UPDATE_FLASH_TABLE)
                                this.cmd_event(EVENTCODE.LOADERBAR_UPDATESTEP_EVENT);
                            tx_bagIndex++;
                            
                            if ((tx_length - tx_dataIndex) <= device_ackmaxsize && rx_finish_flag == true)
                            {
                                tx_length = 0;
                                tx_dataIndex = 0;
                                tx_finish_flag = true;
                            }
                            else if ((tx_length - tx_dataIndex) > device_ackmaxsize)
                            {
                                tx_dataIndex+=device_ackmaxsize; 
                            }
                        }
                        
                        // Sends the next bag or the repeated last one; when sending just finished,
                        // tx_length is 0 and nothing goes out.
                        if (norsarioDevice_send_continue() == false)
                        {
                            this.cmd_event(EVENTCODE.ERROR_EVENT);
                        }

                    }
                }
                else if (norsarioDevice_send_continue() == false)
                {
                    this.cmd_event(EVENTCODE.ERROR_EVENT);
                }
                for (int i = 0; i < usbData[1]+2; i++)
                {
                    if (usbData[i] != this.last_rxbag[i])
                    {
                        break;
                    }
                }
                // Keeps this frame as last_rxbag; the copy length usbData[1] + 2 must fit the
                // 64-byte array.
                Array.Copy(usbData,last_rxbag,usbData[1]+2);

                // This handling runs for every matching frame, not only the last bag; only the
                // name reply waits for the 0x80 flag.
                switch (cmd)
                {
                    case (byte)WANIDEVICECMD.CUSTOMER_ERROR_CMD:
                    case (byte)WANIDEVICECMD.CUSTOMER_ACK_CMD:
                        break;              
                    case (byte)WANIDEVICECMD.CUSTOMER_DEVICE_FIND_ACK:
                        // Find-ack layout: address at 5-9, product type 10-11, PID 12-15, hardware
                        // 16-17 and firmware 18-19 (little-endian), battery 20, activation byte
                        // 21. A name read is sent at once, and its reply raises FIND_DEVICE_EVENT.
                        Array.Copy(usbData, 5, deviceInfo.Address, 0, 5);
                        deviceInfo.version.productType = (ushort)(usbData[10] | (usbData[11] << 8));
                        deviceInfo.version.PID = (uint)(usbData[12] | (usbData[13] << 8) | (usbData[14] << 16) | (usbData[15] << 24));
                        deviceInfo.version.HWVersion = (ushort)(usbData[16] | (usbData[17] << 8));
                        deviceInfo.version.FWVersion = (ushort)(usbData[18] | (usbData[19] << 8));
                        deviceInfo.version.pid = deviceInfo.version.PID >> 4;
                        deviceInfo.batery = usbData[20];
                        deviceInfo.actived = usbData[21];
                        findDevice_flag = true;
                        norsarioDevice_nameRead(deviceInfo.Address);
                        break;
                    case (byte)WANIDEVICECMD.CUSTOMER_NAME_CMD_READ_ACK:
                        if ((usbData[WANIDEVIE_CMD_TYPE] & 0x80) == 0x80)
                        {
                            // The whole reply, rx_length bytes, is decoded with Encoding.Default.
                            byte[] nameData=new byte[rx_length];
                            Array.Copy(rx_buffer, nameData,rx_length);
                            this.deviceInfo.Name = System.Text.Encoding.Default.GetString(nameData);
                            if (findDevice_flag)
                            {
                                this.pelbenixCMD.clear_usbCMD_Request();
                                this.cmd_event(EVENTCODE.FIND_DEVICE_EVENT);
                            }
                            else
                            {
                                this.cmd_event(EVENTCODE.GET_NAME_EVENT);
                            }
                        }
                        break;
                    case (byte)WANIDEVICECMD.CUSTOMER_DEVICE_OPEN_ACK:
                        this.norsarioDevice_openFlag = true;
                        Console.Write("norsarioDevice_open OK\n\r");
                        this.cmd_event(EVENTCODE.OPEN_DEVICE_EVENT);
                        break;
                    case (byte)WANIDEVICECMD.CUSTOMER_DEVICE_CLOSE:
                        this.norsarioDevice_openFlag = false;
                        Console.Write("norsarioDevice close\n\r");
                        this.cmd_event(EVENTCODE.CLOSE_DEVICE_EVNET);
                        break;
                    case (byte)WANIDEVICECMD.CUSTOMER_TABLEUPDATE_CRC:
                        // A zero in the first payload byte means the device reported the data
                        // right.
                        if (usbData[5] == 0)
                        {
                            this.flash_isright_flag = true;
                        }
                        else
                        {
                            this.flash_isright_flag = false;
                        }
                        break;
                }
            }
            else if (cmd == (byte)WANIDEVICECMD.CUSTOMER_ERROR_CMD)
            {
                // Byte 5 of an error reply equal to CUSTOMER_CMD_TIME_OUT (0xFE) raises
                // CMD_TIME_OUT. Every error reply ends the USB request, while the mode and step
                // fields stay as they were.
                if (usbData[5] == (byte)WANIDEVICECMD.CUSTOMER_CMD_TIME_OUT)
                {
                    this.cmd_event(EVENTCODE.CMD_TIME_OUT);
                }

                this.pelbenixCMD.clear_usbCMD_Request();
                return;
            }
            else
            {
                // A reply for another command restarts the current request from its first bag and
                // bag index 0.
                tx_dataIndex = 0;
                tx_bagIndex = 0;
                Console.WriteLine("norsarioDevice_send");
                if (norsarioDevice_send_continue() == false)
                {
                    this.cmd_event(EVENTCODE.ERROR_EVENT);
                }
            }
        }

        /// <summary>
        /// Handles a DFU-channel frame: ackData[0] is the USB-level code, and for an ack,
        /// ackData[2] is an AG_DEVICE_DFU_CMD. It only changes dfu_step and raises events; the next
        /// on_activeMode call sends the frame for the new step. In MP mode the frame goes to
        /// on_device_MPmode instead.
        /// </summary>
        public void on_device_DFU(byte[] ackData)
        {
            if (this.norsario_avticeMode == WANIDEVICEACTIVE_MODE.DEVICE_DFU_MODE)
            {
                switch (ackData[0])
                {
                    case (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_START:
                            // The start reply moves on to sending the enable frame.
                            dfu_step = DFU_STED_T.DFU_ENABLE;
                            break;
                    case (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_ACK:
                        switch (ackData[2])
                        {
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_BOOT_ENABLE:
                                // Boot-enable acks are accepted only when bytes 10-14 echo this
                                // run's random bytes.
                                if (ArrayCompare(this.dfu_rngdata, 0, ackData, 10, 5) == 0)
                                {
                                    // The first accepted ack supplies the address at bytes 4-8 and
                                    // sends the update back to DEVICE_START_DFU, so the start
                                    // request is repeated with that address.
                                    if (!this.dfu_address_flag)
                                    {
                                        this.dfu_address_flag = true;
                                        Array.Copy(ackData, 4, this.dfuDevice_address, 0, 5);
                                        this.dfu_step = DFU_STED_T.DEVICE_START_DFU;
                                        Console.Write("dfu device1:{0}",wanisharetoall.ToHexString(this.dfuDevice_address));
                                    }
                                    else
                                    {
                                        Console.Write("dfu device2:{0}", wanisharetoall.ToHexString(ackData));
                                        if (ArrayCompare(this.dfuDevice_address, 0, ackData, 4, 5) == 0)
                                        {
                                            // The version block starts at 15: product type 15-16,
                                            // PID 17-20, hardware 21-22, firmware 23-24, and the
                                            // boot version at 25-26.
                                            int index = 6 + 3 + 3 + 3;

                                            deviceInfo.version.productType = (ushort)(ackData[index + 0] | (ackData[index + 1] << 8));
                                            deviceInfo.version.PID = (uint)(ackData[index + 2] | (ackData[index + 3] << 8) | (ackData[index + 4] << 16) | (ackData[index + 5] << 24));
                                            deviceInfo.version.HWVersion = (ushort)(ackData[index + 6] | (ackData[index + 7] << 8));
                                            deviceInfo.version.FWVersion = (ushort)(ackData[index + 8] | (ackData[index + 9] << 8));
                                            deviceInfo.version.pid = deviceInfo.version.PID >> 4;

                                            ushort bootVersion = (ushort)(ackData[25] | (ackData[26] << 8));
                                            Console.Write("bootVersion:{0}",bootVersion);
                                            this.dfu_start_event(deviceInfo.version.pid);

                                            // Writing starts only if the loaded hex file matches
                                            // the device version; otherwise HEXFILE_ID_ERROR ends
                                            // DFU mode.
                                            if (this.pelbenixCMD.wanihexfile.version_match(deviceInfo.version))
                                            {
                                                this.hex_page_address = this.pelbenixCMD.wanihexfile.flash_lowAdd;
                                                this.cmd_event(EVENTCODE.DFU_UPDATE_START);
                                                this.dfu_step = DFU_STED_T.DFU_SETTING_CLR;
                                            }
                                            else
                                            {
                                                this.cmd_event(EVENTCODE.HEXFILE_ID_ERROR);
                                                this.pelbenixCMD.clear_usbCMD_Request();
                                                this.norsario_avticeMode = WANIDEVICEACTIVE_MODE.NONE;
                                            }
                                        }
                                    }
                                }
                                break;
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_DEVICE_DFU_HWNAME:
                                // The name length sits in byte 11 and is accepted only from 1 to
                                // 19, with the name bytes from byte 12; the settings clear follows
                                // whether or not a name was taken.
                                if (ackData[11] < 20 && ackData[11] > 0)
                                {
                                    byte[] nameData=new byte[ackData[11]];
                                    Array.Copy(ackData, 12, nameData, 0, ackData[11]);
                                    this.deviceInfo.Name = System.Text.Encoding.Default.GetString(nameData);
                                }
                                this.cmd_event(EVENTCODE.GET_NAME_EVENT);
                                this.dfu_step = DFU_STED_T.DFU_SETTING_CLR;
                                break;
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_SETTING_CLR:
                                // After the clear, page writing begins at the address set from
                                // flash_lowAdd.
                                this.dfu_step = DFU_STED_T.DFU_FLASH_HEAD;
                                break;
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_FLASH_HEAD:
                                // A header for a page with data is followed by its chunks; for an
                                // empty, erase-only page the header is all that is sent.
                                if (this.pelbenixCMD.wanihexfile.hexfiledataenable[hex_page_address / 1024] == 1)
                                {
                                    this.dfu_step = DFU_STED_T.DFU_FLASH_WRITE;
                                }
                                else
                                {
                                    hex_page_address += 1024;
                                    this.dfu_step = DFU_STED_T.DFU_FLASH_HEAD;
                                }
                                break;
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_FLASH_WRITE:
                                // Only an ack for the chunk just sent advances the counters; any
                                // other index leaves them, so the next call resends the same
                                // chunk.
                                if (ackData[3] == dfu_page_index)
                                {
                                    dfu_page_index++;
                                    dfu_data_index += 30;
                                    // After 35 chunks dfu_data_index is 1050, so the page is done;
                                    // DFU_STED_EVENT marks one page of progress.
                                    if (dfu_data_index >= 1024)
                                    {
                                        this.hex_page_address += 1024;
                                        this.dfu_step = DFU_STED_T.DFU_FLASH_HEAD;
                                        this.cmd_event(EVENTCODE.DFU_STED_EVENT);
                                    }
                                }
                                break;
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_RESET:
                                // With the step at NONE, on_activeMode sends nothing further for
                                // this update.
                                this.dfu_step = DFU_STED_T.NONE;
                                this.pelbenixCMD.clear_usbCMD_Request();
                                
                                // A reset ack raises DFU_UPDATE_SUCCESS, then DFU_STED_END_EVENT,
                                // then, after the switch, DFU_UPDATE_STOP, in that order.
                                this.cmd_event(EVENTCODE.DFU_UPDATE_SUCCESS);
                                this.cmd_event(EVENTCODE.DFU_STED_END_EVENT);
                                
                                break;
                            case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_ERROR:
                                Console.WriteLine("AGLL_DFU_ERROR:{0}", ackData[3]);
                                // An error while writing restarts the current page from its
                                // header. In other steps the step is kept, so its frame is resent.
                                if (this.dfu_step == DFU_STED_T.DFU_FLASH_WRITE)
                                {
                                    this.dfu_step = DFU_STED_T.DFU_FLASH_HEAD;
                                }
                                break;
                        }

                        if (ackData[2]==(byte)AG_DEVICE_DFU_CMD.AGLL_DFU_RESET)
                        {
                            this.cmd_event(EVENTCODE.DFU_UPDATE_STOP);
                        }

                        break;
                    case (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_STOP:
                        this.cmd_event(EVENTCODE.DFU_UPDATE_STOP);
                        break;
                    default:
                        break;
                }
            }
            else if (this.norsario_avticeMode == WANIDEVICEACTIVE_MODE.MP_MODE_SETTING)
            {
                on_device_MPmode(ackData);
            }
        }

        /// <summary>
        /// If MP mode is past ENABLE, forgets the device address and resends the enable frame at
        /// once, so the next boot-enable ack learns the address again.
        /// </summary>
        public void mpMode_timerout()
        {
            if (this.mp_step > MPMODE_STED_T.ENABLE)
            {
                Console.WriteLine("mpMode_timerout");
                this.mp_step = MPMODE_STED_T.ENABLE;
                this.dfu_address_flag = false;
                on_activeMode();
            }
        }
        /// <summary>
        /// Moves mp_step from DFU-channel acks and fills mp_hwdata; each ack first raises
        /// MP_MODE_UPDATE.
        /// </summary>
        public void on_device_MPmode(byte[] ackData)
        {

            switch (ackData[0])
            {
                case (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_START:
                    this.mp_step = MPMODE_STED_T.ENABLE;
                    break;
                case (byte)pelbenixCMD.PELBENIXCMD.AG_USB_DEVICE_DFU_ACK:
                    this.cmd_event(EVENTCODE.MP_MODE_UPDATE);
                    switch (ackData[2])
                    {
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_BOOT_ENABLE:
                            // Same acceptance as in DFU: the random bytes must be echoed at 10-14,
                            // the address is learned on the first ack, and the version is parsed
                            // from the next ack sent from that address.
                            if (ArrayCompare(this.dfu_rngdata, 0, ackData, 10, 5) == 0)
                            {
                                if (!this.dfu_address_flag)
                                {
                                    this.dfu_address_flag = true;
                                    Array.Copy(ackData, 4, this.dfuDevice_address, 0, 5);
                                    this.mp_step = MPMODE_STED_T.DEVICE_MPMODE_START;
                                }
                                else
                                {
                                    if (ArrayCompare(this.dfuDevice_address, 0, ackData, 4, 5) == 0)
                                    {
                                        int index = 6 + 3 + 3 + 3;

                                        deviceInfo.version.productType = (ushort)(ackData[index + 0] | (ackData[index + 1] << 8));
                                        deviceInfo.version.PID = (uint)(ackData[index + 2] | (ackData[index + 3] << 8) | (ackData[index + 4] << 16) | (ackData[index + 5] << 24));
                                        deviceInfo.version.HWVersion = (ushort)(ackData[index + 6] | (ackData[index + 7] << 8));
                                        deviceInfo.version.FWVersion = (ushort)(ackData[index + 8] | (ackData[index + 9] << 8));
                                        deviceInfo.version.pid = deviceInfo.version.PID >> 4;

                                        // Product-type bytes go to 42-43 and firmware bytes to
                                        // 50-51. When mp_flag bits 0x01 and 0x02 are both clear,
                                        // the PID and hardware bytes from 17-22 go to 44-49.
                                        mp_hwdata[42] = ackData[15];
                                        mp_hwdata[43] = ackData[16];

                                        mp_hwdata[50] = ackData[23];
                                        mp_hwdata[51] = ackData[24];
                                        if((mp_flag&0x03)==0)
                                            System.Array.Copy(ackData, 17, mp_hwdata, 44, 6);

                                        ushort bootVersion = (ushort)(ackData[25] | (ackData[26] << 8));
                                        Console.Write("bootVersion:{0}",bootVersion);
                                        // With bit 0x01 set, the MD5 is asked for from the USB
                                        // side first; otherwise it is read from the device.
                                        if ((mp_flag & 0x01) == 0x01)
                                            mp_step = MPMODE_STED_T.MD5_NEWFROMUSB;
                                        else
                                            mp_step = MPMODE_STED_T.MD5_READFROMDEVICE;
                                        // Rewrites 50-51 from FWVersion, which was built from the
                                        // same ack bytes 23-24.
                                        mp_hwdata[50] = (byte)(deviceInfo.version.FWVersion & 0xff);
                                        mp_hwdata[51] = (byte)((deviceInfo.version.FWVersion>>8) & 0xff);
                                        this.cmd_event(EVENTCODE.MP_MODE_START);
                                        Console.WriteLine("find:{0}", wanisharetoall.ToHexString(this.dfuDevice_address));
                                    }
                                }
                            }
                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_NEW_MD5_USB:
                            System.Console.WriteLine("AGLL_NEW_MD5_USB");
                            // The USB MD5 fills bytes 0-15. Next comes the device MD5 read, unless
                            // bit 0x02 is set; then the serial read, unless bit 0x04 is set;
                            // otherwise the first save.
                            System.Array.Copy(ackData,3,mp_hwdata, 0, 16);

                            mp_flag |= 0x01;
                            if ((mp_flag & 0x02) == 0)
                                mp_step = MPMODE_STED_T.MD5_READFROMDEVICE;
                            else
                            {
                                if((mp_flag & 0x04)==0)
                                    mp_step = MPMODE_STED_T.SN_READ;
                                else
                                {
                                    mp_step = MPMODE_STED_T.DATA1_SAVE;
                                }
                            }

                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_MD5_READ:
                            System.Console.WriteLine("AGLL_DFU_MD5_READ");
                            // Ack bytes 3-18 are the MD5 and 19-26 are eight more bytes; each
                            // range is copied only where mp_flag has not already claimed it.
                            if((mp_flag & 0x01)==0)
                            System.Array.Copy(ackData,3,this.mp_hwdata, 0, 16);
                            if ((mp_flag & 0x02) == 0)
                            System.Array.Copy(ackData,3+16,this.mp_hwdata, 16, 8);

                            if ((mp_flag & 0x04) == 0)
                                mp_step = MPMODE_STED_T.SN_READ;
                            else
                            {
                                mp_step = MPMODE_STED_T.DATA1_SAVE;
                            }
                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_HW_READ:
                            System.Console.WriteLine("AGLL_DFU_HW_READ");
                            // The 16 serial bytes from 3-18 fill 24-39 unless bit 0x04 is set.
                            if((mp_flag & 0x04)==0)
                                System.Array.Copy(ackData, 3, this.mp_hwdata, 24, 16);
                            mp_step = MPMODE_STED_T.DATA1_SAVE;
                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_MD5_SAVE:
                            // The device echoes what it saved at 3-26. Only an exact match moves
                            // on; otherwise DATA1_SAVE is resent.
                            if (ArrayCompare(ackData, 3, this.mp_hwdata, 0, 24) == 0)
                            {
                                System.Console.WriteLine("AGLL_DFU_MD5_SAVE");
                                mp_step = MPMODE_STED_T.DATA2_SAVE;
                            }
                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_HW_SAVE:
                            // Same check for the 28 bytes saved from mp_hwdata bytes 24-51.
                            if (ArrayCompare(ackData, 3, this.mp_hwdata, 24, 28) == 0)
                            {
                                System.Console.WriteLine("AGLL_DFU_HW_SAVE");
                                mp_step = MPMODE_STED_T.END;
                            }
                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_MP_MODE_END:
                            System.Console.WriteLine("AGLL_MP_MODE_END");
                            this.pelbenixCMD.clear_usbCMD_Request();
                            this.cmd_event(EVENTCODE.MP_MODE_END);
                            // Back to the start step with the mode still MP_MODE_SETTING, so the
                            // next on_activeMode call sends a new start request.
                            mp_step = MPMODE_STED_T.DEVICE_MPMODE_START;
                            break;
                        case (byte)AG_DEVICE_DFU_CMD.AGLL_DFU_ERROR:
                            System.Console.WriteLine("AGLL_DFU_ERROR:{0}", ackData[3]);
                            // The step is left as it was, so on_activeMode resends the same frame.
                            this.cmd_event(EVENTCODE.MP_MODE_ERROR);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Result string: the hex of the five-byte address, then '#', then the hex of all of
        /// mp_hwdata.
        /// </summary>
        public string get_mpMpmode_successData()
        {
            return wanisharetoall.ToHexString(dfuDevice_address)+"#"+ wanisharetoall.ToHexString(mp_hwdata);
        }

        #endregion

        #region 数据发送接收函数
        /// <summary>
        /// Sends the bag at tx_dataIndex: a full device_ackmaxsize bag, or the remainder flagged
        /// 0x80 as last. For 50 bytes in 20-byte bags that is bags 0 and 1 of 20 bytes and bag 2 of
        /// 10 bytes, with byte 2 = 0x80 | command. A zero tx_length sends nothing and marks sending
        /// finished.
        /// </summary>
        private  bool norsarioDevice_send()
        {
            if (tx_length == 0)
            {
                tx_finish_flag = true;
                return true;
            }

            byte sendBagSize = device_ackmaxsize;
            byte sendBagFlag = 0;
            if ((tx_length - tx_dataIndex) <= device_ackmaxsize)
            {
                sendBagSize = (byte)((tx_length - tx_dataIndex) & 0xFF);
                sendBagFlag = 0x80;
            }
            // Starting from the first byte also restarts the bag numbering.
            // norsarioDevice_send_continue differs only in keeping tx_bagIndex, which the
            // acknowledge path has already advanced.
            if (tx_dataIndex == 0)
            {
                tx_bagIndex = 0;
            }
            byte[] sendBuffer = new byte[sendBagSize + 5];
            sendBuffer[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_RF_DATA;
            // Byte 1 holds the whole frame length: payload plus five header bytes.
            sendBuffer[1] = (byte)(sendBagSize + 5);
            sendBuffer[WANIDEVIE_CMD_TYPE] = (byte)(sendBagFlag | tx_deviceCmd);
            sendBuffer[WANIDEVIE_BAG_INDEX] = tx_bagIndex;
            sendBuffer[WANIDEVIE_BAG_SIZE] = sendBagSize;
            Array.Copy(this.tx_buffer, tx_dataIndex, sendBuffer, WANIDEVIE_BAG_DATA, sendBagSize);
            Console.WriteLine("norsarioDevice_send {0},{1}",sendBuffer[WANIDEVIE_CMD_TYPE],sendBuffer[WANIDEVIE_BAG_INDEX]);
            // Returns usb_send's result; in the receive path a false raises ERROR_EVENT.
            if (this.pelbenixCMD.usb_send(sendBuffer))
            {         
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends the next or repeated bag with the current tx_bagIndex, using the same framing as
        /// norsarioDevice_send.
        /// </summary>
        private bool norsarioDevice_send_continue()
        {
            if (tx_length == 0)
            {
                tx_finish_flag = true;
                return true;
            }

            byte sendBagSize = device_ackmaxsize;
            byte sendBagFlag = 0;
            if ((tx_length - tx_dataIndex) <= device_ackmaxsize)
            {
                sendBagSize = (byte)((tx_length - tx_dataIndex) & 0xFF);
                sendBagFlag = 0x80;
            }
            byte[] sendBuffer = new byte[sendBagSize + 5];
            sendBuffer[0] = (byte)pelbenixCMD.PELBENIXCMD.AG_USB_RF_DATA;
            sendBuffer[1] = (byte)(sendBagSize + 5);
            sendBuffer[WANIDEVIE_CMD_TYPE] = (byte)(sendBagFlag | tx_deviceCmd);
            sendBuffer[WANIDEVIE_BAG_INDEX] = tx_bagIndex;
            sendBuffer[WANIDEVIE_BAG_SIZE] = sendBagSize;
            Array.Copy(this.tx_buffer, tx_dataIndex, sendBuffer, WANIDEVIE_BAG_DATA, sendBagSize);
            Console.WriteLine("norsarioDevice_send {0},{1}", sendBuffer[WANIDEVIE_CMD_TYPE], sendBuffer[WANIDEVIE_BAG_INDEX]);
            if (this.pelbenixCMD.usb_send(sendBuffer))
            {
                return true;
            }
            return false;
        }
        private bool norsarioDevice_sendStart(byte cmd, byte[] txdata)
        {
            // Copies txdata into rf_tx_buffer and receives into rf_rx_buffer, clears both finish
            // flags and sends the first bag; the copy lets the caller reuse txdata straight away.
            this.tx_finish_flag = false;
            this.rx_finish_flag = false;
            this.tx_buffer = this.rf_tx_buffer;
            this.rx_buffer = this.rf_rx_buffer;
            Array.Copy(txdata, this.tx_buffer, txdata.Length);
            this.tx_length = txdata.Length;
            this.tx_deviceCmd = cmd;
            this.tx_dataIndex = 0;
            this.tx_bagIndex = 0;
            return norsarioDevice_send();
        }
        /// <summary>
        /// 直接使用txdata buffer   注意后续释放
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="txdata"></param>
        /// <returns></returns>
        private bool norsarioDevice_sendStart(byte cmd, ref byte[] txdata)
        {
            this.tx_finish_flag = false;
            this.rx_finish_flag = false;
            // The caller's array becomes tx_buffer without copying, so it may exceed 1024 bytes
            // but must stay unchanged until sending finishes.
            this.tx_buffer = txdata;
            this.rx_buffer = this.rf_rx_buffer;
            this.tx_length = txdata.Length;
            this.tx_deviceCmd = cmd;
            this.tx_dataIndex = 0;
            this.tx_bagIndex = 0;
            return norsarioDevice_send();
        }
        private bool norsarioDevice_sendStart(byte cmd, byte[] txdata,ref byte[] rxbuffer)
        {
            this.tx_finish_flag = false;
            this.rx_finish_flag = false;
            this.tx_buffer = this.rf_tx_buffer;
            this.rx_buffer = this.rf_rx_buffer;
            // A non-null rxbuffer receives the reply in place of rf_rx_buffer, so it must be large
            // enough for the whole reply.
            if(rxbuffer!=null)
            this.rx_buffer = rxbuffer;
            Array.Copy(txdata, this.tx_buffer, txdata.Length);
            this.tx_length = txdata.Length;
            this.tx_deviceCmd = cmd;
            this.tx_dataIndex = 0;
            this.tx_bagIndex = 0;
            return norsarioDevice_send();
        }
        #endregion
        #region 设备连接设备
        /// <summary>
        /// Resets the single-command, flash and DFU steps, then sends a find request carrying the
        /// bag size and the first five bytes of rng, so rng needs at least 5 bytes. The find-ack
        /// handler follows with a name read.
        /// </summary>
        public bool norsarioDevice_find(byte deviceType, byte[] rng)
        {
            Console.WriteLine("CUSTOMER_DEVICE_FIND");
            this.norsario_avticeMode = WANIDEVICEACTIVE_MODE.NONE;
            this.flash_mode_sted = FLASH_UPDATE_MODE_STED_T.NONE;
            this.mode_sted = MODE_STED_T.NONE;
            this.dfu_step = DFU_STED_T.NONE;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            byte[] temp = new byte[] { this.device_ackmaxsize, rng[0], rng[1], rng[2], rng[3], rng[4] };
            return this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_DEVICE_FIND, temp);
        }
        public bool norsarioDevice_nameRead(byte[] deviceID)
        {
            byte[] temp = new byte[] { this.device_ackmaxsize, deviceID[0], deviceID[1], deviceID[2], deviceID[3], deviceID[4] };
            return this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_NAME_CMD_READ, temp);
        }    
        /// <summary>
        /// Opens the link: the payload is the five address bytes, two fixed bytes and the bag size.
        /// The bag size is stored for all later sends, and the open-ack sets
        /// norsarioDevice_openFlag.
        /// </summary>
        public bool norsarioDevice_open(byte[] deviceID, byte device_ackmaxsize)                                    
        {
            this.findDevice_flag = false;
            this.norsarioDevice_openFlag = false;
            norsarioDeviceCMD_reSendflag = false;
            this.device_ackmaxsize = device_ackmaxsize;
            byte cmd_data_direct = 0x0A;//CUSTOMER_WRITE
            byte cmd_deviceType = 0x02;
            byte[] temp = new byte[8] { deviceID[0], deviceID[1], deviceID[2], deviceID[3], deviceID[4], cmd_data_direct, cmd_deviceType, device_ackmaxsize };
            return this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_DEVICE_OPEN, temp);
        }                 
        /// <summary>
        /// Sends a two-byte zero payload; the close reply clears norsarioDevice_openFlag.
        /// </summary>
        public bool norsarioDevice_close()                                                                          
        {
            byte[] temp = new byte[2];
            return this.norsarioDevice_sendStart((byte)WANIDEVICECMD.CUSTOMER_DEVICE_CLOSE, temp);
        }
        #endregion
        #region 设备配置命令函数


        /// <summary>
        /// Request methods of this shape store command, payload and receive buffer, force the link
        /// flag false and start at DEVICE_OPEN, so the single on_activeMode call here sends only
        /// the open request.
        /// </summary>
        public void norsarioDevice_readDeviceSn()
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = new byte[1];
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_SN_CMD_READ;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.READ_DEVICE_SN;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            this.on_activeMode();
 
        }

        public void norsarioDevice_workStateRead()                                                                  
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = new byte[1]; 
            this.mode_cmd=WANIDEVICECMD.CUSTOMER_SYSTEM_DATA_READ;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.READ_WORK_STATE;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            this.on_activeMode();
        }                               
        public void norsarioDevice_workStateUpdate(byte[] newsystem_data)                                           
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = newsystem_data;
            this.mode_cmd =WANIDEVICECMD.CUSTOMER_SYSTEM_DATA_UPDATE;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.UPDATE_WORK_STATE;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            this.on_activeMode();
        }
        public void norsarioDevice_nameUpdate(string strName)
        {
            this.mode_rx_data = this.rf_rx_buffer;
            // ASCII encoding turns characters outside ASCII into '?'. The payload is a length byte
            // followed by the bytes, e.g. "Mouse" gives 05 and then five bytes.
            byte[] strbytes=System.Text.ASCIIEncoding.ASCII.GetBytes(strName);
            this.mode_cmd_data = new byte[strbytes.Length+1];
            this.mode_cmd_data[0] = (byte)strbytes.Length;
            Array.Copy(strbytes, 0, this.mode_cmd_data, 1, strbytes.Length);
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_NAME_CMD_UPDATE;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.UPDATE_THE_NAME;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            // The flag is cleared just above, so DEVICE_OPEN is the step chosen here and in the
            // request methods that follow.
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }

        #region 彩虹灯管理
        public void norsarioDevie_readColor()                                                                   //读取颜色模式
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = new byte[1];
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_COLOR_CMD_READ;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.READ_COLOR_DATA;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }
        public void norsarioDevie_updateColor(color_data_t data)                                                //更新颜色模式
        {
            this.mode_rx_data = this.rf_rx_buffer;
            // The 32-byte record from out_rdata is the whole update payload.
            this.mode_cmd_data = data.out_rdata();
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_COLOR_CMD_UPDATE;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.UPDATE_COLOR_DATA;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }
        public void norsarioDevie_saveColor()                                                                   //颜色数据保存在FLASH中
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = new byte[1];
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_COLOR_CMD_SAVE;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.SAVE_COLOR_DATA;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }
        public void norsarioDevie_clearColor()                                                                  //FLASH页被清除
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = new byte[1];
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_COLOR_CMD_CLEAR;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.CLEAR_COLOR_DATA;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }
        #endregion
        #region DPI管理
        public void norsarioDevie_readDPI()                                                                     //读DPI数据
        {
            this.mode_rx_data = this.rf_rx_buffer;
            this.mode_cmd_data = new byte[1];
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_DPI_CMD_READ;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.READ_DPI_DATA;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }
        public void norsarioDevice_dpiUpdate(byte[] dpi)                                                        //更新DPI数据
        {
            this.mode_rx_data = this.rf_rx_buffer;
            // The dpi array is kept by reference and copied into rf_tx_buffer only when the
            // command step sends it.
            this.mode_cmd_data = dpi;
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_DPI_CMD_UPDATE;
            this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.UPDATE_DPI_DATA;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            if (!this.norsarioDevice_openFlag)
            {
                this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            }
            else
            {
                this.mode_sted = MODE_STED_T.DEVICE_CMD;
            }
            this.on_activeMode();
        }
        #endregion
        #region --- device all read---
        public void norsarioDevice_readall()
         {
            this.norsario_avticeMode = WANIDEVICEACTIVE_MODE.DEVICE_READ_ALL;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            device_readall_sted = DEVICE_ALLREAD_MODE_STED_T.DEVICE_OPEN;
            this.cmd_event(EVENTCODE.START_DEVICE_ALL_EVENT);

            // The progress range is 12 × 1024 / device_ackmaxsize, which is 614 with 20-byte bags;
            // DEVICE_ALL_BAR_EVENT fires for each acknowledged bag.
            jalroRio.waniweb.webbarinit(12*1024/device_ackmaxsize);
            this.on_activeMode();
        }
        #endregion

        #region--FLASH数据管理---
        /// <summary>
        /// Reads tablesize bytes from device address tableAddress straight into readTableBuffer,
        /// which must hold them. The request is the bag size, two zero bytes, then the two values
        /// as little-endian 32-bit words.
        /// </summary>
        public void norsarioDevice_readTable(UInt32 tableAddress, UInt32 tablesize, ref byte[] readTableBuffer)                       //读取GENERAL FLASH DATA
        {
            this.mode_rx_data = readTableBuffer;
            this.mode_cmd_data = new byte[11];
            this.mode_cmd_data[0] = device_ackmaxsize;
            this.mode_cmd_data[1] = 0;
            this.mode_cmd_data[2] = 0;
            this.mode_cmd_data[3] = (byte)(tableAddress & 0xffU);
            this.mode_cmd_data[4] = (byte)((tableAddress >> 8) & 0xffU);
            this.mode_cmd_data[5] = (byte)((tableAddress >> 16) & 0xffU);
            this.mode_cmd_data[6] = (byte)((tableAddress >> 24) & 0xffU);
            this.mode_cmd_data[7] = (byte)(tablesize & 0xffU);
            this.mode_cmd_data[8] = (byte)((tablesize >> 8) & 0xffU);
            this.mode_cmd_data[9] = (byte)((tablesize >> 16) & 0xffU);
            this.mode_cmd_data[10] = (byte)((tablesize >> 24) & 0xffU);
            this.mode_cmd = WANIDEVICECMD.CUSTOMER_TABLE_DATA_READ;
            this.norsario_avticeMode = WANIDEVICEACTIVE_MODE.READ_FLASH_TABLE;
            norsarioDeviceCMD_reSendflag = false;
            this.norsarioDevice_openFlag = false;
            this.mode_sted = MODE_STED_T.DEVICE_OPEN;
            this.on_activeMode();
        }
        /// <summary>
        /// Progress range for a flash update of datasize bytes, one step per bag and at least 1:
        /// 3072 bytes in 20-byte bags give 153, and 15 bytes give 1.
        /// </summary>
        public void norsarioDevice_setupdatesize(int datasize)
        {
            int barngsize = datasize / device_ackmaxsize;
            if (datasize < device_ackmaxsize)
                barngsize = 1;
            jalroRio.waniweb.webbarinit(barngsize);
          }
        /// <summary>
        /// Starts a flash update of tabledata at tableAddress, optionally CRC-checked by the device
        /// and copied to targetAddress. tabledata is sent in place, so it must not change until
        /// FLASH_TABLE_UPDATE_EVNET.
        /// </summary>
        public void norsarioDevie_updateTable(ref byte[] tabledata,uint tableAddress, uint targetAddress, int tablesize, bool need_crc, bool need_copy)
		    {
                flash_isright_flag = false;
                flash_crc_needflag = need_crc;
                flash_copy_needflag = need_copy;
                flash_updateData = tabledata;
                flash_update_address = tableAddress;
                flash_copy_address = targetAddress;
                flash_update_size = tablesize;
                // The checksum is a byte sum over the first tablesize bytes; for example {0x10,
                // 0x20, 0xFF} gives 0x12F.
                tx_crc = 0;
                for (int i = 0; i < tablesize;i++ )
                {
                    tx_crc += tabledata[i];
                }
                this.mode_rx_data = this.rf_rx_buffer;

                this.norsario_avticeMode=WANIDEVICEACTIVE_MODE.UPDATE_FLASH_TABLE;
                this.norsarioDevice_openFlag = false;
                if (!this.norsarioDevice_openFlag)
                {
                    flash_mode_sted = FLASH_UPDATE_MODE_STED_T.DEVICE_OPEN;
                }
                else
                {
                    flash_mode_sted = FLASH_UPDATE_MODE_STED_T.FLASH_UPDATE_INIT;
                }
                this.on_activeMode();
            
		}
	#endregion
        #endregion
        #region 设备USB 升级模式
        /// <summary>
        /// Loads the hex image through pelbenixCMD.wanihexfile with dfu_rngdata, 1024-byte pages
        /// and a limit of 1024 × 256 = 262144 bytes.
        /// </summary>
        public bool start_deviceDFU_loadhex(string hexfilename, string fileData, int hexsize, bool bank_page_erase_flag)
        {
            return this.pelbenixCMD.wanihexfile.load_hexfile(hexfilename, fileData,this.dfu_rngdata,1024,1024*256);
        }
        /// <summary>
        /// //开启设备升级
        /// </summary>
        /// <param name="device_address"></param>
        public void start_deviceDFU(byte[] device_address,dfu_ledTable_t ledTable,string hexfilename, int hexsize, bool bank_page_erase_flag)
        {
            // The address counts as known only if it differs from the built-in default. Fresh
            // random bytes tie this run's acks to it, and the on_activeMode call below sends the
            // start request before DFU_STED_START_EVENT is raised.
            this.dfu_bank_page_erase_flag = bank_page_erase_flag;
            this.dfu_address_flag = false;
            // The caller's array is kept, and a later boot-enable ack writes the reported address
            // into it.
            this.dfuDevice_address = device_address;
            byte[] default_address = new byte[5] { 0x28, 0xc4, 0x48, 0x83, 0xe2 };
            for (int i = 0; i < 5; i++)
            {
                if (device_address[i] != default_address[i])
                {
                    this.dfu_address_flag = true;
                    break;
                }
            }
            using (RandomNumberGenerator ran = RandomNumberGenerator.Create())
            {
                ran.GetBytes(this.dfu_rngdata);
            }
            this.dfu_ledTable = ledTable;
            this.norsario_avticeMode = WANIDEVICEACTIVE_MODE.DEVICE_DFU_MODE;
            this.dfu_step = DFU_STED_T.DEVICE_START_DFU;
            this.dfu_setting_flag = false;
            on_activeMode();
            this.cmd_event(EVENTCODE.DFU_STED_START_EVENT);
        }
        public void start_MPMode_Setting(int flag,byte[] mpdata,dfu_ledTable_t ledTable)
        {
            // Stores the caller's flags and buffer, the buffer by reference and at least 52 bytes
            // long; dfu_rngdata, dfuDevice_address and dfu_address_flag keep their earlier values.
            this.mp_flag = flag;
            mp_hwdata = mpdata;
            this.dfu_ledTable = ledTable;
            this.norsario_avticeMode = WANIDEVICEACTIVE_MODE.MP_MODE_SETTING;
            this.mp_step = MPMODE_STED_T.DEVICE_MPMODE_START;
            on_activeMode(); 
        }
        #endregion

        #region 数据比较操作
		/// <summary>
		/// Returns 0 when the size bytes at the two offsets are equal, otherwise the difference of
		/// the first unequal pair (0x10 against 0x0C gives 4). When either array has fewer than
		/// size bytes after its offset, it returns b1.Length - b2.Length without comparing
		/// contents.
		/// </summary>
		private int ArrayCompare(byte[] b1,int b1offset, byte[] b2,int b2offset,int size)
		{
			int flag = 0;
            if ((b1.Length - b1offset) < size || (b2.Length - b2offset) < size)
            {
                flag = b1.Length - b2.Length;
            }
            else
            {
                byte[] b1Buffer = new byte[size];
                byte[] b2Buffer = new byte[size];
                Array.Copy(b1, b1offset, b1Buffer, 0, size);
                Array.Copy(b2, b2offset, b2Buffer, 0, size);
                for (int i = 0; i < size; i++ )
                {
                    if (b1Buffer[i] != b2Buffer[i])
                    {
                        flag = b1Buffer[i] - b2Buffer[i];
                        break;
                    }
                }
            }
            return flag;
		}	
        #endregion
        #region 转换成字符串
        public string get_Version()
        {
            // Formats the stored device version through the hex-file helper.
            return this.pelbenixCMD.wanihexfile.get_Version(this.deviceInfo.version);
        }
        /*根据USB产品识别*/
        public string[,] get_mouseDPI_Value(UInt32 pid,byte[] dpitable)
        {
            // Six rows of two entries, read from dpitable bytes 2i and 2i + 1 as indexes into
            // seven DPI labels, so dpitable needs 12 bytes. For pid 0x01, index 4 gives "1600" and
            // an index of 7 or more gives "". For any other pid, every entry stays null.
            string[,] value = new string[6, 2];
            if (pid == 0x01)//蓝牙鼠标
            {
                String[] dpiValue = new String[] { "600", "800", "1000", "1200", "1600", "2000", "2400"};
                for (int i = 0; i < 6; i++)
                {
                    value[i, 0] = "";
                    if (dpitable[i * 2] < 7)
                    {
                        value[i, 0] = dpiValue[dpitable[i * 2]];
                    }
                    value[i, 1] = "";
                    if (dpitable[i*2+1] < 7)
                    {
                        value[i, 1] = dpiValue[dpitable[i * 2+1]];
                    }
                }
            }
            return value;
        }

        public string get_keyStr(int os, int type, UInt16 temp_key)
        {
            // Passes straight to the key table with the firmware language from pelbenixCMD.
            return tabledata.get_keyStr(this.pelbenixCMD.firmwareLanguage, os, type, temp_key);
        }
        /// <summary>
        /// A 16-byte key record holds two 8-byte halves. Each half is a 16-bit info word, whose
        /// bits 0-4, 5-9 and 10-14 give the types of three 16-bit key codes, followed by those
        /// codes. An info word of 0x0421 gives types 1, 1 and 1.
        /// </summary>
        public string[] get_keyinfo(int os, byte[] keydata)
        {
            string[] keystr = new string[] { "", "", "", "", "", "" };
		    uint keyinf16 = (uint)(keydata[0] | (keydata[1]<<8));

            keystr[0] = this.get_keyStr(os, (int)(keyinf16 & 0x1f), (ushort)(keydata[2] | (keydata[3] << 8)));
            keystr[1] = this.get_keyStr(os, (int)((keyinf16>>5) & 0x1f), (ushort)(keydata[4] | (keydata[5] << 8)));
            keystr[2] = this.get_keyStr(os, (int)((keyinf16 >> 10) & 0x1f), (ushort)(keydata[6] | (keydata[7] << 8)));


            keyinf16 = (uint)(keydata[8] | (keydata[9] << 8));
            keystr[3] = this.get_keyStr(os, (int)(keyinf16 & 0x1f), (ushort)(keydata[10] | (keydata[11] << 8)));
            keystr[4] = this.get_keyStr(os, (int)((keyinf16 >> 5) & 0x1f), (ushort)(keydata[12] | (keydata[13] << 8)));
            keystr[5] = this.get_keyStr(os, (int)((keyinf16 >> 10) & 0x1f), (ushort)(keydata[14] | (keydata[15] << 8)));
            return keystr;
        }

        public string get_keysSpecialkey(int os, byte[] customerkey)
        {
            return tabledata.get_keysSpecialkey(this.pelbenixCMD.firmwareLanguage, os, customerkey);
        }
        private string get_multiStr(ushort key)
        {
            return tabledata.get_keyStr(this.pelbenixCMD.firmwareLanguage, 0, 4, key);
        }
        /// <summary>
        /// specdata[0] selects the text: 1, 3 and 4 give fixed localized texts. 2 gives two 16-bit
        /// codes at bytes 2-3 and 5-6, looked up as type 4. 5 gives two three-byte combinations at
        /// 2-4 and 5-7, the first byte of each looked up shifted into the high byte. 6 gives type-2
        /// codes at bytes 2 and 5. Other values give "". specdata needs 8 bytes.
        /// </summary>
        public string get_wheel_speckey(byte[] specdata)
        {
            string str = "";
            switch (specdata[0])
            { 
                case 1:
                    str = tabledata.get_languageText("Wheel", this.pelbenixCMD.firmwareLanguage);
                    break;
                case 2:
                    str = get_multiStr((UInt16)(specdata[2] | (specdata[3] << 8))) + " , " + get_multiStr((UInt16)(specdata[5] | (specdata[6] << 8)));
                    break;
                case 3:
                    str = tabledata.get_languageText("Mouse PAN", this.pelbenixCMD.firmwareLanguage);
                    break;
                case 4:
                    str = tabledata.get_languageText("Window zoom", this.pelbenixCMD.firmwareLanguage);
                    break;
                case 5:
                    str = get_keyStr(0,1,(ushort)(specdata[2] << 8)) + get_keyStr(0, 1, specdata[3]) + get_keyStr(0, 1, specdata[4]);
                    str += " , " + get_keyStr(0, 1, (ushort)(specdata[5] << 8)) + get_keyStr(0, 1, specdata[6]) + get_keyStr(0, 1, specdata[7]);
                    break;
                case 6:
                    str = get_keyStr(0, 2, specdata[2]) + " , " + get_keyStr(0, 2, specdata[5]);
                    break;
            }
            return str;
        }
        private string[] get_wheelStr(int wheelindex,int mousepage,byte wheelType)
        {

            int index;
            string[] keystr = new string[]{"",""};
            byte[] wheelbyte = new byte[8];
            //0-window wheel
            //1-apple wheel
            //2-android wheel
            if (wheelType >= 200)
            {
                index = wheelType - 200;
                if (wheelindex == 0)
                {
                    wheelType = this.windowkeyboard_table[2880+mousepage*4*4+index];
                }
                else if (wheelindex == 1)
                {
                    wheelType = this.applekeyboard_table[2880 + mousepage * 4 * 4 + index];
                }
                else if (wheelindex == 2)
                {
                    wheelType = this.androidkeyboard_table[2880 + mousepage * 4 * 4 + index];
                }
            }
            if (wheelType < 128)
            {
                wheelbyte[0] = wheelType;
                keystr[1] = get_wheel_speckey(wheelbyte);
                keystr[0] += keystr[1];
            }
            else if (wheelType < 200)
            {
                index = wheelType - 128;
                keystr[0] += tabledata.get_languageText("Customer",this.pelbenixCMD.firmwareLanguage) + index.ToString();
                Array.Copy(this.specialkeys_table, wanidef.SPECWHEEL_TABLE_ADDRESS + index * 8, wheelbyte, 0, 8);
                keystr[1] = get_wheel_speckey(wheelbyte);
            }
            return keystr;
        }
        /// <summary>
        /// Hex of the 8-byte wheel record at wanidef.SPECWHEEL_TABLE_ADDRESS + index × 8 in
        /// specialkeys_table.
        /// </summary>
        public string get_specwheelinfo(int index)
        {
            byte[] str = new byte[8];
            Array.Copy(this.specialkeys_table, wanidef.SPECWHEEL_TABLE_ADDRESS + index * 8, str, 0, 8);
            return wanisharetoall.ToHexString(str);
        }

        /// <summary>
        /// Hex of the 8-byte record at index × 8 of sensordpi_table; indexes 0-127 fit its 1024
        /// bytes.
        /// </summary>
        public string get_flashdpiinfo(int index)
        {
            byte[] str=new byte[8];
            Array.Copy(this.sensordpi_table,  index * 8,str,0,8);
            return wanisharetoall.ToHexString(str);
        }

        /// <summary>
        /// Decodes the 128-byte record at index × 128 of specialkeys_table; only value[0] is
        /// filled, and value[1] stays "".
        /// </summary>
        public string[] get_speckeysInfo(int os, int index)
        {
            string[] value = new string[] { "", "" };
            byte[] value1 = new byte[128];
            Array.Copy(this.specialkeys_table, index * 128, value1, 0, 128);
            value[0] = this.get_keysSpecialkey(os, value1);

            return value;
        }

        /// <summary>
        /// Same record in web form, with the record's first byte as the second string.
        /// </summary>
        public String[] get_webspeckeysInfo(int os,int index)
        {
            string[] keyStr = new string[] { "", "" };
            byte[] speckey = new byte[128];
            Array.Copy(this.specialkeys_table, index * 128, speckey, 0, 128);
            keyStr[0] = tabledata.get_webkeysSpecialkey(this.pelbenixCMD.firmwareLanguage, os, speckey);
            keyStr[1] = speckey[0].ToString();
            return keyStr;
        }

        /// <summary>
        /// Needs at least 20 bytes: byte 0 is looked up in the high byte, and bytes 1-19 are looked
        /// up as plain type-1 keys, all joined. The second string is always "200".
        /// </summary>
        public string[] get_webgamemodekeyInfo(int os,byte[] speckeysData)
        {
            string[] value = new string[] { "", "" };
            value[0] += this.get_keyStr(os, 1, (ushort)(speckeysData[0] << 8));
            for (int i = 0; i < 19; i++)
            {

                value[0] += this.get_keyStr(os, 1, speckeysData[1+i]);
            }

            value[1] = 200.ToString();
            return value;
        }

        public string[] get_webspeckeyinfo(int os, byte[] keyscode)
        {
            string[] keystr = new string[] { "", "" };
            // Web form of a special-key record, with its first byte returned as the second string.
            keystr[0]=tabledata.get_webkeysSpecialkey(this.pelbenixCMD.firmwareLanguage,os, keyscode);
            keystr[1] = keyscode[0].ToString();
            return keystr;
        }
        #endregion
        /// <summary>
        /// Patches one mode of an 8-byte key record in keystable in place. The record sits at
        /// mousepage × keysPerPage × 8 + keyindex × 8, with keysPerPage from DeviceTable for this
        /// PID. Modes 3-5 use a second record 1408 bytes on, as modes 0-2. For example, page 2, 10
        /// keys per page, key 3, mode 4 gives 160 + 24 + 1408 = 1592, type bits 5-9 and the code at
        /// bytes 4-5. type must fit in 5 bits.
        /// </summary>
        public void add_newkeys(int mousepage,int mode,int keyindex,int type,ushort keycode,ref byte[] keystable)
        {
            int page_offset = jalroRio.DeviceTable.get_devicekeysNumber(this.deviceInfo.version.PID);
            int key_offset = mousepage * page_offset * 8 + keyindex * 8;
            if (mode > 2)
            {
                mode -= 3;
                key_offset += 1408;
            }
            byte[] keycodeData=new byte[8];
            Array.Copy(keystable, key_offset, keycodeData, 0, 8);
            ushort temp_keyinfo = (ushort)(keycodeData[0] | (keycodeData[1] << 8));
            ushort temp_keyinfo_mask=(ushort)~(0x1f<<mode*5);
            temp_keyinfo &= temp_keyinfo_mask;
            temp_keyinfo |= (ushort)( type << (mode * 5));
            keycodeData[0] = (byte)(temp_keyinfo&0xff);
            keycodeData[1] = (byte)((temp_keyinfo>>8)&0xff);
            keycodeData[2 + mode * 2] = (byte)(keycode & 0xff);
            keycodeData[3 + mode * 2] = (byte)((keycode >> 8) & 0xff);

            Array.Copy(keycodeData, 0, keystable, key_offset, 8);
        }

        /// <summary>
        /// Same patch, with the keys-per-page count passed in rather than looked up.
        /// </summary>
        public void add_newkeyscode(int mousepage,int keysinpagenumber,int mode, int keyindex, int type, UInt16 keycode,ref byte[] keystable)
        {
            int key_offset = mousepage * keysinpagenumber * 8 + keyindex * 8;
            if (mode >= 3)
            {
                mode -= 3;
                key_offset += 1408;
            }

            byte[] win_keycode= new byte[8];
            Array.Copy(keystable, key_offset, win_keycode, 0, 8);
            ushort temp_keyinfo=(ushort)(win_keycode[0]|(win_keycode[1]<<8));
            ushort temp_keyinfo_mask=(ushort)~(0x1f<<mode*5);
            temp_keyinfo &= temp_keyinfo_mask;
            temp_keyinfo |= (ushort)( type << (mode * 5));
            win_keycode[0] = (byte)(temp_keyinfo&0xff);
            win_keycode[1] = (byte)((temp_keyinfo>>8)&0xff);
            win_keycode[2 + mode * 2] = (byte)(keycode & 0xff);
            win_keycode[3 + mode * 2] = (byte)((keycode >> 8) & 0xff);
            Array.Copy(win_keycode, 0, keystable, key_offset, 8);
        }

        public void set_wanidevicedisclose()
        {
            // Keeps the link open at the end of later flash updates.
            this.wanidevicedisclose = true;
        }
        public void clear_wanidevicedisclose()
        {
            // Ends that hold and closes the link if it is still open.
            this.wanidevicedisclose = false;
            if (this.norsarioDevice_openFlag)
                this.norsarioDevice_close();
        }
    }
}
