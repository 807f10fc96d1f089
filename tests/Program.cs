using System;
using System.Windows.Forms;

namespace SyveNor.Tests
{
    /// <summary>
    /// Started by ErrorDialogTests as a child process: "close-application" shows the dialog and
    /// clicks Close Application, which must end the process before ShowDialog returns.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || args[0] != "close-application")
                return 2;
            ErrorDialog dialog = ErrorDialogTests.Open();
            dialog.Shown += (s, e) => ErrorDialogTests.Click(dialog, "buttonCloseApplication");
            dialog.ShowDialog();
            Console.WriteLine("returned");
            return 0;
        }
    }
}
