using System;

namespace nRFreadyKeycodePairing
{
    //按键名称表: 语言文本来自 jalroRio.languageTable
    class tableData : jalroRio.languageTable
    {
        //{Windows 键值 KeyValue, HID 键码}; 16,17,18,91,92 为修饰键位
        public string[,] enumKeys_Table = new string[,]{
            {"65","04"},{"66","05"},{"67","06"},{"68","07"},{"69","08"},{"70","09"},{"71","0A"},{"72","0B"},{"73","0C"},{"74","0D"},
            {"75","0E"},{"76","0F"},{"77","10"},{"78","11"},{"79","12"},{"80","13"},{"81","14"},{"82","15"},{"83","16"},{"84","17"},
            {"85","18"},{"86","19"},{"87","1A"},{"88","1B"},{"89","1C"},{"90","1D"},{"49","1E"},{"50","1F"},{"51","20"},{"52","21"},
            {"53","22"},{"54","23"},{"55","24"},{"56","25"},{"57","26"},{"48","27"},{"13","28"},{"27","29"},{"8","2A"},{"9","2B"},
            {"32","2C"},{"189","2D"},{"187","2E"},{"219","2F"},{"221","30"},{"220","31"},{"186","33"},{"222","34"},{"192","35"},{"188","36"},
            {"190","37"},{"191","38"},{"20","39"},{"112","3A"},{"113","3B"},{"114","3C"},{"115","3D"},{"116","3E"},{"117","3F"},{"118","40"},
            {"119","41"},{"120","42"},{"121","43"},{"122","44"},{"123","45"},{"44","46"},{"145","47"},{"19","48"},{"45","49"},{"36","4A"},
            {"33","4B"},{"46","4C"},{"35","4D"},{"34","4E"},{"39","4F"},{"37","50"},{"40","51"},{"38","52"},{"144","53"},{"111","54"},
            {"106","55"},{"109","56"},{"107","57"},{"97","59"},{"98","5A"},{"99","5B"},{"100","5C"},{"101","5D"},{"102","5E"},{"103","5F"},
            {"104","60"},{"105","61"},{"96","62"},{"110","63"},{"226","64"},{"93","65"},{"124","68"},{"125","69"},{"126","6A"},{"127","6B"},
            {"128","6C"},{"129","6D"},{"130","6E"},{"131","6F"},{"132","70"},{"133","71"},{"134","72"},{"135","73"},{"17","01"},{"16","02"},
            {"18","04"},{"91","08"},{"92","80"}
        };

        //HID 键码 0x04-0x38 对应的字符 (文本), 第二行为 Shift
        static readonly string[] keyText = new string[] {
            "abcdefghijklmnopqrstuvwxyz1234567890\n\u001b\b\t -=[]\\#;'`,./",
            "ABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()\n\u001b\b\t _+{}|~:\"~<>?" };
        static readonly string[] modifierNames = new string[] { "Ctrl", "Shift", "Alt", "Win", "Right Ctrl", "Right Shift", "Right Alt", "Right Win" };
        /// <summary>
        /// Converts the flag order Shift, Ctrl, Alt, Win into modifierNames indexes.
        /// </summary>
        static readonly int[] sequenceModifiers = new int[] { 1, 0, 2, 3 };//Shift, Ctrl, Alt, Win
        static readonly string[] mouseNames = new string[] { "Left button", "Right button", "Middle button", "Back button", "Forward button" };
        static readonly string[,] multimediaNames = new string[,]{
            {"006F","Brightness up"},{"0070","Brightness down"},{"00B5","Next track"},{"00B6","Previous track"},{"00B7","Stop"},
            {"00CD","Play/Pause"},{"00E2","Mute"},{"00E9","Volume up"},{"00EA","Volume down"},{"0183","Media player"},
            {"018A","Mail"},{"0192","Calculator"},{"0194","My computer"},{"0221","Search"},{"0223","Home page"},
            {"0224","Back"},{"0225","Forward"},{"0226","Stop loading"},{"0227","Refresh"},{"022A","Favorites"},
            {"022D","Zoom in"},{"022E","Zoom out"},{"0238","Horizontal scroll"}
        };
        /// <summary>
        /// 0x74 entries cover codes up to 0x73 (F24). Null slots fall back to hex in get_keyStr.
        /// </summary>
        static readonly string[] keyNames = new string[0x74];

        static tableData()
        {
            string[] names = new string[] { "Enter", "Esc", "Backspace", "Tab", "Space" };
            for (int i = 0; i <= 0x34; i++)
            {
                // Letters take the Shift row so they show as capitals, while digits and
                // punctuation take the plain row. The 53 characters fill codes 0x04-0x38.
                keyNames[0x04 + i] = (i < 26 ? keyText[1][i] : keyText[0][i]).ToString();
            }
            for (int i = 0; i < names.Length; i++)
            {
                // This must run after the character loop, because it overwrites the control
                // characters at 0x28-0x2C with readable names.
                keyNames[0x28 + i] = names[i];
            }
            names = new string[] { "Caps Lock", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12",
                "Print Screen", "Scroll Lock", "Pause", "Insert", "Home", "Page Up", "Delete", "End", "Page Down",
                "Right", "Left", "Down", "Up", "Num Lock", "Num /", "Num *", "Num -", "Num +", "Num Enter" };
            for (int i = 0; i < names.Length; i++)
            {
                keyNames[0x39 + i] = names[i];
            }
            for (int i = 0; i < 10; i++)
            {
                // Keypad codes run 1 to 9 and then 0, so (i+1)%10 gives 0x59 "Num 1" through 0x62
                // "Num 0".
                keyNames[0x59 + i] = "Num " + ((i + 1) % 10).ToString();
            }
            keyNames[0x63] = "Num .";
            keyNames[0x64] = "\\";
            keyNames[0x65] = "Menu";
            for (int i = 0; i < 12; i++)
            {
                keyNames[0x68 + i] = "F" + (13 + i).ToString();
            }
        }

        //type 1 键盘 (高字节修饰键位, 低字节键码), 2 鼠标按键, 4 多媒体键; 无名称的键码显示为十六进制
        public string get_keyStr(int language, int os, int type, ushort code)
        {
            string str = "";
            // Code 0 gives "" for every type.
            if (code == 0)
            {
                return str;
            }
            switch (type)
            {
                case 1:
                    // High-byte bits follow modifierNames order: bit0 Ctrl, bit1 Shift, bit2 Alt,
                    // bit3 Win, bits 4-7 Right. Every name gets a trailing "+". For example,
                    // 0x0304 gives "Ctrl+Shift+A".
                    for (int i = 0; i < 8; i++)
                    {
                        if (((code >> 8) & (1 << i)) != 0)
                        {
                            str += modifierNames[i] + "+";
                        }
                    }
                    int key = code & 0xff;
                    if (key > 0)
                    {
                        str += (key < keyNames.Length && keyNames[key] != null) ? keyNames[key] : key.ToString("X2");
                    }
                    return str;
                case 2:
                    for (int i = 0; i < mouseNames.Length; i++)
                    {
                        if ((code & (1 << i)) != 0)
                        {
                            str += (str == "" ? "" : "+") + mouseNames[i];
                        }
                    }
                    // Any set bit above the five named buttons makes the whole code show as four
                    // hex digits.
                    return (code >> mouseNames.Length) == 0 ? str : code.ToString("X4");
                case 4:
                    // Length of a 2D array counts every cell, so /2 gives the row count. Keys must
                    // stay uppercase X4 to match.
                    for (int i = 0; i < multimediaNames.Length / 2; i++)
                    {
                        if (multimediaNames[i, 0] == code.ToString("X4"))
                        {
                            return multimediaNames[i, 1];
                        }
                    }
                    break;
            }
            return code.ToString("X4");
        }

        public string get_keysSpecialkey(int language, int os, byte[] record)
        {
            return get_specialkeyText(language, os, record, " -> ");
        }

        //网页以 "\n\n" 分隔步骤 (waniweb 显示为 "->")
        public string get_webkeysSpecialkey(int language, int os, byte[] record)
        {
            return get_specialkeyText(language, os, record, "\n\n");
        }

        //128字节特殊键: [0]类型, 格式同 waniweb.webget_newSpeckeyCode 与 buttonsave_Click
        string get_specialkeyText(int language, int os, byte[] record, string step)
        {
            string str = "";
            int count;
            switch (record[0])
            {
                case 1://组合键
                    // The modifier is at [1] and the keys at [3]-[8]. [2] is not read.
                    return get_combinationStr(language, os, record[1], record, 3, 6);
                case 2://组合键 + 时间
                    // Steps are 8 bytes each from index 5. The modifier is at +2 and six keys
                    // follow at +3, and a partial step at the end is ignored.
                    for (int i = 5; i + 8 <= record.Length; i += 8)
                    {
                        str = add_step(str, get_combinationStr(language, os, record[i + 2], record, i + 3, 6), step);
                    }
                    // The single time in bytes 3-4 is appended after all steps.
                    return add_step(str, get_timeStr(record[3] | (record[4] << 8)), step);
                case 3://定时序列: 时间(2), 修饰键, 6个键
                case 4://录制的宏: 时间(2), 修饰键, 键
                    int size = record[0] == 3 ? 9 : 4;
                    // record[1] counts the two header bytes. For example, record[1]=20 with size 9
                    // gives 2 steps. Each step is time(2), modifier, then size-3 keys.
                    count = (record[1] - 2) / size;
                    for (int i = 0; i < count && 4 + i * size + size <= record.Length; i++)
                    {
                        int index = 4 + i * size;
                        str = add_step(str, get_timeStr(record[index] | (record[index + 1] << 8)), step);
                        str = add_step(str, get_combinationStr(language, os, record[index + 2], record, index + 3, size - 3), step);
                    }
                    return str;
                case 5://文本
                case 6:
                    for (int i = 6; i < record[1] + 2 && i < record.Length; i++)
                    {
                        // Bit 7 selects the Shift row, and the low 7 bits are a HID code offset by
                        // 0x04. For example, 0x84 gives row 1, index 0, which is "A". Codes
                        // outside 0x04-0x38 are skipped.
                        int index = (record[i] & 0x7f) - 4;
                        if (index >= 0 && index < keyText[0].Length)
                        {
                            str += keyText[record[i] >> 7][index];
                        }
                    }
                    return str;
                case 7://鼠标按键, Shift, Ctrl, Alt, Win, 时间
                    str = get_keyStr(language, os, 4, record[2]);
                    // Each step is 7 bytes: button, four flags, time(2).
                    count = (record[1] - 1) / 7;
                    for (int i = 0; i < count && 3 + i * 7 + 7 <= record.Length; i++)
                    {
                        int index = 3 + i * 7;
                        string keys = get_keyStr(language, os, 2, record[index]);
                        // Flags 1-4 map through sequenceModifiers to Shift, Ctrl, Alt, Win.
                        for (int j = 1; j <= 4; j++)
                        {
                            if (record[index + j] != 0)
                            {
                                keys += (keys == "" ? "" : "+") + modifierNames[sequenceModifiers[j - 1]];
                            }
                        }
                        str = add_step(str, keys, step);
                        // This time is read high byte first, unlike cases 2-4, which read low byte
                        // first.
                        str = add_step(str, get_timeStr((record[index + 5] << 8) | record[index + 6]), step);
                    }
                    return str;
            }
            return str;
        }

        string get_combinationStr(int language, int os, byte modifier, byte[] record, int start, int count)
        {
            // The modifier goes into the high byte with key 0, so only modifier names come back. A
            // zero modifier gives "".
            string str = get_keyStr(language, os, 1, (ushort)(modifier << 8));
            string keys = "";
            for (int i = start; i < start + count && i < record.Length; i++)
            {
                if (record[i] != 0)
                {
                    keys += (keys == "" ? "" : "+") + get_keyStr(language, os, 1, record[i]);
                }
            }
            // With no keys, only the modifier list remains and its trailing "+" is trimmed. With
            // keys, str already ends in "+".
            return keys == "" ? str.TrimEnd('+') : str + keys;
        }

        string get_timeStr(int time)
        {
            // Zero gives "", which add_step then drops.
            return time > 0 ? time.ToString() + " ms" : "";
        }

        string add_step(string str, string text, string step)
        {
            if (text == "")
            {
                return str;
            }
            // Empty text adds nothing, so zero times and empty combinations never leave doubled
            // separators.
            return str == "" ? text : str + step + text;
        }
    }
}
