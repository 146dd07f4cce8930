/*
 * Reads and writes single string values in an INI file through the Win32 profile-string functions
 * in kernel32. Each call passes the path stored at that moment, so a path changed with SetFilePath
 * applies to every later read or write.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Runtime.InteropServices;

namespace IniConfiguration
{
    /// <summary>
    /// 配置文件工具
    /// </summary>
    internal class IniFile
    {
        /// <summary>
        /// 配置文件
        /// </summary>
        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// 配置文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public string GetFilePath()
        {
            return this.filePath;
        }

        /// <summary>
        /// 配置文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFilePath(string value)
        {
            this.filePath = value;
        }

        /// <summary>
        /// 配置文件
        /// </summary>
        private string filePath;

        /// <summary>
        /// 写ini文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteValue(string section, string key, string value)
        {
            // Passing a null value removes the key, and passing a null key removes the whole
            // section. Otherwise the Win32 function creates the file, section or key when it does
            // not yet exist.
            IniFile.NativeMethods.WritePrivateProfileString(section, key, value, this.filePath);
        }

        /// <summary>
        /// 读ini文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadValue(string section, string key)
        {
            // The buffer holds 10240 characters, which matches the size passed below. Longer
            // values come back cut to fit, and a missing key yields the empty default.
            StringBuilder result = new StringBuilder(10240);
            IniFile.NativeMethods.GetPrivateProfileString(section, key, string.Empty, result, 10240, this.filePath);
            return result.ToString();
        }

        /// <summary>
        /// With no CharSet given, the strings in these declarations are marshalled as ANSI.
        /// </summary>
        private class NativeMethods
        {
            /// <summary>
            /// 写ini文件
            /// </summary>
            [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
            public static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

            /// <summary>
            /// 读ini文件
            /// </summary>
            [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
            public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string filePath);
        }
    }
}
