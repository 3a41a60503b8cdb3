using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MDBReportManager
{
    partial class SelectClassPage
    {
        private System.ComponentModel.IContainer components = null;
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
            this._dgvColumns = new System.Windows.Forms.DataGridView();
            this._colUse = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._colLabel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this._dgvColumns)).BeginInit();
            this.SuspendLayout();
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
            this._dgvColumns.Location = new System.Drawing.Point(3, 3);
            this._dgvColumns.MultiSelect = false;
            this._dgvColumns.Name = "_dgvColumns";
            this._dgvColumns.RowHeadersVisible = false;
            this._dgvColumns.Size = new System.Drawing.Size(414, 424);
            this._dgvColumns.TabIndex = 0;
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
            // SelectClassPage
            // 
            this.Controls.Add(this._dgvColumns);
            this.Name = "SelectClassPage";
            this.Size = new System.Drawing.Size(420, 430);
            this.WizardNext += new WizardPageEventHandler(SelectClassPage_WizardNext);
            this.SetActive += new CancelEventHandler(SelectClassPage_SetActive);
            ((System.ComponentModel.ISupportInitialize)(this._dgvColumns)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
