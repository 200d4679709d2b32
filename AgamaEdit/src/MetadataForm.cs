/*
 * Holds four text fields that the caller fills through the properties before showing the dialog
 * and reads back afterwards. OK and Cancel close it through their DialogResult values, with no
 * click handlers.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Edits the unit, name, location and comment stored in a FlexFit file.
    /// </summary>
    public class MetadataForm : Form
    {
        private Label labelUnit;
        private Label labelName;
        private Label labelLocation;
        private Label labelComment;
        private TextBox textBoxUnit;
        private TextBox textBoxName;
        private TextBox textBoxLocation;
        private TextBox textBoxComment;
        private Button buttonOK;
        private Button buttonCancel;

        public MetadataForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each property passes straight through to its text box, so reading after Cancel still
        /// returns whatever was typed.
        /// </summary>
        public string FileUnit
        {
            get { return textBoxUnit.Text; }
            set { textBoxUnit.Text = value; }
        }

        public string FileName
        {
            get { return textBoxName.Text; }
            set { textBoxName.Text = value; }
        }

        public string FileLocation
        {
            get { return textBoxLocation.Text; }
            set { textBoxLocation.Text = value; }
        }

        public string FileComment
        {
            get { return textBoxComment.Text; }
            set { textBoxComment.Text = value; }
        }

        /// <summary>
        /// The comment box accepts Return, so Enter there starts a new line instead of pressing OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelUnit = new Label();
            this.labelName = new Label();
            this.labelLocation = new Label();
            this.labelComment = new Label();
            this.textBoxUnit = new TextBox();
            this.textBoxName = new TextBox();
            this.textBoxLocation = new TextBox();
            this.textBoxComment = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labels
            // 
            this.labelUnit.AutoSize = true;
            this.labelUnit.Location = new Point(12, 15);
            this.labelUnit.Text = "&Unit:";
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(12, 41);
            this.labelName.Text = "&Name:";
            this.labelLocation.AutoSize = true;
            this.labelLocation.Location = new Point(12, 67);
            this.labelLocation.Text = "&Location:";
            this.labelComment.AutoSize = true;
            this.labelComment.Location = new Point(12, 93);
            this.labelComment.Text = "C&omment:";
            // 
            // text boxes
            // 
            this.textBoxUnit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxUnit.Location = new Point(80, 12);
            this.textBoxUnit.Size = new Size(292, 20);
            this.textBoxUnit.TabIndex = 1;
            this.textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxName.Location = new Point(80, 38);
            this.textBoxName.Size = new Size(292, 20);
            this.textBoxName.TabIndex = 2;
            this.textBoxLocation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxLocation.Location = new Point(80, 64);
            this.textBoxLocation.Size = new Size(292, 20);
            this.textBoxLocation.TabIndex = 3;
            this.textBoxComment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxComment.Location = new Point(80, 90);
            this.textBoxComment.AcceptsReturn = true;
            this.textBoxComment.Multiline = true;
            this.textBoxComment.ScrollBars = ScrollBars.Vertical;
            this.textBoxComment.Size = new Size(292, 100);
            this.textBoxComment.TabIndex = 4;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(216, 200);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(297, 200);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // MetadataForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 235);
            this.Controls.Add(this.labelUnit);
            this.Controls.Add(this.textBoxUnit);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelLocation);
            this.Controls.Add(this.textBoxLocation);
            this.Controls.Add(this.labelComment);
            this.Controls.Add(this.textBoxComment);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(300, 220);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FlexFit Info";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
