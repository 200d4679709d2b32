/*
 * When the dialog is shown, it runs one history download on the connection the caller passed in:
 * descriptors through Init, then lockout snapshots, then event records. All three run inside one
 * downloader transaction that is finished even on failure. The phases share one progress bar, and
 * phaseOffset holds the sizes of the finished phases so each phase's progress continues from where
 * the last one ended. After OK the caller takes the results from LockoutSnapshots and
 * EventRecords; the connection is left open here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Downloads the lockout snapshots and event records of a connected FlexFit under one progress bar.
    /// </summary>
    public class ReadLogsForm : Form
    {
        private Label labelStatus;
        private ProgressBar progressBar;

        private AgamaConnection conn;
        private LockoutSnapshot[] lockoutSnapshots;
        private EventRecord[] eventRecords;
        /// <summary>
        /// Sum of the total sizes of the phases already finished, added to every progress report.
        /// </summary>
        private int phaseOffset;

        public ReadLogsForm(AgamaConnection conn)
        {
            this.conn = conn;
            InitializeComponent();
        }

        public LockoutSnapshot[] LockoutSnapshots
        {
            get { return lockoutSnapshots; }
        }

        public EventRecord[] EventRecords
        {
            get { return eventRecords; }
        }

        private void ReadLogsForm_Shown(object sender, EventArgs e)
        {
            try
            {
                HistoryDownloader downloader = new HistoryDownloader(conn);
                downloader.StartTransaction();
                try
                {
                    // Only the descriptor size is known before Init; the other totals follow it.
                    labelStatus.Text = "Reading log descriptors...";
                    progressBar.Maximum = Math.Max(1, downloader.DescriptorsTotalSize);
                    phaseOffset = 0;
                    downloader.Init(ProgressMade);

                    // For example, sizes of 100, 400 and 500 give a Maximum of 1000, and lockouts
                    // then report from 100 and events from 500. Math.Max keeps Maximum at least 1
                    // when every total is 0.
                    progressBar.Maximum = Math.Max(1, downloader.DescriptorsTotalSize
                        + downloader.LockoutsTotalSize + downloader.EventsTotalSize);
                    labelStatus.Text = "Reading lockouts...";
                    phaseOffset = downloader.DescriptorsTotalSize;
                    lockoutSnapshots = downloader.GetLockoutSnapshots(ProgressMade);

                    labelStatus.Text = "Reading events...";
                    phaseOffset = downloader.DescriptorsTotalSize + downloader.LockoutsTotalSize;
                    eventRecords = downloader.GetEventRecords(ProgressMade);
                }
                finally
                {
                    downloader.FinishTransaction();
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Reading the logs from the FlexFit failed: " + ex.Message, "Read Logs Error");
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Clamped to Maximum so a phase reporting more than its announced size cannot throw from
        /// the ProgressBar.
        /// </summary>
        private void ProgressMade(int soFar)
        {
            progressBar.Value = Math.Max(0, Math.Min(phaseOffset + soFar, progressBar.Maximum));
            Application.DoEvents();
        }

        private void InitializeComponent()
        {
            this.labelStatus = new Label();
            this.progressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelStatus.Location = new Point(12, 12);
            this.labelStatus.Size = new Size(360, 20);
            this.labelStatus.Text = "";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Location = new Point(12, 38);
            this.progressBar.Size = new Size(360, 23);
            this.progressBar.TabIndex = 0;
            // 
            // ReadLogsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 75);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Read Logs from FlexFit";
            this.Shown += new EventHandler(this.ReadLogsForm_Shown);
            this.ResumeLayout(false);
        }
    }
}
