/*
 * Lets the user pick at most one link of the wizard's class and choose and label the columns of
 * the link's target table, reusing the grid helpers of SelectClassPage. SetActive rebuilds the
 * list and reselects the link stored in the Context; when the selection changes,
 * _cbLink_SelectedIndexChanged refills the grid. Leaving the page writes the link name and its
 * columns back to the Context.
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
    /// One of the links of the class Context._ClassCode, or none (the first item), and the columns of the
    /// link's table like SelectClassPage.
    /// </summary>
    [ComVisible(false)]
    public partial class SelectLinkPage : WizardPage
    {
        public SelectLinkPage() : base()
        {
            InitializeComponent();
        }

        void SelectLinkPage_SetActive(object sender, CancelEventArgs e)
        {
            this._lbLink.Text = this.GetWizard().XmlLocalizer.GetMsg(815);
            SelectClassPage.InitHeaders(this.GetWizard().XmlLocalizer, this._colUse, this._colName, this._colLabel);

            this._cbLink.Items.Clear();
            this._cbLink.Items.Add(this.GetWizard().XmlLocalizer.GetMsg(816));
            foreach (MDBLink link in this.GetWizard().App.Classes[this.GetWizard().Context._ClassCode].Links)
                this._cbLink.Items.Add(link.Name);
            // IndexOf gives -1 for a name not in the list, such as an empty _LinkName, so Math.Max
            // falls back to item 0, the no-link entry.
            this._cbLink.SelectedIndex = Math.Max(0, this._cbLink.Items.IndexOf(this.GetWizard().Context._LinkName));
            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
        }

        /// <summary>
        /// Runs on Next and Back. No link empties the link columns.
        /// </summary>
        void SelectLinkPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            // Link columns get the prefix "t" and the link flag, where the class page uses "m" and
            // false.
            MDBLink link = this.SelectedLink();
            this.GetWizard().Context._LinkName = (link == null) ? "" : link.Name;
            if (link == null)
                this.GetWizard().Context._LinkColumns = new List<MDBRMColumn>();
            else
                this.GetWizard().Context._LinkColumns = SelectClassPage.ReadColumns(this._dgvColumns, link.ToTable.Columns, "t", true);
        }

        MDBLink SelectedLink()
        {
            // Index 0 is the no-link entry and -1 means nothing is selected; both give null.
            if (this._cbLink.SelectedIndex < 1)
                return null;
            // The link is looked up by its name in the application's whole link collection.
            return this.GetWizard().App.Links[(string)this._cbLink.SelectedItem];
        }

        private void _cbLink_SelectedIndexChanged(object sender, EventArgs e)
        {
            MDBLink link = this.SelectedLink();
            this._dgvColumns.Rows.Clear();
            if (link != null)
            {
                // Saved choices are reused only for the link already in the Context; for another
                // link the empty list makes FillColumns check every column.
                List<MDBRMColumn> current = (link.Name == this.GetWizard().Context._LinkName) ? this.GetWizard().Context._LinkColumns : new List<MDBRMColumn>();
                SelectClassPage.FillColumns(this._dgvColumns, link.ToTable.Columns, current);
            }
            this._dgvColumns.Enabled = (link != null);
        }
    }
}
