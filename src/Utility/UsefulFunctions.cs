using System;
using System.IO;

namespace Utility
{
    public static class UsefulFunctions
    {
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, the form eventTime is stored in.
        /// </summary>
        public static long DateTimeToCTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - s_epoch).TotalSeconds;
        }

        /// <summary>
        /// The local time of a count of seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime CTimeToDateTime(ulong cTime)
        {
            return s_epoch.AddSeconds(cTime).ToLocalTime();
        }

        /// <summary>
        /// The column value as text; "" for DBNull and null.
        /// </summary>
        public static string ColumnToString(object column)
        {
            return IsNull(column) ? "" : Convert.ToString(column);
        }

        public static int ColumnToInt32(object column)
        {
            return IsNull(column) ? 0 : Convert.ToInt32(column);
        }

        public static ulong ColumnToUInt64(object column)
        {
            return IsNull(column) ? 0 : Convert.ToUInt64(column);
        }

        private static bool IsNull(object column)
        {
            return column == null || column is DBNull;
        }

        /// <summary>
        /// Reads the whole file while another process may still hold it open for writing.
        /// </summary>
        public static string ReadSharedFile(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static void StringToFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// True for a 32-bit process on 64-bit Windows.
        /// </summary>
        public static bool RunningInWowLayer()
        {
            return !Environment.Is64BitProcess && Environment.Is64BitOperatingSystem;
        }
    }
}
