/*
 * Drives ErrorDialog as a user would. Open gives a dialog holding a thrown exception, Click
 * presses a button found by control name, and Text reads a box. The tests check the shown fields,
 * the Continue and Close Application buttons, and the report mails written to the directory named
 * by SYVENOR_MAPI_OUTBOX.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SyveNor.Tests
{
    public class ErrorDialogTests
    {
        public static ErrorDialog Open()
        {
            var dialog = new ErrorDialog();
            try
            {
                // Throwing and catching gives the exception a stack trace and a target site, which
                // an exception that is created but never thrown lacks.
                throw new InvalidOperationException("Disk on fire");
            }
            catch (Exception ex)
            {
                dialog.ExceptionInfo = ex;
            }
            return dialog;
        }

        public static void Click(Form dialog, string button)
        {
            ((Button)dialog.Controls.Find(button, true)[0]).PerformClick();
        }

        static string Text(Form dialog, string box)
        {
            // Find searches nested controls too; an unknown name leaves an empty array, and
            // indexing it throws.
            return dialog.Controls.Find(box, true)[0].Text;
        }

        [Fact]
        public void ShowsTheExceptionAndTheSystem()
        {
            using (ErrorDialog dialog = Open())
            {
                // Read before Show, so the test can check that showing the dialog replaces the
                // icon.
                var placeholder = dialog.Icon;
                dialog.Show();
                Assert.Equal("Disk on fire", Text(dialog, "richTextBoxErrorMessage"));
                Assert.Equal(typeof(ErrorDialogTests).Assembly.GetName().Name, Text(dialog, "richTextBoxSource"));
                Assert.Equal("SyveNor.ErrorDialog Open()", Text(dialog, "richTextBoxTargetSite"));
                Assert.Contains("ErrorDialogTests.Open", Text(dialog, "richTextBoxStackTrace"));
                string system = Text(dialog, "richTextBoxSystemInfo");
                Assert.Contains("Platform: " + Environment.OSVersion.Platform, system);
                Assert.Contains("Version: " + Environment.Version.ToString(4), system);
                Assert.NotNull(dialog.Icon);
                Assert.NotSame(placeholder, dialog.Icon);
                dialog.Close();
            }
        }

        [Fact]
        public void ContinueClosesWithCancel()
        {
            using (ErrorDialog dialog = Open())
            {
                // ShowDialog blocks, so the click is made from the Shown event inside its message
                // loop. Continue must end the dialog with Cancel.
                dialog.Shown += (s, e) => Click(dialog, "buttonContinue");
                Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
            }
        }

        [Fact]
        public void CloseApplicationEndsTheProcess()
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" close-application")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process child = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a child that fills the
                // pipe cannot stall both processes. The child must then exit within a minute with
                // a non-zero code, without printing "returned".
                string output = child.StandardOutput.ReadToEnd();
                Assert.True(child.WaitForExit(60000));
                Assert.DoesNotContain("returned", output);
                Assert.NotEqual(0, child.ExitCode);
            }
        }

        [Fact]
        public void SendErrorReportMailsTheReportWithTheWholeLog()
        {
            string outbox = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Environment.SetEnvironmentVariable("SYVENOR_MAPI_OUTBOX", outbox);
            string log = Path.Combine(outbox, "app.log");
            File.WriteAllText(log, "started\n\nafter a blank line\nlast\n");
            try
            {
                // LogPath is static, so the value set here stays in effect for later code in this
                // process.
                LogServices.Log.LogPath = log;
                using (ErrorDialog dialog = Open())
                {
                    dialog.Show();
                    Click(dialog, "buttonSendEmail");
                    // The second click uses a log file that does not exist, and it must still
                    // produce a mail with the error message.
                    LogServices.Log.LogPath = Path.Combine(outbox, "missing.log");
                    Click(dialog, "buttonSendEmail");
                    dialog.Close();
                }

                string[] mails = Directory.GetFiles(outbox, "mail-*.eml");
                Assert.Equal(2, mails.Length);
                string withLog = Array.Find(mails, m => File.ReadAllText(m).Contains("app.log"));
                string mail = File.ReadAllText(withLog);
                Assert.StartsWith("To: support@errorreports.example <SMTP:support@errorreports.example>\nSubject: Serious Error\n\n", mail);
                Assert.Contains("Serious Error occurred in '", mail);
                Assert.Contains("OS: " + System.Runtime.InteropServices.RuntimeInformation.OSDescription, mail);
                Assert.Contains("IntPtrSize: " + IntPtr.Size, mail);
                Assert.Contains("Error Message:\nDisk on fire", mail);
                Assert.Contains("Target Site:\nSyveNor.ErrorDialog Open()", mail);
                Assert.Contains("Platform: " + Environment.OSVersion.Platform, mail);
                // Header lines end in a bare line feed, while the log is copied line by line with
                // Environment.NewLine, keeping its empty line.
                Assert.Contains("LogFile:" + Environment.NewLine + "started" + Environment.NewLine + Environment.NewLine
                    + "after a blank line" + Environment.NewLine + "last" + Environment.NewLine, mail);
                Assert.Contains("Error Message:\nDisk on fire", File.ReadAllText(Array.Find(mails, m => m != withLog)));
            }
            finally
            {
                // Environment variables are process-wide, so this one is cleared even when an
                // assertion fails.
                Environment.SetEnvironmentVariable("SYVENOR_MAPI_OUTBOX", null);
                Directory.Delete(outbox, true);
            }
        }
    }
}
