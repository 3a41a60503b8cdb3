/*
 * Lists one class's saved reports and runs them. Refresh reads every $$Reports row, keeps those
 * whose class_code matches Context._ClassCode ignoring case, and stores each report's id in its
 * item's Tag; SelectedId reads it back. Each button builds a new Report for its action, and New
 * and Edit call Refresh afterwards so the list shows the saved changes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MDBDatabase;

namespace MDBReportManager
{
    /// <summary>
    /// The reports of the class Context._ClassCode. New, Edit and Preview run them through Report; in
    /// read-only mode only Preview and Close are offered.
    /// </summary>
    [ComVisible(false)]
    public partial class ReportsView : Form
    {
        private MDBApplication _App;
        private Context _Context;
        private XmlLocalizer _Localizer;

        public ReportsView(MDBApplication a_App, Context a_Context, XmlLocalizer a_Localizer) : base()
        {
            InitializeComponent();
            _App = a_App;
            _Context = a_Context;
            _Localizer = a_Localizer;

            this.Text = String.Format(_Localizer.GetMsg(218), _App.Classes[_Context._ClassCode].Description);
            this._btnNew.Text = _Localizer.GetMsg(219);
            this._btnEdit.Text = _Localizer.GetMsg(220);
            this._btnPreview.Text = _Localizer.GetMsg(221);
            this._btnClose.Text = _Localizer.GetMsg(222);
            // Messages 817 and 818 are the same ones ReportParametersPage uses for its name and
            // description labels.
            this._colName.Text = _Localizer.GetMsg(817);
            this._colDescription.Text = _Localizer.GetMsg(818);
            // Visibility is set only here, so a later change to _IsReadOnly does not show or hide
            // the buttons.
            this._btnNew.Visible = !_Context._IsReadOnly;
            this._btnEdit.Visible = !_Context._IsReadOnly;
        }

        public int Count
        {
            get { return this._lvReports.Items.Count; }
        }

        /// <summary>
        /// Loads the reports of the class from the table $$Reports and selects the first.
        /// </summary>
        public override void Refresh()
        {
            this._lvReports.Items.Clear();
            MDBTableDataProvider provider = _App.Tables["$$Reports"].DataProvider;
            // The empty filter is set before Load and the class is matched in the loop instead, so
            // class codes "abc" and "ABC" both select the same reports.
            provider.Filter = "";
            provider.Load();
            foreach (MDBTableRow row in provider.Rows)
            {
                if (!String.Equals((string)row["class_code"], _Context._ClassCode, StringComparison.OrdinalIgnoreCase))
                    continue;
                ListViewItem item = this._lvReports.Items.Add(Convert.ToString(row["name"]));
                item.SubItems.Add(Convert.ToString(row["description"]));
                // SelectedId unboxes this with (int), so the id column must yield a boxed int.
                item.Tag = row["id"];
            }
            // With an empty list nothing is selected, SelectedId returns -1, and Edit and Preview
            // do nothing.
            if (this.Count > 0)
                this._lvReports.Items[0].Selected = true;
            base.Refresh();
        }

        /// <summary>
        /// The ID of the selected report, or -1.
        /// </summary>
        int SelectedId()
        {
            if (this._lvReports.SelectedItems.Count == 0)
                return -1;
            return (int)this._lvReports.SelectedItems[0].Tag;
        }

        private void _btnNew_Click(object sender, EventArgs e)
        {
            new Report(_App, _Context, _Localizer).Create();
            this.Refresh();
        }

        private void _btnEdit_Click(object sender, EventArgs e)
        {
            if (this.SelectedId() == -1)
                return;
            new Report(_App, _Context, _Localizer).Recreate(this.SelectedId());
            this.Refresh();
        }

        private void _btnPreview_Click(object sender, EventArgs e)
        {
            // Preview does not call Refresh, so the selection stays on the previewed report.
            if (this.SelectedId() != -1)
                new Report(_App, _Context, _Localizer).RunReport(this.SelectedId(), true);
        }

        private void _btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
