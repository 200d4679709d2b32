/*
 * Shows the source's current serial number and proposes a new one built from today's date and the
 * definition Version. Set checks the text, writes it to the source, refreshes the grid passed in
 * so it shows the new item values, and reads the number back for display. Failures are reported
 * and the dialog stays open for another try.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Shows and sets the serial number of the open source (factory mode only).
    /// </summary>
    public class SerialNumForm : Form
    {
        private AgamaItemSource source;
        private DataGridView grid;

        private Label labelCurrent;
        private Label labelCurrentValue;
        private Label labelNew;
        private TextBox textBoxNew;
        private Button buttonSet;
        private Button buttonClose;

        public SerialNumForm(AgamaItemSource source, DataGridView grid)
        {
            this.source = source;
            this.grid = grid;
            InitializeComponent();
            labelCurrentValue.Text = AgamaOp.GetSerialNumber(source);
            textBoxNew.Text = AgamaOp.SerialNumberForDate(DateTime.Now, source.ItemDef.Version);
        }

        private void buttonSet_Click(object sender, EventArgs e)
        {
            // Trimmed before validation; the box's MaxLength of 8 alone does not keep out spaces
            // or non-hex characters, so "00C0FFEE" passes while "0x1F" fails.
            string sn = textBoxNew.Text.Trim();
            // A serial number is one to eight hex digits.
            if (!Regex.IsMatch(sn, "^[0-9A-Fa-f]{1,8}$"))
            {
                MessageBox.Show(this, "A serial number is 1 to 8 hexadecimal digits (0-9, A-F).", "Invalid Serial Number");
                return;
            }
            try
            {
                AgamaOp.SetSerialNumber(source, sn);
                AgamaCatalogs.RefreshItemValues(source, grid);
                labelCurrentValue.Text = AgamaOp.GetSerialNumber(source);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The serial number was not set: " + ex.Message, "Serial Number Error");
            }
        }

        private void InitializeComponent()
        {
            this.labelCurrent = new Label();
            this.labelCurrentValue = new Label();
            this.labelNew = new Label();
            this.textBoxNew = new TextBox();
            this.buttonSet = new Button();
            this.buttonClose = new Button();
            this.SuspendLayout();
            // 
            // labelCurrent
            // 
            this.labelCurrent.AutoSize = true;
            this.labelCurrent.Location = new Point(12, 15);
            this.labelCurrent.Text = "Current Serial Number:";
            // 
            // labelCurrentValue
            // 
            this.labelCurrentValue.AutoSize = true;
            this.labelCurrentValue.Location = new Point(140, 15);
            this.labelCurrentValue.Text = "";
            // 
            // labelNew
            // 
            this.labelNew.AutoSize = true;
            this.labelNew.Location = new Point(12, 44);
            this.labelNew.Text = "&New Serial Number:";
            // 
            // textBoxNew
            // 
            this.textBoxNew.Location = new Point(140, 41);
            this.textBoxNew.MaxLength = 8;
            this.textBoxNew.Size = new Size(100, 20);
            this.textBoxNew.TabIndex = 1;
            // 
            // buttonSet
            // 
            this.buttonSet.Location = new Point(246, 39);
            this.buttonSet.Size = new Size(75, 23);
            this.buttonSet.TabIndex = 2;
            this.buttonSet.Text = "&Set";
            this.buttonSet.UseVisualStyleBackColor = true;
            this.buttonSet.Click += new EventHandler(this.buttonSet_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(246, 76);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // SerialNumForm
            // 
            this.AcceptButton = this.buttonSet;
            this.CancelButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(333, 111);
            this.Controls.Add(this.labelCurrent);
            this.Controls.Add(this.labelCurrentValue);
            this.Controls.Add(this.labelNew);
            this.Controls.Add(this.textBoxNew);
            this.Controls.Add(this.buttonSet);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Set Serial Number";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
