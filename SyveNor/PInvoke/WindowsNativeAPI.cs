using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using SyveNor;

namespace PInvoke
{
    /// <summary>
    /// The kernel32 file calls that WinApiFile makes. Each sets the last Win32 error on failure.
    /// </summary>
    public static class WindowsNativeAPI
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(string lpFileName, EFileAccess dwDesiredAccess,
            FileShare dwShareMode, IntPtr lpSecurityAttributes, FileMode dwCreationDisposition,
            EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(SafeFileHandle hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileSizeEx(SafeFileHandle hFile, out long lpFileSize);

        /// <summary>
        /// lpDistanceToMoveHigh carries the high half of the distance in and of the new position
        /// out. Returns the new position's low half, or 0xFFFFFFFF on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint SetFilePointer(SafeFileHandle hFile, int lDistanceToMove,
            out int lpDistanceToMoveHigh, MoveMethod dwMoveMethod);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToRead,
            ref uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);
    }

    /// <summary>
    /// The Win32 access mask that CreateFile takes.
    /// </summary>
    [Flags]
    public enum EFileAccess : uint
    {
        Delete = 0x00010000,
        ReadControl = 0x00020000,
        WriteDAC = 0x00040000,
        WriteOwner = 0x00080000,
        Synchronize = 0x00100000,
        AccessSystemSecurity = 0x01000000,
        MaximumAllowed = 0x02000000,
        GenericAll = 0x10000000,
        GenericExecute = 0x20000000,
        GenericWrite = 0x40000000,
        GenericRead = 0x80000000
    }

    /// <summary>
    /// File attributes and flags that CreateFile takes.
    /// </summary>
    [Flags]
    public enum EFileAttributes : uint
    {
        Readonly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Device = 0x00000040,
        Normal = 0x00000080,
        Temporary = 0x00000100,
        SparseFile = 0x00000200,
        ReparsePoint = 0x00000400,
        Compressed = 0x00000800,
        Offline = 0x00001000,
        NotContentIndexed = 0x00002000,
        Encrypted = 0x00004000,
        OpenNoRecall = 0x00100000,
        OpenReparsePoint = 0x00200000,
        PosixSemantics = 0x01000000,
        BackupSemantics = 0x02000000,
        DeleteOnClose = 0x04000000,
        SequentialScan = 0x08000000,
        RandomAccess = 0x10000000,
        NoBuffering = 0x20000000,
        Overlapped = 0x40000000,
        WriteThrough = 0x80000000
    }

    public enum MoveMethod : uint
    {
        Begin = 0,
        CurrentFilePos = 1,
        End = 2
    }

    /// <summary>
    /// The answer of IOCTL_DISK_GET_DRIVE_GEOMETRY; field order and sizes are the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DISK_GEOMETRY
    {
        public long Cylinders;
        public MEDIA_TYPE MediaType;
        public uint TracksPerCylinder;
        public uint SectorsPerTrack;
        public uint BytesPerSector;
    }
}
