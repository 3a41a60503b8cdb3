// Stand-in for the tables and rows of MDBDatabase (see MDBApplication.cs): a table of the SQLite file,
// its rows read through a filter (an SQL condition), inserted, updated and deleted.
using System;
using System.Collections.Generic;
using System.Data;

namespace MDBDatabase
{
	public class MDBTable : MDBItem
	{
		internal MDBTable(MDBApplication app, string name)
		{
			Name = name;
			Columns = new MDBColumns();
			DataProvider = new MDBTableDataProvider(app, this);
		}

		/// <summary>The columns the dictionary lists for this table.</summary>
		public MDBColumns Columns { get; private set; }
		public MDBTableDataProvider DataProvider { get; private set; }
	}

	public class MDBTableDataProvider
	{
		internal MDBApplication App;
		internal MDBTable Table;

		internal MDBTableDataProvider(MDBApplication app, MDBTable table)
		{
			App = app;
			Table = table;
			Filter = "";
		}

		public string Filter { get; set; }
		/// <summary>The rows read by the last Load.</summary>
		public MDBTableRows Rows { get; private set; }

		public void Load()
		{
			string where = string.IsNullOrEmpty(Filter) ? "" : " WHERE " + Filter;
			Rows = new MDBTableRows(this);
			foreach (DataRow row in App.Select("SELECT rowid AS [$rowid], * FROM [" + Table.Name + "]" + where).Rows)
				Rows.Add(new MDBTableRow(this, row));
		}

		public void Delete(string where)
		{
			App.Execute("DELETE FROM [" + Table.Name + "] WHERE " + where);
		}
	}

	public class MDBTableRows : List<MDBTableRow>
	{
		MDBTableDataProvider _Provider;

		internal MDBTableRows(MDBTableDataProvider provider)
		{
			_Provider = provider;
		}

		/// <summary>A row that its Update inserts.</summary>
		public MDBTableRow NewRow()
		{
			return new MDBTableRow(_Provider, null);
		}
	}

	public class MDBTableRow
	{
		MDBTableDataProvider _Provider;
		Dictionary<string, object> _Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		object _RowId;

		internal MDBTableRow(MDBTableDataProvider provider, DataRow row)
		{
			_Provider = provider;
			if (row == null)
				return;
			foreach (DataColumn column in row.Table.Columns)
				_Values[column.ColumnName] = row[column];
			_RowId = _Values["$rowid"];
			_Values.Remove("$rowid");
		}

		/// <summary>A column's value by name (case-insensitive); integers come back as Int32.</summary>
		public object this[string name]
		{
			get
			{
				object value = _Values[name];
				return value is long ? (int)(long)value : value;
			}
			set { _Values[name] = value; }
		}

		/// <summary>Inserts a new row, or updates the row that was read.</summary>
		public void Update()
		{
			List<string> names = new List<string>(_Values.Keys);
			List<object> values = new List<object>(_Values.Values);
			string[] parameters = new string[names.Count];
			for (int i = 0; i < names.Count; i++)
				parameters[i] = _RowId == null ? "@p" + i : string.Format("[{0}] = @p{1}", names[i], i);
			if (_RowId == null)
				_RowId = _Provider.App.Execute(string.Format("INSERT INTO [{0}] ([{1}]) VALUES ({2})", _Provider.Table.Name, string.Join("], [", names), string.Join(", ", parameters)), values.ToArray());
			else
			{
				values.Add(_RowId);
				_Provider.App.Execute(string.Format("UPDATE [{0}] SET {1} WHERE rowid = @p{2}", _Provider.Table.Name, string.Join(", ", parameters), names.Count), values.ToArray());
			}
		}
	}
}
