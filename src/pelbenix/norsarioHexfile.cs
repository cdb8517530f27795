/*
 * Turns a text firmware file into a 256 KiB flash image, then scrambles that image for transfer.
 * Lines starting with "$", "#" or ":" are hex-encoded, AES-decrypted in 16-byte blocks and checked
 * with a one-byte checksum. The decrypted bytes go into the image, and each touched page is
 * marked. is_hexfileValid first fills the image with 0xFF, then calls read_hex_file, which fills
 * the image, the page flags, the address bounds and hexfileInfo. It then compares the byte sum of
 * the image with the CRC from the "#" header. load_hexfile runs that check first, then masks the
 * image in 32-byte chunks using the caller's rng bytes. The version helpers read hexfileInfo.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using jalroRio;

namespace pelbenix
{
    class norsarioHexfile
    {
        /// <summary>
        /// Result codes returned by read_hex_file and kept in dfu_flag.
        /// </summary>
        public int NO_ERR = 0;
        public int ERR_CRC = 1;
        public int ERR_ADDR = 2;
        public int ERR_FMT = 3;

        /// <summary>
        /// Holds the last result code from is_hexfileValid, compared against NO_ERR.
        /// </summary>
        public int dfu_flag = 0;
        /// <summary>
        /// Flash image indexed by absolute address. Any address at or past its length makes
        /// read_hex_file return ERR_ADDR.
        /// </summary>
        public  byte[] hexfiledata = new byte[ 256 * 1024];

        /// <summary>
        /// One flag per page, indexed by address / pageSize and set to 1 when any byte of that page
        /// is written. The 1024 entries cover the whole image only when pageSize is 256 or more.
        /// </summary>
        public byte[] hexfiledataenable = new byte[1024];

        /// <summary>
        /// Lowest and highest written addresses. is_hexfileValid passes these by ref, so
        /// read_hex_file both fills and rounds these same variables.
        /// </summary>
        public uint flash_lowAdd = 0;
        public uint flash_highAdd = 0;

        /// <summary>
        /// Set when a "$" line passes its checksum. Its decrypted payload is then stored at
        /// dfu_setting_address.
        /// </summary>
        public bool dfu_setting_flag = false;
        public uint dfu_setting_address = 0;

        //code crc
        public uint code_crc = 0;

        public FIRMWARE_INFO hexfileInfo;


        /// <summary>
        /// Parses every line in order and returns NO_ERR, ERR_CRC, ERR_ADDR or ERR_FMT on the first
        /// failure. Later data records depend on earlier ones, so the lines cannot be handled
        /// independently.
        /// </summary>
        public int read_hex_file
            (
            string filename,
            string fileStr,
            ref byte[] filedata,
            ref byte[] filedataenable,
            ref uint low_address,
            ref uint high_address,
            byte[] aes_key,
            uint pageSize
            )
        {
            dfu_setting_flag = false;
            hexfileInfo.valid = false;
            hexfileInfo.crc = 0;

            // The bounds start inverted so the first written byte sets both of them.
            low_address = UInt32.MaxValue;
            high_address = 0;
           uint segment_address = 0;
            uint eachSegment = 0;

            if (fileStr == null|| fileStr=="")
            {
                return ERR_FMT;
            }
            string[] lines = fileStr.Split('\n');
            // The bare file name, with .txt or .zip changed to .wch, is the first seed for the
            // per-record data key.
            string rename = filename.Substring(filename.LastIndexOf('\\')+1);
            rename = rename.Replace(".txt", ".wch");
            rename = rename.Replace(".zip", ".wch");
            foreach (string s in lines)
            {
                // Counted before the empty-line check, so blank lines still advance the counter
                // that seeds later keys.
                eachSegment++;

                string line = s.Replace("\r", "");
                if (line == "")
                {
                    continue;
                }



                // A "$" line holds hex bytes followed by a two-digit checksum. For example, a
                // 39-character line gives len = (39 - 3) / 2 = 18 bytes.
                if (line.Substring(0, 1) == "$")
                {

                    int crc = 0, len = (line.Length - 3) / 2;

                    byte[] t1 = new byte[len];
                    for (int i = 0; i < len; i+=16)
                    {
                        // A short final chunk is padded with 0xFF before decryption. Only the
                        // first loop bytes are kept, but all 16 decrypted bytes count toward the
                        // checksum.
                        byte[] t = new byte[16] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                        int loop = 16;
                        if (len - i >= 16)
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                t[j] = byte.Parse(line.Substring(((j + i) * 2 + 1), 2), NumberStyles.HexNumber);
                            }
                        } 
                        else
                        {
                            loop = len - i;
                            for (int j = 0; j < len - i; j++)
                            {
                                t[j] = byte.Parse(line.Substring(((j + i) * 2 + 1), 2), NumberStyles.HexNumber);
                            }

                        }

                        // The key for each chunk differs only in its last byte, which is the
                        // chunk's byte offset i (0, 16, 32, ...).
                        byte[] temp = new byte[]
                        {
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                            (byte)(i & 0xFF)
                        };
                        {
                            aes AA = new aes();
                            t = AA.AES_Decrypt(t, temp);
                        }
                        for (int j = 0; j < 16; j++)
                        {
                            crc+= t[j];
                        }
                        Array.Copy(t, 0, t1, i, loop);
                    }

                    // The line passes when the stored byte equals 256 minus the low byte of the
                    // sum of the decrypted bytes.
                    crc = (byte)(256 - crc);
                    int crc1 = byte.Parse(line.Substring(line.Length - 2, 2), NumberStyles.HexNumber);

                    if (crc == crc1)
                    {
                        dfu_setting_flag = true;
                        // The first four decrypted bytes give the target address, read with the
                        // host's byte order. The rest of the payload is copied there.
                        dfu_setting_address = BitConverter.ToUInt32( t1,0);
                        // The target must lie above every data byte read so far and start on a
                        // page boundary. Otherwise the file is rejected.
                        if ((dfu_setting_address > high_address) && ((dfu_setting_address & (pageSize - 1)) == 0))
                        {
                            filedataenable[(dfu_setting_address / pageSize)] = 1;
                            Array.Copy(t1, 4, filedata, (long)dfu_setting_address, (len - 4));
                        }
                        else
                        {
                            return ERR_FMT;
                        }
                    }
                    else
                    {
                        return ERR_FMT;
                    }
                    continue;

                }
                else if (line.Substring(0, 1) == "#")
                {
                    // The length must be exactly 39: "#", 32 hex digits of encrypted header, then
                    // month, day and checksum as two digits each.
                    if (line.Length != 39)
                    {
                        return ERR_FMT;
                    }
                    byte[] t = new byte[16];
                    for (int i = 0; i < 16; i++)
                    {
                        t[i] = byte.Parse(line.Substring((i * 2 + 1), 2), NumberStyles.HexNumber);
                    }

                    {
                        aes AA = new aes();
                        t = AA.AES_Decrypt(t, aes_key);
                    }

                    // The checksum covers the decrypted 16 bytes plus the plain month and day
                    // bytes, kept in a byte so the sum wraps.
                    byte crc = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        crc += t[i];
                    }
                    byte MM = byte.Parse(line.Substring(33, 2), NumberStyles.HexNumber);
                    byte DD = byte.Parse(line.Substring(35, 2), NumberStyles.HexNumber);
                    crc += MM;
                    crc += DD;

                    crc = (byte)(256 - crc);

                    byte crc1 = byte.Parse(line.Substring(37, 2), NumberStyles.HexNumber);
                    if (crc == crc1)
                    {
                        // Header fields are read big-endian from the decrypted block: CRC, product
                        // type, PID, hardware version, firmware version and year.
                        hexfileInfo.crc = ((uint)t[0] << 24) | ((uint)t[1] << 16) | ((uint)t[2] << 8) | ((uint)t[3] << 0);
                        hexfileInfo.productType = (UInt16)(t[4] << 8 | t[5]);
                        hexfileInfo.PID = ((uint)t[6] << 24) | ((uint)t[7] << 16) | ((uint)t[8] << 8) | ((uint)t[9] << 0);
                        hexfileInfo.HWVersion = (UInt16)(t[10] << 8 | t[11]);
                        hexfileInfo.FWVersion = (UInt16)(t[12] << 8 | t[13]);
                        hexfileInfo.YYYY = (UInt16)(t[14] << 8 | t[15]);
                        hexfileInfo.MM = MM;
                        hexfileInfo.DD = DD;

                        // The short pid drops the low four bits of PID. version_match and
                        // get_Version use this value.
                        hexfileInfo.pid = hexfileInfo.PID>>4;
                    }
                    else
                    {
                        return ERR_FMT;
                    }

                    continue;
                }
                else if (line.Substring(0, 1) == ":")
                {

                    int lengthofDatapiece = Int32.Parse(line.Substring(1, 2), NumberStyles.HexNumber);
                    int address = Int32.Parse(line.Substring(3, 4), NumberStyles.HexNumber);
                    int type = Int32.Parse(line.Substring(7, 2), NumberStyles.HexNumber); // 00 data

                    // The checksum starts with the header bytes. Data bytes are added later, and
                    // for type 00 those are the decrypted bytes, not the hex text.
                    int crc = ((lengthofDatapiece & 0xff) + (address & 0xff) + ((address >> 8) & 0xff) + ((type & 0xff)));
                    int i1 = 0;
                    byte t1 = 0;
                    switch (type)
                    {
                        case 0x00:
                            // Line length 11 + 2n, so only 16-byte (43 chars) or 32-byte (75
                            // chars) data records are accepted.
                            if (line.Length != 43 && line.Length != 75)
                            {
                                return ERR_FMT;
                            }
		                    byte[] buff = new byte[lengthofDatapiece];
                            int ii = 0;
                            while (i1 < lengthofDatapiece)
                            {

                                byte[] t = new byte[16];
                                for (int i = 0; i < 16; i++,i1++)
                                {
                                    t[i] = byte.Parse(line.Substring((i1 * 2 + 9), 2), NumberStyles.HexNumber);
                                }

                                aes AA = new aes();
                                // The key is derived from rename. After each data record, rename
                                // becomes the line counter plus the hex of that record's
                                // plaintext. Each record therefore decrypts only after the
                                // previous one in file order.
                                byte[] key = wanisharetoall.get_md5byte(rename, "KEY_SALT_PLACEHOLDER");
                                t = AA.AES_Decrypt(t, key);

                                for (int i = 0; i < 16; i++)
                                {
                                    t1 = t[i];

                                    // The upper 16 bits come from the last type 04 record. For
                                    // example, segment 0x0001 and address 0x2000 give 0x12000.
                                    uint addr = (((uint)address) |( segment_address)) ;
                                    if (addr >= filedata.Length)
                                    {
                                        return ERR_ADDR;
                                    }
                                    if (addr < low_address)
                                    {
                                        low_address = addr;
                                    }
                                    if (addr > high_address)
                                    {
                                        high_address = addr;
                                    }
                                    crc += t1;
                                    filedata[addr] = t1;
                                    filedataenable[addr / pageSize] = 1;
                                    address++;
                                    buff[ii++] = t1;
                                    // Stops once the declared byte count is stored. The outer loop
                                    // then ends too, because i1 has reached the count.
                                    if (ii >= lengthofDatapiece)
                                    {
                                        break;
                                    }

                                }
                            }

                            rename = eachSegment.ToString();
                            rename += wanisharetoall.ToHexString(buff);
                            break;
                        // Type 02 records make the whole file fail.
                        case 0x02:  // 02
                            return ERR_FMT;
                        case 0x03:  // 03
                            i1 = 0;
                            while (i1 < lengthofDatapiece)
                            {
                                t1 = byte.Parse(line.Substring((i1 * 2 + 9), 2), NumberStyles.HexNumber);
                                crc += t1;
                                i1++;
                            }
                            break;
                        case 0x04:  // 04
                            // Type 04 sets the upper address bits used by the data records that
                            // follow.
                            segment_address = UInt32.Parse(line.Substring(9, 4), NumberStyles.HexNumber);
                            crc += ((int)segment_address & 0xff) + ((int)(segment_address >> 8) & 0xff);
                            segment_address <<= 16;
                            break;
                        case 0x05:
                            for (int i = 0; i < lengthofDatapiece; i++)
                            {
                                crc += byte.Parse(line.Substring((9 + i * 2), 2), NumberStyles.HexNumber);
                            }
                            break;

                    }
                    t1 = byte.Parse(line.Substring((line.Length - 2), 2), NumberStyles.HexNumber);

                    // Two's complement of the low byte. For example, a sum of 0x1A3 gives (~0x1A3
                    // + 1) & 0xFF = 0x5D. Record types without a case, such as 01, are checked on
                    // their header bytes alone.
                    crc = (~crc + 1) & (0xff);
                    if (crc != t1)
                    {
                        return ERR_CRC;
                    }
                }
            }

            // These are the bound fields, not the parameters, so rounding reaches the caller only
            // when it passes them by ref. With pageSize 0x1000, a low of 0x1234 becomes 0x1000 and
            // a high of 0x1234 becomes 0x2000. pageSize must be a power of two for the mask to
            // work.
            flash_lowAdd &= (uint.MaxValue - (pageSize - 1));
            if ((flash_highAdd & (pageSize - 1)) > 0)
            {
                flash_highAdd &= (uint.MaxValue - (pageSize - 1));
                flash_highAdd += pageSize;
            }

            return NO_ERR;
        }

        /// <summary>
        /// Returns true only if parsing succeeds, the byte sum of the image matches the header CRC,
        /// and the rounded high bound is below maxSize.
        /// </summary>
        public bool is_hexfileValid(string hexfilename, string filedataStr, uint pageSize, uint maxSize)
        {
            dfu_flag = NO_ERR;
            // Unwritten bytes read as 0xFF, the same as erased flash, so gaps inside the summed
            // range still count as 0xFF.
            for (int i = 0; i < hexfiledata.Length; i++)
            {
                hexfiledata[i] = 0xff;
            }
            byte[] aes_key =
                new byte[] {
                    0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00, 0x00,0x00 };
            dfu_flag = read_hex_file(hexfilename, filedataStr, ref hexfiledata, ref hexfiledataenable, ref flash_lowAdd, ref flash_highAdd, aes_key, pageSize);
            if (dfu_flag == NO_ERR)
            {
                code_crc = 0;
                // The sum is a uint and runs from the rounded low bound up to, but not including,
                // the rounded high bound.
                for (uint i = flash_lowAdd; i < flash_highAdd; i++)
                {
                    code_crc += hexfiledata[i];
                }
                if ((code_crc == hexfileInfo.crc) && (flash_highAdd < maxSize))
                {
                    hexfileInfo.valid = true;
                }
                else
                {
                    dfu_flag = ERR_FMT;
               }

            }
            if (dfu_flag == NO_ERR)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a message box and returns false if validation fails. Otherwise it masks
        /// hexfiledata in place, so call it once per loaded image.
        /// </summary>
        public bool load_hexfile(string hexfilename, string filedataStr, byte[] rng, uint pageSize, uint maxSize)
        {
            if (is_hexfileValid(hexfilename, filedataStr, pageSize, maxSize) == false)
            {
                MessageBox.Show("Code file format error!");
                return false;
            }

            // The counter is the index of the 32-byte chunk. For example, a low bound of 0x1000
            // gives 0x80, which puts key bytes 8 and 9 at 0x00 and 0x80.
            int curID = (int)flash_lowAdd >> 0x05;//ID       
            byte[] IV = new byte[16];

            // The loop runs to the end of the buffer, not to the high bound, so padding past the
            // code is masked too. rng must have at least five bytes.
            for (uint i = flash_lowAdd; i < hexfiledata.Length; i += 32)
            {
                byte[] aes_key =
                new byte[] { rng[0], rng[3], rng[2], rng[1], 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                aes_key[8] = (byte)((curID >> 8) & 0xFF);
                aes_key[9] = (byte)((curID) & 0xFF);
                IV = new byte[] { rng[0], rng[3], rng[2], rng[1], 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, rng[1], rng[3], rng[4] };
                IV[8] = rng[1];
                IV[9] = rng[0];

                aes AA = new aes();
                // The IV block does not change between chunks. Only the key changes, through the
                // chunk counter, so each chunk gets its own 16-byte mask.
                IV = AA.AES_Encrypt(IV, aes_key);
                for (int j = 0; j < 16; j++)
                {
                    // The first half of the chunk is XORed with the mask before the second half is
                    // mixed, so the mixing uses the already-masked bytes.
                    hexfiledata[j + i] ^= IV[j];
                }

                // Each 4-byte group of the second half is XORed with one group of the first half,
                // then increased by another group with byte wraparound.
                for (int j = 0; j < 4; j++)
                {
                    hexfiledata[j + i + 0x10] ^= hexfiledata[j + i + 4];
                    hexfiledata[j + i + 0x14] ^= hexfiledata[j + i + 0];
                    hexfiledata[j + i + 0x18] ^= hexfiledata[j + i + 12];
                    hexfiledata[j + i + 0x1C] ^= hexfiledata[j + i + 8];

                    hexfiledata[j + i + 0x10] += hexfiledata[j + i + 0];
                    hexfiledata[j + i + 0x14] += hexfiledata[j + i + 4];
                    hexfiledata[j + i + 0x18] += hexfiledata[j + i + 8];
                    hexfiledata[j + i + 0x1C] += hexfiledata[j + i + 12];
                }
                curID++;
            }

            return true;
        }

        /// <summary>
        /// Header values from the "#" line. valid is set only by is_hexfileValid after the CRC and
        /// size checks pass.
        /// </summary>
        public struct FIRMWARE_INFO
        {
            public bool valid;

            public uint crc;
            public UInt16 productType;

            public UInt32 PID;
            public UInt16 HWVersion;
            public UInt16 FWVersion;

            public UInt16 YYYY;
            public byte MM;
            public byte DD;

            public UInt32 pid;
        }

        /// <summary>
        /// Values 0 and 0xFFFF read as "NONE". Any other value prints as four decimal digits, so 42
        /// becomes "0042".
        /// </summary>
        public string get_dataVer(UInt16 ver)
        {
            string s = "NONE";
            if ((ver > 0) && (ver < 0xffff))
            {
                s = string.Format("{0:0000}", ver);
            }
            return s;
        }

        public string get_Version(FIRMWARE_INFO ver)
        {
            // The short pid is cast to ushort, so only its low 16 bits are shown.
            return " PID:" + get_dataVer((ushort)ver.pid) + " HW:" + get_dataVer(ver.HWVersion) + " FW:" + get_dataVer(ver.FWVersion);
        }

        public string get_hexVersion()
        {
            return get_Version(hexfileInfo);
        }

        /// <summary>
        /// A PID of all ones matches any file. Otherwise the short pid values must be equal.
        /// </summary>
        public bool version_match(FIRMWARE_INFO ver)
        {
            bool matchflag = false;
            if ((ver.PID == UInt32.MaxValue) || (ver.pid == hexfileInfo.pid))
            {
                matchflag = true;
            }
            return matchflag;
        }
    }
}
