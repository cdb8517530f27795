using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace jalroRio
{
    //程序设定文件: @key value; 每行一项，与 init.cfg 相同
    class appConfig
    {
        /// <summary>
        /// The settings file sits in the user's roaming application data folder and has a fixed
        /// name. Readers and writers of the settings all go through this path.
        /// </summary>
        public static string get_sysconfigFilename()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ELDEDOR\\sysconfig.cfg";
        }

        public static void create_sysconfigData(string language, string workingpath, string webcutomerroot, string webdataroot)
        {
            // Each entry is written as "@Key value;" on its own CRLF-terminated line.
            // get_sysconfigValue and update_sysconfigData expect this shape.
            string str = "@Language " + language + ";\r\n"
                + "@Workingpath " + workingpath + ";\r\n"
                + "@Webcutomerroot " + webcutomerroot + ";\r\n"
                + "@Webdataroot " + webdataroot + ";\r\n";
            File.WriteAllText(get_sysconfigFilename(), str, Encoding.Default);
        }

        public static void update_sysconfigData(string key, string value)
        {
            string str = wanisharetoall.open_strfile(get_sysconfigFilename());
            string line = "@" + key + " " + value + ";";
            // Keys match case-insensitively. Only the first match is replaced, so a duplicated key
            // keeps its later copies.
            Regex regex = new Regex("@" + key + " .*;", RegexOptions.IgnoreCase);
            if (regex.IsMatch(str))
            {
                str = regex.Replace(str, m => line, 1);
            }
            else
            {
                // A key that isn't found is added as a new line at the end of the file.
                str += line + "\r\n";
            }
            File.WriteAllText(get_sysconfigFilename(), str, Encoding.Default);
        }

        static string get_sysconfigValue(string key)
        {
            return wanisharetoall.get_fileline("@" + key, wanisharetoall.open_strfile(get_sysconfigFilename())).Trim();
        }

        public static string get_sysconfigLanuage()
        {
            return get_sysconfigValue("Language");
        }

        public static string get_sysconfigWorkingpath()
        {
            return get_sysconfigValue("Workingpath");
        }

        public static string get_sysconfigWebcutomerroot()
        {
            return get_sysconfigValue("Webcutomerroot");
        }

        public static string get_sysconfigWebdataroot()
        {
            return get_sysconfigValue("Webdataroot");
        }
    }
}
