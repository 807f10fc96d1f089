/*
 * A Windows Forms dialog that shows a caught exception and lets the user continue, end the
 * process, or mail an error report. Assigning ExceptionInfo copies the exception's message,
 * source, target site and stack trace into the text boxes. The Load handler fills the system-info
 * box from runtime and OS properties. The send button rebuilds all of this as plain text, adds OS
 * details and the log file, and passes it to MAPI. ExceptionInfo must be assigned before the send
 * button is clicked, because the report reads the stored exception again.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SyveNor
{
    /// <summary>
    /// Summary description for ErrorDialog.
    /// </summary>
    public class ErrorDialog : System.Windows.Forms.Form
    {
		/// <summary>
		/// Set only through ExceptionInfo; buttonSendEmail_Click dereferences it, so it stays null
		/// until the property is assigned.
		/// </summary>
		private Exception m_ex;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCloseApplication;
        private System.Windows.Forms.Button buttonContinue;
        private Panel panelButtons;
        private Button buttonSendEmail;
        private Panel panel3;
        private RichTextBox richTextBoxStackTrace;
        private Panel panelStackTraceLabel;
        private Label labelStackTrace;
        private RichTextBox richTextBoxSystemInfo;
        private Panel panelSystemInfoLabel;
        private Label labelSystemInfo;
        private RichTextBox richTextBoxTargetSite;
        private Panel panelTargetSiteLabel;
        private Label labelTargetSite;
        private RichTextBox richTextBoxSource;
        private Panel panelSourceLabel;
        private Label labelSource;
        private RichTextBox richTextBoxErrorMessage;
        private Panel panelSecondLabel;
        private Label labelErrorMessage;
        private Panel panelFirstLabel;
        private Label label5;
        private Label label4;
        private Label label3;

        public ErrorDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

		/// <summary>
		/// Write-only; assign it after construction, since the text boxes it fills are created in
		/// InitializeComponent. The exception needs a non-null TargetSite, because ToString is
		/// called on it directly.
		/// </summary>
		public Exception ExceptionInfo
		{
			set
			{
				m_ex = value;
				this.richTextBoxErrorMessage.Text = m_ex.Message;
				this.richTextBoxSource.Text = m_ex.Source;
				this.richTextBoxTargetSite.Text = m_ex.TargetSite.ToString();
				this.richTextBoxStackTrace.Text = m_ex.StackTrace;
			}
		}
		/// <summary>
		/// Kills the current process outright; Application.Exit follows.
		/// </summary>
		private void buttonCloseApplication_Click(object sender, System.EventArgs e)
		{
			Process p = System.Diagnostics.Process.GetCurrentProcess();
			p.Kill();
            Application.Exit();
		}

		/// <summary>
		/// The report has this order: application details, OS details, the exception fields,
		/// runtime and OS version lines, then the whole log file.
		/// </summary>
		private void buttonSendEmail_Click(object sender, System.EventArgs e)
		{
			MAPI m = new MAPI();
            m.AddRecipientTo("support@errorreports.example");
            
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("Serious Error occurred in '" + Application.ProductName + "' v. " + Application.ProductVersion);
			sb.AppendLine("Current Culture: "+ Application.CurrentCulture.EnglishName);
			sb.AppendLine("Application Data Folder: " + Application.LocalUserAppDataPath);
			sb.AppendLine("Executable Path: " + Application.ExecutablePath);

			var os = Utils.GetOperationgSystemInfo();
            sb.AppendLine("OS: " + os.DescriptiveVersion.ToString());
			sb.AppendLine("IsWow64: " + os.IsWow64.ToString());
			sb.AppendLine("IntPtrSize: " + os.IntPtrSize.ToString());
			sb.AppendLine("Architecture: " + os.Architecture.ToString());
			sb.AppendLine("Additional Info: " + os.AddtlInfo.ToString());
			
			// Together with the leading newline below, this inserts blank lines between the system
			// section and the exception section.
			sb.AppendLine("\n\n");

			sb.Append("\nError Message:\n");
			sb.Append(m_ex.Message);
			sb.Append("\nMessage Source:\n");
			sb.Append(m_ex.Source);
			sb.Append("\nTarget Site:\n");
			sb.Append(m_ex.TargetSite.ToString());
			sb.Append("\nStack Trace:\n");
			sb.Append(m_ex.StackTrace);

		    // These five lines repeat what ErrorDialog_Load shows in the system-info box, so the
		    // mailed report carries them too.
		    sb.Append("\n\nSystem Version: ");
		    sb.Append(RuntimeEnvironment.GetSystemVersion());
		    sb.Append('\n');

		    sb.Append("Platform: ");
		    sb.Append(Environment.OSVersion.Platform.ToString());
		    sb.Append('\n');

		    sb.Append("Service Pack: ");
		    sb.Append(Environment.OSVersion.ServicePack.ToString());
		    sb.Append('\n');

		    sb.Append("Platform Version: ");
		    sb.Append(Environment.OSVersion.VersionString);
		    sb.Append('\n');

		    sb.Append("Version: ");
		    // ToString(4) prints all four version parts, for example major.minor.build.revision.
		    sb.Append(Environment.Version.ToString(4));
		    sb.Append('\n');

            // Any failure while reading the log, such as a missing file, is swallowed so the mail
            // popup still opens. Lines appended before the failure stay in the report.
            try
            {
                sb.AppendLine("Log File Name:" + LogServices.Log.LogPath);
                sb.AppendLine("LogFile:");
                TextReader reader = new StreamReader(LogServices.Log.LogPath);
                string line = reader.ReadLine();

                // Every line is copied, blank ones included, up to the end of the file.
                while (line != null)
                {
                    sb.AppendLine(line);
                    line = reader.ReadLine();
                }

                reader.Close();
            }
            catch
            { }

			// The first argument is the subject line; the whole built text becomes the body.
			m.SendMailPopup("Serious Error", sb.ToString());
		}

		/// <summary>
		/// Runs once when the form first loads and fills the system-info box. Utils.SetIcon then
		/// applies the application icon.
		/// </summary>
		private void ErrorDialog_Load(object sender, System.EventArgs e)
		{
		    var sb = new System.Text.StringBuilder();
		    sb.Append("System Version: ");
		    sb.Append(RuntimeEnvironment.GetSystemVersion());
		    sb.Append('\n');

		    sb.Append("Platform: ");
		    sb.Append(Environment.OSVersion.Platform.ToString());
		    sb.Append('\n');

		    sb.Append("Service Pack: ");
		    sb.Append(Environment.OSVersion.ServicePack.ToString());
		    sb.Append('\n');

		    sb.Append("Platform Version: ");
		    sb.Append(Environment.OSVersion.VersionString);
		    sb.Append('\n');

		    sb.Append("Version: ");
		    sb.Append(Environment.Version.ToString(4));
		    sb.Append('\n');

		    this.richTextBoxSystemInfo.Text = sb.ToString();

            Utils.SetIcon(this);
        }

		private void panel3_Paint(object sender, PaintEventArgs e)
		{
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed components are disposed only on an explicit Dispose call, not during
            // finalization.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// The Continue button has DialogResult Cancel and no click handler, so it closes a modal
        /// dialog with Cancel. With ControlBox false, the buttons are the only way out. Top-docked
        /// controls stack in reverse order of addition, so panelFirstLabel, added last, sits at the
        /// top.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
            this.buttonCloseApplication = new System.Windows.Forms.Button();
            this.buttonContinue = new System.Windows.Forms.Button();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonSendEmail = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.richTextBoxStackTrace = new System.Windows.Forms.RichTextBox();
            this.panelStackTraceLabel = new System.Windows.Forms.Panel();
            this.labelStackTrace = new System.Windows.Forms.Label();
            this.richTextBoxSystemInfo = new System.Windows.Forms.RichTextBox();
            this.panelSystemInfoLabel = new System.Windows.Forms.Panel();
            this.labelSystemInfo = new System.Windows.Forms.Label();
            this.richTextBoxTargetSite = new System.Windows.Forms.RichTextBox();
            this.panelTargetSiteLabel = new System.Windows.Forms.Panel();
            this.labelTargetSite = new System.Windows.Forms.Label();
            this.richTextBoxSource = new System.Windows.Forms.RichTextBox();
            this.panelSourceLabel = new System.Windows.Forms.Panel();
            this.labelSource = new System.Windows.Forms.Label();
            this.richTextBoxErrorMessage = new System.Windows.Forms.RichTextBox();
            this.panelSecondLabel = new System.Windows.Forms.Panel();
            this.labelErrorMessage = new System.Windows.Forms.Label();
            this.panelFirstLabel = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panelButtons.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panelStackTraceLabel.SuspendLayout();
            this.panelSystemInfoLabel.SuspendLayout();
            this.panelTargetSiteLabel.SuspendLayout();
            this.panelSourceLabel.SuspendLayout();
            this.panelSecondLabel.SuspendLayout();
            this.panelFirstLabel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCloseApplication
            // 
            this.buttonCloseApplication.Location = new System.Drawing.Point(3, 13);
            this.buttonCloseApplication.Name = "buttonCloseApplication";
            this.buttonCloseApplication.Size = new System.Drawing.Size(114, 23);
            this.buttonCloseApplication.TabIndex = 0;
            this.buttonCloseApplication.Text = "Clo&se Application";
            this.buttonCloseApplication.UseVisualStyleBackColor = true;
            this.buttonCloseApplication.Click += new System.EventHandler(this.buttonCloseApplication_Click);
            // 
            // buttonContinue
            // 
            this.buttonContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonContinue.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonContinue.Location = new System.Drawing.Point(515, 13);
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Size = new System.Drawing.Size(117, 23);
            this.buttonContinue.TabIndex = 2;
            this.buttonContinue.Text = "&Continue";
            this.buttonContinue.UseVisualStyleBackColor = true;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonSendEmail);
            this.panelButtons.Controls.Add(this.buttonCloseApplication);
            this.panelButtons.Controls.Add(this.buttonContinue);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(14, 449);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(632, 49);
            this.panelButtons.TabIndex = 5;
            // 
            // buttonSendEmail
            // 
            this.buttonSendEmail.Location = new System.Drawing.Point(280, 13);
            this.buttonSendEmail.Name = "buttonSendEmail";
            this.buttonSendEmail.Size = new System.Drawing.Size(117, 23);
            this.buttonSendEmail.TabIndex = 1;
            this.buttonSendEmail.Text = "&Send Error Report";
            this.buttonSendEmail.UseVisualStyleBackColor = true;
            this.buttonSendEmail.Click += new System.EventHandler(this.buttonSendEmail_Click);
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panel3.Controls.Add(this.richTextBoxStackTrace);
            this.panel3.Controls.Add(this.panelStackTraceLabel);
            this.panel3.Controls.Add(this.richTextBoxSystemInfo);
            this.panel3.Controls.Add(this.panelSystemInfoLabel);
            this.panel3.Controls.Add(this.richTextBoxTargetSite);
            this.panel3.Controls.Add(this.panelTargetSiteLabel);
            this.panel3.Controls.Add(this.richTextBoxSource);
            this.panel3.Controls.Add(this.panelSourceLabel);
            this.panel3.Controls.Add(this.richTextBoxErrorMessage);
            this.panel3.Controls.Add(this.panelSecondLabel);
            this.panel3.Controls.Add(this.panelFirstLabel);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(14, 6);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(1);
            this.panel3.Size = new System.Drawing.Size(632, 439);
            this.panel3.TabIndex = 15;
            this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
            // 
            // richTextBoxStackTrace
            // 
            this.richTextBoxStackTrace.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxStackTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxStackTrace.Location = new System.Drawing.Point(1, 337);
            this.richTextBoxStackTrace.Name = "richTextBoxStackTrace";
            this.richTextBoxStackTrace.Size = new System.Drawing.Size(630, 101);
            this.richTextBoxStackTrace.TabIndex = 17;
            this.richTextBoxStackTrace.Text = "";
            // 
            // panelStackTraceLabel
            // 
            this.panelStackTraceLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panelStackTraceLabel.Controls.Add(this.labelStackTrace);
            this.panelStackTraceLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelStackTraceLabel.Location = new System.Drawing.Point(1, 314);
            this.panelStackTraceLabel.Name = "panelStackTraceLabel";
            this.panelStackTraceLabel.Padding = new System.Windows.Forms.Padding(3, 4, 0, 0);
            this.panelStackTraceLabel.Size = new System.Drawing.Size(630, 23);
            this.panelStackTraceLabel.TabIndex = 16;
            // 
            // labelStackTrace
            // 
            this.labelStackTrace.AutoSize = true;
            this.labelStackTrace.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelStackTrace.Location = new System.Drawing.Point(3, 4);
            this.labelStackTrace.Name = "labelStackTrace";
            this.labelStackTrace.Size = new System.Drawing.Size(69, 13);
            this.labelStackTrace.TabIndex = 0;
            this.labelStackTrace.Text = "Stack Trace:";
            // 
            // richTextBoxSystemInfo
            // 
            this.richTextBoxSystemInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxSystemInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.richTextBoxSystemInfo.Location = new System.Drawing.Point(1, 249);
            this.richTextBoxSystemInfo.Name = "richTextBoxSystemInfo";
            this.richTextBoxSystemInfo.Size = new System.Drawing.Size(630, 65);
            this.richTextBoxSystemInfo.TabIndex = 15;
            this.richTextBoxSystemInfo.Text = "";
            // 
            // panelSystemInfoLabel
            // 
            this.panelSystemInfoLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panelSystemInfoLabel.Controls.Add(this.labelSystemInfo);
            this.panelSystemInfoLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSystemInfoLabel.Location = new System.Drawing.Point(1, 225);
            this.panelSystemInfoLabel.Name = "panelSystemInfoLabel";
            this.panelSystemInfoLabel.Padding = new System.Windows.Forms.Padding(3, 4, 0, 0);
            this.panelSystemInfoLabel.Size = new System.Drawing.Size(630, 24);
            this.panelSystemInfoLabel.TabIndex = 13;
            // 
            // labelSystemInfo
            // 
            this.labelSystemInfo.AutoSize = true;
            this.labelSystemInfo.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelSystemInfo.Location = new System.Drawing.Point(3, 4);
            this.labelSystemInfo.Name = "labelSystemInfo";
            this.labelSystemInfo.Size = new System.Drawing.Size(65, 13);
            this.labelSystemInfo.TabIndex = 0;
            this.labelSystemInfo.Text = "System Info:";
            // 
            // richTextBoxTargetSite
            // 
            this.richTextBoxTargetSite.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxTargetSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.richTextBoxTargetSite.Location = new System.Drawing.Point(1, 197);
            this.richTextBoxTargetSite.Name = "richTextBoxTargetSite";
            this.richTextBoxTargetSite.Size = new System.Drawing.Size(630, 28);
            this.richTextBoxTargetSite.TabIndex = 12;
            this.richTextBoxTargetSite.Text = "";
            // 
            // panelTargetSiteLabel
            // 
            this.panelTargetSiteLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panelTargetSiteLabel.Controls.Add(this.labelTargetSite);
            this.panelTargetSiteLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTargetSiteLabel.Location = new System.Drawing.Point(1, 175);
            this.panelTargetSiteLabel.Name = "panelTargetSiteLabel";
            this.panelTargetSiteLabel.Padding = new System.Windows.Forms.Padding(3, 4, 0, 0);
            this.panelTargetSiteLabel.Size = new System.Drawing.Size(630, 22);
            this.panelTargetSiteLabel.TabIndex = 11;
            // 
            // labelTargetSite
            // 
            this.labelTargetSite.AutoSize = true;
            this.labelTargetSite.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTargetSite.Location = new System.Drawing.Point(3, 4);
            this.labelTargetSite.Name = "labelTargetSite";
            this.labelTargetSite.Size = new System.Drawing.Size(62, 13);
            this.labelTargetSite.TabIndex = 0;
            this.labelTargetSite.Text = "Target Site:";
            // 
            // richTextBoxSource
            // 
            this.richTextBoxSource.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxSource.Dock = System.Windows.Forms.DockStyle.Top;
            this.richTextBoxSource.Location = new System.Drawing.Point(1, 147);
            this.richTextBoxSource.Name = "richTextBoxSource";
            this.richTextBoxSource.Size = new System.Drawing.Size(630, 28);
            this.richTextBoxSource.TabIndex = 10;
            this.richTextBoxSource.Text = "";
            // 
            // panelSourceLabel
            // 
            this.panelSourceLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panelSourceLabel.Controls.Add(this.labelSource);
            this.panelSourceLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSourceLabel.Location = new System.Drawing.Point(1, 125);
            this.panelSourceLabel.Name = "panelSourceLabel";
            this.panelSourceLabel.Padding = new System.Windows.Forms.Padding(3, 4, 0, 0);
            this.panelSourceLabel.Size = new System.Drawing.Size(630, 22);
            this.panelSourceLabel.TabIndex = 9;
            // 
            // labelSource
            // 
            this.labelSource.AutoSize = true;
            this.labelSource.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelSource.Location = new System.Drawing.Point(3, 4);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(44, 13);
            this.labelSource.TabIndex = 0;
            this.labelSource.Text = "Source:";
            // 
            // richTextBoxErrorMessage
            // 
            this.richTextBoxErrorMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxErrorMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.richTextBoxErrorMessage.Location = new System.Drawing.Point(1, 97);
            this.richTextBoxErrorMessage.Name = "richTextBoxErrorMessage";
            this.richTextBoxErrorMessage.Size = new System.Drawing.Size(630, 28);
            this.richTextBoxErrorMessage.TabIndex = 8;
            this.richTextBoxErrorMessage.Text = "";
            // 
            // panelSecondLabel
            // 
            this.panelSecondLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panelSecondLabel.Controls.Add(this.labelErrorMessage);
            this.panelSecondLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSecondLabel.Location = new System.Drawing.Point(1, 75);
            this.panelSecondLabel.Name = "panelSecondLabel";
            this.panelSecondLabel.Padding = new System.Windows.Forms.Padding(3, 6, 2, 2);
            this.panelSecondLabel.Size = new System.Drawing.Size(630, 22);
            this.panelSecondLabel.TabIndex = 7;
            // 
            // labelErrorMessage
            // 
            this.labelErrorMessage.AutoSize = true;
            this.labelErrorMessage.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelErrorMessage.Location = new System.Drawing.Point(3, 6);
            this.labelErrorMessage.Margin = new System.Windows.Forms.Padding(3);
            this.labelErrorMessage.Name = "labelErrorMessage";
            this.labelErrorMessage.Size = new System.Drawing.Size(75, 13);
            this.labelErrorMessage.TabIndex = 0;
            this.labelErrorMessage.Text = "ErrorMessage:";
            // 
            // panelFirstLabel
            // 
            this.panelFirstLabel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelFirstLabel.Controls.Add(this.label5);
            this.panelFirstLabel.Controls.Add(this.label4);
            this.panelFirstLabel.Controls.Add(this.label3);
            this.panelFirstLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFirstLabel.Location = new System.Drawing.Point(1, 1);
            this.panelFirstLabel.Name = "panelFirstLabel";
            this.panelFirstLabel.Size = new System.Drawing.Size(630, 74);
            this.panelFirstLabel.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(17, 44);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(426, 23);
            this.label5.TabIndex = 3;
            this.label5.Text = "To help us diagnose and fix the problem, you can send us a crash report.";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(17, 21);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(476, 23);
            this.label4.TabIndex = 2;
            this.label4.Text = "Application had a problem and crashed.  You can try to continue working or resta" +
    "rt the Application.";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 23);
            this.label3.TabIndex = 1;
            this.label3.Text = "We Are Sorry ";
            // 
            // ErrorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(660, 498);
            this.ControlBox = false;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panelButtons);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ErrorDialog";
            this.Padding = new System.Windows.Forms.Padding(14, 6, 14, 0);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Error Info";
            this.Load += new System.EventHandler(this.ErrorDialog_Load);
            this.panelButtons.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panelStackTraceLabel.ResumeLayout(false);
            this.panelStackTraceLabel.PerformLayout();
            this.panelSystemInfoLabel.ResumeLayout(false);
            this.panelSystemInfoLabel.PerformLayout();
            this.panelTargetSiteLabel.ResumeLayout(false);
            this.panelTargetSiteLabel.PerformLayout();
            this.panelSourceLabel.ResumeLayout(false);
            this.panelSourceLabel.PerformLayout();
            this.panelSecondLabel.ResumeLayout(false);
            this.panelSecondLabel.PerformLayout();
            this.panelFirstLabel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
    }
}
