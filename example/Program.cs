/*
 * Opens the file named by the first argument through WinApiFile and reads all of it into one
 * buffer. It then decompresses the buffer, parses the result as a dir stream and prints the
 * project fields. It returns 0 after printing and 1 when the data lacks the container signature.
 * It returns 2 after any exception has been shown in the dialog, including the
 * IndexOutOfRangeException from a missing argument.
 */
using System;
using PInvoke;
using SyveNor;

// Reads an MS-OVBA compressed VBA "dir" stream from the file named on the command line, and
// prints what it says of the project. An error is shown in SyveNor's ErrorDialog.
static class Program
{
    static int Main(string[] args)
    {
        try
        {
            byte[] data;
            int length;
            using (var file = new WinApiFile(args[0], EFileAccess.GenericRead))
            {
                data = new byte[file.FileLength];
                // Read returns how many bytes it filled, and only that count goes to Decompress.
                length = file.Read(ref data, 0L);
            }

            byte[] decoded = new Decompression().Decompress(data, length);
            if (decoded == null)
            {
                Console.WriteLine(args[0] + " is not an MS-OVBA compressed container.");
                return 1;
            }

            DecodedDirStream dir = DirStreamParser.ParseDecodedDirStream(decoded);
            Console.WriteLine("SysKind:     " + dir.SysKind);
            Console.WriteLine("Code page:   " + dir.CodePage);
            Console.WriteLine("Name:        " + dir.ProjectName);
            Console.WriteLine("Doc string:  " + dir.ProjectDocString);
            Console.WriteLine("Help file 1: " + dir.ProjectHelpPath1);
            Console.WriteLine("Help file 2: " + dir.ProjectHelpPath2);
            Console.WriteLine("Help context: " + dir.HelpContext);
            Console.WriteLine("Version:     " + dir.VersionMajor + "." + dir.VersionMinor);
            Console.WriteLine("Constants:   " + dir.ProjectConstants);
            return 0;
        }
        catch (Exception ex)
        {
            using (var dialog = new ErrorDialog())
            {
                dialog.ExceptionInfo = ex;
                dialog.ShowDialog();
            }
            // The dialog is modal, so the process only returns 2 after the user has closed it.
            return 2;
        }
    }
}
