using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
using Utility;
using FileSureInterface;
using TracerX;

namespace FileSureCommon {
	/// <summary>
	/// This is like a regular FileSureJob, but modified in the sense that the dates have been
	/// coalesced, so that it's easier to know what date range to pull up in the GUI (dataview)
	/// without having to know how to interpret what's in a job.
	/// </summary>
	public class JobSet {
		/// <summary>
		/// Stays DateTime.MinValue until the first job is merged in, which ExpandDateRange takes as
		/// "no start yet"; a set with no jobs keeps MinValue.
		/// </summary>
		public DateTime m_datasetStartTime;
		public DateTime m_datasetEndTime;		// Might as well have this too.
		public List<string> m_machines;
		public List<FileSureJob> m_jobs;

		public JobSet() {
			m_datasetEndTime = DateTime.Now;
			m_machines = new List<string>();
			m_jobs = new List<FileSureJob>();
		}

		public void AddMachine(string machine) {
			// Only add if this machine isn't here already:
			if (m_machines.Contains(machine.ToUpper())) {
				return;
			}
			m_machines.Add(machine.ToUpper());
		}

		public void AddJob(FileSureJob j) {
			m_jobs.Add(j);
		}

		/// <summary>
		/// If this FileSureJob has a starttime earlier than what we've recorded for this jobset, then
		/// expand the range to accomodate.
		/// 
		/// No need to examine the endtime, since we use DateTime.Now for the end, to gather everything up to the present.
		/// </summary>
		public void ExpandDateRange(FileSureJob fsj) {
			// A job whose own start time is MinValue leaves the range unset, so the next job is
			// treated as the first again.
			if (m_datasetStartTime == DateTime.MinValue) {
				// This is the first FSJ for this jobset (which will be determined by what day it is, and the schedule).
				m_datasetStartTime = fsj.m_startTime;
			}

			// Keeps the earliest start, e.g. jobs starting on the 10th, 3rd and 7th leave the 3rd.
			if (fsj.m_startTime < m_datasetStartTime) {
				m_datasetStartTime = fsj.m_startTime;
			}
		}
	}

	public class FileSureJobSet {
		private List<FileSureJob>		m_jobs;
		
		public FileSureJobSet() {
			m_jobs = new List<FileSureJob>();
		}

		public void RefreshJobs() {
			using (RALRAREXLog.Log.InfoCall()) {
				string		path = FileSureConfiguration.GetReportsPath();

				List<FileSureJob>		jobs = new List<FileSureJob>();
				string[]	jobfiles;
				try {
					// Any folder error empties the cached list, so the next GetJobs or
					// GenerateJobSets call lists the folder again instead of keeping stale jobs.
					jobfiles = Directory.GetFiles(path, "*." + FileSureConfiguration.JobsExtension);
				}
				catch (System.Exception e) {
					RALRAREXLog.Log.Error(e);
					// Still "clear" the jobs, so that next search, we re-build our list, to reflect
					// our error.
					m_jobs = jobs;
					return;
				}

				foreach (string f in jobfiles) {
					FileSureJob		j = new FileSureJob();

					try {
						// A file that fails to load is skipped and the rest still load.
						j.Load(f);
						// If we're still here, then we've built a job:
						jobs.Add(j);
					}
					catch (System.Exception) {
						// That's fine, just don't add this one to our list:
					}
				}

				// The new list replaces the old one only after every file is tried, so readers
				// never see a half-filled list.
				m_jobs = jobs;
			}
		}

		public List<FileSureJob> GetJobs() {
			// An empty list also means the last scan found nothing, so each call with no jobs
			// rescans the folder.
			if (m_jobs.Count == 0) {
				RefreshJobs();
			}

			return m_jobs;
		}

		/// <summary>
		/// This method examines all the FileSureJobs contained in this object, paring them based
		/// on the dates they're supposed to be run.
		/// 
		/// It reports them back, broken down by the machines being handled, and the days they expect
		/// to process data.
		/// </summary>
		public List<JobSet> GenerateJobSets(DateTime day) {
				using (RALRAREXLog.Log.InfoCall()) {
				List<JobSet>	ret = new List<JobSet>();

				if (m_jobs.Count == 0) {
					RefreshJobs();
				}

				if (m_jobs.Count == 0) {
					return ret;
				}

				// What day is it? Only process the jobs that are set to run today:
				Days	whichDays = Days.Friday;
				switch (day.DayOfWeek) {
				case DayOfWeek.Friday:
					whichDays = Days.Friday;
					break;
				case DayOfWeek.Monday:
					whichDays = Days.Monday;
					break;
				case DayOfWeek.Saturday:
					whichDays = Days.Saturday;
					break;
				case DayOfWeek.Sunday:
					whichDays = Days.Sunday;
					break;
				case DayOfWeek.Thursday:
					whichDays = Days.Thursday;
					break;
				case DayOfWeek.Tuesday:
					whichDays = Days.Tuesday;
					break;
				case DayOfWeek.Wednesday:
					whichDays = Days.Wednesday;
					break;
				}

				// First trim out the jobs that don't apply to $day:
				List<FileSureJob> targetJobs = new List<FileSureJob>();
				foreach(FileSureJob j in m_jobs) {
					// A job is kept only if its schedule shares a flag bit with this weekday and
					// it is enabled; a schedule with no bits set never matches.
					if ((whichDays & j.m_schedule) > 0	&& j.m_bEnabled)	{
						targetJobs.Add(j);
					}
				}

				// Here's the current jobset:
				JobSet	currentJobSet = new JobSet();

				// Put it into the return vector, since it's the first one created, and it'll stay that way
				// if all machines are being aggregated.
				ret.Add(currentJobSet);
				Boolean	bAllMachines = false;
				foreach(FileSureJob j in targetJobs) {
					// A job with no machines means every machine; once seen, the flag stays set,
					// so the machine list is cleared for this and every later job and an empty
					// list stands for all machines.
					if (j.m_machines.Count == 0) {
						bAllMachines = true;
					}
					if (bAllMachines) {
						currentJobSet.m_machines.Clear();
					}
					else {
						// Each machine in this job needs to get added, if it isn't there already:
						foreach(String m in j.m_machines) {
							currentJobSet.AddMachine(m);
						}
					}

					// Figure out the date range for the job location times
					j.FigureOutDateRange();
					// Update the start times of each jobset, if needed:
					currentJobSet.ExpandDateRange(j);
					// Always add the job to the current jobset:
					currentJobSet.AddJob(j);
				}
				return ret;
			}	// Log.InfoCall()
		}

		public List<JobSet> GenerateJobSets() {
			using (RALRAREXLog.Log.InfoCall()) {
				List<JobSet>	ret = new List<JobSet>();

				if (m_jobs.Count == 0) {
					RefreshJobs();
				}

				if (m_jobs.Count == 0) {
					return ret;
				}

				// Unlike the weekday overload, disabled and unscheduled jobs are included.
				List<FileSureJob> targetJobs = new List<FileSureJob>();
				foreach(FileSureJob j in m_jobs) {
					targetJobs.Add(j);
				}

				// Here's the current jobset:
				JobSet	currentJobSet = new JobSet();

				// Put it into the return vector, since it's the first one created, and it'll stay that way
				// if all machines are being aggregated.
				ret.Add(currentJobSet);
				Boolean	bAllMachines = false;
				foreach(FileSureJob j in targetJobs) {
					if (j.m_machines.Count == 0) {
						bAllMachines = true;
					}
					if (bAllMachines) {
						currentJobSet.m_machines.Clear();
					}
					else {
						// Each machine in this job needs to get added, if it isn't there already:
						foreach(String m in j.m_machines) {
							currentJobSet.AddMachine(m);
						}
					}

					// Figure out the date range for the job location times
					j.FigureOutDateRange();
					// Update the start times of each jobset, if needed:
					currentJobSet.ExpandDateRange(j);
					// Always add the job to the current jobset:
					currentJobSet.AddJob(j);
				}
				return ret;
			}	// Log.InfoCall()
		}
	}
}
