/*
 * Fills a list with the release name of each entry in AgamaItemDef.AvailableDefs, in the same
 * order, so a list index is also an index into AvailableDefs; SelectedVersion depends on that
 * match. Double-clicking an entry or pressing OK accepts, and Cancel rejects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorriZo
{
    /// <summary>
    /// Lets the user pick one of the available FlexFit definition versions.
    /// </summary>
    public class SelVersionForm : Form
    {
        private Label labelVersion;
        private ListBox listBoxVersions;
        private Button buttonOK;
        private Button buttonCancel;

        public SelVersionForm()
        {
            InitializeComponent();
            // The newest version is preselected.
            int newest = -1;
            // Preselects the entry with the highest Version. On a tie the first one wins because
            // the comparison is strict, and with no definitions newest stays -1, which leaves
            // nothing selected.
            for (int i = 0; i < AgamaItemDef.AvailableDefs.Count; i++)
            {
                listBoxVersions.Items.Add(AgamaItemDef.AvailableDefs[i].ReleaseName);
                if (newest < 0 || AgamaItemDef.AvailableDefs[i].Version > AgamaItemDef.AvailableDefs[newest].Version)
                    newest = i;
            }
            listBoxVersions.SelectedIndex = newest;
        }

        /// <summary>
        /// The Version of the selected definition.
        /// </summary>
        public int SelectedVersion
        {
            // Only meaningful while an entry is selected.
            get { return AgamaItemDef.AvailableDefs[listBoxVersions.SelectedIndex].Version; }
        }

        /// <summary>
        /// With a single definition there is nothing to choose, so OK is returned without showing.
        /// </summary>
        public DialogResult ShowDialogIfNeeded()
        {
            // Selecting index 0 keeps SelectedVersion usable even though the dialog never opens.
            if (AgamaItemDef.AvailableDefs.Count == 1)
            {
                listBoxVersions.SelectedIndex = 0;
                return DialogResult.OK;
            }
            return ShowDialog();
        }

        private void listBoxVersions_DoubleClick(object sender, EventArgs e)
        {
            // Ignores a double-click while no entry is selected.
            if (listBoxVersions.SelectedIndex >= 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void InitializeComponent()
        {
            this.labelVersion = new Label();
            this.listBoxVersions = new ListBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(12, 9);
            this.labelVersion.Text = "FlexFit &Version:";
            // 
            // listBoxVersions
            // 
            this.listBoxVersions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listBoxVersions.IntegralHeight = false;
            this.listBoxVersions.Location = new Point(12, 28);
            this.listBoxVersions.Size = new Size(260, 120);
            this.listBoxVersions.TabIndex = 1;
            this.listBoxVersions.DoubleClick += new EventHandler(this.listBoxVersions_DoubleClick);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(116, 158);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(197, 158);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SelVersionForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 193);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.listBoxVersions);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select FlexFit Version";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
