/*
 * Fills a grid with one row per value of an item, laid out by AgamaCatalogs.SetUpItemGrid for the
 * given source, with the item's description as the window title.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Edits the values of one array item, one row per value. Edits go straight into the source.
    /// </summary>
    public class ItemEditForm : Form
    {
        private DataGridView ItemGridView;
        private Button buttonClose;

        public ItemEditForm(AgamaItemSource source, AgamaItem item)
        {
            InitializeComponent();
            Text = item.GetDescriptionDisplayString();
            AgamaCatalogs.SetUpItemGrid(ItemGridView, source);
            // An item with no values gives an empty grid.
            for (int i = 0; i < item.ValueCount; i++)
                ItemGridView.Rows.Add(AgamaCatalogs.GridRowForAgamaItem(item, true, i));
        }

        private void InitializeComponent()
        {
            this.ItemGridView = new DataGridView();
            this.buttonClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.ItemGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // ItemGridView
            // 
            this.ItemGridView.AllowUserToAddRows = false;
            this.ItemGridView.AllowUserToDeleteRows = false;
            this.ItemGridView.AllowUserToResizeRows = false;
            this.ItemGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ItemGridView.BackgroundColor = SystemColors.Window;
            this.ItemGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ItemGridView.GridColor = SystemColors.Control;
            this.ItemGridView.Location = new Point(12, 12);
            this.ItemGridView.MultiSelect = false;
            this.ItemGridView.RowHeadersVisible = false;
            this.ItemGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.ItemGridView.Size = new Size(660, 380);
            this.ItemGridView.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(597, 400);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // ItemEditForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(684, 435);
            this.Controls.Add(this.ItemGridView);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit Item";
            ((System.ComponentModel.ISupportInitialize)(this.ItemGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
