/*
 * Provides connectivity checks, web downloads and string, hash and config helpers for a WinForms
 * program. Connectivity is tested first through the WinINet connected-state flags and then by
 * pinging a list of hosts. Downloads run two ways: synchronously, with a ProgressBar advanced one
 * step per 1 KB read, or asynchronously through a chain of BeginGetResponse, a response callback
 * and repeated BeginRead callbacks. The async chain carries one RequestState per download and
 * reports through the get_downloadevent delegate, which must be assigned before a download starts.
 * The static helpers in wanisharetoall read keyed values from init.cfg in the application base
 * directory, build working paths, and check text whose tail holds a salted MD5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;


namespace jalroRio
{
    /// <summary>
    /// Instance members hold the two async download flags and the event delegate, so one instance
    /// coordinates its own downloads; the connectivity and link helpers are static.
    /// </summary>
    class norsarioNet
    {
        public enum netType_t
        {
            NONE=0,
            NAME_PASSWORD,
        }

        public byte[]  get_serviceRng()
        {
            byte[] serviceRng = new byte[16];
            return serviceRng;
        }

        public int get_userType(string userstr)
        {
            int usertype=1;
            return usertype;
        }

        /// <summary>
        /// The returned array is the same object as str, so in NAME_PASSWORD mode the caller's
        /// str[1] is overwritten with the hash; other modes return str untouched.
        /// </summary>
        public static string[] get_netStr(netType_t type, string[] str)
        {
            string[] result=str;
            if (type == netType_t.NAME_PASSWORD)
            {

                // Hashes name and password joined with no separator, so ("ab","c") and ("a","bc")
                // give the same hash; the result is then stored as 32 uppercase hex characters.
                byte[] b = jalroRio.wanisharetoall.get_md5byte(str[0]+str[1], "PASSWORD_SALT_PLACEHOLDER");
                result[1] = wanisharetoall.ToHexString(b);
            }          
            return result;
        }

        public int net_login(string name,string password)
        {
            int login_user = 255;
            return login_user;
        }

        public int net_newaccount(string[] str)
        {
            return 0;
        }

        public int net_newpassword(string accountname, string oldpass, string newpass)
        {
            int login_user = 255;
            return login_user;
        }


        public string get_autologin(string str)
        {
            string accountinfo="";                   
            str = str + "AUTOLOGIN_SALT_PLACEHOLDER";
            return accountinfo;
        }

        public string[] get_serviceAccountInfo()
        {
            string[] serviceAccountInfo = { "", "", "", "", "" };
            return serviceAccountInfo;
        }

        /// <summary>
        /// Returns true only when the local connection check passes and every host in the
        /// ';'-separated list answers a ping.
        /// </summary>
        public static bool CheckServeStatus(string webpage)
        {
            // true to network is normal
            bool result = false;
         

            // Each ';'-separated part is pinged as its own host, so a trailing ';' adds an empty
            // entry that is pinged too.
            string[] urls = webpage.Split(';');   
            int es=0;
            if (!LocalConnectionStatus())
            {
                   Console.WriteLine("网络异常~无连接");              
            }
            else if (!MyPing(urls,out es))
            {
                // Chooses between the two failure messages by the share of failed pings: with 10
                // hosts, 3 failures give 0.3 and report repeated no-response, while 2 failures
                // give 0.2 and report an unstable network.
                if(((double)es/(double)urls.Length)>=0.3)
                {
                    Console.WriteLine("网络异常~连接多次无响应");  
                }else
                {
                    Console.WriteLine("网络不稳定");
                }
               
            }
            else
            {
                Console.WriteLine("网络正常");
                result = true;
            }
           
            return result;
        }

        /// <summary>
        /// Reports a connection only when the WinINet flags include the modem or LAN bit; a
        /// connected state carrying neither bit still returns false.
        /// </summary>
        private static bool LocalConnectionStatus()
        {
            int Description = 0;
            bool confrim = false;
            // Description is filled by the native call with the connection flags that are tested
            // below.
            if (!InternetGetConnectedState(ref Description, 0))
            {             
                System.Console.WriteLine("LocalConnectionStatus--未连网!");
            }
            else
            {
                if ((Description & INTERNET_CONNECTION_MODEM) != 0)
                {                  
                    System.Console.WriteLine("LocalConnectionStatus--采用调制解调器上网。");
                    confrim = true;
                }
                else if ((Description & INTERNET_CONNECTION_LAN) != 0)
                {                   
                   System.Console.WriteLine("LocalConnectionStatus--采用网卡上网。");
                   confrim = true;
                }
                   
            }
            return confrim;
                      
        }

        /// ping程序
        /// <param name="urls">要ping的网站</param>
        /// <param name="errorCount">ping时，超时的次数</param>
        /// <returns>是否通畅</returns>
        public static bool MyPing(string[] urls, out int errorCount)
        {
            // Pings each host in order and counts the ones whose reply status is not Success; an
            // empty array returns true with a count of zero.
            Ping pingSender = new Ping();//Ping对象
            bool b = true;    //返回值   
            errorCount = 0;//初始化超时次数为0
            try
            {
                PingReply pr;                    //由Ping反回的数据包
                for (int i = 0; i < urls.Length; i++)
                {
                    // Send uses the Ping default timeout, so a run over many dead hosts takes that
                    // timeout once per host.
                    pr = pingSender.Send(urls[i]);
                    if (pr.Status != IPStatus.Success)  //状态不成功
                    {
                        b = false;     //返回false
                        errorCount++;//超时次数加 1
                    }
                    System.Console.WriteLine("Ping " + urls[i] + "    " + pr.Status.ToString());

                }
            }
            catch
            {
                // Any exception stops the loop and counts every host as failed, so the caller's
                // ratio check sees 1.0.
                b = false;
                errorCount = urls.Length;//认为全部超时，中断了ping
            }
            return b;      //返回ping是否成功的bool值
        }
        
        
        /// <para>filepath＝/.../</para>
        /// <para>filename=xxx</para>
        public int SaveImageFromWeb(string imgUrl, string path, string fileName)
        {
            // Throws when path is empty; path is joined directly to the file name, so it must end
            // with a separator.
            if (path.Equals(""))
            {
                throw (new Exception("未指定保存文件的路径"));
            }
            // The name after the last '/' still holds its extension, so with fileName empty a URL
            // ending in "pic.PNG" saves as "pic.PNG.PNG".
            string strFileName = imgUrl.Substring(imgUrl.LastIndexOf("/") + 1);
            int result = 0;
            string defaultPicExtension = ".jpg";
            //常见图片格式
            string[] strArrayPicExtension = 
           {
                ".jpg",
                ".jpeg",
                ".png",
                ".gif",
                ".bmp"   
            };
            // A URL with no '.' makes LastIndexOf return -1 and Substring throw. A listed
            // extension is kept in its original case; any other one is replaced by ".jpg" when the
            // loop reaches the last entry, ".bmp".
            string tmpstrPicExtension = imgUrl.Substring(imgUrl.LastIndexOf("."));
            foreach (string item in strArrayPicExtension)
            {
                if (tmpstrPicExtension.ToLower().Equals(item))
                {
                    break;
                }
                else if (item.Equals(".bmp"))
                {
                    tmpstrPicExtension = defaultPicExtension;//未知扩展，使用默认扩展名代替
                }
            }
            HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(imgUrl);
             // Sets a fixed browser-like user agent and a 3-second timeout on the request.
             myReq.UserAgent = "Mozilla/6.0\u00A0(MSIE\u00A06.0;\u00A0Windows\u00A0NT\u00A05.1;\u00A0Natas.Robot)";
           myReq.Timeout = 3000;
            using (WebResponse myRes = myReq.GetResponse())
            using (Stream myStream = myRes.GetResponseStream())
            {
                // A response that is not an image/ content type writes no file and returns 0.
                if (myRes.ContentType.ToLower().StartsWith("image/"))
                {
                    byte[] data = new byte[1024];//每次下载1Kb
                    // ContentLength is -1 when the server does not send it; then the loop below
                    // does not run, an empty file is written and the result is still 1.
                    int allSize = (int)myRes.ContentLength;//资源大小
                    int downedSize = 0;//已经下载的数据大小
                    if (fileName == "")
                    {
                        fileName = strFileName;
                    }
                    using (FileStream myFs = new FileStream(path + fileName + tmpstrPicExtension, FileMode.Create))
                    {
                        // Reads until the declared size is reached or the stream ends early, so a
                        // short download leaves a partial file and returns 0.
                        while (downedSize < allSize)
                        {
                            int downLength = myStream.Read(data, 0, 1024);//从网络流中读取1Kb
                            if (downLength <= 0)
                            {
                                break;//连接提前关闭
                            }
                            myFs.Write(data, 0, downLength);//写入文件流
                            downedSize += downLength;
                        }
                    }
                    if (downedSize >= allSize)
                    {
                        result = 1;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Receives the status code from the async downloads: 0 for failure, 1 for completion and 2
        /// before each file chunk is written.
        /// </summary>
        public delegate void get_downloadEvent( int doneflag, RequestState state);
        /// <summary>
        /// Stored on each RequestState so the handler can tell which download finished; the
        /// callbacks here do not branch on it.
        /// </summary>
        public enum downloadType_t
        {
            NONE = 0,
            WEBPAGECODE_HELLO,
            WEBPAGECODE_UPDATEUSB,
            WEBPAGECODE_UPDATEDFU,
            WEBPAGECODE_UPDATEDEVICE,
            PICTURE_HELLO,
            WEBPAGECODEFILE_NETFILE,
            WEBPAGEFILE_NETFILE,
            WEBPAGECODEFILES_NETFILE,
            WEBPAGEFILES_NETFILE,
            FILE_NETFILE,
            
        }
        /// <summary>
        /// Invoked directly by every async callback, so it must be set before any download starts.
        /// </summary>
        public get_downloadEvent get_downloadevent;
        /// <summary>
        /// Set by start_downloadwebpage and cleared on completion or first failure; it is shared by
        /// all page downloads on this instance, so overlapping ones report failure at most once
        /// between them.
        /// </summary>
        private bool webcodepage_downloadFlag = false;
        /// <summary>
        /// Second link of the page chain: completes the response and starts the first read, or
        /// reports failure with code 0.
        /// </summary>
        private void webpageResponseCallback(IAsyncResult asyncResult)
        {
            // Our logical object (state) is passed in the async result
            // when it was created in the previous call BeginRead()
            RequestState state = (RequestState)asyncResult.AsyncState;
            try
            {
                // Now we call EndGetResponse to complete our asynchronous
                // request for the response
                state.Response = (HttpWebResponse)state.Request.EndGetResponse(asyncResult);

                // We then get the resposne stream and call BeginRead()
                // to get an asynchronous callback when we actually get
                // a response from the remote website
                Stream rs = state.Response.GetResponseStream();
                state.ResponseStream = rs;
                rs.BeginRead(state.BufferRead, 0, state.BufferRead.Length, new AsyncCallback(webpageReadCallback), state);
            }
            catch
            {
                if (state.Response != null)
                    state.Response.Close();
                get_downloadevent(0, state);
            }
        }

        /// <summary>
        /// Appends each chunk to webpageCode and issues the next read until EndRead returns 0,
        /// which marks the end of the body.
        /// </summary>
        private void webpageReadCallback(IAsyncResult asyncResult)
        {
            // Our logical object (state) is passed in the async result
            // when it was created in the previous call BeginRead()
            RequestState myRequestState = (RequestState)asyncResult.AsyncState;
            try
            {
                // Now we call read the number of bytes read
                // by the EndRead() method of the stream object
                int bytesRead = myRequestState.ResponseStream.EndRead(asyncResult);

                // The stored decoder keeps state between calls, so a GB2312 character split across
                // two 1 KB buffers is joined correctly on the next chunk.
                if (bytesRead > 0)
                {
                    // Convert the bytes read into text
                    char[] chars = new char[myRequestState.webpageDecoder.GetCharCount(myRequestState.BufferRead, 0, bytesRead)];
                    myRequestState.webpageDecoder.GetChars(myRequestState.BufferRead, 0, bytesRead, chars, 0);
                    myRequestState.webpageCode += new string(chars);
                    // Now continue repeating these async reads
                    // Until there is nothing left to read
                    myRequestState.ResponseStream.BeginRead(myRequestState.BufferRead, 0, myRequestState.BufferRead.Length, new AsyncCallback(webpageReadCallback), myRequestState);
                }
                else
                {
                    // The flag is cleared before the event so a failure during cleanup does not
                    // raise a second, failing event; here the event fires before the streams are
                    // closed.
                    webcodepage_downloadFlag = false;
                    // Cleanup
                    get_downloadevent(1, myRequestState);

                    myRequestState.ResponseStream.Close();
                    myRequestState.Response.Close();
                }
            }
            catch
            {
                // Reports failure only if no completion or earlier failure has been reported for
                // the current flag.
                if (webcodepage_downloadFlag)
                {
                    webcodepage_downloadFlag = false;
                    get_downloadevent(0, myRequestState);                 
                }         
               // Cleanup
                if (myRequestState.ResponseStream != null)
                        myRequestState.ResponseStream.Close();
                if (myRequestState.Response != null)
                        myRequestState.Response.Close();
               
            }
        }

        /// <summary>
        /// Starts an async GET and returns at once; the page text arrives in state.webpageCode with
        /// event code 1.
        /// </summary>
        public void start_downloadwebpage(string url, downloadType_t type)
        {
            webcodepage_downloadFlag = true;
            url = url.Trim();
            // Create a new webrequest to the mentioned URL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.Method = "Get";
            request.KeepAlive = false;
            // Create an instance of the RequestState and assign the previous myHttpWebRequest
            // object to it's request field.
            RequestState myRequestState = new RequestState();
            myRequestState.BUFFER_SIZE = 1024;
            myRequestState.BufferRead = new Byte[myRequestState.BUFFER_SIZE];
            myRequestState.Request = request;
            myRequestState.SavePath = "";
            myRequestState.webpageCode = "";
            // The page is decoded as GB2312 regardless of the charset the server declares.
            myRequestState.webpageDecoder = Encoding.GetEncoding("GB2312").GetDecoder();
            myRequestState.dowmloadType = type;
            // Start the asynchronous request.
            request.BeginGetResponse(new AsyncCallback(webpageResponseCallback), myRequestState);
        }



        /// <summary>
        /// Same role as webcodepage_downloadFlag, for start_dowmload file downloads.
        /// </summary>
        private bool file_downloadFlag = false;


        /// <summary>
        /// First callback of the file chain; on failure it closes and deletes the file created by
        /// start_dowmload before raising code 0.
        /// </summary>
        private void ResponseCallback(IAsyncResult asyncResult)
        {
            // Our logical object (state) is passed in the async result
            // when it was created in the previous call BeginRead()
            RequestState state = (RequestState)asyncResult.AsyncState;
            try
            {
                // Now we call EndGetResponse to complete our asynchronous
                // request for the response
                state.Response =(HttpWebResponse)state.Request.EndGetResponse(asyncResult) ;

                // We then get the resposne stream and call BeginRead()
                // to get an asynchronous callback when we actually get
                // a response from the remote website
                Stream rs = state.Response.GetResponseStream();
                state.ResponseStream = rs;
                rs.BeginRead(state.BufferRead, 0, state.BufferRead.Length, new AsyncCallback(ReadCallback), state);
            }
            catch 
            {
                if (state.Response != null)
                    state.Response.Close();
                if (state.FileStream != null)
                {
                    state.FileStream.Close();
                    File.Delete(state.SavePath);
                }
                get_downloadevent(0, state);
            }
        }

        /// <summary>
        /// Writes each chunk to the file, raising code 2 before each write, and ends when EndRead
        /// returns 0.
        /// </summary>
        private void ReadCallback(IAsyncResult asyncResult)
        {
            // Our logical object (state) is passed in the async result
            // when it was created in the previous call BeginRead()
            RequestState myRequestState = (RequestState)asyncResult.AsyncState;
            try
            {
                // Now we call read the number of bytes read
                // by the EndRead() method of the stream object
                int bytesRead = myRequestState.ResponseStream.EndRead(asyncResult);

                if (bytesRead > 0)
                {
                    get_downloadevent(2, myRequestState);
                    // Write the file to a stream
                    myRequestState.FileStream.Write(myRequestState.BufferRead, 0, bytesRead);
               
                    // Now continue repeating these async reads
                    // Until there is nothing left to read
                    myRequestState.ResponseStream.BeginRead(myRequestState.BufferRead, 0, myRequestState.BufferRead.Length, new AsyncCallback(ReadCallback), myRequestState);
                }
                else
                {
                    // The file is closed before code 1 is raised, so the handler can open the
                    // finished file.
                    file_downloadFlag = false;
                    // Cleanup
                    myRequestState.ResponseStream.Close();
                    myRequestState.Response.Close();
                    myRequestState.FileStream.Close();
                    get_downloadevent(1, myRequestState);
                }
            }
            catch(Exception ex)
            {
                // Failure cleanup runs only while the flag is set: the partial file is closed and
                // deleted, then the streams closed.
                if (file_downloadFlag)
                {
                    file_downloadFlag = false;
                    get_downloadevent(0, myRequestState);
                    if (myRequestState.FileStream != null)
                    {
                        myRequestState.FileStream.Close();
                        File.Delete(myRequestState.SavePath);
                    }
                    // Cleanup
                    if (myRequestState.ResponseStream != null)
                        myRequestState.ResponseStream.Close();
                    if (myRequestState.Response != null)
                        myRequestState.Response.Close();
                }
            }
        }

        /// <summary>
        /// The file is created or truncated at once, before any response, so an unreachable URL
        /// still touches the file until ResponseCallback deletes it.
        /// </summary>
        public void start_dowmload(string url, string filename, downloadType_t type)
        {
            file_downloadFlag = true;
            url = url.Trim();
            // Create a new webrequest to the mentioned URL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
           
            // Create an instance of the RequestState and assign the previous myHttpWebRequest
            // object to it's request field.
            RequestState myRequestState = new RequestState();
            myRequestState.BUFFER_SIZE = 1024;
            myRequestState.BufferRead = new Byte[myRequestState.BUFFER_SIZE];
            myRequestState.Request = request;
            myRequestState.SavePath = filename;
            myRequestState.dowmloadType = type;
            myRequestState.FileStream = new System.IO.FileStream(myRequestState.SavePath, FileMode.Create);
            // Start the asynchronous request.
            request.BeginGetResponse(new AsyncCallback(ResponseCallback), myRequestState);
        }


        /// <summary>
        /// Synchronous download that blocks the caller and drives the given ProgressBar, so it must
        /// run on that bar's UI thread; returns "Success" or the failure text.
        /// </summary>
        public string download_urlFile(string url, string savepath, ProgressBar bar)
        {
            Stream st = null;
            Stream so = null;
            WebResponse wr = null;
            string success = "Fail,please maysure your network flow";
            try
            {
                // An existing file is deleted first, so a failed download leaves no old copy
                // behind.
                if (File.Exists(savepath))
                {
                    File.Delete(savepath); 
                }

                url = url.Trim();
                HttpWebRequest myreq = (HttpWebRequest)HttpWebRequest.Create(url);
                myreq.Timeout = 6000;
                wr = myreq.GetResponse();
                // One bar step stands for 1 KB: a 10,500-byte body gives Maximum 10, and the extra
                // steps from the last partial read and the final zero-length read stop at Maximum.
                bar.Maximum = (int)(wr.ContentLength / 1024);
                bar.Step = 1;
                bar.Value = 0;
                wr.GetResponseStream();
                byte[] by = new byte[1024];
                st = File.Create(savepath);
                so = wr.GetResponseStream();
                int osize;
                do
                {
                    bar.PerformStep();
                    osize = so.Read(by, 0, by.Length);
                    if (osize > 0)
                    {
                        st.Write(by, 0, osize);
                    }

                }
                while (osize > 0);

                st.Close();
                so.Close();
                success = "Success";
            }
            catch
            {
                // Closes whatever was opened before the failure and leaves the failure text as the
                // result; a partially written file is kept.
                if (st != null)
                {
                    st.Close();
                }
                if (so != null)
                {
                    so.Close();
                }
                if (wr != null)
                {
                    wr.Close();
                }
            }

            return success;
        }


        // function - download from url

        public string download_fromUrl(string netpath, string path, ProgressBar bar)
        {
            // path is joined directly to each file name, so it must end with a separator.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string success = "Fail,please maysure your network flow";         
           netpath = netpath.Trim();
            string url = netpath;
            // Fetches the page and downloads every distinct http link found in it, in sorted
            // order, into path.
            string html = GetPageSource(url);
            System.Collections.ArrayList alinks = GetHyperLinks(html);
            foreach (string s in alinks)
            {
                // Links ending in '/' have no file name and are skipped; a link ending in
                // "/fw/a.bin" saves as path + "a.bin".
                int j = s.LastIndexOf('/');
                if (j < s.Length - 1)
                {
                    string filename = s.Substring(j + 1, s.Length - j - 1);
                    // Stops at the first failed file; with no usable links the failure text is
                    // returned unchanged.
                    success = download_urlFile(s, path + filename, bar);
                    if (success != "Success")
                    {
                        break;
                    }
                }
            }
           
            return success;
        }


        // function - get internet file
        /// <summary>
        /// 获取一个网页的源代码
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        public string GetPageSource(string URL)
        {
            // Synchronous GET whose body is decoded as GB2312; errors from the request propagate
            // to the caller.
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(new Uri(URL));
            webReq.Method = "Get";
            webReq.KeepAlive = false;
            using (HttpWebResponse wr = (HttpWebResponse)webReq.GetResponse())
            using (StreamReader strmReader = new StreamReader(wr.GetResponseStream(), Encoding.GetEncoding("GB2312")))
            {
                return strmReader.ReadToEnd();
            }
        }
        /// <summary>
        /// 获取一个HTML文件中的超链接
        /// </summary>
        /// <param name="htmlCode">HTML代码</param>
        /// <returns></returns>
        public static ArrayList GetHyperLinks(string htmlCode)
        {
            // Collects the distinct matches of the link pattern, sorted with the default string
            // comparer.
            ArrayList al = new ArrayList();
            Regex r = new Regex("http://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?", RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(htmlCode);
            for (int i = 0; i <= m.Count - 1; i++)
            {
                bool rep = false;
                string strPic = m[i].ToString();
                // Duplicate check by linear scan of the list built so far, which grows
                // quadratically with the number of links.
                foreach (string str in al)
                {
                    if (strPic == str)
                    {
                        rep = true;
                        break;
                    }
                }
                if (!rep)
                {
                    al.Add(m[i].ToString());
                }
            }
            al.Sort();
            return al;
        }
       



        /// <summary>
        /// Carries one async download through its callbacks; page downloads use webpageCode and
        /// webpageDecoder, file downloads use FileStream and SavePath.
        /// </summary>
        public class RequestState
        {

            public downloadType_t dowmloadType { get; set; }

            public string webpageCode { get; set; }

            /// <summary>
            /// Kept across reads so multibyte characters split between chunks decode correctly.
            /// </summary>
            public Decoder webpageDecoder { get; set; }

            public int BUFFER_SIZE { get; set; }

            public byte[] BufferRead { get; set; }

            public string SavePath { get; set; }

            public HttpWebRequest Request { get; set; }

            public HttpWebResponse Response { get; set; }

            public Stream ResponseStream { get; set; }


            public FileStream FileStream { get; set; }





        }

        /// <summary>
        /// Bits tested in the flags returned by InternetGetConnectedState.
        /// </summary>
        private const int INTERNET_CONNECTION_MODEM = 1;
        private const int INTERNET_CONNECTION_LAN = 2;

         [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, Int32 dwReserved);
    }


    /// <summary>
    /// Static helpers for hex, MD5 and block encoding, init.cfg lookups, working paths and checksum
    /// checks.
    /// </summary>
    class wanisharetoall
    {

        /// <summary>
        /// Produces two uppercase hex digits per byte; a null array gives an empty string.
        /// </summary>
        public static string  ToHexString(byte[] bytes) // 0xae00cf => "AE00CF"
        {
           string hexString = string.Empty;
           if (bytes != null)
          {
            StringBuilder strB = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                strB.Append(bytes[i].ToString("X2"));
            }
            hexString = strB.ToString();
            }
           return hexString;
         }

        /// <summary>
        /// Hashes the UTF-8 bytes of srcStr followed by salt and returns 32 uppercase hex
        /// characters.
        /// </summary>
        public static string get_md5(string srcStr, string salt)
        {
            return ToHexString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(srcStr + salt)));
        }



        public static byte[] get_md5byte(string srcStr, string salt)
        {
            return System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(srcStr + salt));
        }

        /// <summary>
        /// Encodes the text as a length byte followed by its bytes, then passes each 16-byte block
        /// with the key to AES_Encrypt and joins the hex results.
        /// </summary>
        public static string  get_aesencodeStr(string srcStr, byte[] key)
        {
            string str = "";
            byte[] aesbyte = System.Text.Encoding.Default.GetBytes(srcStr);
            // The length is stored in one byte, so it is taken modulo 256. For "abc" the buffer is
            // [3,'a','b','c'], which fills one zero-padded block and yields 32 hex characters.
            byte[] newbyte = new byte[aesbyte.Length + 1];
            newbyte[0] = (byte)aesbyte.Length;
            System.Array.Copy(aesbyte, 0, newbyte, 1, aesbyte.Length);
            int i = 0;
            while (i < newbyte.Length)
            {
                // Writes the low byte of the block offset into key[10] of the caller's array, so
                // the key must have at least 11 bytes and is changed after the call; the second
                // block uses 16.
                key[10] = (byte)(i & 0x00ff);
                byte[] aesstrbyte = new byte[16];
                // A last block shorter than 16 bytes is zero-padded by the fresh array.
                if (newbyte.Length - i >= 16)
                {
                    System.Array.Copy(newbyte, i, aesstrbyte, 0, 16);
                    i = i + 16;
                }
                else 
                {
                    System.Array.Copy(newbyte, i, aesstrbyte, 0, newbyte.Length-i);
                    i = newbyte.Length;
                }
                pelbenix.aes myaes = new pelbenix.aes();
                aesstrbyte = myaes.AES_Encrypt(aesstrbyte, key);
                str += ToHexString(aesstrbyte); 
            }
        return str;
        }


        /// <summary>
        /// Reverses get_aesencodeStr; input that is empty or whose length is not a multiple of 16
        /// characters returns an empty string.
        /// </summary>
        public static string get_aesdecodeStr(string srcStr, byte[] key)
        {
            string str = "";
            // The check is on hex characters, so 32 characters give 16 bytes, one block.
            if (srcStr !=""&&srcStr.Length%16==0){
                byte[] aesstrbyte = new byte[srcStr.Length / 2];
                for (int i = 0; i < aesstrbyte.Length; i++)
                {
                    string sttr = srcStr.Substring(i * 2, 2);
                    aesstrbyte[i] = byte.Parse(sttr, System.Globalization.NumberStyles.HexNumber);
                }
                // Each block is decrypted with key[10] set to that block's offset, matching the
                // encoder, and written back in place.
                for (int i = 0; i < aesstrbyte.Length; i=i+16)
                {
                    byte[] aesstrbyte2 = new byte[16];
                    if (aesstrbyte.Length - i >= 16)System.Array.Copy(aesstrbyte, i, aesstrbyte2, 0, 16);
                    key[10] = (byte)(i & 0x00ff);
                    pelbenix.aes myaes = new pelbenix.aes();
                    aesstrbyte2 = myaes.AES_Decrypt(aesstrbyte2, key);
                    System.Array.Copy(aesstrbyte2, 0, aesstrbyte, i, 16); 
                }
                // The first decrypted byte is the stored length; the text is read from the bytes
                // after it, cut to the bytes available.
                byte[] strbyte = new byte[aesstrbyte[0]];
                System.Array.Copy(aesstrbyte, 1, strbyte, 0, aesstrbyte.Length<strbyte.Length?aesstrbyte.Length-1:strbyte.Length);
                str = System.Text.Encoding.Default.GetString(strbyte);
            }
            return str;
        }
        /// <summary>
        /// Returns directoryPath joined to the first file whose name contains partfileName, or an
        /// empty string; directoryPath must end with a separator.
        /// </summary>
        public static string get_wholdfilenameinDirectory(string directoryPath,string partfileName)
        {
                 string partitionName = "";
                 DirectoryInfo dirs = new DirectoryInfo(directoryPath);
                 DirectoryInfo[] files = dirs.GetDirectories();
                 FileInfo[] files2 = dirs.GetFiles();
                 // File order comes from GetFiles, so with several matches the one returned
                 // depends on that order.
                 foreach (FileInfo file in files2)
                 {
                     if (file.Name.IndexOf(partfileName) >= 0)
                     {
                         partitionName = directoryPath + file.Name;
                         break;
                     }
                 }
             return partitionName;
        }

         /// <summary>
         /// The result has no trailing separator; a configured "D:\w" gives "D:\w\TTW1\P0000001".
         /// </summary>
         public static string get_Workingpath( )
         {
             string Workingpath = appConfig.get_sysconfigWorkingpath() + "\\";
            // An empty configured path leaves only the added separator, which selects the user's
            // application data folder instead.
            if(Workingpath=="\\")
             Workingpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\";
            Workingpath = Workingpath + "TTW1\\P0000001";     
            return Workingpath;
         }

        public static string get_customerwebpath()
        {
         string str = wanisharetoall.open_strfile( AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
         string found = get_fileline("@netaddress", str);
         if (found == "") 
         {
             found =  appConfig.get_sysconfigWebcutomerroot();
              if(found=="")
              found = "https://downloads.example/products/TTW1/";
         }
         return found;
        }
        /// <summary>
        /// Spaces are removed from the value; a missing key gives "update".
        /// </summary>
        public static string get_webpagename()
        {
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string found = get_fileline("@webpagename", str);
            found=found.Replace(" ", "");
            if (found == "")
                found = "update";
            return found;
        }

        public static string get_workmode()
        {
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string found = get_fileline("@RFTESTMODE", str);
            found = found.Replace(" ", "");
            
            return found;
        }

        public static int get_defaultLanguae()
        {
            int result = 0;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@language", str);
            // The pattern removes every non-digit, so "1a2" becomes 12, and a very long digit run
            // makes int.Parse throw.
            lanstr = System.Text.RegularExpressions.Regex.Replace(lanstr, @"[^\d]*", "");
            if (lanstr != "")
            {
                result = int.Parse(lanstr);
            }
            return result;
        }

        public static int get_winwidth()
        {
            int result = 600;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@width", str);
            lanstr = System.Text.RegularExpressions.Regex.Replace(lanstr, @"[^\d]*", "");
            if (lanstr != "")
            {
                result = int.Parse(lanstr);
            }
            return result;
        }

        public static int get_winheight()
        {
            int result = 0;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@height", str);
            lanstr = System.Text.RegularExpressions.Regex.Replace(lanstr, @"[^\d]*", "");
            if (lanstr != "")
            {
                result = int.Parse(lanstr);
            }
            return result;
        }

        /// <summary>
        /// The value is parsed as hex without stripping, so surrounding spaces are accepted but a
        /// "0x" prefix or other characters make it throw.
        /// </summary>
        public static int get_usbVID()
        {
            int result = 0x1915;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@USBVID", str);
            if (lanstr != "")
            {
                result = int.Parse(lanstr, System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }

        public static int get_usbPID()
        {
            int result = 0x8901;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@USBPID", str);
            if (lanstr != "")
            {
                result = int.Parse(lanstr, System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }


        public static int get_usbdfuVID()
        {
            int result = 0x1915;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@USBDFUVID", str);
            if (lanstr != "")
            {
                result = int.Parse(lanstr, System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }

        public static int get_usbdfuPID()
        {
            int result = 0x8901;
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@USBDFUPID", str);
            if (lanstr != "")
            {
                result = int.Parse(lanstr, System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }

        public static string[] get_nonetwork(int lan)
        {
            string[] result = { "", "" };
            string str = wanisharetoall.open_strfile(AppDomain.CurrentDomain.BaseDirectory + "init.cfg");
            string lanstr = wanisharetoall.get_fileline("@nonetwork"+lan.ToString(), str);
            if (lanstr == "")
            {
                result[0] = "Please check your network!";
                result[1] = "Retry";
            }
            else
            {
                // A value without '#' yields a one-element array, so callers reading index 1 need
                // at least one '#'.
                result = lanstr.Split('#');
            }
           return result;
        }
        #region "获取init.cfg里的信息"
        //读取文件中的某一行
        // @enter插入回车
        // ; 结束
        public static string get_infostr(string str,string head)
        {
            // The marker @enter becomes a line break before the key is removed and the value cut.
            str=str.Replace("@enter", "\r\n");
            str=str.Replace(head, "");
            // Cuts at the first ';'. With "@width 800; @height 600;" on one line the match is the
            // whole line; removing the key leaves " 800; @height 600;", which is cut to " 800".
            str = str.Remove(str.IndexOf(';'));
            return str;
        }

        /// <summary>
        /// head is used as a regex pattern, so its special characters act as regex syntax; only the
        /// first match is used, and no match returns an empty string.
        /// </summary>
        public static string get_fileline(string head, string filestring)
        {
            string result = "";
            // '.' does not match a newline, so a value must end with ';' on the same line as its
            // key. Matching ignores case but the key removal in get_infostr does not, so a
            // differently cased key stays in the returned text.
            Regex regex = new Regex(head + "(.+);", RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(filestring);
            if(matches.Count>0){                
                result= get_infostr(matches[0].Value, head);
            }
           
            return result;
        }

        /// <summary>
        /// A missing file returns an empty string, which makes every init.cfg lookup fall back to
        /// its default.
        /// </summary>
        public static string open_strfile(string wmp_file)
        {
            string strResult = "";
            if (!File.Exists(wmp_file))
                return strResult;
            StreamReader srTextFromFile = new StreamReader(wmp_file, Encoding.Default);
            try
            {
             strResult = srTextFromFile.ReadToEnd();
            }

            finally
            {
                srTextFromFile.Close();
          
            }
            return strResult;
        }
        #endregion

        /// <summary>
        /// Clears the low 4 bits and writes the result in decimal padded to 8 digits: PID 0x8905
        /// becomes 0x8900, that is 35072, giving "...\Product\P00035072".
        /// </summary>
        public static string get_productWorkingpath(uint PID)
        {
            uint pid2=PID&0xfffffff0;
            string str = get_Workingpath() + "\\Product\\P" + (pid2.ToString()).PadLeft(8, '0');
            return str;
        }

        public static string get_Webdataroot()
        {
            string Webdataroot = appConfig.get_sysconfigWebdataroot();
            return Webdataroot;
        }


        /// <summary>
        /// Returns the first 8 hex characters of the salted MD5 of str.
        /// </summary>
        public static string get_wchfilenameMD5(string str)
        {
            string filenamemd5 = get_md5(str,"FILENAME_SALT_PLACEHOLDER");
            return filenamemd5.Substring(0, 8);
        }

        /// <summary>
        /// Reads the file and checks that its text ends with '%' and a 32-character hash of the
        /// extensionless file name plus the text before the last '%'.
        /// </summary>
        public static bool check_fileMD5(string filepath)
        {
           
            bool success = false;          
            // Takes the part after the last '\' and then drops the extension; a name without '.'
            // makes Remove throw before the try.
            string filenameonly = filepath.Substring(filepath.LastIndexOf('\\') + 1,filepath.Length-filepath.LastIndexOf('\\')-1);
            filenameonly=filenameonly.Remove(filenameonly.LastIndexOf('.'));
            StreamReader srTextFromFile = new StreamReader(filepath, Encoding.Default);   
            string str = "";
            try
            {
                str = srTextFromFile.ReadToEnd();
            }

            finally
            {
                srTextFromFile.Close();

            }   
            string filemd5="";
           try{
               // The 33 characters from the last '%' must all exist, or the catch returns false;
               // text after them is dropped by the Remove, so a trailing newline is allowed.
               filemd5 = str.Substring(str.LastIndexOf('%'), 33);
               str = str.Remove(str.LastIndexOf('%'));
                // get_md5 returns uppercase hex, so a lowercase hash in the file never matches.
                if ("%"+get_md5(filenameonly + str, "FILE_CHECK_SALT_PLACEHOLDER") == filemd5)
                    success = true;
            }catch{

            }
            return success;
        }

        /// <summary>
        /// Same check as the single-argument form on text already in memory; the name is also cut
        /// after the last '/', so URL-style paths work, and empty text returns false.
        /// </summary>
        public static bool check_fileMD5(string filepath, string fileStr)
        {
            bool success = false;
            string filenameonly = filepath.Substring(filepath.LastIndexOf('\\') + 1, filepath.Length - filepath.LastIndexOf('\\') - 1);          
            filenameonly = filenameonly.Substring(filenameonly.LastIndexOf('/') + 1, filenameonly.Length - filenameonly.LastIndexOf('/') - 1);
            filenameonly = filenameonly.Remove(filenameonly.LastIndexOf('.'));
            if (fileStr == "")
            {
                return false;
            }
        string filemd5 = "";
        try
         {
                filemd5 = fileStr.Substring(fileStr.LastIndexOf('%'), 33);
                fileStr = fileStr.Remove(fileStr.LastIndexOf('%'));
                if ("%" + get_md5(filenameonly +fileStr , "FILE_CHECK_SALT_PLACEHOLDER") == filemd5)
                    success = true;
            }
        catch
         {

         }
         return success;
     }


        public static string get_currentWeek()
        {
            DateTime dtimeNow = DateTime.Now;
            // Counts weeks from Monday: week 1 runs from 1 January up to the first Sunday. When 1
            // January is a Wednesday, addDays is 5, so day 5 gives ceil(0/7)+1 = 1 and day 6, a
            // Monday, gives ceil(1/7)+1 = 2.
            DateTime firstDayOfYear = new DateTime(dtimeNow.Year, 1, 1);

            //确定第1个期是这个星期几（行业内称第一天是一周的开始）  
            int firstDayIsWeekDay = Convert.ToInt32(DateTime.Parse(firstDayOfYear.Year + "-" + 1 + "-" + 1).DayOfWeek);

            //然后确定，经过添加几天能到星期日（如果今天是星期日，则添加1）  
            int addDays = (firstDayIsWeekDay == 0) ? 1 : (7 - firstDayIsWeekDay + 1);

            //求出经过行业人士确定的“每年第1周”。  
            int year1 = Convert.ToInt32(Math.Ceiling((dtimeNow.DayOfYear - addDays) / 7.0)) + 1;

            // Returns the last two digits of the year followed by the week padded to two digits,
            // so week 7 gives "yy07".
            return dtimeNow.Year.ToString().Substring(2) + year1.ToString().PadLeft(2, '0');
        }
    }
  
}
