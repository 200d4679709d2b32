/*
 * Shows one curve set at a time in a read-only grid, chosen from a combo list of every switch
 * position and fuel pair the CurveAdaptor reports. Choosing an entry rebuilds the grid with one
 * column per curve name and one row per point. The point count comes from that set's group length
 * item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Shows the points of one curve set (switch position and fuel) at a time, read-only.
    /// </summary>
    public class CurveViewerForm : Form
    {
        /// <summary>
        /// Assigned before the combo is filled, since selecting the first entry already calls
        /// ShowCurveSet, which uses it.
        /// </summary>
        private CurveAdaptor Adaptor;

        private Label labelCurveSet;
        private ComboBox comboBoxCurveSet;
        private DataGridView CurveGridView;
        private Button buttonClose;

        /// <summary>
        /// Combo entry: the curve set's tag and its display name.
        /// </summary>
        private class CurveSetEntry
        {
            public CurveSetTag Tag;
            public string Name;

            public override string ToString()
            {
                return Name;
            }
        }

        public CurveViewerForm(AgamaItemSource file)
        {
            Adaptor = new CurveAdaptor(file);
            InitializeComponent();

            string[] fuelNames = Adaptor.FuelNames;
            // Entries run switch-major: with 2 switch positions and 3 fuels there are 6, the first
            // three for switch position 0, each named "fuel - switch position".
            for (int sw = 0; sw < Adaptor.SwitchPositionNames.Length; sw++)
                for (int fuel = 0; fuel < fuelNames.Length; fuel++)
                    comboBoxCurveSet.Items.Add(new CurveSetEntry
                    {
                        Tag = new CurveSetTag(sw, fuel),
                        Name = fuelNames[fuel] + " - " + Adaptor.SwitchPositionNames[sw]
                    });
            // Selecting an entry raises SelectedIndexChanged, so the first set is shown at once;
            // with no entries the grid stays empty.
            if (comboBoxCurveSet.Items.Count > 0)
                comboBoxCurveSet.SelectedIndex = 0;
        }

        private void comboBoxCurveSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            CurveSetEntry entry = comboBoxCurveSet.SelectedItem as CurveSetEntry;
            if (entry != null)
                ShowCurveSet(entry.Tag);
        }

        private void ShowCurveSet(CurveSetTag tag)
        {
            // Columns are rebuilt as well as rows, so each set starts from a clean grid.
            CurveGridView.Rows.Clear();
            CurveGridView.Columns.Clear();

            List<string> curveNames = Adaptor.GetCurveNames();
            CurveGridView.Columns.Add("Point", "");
            foreach (string curveName in curveNames)
            {
                DataGridViewColumn col = CurveGridView.Columns[CurveGridView.Columns.Add(curveName, curveName)];
                col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            foreach (DataGridViewColumn col in CurveGridView.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            // The row count is the first value of the set's group length item; a value of 0 or
            // less gives no rows.
            int nPt = Adaptor.GetGroupLengthItem(tag.SwitchPosition, tag.Fuel).GetInt16Val(0);
            List<AgamaItem> curveItems = new List<AgamaItem>();
            foreach (string curveName in curveNames)
                curveItems.Add(Adaptor.GetCurveItem(curveName, tag.SwitchPosition, tag.Fuel));

            for (int pt = 0; pt < nPt; pt++)
            {
                List<string> row = new List<string>();
                row.Add("Point " + (pt + 1));
                // Cells follow curveNames order, the same order as the columns. A curve with fewer
                // values than the point count gets blank cells: 3 values and 5 points leave points
                // 4 and 5 empty.
                foreach (AgamaItem item in curveItems)
                    row.Add(pt < item.ValueCount ? item.GetValueDisplayString(pt) : "");
                CurveGridView.Rows.Add(row.ToArray());
            }
            // Mono does not size AllCells columns again once the rows are in.
            CurveGridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        private void InitializeComponent()
        {
            this.labelCurveSet = new Label();
            this.comboBoxCurveSet = new ComboBox();
            this.CurveGridView = new DataGridView();
            this.buttonClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.CurveGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // labelCurveSet
            // 
            this.labelCurveSet.AutoSize = true;
            this.labelCurveSet.Location = new Point(12, 15);
            this.labelCurveSet.Text = "Curve &Set:";
            // 
            // comboBoxCurveSet
            // 
            this.comboBoxCurveSet.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxCurveSet.Location = new Point(80, 12);
            this.comboBoxCurveSet.Size = new Size(300, 21);
            this.comboBoxCurveSet.TabIndex = 1;
            this.comboBoxCurveSet.SelectedIndexChanged += new EventHandler(this.comboBoxCurveSet_SelectedIndexChanged);
            // 
            // CurveGridView
            // 
            this.CurveGridView.AllowUserToAddRows = false;
            this.CurveGridView.AllowUserToDeleteRows = false;
            this.CurveGridView.AllowUserToResizeRows = false;
            this.CurveGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.CurveGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.CurveGridView.BackgroundColor = SystemColors.Window;
            this.CurveGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.CurveGridView.Location = new Point(12, 42);
            this.CurveGridView.MultiSelect = false;
            this.CurveGridView.ReadOnly = true;
            this.CurveGridView.RowHeadersVisible = false;
            this.CurveGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.CurveGridView.Size = new Size(600, 350);
            this.CurveGridView.TabIndex = 2;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(537, 400);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // CurveViewerForm
            // 
            this.CancelButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 435);
            this.Controls.Add(this.labelCurveSet);
            this.Controls.Add(this.comboBoxCurveSet);
            this.Controls.Add(this.CurveGridView);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Curve Viewer";
            ((System.ComponentModel.ISupportInitialize)(this.CurveGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
