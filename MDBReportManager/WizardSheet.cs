/*
 * Hosts a list of wizard pages in a dialog and shows one page at a time in a panel. Pages enable
 * Back, Next and Finish through SetWizardButtons and reach App, Context and XmlLocalizer through
 * the sheet. Next and Back first let the current page cancel the move, and Finish lets it cancel
 * the closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MDBDatabase;

namespace MDBReportManager
{
    /// <summary>
    /// Shows its pages one at a time. Finish raises the page's WizardFinish and closes with DialogResult.OK;
    /// Cancel closes with DialogResult.Cancel.
    /// </summary>
    [ComVisible(false)]
    public partial class WizardSheet : Form
    {
        /// <summary>
        /// Stays -1 until Load shows the first page; afterwards it is the index into Pages of the
        /// page in the panel.
        /// </summary>
        private int _Current = -1;

        public WizardSheet(MDBApplication a_App, Context a_Context, XmlLocalizer a_Localizer) : base()
        {
            InitializeComponent();
            this.App = a_App;
            this.Context = a_Context;
            this.XmlLocalizer = a_Localizer;
            // Pages starts empty and must be filled before the form loads, because Load shows
            // Pages[0].
            this.Pages = new List<WizardPage>();
        }

        public MDBApplication App { get; private set; }
        public Context Context { get; private set; }
        public XmlLocalizer XmlLocalizer { get; private set; }
        public List<WizardPage> Pages { get; private set; }

        internal void SetWizardButtons(WizardButtons buttons)
        {
            // Each button is enabled only when its flag is set: for Back | Next, Finish is
            // disabled. Cancel is never changed here.
            this._btnBack.Enabled = (buttons & WizardButtons.Back) != 0;
            this._btnNext.Enabled = (buttons & WizardButtons.Next) != 0;
            this._btnFinish.Enabled = (buttons & WizardButtons.Finish) != 0;
        }

        void WizardSheet_Load(object sender, EventArgs e)
        {
            this._btnBack.Text = this.XmlLocalizer.GetMsg(603);
            this._btnNext.Text = this.XmlLocalizer.GetMsg(604);
            this._btnFinish.Text = this.XmlLocalizer.GetMsg(605);
            this._btnCancel.Text = this.XmlLocalizer.GetMsg(606);
            this.ShowPage(0);
        }

        void ShowPage(int index)
        {
            // Clearing first leaves the panel holding only the new page.
            this._pnlPage.Controls.Clear();
            this._pnlPage.Controls.Add(this.Pages[index]);
            this._Current = index;
            this.Pages[index].OnSetActive(new CancelEventArgs());
        }

        /// <summary>
        /// The page hears that it is left and may keep itself with e.Cancel.
        /// </summary>
        void MovePage(int step)
        {
            WizardPageEventArgs arg = new WizardPageEventArgs();
            if (step > 0)
                this.Pages[this._Current].OnWizardNext(arg);
            else
                this.Pages[this._Current].OnWizardBack(arg);
            // The target index is _Current plus step; which moves are offered depends on the
            // buttons each page enables.
            if (!arg.Cancel)
                this.ShowPage(this._Current + step);
        }

        private void _btnBack_Click(object sender, EventArgs e)
        {
            this.MovePage(-1);
        }

        private void _btnNext_Click(object sender, EventArgs e)
        {
            this.MovePage(1);
        }

        private void _btnFinish_Click(object sender, EventArgs e)
        {
            CancelEventArgs arg = new CancelEventArgs();
            this.Pages[this._Current].OnWizardFinish(arg);
            // Setting DialogResult on a modal form closes it; a cancelled finish leaves the wizard
            // open on the same page.
            if (!arg.Cancel)
                this.DialogResult = DialogResult.OK;
        }
    }
}
