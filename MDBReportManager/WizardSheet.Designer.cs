using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MDBReportManager
{
    partial class WizardSheet
    {
        private System.ComponentModel.IContainer components = null;
        private Panel _pnlPage;
        private Button _btnBack;
        private Button _btnNext;
        private Button _btnFinish;
        private Button _btnCancel;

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
            this._pnlPage = new System.Windows.Forms.Panel();
            this._btnBack = new System.Windows.Forms.Button();
            this._btnNext = new System.Windows.Forms.Button();
            this._btnFinish = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _pnlPage
            // 
            this._pnlPage.Location = new System.Drawing.Point(6, 6);
            this._pnlPage.Name = "_pnlPage";
            this._pnlPage.Size = new System.Drawing.Size(420, 430);
            this._pnlPage.TabIndex = 0;
            // 
            // _btnBack
            // 
            this._btnBack.Location = new System.Drawing.Point(108, 445);
            this._btnBack.Name = "_btnBack";
            this._btnBack.Size = new System.Drawing.Size(75, 23);
            this._btnBack.TabIndex = 1;
            this._btnBack.Text = "< Back";
            this._btnBack.UseVisualStyleBackColor = true;
            this._btnBack.Click += new System.EventHandler(this._btnBack_Click);
            // 
            // _btnNext
            // 
            this._btnNext.Location = new System.Drawing.Point(189, 445);
            this._btnNext.Name = "_btnNext";
            this._btnNext.Size = new System.Drawing.Size(75, 23);
            this._btnNext.TabIndex = 2;
            this._btnNext.Text = "Next >";
            this._btnNext.UseVisualStyleBackColor = true;
            this._btnNext.Click += new System.EventHandler(this._btnNext_Click);
            // 
            // _btnFinish
            // 
            this._btnFinish.Location = new System.Drawing.Point(270, 445);
            this._btnFinish.Name = "_btnFinish";
            this._btnFinish.Size = new System.Drawing.Size(75, 23);
            this._btnFinish.TabIndex = 3;
            this._btnFinish.Text = "Finish";
            this._btnFinish.UseVisualStyleBackColor = true;
            this._btnFinish.Click += new System.EventHandler(this._btnFinish_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(351, 445);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 4;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // WizardSheet
            // 
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(432, 476);
            this.Controls.Add(this._pnlPage);
            this.Controls.Add(this._btnBack);
            this.Controls.Add(this._btnNext);
            this.Controls.Add(this._btnFinish);
            this.Controls.Add(this._btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardSheet";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.WizardSheet_Load);
            this.ResumeLayout(false);

        }
    }
}
