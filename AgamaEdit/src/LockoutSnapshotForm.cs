/*
 * Lists a lockout snapshot's items in a read-only grid, titled with the snapshot's date, time and
 * message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Shows the items recorded in one lockout snapshot, read-only, in the snapshot's display order.
    /// </summary>
    public class LockoutSnapshotForm : Form
    {
        private DataGridView SnapshotGridView;
        private Button buttonClose;

        public LockoutSnapshotForm(LockoutSnapshot snapshot)
        {
            InitializeComponent();
            Text = string.Format("Lockout {0} {1}: {2}",
                snapshot.Timestamp.ToShortDateString(), snapshot.Timestamp.ToShortTimeString(), snapshot.Message);
            // The snapshot's Environment is the item source for both the grid setup and the item
            // lookup, and read-only mode is passed to the setup and to each row.
            AgamaCatalogs.SetUpItemGrid(SnapshotGridView, snapshot.Environment, AgamaCatalogWriteMode.ReadOnly);
            foreach (AgamaItem item in snapshot.Environment.GetItems(snapshot.DisplayOrder, AgamaOp.NullProgressCallback))
                SnapshotGridView.Rows.Add(AgamaCatalogs.GridRowForAgamaItem(item, true, AgamaCatalogWriteMode.ReadOnly));
        }

        private void InitializeComponent()
        {
            this.SnapshotGridView = new DataGridView();
            this.buttonClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.SnapshotGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // SnapshotGridView
            // 
            this.SnapshotGridView.AllowUserToAddRows = false;
            this.SnapshotGridView.AllowUserToDeleteRows = false;
            this.SnapshotGridView.AllowUserToResizeRows = false;
            this.SnapshotGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.SnapshotGridView.BackgroundColor = SystemColors.Window;
            this.SnapshotGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SnapshotGridView.GridColor = SystemColors.Control;
            this.SnapshotGridView.Location = new Point(12, 12);
            this.SnapshotGridView.MultiSelect = false;
            this.SnapshotGridView.ReadOnly = true;
            this.SnapshotGridView.RowHeadersVisible = false;
            this.SnapshotGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.SnapshotGridView.Size = new Size(520, 380);
            this.SnapshotGridView.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(457, 400);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // LockoutSnapshotForm
            // 
            this.CancelButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(544, 435);
            this.Controls.Add(this.SnapshotGridView);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Lockout";
            ((System.ComponentModel.ISupportInitialize)(this.SnapshotGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
