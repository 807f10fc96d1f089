/*
 * Reads a decompressed directory stream as a sequence of records and copies selected values into a
 * DecodedDirStream. Each record starts with a 2-byte little-endian id, and most then carry a
 * 4-byte little-endian size before their payload. A switch on the id moves the cursor past each
 * known record, keeping some values and reading others only to skip them. String records are
 * decoded with the code page stored so far, so the code-page record has to come first for them to
 * decode with it. An unknown id or a length that does not fit ends parsing, and the result holds
 * whatever was read before that point.
 */
namespace SyveNor
{
    /// <summary>
    /// Holds the values the parser keeps. Fields for records that never appear keep their defaults:
    /// null strings and zero numbers.
    /// </summary>
    public class DecodedDirStream
    {
        public SysKinds SysKind;
        /// <summary>
        /// Set by the code-page record and passed to each later string decode.
        /// </summary>
        public int CodePage;
        public string ProjectName;
        public string ProjectDocString;
        public string ProjectHelpPath1;
        public string ProjectHelpPath2;
        public int HelpContext;
        public int VersionMajor;
        public int VersionMinor;
        public string ProjectConstants;

    }

    public static class DirStreamParser
    {
        /// <summary>
        /// Walks the buffer once with a single cursor. Each case must leave index at the first byte
        /// of the next record, because the loop reads the next id from there with no
        /// resynchronisation.
        /// </summary>
        public static DecodedDirStream ParseDecodedDirStream(byte[] DecodedStreamBytes)
        {
            byte[] tempBytes;
            int i;
            int j;

            DecodedDirStream stream = new DecodedDirStream();

            int index = 0;
            // The loop only checks that index is in range. A header cut short, such as one
            // trailing byte, throws IndexOutOfRangeException at the id or size read instead of
            // ending the loop.
            while (index < DecodedStreamBytes.Length)
            {
                // 2 bytes show us the record type (RecordID)
                int RecordIDValue = (DecodedStreamBytes[index] + (256 * DecodedStreamBytes[index + 1]));

                // 4 bytes show us the Record Bytes Count of the coming record
                switch (RecordIDValue)
                {
                    // =======================================================================
                    // PROJECTSYSKIND 0x0001
                    // =======================================================================

                    case 0x0001:
                        {

                            index = index + 2;
                            // The size field is little-endian. Bytes 04 00 00 00 give 4.
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                          (256 * DecodedStreamBytes[index + 1]) +
                                          (65536 * DecodedStreamBytes[index + 2]) +
                                          (16777216 * DecodedStreamBytes[index + 3]);
                            // The payload is read as a fixed 4-byte value, so this record uses 2 +
                            // 4 + 4 = 10 bytes whatever the size says.
                            index = index + 4;

                            int SyskindValue = DecodedStreamBytes[index] +
                                         (256 * DecodedStreamBytes[index + 1]) +
                                         (65536 * DecodedStreamBytes[index + 2]) +
                                         (16777216 * DecodedStreamBytes[index + 3]);

                            // Values 0 to 3 map to the four named kinds, and any other value maps
                            // to Unknown.
                            switch (SyskindValue)
                            {
                                case 0x00:
                                    stream.SysKind = SysKinds.Win16;
                                    break;
                                case 0x01:
                                    stream.SysKind = SysKinds.Win32;
                                    break;
                                case 0x02:
                                    stream.SysKind = SysKinds.Mac; break;
                                case 0x03:
                                    stream.SysKind = SysKinds.Win64;
                                    break;
                                default:
                                    stream.SysKind = SysKinds.Unknown;
                                    break;
                            }


                            index = index + 4;

                            break;
                        }

                    // =======================================================================
                    //                       PROJECTCOMPATVERSION
                    // =======================================================================
                    case 0x4A:
                        {
                            index = index + 2;
                            int Size = DecodedStreamBytes[index] +
                                      (256 * DecodedStreamBytes[index + 1]) +
                                      (65536 * DecodedStreamBytes[index + 2]) +
                                      (16777216 * DecodedStreamBytes[index + 3]);
                            // This record is skipped as a whole by its size. A size of 4 moves the
                            // cursor 2 + 4 + 4 = 10 bytes.
                            index = index + 4 + Size;
                            break;
                        }

                    // =======================================================================
                    //                            PROJECTLCID 
                    // =======================================================================
                    case 0x02:
                        {
                            index = index + 2;
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                          (256 * DecodedStreamBytes[index + 1]) +
                                          (65536 * DecodedStreamBytes[index + 2]) +
                                          (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            // Lcid is read to pass over it but is not stored.
                            int Lcid = DecodedStreamBytes[index] +
                                       (256 * DecodedStreamBytes[index + 1]) +
                                       (65536 * DecodedStreamBytes[index + 2]) +
                                       (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            break;
                        }

                    // Record id 0x14 has the same layout as the previous case, and LcidInvoke is
                    // likewise read and dropped.
                    case 0x14:
                        {
                            index = index + 2;
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                          (256 * DecodedStreamBytes[index + 1]) +
                                          (65536 * DecodedStreamBytes[index + 2]) +
                                          (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            int LcidInvoke = DecodedStreamBytes[index] +
                                       (256 * DecodedStreamBytes[index + 1]) +
                                       (65536 * DecodedStreamBytes[index + 2]) +
                                       (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            break;
                        }

                    // =======================================================================
                    //                            PROJECTCODEPAGE
                    // =======================================================================
                    case 0x03:
                        {
                            index = index + 2;
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                   (256 * DecodedStreamBytes[index + 1]) +
                                   (65536 * DecodedStreamBytes[index + 2]) +
                                   (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;

                            // The code page is a 2-byte value. For example, bytes E4 04 give 0xE4
                            // + 256 * 0x04 = 228 + 1024 = 1252.
                            int codePage = DecodedStreamBytes[index] +
                                           (256 * DecodedStreamBytes[index + 1]);

                            // Every later name, docstring, help path and constants record is
                            // decoded with this value. Any of them that comes before this record
                            // is decoded with 0.
                            stream.CodePage = codePage;

                            index = index + 2;
                            break;
                        }

                    // =======================================================================
                    //                            PROJECTNAME 
                    // =======================================================================
                    case 0x04:
                        {
                            index = index + 2;

                            // Bytes Count within Project Name 
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                   (256 * DecodedStreamBytes[index + 1]) +
                                   (65536 * DecodedStreamBytes[index + 2]) +
                                   (16777216 * DecodedStreamBytes[index + 3]);

                            index = index + 4;
                            // The length is checked before allocating. A length past the end of
                            // the buffer, or one that wraps negative when its top byte is 0x80 or
                            // more, ends the whole parse and leaves ProjectName null.
                            if (!FitsIn(DecodedStreamBytes, index, RecordBytesCount))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }

                            tempBytes = new byte[RecordBytesCount];

                            // A zero length copies nothing and decodes an empty array.
                            for (i = 0; i <= RecordBytesCount - 1; i++)
                                tempBytes[i] = DecodedStreamBytes[i + index];

                            stream.ProjectName = Utils.CodePageToUNICODE(tempBytes, stream.CodePage);

                            index = index + RecordBytesCount;

                            break;
                        }

                    // =======================================================================
                    //                            PROJECTDOCSTRING 
                    // =======================================================================
                    case 0x05:
                        {
                            index = index + 2;
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                          (256 * DecodedStreamBytes[index + 1]) +
                                          (65536 * DecodedStreamBytes[index + 2]) +
                                          (16777216 * DecodedStreamBytes[index + 3]);

                            index = index + 4;
                            if (!FitsIn(DecodedStreamBytes, index, RecordBytesCount))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }

                            tempBytes = new byte[RecordBytesCount];

                            for (i = 0; i <= RecordBytesCount - 1; i++)
                                tempBytes[i] = DecodedStreamBytes[i + index];

                            stream.ProjectDocString = Utils.CodePageToUNICODE(tempBytes, stream.CodePage);

                            index = index + RecordBytesCount;

                            // Two reserved bytes separate the code-page docstring from its second
                            // copy.
                            int Reserved = DecodedStreamBytes[index] +
                                           (256 * DecodedStreamBytes[index + 1]);
                            index = index + 2;
                            // The second copy's bytes are counted and skipped without decoding, so
                            // only the code-page docstring is kept.
                            int SizeOfDocStringUnicode = DecodedStreamBytes[index] +
                                                         (256 * DecodedStreamBytes[index + 1]) +
                                                         (65536 * DecodedStreamBytes[index + 2]) +
                                                         (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            // A second-copy length that does not fit also stops parsing, but
                            // ProjectDocString has already been set by then.
                            if (!FitsIn(DecodedStreamBytes, index, SizeOfDocStringUnicode))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }
                            index = index + SizeOfDocStringUnicode;
                            break;
                        }

                    // =======================================================================
                    //                            PROJECTHELPFILEPATH  
                    // =======================================================================
                    case 0x06:
                        {
                            index = index + 2;
                            int RecordBytesCount = DecodedStreamBytes[index] +
                                          (256 * DecodedStreamBytes[index + 1]) +
                                          (65536 * DecodedStreamBytes[index + 2]) +
                                          (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            if (!FitsIn(DecodedStreamBytes, index, RecordBytesCount))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }

                            tempBytes = new byte[RecordBytesCount];

                            for (i = 0; i <= RecordBytesCount - 1; i++)
                                tempBytes[i] = DecodedStreamBytes[i + index];

                            stream.ProjectHelpPath1 = Utils.CodePageToUNICODE(tempBytes, stream.CodePage);

                            index = index + RecordBytesCount;

                            // Two reserved bytes come between the first and second help path, and
                            // they are skipped.
                            int Reserved = DecodedStreamBytes[index] +
                                           (256 * DecodedStreamBytes[index + 1]);
                            index = index + 2;
                            // The second path has its own length and is stored separately as
                            // ProjectHelpPath2.
                            int RecordBytesCount2 = DecodedStreamBytes[index] +
                                                   (256 * DecodedStreamBytes[index + 1]) +
                                                   (65536 * DecodedStreamBytes[index + 2]) +
                                                   (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            // If this check fails, ProjectHelpPath1 stays set and ProjectHelpPath2
                            // stays null.
                            if (!FitsIn(DecodedStreamBytes, index, RecordBytesCount2))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }

                            tempBytes = new byte[RecordBytesCount2];

                            for (i = 0; i <= RecordBytesCount2 - 1; i++)
                                tempBytes[i] = DecodedStreamBytes[i + index];

                            stream.ProjectHelpPath2 = Utils.CodePageToUNICODE(tempBytes, stream.CodePage);

                            index = index + RecordBytesCount2;

                            break;
                        }

                    // =======================================================================
                    //                            PROJECTHELPCONTEXT  
                    // =======================================================================
                    case 0x07:
                        {
                            index = index + 2;
                            // Size is read but not used, and the context is always taken as the
                            // next 4 bytes.
                            int Size = DecodedStreamBytes[index] +
                                      (256 * DecodedStreamBytes[index + 1]) +
                                      (65536 * DecodedStreamBytes[index + 2]) +
                                      (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;

                            int HelpContext = DecodedStreamBytes[index] +
                                              (256 * DecodedStreamBytes[index + 1]) +
                                              (65536 * DecodedStreamBytes[index + 2]) +
                                              (16777216 * DecodedStreamBytes[index + 3]);

                            stream.HelpContext = HelpContext;

                            index = index + 4;

                            break;
                        }

                    // =======================================================================
                    //                       PROJECTLIBFLAGS                   
                    // =======================================================================
                    case 0x08:
                        {
                            index = index + 2;

                            int Size = DecodedStreamBytes[index] +
                                      (256 * DecodedStreamBytes[index + 1]) +
                                      (65536 * DecodedStreamBytes[index + 2]) +
                                      (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            // LibFlags is read only to move past it and is not stored.
                            int LibFlags = DecodedStreamBytes[index] +
                                           (256 * DecodedStreamBytes[index + 1]) +
                                           (65536 * DecodedStreamBytes[index + 2]) +
                                           (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            break;
                        }

                    // =======================================================================
                    //                            PROJECTVERSION 
                    // =======================================================================
                    case 0x09:
                        {
                            index = index + 2;

                            // Here the 4 bytes after the id are named Reserved rather than a size.
                            // They are followed by a 4-byte major and a 2-byte minor, so the
                            // record is 2 + 4 + 4 + 2 = 12 bytes.
                            int Reserved = DecodedStreamBytes[index] +
                                           (256 * DecodedStreamBytes[index + 1]) +
                                           (65536 * DecodedStreamBytes[index + 2]) +
                                           (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            int MajorVersion = DecodedStreamBytes[index] +
                                               (256 * DecodedStreamBytes[index + 1]) +
                                               (65536 * DecodedStreamBytes[index + 2]) +
                                               (16777216 * DecodedStreamBytes[index + 3]);
                            index = index + 4;
                            // Only two bytes are read for the minor version, while the major
                            // version takes four.
                            int MinorVersion = DecodedStreamBytes[index] +
                                               (256 * DecodedStreamBytes[index + 1]);
                            index = index + 2;

                            stream.VersionMajor = MajorVersion;
                            stream.VersionMinor = MinorVersion;

                            break;
                        }

                    // =======================================================================
                    //                            PROJECTCONSTANTS
                    // =======================================================================
                    case 0x0C:
                        {
                            index = index + 2;

                            int RecordBytesCount = DecodedStreamBytes[index] +
                                          (256 * DecodedStreamBytes[index + 1]) +
                                          (65536 * DecodedStreamBytes[index + 2]) +
                                          (16777216 * DecodedStreamBytes[index + 3]);


                            // The check uses index + 4 because index still points at the size
                            // field. The copy below reads from j + index + 4 for the same reason.
                            if (!FitsIn(DecodedStreamBytes, index + 4, RecordBytesCount))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }

                            tempBytes = new byte[RecordBytesCount];

                            for (j = 0; j <= RecordBytesCount - 1; j++)
                                tempBytes[j] = DecodedStreamBytes[j + index + 4];

                            stream.ProjectConstants = Utils.CodePageToUNICODE(tempBytes, stream.CodePage);


                            // The cursor moves past the size field only after the copy, which is
                            // why the earlier reads had to add 4 themselves.
                            index = index + 4;
                            index = index + RecordBytesCount;


                            // Two reserved bytes follow the constants string.
                            int Reserved2 = DecodedStreamBytes[index] +
                                           (256 * DecodedStreamBytes[index + 1]);

                            index = index + 2;

                            // A second length follows, and its bytes are skipped without decoding.
                            int RecordBytesCount2 = DecodedStreamBytes[index] +
                                                    (256 * DecodedStreamBytes[index + 1]) +
                                                    (65536 * DecodedStreamBytes[index + 2]) +
                                                    (16777216 * DecodedStreamBytes[index + 3]);

                            index = index + 4;
                            if (!FitsIn(DecodedStreamBytes, index, RecordBytesCount2))
                            {
                                index = DecodedStreamBytes.Length;
                                break;
                            }
                            index = index + RecordBytesCount2;

                            break;
                        }

                    default:
                        // Any id without a case ends the loop. Records that follow it are never
                        // read, so their fields keep their defaults.
                        index = DecodedStreamBytes.Length;
                        break;
                }

            }

            return stream;
        }

        /// <summary>
        /// Written as count &lt;= data.Length - index so that index + count is never computed and
        /// cannot overflow. For example, with length 10 and index 6, a count of 4 fits and 5 does
        /// not.
        /// </summary>
        private static bool FitsIn(byte[] data, int index, int count)
        {
            return index >= 0 && count >= 0 && index <= data.Length && count <= data.Length - index;
        }
    }
}
