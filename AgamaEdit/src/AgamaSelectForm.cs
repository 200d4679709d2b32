/*
 * Lists this computer's serial port names, opens a connection on the chosen or typed port, and
 * hands it out through SelectedConnection. ShowDialogIfNeeded skips the dialog when there is
 * exactly one port and connecting to it succeeds. Otherwise the user picks a port and
 * buttonOK_Click tries it, keeping the dialog open with an error message until a connection opens
 * or the user cancels.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Picks the serial port of a FlexFit and opens a connection to it. The port name can also be
    /// typed in.
    /// </summary>
    public class AgamaSelectForm : Form
    {
        private Label labelPort;
        private ComboBox comboBoxPort;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Set by a successful Connect and reset to null after a failed one.
        /// </summary>
        private AgamaConnection selectedConnection;

        public AgamaSelectForm()
        {
            InitializeComponent();
            foreach (string port in SerialPort.GetPortNames())
                comboBoxPort.Items.Add(port);
            if (comboBoxPort.Items.Count > 0)
                comboBoxPort.SelectedIndex = 0;
        }

        /// <summary>
        /// The open connection, set once the dialog returned OK.
        /// </summary>
        public AgamaConnection SelectedConnection
        {
            get { return selectedConnection; }
        }

        /// <summary>
        /// With exactly one port the dialog is only shown if that port does not answer.
        /// </summary>
        public DialogResult ShowDialogIfNeeded()
        {
            // A failed single-port attempt falls through to the dialog, with that port already
            // selected by the constructor.
            if (comboBoxPort.Items.Count == 1)
            {
                try
                {
                    selectedConnection = Connect((string)comboBoxPort.Items[0]);
                    return DialogResult.OK;
                }
                catch (Exception)
                {
                    selectedConnection = null;
                }
            }
            return ShowDialog();
        }

        /// <summary>
        /// Any exception from building the connection chain goes to the callers, which treat it as
        /// a port that did not connect.
        /// </summary>
        private static AgamaConnection Connect(string port)
        {
            return new AgamaConnection(new ModbusAscii(new AgamaSerial(port)));
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string port = comboBoxPort.Text.Trim();
            Cursor = Cursors.WaitCursor;
            try
            {
                selectedConnection = Connect(port);
                // The OK button has no DialogResult of its own, so the result is set here only on
                // success; on failure the dialog stays open.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                selectedConnection = null;
                MessageBox.Show(this,
                    string.Format("Couldn't connect to a FlexFit on {0}: {1}", port, ex.Message),
                    "Connection Error");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void InitializeComponent()
        {
            this.labelPort = new Label();
            this.comboBoxPort = new ComboBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(12, 15);
            this.labelPort.Text = "&Port:";
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxPort.DropDownStyle = ComboBoxStyle.DropDown;
            this.comboBoxPort.Location = new Point(60, 12);
            this.comboBoxPort.Size = new Size(212, 21);
            this.comboBoxPort.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(116, 48);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(197, 48);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // AgamaSelectForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 83);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.comboBoxPort);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Connect to FlexFit";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
