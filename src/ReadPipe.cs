/*
 * Holds private Win32 constants for opening files and named pipes: access rights, share modes,
 * creation disposition, file flags, and pipe access, type and read modes. The class declares no
 * methods.
 */
using System;

namespace FileSureCommon
{
    public class ReadPipe
    {
        //
        // Pipe constants.
        //
        private const Int64 GENERIC_READ = 0x80000000L;
        private const Int64 GENERIC_WRITE = 0x40000000L;

        private const Int64 FILE_SHARE_READ = 0x00000001L;
        private const Int64 FILE_SHARE_WRITE = 0x00000002L;

        private const Int64 OPEN_EXISTING = 3L;
        private const Int16 FILE_ATTRIBUTE_NORMAL = 0x80;

        private const Int32 FILE_FLAG_NO_BUFFERING = 0x20000000;
        /// <summary>
        /// Typed UInt32 because 0x80000000 is above Int32.MaxValue.
        /// </summary>
        private const UInt32 FILE_FLAG_WRITE_THROUGH = 0x80000000;

        private const Int16 PIPE_ACCESS_DUPLEX = 0x00000003;
        private const Int16 PIPE_ACCESS_INBOUND = 0x00000001;
        private const Int16 PIPE_ACCESS_OUTBOUND = 0x00000002;

        private const Int16 PIPE_READMODE_MESSAGE = 0x00000002;

        private const Int16 PIPE_TYPE_MESSAGE = 0x00000004;
        private const Int16 PIPE_WAIT = 0x00000000;

        private const Int16 INVALID_HANDLE_VALUE = -1;
    }
}
