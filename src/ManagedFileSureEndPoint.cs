/*
 * Checks whether a remote Windows machine can receive the FileSure endpoint package, and tracks
 * what state that machine is in. OkToDeploy runs an ordered series of probes: credentials, the
 * local MSI, ping, the RemoteRegistry and Winmgmt services, WMI access, hotfixes, fltmc.exe, .NET
 * 2.0, remote registry access, the admin share, and an existing install's versioning DLL. It
 * returns the first failing EndpointDeployEnum code and writes a line for each step to
 * m_deploymentLog. UpdateStatus repeats that check every ten seconds on the thread started by
 * UpdateStatusAsync and stores the result in m_status until StopQuerying is called. Status,
 * DeployRemove and PushConfiguration all branch on m_status together with m_bManaged, so they act
 * on the latest poll result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;
using System.ServiceProcess;
using Utility;

namespace FileSureCommon
{
    /// <summary>
    /// A FileSure endpoint is a machine we can manage.  This can be
    /// an endpoint we can manage, an existing FileSure endpoint we can
    /// manage/upgrade, a server which we can't manage or an unreachable machine.
    /// </summary>
    public class ManagedFileSureEndPoint : ManagedEndPoint
    {
        /// <summary>
        /// UNC path of FileSureCommon.dll on the target, set by OkToDeploy once an existing
        /// install's versioning DLL is found; it stays empty otherwise.
        /// </summary>
        protected string m_remoteServicePath;
        /// <summary>
        /// Polling thread created by UpdateStatusAsync; each call replaces the reference with a new
        /// thread.
        /// </summary>
        protected Thread m_getStatusThread;
        /// <summary>
        /// Result of the latest OkToDeploy poll, written by UpdateStatus and by Remove. Status,
        /// IsManageable, DeployRemove and PushConfiguration read it to decide what to show or do.
        /// </summary>
        public EndpointDeployEnum m_status;
        /// <summary>
        /// True once an existing install is detected or Deploy succeeds, and false again after
        /// Remove finishes without an exception.
        /// </summary>
        public bool m_bReallyManaged;
        /// <summary>
        /// Desired state for the machine: true asks for deployment or keeping the install, false
        /// asks for removal. DeployRemove and Status combine it with m_status.
        /// </summary>
        public bool m_bManaged;
        /// <summary>
        /// Loop flag for UpdateStatus. It is set together with m_eStopQuerying so that a sleeping
        /// poll loop wakes at once and then exits.
        /// </summary>
        protected bool m_bStopQuerying;
        /// <summary>
        /// Manual-reset event that UpdateStatus waits on between polls. Once StopQuerying sets it,
        /// every later wait returns immediately.
        /// </summary>
        protected EventWaitHandle m_eStopQuerying;
        /// <summary>
        /// Cached InstatllationType registry value. -1 means it has not been read yet. Once
        /// IsServerInstallation succeeds, the value is never read again for this instance.
        /// </summary>
        protected int m_installationType;
        /// <summary>
        /// Display text holding the remote DLL's file version and derived build date, or "Unknown"
        /// when the version info could not be read.
        /// </summary>
        public string m_versionNo;
        /// <summary>
        /// These flags record that this instance itself started the remote service.
        /// StartRemoteServices uses them to try a start only once, and StopRemoteServices uses them
        /// to stop only what it started.
        /// </summary>
        protected bool m_bRemoteRegistryStarted;
        protected bool m_bRemoteWMIStarted;

        /// <summary>
        /// Human-readable trace of the last OkToDeploy run. It is cleared at the start of each run,
        /// and GetDeployStatus returns a copy taken under its lock.
        /// </summary>
        protected SynchronizedCollection<string> m_deploymentLog;

        /// <summary>
        /// Sets every field to its "not yet probed" value. No remote call happens here; the first
        /// contact with the machine comes from OkToDeploy or the other remote methods.
        /// </summary>
        public ManagedFileSureEndPoint(string machineName)
            : base(machineName)
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                RALRAREXLog.Log.Info("ManagedFileSureEndPoint: " + machineName);
                string RootPath = FileSureConfiguration.GetRootPath();
                // The package is expected next to the configured root path. OkToDeploy fails with
                // SourceMSINotFound while this file is absent.
                m_sourceMSI = Path.Combine(RootPath, "FileSureEP.msi");
                m_remoteServicePath = "";
                m_status = EndpointDeployEnum.Unknown;
                m_bStopQuerying = false;
                // The event starts unsignalled so that UpdateStatus actually sleeps for ten
                // seconds between polls.
                m_eStopQuerying = new ManualResetEvent(false);
                m_bReallyManaged = false;
                // New endpoints default to "managed", so a clean AllGood machine shows "Marked for
                // deployment" and DeployRemove would deploy to it.
                m_bManaged = true;
                m_installationType = -1;
                m_versionNo = "";
                m_bRemoteRegistryStarted = false;
                m_bRemoteWMIStarted = false;
                m_deploymentLog = new SynchronizedCollection<string>();
            }
        }

        /// <summary>
        /// Stores explicit credentials after the machine-name constructor has run. OkToDeploy
        /// reloads m_authority, m_userName and m_password from configuration on each call, so these
        /// values last only until the first poll.
        /// </summary>
        public ManagedFileSureEndPoint(string machineName, string domain, string userName, string password)
            : this(machineName)
        {
            RALRAREXLog.Log.Info("ManagedFileSureEndPoint: " + machineName);
            m_authority = domain;
            m_userName = userName;
            m_password = password;
        }

        /// <summary>
        /// Reports whether the remote install is not a workstation install. It returns true for any
        /// InstatllationType other than 2, and false when the registry cannot be read.
        /// </summary>
        public virtual bool IsServerInstallation()
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                try
                {
                    // Only the first successful read touches the remote registry; later calls
                    // reuse the cached number.
                    if (m_installationType == -1)
                    {
                        using (RegistryKey rk = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, m_machineName))
                        {
                            string productKey = GetRemoteProductKeyPath();
                            // CreateSubKey opens the product key, or creates it when it is
                            // missing, so this probe can leave an empty key on the target.
                            using (RegistryKey wsSoxKey = rk.CreateSubKey(productKey))
                            {
                                // A missing value defaults to 1, which makes a machine without the
                                // value count as a server installation.
                                m_installationType = (int)wsSoxKey.GetValue("InstatllationType", 1);
                            }
                        }
                    }
                    RALRAREXLog.Log.Info("Leaving IsServerInstallation");
                    // SetupRegistry writes 2 for pushed installs, so only those report false here.
                    return m_installationType != 2;
                }
                catch (Exception e)
                {
                    RALRAREXLog.Info(m_machineName);
                    RALRAREXLog.Error(e);
                    // A failure leaves m_installationType at -1, so the next call tries the remote
                    // read again.
                    return false;
                }
            }
        }

        /// <summary>
        /// Makes sure RemoteRegistry and then Winmgmt are running on the target. It returns true
        /// only when both already report Running. On failure it fills m_ErrorDetails and
        /// iErrorCode, and closes the controller before each return.
        /// </summary>
        protected virtual bool StartRemoteServices(ref int iErrorCode)
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                ServiceController remSrv = null;
                ServiceControllerStatus status = ServiceControllerStatus.Stopped;
                try
                {
                    // Creating the controller and calling Refresh can throw when the machine or
                    // the service manager is not reachable with the current rights; that case maps
                    // to ErrorAttemptingToGetServiceStatus.
                    remSrv = new ServiceController("RemoteRegistry", m_machineName);
                    remSrv.Refresh();
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                                    string.IsNullOrEmpty(e.InnerException.Message))
                        m_ErrorDetails = e.Message;
                    else
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                    iErrorCode = (int)EndpointDeployEnum.ErrorAttemptingToGetServiceStatus;
                    RALRAREXLog.Log.Error(e);
                    if (remSrv != null)
                        remSrv.Close();
                    return false;
                }

                try
                {
                    status = remSrv.Status;
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                               string.IsNullOrEmpty(e.InnerException.Message))
                        m_ErrorDetails = e.Message;
                    else
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                    iErrorCode = (int)EndpointDeployEnum.ErrorAttemptingToGetServiceStatus;
                    RALRAREXLog.Log.Error(e);
                    if (remSrv != null)
                        remSrv.Close();
                    return false;

                }

                // A service that is not running makes this call return false even when the start
                // request succeeds. The caller is expected to poll again, and a later call sees
                // Running and moves on.
                if (!status.Equals(ServiceControllerStatus.Running))
                {
                    // A start is attempted only once per instance. If the service is still not
                    // running on a later poll, the else branch reports RemoteRegistryStartFailed
                    // instead of trying again.
                    if (!m_bRemoteRegistryStarted)
                    {
                        try
                        {
                            remSrv.Start();
                        }
                        catch (InvalidOperationException e)
                        {
                            if (e.InnerException == null ||
                                string.IsNullOrEmpty(e.InnerException.Message))
                                m_ErrorDetails = e.Message;
                            else
                                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                            iErrorCode = (int)EndpointDeployEnum.InvalidOperation;
                            RALRAREXLog.Log.Error(e);
                            if (remSrv != null)
                                remSrv.Close();
                            return false;
                        }
                        catch (Exception e)
                        {
                            if (e.InnerException == null ||
                                string.IsNullOrEmpty(e.InnerException.Message))
                                m_ErrorDetails = e.Message;
                            else
                                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                            RALRAREXLog.Log.Error("Error trying to start Remote registry service on " + m_machineName);
                            RALRAREXLog.Log.Error(e);
                            if (remSrv != null)
                                remSrv.Close();
                            iErrorCode = (int)EndpointDeployEnum.RemoteRegistryStartFailed;
                            return false;
                        }
                        // After a successful start request iErrorCode is left untouched, so
                        // OkToDeploy, which passes in 0, gets 0 back for this poll.
                        m_bRemoteRegistryStarted = true;
                    }
                    else
                    {
                        RALRAREXLog.Log.Info("Remote Registry start failed for " + m_machineName);
                        iErrorCode = (int)EndpointDeployEnum.RemoteRegistryStartFailed;
                    }
                    RALRAREXLog.Log.Info("Leaving StartRemoteServices with false");
                    if (remSrv != null)
                        remSrv.Close();
                    // A Winmgmt check happens only once RemoteRegistry is Running, so at most one
                    // service start is requested per call.
                    return false;
                }
                
                if (remSrv != null)
                    remSrv.Close();

                try
                {
                    // The same controller variable is reused for Winmgmt after the RemoteRegistry
                    // controller has been closed.
                    remSrv = new ServiceController("Winmgmt", m_machineName);
                    remSrv.Refresh();
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                                string.IsNullOrEmpty(e.InnerException.Message))
                        m_ErrorDetails = e.Message;
                    else
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                    iErrorCode = (int)EndpointDeployEnum.ErrorAttemptingToGetServiceStatus;
                    RALRAREXLog.Log.Error(e);
                    if (remSrv != null)
                        remSrv.Close();
                    // The later assignment wins, so a failure to create the Winmgmt controller
                    // reports RemoteWMIStartFailed.
                    iErrorCode = (int)EndpointDeployEnum.RemoteWMIStartFailed;
                    return false;
                }

                try
                {
                    status = remSrv.Status;
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                               string.IsNullOrEmpty(e.InnerException.Message))
                        m_ErrorDetails = e.Message;
                    else
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                    iErrorCode = (int)EndpointDeployEnum.ErrorAttemptingToGetServiceStatus;
                    RALRAREXLog.Log.Error(e);
                    if (remSrv != null)
                        remSrv.Close();
                    return false;

                }

                // The logic mirrors RemoteRegistry: one start attempt guarded by
                // m_bRemoteWMIStarted, then RemoteWMIStartFailed on later polls if it still is not
                // running.
                if (!status.Equals(ServiceControllerStatus.Running))
                {
                    if (!m_bRemoteWMIStarted)
                    {
                        try
                        {
                            remSrv.Start();
                        }
                        catch (Exception e)
                        {
                            if (e.InnerException == null ||
                                string.IsNullOrEmpty(e.InnerException.Message))
                                m_ErrorDetails = e.Message;
                            else
                                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                            RALRAREXLog.Log.Error("Error trying to start WMI service on " + m_machineName);
                            RALRAREXLog.Log.Error(e);
                            RALRAREXLog.Log.Info("Leaving StartRemoteServices with false");
                            if (remSrv != null)
                                remSrv.Close();
                            iErrorCode = (int)EndpointDeployEnum.RemoteWMIStartFailed;
                            return false;

                        }
                        m_bRemoteWMIStarted = true;
                    }
                    else
                    {
                        iErrorCode = (int)EndpointDeployEnum.RemoteWMIStartFailed;
                        RALRAREXLog.Log.Info("WMI start failed for " + m_machineName);
                    }
                    RALRAREXLog.Log.Info("Leaving StartRemoteServices with false");
                    if (remSrv != null)
                        remSrv.Close();
                    return false;

                }                
                if (remSrv != null)
                    remSrv.Close();
                RALRAREXLog.Log.Info("Leaving StartRemoteServices with true");                
                // Reached only when both services reported Running during this call.
                return true;
            }
        }

        /// <summary>
        /// Stops, on a separate named thread, whichever of the two services this instance started,
        /// and returns without waiting for the thread. Failures are logged and copied into
        /// m_ErrorDetails, and the started flags are not reset.
        /// </summary>
        public virtual void StopRemoteServices()
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                ThreadStart th = () =>
                {
                    ServiceController sc = null;
                    // Only a service this instance started is stopped, so a RemoteRegistry that
                    // was already running on the target is left alone.
                    if (m_bRemoteRegistryStarted)
                    {
                        sc = new ServiceController("RemoteRegistry", m_machineName);
                        try
                        {
                            sc.Stop();
                        }
                        catch (Exception e)
                        {
                            if (e.InnerException == null ||
                                string.IsNullOrEmpty(e.InnerException.Message))
                                m_ErrorDetails = e.Message;
                            else
                                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                            RALRAREXLog.Log.Error("Error trying to stop RemoteRegistry service on " + m_machineName);
                            RALRAREXLog.Log.Error(e);
                        }
                        if (sc != null)
                            sc.Close();
                    }
                    // Winmgmt is handled independently, so a failure to stop RemoteRegistry does
                    // not prevent this attempt.
                    if (m_bRemoteWMIStarted)
                    {
                        sc = new ServiceController("Winmgmt", m_machineName);
                        try
                        {
                            sc.Stop();
                        }
                        catch (Exception e)
                        {
                            if (e.InnerException == null ||
                                string.IsNullOrEmpty(e.InnerException.Message))
                                m_ErrorDetails = e.Message;
                            else
                                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                            RALRAREXLog.Log.Error("Error trying to stop WMI service on " + m_machineName);
                            RALRAREXLog.Log.Error(e);
                        }
                        if (sc != null)
                            sc.Close();
                    }
                };
                // The thread is started and not joined, so the caller cannot tell when, or
                // whether, the stops completed.
                Thread tt = new Thread(th);
                tt.Name = "Stop remote services thread on " + m_machineName;
                tt.Start();
            }
        }
        /// <summary>
        /// Lists the HotFixID of every Win32_QuickFixEngineering entry on the target through WMI,
        /// using the root\cimv2 namespace of the remote machine.
        /// </summary>
        protected virtual List<string> InstalledHotfixes()
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                List<string> results = new List<string>();
                ObjectQuery query = new ObjectQuery("Select * from Win32_QuickFixEngineering");
                try
                {
                    // The scope is built without connection options, so it connects with the
                    // current process identity and not with m_userName.
                    ManagementScope theScope = new ManagementScope(@"\\" + m_machineName + @"\root\cimv2");
                    using (ManagementObjectSearcher mosSearchObject = new ManagementObjectSearcher(theScope, query))
                    using (ManagementObjectCollection moCollection = mosSearchObject.Get())
                    {
                        foreach (ManagementObject mo in moCollection)
                        {
                            // Each management object is disposed as soon as its ID has been
                            // copied.
                            using (mo)
                            {
                                results.Add(mo["HotFixID"].ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one partway through enumeration, is only logged. The
                    // caller then gets whatever was collected, possibly an empty list.
                    RALRAREXLog.Error(e);
                }
                return results;
            }
        }

        /// <summary>
        /// Queries the installed hotfixes each time it is called. It is true only when KB2918614 is
        /// present and KB3008627 is absent, so an empty list from a failed query counts as not
        /// blocking.
        /// </summary>
        protected bool BlockingHotfix()
        {
            List<string> hotfixes = InstalledHotfixes();
            return hotfixes.Contains("KB2918614") && !hotfixes.Contains("KB3008627"); 
        }

        /// <summary>
        /// Runs the deployment checks in a fixed order and returns the first failing
        /// EndpointDeployEnum code as an int. Later steps rely on earlier ones: registry and WMI
        /// access need the services started, and the existing-install probe needs registry and
        /// share access. A machine that passes everything returns AllGood, or, when FileSure is
        /// already installed, SoxServiceExists, IsNotEndpoint or UnableToStopService.
        /// </summary>
        public override int OkToDeploy()
        {
            RALRAREXLog.Log.Info("OkToDeploy");
            // The log describes only the current run; GetDeployStatus copies it under its lock, so
            // readers see a snapshot.
            m_deploymentLog.Clear();
            // check authentication
            try
            {
                // Workstation credentials are reloaded on every call, so configuration changes
                // take effect at the next poll. A decryption failure ends the check with
                // WorkstationCreditialsError.
                m_authority = FileSureConfiguration.GetEncryptedStringValue("WorkstationDomain", "");
                m_userName = FileSureConfiguration.GetEncryptedStringValue("WorkstationUserName", "");
                m_password = FileSureConfiguration.GetEncryptedStringValue("WorkstationPassword", "");
            }
            catch(Exception e)
            {
                RALRAREXLog.Error(e);
                m_deploymentLog.Add("Encrypted credentials are invalid.  This shouldn't happen.");
                return (int)EndpointDeployEnum.WorkstationCreditialsError;
            }
            m_deploymentLog.Add("Credentials are encrypted correctly.");
            
            // Check for source file
            if (!File.Exists(m_sourceMSI))
            {
                // A missing local package is checked before any network call, so it is reported
                // even for unreachable machines.
                RALRAREXLog.Log.Info(EndpointDeployEnum.SourceMSINotFound);
                m_deploymentLog.Add("Source package wasn't found.");
                return (int)EndpointDeployEnum.SourceMSINotFound;
            }
            m_deploymentLog.Add("Source package was found.");

            // is machine alive
            if (!MachineIsReachable())
            {
                // MachineIsReachable returns true without a ping when SkipPing is configured.
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantPingMachine);
                m_deploymentLog.Add("Unable to ping machine");
                return (int)EndpointDeployEnum.CantPingMachine;
            }
            m_deploymentLog.Add("Machine is ping-able.");

            // StartRemoteServices changes this value only on the paths that set an error code; see
            // that method for the one path that returns false and leaves it at 0.
            int iErrorCode = 0;

            // start remote services if not started
            if (!StartRemoteServices(ref iErrorCode))
            {
                // The returned value is the code chosen by StartRemoteServices, not a fixed enum
                // member.
                m_deploymentLog.Add(string.Format("Unable to start remote services. Error code: {0}.", iErrorCode));
                return iErrorCode;
            }
            m_deploymentLog.Add("Able to start remote services.");

            // get wmi from box to see if could use it
            if (!CanUseWMI())
            {
                // CanUseWMI is tested before the hotfix check, which also depends on WMI access.
                m_deploymentLog.Add("Unable to use WMI.");
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantControl);
                return (int)EndpointDeployEnum.CantControl;
            }
            m_deploymentLog.Add("Able to use WMI.");

            // Check hotfix KB2918614
            if (FileSureConfiguration.CheckDeployHotfixes && BlockingHotfix())
            {
                // The hotfix check runs only when CheckDeployHotfixes is enabled; otherwise this
                // step always passes.
                m_deploymentLog.Add("There is a blocking hotfix.");
                RALRAREXLog.Log.Info(EndpointDeployEnum.KB2918614IsInstalled);
                return (int)EndpointDeployEnum.KB2918614IsInstalled;
            }
            m_deploymentLog.Add("No blocking hotfixes were found.");

            // make sure fltmc.exe exists
            bool bFltMcExists = FileExistsInSystemDirectory("fltmc.exe");
            // Missing fltmc.exe in the target's system directory stops deployment with
            // FltMcDoesNotExist.
            if (!bFltMcExists)
            {
                m_deploymentLog.Add("Filter Manager wasn't found.");
                RALRAREXLog.Log.Info(EndpointDeployEnum.FltMcDoesNotExist);
                return (int)EndpointDeployEnum.FltMcDoesNotExist;
            }
            m_deploymentLog.Add("Filter Manager was found.");

            if (!this.HasDotNet2())
            {
                m_deploymentLog.Add("Microsoft .Net Framework version 2.0 wasn't found.");
                RALRAREXLog.Log.Info(EndpointDeployEnum.DotNet20Required);
                return (int)EndpointDeployEnum.DotNet20Required;
            }
            m_deploymentLog.Add("Microsoft .Net Framework version 2.0 was found.");
            // now we start getting registry access
            RegistryKey Key = null;
            try
            {
                // The remote registry connection depends on the RemoteRegistry service confirmed
                // earlier in this run.
                Key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, m_machineName);
            }
            catch(Exception e)
            {
                if (e.InnerException == null ||
                    string.IsNullOrEmpty(e.InnerException.Message))
                    m_ErrorDetails = e.Message;
                else
                    m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                m_deploymentLog.Add("Unable to access remote registry.");
                m_deploymentLog.Add(m_ErrorDetails);
                RALRAREXLog.Log.Error(e);
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantAccessRegistry);
                if (Key != null)
                    Key.Close();
                return (int)EndpointDeployEnum.CantAccessRegistry;
            }
            m_deploymentLog.Add("Able to access remote registry.");
            // The path comes from configuration in its remote form (GetProductKeyName(true)).
            string productKey = GetRemoteProductKeyPath();

            RegistryKey wsSoxKey = null;
            try
            {
                // Creating the product key proves write access. It also leaves the key on the
                // target even when later checks fail.
                wsSoxKey = Key.CreateSubKey(productKey);
            }
            catch (Exception e)
            {
                if (e.InnerException == null ||
                    string.IsNullOrEmpty(e.InnerException.Message))
                    m_ErrorDetails = e.Message;
                else
                    m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                m_deploymentLog.Add("Unable to create remote registry keys.");
                m_deploymentLog.Add(m_ErrorDetails);
                Key.Close();
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantWriteToRegistry);
                return (int)EndpointDeployEnum.CantWriteToRegistry;
            }
            m_deploymentLog.Add("Able to create remote registry keys.");

            // Checked after the registry probes, so a machine that fails on the registry never
            // reaches the share test.
            if (!CanCopyToRemoteAdminShare())
            {
                m_deploymentLog.Add("Unable to copy to the remote admin share.");
                Key.Close();
                wsSoxKey.Close();
                RALRAREXLog.Log.Info(EndpointDeployEnum.CantCopyFiles);
                return (int)EndpointDeployEnum.CantCopyFiles;
            }
            m_deploymentLog.Add("Able to copy to the remote admin share.");
            if (wsSoxKey != null)
            {
                m_deploymentLog.Add("Found FileSure registry key.");
                // RootPath is set only for an existing install. An empty or missing value falls
                // through to the AllGood result.
                string rootPath = (string)wsSoxKey.GetValue("RootPath","");

                if (rootPath != null && rootPath.Trim().Length != 0)
                {
                    // The DLL is looked up over the network through the remote form of RootPath
                    // produced by MakePathRemote; finding it is what counts as "already
                    // installed".
                    string path = Path.Combine(MakePathRemote(rootPath), "FileSureCommon.dll");
                    if (File.Exists(path))
                    {
                        m_deploymentLog.Add("Found DLL used for versioning.");
                        m_remoteServicePath = path;
                        Key.Close();
                        wsSoxKey.Close();
                        // Both keys are closed here because every branch below returns without
                        // reaching the common close at the end.
                        m_bReallyManaged = true;
                        try
                        {
                            FileVersionInfo vi = FileVersionInfo.GetVersionInfo(m_remoteServicePath);
                            DateTime buildDate = new DateTime(2000, 1, 1);
                            int iBuildDate = vi.ProductBuildPart;
                            // ProductBuildPart is used as a number of days after the base date.
                            // For example, a build part of 7 yields a date one week after that
                            // base.
                            DateTime dateBuilt = buildDate.AddDays(iBuildDate);
                            string strBuilt = dateBuilt.ToShortDateString();
                            m_versionNo = string.Format("v.{0}  Build date: {1}", vi.FileVersion, strBuilt);

                        }
                        catch (Exception e)
                        {
                            if (e.InnerException == null ||
                               string.IsNullOrEmpty(e.InnerException.Message))
                                m_ErrorDetails = e.Message;
                            else
                                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                            m_deploymentLog.Add("Unable to get version details for FileSureCommon.dll");
                            m_versionNo = "Unknown";
                        }
                        // An install whose InstatllationType is not 2 is reported as
                        // IsNotEndpoint, which Status shows as "Managed Server".
                        if (IsServerInstallation())
                        {
                            m_deploymentLog.Add("The target isn't an workstation");
                            RALRAREXLog.Log.Info(EndpointDeployEnum.IsNotEndpoint);
                            return (int)EndpointDeployEnum.IsNotEndpoint;
                        }
                        else if (m_status == EndpointDeployEnum.UnableToStopService)
                        {
                            // UnableToStopService is set by Remove. While that status holds and
                            // the install is still found, each poll keeps returning it instead of
                            // switching back to SoxServiceExists.
                            m_deploymentLog.Add("Unable to stop the remote FileSure service.");
                            RALRAREXLog.Log.Info(EndpointDeployEnum.UnableToStopService);
                            return (int)EndpointDeployEnum.UnableToStopService;
                        }
                        else
                        {
                            // m_ErrorDetails is cleared because an existing workstation install is
                            // a normal result, not an error.
                            m_deploymentLog.Add("Unable to stop the remote FileSure service.");
                            RALRAREXLog.Log.Info(EndpointDeployEnum.SoxServiceExists);
                            m_ErrorDetails = "";
                            return (int)EndpointDeployEnum.SoxServiceExists;
                        }
                    }
                    else
                    {
                        m_deploymentLog.Add("Unable to find DLL used for versioning");
                    }
                }
            }
            // This point is reached both with no RootPath value and with a RootPath whose DLL is
            // missing; both count as a clean target.
            Key.Close();
            wsSoxKey.Close();
            RALRAREXLog.Log.Info(EndpointDeployEnum.AllGood);
            m_deploymentLog.Add("Everything looks good.");
            m_ErrorDetails = "";
            return (int)EndpointDeployEnum.AllGood;
        }

        /// <summary>
        /// Returns a copy, so a running OkToDeploy that clears or extends the log does not disturb
        /// the caller.
        /// </summary>
        public virtual List<string> GetDeployStatus()
        {
            // Locking SyncRoot blocks Add and Clear from OkToDeploy while the copy is made, so the
            // list never mixes two runs midway.
            lock (m_deploymentLog.SyncRoot)
            {
                return new List<string>(m_deploymentLog);
            }
        }

        /// <summary>
        /// Gets the installlog from the remote machine.  Is only necessary if the installation
        /// wasn't started, but we do need to suck this back anyway.
        /// </summary>
        /// <returns>A string containing the install log.</returns>
        public virtual string GetInstallLog()
        {
            // The log is read from the root of the target's C$ administrative share; GetFileName
            // leaves the fixed name unchanged.
            string remotePath = string.Format(@"\\{0}\c$\{1}", m_machineName, Path.GetFileName("install.log"));

            if (!File.Exists(remotePath))
                return "Install log doesn't exist";
            return UsefulFunctions.ReadSharedFile(remotePath);
        }

        /// <summary>
        /// Returns the remote install's RootPath, or an empty string when the value is absent or
        /// blank. Like the other probes, it creates the product key on the target if it is missing.
        /// </summary>
        protected override string GetInstallationPath()
        {
            RALRAREXLog.Log.Info("GetInstallationPath");
            using (RegistryKey Key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, m_machineName))
            {
                string productKey = GetRemoteProductKeyPath();

                using (RegistryKey wsSoxKey = Key.CreateSubKey(productKey))
                {
                    if (wsSoxKey != null)
                    {

                        string result = (string)wsSoxKey.GetValue("RootPath","");
                        if (result != null && result.Trim().Length != 0)
                        {
                            RALRAREXLog.Log.Info("Leaving GetInstallationPath with " + result);
                            return result;
                        }
                    }
                }
            }
            RALRAREXLog.Log.Info("Leaving GetInstallationPath with empty string");
            return "";
        }


        /// <summary>
        /// SkipPing lets machines that block ICMP pass the reachability step; otherwise the base
        /// class's check decides.
        /// </summary>
        public override bool MachineIsReachable()
        {
            if (FileSureConfiguration.SkipPing)
                return true;

            return base.MachineIsReachable();
        }
        /// <summary>
        /// Gets registry key path on the remote machine.  Keys will still
        /// have to use local = true when calling setvalue and getvalue.
        /// </summary>
        /// <returns></returns>
        protected string GetRemoteProductKeyPath()
        {
            // The returned path is used with remote registry base keys by IsServerInstallation,
            // OkToDeploy, GetInstallationPath and SetupRegistry.
            RALRAREXLog.Log.Info("GetRemoteProductKeyPath");
            return FileSureConfiguration.GetProductKeyName(true);
        }

        /// <summary>
        /// Setups the specific endpoint registry keys and stuff 
        /// </summary>
        /// <returns>true if it works, false otherwise</returns>
        protected override bool SetupRegistry(ref string errorStr)
        {
            // Configures the target as a workstation that pushes data to and pulls configuration
            // from this machine. It writes fixed settings and copies selected values from the
            // local product key. On any exception it closes whatever keys were opened, sets
            // errorStr and m_ErrorDetails, and returns false.
            using (RALRAREXLog.Log.InfoCall())
            {
                RegistryKey Key = null;
                RegistryKey wsSoxKey = null;
                RegistryKey localKey = null;
                try
                {
                    // open key for specified machine
                    Key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, m_machineName);
                    string productKey = GetRemoteProductKeyPath();
                    wsSoxKey = Key.CreateSubKey(productKey);

                    //get local key
                    localKey = Registry.LocalMachine.OpenSubKey(FileSureConfiguration.ProductKeyName());
                    // A missing local product key or LogFolder value makes the following lines
                    // throw, which ends up in the catch and returns false.
                    string _path = (string)localKey.GetValue("LogFolder");

                    string machineName = System.Environment.MachineName;
                    // The local folder is turned into an admin-share UNC path on this machine. For
                    // example, "C:\Logs" on MASTER becomes "\\MASTER\C$\Logs".
                    _path = _path.Replace(':', '$');

                    string path = string.Format(@"\\{0}\{1}", machineName, _path);

                    // RunningInWowLayer decides the MasterIs64Bit flag, so the endpoint learns
                    // whether this process runs under WOW64.
                    if (UsefulFunctions.RunningInWowLayer())
                        wsSoxKey.SetValue("MasterIs64Bit", 1);
                    else
                        wsSoxKey.SetValue("MasterIs64Bit", 0);
                    wsSoxKey.SetValue("PushToFolder", 1);
                    wsSoxKey.SetValue("PushRate", 2);
                    wsSoxKey.SetValue("PushFolder", path);
                    wsSoxKey.SetValue("PullFromMaster", 1);
                    wsSoxKey.SetValue("PullRate", 2);
                    wsSoxKey.SetValue("MasterMachine", machineName);
                    wsSoxKey.SetValue("PullConfigurationFromMaster", 1);
                    // Writing 2 is what later makes IsServerInstallation return false for this
                    // target.
                    wsSoxKey.SetValue("InstatllationType", 2);
                    // CopyRegValueToRemoteMachine copies each named value from the local product
                    // key into the remote one.
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "DontLoadGroups");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "DomainName");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "UserName");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "Password");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "IgnoreDirectories");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "IgnoreLocalSystem");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "IncludeOrExclude");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "FileFilters");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "FolderFilters");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "ProcessFilters");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "CollaspeOpenReadWriteInMin");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "ConsolidationInterval");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "PollingRate");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "DLP");
                    CopyRegValueToRemoteMachine(wsSoxKey, localKey, "ServerID");
                    // Keys are closed explicitly on success; the catch block closes them on
                    // failure, checking each for null first.
                    localKey.Close();
                    wsSoxKey.Close();
                    Key.Close();
                    RALRAREXLog.Log.Info("Leaving SetupRegistry");
                    return true;
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                        string.IsNullOrEmpty(e.InnerException.Message))
                    {
                        m_ErrorDetails = e.Message;
                    }
                    else
                    {
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                    }
                    // The caller gets only the outer message, while m_ErrorDetails also carries
                    // the inner exception text when there is one.
                    errorStr = e.Message;
                    RALRAREXLog.Log.Error(e);
                    if (localKey != null)
                        localKey.Close();
                    if (wsSoxKey != null)
                        wsSoxKey.Close();
                    if (Key != null)
                        Key.Close();
                    RALRAREXLog.Log.Info("Leaving SetupRegistry with error");
                    return false;
                }
            }
        }
        /// <summary>
        /// Is this endpoint a managed FileSure Box
        /// </summary>
        /// <returns></returns>
        public bool IsManageable()
        {
            // True for a clean target (AllGood) or an existing workstation install
            // (SoxServiceExists); every other status, including IsNotEndpoint, is false.
            return (m_status == EndpointDeployEnum.SoxServiceExists ||
                m_status == EndpointDeployEnum.AllGood);
        }

        /// <summary>
        /// Updates status indefinately.  This should usually be called for its own thread
        /// to control whether to stop updating.
        /// </summary>
        public void UpdateStatus()
        {
            // The loop runs until StopQuerying, so the call blocks its thread; UpdateStatusAsync
            // gives it a dedicated one.
            while (!m_bStopQuerying)
            {
                try
                {
                    // An exception keeps the previous m_status and only logs the error, so one
                    // failed poll does not end the loop.
                    m_status = (EndpointDeployEnum)OkToDeploy();
                }
                catch (Exception e)
                {
                    RALRAREXLog.Error(e);
                }
                // Waits up to 10000 ms between polls. Once StopQuerying sets the event, the wait
                // ends at once and the loop condition is checked again.
                m_eStopQuerying.WaitOne(10000, false);
            }
        }

        /// <summary>
        /// Stops querying
        /// </summary>
        public void StopQuerying()
        {
            // The flag is set before the event so that the woken loop sees it and exits, instead
            // of polling again.
            m_bStopQuerying = true;
            m_eStopQuerying.Set();
        }

        /// <summary>
        /// Starts status thread.
        /// </summary>
        public void UpdateStatusAsync()
        {
            RALRAREXLog.Log.Info("UpdateStatusAsync");
            // Each call starts a new polling thread. Calling it twice without StopQuerying leaves
            // two loops writing m_status.
            m_getStatusThread = new Thread(new ThreadStart(UpdateStatus));
            m_getStatusThread.Name = m_machineName + " Update Status";
            m_getStatusThread.Start();
        }

        /// <summary>
        /// Gets the status of the endpoint.
        /// </summary>
        public string Status
        {
            get
            {
                // While the base class's deploy thread is running, its progress text takes
                // priority over the polled status.
                if (m_deployThread != null && m_deployThread.IsAlive)
                    return DeployStatus;
                switch (m_status)
                {
                    case EndpointDeployEnum.AllGood:
                        // For AllGood, m_bManaged separates a target waiting for deployment from
                        // one that will be left alone.
                        if (m_bManaged)
                            return "Marked for deployment";
                        else
                            return "Unmanaged";
                    case EndpointDeployEnum.FltMcDoesNotExist:
                        return "Filter manager not installed";
                    case EndpointDeployEnum.SoxServiceExists:
                        if (m_bManaged)
                        {
                            // This calls IsServerInstallation, which can reach the remote registry
                            // the first time, so reading Status may block.
                            if (IsServerInstallation())
                                return "Managed Server " + m_versionNo;
                            else
                                return "Managed Workstation " + m_versionNo;
                        }
                        else
                            return "Marked for removal";
                    case EndpointDeployEnum.IsNotEndpoint:
                        return "Managed Server";
                    case EndpointDeployEnum.CantPingMachine:
                        return "Machine unreachable (Ping test failed)";
                    case EndpointDeployEnum.CantControl:
                        return "Denied WMI access";
                    case EndpointDeployEnum.KB2918614IsInstalled:
                        return "KB2918614 is preventing the install.  Apply KB3008627.";
                    case EndpointDeployEnum.ArchitectureNotSupported:
                        return "Only 32 bit systems are supported";
                    case EndpointDeployEnum.CantCopyFiles:
                        return "Unable to copy files to remote machine.";
                    case EndpointDeployEnum.CantAccessRegistry:
                        return "Unable to access remote registry.";
                    case EndpointDeployEnum.CantWriteToRegistry:
                        return "Unable to write to remote registry.";
                    case EndpointDeployEnum.SourceMSINotFound:
                        return "Source install package not found";
                    case EndpointDeployEnum.Unknown:
                        return "Unknown";
                    case EndpointDeployEnum.Querying:
                        return "Querying";
                    case EndpointDeployEnum.DotNet20Required:
                        return "Microsoft .NET Framework 2.0 is missing";
                    case EndpointDeployEnum.UnableToStopService:
                        return "Unable to stop " + FileSureConfiguration.ServiceName;
                    case EndpointDeployEnum.AttemptingToStartRemoteServices:
                        return "Attempting to start dependent services";
                    case EndpointDeployEnum.ErrorAttemptingToGetServiceStatus:
                        return "Failed to get remote services status.  Do you have access?";
                    case EndpointDeployEnum.RemoteRegistryStartFailed:
                        return "Failed to start remote registry service";
                    case EndpointDeployEnum.RemoteWMIStartFailed:
                        return "Failed to start remote Windows Management Instrumentation service";
                    case EndpointDeployEnum.InvalidOperation:
                        return "Unable to start remote registry service.  Is it disabled?";
                    default:
                        return "Unknown status";
                }
            }
        }

        protected override void Deploy()
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                try
                {
                    // The flag is set only when base.Deploy returns normally. An exception leaves
                    // it unchanged and is recorded in m_ErrorDetails without being logged.
                    base.Deploy();
                    m_bReallyManaged = true;
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                            string.IsNullOrEmpty(e.InnerException.Message))
                        m_ErrorDetails = e.Message;
                    else
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                }
            }
        }

        public override void Remove()
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                try
                {
                    base.Remove();
                    // When base.Remove leaves the deploy status at StoppingService, this is
                    // treated as a failed stop: m_status records it, and the deploy status goes
                    // back to Idle so Status stops showing deploy progress.
                    if (m_deployStatus == DeployStatusEnum.StoppingService)
                    {
                        m_status = EndpointDeployEnum.UnableToStopService;
                        m_deployStatus = DeployStatusEnum.Idle;
                    }
                    m_bReallyManaged = false;
                }
                catch (Exception e)
                {
                    if (e.InnerException == null ||
                            string.IsNullOrEmpty(e.InnerException.Message))
                        m_ErrorDetails = e.Message;
                    else
                        m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
                    RALRAREXLog.Log.Error(e);
                }
            }
        }
        /// <summary>
        /// Install or remove, depending on whether m_bManaged is true or false
        /// </summary>
        public void DeployRemove()
        {
            // Acts only on the two states polling can confirm. AllGood with m_bManaged starts an
            // async deploy, SoxServiceExists without m_bManaged starts an async remove, and any
            // other status does nothing.
            switch (m_status)
            {
                default:
                    break;
                case EndpointDeployEnum.AllGood:
                    if (m_bManaged)
                        DeployASync();
                    break;
                case EndpointDeployEnum.SoxServiceExists:
                    if (!m_bManaged)
                        RemoveASync();
                    break;
            }
        }

        /// <summary>
        /// Pushes FileSure configuration
        /// </summary>
        public void PushConfiguration()
        {
            using (RALRAREXLog.Log.InfoCall())
            {
                PushConfiguration(false);
            }
        }

        /// <summary>
        /// Pushes FileSure configuration.  Will force refresh if forced
        /// </summary>
        public void PushConfiguration(bool bForce)
        {
            // A clean managed target always gets the configuration refreshed. An existing install
            // gets it only when bForce is true and the machine is still managed; every other
            // status is ignored.
            switch (m_status)
            {
                default:
                    break;
                case EndpointDeployEnum.AllGood:
                    if (m_bManaged)
                        RefreshConfig();
                    break;
                case EndpointDeployEnum.SoxServiceExists:
                    if (bForce && m_bManaged)
                    {
                        RefreshConfig();
                    }
                    break;
            }
        }
    }
}
