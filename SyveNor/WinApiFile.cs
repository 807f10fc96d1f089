using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using PInvoke;

namespace SyveNor
{
  /// <summary>
  /// Wraps one Win32 handle to a file, physical disk or volume. Reads go through m_Cache, aligned
  /// to m_Granularity, because disk and volume handles accept only sector-aligned offsets and
  /// lengths. Size is set only for disk and volume paths; 0 means unknown.
  /// </summary>
  public class WinApiFile: IDisposable
  {
    #region Local Constants declarations

    /// <summary>
    /// Paths with this prefix take the disk-geometry branch of Open, which is checked before
    /// VOLUME_SIG.
    /// </summary>
    private const string    PHYSICAL_DRIVE_SIG = @"\\.\";
    private const string    VOLUME_SIG = @"\\?\";
    /// <summary>
    /// CTL_CODE layout is device type &lt;&lt; 16 | access &lt;&lt; 14 | function &lt;&lt; 2 |
    /// method. Here 7 &lt;&lt; 16 = 0x00070000.
    /// </summary>
    internal const uint IOCTL_DISK_GET_DRIVE_GEOMETRY = 0x00000007 * (uint) 65536 + (0) * 4 + 0;
    /// <summary>
    /// Same layout: 9 &lt;&lt; 16 + 32 &lt;&lt; 2 + 3 = 0x00090083.
    /// </summary>
    private const uint IOCTL_ALLOW_EXTENDED_DASD_IO = 0x00000009 * (uint) 65536 + 32 * 4 + 3;


    #endregion

    #region Local Enums Definitions

    /// <summary>
    /// Members count up from 1, so inserting one shifts every later value. FileHardLinkInformation
    /// is pinned at 46, leaving 41 to 45 unnamed.
    /// </summary>
    private enum FILE_INFORMATION_CLASS
    {
        FileDirectoryInformation        = 1,
        FileFullDirectoryInformation,   // 2
        FileBothDirectoryInformation,   // 3
        FileBasicInformation,           // 4  wdm
        FileStandardInformation,        // 5  wdm
        FileInternalInformation,        // 6
        FileEaInformation,              // 7
        FileAccessInformation,          // 8
        FileNameInformation,            // 9
        FileRenameInformation,          // 10
        FileLinkInformation,            // 11
        FileNamesInformation,           // 12
        FileDispositionInformation,     // 13
        FilePositionInformation,        // 14 wdm
        FileFullEaInformation,          // 15
        FileModeInformation,            // 16
        FileAlignmentInformation,       // 17
        FileAllInformation,             // 18
        FileAllocationInformation,      // 19
        FileEndOfFileInformation,       // 20 wdm
        FileAlternateNameInformation,   // 21
        FileStreamInformation,          // 22
        FilePipeInformation,            // 23
        FilePipeLocalInformation,       // 24
        FilePipeRemoteInformation,      // 25
        FileMailslotQueryInformation,   // 26
        FileMailslotSetInformation,     // 27
        FileCompressionInformation,     // 28
        FileObjectIdInformation,        // 29
        FileCompletionInformation,      // 30
        FileMoveClusterInformation,     // 31
        FileQuotaInformation,           // 32
        FileReparsePointInformation,    // 33
        FileNetworkOpenInformation,     // 34
        FileAttributeTagInformation,    // 35
        FileTrackingInformation,        // 36
        FileIdBothDirectoryInformation, // 37
        FileIdFullDirectoryInformation, // 38
        FileValidDataLengthInformation, // 39
        FileShortNameInformation,       // 40
        FileHardLinkInformation = 46
    }

    #endregion

    #region Local Structure definitions

    /// <summary>
    /// AsAny lets null (no buffer) or an array stand for either buffer. The byte counts are passed
    /// separately.
    /// </summary>
    [DllImport ("Kernel32.dll", CharSet=CharSet.Auto)]
    public static extern bool DeviceIoControl(
      SafeFileHandle hDevice,
      uint            IoControlCode,
      [In][MarshalAs( UnmanagedType.AsAny )] object InBuffer, // : IntPtr
      uint            nInBufferSize,
      [Out][MarshalAs( UnmanagedType.AsAny )] object OutBuffer, // : IntPtr
      uint            nOutBufferSize,
      ref uint        pBytesReturned,
      IntPtr          lpOverlapped
    );

    [DllImport ("kernel32.dll", SetLastError=true)]
    internal static extern bool SetEndOfFile(SafeFileHandle hFile);

    #endregion

    #region Interop-marshaling

    [DllImport ("kernel32.dll", SetLastError=true, ExactSpelling=true, CharSet=CharSet.Auto)]
    static extern bool DeviceIoControl(
      IntPtr          hDevice,
      uint            dwIoControlCode,
      IntPtr          lpInBuffer,
      uint            nInBufferSize,
      IntPtr          lpOutBuffer,
      uint            nOutBufferSize,
      out uint        lpBytesReturned,
      IntPtr          lpOverlapped
    );

    [DllImport("Kernel32.dll",SetLastError=true, CharSet=CharSet.Auto)]
    public static extern bool DeviceIoControl(
      IntPtr          hDevice,
			uint            dwIoControlCode,
			ref long        InBuffer,
			int             nInBufferSize,
			ref long        OutBuffer,
			int             nOutBufferSize,
			ref int         pBytesReturned,
			[In] ref NativeOverlapped lpOverlapped
		);
    #endregion

    #region Instance Variable declarations

    /// <summary>
    /// Null whenever no handle is open. IsOpen, FileLength and FilePointer test it.
    /// </summary>
    private SafeFileHandle    _hFile = null;
    string                    _sFileName = "";
    bool                      _fDisposed = false;
    long                      m_RoundedOffset = 0;   // OS position (a block start
                                                     // after a seek) relative
                                                     // to the beginning of the file
    long                      m_pointerOffset = 0;   // current offset
    long                      m_PreviousFilePointer = 0;// FilePointer before the last read
    int                       m_SearchAdjustmen = 0;   // move back and forward
    long                      m_Size = 0;
    /// <summary>
    /// Alignment unit for seeks and reads. 4096 is a multiple of both 512- and 4096-byte sectors.
    /// </summary>
    uint                      m_Granularity = 4096;
    /// <summary>
    /// Rounded offset the cache was filled from. It is compared against m_RoundedOffset to detect a
    /// cache hit.
    /// </summary>
    long                      m_CachePosition = 0;
    /// <summary>
    /// Grows to twice the rounded request and never shrinks.
    /// </summary>
    byte[]                    m_Cache = new byte[]{};

    #endregion

    // This value is returned by some functions to indicate failure.
    public const uint INVALID_HANDLE_VALUE       = 0xFFFFFFFF ;
    public const uint SE_PRIVILEGE_ENABLED_BY_DEFAULT   = 0x00000001;
    public const uint SE_PRIVILEGE_ENABLED              = 0x00000002;
    public const uint SE_PRIVILEGE_REMOVED              = 0x00000004;
    public const uint SE_PRIVILEGE_USED_FOR_ACCESS      = 0x80000000;

#region Properties

    public bool IsOpen
    {
      get
      {
        // Only checks that a handle object is held.
        return _hFile != null;
      }
    }

    public SafeFileHandle Handle
    {
      get
      {
        return _hFile;
      }
    }
    
    public string FileName
    {
      get
      {
        return _sFileName;
      }
      set
      {
        // The name is trimmed, and a null or empty name closes the current handle, if any.
        _sFileName = (value == null? "": value.Trim());
        if (_sFileName.Length == 0 && _hFile != null)
        {
          WindowsNativeAPI.CloseHandle(_hFile);
          _hFile.SetHandleAsInvalid();
          _hFile = null;
        }
      }
    }

    public long FileLength
    {
      get
      {
        if (_hFile != null)
        {
          long lFileSize;

          // Returns -1 when the size query fails and 0 when nothing is open.
          if (!WindowsNativeAPI.GetFileSizeEx(_hFile, out lFileSize))
            return -1;
          return lFileSize;
        }
        return 0;
      }
      set
      {
        if (_hFile == null)
          return;
        // SetEndOfFile cuts at the OS position, which the FilePointer setter leaves on the
        // rounded-down block start; it is moved on by m_pointerOffset so that 5000 gives 5000.
        FilePointer = value;
        int iHigh = 0;
        if (WindowsNativeAPI.SetFilePointer(_hFile, (int)m_pointerOffset, out iHigh,
             MoveMethod.CurrentFilePos) == INVALID_HANDLE_VALUE)
          ThrowLastWin32Err();
        m_pointerOffset = 0;
        if (!SetEndOfFile(_hFile))
          ThrowLastWin32Err();
      }
    }

#endregion


#region Constructor

    public WinApiFile(string sFileName, EFileAccess fDesiredAccess)
    {
      FileName = sFileName;
      Open(fDesiredAccess);
    }

    public WinApiFile(string sFileName, EFileAccess fDesiredAccess,
      FileMode fCreationDisposition)
    {
      FileName = sFileName;
      Open(fDesiredAccess, fCreationDisposition);
    }

    public void Open(EFileAccess fDesiredAccess)
    {
      Open(fDesiredAccess, FileMode.Open);
    }

    public void Open(EFileAccess fDesiredAccess, FileMode fCreationDisposition)
    {
      FileShare fShareMode;

      // Read-only access lets others read and write the target. Any other access opens it
      // exclusively.
      if (fDesiredAccess == EFileAccess.GenericRead)
        fShareMode = FileShare.ReadWrite;
      else
        fShareMode = FileShare.None;

      Open(fDesiredAccess, fShareMode, fCreationDisposition, 0);
    }

    public void Open(EFileAccess fDesiredAccess, FileShare fShareMode,
      FileMode fCreationDisposition, EFileAttributes fFlagsAndAttributes)
    {
      DISK_GEOMETRY diskgeo;
      VolumeInfoData	data;

      // A null or whitespace-only name also ends up here, since the setter trims it.
      if (_sFileName.Length == 0)
        throw new ArgumentNullException("FileName");
      _hFile = WindowsNativeAPI.CreateFile(_sFileName,
        fDesiredAccess, fShareMode, IntPtr.Zero,
        fCreationDisposition, fFlagsAndAttributes, IntPtr.Zero);

      if (_hFile.IsInvalid)
      {
        // Cleared before throwing so IsOpen reports false after a failed open.
        _hFile = null;
        ThrowLastWin32Err();
      }

      // Reset so that a handle opened after Close is still released by Dispose.
      _fDisposed = false;
      if (FileName.StartsWith(PHYSICAL_DRIVE_SIG))
      {
        // Disk size comes from the geometry, and the rest of Open is skipped.
        Size = VolumeInfo.DiskGeometry(_hFile, out diskgeo);
        return;
      }
      if (FileName.StartsWith(VOLUME_SIG))
      {
        uint cbReturned = 0;
        // Lets reads and writes reach the end of the volume past the file system's own limits. The
        // result is not checked.
        DeviceIoControl(_hFile, IOCTL_ALLOW_EXTENDED_DASD_IO,
                                null, 0,
                                null, 0,
                                ref cbReturned, IntPtr.Zero);

        data = VolumeInfo.GetVolumeInformation(FileName);
        Size = data.PartitionLength;
      }
    }

    public void Close()
    {
      if (_hFile == null)
        return;
      _hFile.Close();
      _hFile = null;
      // Marks the object done so a later Dispose does nothing.
      _fDisposed = true;
    }

    #region set/get methods to access the member variables
    /// <summary>
    /// Sub-block part of the logical position. Setting it alone changes what FilePointer reports
    /// without moving the OS position.
    /// </summary>
    public long PointerOffset
    {
      get
      {
        return m_pointerOffset;
      }
      set
      {
        m_pointerOffset = value;
      }
    }
 
    public long PreviousFilePointer
    {
      get
      {
        return m_PreviousFilePointer;
      }
    }
 
    public int SearchAdjustmen
    {
      get
      {
        return m_SearchAdjustmen;
      }
      set
      {
        m_SearchAdjustmen = value;
      }
    }
 
    /// <summary>
    /// The logical position is the OS position plus m_pointerOffset. After a seek the OS sits on
    /// the block start; after ReadFile it has moved by the bytes read.
    /// </summary>
    public long FilePointer
    {
      get
      {
        int iHigh = 0;

        if (_hFile != null)
        {
          long  iLow;
          long  Pos;

          iLow = WindowsNativeAPI.SetFilePointer(_hFile, 0, out iHigh,
            MoveMethod.CurrentFilePos);
          Pos = iHigh;
          Pos <<= 32;
          return (iLow + Pos + m_pointerOffset);
        }
        else
          return 0;
      }
      set
      {
        if (_hFile != null)
        {
          // For example, 10000 gives m_RoundedOffset 8192 and m_pointerOffset 1808. The OS seeks
          // to 8192 and the getter reports 10000.
          m_RoundedOffset = (value / m_Granularity) * m_Granularity;
          m_pointerOffset = value - m_RoundedOffset;
          // Splits the 64-bit offset into the low and high 32-bit halves that SetFilePointer
          // takes.
          int iLow = (int) (m_RoundedOffset & 0xffffffff);
          int iHigh = (int) ((m_RoundedOffset >> 32) & 0xffffffff);

          if (WindowsNativeAPI.SetFilePointer(_hFile, iLow, out iHigh,
               MoveMethod.Begin) == INVALID_HANDLE_VALUE)
            ThrowLastWin32Err();
        }
      }
    }

    public long Size
    {
      get
      {
        return m_Size;
      }
      set
      {
        m_Size = value;
      }
    }

    #endregion

    #endregion

    #region Public Interface

    public int Read(ref byte[] buffer, Int64 Offset)
    { 
      return Read(ref buffer, Offset, buffer.Length);
    }

    public int Read(ref byte[] buffer, Int64 Offset, int cbToRead)
    { 
      FilePointer = Offset;
      return (int)Read(ref buffer, (uint) cbToRead);
    }

    /// <summary>
    /// Fills buffer from the current logical position. Returns 0 at or past Size or the file length
    /// when either is known. buffer is passed by ref because the end-of-device path may replace it
    /// with a shorter array.
    /// </summary>
    public uint Read(ref byte[] buffer, uint cbToRead)
    {
      if ((FilePointer >= m_Size && m_Size > 0) ||
          (FilePointer >= FileLength && FileLength > 0))
        return 0;

      // With 4096, a request of 100 becomes 4096, 4096 stays 4096, and 4097 becomes 8192.
      cbToRead = (cbToRead - 1) / m_Granularity * m_Granularity + m_Granularity;
        // Round up to a multiple of the granularity

      if (m_CachePosition == m_RoundedOffset &&
          m_pointerOffset + buffer.Length <= m_Cache.Length / 2)
      {
        // Cache hit: the cache was filled from this same block and the request fits in its first
        // half, so no device read happens. Copies buffer.Length bytes, not cbToRead.
        Buffer.BlockCopy(m_Cache, (int)m_pointerOffset, buffer, 0, buffer.Length);
        // The logical position moves on past the bytes handed out, as a device read does.
        uint cbCopied = Math.Min(cbToRead, (uint)buffer.Length);
        FilePointer += cbCopied;
        return cbCopied;
      }

      // Twice the rounded request, so a request starting anywhere in the first block still fits;
      // m_pointerOffset is always below m_Granularity.
      if (m_Cache.Length < cbToRead * 2)
        m_Cache = new byte[cbToRead * 2];

      uint cbRead = 0;
      // Logical position before this read, exposed as PreviousFilePointer.
      m_PreviousFilePointer = FilePointer;
      long dwToRead = m_Cache.Length;
      int FileIndex = 0;

      if (m_Size > 0)
      {
        // When less than a full cache remains before Size, the start moves back so the read ends
        // at Size. FileIndex is how far the requested position lies beyond the new start.
        dwToRead = Math.Min(m_Size - FilePointer, m_Cache.Length);
        if (dwToRead != m_Cache.Length)
        {
          // need to read one more time not less than the buffer length
          long lastPointer = FilePointer;

          FilePointer = m_Size - m_Cache.Length / 2;
          FileIndex = (int)(lastPointer - FilePointer);
          // The start was rounded down to a block, so the read runs from there to Size.
          dwToRead = m_Size - m_RoundedOffset;
          // If the requested position lies before Size minus half a cache, the read starts a full
          // cache before Size and reads all of it.
          if (FileIndex < 0)
          {
            FilePointer = m_Size - m_Cache.Length;
            FileIndex = (int)(lastPointer - FilePointer);
            dwToRead =  m_Cache.Length;
            // Sized to the bytes from the requested position to Size, less the new start's
            // m_pointerOffset.
            buffer = new byte[m_Size - FilePointer - m_pointerOffset - FileIndex];
            cbToRead = (uint)buffer.Length;
          }
        }
      }
      if (!WindowsNativeAPI.ReadFile(
                _hFile,
                m_Cache,
                (uint) dwToRead,         // number of bytes to read
                ref cbRead,         // number of bytes that have been read
                IntPtr.Zero                
            ))
        ThrowLastWin32Err();

      Buffer.BlockCopy(m_Cache, (int)m_pointerOffset + FileIndex, buffer, 0, buffer.Length); 
      // Only the bytes read from the requested position on count; near Size that is fewer than
      // the rounded request.
      uint cbFromPosition = cbRead - (uint)((int)m_pointerOffset + FileIndex);
      // Records which block the cache now starts at, for the hit test above, and that the OS
      // position, which m_RoundedOffset follows, has moved on by the bytes read.
      m_CachePosition =  m_RoundedOffset;
      m_RoundedOffset += cbRead;

      // Left is how far the reported position ran past start + cbToRead. For example, with start
      // 100, cbToRead 4096 and cbRead 8192, the OS is at 8192 and the pointer at 8292, and
      // stepping back gives 4196. This only happens when Size is known.
      long  Left = cbToRead - ( m_Cache.Length - cbRead);
      if(Left > 0 && FilePointer != m_Size && m_Size > 0)
      {
        FilePointer -= Left;
      }

      // At most buffer.Length, the bytes ReadFile returned from the position, and the rounded
      // request.
      return Math.Min((uint)buffer.Length, Math.Min(cbFromPosition, cbToRead));
    }

    /// <summary>
    /// Writes at the OS position, which after setting FilePointer is the rounded-down block start.
    /// m_pointerOffset is not applied and the cache is not updated.
    /// </summary>
    public uint Write(byte[] buffer, uint cbToWrite)
    {
      uint cbWritten = 0;
      
      if (!WindowsNativeAPI.WriteFile(
              _hFile,
              buffer,
              cbToWrite,
              ref cbWritten,
              IntPtr.Zero))
        ThrowLastWin32Err();

      return cbWritten;
    }
    
    public void Dispose()
    {
      Dispose (true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only managed disposal releases the handle here; the finalizer path leaves it to the
    /// SafeFileHandle's own finalizer.
    /// </summary>
    protected virtual void Dispose(bool fDisposing)
    {
      if (! _fDisposed)
      {
        if (fDisposing)
        {
          if (_hFile != null)
            _hFile.Dispose();
          _fDisposed = true;
        }
      }
    }

    ~WinApiFile()
    {
      Dispose (false);
    }

    /// <summary>
    /// Uses the error saved by the last P/Invoke declared with SetLastError, turned into its
    /// HRESULT here as Marshal.GetHRForLastWin32Error would, which Mono does not implement.
    /// </summary>
    public void ThrowLastWin32Err()
    {
      int error = Marshal.GetLastWin32Error();
      Marshal.ThrowExceptionForHR(error <= 0 ? error : unchecked((int)0x80070000) | (error & 0xFFFF));
    }
    #endregion

  }

  /// <summary>
  /// Marshalled in declaration order, so fields keep their order. Each ByValTStr field is an inline
  /// fixed-size buffer of SizeConst characters.
  /// </summary>
  public struct FILE_QUERY_ON_DISK_VOLUME_INFO
  {
    public Int64   DirectoryCount;
    public Int64   FileCount;
    Int16          FsFormatMajVersion;
    Int16          FsFormatMinVersion;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
    string         FsFormatName;
    Int64          FormatTime;
    Int64          LastUpdateTime;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 34,
      ArraySubType = UnmanagedType.ByValTStr)]
    string         CopyrightInfo;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
    string         AbstractInfo;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
    string         FormattingImplementationInfo;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
    string         LastModifyingImplementationInfo;
  }
}
