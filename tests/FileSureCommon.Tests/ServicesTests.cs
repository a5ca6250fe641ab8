using System.IO;
using Xunit;

namespace FileSureCommon.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void RegisterInstallHelperRegistersANewAccountOnce()
        {
            string data = TestConfig.NewFolder();
            // Both a Cloud.reg in DataPath and an OrganizationID are needed; the next test expects
            // false when either one is missing.
            File.WriteAllText(Path.Combine(data, "Cloud.reg"), "Windows Registry Editor Version 5.00");
            TestConfig.Set("OrganizationID", "ORG-42", "DataPath", data);
            // Mono reads no application settings inside the test runner's AppDomain, which has no
            // entry assembly, so the URL of the stand-in is set here rather than in a config file.
            Properties.Settings.Default["FileSureCommon_com_dorlemex_activation_DorleMexSupportFuncs"] = "http://127.0.0.1:42006/";

            using (new StandIn("ActivationService.exe", 42006, "42006"))
            {
                Assert.True(FileSureCloudSupport.RegisterInstallHelper("ann@example.com", "hash", false));
                Assert.Equal("ann@example.com", FileSureConfiguration.InstallHelperEmail);

                // Already registered: nothing is sent and the email isn't saved again.
                FileSureConfiguration.InstallHelperEmail = "";
                Assert.True(FileSureCloudSupport.RegisterInstallHelper("ann@example.com", "hash", false));
                Assert.Equal("", FileSureConfiguration.InstallHelperEmail);
            }
        }

        [Fact]
        public void RegisterInstallHelperNeedsAnOrganizationAndARegFile()
        {
            TestConfig.Set("DataPath", TestConfig.NewFolder());
            // Only DataPath is set here, so there is no OrganizationID.
            Assert.False(FileSureCloudSupport.RegisterInstallHelper("ann@example.com", "hash", true));

            TestConfig.Set("OrganizationID", "ORG-42", "DataPath", TestConfig.NewFolder());
            // This time the organisation is set, but the new data folder holds no Cloud.reg.
            Assert.False(FileSureCloudSupport.RegisterInstallHelper("ann@example.com", "hash", false));
        }

        [Fact]
        public void ForcePullNeedsTheLocalAgent()
        {
            using (new StandIn("CloudAgent.exe", 42005, ""))
            {
                Assert.True(FileSureCloudSupport.ForcePull());
            }
            Assert.False(FileSureCloudSupport.ForcePull());
        }

        [Fact]
        public void LicenceFlagsStayOffWhenTheLicenceIsRefused()
        {
            // The licence is refused, so each flag is expected to stay off and RenewalProfile to
            // be empty rather than null.
            FileSureCryptoLicense licence = new FileSureCryptoLicense();

            Assert.False(licence.IsOfficeSure);
            Assert.False(licence.IsPCISure);
            Assert.Equal("", licence.RenewalProfile);
        }
    }
}
