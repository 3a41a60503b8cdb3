using System;
using System.Runtime.InteropServices;

namespace MDBReportManager
{
	/// <summary>
	/// Note: all interfaces exposed to MS Access must
	/// not be templated or use overloading, or Access will not see them.
	/// Also, you cannot use unsigned integers ("uint") in an exposed interface.
	/// </summary>
	[Guid("4B041A13-835E-401e-9681-6B3E0911BF37")]
	public interface IMDBReportManagement
	{
		/// <summary>
		/// Members stay unique and non-generic because Access cannot see overloads or templates.
		/// </summary>
		void ManageReports(string a_sClassCode, string a_sProjectName, string a_sFilter, bool a_bReadOnly);
		void CreateReport(int a_iReportId, string a_sFilter);
		/// <summary>
		/// Returns false with the exception message in a_ErrMsg when the file cannot be loaded.
		/// </summary>
		bool LoadMessagesFile(string a_MessagesFile, out string a_ErrMsg);

		string ConnectionString { get; set; }
		string DrawingDirectory { get; set; }
		string PathNameIniFile { get; set; }
		string Language{ get; set; }

		/// <summary>
		/// Each format has its own method since overloading by format is not visible from Access.
		/// </summary>
		void ExportReportCsv(string a_sFileName);
		void ExportReportHtml(string a_sFileName);
		void ExportReportImage(string a_sFileName);
		void ExportReportMht(string a_sFileName);
		void ExportReportPdf(string a_sFileName);
		void ExportReportRtf(string a_sFileName);
		void ExportReportText(string a_sFileName);
		void ExportReportXls(string a_sFileName);
		void ExportReportXlsx(string a_sFileName);
		void Close();
	}
}
