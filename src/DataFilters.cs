/*
 * Holds a user's choices about which recorded file-system events to show and turns them into SQL
 * condition text over columns such as majorFunction, isDirectory, deniedOp, wasRedirected,
 * driveType, exePath, fileName, userName, alertID and eventTime. Each Build...Clause method reads
 * one group of flags or strings and returns a fragment, which is empty when that group filters
 * nothing. The private helpers join terms within a fragment with " or ". BuildWhereClause and
 * BuildWhereClauseWithoutWhereKeyword call the fragment builders in a fixed order and join the
 * non-empty results with " and ", and the first of them adds a time range. The == operator
 * compares the persisted settings, skipping those that the chosen computer and date modes make
 * irrelevant.
 */
using System;
using System.Runtime.Serialization;

namespace FileSureCommon
{
    /// <summary>
    /// Marked Serializable so instances can be persisted. Fields marked NonSerialized are not
    /// written. OptionalField lets data that lacks such a field still load, and the field then
    /// keeps its default value.
    /// </summary>
    [Serializable]
    public class DataFilters
    {
        /// <summary>
        /// Folder/file pair read by BuildFileFolderClause. If both are true, no condition is added.
        /// If exactly one is true, only that kind is kept. If both are false, both kinds are
        /// excluded.
        /// </summary>
        public bool m_bShowFolders;
        public bool m_bShowFiles;

        /// <summary>
        /// Each operation flag adds one majorFunction term to the " or " list in
        /// BuildOperationWhereClause. Opens are narrowed further by the creation flags below.
        /// </summary>
        public bool m_bShowOpens;
        public bool m_bShowReads;
        public bool m_bShowWrites;
        public bool m_bShowRenames;
        public bool m_bShowDeletes;
        public bool m_bShowSecurityChanges;

        /// <summary>
        /// Read by BuildAllowDenyClause, using the same both/one/neither rule as the folder/file
        /// pair, against the deniedOp column.
        /// </summary>
        public bool m_bShowAllowedOperations;
        public bool m_bShowDeniedOperations;

        /// <summary>
        /// Read by BuildSpoofClause under the same rule, against the wasRedirected column.
        /// </summary>
        public bool m_bShowNonSpoofedOperations;
        public bool m_bShowSpoofedOperations;

        /// <summary>
        /// These narrow only the open term. If both are false, BuildOpenFilterClause returns an
        /// empty string, and opens drop out even when m_bShowOpens is true.
        /// </summary>
        public bool m_bShowCreations;
        public bool m_bShowNonCreations;

        /// <summary>
        /// Equality compares the remote name only when m_bLocalComputer is false.
        /// </summary>
        public bool m_bLocalComputer;
        public string m_RemoteComputerName;

        /// <summary>
        /// When m_bPreviousDateRange is true, equality compares the count and type pair. Otherwise
        /// it compares the four explicit date and time fields below.
        /// </summary>
        public bool m_bPreviousDateRange;
        public int m_previousNo;
        public int m_previousType;

        public DateTime m_startDate;
        public DateTime m_startTime;
        public DateTime m_stopDate;
        public DateTime m_stopTime;

        /// <summary>
        /// BuildProgramFilterClause matches this text as a suffix of exePath. A blank value means
        /// no program condition.
        /// </summary>
        public string m_programFilter;
        /// <summary>
        /// These are not persisted, and == does not compare them.
        /// </summary>
        [NonSerialized]
        public DateTime m_calculatedStartTime;
        [NonSerialized]
        public DateTime m_calculatedEndTime;

        /// <summary>
        /// Each drive flag adds one driveType term in BuildDriveTypeClause.
        /// </summary>
        public bool m_bShowFixedDrive;
        public bool m_bShowCDDVDDrive;
        public bool m_bShowRemoveableDrive;
        public bool m_bShowNetworkDrive;

        /// <summary>
        /// Data written without this field loads with it false. When true,
        /// BuildOperationWhereClause adds a rename term that is restricted by bit 1 of
        /// operationContext.
        /// </summary>
        [OptionalField]
        public bool m_bShowMoves;
        
        /// <summary>
        /// The constructor does not set these name filters and they are not persisted, so the
        /// strings stay null until assigned. The null checks in
        /// BuildFileNameAndUserNameFilterWhereClause cover this case, and == ignores these fields.
        /// </summary>
        [NonSerialized]
        public TextFilterTypes m_fileNameFilterType;
        [NonSerialized]
        public string m_fileNameFilter;

        [NonSerialized]
        public TextFilterTypes m_userNameFilterType;
        [NonSerialized]
        public string m_userNameFilter;

        /// <summary>
        /// Data written without this field loads it as 0, which means no alert filter. Any nonzero
        /// value adds an alertID equality term in both full where builders.
        /// </summary>
        [OptionalField]
        public int m_alertID;
 
        /// <summary>
        /// The defaults show every kind of event except moves, on the local computer, over a
        /// previous-range window. The text filters for program, file name and user name start empty
        /// or unset, so they add no condition.
        /// </summary>
        public DataFilters()
        {
            Utility.RALRAREXLog.Log.Info("DataFilters()");
            m_bShowFolders = true;
            m_bShowFiles = true;

            m_bShowOpens = true;
            m_bShowReads = true;
            m_bShowWrites = true;
            m_bShowRenames = true;
            m_bShowDeletes = true;
            m_bShowSecurityChanges = true;
            m_bShowAllowedOperations = true;
            m_bShowDeniedOperations = true;
            m_bShowNonSpoofedOperations = true;
            m_bShowSpoofedOperations = true;
            m_bShowCreations = true;
            m_bShowNonCreations = true;

            m_bLocalComputer = true;
            m_RemoteComputerName = "";

            // Previous-range mode is on by default, with a count of 2 and type 0. The explicit
            // date and time fields stay at MinValue.
            m_bPreviousDateRange = true;
            m_previousNo = 2;
            m_previousType = 0;

            m_startDate = DateTime.MinValue;
            m_startTime = DateTime.MinValue;
            m_stopDate = DateTime.MinValue;
            m_stopTime = DateTime.MinValue;

            m_programFilter = "";
            m_calculatedStartTime = DateTime.MinValue;
            m_calculatedEndTime = DateTime.MinValue;

            m_bShowFixedDrive = true;
            m_bShowCDDVDDrive = true;
            m_bShowRemoveableDrive = true;
            m_bShowNetworkDrive = true;

            m_bShowMoves = false;

            m_alertID = 0;
        }

        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }

        /// <summary>
        /// Compares field by field and returns false at the first difference. Two references to the
        /// same object, including two nulls, are equal; if exactly one side is null, they are not.
        /// The casts to object keep the null test from calling this operator again. The calculated
        /// times and the name filters are not compared, so two filters differing only in those are
        /// equal.
        /// </summary>
        public static bool operator ==(DataFilters a, DataFilters b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            if (a.m_bShowFolders != b.m_bShowFolders)
            {
                return false;
            }
            if (a.m_bShowFiles != b.m_bShowFiles)
            {
                return false;
            }

            if (a.m_bShowOpens != b.m_bShowOpens)
            {
                return false;
            }
            if (a.m_bShowReads != b.m_bShowReads)
            {
                return false;
            }
            if (a.m_bShowWrites != b.m_bShowWrites)
            {
                return false;
            }
            if (a.m_bShowRenames != b.m_bShowRenames)
            {
                return false;
            }
            if (a.m_bShowDeletes != b.m_bShowDeletes)
            {
                return false;
            }
            if (a.m_bShowSecurityChanges != b.m_bShowSecurityChanges)
            {
                return false;
            }

            if (a.m_bShowAllowedOperations != b.m_bShowAllowedOperations)
            {
                return false;
            }
            if (a.m_bShowDeniedOperations != b.m_bShowDeniedOperations)
            {
                return false;
            }

            if (a.m_bShowNonSpoofedOperations != b.m_bShowNonSpoofedOperations)
            {
                return false;
            }
            if (a.m_bShowSpoofedOperations != b.m_bShowSpoofedOperations)
            {
                return false;
            }
            if (a.m_bShowCreations != b.m_bShowCreations)
            {
                return false;
            }
            if (a.m_bShowNonCreations != b.m_bShowNonCreations)
            {
                return false;
            }

            if (a.m_bLocalComputer != b.m_bLocalComputer)
            {
                return false;
            }
            // The remote name matters only when a remote computer is selected. Both sides already
            // share the same m_bLocalComputer value at this point, so checking a alone is enough.
            if (a.m_bLocalComputer == false)
            {
                if (a.m_RemoteComputerName != b.m_RemoteComputerName)
                {
                    return false;
                }
            }

            if (a.m_bPreviousDateRange != b.m_bPreviousDateRange)
            {
                return false;
            }
            // Only the settings of the active date mode are compared, so leftover values in the
            // inactive mode do not make two filters differ.
            if (a.m_bPreviousDateRange == true)
            {
                if (a.m_previousNo != b.m_previousNo)
                {
                    return false;
                }
                if (a.m_previousType != b.m_previousType)
                {
                    return false;
                }
            }
            else
            {
                if (a.m_startDate != b.m_startDate)
                {
                    return false;
                }
                if (a.m_startTime != b.m_startTime)
                {
                    return false;
                }
                if (a.m_stopDate != b.m_stopDate)
                {
                    return false;
                }
                if (a.m_stopTime != b.m_stopTime)
                {
                    return false;
                }
            }

            if (a.m_programFilter != b.m_programFilter)
            {
                return false;
            }

            if (a.m_bShowFixedDrive != b.m_bShowFixedDrive)
            {
                return false;
            }
            if (a.m_bShowCDDVDDrive != b.m_bShowCDDVDDrive)
            {
                return false;
            }
            if (a.m_bShowRemoveableDrive != b.m_bShowRemoveableDrive)
            {
                return false;
            }
            if (a.m_bShowNetworkDrive != b.m_bShowNetworkDrive)
            {
                return false;
            }

            if( a.m_bShowMoves != b.m_bShowMoves )
            {
                return false;
            }

            if (a.m_alertID != b.m_alertID)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(DataFilters a, DataFilters b)
        {
            return !(a == b);
        }

        /// <summary>
        /// An argument that is not a DataFilters becomes null through as. == then returns false,
        /// because this is never null.
        /// </summary>
        public override bool Equals(object o)
        {
            DataFilters b = o as DataFilters;
            return (this == b);
        }

        /// <summary>
        /// Works like WhereClauseHelper but joins with ", " instead of " or ", skipping blank or
        /// whitespace-only input in the same way.
        /// </summary>
        private string AppendComma(string whereStr, string strToAppend)
        {
            if (strToAppend.Trim().Length > 0 )
            {
                if (whereStr.Trim().Length > 0)
                {
                    whereStr = whereStr + ", " + strToAppend;
                }
                else
                {
                    whereStr = strToAppend;
                }
            }
            return whereStr;
        }

        /// <summary>
        /// Appends strToAppend after " or " when whereStr already has text, and uses strToAppend
        /// alone when whereStr is blank. It returns whereStr unchanged when strToAppend is blank.
        /// Example: starting from "", adding "a" gives "a", and then adding "b" gives "a or b".
        /// </summary>
        private string WhereClauseHelper(string whereStr, string strToAppend)
        {
            if (strToAppend.Trim().Length > 0)
            {
                if (whereStr.Trim().Length > 0)
                {
                    whereStr = whereStr + " or " + strToAppend;
                }
                else
                {
                    whereStr = strToAppend;
                }
            }
            return whereStr;
        }

        public string BuildFileFolderClause()
        {
            string whereStr = "";
            string folderStr = "isDirectory = 1";
            string fileStr = "isDirectory = 0";
            string defaultStr = "isDirectory = 2";

            // This block runs only when at least one flag is off. With both flags on, the result
            // stays empty and no condition is added.
            if ((m_bShowFolders == false) || (m_bShowFiles == false))
            {
                if (m_bShowFolders == true)
                {
                    whereStr = WhereClauseHelper(whereStr, folderStr);
                }
                if (m_bShowFiles == true)
                {
                    whereStr = WhereClauseHelper(whereStr, fileStr);
                }
            }

            // With both flags off, the or-list would be empty and would add no condition at all.
            // The code instead uses a test for value 2, which neither other branch uses, so rows
            // whose isDirectory is 0 or 1 are excluded.
            if ((m_bShowFolders == false) && (m_bShowFiles == false))
            {
                whereStr = defaultStr;
            }

            return whereStr;
        }

        /// <summary>
        /// Same shape as BuildFileFolderClause, over deniedOp. Allowed only gives "deniedOp = 0",
        /// denied only gives "deniedOp = 1", both off gives "deniedOp = 2", and both on gives an
        /// empty string.
        /// </summary>
        public string BuildAllowDenyClause()
        {
            string allowOnlyStr = "deniedOp = 0";
            string denyOnlyStr = "deniedOp = 1";
            string defaultStr = "deniedOp = 2";

            string whereStr = "";
            if ((this.m_bShowAllowedOperations == false) || (m_bShowDeniedOperations == false))
            {
                if (this.m_bShowAllowedOperations == true)
                {
                    whereStr = WhereClauseHelper(whereStr, allowOnlyStr);
                }
                if (this.m_bShowDeniedOperations == true)
                {
                    whereStr = WhereClauseHelper(whereStr, denyOnlyStr);
                }
            }
            if ((m_bShowAllowedOperations == false) && (m_bShowDeniedOperations == false))
            {
                whereStr = defaultStr;
            }
            return whereStr;
        }

        /// <summary>
        /// Same shape again, over wasRedirected. Non-spoofed only gives value 0, spoofed only gives
        /// 1, both off gives 2, and both on gives an empty string.
        /// </summary>
        public string BuildSpoofClause()
        {
            string nonSpoofedStr = "wasRedirected = 0";
            string spoofedStr = "wasRedirected = 1";
            string defaultStr = "wasRedirected = 2";

            string whereStr = "";
            if ((this.m_bShowNonSpoofedOperations == false) || (m_bShowSpoofedOperations == false))
            {
                if (this.m_bShowNonSpoofedOperations == true)
                {
                    whereStr = WhereClauseHelper(whereStr, nonSpoofedStr);
                }
                if (this.m_bShowSpoofedOperations == true)
                {
                    whereStr = WhereClauseHelper(whereStr, spoofedStr);
                }
            }
            if ((m_bShowNonSpoofedOperations == false) && (m_bShowSpoofedOperations == false))
            {
                whereStr = defaultStr;
            }
            return whereStr;
        }

        /// <summary>
        /// Returns "" when both creation flags are off, and plain "MajorFunction = 0" when both are
        /// on. When only one is on, it returns that term anded with a wasCreated test. For example,
        /// creations only gives "(MajorFunction = 0 and wasCreated = 1)".
        /// </summary>
        public string BuildOpenFilterClause()
        {
            //
            // Check if we don't need to show opens.
            //
            if ((m_bShowNonCreations == false) && (m_bShowCreations == false))
            {
                return "";
            }

            //
            // We need to show open calls.
            //
            string openStr = "MajorFunction = 0";
            string creationStr = "";
            if ((m_bShowNonCreations == true) && (m_bShowCreations == true))
            {
                creationStr = "";
            }
            else if (m_bShowCreations == true)
            {
                creationStr = "wasCreated = 1";
            }
            else
            {
                creationStr = "wasCreated = 0";
            }

            // The parentheses keep the and-pair together once the caller joins it with " or "
            // terms, which SQL would otherwise bind first by precedence.
            if (creationStr.Trim().Length > 0)
            {
                return string.Format("({0} and {1})", openStr, creationStr);
            }
            else
            {
                return openStr;
            }
        }

        /// <summary>
        /// Builds the " or " list of operation terms, one for each enabled flag, in the fixed order
        /// opens, reads, writes, renames, deletes, security changes, moves. For example, with reads
        /// and deletes enabled the result is "majorFunction = 3 or majorFunction = 18".
        /// </summary>
        private string BuildOperationWhereClause()
        {
            //
            // We have to create a string that looks like this:
            //
            // where majorFunction = 3 or majorFunction = 4 or majorFunction = 6 or 
            //       majorFunction = 18 or majorFunction = 21;
            //
            string readStr = "majorFunction = 3";
            string writeStr = "majorFunction = 4";
            string renameStr = "majorFunction = 6";
            string deleteStr = "majorFunction = 18";
            string permStr = "majorFunction = 21";
            // Parenthesized so its inner and stays bound when joined with or. When renames are
            // also shown, this term adds no further rows, because every row it matches already
            // matches renameStr.
            string moveStr = "(majorFunction = 6 and operationContext & 1 = 1)";

            string whereStr = "";

            if (m_bShowOpens == true)
            {
                // An empty open clause is skipped by WhereClauseHelper, so no dangling " or "
                // appears.
                whereStr = WhereClauseHelper(whereStr, BuildOpenFilterClause());
            }
            if (m_bShowReads == true)
            {
                whereStr = WhereClauseHelper(whereStr, readStr);
            }
            if (m_bShowWrites == true)
            {
                whereStr = WhereClauseHelper(whereStr, writeStr);
            }
            if (m_bShowRenames == true)
            {
                whereStr = WhereClauseHelper(whereStr, renameStr);
            }
            if (m_bShowDeletes == true)
            {
                whereStr = WhereClauseHelper(whereStr, deleteStr);
            }
            if (m_bShowSecurityChanges == true)
            {
                whereStr = WhereClauseHelper(whereStr, permStr);
            }
            if (m_bShowMoves == true)
            {
                whereStr = WhereClauseHelper(whereStr, moveStr);
            }

            // The result is never empty. With nothing selected, this fallback term is used, so
            // both full where builders always have an operation part to start from.
            if (whereStr.Length == 0)
            {
                whereStr = "majorFunction = 1219";
            }

            return whereStr;
        }

        public string BuildProgramFilterClause()
        {
            string whereStr = "";
            if (this.m_programFilter.Trim().Length > 0)
            {
                // Single quotes are doubled so the text stays inside the SQL string literal. The
                // leading % makes this a suffix match; for example, "app.exe" gives "exePath like
                // '%app.exe'".
                whereStr = string.Format("exePath like '%{0}'", this.m_programFilter.Trim().Replace("'", "''"));
            }
            return whereStr;
        }

        /// <summary>
        /// Starts from the driveType = 0 term, so that term is always present and the result is
        /// never empty. Each enabled flag adds another or term. With all flags off, the result is
        /// just "driveType = 0".
        /// </summary>
        public string BuildDriveTypeClause()
        {
            string unknownStr = "driveType = 0";
            string removableStr = "driveType = 2";
            string fixedStr = "driveType = 3";
            string netWorkStr = "driveType = 4";
            string cdRomStr = "driveType = 5";

            string whereStr = unknownStr;
            if (m_bShowRemoveableDrive == true)
            {
                whereStr = WhereClauseHelper(whereStr, removableStr);
            }
            if (m_bShowFixedDrive == true)
            {
                whereStr = WhereClauseHelper(whereStr, fixedStr);
            }
            if (m_bShowNetworkDrive == true)
            {
                whereStr = WhereClauseHelper(whereStr, netWorkStr);
            }
            if (m_bShowCDDVDDrive == true)
            {
                whereStr = WhereClauseHelper(whereStr, cdRomStr);
            }

            return whereStr;
        }

        /// <summary>
        /// Both bounds are exclusive, so events exactly at startTime or endTime do not match. Times
        /// are converted by Utility.UsefulFunctions.DateTimeToCTime before formatting, and the
        /// result carries its own " where " prefix.
        /// </summary>
        public string BuildDateWhereClause( DateTime startTime, DateTime endTime )
        {
            string timeStr = string.Format( "(eventTime > {0} and eventTime < {1})", Utility.UsefulFunctions.DateTimeToCTime(startTime), Utility.UsefulFunctions.DateTimeToCTime(endTime));
            return " where " + timeStr;
        }

        /// <summary>
        /// Returns an empty string for blank input, and also for Match or any unlisted type, so
        /// those add no condition. Otherwise it trims the text and wraps it in like or not like,
        /// placing % according to the type. For example, EndsWith with "log" on fileName gives
        /// "fileName like '%log'".
        /// </summary>
        private string BuildTextFilter(string fieldName, TextFilterTypes filterType, string filterStr)
        {
            if (filterStr.Trim().Length == 0)
            {
                return "";
            }

            // Quotes are doubled before the switch, so every case receives the escaped text.
            filterStr = filterStr.Replace("'", "''");

            switch (filterType)
            {
                case TextFilterTypes.StartsWith:
                    return string.Format("{0} like '{1}%'", fieldName, filterStr.Trim());

                case TextFilterTypes.DoesNotStartWith:
                    return string.Format("{0} not like '{1}%'", fieldName, filterStr.Trim());

                case TextFilterTypes.EndsWith:
                    return string.Format("{0} like '%{1}'", fieldName, filterStr.Trim());

                case TextFilterTypes.DoesNotEndWith:
                    return string.Format("{0} not like '%{1}'", fieldName, filterStr.Trim());

                case TextFilterTypes.Contains:
                    return string.Format("{0} like '%{1}%'", fieldName, filterStr.Trim());

                case TextFilterTypes.DoesNotContain:
                    return string.Format("{0} not like '%{1}%'", fieldName, filterStr.Trim());

                case TextFilterTypes.Match:
                default:
                    return "";
            }
        }

        /// <summary>
        /// Skips null filters. If both text conditions exist, they are joined with " and "; if only
        /// one exists, it is returned alone; if neither exists, the result is empty.
        /// </summary>
        public string BuildFileNameAndUserNameFilterWhereClause()
        {
            string fileNameClause = "";
            if (m_fileNameFilter != null)
            {
                fileNameClause = BuildTextFilter("fileName", this.m_fileNameFilterType, this.m_fileNameFilter.Trim());
            }

            string userNameClause = "";
            if (m_userNameFilter != null)
            {
                userNameClause = BuildTextFilter("userName", this.m_userNameFilterType, this.m_userNameFilter.Trim());
            }

            if (fileNameClause.Trim().Length > 0 &&
                userNameClause.Trim().Length > 0)
            {
                return fileNameClause + " and " + userNameClause;
            }
            else if (fileNameClause.Trim().Length > 0)
            {
                return fileNameClause;
            }
            else
            {
                return userNameClause;
            }
        }

        /// <summary>
        /// Wraps each non-empty fragment in parentheses and joins them with " and ", with no time
        /// range. The operation fragment is never empty, so it always comes first and the text
        /// never begins with a bare " and ".
        /// </summary>
        public string BuildWhereClauseWithoutWhereKeyword()
        {
            string operationStr = BuildOperationWhereClause();
            string fileFolderStr = BuildFileFolderClause();
            string allowDenyStr = BuildAllowDenyClause();
            string spoofStr = BuildSpoofClause();
            string fileNameUserNameStr = BuildFileNameAndUserNameFilterWhereClause();
            string programFilterStr = BuildProgramFilterClause();
            string driveTypeStr = BuildDriveTypeClause();

            string whereStr = " ";

            if (operationStr.Trim().Length > 0)
            {
                whereStr = whereStr + " (" + operationStr + ")";
            }

            if (programFilterStr.Length > 0)
            {
                whereStr = whereStr + " and (" + programFilterStr + ")";
            }
            if (driveTypeStr.Length > 0)
            {
                whereStr = whereStr + " and (" + driveTypeStr + ")";
            }
            if (fileFolderStr.Length > 0)
            {
                whereStr = whereStr + " and (" + fileFolderStr + ")";
            }
            if (allowDenyStr.Length > 0)
            {
                whereStr = whereStr + " and (" + allowDenyStr + ")";
            }
            if (spoofStr.Length > 0)
            {
                whereStr = whereStr + " and (" + spoofStr + ")";
            }
            if (fileNameUserNameStr.Length > 0)
            {
                whereStr = whereStr + " and (" + fileNameUserNameStr + ")";
            }
            // Zero means no alert filter. Any other ID adds an exact match.
            if (m_alertID != 0)
            {
                whereStr = whereStr + " and (alertID = " + m_alertID.ToString() + ")";
            }

            return whereStr;
        }

        /// <summary>
        /// Uses the same fragments in the same order as BuildWhereClauseWithoutWhereKeyword, but
        /// puts " and " after each one and ends with the time range, so the text never ends with a
        /// dangling and. With default settings, it gives " where  (opens, reads, writes, renames,
        /// deletes, security terms) and  (five driveType terms) and (eventTime &gt; s and eventTime
        /// &lt; e)".
        /// </summary>
        public string BuildWhereClause(DateTime startTime, DateTime endTime)
        {
            string operationStr = BuildOperationWhereClause();
            string fileFolderStr = BuildFileFolderClause();
            string allowDenyStr = BuildAllowDenyClause();
            string spoofStr = BuildSpoofClause();
            string fileNameUserNameStr = BuildFileNameAndUserNameFilterWhereClause();
            string programFilterStr = BuildProgramFilterClause();
            string driveTypeStr = BuildDriveTypeClause();

            // Same condition as BuildDateWhereClause without its where prefix. Both bounds are
            // exclusive.
            string timeStr = string.Format("(eventTime > {0} and eventTime < {1})", Utility.UsefulFunctions.DateTimeToCTime(startTime), Utility.UsefulFunctions.DateTimeToCTime(endTime));

            string whereStr = " where ";

            if (operationStr.Trim().Length > 0)
            {
                whereStr = whereStr + " (" + operationStr + ") and ";
            }


            if (programFilterStr.Length > 0)
            {
                whereStr = whereStr + " (" + programFilterStr + ") and ";
            }
            if (driveTypeStr.Length > 0)
            {
                whereStr = whereStr + " (" + driveTypeStr + ") and ";
            }
            if (fileFolderStr.Length > 0)
            {
                whereStr = whereStr + " (" + fileFolderStr + ") and ";
            }
            if (allowDenyStr.Length > 0)
            {
                whereStr = whereStr + " (" + allowDenyStr + ") and ";
            }
            if (spoofStr.Length > 0)
            {
                whereStr = whereStr + " (" + spoofStr + ") and ";
            }
            if (fileNameUserNameStr.Length > 0)
            {
                whereStr = whereStr + " (" + fileNameUserNameStr + ") and ";
            }
            if (m_alertID != 0)
            {
                whereStr = whereStr + " (alertID = " + m_alertID.ToString() + ") and ";
            }

            whereStr += timeStr;

            return whereStr;
        }
    }
}
