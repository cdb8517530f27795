/*
 * Each test checks one rule the program's jobs depend on, including its error path, by running the
 * program or calling its classes directly. xUnit builds a new instance for every fact, so the
 * constructor restarts the app and sets a mark before each test. Tests that need a dongle or
 * device use Rf to play them and wait on the page callbacks the program prints. Several tests
 * write files under the working path and delete them at the end so later runs start clean.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TTW1.Tests
{
    // The rules the jobs rest on, with their error paths.
    public class RuleTests
    {
        /// <summary>
        /// Rf.Firmware keys the first record with this name's .wch form and signs the text with the
        /// name minus its extension, so the tests below change single parts of the name to break
        /// one check at a time.
        /// </summary>
        const string DongleFile = "TTW1DONGLE01P00000160_V0124_A.txt";

        public RuleTests()
        {
            App.Start();
            App.Mark();
        }

        /// <summary>
        /// Drops the first three bytes of the generated code and keeps at most the next 128, the
        /// part the table methods read.
        /// </summary>
        static byte[] Special(string type, string keys)
        {
            return jalroRio.waniweb.webget_newSpeckeyCode("1", type, keys).Skip(3).Take(128).ToArray();
        }

        [Fact]
        public void Firmware_file_is_refused_for_a_wrong_name_signature_record_chain_or_code_sum()
        {
            // Bytes 1 to 32 give two 16-byte records: page 0 at address 0 holds 1..16, and page 1
            // at address 512 holds 17..32.
            byte[] code = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            string good = Rf.Firmware(DongleFile, Rf.DonglePid, code, 2, 512);
            string wch = DongleFile.Replace(".txt", ".wch");
            Func<string, string, bool> valid = (file, text) => new pelbenix.norsarioHexfile().is_hexfileValid(file, text, 512, 32 * 1024);
            // The same text passes the MD5 check under the .txt name and the record chain under
            // the .wch name, so each refusal below comes from its one change.
            Assert.True(jalroRio.wanisharetoall.check_fileMD5(DongleFile, good));
            Assert.True(valid(wch, good));

            // Inserting a space after every record marker changes the signed text, so the trailing
            // MD5 no longer matches.
            Assert.False(jalroRio.wanisharetoall.check_fileMD5(DongleFile, good.Replace("\n:10", "\n:10 ")));
            string[] lines = good.Split('\n');
            // A record is 43 characters, and Substring(0, 41) keeps everything but the check byte.
            // For page 0 the check byte is -(16 + 0 + 0 + 136) = 0x68, so it becomes "00". Any
            // other value would be "00" too, which is why "01" is used in that case.
            string badRecord = good.Replace(lines[1], lines[1].Substring(0, 41) + (lines[1].EndsWith("00") ? "01" : "00"));
            Assert.False(valid(wch, badRecord));
            // Only the name changes, so the key derived for the first record no longer matches the
            // one it was encrypted with.
            Assert.False(valid("TTW1DONGLE02P00000160_V0124_A.wch", good));
            // Adding 1 to each of the 32 bytes raises the code sum from 528 to 560. With the 255 ×
            // 992 padding term, the info line's sum goes from 253488 to 253520, while the records
            // stay the same.
            string otherSum = Rf.Firmware(DongleFile, Rf.DonglePid, code.Select(b => (byte)(b + 1)).ToArray(), 2, 512).Split('\n')[0];
            Assert.False(valid(wch, good.Replace(lines[0], otherSum)));
            // Only the last argument changes, from 32768 to 1024, so this refusal rests on that
            // argument alone.
            Assert.False(new pelbenix.norsarioHexfile().is_hexfileValid(wch, good, 512, 1024));

            string otherProduct = DongleFile.Replace("P00000160", "P00000176");
            // This file is correctly signed under its own name and carries the dongle's PID. Only
            // the name's product part differs from the good file.
            App.WebFiles[otherProduct] = System.Text.Encoding.ASCII.GetBytes(Rf.Firmware(otherProduct, Rf.DonglePid, code, 2, 512));
            // The dongle is plugged first so the program has its identity before it is asked to
            // load the file.
            Rf.Plug();
            App.Title("2#10#" + otherProduct + "#2048#a;b;c#1.2.4#");
            App.WaitFor("page< app_callback('2#9#2')");
            // No report starting with 0x05 reaches the dongle after the refusal.
            Assert.DoesNotContain(App.Sent(App.Dongle), r => r[0] == 0x05);
        }

        [Fact]
        public void Config_file_is_refused_when_changed_or_made_for_another_product()
        {
            Rf.LoadDevice();
            App.Title("5#18#1#signed");
            App.WaitFor("#signed')");
            // The file saved by the 5#18#1 command above is located in the device PID's cfgfile
            // folder.
            string path = jalroRio.wanisharetoall.get_productWorkingpath(Rf.DevicePid) + "\\cfgfile\\signed.wcfg";
            byte[] file = File.ReadAllBytes(path);
            // Flipping one bit of byte 100 must make the next load answer 5#19#3#3.
            file[100] ^= 1;
            File.WriteAllBytes(path, file);
            App.Mark();
            App.Title("5#18#3#signed");
            App.WaitFor("page< app_callback('5#19#3#3')");

            // Byte 100 is restored and byte 2 changed. The file is then cut before its last '%',
            // and get_cfgfileMD5 is run on it, but the load must still be refused.
            file[100] ^= 1;
            file[2] ^= 1;
            File.WriteAllBytes(path, file.Take(Array.LastIndexOf(file, (byte)'%')).ToArray());
            new jalroRio.Wanifile().get_cfgfileMD5(path);
            App.Mark();
            App.Title("5#18#3#signed");
            App.WaitFor("page< app_callback('5#19#3#3')");
            // The file is removed so later tests do not load it.
            File.Delete(path);
        }

        [Fact]
        public void Settings_file_keeps_each_value_and_replaces_or_adds_one()
        {
            jalroRio.appConfig.create_sysconfigData("1", "", "http://127.0.0.1:9/a/", "");
            // Only one key is updated, and the reads below check that the other three values are
            // kept.
            jalroRio.appConfig.update_sysconfigData("Webcutomerroot", "http://127.0.0.1:9/b/");
            Assert.Equal("1", jalroRio.appConfig.get_sysconfigLanuage());
            Assert.Equal("", jalroRio.appConfig.get_sysconfigWorkingpath());
            Assert.Equal("http://127.0.0.1:9/b/", jalroRio.appConfig.get_sysconfigWebcutomerroot());

            // The file is cut down to a single key, so the update must add Webdataroot as a new
            // line while Language still reads back.
            File.WriteAllText(jalroRio.appConfig.get_sysconfigFilename(), "@Language 1;\r\n");
            jalroRio.appConfig.update_sysconfigData("Webdataroot", "http://127.0.0.1:9/data/");
            Assert.Equal("http://127.0.0.1:9/data/", jalroRio.appConfig.get_sysconfigWebdataroot());
            Assert.Equal("1", jalroRio.appConfig.get_sysconfigLanuage());
        }

        [Fact]
        public void Key_codes_and_special_keys_are_named()
        {
            nRFreadyKeycodePairing.tableData table = new nRFreadyKeycodePairing.tableData();
            Assert.Equal("Ctrl+Shift+A", table.get_keyStr(0, 0, 1, 0x0304));
            Assert.Equal("Num +", table.get_keyStr(0, 0, 1, 0x57));
            // Codes with no name come back as hex: 0xE8 gives "E8", and 0xABC gives "0ABC" in the
            // kind-4 table. A zero code gives an empty string.
            Assert.Equal("E8", table.get_keyStr(0, 0, 1, 0xE8));
            Assert.Equal("", table.get_keyStr(0, 0, 1, 0));
            Assert.Equal("Left button+Middle button", table.get_keyStr(0, 0, 2, 5));
            Assert.Equal("Volume up", table.get_keyStr(0, 0, 4, 0xE9));
            Assert.Equal("0ABC", table.get_keyStr(0, 0, 4, 0xABC));

            // Steps of a type-3 special key are named one by one and joined with " -> ". The web
            // form at the end joins them with blank lines instead.
            Assert.Equal("Ctrl+A -> 500 ms -> B", table.get_keysSpecialkey(0, 0, Special("3", "104 4;500;5;")));
            Assert.Equal("aB1!", table.get_keysSpecialkey(0, 0, Special("6", "aB1!")));
            // a repeated character is typed again after a release (00), not merged into one key press
            Assert.Equal(new byte[] { 4, 0, 4, 0, 4, 5, 0 }, Special("6", "aaab").Skip(6).Take(7).ToArray());
            Assert.Equal("Left button+Shift -> 100 ms -> Right button", table.get_keysSpecialkey(0, 0, Special("7", "1 1002;100;2")));
            Assert.Equal("Ctrl+A\n\n500 ms\n\nB", table.get_webkeysSpecialkey(0, 0, Special("3", "104 4;500;5;")));
        }

        [Fact]
        public void Only_the_changed_flash_block_of_a_table_is_written_to_its_address()
        {
            Rf.LoadDevice();
            App.Title("5#8#0#0#8#22#12#1;0004");
            App.Title("5#5#2");
            Rf.Serve("page< app_callback('5#11#2#')");
            // Bags carry a 5-byte header, so offset 17 is byte 12 of the copy command's data. That
            // address must be 0x32800 + 1024 = 206848.
            byte[] copy = App.Sent(App.Dongle).Find(r => r[0] == 0xf2 && (r[2] & 0x3f) == 16);
            Assert.Equal(0x32800 + 1024, BitConverter.ToInt32(copy, 5 + 12));
            Assert.Single(App.Sent(App.Dongle), r => r[0] == 0xf2 && (r[2] & 0x3f) == 12);

            // the device finds the block's CRC wrong: the block is sent again, and copied only once it is right
            App.Mark();
            // Rf answers the first CRC check with 1, then counts CrcWrong down to 0 and answers
            // later checks with 0.
            Rf.CrcWrong = 1;
            App.Title("5#8#0#0#8#22#12#1;0005");
            App.Title("5#5#2");
            Rf.Serve("page< app_callback('5#11#2#')");
            Assert.Contains("FLASH_CRC_WRONG", App.Text());
            Assert.Equal(2, App.Sent(App.Dongle).Count(r => r[0] == 0xf2 && (r[2] & 0x3f) == 12));
            Assert.Single(App.Sent(App.Dongle), r => r[0] == 0xf2 && (r[2] & 0x3f) == 16);
        }

        [Fact]
        public void Key_of_the_second_key_set_is_written_to_its_own_slot()
        {
            pelbenix.norsarioDevice device = new pelbenix.norsarioDevice();
            // For each of the six modes, both methods must give the same 3072-byte table for key
            // set 1, key 3 and code 0x1234.
            for (int mode = 0; mode < 6; mode++)
            {
                byte[] expected = new byte[3072];
                byte[] table = new byte[3072];
                device.add_newkeyscode(0, 0, mode, 1, 3, 0x1234, ref expected);
                device.add_newkeys(0, mode, 1, 3, 0x1234, ref table);
                Assert.Equal(expected, table);
            }
        }

        [Fact]
        public void Dongle_name_longer_than_its_report_is_refused()
        {
            // A 29-character name must be refused.
            Assert.False(new pelbenix.pelbenixDFU().set_hostName_request(new string('n', 29)));
        }

        [Fact]
        public void Product_file_fixed_key_is_read_without_its_tag()
        {
            uint pid = 0x2000;
            // 0x2000 is 8192, so the folder and file name are "P00008192".
            string name = "P" + pid.ToString().PadLeft(8, '0');
            string dir = jalroRio.wanisharetoall.get_Workingpath() + "\\product\\" + name;
            string body = "@5001 Fn+F1;\r\n";
            Directory.CreateDirectory(dir);
            // The file is signed the same way Rf.Firmware signs: "%" followed by the MD5 of the
            // name and the body.
            File.WriteAllText(dir + "\\" + name + ".wdev", body + "%" + jalroRio.wanisharetoall.get_md5(name + body, "FILE_CHECK_SALT_PLACEHOLDER"));
            jalroRio.norsario.wdevfile wdev = new jalroRio.norsario.wdevfile();
            wdev.get_wdevstring(pid);
            // The value is returned without its "@5001" tag and without the trailing semicolon.
            Assert.Equal("Fn+F1", wdev.get_deviceFixedkey());
        }

        [Fact]
        public void Web_downloads_keep_the_page_text_and_end_when_the_file_is_missing_or_cut_short()
        {
            // a page read in pieces of 1024 bytes: a double-byte character split between two reads stays whole
            string text = "a" + new string('\u4e2d', 1000);
            // The text is 1 + 1000 × 2 = 2001 bytes. The first 1024-byte piece ends after the
            // first byte of the 512th character.
            App.WebFiles["gb.html"] = Encoding.GetEncoding("GB2312").GetBytes(text);
            jalroRio.norsarioNet net = new jalroRio.norsarioNet();
            string page = null;
            // The page is only kept when done is 1, so the wait below ends only when the download
            // finishes.
            net.get_downloadevent = (done, state) => page = done == 1 ? state.webpageCode : page;
            net.start_downloadwebpage(App.WebRoot + "gb.html", jalroRio.norsarioNet.downloadType_t.WEBPAGECODEFILE_NETFILE);
            App.Until(() => page != null, "page not read", 8);
            Assert.Equal(text, page);

            // a page with no link to the file asked for: the loading form says so and closes
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The page links only to other.txt while wanted.txt is asked for.
            App.WebFiles["links.html"] = Encoding.ASCII.GetBytes("<a href=\"http://downloads.example/files/other.txt\">other</a>");
            jalroRio.FormLoadingnetfile.loadingnetfileEvent_t answer = jalroRio.FormLoadingnetfile.loadingnetfileEvent_t.NONE;
            // The form is created and started on the UI thread.
            App.OnUi(() =>
            {
                jalroRio.FormLoadingnetfile form = new jalroRio.FormLoadingnetfile();
                form.get_loadingnetfileEvent += (type, names) => answer = type;
                form.start_downloadwebpagefile(0, "", App.WebRoot + "links.html", dir, "wanted.txt");
            });
            App.Until(() => answer == jalroRio.FormLoadingnetfile.loadingnetfileEvent_t.WEBPAGE_NOFILELINK, "no answer to a missing link", 8);

            // an image whose server closes before the length it announced: the download ends, not done
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free loopback port, which the download URL reads back
            // from LocalEndpoint.
            server.Start();
            new Thread(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    // The header announces 100 bytes, but only 10 are written before the
                    // connection closes.
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: 100\r\nConnection: close\r\n\r\n0123456789");
                    stream.Write(reply, 0, reply.Length);
                }
                server.Stop();
            }) { IsBackground = true }.Start();
            int result = -1;
            // The download runs on its own thread, and result stays -1 until it returns. The test
            // expects it to return 0.
            new Thread(() => result = new jalroRio.norsarioNet().SaveImageFromWeb("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/a.png", dir + "/", "cut")) { IsBackground = true }.Start();
            App.Until(() => result >= 0, "the image download did not end", 8);
            Assert.Equal(0, result);
        }

        [Fact]
        public void Weekly_MP_record_file_changed_by_hand_is_not_signed_again()
        {
            jalroRio.norsario.norsarioMPmode mp = new jalroRio.norsario.norsarioMPmode();
            string file = jalroRio.wanisharetoall.get_Workingpath() + "\\MP\\" + jalroRio.wanisharetoall.get_currentWeek() + ".txt";
            mp.add_mpRecord("first");
            // The first record leaves the week's file signed.
            Assert.True(mp.check_mpfileMD5(file));
            File.WriteAllText(file, File.ReadAllText(file).Replace("first", "forged"));
            mp.add_mpRecord("second");
            // Adding a record after the hand edit must not sign the file again, so the check keeps
            // failing.
            Assert.False(mp.check_mpfileMD5(file));
            // The current week's file is deleted so later runs start without it.
            File.Delete(file);
        }
    }
}
