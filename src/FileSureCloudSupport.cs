/*
 * Asks a local service on port 42005 of the loopback address to pull, and registers this install's
 * organization with the activation service. ForcePull posts a JSON dtoResult whose String1 is
 * "pull" through a WebClientWithTimeout built with 500, and returns the reply's Success flag.
 * ForcePullBackground runs ForcePull on a new thread. RegisterInstallHelper reads OrganizationID
 * from configuration and, unless bFileSureCloud is set, the text of Cloud.reg. Both methods log
 * and swallow exceptions, return false, and dispose the logging call ender in finally.
 */
using System;
using TracerX;
using Utility;
using Newtonsoft.Json;
using FileSureCommon.com.dorlemex.activation;
using System.IO;

namespace FileSureCommon
{
    public class FileSureCloudSupport
    {
        static private string CloudServiceURI = "http://127.0.0.1:42005/";

        /// <summary>
        /// Fire and forget: the bool from ForcePull is dropped, so a failed pull shows only in the
        /// log.
        /// </summary>
        public static void ForcePullBackground()
        {
            System.Threading.Thread t = new System.Threading.Thread(delegate ()
            {
                FileSureCloudSupport.ForcePull();
            });
            t.Start();
        }

        public static bool ForcePull()
        {
            Logger.CallEnder ender = BSSLog.Log.InfoCall();
            try
            {
                WebClientWithTimeout webClient = new WebClientWithTimeout(500);

                dtoResult req = new dtoResult { String1 = "pull" };
                string rString = webClient.UploadString(CloudServiceURI, JsonConvert.SerializeObject(req));
                // A null or empty reply counts as failure; otherwise the deserialized Success flag
                // is the result.
                if (string.IsNullOrEmpty(rString))
                {
                    BSSLog.Error("Nothing came back from 42005");
                    return false;
                }

                dtoResult rv = JsonConvert.DeserializeObject<dtoResult>(rString);
                return rv.Success;
            }
            catch (Exception x)
            {
                BSSLog.Error(x);
            }
            finally
            {
                if (ender != null)
                    ender.Dispose();
            }

            return false;
        }

        public static bool RegisterInstallHelper(string email, string passwordHash, bool bFileSureCloud)
        {
            Logger.CallEnder ender = BSSLog.Log.InfoCall();
            try
            {
                string strOrgID = FileSureConfiguration.GetStringValue("OrganizationID", "");
                if (string.IsNullOrEmpty(strOrgID))
                {
                    BSSLog.Error("Empty OrganizationID");
                    return false;
                }

                // Stays empty when bFileSureCloud is true and is passed on empty to
                // SetOrgDetailsWithReg.
                string strRegFile = "";
                if (!bFileSureCloud)
                {
                   
                    string strFilePath = Path.Combine(FileSureConfiguration.GetDataPath(), "Cloud.reg");
                    if (!File.Exists(strFilePath))
                    {
                        BSSLog.Error("Cloud.reg not found.  Looked in path: " + strFilePath);
                        return false;
                    }
                    strRegFile = File.ReadAllText(strFilePath);
                }
                DorleMexSupportFuncs bsSupportFuncs = new DorleMexSupportFuncs();
                ServerlessInfo org = bsSupportFuncs.GetOrgDetails(email, passwordHash);
                // Registers only when no OrgID comes back for these credentials; an existing
                // organization returns true with nothing changed. InstallHelperEmail is stored
                // even when the registration reports failure.
                if ( string.IsNullOrEmpty( org.OrgID ) )
                {
                    DTOResult result = bsSupportFuncs.SetOrgDetailsWithReg(email, passwordHash, strOrgID, strRegFile);
                    FileSureConfiguration.InstallHelperEmail = email;
                    return result.Success;
                }
                return true;
                

            }
            catch (Exception x)
            {
                BSSLog.Error(x);
            }
            finally
            {
                if (ender != null)
                    ender.Dispose();
            }
          return false;
        }


    }
}
