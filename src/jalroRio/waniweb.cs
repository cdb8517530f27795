/*
 * Builds JavaScript calls of the form app_callback('...') and runs them in a WebKitBrowser, so the
 * page receives each event as one string of '#'-separated codes followed by fields. Text fields go
 * through jsEscape first; integers are inserted in decimal. Two static counters set by webbarinit
 * back both stepping progress methods, so only one counted run is tracked at a time, and
 * webbarinit must come first. webget_newSpeckeyCode touches no browser: it turns a key number, a
 * type and a text key description into a 131-byte buffer whose layout depends on the type.
 */
using System;
using System.Text;
using WebKit;

namespace jalroRio
{
    class waniweb
    {
        /// <summary>
        /// Step count that equals 100 percent; it is set only by webbarinit and used as a divisor
        /// by both performStep methods, so it must be nonzero before they run.
        /// </summary>
        static int barmaxvalue;
        /// <summary>
        /// Steps taken since webbarinit, shared by the find bar and the device bar.
        /// </summary>
        static int currentbarvalue;

        public static void websetdefaultTitle(WebKitBrowser browser){
            //set title.
            String scripttext = "set_defaulttitle()";
            // The string the script returns is discarded; these methods only push events to the
            // page.
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webgetcurrentPage(WebKitBrowser browser)
        {
            //call back current Page.
            String scripttext = "app_callback('0#10000')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext); 
        }

        public static void webStartfinddevice(WebKitBrowser browser, int language)
        {
            // language goes out as its decimal value after "1#".
            String scripttext = "app_callback('1#" + language + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webSendusbname(WebKitBrowser browser, String name, String version, String sn, UInt32 pid)
        {
            sn = "none";
            // The serial field is always "none" whatever sn held; pid is sent in decimal.
            String scripttext = "app_callback('2#1#" + jsEscape(name) + "#" + jsEscape(version) + "#" + jsEscape(sn) + "#" + pid + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webSenddeviceinfo(WebKitBrowser browser, String info)
        {
            // info is sent as a single escaped field after "2#11#".
            String scripttext = "app_callback('2#11#" + jsEscape(info) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webAddnewfindDevice(WebKitBrowser browser, int index, string PID, string FWVersion, string fdname, byte battery, byte[] address)
        {
            // Inside the one field after "2#2#" the values are ';'-separated. The last character
            // of fdname is dropped, so fdname needs at least one character or Substring throws.
            // address is sent as the hex string from wanisharetoall.ToHexString.
            String scripttext = "app_callback('2#2#" + index.ToString() + ";" + jsEscape(PID) + ";" + jsEscape(FWVersion) + ";" + jsEscape(fdname.Substring(0, fdname.Length - 1)) + ";" + battery.ToString() + ";" + jsEscape(wanisharetoall.ToHexString(address)) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webbarinit(int maxvalue)
        {
            // Resets the shared counter; call this before a run of performStep calls on either
            // bar.
            barmaxvalue = maxvalue;
            currentbarvalue = 0;
        }

        public static void web_findbar_performStep(WebKitBrowser browser)
        {
            // Advances the shared counter and sends the integer percentage only when it changes.
            // Example with barmaxvalue 200: going from 0 to 1 gives 0 both times, so nothing is
            // sent; going from 1 to 2 gives 0 then 1, so "2#6#1" goes out. Steps beyond
            // barmaxvalue push the value above 100, since nothing clamps it.
            int nowper =currentbarvalue*100/barmaxvalue;
            currentbarvalue++;
            if (nowper != currentbarvalue * 100 / barmaxvalue)
            {
                nowper = currentbarvalue * 100 / barmaxvalue;
                String scripttext = "app_callback('2#6#" + nowper + "')";
                browser.StringByEvaluatingJavaScriptFromString(scripttext);
            }
        }

        public static void web_findbar_setPer(WebKitBrowser browser, int per)
        {
            // Sends a given percentage directly and leaves the shared counter untouched.
            String scripttext = "app_callback('2#6#" + per + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webopen_devicepage(WebKitBrowser browser,uint PID)
        {
            // Clears the lowest four bits, then sends the value in decimal, padded to eight
            // digits, after a 'P'. Example: PID 0x1234 (4660) becomes 0x1230 and is sent as
            // "P00004656"; values over eight digits are not shortened.
            uint newPID =PID & 0xFFFFFFF0;
            String scripttext = "app_callback('2#8#P" + newPID.ToString().PadLeft(8, '0') + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void websend_currentDeviceinfo(WebKitBrowser browser,int device, int os, int cfg,int mousepage,string hosttype,byte batvaule,string fwversion,string sn,string modedata)
        {
            sn = "none";
            // sn is replaced by "none" here too; the nine fields follow in this fixed order after
            // "5#3#".
            String scripttext = "app_callback('5#3#" + device + "#" + os + "#" + cfg + "#" + mousepage + "#" + jsEscape(hosttype) + "#" + batvaule + "#" + jsEscape(fwversion) + "#" + jsEscape(sn) + "#"+jsEscape(modedata)+"')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void websend_keyinfo(WebKitBrowser browser,string keycode1,string keycodefn1,string keycodefn2)
        {
            String scripttext = "app_callback('5#6#" + jsEscape(keycode1) + "#" + jsEscape(keycodefn1) + "#" + jsEscape(keycodefn2) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webbar_devicebar_performStep(WebKitBrowser browser)
        {
            // Same stepping rule and same shared counter as web_findbar_performStep, but the
            // change is reported under "5#11#1#".
            int nowper = currentbarvalue * 100 / barmaxvalue;
            currentbarvalue++;
            if (nowper != currentbarvalue * 100 / barmaxvalue)
            {
                nowper = currentbarvalue * 100 / barmaxvalue;
                String scripttext = "app_callback('5#11#1#" + nowper + "')";
                browser.StringByEvaluatingJavaScriptFromString(scripttext);
            }
                
        }

        public static void webbar_devicebar_setPer(WebKitBrowser browser, int per)
        {
            String scripttext = "app_callback('5#11#1#" + per + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void websend_finishUpdateData(WebKitBrowser browser)
        {
            String scripttext = "app_callback('5#11#2#')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webadd_listspecial(WebKitBrowser browser, int index, String keytype, String info)
        {
            // Sub-code 1 under "5#14#" adds a list entry; webadd_updatespecial sends sub-code 2
            // for the same index.
            String scripttext = "app_callback('5#14#1#" + index + "#" + jsEscape(keytype) + "#" + jsEscape(info) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webadd_updatespecial(WebKitBrowser browser, int index, String keytype, String info)
        {
            // Strips leading and trailing newlines, then turns each inner double newline into "->"
            // so multi-line text arrives on one line. Example: "\nA\n\nB\n" becomes "A->B"; a
            // remaining single newline is escaped by jsEscape.
            info = info.Trim('\n');
            info = info.Trim('\n');
            String scripttext = "app_callback('5#14#2#" + index + "#" + jsEscape(keytype) + "#" + jsEscape(info.Replace("\n\n", "->")) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        /// <summary>
        /// Returns a new 131-byte buffer. Bytes 0-3 are a header: a fixed value, keyindex minus
        /// one, zero, then type. The rest depends on type, and any byte not written stays zero.
        /// keyindex and type must parse as bytes, or Byte.Parse throws. A type not handled below
        /// leaves only the header. In key lists, hex tokens are space-separated: a token above 0xFF
        /// adds its high byte as OR'd flags, and a token up to 0xFF is stored as a key byte.
        /// </summary>
        public static byte[] webget_newSpeckeyCode(String keyindex, String type, String keycode)
        {
            byte[] defbytes = new byte[131];
            string[] keycodearrayfn;
            // Character lookup used by types 5 and 6: column 0 holds one character and column 1
            // its byte as two hex digits; characters missing from the table produce no byte.
            string[,] keyncodeTable = new string[,] {{"a","04"},{"b","05"},{"c","06"},{"d","07"},{"e","08"},{"f","09"},{"g","0A"},{"h","0B"},{"i","0C"},{"j","0D"},{"k","0E"},{"l","0F"},{"m","10"},{"n","11"},{"o","12"},{"p","13"},{"q","14"},
        {"r","15"},{"s","16"},{"t","17"},{"u","18"},{"v","19"},{"w","1A"},{"x","1B"},{"y","1C"},{"z","1D"},
        {"A","84"},{"B","85"},{"C","86"},{"D","87"},{"E","88"},{"F","89"},{"G","8A"},{"H","8B"},{"I","8C"},{"J","8D"},{"K","8E"},{"L","8F"},{"M","90"},{"N","91"},{"O","92"},{"P","93"},{"Q","94"},
        {"R","95"},{"S","96"},{"T","97"},{"U","98"},{"V","99"},{"W","9A"},{"X","9B"},{"Y","9C"},{"Z","9D"},
        {"1","1E"},{"!","9E"},{"2","1F"},{"@","9F"},{"3","20"},{"#","A0"},{"4","21"},{"$","A1"},{"5","22"},{"%","A2"},{"6","23"},{"^","A3"},{"7","24"},{"&","A4"},{"8","25"},{"*","A5"},
        {"9","26"},{"(","A6"},{"0","27"},{")","A7"},
        {" ","2C"},{"-","2D"},{"_","AD"},{"=","2E"},{"+","AE"},{"[","2F"},{"{","AF"},{"]","30"},{"}","B0"},{"\\","31"},
        {"|","B1"},{";","33"},{":","B3"},{"'","34"},{"\"","B4"},{"`","35"},{"~","B5"},{",","36"},{"<","B6"},{".","37"},{">","B7"},
        {"/","38"},{"?","B8"},{"\n","28"},{"\t","2B"}
        };
            // Previous character, which types 5 and 6 use to spot a repeat.
            String lastch = ""; 

            int bindex = 0;
            defbytes[0] = 0x03; //256point
	        defbytes[1]= (byte)(Byte.Parse(keyindex)-1); //button key
	        defbytes[2]=0x00; //default 0;
	        defbytes[3]= Byte.Parse(type);

            switch (Byte.Parse(type))
            {
                case 1:
                    defbytes[4] = 0x00; //Function Low
                    defbytes[5] = 0x00; //Function Mid
                    defbytes[6] = 0x00; //BTN 6-11 is empty
                    defbytes[7] = 0x00;
                    defbytes[8] = 0x00;
                    defbytes[9] = 0x00;
                    defbytes[10] = 0x00;
                    defbytes[11] = 0x00;

                    bindex = 0;

                    
                    // Up to six key bytes go to bytes 6-11 and further keys are dropped, while
                    // high bytes keep being OR'd into byte 4. An empty token, such as from a
                    // double space, ends parsing. Example: "102 04" sets byte 4 to 0x01 and byte 6
                    // to 0x04.
                    if (keycode != "")
                    {
                        bindex = 0;
                        string[] tempkeycodearray = keycode.Split(' ');
                        for (int i = 0; i < tempkeycodearray.Length; i++)
                        {
                            if (tempkeycodearray[i] == "")
                            {
                                break;
                            }
                            UInt16 newkeycode = UInt16.Parse(tempkeycodearray[i], System.Globalization.NumberStyles.HexNumber);
                            if (newkeycode > 0xff)
                            {
                                defbytes[4] |= (byte)((newkeycode >> 8) & 0xff);
                            }
                            else
                            {
                                if (bindex >= 6)
                                {
                                    break;
                                }
                                else
                                {
                                    defbytes[6 + bindex] = (byte)(newkeycode & 0xff);
                                    bindex++;
                                }
                            }
                        }
                    }
                    break;
                case 2:
                    // keycode reads as "keys;timer;keys;timer...": even entries are key lists and
                    // odd entries are decimal timers. Line n uses a block starting at 8+8n, with
                    // its OR'd high byte at block+2 and up to six keys from block+3. An empty key
                    // entry ends the loop.
                    keycodearrayfn = keycode.Split(';'); //function key
                    for (int i = 0; i < keycodearrayfn.Length; i += 2)
                    {
                        int linenum = i / 2;
                        bindex = (8 + linenum * 8);
                        if (keycodearrayfn[i] == "")
                        {
                            break;
                        }
                        string[] tempkeycodearray = keycodearrayfn[i].Split(' ');
                        int keycodeindex = 0;
                        for (int j = 0; j < tempkeycodearray.Length; j++)
                        {
                            if (tempkeycodearray[j] == "")
                            {
                                break;
                            }
                            UInt16 newkeycode = UInt16.Parse(tempkeycodearray[j], System.Globalization.NumberStyles.HexNumber);
                            if (newkeycode > 0xff)
                            {
                                defbytes[bindex + 2] |= (byte)((newkeycode >> 8) & 0xff);
                            }
                            else
                            {
                                if (keycodeindex >= 6)
                                {
                                    break;
                                }
                                else
                                {
                                    defbytes[bindex + 3 + keycodeindex] = (byte)(newkeycode & 0xff);
                                    keycodeindex++;
                                }
                            }
                        }
                        // Each non-empty timer is written low byte first to bytes 6-7, with byte 5
                        // cleared and byte 4 set to 100. A later timer overwrites an earlier one,
                        // so only the last remains. Example: 500 gives byte 6 = 0xF4 and byte 7 =
                        // 0x01; a value over 65535 makes UInt16.Parse throw.
                        if (i < keycodearrayfn.Length - 1 && keycodearrayfn[i + 1] != "")
                        {
                            UInt16 temptimer = UInt16.Parse(keycodearrayfn[i + 1]);
                            defbytes[7] = (byte)((temptimer >> 8) & 0xff);
                            defbytes[6] = (byte)(temptimer & 0xff);
                            defbytes[5] = 0x00;
                            defbytes[4] = 100;
                         }
                    }

                    break;
                case 3:
                    // Type 3 uses 9-byte blocks from byte 7. A key list fills block+2 (OR'd high
                    // bytes) and block+3 onward. A following timer goes low byte first into the
                    // first two bytes of the next block, which the next key list then shares.
                    // keylength starts at 2 and grows by 9 per block. nostr records that a timer
                    // already counted the shared block, so the next key list does not count it
                    // again.
                    bool nostr=false;
                    keycodearrayfn = keycode.Split(';'); //function key
                    int keylength = 2;//keylength+allkeyLength.
                    for (int i = 0; i < keycodearrayfn.Length; i += 2)
                    {
                        int linenum = i / 2;
                        bindex = (7 + linenum * 9);
                        if (keycodearrayfn[i] == "")
                        {
                            break;
                        }
                        else
                        {
                            if (!nostr)
                            {
                                keylength +=9;
                            }
                           nostr = false;
                        }

                        string[] tempkeycodearray = keycodearrayfn[i].Split(' ');
                        int keycodeindex = 0;
                        for (int j = 0; j < tempkeycodearray.Length; j++)
                        {
                            if (tempkeycodearray[j] == "")
                            {
                                break;
                            }
                            UInt16 newkeycode = UInt16.Parse(tempkeycodearray[j], System.Globalization.NumberStyles.HexNumber);
                            if (newkeycode > 0xff)
                            {
                                defbytes[bindex + 2] |= (byte)((newkeycode >> 8) & 0xff);
                            }
                            else
                            {
                                if (keycodeindex >= 6)
                                {
                                    break;
                                }
                                else
                                {
                                    defbytes[bindex + 3 + keycodeindex] = (byte)(newkeycode & 0xff);
                                    keycodeindex++;
                                }
                            }
                        }
                        // Example "102 04;50;05": the first list sets keylength to 11, byte 9 to
                        // 0x01 and byte 10 to 0x04. Timer 50 raises keylength to 20 and writes
                        // byte 16 = 50 and byte 17 = 0. List "05" reuses block 16 and sets byte 19
                        // = 0x05, so byte 4 ends as 20.
                        if (i < keycodearrayfn.Length - 1 && keycodearrayfn[i + 1] != "")
                        {
                             keylength += 9;
                             nostr=true;
                             linenum++;
                             bindex = (7 + linenum * 9);
                             UInt16 temptimer = UInt16.Parse(keycodearrayfn[i + 1]);
                             defbytes[bindex+1] = (byte)((temptimer >> 8) & 0xff);
                             defbytes[bindex] = (byte)(temptimer & 0xff);
                         }
                    }
                    // With no key list read, keylength stays 2 and byte 4 stays 0.
                    if (keylength > 2)
                    {
                        defbytes[4] = (byte)keylength;
                    }
                    break;
                case 5:
                    defbytes[5] = 0x2C;//default x point;
                    defbytes[6] = 0x01;
                    defbytes[7] = 0x2C;//default y point;
                    defbytes[8] = 0x01;

                    // Text codes start at byte 9, after the four fixed bytes.
                    bindex = 9;
                    lastch = "";
                    byte newWritelen = 0;
                    for (int i = 0; i < keycode.Length; i++)
                    {
                        string tempstr = keycode.Substring(i, 1);
                        // A character equal to the one before gets a 0x00 written ahead of its own
                        // code. Example "aab": the code for a, then 0x00, a, b, and the closing
                        // 0x28 make 5 bytes, so byte 4 becomes 9.
                        if(tempstr!="" && tempstr==lastch){
                            defbytes[(bindex +newWritelen)] = 0x00;
                            newWritelen++;
                        }
                        lastch = tempstr;
                        // Length of a two-dimensional array counts every cell, so Length / 2 is
                        // the number of rows.
                        for (int j = 0; j < keyncodeTable.Length / 2; j++)
                        {
                            if(tempstr==keyncodeTable[j,0])
                            {
                                defbytes[(bindex +newWritelen)] = Byte.Parse(keyncodeTable[j, 1], System.Globalization.NumberStyles.HexNumber);
                                newWritelen++;
                                break;
                            }
                        }
                    }
                    // The closing 0x28 is always added and counted; byte 4 holds the written count
                    // plus 4. More than 121 bytes of codes and zeros run past index 130 and throw
                    // IndexOutOfRangeException.
                    defbytes[bindex + newWritelen] = 0x28;
                    newWritelen++;
                    defbytes[4] = (byte)(newWritelen + 4);
                    break;

                case 6:
                    // Same text encoding as type 5 from byte 9, but bytes 5-8 stay zero and no
                    // closing byte is added, so "aab" yields 4 bytes and byte 4 = 8. More than 122
                    // output bytes throw.
                    lastch = "";
                    byte newWritelen6 =0;
                    for (int i = 0; i < keycode.Length; i++)
                    {
                        string tempstr = keycode.Substring(i, 1);
                        if (tempstr != "" && tempstr==lastch)
                        {
                            defbytes[(9+newWritelen6)] = 0x00;
                            newWritelen6++;
                        }
                        lastch = tempstr;
                        for (int j = 0; j < keyncodeTable.Length / 2; j++)
                        {
                            if(tempstr==keyncodeTable[j,0])
                            {
                                defbytes[(9+newWritelen6)] = Byte.Parse(keyncodeTable[j, 1], System.Globalization.NumberStyles.HexNumber);
                                newWritelen6++;
                                break;
                            }
                        }
                    }
                    defbytes[4] = (byte)(newWritelen6 + 4);
                    break;
                case 7:
                    // Type 7 uses 7-byte blocks from byte 6, one per key list. The top four bits
                    // of each token choose the slot: key bytes are OR'd into slot 0 and the next
                    // four kinds fill slots 1-4. Kind 0x5000 writes byte 5, outside any block, and
                    // other kinds are ignored.
                    string[] keycodearray = keycode.Split(';'); //function key
                    int tmplength = 1;
                    for (int i = 0; i < keycodearray.Length; i += 2)
                    {
                        int linenum = i / 2;
                        bindex = (6 + linenum * 7);
                        defbytes[bindex + 0] = 0x00;
                        defbytes[bindex + 1] = 0x00;
                        defbytes[bindex + 2] = 0x00;
                        defbytes[bindex + 3] = 0x00;
                        defbytes[bindex + 4] = 0x00;
                        defbytes[bindex + 5] = 0x00;
                        defbytes[bindex + 6] = 0x00;

                        if (keycodearray[i] != "")
                        {
                            string[] tempkeycodearray = keycodearray[i].Split(' ');
                            for (int j = 0; j < tempkeycodearray.Length; j++)
                            {
                                if (tempkeycodearray[j] == "")
                                {
                                    break;
                                }
                                UInt16 newkeycode = UInt16.Parse(tempkeycodearray[j], System.Globalization.NumberStyles.HexNumber);
                                UInt16 kindflag = (UInt16)(newkeycode & 0xF000);
                                byte assignkey = (byte)(newkeycode & 0xff);

                                if (kindflag == 0x0000)//KEY
                                {
                                    defbytes[bindex + 0] |= assignkey;
                                }
                                else if (kindflag == 0x1000)//SHIFT
                                {
                                    defbytes[bindex + 1] = assignkey;
                                }
                                else if (kindflag == 0x2000)//CTRL
                                {
                                    defbytes[bindex + 2] = assignkey;
                                }
                                else if (kindflag == 0x3000)//ALT
                                {
                                    defbytes[bindex + 3] = assignkey;
                                }
                                else if (kindflag == 0x4000)//GUI
                                {
                                    defbytes[bindex + 4] = assignkey;
                                }
                                else if (kindflag == 0x5000)//MEDIMA
                                {
                                    defbytes[5] = assignkey;
                                }
                            }
                        }
                        // Every block processed adds 7, even one with an empty key list; the loop
                        // goes on only while a non-empty timer follows.
                        tmplength += 7;
                        if (i >= (keycodearray.Length - 1) || keycodearray[i + 1] == "")
                        {
                            break;
                        }
                        else
                        {
                          
                            // Unlike types 2 and 3, this timer is stored high byte first, at
                            // block+5 and block+6. Example "04;100;1004": byte 6 = 0x04, byte 11 =
                            // 0, byte 12 = 100, then byte 14 = 0x04 in block 13, and byte 4 = 15.
                            UInt16 temptimer = UInt16.Parse(keycodearray[i + 1]);
                            defbytes[bindex + 5] =(byte)((temptimer >> 8) & 0xff);
                            defbytes[bindex + 6] = (byte)(temptimer & 0xff);
                        }
                    }
                    if (tmplength > 1)
                    {
                        defbytes[4] = (byte)tmplength;
                    }
                    break;

                case 200:
                    defbytes[4] = 0x00; //Function Low
                    defbytes[5] = 0x00;
                    defbytes[6] = 0x00;
                    defbytes[7] = 0x00;
                    defbytes[8] = 0x00;
                    defbytes[9] = 0x00;
                    defbytes[10] = 0x00;
                    defbytes[11] = 0x00;
                    defbytes[12] = 0x00;
                    defbytes[13] = 0x00;
                    defbytes[14] = 0x00;
                    defbytes[15] = 0x00;
                    defbytes[16] = 0x00;
                    defbytes[17] = 0x00;
                    defbytes[18] = 0x00;
                    defbytes[19] = 0x00;
                    defbytes[20] = 0x00;
                    defbytes[21] = 0x00;
                    defbytes[22] = 0x00;
                    defbytes[23] = 0x00;

                    bindex = 0;

                    
                    // Type 200 ORs high bytes into byte 4 and stores up to 18 key bytes in bytes
                    // 5-22; extra keys are dropped and an empty token ends parsing.
                    if (keycode != "")
                    {
                        bindex = 0;
                        string[] tempkeycodearray = keycode.Split(' ');
                        for (int i = 0; i < tempkeycodearray.Length; i++)
                        {
                            if (tempkeycodearray[i] == "")
                            {
                                break;
                            }
                            UInt16 newkeycode = UInt16.Parse(tempkeycodearray[i], System.Globalization.NumberStyles.HexNumber);
                            if (newkeycode > 0xff)
                            {
                                defbytes[4] |= (byte)((newkeycode >> 8) & 0xff);
                            }
                            else
                            {
                                if (bindex >= 18)
                                {
                                    break;
                                }
                                else
                                {
                                    defbytes[5 + bindex] = (byte)(newkeycode & 0xff);
                                    bindex++;
                                }
                            }
                        }
                    }
                    break;

                default:
                    break;
            }


            
            return defbytes;
        }

        public static void web_sendSavedata(WebKitBrowser browser)
        {
            String scripttext = "app_callback('5#16#1')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_sendCancelmsg(WebKitBrowser browser,int cancelindex)
        {
            // cancelindex is sent in decimal as the only field.
            String scripttext = "app_callback('5#20#" + cancelindex+ "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_startDeviceOTA(WebKitBrowser browser,String version)
        {
            // Sub-codes under "5#21#": 1 from this method, 2 from web_DeviceOTAfileError, 3 from
            // web_deviceUpdatetooltrip, 4 from web_deviceUpdatefinish, 5 from
            // web_deviceUpdateFaile. The "2#9#" methods below use the same numbering.
            String scripttext = "app_callback('5#21#1#"+jsEscape(version)+"')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_DeviceOTAfileError(WebKitBrowser browser)
        {
            string scripttext = "app_callback('5#21#2')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_deviceUpdatefinish(WebKitBrowser browser, String newversion)
        {
            string scripttext = "app_callback('5#21#4#" + jsEscape(newversion) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_deviceUpdateFaile(WebKitBrowser browser)
        {
            string scripttext = "app_callback('5#21#5')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_deviceUpdatetooltrip(WebKitBrowser browser, int type)
        {
            // type is sent in decimal, unescaped because it is an int.
            string scripttext = "app_callback('5#21#3#" + type + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_startusbOTA(WebKitBrowser browser, String version)
        {
            // Start message for the "2#9#" group, carrying the escaped version.
            string scripttext = "app_callback('2#9#1#" + jsEscape(version) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_usbOTAfileError(WebKitBrowser browser)
        {
            string scripttext = "app_callback('2#9#2')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_usbUpdatefinish(WebKitBrowser browser, String newversion)
        {
            string scripttext = "app_callback('2#9#4#" + jsEscape(newversion) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_usbUpdateFail(WebKitBrowser browser)
        {
            string scripttext = "app_callback('2#9#5')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_usbUpdatetooltrip(WebKitBrowser browser, int type)
        {
            string scripttext = "app_callback('2#9#3#" + type + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_addcfgfileintoList(WebKitBrowser browser,int index,String name)
        {
            // Entries under "5#19#": 1 adds and 2 updates the entry at index with a new name, 3
            // carries a message type, and 4 has no fields.
            String scripttext = "app_callback('5#19#1#" + index + "#" + jsEscape(name) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_updatecfgfileinList(WebKitBrowser browser, int index, String name)
        {
            String scripttext = "app_callback('5#19#2#" + index + "#" + jsEscape(name) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_cfgfilemsgBox(WebKitBrowser browser, int msgtype)
        {
            String scripttext = "app_callback('5#19#3#" + msgtype + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_showcfgloadingbar(WebKitBrowser browser)
        {
            string scripttext = "app_callback('5#19#4')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_listDeviceState(WebKitBrowser browser,string devicestate)
        {
            // devicestate is escaped and sent as one field; "5#27#2#" and "5#28#2#" below follow
            // the same pattern for wheel and DPI strings.
            String scripttext = "app_callback('5#24#2#" + jsEscape(devicestate) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_listWheelData(WebKitBrowser browser,string wheelcode)
        {
            String scripttext = "app_callback('5#27#2#" + jsEscape(wheelcode) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void webadd_listspecialWheel(WebKitBrowser browser, int index, String info)
        {
            // Sub-code 5 under "5#27#" adds an indexed wheel entry; "5#28#5#" does the same for
            // the flash DPI table.
            String scripttext = "app_callback('5#27#5#" + index + "#" + jsEscape(info) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_listDPIData(WebKitBrowser browser, string dpicode)
        {
            String scripttext = "app_callback('5#28#2#" + jsEscape(dpicode) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_listDPIpageData(WebKitBrowser browser,string mouseindex,string mousepage,ref byte[] dpitable)
        {
             // Each mouseindex spans 512 bytes and each mousepage 64 within it. Example:
             // mouseindex "1", page "2" reads bytes 640-703. dpitable must reach that far, or
             // Array.Copy throws; non-numeric indexes make int.Parse throw.
             int biaddress = 512 * int.Parse(mouseindex) + int.Parse(mousepage) * 64;
                String tempstr="";
                for(int i=0;i<8;i++){
                    byte[] tempbytes = new byte[8];
                    Array.Copy(dpitable, biaddress + i * 8, tempbytes, 0, 8);
                    // Eight 8-byte rows are hex-encoded and each is followed by ';'.
                    tempstr += wanisharetoall.ToHexString(tempbytes)+";";
                }
                // Drops the final ';', so the page receives exactly eight ';'-separated groups.
                tempstr = tempstr.Substring(0, tempstr.Length - 1);
                string scripttext = "app_callback('5#28#7#" + jsEscape(tempstr) + "')";
                browser.StringByEvaluatingJavaScriptFromString(scripttext);
            
            
        }

        public static void webadd_listflashdpitable(WebKitBrowser browser, int index, String info)
        {
            String scripttext = "app_callback('5#28#5#" + index + "#" + jsEscape(info) + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        public static void web_ack(WebKitBrowser browser,string ackcmd)
        {
            // ackcmd is escaped and sent as the only field after "5#255#".
            String scripttext = "app_callback('5#255#" + jsEscape(ackcmd)  + "')";
            browser.StringByEvaluatingJavaScriptFromString(scripttext);
        }

        private static string jsEscape(string value)
        {
            // null becomes an empty string, so the field is sent empty instead of throwing.
            if (value == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        
    }
}
