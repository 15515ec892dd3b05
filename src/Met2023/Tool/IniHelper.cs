/*
 * Reads and writes one INI file through the Win32 private-profile functions in kernel32. The
 * constructor fixes the file path once, and every read and write passes that path. The imports set
 * no CharSet, so strings go through the ANSI entry points. The section readers therefore decode
 * the raw bytes with the matching ANSI code page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Met2023.Tool
{
    /// <summary>
    /// 创建INI文件类。
    /// </summary>
    public class IniHelper
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSection(  //读取Ini的某个区段的所有数据(Key=Value)，返回实际长度  
            string section,
            byte[] retVal,
            int size,
            string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSectionNames(  //读取区段名，返回实际长度  
            byte[] retVal,
            int size,
            string filePath);
        //读INI文件
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        //读INI文件
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(  //读取Ini文件的某个整型值，返回值是一个整型值  
            string section,
            string key,
            int def,
            string filePath);
        //写INI文件
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string retVal, string filePath);

        /// <summary>
        /// Replaced in both constructor branches, so this default name never reaches a Win32 call.
        /// </summary>
        private string? iniFilePath = AppDomain.CurrentDomain.BaseDirectory + "DriverTest.ini";
        /// <summary>
        /// 系统 ANSI 代码页，与 ANSI 版 API 读写的字节一致；没有时(非 Windows)为 UTF-8
        /// </summary>
        private static readonly Encoding AnsiEncoding = CodePagesEncodingProvider.Instance.GetEncoding(0) ?? Encoding.UTF8;
			                
        public IniHelper(string fileName, string UrlPath = "")
        {
            // Only whether UrlPath is empty matters. Empty puts fileName.ini in a Config folder
            // under the application directory, creating the folder if needed. Anything else puts
            // fileName.inf directly in the application directory.
            if (UrlPath == "")
            {
                string configDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
                if (!Directory.Exists(configDirectory))
                {
#pragma warning disable CA1416 // 验证平台兼容性
                    Directory.CreateDirectory(configDirectory);
#pragma warning restore CA1416 // 验证平台兼容性
                }
                iniFilePath = Path.Combine(configDirectory, fileName + ".ini");

            }
            else
            {
                iniFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName + ".inf");
            }
           
        }

        /// <summary>
        /// 读取INI的某个区段的所有数据(Key=Value)，返回键-值对。
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public Dictionary<string, string> ReadSection(string section)
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            try
            {
                // A 32 KB buffer, with its upper bound 0x7FFF passed as the size. Entries come
                // back as NUL-separated key=value text, so once the trailing NULs are trimmed,
                // splitting on NUL gives one entry each.
                Byte[] buf = new Byte[0x8000];
                int sectionLen = GetPrivateProfileSection(section, buf, buf.GetUpperBound(0), iniFilePath!);
                // Text is decoded in the system ANSI code page that the ANSI API writes (UTF-8
                // where there is none).
                string[] tmp = AnsiEncoding.GetString(buf, 0, sectionLen).Trim('\0').Split('\0');
                foreach (string kvp in tmp)
                {
                    // Only the first '=' splits key from value; a line without '=' is skipped.
                    string[]? k = kvp.Split('=', 2);
                    if (k.Length < 2)
                        continue;
                    // A repeated key keeps its last value. A missing section returns length 0,
                    // which gives one empty entry that is skipped, so the dictionary stays empty.
                    // Any exception is swallowed, and whatever was collected so far is returned.
                    keyValuePairs[k[0]] = k[1];

                }
            }
            catch
            { }
            return keyValuePairs;
        }

        /// <summary>
        /// 读取INI区段名，返回区段名数组。
        /// </summary>
        /// <returns></returns>
        public string[] ReadSectionNames()
        {
            // Names beyond 1024 bytes are cut off. With no sections the result is an array holding
            // one empty string, not an empty array.
            byte[] buf = new byte[1024];
            int maxSize = GetPrivateProfileSectionNames(buf, buf.Length, iniFilePath!);
            return AnsiEncoding.GetString(buf, 0, maxSize).Trim('\0').Split('\0');
        }

        public int ReadValue(string section, string key, int defaultValue)
        {
            // The API returns defaultValue itself when the section or key is missing.
            int nreturn = GetPrivateProfileInt(section, key, defaultValue, iniFilePath!);
            try
            {
                return nreturn;
            }
            catch
            {
                return defaultValue;
            }
        }

        public string ReadValue(string section, string key, string defaultValue)
        {
            // Values longer than the 65535-character buffer are truncated, and a missing key
            // yields defaultValue.
            StringBuilder strBuilder = new StringBuilder(65535);
            GetPrivateProfileString(section, key, defaultValue, strBuilder, 65535, iniFilePath!);
            return strBuilder.ToString();
        }

        public bool ReadValue(string section, string key, bool dValue)
        {
            StringBuilder strBuilder = new StringBuilder(255);
            // The default is passed as text, so a missing key comes back as "1" or "0" and maps
            // back to dValue.
            string defaultValue = "0";
            if (dValue)
            {
                defaultValue = "1";
            }
            GetPrivateProfileString(section, key, defaultValue, strBuilder, 255, iniFilePath!);
            try
            {
                // The text "1" counts as true and "0" as false. Any other value returns the
                // caller's default.
                if (strBuilder.ToString() == "1")
                {
                    return true;
                }
                else if (strBuilder.ToString() == "0")
                {
                    return false;
                }
                else
                {
                    return dValue;
                }
            }
            catch
            {
                return dValue;
            }
        }

        public void WriteValue(string section, string key, string value)
        {
            // The return value is ignored, so a failed write is not reported to the caller.
            WritePrivateProfileString(section, key, value, iniFilePath!);
        }

        public void WriteValue(string section, string key, int value)
        {
            // The integer is stored as its decimal text, which the int ReadValue reads back.
            WritePrivateProfileString(section, key, value.ToString(), iniFilePath!);
        }
    }
}
