/*
 * Drives ManagedFileSureEndPoint and its no-remote-registry variant against this machine and
 * against an .invalid host name, which never resolves. The tests cover the order of OkToDeploy's
 * checks, the status-polling thread, Remove, and DeployRemove. Each scenario first rewrites the
 * registry configuration, because the outcome depends on RootPath and the other settings. A small
 * text file named FileSureEP.msi under RootPath stands in for the install package.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace FileSureCommon.Tests
{
    public class EndpointTests
    {
        /// <summary>
        /// A root path holding the install package, set in the configuration with the other values.
        /// </summary>
        static string ConfigureWithPackage(params object[] namesAndValues)
        {
            string root = TestConfig.NewFolder();
            File.WriteAllText(Path.Combine(root, "FileSureEP.msi"), "package");
            // The two extra slots put the RootPath pair ahead of the caller's pairs, all in one
            // flat name, value list for TestConfig.Set.
            object[] values = new object[namesAndValues.Length + 2];
            values[0] = "RootPath";
            values[1] = root;
            namesAndValues.CopyTo(values, 2);
            TestConfig.Set(values);
            return root;
        }

        static ManagedFileSureEndPoint NewEndPoint(bool noRemoteReg, string machine)
        {
            return noRemoteReg ? new ManagedFileSureEndPointNoRemoteReg(machine) : new ManagedFileSureEndPoint(machine);
        }

        static void CheckOkToDeploy(ManagedFileSureEndPoint endPoint, EndpointDeployEnum expected, string status, string lastLogLine)
        {
            // The result is stored in m_status before Status is read, so the status text is
            // expected to follow m_status.
            endPoint.m_status = (EndpointDeployEnum)endPoint.OkToDeploy();
            Assert.Equal(expected, endPoint.m_status);
            Assert.Equal(status, endPoint.Status);
            // Only the base endpoint's deploy log is compared; its last line is expected to be the
            // message of the check that failed.
            if (!(endPoint is ManagedFileSureEndPointNoRemoteReg))
            {
                Assert.Equal(lastLogLine, endPoint.GetDeployStatus()[endPoint.GetDeployStatus().Count - 1]);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OkToDeployStopsAtTheFirstFailingCheck(bool noRemoteReg)
        {
            // Each step lets the previous check pass and expects the next one to fail: first no
            // package, then a WorkstationPassword that isn't protected data, then an unreachable
            // host, then a skipped ping.
            TestConfig.Set("RootPath", TestConfig.NewFolder());
            CheckOkToDeploy(NewEndPoint(noRemoteReg, "localhost"), EndpointDeployEnum.SourceMSINotFound,
                "Source install package not found", "Source package wasn't found.");

            ConfigureWithPackage("WorkstationPassword", "not protected data");
            // This value has no status text of its own, so the generic text is expected.
            CheckOkToDeploy(NewEndPoint(noRemoteReg, "localhost"), EndpointDeployEnum.WorkstationCreditialsError,
                "Unknown status", "Encrypted credentials are invalid.  This shouldn't happen.");

            ConfigureWithPackage();
            CheckOkToDeploy(NewEndPoint(noRemoteReg, "no-such-host.invalid"), EndpointDeployEnum.CantPingMachine,
                "Machine unreachable (Ping test failed)", "Unable to ping machine");

            // Mono's ServiceController throws NotImplementedException from Refresh and Status, and
            // again from the Close in the error path, so here the check that would give
            // ErrorAttemptingToGetServiceStatus ends in that exception, its details already kept.
            ConfigureWithPackage("SkipPing", 1);
            ManagedFileSureEndPoint endPoint = NewEndPoint(noRemoteReg, "localhost");
            Assert.Throws<NotImplementedException>(() => endPoint.OkToDeploy());
            Assert.Equal("The method or operation is not implemented.", endPoint.m_ErrorDetails);
            if (!noRemoteReg)
            {
                // The third log entry records the ping that passed, which shows the earlier checks
                // ran before the one that threw.
                Assert.Equal("Machine is ping-able.", endPoint.GetDeployStatus()[2]);
            }
            else
            {
                // A failed WMI connect gives no service path, not this machine's.
                Assert.Null(((ManagedFileSureEndPointNoRemoteReg)endPoint).GetPathOfService("SOXAUDIT"));
            }
        }

        /// <summary>
        /// Exposes the protected polling thread so that the test can join it.
        /// </summary>
        class PolledEndPoint : ManagedFileSureEndPoint
        {
            public PolledEndPoint() : base("localhost") { }
            public Thread Poller { get { return m_getStatusThread; } }
        }

        [Fact]
        public void StopQueryingEndsThePolling()
        {
            TestConfig.Set("RootPath", TestConfig.NewFolder());
            PolledEndPoint endPoint = new PolledEndPoint();

            endPoint.UpdateStatusAsync();
            // Waits up to 5 seconds, 100 tries of 50 ms, for the first poll to set a status before
            // stopping.
            for (int i = 0; i < 100 && endPoint.m_status == EndpointDeployEnum.Unknown; i++)
            {
                Thread.Sleep(50);
            }
            endPoint.StopQuerying();

            // A join that finishes within 5 seconds shows that StopQuerying ends the thread
            // instead of leaving it polling. With no package the status is expected to stay
            // SourceMSINotFound.
            Assert.True(endPoint.Poller.Join(5000));
            Assert.Equal(EndpointDeployEnum.SourceMSINotFound, endPoint.m_status);
        }

        [Fact]
        public void RemoveReportsAServiceThatWontStop()
        {
            ConfigureWithPackage();
            ManagedFileSureEndPoint endPoint = new ManagedFileSureEndPoint("localhost");
            // Setting m_status as if the service had been found makes Remove go on to stop it, and
            // the test expects that attempt to fail here.
            endPoint.m_status = EndpointDeployEnum.SoxServiceExists;

            endPoint.Remove();

            Assert.Equal(EndpointDeployEnum.UnableToStopService, endPoint.m_status);
            Assert.Equal("Unable to stop SOXAUDIT", endPoint.Status);
        }

        [Fact]
        public void DeployRemoveDeploysAMarkedMachineAndKeepsItsError()
        {
            ConfigureWithPackage();
            ManagedFileSureEndPoint endPoint = new ManagedFileSureEndPoint("no-such-host.invalid");
            // AllGood marks the machine for deployment. The host can't be reached, so the
            // deployment is expected to fail and leave an error that names the package.
            endPoint.m_status = EndpointDeployEnum.AllGood;

            endPoint.DeployRemove();
            // DeployRemove is expected to return before its work ends, so the test polls for up to
            // 5 seconds until an error appears.
            for (int i = 0; i < 100 && endPoint.m_ErrorDetails == ""; i++)
            {
                Thread.Sleep(50);
            }

            Assert.Contains("FileSureEP.msi", endPoint.m_ErrorDetails);
            Assert.False(endPoint.m_bReallyManaged);
        }
    }
}
