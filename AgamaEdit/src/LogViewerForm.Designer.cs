namespace NorriZo
{
    partial class LogViewerForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogViewerForm));
            this.DataGridViewEvents = new System.Windows.Forms.DataGridView();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewEvents)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridViewEvents
            // 
            this.DataGridViewEvents.AllowUserToAddRows = false;
            this.DataGridViewEvents.AllowUserToDeleteRows = false;
            this.DataGridViewEvents.AllowUserToResizeRows = false;
            this.DataGridViewEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGridViewEvents.BackgroundColor = System.Drawing.SystemColors.Window;
            this.DataGridViewEvents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridViewEvents.Location = new System.Drawing.Point(14, 10);
            this.DataGridViewEvents.Margin = new System.Windows.Forms.Padding(2);
            this.DataGridViewEvents.MultiSelect = false;
            this.DataGridViewEvents.Name = "DataGridViewEvents";
            this.DataGridViewEvents.ReadOnly = true;
            this.DataGridViewEvents.RowHeadersVisible = false;
            this.DataGridViewEvents.RowTemplate.Height = 24;
            this.DataGridViewEvents.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewEvents.Size = new System.Drawing.Size(480, 504);
            this.DataGridViewEvents.TabIndex = 3;
            this.DataGridViewEvents.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewEvents_CellClick);
            this.DataGridViewEvents.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewEvents_CellDoubleClick);
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(418, 519);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 5;
            this.CloseButton.Text = "&Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // SaveButton
            // 
            this.SaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SaveButton.Location = new System.Drawing.Point(337, 518);
            this.SaveButton.Margin = new System.Windows.Forms.Padding(2);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(76, 24);
            this.SaveButton.TabIndex = 4;
            this.SaveButton.Text = "Save &As...";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // LogViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(503, 552);
            this.Controls.Add(this.DataGridViewEvents);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.CloseButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "LogViewerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.LogViewerForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewEvents)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.DataGridView DataGridViewEvents;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
