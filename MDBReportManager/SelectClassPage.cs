using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MDBDatabase;

namespace MDBReportManager
{
    /// <summary>
    /// The columns of the class Context._ClassCode, each with a check for use and an editable label.
    /// </summary>
    [ComVisible(false)]
    public partial class SelectClassPage : WizardPage
    {
        public SelectClassPage() : base()
        {
            InitializeComponent();
        }

        void SelectClassPage_SetActive(object sender, CancelEventArgs e)
        {
            InitHeaders(this.GetWizard().XmlLocalizer, this._colUse, this._colName, this._colLabel);
            MDBClass mdbclass = this.GetWizard().App.Classes[this.GetWizard().Context._ClassCode];
            FillColumns(this._dgvColumns, mdbclass.Columns, this.GetWizard().Context._ClassColumns);
            this.SetWizardButtons(WizardButtons.Next);
        }

        void SelectClassPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            MDBClass mdbclass = this.GetWizard().App.Classes[this.GetWizard().Context._ClassCode];
            this.GetWizard().Context._ClassColumns = ReadColumns(this._dgvColumns, mdbclass.Columns, "m", false);
        }

        internal static void InitHeaders(XmlLocalizer localizer, DataGridViewColumn use, DataGridViewColumn name, DataGridViewColumn label)
        {
            use.HeaderText = localizer.GetMsg(812);
            name.HeaderText = localizer.GetMsg(813);
            label.HeaderText = localizer.GetMsg(814);
        }

        /// <summary>
        /// One row per column, memo columns left out. A column found in the context keeps its check and
        /// label; when the context holds no column, every column is used.
        /// </summary>
        internal static void FillColumns(DataGridView grid, MDBColumns columns, List<MDBRMColumn> current)
        {
            grid.Rows.Clear();
            foreach (MDBColumn column in columns)
            {
                if (column.DataType == EColumnDataType.DT_MEMO)
                    continue;
                MDBRMColumn rmcolumn = null;
                foreach (MDBRMColumn candidate in current)
                {
                    if (candidate._Name == column.Name)
                    {
                        rmcolumn = candidate;
                        break;
                    }
                }
                if (rmcolumn == null)
                    grid.Rows.Add(current.Count == 0, column.Name, column.Description);
                else
                    grid.Rows.Add(rmcolumn._IsUsed, column.Name, rmcolumn._CustomLabel.Length != 0 ? rmcolumn._CustomLabel : column.Description);
            }
        }

        /// <summary>
        /// The rows as report columns, in the order shown; the data set names them prefix + column name.
        /// </summary>
        internal static List<MDBRMColumn> ReadColumns(DataGridView grid, MDBColumns columns, string prefix, bool isLink)
        {
            List<MDBRMColumn> list = new List<MDBRMColumn>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                MDBRMColumn column = new MDBRMColumn();
                column._Name = column._ColumnName = (string)row.Cells[1].Value;
                column._DSName = prefix + column._Name;
                column._Label = columns[column._Name].Description;
                column._CustomLabel = Convert.ToString(row.Cells[2].Value);
                column._IsUsed = true.Equals(row.Cells[0].Value);
                column._IsLink = isLink;
                list.Add(column);
            }
            return list;
        }
    }
}
