namespace Utility
{
    public static class DriveInfoEx
    {
        /// <summary>
        /// Windows' drive type numbers, as stored in the driveType column.
        /// </summary>
        public enum MyDriveType
        {
            DriveUnknown = 0,
            DriveNoRootDir = 1,
            DriveRemovable = 2,
            DriveFixed = 3,
            DriveRemote = 4,
            DriveCDRom = 5,
            DriveRamDisk = 6
        }
    }
}
