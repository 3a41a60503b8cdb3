using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// A test database made from the shipped schema and sample data (stubs/MDBDatabase/*.sql), and a driver
	/// for the windows a call opens.
	/// </summary>
	static class ReportsTestHelper
	{
		public static string CreateDatabase()
		{
			string file = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N") + ".db");
			string folder = AppDomain.CurrentDomain.BaseDirectory;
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

		/// <summary>
		/// Runs the call; each window it shows (modal ones too) is handed to the next step from a timer,
		/// through BeginInvoke so that a step may open further modal windows. Windows past the steps are closed.
		/// </summary>
		public static void Drive(Action call, params Action<Form>[] steps)
		{
			HashSet<Form> seen = new HashSet<Form>();
			foreach (Form form in Application.OpenForms)
				seen.Add(form);
			int next = 0;
			List<string> extra = new List<string>();
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					Form form = Application.OpenForms.Count == 0 ? null : Application.OpenForms[Application.OpenForms.Count - 1];
					if (form == null || !form.Visible || !seen.Add(form))
						return;
					if (next < steps.Length)
						form.BeginInvoke(steps[next++], form);
					else
					{
						extra.Add(form.GetType().Name + " " + MessageText(form));
						form.BeginInvoke((Action)form.Close);
					}
				};
				timer.Start();
				call();
			}
			Assert.Empty(extra);
			Assert.Equal(steps.Length, next);
		}

		/// <summary>The text of a MessageBox window (Mono keeps it in a field of its form).</summary>
		public static string MessageText(Form form)
		{
			FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return field == null ? form.Text : (string)field.GetValue(form);
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		public static void Click(Control parent, string button)
		{
			Find<Button>(parent, button).PerformClick();
		}
	}
}
