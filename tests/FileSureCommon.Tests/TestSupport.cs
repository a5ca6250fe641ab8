using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The tests share the product key in the registry and the stand-ins' ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileSureCommon.Tests
{
    /// <summary>
    /// Sets the product configuration in the registry (MONO_REGISTRY_PATH points it at a fresh
    /// folder) and gives each test its own temporary folder.
    /// </summary>
    static class TestConfig
    {
        /// <summary>
        /// Names and values alternate, names at even indexes and values at odd ones, so an odd
        /// count throws IndexOutOfRangeException on the last name.
        /// </summary>
        public static void Set(params object[] namesAndValues)
        {
            // The whole key is deleted first so that no setting from an earlier test carries over.
            // Passing false lets the delete go ahead when the key doesn't exist yet.
            Registry.LocalMachine.DeleteSubKeyTree(FileSureConfiguration.ProductKeyName(), false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FileSureConfiguration.ProductKeyName()))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    // SetValue picks the registry type from the value, so an int is stored as a
                    // DWORD and a string as a string value, as the dword line in ConfigTests
                    // expects.
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        public static string NewFolder()
        {
            // The GUID in "N" format, 32 hex digits without dashes, keeps each folder name unique.
            string path = Path.Combine(Path.GetTempPath(), "filesure-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// A new audit database with an AuditRecords table; each row takes defaults for the columns a
    /// test doesn't name.
    /// </summary>
    class AuditDb : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Path is ready when Connection
        /// opens it, and SQLite creates the file on that first open.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(TestConfig.NewFolder(), "audit.db3");
        public readonly SQLiteConnection Connection;
        /// <summary>
        /// Each Add takes the next orderNo, 1, 2, 3 and so on, unless the caller names orderNo
        /// itself.
        /// </summary>
        private int m_orderNo;

        public AuditDb()
        {
            Connection = new SQLiteConnection("Data Source=" + Path);
            Connection.Open();
            Execute("CREATE TABLE AuditRecords(orderNo INTEGER, eventTime INTEGER, fileName TEXT, userName TEXT, operationName TEXT, majorFunction INTEGER, readAccess INTEGER, writeAccess INTEGER, deleteAccess INTEGER, renameTo TEXT, machineName TEXT, deniedOp INTEGER, isDirectory INTEGER, wasCreated INTEGER, exePath TEXT, driveType INTEGER, extension TEXT, exeName TEXT, wasRedirected INTEGER, redirectedTo TEXT, operationContext INTEGER, alertID INTEGER, fileSize INTEGER, accessingMachine TEXT)");
        }

        public void Execute(string sql)
        {
            new SQLiteCommand(sql, Connection).ExecuteNonQuery();
        }

        public void Add(params object[] namesAndValues)
        {
            // The defaults describe one plain read: majorFunction 3 with readAccess 1 at eventTime
            // 1000 on drive type 3. Pairs passed in replace these, and a name that isn't a column
            // makes the insert fail.
            Dictionary<string, object> row = new Dictionary<string, object>
            {
                { "orderNo", ++m_orderNo }, { "eventTime", 1000 }, { "fileName", @"C:\data\a.txt" }, { "userName", "alice" },
                { "operationName", "ReadFile" }, { "majorFunction", 3 }, { "readAccess", 1 }, { "writeAccess", 0 },
                { "deleteAccess", 0 }, { "renameTo", null }, { "machineName", "WS01" }, { "deniedOp", 0 },
                { "isDirectory", 0 }, { "wasCreated", 0 }, { "exePath", @"C:\Windows\notepad.exe" }, { "driveType", 3 },
                { "extension", "txt" }, { "exeName", "notepad.exe" }, { "wasRedirected", 0 }, { "redirectedTo", null },
                { "operationContext", 0 }, { "alertID", 0 }, { "fileSize", 10 }, { "accessingMachine", "WS01" }
            };
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                row[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            // The column list and the parameter list both come from row.Keys in the same order, so
            // each @name lines up with its column. Add("fileName", "x") gives "insert into
            // AuditRecords(orderNo, eventTime, fileName, ...) values (@orderNo, @eventTime,
            // @fileName, ...)", and values with quotes need no escaping.
            SQLiteCommand cmd = new SQLiteCommand(string.Format("insert into AuditRecords({0}) values ({1})",
                string.Join(", ", row.Keys), string.Join(", ", row.Keys.Select(k => "@" + k))), Connection);
            foreach (KeyValuePair<string, object> column in row)
            {
                cmd.Parameters.AddWithValue("@" + column.Key, column.Value);
            }
            cmd.ExecuteNonQuery();
        }

        public DataTable Query(string sql)
        {
            DataTable table = new DataTable();
            new SQLiteDataAdapter(sql, Connection).Fill(table);
            return table;
        }

        public List<object> Column(string sql)
        {
            // Takes the first column of each row in query order; a query with no rows gives an
            // empty list.
            return Query(sql).Rows.Cast<DataRow>().Select(r => r[0]).ToList();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    /// <summary>
    /// Runs a stand-in program of stubs/ under mono, as the README starts it, until disposed.
    /// </summary>
    class StandIn : IDisposable
    {
        private readonly Process m_process;

        public StandIn(string exeName, int port, string args)
        {
            string exe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            // The executable path is quoted so that a base folder with spaces stays one argument
            // to mono.
            m_process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false });
            // Tries a TCP connection every 100 ms until one succeeds, which shows the listener is
            // up. The filter catches only the first 100 failures, so after about 10 seconds the
            // next SocketException escapes.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.WaitForExit();
        }
    }
}
