/*
 * When the dialog is shown, it asks for a connection, reads the FlexFit's switches and persistent
 * environment over it, then closes itself with OK or Cancel and closes the connection either way.
 * The read runs on the UI thread inside the Shown handler, and the status step and ProgressMade
 * call Application.DoEvents so the label and bar repaint. The caller should read Environment only
 * after OK, because a failed read sets it back to null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Connects to a FlexFit and reads its persistent items into a new environment, showing progress.
    /// </summary>
    public class ReadAgamaForm : Form
    {
        private Label labelStatus;
        private ProgressBar progressBar;

        private AgamaItemEnvironment environment;

        public ReadAgamaForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The items read, set once the dialog returned OK.
        /// </summary>
        public AgamaItemEnvironment Environment
        {
            get { return environment; }
        }

        /// <summary>
        /// Setting DialogResult here closes the modal dialog once the handler returns, so the
        /// dialog never waits for user input, and a cancelled connection choice ends it before any
        /// read.
        /// </summary>
        private void ReadAgamaForm_Shown(object sender, EventArgs e)
        {
            AgamaSelectForm selConnForm = new AgamaSelectForm();
            if (selConnForm.ShowDialogIfNeeded() != DialogResult.OK)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            AgamaConnection conn = selConnForm.SelectedConnection;
            try
            {
                labelStatus.Text = "Reading configuration from FlexFit...";
                // Lets the status text paint before the blocking GetAvailableSwitches call.
                Application.DoEvents();
                List<string> switches = conn.GetAvailableSwitches();
                environment = AgamaOp.ReadPersistentEnvironmentFromAgama(conn, ProgressMade, switches);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                environment = null;
                MessageBox.Show(this, "Reading from the FlexFit failed: " + ex.Message, "Read Error");
                DialogResult = DialogResult.Cancel;
            }
            finally
            {
                // Errors from Close are swallowed so they cannot replace the read's result or its
                // error message.
                try
                {
                    conn.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The bar is set to soFar + 1, clamped to [0, total], so soFar 9 of total 10 fills it.
        /// Maximum is set before Value so the value stays in range, and a total of 0 or less only
        /// pumps messages.
        /// </summary>
        private void ProgressMade(int soFar, int total)
        {
            if (total > 0)
            {
                progressBar.Maximum = total;
                progressBar.Value = Math.Max(0, Math.Min(soFar + 1, total));
            }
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
            this.labelStatus.Text = "Connecting to FlexFit...";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Location = new Point(12, 38);
            this.progressBar.Size = new Size(360, 23);
            this.progressBar.TabIndex = 0;
            // 
            // ReadAgamaForm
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
            this.Text = "Read Configuration from FlexFit";
            this.Shown += new EventHandler(this.ReadAgamaForm_Shown);
            this.ResumeLayout(false);
        }
    }
}
