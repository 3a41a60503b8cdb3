/*
 * Wizard page where the user picks a report layout and, for the second layout, fills a grid of
 * subreport rows, each with a document category, a document type and a size mode. When the page
 * becomes active it fills its texts, layout choices and grid from the wizard's shared Context and
 * the application's document catalog. On Next, Back or Finish it writes the layout index and the
 * grid rows back into that same Context. Context holds catalog IDs while the grid shows names:
 * names are turned into IDs when saving and IDs back into names when loading. Layout index 0
 * disables the grid and its buttons, and no subreports are saved for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MDBDatabase;

namespace MDBReportManager
{
    [ComVisible(false)]
    public partial class AddDocPage : WizardPage
    {
        public AddDocPage() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every visit to the page, so the grid is always rebuilt from Context rather than
        /// kept from the last visit; no Next button is offered.
        /// </summary>
        void AddDocPage_SetActive(object sender, CancelEventArgs e)
        {
            this.InitLangMessages();
            this.InitLayouts();
            this.InitImagesList();
            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
        }

        /// <summary>
        /// Saves the page state through the same routine as Next.
        /// </summary>
        void AddDocPage_WizardFinish(object sender, CancelEventArgs e)
        {
            WizardPageEventArgs arg = new WizardPageEventArgs();
            AddDocPage_WizardNext(sender, arg);
            e = arg;
        }

        /// <summary>
        /// Going back also saves, so the user's edits are restored when the page is shown again.
        /// </summary>
        void AddDocPage_WizardBack(object sender, WizardPageEventArgs e)
        {
            AddDocPage_WizardNext(sender, e);
        }

        /// <summary>
        /// The subreport list is always cleared before rows are read, so removed rows do not linger
        /// in Context; rows are read only when the layout is not 0.
        /// </summary>
        void AddDocPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            MDBDocumentCatalog documentCatalog = this.GetWizard().App.DocumentCatalog;

            e.Cancel = false;

            this.GetWizard().Context._Layout = this._cbLayout.SelectedIndex;
            this.GetWizard().Context._Subreport.Clear();
            // Example: with layout 1 and two grid rows, Context._Subreport ends with two items in
            // grid order; with layout 0 it ends empty.
            if (this._cbLayout.SelectedIndex != 0)
            {
                // store subreports
                foreach (DataGridViewRow row in this._dgvImages.Rows)
                {
                    MDBRMSubreportItem subreport = new MDBRMSubreportItem();
                    // A category name not found in the catalog is stored as -1, and an unknown
                    // type below as 0; on reload, InitImagesList leaves a cell empty whenever
                    // GetItemById returns null for the stored ID.
                    MDBDocumentCategory cat = documentCatalog.Categories[(string)row.Cells[0].Value];
                    if (cat == null)
                        subreport._CategoryId = -1;
                    else
                        subreport._CategoryId = cat.ID;
                    MDBDocumentType type = documentCatalog.Types[(string)row.Cells[1].Value];
                    if (type == null)
                        subreport._TypeId = 0;
                    else
                        subreport._TypeId = type.ID;
                    // The size mode is saved as the position of the chosen text in the column's
                    // item list, e.g. the third text (message 811) gives 2; InitImagesList turns
                    // it back into text by that index.
                    subreport._SizeType = ((DataGridViewComboBoxCell)row.Cells[2]).Items.IndexOf(row.Cells[2].Value);
                    this.GetWizard().Context._Subreport.Add(subreport);
                }
            }
        }

        /// <summary>
        /// Designer texts are overwritten on each activation, so a language change shows the next
        /// time the page is displayed.
        /// </summary>
        void InitLangMessages()
        {
            this._lbLayout.Text = this.GetWizard().XmlLocalizer.GetMsg(801);
            this._btnInsert.Text = this.GetWizard().XmlLocalizer.GetMsg(802);
            this._btnRemove.Text = this.GetWizard().XmlLocalizer.GetMsg(803);
            this._colCategory.HeaderText = this.GetWizard().XmlLocalizer.GetMsg(804);
            this._colType.HeaderText = this.GetWizard().XmlLocalizer.GetMsg(805);
            this._colSizeMode.HeaderText = this.GetWizard().XmlLocalizer.GetMsg(806);
        }

        /// <summary>
        /// The selection is restored from Context, which Context.Initialize sets to 0. Setting
        /// SelectedIndex in code does not raise SelectionChangeCommitted, so EnableSubreports is
        /// called here explicitly.
        /// </summary>
        void InitLayouts()
        {
            this._cbLayout.Items.Clear();
            this._cbLayout.Items.Add(this.GetWizard().XmlLocalizer.GetMsg(807));
            this._cbLayout.Items.Add(this.GetWizard().XmlLocalizer.GetMsg(808));
            this._cbLayout.SelectedIndex = this.GetWizard().Context._Layout;
            this.EnableSubreports(this.GetWizard().Context._Layout);
        }

        /// <summary>
        /// Any layout index other than 0 enables the grid and both buttons.
        /// </summary>
        void EnableSubreports(int layout)
        {
            bool enable = true;
            if (layout == 0)
                enable = false;
            this._btnInsert.Enabled = enable;
            this._btnRemove.Enabled = enable;
            this._dgvImages.Enabled = enable;
        }

        /// <summary>
        /// The combo item lists are filled before rows are added, since a combo cell can only
        /// display a value found among its column's items.
        /// </summary>
        void InitImagesList()
        {
            this._dgvImages.Rows.Clear();
            this._colSizeMode.Items.Clear();
            this._colCategory.Items.Clear();
            this._colType.Items.Clear();
            this._colSizeMode.Items.Add(this.GetWizard().XmlLocalizer.GetMsg(809));
            this._colSizeMode.Items.Add(this.GetWizard().XmlLocalizer.GetMsg(810));
            this._colSizeMode.Items.Add(this.GetWizard().XmlLocalizer.GetMsg(811));

            // Cat, type
            MDBDocumentCatalog documentCatalog = this.GetWizard().App.DocumentCatalog;
            for (int i = 0; i < documentCatalog.Categories.Count; ++i)
                this._colCategory.Items.Add(documentCatalog.Categories[i].Name);
            for (int i = 0; i < documentCatalog.Types.Count; ++i)
                this._colType.Items.Add(documentCatalog.Types[i].Name);
            foreach (MDBRMSubreportItem subreport in this.GetWizard().Context._Subreport)
            {
                string catName = null;
                string typeName = null;
                // Each stored ID is looked up twice, once to test for null and once to read the
                // name.
                if (documentCatalog.Categories.GetItemById(subreport._CategoryId) != null)
                    catName = documentCatalog.Categories.GetItemById(subreport._CategoryId).Name;
                if (documentCatalog.Types.GetItemById(subreport._TypeId) != null)
                    typeName = documentCatalog.Types.GetItemById(subreport._TypeId).Name;
                // _SizeType is used as an index here, so it must be 0, 1 or 2; -1 (no size mode
                // chosen) leaves the cell empty.
                string sizeType = null;
                if (subreport._SizeType >= 0)
                    sizeType = this._colSizeMode.Items[subreport._SizeType].ToString();
                this._dgvImages.Rows.Add(catName, typeName, sizeType);
            }
        }

        /// <summary>
        /// Adds a blank row; this is the only way to add rows, because the designer sets
        /// AllowUserToAddRows to false.
        /// </summary>
        private void _btnInsert_Click(object sender, EventArgs e)
        {
            this._dgvImages.Rows.Add();
        }

        /// <summary>
        /// Removes the row holding the current cell; nothing happens when no cell is current.
        /// </summary>
        private void _btnRemove_Click(object sender, EventArgs e)
        {
            if (this._dgvImages.CurrentRow != null)
                this._dgvImages.Rows.Remove(this._dgvImages.CurrentRow);
        }

        /// <summary>
        /// Fires only on a user's choice, so the grid's enabled state follows the combo while
        /// Context stays unchanged until the page is left.
        /// </summary>
        private void _cbLayout_SelectionChangeCommitted(object sender, EventArgs e)
        {
            this.EnableSubreports(this._cbLayout.SelectedIndex);
        }
    }
}
