/*
 * Tests MDBReportManagement against a database built for each test instance by CreateDatabase,
 * with a temporary folder for exports. Open sets the connection, loads the messages file and
 * selects English. RunCsv runs a report and reads back its CSV export, Manage opens the report
 * list and returns its form, and Reports reads the stored report table. Windows opened by buttons
 * are handled through WindowDriver.Drive, which runs the trigger and then acts on each window that
 * appears, in order. Dispose closes any open report lists and the manager, then deletes the
 * database and the folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MDBReportManager;
using Xunit;
using static Program.Tests.ReportsTestHelper;
using static Program.Tests.WindowDriver;

namespace Program.Tests
{
	/// <summary>
	/// MDBReportManager, as MS Access drives it: the session, running and exporting a report, and the report list
	/// with its wizard and designer, on a database made from the shipped schema and sample data.
	/// </summary>
	[Collection("Windows Forms")]
	public class MDBReportManagerTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own database file.
		/// </summary>
		readonly string _Database = CreateDatabase();
		readonly string _Folder = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Set by Open. Tests that close the manager themselves set it to null so that Dispose does
		/// not close it again.
		/// </summary>
		MDBReportManagement _Manager;

		public MDBReportManagerTests()
		{
			Directory.CreateDirectory(_Folder);
		}

		public void Dispose()
		{
			// ToList takes a copy first, because closing a form changes OpenForms.
			foreach (Form form in Application.OpenForms.OfType<ReportsView>().ToList())
				form.Close();
			if (_Manager != null)
				_Manager.Close();
			File.Delete(_Database);
			Directory.Delete(_Folder, true);
		}

		MDBReportManagement Open()
		{
			_Manager = new MDBReportManagement();
			_Manager.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _Database;
			string error;
			// The loader's error text becomes the assertion message.
			Assert.True(_Manager.LoadMessagesFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messages.xml"), out error), error);
			// "E" selects the English messages that the text assertions expect.
			_Manager.Language = "E";
			return _Manager;
		}

		string[] RunCsv(int reportId, string filter)
		{
			_Manager.CreateReport(reportId, filter);
			// The same file name is reused, so each export overwrites the last one.
			string file = Path.Combine(_Folder, "report.csv");
			_Manager.ExportReportCsv(file);
			return File.ReadAllLines(file);
		}

		ReportsView Manage(string classCode, string filter, bool readOnly)
		{
			_Manager.ManageReports(classCode, "", filter, readOnly);
			// ManageReports returns with the list still open, and Single requires exactly one list
			// form.
			return Application.OpenForms.OfType<ReportsView>().Single();
		}

		DataTable Reports()
		{
			return Select(_Database, "SELECT * FROM [$$Reports] ORDER BY ID");
		}

		#region Session, run, export
		[Fact]
		public void Session_LanguageSwitchesTheMessages_AndCloseEndsIt()
		{
			Open().Language = "I";
			ReportsView view = Manage("BUILDINGS", "", false);
			// Switching the language also switches the thread's UI culture.
			Assert.Equal("it", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
			Assert.Equal("Nuovo", Find<Button>(view, "_btnNew").Text);
			view.Close();

			_Manager.Language = "E";
			Assert.Equal("New", Find<Button>(Manage("BUILDINGS", "", false), "_btnNew").Text);

			_Manager.Close();
			// After Close the manager no longer takes a language. _Manager is then cleared so that
			// Dispose skips Close.
			Assert.Throws<NullReferenceException>(() => _Manager.Language = "I");
			_Manager = null;
		}

		[Fact]
		public void LoadMessagesFile_MissingOrMalformed_ReturnsFalseWithTheError_ThenLoadsAGoodOne()
		{
			_Manager = new MDBReportManagement();
			_Manager.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _Database;
			string error;
			Assert.False(_Manager.LoadMessagesFile(Path.Combine(_Folder, "missing.xml"), out error));
			Assert.Contains("missing.xml", error);

			string malformed = Path.Combine(_Folder, "malformed.xml");
			// The XML is cut off after an opening tag, so it does not parse.
			File.WriteAllText(malformed, "<messages><message id=\"1\">");
			Assert.False(_Manager.LoadMessagesFile(malformed, out error));
			Assert.NotEqual("", error);

			Assert.True(_Manager.LoadMessagesFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messages.xml"), out error));
			_Manager.Language = "E";
			Assert.Equal("New", Find<Button>(Manage("BUILDINGS", "", false), "_btnNew").Text);
		}

		[Fact]
		public void CreateReport_KeepsOnlyTheFilteredRows_WithLookupDoubleLinkAndDocument()
		{
			Open();
			// The filter refers to the main table through the alias m.
			string[] lines = RunCsv(1, "m.[TOWN] = 1");

			// Each building shows its label and value lines, with the town shown by name through
			// its lookup, then the BUILDING_UNITS section with its header and rows. Only Town hall
			// also has a document path line.
			Assert.Equal(new[] {
				"Buildings",
				"Name,Town hall", "Town,Milano", "Area,120.456", "BUILDING_UNITS", "Unit,Rent", "Office A,850.50", "Office B,620.00", "/archive/photos/townhall.jpg",
				"Name,Library", "Town,Milano", "Area,45.125", "BUILDING_UNITS", "Unit,Rent", "Reading room,410.25" }, lines);
		}

		[Fact]
		public void CreateReport_WithoutLink_AfterOneWithLink_HasNoLinkRows()
		{
			// The second report (ID 2) has only the NAME column and no link.
			Execute(_Database, "INSERT INTO [$$Reports] (NAME, CLASS_CODE, COLUMNS) VALUES ('Names', 'BUILDINGS', 'NAME')");
			Open();
			// Running the linked report first shows that its link rows do not carry over into
			// report 2.
			RunCsv(1, "");

			Assert.Equal(new[] { "Names", "Name,Town hall" }, RunCsv(2, "m.[ID] = 1"));
		}

		[Fact]
		public void CreateReport_LookupWithoutQuery_ShowsMessage216AndTheCode()
		{
			Execute(_Database, "UPDATE [$$Lookups] SET QUERY = NULL");
			Open();
			string message = null;
			string[] lines = null;
			// Drive runs the report and handles the message box it opens by reading its text and
			// closing it.
			Drive(() => lines = RunCsv(1, "m.[ID] = 2"), form => { message = MessageText(form); form.Close(); });

			Assert.Equal("Class BUILDINGS: column TOWN has a lookup without a query", message);
			// Without a lookup query, the raw town code 2 is written instead of a name.
			Assert.Contains("Town,2", lines);
		}

		[Fact]
		public void ExportReport_EachFormatHoldsTheFilteredRows()
		{
			Open().CreateReport(1, "m.[TOWN] = 2");
			var exports = new Action<string>[] { _Manager.ExportReportCsv, _Manager.ExportReportHtml, _Manager.ExportReportMht, _Manager.ExportReportPdf,
				_Manager.ExportReportRtf, _Manager.ExportReportText, _Manager.ExportReportXls, _Manager.ExportReportXlsx };
			foreach (Action<string> export in exports)
			{
				// The export method's name serves both as the file name and in the failure
				// message.
				string file = Path.Combine(_Folder, export.Method.Name);
				export(file);
				string text = File.ReadAllText(file);
				// Each format must hold both buildings of town 2, with the area written to three
				// decimals, and none of town 1.
				Assert.True(text.Contains("School") && text.Contains("98.500") && text.Contains("Museum") && !text.Contains("Town hall"), export.Method.Name + ": " + text);
			}

			string image = Path.Combine(_Folder, "report.png");
			_Manager.ExportReportImage(image);
			// The first four bytes must be the start of the PNG file signature.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(image).Take(4).ToArray());
		}
		#endregion

		#region The report list, the wizard and the designer
		[Fact]
		public void ManageReports_ListsTheClassReports_ReadOnlyOffersPreviewAndClose()
		{
			Open();
			ReportsView view = Manage("BUILDINGS", "", true);

			Assert.Equal(1, view.Count);
			Assert.Equal("Buildings", Find<ListView>(view, "_lvReports").Items[0].Text);
			// Read-only mode hides New and Edit, and leaves Preview and Close.
			Assert.False(Find<Button>(view, "_btnNew").Visible || Find<Button>(view, "_btnEdit").Visible);
			Assert.True(Find<Button>(view, "_btnPreview").Visible && Find<Button>(view, "_btnClose").Visible);
		}

		[Fact]
		public void ManageReports_ReadOnlyClassWithoutReports_ShowsMessage217()
		{
			Open();
			string message = null;
			// In read-only mode a class without reports shows a message box instead of opening the
			// list.
			Drive(() => _Manager.ManageReports("TOWNS", "", "", true), form => { message = MessageText(form); form.Close(); });

			Assert.Equal("No report for the class Towns", message);
			Assert.Empty(Application.OpenForms.OfType<ReportsView>());
		}

		[Fact]
		public void Language_GermanPortugueseSpanish_FindMessage217InEach()
		{
			Open();
			// Select is lazy, so ToList runs the three languages here, one after another.
			var messages = new[] { "D", "P", "S" }.Select(language =>
			{
				string message = null;
				_Manager.Language = language;
				Drive(() => _Manager.ManageReports("TOWNS", "", "", true), form => { message = MessageText(form); form.Close(); });
				// Each text must not contain "not found", and the three texts must differ.
				Assert.DoesNotContain("not found", message);
				return message;
			}).ToList();

			Assert.Equal(3, messages.Distinct().Count());
		}

		[Fact]
		public void New_WizardDesignerSave_StoresTheReportAndItsSubreports()
		{
			Open();
			ReportsView view = Manage("BUILDINGS", "", false);
			// After New, the wizard, then the designer, then the name dialog are handled in that
			// order.
			Drive(() => Click(view, "_btnNew"),
				wizard =>
				{
					DataGridView columns = Find<DataGridView>(wizard, "_dgvColumns");
					// Cells[1] holds the column name and Cells[0] its checkbox, so AREA is left
					// out of COLUMNS.
					columns.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[1].Value == "AREA").Cells[0].Value = false;
					Click(wizard, "_btnNext");
					Find<ComboBox>(wizard, "_cbLink").SelectedItem = "BUILDING_UNITS";
					Find<DataGridView>(wizard, "_dgvColumns").Rows[0].Cells[0].Value = false;
					Click(wizard, "_btnNext");
					ComboBox layout = Find<ComboBox>(wizard, "_cbLayout");
					layout.SelectedIndex = 1;
					// Setting SelectedIndex in code does not raise SelectionChangeCommitted, so
					// the handler is called by reflection.
					typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(layout, new object[] { EventArgs.Empty });
					Click(wizard, "_btnInsert");
					Find<DataGridView>(wizard, "_dgvImages").Rows[0].SetValues("Photos", "Image", "Stretch");
					Click(wizard, "_btnFinish");
				},
				designer => { Click(designer, "_btnSave"); Click(designer, "_btnClose"); },
				parameters =>
				{
					// Finish stays disabled until a name is entered.
					Assert.False(Find<Button>(parameters, "_btnFinish").Enabled);
					Find<TextBox>(parameters, "_tbName").Text = "Units";
					Find<TextBox>(parameters, "_tbDescription").Text = "Buildings and units";
					Click(parameters, "_btnFinish");
				});

			Assert.Equal(2, view.Count);
			DataRow report = Reports().Rows[1];
			// COLUMNS lacks AREA, LINK_COLUMNS lacks the unticked first link column, and LAYOUT 1
			// is the index chosen in the wizard.
			Assert.Equal(new object[] { "Units", "Buildings and units", "BUILDINGS", "BUILDING_UNITS", "ID,NAME,TOWN", "BUILDING_ID,NAME,RENT", 1L },
				new[] { "NAME", "DESCRIPTION", "CLASS_CODE", "LINK_NAME", "COLUMNS", "LINK_COLUMNS", "LAYOUT" }.Select(column => report[column]));
			// The image row inserted in the wizard is stored as a subreport of the new report.
			Assert.Equal(new object[] { 2L, 1L, 1L }, Select(_Database, "SELECT CATEGORY_ID, TYPE_ID, SIZETYPE FROM [$$SubReports] WHERE PARENT_ID = " + report["ID"]).Rows[0].ItemArray);
		}

		[Fact]
		public void New_CancelInTheWizard_StoresNothing()
		{
			Open();
			ReportsView view = Manage("BUILDINGS", "", false);
			Drive(() => Click(view, "_btnNew"), wizard => Click(wizard, "_btnCancel"));

			Assert.Equal(1, view.Count);
			Assert.Equal(1, Reports().Rows.Count);
		}

		[Fact]
		public void Edit_SaveUpdatesTheReport_SaveAsAddsAnother_TheStoredLayoutRuns()
		{
			// The doubled quotes escape the apostrophes in the SQL literal. The asserts below
			// check that saving keeps them as single apostrophes.
			Execute(_Database, "UPDATE [$$Reports] SET DESCRIPTION = 'O''Brien''s list'");
			Open();
			ReportsView view = Manage("BUILDINGS", "", false);
			// No layout stored yet: the wizard comes first, then the designer.
			Drive(() => Click(view, "_btnEdit"),
				wizard => { Click(wizard, "_btnNext"); Click(wizard, "_btnNext"); Click(wizard, "_btnFinish"); },
				designer => { Click(designer, "_btnSave"); Click(designer, "_btnClose"); });
			string layout = (string)Reports().Rows[0]["REPORT"];
			// Saving in the designer stores the layout in REPORT.
			Assert.Contains("XtraReport", layout);
			Assert.Equal("O'Brien's list", Reports().Rows[0]["DESCRIPTION"]);

			// Now the designer opens the stored layout.
			Drive(() => Click(view, "_btnEdit"),
				designer => { Click(designer, "_btnSave"); Click(designer, "_btnSaveAs"); Click(designer, "_btnClose"); },
				parameters => { Find<TextBox>(parameters, "_tbName").Text = "Buildings copy"; Click(parameters, "_btnFinish"); });

			Assert.Equal(2, view.Count);
			DataTable reports = Reports();
			Assert.Equal(new object[] { "Buildings", "Buildings copy" }, reports.Rows.Cast<DataRow>().Select(row => row["NAME"]));
			Assert.Equal(new object[] { "O'Brien's list", "O'Brien's list" }, reports.Rows.Cast<DataRow>().Select(row => row["DESCRIPTION"]));
			// Save As copies the stored layout and columns, and adds the subreport row again,
			// which makes 2 in all.
			Assert.Equal(layout, reports.Rows[1]["REPORT"]);
			Assert.Equal(reports.Rows[0]["COLUMNS"], reports.Rows[1]["COLUMNS"]);
			Assert.Equal(2, Select(_Database, "SELECT * FROM [$$SubReports]").Rows.Count);

			// The copy, ID 2, runs with the stored layout and gives the same output as the
			// original.
			string[] lines = RunCsv(2, "m.[ID] = 3");
			Assert.Equal(new[] { "Buildings", "Name,Library", "Town,Milano", "Area,45.125", "BUILDING_UNITS", "Unit,Rent", "Reading room,410.25" }, lines);
		}

		[Fact]
		public void Edit_RowWithoutSizeModeSurvivesBackAndNext_LayoutWithoutSubreportsDeletesThem()
		{
			Open();
			ReportsView view = Manage("BUILDINGS", "", false);
			Drive(() => Click(view, "_btnEdit"),
				wizard =>
				{
					Click(wizard, "_btnNext");
					Click(wizard, "_btnNext");
					// The row inserted and left without a size mode must survive Back and Next,
					// which makes 2 image rows.
					Click(wizard, "_btnInsert");
					Click(wizard, "_btnBack");
					Click(wizard, "_btnNext");
					Assert.Equal(2, Find<DataGridView>(wizard, "_dgvImages").Rows.Count);
					ComboBox layout = Find<ComboBox>(wizard, "_cbLayout");
					layout.SelectedIndex = 0;
					typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(layout, new object[] { EventArgs.Empty });
					Click(wizard, "_btnFinish");
				},
				designer => { Click(designer, "_btnSave"); Click(designer, "_btnClose"); });

			// Layout 0 is stored, and every subreport row is deleted.
			Assert.Equal(0L, Reports().Rows[0]["LAYOUT"]);
			Assert.Empty(Select(_Database, "SELECT * FROM [$$SubReports]").Rows);
		}

		[Fact]
		public void Preview_ShowsTheRowsOfTheManagersFilter()
		{
			Open();
			// The filter given to ManageReports is the one the preview applies.
			ReportsView view = Manage("BUILDINGS", "m.[TOWN] = 2", false);
			string text = null;
			Drive(() => Click(view, "_btnPreview"), preview => { text = Find<TextBox>(preview, "_tbPreview").Text; preview.Close(); });

			// The preview text gives each label and value separated by a tab.
			Assert.Contains("Name\tSchool", text);
			Assert.Contains("Area\t300.000", text);
			Assert.DoesNotContain("Town hall", text);
		}
		#endregion
	}
}
