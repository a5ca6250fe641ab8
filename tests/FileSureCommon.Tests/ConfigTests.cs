/*
 * Checks two configuration paths. One is FileSureJobSet.GenerateJobSets, which reads the job files
 * that SaveJob writes with XmlSerializer into the ReportsPath folder. The other is
 * FileSureConfiguration.BuildCloudConfigure, which turns registry settings into .reg text. Each
 * test first replaces the product key through TestConfig.Set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using FileSureInterface;
using Microsoft.Win32;
using Xunit;

namespace FileSureCommon.Tests
{
    public class ConfigTests
    {
        static void SaveJob(string folder, string name, bool enabled, Days schedule, int previousNo, int previousType, params string[] machines)
        {
            FileSureJob job = new FileSureJob { m_bEnabled = enabled, m_schedule = schedule, m_previousNo = previousNo, m_previousType = previousType, m_machines = new List<string>(machines) };
            // The file is named after the job plus JobsExtension, which is how the job files in
            // the reports folder are told apart from other files.
            using (StreamWriter writer = new StreamWriter(Path.Combine(folder, name + "." + FileSureConfiguration.JobsExtension)))
            {
                new XmlSerializer(typeof(FileSureJob)).Serialize(writer, job);
            }
        }

        [Fact]
        public void JobSetsMergeTheDaysEnabledJobs()
        {
            string reports = TestConfig.NewFolder();
            TestConfig.Set("ReportsPath", reports);
            // Only "daily" and "weekly" are enabled and scheduled for the Monday passed to
            // GenerateJobSets. "off" is disabled, "tuesday" runs on another day, and the
            // unreadable file is expected to be skipped without failing the call.
            SaveJob(reports, "daily", true, Days.Monday | Days.Wednesday, 2, 0, "ws01", "WS02");
            SaveJob(reports, "weekly", true, Days.Monday, 1, 1, "WS02", "ws03");
            SaveJob(reports, "off", false, Days.Monday, 3, 2, "WS09");
            SaveJob(reports, "tuesday", true, Days.Tuesday, 3, 2, "WS08");
            File.WriteAllText(Path.Combine(reports, "broken." + FileSureConfiguration.JobsExtension), "not a job");

            List<JobSet> sets = new FileSureJobSet().GenerateJobSets(new DateTime(2026, 12, 14));

            // The two jobs are expected to merge into one set with the machine names upper-cased
            // and deduplicated: ws01, WS02, WS02, ws03 become WS01, WS02, WS03.
            JobSet set = Assert.Single(sets);
            Assert.Equal(2, set.m_jobs.Count);
            Assert.Equal(new[] { "WS01", "WS02", "WS03" }, set.m_machines);
            // DateTime.Now is read after the call, so a start up to a minute older than a week
            // back still passes.
            Assert.InRange(set.m_datasetStartTime, DateTime.Now.AddDays(-7).AddMinutes(-1), DateTime.Now.AddDays(-7));
        }

        [Fact]
        public void CloudConfigureCarriesLocalSettingsToA64BitWorkstation()
        {
            // The backslash in the string must be doubled in .reg text, and the integer 10 is
            // expected as eight hex digits, dword:0000000a.
            TestConfig.Set("LogFolder", @"D:\Logs", "PollingRate", 10);

            string reg = FileSureConfiguration.BuildCloudConfigure(true, false);

            // The key is expected under Wow6432Node for this flag pair, with CRLF line ends as
            // .reg files use, and the installation type as the last line.
            Assert.StartsWith("Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\DorleMex\\FileSure]\r\n", reg);
            Assert.Contains("\"LogFolder\"=\"D:\\\\Logs\"\r\n", reg);
            Assert.Contains("\"PollingRate\"=dword:0000000a\r\n", reg);
            Assert.EndsWith("\"InstatllationType\"=dword:00000002\r\n", reg);
        }
    }
}
