/*
 * Entry point exposed to COM clients: a host sets its properties, then calls it to browse reports,
 * run one and export the result. The application object, Context, last built Report and localizer
 * are static, so every instance shares them. ConnectionString must be set before ManageReports or
 * CreateReport, since both use the application object. An export needs a prior CreateReport or
 * GetReport, because it works on the last report built. Close releases the application and clears
 * all four statics.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MDBDatabase;
using Microsoft.Win32;
using DevExpress.XtraReports.UI;

namespace MDBReportManager
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F54DF7E8-E755-4b9e-BA90-B45A40CA1F93")]
    [ComDefaultInterface(typeof(IMDBReportManagement))]
    public class MDBReportManagement : IMDBReportManagement
    {
        /// <summary>
        /// This field and the ini-file path below are only stored and returned by their properties
        /// in this class.
        /// </summary>
        string _sDrawingDirectory;
        string _sPathNameIniFile;
        string _sLanguage;
        string _ConnectionString;
        /// <summary>
        /// Static fields: shared by every instance of this class.
        /// </summary>
        static MDBApplication _App;
        static Context _Context;
        static Report _Report;
        static XmlLocalizer _Localizer;

        /// <summary>
        /// Creating an instance replaces the shared Context and localizer of any earlier instance,
        /// while _App and _Report are kept.
        /// </summary>
        public MDBReportManagement()
        {
            _Context = new Context();
            _Localizer = new XmlLocalizer();
        }

        /// <summary>
        /// After Close the shared Context and localizer are null, so a new instance is needed
        /// before Language, ManageReports or CreateReport is used again.
        /// </summary>
        public void Close()
        {
            if (_App != null)
                _App.Close();
            _App = null;
            _Context = null;
            _Report = null;
            _Localizer = null;
        }

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set
            {
                _ConnectionString = value;
                // Every assignment closes the previous application object and builds a new one.
                // It must be set before ManageReports or CreateReport.
                if (_App != null)
                    _App.Close();
                _App = new MDBApplication(value);
            }
        }

        public string DrawingDirectory
        {
            get { return _sDrawingDirectory; }
            set { _sDrawingDirectory = value; }
        }

        public string PathNameIniFile
        {
            get { return _sPathNameIniFile; }
            set { _sPathNameIniFile = value; }
        }

        /// <summary>
        /// Always passes the code to the localizer; only the five codes below also change the
        /// calling thread's UI culture. For example, "D" selects the culture "de", and any other
        /// code leaves the culture as it was.
        /// </summary>
        public string Language
        {
            get { return _sLanguage; }
            set
            {
                _sLanguage = value;
                _Localizer.LanguageId = value;

                switch (value)
                {
                    case "I":
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it");
                        break;

                    case "E":
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                        break;

                    case "D":
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de");
                        break;
                    case "P":
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt");
                        break;

                    case "S":
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es");
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the localizer's success flag and error text straight through to the caller.
        /// </summary>
        public bool LoadMessagesFile(string a_MessagesFile, out string a_ErrMsg)
        {
            return _Localizer.LoadMessages(a_MessagesFile, out a_ErrMsg);
        }

        /// <summary>
        /// The browsing parameters go into the shared Context before the view is built, because the
        /// view reads them. In read-only mode with no reports, the user gets message 217 filled
        /// with the class description, and the view is closed without being shown.
        /// </summary>
        public void ManageReports(string a_sClassCode, string a_sProjectName, string a_sFilter, bool a_bReadOnly)
        {
            _Context._ClassCode = a_sClassCode;
            _Context._ProjectName = a_sProjectName;
            _Context._Filter = a_sFilter;
            _Context._IsReadOnly = a_bReadOnly;
            ReportsView reportView = new ReportsView(_App, _Context, _Localizer);
            reportView.Refresh();
            if (_Context._IsReadOnly && reportView.Count == 0)
            {
                MessageBox.Show(String.Format(_Localizer.GetMsg(217), _App.Classes[_Context._ClassCode].Description));
                reportView.Close();
                return;
            }
            reportView.Show();
        }

        /// <summary>
        /// Only the filter is updated in Context; class code and project keep the values set by the
        /// last ManageReports call. The built report replaces the shared one that the exports read.
        /// </summary>
        public void CreateReport(int a_iReportId, string a_sFilter)
        {
            _Context._Filter = a_sFilter;
            _Report = new Report(_App, _Context, _Localizer);
            _Report.RunReport(a_iReportId, false);
        }

        /// <summary>
        /// Each export writes the last report built to the given file, so it requires a prior
        /// CreateReport or GetReport.
        /// </summary>
        public void ExportReportCsv(string a_sFileName)
        {
            _Report.XtraReport.ExportToCsv(a_sFileName);
        }

        public void ExportReportHtml(string a_sFileName)
        {
            _Report.XtraReport.ExportToHtml(a_sFileName);
        }

        public void ExportReportImage(string a_sFileName)
        {
            _Report.XtraReport.ExportToImage(a_sFileName);
        }

        public void ExportReportMht(string a_sFileName)
        {
            _Report.XtraReport.ExportToMht(a_sFileName);
        }

        public void ExportReportPdf(string a_sFileName)
        {
            _Report.XtraReport.ExportToPdf(a_sFileName);
        }

        public void ExportReportRtf(string a_sFileName)
        {
            _Report.XtraReport.ExportToRtf(a_sFileName);
        }

        public void ExportReportText(string a_sFileName)
        {
            _Report.XtraReport.ExportToText(a_sFileName);
        }

        public void ExportReportXls(string a_sFileName)
        {
            _Report.XtraReport.ExportToXls(a_sFileName);
        }

        public void ExportReportXlsx(string a_sFileName)
        {
            _Report.XtraReport.ExportToXlsx(a_sFileName);
        }

        /// <summary>
        /// Runs the report with the given id and filter, then returns the shared instance that
        /// later exports also use.
        /// </summary>
        public Report GetReport(string a_sClassCode, string a_sProjectName, string a_sFilter, bool a_bReadOnly, int a_iReportId)
        {
            this.CreateReport(a_iReportId, a_sFilter);

            return _Report;
        }
    }
}
