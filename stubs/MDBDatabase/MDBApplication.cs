// Stand-in for the maker's data-dictionary library MDBDatabase, over SQLite (Mono.Data.Sqlite): the
// dictionary is kept in tables of the database file itself (schema.sql). Only what MDBReportManager calls.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace MDBDatabase
{
	public enum EDbProvider { MDB_ACCESS, MDB_SQLSERVER }

	public class MDBApplication
	{
		SqliteConnection _Connection;

		/// <summary>Opens the file named by the "Data Source" of the connection string that Access passes.</summary>
		public MDBApplication(string connectionString)
		{
			ConnectionString = connectionString;
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			_Connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
			_Connection.Open();

			Tables = new MDBCollection<MDBTable>();
			foreach (DataRow row in Select("SELECT name FROM sqlite_master WHERE type = 'table'").Rows)
				Tables.Add(new MDBTable(this, (string)row["name"]));
			foreach (DataRow row in Select("SELECT c.*, l.COLUMN_NAME AS LOOKUP, l.QUERY, l.IS_PARAMETRIC, l.TEMPLATE_QUERY FROM [$$Columns] c LEFT JOIN [$$Lookups] l ON l.TABLE_NAME = c.TABLE_NAME AND l.COLUMN_NAME = c.NAME").Rows)
				Tables[(string)row["TABLE_NAME"]].Columns.Add(new MDBColumn(row));

			Classes = new MDBCollection<MDBClass>();
			foreach (DataRow row in Select("SELECT * FROM [$$Classes]").Rows)
				Classes.Add(new MDBClass(row, Tables[(string)row["TABLE_NAME"]]));

			Links = new MDBCollection<MDBLink>();
			foreach (DataRow row in Select("SELECT * FROM [$$Links]").Rows)
			{
				MDBLink link = new MDBLink(row, Classes[(string)row["FROM_CLASS"]], Classes[(string)row["TO_CLASS"]]);
				Links.Add(link);
				Classes[(string)row["FROM_CLASS"]].Links.Add(link);
			}

			Reports = new MDBReports(this);
			DocumentCatalog = new MDBDocumentCatalog(this);
		}

		public string ConnectionString { get; private set; }
		/// <summary>The SQL that the OleDb stand-in runs is Access's dialect.</summary>
		public EDbProvider TypeProvider { get { return EDbProvider.MDB_ACCESS; } }
		public MDBCollection<MDBClass> Classes { get; private set; }
		public MDBCollection<MDBLink> Links { get; private set; }
		public MDBReports Reports { get; private set; }
		public MDBCollection<MDBTable> Tables { get; private set; }
		public MDBDocumentCatalog DocumentCatalog { get; private set; }

		public void Close()
		{
			_Connection.Close();
		}

		/// <summary>Runs a query whose values are the parameters @p0, @p1, ...</summary>
		internal DataTable Select(string sql, params object[] values)
		{
			DataTable table = new DataTable();
			using (SqliteCommand command = Command(sql, values))
				new SqliteDataAdapter(command).Fill(table);
			return table;
		}

		/// <summary>Runs a statement like Select and returns the last inserted row id.</summary>
		internal long Execute(string sql, params object[] values)
		{
			using (SqliteCommand command = Command(sql, values))
				command.ExecuteNonQuery();
			using (SqliteCommand command = Command("SELECT last_insert_rowid()", new object[0]))
				return (long)command.ExecuteScalar();
		}

		SqliteCommand Command(string sql, object[] values)
		{
			SqliteCommand command = new SqliteCommand(sql, _Connection);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i]);
			return command;
		}
	}
}
