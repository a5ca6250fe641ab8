/*
 * Manages the agent on one remote Windows machine. Deploy copies the package to the target's C$
 * share, has the subclass write configuration through SetupRegistry, then writes a batch that runs
 * msiexec, starts it over WMI and polls until it ends. Remove stops the agent service, uninstalls
 * the same way and deletes the installation folder. Both record their step in m_deployStatus,
 * which DeployStatus turns into text, and both can run on their own thread through DeployASync and
 * RemoveASync.
 */
using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Utility;

namespace FileSureCommon
{
    /// <summary>
    /// A Windows machine that the agent is deployed to and removed from, reached over its admin
    /// shares, WMI, its service manager and its remote registry.
    /// </summary>
    public abstract class ManagedEndPoint
    {
        /// <summary>
        /// Used as the host in every admin-share path and as the target of ping, WMI and the
        /// service manager.
        /// </summary>
        public string m_machineName;
        /// <summary>
        /// Text of the last error, shown beside the status.
        /// </summary>
        public string m_ErrorDetails;
        /// <summary>
        /// Local package path that Deploy and Remove copy to the target; this class never assigns
        /// it or the credential fields below.
        /// </summary>
        protected string m_sourceMSI;
        protected string m_authority;
        protected string m_userName;
        protected string m_password;
        /// <summary>
        /// Runs Deploy or Remove for DeployASync and RemoveASync.
        /// </summary>
        protected Thread m_deployThread;
        protected DeployStatusEnum m_deployStatus;

        /// <summary>
        /// Target-side path of the copied package; the msiexec line in RunMsiexec names the same
        /// file as c:\FileSureEP.msi, so the two must change together.
        /// </summary>
        private const string c_remoteMSI = @"C:\FileSureEP.msi";
        private const string c_installBatch = @"C:\RunInstall.Bat";

        protected ManagedEndPoint(string machineName)
        {
            m_machineName = machineName;
            m_ErrorDetails = "";
            m_deployStatus = DeployStatusEnum.Idle;
        }

        /// <summary>
        /// SetupRegistry returns false with a message in errorStr, which Deploy throws and
        /// RefreshConfig stores; GetInstallationPath is read by Remove before uninstalling.
        /// </summary>
        public abstract int OkToDeploy();
        protected abstract bool SetupRegistry(ref string errorStr);
        protected abstract string GetInstallationPath();

        /// <summary>
        /// Short text for the step a deploy or removal is at.
        /// </summary>
        public string DeployStatus
        {
            get
            {
                switch (m_deployStatus)
                {
                    case DeployStatusEnum.CopyingFiles:
                        return "Copying files";
                    case DeployStatusEnum.Installing:
                        return "Installing";
                    case DeployStatusEnum.Configuring:
                        return "Configuring";
                    case DeployStatusEnum.StoppingService:
                        return "Stopping service";
                    case DeployStatusEnum.Uninstalling:
                        return "Uninstalling";
                    case DeployStatusEnum.RemovingFiles:
                        return "Removing files";
                    case DeployStatusEnum.CleaningUp:
                        return "Cleaning up";
                    case DeployStatusEnum.InstallFailed:
                        return "Install failed";
                    default:
                        return "Idle";
                }
            }
        }

        public virtual bool MachineIsReachable()
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // Waits up to 5000 ms for a reply; a name that can't be resolved throws, is
                    // logged and gives false.
                    return ping.Send(m_machineName, 5000).Status == IPStatus.Success;
                }
            }
            catch (Exception e)
            {
                RALRAREXLog.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Copies the package to the target, writes its configuration and installs it. On an
        /// error the status is InstallFailed and the exception goes to the caller.
        /// </summary>
        protected virtual void Deploy()
        {
            try
            {
                // The status is set before each step so a watcher sees the step in progress;
                // overwrite true lets a package left by an earlier run be replaced.
                m_deployStatus = DeployStatusEnum.CopyingFiles;
                string remoteMSI = MakePathRemote(c_remoteMSI);
                File.Copy(m_sourceMSI, remoteMSI, true);

                m_deployStatus = DeployStatusEnum.Configuring;
                string errorStr = "";
                // A false return stops before anything is installed; errorStr becomes the
                // exception text and the status ends as InstallFailed.
                if (!SetupRegistry(ref errorStr))
                {
                    throw new Exception(errorStr);
                }

                m_deployStatus = DeployStatusEnum.Installing;
                // Blocks until the batch's process has ended on the target; only whether the
                // process could be started is checked, not msiexec's exit code.
                string batch = RunMsiexec("/i");

                m_deployStatus = DeployStatusEnum.CleaningUp;
                // Deletion goes through DeleteWhenPossible because the files may still be locked;
                // any not yet deletable are retried on later AddFile calls.
                DeleteWhenPossible.AddFile(batch);
                DeleteWhenPossible.AddFile(remoteMSI);
                m_deployStatus = DeployStatusEnum.Idle;
            }
            catch (Exception)
            {
                // Every failure, a false SetupRegistry included, ends here; the status is set and
                // the same exception rethrown.
                m_deployStatus = DeployStatusEnum.InstallFailed;
                throw;
            }
        }

        /// <summary>
        /// Stops the agent's service, uninstalls the package and deletes what is left of the
        /// installation folder. When the service can't be stopped it returns at StoppingService.
        /// </summary>
        public virtual void Remove()
        {
            m_deployStatus = DeployStatusEnum.StoppingService;
            try
            {
                using (ServiceController service = new ServiceController(FileSureConfiguration.ServiceName, m_machineName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                    }
                    // Waits at most two minutes; a timeout or an unreachable service manager
                    // throws into the catch, which records the error and returns with the status
                    // still StoppingService.
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
                }
            }
            catch (Exception e)
            {
                SetErrorDetails(e);
                RALRAREXLog.Error(e);
                return;
            }

            m_deployStatus = DeployStatusEnum.Uninstalling;
            // Read before uninstalling, which takes the agent's settings with it.
            string installationPath = GetInstallationPath();
            string remoteMSI = MakePathRemote(c_remoteMSI);
            // The package is copied again because the msiexec /x line in the batch names the
            // package file on the target.
            File.Copy(m_sourceMSI, remoteMSI, true);
            string batch = RunMsiexec("/x");

            m_deployStatus = DeployStatusEnum.RemovingFiles;
            // A null or empty path from the subclass skips folder removal, as does a folder that
            // no longer exists; otherwise the delete is recursive.
            if (!string.IsNullOrEmpty(installationPath))
            {
                string remoteFolder = MakePathRemote(installationPath);
                if (Directory.Exists(remoteFolder))
                {
                    Directory.Delete(remoteFolder, true);
                }
            }

            m_deployStatus = DeployStatusEnum.CleaningUp;
            DeleteWhenPossible.AddFile(batch);
            DeleteWhenPossible.AddFile(remoteMSI);
            m_deployStatus = DeployStatusEnum.Idle;
        }

        /// <summary>
        /// Writes the target's install batch for msiexec with that action and runs it there;
        /// returns the batch file's remote path.
        /// </summary>
        private string RunMsiexec(string action)
        {
            string batch = MakePathRemote(c_installBatch);
            // Quiet install or uninstall (/qn) with a verbose log written to c:\install.log on the
            // target; every run overwrites the same batch file.
            UsefulFunctions.StringToFile(batch, string.Format("msiexec {0} c:\\FileSureEP.msi /qn /l*v c:\\install.log\r\n", action));
            RunOnRemoteMachineAndWait(batch);
            return batch;
        }

        public void DeployASync()
        {
            // Each call replaces m_deployThread with a new thread named after the machine and
            // returns at once.
            m_deployThread = new Thread(Deploy) { Name = m_machineName + " Deploy" };
            m_deployThread.Start();
        }

        public void RemoveASync()
        {
            m_deployThread = new Thread(Remove) { Name = m_machineName + " Remove" };
            m_deployThread.Start();
        }

        /// <summary>
        /// Pushes this machine's configuration to the target.
        /// </summary>
        public void RefreshConfig()
        {
            string errorStr = "";
            // Unlike Deploy, a false return only stores errorStr in m_ErrorDetails; m_deployStatus
            // is left as it was.
            if (!SetupRegistry(ref errorStr))
            {
                m_ErrorDetails = errorStr;
            }
        }

        protected virtual void RevertTaskManager()
        {
        }

        /// <summary>
        /// The credentials for WMI, or null to connect as the current user.
        /// </summary>
        protected ConnectionOptions GetConnectionOptions()
        {
            if (string.IsNullOrEmpty(m_userName))
            {
                return null;
            }
            ConnectionOptions options = new ConnectionOptions();
            options.Username = string.IsNullOrEmpty(m_authority) ? m_userName : m_authority + "\\" + m_userName;
            options.Password = m_password;
            return options;
        }

        private ManagementScope ConnectWMI()
        {
            string scopeName = string.Format(@"\\{0}\root\cimv2", m_machineName);
            ConnectionOptions options = GetConnectionOptions();
            ManagementScope scope = options == null ? new ManagementScope(scopeName) : new ManagementScope(scopeName, options);
            scope.Connect();
            return scope;
        }

        protected bool CanUseWMI()
        {
            try
            {
                // Only tests the connection; the scope is dropped, and a failure becomes
                // m_ErrorDetails and false.
                ConnectWMI();
                return true;
            }
            catch (Exception e)
            {
                SetErrorDetails(e);
                RALRAREXLog.Error(e);
                return false;
            }
        }

        protected bool FileExistsInSystemDirectory(string fileName)
        {
            // ADMIN$ is the target's Windows folder share, so this looks in its System32.
            return File.Exists(string.Format(@"\\{0}\ADMIN$\System32\{1}", m_machineName, fileName));
        }

        protected bool HasDotNet2()
        {
            return Directory.Exists(string.Format(@"\\{0}\ADMIN$\Microsoft.NET\Framework\v2.0.50727", m_machineName));
        }

        protected bool CanCopyToRemoteAdminShare()
        {
            try
            {
                // Writes a small file holding the machine name to the C$ share and deletes it,
                // proving both write and delete access.
                string path = MakePathRemote(@"C:\FileSureCopyTest.txt");
                UsefulFunctions.StringToFile(path, m_machineName);
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                SetErrorDetails(e);
                RALRAREXLog.Error(e);
                return false;
            }
        }

        /// <summary>
        /// The admin-share path of a path on the target, e.g. C:\a.txt becomes \\machine\C$\a.txt.
        /// </summary>
        protected string MakePathRemote(string localPath)
        {
            return string.Format(@"\\{0}\{1}", m_machineName, localPath.Replace(':', '$'));
        }

        protected void CopyRegValueToRemoteMachine(RegistryKey remoteKey, RegistryKey localKey, string name)
        {
            object value = localKey.GetValue(name);
            if (value != null)
            {
                // The kind is read from the local key so string and DWORD values keep their type;
                // an absent value leaves the remote key untouched.
                remoteKey.SetValue(name, value, localKey.GetValueKind(name));
            }
        }

        protected bool Is32Bit()
        {
            ObjectQuery query = new ObjectQuery("SELECT OSArchitecture FROM Win32_OperatingSystem");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(ConnectWMI(), query))
            {
                foreach (ManagementObject os in searcher.Get())
                {
                    // The first row decides: any architecture text containing 64, such as 64-bit,
                    // means not 32-bit; no row at all falls through to true.
                    return !Convert.ToString(os["OSArchitecture"]).Contains("64");
                }
            }
            return true;
        }

        /// <summary>
        /// Starts the file at an admin-share path on the target, as its local path, and waits until
        /// that process has ended.
        /// </summary>
        protected void RunOnRemoteMachineAndWait(string remotePath)
        {
            // \\machine\C$\a.bat becomes C:\a.bat.
            string localPath = remotePath.Substring(m_machineName.Length + 3).Replace('$', ':');
            // The substring above skips the two leading backslashes, the machine name and the
            // backslash after it.
            ManagementScope scope = ConnectWMI();
            using (ManagementClass process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
            {
                ManagementBaseObject args = process.GetMethodParameters("Create");
                args["CommandLine"] = localPath;
                ManagementBaseObject result = process.InvokeMethod("Create", args, null);
                // Win32_Process.Create reports failure through ReturnValue rather than an
                // exception, so a nonzero value is turned into one here.
                if (Convert.ToInt32(result["ReturnValue"]) != 0)
                {
                    throw new Exception(string.Format("Unable to start {0} on {1}: error {2}", localPath, m_machineName, result["ReturnValue"]));
                }
                ObjectQuery query = new ObjectQuery("SELECT ProcessId FROM Win32_Process WHERE ProcessId = " + result["ProcessId"]);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    // Polls once a second for as long as a process with that id is listed on the
                    // target.
                    while (searcher.Get().Count > 0)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        private void SetErrorDetails(Exception e)
        {
            // With an inner message the text is the outer message, a period, a line break, then
            // the inner message in parentheses.
            if (e.InnerException == null || string.IsNullOrEmpty(e.InnerException.Message))
            {
                m_ErrorDetails = e.Message;
            }
            else
            {
                m_ErrorDetails = string.Format("{0}.\n({1})", e.Message, e.InnerException.Message);
            }
        }
    }
}
