/*
 * Copies a ServoData table into a read-only grid. The first column holds the servo labels and the
 * value columns are right-aligned. Sorting is turned off so the rows keep servo order.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Shows the servo settings of a source as a read-only table.
    /// </summary>
    public class ServoViewerForm : Form
    {
        private DataGridView ServoGridView;
        private Button buttonClose;

        public ServoViewerForm(AgamaItemSource source)
        {
            InitializeComponent();

            ServoData data = new ServoData();
            data.GetServoData(source);
            Text = data.Description;
            for (int i = 0; i < data.ServoColumnHeaders.Count; i++)
            {
                ServoGridView.Columns.Add("Col" + i, data.ServoColumnHeaders[i]);
                ServoGridView.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                if (i > 0)
                    ServoGridView.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            // Each row has one cell per header, matching the columns added above.
            foreach (var row in data.Values)
                ServoGridView.Rows.Add(row.ToArray());
        }

        private void InitializeComponent()
        {
            this.ServoGridView = new DataGridView();
            this.buttonClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.ServoGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // ServoGridView
            // 
            this.ServoGridView.AllowUserToAddRows = false;
            this.ServoGridView.AllowUserToDeleteRows = false;
            this.ServoGridView.AllowUserToResizeRows = false;
            this.ServoGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ServoGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.ServoGridView.BackgroundColor = SystemColors.Window;
            this.ServoGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ServoGridView.Location = new Point(12, 12);
            this.ServoGridView.MultiSelect = false;
            this.ServoGridView.ReadOnly = true;
            this.ServoGridView.RowHeadersVisible = false;
            this.ServoGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.ServoGridView.Size = new Size(600, 300);
            this.ServoGridView.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(537, 320);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // ServoViewerForm
            // 
            this.CancelButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 355);
            this.Controls.Add(this.ServoGridView);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Servos";
            ((System.ComponentModel.ISupportInitialize)(this.ServoGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
