/*
 * Keeps per-week record files whose integrity is checked with an appended salted hash line.
 * add_mpRecord picks the file for the current week in the MP folder under the working path. It
 * refuses to write when the file fails check_mpfileMD5, appends a numbered record, then calls
 * get_mpfileMD5 to append a fresh hash line. Each hash line starts with '%' and covers all text
 * before it, including earlier hash lines. check_mpfileMD5 therefore only trusts the last '%' in
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace jalroRio.norsario
{
    class norsarioMPmode
    {
        /// <summary>
        /// Hashes the whole current file text with a fixed salt and appends it as a new "%hash"
        /// line; the file must exist, since it is read before the write.
        /// </summary>
        public void get_mpfileMD5(String filename)
        {
            string bname = filename.Substring(filename.LastIndexOf('\\') + 1);
            string name = bname.Remove(bname.LastIndexOf('.'));

            StreamReader sr = new StreamReader(filename, System.Text.Encoding.Default);
            string scripttext = "";
            try
            {
                scripttext = sr.ReadToEnd();
            }
            finally
            {
                sr.Close();
            }
            string md5string = wanisharetoall.get_md5(scripttext, "MP_FILE_SALT_PLACEHOLDER");

            FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);
            // Seeking to the end makes the write an append; the hash line's trailing newline is
            // later dropped together with the hash by check_mpfileMD5.
            sw.BaseStream.Seek(0, SeekOrigin.End);
            sw.WriteLine("%" + md5string);
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Returns false on any exception, for example a file with no '%' or fewer than 32
        /// characters after it.
        /// </summary>
        public bool check_mpfileMD5(String filepath)
        {

            bool retvalue = false;
            string bname = filepath.Substring(filepath.LastIndexOf('\\') + 1);
            string name = bname.Remove(bname.LastIndexOf('.'));


            StreamReader sr = new StreamReader(filepath, System.Text.Encoding.Default);
            string scripttext = "";
            try
            {
                scripttext = sr.ReadToEnd();
            }
            finally
            {
                sr.Close();
            }
            string md5string = "";
            try
            {
                // Takes the '%' and the next 32 characters, then cuts everything from that '%'
                // onward so the hash is recomputed over exactly the text it was made from.
                md5string = scripttext.Substring(scripttext.LastIndexOf('%'), 33);
                scripttext = scripttext.Remove(scripttext.LastIndexOf('%'));
                if (("%" + wanisharetoall.get_md5(scripttext, "MP_FILE_SALT_PLACEHOLDER")) == md5string)
                {
                    retvalue = true;
                }
            }
            catch
            {
            }
            return retvalue;

        }

        public void add_mpRecord(String record)
        {
            int starindex = 0;
            String path = wanisharetoall.get_Workingpath() + "\\MP";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            String pathname = path + "\\" + wanisharetoall.get_currentWeek() + ".txt";

            if (File.Exists(pathname))
            {
                if (check_mpfileMD5(pathname))
                {
                    StreamReader sr = new StreamReader(pathname, System.Text.Encoding.Default);
                    string scripttext = "";
                    try
                    {
                        scripttext = sr.ReadToEnd();
                    }
                    finally
                    {
                        sr.Close();
                    }

                    System.Text.RegularExpressions.Regex r;          // Declare variable for Regex object.
                    // Only lines with a ';' after "@1000 " match, and '.' stops at newlines, so
                    // each such line counts once.
                    r = new System.Text.RegularExpressions.Regex("@1000 (.+);", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.MatchCollection matches = r.Matches(scripttext);
                    if (matches.Count > 0)
                    {
                        starindex = matches.Count;
                    }
                }
                else
                {
                    return;
                }
            }          
            FileStream fs = new FileStream(pathname, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default);
            sw.BaseStream.Seek(0, SeekOrigin.End);
            sw.WriteLine("@1000 " + (starindex+1).ToString() + "#" + record);
            sw.Flush();
            sw.Close();
            fs.Close();
            // Rehashing last makes the new record part of the covered text for the next check.
            get_mpfileMD5(pathname);

        }

    }
}
