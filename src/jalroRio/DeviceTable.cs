using System;

namespace jalroRio
{
    class DeviceTable
    {
        //固件版本 h.w.f: 两位十六进制, 一位, 一位 (同升级文件名)
        public static string get_devicefirmwareVersionl(ushort FWVersion)
        {
            // Example: 0x1A23 gives "1A.2.3"; the high byte is not padded, so 0x0512 gives
            // "5.1.2".
            return ((FWVersion >> 8) & 0xff).ToString("X") + "." + ((FWVersion >> 4) & 0xf).ToString("X") + "." + (FWVersion & 0xf).ToString("X");
        }

        //每个鼠标页的键数量，来自产品的 .wdev 文件
        public static int get_devicekeysNumber(uint PID)
        {
            jalroRio.norsario.wdevfile wdev = new jalroRio.norsario.wdevfile();
            wdev.get_wdevstring(PID);
            return wdev.get_deviceKeysNumber();
        }
    }
}
