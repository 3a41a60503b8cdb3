// Stand-in for System.Data.OleDb (under Mono every OleDb call throws, and no Jet engine is had). Compiled
// into MDBReportManager only when not building on Windows; these types then take precedence over
// System.Data's (warning CS0436).
namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>Access's connection string; its "Data Source" is the SQLite file.</summary>
		public string ConnectionString { get; private set; }
	}
}
