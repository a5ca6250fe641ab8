using System;
using System.Data;
using TracerX;
using System.IO;
using Utility;
using System.ServiceProcess;
#if !FileSureAgent
using System.Windows.Forms;
#endif



namespace FileSureCommon
{
    /// <summary>
    /// Query Parameters that are used for display
    /// </summary>
    public class QueryParameters
    {

        /// <summary>
        /// StartTime that the query was performed on.
        /// </summary>
        public DateTime m_dtStart;

        /// <summary>
        /// end time that the query was performed on.
        /// </summary>
        public DateTime m_dtEnd;

        /// <summary>
        /// Machine that the query was performed on.
        /// </summary>
        public string m_machines;

        public QueryParameters(DateTime dtStart, DateTime dtEnd, string machines)
        {
            m_dtStart = dtStart;
            m_dtEnd = dtEnd;
            m_machines = machines;
        }
    
    }


    [Serializable]
    public class RealTimeRecord
    {
        public int m_tick;
        public string m_ruleName;
        public string m_monitorStr;

        public RealTimeRecord(int tick, string ruleName, string mStr)
        {
            m_tick = tick;
            m_ruleName = ruleName;
            m_monitorStr = mStr;
        }
    }


    /// <summary>
    /// This class contains the data necessary to display in an audit view of the FileSure logs.
    /// </summary>
    [CLSCompliant(true)]
    public class AuditRecord
    {
        /// <summary>
        /// File name that is being accessed.
        /// </summary>
        public string       m_fileName;

        /// <summary>
        /// The operation type that was performed on the file
        /// </summary>
        public int          m_OpNumber;

        /// <summary>
        /// The name of the operation that was attempted (i.e. 'ReadFile', 'WriteFile', etc)
        /// </summary>
        public string   m_OpName;

        /// <summary>
        /// The user name that performed the operation.
        /// </summary>
        public string       m_UserName;

        /// <summary>
        /// True if the operation had read access.
        /// </summary>
        public bool         m_ReadAccess;

        /// <summary>
        /// True if the operation had write access.
        /// </summary>
        public bool         m_WriteAccess;

        /// <summary>
        /// True if the operation had delete access.
        /// </summary>
        public bool         m_DeleteAccess;

        /// <summary>
        /// True if the operation was denied (i.e. permission dennied)
        /// </summary>
        public bool         m_DeniedOperation;

        /// <summary>
        /// True if the object being accessed is a directory.
        /// </summary>
        public bool         m_bIsDirectory;

        /// <summary>
        /// True if the file / directory was created by this FileSure Op.
        /// </summary>
        public bool m_bWasCreated;

        /// <summary>
        /// time of the operation
        /// </summary>
        public DateTime m_requestTime;

        /// <summary>
        /// On a rename operation.  This is the file name that the file is being renamed to.
        /// </summary>
        public string m_renameTo;

        /// <summary>
        /// On a create operation, this is the application that triggered the create
        /// </summary>
        public string m_exeName;

        /// <summary>
        /// Name of the machine that the operation occurred on.
        /// </summary>
        public string m_computerName;

        /// <summary>
        /// Type of Drive that was accessed
        /// </summary>
        public string m_driveType;

        /// <summary>
        /// If this file path was redirected, this will be true
        /// </summary>
        public bool m_bIsRedirected;

        /// <summary>
        /// If this file path is redirected, this was the file that it was redirected to
        /// </summary>
        public string m_sRedirectedTo;

        /// <summary>
        /// True if this was a move operation (could be a rename or simply a move to a different directory)
        /// </summary>
        public bool m_bIsMove;

        /// <summary>
        /// looked for alert associated with this 
        /// </summary>
        public int m_alertID;

        public ulong m_fileSize;

        public string m_accessingMachine;

        

        /// <summary>
        /// Create one of these object from a DataRow
        /// </summary>
        /// <param name="dbRow">The data row from LogDisplay's Select query.</param>
        public AuditRecord(DataRow dbRow)
        {
            // File Name
            m_fileName = UsefulFunctions.ColumnToString(dbRow["FileName"]);

            // Operation you can get (IRP_MJ_READ, IRP_MJ_WRITE, etc.)
            m_OpNumber = UsefulFunctions.ColumnToInt32(dbRow["MajorFunction"]);

            m_OpName = UsefulFunctions.ColumnToString(dbRow["OperationName"]);

            // User Name of the user that accessed the file.
            m_UserName = UsefulFunctions.ColumnToString(dbRow["UserName"]);

            // Access on reads tells you what the requested access for the handle.
            if (m_OpNumber == (int)LogDisplay.OP_IRPS.IRP_MJ_CREATE)
            {
                m_ReadAccess = (UsefulFunctions.ColumnToInt32(dbRow["ReadAccess"]) != 0);
                m_WriteAccess = (UsefulFunctions.ColumnToInt32(dbRow["WriteAccess"]) != 0);
                m_DeleteAccess = (UsefulFunctions.ColumnToInt32(dbRow["DeleteAccess"]) != 0);
            }
            else
            {
                m_ReadAccess = false;
                m_WriteAccess = false;
                m_DeleteAccess = false;
            }

            // Was the event denied
            m_DeniedOperation = (UsefulFunctions.ColumnToInt32(dbRow["DeniedOp"]) != 0);

            // Is the operation on a directory/
            m_bIsDirectory = (UsefulFunctions.ColumnToInt32(dbRow["IsDirectory"]) != 0);

            m_bWasCreated = (UsefulFunctions.ColumnToInt32(dbRow["WasCreated"]) != 0);

            // Time that the operation occurred
            ulong eventTime = UsefulFunctions.ColumnToUInt64(dbRow["EventTime"]);
            m_requestTime = UsefulFunctions.CTimeToDateTime(eventTime);

            // On rename requests, record the rename to values.
            if (m_OpNumber == (int)LogDisplay.OP_IRPS.IRP_MJ_SET_INFORMATION)
            {
                m_renameTo = UsefulFunctions.ColumnToString(dbRow["RenameTo"]);
                if (string.IsNullOrEmpty(m_renameTo))
                {
                    m_renameTo = "Rename filename not found!"; 
                }
            }

            if (m_OpNumber == (int)LogDisplay.OP_IRPS.IRP_MJ_SET_SECURITY)
            {
                m_renameTo = UsefulFunctions.ColumnToString(dbRow["RenameTo"]);
                if (m_renameTo == "")
                {
                    m_renameTo = "Security changes not captured.";
                }
            }



            m_exeName = UsefulFunctions.ColumnToString(dbRow["exePath"]);
            m_computerName = UsefulFunctions.ColumnToString(dbRow["machineName"]);

            if (dbRow["driveType"] != System.DBNull.Value)
            {
                switch ((DriveInfoEx.MyDriveType)UsefulFunctions.ColumnToInt32(dbRow["driveType"]))
                {
                    case DriveInfoEx.MyDriveType.DriveUnknown:
                        m_driveType = "Unknown";
                        break;
                    case DriveInfoEx.MyDriveType.DriveNoRootDir:
                        m_driveType = "No Root Drive";
                        break;
                    case DriveInfoEx.MyDriveType.DriveRemovable: 
                        m_driveType = "Removable Drive";
                        break;
                    case DriveInfoEx.MyDriveType.DriveFixed :
                        m_driveType = "Fixed Drive";
                        break;
                    case DriveInfoEx.MyDriveType.DriveRemote:
                        m_driveType = "Network Drive";
                        break;
                    case DriveInfoEx.MyDriveType.DriveCDRom: 
                        m_driveType = "CD/DVD Drive";
                        break;
                    case DriveInfoEx.MyDriveType.DriveRamDisk: 
                        m_driveType = "Ram-Disk Drive";
                        break;
                     default:
                        break;
                }
            }
            else
            {
                m_driveType = "Unknown";
            }
            // need to find the value that the Create was redirected to.
            m_sRedirectedTo = "";
            m_bIsRedirected = (UsefulFunctions.ColumnToInt32(dbRow["wasRedirected"]) != 0);
            if (m_bIsRedirected)
            {
                m_sRedirectedTo = UsefulFunctions.ColumnToString(dbRow["redirectedTo"]);
                if (m_sRedirectedTo == "")
                {
                    m_sRedirectedTo = "Redirect to filename not found!";
                }
            }

            m_bIsMove = (UsefulFunctions.ColumnToInt32(dbRow["operationContext"]) & (int)CreateRedirectDB.CreateContext.MOVE_OPERATION) > 0;
            
            m_alertID = UsefulFunctions.ColumnToInt32( dbRow["alertID"] );

            m_fileSize = UsefulFunctions.ColumnToUInt64(dbRow["fileSize"]);

            m_accessingMachine = UsefulFunctions.ColumnToString(dbRow["accessingMachine"]);

        }

        /// <summary>
        /// Provides a frinedly description of the operation being performed.
        /// combination of the Operation name, rename/move, file/directory, and denied
        /// </summary>
        /// <returns>string of the friendly string</returns>
        public string FriendlyOperation()
        {
            string ret = m_OpName;
            if (m_OpNumber == (int)LogDisplay.OP_IRPS.IRP_MJ_SET_INFORMATION)
            {
                if (m_bIsDirectory)
                {
                    if (m_bIsMove)
                    {
                        ret = "Folder Move";
                    }
                    else
                    {
                        ret = "Folder Rename";
                    }

                }
                else
                {
                    if (m_bIsMove)
                    {
                        ret = "File Move";
                    }
                    else
                    {
                        ret = "File Rename";
                    }
                }
            }

            if (m_DeniedOperation && (m_OpNumber != (int)LogDisplay.OP_IRPS.IRP_MJ_CREATE))
            {
                return "Denied " + ret;
            }

            if (m_bIsRedirected)
            {
                return "Spoofed " + ret;
            }

            return ret;
        }
    }
}
