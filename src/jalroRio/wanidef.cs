/*
 * Defines fixed device-table addresses and update-path constants, then provides config-file and
 * archive helpers. savecfgFile writes a 10-byte little-endian header (product type, pid, hardware
 * and firmware version) followed by the raw table arrays, then calls get_cfgfileMD5 to append a
 * "%"-prefixed digest line. check_cfgfileMD5 strips that line, recomputes the digest and compares
 * the stored pid with the caller's, reading the header through readVersion. readcfgFile re-reads
 * the same header and then pulls the tables back in the exact order savecfgFile wrote them, so the
 * two must change together. The zip methods pack one file or one directory level and unpack an
 * archive under a target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Threading;     //多线程
using pelbenix;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;


namespace jalroRio
{
    class wanidef
    {
        /// <summary>
        /// Sensor DPI table address; the next constant and WINDOWTABLE_START hold the same value,
        /// 0x32800.
        /// </summary>
        public const UInt32 SENSOR_DPI_TABLE_ADDRESS = 0x30c00;
        public const UInt32 WINDOWTABLE_STARTADDRESS = 0x32800;
       
        /// <summary>
        /// The trailing comment gives the derivation: 0x40000 - 0xC00 = 0x3F400, the last 3 KB
        /// below 256 KB.
        /// </summary>
        public const UInt32 FIFO_STARTADDRESS = 0x3F400;// 0x40000-0xC00

        /// <summary>
        /// The window, apple, android and spec tables sit 0xC00 (3072) bytes apart, starting at
        /// 0x32800, 0x33400, 0x34000 and 0x34C00.
        /// </summary>
        public const UInt32 WINDOWTABLE_START = 0x32800;
        public const UInt32 APPLETABLE_START  =  0x33400;
        public const UInt32 ANDROIDTABLE_START  = 0x34000;//208 k
        public const UInt32 SPECTABLE_START   =  0x34C00;
        /// <summary>
        /// Starts right after the 192-byte wheel block read in readcfgFile: 0xB00 + 192 = 0xBC0.
        /// </summary>
        public const UInt32 GAMEMODEKEY_START =  0xBC0; //减少写区域为0xbc0-0xc40
        /// <summary>
        /// Salt passed to wanisharetoall.get_md5 for both writing and checking the digest, so
        /// changing it invalidates every saved file.
        /// </summary>
        public const String mdma = "YOUR_CFG_FILE_SALT";

        /// <summary>
        /// Offset inside each table where the wheel block starts (0xB00 = 2816). readcfgFile uses
        /// it both as a copy offset and as a prefix length.
        /// </summary>
        public const UInt32 WHEEL_TABLE_ADDRESS = 0xB00;
        public const UInt32 SPECWHEEL_TABLE_ADDRESS  =  0xB00;
        public const UInt32 MICE2DPI_TABLE_ADDRESS =    512;
        public const UInt32 DEVICE_STATE_OSFNMODE_START = 7;

        public const string appDirectory = "TTW1";
        public const string webservername = "www.baidu.com";
        public const string webrootdir = "https://www.vendor.example/files/TTW1/";
        public const string cfgrootdir = "https://www.vendor.example/files/TTW1/00000001/";
        public const string webhomepage = "update";
    };

    class Wanifile
    {
        /// <summary>
        /// Returns 11 bytes: index 0 is 1 if at least 10 header bytes could be read, else 0, and
        /// indexes 1..10 hold the file's first bytes. Callers decode from offset 1, so the flag
        /// byte never overlaps header fields.
        /// </summary>
        public byte[] readVersion(string filename)
        {
            byte[] buffer = new byte[11];
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (BinaryReader sr1 = new BinaryReader(fs))
            {
                sr1.BaseStream.Seek(0, SeekOrigin.Begin);
                int x=1;
                // Stops after 10 bytes or at end of file; a file shorter than 10 bytes leaves x
                // below 11 and the unread slots zero.
                while ((sr1.BaseStream.Position < sr1.BaseStream.Length) && (x < 11))
                {
                    byte oneByte = sr1.ReadByte();
                    buffer[x] = oneByte;
                    x++;
                }
                if (x >= 11)
                    buffer[0] = 1;
                else
                    buffer[0] = 0;
            }
            return buffer;
        }
        //计算一个文件的MD5并添加到该文件中，用于识别是否被修改过，一旦修改过，文件将会拒绝装载
        public void get_cfgfileMD5(string filename)
        {
            String filenamedetail = filename.Substring(filename.LastIndexOf('\\') + 1);
            String devicename = filenamedetail.Remove(filenamedetail.LastIndexOf('.'));

            StreamReader sr1 = new StreamReader(filename, Encoding.Default);   // 以指定的编码打开文件
            string allCnt1 = "";
            try
            {
                allCnt1 = sr1.ReadToEnd();
            }
            finally
            {
                sr1.Close();
            }
            string md5 = wanisharetoall.get_md5(allCnt1,wanidef.mdma);

            FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);
            // Seeking to the end appends the digest; OpenOrCreate does not truncate, so without
            // the seek the line would overwrite the file's start.
            sw.BaseStream.Seek(0, SeekOrigin.End);             // 设置当前的字方位置
            sw.WriteLine("%" + md5);             // 向流写入字符串
            sw.Flush();
            sw.Close();
            fs.Close();
            }
            
        /// <summary>
        /// Returns true only when the appended digest matches the recomputed one and the header pid
        /// equals devicepid. Any parse failure, such as a file without '%', ends up as false
        /// through the empty catch.
        /// </summary>
        public bool check_cfgfileMD5(string filepath,UInt32 devicepid)
        {
            bool check_flag = false;
            String filenamedetail = filepath.Substring(filepath.LastIndexOf('\\') + 1);
            String devicename = filenamedetail.Remove(filenamedetail.LastIndexOf('.'));

            StreamReader sr1 = new StreamReader(filepath, Encoding.Default);   // 以指定的编码打开文件
            string allCnt = "";
            try
            {
                allCnt = sr1.ReadToEnd();
            }
            finally
            {
                sr1.Close();
            }
            String md5 = "";
            try
            {
                // Takes the last '%' plus the following 32 characters. The last one is used
                // because the table data written before it may itself contain '%' bytes. The
                // comparison below therefore matches only a 32-character digest.
                md5 = allCnt.Substring(allCnt.LastIndexOf('%'), 33);
                // Removes everything from the '%' onward, including the newline WriteLine added,
                // so the text matches what get_cfgfileMD5 digested.
                allCnt = allCnt.Remove(allCnt.LastIndexOf('%'));
                if (("%" + wanisharetoall.get_md5(allCnt, wanidef.mdma)) == md5)
                    check_flag = true;
            }
            catch { }

            if (check_flag)
            {
                byte[] versiondata = readVersion(filepath);
                // Offsets mirror savecfgFile's header shifted by one for the flag byte: type at 1,
                // pid at 3..6, hardware at 7, firmware at 9. BitConverter uses host byte order,
                // which matches the low-byte-first writing on little-endian machines.
                UInt16 devicetype = BitConverter.ToUInt16(versiondata, 1);
                UInt32 fileversionPID = BitConverter.ToUInt32(versiondata, 3);
                UInt16 fileversionHW = BitConverter.ToUInt16(versiondata, 7);
                UInt16 fileversionFW = BitConverter.ToUInt16(versiondata, 9);
                if (fileversionPID != devicepid)
                {
                    check_flag = false;
                }
            }
            return check_flag;
        }

        /// <summary>
        /// Writes the file from scratch (FileMode.Create truncates), then appends the digest. The
        /// tables go out at whatever lengths the arrays have, and readcfgFile reads them back by
        /// the caller's array lengths, so both sides must use the same sizes.
        /// </summary>
        public void savecfgFile(string filename, norsarioDevice.device_info deviceinfo, byte[] dpi, ref byte[] wintable, ref byte[] appletable, ref byte[] androidtable, ref byte[] spectable, ref byte[] sensordpitable, ref byte[] devicestatedata)
        {
            // The folder is everything before the last backslash, so filename must contain one.
            string Directory = filename.Substring(0, filename.LastIndexOf('\\'));
            if (!System.IO.Directory.Exists(Directory))
            {
                System.IO.Directory.CreateDirectory(Directory);
            }

            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
            BinaryWriter sw = new BinaryWriter(fs);
            byte[] filedata = new byte[10];

            // Each multi-byte field is split low byte first, e.g. pid 0x12345678 is stored as 78
            // 56 34 12.
            filedata[0] = (byte)(deviceinfo.version.productType & 0xff);
            filedata[1] = (byte)((deviceinfo.version.productType >> 8) & 0xff);
            filedata[2] = (byte)(deviceinfo.version.pid & 0xff);
            filedata[3] = (byte)((deviceinfo.version.pid >> 8) & 0xff);
            filedata[4] = (byte)((deviceinfo.version.pid >> 16) & 0xff);
            filedata[5] = (byte)((deviceinfo.version.pid >> 24) & 0xff);
            filedata[6] = (byte)(deviceinfo.version.HWVersion & 0xff);
            filedata[7] = (byte)((deviceinfo.version.HWVersion >> 8) & 0xff);
            filedata[8] = (byte)(deviceinfo.version.FWVersion & 0xff);
            filedata[9] = (byte)((deviceinfo.version.FWVersion >> 8) & 0xff);
            sw.Write(filedata, 0, filedata.Length);
         
            // This write order (dpi, window, apple, android, spec, sensor DPI, device state) is
            // the file layout readcfgFile relies on.
            sw.Write(dpi, 0, dpi.Length);
            sw.Write(wintable, 0, wintable.Length);
            sw.Write(appletable, 0, appletable.Length);
            sw.Write(androidtable, 0, androidtable.Length);
            sw.Write(spectable, 0, spectable.Length);
            sw.Write(sensordpitable, 0, sensordpitable.Length);
            sw.Write(devicestatedata, 0, devicestatedata.Length);
            sw.Close();
            fs.Close();

            get_cfgfileMD5(filename);
        }

        /// <summary>
        /// Returns 0 when the header pid matches (or PID is 0xFFFFFFFF), 1 on pid mismatch with
        /// nothing read, and 2 when the header is shorter than 10 bytes. The caller's arrays must
        /// already be sized, because their lengths decide how many bytes each read consumes.
        /// readType chooses how much is restored. An unknown readType still returns 0 but reads
        /// nothing. The digest is not checked here.
        /// </summary>
        public int readcfgFile(string filename, norsarioDevice.device_info deviceinfo, ref byte[] dpidata, ref byte[] wintable, ref byte[] appletable, ref byte[] androidtable, ref byte[] spectable, ref byte[] sensordpitable, ref byte[] devicestatedata,int readType)
        {
            int result = 1;
            byte[] versiondata = new byte[11];
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (BinaryReader sr1 = new BinaryReader(fs))
            {
                sr1.BaseStream.Seek(0, SeekOrigin.Begin);
                int x = 1;
                while ((sr1.BaseStream.Position < sr1.BaseStream.Length)&&(x<11))
                {
                    byte oneByte = sr1.ReadByte();
                    versiondata[x] = oneByte;
                    x++;
                }
                if (x >= 11)
                {
                    UInt16 devicetype = BitConverter.ToUInt16(versiondata, 1);
                    UInt32 fileversionPID = BitConverter.ToUInt32(versiondata, 3);
                    UInt16 fileversionHW = BitConverter.ToUInt16(versiondata, 7);
                    UInt16 fileversionFW = BitConverter.ToUInt16(versiondata, 9);
                    if ((fileversionPID == deviceinfo.version.pid)  ||
                            (deviceinfo.version.PID == 0xFFFFFFFF))
                    {
                        result = 0;//ok
                        if (readType == 0)//all data
                        {
                            // ReadBytes replaces each caller array with a new one and returns
                            // fewer bytes if the file ends early.
                            dpidata = sr1.ReadBytes(dpidata.Length);
                            wintable = sr1.ReadBytes(wintable.Length);
                            appletable = sr1.ReadBytes(appletable.Length);
                            androidtable = sr1.ReadBytes(androidtable.Length);
                            spectable = sr1.ReadBytes(spectable.Length);
                            sensordpitable = sr1.ReadBytes(sensordpitable.Length);
                            devicestatedata = sr1.ReadBytes(devicestatedata.Length);

                        }
                        else if (readType == 1)//dpi only
                        {
                            dpidata = sr1.ReadBytes(dpidata.Length);
                        }
                        else if (readType == 2)
                        {
                            // Skips the dpi block so the stream lands on the window table.
                            sr1.ReadBytes(dpidata.Length);

                            // Restores only the wheel block: bytes 0xB00..0xBBF (192 bytes) of
                            // each stored table go to the same offsets in the caller's arrays,
                            // leaving the rest of each array untouched. Each of the three reads
                            // advances by wintable.Length.
                            Array.Copy(sr1.ReadBytes(wintable.Length), (int)wanidef.WHEEL_TABLE_ADDRESS, wintable, (int)(wanidef.WHEEL_TABLE_ADDRESS), 192);
                            Array.Copy(sr1.ReadBytes(wintable.Length), (int)wanidef.WHEEL_TABLE_ADDRESS, appletable, (int)(wanidef.WHEEL_TABLE_ADDRESS), 192);
                            Array.Copy(sr1.ReadBytes(wintable.Length), (int)wanidef.WHEEL_TABLE_ADDRESS, androidtable, (int)(wanidef.WHEEL_TABLE_ADDRESS), 192);
                            // The spec table's wheel block is 256 bytes, reaching 0xC00.
                            Array.Copy(sr1.ReadBytes(spectable.Length), (int)wanidef.WHEEL_TABLE_ADDRESS, spectable, (int)(wanidef.WHEEL_TABLE_ADDRESS), 256);
                        }
                        else if (readType == 3)
                        {
                            sr1.ReadBytes(dpidata.Length);
                            // The reverse of readType 2: copies each table's first 0xB00 (2816)
                            // bytes, everything before the wheel block, into the start of the
                            // caller's arrays.
                            Array.Copy(sr1.ReadBytes(wintable.Length), wintable, wanidef.WHEEL_TABLE_ADDRESS);
                            Array.Copy(sr1.ReadBytes(wintable.Length), appletable, wanidef.WHEEL_TABLE_ADDRESS);
                            Array.Copy(sr1.ReadBytes(wintable.Length), androidtable, wanidef.WHEEL_TABLE_ADDRESS);
                            Array.Copy(sr1.ReadBytes(spectable.Length), spectable, wanidef.WHEEL_TABLE_ADDRESS);
                        }



                    }
                }
                else
                {
                    result = 2;//file fail
                }
            }
            return result;
        }

        /// <summary>
        /// 创建文件zip
        /// </summary>
        /// <param name="filesname">需要压缩的文件目录，文件名</param>
        /// <param name="zipFilePath">压缩完成后的文件目录，压缩文件名</param>
        public void CreateZipFile(string filesname, string zipFilePath)
        {
            // Packs a single file into a new archive under its bare file name, overwriting
            // zipFilePath. A missing source only logs and returns. Other errors are logged and
            // rethrown.
            if (!File.Exists(filesname))
            {
                Console.WriteLine("Cannot find directory '{0}'", filesname);
                return;
            }
            try
            {
                using (ZipOutputStream outStream = new ZipOutputStream(File.Create(zipFilePath)))
                {
                    // 9 is SharpZipLib's maximum compression level.
                    outStream.SetLevel(9); // 压缩质量和压缩速度的平衡点
                    byte[] buffer = new byte[4096];
                    ZipEntry entry = new ZipEntry(Path.GetFileName(filesname));
                    entry.DateTime = DateTime.Now;
                    outStream.PutNextEntry(entry);
                    using (FileStream fs = File.OpenRead(filesname))
                    {
                        int sourceBytes;
                        do
                        {
                            // The final pass writes zero bytes when Read returns 0, which ends the
                            // loop without adding data.
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            outStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                    outStream.Finish();
                    outStream.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during processing {0}", ex);
                throw;
            }
        }


        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="filesPath">需要压缩的文件目录</param>
        /// <param name="zipFilePath">压缩完成后的文件目录，压缩文件名</param>
        public void CreateZipFiles(string filesPath, string zipFilePath)
        {
            // Only files directly in filesPath are added, each under its bare name. Subdirectories
            // are skipped because GetFiles is not recursive.
            if (!Directory.Exists(filesPath))
            {
                Console.WriteLine("Cannot find directory '{0}'", filesPath);
                return;
            }

            try
            {
                string[] filenames = Directory.GetFiles(filesPath);
                using (ZipOutputStream outStream = new ZipOutputStream(File.Create(zipFilePath)))
                {
                    outStream.SetLevel(9); // 压缩质量和压缩速度的平衡点
                    byte[] buffer = new byte[4096];
                    foreach (string file in filenames)
                    {
                        ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = DateTime.Now;

                        // 设置压缩文件目录
                        outStream.PutNextEntry(entry);
                        using (FileStream fs = File.OpenRead(file))
                        {
                            int sourceBytes;
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                outStream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    outStream.Finish();
                    outStream.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during processing {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="zipFilePath">需要解压的文件目录，压缩文件名</param>
        /// <param name="extractPath">解压后的文件目录</param>
        public void UnZipFile(string zipFilePath, string extractPath)
        {
            // Entry names are appended directly to extractPath, so it must end with a path
            // separator. Existing files are deleted and rewritten, and entries that are folders
            // only create directories.
            if (!File.Exists(zipFilePath))
            {
                Console.WriteLine("Cannot find file '{0}'", zipFilePath);
                return;
            }

            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
                {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {

                    Console.WriteLine(theEntry.Name);
                    // Skips any entry whose resolved path falls outside extractPath, such as names
                    // containing "..".
                    if (!Path.GetFullPath(extractPath + theEntry.Name).StartsWith(Path.GetFullPath(extractPath)))
                    {
                        continue;
                    }

                    string directoryName = Path.GetDirectoryName(theEntry.Name);
                    string fileName = Path.GetFileName(theEntry.Name);

                    //生成解压目录
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(extractPath + directoryName);
                    }

                    // Folder entries have an empty file name and get no file, only the directory
                    // created above.
                    if (fileName != String.Empty)
                    {
                        //解压文件到指定的目录
                        string file = extractPath + theEntry.Name;

                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }

                        using (FileStream streamWriter = File.Create(file))
                        {
                          
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                // Reading from the ZipInputStream returns only the current entry's
                                // decompressed bytes, and 0 at that entry's end.
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            streamWriter.Close();
                        }
                    }
                }
            }
        }
    }
}
