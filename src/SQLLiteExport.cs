/*
 * Exports the rows of an SQLiteDataReader to CSV, HTML, Access or XML files, and defines a
 * one-argument scalar function declared to SQLite as GetFileName. Each export reads the reader
 * forward to its end, so one reader serves one export. ExportToAccess builds on ExportToCSV: it
 * writes a temporary CSV and imports it through the Jet text driver into a copy of a blank
 * database.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.IO;
using System.Data.OleDb;
using Utility;
using FileSureInterface;

namespace FileSureCommon
{
    class SQLiteExtensions
    {
        
    }

    [SQLiteFunction(Name = "GetFileName", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class DBGetFileName : SQLiteFunction
    {
        /// <summary>
        /// Return the file name part of a path (at the SQLite level)
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override object Invoke(object[] args)
        {
            // Convert.ToString gives an empty string for null or DBNull, so missing values return
            // "" below.
            string path = Convert.ToString(args[0]).Trim();
            if (String.IsNullOrEmpty(path))
            {
                return "";
            }

            if (path.Length > 4) // Remove extraneous ":filename" stuff that Windows adds after a real file name
            {
                // The search starts at index 3 so the drive colon in "C:\" is not matched. For
                // example, "C:\dir\a.txt:Zone" gives Substring(3) "dir\a.txt:Zone" with the colon
                // at 9, keeping the first 12 characters "C:\dir\a.txt".
                int iColon = path.Substring(3).IndexOf(':');
                if (iColon > -1)
                {
                    path = path.Substring(0, iColon + 3);
                }
            }
            try
            {
                return Path.GetFileName(path);
            }
            catch (Exception )
            {
                // When Path.GetFileName rejects the path, this text is returned instead of failing
                // the query.
                return String.Format("Not valid path: {0}", path);
            }
        }
    }

    public class SQLLiteExport
    {
        /// <summary>
        /// Writes a header of column names, then one line per row, and reads dr to the end. A value
        /// containing a comma or newline is wrapped in double quotes, with its own quotes doubled.
        /// </summary>
        public static void ExportToCSV(SQLiteDataReader dr, string location)
        {
            using (StreamWriter file = new StreamWriter(location))
            {
                for (int field = 0; field < dr.FieldCount; field++)
                {
                    // Column names are written as they are, without the quoting applied to values.
                    file.Write(dr.GetName(field));
                    if (field + 1 < dr.FieldCount)
                    {
                        file.Write(",");
                    }
                }
                file.WriteLine();
                while (dr.Read())
                {
                    for (int field = 0; field < dr.FieldCount; field++)
                    {
                        // DateTime values use their default ToString format and are never quoted.
                        if (dr[field].GetType() == typeof(DateTime))
                        {
                            file.Write(dr[field].ToString());
                        }
                        else
                        {
                            string val = dr[field].ToString();
                            // A value with a comma or newline is quoted, so a,"b becomes "a,""b";
                            // a value with quotes but no comma or newline is written unchanged.
                            if (val.Contains('\n') | val.Contains(','))
                            {
                                file.Write("\"" + val.Replace("\"", "\"\"") + "\"");
                            }
                            else
                            {
                                file.Write(val);
                            }
                        }
                        if (field + 1 < dr.FieldCount)
                        {
                            file.Write(",");
                        }
                    }
                    file.WriteLine();
                }
                file.Close();
            }
        }

        public static void ExportToHTML(SQLiteDataReader dr, string location)
        {
            using (StreamWriter file = new StreamWriter(location))
            {
                file.WriteLine("<HTML>");
                file.WriteLine(" <HEAD>");
                file.WriteLine("  <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>");
                file.WriteLine(" </HEAD>");
                file.WriteLine(" <BODY>");
                file.WriteLine("<TABLE border='1'>");
                file.WriteLine(" <TR>");
                for (int field = 0; field < dr.FieldCount; field++)
                {
                    // Names and values pass through HtmlEncode, so <, > and & in the data cannot
                    // break the table markup.
                    file.WriteLine("  <TD>" + System.Net.WebUtility.HtmlEncode(dr.GetName(field)) + "</td>");
                }
                file.WriteLine(" </TR>");
                while (dr.Read())
                {
                    file.WriteLine(" <TR>");
                    for (int field = 0; field < dr.FieldCount; field++)
                    {
                        file.WriteLine("  <TD>" + System.Net.WebUtility.HtmlEncode(dr[field].ToString()) + "</TD>");
                    }
                    file.WriteLine(" </TR>");
                }
                file.WriteLine("</TABLE>");
                file.WriteLine(" </BODY>");
                file.WriteLine("</HTML>");
                file.Close();
            }

        }

        public static void ExportToAccess(SQLiteDataReader dr, string location, string blankMDB)
        {
            // Overwrites any file at location with the blank template before opening it.
            File.Copy(blankMDB, location, true);
            string connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + location;

            OleDbConnection conn = new OleDbConnection(connStr);
            conn.Open();

            // The Jet text driver reads only text extensions such as .csv, not .tmp.
            string tempCSV = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".csv");
            try
            {
                ExportToCSV(dr, tempCSV);

                string dirName = Path.GetDirectoryName(tempCSV);
                string fileName = Path.GetFileName(tempCSV);
                // SELECT INTO creates the table UFATData in the copied database from the CSV, and
                // HDR=Yes takes the header line written by ExportToCSV as the column names.
                string dbQuery = "SELECT * INTO [UFATData] FROM [Text;DATABASE=" + dirName + ";HDR=Yes].[" + fileName + "]";
                using (OleDbCommand cmdImport = new OleDbCommand(dbQuery, conn))
                {
                    cmdImport.ExecuteNonQuery();
                }
            }
            finally
            {
                // The connection is closed and the temporary CSV queued for deletion even when the
                // export or import throws.
                conn.Close();
                DeleteWhenPossible.AddFile(tempCSV);
            }
        }

        public static void ExportToXML(SQLiteDataReader dr, string location)
        {
            using (StreamWriter file = new StreamWriter(location))
            {
                file.WriteLine("<FileSure>");
                while (dr.Read())
                {
                    file.WriteLine("<FileOperation>");
                    for (int field = 0; field < dr.FieldCount; field++)
                    {
                        // Null fields produce no element, so rows can carry different sets of
                        // elements.
                        if (!dr.IsDBNull(field))
                        {
                            string val = System.Security.SecurityElement.Escape(dr[field].ToString());
                            // Column names become element names without escaping, while values
                            // pass through SecurityElement.Escape.
                            string xmlItem = "<" + dr.GetName(field) + ">" + val + "</" + dr.GetName(field) + ">";
                            file.WriteLine(xmlItem);
                        }
                    }
                    file.WriteLine("</FileOperation>");

                }
                file.WriteLine("</FileSure>");
                file.Close();
            }


        }
    }
}
