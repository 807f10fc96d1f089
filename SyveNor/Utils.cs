using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace SyveNor
{
    public static class Utils
    {
        /// <summary>
        /// Turns text stored in a VBA project's code page (PROJECTCODEPAGE) into a .NET string.
        /// </summary>
        public static string CodePageToUNICODE(byte[] bytes, int codePage)
        {
            return Encoding.GetEncoding(codePage).GetString(bytes);
        }

        /// <summary>
        /// Describes the running operating system for the error report.
        /// </summary>
        public static OperatingSystemInfo GetOperationgSystemInfo()
        {
            return new OperatingSystemInfo
            {
                DescriptiveVersion = RuntimeInformation.OSDescription,
                IsWow64 = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess,
                IntPtrSize = IntPtr.Size,
                Architecture = RuntimeInformation.OSArchitecture,
                AddtlInfo = RuntimeInformation.FrameworkDescription
            };
        }

        /// <summary>
        /// Gives the form the icon of the running application.
        /// </summary>
        public static void SetIcon(Form form)
        {
            form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }
    }

    public class OperatingSystemInfo
    {
        public string DescriptiveVersion { get; set; }
        public bool IsWow64 { get; set; }
        public int IntPtrSize { get; set; }
        public Architecture Architecture { get; set; }
        public string AddtlInfo { get; set; }
    }
}
