using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MDBReportManager
{
    partial class SelectLinkPage
    {
        private System.ComponentModel.IContainer components = null;
        private Label _lbLink;
        private ComboBox _cbLink;
        private DataGridView _dgvColumns;
        private DataGridViewCheckBoxColumn _colUse;
        private DataGridViewTextBoxColumn _colName;
        private DataGridViewTextBoxColumn _colLabel;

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
            this._lbLink = new System.Windows.Forms.Label();
            this._cbLink = new System.Windows.Forms.ComboBox();
            this._dgvColumns = new System.Windows.Forms.DataGridView();
            this._colUse = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._colLabel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this._dgvColumns)).BeginInit();
            this.SuspendLayout();
            // 
            // _lbLink
            // 
            this._lbLink.AutoSize = true;
            this._lbLink.Location = new System.Drawing.Point(3, 9);
            this._lbLink.Name = "_lbLink";
            this._lbLink.Size = new System.Drawing.Size(27, 13);
            this._lbLink.TabIndex = 0;
            this._lbLink.Text = "Link";
            // 
            // _cbLink
            // 
            this._cbLink.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbLink.FormattingEnabled = true;
            this._cbLink.Location = new System.Drawing.Point(80, 6);
            this._cbLink.Name = "_cbLink";
            this._cbLink.Size = new System.Drawing.Size(337, 21);
            this._cbLink.TabIndex = 1;
            this._cbLink.SelectedIndexChanged += new System.EventHandler(this._cbLink_SelectedIndexChanged);
            // 
            // _dgvColumns
            // 
            this._dgvColumns.AllowUserToAddRows = false;
            this._dgvColumns.AllowUserToDeleteRows = false;
            this._dgvColumns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dgvColumns.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._colUse,
            this._colName,
            this._colLabel});
            this._dgvColumns.Location = new System.Drawing.Point(3, 33);
            this._dgvColumns.MultiSelect = false;
            this._dgvColumns.Name = "_dgvColumns";
            this._dgvColumns.RowHeadersVisible = false;
            this._dgvColumns.Size = new System.Drawing.Size(414, 394);
            this._dgvColumns.TabIndex = 2;
            // 
            // _colUse
            // 
            this._colUse.HeaderText = "Use";
            this._colUse.Name = "_colUse";
            this._colUse.Width = 40;
            // 
            // _colName
            // 
            this._colName.HeaderText = "Column";
            this._colName.Name = "_colName";
            this._colName.ReadOnly = true;
            this._colName.Width = 150;
            // 
            // _colLabel
            // 
            this._colLabel.HeaderText = "Label";
            this._colLabel.Name = "_colLabel";
            this._colLabel.Width = 200;
            // 
            // SelectLinkPage
            // 
            this.Controls.Add(this._lbLink);
            this.Controls.Add(this._cbLink);
            this.Controls.Add(this._dgvColumns);
            this.Name = "SelectLinkPage";
            this.Size = new System.Drawing.Size(420, 430);
            this.WizardNext += new WizardPageEventHandler(SelectLinkPage_WizardNext);
            this.WizardBack += new WizardPageEventHandler(SelectLinkPage_WizardNext);
            this.SetActive += new CancelEventHandler(SelectLinkPage_SetActive);
            ((System.ComponentModel.ISupportInitialize)(this._dgvColumns)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
