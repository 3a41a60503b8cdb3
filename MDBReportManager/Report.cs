/*
 * Builds, edits, previews and saves DevExpress reports over one MDB class, with an optional linked
 * table and optional document subreports. The public entry points first load the saved report
 * record and subreport list into the shared Context. CreateReportQuery then composes the SQL and
 * fills a DataSet with a "_master" table, an optional "_detailLink" table and an optional
 * "_detailDoc" table, each detail joined to the master by a relation. The report is then either
 * generated from the Context columns (CreateReportSheet followed by FillTemplateLayout) or loaded
 * from the layout text kept in Context, and shown in the designer or in preview. Inside the
 * designer the open and save commands are replaced, so saving serializes the layout into Context
 * and SaveReport writes the report record, its bound columns and its $$SubReports rows.
 * CreateReportQuery has to run before a layout is built or loaded, because bands and bindings
 * refer to its adapter, tables and relation names.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;

using System.ComponentModel.Design;

using MDBDatabase;

namespace MDBReportManager
{
	/// <summary>
	/// Each instance keeps the current report, its DataSet and adapters, its queries and the report
	/// ID across the calls of one create, edit or run session.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Report
	{
		/// <summary>
		/// Static, so these are shared by every Report instance; each constructor call replaces
		/// them for all instances.
		/// </summary>
		static private MDBApplication _App;
		static private Context _Context;
		private  XmlLocalizer _Localizer;

		/// <summary>
		/// Current report object; replaced by CreateReportSheet when a layout is generated and by
		/// the FromStream loaders when a stored layout is used.
		/// </summary>
		private DevExpress.XtraReports.UI.XtraReport _Report;
		/// <summary>
		/// Created anew by each CreateReportQuery; holds "_master", then "_detailLink" when a link
		/// is named, then "_detailDoc" when subreports exist, in that order, which later code
		/// relies on when it indexes tables and relations by position.
		/// </summary>
		private DataSet _DataSet;
		/// <summary>
		/// The master adapter is handed to the report as its DataAdapter, while the two detail
		/// adapters are only used to fill their tables.
		/// </summary>
		private OleDbDataAdapter _daMaster;
		private OleDbDataAdapter _daDetailLink;
		private OleDbDataAdapter _daDetailDoc;
		/// <summary>
		/// Document select without its join to the master query; CreateReportQuery appends the join
		/// to form DetailQueryDoc.
		/// </summary>
		private string       _ReportQuery;
		/// <summary>
		/// Full master SQL including its ORDER BY; in design mode it also carries "top 10".
		/// </summary>
		private string       _MasterQuery;
		private string       _DetailQueryLink;
		private string       _DetailQueryDoc;
		public string MasterQuery
		{
		    get { return _MasterQuery; }
		}
		public string DetailQueryLink
		{
		    get { return _DetailQueryLink; }
		}
		public string DetailQueryDoc
		{
		    get { return _DetailQueryDoc; }
		}
		public DevExpress.XtraReports.UI.XtraReport XtraReport
		{
		    get { return _Report; }
		}

		/// <summary>
		/// Decimal digits used for double columns whose stored length is 0.
		/// </summary>
		private int  _Precision = 2;
		/// <summary>
		/// -1 means the report has no stored record yet; SaveReport then creates one and stores its
		/// new ID here.
		/// </summary>
		private int  _ReportId = -1;
		/// <summary>
		/// While true, the designer marks the report Changed as soon as it opens, so it counts as
		/// unsaved.
		/// </summary>
		private bool _IsNewReport = true;

		/// <summary>
		/// Only stores the collaborators; nothing is read or built until one of the entry points
		/// runs.
		/// </summary>
		public Report (	MDBApplication a_App, Context a_Context, XmlLocalizer a_Localizer)
		{
			_App = a_App;
			_Context = a_Context;
			_Localizer = a_Localizer;
		}

		/// <summary>
		/// Sets _IsNewReport to true even for a stored report, because the layout shown is
		/// regenerated rather than loaded. Reads the record and subreports into Context so the
		/// wizard pages start from the saved settings.
		/// </summary>
		public void OpenForEdit (int a_ReportId)
		{
			_ReportId = a_ReportId;
			_IsNewReport = true;

			ReadReportRecord();
			ReadSubreport();

            WizardSheet wizard = new WizardSheet (_App, _Context, _Localizer);
            wizard.Pages.Add(new SelectClassPage());
            wizard.Pages.Add(new SelectLinkPage()); 
            wizard.Pages.Add(new AddDocPage()); 

            // The title comes from localized message 602, while Create uses 601.
            wizard.Text = _Localizer.GetMsg(602);
            DialogResult rslt = wizard.ShowDialog();

            // Any result other than Cancel continues: the query is rebuilt in design mode (top 10
            // master rows), a new layout is generated from the wizard's column choices, and the
            // designer opens on it, so any stored layout is not used here.
            if (rslt != DialogResult.Cancel)
            {
                CreateReportQuery(false);
                CreateReport();
                ShowReport(false);
            }
        }

		/// <summary>
		/// Opens a stored report in the designer with its saved layout when it has one;
		/// _IsNewReport is false so the loaded layout opens unchanged.
		/// </summary>
		public void Recreate (int a_ReportId)
		{
			_ReportId = a_ReportId;
			_IsNewReport = false;

			ReadReportRecord();
			ReadSubreport();
			// Built in design mode before the layout check because the stored-layout path binds to
			// _daMaster and _DataSet right away.
			CreateReportQuery (false);
			// An empty layout text sends the report through OpenForEdit, which reads the record
			// again, shows the wizard and regenerates the layout.
			if (_Context._StreamedReport == "")
				OpenForEdit (a_ReportId);
			else
				EditReportFromStream();
		}

		/// <summary>
		/// Runs a report for output: the query is built in read-only mode, so master rows are not
		/// limited and only the link's from-columns are added as hidden columns. With a_bView false
		/// the report is built but not shown, and the caller can reach it through the XtraReport
		/// property.
		/// </summary>
		public void RunReport (int a_ReportId, bool a_bView)
		{
			_ReportId = a_ReportId;

			ReadReportRecord();
			ReadSubreport();
			CreateReportQuery (true);
			if (_Context._StreamedReport == "")
				CreateReport();
			else
				CreateReportFromStream();
			if (a_bView)
				ShowReport(true);
		}
		
		// from stream report
		public void EditReportFromStream()
        {				
            using(System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(new System.IO.MemoryStream()))
            {
              
				// The writer buffers, so the Flush is needed before the stream holds all the text;
				// the Position reset rewinds it, since writing leaves it at the end and FromStream
				// would read nothing. Disposing the writer at the end of the using block also
				// closes the memory stream, after the report has been loaded from it.
				streamWriter.Write(_Context._StreamedReport);
				streamWriter.Flush();
				streamWriter.BaseStream.Position = 0;
				_Report = DevExpress.XtraReports.UI.XtraReport.FromStream(streamWriter.BaseStream, true);
			}

            _Report.DataAdapter = _daMaster;
			_Report.DataSource  = _DataSet;
            
			// Hooked before the designer is shown so OnDesignerLoaded can install the database
			// save commands when the designer starts.
			_Report.DesignerLoaded += new DevExpress.XtraReports.UserDesigner.DesignerLoadedEventHandler(OnDesignerLoaded);
            _Report.ShowDesignerDialog();
        }

        // from stream report
        public void CreateReportFromStream()
        {				
            using(System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(new System.IO.MemoryStream()))
            {
				streamWriter.Write(_Context._StreamedReport);
				streamWriter.Flush();
				streamWriter.BaseStream.Position = 0;
				_Report = DevExpress.XtraReports.UI.XtraReport.FromStream(streamWriter.BaseStream, true);
			}

			_Report.DataAdapter = _daMaster;
            _Report.DataSource  = _DataSet;          
        }
		
		/// <summary>
		/// Starts a report from scratch: Context is reset, -1 makes the first save create a record,
		/// and the wizard collects class, link and documents before the layout is generated and
		/// opened in the designer.
		/// </summary>
		public void Create ()
		{
			_Context.Initialize();
			_ReportId = -1;
			_IsNewReport = true;

            WizardSheet wizard = new WizardSheet (_App, _Context, _Localizer);
            wizard.Pages.Add (new SelectClassPage());
			wizard.Pages.Add (new SelectLinkPage());
			wizard.Pages.Add (new AddDocPage());

            wizard.Text = _Localizer.GetMsg(601);
			DialogResult rslt = wizard.ShowDialog();

			if (rslt != DialogResult.Cancel)
            {
                CreateReportQuery(false);
                CreateReport();
                ShowReport(false);
            }
		}
		
		#region Template Creation/Managing Methods
        /// <summary>
        /// Expects _Report and Context to hold the current design: the bound columns are extracted
        /// from the report controls, then a new record is created when _ReportId is -1, otherwise
        /// the existing record is overwritten, and finally the subreport rows are replaced.
        /// </summary>
        private void SaveReport ()
        {
            MDBReport report = null;
            // Each single quote in the description is doubled before it is stored.
            string desc = _Context._Description.Replace("'", "''");
            MDBCollection<MDBColumn> classColumns = new MDBCollection<MDBColumn>();
            MDBCollection<MDBColumn> linkColumns = new MDBCollection<MDBColumn>();
            List<string> mainFieldList = new List<string>();
			List<string> linkFieldList = new List<string>();

			// The lists are filled only with columns some control is bound to, so unbound Context
			// columns are not stored with the report.
			ExtractFieldForSave(_Report.Bands, ref mainFieldList, ref linkFieldList, ref classColumns, ref linkColumns);

			if (_ReportId == -1)
			{
				MDBLink link = null;
                // An empty link name leaves the new report without a link.
                if (!string.IsNullOrEmpty(_Context._LinkName))
                    link = _App.Links[_Context._LinkName];
					
				report = MDBReport.CreateReport (_App, _App.Classes[_Context._ClassCode], classColumns, link, linkColumns, _Context._ProjectName, desc, _Context._StreamedReport, _Context._Layout, 0);
			}
			else
			{
				report = _App.Reports[_ReportId];
                report.Name = _Context._ProjectName;
				report.Description = desc;
				report.Class = _App.Classes[_Context._ClassCode];
				report.Columns = classColumns;
				report.Layout = _Context._Layout;
				report.PrintOrientation = 0;

				// With an empty link name the record keeps the link it had, while its link columns
				// are still replaced by the extracted ones.
				if (!string.IsNullOrEmpty(_Context._LinkName))
					report.Link = _App.Links[_Context._LinkName];
				report.LinkColumns = linkColumns;
				report.Report = _Context._StreamedReport;
				report.Update();
			}

			// Keeping the new ID makes later saves update this record and gives SaveSubreport the
			// parent ID.
			if (_ReportId == -1)
				_ReportId = report.ID;

			// save subreport ..... (none left deletes the stored ones)
			SaveSubreport();
        }

        /// <summary>
        /// Resolves the class columns and, when the class has a link under Context's link name, the
        /// columns of the link's target table; without a link the target columns stay null. Every
        /// band is then searched for bound controls.
        /// </summary>
        private void ExtractFieldForSave(DevExpress.XtraReports.UI.BandCollection bands, ref List<string> mainFieldList, ref List<string> linkFieldList
			, ref MDBCollection<MDBColumn> classColumns, ref MDBCollection<MDBColumn> linkColumns)
        {
			MDBClass mdbclass = _App.Classes[_Context._ClassCode];
			MDBColumns mdbclassColumns = mdbclass.Columns;
			MDBColumns mdblinkColumns = null;
			MDBLink link = mdbclass.Links[_Context._LinkName];
			if (link != null)
				mdblinkColumns = link.ToTable.Columns;

			foreach (DevExpress.XtraReports.UI.Band band in bands)
			{
                FindControls(band.Controls, ref mdbclassColumns, ref mdblinkColumns, ref mainFieldList
					, ref linkFieldList, ref classColumns, ref linkColumns);
			}
		}

		/// <summary>
		/// Depth-first: a control's children are visited before the control itself. For each
		/// control with bindings only the first binding is read; the last segment of its data
		/// member carries a one-letter prefix, 'm' for master and 't' for link columns, and any
		/// other prefix is ignored. Names already seen are skipped, and names not found among the
		/// table columns are remembered but not stored.
		/// </summary>
		private void FindControls (DevExpress.XtraReports.UI.XRControlCollection aControls
			, ref MDBColumns mdbclassColumns, ref MDBColumns mdblinkColumns, ref List<string> mainFieldList
			, ref List<string> linkFieldList, ref MDBCollection<MDBColumn> classColumns, ref MDBCollection<MDBColumn> linkColumns)
		{
			foreach (DevExpress.XtraReports.UI.XRControl ctrl in aControls)
			{
                if (ctrl.Controls.Count > 0)
                {
                    FindControls(ctrl.Controls, ref mdbclassColumns, ref mdblinkColumns, ref mainFieldList
						, ref linkFieldList, ref classColumns, ref linkColumns);
                }

				if (ctrl.DataBindings.Count == 0)
					continue;

				DevExpress.XtraReports.UI.XRBinding binding = ctrl.DataBindings[0];
				string field = binding.DataMember;
				// LastIndexOf gives -1 when there is no dot, so the whole member is kept. Example:
				// "_master. DetailsLink (_detailLink).tCode" becomes "tCode", prefix 't', field
				// "Code"; "_master. DetailsDoc (_detailDoc).path" gives prefix 'p' and matches no
				// case.
				field = field.Substring(field.LastIndexOf('.') + 1);

				char ctrlType = field[0];
				field = field.Substring(1);

				MDBColumn column = null;

				switch (ctrlType)
				{
				case 'm':
					if (mainFieldList.IndexOf(field) != -1)
						break;
					mainFieldList.Add(field);
					column = mdbclassColumns[field];
					if (column != null)
						classColumns.Add(column);
					break;
				case 't':
					if (linkFieldList.IndexOf(field) != -1)
						break;
					linkFieldList.Add(field);
					column = mdblinkColumns[field];
					if (column != null)
						linkColumns.Add(column);
					break;
				}
			}
		}

		/// <summary>
		/// Replaces the subreport rows of the current report: the stored rows under this parent are
		/// deleted when any exist, then one row per Context item is written. Needs _ReportId to be
		/// set, which SaveReport ensures before calling.
		/// </summary>
		private void SaveSubreport()
		{
			MDBTable table = _App.Tables["$$SubReports"];
			MDBTableDataProvider provider = table.DataProvider;
			provider.Filter = string.Format("PARENT_ID = {0}", _ReportId);
			provider.Load();
			MDBTableRows rows = provider.Rows;

			if (rows.Count > 0)
            {
                provider.Delete(string.Format("PARENT_ID = {0}", _ReportId));
            }

			// The filter is cleared before adding rows; the new rows come from the loaded row
			// collection's NewRow.
			provider.Filter = "";
			
			foreach (MDBRMSubreportItem item in _Context._Subreport)
			{
				MDBTableRow row = rows.NewRow();
				row["parent_id"] = _ReportId;
				row["category_id"] = item._CategoryId;
				row["type_id"] = item._TypeId;
				row["sizetype"] = item._SizeType;
				// The number column is written as 0 for each row.
				row["number"] = 0;
				row.Update();
			}
		}

		/// <summary>
		/// Gives a font size at which all used columns fit the printable width, treating each
		/// character as one font-size unit wide, capped at the report font size. Example: width 600
		/// and 120 characters give 5; 40 characters give 15, capped to 9.75 for a 9.75 font. With 0
		/// characters the float division gives positive infinity, which the cap turns into the
		/// report font size.
		/// </summary>
		private float getFontSize(ref List<MDBRMColumn> columns)
		{
			float total = getCharsInReport(ref columns);
			float f = (_Report.PageWidth - _Report.Margins.Left - _Report.Margins.Right) / total;
			if (f > _Report.Font.Size)
				f = _Report.Font.Size;
			return f;
		}
		
		/// <summary>
		/// Counts characters across used columns: each column counts the largest of label length,
		/// custom label length and column length, capped at 50, and lookup columns always count 50.
		/// Example: label 4, custom label 13 and length 30 count 30; a length of 80 counts 50.
		/// </summary>
		private float getCharsInReport(ref List<MDBRMColumn> columns)
		{
			float Total = 0;
			foreach (MDBRMColumn column in columns)
			{
				if (!column._IsUsed)
					continue;
				float aux = Math.Max(Math.Max(column._Label.Length, column._CustomLabel.Length), column._Length);
				if (column._IsLookup || aux > 50)
					// max 50 character for fk columns
					aux = 50;
				Total += aux;
			}
			return Total;
		}

		/// <summary>
		/// Finds the DetailReportBand with the given name by comparing its runtime type name, and
		/// returns its inner DetailBand; null when no such band exists, as for "Link" when
		/// CreateReportSheet made no link band.
		/// </summary>
		private DevExpress.XtraReports.UI.DetailBand getDetailBand(string detailBandName)
		{
			foreach (DevExpress.XtraReports.UI.Band band in _Report.Bands)
			{
				if (band.GetType().Name == "DetailReportBand")
				{
					DevExpress.XtraReports.UI.DetailReportBand drb = (DevExpress.XtraReports.UI.DetailReportBand) band;
					if (drb.Name == detailBandName)
						return (DevExpress.XtraReports.UI.DetailBand) drb.Bands.GetBandByType(typeof(DevExpress.XtraReports.UI.DetailBand));
				}
				
			}

			return null;
		}

		/// <summary>
		/// Same search as getDetailBand, returning the named band's report header instead.
		/// </summary>
		private DevExpress.XtraReports.UI.ReportHeaderBand getDetailReportHeaderBand(string detailBandName)
		{
			foreach (DevExpress.XtraReports.UI.Band band in _Report.Bands)
			{
				if (band.GetType().Name == "DetailReportBand")
				{
					DevExpress.XtraReports.UI.DetailReportBand drb = (DevExpress.XtraReports.UI.DetailReportBand) band;
					if (drb.Name == detailBandName)
						return (DevExpress.XtraReports.UI.ReportHeaderBand) drb.Bands.GetBandByType(typeof(DevExpress.XtraReports.UI.ReportHeaderBand));
				}
				
			}

			return null;
		}

		/// <summary>
		/// Fills the bands that CreateReportSheet made, so it must run after it. Master fields go
		/// one per row as a bold label plus a bound value; link columns go into a centred grid with
		/// titles in the link band's header and values in its detail; documents get one picture
		/// box. Only columns with _IsUsed set are placed.
		/// </summary>
		private void FillTemplateLayout()
		{
			int pageWidth = _Report.PageWidth - _Report.Margins.Left - _Report.Margins.Right;
			DevExpress.XtraReports.UI.PageHeaderBand pageHeaderBand = (DevExpress.XtraReports.UI.PageHeaderBand) _Report.Bands.GetBandByType(typeof(DevExpress.XtraReports.UI.PageHeaderBand));
			DevExpress.XtraReports.UI.DetailBand masterBand = (DevExpress.XtraReports.UI.DetailBand) _Report.Bands.GetBandByType(typeof(DevExpress.XtraReports.UI.DetailBand));
			DevExpress.XtraReports.UI.DetailBand detailBandLink = getDetailBand("Link");
			DevExpress.XtraReports.UI.DetailBand detailBandDoc = getDetailBand("Document");

			// find the longest label
			int maxChars = 0;
			// The longest used label sets the label column width at 10 units per character.
			foreach (MDBRMColumn column in _Context._ClassColumns)
			{
				if (!column._IsUsed)
					continue;
				int num = 0;
				if (column._CustomLabel.Length != 0)
					num = column._CustomLabel.Length;
				else
					num = column._Label.Length;
				
				maxChars = Math.Max(maxChars, num);
			}
			
			// build the bounds
			System.Drawing.Rectangle labelBounds = new System.Drawing.Rectangle (0, 10, maxChars * 10, 20);
			// Example: 12 characters give a 120-wide label column, and with a printable width of
			// 650 the value starts at 120 and is 650 - 120 - 120 = 410 wide.
			System.Drawing.Rectangle valueBounds = new System.Drawing.Rectangle (maxChars * 10, 10, pageWidth - labelBounds.Width - 10 - 10 - 100, 20);

			System.Drawing.Font font = new System.Drawing.Font(_Report.Font, System.Drawing.FontStyle.Bold);
			foreach (MDBRMColumn column in _Context._ClassColumns)
			{
				if (!column._IsUsed)
					continue;

				string str = (column._CustomLabel.Length != 0) ? column._CustomLabel : column._Label;

				// create label
				DevExpress.XtraReports.UI.XRLabel lbl = new DevExpress.XtraReports.UI.XRLabel();
				lbl.Font = font;
				lbl.Text = str;
				lbl.Bounds = labelBounds;
				lbl.Borders = DevExpress.XtraPrinting.BorderSide.None;
				lbl.CanGrow = false;
				lbl.CanShrink = false;
                masterBand.Controls.Add(lbl);

				// create value
				string format = "";
				// Doubles get a fixed-point format with the column length as digits: length 3
				// gives "{0:f3}", length 0 falls back to _Precision and gives "{0:f2}"; the
				// doubled braces in the pattern produce literal braces.
				if (column._DataType == MDBDatabase.EColumnDataType.DT_DOUBLE)
                {
					int digit = column._Length;
					if (digit == 0)
						digit = _Precision;
					format = string.Format("{{0:f{0}}}", digit);
				}

				DevExpress.XtraReports.UI.XRLabel value = new DevExpress.XtraReports.UI.XRLabel();
				value.Font = _Report.Font;
				value.Name = column._ColumnName.ToLower();
				// The data member is the column's DS name, such as "mName", which is the alias
				// CreateReportQuery gives that column in the master select.
				value.DataBindings.Add ("Text", _DataSet, column._DSName, format);
				value.Bounds = valueBounds;
				value.Borders = DevExpress.XtraPrinting.BorderSide.None;
				value.BorderColor = System.Drawing.Color.LightGray;
				value.CanShrink = false;
				value.CanGrow = false;
				masterBand.Controls.Add(value);

				// Each field takes a 20-unit row, starting at 10.
				labelBounds.Y += 20;
				valueBounds.Y += 20;
			}
			
			if (detailBandLink != null)
			{
				bool firstLinkColumn = true;

				// detail link

				// adjust font size if columns are too wide
				float total = getCharsInReport(ref _Context._LinkColumns);
				// Both the width total and the font size come from the same character count, so
				// total * size is the grid width.
				float size = getFontSize(ref _Context._LinkColumns);

				// add font style bold for the title of detail
				System.Drawing.Font labelfont = new System.Drawing.Font(_Report.Font.FontFamily, size, System.Drawing.FontStyle.Bold);
				System.Drawing.Font valuefont = new System.Drawing.Font(_Report.Font.FontFamily, size);

				// Centres the grid: with a printable width of 600, 40 characters and size 9.75 the
				// grid is 390 wide and starts at 105. Labels sit at 20, below the link title;
				// values start at the top of the detail band.
				labelBounds = new System.Drawing.Rectangle ((int)((pageWidth - total*size)/2), 20, 0, 20);
				valueBounds = new System.Drawing.Rectangle ((int)((pageWidth - total*size)/2), 00, 0, 20);

				DevExpress.XtraReports.UI.ReportHeaderBand reportHeaderBand = getDetailReportHeaderBand("Link");

				foreach (MDBRMColumn column in _Context._LinkColumns)
				{
					if (!column._IsUsed)
						continue;
					// Same per-column character count as getCharsInReport, so the column widths
					// add up to total * size.
					int num = Math.Max (Math.Max(column._Label.Length , column._CustomLabel.Length), column._Length);
					if (column._IsLookup || num > 50)
						num = 50;
					labelBounds.Width = (int) (num*size);
					valueBounds.Width = (int) (num*size);

					string str = (column._CustomLabel.Length != 0) ? column._CustomLabel : column._Label;

					// create label
					DevExpress.XtraReports.UI.XRLabel lbl = new DevExpress.XtraReports.UI.XRLabel();
					lbl.Font = labelfont;
					lbl.Text = str;
					lbl.Bounds = labelBounds;
					// Only the first column gets a left border; each cell supplies its own right
					// border, so adjacent cells form a closed grid without doubled lines.
					if (firstLinkColumn)
						lbl.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
					else
						lbl.Borders = DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
					lbl.BorderColor = System.Drawing.Color.Black;
					lbl.CanGrow = false;
					lbl.CanShrink = false;
					reportHeaderBand.Controls.Add(lbl);

					// create value
					string format = "";
					if (column._DataType == MDBDatabase.EColumnDataType.DT_DOUBLE)
					{
						int digit = column._Length;
						if (digit == 0)
							digit = _Precision;
						format = string.Format("{{0:f{0}}}", digit);
					}

					DevExpress.XtraReports.UI.XRLabel value = new DevExpress.XtraReports.UI.XRLabel();
					value.Font = valuefont;
					value.Name = column._ColumnName.ToLower();
					value.Bounds = valueBounds;
					if (firstLinkColumn)
						value.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
					else
						value.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
					value.BorderColor = System.Drawing.Color.Black;
					value.CanShrink = false;
					value.CanGrow = false;
					// The path is the master table name, a dot and the relation name with its
					// leading space, exactly as CreateReportQuery adds it; the two must stay
					// identical or the binding resolves to nothing.
					value.DataBindings.Add ("Text", _DataSet, "_master. DetailsLink (_detailLink)." + column._DSName, format);
					detailBandLink.Controls.Add(value);

					// Both rectangles move right by the column width, keeping header and value
					// cells aligned.
					labelBounds.X += labelBounds.Width;
					valueBounds.X += valueBounds.Width;
					firstLinkColumn = false;
				}
			}

			if (detailBandDoc != null)
			{
				System.Drawing.Rectangle imageBounds;

				// A 90 by 90 box centred on the printable width.
				imageBounds = new System.Drawing.Rectangle ((pageWidth - 90) / 2, 5, 90, 90);
  
                //insert the image in the picturebox
                DevExpress.XtraReports.UI.XRPictureBox pbox = new DevExpress.XtraReports.UI.XRPictureBox();
				pbox.Bounds = imageBounds;
				// Binds the image location to the "path" column of the document relation, built
				// from original path and name in the document query.
				pbox.DataBindings.Add("ImageUrl", _DataSet, "_master. DetailsDoc (_detailDoc).path");
                detailBandDoc.Controls.Add(pbox);
			}
		}
		
		/// <summary>
		/// Builds the empty report structure: report header with the project name as title, an
		/// empty page header, a bottom margin with date and page number, the master detail band
		/// with a separator line, the optional "Link" and "Document" detail report bands, and a
		/// report footer line. It binds the report to _daMaster and _DataSet, so CreateReportQuery
		/// must already have run.
		/// </summary>
		private void CreateReportSheet()
		{
			// create the report
			_Report = new DevExpress.XtraReports.UI.XtraReport();
			_Report.Font = new System.Drawing.Font ("Arial", 9.75F);
			_Report.PaperKind = System.Drawing.Printing.PaperKind.A4;
			_Report.DataAdapter = _daMaster;
			_Report.DataSource  = _DataSet;
			_Report.DesignerLoaded += new DevExpress.XtraReports.UserDesigner.DesignerLoadedEventHandler(OnDesignerLoaded);

			// Printable width, used for every full-width element.
			int pageWidth = _Report.PageWidth - _Report.Margins.Left - _Report.Margins.Right;

			// add a band header with title
			DevExpress.XtraReports.UI.ReportHeaderBand reportHeaderBand = new DevExpress.XtraReports.UI.ReportHeaderBand();
			reportHeaderBand.Height = 50;
			_Report.Bands.Add (reportHeaderBand);
			
			DevExpress.XtraReports.UI.XRLabel reportTitle = new DevExpress.XtraReports.UI.XRLabel();
			reportTitle.Text = _Context._ProjectName;
			reportTitle.Font = new System.Drawing.Font (_Report.Font.FontFamily, 20F);
			reportTitle.Bounds = new System.Drawing.Rectangle (0, 0, pageWidth, 30);
			reportTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
			reportHeaderBand.Controls.Add(reportTitle);

			// create the page header
			DevExpress.XtraReports.UI.PageHeaderBand pageHeaderBand = new DevExpress.XtraReports.UI.PageHeaderBand();
			pageHeaderBand.Height = 30;
			_Report.Bands.Add (pageHeaderBand);

			// add a band footer with pagenumber
			DevExpress.XtraReports.UI.BottomMarginBand bottomMarginBand = new DevExpress.XtraReports.UI.BottomMarginBand();
			bottomMarginBand.Height = _Report.Margins.Bottom;
			_Report.Bands.Add(bottomMarginBand);

			DevExpress.XtraReports.UI.XRPageInfo pagedate = new DevExpress.XtraReports.UI.XRPageInfo();
			pagedate.Font = _Report.Font;
			pagedate.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            pagedate.PageInfo = DevExpress.XtraPrinting.PageInfo.DateTime;
            // Centred vertically in the bottom margin: a margin of 100 gives y = 35.
            pagedate.Bounds = new System.Drawing.Rectangle (0, (_Report.Margins.Bottom-30)/2, 180, 30);
			bottomMarginBand.Controls.Add(pagedate);

			DevExpress.XtraReports.UI.XRPageInfo pageNumber = new DevExpress.XtraReports.UI.XRPageInfo();
			pageNumber.Font = _Report.Font;
			pageNumber.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
			pageNumber.PageInfo = DevExpress.XtraPrinting.PageInfo.NumberOfTotal;
			pageNumber.Bounds = new System.Drawing.Rectangle ((pageWidth-60)/2, (_Report.Margins.Bottom-30)/2, 60, 30);
			bottomMarginBand.Controls.Add(pageNumber);

			// add the master band
			DevExpress.XtraReports.UI.DetailBand masterBand = new DevExpress.XtraReports.UI.DetailBand();
			masterBand.Height = 30;
			_Report.Bands.Add (masterBand);
    
			DevExpress.XtraReports.UI.XRLine line2 = new DevExpress.XtraReports.UI.XRLine();
			line2.Bounds = new System.Drawing.Rectangle (1, 5, pageWidth - 2, 1);
			masterBand.Controls.Add(line2);

			// create detail for links
			if (_Context._LinkColumns.Count != 0)
			{
				DevExpress.XtraReports.UI.DetailReportBand linkbandBase = new DevExpress.XtraReports.UI.DetailReportBand();
				linkbandBase.Name = "Link";
				linkbandBase.Height = 70;
				// The nested band is skipped for master rows that have no linked rows.
				linkbandBase.PrintOnEmptyDataSource = false;
				linkbandBase.DataSource = _DataSet;
				// Gives "_master. DetailsLink (_detailLink)", since DataTable.ToString returns the
				// table name and DataRelation.ToString returns the relation name.
				linkbandBase.DataMember = _DataSet.Tables[0].ToString() + "." + _DataSet.Relations[0].ToString();
				_Report.Bands.Add(linkbandBase);

				DevExpress.XtraReports.UI.ReportHeaderBand headerLinkBand = new DevExpress.XtraReports.UI.ReportHeaderBand();
				headerLinkBand.Height = 40;
				linkbandBase.Bands.Add(headerLinkBand);

				DevExpress.XtraReports.UI.XRLabel reportLinkTitle = new DevExpress.XtraReports.UI.XRLabel();
				reportLinkTitle.Text = _Context._LinkName;
				reportLinkTitle.Font = new System.Drawing.Font (_Report.Font.FontFamily, 12F);
				reportLinkTitle.Bounds = new System.Drawing.Rectangle (0, 0, pageWidth, 20);
				reportLinkTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
				headerLinkBand.Controls.Add(reportLinkTitle);

				DevExpress.XtraReports.UI.DetailBand linkBand = new DevExpress.XtraReports.UI.DetailBand();
				linkBand.Height = 20;
				linkbandBase.Bands.Add (linkBand);
			}

			if (_Context._Subreport.Count != 0)
			{
				DevExpress.XtraReports.UI.DetailReportBand docbandBase = new DevExpress.XtraReports.UI.DetailReportBand();
				docbandBase.Name = "Document";
				docbandBase.Height = 95;
				docbandBase.PrintOnEmptyDataSource = false;
				docbandBase.DataSource = _DataSet;
				// The relation index relies on CreateReportQuery adding the link relation before
				// the document relation; without link columns the document relation is the first.
				if (_Context._LinkColumns.Count == 0)
					docbandBase.DataMember = _DataSet.Tables[0].ToString() + "." + _DataSet.Relations[0].ToString();
				else
					docbandBase.DataMember = _DataSet.Tables[0].ToString() + "." + _DataSet.Relations[1].ToString();
				_Report.Bands.Add(docbandBase);

				DevExpress.XtraReports.UI.DetailBand docBand = new DevExpress.XtraReports.UI.DetailBand();
				docBand.Height = 95;
				docbandBase.Bands.Add (docBand);
			}

			// create the report footer
			DevExpress.XtraReports.UI.ReportFooterBand reportFooterBand = new DevExpress.XtraReports.UI.ReportFooterBand();
			reportFooterBand.Height = 10;
			_Report.Bands.Add (reportFooterBand);

            DevExpress.XtraReports.UI.XRLine line3 = new DevExpress.XtraReports.UI.XRLine();
            line3.Bounds = new System.Drawing.Rectangle(1, 5, pageWidth - 2, 1);
            reportFooterBand.Controls.Add(line3);
        }

		/// <summary>
		/// Order matters: FillTemplateLayout looks up the bands CreateReportSheet creates.
		/// </summary>
		private void CreateReport()
		{
			CreateReportSheet();
			FillTemplateLayout();
		}

		/// <summary>
		/// True opens a print preview, false opens the end-user designer.
		/// </summary>
		private void ShowReport(bool a_IsPreview)
		{
			if (a_IsPreview)
				_Report.ShowPreviewDialog();
			else
				_Report.ShowDesignerDialog();
		}
		#endregion

		#region Query Building
		/// <summary>
		/// Merges the given table columns into Context's class columns, skipping memo columns. A
		/// column already in Context is added to orders when it is a key; a column not yet there is
		/// appended as an unused entry with DS name "m" plus its name, so the query selects it
		/// while the generated layout does not show it. The inner scan stops at the first memo
		/// entry in Context and treats the column as already present.
		/// </summary>
		private void AddClassColumn (MDBColumns keys, ref MDBColumns columns, ref MDBColumns orders)
		{
            foreach (MDBColumn column in columns)
			{
                if (column.DataType == EColumnDataType.DT_MEMO)
                    continue;
                bool found = false;
                foreach (MDBRMColumn rmcolumn in _Context._ClassColumns)
                {
                    if (rmcolumn._DataType == EColumnDataType.DT_MEMO)
                    {
                        found = true;
                        break;
                    }

					if (rmcolumn._ColumnName != column.Name)
						continue;

					foreach (MDBColumn k in keys)
					{
						if (k.Name != column.Name)
							continue;
						orders.Add (column);
					}

                    found = true;
                    break;
                }

                if (found)
					continue;

                MDBRMColumn c = new MDBRMColumn();
				c._ColumnName = column.Name;
				c._Name = column.Name;
				c._DSName = string.Format ("m{0}", c._Name);
				c._IsUsed = false;
				c._IsLink = false;
				_Context._ClassColumns.Add (c);
			}
		}

		/// <summary>
		/// Same merge for link columns with "t" prefixes and _IsLink set, but memo table columns
		/// are not skipped, and new key columns are also added to orders. Afterwards every key
		/// missing from orders is appended, so the detail rows are ordered by the whole key: keys A
		/// and B with only A found give orders A, B.
		/// </summary>
		private void AddLinkColumn (MDBColumns keys, ref MDBColumns columns, ref MDBColumns orders)
		{
            foreach (MDBColumn column in columns)
			{
                bool found = false;
                foreach (MDBRMColumn rmcolumn in _Context._LinkColumns)
                {
                    if (rmcolumn._DataType == EColumnDataType.DT_MEMO)
                    {
                        found = true;
                        break;
                    }

					if (rmcolumn._ColumnName != column.Name)
						continue;

					if (keys[column.Name] != null)
					{
						orders.Add (column);
					}

                    found = true;
                    break;
                }

                if (found)
					continue;

				if (keys[column.Name] != null)
				{
					orders.Add (column);
				}

                MDBRMColumn c = new MDBRMColumn();
				c._ColumnName = column.Name;
				c._Name = column.Name;
				c._DSName = string.Format ("t{0}", c._Name);
				c._IsUsed = false;
				c._IsLink = true;
				_Context._LinkColumns.Add (c);
			}

			foreach (MDBColumn column in keys)
			{
				if (orders[column.Name] == null)
				{
					orders.Add (column);
				}
			}
		}
		
		/// <summary>
		/// Composes and runs the SQL behind the report. isReadOnly true is used for running: all
		/// master rows are fetched and only the link's from-columns are merged in. False is used
		/// for design: "top 10" limits the master rows and every class column is merged in. The
		/// method fills _master, then the link detail and its relation when Context names a link,
		/// then the document detail and its relation when subreports exist.
		/// </summary>
		private void CreateReportQuery (bool isReadOnly)
		{
			OleDbConnection con = new OleDbConnection(_App.ConnectionString);
			MDBClass mdbclass = _App.Classes[_Context._ClassCode];
			MDBLink mdblink = _App.Links[_Context._LinkName];
			MDBColumns columns = mdbclass.Columns;
			MDBColumns keys = mdbclass.KeyColumns;
			MDBColumns orders = new MDBColumns();
			string top = "";

			if (isReadOnly)
			{
				//only if report template used
				if (mdblink != null)
				{
					MDBColumns fromColumns = mdblink.FromColumns;
					AddClassColumn(keys, ref fromColumns, ref orders);
				}
			}
			else
            {
                top = "top 10 ";
                AddClassColumn(keys, ref columns, ref orders);
            }

			// Must come after the merge and before the select is composed, because the loops below
			// read the lookup, type and length it sets on each column.
			InitMDBColumns();

			// create query main class
			string select = string.Format("'{0}!'", mdbclass.Table.Name);

			foreach (MDBColumn k in keys)
			{
				if (_App.TypeProvider == EDbProvider.MDB_ACCESS)
                    select += string.Format("+ CStr(m.[{0}])", k.Name);
                else if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
                    select += string.Format("+ CAST(m.[{0}] as nvarchar(max))", k.Name);
            }
				
			select += " as mdbkey ";
		
			string from;
			from = string.Format("[{0}] as m \n", mdbclass.Table.Name);

			// compose the query columns

			int count = _Context._ClassColumns.Count;

			// The select already holds mdbkey, so every column is preceded by a comma.
			for(int i=0; i<count; i++)
			{
				if (select.Length > 0)
					select += ",\n";
				// A lookup column yields two outputs: its raw code as "m<name>_cod", which the
				// link join and relation use, and the description from a correlated subquery as
				// "m<name>".
				if (_Context._ClassColumns[i]._IsLookup)
				{
					select += string.Format("m.[{0}] as [m{0}_cod],\n", _Context._ClassColumns[i]._Name);
					
					// The lookup query is lowercased and its description, code and disabled-fields
					// columns are aliased d, c and ds; when "as descrizione" is absent, every
					// "descrizione" gets " as d" appended.
					string str = _Context._ClassColumns[i]._Lookup;
					str = str.ToLower();
					if (str.LastIndexOf("as descrizione") > -1)
						str = str.Replace("as descrizione", "as d");
					else
						str = str.Replace("descrizione", "descrizione as d");
					str = str.Replace("as codice", "as c");
					str = str.Replace("as disabled_fields", "as ds");

					if (_App.TypeProvider == EDbProvider.MDB_ACCESS)
					{
						// For Access the last where clause moves out of the inner query into the
						// outer one, and the inner select gains "<table>.*" so those conditions
						// still find their columns. Example: "select id as c, name as d from tab
						// where x = 1" becomes inner "select id as c, name as d, tab.* from tab"
						// with outer "and ( x = 1)", giving "(select top 1 d from (...) l3 where c
						// = m.[Code] and ( x = 1)) as mCode". Every " from" is replaced.
						int num = str.LastIndexOf("where");
						string and = "";
						if (num > -1)
						{
							and = "and (" + str.Substring(num+5) +")";
							str = str.Remove(num);
							str = str.Trim();
							string aux = string.Format(", {0}.* from", str.Substring(str.LastIndexOf("from ") + 5));
							str = str.Replace(" from", aux);
						}

						select += string.Format("(select top 1 d from ({0}) l{1} where c = m.[{2}] {3}) as m{2}", str, i, _Context._ClassColumns[i]._Name, and);
					}
                    else if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
                    {
                        // On SQL Server string codes are compared after converting both sides to
                        // nvarchar(4000).
                        if (_Context._ClassColumns[i]._DataType == EColumnDataType.DT_STRING)
                            select += string.Format("(select top 1 d from ({0}) l{1} where CONVERT(nvarchar(4000), m.[{2}]) = CONVERT(nvarchar(4000), c)) as m{2}", str, i, _Context._ClassColumns[i]._Name);
                        else
                            select += string.Format("(select top 1 d from ({0}) l{1} where m.[{2}] = c) as m{2}", str, i, _Context._ClassColumns[i]._Name);
                    }
				}
				else
				{
					if (_Context._ClassColumns[i]._DataType == EColumnDataType.DT_DOUBLE)
					{
						// On SQL Server a double is cast to decimal with the column length as
						// scale (0 falls back to _Precision); on Access it is selected unchanged.
						if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
						{
							// convert double datatype from SQL Server to string
							int digit = _Context._ClassColumns[i]._Length;
							if (digit == 0)
								digit = _Precision;
							select += string.Format ("CAST(m.[{0}] as decimal(38,{1})) as [m{0}] ", _Context._ClassColumns[i]._Name, digit);
						}
						else
							select += string.Format ("m.[{0}] as [m{0}] ", _Context._ClassColumns[i]._Name);
					}
					else
						select += string.Format ("m.[{0}] as [m{0}] ", _Context._ClassColumns[i]._Name);
				}
			}
				
			string where = "";

			// The filter text is inserted as the where clause as it stands.
			if (_Context._Filter.Length != 0)
			{
				where = string.Format("where {0} \n", _Context._Filter);
			}
			
			string order = "";
			
			// Without key columns the order is by position 1, which is mdbkey.
			if (orders.Count == 0)
			{
				order = "1";
			}
			else
			{
				foreach (MDBColumn id in orders)
				{
					if (order.Length > 0)
						order += ", ";
					order += id.Name;
				}
			}

			// querymaster, without ORDER BY, is the form nested in the document query and in the
			// read-only link query.
			string querymaster = string.Format ("select {0}{1} \n from {2} {3}", top, select, from, where);

			string ordermaster = string.Format("{0} order by {1}", querymaster, order);
               
            _MasterQuery = ordermaster;

            _DataSet = new DataSet();

			_daMaster = new OleDbDataAdapter(ordermaster, con);
			// Fill opens and closes the connection itself, since it is handed over closed.
			_daMaster.Fill(_DataSet, "_master");

			// A link named in Context adds a detail table joined to the master query on the link's
			// from and to columns.
			if (mdblink != null)
			{
				// one value for where (key1 = key2) and (key3 = key4)
				string join = "";

				// build the join fields
				MDBColumns fromColumns = mdblink.FromColumns;
				MDBColumns to = mdblink.ToColumns;
				
				MDBColumns linkOrders = new MDBColumns();

				MDBTable linkTable = mdblink.ToTable;

				// In both modes the link target's columns are merged into Context's link columns,
				// with the target class keys giving the detail order.
				if (isReadOnly)
				{
					columns = linkTable.Columns;
					AddLinkColumn (mdblink.ToClass.KeyColumns, ref columns, ref linkOrders);
				}
				else
				{
					columns = linkTable.Columns;
					AddLinkColumn (mdblink.ToClass.KeyColumns, ref columns, ref linkOrders);
				}

				InitMDBLinks();

				// compose the query columns
				from = string.Format("[{0}] as t \n", linkTable.Name);

				count = _Context._LinkColumns.Count;
				select = "";
				
				for(int i=0; i<count; i++)
				{
					if (select.Length > 0)
						select += ",\n";
					if (_Context._LinkColumns[i]._IsLookup)
					{
						select += string.Format("t.[{0}] as [t{0}_cod],\n", _Context._LinkColumns[i]._Name);
						
						string str = _Context._LinkColumns[i]._Lookup;
						str = str.ToLower();
						if (str.LastIndexOf("as descrizione") > -1)
							str = str.Replace("as descrizione", "as d");
						else
							str = str.Replace("descrizione", "descrizione as d");
						str = str.Replace("as codice", "as c");
						str = str.Replace("as disabled_fields", "as ds");
						if (_App.TypeProvider == EDbProvider.MDB_ACCESS)
						{
							int num = str.LastIndexOf("where");
							string and = "";
							if (num > -1)
							{
								and = "and (" + str.Substring(num+5) +")";
								str = str.Remove(num);
								str = str.Trim();
								string aux = string.Format(", {0}.* from", str.Substring(str.LastIndexOf("from ") + 5));
								str = str.Replace(" from", aux);
							}

							select += string.Format("(select top 1 d from ({0}) where c = t.[{1}] {2}) as t{1}", str, _Context._LinkColumns[i]._Name, and);
						}
                        else if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
                        {
                            if (_Context._LinkColumns[i]._DataType == EColumnDataType.DT_STRING)
								select += string.Format("(select top 1 d from ({0}) t{1} where CONVERT(nvarchar(4000), t.[{2}]) = CONVERT(nvarchar(4000), c)) as t{2}", str, i, _Context._LinkColumns[i]._Name);
							else
								select += string.Format("(select top 1 d from ({0}) t{1} where t.[{2}] = c) as t{2}", str, i, _Context._LinkColumns[i]._Name);
                        }
					}
					else
					{
						// Doubles on Access are formatted with as many zero decimals as the
						// length: length 3 gives FORMAT(t.[X], '0.000'); on SQL Server they are
						// cast to decimal.
						if (_Context._LinkColumns[i]._DataType == EColumnDataType.DT_DOUBLE)
						{
							int digit = _Context._LinkColumns[i]._Length;
							if (digit == 0)
								digit = _Precision;

							if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
							{
								select += string.Format (" CAST(t.[{0}] as decimal(38,{1})) as [t{0}] ", _Context._LinkColumns[i]._Name, digit);
							}
							else
							{
								string strformat = new string('0', digit);
								select += string.Format (" FORMAT(t.[{0}], '0.{1}') as [t{0}] ", _Context._LinkColumns[i]._Name, strformat);
							}
						}
						else
							select += string.Format (" t.[{0}] as [t{0}] ", _Context._LinkColumns[i]._Name);
					}
				}

				// join query with main
				for(int i=0; i<fromColumns.Count; i++)
				{
					string lookup = "";
					if (fromColumns[i].Lookup != null)
						lookup="_cod";

					string left = string.Format("mm.[m{0}{1}]", fromColumns[i].Name, lookup);
					string right = string.Format("t.[{0}]", to[i].Name);

					if (fromColumns[i].DataType == EColumnDataType.DT_STRING)
					{
						if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
						{
							left = string.Format("CONVERT(nvarchar(4000), {0})", left);
							right = string.Format("CONVERT(nvarchar(4000), {0})", right);
						}
					}

					if (join.Length > 0)
						join += " and ";
					join += string.Format (" {0} = {1} \n", left, right);
				}

				order = "";

				if (linkOrders.Count == 0)
				{
					order = "1";
				}
				else
				{
					foreach (MDBColumn id in linkOrders)
					{
						if (order.Length > 0)
							order += ", ";
						order += id.Name;
					}
				}

				// Read-only mode joins the unordered, unlimited master query; design mode joins
				// _MasterQuery, so only detail rows of the ten previewed master rows are fetched.
				if (isReadOnly)
				{
					_DetailQueryLink = string.Format ("select {0} \n from {1} inner join \n ({2}) as mm \n on {3} order by {4}", select, from, querymaster, join, order);
				}
				else
				{
					_DetailQueryLink = string.Format ("select {0} \n from {1} inner join \n ({2}) as mm \n on {3} order by {4}", select, from, _MasterQuery, join, order);
				}

				_daDetailLink = new OleDbDataAdapter(_DetailQueryLink, con);
                _daDetailLink.Fill(_DataSet, "_detailLink");

                DataColumn[] colsMaster = new DataColumn[fromColumns.Count];
                DataColumn[] colsLink = new DataColumn[to.Count];

				// The relation columns use the same names as the select aliases, including "_cod"
				// on lookup columns on either side.
				for(int i=0; i<fromColumns.Count; i++)
				{
					string lookup = "";
					if (fromColumns[i].Lookup != null)
						lookup="_cod";

					string lookup2 = "";
					if (to[i].Lookup != null)
						lookup2="_cod";
					
					colsMaster[i] = _DataSet.Tables["_master"].Columns[string.Format ("m{0}{1}", fromColumns[i].Name, lookup)];
					colsLink[i] = _DataSet.Tables["_detailLink"].Columns[string.Format ("t{0}{1}", to[i].Name, lookup2)];
				}
				
				// The relation name with its leading space is what band DataMembers and value
				// bindings refer to. Passing false creates no constraints, so detail rows without
				// a master row are allowed.
				_DataSet.Relations.Add(" DetailsLink (_detailLink)", colsMaster, colsLink, false);
			}

			// Subreports add a document table whose rows are matched to master rows through
			// mdbkey.
			if (_Context._Subreport.Count > 0)
			{
				string lookupSelect;
				if (_App.TypeProvider == EDbProvider.MDB_SQLSERVER)
				{
					// The path column joins original path and name; on SQL Server both parts are
					// converted to nvarchar(4000) first.
					lookupSelect = "convert(nvarchar(4000), dd.ORIGINAL_PATH) + convert(nvarchar(4000),dd.ORIGINAL_NAME) as path, ";
					lookupSelect += "convert(nvarchar(4000), dd.STORED_NAME) as webName";
				}
				else
				{
					lookupSelect = "dd.ORIGINAL_PATH + dd.ORIGINAL_NAME as path, ";
					lookupSelect += "dd.STORED_NAME as webName";
				}

				// Documents are joined to their aliases, and left-joined to category links so
				// documents without a category stay in the result.
				_ReportQuery = string.Format("SELECT dd.DOC_KEY, {0} FROM (([$$DOCCAT_DOCUMENTS] AS dd INNER JOIN [$$DOCCAT_DOCUMENT_ALIASES] AS dda ON dd.ALIAS_ID=dda.ID) LEFT JOIN [$$DOCCAT_DOCUMENT_CATEGORIES_DOCUMENTS] AS ddc ON dd.ID=ddc.DOCUMENT_ID)", lookupSelect);

				string joinKey = CreateSubreportWhereExpr();

				// The result looks like "... inner join (master) as mm on mm.mdbkey = dd.DOC_KEY
				// where ((dd.DOC_KEY) Like 'T!%') and ...", with the where from
				// CreateSubreportWhereExpr following the join condition.
				joinKey = string.Format("mm.mdbkey = dd.DOC_KEY {0}", joinKey);
				
				_DetailQueryDoc = string.Format ("{0} inner join ({1}) as mm on {2}", _ReportQuery, querymaster, joinKey);
				
				_daDetailDoc = new OleDbDataAdapter(_DetailQueryDoc, con);
                _daDetailDoc.Fill(_DataSet, "_detailDoc");

                DataColumn[] colsMaster = new DataColumn[1];
                DataColumn[] colsDoc = new DataColumn[1];

				// The document table is the third when a link table exists and the second
				// otherwise. Looking up "doc_key" still finds DOC_KEY because a
				// DataColumnCollection name lookup falls back to a case-insensitive match.
				colsMaster[0] = _DataSet.Tables["_master"].Columns["mdbkey"];
				if (mdblink == null)
					colsDoc[0] = _DataSet.Tables[1].Columns["doc_key"];
				else
					colsDoc[0] = _DataSet.Tables[2].Columns["doc_key"];
				
				_DataSet.Relations.Add(" DetailsDoc (_detailDoc)", colsMaster, colsDoc, false);
			}
		}

		/// <summary>
		/// Fills metadata into each Context class column from the class definition: label from the
		/// description, type, length, a custom label only when none is set, lookup settings, group
		/// name and whether it is a key. Columns with a group function are left alone.
		/// </summary>
		private void InitMDBColumns()
        {
            MDBClass mdbclass = _App.Classes[_Context._ClassCode];
            foreach (MDBRMColumn column in _Context._ClassColumns)
            {
                if (column._GroupFunc != null && column._GroupFunc.Length > 0)
                    continue;

                string name = column._Name;

                MDBColumn col = mdbclass.Columns[name];

                column._Label = col.Description;
                column._DataType = col.DataType;
                column._Length = col.Length;

                if (col.Label != null && column._CustomLabel.Length == 0)
                    column._CustomLabel = col.Label;

                if (col.Lookup != null)
                {
                    column._IsLookup = true;
                    // A lookup without a query uses the parametric template, where "[*"
                    // placeholders become "m.[", so "[*Code]" refers to master column m.[Code]. A
                    // non-parametric lookup without a query is turned off and message 216 shows
                    // class code and column name.
                    if (col.Lookup.Query == null)
                    {
                        if (col.Lookup.IsParametric)
                        {
                            column._Lookup = col.Lookup.TemplateQuery;
                            column._Lookup = column._Lookup.Replace("[*", "m.[");
                        }
                        else
                        {
                            column._IsLookup = false;
                            MessageBox.Show(string.Format(_Localizer.GetMsg(216), _Context._ClassCode, column._Name));
                        }
                    }
                    else
                    {
                        column._Lookup = col.Lookup.Query;
                    }
                }
                else
                    column._IsLookup = false;

                column._VGName = col.GroupName;
                column._IsKey = mdbclass.KeyColumns[name] != null;
            }
        }

		/// <summary>
		/// Same metadata filling for link columns from the link target table; names not found there
		/// are left as they are, lookups take the query directly, and no link column counts as a
		/// key.
		/// </summary>
		private void InitMDBLinks()
		{
			MDBLink mdblink = _App.Links[_Context._LinkName];
			foreach (MDBRMColumn column in _Context._LinkColumns)
			{
				if (column._GroupFunc != null && column._GroupFunc.Length > 0)
					continue;

				string name = column._Name;

				MDBColumn col = mdblink.ToTable.Columns[name];
				if (col == null)
					continue;

				column._Label = col.Description;
				column._DataType = col.DataType;
				column._Length = col.Length;

				if (col.Label != null && column._CustomLabel.Length == 0)
					column._CustomLabel = col.Label;

				if (col.Lookup != null)
				{
					column._IsLookup = true;
					column._Lookup = col.Lookup.Query;
				}
				else
					column._IsLookup = false;

                column._VGName = col.GroupName;
				column._IsKey = false;
			}
		}

		/// <summary>
		/// Builds the where clause for document rows: the DOC_KEY prefix limits them to this
		/// class's table, matching mdbkey's "Table!" prefix. Each subreport item adds a type
		/// condition when its type is non-zero and a category condition when its category is
		/// non-zero, joined by and; items with neither are skipped. The first item is attached with
		/// "and", later ones with "or". Example: items (type 5, category 0) and (type 0, category
		/// 1) give " where ((dd.DOC_KEY) Like 'T!%') and dd.[TYPE_ID] = 5  or ddc.CATEGORY_ID is
		/// null ".
		/// </summary>
		private String CreateSubreportWhereExpr()
        {
			MDBClass _Class = _App.Classes[_Context._ClassCode];
            // always present
            string joinKey = string.Format(" where ((dd.DOC_KEY) Like '{0}!%')", _Class.Table.Name);

		    for (int i = 0; i < _Context._Subreport.Count; i++)
		    {
                int num = _Context._Subreport[i]._TypeId;
				string op = "and";
				if (i > 0)
					op = "or";

                string s1 = null;
				string s2 = null;

		        if (num != 0)
		            s1 = string.Format("dd.[TYPE_ID] = {0}", num);

                num = _Context._Subreport[i]._CategoryId;
                if (num != 0)
                {
                    // Category 1 selects documents with no category row, which the left join
                    // leaves as null.
                    if (num == 1)
                        s2 = "ddc.CATEGORY_ID is null";
                    else
                        s2 = string.Format("ddc.CATEGORY_ID = {0}", num);
                }

                if (s1 != null && s2 != null)
                    s1 = string.Format("{0} and {1}", s1, s2);
                else if (s1 != null || s2 != null)
                    s1 = s1 != null ? s1 : s2;
                else
		            continue;

                joinKey = string.Format("{0} {1} {2} ", joinKey, op, s1);
		    }

		    return joinKey;
        }
		
		/// <summary>
		/// Unsaved reports keep the Context list as it is, so wizard choices survive; stored
		/// reports reload it from $$SubReports, with each value read as an int.
		/// </summary>
		private void ReadSubreport()
		{
			if (_ReportId == -1)
				return;

			_Context._Subreport.Clear();

			MDBTable table = _App.Tables["$$SubReports"];
			MDBTableDataProvider provider = table.DataProvider;
			provider.Filter = string.Format("Parent_ID = {0}", _ReportId);
			provider.Load();
			MDBTableRows rows = provider.Rows;
			
			foreach (MDBTableRow row in rows)
			{
				MDBRMSubreportItem item = new MDBRMSubreportItem();
				
				item._CategoryId = (int) row["category_id"];
				item._TypeId = (int) row["type_id"];
				item._SizeType = (int) row["sizetype"];

				_Context._Subreport.Add (item);
			}
		}
		#endregion
		
		#region Event-handling Methods
		/// <summary>
		/// Rebuilds Context's column lists. For an unsaved report every non-memo column of
		/// Context's class becomes a used entry, so _ClassCode must already be set. For a stored
		/// report the class, link, name, description, layout text and layout are copied into
		/// Context, and the saved class and link columns become used entries; null or unnamed
		/// entries are skipped.
		/// </summary>
		private void ReadReportRecord ()
		{
			_Context._ClassColumns.Clear();
			_Context._LinkColumns.Clear();

			if (_ReportId == -1)
			{
				MDBClass mdbclass = _App.Classes[_Context._ClassCode];

				MDBColumns columns = mdbclass.Columns;

                foreach (MDBColumn column in columns)
                {
                    if (column.DataType == EColumnDataType.DT_MEMO)
                        continue;

                    MDBRMColumn RMColumn = new MDBRMColumn();
                    RMColumn._ColumnName = RMColumn._Name = column.Name;
                    RMColumn._CustomLabel = RMColumn._Label = column.Description;
                    RMColumn._DSName = string.Format("m{0}", RMColumn._Name);
                    RMColumn._IsUsed = true;
                    _Context._ClassColumns.Add(RMColumn);
                }
			}
			else
			{
				MDBReport report = _App.Reports[_ReportId];

				_Context._ClassCode = report.Class.Code;
				
				if (report.Link != null)
					_Context._LinkName = report.Link.Name;
				else
					_Context._LinkName = "";
				
				_Context._ProjectName = report.Name;
				_Context._Description = report.Description;
				_Context._StreamedReport = report.Report;
				_Context._Layout = report.Layout;
				
				foreach (MDBColumn column in report.Columns)
				{
                    if (column == null || column.Name == "")
						continue;
					
					MDBRMColumn RMColumn = new MDBRMColumn();

					// Labels are first set to the name, then replaced by the description on the
					// following line.
					RMColumn._ColumnName = RMColumn._Name = RMColumn._CustomLabel = RMColumn._Label = column.Name;
					RMColumn._DSName = string.Format ("m{0}", RMColumn._Name);
					RMColumn._CustomLabel = RMColumn._Label = column.Description;
					RMColumn._IsUsed = true;

					_Context._ClassColumns.Add(RMColumn);
				}
				
				foreach (MDBColumn column in report.LinkColumns)
				{
					if (column == null || column.Name == "")
						continue;
					
					MDBRMColumn RMColumn = new MDBRMColumn();

					RMColumn._ColumnName = RMColumn._Name = RMColumn._CustomLabel = RMColumn._Label = column.Name;
					RMColumn._DSName = string.Format ("t{0}", RMColumn._Name);
					RMColumn._CustomLabel = RMColumn._Label = column.Description;
					RMColumn._IsUsed = true;
					RMColumn._IsLink = true;

					_Context._LinkColumns.Add(RMColumn);
				}
			}
		}

        /// <summary>
        /// Swaps the designer's Save As, Save and Open commands for this class's handlers, so
        /// saving goes to the report record rather than a file. Each existing command is removed
        /// first because the command service rejects a second command with the same ID. It then
        /// subscribes to state changes of the design panel reached through the report's Site.
        /// </summary>
        private void OnDesignerLoaded(object sender, DevExpress.XtraReports.UserDesigner.DesignerLoadedEventArgs e)
        {
            IMenuCommandService service = (IMenuCommandService)e.DesignerHost.GetService(typeof(IMenuCommandService));
            MenuCommand saveFileAs = service.FindCommand(DevExpress.XtraReports.UserDesigner.Native.UICommands.SaveFileAs);
            if (saveFileAs != null)
                service.RemoveCommand(saveFileAs);
            service.AddCommand(new MenuCommand(OnSaveFileAs, DevExpress.XtraReports.UserDesigner.Native.UICommands.SaveFileAs));

            MenuCommand saveFile = service.FindCommand(DevExpress.XtraReports.UserDesigner.Native.UICommands.SaveFile);
            if (saveFile != null)
                service.RemoveCommand(saveFile);
            service.AddCommand(new MenuCommand(OnSaveFile, DevExpress.XtraReports.UserDesigner.Native.UICommands.SaveFile));
		
			MenuCommand openFile = service.FindCommand(DevExpress.XtraReports.UserDesigner.Native.UICommands.OpenFile);
            if (openFile != null)
                service.RemoveCommand(openFile);
            service.AddCommand(new MenuCommand(OnOpenFile, DevExpress.XtraReports.UserDesigner.Native.UICommands.OpenFile));

            DevExpress.XtraReports.UserDesigner.XRDesignPanel panel = (DevExpress.XtraReports.UserDesigner.XRDesignPanel)_Report.Site.GetService(typeof(DevExpress.XtraReports.UserDesigner.XRDesignPanel));
            panel.ReportStateChanged += new DevExpress.XtraReports.UserDesigner.ReportStateEventHandler(designPanel_ReportStateChanged);
        }

        /// <summary>
        /// For a report marked new, the Opened state is replaced by Changed, so the designer counts
        /// the generated layout as unsaved.
        /// </summary>
        void designPanel_ReportStateChanged(object sender, DevExpress.XtraReports.UserDesigner.ReportStateEventArgs e)
        {
            if (_IsNewReport && e.ReportState == DevExpress.XtraReports.UserDesigner.ReportState.Opened)
            {
                ((DevExpress.XtraReports.UserDesigner.XRDesignPanel)sender).ReportState = DevExpress.XtraReports.UserDesigner.ReportState.Changed;
            }
        }

		/// <summary>
		/// Opening layout files is disabled; only localized message 701 is shown.
		/// </summary>
		private void OnOpenFile(object sender, EventArgs e)
		{
			MessageBox.Show (_Localizer.GetMsg(701));
		}

		/// <summary>
		/// Serializes the designer's layout to text in Context, which SaveReport stores. An unsaved
		/// report first shows the parameters wizard; a stored one is saved with its current Context
		/// and no dialog. After saving, the panel is marked Saved.
		/// </summary>
		private void OnSaveFile(object sender, EventArgs e)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            _Report.SaveLayout(ms);
            ms.Position = 0;
            System.IO.StreamReader sr = new System.IO.StreamReader(ms);
            _Context._StreamedReport = sr.ReadToEnd();
            sr.Close();

            WizardSheet wizard = new WizardSheet(_App, _Context, _Localizer);
            wizard.Pages.Add(new ReportParametersPage());
            wizard.Text = _Localizer.GetMsg(601);
            
            DialogResult rslt = DialogResult.OK;
            if (_ReportId == -1)
                rslt = wizard.ShowDialog();

            if (rslt != DialogResult.Cancel)
            {
                SaveReport();

                DevExpress.XtraReports.UserDesigner.XRDesignPanel panel = (DevExpress.XtraReports.UserDesigner.XRDesignPanel)_Report.Site.GetService(typeof(DevExpress.XtraReports.UserDesigner.XRDesignPanel));
                panel.ReportState = DevExpress.XtraReports.UserDesigner.ReportState.Saved;
            }
        }

		  /// <summary>
		  /// Always shows the parameters wizard and resets _ReportId to -1, so SaveReport creates a
		  /// new record; _ReportId then holds the new ID, and later saves update the copy.
		  /// </summary>
		  private void OnSaveFileAs(object sender, EventArgs e)
          {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            _Report.SaveLayout(ms);
            ms.Position = 0;
            System.IO.StreamReader sr = new System.IO.StreamReader(ms);
            _Context._StreamedReport = sr.ReadToEnd();
            sr.Close();

            WizardSheet wizard = new WizardSheet(_App, _Context, _Localizer);
            wizard.Pages.Add(new ReportParametersPage());
            wizard.Text = _Localizer.GetMsg(601);
            
            DialogResult rslt = wizard.ShowDialog();

            if (rslt != DialogResult.Cancel)
            {
              _ReportId = -1;
              SaveReport();

              DevExpress.XtraReports.UserDesigner.XRDesignPanel panel = (DevExpress.XtraReports.UserDesigner.XRDesignPanel)_Report.Site.GetService(typeof(DevExpress.XtraReports.UserDesigner.XRDesignPanel));
              panel.ReportState = DevExpress.XtraReports.UserDesigner.ReportState.Saved;
            }
        }
		
        #endregion
	}
}
