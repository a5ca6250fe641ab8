/*
 * Checks and prepares a remote Windows endpoint for deployment through WMI and file paths rather
 * than remote registry access. The installed service folder comes from a WMI query for the
 * SOXAUDIT service and is cached in m_servicePath, which GetRemoteFilePath, IsServerInstallation,
 * OkToDeploy and GetInstallationPath all share. OkToDeploy runs its checks in a fixed order and
 * returns the first failing EndpointDeployEnum code, calling StartRemoteServices before CanUseWMI.
 * SetupRegistry writes a .reg file and a batch file that imports it onto the remote C: drive and
 * runs the batch there. StopRemoteServices later stops Winmgmt only if this instance started it.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Utility;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace FileSureCommon
{
    public class ManagedFileSureEndPointNoRemoteReg : ManagedFileSureEndPoint
    {
        /// <summary>
        /// Directory of the SOXAUDIT service binary, cached after the first successful lookup; an
        /// empty or null value makes the next caller query again.
        /// </summary>
        string m_servicePath = "";
        public ManagedFileSureEndPointNoRemoteReg(string machineName): base(machineName)
        {
            m_servicePath = "";
        }

        /// <summary>
        /// Returns the binary path of the first service whose Name matches, with double quotes
        /// removed, or null when no service matches. A failed connect is logged, recorded in
        /// m_ErrorDetails and also gives null.
        /// </summary>
        public string GetPathOfService(string serviceName)
        {
            string scopeName = String.Format(@"\\{0}\root\cimv2", m_machineName);
            ManagementScope scope = null;
            try
            {
                // GetConnectionOptions may return null, in which case the scope is built with
                // default connection options.
                ConnectionOptions options = GetConnectionOptions();
                if (options != null)
                {
                    scope = new ManagementScope(scopeName, options);
                }
                else
                {
                    scope = new ManagementScope(scopeName);
                }
                scope.Connect();
            }
            catch (Exception exc)
            {
                // Error details join the outer and inner messages, for example "Access is
                // denied.\n(The RPC server is unavailable)", and fall back to the outer message
                // alone when there is no usable inner message; the same pattern repeats through
                // this class.
                if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                {
                    m_ErrorDetails = exc.Message;
                }
                else
                {
                    m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                }
                RALRAREXLog.Log.Error(exc);
                return null;
            }

            // Backslashes and single quotes are escaped so the name stays inside the WQL string
            // literal; a null name queries for an empty name.
            string safeServiceName = (serviceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            ObjectQuery wmiQuery = new ObjectQuery(String.Format("SELECT * FROM Win32_Service WHERE Name = '{0}'", safeServiceName));
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, wmiQuery))
            using (ManagementObjectCollection queryServices = searcher.Get())
            {
                // Returns from inside the loop, so only the first matching service counts; quotes
                // are stripped because PathName can wrap a path that contains spaces.
                foreach (ManagementObject service in queryServices)
                {
                    String path = service.GetPropertyValue("PathName").ToString();
                    path = path.Replace("\"", "");
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the remote path of fileName inside the service folder, or "" when the service is
        /// not found or the file is not there.
        /// </summary>
        protected virtual string GetRemoteFilePath(string fileName) //Assumes remote machine is an endpoint
        {
            if (String.IsNullOrEmpty(m_servicePath))
            {
                string pathOfSOXSvc = GetPathOfService("SOXAUDIT");
                if (String.IsNullOrEmpty(pathOfSOXSvc))
                {
                    return "";
                }
                // Only the directory is cached, so one WMI query serves every later file lookup on
                // this instance.
                m_servicePath = Path.GetDirectoryName(pathOfSOXSvc);
            }
            string path = Path.Combine(MakePathRemote(m_servicePath), fileName);
            if (!File.Exists(path))
            {
                return "";
            }
            return path;
        }
        public override bool IsServerInstallation()
        {
            using (TracerX.Logger.CallEnder ce = Utility.RALRAREXLog.Log.InfoCall())
            {
                try
                {
                    // -1 means not yet checked, and the result is then cached: FileSure.exe absent
                    // gives 2 and a false result, present gives 1 and true.
                    if (m_installationType == -1)
                    {
                        if (String.IsNullOrEmpty(GetRemoteFilePath("FileSure.exe")))
                        {
                            m_installationType = 2;
                        }
                        else
                        {
                            m_installationType = 1;
                        }
                    }
                    Utility.RALRAREXLog.Log.Info("Leaving IsServerInstallation");
                    return m_installationType != 2;
                }
                catch (Exception exc)
                {
                    Utility.RALRAREXLog.Info(m_machineName);
                    Utility.RALRAREXLog.Error(exc);
                    // Any exception gives false and leaves m_installationType at -1, so OkToDeploy
                    // treats a failed check as not a server and a later call checks again.
                    return false;
                }
            }


        }
        /// <summary>
        /// Ensures Winmgmt runs on the remote machine and returns true only when it was already
        /// running. On failure paths iErrorCode receives RemoteWMIStartFailed or
        /// ErrorAttemptingToGetServiceStatus.
        /// </summary>
        protected override bool StartRemoteServices(ref int iErrorCode)
        {
            using (TracerX.Logger.CallEnder ce = Utility.RALRAREXLog.Log.InfoCall())
            {
                ServiceController serRemote = null;
                ServiceControllerStatus status = ServiceControllerStatus.Stopped;
                try
                {
                    serRemote = new ServiceController("Winmgmt", m_machineName);
                }
                catch (Exception exc)
                {
                    if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                    {
                        m_ErrorDetails = exc.Message;
                    }
                    else
                    {
                        m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                    }
                    iErrorCode = (int) EndpointDeployEnum.ErrorAttemptingToGetServiceStatus;
                    RALRAREXLog.Log.Error(exc);
                    if (serRemote != null)
                    {
                        serRemote.Close();
                    }
                    iErrorCode = (int)EndpointDeployEnum.RemoteWMIStartFailed;
                    return false;
                }
                try
                {
                    // A failure reading Status gets its own code,
                    // ErrorAttemptingToGetServiceStatus, distinct from the start failure below.
                    status = serRemote.Status;
                }
                catch (Exception exc)
                {
                    if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                    {
                        m_ErrorDetails = exc.Message;
                    }
                    else
                    {
                        m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                    }
                    iErrorCode = (int)EndpointDeployEnum.ErrorAttemptingToGetServiceStatus;
                    RALRAREXLog.Log.Error(exc);
                    if (serRemote != null)
                    {
                        serRemote.Close();
                    }
                    return false;
                }
                // When Winmgmt is not running, the first call tries to start it and sets
                // m_bRemoteWMIStarted, while a later call with the flag already set reports
                // RemoteWMIStartFailed without trying again. Both paths return false, even right
                // after a successful Start.
                if (!(status.Equals(ServiceControllerStatus.Running))) //Attempt to start winmgmt, if not success, exit without doing anything
                {
                    if (!m_bRemoteWMIStarted)
                    {
                        try
                        {
                            serRemote.Start();
                        }
                        catch (Exception exc)
                        {
                            if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                            {
                                m_ErrorDetails = exc.Message;
                            }
                            else
                            {
                                m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                            }
                            RALRAREXLog.Log.Error("Error trying to start WMI service on " + m_machineName);
                            RALRAREXLog.Log.Error(exc);
                            RALRAREXLog.Log.Info("Leaving StartRemoteServices with false");
                            if (serRemote != null)
                            {
                                serRemote.Close();
                            }
                            iErrorCode = (int)EndpointDeployEnum.RemoteWMIStartFailed;
                            return false;
                        }
                        // The flag tells StopRemoteServices to stop Winmgmt later, so only a
                        // service that this instance started is stopped.
                        m_bRemoteWMIStarted = true;
                    }
                    else
                    {
                        iErrorCode = (int)EndpointDeployEnum.RemoteWMIStartFailed;
                        RALRAREXLog.Log.Info("WMI start failed for " + m_machineName);
                    }

                    RALRAREXLog.Log.Info("Leaving StartRemoteServices with false");
                    if (serRemote != null)
                    {
                        serRemote.Close();
                    }
                    return false;
                }
                else if (serRemote != null)
                {
                    serRemote.Close();
                }
                RALRAREXLog.Log.Info("Leaving StartRemoteServices with true");
                return true;
            }
        }

        /// <summary>
        /// Stops Winmgmt on a separate named thread, so the caller does not wait for the remote
        /// stop. Errors are logged and stored in m_ErrorDetails from that thread, and nothing is
        /// done unless m_bRemoteWMIStarted is set.
        /// </summary>
        public override void StopRemoteServices()
        {
            using (TracerX.Logger.CallEnder ce = RALRAREXLog.Log.InfoCall())
            {
                ThreadStart ts = delegate
                {
                    ServiceController sc = null;
                    if (m_bRemoteWMIStarted)
                    {
                        sc = new ServiceController("Winmgmt", m_machineName);
                        try
                        {
                            sc.Stop();
                        }
                        catch (Exception exc)
                        {
                            if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                            {
                                m_ErrorDetails = exc.Message;
                            }
                            else
                            {
                                m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                            }
                            RALRAREXLog.Log.Error("Error trying to stop WMI service on " + m_machineName);
                            RALRAREXLog.Log.Error(exc);
                        }
                        if (sc != null)
                        {
                            sc.Close();
                        }
                    }
                };
                Thread tstarter = new Thread(ts) { Name = "Stop remote services thread on " + m_machineName };
                tstarter.Start();

            }
        }

        /// <summary>
        /// Runs the checks in this order and returns the first failing one: credentials, source
        /// MSI, reachability, remote services, WMI, the blocking hotfix (only when
        /// CheckDeployHotfixes is on), fltmc.exe, .NET 2.0, then file copy. After these pass,
        /// FileSureCommon.dll in the service folder marks an existing install.
        /// </summary>
        public override int OkToDeploy()
        {
            RALRAREXLog.Log.Info("OkToDeploy");
            try
            {
                // Workstation credentials are read from configuration into the connection fields,
                // and any read failure returns WorkstationCreditialsError before the remote
                // machine is contacted.
                m_authority = FileSureConfiguration.GetEncryptedStringValue("WorkstationDomain", "");
                m_userName = FileSureConfiguration.GetEncryptedStringValue("WorkstationUserName", "");
                m_password = FileSureConfiguration.GetEncryptedStringValue("WorkstationPassword", "");
            }
            catch (Exception exc)
            {
                RALRAREXLog.Error(exc);
                return (int)EndpointDeployEnum.WorkstationCreditialsError;
            }
            if (!File.Exists(m_sourceMSI))
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.SourceMSINotFound);
                return (int)EndpointDeployEnum.SourceMSINotFound;
            }
            if (!MachineIsReachable())
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantPingMachine);
                return (int)EndpointDeployEnum.CantPingMachine;
            }
            int iErrorCode = 0;
            // Winmgmt is checked and, if needed, started here, before the WMI check that follows.
            if (!StartRemoteServices(ref iErrorCode))
            {
                return iErrorCode;
            }
            if (!CanUseWMI())
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantControl);
                return (int)EndpointDeployEnum.CantControl;
            }

            if (FileSureConfiguration.CheckDeployHotfixes && BlockingHotfix())
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.KB2918614IsInstalled);
                return (int)EndpointDeployEnum.KB2918614IsInstalled;
            }

            bool fltMcExists = FileExistsInSystemDirectory("fltmc.exe");
            if(!fltMcExists)
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.FltMcDoesNotExist);
                return (int)EndpointDeployEnum.FltMcDoesNotExist;
            }
            if (!HasDotNet2())
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.DotNet20Required);
                return (int)EndpointDeployEnum.DotNet20Required;
            }

            if (!CanCopyToRemoteAdminShare())
            {
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantCopyFiles);
                return (int)EndpointDeployEnum.CantCopyFiles;
            }

            // Finding FileSureCommon.dll marks the machine as already managed, and
            // m_remoteServicePath keeps its full remote path.
            string remoteServicePath = GetRemoteFilePath("FileSureCommon.dll");
            if (!String.IsNullOrEmpty(remoteServicePath))
            {
                m_remoteServicePath = remoteServicePath;
                m_bReallyManaged = true;
                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(remoteServicePath);
                    // The build date is the base date plus ProductBuildPart days; for example,
                    // ProductBuildPart 10 shows the base date plus 10 days in short date form next
                    // to FileVersion.
                    DateTime baseDate = new DateTime(2000, 1, 1);
                    int iBuildDate = vi.ProductBuildPart;
                    DateTime dateBuilt = baseDate.AddDays(iBuildDate);
                    string buildDate = dateBuilt.ToShortDateString();
                    m_versionNo = String.Format("v.{0}  Build date: {1}", vi.FileVersion, buildDate);

                }
                catch (Exception exc)
                {
                    if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                    {
                        m_ErrorDetails = exc.Message;
                    }
                    else
                    {
                        m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                    }
                    // An unreadable version resource leaves "Unknown", with the reason in
                    // m_ErrorDetails, and the checks below still run.
                    m_versionNo = "Unknown";
                }
                // IsServerInstallation looks for FileSure.exe in the same folder, so an existing
                // server install returns IsNotEndpoint before the status and SoxServiceExists
                // results.
                if (IsServerInstallation())
                {
                    RALRAREXLog.Log.Info(EndpointDeployEnum.IsNotEndpoint);
                    return (int)EndpointDeployEnum.IsNotEndpoint;
                }
                // m_status is not set in this method, so a prior UnableToStopService state blocks
                // redeployment here.
                if (m_status == EndpointDeployEnum.UnableToStopService)
                {
                    RALRAREXLog.Log.Info(EndpointDeployEnum.UnableToStopService);
                    return (int)EndpointDeployEnum.UnableToStopService;
                }


                RALRAREXLog.Log.Info(EndpointDeployEnum.SoxServiceExists);
                // Success codes clear m_ErrorDetails, which earlier steps such as the version read
                // may have filled.
                m_ErrorDetails = "";
                return (int)EndpointDeployEnum.SoxServiceExists;
            }

            RALRAREXLog.Log.Info(EndpointDeployEnum.AllGood);
            m_ErrorDetails = "";
            return (int)EndpointDeployEnum.AllGood;
        }

        /// <summary>
        /// Returns the cached service folder and queries SOXAUDIT on first use. When the service is
        /// not found, Path.GetDirectoryName(null) gives null, so the next call queries again.
        /// </summary>
        protected override string GetInstallationPath()
        {
            RALRAREXLog.Log.Info("GetInstallationPath");
            if (String.IsNullOrEmpty(m_servicePath))
            {
                m_servicePath = Path.GetDirectoryName(GetPathOfService("SOXAUDIT"));
            }
            return m_servicePath;
        }

        /// <summary>
        /// Applies configuration to the remote registry by file: it writes the .reg content, writes
        /// a batch that imports it with regedit /s, then runs the batch remotely. On failure it
        /// returns false with errorStr set to the exception message.
        /// </summary>
        protected override bool SetupRegistry(ref string errorStr)
        {
            using (TracerX.Logger.CallEnder ce = RALRAREXLog.Log.InfoCall())
            {
                try
                {
                    RALRAREXLog.Log.Info("Building remote reg file");
                    string localRegFileName = @"C:\FileSure.reg";
                    string remoteRegFileName = MakePathRemote(localRegFileName);
                    // BuildCloudConfigure receives the result of Is32Bit() so the registry content
                    // matches the remote machine's bitness.
                    string contents = FileSureConfiguration.BuildCloudConfigure(true, Is32Bit());

                    try
                    {
                        // The .reg file must exist before the batch runs, because the batch
                        // imports it from c:\filesure.reg on the remote machine.
                        UsefulFunctions.StringToFile(remoteRegFileName, contents);
                    }
                    catch (Exception exc)
                    {
                        if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                        {
                            m_ErrorDetails = exc.Message;
                        }
                        else
                        {
                            m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                        }
                        RALRAREXLog.Error(exc);
                        errorStr = exc.Message;
                        return false;
                    }
                    localRegFileName = @"C:\setupFileSure.Bat";
                    string remoteRegFileNameBat = MakePathRemote(localRegFileName);
                    try
                    {
                        RALRAREXLog.Log.Info("Building remote setup bat file");
                        using (StreamWriter file = new StreamWriter(remoteRegFileNameBat))
                        {
                            // The path matches the C:\FileSure.reg written above, since Windows
                            // paths are case-insensitive, and /s imports without prompting.
                            file.WriteLine(@"regedit /s c:\filesure.reg");
                        }
                    }
                    catch (Exception exc)
                    {
                        if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                        {
                            m_ErrorDetails = exc.Message;
                        }
                        else
                        {
                            m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                        }
                        RALRAREXLog.Error(exc);
                        errorStr = exc.Message;
                        return false;
                    }

                    RALRAREXLog.Log.Info("Running remote setup bat file");
                    RunOnRemoteMachineAndWait(remoteRegFileNameBat);
                    // Both files are queued with DeleteWhenPossible after
                    // RunOnRemoteMachineAndWait returns, rather than deleted at once.
                    DeleteWhenPossible.AddFile(remoteRegFileNameBat);
                    DeleteWhenPossible.AddFile(remoteRegFileName);
                    RALRAREXLog.Log.Info("Leaving SetupRegistry");

                    return true;
                }
                catch (Exception exc)
                {
                    if (exc.InnerException == null || string.IsNullOrEmpty(exc.InnerException.Message))
                    {
                        m_ErrorDetails = exc.Message;
                    }
                    else
                    {
                        m_ErrorDetails = String.Format("{0}.\n({1})", exc.Message, exc.InnerException.Message);
                    }
                    errorStr = exc.Message;
                    RALRAREXLog.Log.Error(exc);
                    RALRAREXLog.Log.Info("Leaving SetupRegistry with error");
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes the remote FileSure.reg and RunInstall.Bat, each in its own try so that a
        /// failure on the first still lets the second be tried; failures are only logged.
        /// </summary>
        protected void DeleteInstallBATFile()
        {
            using (TracerX.Logger.CallEnder ce = RALRAREXLog.Log.InfoCall())
            {

                string localRegFileName = @"C:\FileSure.reg";
                try
                {
                    string remoteRegFileName = MakePathRemote(localRegFileName);
                    File.Delete(remoteRegFileName);
                }
                catch (Exception exc)
                {
                    RALRAREXLog.Info(m_machineName);
                    RALRAREXLog.Error(exc);
                }


                localRegFileName = @"C:\RunInstall.Bat";
                try
                {
                    string remoteRegFileName = MakePathRemote(localRegFileName);
                    File.Delete(remoteRegFileName);
                }
                catch (Exception exc)
                {
                    RALRAREXLog.Info(m_machineName);
                    RALRAREXLog.Error(exc);
                }
            }
        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        protected override void RevertTaskManager()
        {
        }

    }
}
