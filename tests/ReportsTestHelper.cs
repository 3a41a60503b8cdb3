/*
 * Builds a new SQLite database file for each call by running schema.sql and then sample.sql from
 * the test's base directory. Tests then query or change that file by path, and find and click
 * controls by name in a window. Each SQL helper opens and disposes its own connection.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace Program.Tests
{
	/// <summary>
	/// A test database made from the shipped schema and sample data (stubs/MDBDatabase/*.sql), and the
	/// controls of MDBReportManager's windows.
	/// </summary>
	static class ReportsTestHelper
	{
		public static string CreateDatabase()
		{
			string file = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N") + ".db");
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			// Schema runs first so its tables exist before the sample rows are inserted.
			foreach (string sql in new[] { "schema.sql", "sample.sql" })
				Execute(file, File.ReadAllText(Path.Combine(folder, sql)));
			return file;
		}

		public static DataTable Select(string file, string sql)
		{
			DataTable table = new DataTable();
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
				new SqliteDataAdapter(sql, connection).Fill(table);
			return table;
		}

		public static void Execute(string file, string sql)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			{
				connection.Open();
				command.ExecuteNonQuery();
			}
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches all nested controls; a missing name throws IndexOutOfRangeException, a
			// wrong type InvalidCastException.
			return (T)parent.Controls.Find(name, true)[0];
		}

		public static void Click(Control parent, string button)
		{
			Find<Button>(parent, button).PerformClick();
		}
	}
}
