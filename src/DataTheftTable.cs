/*
 * Builds three finding tables inside an SQLite audit database and fills them with rows copied from
 * its AuditRecords table. GenerateTheftTables opens the connection, creates any missing tables and
 * finds writes to zip files. Each zip write whose matches include a read by the same program, user
 * and machine near the same time gets a WritesToZip row, and each of those reads gets a
 * PossibleZipTheft row pointing back to it. It then loads a list of file extensions with their
 * default applications. For each extension, reads by other programs and writes through explorer go
 * to NonDefaultAccess. The three insert commands are built on the first row they store, reused
 * with fresh values for each later row, and disposed before the connection is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SQLite;
using System.IO;
using Utility;

namespace FileSureCommon
{
    /// <summary>
    /// Builds the data-theft finding tables inside an existing SQLite audit database that holds an
    /// AuditRecords table. The insert commands are created on first use, reused for the rest of the
    /// run and disposed at its end, so one instance is meant to serve one run.
    /// </summary>
    public class DataTheftTable
    {
        /// <summary>
        /// Path of the SQLite file; it is appended unchanged to "Data source=" when the connection
        /// is opened.
        /// </summary>
        private string m_db3File;

        /// <summary>
        /// Prepared insert into WritesToZip, left null until AddToZipTable first runs and bound to
        /// the connection given on that call.
        /// </summary>
        private SQLiteCommand m_zipInsert;
        /// <summary>
        /// Maps each parameter name, '@' included, to its parameter on m_zipInsert. The name
        /// without '@' is also the AuditRecords column its value is copied from.
        /// </summary>
        private Dictionary<string, SQLiteParameter> m_zipParams = new Dictionary<string, SQLiteParameter>();

        /// <summary>
        /// Prepared insert into PossibleZipTheft, built lazily by AddToPossibleZipTheft; the
        /// dictionary below serves it as m_zipParams serves m_zipInsert.
        /// </summary>
        private SQLiteCommand m_zipPossibleTheftInsert;
        private Dictionary<string, SQLiteParameter> m_zipTheftParams = new Dictionary<string, SQLiteParameter>();

        /// <summary>
        /// Prepared insert into NonDefaultAccess, built lazily by AddToNonDefaultAppReads, with its
        /// parameters kept by name in the dictionary below.
        /// </summary>
        private SQLiteCommand m_nonDefaultAppAccessInsert;
        private Dictionary<string, SQLiteParameter> m_nonDefaultAppReadsParams = new Dictionary<string, SQLiteParameter>();

        /// <summary>
        /// Only stores the path; nothing is opened or checked until GenerateTheftTables runs.
        /// </summary>
        public DataTheftTable(string db3File)
        {
            m_db3File = db3File;
        }

        #region Database stuff
        /// <summary>
        /// Errors are logged and thrown on, so a failed query is not taken for one with no
        /// matches.
        /// </summary>
        private List<DataRow> GetResults(SQLiteConnection conn, string sql, params SQLiteParameter[] parameters)
        {
            try
            {
                // The adapter fills the DataSet, and the first table in it holds the rows of the
                // query's result.
                DataSet ds = new DataSet();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(cmd))
                {
                    cmd.Parameters.AddRange(parameters);
                    dataAdapter.Fill(ds);
                }

                List<DataRow> results = new List<DataRow>();
                // Copies the rows into a list so callers can use Count and foreach. With no match
                // the list is empty, while a failure leaves through the catch below.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    results.Add(dr);
                }

                return results;
            }
            catch (Exception e)
            {
                BSSLog.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Runs a statement and returns the first column of its first row. It is also used for
        /// CREATE TABLE, where that value is not used. Errors are logged and a non-null object is
        /// returned instead of the query's value.
        /// </summary>
        private object GetResult(SQLiteConnection conn, string sql, params SQLiteParameter[] parameters)
        {
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(parameters);
                    // ExecuteScalar gives null when the statement yields no rows, which
                    // TableExists reads as a missing table.
                    return cmd.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                BSSLog.Error(e);
            }
            return new List<DataRow>();
        }

        /// <summary>
        /// Checks sqlite_master for a table with this name, comparing both sides in lower case, so
        /// "writestozip" finds WritesToZip.
        /// </summary>
        private bool TableExists(SQLiteConnection conn, string tableName)
        {
            try
            {
                string sql = "SELECT name FROM sqlite_master WHERE type = 'table' AND lower(name) = lower(@tableName);";
                // Only a non-empty string counts as found: a null from no matching row, or a
                // non-string result, gives false.
                return (!string.IsNullOrEmpty(GetResult(conn, sql, new SQLiteParameter("@tableName", tableName)) as string));
            }
            catch (Exception e)
            {
                BSSLog.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Creates the three tables only where TableExists says they are missing, so running again
        /// on the same database keeps earlier rows and adds to them. The tables share the audit
        /// columns and differ in their second column: the zip file name, the WritesToZip id, or the
        /// default application.
        /// </summary>
        private void CreateTheftViaZipTables(SQLiteConnection conn)
        {
            // The column list ends with fileSize and accessingMachine, which the insert in
            // AddToZipTable does not name.
            string sql = "CREATE TABLE WritesToZip(id TEXT, zipFile TEXT, orderNo INTEGER, eventTime INTEGER, fileName TEXT, userName TEXT, operationName TEXT, majorFunction INTEGER, readAccess INTEGER, writeAccess INTEGER, deleteAccess INTEGER, renameTo TEXT, machineName TEXT, deniedOp INTEGER, isDirectory INTEGER, wasCreated INTEGER, exePath TEXT, driveType INTEGER, extension TEXT, exeName TEXT, wasRedirected INTEGER, redirectedTo TEXT, operationContext INTEGER, alertID INTEGER, fileSize INTEGER, accessingMachine TEXT)";
            if (!TableExists(conn, "WritesToZip"))
            {
                GetResult(conn, sql);
            }

            sql = "CREATE TABLE PossibleZipTheft(id TEXT, zipId TEXT, orderNo INTEGER, eventTime INTEGER, fileName TEXT, userName TEXT, operationName TEXT, majorFunction INTEGER, readAccess INTEGER, writeAccess INTEGER, deleteAccess INTEGER, renameTo TEXT, machineName TEXT, deniedOp INTEGER, isDirectory INTEGER, wasCreated INTEGER, exePath TEXT, driveType INTEGER, extension TEXT, exeName TEXT, wasRedirected INTEGER, redirectedTo TEXT, operationContext INTEGER, alertID INTEGER, fileSize INTEGER, accessingMachine TEXT)";
            if (!TableExists(conn, "PossibleZipTheft"))
            {
                GetResult(conn, sql);
            }

            sql = "CREATE TABLE NonDefaultAccess(id TEXT, defaultApp TEXT, orderNo INTEGER, eventTime INTEGER, fileName TEXT, userName TEXT, operationName TEXT, majorFunction INTEGER, readAccess INTEGER, writeAccess INTEGER, deleteAccess INTEGER, renameTo TEXT, machineName TEXT, deniedOp INTEGER, isDirectory INTEGER, wasCreated INTEGER, exePath TEXT, driveType INTEGER, extension TEXT, exeName TEXT, wasRedirected INTEGER, redirectedTo TEXT, operationContext INTEGER, alertID INTEGER, fileSize INTEGER, accessingMachine TEXT)";
            if (!TableExists(conn, "NonDefaultAccess"))
            {
                GetResult(conn, sql);
            }
        }

        /// <summary>
        /// Registers a typed parameter on m_zipInsert and keeps it by name. A name added twice
        /// makes Dictionary.Add throw, so each name is added once while the command is being built.
        /// </summary>
        private void AddZipParameter(string pName, DbType t)
        {
            SQLiteParameter param = m_zipInsert.Parameters.Add(pName, t);
            m_zipParams.Add(pName, param);
        }

        private void AddZipTheftParameter(string pName, DbType t)
        {
            SQLiteParameter param = m_zipPossibleTheftInsert.Parameters.Add(pName, t);
            m_zipTheftParams.Add(pName, param);
        }

        private void AddNonDefaultAppAccessParameter(string pName, DbType t)
        {
            SQLiteParameter param = m_nonDefaultAppAccessInsert.Parameters.Add(pName, t);
            m_nonDefaultAppReadsParams.Add(pName, param);
        }

        /// <summary>
        /// Writes one WritesToZip row from an AuditRecords row. Its new id is handed back through
        /// zipRecID so the matching reads can point to it. It returns true whenever the insert
        /// runs; a failed insert throws to the caller.
        /// </summary>
        private bool AddToZipTable(SQLiteConnection conn, string zipFile, DataRow dr, out string zipRecID)
        {
            // A fresh GUID string for every call, so two rows for the same zip file still get
            // different ids.
            zipRecID = Guid.NewGuid().ToString();

            // The command and its 24 parameters are built once. Later calls only change values,
            // which is why the parameter dictionary must not be cleared between rows.
            if (m_zipInsert == null)
            {
                string sql = "insert into WritesToZip(id, zipFile, orderNo, eventTime, fileName, userName, operationName, majorFunction, readAccess, writeAccess, deleteAccess, renameTo, machineName, deniedOp, isDirectory, wasCreated, exePath, driveType, extension, exeName, wasRedirected, redirectedTo, operationContext, alertID) values " +
                    "(@id, @zipFile, @orderNo, @eventTime, @fileName, @userName, @operationName, @majorFunction, @readAccess, @writeAccess, @deleteAccess, @renameTo, @machineName, @deniedOp, @isDirectory, @wasCreated, @exePath, @driveType, @extension, @exeName, @wasRedirected, @redirectedTo, @operationContext, @alertID)";

                m_zipInsert = new SQLiteCommand(sql, conn);
                AddZipParameter("@id", DbType.String);
                AddZipParameter("@zipFile", DbType.String);
                AddZipParameter("@orderNo", DbType.Int32);
                AddZipParameter("@eventTime", DbType.Int32);
                AddZipParameter("@fileName", DbType.String);
                AddZipParameter("@userName", DbType.String);
                AddZipParameter("@operationName", DbType.String);
                AddZipParameter("@majorFunction", DbType.Int32);
                AddZipParameter("@readAccess", DbType.Int32);
                AddZipParameter("@writeAccess", DbType.Int32);
                AddZipParameter("@deleteAccess", DbType.Int32);
                AddZipParameter("@renameTo", DbType.String);
                AddZipParameter("@machineName", DbType.String);
                AddZipParameter("@deniedOp", DbType.Int32);
                AddZipParameter("@isDirectory", DbType.Int32);
                AddZipParameter("@wasCreated", DbType.Int32);
                AddZipParameter("@exePath", DbType.String);
                AddZipParameter("@driveType", DbType.Int32);
                AddZipParameter("@extension", DbType.String);
                AddZipParameter("@exeName", DbType.String);
                AddZipParameter("@wasRedirected", DbType.Int32);
                AddZipParameter("@redirectedTo", DbType.String);
                AddZipParameter("@operationContext", DbType.Int32);
                AddZipParameter("@alertID", DbType.Int32);
            }

            // id and zipFile are set from the arguments, as AuditRecords has no column called
            // zipFile.
            m_zipParams["@id"].Value = zipRecID;
            m_zipParams["@zipFile"].Value = zipFile;
            // Copies each column of the row whose name equals the parameter name without '@' (for
            // example "@exePath" takes dr["exePath"]). Parameters whose column the row lacks are
            // skipped and keep their previous value.
            foreach (var param in m_zipParams)
            {
                string colName = param.Key.Replace("@", "");
                if (dr.Table.Columns.Contains(colName))
                {
                    param.Value.Value = dr[colName];
                }
            }

            // Runs outside any transaction, so each row is committed on its own.
            m_zipInsert.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Records one read found near a zip write. zipId is the id AddToZipTable returned, linking
        /// this row to its WritesToZip row.
        /// </summary>
        private bool AddToPossibleZipTheft(SQLiteConnection conn, string zipId, DataRow dr)
        {
            // New GUID per stored read; it is the row's own key, while zipId is what ties it to
            // the zip write.
            string recId = Guid.NewGuid().ToString();

            if (m_zipPossibleTheftInsert == null)
            {
                string sql = "insert into PossibleZipTheft(id, zipId, orderNo, eventTime, fileName, userName, operationName, majorFunction, readAccess, writeAccess, deleteAccess, renameTo, machineName, deniedOp, isDirectory, wasCreated, exePath, driveType, extension, exeName, wasRedirected, redirectedTo, operationContext, alertID) values " +
                    "(@id, @zipId, @orderNo, @eventTime, @fileName, @userName, @operationName, @majorFunction, @readAccess, @writeAccess, @deleteAccess, @renameTo, @machineName, @deniedOp, @isDirectory, @wasCreated, @exePath, @driveType, @extension, @exeName, @wasRedirected, @redirectedTo, @operationContext, @alertID)";

                m_zipPossibleTheftInsert = new SQLiteCommand(sql, conn);
                AddZipTheftParameter("@id", DbType.String);
                AddZipTheftParameter("@zipId", DbType.String);
                AddZipTheftParameter("@orderNo", DbType.Int32);
                AddZipTheftParameter("@eventTime", DbType.Int32);
                AddZipTheftParameter("@fileName", DbType.String);
                AddZipTheftParameter("@userName", DbType.String);
                AddZipTheftParameter("@operationName", DbType.String);
                AddZipTheftParameter("@majorFunction", DbType.Int32);
                AddZipTheftParameter("@readAccess", DbType.Int32);
                AddZipTheftParameter("@writeAccess", DbType.Int32);
                AddZipTheftParameter("@deleteAccess", DbType.Int32);
                AddZipTheftParameter("@renameTo", DbType.String);
                AddZipTheftParameter("@machineName", DbType.String);
                AddZipTheftParameter("@deniedOp", DbType.Int32);
                AddZipTheftParameter("@isDirectory", DbType.Int32);
                AddZipTheftParameter("@wasCreated", DbType.Int32);
                AddZipTheftParameter("@exePath", DbType.String);
                AddZipTheftParameter("@driveType", DbType.Int32);
                AddZipTheftParameter("@extension", DbType.String);
                AddZipTheftParameter("@exeName", DbType.String);
                AddZipTheftParameter("@wasRedirected", DbType.Int32);
                AddZipTheftParameter("@redirectedTo", DbType.String);
                AddZipTheftParameter("@operationContext", DbType.Int32);
                AddZipTheftParameter("@alertID", DbType.Int32);
            }

            m_zipTheftParams["@id"].Value = recId;
            // zipId is set from the argument, as it is not a column of the audit row.
            m_zipTheftParams["@zipId"].Value = zipId;
            foreach (var param in m_zipTheftParams)
            {
                string colName = param.Key.Replace("@", "");
                if (dr.Table.Columns.Contains(colName))
                {
                    param.Value.Value = dr[colName];
                }
            }

            m_zipPossibleTheftInsert.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Stores one audit row in NonDefaultAccess, tagged with the name from the first field of a
        /// default application line.
        /// </summary>
        private bool AddToNonDefaultAppReads(SQLiteConnection conn, string defaultAppName, DataRow dr)
        {
            string recId = Guid.NewGuid().ToString();

            if (m_nonDefaultAppAccessInsert == null)
            {
                string sql = "insert into NonDefaultAccess(id, defaultApp, orderNo, eventTime, fileName, userName, operationName, majorFunction, readAccess, writeAccess, deleteAccess, renameTo, machineName, deniedOp, isDirectory, wasCreated, exePath, driveType, extension, exeName, wasRedirected, redirectedTo, operationContext, alertID) values " +
                    "(@id, @defaultApp, @orderNo, @eventTime, @fileName, @userName, @operationName, @majorFunction, @readAccess, @writeAccess, @deleteAccess, @renameTo, @machineName, @deniedOp, @isDirectory, @wasCreated, @exePath, @driveType, @extension, @exeName, @wasRedirected, @redirectedTo, @operationContext, @alertID)";

                m_nonDefaultAppAccessInsert = new SQLiteCommand(sql, conn);
                AddNonDefaultAppAccessParameter("@id", DbType.String);
                AddNonDefaultAppAccessParameter("@defaultApp", DbType.String);
                AddNonDefaultAppAccessParameter("@orderNo", DbType.Int32);
                AddNonDefaultAppAccessParameter("@eventTime", DbType.Int32);
                AddNonDefaultAppAccessParameter("@fileName", DbType.String);
                AddNonDefaultAppAccessParameter("@userName", DbType.String);
                AddNonDefaultAppAccessParameter("@operationName", DbType.String);
                AddNonDefaultAppAccessParameter("@majorFunction", DbType.Int32);
                AddNonDefaultAppAccessParameter("@readAccess", DbType.Int32);
                AddNonDefaultAppAccessParameter("@writeAccess", DbType.Int32);
                AddNonDefaultAppAccessParameter("@deleteAccess", DbType.Int32);
                AddNonDefaultAppAccessParameter("@renameTo", DbType.String);
                AddNonDefaultAppAccessParameter("@machineName", DbType.String);
                AddNonDefaultAppAccessParameter("@deniedOp", DbType.Int32);
                AddNonDefaultAppAccessParameter("@isDirectory", DbType.Int32);
                AddNonDefaultAppAccessParameter("@wasCreated", DbType.Int32);
                AddNonDefaultAppAccessParameter("@exePath", DbType.String);
                AddNonDefaultAppAccessParameter("@driveType", DbType.Int32);
                AddNonDefaultAppAccessParameter("@extension", DbType.String);
                AddNonDefaultAppAccessParameter("@exeName", DbType.String);
                AddNonDefaultAppAccessParameter("@wasRedirected", DbType.Int32);
                AddNonDefaultAppAccessParameter("@redirectedTo", DbType.String);
                AddNonDefaultAppAccessParameter("@operationContext", DbType.Int32);
                AddNonDefaultAppAccessParameter("@alertID", DbType.Int32);
            }

            m_nonDefaultAppReadsParams["@id"].Value = recId;
            // The tag comes from the caller, as the audit row has no defaultApp column; the rest
            // is copied by column name as in AddToZipTable.
            m_nonDefaultAppReadsParams["@defaultApp"].Value = defaultAppName;
            foreach (var param in m_nonDefaultAppReadsParams)
            {
                string colName = param.Key.Replace("@", "");
                if (dr.Table.Columns.Contains(colName))
                {
                    param.Value.Value = dr[colName];
                }
            }

            m_nonDefaultAppAccessInsert.ExecuteNonQuery();
            return true;
        }

        #endregion

        /// <summary>
        /// Runs the whole scan and returns true when it finishes. Any exception is logged and gives
        /// false, and rows inserted before it stay in the database.
        /// </summary>
        public bool GenerateTheftTables()
        {
            using (  BSSLog.Log.InfoCall() )
            {
                SQLiteConnection conn = null;
                try
                {
                    // The connection lives only for this call, and the prepared inserts are tied
                    // to it once created.
                    conn = new SQLiteConnection("Data source=" + m_db3File);
                    conn.Open();

                    string sql = "";

                    // The tables must exist before any insert command is prepared against them.
                    CreateTheftViaZipTables(conn);

                    // First, find out all the writes to zip files so we create the zip file info table.
                    sql = "select *, datetime(eventtime, 'unixepoch')  AS RequestTime from AuditRecords where (lower(renameTo) like '%zip%' and lower(fileName) not like '%.zip%' and majorFunction=6) or (lower(extension) = 'zip' and majorFunction=4 and lower(fileName) not like '%recycle.bin%')";
                    // Zip writes are renames to a name containing "zip" from a file not already
                    // named .zip, or operations on files with a zip extension outside the recycle
                    // bin. The two cases are told apart by majorFunction.
                    List<DataRow> results = GetResults(conn, sql);

                    // Matches reads by the same program, user and machine, compared in lower case,
                    // of files other than zips, within 50 of the zip event. For a zip event at
                    // 1000, reads at 951 to 1049 count and one at 1050 does not.
                    sql = "select *, datetime(eventtime, 'unixepoch')  AS RequestTime from AuditRecords where abs(eventTime - @eventTime) < 50 and majorFunction = 3 and lower(exePath)=lower(@exePath) and lower(extension) <> 'zip' and lower(username) = lower(@userName) and lower(machineName) = lower(@machineName)";
                    foreach (DataRow dr in results)
                    {
                        // The row is indexed with lower-case names such as "eventtime", which
                        // works because DataRow column lookups ignore case when the name is not
                        // ambiguous.
                        List<DataRow> checkPossibilities = GetResults(conn, sql,
                            new SQLiteParameter("@eventTime", dr["eventtime"]),
                            new SQLiteParameter("@exePath", Convert.ToString(dr["exepath"])),
                            new SQLiteParameter("@userName", Convert.ToString(dr["userName"])),
                            new SQLiteParameter("@machineName", Convert.ToString(dr["machinename"])));
                        // Zip writes with no nearby read are dropped, so WritesToZip only holds
                        // zips with at least one matching read.
                        if (checkPossibilities.Count > 0)
                        {
                            string zipRecordID;
                            // Uses the file name by default; for a rename the zip name is the
                            // rename target, picked out by the IRP_MJ_SET_INFORMATION check below.
                            string zipFileName = dr["filename"] as string;
                            if (Convert.ToInt16(dr["majorfunction"]) == (int)LogDisplay.OP_IRPS.IRP_MJ_SET_INFORMATION)
                            {
                                zipFileName = dr["renameto"] as string;
                            }
                            AddToZipTable(conn, zipFileName, dr, out zipRecordID);

                            // Every matching read is stored with the same zipRecordID, so one zip
                            // row can have many PossibleZipTheft rows.
                            foreach (DataRow drCheck in checkPossibilities)
                            {
                                AddToPossibleZipTheft(conn, zipRecordID, drCheck);
                            }                            
                        }
                    }

                    // Scan for non-default application reads and writes.
                    List<ThreeStrings> fileExtensionApps = new List<ThreeStrings>();

                    string[] defaultAppLines;
                    // A relative path, so the file is looked for in the current working directory
                    // and overrides the embedded copy.
                    if (File.Exists("defaultapplications.txt"))
                    {
                        defaultAppLines = File.ReadAllLines("defaultapplications.txt");
                    }
                    else
                    {
                        // Splitting on '\r' leaves a '\n' at the start of later lines, which the
                        // Trim calls below remove from each field.
                        defaultAppLines = Properties.Resources.defaultapplications.Split('\r');
                    }

                    foreach (string line in defaultAppLines)
                    {
                        try
                        {
                            // Each line needs at least three comma-separated fields; any after the
                            // third are ignored.
                            string[] parts = line.Split(',');
                            // The first field keeps its case and becomes the defaultApp tag. The
                            // second is lowered and used as a LIKE pattern against exePath. The
                            // third is lowered and compared to the lowered extension.
                            fileExtensionApps.Add(new ThreeStrings(parts[0].Trim(), parts[1].Trim().ToLower(), parts[2].Trim().ToLower()));
                        }
                        catch (Exception e)
                        {
                            // A short or empty line throws when its fields are read and is
                            // skipped. The line itself is logged only when it has text, and the
                            // exception is logged either way.
                            if (!string.IsNullOrEmpty(line))
                            {
                                BSSLog.Error(line);
                            }
                            BSSLog.Error(e);
                        }
                    }
                    // Each extension runs two queries. Its results and any rows stored for it stay
                    // even if a later extension fails.
                    foreach (ThreeStrings fileExt in fileExtensionApps)
                    {
                        // Scan for reads by non-default applications.
                        sql = "select *, datetime(eventtime, 'unixepoch')  AS RequestTime from AuditRecords where lower(extension) = @extension and (exePath not like @defaultApp and exePath not like '%explorer.exe%' ) and majorFunction = 3 and filename not like '%C:\\users%' order by exePath";
                        results = GetResults(conn, sql,
                            new SQLiteParameter("@extension", fileExt.String3),
                            new SQLiteParameter("@defaultApp", fileExt.String2));
                        // Every matching row is stored; the exeName worked out in this loop does
                        // not reach the insert.
                        if (results.Count > 0)
                        {
                            foreach (DataRow dr in results)
                            {
                                string exeName = (Path.GetFileName(dr["exePath"] as string)).ToLower();
                                if (string.IsNullOrEmpty(exeName))
                                {
                                    exeName = "Remote access";
                                }

                                // Add the file to the table.
                                AddToNonDefaultAppReads(conn, fileExt.String1, dr);
                            }
                        }

                        // Scan for writes via explorer.
                        sql = "select *, datetime(eventtime, 'unixepoch')  AS RequestTime from AuditRecords where lower(extension) = @extension and exePath like '%explorer.exe%' and majorFunction = 4 order by exePath";
                        // Writes of the extension made through explorer, stored in the same table
                        // and under the same tag as the reads above.
                        results = GetResults(conn, sql,
                            new SQLiteParameter("@extension", fileExt.String3));
                        if (results.Count > 0)
                        {
                            foreach (DataRow dr in results)
                            {
                                string exeName = Path.GetFileName(dr["exePath"] as string).ToLower();

                                // Add the file to the table.
                                AddToNonDefaultAppReads(conn, fileExt.String1, dr);
                            }
                        }
                    }

                    // Reached only when every query and insert has finished.
                    return true;
                }
                catch (Exception e)
                {
                    // The error is logged here and not rethrown, so callers only see the false
                    // result.
                    BSSLog.Error(e);
                    return false;
                }
                finally
                {
                    // The prepared inserts hold the file open until they are disposed, even once
                    // the connection is closed.
                    if (m_zipInsert != null)
                    {
                        // The commands are disposed before the connection is closed, and only
                        // those created during the run exist to dispose.
                        m_zipInsert.Dispose();
                    }
                    if (m_zipPossibleTheftInsert != null)
                    {
                        m_zipPossibleTheftInsert.Dispose();
                    }
                    if (m_nonDefaultAppAccessInsert != null)
                    {
                        m_nonDefaultAppAccessInsert.Dispose();
                    }
                    // conn is still null when the constructor throws, so the check keeps the
                    // finally block from failing there.
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
        }
    }
}
