/*
 * Runs the report manager from the command line. Once the argument shape is checked, a manager is
 * pointed at an Access database through Jet OLE DB and loads Messages.xml from the program folder
 * before any report work. It then either builds one report and exports it by the output file's
 * extension, or opens the report list and pumps that window until it closes, and afterwards closes
 * the manager.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MDBReportManager;

namespace Example
{
	/// <summary>
	/// What MS Access does with the report manager it creates through COM.
	///   reports run &lt;database&gt; &lt;reportId&gt; "&lt;filter&gt;" &lt;outputFile&gt;
	///   reports manage &lt;database&gt; &lt;classCode&gt; [readonly]
	/// </summary>
	static class ReportsExample
	{
		public static int Run(string[] args)
		{
			bool run = args.Length == 6 && args[1] == "run";
			// && binds tighter than ||, so this admits four arguments, or five whose last is
			// "readonly", with args[1] "manage". For example, reports manage db.mdb 12 readonly
			// has five.
			bool manage = (args.Length == 4 || args.Length == 5 && args[4] == "readonly") && args[1] == "manage";
			if (!run && !manage)
			{
				Console.Error.WriteLine("usage: Example.exe reports run <database> <reportId> \"<filter>\" <outputFile>");
				Console.Error.WriteLine("       Example.exe reports manage <database> <classCode> [readonly]");
				return 1;
			}

			IMDBReportManagement manager = new MDBReportManagement();
			manager.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.GetFullPath(args[2]);
			string error;
			if (!manager.LoadMessagesFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messages.xml"), out error))
			{
				Console.Error.WriteLine(error);
				return 1;
			}
			manager.Language = "E";

			if (run)
			{
				manager.CreateReport(int.Parse(args[3]), args[4]);
				Export(manager, args[5]);
				Console.WriteLine("written {0}", args[5]);
			}
			else
			{
				// The fifth argument's presence alone sets the read-only flag, since the check
				// above admits five only when it is "readonly".
				manager.ManageReports(args[3], "", "", args.Length == 5);
				// The list window is not modal: keep running until it is closed.
				if (Application.OpenForms.Count > 0)
					Application.Run(Application.OpenForms[0]);
			}
			manager.Close();
			return 0;
		}

		static void Export(IMDBReportManagement manager, string file)
		{
			// The extension is lower-cased, so OUT.PDF goes to the PDF export. An unknown
			// extension throws after the report has been built.
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".csv": manager.ExportReportCsv(file); break;
				case ".html": case ".htm": manager.ExportReportHtml(file); break;
				case ".png": manager.ExportReportImage(file); break;
				case ".mht": manager.ExportReportMht(file); break;
				case ".pdf": manager.ExportReportPdf(file); break;
				case ".rtf": manager.ExportReportRtf(file); break;
				case ".txt": manager.ExportReportText(file); break;
				case ".xls": manager.ExportReportXls(file); break;
				case ".xlsx": manager.ExportReportXlsx(file); break;
				default: throw new ArgumentException("no export for " + file);
			}
		}
	}
}
