using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.IO;
using Utility;
using TracerX;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;


namespace FileSureCommon
{
    /// <summary>
    /// Read-through cache of query rows, filled a page at a time and capped at 1000 rows.
    /// </summary>
    public class SQLiteRowCache
    {
        LeastRecentlyUsedCache<int, Object> m_cache;
        SQLiteConnection m_conn;
        SQLiteDataAdapter m_da;
        string m_selectStr;
        int m_pageSize;

        public SQLiteRowCache(SQLiteConnection conn, string selectStr, int pageSize)
        {
            m_conn = conn;
            m_selectStr = selectStr;
            m_da = new SQLiteDataAdapter(m_selectStr, m_conn);
            m_pageSize = pageSize;
            m_cache = new LeastRecentlyUsedCache<int, object>(1000);
        }

        /// <summary>
        /// iRow is the zero-based row offset into the select result.
        /// </summary>
        public DataRow GetRow(int iRow)
        {
            Object o;
            if ( ! m_cache.TryGetValue(iRow, out o))
            {
                DataSet dset = new DataSet();
                // On a miss the page starting at iRow is fetched, e.g. iRow 200 with page size 50
                // caches rows 200 to 249.
                m_da.Fill(dset, iRow, m_pageSize, "EventLogs");
                int i = iRow;
                foreach( DataRow dr in dset.Tables[0].Rows)
                {
                    m_cache.Set(i++, dr);
                }
            }

            // Fails when iRow lies beyond the last row, because the fetched page is then empty.
            Trace.Assert(m_cache.TryGetValue(iRow, out o));


            return (DataRow)o;
        }


    }

    /// <summary>
    /// Used by SQLite to get the path from a string.
    /// In has one argument -- The string that we want the path from
    /// </summary>
    [SQLiteFunction(Name = "JustPath", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class JustPath : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // A null or DBNull argument becomes an empty string and returns "" rather than
            // failing.
            string file = Convert.ToString(args[0]).Trim();
            if (string.IsNullOrEmpty(file))
            {
                return "";
            }
            try 
	        {	        
                // A root path such as "C:\" yields null, which SQLite receives as NULL.
                return Path.GetDirectoryName(file);
	        }
	        catch (Exception)
	        {
                
	        }

            return "";
        }
    }


    /// <summary>
    /// Used by SQLite to get the file name from a string.
    /// - if the string is a path, it will return the file name.
    /// If the string doesn't contain a path, it will returm the entire string
    /// In has one argument -- The string that we want the path from
    /// </summary>
    [SQLiteFunction(Name = "JustName", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class JustName : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            string file = Convert.ToString(args[0]).Trim();
            if (string.IsNullOrEmpty(file))
            {
                return "";
            }
            try
            {
                return Path.GetFileName(file);
            }
            catch (Exception)
            {

            }

            return "";
        }
    }

    /// <summary>
    /// Used by SQLite to Drop all characters after the first occurrence of charArg
    /// arg0 - string to work on
    /// arg1 - char to search for
    /// </summary>
    [SQLiteFunction(Name = "DropAfterChar", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class DropAfterChar : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            string workingStr = "";
            char dropChar;

            try
            {
                workingStr = Convert.ToString(args[0]);
                // A separator that is not one character, such as "ab", fails conversion and
                // returns the input unchanged.
                dropChar = Convert.ToChar(args[1]);
            }
            catch (Exception)
            {
                return workingStr;
            }

            // Only the first occurrence counts, e.g. "a.b.c" with '.' gives "a".
            int i = workingStr.IndexOf(dropChar);
            if (i > -1)
            {
                return workingStr.Substring(0, i);
            }
            else
            {
                return workingStr;
            }
        }
    }


    /// <summary>
    /// Loads a whole SQLite file into a DataSet.
    /// </summary>
    public class SQLiteSupport
    {

        /// <summary>
        /// This routing takes a sqlite database and returns a dataset that
        /// contains all tables in that database.
        /// </summary>
        /// <param name="path">path to the sqlite database </param>
        /// <returns     >a dataset containing all the tables for the </returns>
        static public DataSet SQLiteToDataSet(string path)
        {
            Logger.CallEnder ender = BSSLog.Log.InfoCall();
            try
            {
                DataSet dset = new DataSet();
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + path);


                try
                {
                    conn.Open();
                }
                catch (Exception x)
                {
                    BSSLog.Error(x);
                    // An unopenable file yields an empty DataSet rather than an exception.
                    return dset;
                }

                // Get a list of all the tables
                List<string> lstTables = new List<string>();
                SQLiteCommand cmd = new SQLiteCommand("select tbl_name from sqlite_master where  type = 'table'", conn);
                SQLiteDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();

                    while (dr.Read())
                    {
                        string s = Convert.ToString(dr["tbl_name"]);
                        // Skips SQLite internal tables, whose names contain "sqlite_".
                        if (!s.ToLower().Contains("sqlite_"))
                        {
                            lstTables.Add(s);
                        }
                    }
                }
                catch (Exception x)
                {
                    BSSLog.Error(x);
                    conn.Close();
                    return dset;
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                    cmd.Dispose();
                }

                // Loop through all the tables and add them to the dataset
                foreach (string tbl in lstTables)
                {
                    // Embedded double quotes are doubled so any table name stays one quoted
                    // identifier.
                    string selectStr = "Select * from \"" + tbl.Replace("\"", "\"\"") + "\"";
                    try
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(selectStr, conn))
                        {
                            da.Fill(dset, tbl);
                        }
                    }
                    catch (Exception x)
                    {
                        // A table that fails to load is logged and skipped; the others are still
                        // returned.
                        BSSLog.Error(x);
                    }
                }
 

                conn.Close();
                return dset;
            }
            finally
            {
                if (ender != null)
                {
                    ender.Dispose();
                }
            }
        
        }
    }
}
