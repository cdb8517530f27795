using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace TTW1.Tests
{
    // Plays the dongle and the device behind it, from the protocol that pelbenixCMD, pelbenixDFU and
    // norsarioDevice implement.
    static class Rf
    {
        public const uint DonglePid = 0xA5;
        public const uint DevicePid = 0x1B7;
        public const string Address = "0A0B0C0D0E";
        public static readonly byte[] AddressBytes = { 0x0A, 0x0B, 0x0C, 0x0D, 0x0E };
        public const int StateAddress = -1;
        // the device's memory: tables by flash address, the 40-byte work state under StateAddress
        public static readonly Dictionary<int, byte[]> Device = new Dictionary<int, byte[]>();
        public static int Answered;
        // how many CRC checks still to answer wrong
        public static int CrcWrong;
        public static uint DfuCrc;

        public static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace('-', ' ');
        }

        public static void Report(string device, params byte[] report)
        {
            App.Feed(device + " " + Hex(report));
        }

        public static byte[] Aes(byte[] block)
        {
            return new pelbenix.aes().AES_Encrypt(block, new byte[16]);
        }

        // e0 answer: AES block (01 02, id, type, PID, HW, FW low), FW high, serial number
        public static byte[] Identity(uint pid, ushort fw)
        {
            byte[] block = { 1, 2, 1, 2, 3, 4, 5, 1, 0, (byte)pid, (byte)(pid >> 8), 0, 0, 1, 0, (byte)fw };
            byte[] report = new byte[32];
            report[0] = 0xe0;
            Array.Copy(Aes(block), 0, report, 4, 16);
            report[20] = (byte)(fw >> 8);
            Encoding.ASCII.GetBytes("SN0001").CopyTo(report, 21);
            return report;
        }

        // a page command that the program passes to the dongle, and the dongle's answer
        public static byte[] Ask(string title, byte command)
        {
            App.Title(title);
            byte[] sent = App.WaitSent(App.Dongle, command);
            Report(App.Dongle, command);
            return sent;
        }

        public static byte[] NameReply(string name)
        {
            byte[] report = new byte[32];
            report[0] = 0xe1;
            report[1] = 20;
            report[7] = (byte)name.Length;
            Encoding.UTF8.GetBytes(name).CopyTo(report, 8);
            return report;
        }

        // plugs the dongle in and answers its identification: the page gets 2#1#... (when on its home page)
        public static void Plug(string device = App.Dongle, uint pid = DonglePid, ushort fw = 0x0123)
        {
            App.Feed(device + " -");
            App.Mark();
            App.Feed(device + " +");
            App.WaitSent(device, 0xe0);
            Report(device, Identity(pid, fw));
            App.WaitSent(device, 0xe1);
            Report(device, NameReply("xTTW1 dongle"));
        }

        // a device is found and its tables read: the page gets 2#8#P...
        public static void LoadDevice()
        {
            App.Title("0#1");
            Plug();
            Device[StateAddress] = new byte[40];
            Device[StateAddress][35] = 0x55;
            App.Title("2#3");
            Serve("2#2#1;");
            App.Mark();
            App.Title("2#4#1#" + Address);
            Serve("2#8#P");
        }

        static void Bags(int command, byte[] data)
        {
            int index = 0;
            do
            {
                int size = Math.Min(20, data.Length - index * 20);
                byte[] report = new byte[5 + size];
                report[0] = 0xf2;
                report[1] = (byte)report.Length;
                report[2] = (byte)(command | ((index + 1) * 20 >= data.Length ? 0x80 : 0));
                report[3] = (byte)index;
                report[4] = (byte)size;
                Array.Copy(data, index * 20, report, 5, size);
                Report(App.Dongle, report);
                index++;
            } while (index * 20 < data.Length);
        }

        static byte[] Memory(int address, int size)
        {
            byte[] data;
            if (!Device.TryGetValue(address, out data))
            {
                data = new byte[size];
            }
            return data;
        }

        // answers every report the program sends to the dongle, in order, until the output shows `until`
        public static void Serve(string until, int times = 1)
        {
            App.Until(() =>
            {
                while (App.Text().Split(new string[] { until }, StringSplitOptions.None).Length <= times)
                {
                    List<byte[]> sent = App.Sent(App.Dongle);
                    if (Answered >= sent.Count)
                    {
                        return false;
                    }
                    Answer(sent[Answered++]);
                }
                return true;
            }, "not seen: " + until, 30);
        }

        static void Answer(byte[] r)
        {
            if (r[0] == 0xf2)
            {
                int command = r[2] & 0x3f;
                switch (command)
                {
                    case 3://find
                        byte[] found = new byte[17];
                        AddressBytes.CopyTo(found, 0);
                        BitConverter.GetBytes(DevicePid).CopyTo(found, 7);
                        BitConverter.GetBytes((ushort)0x0214).CopyTo(found, 13);
                        found[15] = 90;
                        found[16] = 1;
                        Bags(4, found);
                        break;
                    case 5://name
                        Bags(6, Encoding.ASCII.GetBytes("TTW1 mouse."));
                        break;
                    case 7://open
                        Bags(8, new byte[0]);
                        break;
                    case 9://close
                        break;
                    case 11://table read
                        if (r[3] == 0)
                        {
                            Bags(11, Memory(BitConverter.ToInt32(r, 8), BitConverter.ToInt32(r, 12)));
                        }
                        break;
                    case 17:
                    case 19:
                    case 23:
                    case 25://state, colour, DPI, serial number
                        if (r[3] == 0)
                        {
                            Bags(command, command == 17 ? Memory(StateAddress, 40) : command == 25 ? Encoding.ASCII.GetBytes("DEV42") : new byte[63]);
                        }
                        break;
                    case 15://CRC check: right, or wrong while CrcWrong counts
                        Report(App.Dongle, 0xf2, 6, (byte)(0x80 | command), r[3], 1, (byte)(CrcWrong > 0 ? 1 : 0));
                        CrcWrong = Math.Max(0, CrcWrong - 1);
                        break;
                    default://writes: the bag is acknowledged
                        Report(App.Dongle, 0xf2, 5, (byte)(0x80 | command), r[3], 0);
                        break;
                }
                return;
            }
            switch (r[0])
            {
                case 0x06://device to bootloader
                    Report(App.Dongle, 0x06);
                    break;
                case 0x0e://bootloader enable: address, the program's random bytes, version
                    byte[] ack = new byte[32];
                    ack[0] = 0x13;
                    ack[2] = 1;
                    AddressBytes.CopyTo(ack, 4);
                    Array.Copy(r, 2, ack, 10, 5);
                    BitConverter.GetBytes(DevicePid).CopyTo(ack, 17);
                    Report(App.Dongle, ack);
                    break;
                case 0x10:
                case 0x11:
                case 0x12:
                case 0x1a://setting clear, page head, page data, reset
                    Report(App.Dongle, 0x13, 0, (byte)(r[0] == 0x1a ? 13 : r[0] - 6), r[1]);
                    break;
            }
        }

        // answers every report the program sends to the bootloader-mode dongle until the output shows `until`
        public static void ServeDfu(string until)
        {
            int answered = -1;
            App.Until(() =>
            {
                while (App.Text().IndexOf(until) < 0)
                {
                    List<byte[]> sent = App.Sent(App.DfuDongle);
                    if (answered < 0)
                    {
                        answered = sent.FindIndex(report => report[0] == 0xf2);
                    }
                    if (answered < 0 || answered >= sent.Count)
                    {
                        return false;
                    }
                    byte[] r = sent[answered++];
                    if (r[0] == 0xf1 && r.Length == 15)
                    {
                        Report(App.DfuDongle, 0, 3, (byte)DfuCrc, (byte)(DfuCrc >> 8), (byte)(DfuCrc >> 16), (byte)(DfuCrc >> 24));
                    }
                    else
                    {
                        Report(App.DfuDongle, 0, 1);
                    }
                }
                return true;
            }, "not seen: " + until, 30);
        }

        // a firmware file as the vendor signs it: info line, data records each encrypted with the key of the
        // record before, MD5 line over the name and the text; `code` holds the bytes of each 512-byte page used
        public static string Firmware(string name, uint pid, byte[] code, int pages, int pageSize)
        {
            uint sum = 0;
            StringBuilder text = new StringBuilder();
            string key = name.Replace(".txt", ".wch");
            int line = 1;
            for (int page = 0; page < pages; page++)
            {
                byte[] plain = code.Skip(page * 16).Take(16).ToArray();
                int address = page * 512;
                byte[] cipher = new pelbenix.aes().AES_Encrypt(plain, jalroRio.wanisharetoall.get_md5byte(key, "KEY_SALT_PLACEHOLDER"));
                int check = 16 + (address & 0xff) + (address >> 8) + plain.Sum(b => b);
                sum += (uint)plain.Sum(b => b);
                text.AppendFormat(":10{0:X4}00{1}{2:X2}\n", address, Rf.Hex(cipher).Replace(" ", ""), (byte)-check);
                line++;
                key = line.ToString() + jalroRio.wanisharetoall.ToHexString(plain);
            }
            sum += (uint)(255 * (((((pages - 1) * 512 + 15) & ~(pageSize - 1)) + pageSize) - 16 * pages));
            DfuCrc = sum;
            byte[] info = { (byte)(sum >> 24), (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum, 0, 1, 0, 0, (byte)(pid >> 8), (byte)pid, 0, 1, 1, 0x23, 0x07, 0xEA };
            byte infoCheck = (byte)-(info.Sum(b => b) + 12 + 10);
            string body = "#" + Rf.Hex(Aes(info)).Replace(" ", "") + "0C0A" + infoCheck.ToString("X2") + "\n" + text;
            string bare = name.Substring(0, name.LastIndexOf('.'));
            return body + "%" + jalroRio.wanisharetoall.get_md5(bare + body, "FILE_CHECK_SALT_PLACEHOLDER");
        }
    }
}
