using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MDBReportManager
{
    partial class ReportParametersPage
    {
        private System.ComponentModel.IContainer components = null;
        private Label _lbName;
        private TextBox _tbName;
        private Label _lbDescription;
        private TextBox _tbDescription;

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
            this._lbName = new System.Windows.Forms.Label();
            this._tbName = new System.Windows.Forms.TextBox();
            this._lbDescription = new System.Windows.Forms.Label();
            this._tbDescription = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _lbName
            // 
            this._lbName.AutoSize = true;
            this._lbName.Location = new System.Drawing.Point(3, 9);
            this._lbName.Name = "_lbName";
            this._lbName.Size = new System.Drawing.Size(35, 13);
            this._lbName.TabIndex = 0;
            this._lbName.Text = "Name";
            // 
            // _tbName
            // 
            this._tbName.Location = new System.Drawing.Point(6, 25);
            this._tbName.Name = "_tbName";
            this._tbName.Size = new System.Drawing.Size(411, 20);
            this._tbName.TabIndex = 1;
            this._tbName.TextChanged += new System.EventHandler(this._tbName_TextChanged);
            // 
            // _lbDescription
            // 
            this._lbDescription.AutoSize = true;
            this._lbDescription.Location = new System.Drawing.Point(3, 57);
            this._lbDescription.Name = "_lbDescription";
            this._lbDescription.Size = new System.Drawing.Size(60, 13);
            this._lbDescription.TabIndex = 2;
            this._lbDescription.Text = "Description";
            // 
            // _tbDescription
            // 
            this._tbDescription.Location = new System.Drawing.Point(6, 73);
            this._tbDescription.Multiline = true;
            this._tbDescription.Name = "_tbDescription";
            this._tbDescription.Size = new System.Drawing.Size(411, 120);
            this._tbDescription.TabIndex = 3;
            // 
            // ReportParametersPage
            // 
            this.Controls.Add(this._lbName);
            this.Controls.Add(this._tbName);
            this.Controls.Add(this._lbDescription);
            this.Controls.Add(this._tbDescription);
            this.Name = "ReportParametersPage";
            this.Size = new System.Drawing.Size(420, 430);
            this.WizardFinish += new CancelEventHandler(ReportParametersPage_WizardFinish);
            this.SetActive += new CancelEventHandler(ReportParametersPage_SetActive);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
