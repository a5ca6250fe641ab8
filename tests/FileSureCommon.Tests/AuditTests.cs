/*
 * Tests the audit-database side of the common library against throwaway SQLite files made by
 * AuditDb. They cover DataFilters' WHERE clause, its serialization and equality, how AuditRecord
 * names operations, the theft tables, the CSV, HTML and XML exporters, the path functions usable
 * inside SQL, the paged row cache, and the DataSet copy of a whole database. Most rows differ from
 * AuditDb's defaults in one or two columns, so the single expected row or value shows which
 * condition the code under test applied.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace FileSureCommon.Tests
{
    public class AuditTests
    {
        // 2026-01-01 00:00:00 UTC as seconds since 1970.
        const long Jan1 = 1767225600;
        /// <summary>
        /// This is the same instant as Jan1, so the window from Jan1Utc to a day later holds
        /// eventTime Jan1 + 100 but not Jan1 - 100.
        /// </summary>
        static readonly DateTime Jan1Utc = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void WhereClauseSelectsTheFilteredRows()
        {
            using (AuditDb db = new AuditDb())
            {
                // Only orderNo 1 should pass. Row 2 lacks the apostrophe name, row 3 is a write
                // (majorFunction 4), row 4 falls before the window, row 5 is a folder, and row 6
                // has driveType 2, which the test treats as a removable drive.
                db.Add("fileName", @"C:\data\o'brien.txt", "eventTime", Jan1 + 100);
                db.Add("fileName", @"C:\data\obrien.txt", "eventTime", Jan1 + 100);
                db.Add("fileName", @"C:\data\o'brien.txt", "eventTime", Jan1 + 100, "majorFunction", 4);
                db.Add("fileName", @"C:\data\o'brien.txt", "eventTime", Jan1 - 100);
                db.Add("fileName", @"C:\data\o'brien", "eventTime", Jan1 + 100, "isDirectory", 1);
                db.Add("fileName", @"C:\data\o'brien.txt", "eventTime", Jan1 + 100, "driveType", 2);

                DataFilters filters = new DataFilters();
                filters.m_bShowWrites = false;
                filters.m_bShowFolders = false;
                filters.m_bShowRemoveableDrive = false;
                filters.m_fileNameFilterType = TextFilterTypes.Contains;
                // The apostrophe in the filter text means the query only parses if
                // BuildWhereClause quotes the text it builds into the clause.
                filters.m_fileNameFilter = "o'brien";
                string where = filters.BuildWhereClause(Jan1Utc, Jan1Utc.AddDays(1));

                // The clause is appended straight after the table name, so it must bring its own
                // leading space before "where".
                Assert.Equal(new object[] { 1L }, db.Column("select orderNo from AuditRecords" + where));
            }
        }

        [Fact]
        public void FiltersSurviveSerializationAndCompareByShownFields()
        {
            // Two fields get non-default values so the round trip has something to carry.
            DataFilters filters = new DataFilters();
            filters.m_programFilter = "winword.exe";
            filters.m_alertID = 7;
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, filters);
            stream.Position = 0;
            DataFilters copy = (DataFilters)formatter.Deserialize(stream);

            // The deserialized copy is a separate object, so both checks pass only if DataFilters
            // compares by value.
            Assert.True(copy == filters);
            Assert.True(copy.Equals(filters));
            // A change to this one field is expected to make the two differ, so it takes part in
            // the comparison.
            copy.m_bShowReads = false;
            Assert.True(copy != filters);
        }

        [Fact]
        public void FriendlyOperationNamesMovesDenialsAndSpoofs()
        {
            using (AuditDb db = new AuditDb())
            {
                // Row 1, majorFunction 6 on a folder with renameTo set and operationContext 1, is
                // expected to read "Folder Move". Row 2's deniedOp and row 3's wasRedirected are
                // expected to put "Denied" and "Spoofed" in front of the operation name.
                db.Add("operationName", "SetInformation", "majorFunction", 6, "isDirectory", 1, "operationContext", 1, "renameTo", @"D:\b", "eventTime", Jan1);
                db.Add("operationName", "WriteFile", "majorFunction", 4, "deniedOp", 1);
                db.Add("operationName", "OpenFile", "majorFunction", 0, "wasRedirected", 1, "redirectedTo", @"C:\decoy.txt");

                AuditRecord[] records = db.Query("select * from AuditRecords order by orderNo").Rows.Cast<DataRow>().Select(r => new AuditRecord(r)).ToArray();

                Assert.Equal(new[] { "Folder Move", "Denied WriteFile", "Spoofed OpenFile" }, records.Select(r => r.FriendlyOperation()));
                // eventTime holds seconds since 1970, so m_requestTime compared in UTC must equal
                // Jan1Utc whatever the local time zone. The default driveType 3 is expected to
                // read "Fixed Drive".
                Assert.Equal(Jan1Utc, records[0].m_requestTime.ToUniversalTime());
                Assert.Equal("Fixed Drive", records[0].m_driveType);
            }
        }

        [Fact]
        public void TheftTablesFindZipSourcesAndNonDefaultReaders()
        {
            using (AuditDb db = new AuditDb())
            {
                // Row 1 writes E:\out.zip with the zip tool at the default time 1000. a.dat is
                // read 40 seconds earlier and is the only file expected as a zip source. late.dat
                // comes 60 seconds after the write, bob.dat belongs to another user, and plan.doc
                // comes 4000 seconds later; none of them is expected.
                string zipper = @"C:\Program Files\7-Zip\7z.exe";
                db.Add("fileName", @"E:\out.zip", "extension", "zip", "majorFunction", 4, "exePath", zipper);
                db.Add("fileName", @"D:\s\a.dat", "extension", "dat", "eventTime", 960, "exePath", zipper);
                db.Add("fileName", @"D:\s\late.dat", "extension", "dat", "eventTime", 1060, "exePath", zipper);
                db.Add("fileName", @"D:\s\bob.dat", "extension", "dat", "userName", "bob", "exePath", zipper);
                db.Add("fileName", @"D:\s\report.doc", "extension", "doc", "eventTime", 5000, "exePath", @"C:\Office\WINWORD.EXE");
                db.Add("fileName", @"D:\s\plan.doc", "extension", "doc", "eventTime", 5000, "exePath", zipper);

                // GenerateTheftTables is given only the file path and opens the database itself
                // while AuditDb's connection stays open.
                Assert.True(new DataTheftTable(db.Path).GenerateTheftTables());

                DataTable zips = db.Query("select id, zipFile from WritesToZip");
                Assert.Equal(@"E:\out.zip", Assert.Single(zips.Rows.Cast<DataRow>())["zipFile"]);
                // zipId ties each suspect file to the id of its WritesToZip row.
                Assert.Equal(new object[] { @"D:\s\a.dat" }, db.Column("select fileName from PossibleZipTheft where zipId = '" + zips.Rows[0]["id"] + "'"));
                Assert.Equal(1, db.Column("select count(*) from PossibleZipTheft").Cast<long>().Single());
                // report.doc, opened by the program expected for .doc, is left out. plan.doc,
                // opened by the zip tool, is listed together with that expected default
                // application.
                Assert.Equal(new object[] { @"D:\s\plan.doc|Microsoft Word" }, db.Column("select fileName || '|' || defaultApp from NonDefaultAccess"));
            }
        }

        [Fact]
        public void ExportsQuoteEncodeAndSkipNulls()
        {
            using (AuditDb db = new AuditDb())
            {
                // Row 1 holds a comma and the characters that HTML and XML escape, and row 2 has a
                // null in b.
                db.Execute("create table t(a TEXT, b TEXT); insert into t values ('x,y', '<b>&'); insert into t values ('plain', null)");
                string folder = Path.GetDirectoryName(db.Path);
                // Each exporter gets a fresh reader, because a SQLiteDataReader only reads forward
                // and can't be rewound for the next export.
                Action<Action<SQLiteDataReader, string>, string> export = (exporter, file) =>
                {
                    using (SQLiteDataReader reader = new SQLiteCommand("select a, b from t", db.Connection).ExecuteReader())
                    {
                        exporter(reader, Path.Combine(folder, file));
                    }
                };
                export(SQLLiteExport.ExportToCSV, "t.csv");
                export(SQLLiteExport.ExportToHTML, "t.html");
                export(SQLLiteExport.ExportToXML, "t.xml");

                // In the CSV the header comes from the column names, the field with a comma is
                // quoted, < and & stay as they are, and the null becomes an empty field after the
                // comma.
                Assert.Equal(new[] { "a,b", "\"x,y\",<b>&", "plain," }, File.ReadAllLines(Path.Combine(folder, "t.csv")));
                Assert.Contains("<TD>&lt;b&gt;&amp;</TD>", File.ReadAllText(Path.Combine(folder, "t.html")));
                // Line breaks are stripped so that only elements and content are compared. Row 2's
                // null b is expected to produce no element at all, and < > & are expected to be
                // entity-encoded.
                string xml = File.ReadAllText(Path.Combine(folder, "t.xml")).Replace(Environment.NewLine, "");
                Assert.Equal("<FileSure><FileOperation><a>x,y</a><b>&lt;b&gt;&amp;</b></FileOperation><FileOperation><a>plain</a></FileOperation></FileSure>", xml);
            }
        }

        [Fact]
        public void PathFunctionsWorkInQueries()
        {
            using (AuditDb db = new AuditDb())
            {
                // GetFileName is expected to drop the ":Zone.Identifier" stream suffix.
                // DropAfterChar is expected to cut at the first dot, turning 'a.b.c' into 'a'.
                DataRow row = db.Query(@"select GetFileName('C:\dir\a.txt:Zone.Identifier'), JustPath('C:\dir\a.txt'), JustName('C:\dir\a.txt'), DropAfterChar('a.b.c', '.')").Rows[0];

                // Path.GetDirectoryName gives its result with the platform's own separator.
                Assert.Equal(new object[] { "a.txt", "C:" + Path.DirectorySeparatorChar + "dir", "a.txt", "a" }, row.ItemArray);
            }
        }

        [Fact]
        public void RowCacheFetchesAPageAtATime()
        {
            using (AuditDb db = new AuditDb())
            {
                db.Execute("create table n(v INTEGER)");
                for (int i = 0; i < 10; i++)
                {
                    db.Execute("insert into n values (" + i + ")");
                }
                // The last argument is the page size.
                SQLiteRowCache cache = new SQLiteRowCache(db.Connection, "select v from n order by v", 4);

                // Rows are counted from zero, so row 5 holds v = 5 out of the values 0 to 9.
                Assert.Equal(5L, cache.GetRow(5)["v"]);
                // With every row deleted, any fresh fetch would come back empty, so the value of
                // row 8 can only come from the cache.
                db.Execute("delete from n");
                // Rows 5 to 8 came with the first page.
                Assert.Equal(8L, cache.GetRow(8)["v"]);
            }
        }

        [Fact]
        public void DataSetHoldsEveryTable()
        {
            using (AuditDb db = new AuditDb())
            {
                // Two default rows go into AuditRecords, which gives that table a row count to
                // check.
                db.Add();
                db.Add();
                // The table name contains a double quote, written as "" inside the quoted
                // identifier, so reading this table needs its name quoted the same way.
                db.Execute("create table \"odd\"\"name\"(v TEXT); insert into \"odd\"\"name\" values ('x')");

                DataSet set = SQLiteSupport.SQLiteToDataSet(db.Path);

                // The names are sorted so that the check doesn't depend on the order the tables
                // come back in.
                Assert.Equal(new[] { "AuditRecords", "odd\"name" }, set.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n));
                Assert.Equal(2, set.Tables["AuditRecords"].Rows.Count);
                Assert.Equal("x", set.Tables["odd\"name"].Rows[0]["v"]);
            }
        }
    }
}
