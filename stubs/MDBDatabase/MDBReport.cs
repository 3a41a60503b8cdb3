// Stand-in for the stored reports of MDBDatabase (see MDBApplication.cs): rows of the table $$Reports,
// with the names of their columns joined by commas.
using System;
using System.Data;

namespace MDBDatabase
{
	public class MDBReports
	{
		MDBApplication _App;

		internal MDBReports(MDBApplication app)
		{
			_App = app;
		}

		/// <summary>The report with this ID, or null.</summary>
		public MDBReport this[int id]
		{
			get
			{
				DataTable table = _App.Select("SELECT * FROM [$$Reports] WHERE ID = @p0", id);
				return table.Rows.Count == 0 ? null : new MDBReport(_App, table.Rows[0]);
			}
		}
	}

	public class MDBReport : MDBItem
	{
		MDBApplication _App;

		MDBReport(MDBApplication app)
		{
			_App = app;
		}

		internal MDBReport(MDBApplication app, DataRow row) : this(app)
		{
			ID = Convert.ToInt32(row["ID"]);
			Name = row["NAME"] as string;
			Description = row["DESCRIPTION"] as string;
			Class = app.Classes[(string)row["CLASS_CODE"]];
			Link = app.Links[row["LINK_NAME"] as string];
			Columns = Class.Columns.Named(row["COLUMNS"]);
			LinkColumns = Link == null ? new MDBColumns() : Link.ToTable.Columns.Named(row["LINK_COLUMNS"]);
			Report = row["REPORT"] as string ?? "";
			Layout = Convert.ToInt32(row["LAYOUT"]);
			PrintOrientation = Convert.ToInt32(row["PRINT_ORIENTATION"]);
		}

		public MDBClass Class { get; set; }
		public MDBLink Link { get; set; }
		public MDBCollection<MDBColumn> Columns { get; set; }
		public MDBCollection<MDBColumn> LinkColumns { get; set; }
		/// <summary>The stored layout, "" when none is stored.</summary>
		public string Report { get; set; }
		public int Layout { get; set; }
		public int PrintOrientation { get; set; }

		public static MDBReport CreateReport(MDBApplication app, MDBClass mdbClass, MDBCollection<MDBColumn> columns, MDBLink link, MDBCollection<MDBColumn> linkColumns,
			string name, string description, string report, int layout, int printOrientation)
		{
			MDBReport created = new MDBReport(app)
			{
				ID = (int)app.Execute("INSERT INTO [$$Reports] DEFAULT VALUES"),
				Class = mdbClass, Columns = columns, Link = link, LinkColumns = linkColumns,
				Name = name, Description = description, Report = report, Layout = layout, PrintOrientation = printOrientation
			};
			created.Update();
			return created;
		}

		public void Update()
		{
			_App.Execute("UPDATE [$$Reports] SET NAME = @p0, DESCRIPTION = @p1, CLASS_CODE = @p2, LINK_NAME = @p3, COLUMNS = @p4, LINK_COLUMNS = @p5, REPORT = @p6, LAYOUT = @p7, PRINT_ORIENTATION = @p8 WHERE ID = @p9",
				Name, Description.Replace("''", "'"), Class.Code, Link == null ? "" : Link.Name, Names(Columns), Names(LinkColumns), Report, Layout, PrintOrientation, ID);
		}

		static string Names(MDBCollection<MDBColumn> columns)
		{
			return string.Join(",", columns.ConvertAll(column => column.Name));
		}
	}
}
