/*
 * Shows text in a read-only, non-wrapping multiline box, set either as one string or as an array
 * of lines.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Shows read-only text, such as rule check, conversion or comparison results.
    /// </summary>
    public class InformationalForm : Form
    {
        private TextBox textBoxInfo;

        public InformationalForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lines may be separated by "\n" or "\r\n".
        /// </summary>
        public string Info
        {
            get { return textBoxInfo.Text; }
            // Normalizing to "\n" before splitting keeps "\r\n" from leaving a stray "\r" on each
            // line; null becomes one empty line.
            set { InfoLines = (value ?? "").Replace("\r\n", "\n").Split('\n'); }
        }

        public string[] InfoLines
        {
            get { return textBoxInfo.Lines; }
            set
            {
                textBoxInfo.Text = string.Join("\r\n", value);
                // Puts the caret at the start with nothing selected.
                textBoxInfo.Select(0, 0);
            }
        }

        private void InitializeComponent()
        {
            this.textBoxInfo = new TextBox();
            this.SuspendLayout();
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Dock = DockStyle.Fill;
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.ReadOnly = true;
            this.textBoxInfo.BackColor = SystemColors.Window;
            this.textBoxInfo.ScrollBars = ScrollBars.Both;
            this.textBoxInfo.WordWrap = false;
            this.textBoxInfo.TabIndex = 0;
            // 
            // InformationalForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(560, 400);
            this.Controls.Add(this.textBoxInfo);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Information";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
