using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace FileSureCommon
{
    /// <summary>
    /// The product's configuration, kept under HKLM\SOFTWARE\DorleMex\FileSure.
    /// </summary>
    public static class FileSureConfiguration
    {
        public const string JobsExtension = "fsj";
        /// <summary>
        /// The agent's service on an endpoint.
        /// </summary>
        public const string ServiceName = "SOXAUDIT";

        public static string ProductKeyName()
        {
            return @"SOFTWARE\DorleMex\FileSure";
        }

        /// <summary>
        /// The product key's path on a remote machine, which is the same as the local one.
        /// </summary>
        public static string GetProductKeyName(bool remote)
        {
            return ProductKeyName();
        }

        private static object GetValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKeyName()))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public static string GetStringValue(string name, string defaultValue)
        {
            string value = GetValue(name) as string;
            return value ?? defaultValue;
        }

        /// <summary>
        /// The text of a value stored as Base64 of UTF-8 text protected for this machine. Throws
        /// when the value doesn't decode.
        /// </summary>
        public static string GetEncryptedStringValue(string name, string defaultValue)
        {
            string value = GetStringValue(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            byte[] clear = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(clear);
        }

        private static bool GetFlag(string name)
        {
            return Convert.ToInt32(GetValue(name) ?? 0) != 0;
        }

        public static bool SkipPing
        {
            get { return GetFlag("SkipPing"); }
        }

        public static bool CheckDeployHotfixes
        {
            get { return GetFlag("CheckDeployHotfixes"); }
        }

        public static string InstallHelperEmail
        {
            get { return GetStringValue("InstallHelperEmail", ""); }
            set
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKeyName()))
                {
                    key.SetValue("InstallHelperEmail", value);
                }
            }
        }

        /// <summary>
        /// Folder of the installation; the folder of this library when RootPath isn't set.
        /// </summary>
        public static string GetRootPath()
        {
            return GetStringValue("RootPath", Path.GetDirectoryName(typeof(FileSureConfiguration).Assembly.Location));
        }

        public static string GetDataPath()
        {
            return GetStringValue("DataPath", Path.Combine(GetRootPath(), "Data"));
        }

        public static string GetReportsPath()
        {
            return GetStringValue("ReportsPath", Path.Combine(GetDataPath(), "Reports"));
        }

        /// <summary>
        /// The proxy of the "HttpProxy" value (http://host:port), or null when none is set.
        /// </summary>
        public static WebProxy GetHttpProxy()
        {
            string proxy = GetStringValue("HttpProxy", "");
            return proxy.Length == 0 ? null : new WebProxy(proxy);
        }

        /// <summary>
        /// A .reg file that writes this machine's string and DWORD settings into the product key
        /// of an endpoint, whose agent is a 32-bit program.
        /// </summary>
        public static string BuildCloudConfigure(bool workstation, bool is32Bit)
        {
            StringBuilder reg = new StringBuilder();
            reg.Append("Windows Registry Editor Version 5.00\r\n\r\n");
            reg.AppendFormat("[HKEY_LOCAL_MACHINE\\{0}]\r\n", is32Bit ? ProductKeyName() : ProductKeyName().Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKeyName()))
            {
                foreach (string name in key == null ? new string[0] : key.GetValueNames())
                {
                    switch (key.GetValueKind(name))
                    {
                        case RegistryValueKind.String:
                            reg.AppendFormat("\"{0}\"=\"{1}\"\r\n", RegEscape(name), RegEscape((string)key.GetValue(name)));
                            break;
                        case RegistryValueKind.DWord:
                            reg.AppendFormat("\"{0}\"=dword:{1:x8}\r\n", RegEscape(name), (int)key.GetValue(name));
                            break;
                    }
                }
            }
            if (workstation)
            {
                reg.Append("\"InstatllationType\"=dword:00000002\r\n");
            }
            return reg.ToString();
        }

        private static string RegEscape(string text)
        {
            return text.Replace(@"\", @"\\").Replace("\"", "\\\"");
        }
    }
}
