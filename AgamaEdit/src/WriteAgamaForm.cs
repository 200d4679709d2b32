/*
 * When the dialog is shown, it asks for a connection, hands that connection and the environment
 * given to the constructor to an AgamaEnvironmentWriter, and ends with OK only if the writer
 * reports success. The write runs on the UI thread inside the Shown handler. The writer's events
 * drive the label, the progress bar and any question to the user, and each pumps messages so the
 * dialog repaints. The connection is closed whatever the outcome.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Connects to a FlexFit and writes a configuration to it, showing the phases and progress of
    /// the write and asking the user when the writer needs a decision.
    /// </summary>
    public class WriteAgamaForm : Form
    {
        private Label labelOperation;
        private ProgressBar progressBar;

        private AgamaItemEnvironment environment;

        public WriteAgamaForm(AgamaItemEnvironment env)
        {
            environment = env;
            InitializeComponent();
        }

        private void WriteAgamaForm_Shown(object sender, EventArgs e)
        {
            AgamaSelectForm selConnForm = new AgamaSelectForm();
            if (selConnForm.ShowDialogIfNeeded() != DialogResult.OK)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            AgamaConnection conn = selConnForm.SelectedConnection;
            bool success = false;
            try
            {
                // Handlers are attached before WriteEnvironmentToAgama runs, so no progress report
                // or question from the write is missed.
                AgamaEnvironmentWriter writer = new AgamaEnvironmentWriter { Environment = environment, Connection = conn };
                writer.ProgressMade += ProgressMade;
                writer.NewOperationName += NewOperationName;
                writer.InteractionRequired += InteractionRequired;
                success = writer.WriteEnvironmentToAgama();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Writing to the FlexFit failed: " + ex.Message, "Write Error");
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception) { }
            }
            // Both an exception and a false result end as Cancel.
            DialogResult = success ? DialogResult.OK : DialogResult.Cancel;
        }

        private void ProgressMade(int soFar, int total)
        {
            if (total > 0)
            {
                progressBar.Maximum = total;
                progressBar.Value = Math.Max(0, Math.Min(soFar + 1, total));
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Each new phase restarts the bar from zero.
        /// </summary>
        private void NewOperationName(string message)
        {
            labelOperation.Text = message;
            progressBar.Value = 0;
            Application.DoEvents();
        }

        /// <summary>
        /// Passes the writer's question to FlexMessageBox with this form as owner and returns the
        /// answer it gives.
        /// </summary>
        private int InteractionRequired(string caption, string text, string[] options, int defaultOption)
        {
            return FlexMessageBox.Show(this, caption, text, options, defaultOption);
        }

        private void InitializeComponent()
        {
            this.labelOperation = new Label();
            this.progressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // labelOperation
            // 
            this.labelOperation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelOperation.Location = new Point(12, 12);
            this.labelOperation.Size = new Size(360, 20);
            this.labelOperation.Text = "Connecting to FlexFit...";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Location = new Point(12, 38);
            this.progressBar.Size = new Size(360, 23);
            this.progressBar.TabIndex = 0;
            // 
            // WriteAgamaForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 75);
            this.Controls.Add(this.labelOperation);
            this.Controls.Add(this.progressBar);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Write Configuration to FlexFit";
            this.Shown += new EventHandler(this.WriteAgamaForm_Shown);
            this.ResumeLayout(false);
        }
    }
}
