using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using PInvoke;

namespace SyveNor
{
    public class VolumeInfoData
    {
        /// <summary>
        /// The volume's length in bytes.
        /// </summary>
        public long PartitionLength;
    }

    /// <summary>
    /// Sizes of physical disks and volumes, asked of the device through DeviceIoControl.
    /// </summary>
    public static class VolumeInfo
    {
        /// <summary>
        /// CTL_CODE(IOCTL_DISK_BASE 7, function 1, METHOD_BUFFERED, FILE_READ_ACCESS) = 0x00074004.
        /// </summary>
        private const uint IOCTL_DISK_GET_PARTITION_INFO = 0x00000007 * (uint) 65536 + 1 * 16384 + 1 * 4 + 0;

        /// <summary>
        /// Fills diskGeometry from the open disk and returns the disk's size in bytes.
        /// </summary>
        public static long DiskGeometry(SafeFileHandle hDevice, out DISK_GEOMETRY diskGeometry)
        {
            uint cbReturned;
            if (!DeviceIoControl(hDevice, WinApiFile.IOCTL_DISK_GET_DRIVE_GEOMETRY, IntPtr.Zero, 0,
                    out diskGeometry, (uint)Marshal.SizeOf(typeof(DISK_GEOMETRY)), out cbReturned, IntPtr.Zero))
                throw new Win32Exception();
            return diskGeometry.Cylinders * diskGeometry.TracksPerCylinder *
                   diskGeometry.SectorsPerTrack * diskGeometry.BytesPerSector;
        }

        /// <summary>
        /// Opens the volume (for example \\?\Volume{...}) and reads its partition length.
        /// </summary>
        public static VolumeInfoData GetVolumeInformation(string volumeName)
        {
            using (SafeFileHandle hVolume = WindowsNativeAPI.CreateFile(volumeName, EFileAccess.GenericRead,
                FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero))
            {
                PARTITION_INFORMATION partition = new PARTITION_INFORMATION();
                uint cbReturned;
                if (hVolume.IsInvalid ||
                    !DeviceIoControl(hVolume, IOCTL_DISK_GET_PARTITION_INFO, IntPtr.Zero, 0, out partition,
                        (uint)Marshal.SizeOf(typeof(PARTITION_INFORMATION)), out cbReturned, IntPtr.Zero))
                    throw new Win32Exception();
                return new VolumeInfoData { PartitionLength = partition.PartitionLength };
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode,
            IntPtr lpInBuffer, uint nInBufferSize, out DISK_GEOMETRY lpOutBuffer, uint nOutBufferSize,
            out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode,
            IntPtr lpInBuffer, uint nInBufferSize, out PARTITION_INFORMATION lpOutBuffer, uint nOutBufferSize,
            out uint lpBytesReturned, IntPtr lpOverlapped);
    }
}
