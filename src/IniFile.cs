using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace FenneRa
{
    public class IniFile {
        private string path;

        /// <summary>
        /// Write private profile string
        /// </summary>
        /// <param name="section">Section name inside ini file</param>
        /// <param name="key">Key value inside ini file</param>
        /// <param name="val">New value</param>
        /// <param name="filePath">.ini file path</param>
        /// <returns>Long value of WritePrivateProfileString value</returns>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section,
        string key, string val, string filePath);
        
        /// <summary>
        /// Returns private profile string
        /// </summary>
        /// <param name="section">Section name inside ini file</param>
        /// <param name="key">Key value inside ini file</param>
        /// <param name="defaultString">Returned value string if section, key not found</param>
        /// <param name="result">Pointer to value string</param>
        /// <param name="size">Size of result string</param>
        /// <param name="fileName">.ini file path</param>
        /// <returns>Writes values to result pointer</returns>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true,
            CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string section,
        string key, string defaultString, string result, int size, string fileName);

        /// <summary>
        /// Creates new instance of IniFile
        /// </summary>
        /// <param name="path">IniFile path</param>
        public IniFile(string path) {
            if (!File.Exists(path)) {
                throw new FileNotFoundException();
            }
            this.path = path;
        }

        /// <summary>
        /// Returns ini file section names
        /// </summary>
        /// <returns>String array of section names</returns>
        public string[] Sections() {
            IniFileExist();
            string buffer = new string(' ', 65536);
            // With a null section the API fills the buffer with every section name, each
            // null-terminated, plus a final null. A list longer than the buffer is truncated.
            GetPrivateProfileString(null, null, null, buffer, 65536, path);
            List<string> list = new List<string>(buffer.Split('\0'));
            // Splitting leaves an empty entry from the closing double null and a last entry of
            // leftover padding spaces. Both are dropped, so the result must contain that
            // terminator.
            list.RemoveRange(list.Count - 2, 2);
            return list.ToArray();
        }

        /// <summary>
        /// Returns string keys from inside defined section
        /// </summary>
        /// <param name="section">Ini file section name</param>
        /// <returns>String array of keys inside section</returns>
        public string[] Keys(string section) {
            IniFileExist();
            string buffer = new string(' ', 32768);
            // Same layout as Sections, listing the key names of this section.
            GetPrivateProfileString(section, null, null, buffer, 32768, path);
            List<string> list = new List<string>(buffer.Split('\0'));
            list.RemoveRange(list.Count - 2, 2);
            return list.ToArray();
        }

        /// <summary>
        /// Returns key-value pairs inside section
        /// </summary>
        /// <param name="section">Ini file section name</param>
        /// <returns>HexStringPair key-value array</returns>
        public HexStringPair[] ReadSection(string section) {
            List<HexStringPair> list = new List<HexStringPair>();

            foreach (string key in Keys(section))
            {
                // Each value comes from a separate Read, so the same length limit applies.
                string result = Read(section, key);
                list.Add(new HexStringPair(key, result));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Reads string value from ini file
        /// </summary>
        /// <param name="section">Ini file section name</param>
        /// <param name="key">Ini file section key</param>
        /// <returns>String value from defined key</returns>
        public string Read(string section, string key) {
            IniFileExist();
            string result = new string(' ', 255);
            // At most 254 characters come back, because the API keeps room for the terminating
            // null.
            GetPrivateProfileString(section, key, "", result, 255, path);
            // Trim drops the unused padding after the null and any leading spaces of the value,
            // then the null itself is removed. A missing key yields "".
            result = result.Trim();
            result = result.Contains("\0") ? result.Replace("\0", "") : result;
            return result;
        }

        /// <summary>
        /// Writes new key-value pair to ini file
        /// </summary>
        /// <param name="section">Ini file section name</param>
        /// <param name="key">Ini file key</param>
        /// <param name="value">String value</param>
        public void Write(string section, string key, string value) {
            IniFileExist();
            WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// Checks existense of ini file
        /// </summary>
        private void IniFileExist() {
            // Rechecked on every call because the Path setter replaces the path without this
            // check, and the file can vanish after construction.
            if (!File.Exists(path)) {
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// Gets or sets path of IniFile
        /// </summary>
        public string Path {
            get { return path; }
            set { path = value; }
        }
    }
}
