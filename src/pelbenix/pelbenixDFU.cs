/*
 * Drives a firmware update of a USB dongle and also handles its identity, serial and name queries,
 * all as a step machine paced by reports from the device. After start_dfu runs the first step,
 * each report whose first byte is CMD_FLASH_ACK advances flash_prog or TI_flash_prog by one step
 * while dfu_start_flag is set; those call flash_program and flash_page_program to erase or write
 * one page in blocks of usbReportSize bytes. Pages 1 to code_sumpage-1 are done first and page 0
 * last; then the device is asked for a CRC over the image and is sent a finish record. All
 * progress lives in fields (dfu_state, page_state, flash_page_index, flash_block_index,
 * usbDataRevceiveBuffer), so call order matters: get_hostID_request first, because its random
 * bytes key the mask in update_cmdEncode and its reply sets the PID that picks the page size, then
 * load_usbdfuhexfile, then start_dfu. Results go out through dfu_event, which is invoked without a
 * null check and so needs a subscriber.
 */
using System;
using System.Text;
using System.Windows.Forms;

using pelbenix;
using nRFReadyDongleLibrary;

namespace pelbenix
{
    /// <summary>
    /// Page, block and state indexes are fields rather than locals, so one instance runs one update
    /// at a time and each call continues where the previous ACK left off.
    /// </summary>
    class pelbenixDFU
    {
        /// <summary>
        /// Command identifiers carried in byte 0 of each report; on_usb_data_receive switches on
        /// this byte, and update_cmdEncode never masks it.
        /// </summary>
        private enum DFUCMD
        {
            CMD_FLASH_ACK = 0,
            CMD_FIRMWARE_VERSION,
            CMD_FLASH_WRITE_INIT,
            CMD_FLASH_READ,
            CMD_FLASH_ERASE_PAGE,
            CMD_FLASH_SET_PROTECTED,
            CMD_FLASH_SELECT_HALF,
            AG_USB_DONGLE_VERSIONALL = 0xE0,
            AG_USB_DONGLE_NAME = 0xE1,
            AG_USB_DONGLE_NAME_NEW = 0xE2,
            AG_USB_DONGLE_SPECID = 0xE3,
            AG_SYSINFO_WORKING_STATE = 0xE4,
            
          
            CMD_FLASH_FINISHED = 0xF0,
            CMD_FLASH_CRCCHECK = 0xF1,
            CMD_FLASH_DFUPAGE0 = 0xF2,
            
            CMD_FLASH_ERROR = 0xFF,
        }

        /// <summary>
        /// Codes passed as int to dfu_event; DFU_STED_EVENT is raised as pages complete, and
        /// DFU_FAILCRC_EVENT marks both a CRC mismatch and, on the TI path, an image with too many
        /// pages.
        /// </summary>
        public enum EVENTCODE
        {
            ERROR_EVENT = 0,
            GET_USB_ID_EVENT = 1,
            GET_USB_HWFWID_EVENT = 2,
            GET_USB_NAME_EVENT = 3,
            SET_USB_NAME_EVENT = 4,
            DFU_FINISH_EVENT = 5 ,
            DFU_FAILCRC_EVENT = 6 ,
            DFU_STED_START_EVENT = 7,
            DFU_STED_EVENT = 8,
            DFU_STED_END_EVENT = 9,
        }
        /// <summary>
        /// Steps of the whole-image update, kept in dfu_state between ACKs.
        /// </summary>
        private enum dfu_state_t
        {
            DFU_READY = 0,
            DFU_START,
            DFU_FIRSTPAGE,
            DFU_CRC_REQUEST,
            DFU_CRC_CHECK,
            DFU_CODE_PROTECT,
            DFU_DONE,
            DFU_DONE_OUT,
            DFU_FAIL,
            DFU_FAIL_OUT,
        }

        /// <summary>
        /// Per-page sub-state kept in page_state: a page with data goes ERASE, INIT, START (once
        /// per block), DONE, and a page without data goes ERASE, DONE, with each move costing one
        /// call and so one device ACK.
        /// </summary>
        private enum flash_page_state_t
        {
            FLASH_PAGE_ERROR = 0,
            FLASH_PAGE_ERASE,
            FLASH_PAGE_INIT,
            FLASH_PAGE_START,
            FLASH_PAGE_DONE,
        }
        /// <summary>
        /// Bytes per data block; starts at 32 and is reset to size-1 by every received report, so
        /// the blocks per page follow the last report length (512/32 = 16, 1024/32 = 32).
        /// </summary>
        private int usbReportSize = 32;

        /// <summary>
        /// Copy of the last received report; the state machines read its status byte [1] and CRC
        /// bytes [2..5], and get_hostID decrypts part of it in place. Reports longer than 65 bytes
        /// would make the copy into it throw.
        /// </summary>
        private byte[] usbDataRevceiveBuffer = new byte[64];
        /// <summary>
        /// Five random bytes made by get_hostID_request; bytes 0..3 seed the mask key in
        /// update_cmdEncode and all five form the name query, so they must be set before any masked
        /// command is sent.
        /// </summary>
        private byte[] usb_rng = new byte[5];
        /// <summary>
        /// Five identity bytes copied from offset 6 of a decrypted ID reply.
        /// </summary>
        public byte[] usb_id = new byte[5];
        /// <summary>
        /// Serial buffer: bytes 0..10 come from the ID reply and bytes 11..15 from the name reply;
        /// get_hostName decodes it up to the first 0x00 or 0xFF.
        /// </summary>
        private byte[] sndata = new byte[16];
        


        public delegate void firmware_update_event(int event_code);

        public norsarioDevice.device_info usbInfo;
        public nRFReadyDongle usbDongle;

        /// <summary>
        /// Current update step; set to DFU_READY only by start_dfu.
        /// </summary>
        private dfu_state_t dfu_state;
        private UInt32 usb_dfu_version;
        public norsarioHexfile wanihexfile;
        /// <summary>
        /// Page being worked on; counts up from 1 to code_sumpage-1, then is reset to 0 for the
        /// final pass over page 0.
        /// </summary>
        private int flash_page_index;
        private flash_page_state_t page_state;
        /// <summary>
        /// Next block within the current page, reset to 0 whenever a write-init is sent.
        /// </summary>
        private int flash_block_index;
        /// <summary>
        /// Number of pages in the image, from flash_highAdd divided by the page size; e.g. 0x5000
        /// &gt;&gt; 9 = 40 pages.
        /// </summary>
        private int code_sumpage;
        /// <summary>
        /// While true, each CMD_FLASH_ACK report advances the update; set by a successful start_dfu
        /// and cleared on finish, failure or disconnect.
        /// </summary>
        public bool dfu_start_flag;
        /// <summary>
        /// Set only in the step after the finish record is sent; cleared again on connect.
        /// </summary>
        public bool dfu_success_flag;
        /// <summary>
        /// Invoked directly everywhere, so a handler must be attached before get_hostID_request or
        /// start_dfu or a NullReferenceException follows.
        /// </summary>
        public event firmware_update_event dfu_event;

        /// <summary>
        /// Page-count limit for the non-TI path: 48 pages of 512 bytes is 0x6000 bytes, the value
        /// flash_prog clamps flash_highAdd to.
        /// </summary>
        public const int DFU_START_PAGE = 48;
        public const int FLASH_PAGE_SIZE = 512;
        public const int NRF_USB_PID = 16;
        /// <summary>
        /// Compared to usbInfo.version.PID, filled by get_hostID, to pick the TI routines and
        /// 1024-byte pages.
        /// </summary>
        public uint TI_USB_PID = 0x210;
        /// <summary>
        /// Page-count limit for the TI path: 24 pages of 1024 bytes, also 0x6000 bytes; larger
        /// images are rejected rather than clamped.
        /// </summary>
        public const int TIDFU_START_PAGE = 24;
        public const int TIFLASH_PAGE_SIZE = 1024;
        
        /// <summary>
        /// Returns the inverse of usbSendData; every caller here takes true as a good send, so a
        /// good send is usbSendData returning false, and a null usbDongle yields false.
        /// </summary>
        private bool usb_send(byte[] cmd_data)
        {
            bool result = true;
            if(usbDongle!=null) {
                result = usbDongle.usbSendData(cmd_data);
            }
            return (result == false);
        }

        /// <summary>
        /// Performs one step of the current page per call, using page_state kept between calls. The
        /// returned value is page_state as it was on entry, or FLASH_PAGE_ERROR, so a move made
        /// here shows up only on the next call; e.g. the last block moves page_state to DONE but
        /// returns START, and the next ACK returns DONE without sending anything.
        /// </summary>
        private flash_page_state_t flash_page_program(byte[] page_buf, byte[] hex_pageenable, int npage)
        {
            flash_page_state_t ret;
            byte[] cmd_data;
            ret = page_state;
            // Pages marked 1 in hex_pageenable carry data and go straight to the write sequence;
            // any other page is only erased. The check only matters while page_state is ERASE.
            if (hex_pageenable[npage] == 1)
            {
                if (page_state == flash_page_state_t.FLASH_PAGE_ERASE)
                    page_state = flash_page_state_t.FLASH_PAGE_INIT;
            }
            switch (page_state)
            {
                case flash_page_state_t.FLASH_PAGE_ERASE:
                    Console.WriteLine("FLASH_PAGE_ERASE");
                    // Erase request: command, bytes 0x01 0x02, then the page number cut to one
                    // byte, masked by update_cmdEncode.
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_ERASE_PAGE, 0x01, 0x02, (byte)npage };
                    cmd_data = update_cmdEncode(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        // An erase-only page is finished here; DONE is returned on the next call.
                        page_state = flash_page_state_t.FLASH_PAGE_DONE;
                    }
                    else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    break;
                case flash_page_state_t.FLASH_PAGE_INIT:
                    Console.WriteLine("FLASH_PAGE_INIT");
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_WRITE_INIT, 0x01, 0x02, (byte)npage };
                    cmd_data = update_cmdEncode(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        page_state = flash_page_state_t.FLASH_PAGE_START;
                        // Block counter restarts so the first data block is taken from offset 0 of
                        // the page.
                        flash_block_index = 0;
                    }
                    else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    break;
                case flash_page_state_t.FLASH_PAGE_START:
                    Console.WriteLine("FLASH_PAGE_START");
                    // The device ACK must carry 0x01 in byte 1 before a block is sent; any other
                    // value fails the page.
                    if (usbDataRevceiveBuffer[1] == 0x01)
                    {
                        byte[] cmd_data1 = new byte[usbReportSize];
                        // Block n is taken from offset n*usbReportSize of page_buf and sent
                        // unmasked; with 64-byte reports a 512-byte page goes out as 8 blocks at
                        // offsets 0, 64, ..., 448.
                        Array.Copy(page_buf, flash_block_index * usbReportSize, cmd_data1, 0, usbReportSize);
                        if (usb_send(cmd_data1))
                        {
                            Console.WriteLine("flash page index:{0}  flash_block_index:{1}", flash_page_index, flash_block_index);
                            flash_block_index++;
                            // Page is complete after FLASH_PAGE_SIZE / usbReportSize blocks, e.g.
                            // 512/32 = 16.
                            if (flash_block_index >= ((FLASH_PAGE_SIZE ) / usbReportSize))
                            {
                                page_state = flash_page_state_t.FLASH_PAGE_DONE;
                            }
                        }
                        else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    }
                    else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    break;
                case flash_page_state_t.FLASH_PAGE_DONE:
                    Console.WriteLine("FLASH_PAGE_DONE");
                    // The DONE step sends nothing; it only reports completion, so the caller can
                    // start the next page in the same call.
                    ret = flash_page_state_t.FLASH_PAGE_DONE;
                    break;
            }
            return ret;

        }

        /// <summary>
        /// Same stepping as flash_page_program, with identical erase and init commands, but for
        /// 1024-byte pages taken from a TI image.
        /// </summary>
        private flash_page_state_t TI_flash_page_program(byte[] page_buf, byte[] hex_pageenable, int npage)
        {
            flash_page_state_t ret;
            byte[] cmd_data;
            ret = page_state;
            if (hex_pageenable[npage] == 1)
            {
                if (page_state == flash_page_state_t.FLASH_PAGE_ERASE)
                    page_state = flash_page_state_t.FLASH_PAGE_INIT;
            }
            switch (page_state)
            {
                case flash_page_state_t.FLASH_PAGE_ERASE:
                    Console.WriteLine("FLASH_PAGE_ERASE");
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_ERASE_PAGE, 0x01, 0x02, (byte)npage };
                    cmd_data = update_cmdEncode(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        page_state = flash_page_state_t.FLASH_PAGE_DONE;
                    }
                    else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    break;
                case flash_page_state_t.FLASH_PAGE_INIT:
                    Console.WriteLine("FLASH_PAGE_INIT");
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_WRITE_INIT, 0x01, 0x02, (byte)npage };
                    cmd_data = update_cmdEncode(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        page_state = flash_page_state_t.FLASH_PAGE_START;
                        flash_block_index = 0;
                    }
                    else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    break;
                case flash_page_state_t.FLASH_PAGE_START:
                    Console.WriteLine("FLASH_PAGE_START");
                    if (usbDataRevceiveBuffer[1] == 0x01)
                    {
                        byte[] cmd_data1 = new byte[usbReportSize];
                        Array.Copy(page_buf, flash_block_index * usbReportSize, cmd_data1, 0, usbReportSize);
                        if (usb_send(cmd_data1))
                        {
                            Console.WriteLine("flash page index:{0}  flash_block_index:{1}", flash_page_index, flash_block_index);
                            flash_block_index++;
                            // A TI page takes TIFLASH_PAGE_SIZE / usbReportSize blocks, e.g.
                            // 1024/64 = 16.
                            if (flash_block_index >= ((TIFLASH_PAGE_SIZE ) / usbReportSize))
                            {
                                page_state = flash_page_state_t.FLASH_PAGE_DONE;
                            }
                        }
                        else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    }
                    else ret = flash_page_state_t.FLASH_PAGE_ERROR;
                    break;
                case flash_page_state_t.FLASH_PAGE_DONE:
                    Console.WriteLine("FLASH_PAGE_DONE");
                    ret = flash_page_state_t.FLASH_PAGE_DONE;
                    break;
            }
            return ret;

        }

        /// <summary>
        /// Copies page flash_page_index out of the whole image and runs one step on it. Returns 0
        /// on error, 1 while the page is in progress, 2 when it finished and more pages remain, 3
        /// when it finished the last page of startpage..startpage+npages-1; e.g. startpage 1 and
        /// npages 39 give 3 after page 39, as flash_page_index reaches 40.
        /// </summary>
        private int flash_program(ref byte[] hex_buf, byte[] hex_pageenable, int startpage, int npages)
        {
            int return_var = 1;
            flash_page_state_t page_flstate;
            byte[] cmd_wrpage = new byte[FLASH_PAGE_SIZE];
            // hex_buf must hold at least (flash_page_index+1)*512 bytes; load_usbdfuhexfile loads
            // it with this page size on the non-TI path.
            Array.Copy(hex_buf, flash_page_index * FLASH_PAGE_SIZE, cmd_wrpage, 0, FLASH_PAGE_SIZE);
            page_flstate = flash_page_program(cmd_wrpage, hex_pageenable, flash_page_index);
            if (page_flstate == flash_page_state_t.FLASH_PAGE_DONE)
            {
                Console.WriteLine("flash_page_index:{0}", flash_page_index);
                flash_page_index++;
                // flash_page_index has already moved past the finished page, so reaching
                // startpage+npages means the range is done.
                if (flash_page_index >= (startpage + npages))
                {
                    return_var = 3;

                }
                else return_var = 2;
            }
            else if (page_flstate == flash_page_state_t.FLASH_PAGE_ERROR)
            {
                return_var = 0;

            }
            return return_var;
        }

        /// <summary>
        /// Same as flash_program with 1024-byte pages for the TI path; the return codes match.
        /// </summary>
        private int TI_flash_program(ref byte[] hex_buf, byte[] hex_pageenable, int startpage, int npages)
        {
            int return_var = 1;
            flash_page_state_t page_flstate;
            byte[] cmd_wrpage = new byte[TIFLASH_PAGE_SIZE];
            Array.Copy(hex_buf, flash_page_index * TIFLASH_PAGE_SIZE, cmd_wrpage, 0, TIFLASH_PAGE_SIZE);
            page_flstate = TI_flash_page_program(cmd_wrpage, hex_pageenable, flash_page_index);
            if (page_flstate == flash_page_state_t.FLASH_PAGE_DONE)
            {
                Console.WriteLine("flash_page_index:{0}", flash_page_index);
                flash_page_index++;
                if (flash_page_index >= (startpage + npages))
                {
                    return_var = 3;

                }
                else return_var = 2;
            }
            else if (page_flstate == flash_page_state_t.FLASH_PAGE_ERROR)
            {
                return_var = 0;

            }
            return return_var;
        }
        /// <summary>
        /// Sends the CRC request: command, bytes 0x01 0x02, then low address, high address and
        /// expected CRC, each 4 bytes little-endian, 15 bytes in all, masked. Callers pass
        /// flash_highAdd-1, e.g. 0x6000 becomes 0x5FFF. Returns only whether the send worked; the
        /// device's answer arrives as a later ACK read in DFU_CRC_CHECK.
        /// </summary>
        private bool flash_verify_crc(UInt32 low_addr, UInt32 high_addr, UInt32 crc)
        {
            byte[] cmd_data = new byte[] {(byte)DFUCMD.CMD_FLASH_CRCCHECK,0X01,0x02,
        (byte)(low_addr&0xFF),(byte)((low_addr>>8)&0xFF),(byte)((low_addr>>16)&0xFF),(byte)((low_addr>>24)&0xFF),
        (byte)(high_addr&0xFF),(byte)((high_addr>>8)&0xFF),(byte)((high_addr>>16)&0xFF),(byte)((high_addr>>24)&0xFF),
        (byte)(crc&0xFF),(byte)((crc>>8)&0xFF),(byte)((crc>>16)&0xFF),(byte)((crc>>24)&0xFF)};
            cmd_data = update_cmdEncode(cmd_data);
            if (usb_send(cmd_data)) return true;
            else return false;
        }
        
        /// <summary>
        /// Runs one step of the non-TI update per call: from start_dfu for DFU_READY, then from
        /// each CMD_FLASH_ACK. Returns false when a send fails or a page errors, leaving dfu_state
        /// where it was; only start_dfu looks at the result.
        /// </summary>
        private bool flash_prog()
        {
            bool result = true;
            byte[] cmd_data;
            int flash_ret;
            switch (dfu_state)
            {
                case dfu_state_t.DFU_READY:
                    Console.WriteLine("DFU_READY");
                    // Pages needed to reach flash_highAdd, shifting by 9 to divide by 512; e.g.
                    // 0x4A00 >> 9 = 37. Larger images are cut to 48 pages and the high address is
                    // set to 0x6000 = 48*512, so the CRC range matches the pages written.
                    code_sumpage = (int)wanihexfile.flash_highAdd >> 9;
                    if (code_sumpage > DFU_START_PAGE)
                    {
                        code_sumpage = DFU_START_PAGE;
                        wanihexfile.flash_highAdd = 0x6000;
                    }
                    // First command announces the start; on a good send the page loop is set up at
                    // page 1, leaving page 0 for last.
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_DFUPAGE0, 0X01, 0x02, 0x00 };
                    cmd_data = update_cmdEncode(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        dfu_state = dfu_state_t.DFU_START;
                        page_state = flash_page_state_t.FLASH_PAGE_ERASE;
                        flash_page_index = 1;
                        
                    }
                    else result = false;
                    break;
                case dfu_state_t.DFU_START:
                    Console.WriteLine("DFU_START");
                    // With code_sumpage of 1 or less this step does nothing and dfu_state stays
                    // DFU_START.
                    if ((code_sumpage > 1) & result)
                    {
                        flash_ret = flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 1, code_sumpage - 1);
                        // The last of pages 1..code_sumpage-1 is done; since its DONE step sent
                        // nothing, page 0 is selected and its first command is sent in this same
                        // call.
                        if (flash_ret == 3)
                        {
                            dfu_state = dfu_state_t.DFU_FIRSTPAGE;
                            page_state = flash_page_state_t.FLASH_PAGE_ERASE;
                            flash_page_index = 0;
                            flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 0, 1);
                        }
                        else if (flash_ret == 2)
                        {
                            // Next page: reset the sub-state and send its erase or write-init in
                            // the same call, then report progress.
                            page_state = flash_page_state_t.FLASH_PAGE_ERASE;
                            flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 1, code_sumpage - 1);
                            dfu_event((int)EVENTCODE.DFU_STED_EVENT);
                        }
                        else if (flash_ret == 0)
                            result = false;
                    }
                    break;
                case dfu_state_t.DFU_FIRSTPAGE:
                    Console.WriteLine("DFU_FIRSTPAGE");
                    // Page 0 runs through the same steps with range 0..0, so flash_program returns
                    // 3 once flash_page_index reaches 1.
                    flash_ret = flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 0, 1);
                    if (flash_ret == 3)
                    {
                        dfu_event((int)EVENTCODE.DFU_STED_EVENT);
                        Console.WriteLine("DFU_CRC_REQUEST");
                        // With every page written, the device is asked for a CRC over
                        // flash_lowAdd..flash_highAdd-1.
                        if (flash_verify_crc(wanihexfile.flash_lowAdd, wanihexfile.flash_highAdd - 1, wanihexfile.code_crc))
                        {
                            dfu_state = dfu_state_t.DFU_CRC_CHECK;
                        }
                        else result = false;
                    }
                    else if (flash_ret == 0)
                        result = false;
                    break;
                case dfu_state_t.DFU_CRC_CHECK:
                    // The ACK's byte 1 must be 0x03 to carry a CRC; any other value resends the
                    // request and the state keeps waiting here.
                    if (usbDataRevceiveBuffer[1] != 0x03)
                    {
                        Console.WriteLine("DFU_CRC_REQUEST");
                        if (flash_verify_crc(wanihexfile.flash_lowAdd, wanihexfile.flash_highAdd - 1, wanihexfile.code_crc))
                        {
                            dfu_state = dfu_state_t.DFU_CRC_CHECK;
                        }
                        else result = false;
                    }
                    else
                    {
                        Console.WriteLine("DFU_CRC_CHECK");
                        // Device CRC is little-endian in bytes 2..5, e.g. 78 56 34 12 gives
                        // 0x12345678.
                        UInt32 usbcrc = (UInt32)(usbDataRevceiveBuffer[2] | usbDataRevceiveBuffer[3] << 8 | usbDataRevceiveBuffer[4] << 16 | usbDataRevceiveBuffer[5] << 24);
                        if (wanihexfile.code_crc == usbcrc)
                        {
                            dfu_state = dfu_state_t.DFU_CODE_PROTECT;
                            Console.WriteLine("DFU_CODE_PROTECT");
                            // On a match the code is marked protected, and the next ACK moves on
                            // to the finish record.
                            cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_SET_PROTECTED,0X01,0X02,0X00};
                            cmd_data = update_cmdEncode(cmd_data);
                            if (usb_send(cmd_data))
                            {
                                dfu_state = dfu_state_t.DFU_DONE;
                            }
                            else result = false;
                        }
                        else
                        {
                            MessageBox.Show("CRC error");
                            // On a mismatch a two-byte DFUPAGE0 command, not passed through
                            // update_cmdEncode, is sent and the next ACK enters DFU_FAIL.
                            cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_DFUPAGE0,0X00};
                            usb_send(cmd_data);
                            if (usb_send(cmd_data))
                            {
                                dfu_state = dfu_state_t.DFU_FAIL;
                            }
                            else result = false;
                        }
                    }
                    break;
                case dfu_state_t.DFU_DONE:
                    Console.WriteLine("DFU_DONE");
                    // Finish record: command, bytes 0x01 0x02 0x01, then productType (2 bytes),
                    // PID (4), HWVersion (2) and FWVersion (2) of the hex file, all little-endian,
                    // 14 bytes of which bytes 1..13 are masked.
                    cmd_data = new byte[]{(byte)DFUCMD.CMD_FLASH_FINISHED,0X01,0x02,
                        0X01,
                        (byte)(wanihexfile.hexfileInfo.productType &0xFF),(byte)((wanihexfile.hexfileInfo.productType>>8) &0xFF),
                        (byte)(wanihexfile.hexfileInfo.PID &0xFF),(byte)((wanihexfile.hexfileInfo.PID>>8) &0xFF),
                        (byte)((wanihexfile.hexfileInfo.PID>>16) &0xFF),(byte)((wanihexfile.hexfileInfo.PID>>24) &0xFF),
                        (byte)(wanihexfile.hexfileInfo.HWVersion &0xFF),(byte)((wanihexfile.hexfileInfo.HWVersion>>8) &0xFF),
                        (byte)(wanihexfile.hexfileInfo.FWVersion &0xFF),(byte)((wanihexfile.hexfileInfo.FWVersion>>8) &0xFF)
                    };
                    cmd_data = update_cmdEncode(cmd_data);
                    usb_send(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        dfu_state = dfu_state_t.DFU_DONE_OUT;
                    }
                    else result = false;
                    break;
                
                case dfu_state_t.DFU_DONE_OUT:
                    // Final ACK: raise the end-of-progress event, stop reacting to ACKs, mark
                    // success and raise the finish event.
                    dfu_event((int)EVENTCODE.DFU_STED_END_EVENT);
                    dfu_start_flag = false;
                    dfu_success_flag = true;
                    dfu_event((int)EVENTCODE.DFU_FINISH_EVENT);
                    break;

                    
                case dfu_state_t.DFU_FAIL:
                    Console.WriteLine("DFU_FAIL");
                    // Two-byte unmasked protect command with 0x00; the next ACK ends the update as
                    // failed.
                    cmd_data = new byte[]{(byte)DFUCMD.CMD_FLASH_SET_PROTECTED,0X00};
                    if (usb_send(cmd_data))
                    {
                        dfu_state = dfu_state_t.DFU_FAIL_OUT;
                    }
                    else result = false;
                    break;
                case dfu_state_t.DFU_FAIL_OUT:
                    // Clears the run flag so later ACKs are ignored, and reports the failure as
                    // DFU_FAILCRC_EVENT.
                    dfu_start_flag = false;
                    dfu_event((int)EVENTCODE.DFU_FAILCRC_EVENT);
                    break;
                
            }
            return result;
        }
        /// <summary>
        /// Same step sequence as flash_prog, but with 1024-byte pages and a hard page limit instead
        /// of clamping.
        /// </summary>
        private bool TI_flash_prog()
        {
            bool result = true;
            byte[] cmd_data;
            int flash_ret;
            switch (dfu_state)
            {
                case dfu_state_t.DFU_READY:
                    Console.WriteLine("DFU_READY");
                    // Page count for 1024-byte pages, e.g. 0x5800 >> 10 = 22. More than 24 pages
                    // ends the update at once with DFU_FAILCRC_EVENT and a false result, which
                    // start_dfu turns into ERR_FMT.
                    code_sumpage = (int)wanihexfile.flash_highAdd >> 10;
                    if (code_sumpage > TIDFU_START_PAGE)
                    {
                        result = false;
                        dfu_start_flag = false;
                        dfu_event((int)EVENTCODE.DFU_FAILCRC_EVENT);
                        break;
                    }
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_DFUPAGE0, 0X01, 0x02, 0x00 };
                    cmd_data = update_cmdEncode(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        dfu_state = dfu_state_t.DFU_START;
                        page_state = flash_page_state_t.FLASH_PAGE_ERASE;
                        flash_page_index = 1;

                    }
                    else result = false;
                    break;
                case dfu_state_t.DFU_START:
                    Console.WriteLine("DFU_START");
                    if ((code_sumpage > 1) & result)
                    {
                        flash_ret = TI_flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 1, code_sumpage - 1);
                        if (flash_ret == 3)
                        {
                            dfu_state = dfu_state_t.DFU_FIRSTPAGE;
                            page_state = flash_page_state_t.FLASH_PAGE_ERASE;
                            flash_page_index = 0;
                            TI_flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 0, 1);
                        }
                        else if (flash_ret == 2)
                        {
                            page_state = flash_page_state_t.FLASH_PAGE_ERASE;
                            TI_flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 1, code_sumpage - 1);
                            dfu_event((int)EVENTCODE.DFU_STED_EVENT);
                        }
                        else if (flash_ret == 0)
                            result = false;
                    }
                    break;
                case dfu_state_t.DFU_FIRSTPAGE:
                    Console.WriteLine("DFU_FIRSTPAGE");
                    flash_ret = TI_flash_program(ref wanihexfile.hexfiledata, wanihexfile.hexfiledataenable, 0, 1);
                    if (flash_ret == 3)
                    {
                        dfu_event((int)EVENTCODE.DFU_STED_EVENT);
                        Console.WriteLine("DFU_CRC_REQUEST");
                        if (flash_verify_crc(wanihexfile.flash_lowAdd, wanihexfile.flash_highAdd - 1, wanihexfile.code_crc))
                        {
                            dfu_state = dfu_state_t.DFU_CRC_CHECK;
                        }
                        else result = false;
                    }
                    else if (flash_ret == 0)
                        result = false;
                    break;
                case dfu_state_t.DFU_CRC_CHECK:
                    if (usbDataRevceiveBuffer[1] != 0x03)
                    {
                        Console.WriteLine("DFU_CRC_REQUEST");
                        if (flash_verify_crc(wanihexfile.flash_lowAdd, wanihexfile.flash_highAdd - 1, wanihexfile.code_crc))
                        {
                            dfu_state = dfu_state_t.DFU_CRC_CHECK;
                        }
                        else result = false;
                    }
                    else
                    {
                        Console.WriteLine("DFU_CRC_CHECK");
                        UInt32 usbcrc = (UInt32)(usbDataRevceiveBuffer[2] | usbDataRevceiveBuffer[3] << 8 | usbDataRevceiveBuffer[4] << 16 | usbDataRevceiveBuffer[5] << 24);
                        if (wanihexfile.code_crc == usbcrc)
                        {
                            dfu_state = dfu_state_t.DFU_CODE_PROTECT;
                            Console.WriteLine("DFU_CODE_PROTECT");
                            cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_SET_PROTECTED, 0X01, 0X02, 0X00 };
                            cmd_data = update_cmdEncode(cmd_data);
                            if (usb_send(cmd_data))
                            {
                                dfu_state = dfu_state_t.DFU_DONE;
                            }
                            else result = false;
                        }
                        else
                        {
                            MessageBox.Show("CRC error");
                            cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_DFUPAGE0, 0X00 };
                            usb_send(cmd_data);
                            if (usb_send(cmd_data))
                            {
                                dfu_state = dfu_state_t.DFU_FAIL;
                            }
                            else result = false;
                        }
                    }
                    break;
                case dfu_state_t.DFU_DONE:
                    Console.WriteLine("DFU_DONE");
                    cmd_data = new byte[]{(byte)DFUCMD.CMD_FLASH_FINISHED,0X01,0x02,
                        0X01,
                        (byte)(wanihexfile.hexfileInfo.productType &0xFF),(byte)((wanihexfile.hexfileInfo.productType>>8) &0xFF),
                        (byte)(wanihexfile.hexfileInfo.PID &0xFF),(byte)((wanihexfile.hexfileInfo.PID>>8) &0xFF),
                        (byte)((wanihexfile.hexfileInfo.PID>>16) &0xFF),(byte)((wanihexfile.hexfileInfo.PID>>24) &0xFF),
                        (byte)(wanihexfile.hexfileInfo.HWVersion &0xFF),(byte)((wanihexfile.hexfileInfo.HWVersion>>8) &0xFF),
                        (byte)(wanihexfile.hexfileInfo.FWVersion &0xFF),(byte)((wanihexfile.hexfileInfo.FWVersion>>8) &0xFF)
                    };
                    cmd_data = update_cmdEncode(cmd_data);
                    usb_send(cmd_data);
                    if (usb_send(cmd_data))
                    {
                        dfu_state = dfu_state_t.DFU_DONE_OUT;
                    }
                    else result = false;
                    break;

                case dfu_state_t.DFU_DONE_OUT:
                    dfu_event((int)EVENTCODE.DFU_STED_END_EVENT);
                    dfu_start_flag = false;
                    dfu_success_flag = true;
                    dfu_event((int)EVENTCODE.DFU_FINISH_EVENT);
                    break;


                case dfu_state_t.DFU_FAIL:
                    Console.WriteLine("DFU_FAIL");
                    cmd_data = new byte[] { (byte)DFUCMD.CMD_FLASH_SET_PROTECTED, 0X00 };
                    if (usb_send(cmd_data))
                    {
                        dfu_state = dfu_state_t.DFU_FAIL_OUT;
                    }
                    else result = false;
                    break;
                case dfu_state_t.DFU_FAIL_OUT:
                    dfu_start_flag = false;
                    dfu_event((int)EVENTCODE.DFU_FAILCRC_EVENT);
                    break;

            }
            return result;
        }
  
        /// <summary>
        /// Formats usbInfo.version through the hex-file object, so the result reflects the last ID
        /// reply parsed by get_hostID.
        /// </summary>
        public string get_Version()
        {
            return wanihexfile.get_Version(usbInfo.version);
        }

        /// <summary>
        /// Loads the image with the page size of the dongle type found by get_hostID: 1024 bytes
        /// when PID equals TI_USB_PID, else 512, with 32 * 1024 = 32768 as the size argument and
        /// usb_rng passed along. Must follow get_hostID, since PID picks the page size. Returns
        /// load_hexfile's result.
        /// </summary>
        public bool load_usbdfuhexfile(string hexfilename, string hexdata)
        {
            bool result = false;
            if (usbInfo.version.PID == TI_USB_PID)
            {
                result = wanihexfile.load_hexfile(hexfilename, hexdata, usb_rng, TIFLASH_PAGE_SIZE, 32 * 1024);
            }
                
            else
                result = wanihexfile.load_hexfile(hexfilename, hexdata, usb_rng, FLASH_PAGE_SIZE, 32 * 1024);
            return result;
        }

        /// <summary>
        /// Resets the error flag, raises the start event, and if the loaded image is valid runs the
        /// DFU_READY step, which sends the start command. Only a good first step sets
        /// dfu_start_flag, after which CMD_FLASH_ACK reports drive the rest. Returns
        /// wanihexfile.dfu_flag: NO_ERR, or ERR_FMT when the image is invalid or the first step
        /// fails.
        /// </summary>
        public int start_dfu()
        {
            int retval;
            wanihexfile.dfu_flag = wanihexfile.NO_ERR;
            dfu_event((int)EVENTCODE.DFU_STED_START_EVENT);
            if (wanihexfile.hexfileInfo.valid)
            {
                dfu_state = dfu_state_t.DFU_READY;
                bool retv = false;
                if (usbInfo.version.PID == TI_USB_PID) {
                    retv = TI_flash_prog(); 
                }
                else {
                    retv = flash_prog();
                }
                if (retv)
                {
                    dfu_start_flag = true;
                    wanihexfile.dfu_flag = wanihexfile.NO_ERR;
                }
                else
                {
                    wanihexfile.dfu_flag = wanihexfile.ERR_FMT;
                }
            }
            else
            {
                wanihexfile.dfu_flag = wanihexfile.ERR_FMT;
            }
            retval = wanihexfile.dfu_flag;
            return retval;
         }

        public void stop_dfu()
        {
            return;
        }

        public void on_usbconnect()
        {
            // A new connection clears both flags, so a previous run's success does not carry over.
            dfu_success_flag = false;
            dfu_start_flag = false;
        }
        public void on_usb_disconnect()
        {
            // A disconnect stops ACK handling; dfu_state is left as it is and is reset only by the
            // next start_dfu.
            dfu_start_flag = false;
        }
        public void on_usb_data_receive(byte[] usbData, int size)
        {
            // Entry point for every report from the dongle. size-1 bytes are copied and also
            // become usbReportSize, so a 33-byte report gives 32-byte blocks; size-1 must not
            // exceed 64 or usbData.Length, or Array.Copy throws.
            usbReportSize = size - 1;
            Array.Copy(usbData, usbDataRevceiveBuffer, usbReportSize);
            Console.WriteLine("data rx: {0}", (int)usbDataRevceiveBuffer[0]);
            switch ((DFUCMD)usbDataRevceiveBuffer[0])
            {

                // ID and name replies go to their parsers, which raise dfu_event themselves.
                case DFUCMD.AG_USB_DONGLE_VERSIONALL:
                    get_hostID();
                    break;
                case DFUCMD.AG_USB_DONGLE_NAME:
                    get_hostName();
                    break;
                case DFUCMD.AG_USB_DONGLE_NAME_NEW:
                    set_hostName();
                    break;
                case DFUCMD.CMD_FLASH_ACK:
                    // ACKs drive the update only while dfu_start_flag is set; other ACKs are
                    // ignored, and the step's result is discarded here.
                    if (dfu_start_flag)
                    {
                        if (usbInfo.version.PID == TI_USB_PID)
                        {
                            TI_flash_prog();
                        }
                        else
                        {
                            flash_prog();
                        }
                        
                    }
                    break;
                    
                default:
                    break;
                
            }

        }
        //update protocol command encode
        private byte[] update_cmdEncode(byte[] cmdData)
        {
            // Masks a command in place and returns the same array: the key block is usb_rng bytes
            // 0, 3, 2, 1 followed by twelve zero bytes, AES-encrypted with keydata, and bytes
            // 1..15 of the command are XORed with the same positions of that result. Byte 0, the
            // command id, is never masked; e.g. a 4-byte erase command has bytes 1..3 masked.
            byte[] keydata = new byte[16] {0x00,0x00, 0x00,0x00,0x00,0x00,0x00,0x00,0x00,
                0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            byte[] tpkey = new byte[16];
            int szie_len;
            tpkey[0] = usb_rng[0];
            tpkey[1] = usb_rng[3];
            tpkey[2] = usb_rng[2];
            tpkey[3] = usb_rng[1];
            tpkey[4] = 0x00;
            tpkey[5] = 0x00;
            tpkey[6] = 0x00;
            tpkey[7] = 0x00;
            tpkey[8] = 0x00;
            tpkey[9] = 0x00;
            tpkey[10] = 0x00;
            tpkey[11] = 0x00;
            tpkey[12] = 0x00;
            tpkey[13] = 0x00;
            tpkey[14] = 0x00;
            tpkey[15] = 0x00;
            aes aes_x = new aes();
            tpkey = aes_x.AES_Encrypt(tpkey, keydata);
            szie_len = cmdData.Length;
            // The limit of 16 matches the 16-byte AES block; a 32-byte name frame has only bytes
            // 1..15 masked and the rest sent as is.
            if (szie_len > 0x10)
            {
                szie_len = 0x10;
            }
            for (int i = 1; i < szie_len; i++)
            {
                cmdData[i] = (byte)(cmdData[i] ^ tpkey[i]);
            }
            return cmdData;
        }
        //get ID request command
        public void get_hostID_request()
        {
            // Starts the identity exchange: a new usb_rng from a cryptographic generator, sent in
            // clear after AG_USB_DONGLE_VERSIONALL as a 6-byte report. The same bytes key every
            // later update_cmdEncode call, so calling this again changes the mask for all
            // following commands. A failed send raises ERROR_EVENT.
            using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(usb_rng);
            }
            byte[] cmdid = new byte[] { (byte)DFUCMD.AG_USB_DONGLE_VERSIONALL, usb_rng[0], usb_rng[1], usb_rng[2], usb_rng[3], usb_rng[4] };
            if (!usb_send(cmdid))
            {
                dfu_event((int)EVENTCODE.ERROR_EVENT);
            }
        }
        //get ID responsor
        private void get_hostID()
        {
            // Handles the ID reply: bytes 4..19 are AES-decrypted in place with keydata, and bytes
            // 4 and 5 must then read 0x01 0x02, or the reply is dropped without an event.
            byte[] keydata = new byte[16] {0x00,0x00, 0x00,0x00,0x00,0x00,0x00,0x00,0x00,
                0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            byte[] data_1 = new byte[16];
            aes aesx = new aes();
            Array.Copy(usbDataRevceiveBuffer, 4, data_1, 0, 16);
            Array.Copy(aesx.AES_Decrypt(data_1, keydata), 0, usbDataRevceiveBuffer, 4, 16);
            if ((usbDataRevceiveBuffer[4] == 0x01) & (usbDataRevceiveBuffer[5] == 0x02))
            {
                dfu_event((int)EVENTCODE.GET_USB_ID_EVENT);
                // Bytes 2 and 3 are read big-endian, unlike the little-endian fields that follow;
                // e.g. 01 23 gives 0x0123.
                usb_dfu_version = (UInt32)(usbDataRevceiveBuffer[2] << 8 | usbDataRevceiveBuffer[3]);
                Array.Copy(usbDataRevceiveBuffer, 6, usb_id, 0, 5);
                usbInfo.version.valid = true;
                // Fields from offset 11: productType 11..12, PID 13..16, HWVersion 17..18,
                // FWVersion 19..20, all little-endian; byte 20 and the serial bytes from 21 lie
                // past the decrypted block and are used as received.
                int tpindex = 11;
                usbInfo.version.productType = (ushort)(usbDataRevceiveBuffer[tpindex + 0] << 0 | usbDataRevceiveBuffer[tpindex + 1] << 8);
                usbInfo.version.PID = (UInt32)(usbDataRevceiveBuffer[tpindex + 2] << 0 | usbDataRevceiveBuffer[tpindex + 3] << 8 | usbDataRevceiveBuffer[tpindex + 4] << 16 | usbDataRevceiveBuffer[tpindex + 5] << 24);
                usbInfo.version.HWVersion = (ushort)(usbDataRevceiveBuffer[tpindex + 6] << 0 | usbDataRevceiveBuffer[tpindex + 7] << 8);
                usbInfo.version.FWVersion = (ushort)(usbDataRevceiveBuffer[tpindex + 8] << 0 | usbDataRevceiveBuffer[tpindex + 9] << 8);
                // Drops the low 4 bits of PID, e.g. 0x210 gives 0x21.
                usbInfo.version.pid = usbInfo.version.PID >> 4;
                Array.Copy(usbDataRevceiveBuffer, tpindex + 10, sndata, 0, 11);
                // A successful ID parse chains straight into the name query.
                get_hostName_request();
            }
        }
        public bool set_hostName_request(string strName)
        {
            // Sends a new name as UTF-8, at most 28 bytes so it fits after the 4-byte header of a
            // 32-byte frame; e.g. "Desk" takes frame bytes 4..7 and the rest stays zero. Returns
            // false for a longer name or a failed send; the reply only raises SET_USB_NAME_EVENT.
            byte[] sdata1 = Encoding.UTF8.GetBytes(strName);
            if (sdata1.Length > 28) return false;
            byte[] sdata = new byte[32];
            sdata[0] = (byte)DFUCMD.AG_USB_DONGLE_NAME_NEW;
            sdata[1] = 0x01;
            sdata[2] = 0x02;
            sdata[3] = (byte)sdata1.Length;
            for (int i = 0; i < sdata1.Length; i++)
            {
                sdata[4 + i] = sdata1[i];
            }
            // Only bytes 1..15 are masked, so name bytes from frame offset 16, the 13th name byte
            // on, go out as plain UTF-8.
            sdata = update_cmdEncode(sdata);
            if (usb_send(sdata)) return true;
            return false;
        }

        private void set_hostName()
        {
            // A rename reply carries nothing that is parsed; it only raises the event.
            dfu_event((int)EVENTCODE.SET_USB_NAME_EVENT);
        }
        private void get_hostName_request()
        {
            // Builds the name query: 0x20 then usb_rng three times fills 16 bytes, e.g. rng a b c
            // d e gives 20 a b c d e a b c d e a b c d e. The block goes through AES_Decrypt with
            // keydata, and its first 5 bytes follow AG_USB_DONGLE_NAME and the length 5.
            byte[] databuf = new byte[16];
            byte[] keydata = new byte[16] {0x00,0x00, 0x00,0x00,0x00,0x00,0x00,0x00,0x00,
                0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            byte[] tp_encode;
            byte[] sendbuf;
            databuf[0] = 0x20;
            for (int i = 0; i < 5; i++)
            {
                databuf[1 + i] = usb_rng[i];
                databuf[6 + i] = usb_rng[i];
                databuf[11 + i] = usb_rng[i];
            }
            tp_encode = new byte[16];
            aes key_code = new aes();
            tp_encode = key_code.AES_Decrypt(databuf, keydata);
            sendbuf = new byte[] { (byte)DFUCMD.AG_USB_DONGLE_NAME, 0x05, tp_encode[0], tp_encode[1], tp_encode[2], tp_encode[3], tp_encode[4] };
            if (!usb_send(sendbuf))
            {
                dfu_event((int)EVENTCODE.ERROR_EVENT);
            }
        }
        private void get_hostName()
        {
            // The reply is parsed only when byte 1 is at most 30.
            if (usbDataRevceiveBuffer[1] <= 30)
            {
                // Bytes 2..6 fill sndata 11..15, completing the 16-byte serial whose first 11
                // bytes came from the ID reply.
                Array.Copy(usbDataRevceiveBuffer, 2, sndata, 11, 5);
                int i;
                for (i = 0; i < sndata.Length; i++)
                {
                    // The serial ends at the first 0x00 or 0xFF; with neither, all 16 bytes are
                    // used, and with a terminator in sndata[0] sn stays empty. It is decoded with
                    // Encoding.Default, the platform's default text encoding.
                    if ((sndata[i] == 0xFF) || (sndata[i] == 0)) break;
                }
                usbInfo.sn = "";
                if (i > 0)
                {
                    byte[] buf = new byte[i];
                    Array.Copy(sndata, 0, buf, 0, buf.Length);
                    usbInfo.sn += Encoding.Default.GetString(buf);
                }
                // Name length sits at byte 7 and the UTF-8 name starts at byte 8; e.g. length 4
                // reads bytes 8..11. Length plus 8 must stay within the 64-byte buffer or
                // Array.Copy throws.
                int ptindex = 7;
                byte[] namebuf = new byte[usbDataRevceiveBuffer[ptindex]];
                Array.Copy(usbDataRevceiveBuffer, ptindex + 1, namebuf, 0, usbDataRevceiveBuffer[ptindex]);
                usbInfo.Name = Encoding.UTF8.GetString(namebuf);
                dfu_event((int)EVENTCODE.GET_USB_NAME_EVENT);
                Console.WriteLine("usb_name:{0}", usbInfo.Name);

            }
        }
        
    }
    
}
