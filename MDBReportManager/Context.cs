/*
 * Plain data shared by the wizard pages and the report code. Context carries the class, filter,
 * columns, layout and subreports of the report being built, while the two item classes describe
 * single column and subreport entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MDBReportManager
{
    [ComVisible(false)]
    public class MDBRMColumn
    {
        public string _Name;
        public string _ColumnName;
        public int _Length = 0;
        public MDBDatabase.EColumnDataType _DataType;
        public int _Order = 0;
        public bool _IsKey = false;
        public bool _IsLookup = false;
        public string _Lookup;
        public bool _IsLink = false;
        public string _CustomLabel = "";
        public bool _IsUsed = false;
        public string _Label;
        public string _DSName;
        public string _VGName;
        public string _GroupFunc;

        public MDBRMColumn()
        {
        }
    }

    /// <summary>
    /// One subreport row as saved by AddDocPage: catalog category and type IDs plus the position of
    /// the size mode in its list.
    /// </summary>
    [ComVisible(false)]
    public class MDBRMSubreportItem
    {
        public int _CategoryId = 0;
        public int _TypeId = 0;
        public int _SizeType = 0;

        public MDBRMSubreportItem()
        {
        }
    }

    [ComVisible(false)]
    public class Context
    {
        public string _ClassCode = "";
        public string _LinkName = "";
        public string _ProjectName = "";
        public string _Description = "";
        public string _Filter = "";
        public string _StreamedReport = "";
        public string _Constraint = "";
        public bool _IsReadOnly = false;
        public List<MDBRMColumn> _ClassColumns = new List<MDBRMColumn>();
        public List<MDBRMColumn> _LinkColumns = new List<MDBRMColumn>();
        /// <summary>
        /// Index of the layout chosen in AddDocPage; 0 means no subreports are saved.
        /// </summary>
        public int _Layout = 0;
        public List<MDBRMSubreportItem> _Subreport = new List<MDBRMSubreportItem>();

        public Context()
        {
        }

        /// <summary>
        /// Class code, link name, filter, constraint and the read-only flag keep their values; only
        /// the fields below are reset.
        /// </summary>
        public void Initialize()
        {
            _ClassColumns.Clear();
            _LinkColumns.Clear();
            _Subreport.Clear();

            _Description = "";
            _ProjectName = "";
            _StreamedReport = "";
            _Layout = 0;
        }
    }
}
