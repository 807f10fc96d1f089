using System.IO;
using System.Windows.Forms;

namespace SyveNor.LogServices
{
    /// <summary>
    /// Where the application keeps its log. The error report copies the file named here, so an
    /// application that logs elsewhere sets LogPath to its own file.
    /// </summary>
    public static class Log
    {
        public static string LogPath { get; set; } = Path.ChangeExtension(Application.ExecutablePath, ".log");
    }
}
