/*
 * Wizard page where the report's name and description are edited: it loads them from the wizard
 * Context when activated and writes them back on finish.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MDBReportManager
{
    /// <summary>
    /// The name and description that the report is saved with. Finish is offered only with a name.
    /// </summary>
    [ComVisible(false)]
    public partial class ReportParametersPage : WizardPage
    {
        public ReportParametersPage() : base()
        {
            InitializeComponent();
        }

        void ReportParametersPage_SetActive(object sender, CancelEventArgs e)
        {
            this._lbName.Text = this.GetWizard().XmlLocalizer.GetMsg(817);
            this._lbDescription.Text = this.GetWizard().XmlLocalizer.GetMsg(818);
            this._tbName.Text = this.GetWizard().Context._ProjectName;
            this._tbDescription.Text = this.GetWizard().Context._Description;
            // Called here because assigning an unchanged name does not raise TextChanged, so the
            // button state would otherwise stay as it was.
            this.EnableFinish();
        }

        void ReportParametersPage_WizardFinish(object sender, CancelEventArgs e)
        {
            this.GetWizard().Context._ProjectName = this._tbName.Text;
            this.GetWizard().Context._Description = this._tbDescription.Text;
        }

        void EnableFinish()
        {
            // A name of only spaces, such as "   ", trims to length 0 and disables Finish, but
            // WizardFinish stores the name untrimmed.
            this.SetWizardButtons((this._tbName.Text.Trim().Length == 0) ? WizardButtons.None : WizardButtons.Finish);
        }

        private void _tbName_TextChanged(object sender, EventArgs e)
        {
            this.EnableFinish();
        }
    }
}
