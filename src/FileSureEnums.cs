/*
 * Declares the enumerations shared across FileSureCommon: deployment progress and outcome codes,
 * event identifiers, drive and file-operation bit values, product and rule kinds, and text filter
 * comparisons. A member without an explicit value takes the previous value plus one, so
 * DeployStatusEnum runs from Idle = 0 to InstallFailed = 8.
 */
namespace FileSureCommon
{
    public enum DeployStatusEnum
    {
        Idle = 0,
        CopyingFiles,
        Installing,
        Configuring,
        StoppingService,
        Uninstalling,
        RemovingFiles,
        CleaningUp,
        InstallFailed
    }

    public enum EndpointDeployEnum
    {
        /// <summary>
        /// OkToDeploy returns these members cast to int, so AllGood = 0 is its success result and
        /// the rest count up from 1 in declaration order; inserting a member renumbers every later
        /// one.
        /// </summary>
        AllGood = 0,
        FltMcDoesNotExist,
        SoxServiceExists,
        CantPingMachine,
        CantControl,
        ArchitectureNotSupported,
        CantCopyFiles,
        CantAccessRegistry,
        CantWriteToRegistry,
        DotNet20Required,
        KB2918614IsInstalled,
        SourceMSINotFound,
        Unknown,
        Querying,
        IsNotEndpoint,
        UnableToStopService,
        AttemptingToStartRemoteServices,
        ErrorAttemptingToGetServiceStatus,
        RemoteRegistryStartFailed,
        RemoteWMIStartFailed,
        InvalidOperation,
        WorkstationCreditialsError
    }

    public enum FileSureEvents
    {
        USBINSERTED = 10,
        USBREMOVED = 11,
        VALIDLICENSEAPPLIED = 12
    }

    public enum IFSDriveType
    {
        /// <summary>
        /// Each value is a distinct power of two, so drive types can be tested bit by bit.
        /// </summary>
        DRIVETYPEREMOVABLE = 1,
        DRIVETYPEFIXED = 2,
        DRIVETYPECDDVD = 4,
        DRIVETYPEREMOTE = 8,
        DRIVETYPEDRIVELESS = 16
    }

    public enum IFSOperations
    {
        /// <summary>
        /// Each operation has its own bit, from 1 up to 1024.
        /// </summary>
        IFSOPENREAD = 1,
        IFSOPENWRITE = 2,
        IFSOPENDELETE = 4,
        IFSREAD = 8,
        IFSWRITE = 16,
        IFSSETSECURITY = 32,
        IFSQUERYSECURITY = 64,
        IFSRENAME = 128,
        IFSDELETE = 256,
        BSSCREATE = 512,
        IFSCANCELDELETE = 1024
    }

    public enum IFSProducts
    {
        IFSAUDIT = 1,
        IFSDEFEND = 2,
        IFSSPOOF = 3
    }

    public enum IFSRuleLocation
    {
        IFSLOCATIONSERVERS = 1,
        IFSLOCATIONENDPOINTS = 2
    }

    public enum IFSRuleTypes
    {
        IFSRESPONSEAUDIT = 1,
        IFSRESPONSEDENY = 2,
        IFSRESPONSEALLOW = 4,
        IFSRESPONSEVERSION = 8,
        IFSRESPONSEREDIRECT = 16,
        IFSRESPONSEPROCESSLOCK = 34
    }

    public enum TextFilterTypes
    {
        Match = 0,
        DoesNotMatch,
        StartsWith,
        DoesNotStartWith,
        EndsWith,
        DoesNotEndWith,
        Contains,
        DoesNotContain
    }
}
