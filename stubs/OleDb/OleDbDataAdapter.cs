// Stand-in for System.Data.OleDb (under Mono every OleDb call throws, and no Jet engine is had). Compiled
// into MDBReportManager only when not building on Windows; these types then take precedence over
// System.Data's (warning CS0436). Runs Report.cs's Access SQL on the SQLite file of the connection.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbDataAdapter
	{
		string _Sql;
		OleDbConnection _Connection;

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
		{
			_Sql = selectCommandText;
			_Connection = selectConnection;
		}

		public int Fill(DataSet dataSet, string srcTable)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = _Connection.ConnectionString;
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + builder["Data Source"]))
				return new SqliteDataAdapter(ToSQLite(_Sql), connection).Fill(dataSet, srcTable);
		}

		/// <summary>
		/// Turns the Jet pieces that Report.cs emits into SQLite's: "top N" into "limit N" at the end of the
		/// same (sub)query, CStr(x) into a cast, FORMAT(x, '0.00') into printf, and every + outside a quoted
		/// literal into || (Report.cs adds only strings).
		/// </summary>
		internal static string ToSQLite(string sql)
		{
			Match top;
			while ((top = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s", RegexOptions.IgnoreCase)).Success)
			{
				int end = top.Index + top.Length;
				for (int depth = 0; end < sql.Length && (sql[end] != ')' || depth-- > 0); end++)
					if (sql[end] == '(')
						depth++;
				sql = sql.Substring(0, top.Index) + "select " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
					+ " limit " + top.Groups[1].Value + sql.Substring(end);
			}
			sql = Regex.Replace(sql, @"\bCStr\(([^()]*)\)", "CAST($1 AS TEXT)", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bFORMAT\(([^(),]*),\s*'0\.(0*)'\)", m => string.Format("printf('%.{0}f', {1})", m.Groups[2].Length, m.Groups[1].Value), RegexOptions.IgnoreCase);
			return Regex.Replace(sql, @"'[^']*'|\+", m => m.Value == "+" ? "||" : m.Value);
		}
	}
}
