/*
 * Shows four check boxes for the printout sections, starting from the states the caller passes in,
 * and exposes their states after the dialog closes. OK and Cancel close it through their
 * DialogResult values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Picks the sections of the printout.
    /// </summary>
    public class PrintSelectorForm : Form
    {
        private CheckBox checkBoxMetadata;
        private CheckBox checkBoxParams;
        private CheckBox checkBoxCurves;
        private CheckBox checkBoxServos;
        private Button buttonOK;
        private Button buttonCancel;

        public PrintSelectorForm(bool metadata, bool parameters, bool curves, bool servos)
        {
            InitializeComponent();
            checkBoxMetadata.Checked = metadata;
            checkBoxParams.Checked = parameters;
            checkBoxCurves.Checked = curves;
            checkBoxServos.Checked = servos;
        }

        /// <summary>
        /// Each property reads its box directly, so after Cancel it still reflects the user's
        /// changes rather than the values passed in.
        /// </summary>
        public bool Metadata
        {
            get { return checkBoxMetadata.Checked; }
        }

        public bool Params
        {
            get { return checkBoxParams.Checked; }
        }

        public bool Curves
        {
            get { return checkBoxCurves.Checked; }
        }

        public bool Servos
        {
            get { return checkBoxServos.Checked; }
        }

        private void InitializeComponent()
        {
            this.checkBoxMetadata = new CheckBox();
            this.checkBoxParams = new CheckBox();
            this.checkBoxCurves = new CheckBox();
            this.checkBoxServos = new CheckBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // check boxes
            // 
            this.checkBoxMetadata.AutoSize = true;
            this.checkBoxMetadata.Location = new Point(16, 14);
            this.checkBoxMetadata.TabIndex = 0;
            this.checkBoxMetadata.Text = "&File Information";
            this.checkBoxParams.AutoSize = true;
            this.checkBoxParams.Location = new Point(16, 38);
            this.checkBoxParams.TabIndex = 1;
            this.checkBoxParams.Text = "&Parameters";
            this.checkBoxCurves.AutoSize = true;
            this.checkBoxCurves.Location = new Point(16, 62);
            this.checkBoxCurves.TabIndex = 2;
            this.checkBoxCurves.Text = "C&urves";
            this.checkBoxServos.AutoSize = true;
            this.checkBoxServos.Location = new Point(16, 86);
            this.checkBoxServos.TabIndex = 3;
            this.checkBoxServos.Text = "&Servos";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(52, 118);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(133, 118);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // PrintSelectorForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(220, 153);
            this.Controls.Add(this.checkBoxMetadata);
            this.Controls.Add(this.checkBoxParams);
            this.Controls.Add(this.checkBoxCurves);
            this.Controls.Add(this.checkBoxServos);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Print";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
