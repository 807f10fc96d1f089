using System.Runtime.InteropServices;

namespace SyveNor
{
  /// <summary>
  /// Values come from position, starting at Unknown = 0, so members must not be reordered or
  /// inserted; FixedMedia is 12. The uint base keeps the native 4-byte size.
  /// </summary>
  public enum MEDIA_TYPE : uint
  {
    Unknown,                 // Format is unknown
    F5_1Pt2_512,             // 5.25", 1.2MB,  512 bytes/sector
    F3_1Pt44_512,            // 3.5",  1.44MB, 512 bytes/sector
    F3_2Pt88_512,            // 3.5",  2.88MB, 512 bytes/sector
    F3_20Pt8_512,            // 3.5",  20.8MB, 512 bytes/sector
    F3_720_512,              // 3.5",  720KB,  512 bytes/sector
    F5_360_512,              // 5.25", 360KB,  512 bytes/sector
    F5_320_512,              // 5.25", 320KB,  512 bytes/sector
    F5_320_1024,             // 5.25", 320KB,  1024 bytes/sector
    F5_180_512,              // 5.25", 180KB,  512 bytes/sector
    F5_160_512,              // 5.25", 160KB,  512 bytes/sector
    RemovableMedia,          // Removable media other than floppy
    FixedMedia,              // Fixed hard disk media
    F3_120M_512,             // 3.5", 120M Floppy
    F3_640_512,              // 3.5" ,  640KB,  512 bytes/sector
    F5_640_512,              // 5.25",  640KB,  512 bytes/sector
    F5_720_512,              // 5.25",  720KB,  512 bytes/sector
    F3_1Pt2_512,             // 3.5" ,  1.2Mb,  512 bytes/sector
    F3_1Pt23_1024,           // 3.5" ,  1.23Mb, 1024 bytes/sector
    F5_1Pt23_1024,           // 5.25",  1.23MB, 1024 bytes/sector
    F3_128Mb_512,            // 3.5" MO 128Mb   512 bytes/sector
    F3_230Mb_512,            // 3.5" MO 230Mb   512 bytes/sector
    F8_256_128,              // 8",     256KB,  128 bytes/sector
    F3_200Mb_512,            // 3.5",   200M Floppy (HiFD)
    F3_240M_512,             // 3.5",   240Mb Floppy (HiFD)
    F3_32M_512               // 3.5",   32Mb Floppy
  }

  /// <summary>
  /// Field order and sizes define the native layout, so they must stay as declared.
  /// </summary>
  public struct PARTITION_INFORMATION
  {
    public long        StartingOffset;
    public long        PartitionLength;
    public int           HiddenSectors;
    public int           PartitionNumber;
    public byte          PartitionType;
    /// <summary>
    /// Marshalled as one byte, matching the native BOOLEAN, rather than the default 4-byte BOOL.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool          BootIndicator;
    [MarshalAs (UnmanagedType.I1)]
    public bool          RecognizedPartition;
    [MarshalAs (UnmanagedType.I1)]
    public bool          RewritePartition;
  }
}
