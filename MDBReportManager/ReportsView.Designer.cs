using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MDBReportManager
{
    partial class ReportsView
    {
        private System.ComponentModel.IContainer components = null;
        private ListView _lvReports;
        private ColumnHeader _colName;
        private ColumnHeader _colDescription;
        private Button _btnNew;
        private Button _btnEdit;
        private Button _btnPreview;
        private Button _btnClose;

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
            this._lvReports = new System.Windows.Forms.ListView();
            this._colName = new System.Windows.Forms.ColumnHeader();
            this._colDescription = new System.Windows.Forms.ColumnHeader();
            this._btnNew = new System.Windows.Forms.Button();
            this._btnEdit = new System.Windows.Forms.Button();
            this._btnPreview = new System.Windows.Forms.Button();
            this._btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lvReports
            // 
            this._lvReports.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._colName,
            this._colDescription});
            this._lvReports.FullRowSelect = true;
            this._lvReports.HideSelection = false;
            this._lvReports.Location = new System.Drawing.Point(6, 6);
            this._lvReports.MultiSelect = false;
            this._lvReports.Name = "_lvReports";
            this._lvReports.Size = new System.Drawing.Size(420, 300);
            this._lvReports.TabIndex = 0;
            this._lvReports.View = System.Windows.Forms.View.Details;
            // 
            // _colName
            // 
            this._colName.Text = "Name";
            this._colName.Width = 150;
            // 
            // _colDescription
            // 
            this._colDescription.Text = "Description";
            this._colDescription.Width = 260;
            // 
            // _btnNew
            // 
            this._btnNew.Location = new System.Drawing.Point(432, 6);
            this._btnNew.Name = "_btnNew";
            this._btnNew.Size = new System.Drawing.Size(75, 23);
            this._btnNew.TabIndex = 1;
            this._btnNew.Text = "New";
            this._btnNew.UseVisualStyleBackColor = true;
            this._btnNew.Click += new System.EventHandler(this._btnNew_Click);
            // 
            // _btnEdit
            // 
            this._btnEdit.Location = new System.Drawing.Point(432, 35);
            this._btnEdit.Name = "_btnEdit";
            this._btnEdit.Size = new System.Drawing.Size(75, 23);
            this._btnEdit.TabIndex = 2;
            this._btnEdit.Text = "Edit";
            this._btnEdit.UseVisualStyleBackColor = true;
            this._btnEdit.Click += new System.EventHandler(this._btnEdit_Click);
            // 
            // _btnPreview
            // 
            this._btnPreview.Location = new System.Drawing.Point(432, 64);
            this._btnPreview.Name = "_btnPreview";
            this._btnPreview.Size = new System.Drawing.Size(75, 23);
            this._btnPreview.TabIndex = 3;
            this._btnPreview.Text = "Preview";
            this._btnPreview.UseVisualStyleBackColor = true;
            this._btnPreview.Click += new System.EventHandler(this._btnPreview_Click);
            // 
            // _btnClose
            // 
            this._btnClose.Location = new System.Drawing.Point(432, 283);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 4;
            this._btnClose.Text = "Close";
            this._btnClose.UseVisualStyleBackColor = true;
            this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
            // 
            // ReportsView
            // 
            this.ClientSize = new System.Drawing.Size(513, 312);
            this.Controls.Add(this._lvReports);
            this.Controls.Add(this._btnNew);
            this.Controls.Add(this._btnEdit);
            this.Controls.Add(this._btnPreview);
            this.Controls.Add(this._btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ReportsView";
            this.ResumeLayout(false);

        }
    }
}
