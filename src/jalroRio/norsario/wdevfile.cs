/*
 * Reads a product's .wdev description file, chosen by product ID, into memory and answers lookups
 * against its text with case-insensitive regular expressions. get_wdevstring must run first: it
 * fills wdevString and sets filevalidFlag, and while that flag is false every other getter returns
 * its default (empty string, 0, all-false flags, null cells or the key itself). Entries are tagged
 * lines such as "@6000 KEY#...;" in which "@enter" stands for a line break, and most readers cut
 * each match at its first semicolon. Display text is resolved by get_languageText, which picks one
 * '#'-separated column by language index, so the Type, @4000, @5000 and @7000 lookups all pass
 * through the @6000 table.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace jalroRio.norsario 
{
    /// <summary>
    /// Holds the state of one loaded file; each new get_wdevstring call replaces the text and the
    /// validity flag for the next product.
    /// </summary>
    class wdevfile
    {
        /// <summary>
        /// Whole file text; it is reset to empty at the start of each load and stays empty when no
        /// file exists.
        /// </summary>
        string wdevString = "";
        /// <summary>
        /// Set only when the text is non-empty and wanisharetoall.check_fileMD5 accepts the file;
        /// every getter checks it first.
        /// </summary>
        bool filevalidFlag = false;
        int Language = 0;
        public bool get_wdevstring(uint PID)
        {
            bool re = false;
            // Clears the low four bits so each block of 16 PIDs shares one file: 74565 (0x12345)
            // becomes 74560 (0x12340), giving folder P00074560 and file P00074560.wdev.
            uint newpid = PID & 0xfffffff0;
            string wdevfilename = wanisharetoall.get_Workingpath() + "\\product\\P" + newpid.ToString().PadLeft(8, '0') + "\\P" + newpid.ToString().PadLeft(8, '0') + ".wdev";
            string productpath = wanisharetoall.get_Workingpath() + "\\product\\P" + newpid.ToString().PadLeft(8, '0');
            // The product folder is created when absent, even though the file inside may still be
            // missing.
            if (!System.IO.Directory.Exists(productpath))
            {
                System.IO.Directory.CreateDirectory(productpath);
            }
            wdevString = "";
            filevalidFlag = false;
            if (System.IO.File.Exists(wdevfilename))
            {
                // Reads with Encoding.Default; the finally block closes the reader even if reading
                // throws.
                System.IO.StreamReader sr = new System.IO.StreamReader(wdevfilename, System.Text.Encoding.Default);
                try
                {
                    wdevString = sr.ReadToEnd();
                }
                finally
                {
                    sr.Close();
                }
            }
            if (wdevString != "")
            {
                // An empty or missing file skips the checksum test and stays invalid.
                if (wanisharetoall.check_fileMD5(wdevfilename))
                {
                    filevalidFlag = true;
                }
            }
            //读取wdev文件的语言数量字段
            if (filevalidFlag)
            {
                // Because . excludes line breaks and + is greedy, the capture runs to the last
                // semicolon on that line.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@0000 Languagenumber=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                string tm = m.Groups[1].Value;
                // When the field is absent, Language keeps its current value.
                if (m.Length > 0)
                {
                    Language = int.Parse(tm);
                }
            }
            //检查wdev中设备固件文件是否存在
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@1000 (.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
                if (m.Count > 0)
                {
                    // wdevfilename is reused here as the product folder path with a trailing
                    // backslash.
                    wdevfilename = wanisharetoall.get_Workingpath() + "\\product\\P" + newpid.ToString().PadLeft(8, '0') + "\\";
                    re = true;
                    for (int i = 0; i < m.Count; i++)
                    {
                        string temps = m[i].Value;
                        temps = temps.Replace("@enter", "\r\n");
                        temps = temps.Replace("@1000 ", "");
                        // The match can reach the last semicolon on its line, so the text is cut
                        // at the first one; "@1000 fw.bin;" leaves "fw.bin".
                        temps = temps.Remove(temps.IndexOf(';'));
                        // Empty names are skipped, a name is trimmed before the check, and the
                        // first missing file ends the loop with false.
                        if (temps != "")
                        {
                            if (!System.IO.File.Exists(wdevfilename + temps.Trim()))
                            {
                                re = false;
                                break;
                            }
                        }
                    }
                }
            }
            return re;
        }

        //根据wdev设备的文本索引和语言序号获取语言文本
        public string get_languageText(string type, int language)
        {
            // Falls back to the key itself when the file is invalid or has no @6000 entry for it.
            string restr = type;
            if (filevalidFlag)
            {
                // type goes into the pattern as written and is matched case-insensitively; only
                // the first matching entry is used.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@6000 " + type + "#(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
                if (m.Count > 0)
                {
                    string tempstr = m[0].Value.Replace("@enter", "\r\n");
                    tempstr = tempstr.Replace("@6000 " + type + "#", "");
                    tempstr = tempstr.Remove(tempstr.IndexOf(';'));
                    // Columns after the key are split on '#' and indexed by language: "@6000
                    // TITLE#Mouse#Souris;" gives "Mouse" for 0 and "Souris" for 1.
                    restr = tempstr.Split('#')[language];
                }
            }
            return restr;
        }

        //获取wdev设备型号
        public string get_deviceType(int language)
        {
            string restr = "";
            if (filevalidFlag)
            {
                // The Type value is a key into the @6000 table, not display text.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"Type=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                string type = m.Groups[1].Value;
                // Indexes at or beyond the declared language count give an empty string.
                if (language < Language)
                {
                    restr = get_languageText(type, language);
                }
            }
            return restr;
        }

        //获取wdev设备传感器名称
        public string get_DeviceSensorName()
        {
            string restr = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"Sensor Name=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                // Returned as written, without translation or @enter expansion; empty when the
                // field is absent.
                restr = m.Groups[1].Value;
            }
            return restr;
        }

        //获取wdev设备型号
        public string get_deviceModel(uint PID)
        {
            string restr = "";
            if (filevalidFlag)
            {
                // Uses the full PID rather than the masked one used for the file path, so IDs
                // sharing a file can have their own lines: PID 74565 looks up "P00074565MODEL=".
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"P" + PID.ToString().PadLeft(8, '0') + "MODEL=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    restr = m.Groups[1].Value;
                }
            }
            return restr;
        }

        //获取wdev设备的键数量
        public int get_deviceKeysNumber()
        {
            int re = 0;
            string temp = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"keysnumber=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    temp = m.Groups[1].Value;
                }
            }
            // Returns 0 when the file is invalid or the field is missing; otherwise the captured
            // text is parsed as a decimal integer.
            if (temp != "")
            {
                re = int.Parse(temp);
            }
            return re;
        }

        //获取wdev设备的mousepage号最大值
        public int get_devicemousepageMaxNumber()
        {
            int re = 0;
            string temp = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"mousepagemaxnumber=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    temp = m.Groups[1].Value;
                }
            }
            // Same rule as the key count: 0 when the file is invalid or the field is absent.
            if (temp != "")
            {
                re = int.Parse(temp);
            }
            return re;
        }

        //获取wdev设备的host号最大值
        public int get_devicehostMaxNumber()
        {
            int re = 0;
            string temp = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"hostmaxnumber=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    temp = m.Groups[1].Value;
                }
            }
            // Same rule as the key count: 0 when the file is invalid or the field is absent.
            if (temp != "")
            {
                re = int.Parse(temp);
            }
            return re;
        }

        //获取wdev设备的滚轮数
        public int get_devicewheelnumber()
        {
            int re = 0;
            string temp = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"wheelnumber=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    temp = m.Groups[1].Value;
                }
            }
            // Same rule as the key count: 0 when the file is invalid or the field is absent.
            if (temp != "")
            {
                re = int.Parse(temp);
            }
            return re;
        }

        //获取wdev设备的传感器数
        public int get_devicesensornumber()
        {
            int re = 0;
            string temp = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"sensornumber=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    temp = m.Groups[1].Value;
                }
            }
            // Same rule as the key count: 0 when the file is invalid or the field is absent.
            if (temp != "")
            {
                re = int.Parse(temp);
            }
            return re;
        }

        //获取wdev设备键盘模式使能数组
        public bool[] get_devicekeyboardmodeenable()
        {
            // The eight flags stay false unless the field has at least eight comma-separated
            // values.
            bool[] re = new bool[8] { false, false, false, false, false, false, false, false };
            string temp = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"keyboardmodeenable=(.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = r.Match(wdevString);
                if (m.Length > 0)
                {
                    temp = m.Groups[1].Value;
                }
            }
            if (temp != "")
            {
                string[] tempstr = temp.Split(',');
                if (tempstr.Length >= 8)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        // Only the exact text "1" counts as enabled: "1,0,1,0,0,0,0,0" sets
                        // indexes 0 and 2, and values past the eighth are ignored.
                        if (tempstr[i] == "1")
                        {
                            re[i] = true;
                        }
                        else
                        {
                            re[i] = false;
                        }
                    }
                }
            }
            return re;
        }

        //获取wdev设备信息数组
        public string[,] get_deviceInfo(int language)
        {
            // With no @4000 entries the caller gets a 1x2 array whose cells are null.
            string[,] restr = new string[1, 2];
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@4000 (.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
                if (m.Count > 0)
                {
                    // One row per @4000 entry in file order; an entry such as "@4000
                    // NAMEKEY#VALUEKEY;" holds two keys, and each is translated through
                    // get_languageText into the row's two cells.
                    restr = new string[m.Count, 2];
                    for (int i = 0; i < m.Count; i++)
                    {
                        string tempstr = m[i].Value.Replace("@enter", "\r\n");
                        tempstr = tempstr.Replace("@4000 ", "");
                        tempstr = tempstr.Remove(tempstr.IndexOf(';'));
                        string[] tempStr1 = tempstr.Split('#');
                        restr[i, 0] = get_languageText(tempStr1[0], language);
                        restr[i, 1] = get_languageText(tempStr1[1], language);
                    }
                }
            }
            return restr;
        }

        //获取设备信息数组的固定项显示内容
        public string get_deviceFixedkey()
        {
            string restr = "";
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@5001 (.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
                if (m.Count > 0)
                {
                    // Unlike the other tagged readers, this keeps @enter as written and does no
                    // translation.
                    restr = m[0].Value.Replace("@5001 ", "");
                    restr = restr.Remove(restr.IndexOf(';'));
                }
            }
            return restr;
        }
        //获取wdev固定设备信息数组
        public string[,] get_deviceFixedInfo(int language)
        {
            // Same layout as get_deviceInfo but read from @5000 entries; the 1x2 null array again
            // means none were found.
            string[,] restr = new string[1, 2];
            if (filevalidFlag)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@5000 (.+);",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
                if (m.Count > 0)
                {
                    restr = new string[m.Count, 2];
                    for (int i = 0; i < m.Count; i++)
                    {
                        string tempstr = m[i].Value.Replace("@enter", "\r\n");
                        tempstr = tempstr.Replace("@5000 ", "");
                        tempstr = tempstr.Remove(tempstr.IndexOf(';'));
                        string[] tempStr1 = tempstr.Split('#');
                        restr[i, 0] = get_languageText(tempStr1[0], language);
                        restr[i, 1] = get_languageText(tempStr1[1], language);
                    }
                }
            }
            return restr;
        }

        //获取wdev固定设备信息数组的操作说明
        public string get_deviceFixedMoreInfo(int index, int language)
        {
            // Index 2 looks up the key "FIXEDNOTE2"; that key comes back unchanged when no such
            // entry exists.
            return get_languageText("FIXEDNOTE" + index.ToString(), language);
        }

        //获取wdev设备的升级说明文字
        public string get_deviceUpdataNote(int language)
        {
            string re = "";
            // The pattern is matched before the validity check, but the result is used only when
            // the file is valid.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@7000 (.+);",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
            if (filevalidFlag && m.Count > 0)
            {
                re = m[0].Value;
                re = re.Replace("@enter", "\r\n");
                re = re.Replace("@7000 ", "");
                re = re.Remove(re.IndexOf(';'));
                // The @7000 value is itself a key, so the note returned is its @6000 column for
                // language.
                re = get_languageText(re, language);
            }
            return re;
        }

        //获取wdev设备的led灯表
        public string get_deviceLedTable()
        {
            string re = "";
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@8000 (.+);",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection m = r.Matches(wdevString);
            if (filevalidFlag && m.Count > 0)
            {
                // Returns the first @8000 entry with @enter turned into line breaks and no
                // translation.
                re = m[0].Value;
                re = re.Replace("@enter", "\r\n");
                re = re.Replace("@8000 ", "");
                re = re.Remove(re.IndexOf(';'));
            }
            return re;
        }
    }
}
