/*
 * Reads and writes INI key/value pairs through the Win32 profile-string functions. Both calls pass
 * FilePath, so it must be set first.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Config
{
    internal class IniFile
    {
        private class NativeMethods
        {
            [DllImport("kernel32")]
            public static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

            [DllImport("kernel32")]
            public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retBuffer, int bufferSize, string filePath);
        }

        private string iniPath;

        public string FilePath
        {
            get { return iniPath; }
            set { iniPath = value; }
        }

        public void WriteIniValue(string section, string key, string value)
        {
            // The native return value is discarded, so a failed write goes unnoticed here.
            NativeMethods.WritePrivateProfileString(section, key, value, iniPath);
        }

        public string ReadIniValue(string section, string key)
        {
            // The buffer holds 10 * 1024 = 10240 characters, and longer values come back
            // truncated.
            StringBuilder value = new StringBuilder(10 * 1024);
            // A missing section or key returns the String.Empty default.
            NativeMethods.GetPrivateProfileString(section, key, String.Empty, value, 10 * 1024, iniPath);
            return value.ToString();
        }
    }
}
