/*
 * Builds a new SQLite audit database at the first argument and fills it with five sample records.
 * It prints each filtered record's operation and file, runs the theft step on the database path,
 * then streams the same filtered select to the CSV path in the second argument. The connection is
 * closed during the theft step and reopened for the export.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using FileSureCommon;
using Utility;

namespace AuditExample
{
    /// <summary>
    /// Usage: AuditExample.exe database.db3 export.csv
    /// Creates a small audit database, shows the filtered operations, finds possible data theft and
    /// exports the filtered rows as CSV.
    /// </summary>
    class Program
    {
        /// <summary>
        /// One column order is shared by the insert and every select, so the CSV columns and the
        /// DataRow lookups by name line up with the table.
        /// </summary>
        const string Columns = "orderNo, eventTime, fileName, userName, operationName, majorFunction, readAccess, writeAccess, deleteAccess, renameTo, machineName, deniedOp, isDirectory, wasCreated, exePath, driveType, extension, exeName, wasRedirected, redirectedTo, operationContext, alertID, fileSize, accessingMachine";

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: AuditExample.exe database.db3 export.csv");
                return 1;
            }
            // Removes a database left by an earlier run so CREATE TABLE doesn't fail; File.Delete
            // treats a missing file as nothing to do.
            File.Delete(args[0]);
            // eventTime is stored as seconds since 1970 UTC, so the sample events fall 60 down to
            // 10 seconds before now.
            long now = UsefulFunctions.DateTimeToCTime(DateTime.Now);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + args[0]))
            {
                conn.Open();
                Execute(conn, "CREATE TABLE AuditRecords(orderNo INTEGER, eventTime INTEGER, fileName TEXT, userName TEXT, operationName TEXT, majorFunction INTEGER, readAccess INTEGER, writeAccess INTEGER, deleteAccess INTEGER, renameTo TEXT, machineName TEXT, deniedOp INTEGER, isDirectory INTEGER, wasCreated INTEGER, exePath TEXT, driveType INTEGER, extension TEXT, exeName TEXT, wasRedirected INTEGER, redirectedTo TEXT, operationContext INTEGER, alertID INTEGER, fileSize INTEGER, accessingMachine TEXT)");
                // A plan read by Word, a budget read by 7-Zip and written, seconds later, into a
                // zip by the same program, a denied delete and a folder move.
                Insert(conn, 1, now - 60, @"D:\Shared\plan.doc", 3, "ReadFile", @"C:\Program Files\Office\WINWORD.EXE", "doc", 0, null, 0);
                Insert(conn, 2, now - 40, @"D:\Shared\budget.xls", 3, "ReadFile", @"C:\Program Files\7-Zip\7z.exe", "xls", 0, null, 0);
                Insert(conn, 3, now - 30, @"E:\budget.zip", 4, "WriteFile", @"C:\Program Files\7-Zip\7z.exe", "zip", 0, null, 0);
                Insert(conn, 4, now - 20, @"D:\Shared\old.doc", 18, "DeleteFile", @"C:\Windows\explorer.exe", "doc", 1, null, 0);
                // The last argument fills both isDirectory and operationContext; 1 there matches
                // CreateRedirectDB's MOVE_OPERATION bit, and renameTo holds the destination
                // folder.
                Insert(conn, 5, now - 10, @"D:\Shared\Projects", 6, "SetInformation", @"C:\Windows\explorer.exe", "", 0, @"D:\Archive\Projects", 1);

                DataFilters filters = new DataFilters();
                // The window runs from one day back to one minute ahead, so all five rows, stamped
                // within the last minute, fall inside it unless the filters themselves exclude
                // them.
                string select = "select " + Columns + " from AuditRecords" + filters.BuildWhereClause(DateTime.Now.AddDays(-1), DateTime.Now.AddMinutes(1)) + " order by orderNo";
                DataTable rows = new DataTable();
                new SQLiteDataAdapter(select, conn).Fill(rows);
                foreach (DataRow row in rows.Rows)
                {
                    Console.WriteLine("{0}: {1}", new AuditRecord(row).FriendlyOperation(), row["fileName"]);
                }
                // Closed before the theft step, which is given only the database path rather than
                // this connection.
                conn.Close();

                Console.WriteLine("Theft tables generated: {0}", new DataTheftTable(args[0]).GenerateTheftTables());

                // Reopened so the same select can be streamed through a reader into the CSV
                // instead of reusing the DataTable.
                conn.Open();
                using (SQLiteDataReader reader = new SQLiteCommand(select, conn).ExecuteReader())
                {
                    SQLLiteExport.ExportToCSV(reader, args[1]);
                }
            }
            Console.WriteLine("Exported to {0}", args[1]);
            return 0;
        }

        static void Execute(SQLiteConnection conn, string sql)
        {
            new SQLiteCommand(sql, conn).ExecuteNonQuery();
        }

        static void Insert(SQLiteConnection conn, int orderNo, long eventTime, string fileName, int majorFunction, string operationName, string exePath, string extension, int deniedOp, string renameTo, int isMove)
        {
            // Only the fields that differ between samples are parameters; the user, both machine
            // names, the access flags, drive type 3 (DriveFixed in DriveInfoEx), size 1024 and the
            // redirect fields are written as literals in the SQL.
            SQLiteCommand cmd = new SQLiteCommand("insert into AuditRecords(" + Columns + ") values (@orderNo, @eventTime, @fileName, 'CORP\\alice', @operationName, @majorFunction, 1, 0, 0, @renameTo, 'WS01', @deniedOp, @isDirectory, 0, @exePath, 3, @extension, @exeName, 0, null, @operationContext, 0, 1024, 'WS01')", conn);
            cmd.Parameters.AddWithValue("@orderNo", orderNo);
            cmd.Parameters.AddWithValue("@eventTime", eventTime);
            cmd.Parameters.AddWithValue("@fileName", fileName);
            cmd.Parameters.AddWithValue("@operationName", operationName);
            cmd.Parameters.AddWithValue("@majorFunction", majorFunction);
            cmd.Parameters.AddWithValue("@renameTo", renameTo);
            cmd.Parameters.AddWithValue("@deniedOp", deniedOp);
            cmd.Parameters.AddWithValue("@isDirectory", isMove);
            cmd.Parameters.AddWithValue("@exePath", exePath);
            cmd.Parameters.AddWithValue("@extension", extension);
            // exeName is the last part of exePath, e.g. 7z.exe for the 7-Zip path.
            cmd.Parameters.AddWithValue("@exeName", Path.GetFileName(exePath));
            cmd.Parameters.AddWithValue("@operationContext", isMove);
            cmd.ExecuteNonQuery();
        }
    }
}
