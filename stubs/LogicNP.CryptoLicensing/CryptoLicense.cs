// Stand-in for the LogicNP CryptoLicensing licence library and its licence server, which no
// package registry serves. It keeps only the members FileSureCryptoLicense uses and always
// refuses: Load() returns false whatever the key, setting or date, so no licence ever loads.
using System;
using System.Collections;
using System.Net;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStorageMode
    {
        ToRegistry
    }

    public class CryptoLicense
    {
        public LicenseStorageMode StorageMode { get; set; }
        public string LicenseServiceURL { get; set; }
        public string ValidationKey { get; set; }
        public string LicenseServiceSettingsFilePath { get; set; }

        /// <summary>
        /// The user data of the loaded licence; none ever loads, so it stays empty.
        /// </summary>
        private string m_userData = "";

        /// <summary>
        /// Called before each request to the licence service.
        /// </summary>
        public virtual void InitWebRequest(HttpWebRequest request)
        {
        }

        /// <summary>
        /// The licence server always refuses.
        /// </summary>
        public virtual bool Load()
        {
            return false;
        }

        /// <summary>
        /// Splits the licence's user data at the separator into "name=value" entries.
        /// </summary>
        public Hashtable ParseUserData(string separator)
        {
            Hashtable result = new Hashtable();
            foreach (string entry in m_userData.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = entry.IndexOf('=');
                if (i > 0)
                {
                    result[entry.Substring(0, i)] = entry.Substring(i + 1);
                }
            }
            return result;
        }
    }
}
