/*
 * Extends the CryptoLicensing license: the constructor sets registry storage, the license service
 * URL and a settings path, and the service's web requests go through the configured HTTP proxy.
 * Load parses the license's user data with "#". The product and renewal properties read that data,
 * calling Load first whenever no load has yet succeeded.
 */
using System;
using System.Collections;
using LogicNP.CryptoLicensing;
using System.Net;

namespace FileSureCommon
{
    public class FileSureCryptoLicense : LogicNP.CryptoLicensing.CryptoLicense
    {
        private bool m_bLoaded;
        private Hashtable m_userData;

        private bool Loaded
        {
            get{ return m_bLoaded;}
        }

        public FileSureCryptoLicense()
        {
            m_bLoaded = false;
            StorageMode = LogicNP.CryptoLicensing.LicenseStorageMode.ToRegistry; // add '/LS R' to lictools string!
            LicenseServiceURL = "https://activation.licensing.example/Service.asmx";
            ValidationKey = "YOUR_VALIDATION_KEY";
            LicenseServiceSettingsFilePath = "%AppDomainAppPath%App_Data\\DorleMexSettings.xml";
        }


        public override void InitWebRequest(System.Net.HttpWebRequest request)
        {
            WebProxy p = FileSureConfiguration.GetHttpProxy();
            request.Proxy = p;
        }

        
        public override bool Load()
        {
            m_bLoaded = base.Load();
            if (m_bLoaded)
            {
                m_userData = ParseUserData("#");
            }
            else
            {
                // Cleared on failure so CheckProductCode returns false and RenewalProfile returns
                // an empty string after a failed load.
                m_userData = null;
            }
            return m_bLoaded;
        }

        private bool CheckProductCode(String code)
        {
            if (m_userData == null)
                return false;
            string pc = m_userData["Product"] as string;
            // Case-insensitive match; a missing Product entry gives null, which never equals the
            // code.
            return (string.Compare(pc, code, true) == 0);
        }

        public bool IsOfficeSure
        {
            get 
            {
                // m_bLoaded stays false after a failed Load, so every later read tries Load again.
                if (!m_bLoaded)
                    Load();
                return CheckProductCode("Office");
            }
        }

        public bool IsPCISure
        {
            get
            {
                if (!m_bLoaded)
                    Load();
                return CheckProductCode("PCI");
            }
        }

        public string RenewalProfile
        {
            get
            {
                if (!m_bLoaded)
                    Load();
                if (m_userData != null)
                {
                    // Null, not empty, when the entry is missing.
                    return m_userData["RenewalProfile"] as string;
                }
                return "";
            }
        }
    }
}
