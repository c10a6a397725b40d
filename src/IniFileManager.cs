/*
 * Reads and writes key-value settings in an INI file through the kernel32 private profile
 * functions. The file sits in a per-user application data folder. The constructor resolves the
 * full path once and stores it in the public path field, which every read and write then uses.
 * Booleans are stored as the text 1 or 0 and read back by parsing an integer. Strings are trimmed
 * on read. Reads and writes are reported through Trace, except when a stored boolean fails to
 * parse.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

using System.Diagnostics;


namespace Evveto.GroupWise.SystemDiscovery
{
    public class IniFileManager
    {
        /// <summary>
        /// Full file path set by the constructor. Because it is public, changing it redirects all
        /// later reads and writes to another file.
        /// </summary>
        public string path;
        #region DLLImport Methods

        [DllImport("kernel32", EntryPoint =
                       "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString
             (string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint =
                      "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString
             (string section, string key, string def, StringBuilder retVal,
            int size, string filePath);

        #endregion

        public IniFileManager(string fileName)
        {
            path = GetIniFilePath(fileName);
        }

        /// <summary>
        /// Builds ApplicationData\Evveto\Archive To Go\fileName. It creates that folder, including
        /// any missing parents, so the first write has a directory to put the file in.
        /// </summary>
        public string GetIniFilePath(string fileName)
        {
            string userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            userPath = Path.Combine(userPath, "Evveto");
            userPath = Path.Combine(userPath, "Archive To Go");
            if (!Directory.Exists(userPath))
                Directory.CreateDirectory(userPath);

            return Path.Combine(userPath, fileName);
        }


        /// <summary>
        ///  WriteStringValue
        /// </summary>
        public void WriteStringValue(string section, string key, string keyValue)
        {
            Trace.WriteLine("WriteStringValue section: " + section + " , key: " + key + " , keyValue: " + keyValue);
            WritePrivateProfileString(section, key, keyValue, path);

        }

        /// <summary>
        ///  WriteBoolValue
        /// </summary>
        public void WriteBoolValue(string section, string key, bool keyValue)
        {
            Trace.WriteLine("WriteBoolValue section: " + section + " , key: " + key + " , keyValue: " + keyValue.ToString());
            // Convert.ToInt16 turns true into 1 and false into 0, so the file holds "1" or "0".
            WritePrivateProfileString(section, key, Convert.ToInt16(keyValue).ToString(), path);
        }


        /// <summary>
        ///  ReadStringValue
        /// </summary>
        public string ReadStringValue(string section, string key)
        {
            StringBuilder lp_return_string = new StringBuilder(255);

            // Because the default is empty, a missing section or key comes back as an empty
            // string. Values longer than the 255-character buffer are cut off.
            GetPrivateProfileString(section, key, "", lp_return_string, 255, path);
            Trace.WriteLine("ReadStringValue section: " + section + " , key: " + key + " , keyValue: " + lp_return_string.ToString());
            return lp_return_string.ToString().Trim();
            
        }

        /// <summary>
        ///  ReadBoolValue
        /// </summary>
        public bool ReadBoolValue(string section, string key, bool defaultValue)
        {
            bool b_return_value = defaultValue;

            StringBuilder lp_return_string = new StringBuilder(255);
             GetPrivateProfileString(section, key, "",  lp_return_string,  255, path);

            // An empty read, as for a missing key, keeps the caller's default.
            if (lp_return_string.Length > 0)
            {
                try
                {
                    string str_return_value = lp_return_string.ToString();
                    // Any whole number is accepted: "0" gives false, and any other value such as
                    // "2" or "-1" gives true. Text such as "true" throws, and the catch then
                    // returns the default without tracing.
                    Int16 n_return = Convert.ToInt16(str_return_value);
                    b_return_value = Convert.ToBoolean(n_return);
                }
                catch
                {
                    return b_return_value;
                }
            }

            Trace.WriteLine("ReadBoolValue section: " + section + " , key: " + key+ " , keyValue: " + b_return_value.ToString());
           
            return b_return_value;
        }

    }

}
