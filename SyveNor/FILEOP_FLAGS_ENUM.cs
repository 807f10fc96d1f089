using System;

namespace SyveNor
{
  /// <summary>
  /// Bit flags for the 16-bit SHFILEOPSTRUCT.fFlags field, hence the ushort base. Combine them with
  /// OR.
  /// </summary>
  [Flags]
  public enum FILEOP_FLAGS_ENUM : ushort
  {
    /// <summary>
    /// Each member is a single distinct bit, up to 0x8000, so any mix fits in 16 bits.
    /// </summary>
    FOF_MULTIDESTFILES         = 0x0001,
    FOF_CONFIRMMOUSE           = 0x0002,
    FOF_SILENT                 = 0x0004,  // don't create progress/report
    FOF_RENAMEONCOLLISION      = 0x0008,
    FOF_NOCONFIRMATION         = 0x0010,  // Don't prompt the user.
    FOF_WANTMAPPINGHANDLE      = 0x0020,  // Fill in SHFILEOPSTRUCT.hNameMappings
                                          // Must be freed using SHFreeNameMappings
    FOF_ALLOWUNDO              = 0x0040,
    FOF_FILESONLY              = 0x0080,  // on *.*, do only files
    FOF_SIMPLEPROGRESS         = 0x0100,  // means don't show names of files
    FOF_NOCONFIRMMKDIR         = 0x0200,  // don't confirm making any needed dirs
    FOF_NOERRORUI              = 0x0400,  // don't put up error UI
    FOF_NOCOPYSECURITYATTRIBS  = 0x0800,  // dont copy NT file Security Attributes
    FOF_NORECURSION            = 0x1000,  // don't recurse into directories.
    FOF_NO_CONNECTED_ELEMENTS  = 0x2000,  // don't operate on connected elements.
    FOF_WANTNUKEWARNING        = 0x4000,  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
    FOF_NORECURSEREPARSE       = 0x8000  // treat reparse points as objects, not containers 
  }

}
