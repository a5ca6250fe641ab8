using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace FileSureInterface
{
    /// <summary>
    /// A report job, kept as an XML job file in the reports folder.
    /// </summary>
    public class FileSureJob
    {
        public bool m_bEnabled;
        public Days m_schedule;
        /// <summary>
        /// An empty list means every machine.
        /// </summary>
        public List<string> m_machines = new List<string>();
        public DateTime m_startTime;
        /// <summary>
        /// The job covers the last m_previousNo days (m_previousType 0), weeks (1) or months (2).
        /// </summary>
        public int m_previousNo;
        public int m_previousType;

        /// <summary>
        /// Fills this job from a job file; throws on a file that isn't one.
        /// </summary>
        public void Load(string path)
        {
            FileSureJob job;
            using (StreamReader reader = new StreamReader(path))
            {
                job = (FileSureJob)new XmlSerializer(typeof(FileSureJob)).Deserialize(reader);
            }
            m_bEnabled = job.m_bEnabled;
            m_schedule = job.m_schedule;
            m_machines = job.m_machines;
            m_startTime = job.m_startTime;
            m_previousNo = job.m_previousNo;
            m_previousType = job.m_previousType;
        }

        /// <summary>
        /// Sets m_startTime to now less the job's relative range.
        /// </summary>
        public void FigureOutDateRange()
        {
            DateTime now = DateTime.Now;
            switch (m_previousType)
            {
                case 1:
                    m_startTime = now.AddDays(-7 * m_previousNo);
                    break;
                case 2:
                    m_startTime = now.AddMonths(-m_previousNo);
                    break;
                default:
                    m_startTime = now.AddDays(-m_previousNo);
                    break;
            }
        }
    }
}
