/*
 * A Windows Forms dialog, exposed to COM through IInputCurveForm, lets a user edit tabular points
 * in a grid beside a plotted curve and mark some rows as highlighted. A single DataTable, held in
 * a DataSet and shown through a DataView, feeds both the DataGrid and the InputCurveControl. Table
 * events set the changed flag and repaint the graph. Highlights live in a Hashtable keyed by
 * DataRow, which is shared by reference with the graph control and toggled by double-clicking a
 * grid row header or clicking near a plotted point. Columns must be added before data, because the
 * AddData overloads write by column position. On closing, the form checks the highlight count and
 * can ask the user to confirm.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;

namespace InputCurve
{
	/// <summary>
	/// With ClassInterfaceType.None, COM clients see only the members of IInputCurveForm, which is
	/// the default interface.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
		[Guid("4D49E789-8A83-4CEF-97F5-69BFAA3D0155")]
		[ComDefaultInterface(typeof(IInputCurveForm))]
		public class InputCurveForm : System.Windows.Forms.Form, IInputCurveForm
	{
		private System.ComponentModel.IContainer components;

		// Data table and view to be bound to the data grid
		private System.Data.DataSet dataSet;
		private System.Data.DataView dataView;
		private System.Data.DataTable dataTable;
		
		// This hashtable keeps track of the DataRows that are 
		// actually displayed on the graph
		private Hashtable highlights;

		private System.Windows.Forms.DataGrid dataGrid;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle;
		private System.Windows.Forms.Splitter splitter;

		private InputCurveControl inputCurveControl;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.StatusBar statusBar;

		// Whether the user has made any changes to the data
		private bool m_dataChanged=false;
		// Whether closing the form should prompt the user for confirmation
		private bool m_confirmClosing=false;
		// The number of Highlights that need to be selected before
		// the form can close
		private int m_requiredHighlights=0;

		public InputCurveForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Setup the style of the data grid columns
			//
			dataGridTableStyle=new DataGridTableStyle();
			// The style must be built after InitializeComponent has created the table; its
			// MappingName equals the table name, so the grid uses this style and the columns that
			// setupColumn adds to it.
			dataGridTableStyle.MappingName=dataTable.TableName;
			dataGridTableStyle.DataGrid=dataGrid;
			dataGridTableStyle.AllowSorting=dataGrid.AllowSorting;
			dataGrid.TableStyles.Add(dataGridTableStyle);
			
			//
			// Listen to table events to track changes to the data
			//
			dataTable.ColumnChanged+=new DataColumnChangeEventHandler(dataTable_ColumnChanged);
			dataTable.RowChanged+=new DataRowChangeEventHandler(dataTable_RowChanged);
			dataTable.RowDeleted+=new DataRowChangeEventHandler(dataTable_RowDeleted);
			// Any column added to or removed from the table renames the graph's axis labels.
			dataTable.Columns.CollectionChanged+=new CollectionChangeEventHandler(ColumnsCollectionChanged);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager manager = new System.ComponentModel.ComponentResourceManager(typeof(InputCurveForm));
			this.dataSet = new System.Data.DataSet();
			this.dataTable = new System.Data.DataTable();
			this.dataView = new System.Data.DataView();
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panel = new System.Windows.Forms.Panel();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.inputCurveControl = new InputCurve.InputCurveControl();
			((System.ComponentModel.ISupportInitialize)(this.dataSet)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataSet
			// 
			this.dataSet.DataSetName = "only to hold the DataTable";
			this.dataSet.Locale = new System.Globalization.CultureInfo("en-US");
			this.dataSet.Tables.AddRange(new System.Data.DataTable[] {
				this.dataTable});
			// 
			// dataTable
			// 
			this.dataTable.TableName = "Table1";
			// 
			// dataView
			// 
			this.dataView.Table = this.dataTable;
			// 
			// dataGrid
			// 
			this.dataGrid.AllowSorting = false;
			this.dataGrid.DataMember = "";
			this.dataGrid.DataSource = this.dataView;
			this.dataGrid.Dock = System.Windows.Forms.DockStyle.Left;
			this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid.Location = new System.Drawing.Point(0, 0);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(240, 224);
			this.dataGrid.TabIndex = 1;
			this.dataGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGrid_MouseDoubleClick);
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(240, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(4, 224);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			// 
			// panel
			// 
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel.Controls.Add(this.inputCurveControl);
			this.panel.Controls.Add(this.splitter);
			this.panel.Controls.Add(this.dataGrid);
			this.panel.Location = new System.Drawing.Point(8, 8);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(488, 224);
			this.panel.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.okButton.Location = new System.Drawing.Point(328, 240);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 24);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "&OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.cancelButton.Location = new System.Drawing.Point(416, 240);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 24);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "&Annulla";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 270);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(504, 16);
			this.statusBar.TabIndex = 7;
			// 
			// inputCurveControl
			// 
			this.inputCurveControl.Cursor = System.Windows.Forms.Cursors.Cross;
			this.inputCurveControl.DataTable = this.dataTable;
			this.inputCurveControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.inputCurveControl.Location = new System.Drawing.Point(244, 0);
			this.inputCurveControl.Name = "inputCurveControl";
			this.inputCurveControl.Size = new System.Drawing.Size(244, 224);
			this.inputCurveControl.TabIndex = 3;
			this.inputCurveControl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.inputCurveControl_MouseClick);
			// 
			// InputCurveForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 286);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(manager.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(400, 200);
			this.Name = "InputCurveForm";
			this.FormClosing+=new FormClosingEventHandler(InputCurveForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.dataSet)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// These forward to the DataView. AllowEdit also decides whether clicks and double-clicks
		/// may toggle highlights in highlightRow.
		/// </summary>
		public bool AllowDelete {get {return dataView.AllowDelete;} set {dataView.AllowDelete=value;}}
		public bool AllowEdit {get {return dataView.AllowEdit;} set {dataView.AllowEdit=value;}}
		public bool AllowNew {get {return dataView.AllowNew;} set {dataView.AllowNew=value;}}

		/// <summary>
		/// Any table event or highlight change sets this flag, including rows loaded with AddData.
		/// Setting it back to false after loading makes ConfirmClosing ask only about later edits.
		/// </summary>
		public bool DataChanged {get {return m_dataChanged;} set {m_dataChanged=value;}}
		public bool ConfirmClosing {get {return m_confirmClosing;} set {m_confirmClosing=value;}}

		[DefaultValue(0)]
		public int RequiredHighlights {
			get { 
				return m_requiredHighlights;
			}
			set {
				m_requiredHighlights=value;
				// A nonzero count creates the shared Hashtable on first use and hands it to the
				// graph. highlightRow does nothing while the table is null.
				if (m_requiredHighlights!=0 && highlights==null) {
					highlights=new Hashtable();
					inputCurveControl.Highlights=highlights;
				}
			}
		}
		public void ResetRequiredHighlights() {
			// Note: this function is provided because for the RequiredHighlights==0
			// is a special case, equivalent to an undefined value. Hence it cannot
			// be simply set through the RequiredHighlights property.
			m_requiredHighlights=0;
		}

		public DataGrid DataGrid {get {return dataGrid;}}

		/// <summary>
		/// Makes a new column of type double
		/// </summary>
		public void AddColumn(string name) {
			DataColumn column=dataTable.Columns.Add(name,typeof(double));
			setupColumn(column,ColType.number);
		}
		/// <summary>
		/// Makes a new column
		/// </summary>
		public void AddColumn(string name, Type type) {
			DataColumn column=dataTable.Columns.Add(name,type);
			// Only double, DateTime and TimeSpan are accepted. Any other type removes the column
			// just added before throwing, so the table is not left with a column that has no
			// ColType or grid style.
			if (type==typeof(double))
				setupColumn(column,ColType.number);
			else if (type==typeof(DateTime))
				setupColumn(column,ColType.date);
			else if (type==typeof(TimeSpan))
				setupColumn(column,ColType.time);
			else {
				dataTable.Columns.Remove(column);
				throw new NotSupportedException();
			}
		}
		/// <summary>
		/// Makes a new column
		/// </summary>
		public void AddColumn(string name, ColType colType) {
			DataColumn column=null;
			switch (colType) {
				case ColType.number:
					column=dataTable.Columns.Add(name,typeof(double));
					break;
				case ColType.date:
				case ColType.datetime:
					column=dataTable.Columns.Add(name,typeof(DateTime));
					break;
				case ColType.time:
					column=dataTable.Columns.Add(name,typeof(TimeSpan));
					break;
				default:
					break;
			}
			setupColumn(column,colType);
		}

		// Private function that does the generic housekeeping associated with adding new columns
		private void setupColumn(DataColumn column, ColType colType) {

			// Give the DataColumn the appropriate ColType attribute to control customized formatting
			column.ExtendedProperties.Add("ColType",colType);

			// Add the corresponding column to the grid
			CurrencyManager cm=this.BindingContext[dataTable] as CurrencyManager;
			// The property descriptor comes from the table's CurrencyManager, so the new text box
			// column binds to the field that was just added.
			PropertyDescriptor p=cm.GetItemProperties()[column.ColumnName];
			DataGridTextBoxColumn dgc=new DataGridTextBoxColumn(p);
			dgc.MappingName=column.ColumnName;
			dgc.HeaderText=column.ColumnName;
			// Only datetime columns get the general "G" format and a wider column, so both date
			// and time fit. Plain date columns keep the default format.
			if (colType==ColType.datetime) {
				dgc.Format="G";
				dgc.Width=120;
			}
			dataGridTableStyle.GridColumnStyles.Add(dgc);
			// Mono's grid binds column styles only when its source changes: rebind so the new one shows.
			dataGrid.DataSource=null;
			dataGrid.DataSource=dataView;
		}

		public DataRowCollection Data {get {return dataTable.Rows;}}
	
		/// <summary>
		/// Appends a new row of data in the table
		/// </summary>
		public void AddData(object x, double y) {

			DataRow newRow=dataTable.NewRow();
			// The x value must suit column 0's type, and the table needs at least two columns.
			newRow[0]=x;
			newRow[1]=y;
			
			dataTable.Rows.Add(newRow);
		}
		
		/// <summary>
		/// Appends a new row of data in the table
		/// </summary>
		public void AddData(double x, double y) {

			DataRow newRow=dataTable.NewRow();

			// Convert double into the corresponding type
			if (dataTable.Columns[0].DataType==typeof(DateTime))
				newRow[0]=DateTime.FromOADate(x);
			else if (dataTable.Columns[0].DataType==typeof(TimeSpan))
				newRow[0]=TimeSpan.FromSeconds(x);
			else
				newRow[0]=x;
			newRow[1]=y;

			dataTable.Rows.Add(newRow);
		}

		/// <summary>
		/// Appends a new row of data in the table, with array of doubles.
		/// </summary>
		public void AddData(params double[] data) {

			DataRow newRow=dataTable.NewRow();
			// Each value goes into the column at the same position. Columns beyond the array keep
			// their default values.
			for (int i=0; i<data.Length; i++)
				newRow[i]=data[i];

			dataTable.Rows.Add(newRow);
		}

		public DataRow GetRow(int index) {
			return dataTable.Rows[index];
		}

		/// <summary>
		/// This is the inverse of AddData(double,double) and relies on the ColType that setupColumn
		/// stored on the column. Dates return OLE Automation days and times return seconds, so a
		/// TimeSpan of two minutes gives 120.
		/// </summary>
		public double GetData(int index, int column) {
			ColType colType=(ColType) dataTable.Columns[column].ExtendedProperties["ColType"];
			switch (colType) {
				case ColType.number:
					return (double) dataTable.Rows[index][column];
				case ColType.date:
				case ColType.datetime:
					return ((DateTime) dataTable.Rows[index][column]).ToOADate();
				case ColType.time:
					return ((TimeSpan) dataTable.Rows[index][column]).TotalSeconds;
				default:
					throw new NotSupportedException();
			}
		}

		public int GetDataCount() {
			return dataTable.Rows.Count;
		}

		//
		// Access to the main graphic object that will be displayed.
		//
		public InputCurveControl Graph {get {return inputCurveControl;}}

		/// <summary>
		/// Each table event marks the data as changed and repaints the graph so it follows the
		/// grid.
		/// </summary>
		public void dataTable_ColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e) {
			m_dataChanged=true;
			inputCurveControl.Invalidate();
		}
		public void dataTable_RowChanged(object sender, System.Data.DataRowChangeEventArgs e) {
			m_dataChanged=true;
			inputCurveControl.Invalidate();
		}
		public void dataTable_RowDeleted(object sender, System.Data.DataRowChangeEventArgs e) {
			// The deleted row is dropped from the highlights so it no longer counts toward
			// RequiredHighlights.
			if (highlights!=null) highlights.Remove(e.Row);
			m_dataChanged=true;
			inputCurveControl.Invalidate();
		}

		private void ColumnsCollectionChanged(object sender, CollectionChangeEventArgs e) {
			DataColumnCollection columns=(DataColumnCollection) sender;
			// The axis labels are the first two column names, or empty when those columns do not
			// exist.
			inputCurveControl.XLabel=(columns.Count>0) ? columns[0].ColumnName : "";
			inputCurveControl.YLabel=(columns.Count>1) ? columns[1].ColumnName : "";
		}

		private void InputCurveForm_FormClosing(object sender, FormClosingEventArgs e) {
			
			string message;
			// The count is checked only when closing with OK and a count was required. Only
			// entries set to true are counted. If two are required and one is highlighted, a
			// message is shown and the close is cancelled.
			if (RequiredHighlights!=0 && DialogResult==DialogResult.OK) {
				
				// Check that the number of highlights is valid
				int count=0;
				for (int i=0; i<dataTable.Rows.Count; i++)
					if (GetHighlight(i)) count++;
				if (count!=RequiredHighlights) {
					if (RequiredHighlights==1) {
						message="Evidenziare un punto.";
					}
					else {
						message=String.Format("Evidenziare {0} punti.",RequiredHighlights);
					}
					MessageBox.Show(message,"Errore",MessageBoxButtons.OK,MessageBoxIcon.Error);
					e.Cancel=true;
					return;
				}
			}
			
			// This check runs for OK and Cancel alike, and only after the highlight check passes.
			// Any answer other than Yes keeps the form open.
			if (ConfirmClosing && DataChanged) {
				if (DialogResult==DialogResult.OK)
					message="I dati sono stati modificati. Confermi le modifiche?";
				else
					message="I dati sono stati modificati. Vuoi annullare?";

				DialogResult r=MessageBox.Show(message,"Conferma",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
				if (r != DialogResult.Yes) e.Cancel=true;
			}
		}

		/// <summary>
		/// Returns false when no table exists or the row has never been toggled.
		/// </summary>
		public bool GetHighlight(int index) {
			if (highlights!=null) {
				object rowKey=dataTable.Rows[index];
				if (highlights.Contains(rowKey))
					return (bool) highlights[rowKey];
			}
			return false;
		}
		/// <summary>
		/// Unlike highlightRow, this creates the table on demand, ignores AllowEdit and hands the
		/// table to the graph again.
		/// </summary>
		public void SetHighlight(int index, bool flag) {
			object rowKey=dataTable.Rows[index];
			if (highlights==null) highlights=new Hashtable();
			highlights[rowKey]=flag;
			m_dataChanged=true;
			inputCurveControl.Highlights=highlights;
		}
		/// <summary>
		/// Drops both the table and the required count, so clicks stop toggling until
		/// RequiredHighlights or SetHighlight creates a new table.
		/// </summary>
		public void ResetHighlights() {
			highlights=null;
			m_requiredHighlights=0;
			inputCurveControl.ResetHighlights();
		}

		/// <summary>
		/// Toggles a row that is already present. A row that is not yet present is added as
		/// highlighted.
		/// </summary>
		private void highlightRow(int index) {
			if (highlights!=null && dataView.AllowEdit) {
				object rowKey=dataTable.Rows[index];
				if (highlights.Contains(rowKey)) {
					highlights[rowKey]=!((bool)highlights[rowKey]);
				}
				else {
					highlights.Add(rowKey,true);
				}
				m_dataChanged=true;
				inputCurveControl.Invalidate();
			}
		}

		private void dataGrid_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
			
			// Find out what exactly was double-clicked
			DataGrid.HitTestInfo hitTestInfo=dataGrid.HitTest(e.Location);
			
			// Only double-clicks on the header of an existing row count; the new-row line at index
			// Rows.Count is excluded. The grid row index is used directly as the table index, and
			// the grid's sorting is disabled.
			if (hitTestInfo.Type == DataGrid.HitTestType.RowHeader 
				&& hitTestInfo.Row>=0 && hitTestInfo.Row<dataTable.Rows.Count)
				highlightRow(hitTestInfo.Row);
		}

		private void inputCurveControl_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
			// A negative result means no point lies within the given tolerance. A hit toggles the
			// point and moves the grid cursor to its row.
			int index=inputCurveControl.HitTest(e.Location,5);
			if (index>=0) {
				highlightRow(index);
				dataGrid.CurrentRowIndex=index;
			}
		}
		#region IInputCurveForm Members
		/// <summary>
		/// These explicit implementations forward to the base Form members so COM callers using
		/// IInputCurveForm reach the real dialog behaviour.
		/// </summary>
		DialogResult IInputCurveForm.DialogResult
		{
			get
			{
				return base.DialogResult;
			}
			set
			{
				base.DialogResult = value;
			}
		}
		Icon IInputCurveForm.Icon
		{
			get
			{
				return base.Icon;
			}
			set
			{
				base.Icon = value;
			}
		}


		DialogResult IInputCurveForm.ShowDialog()
		{
			return base.ShowDialog() ;
		}

		DialogResult IInputCurveForm.ShowDialog(IWin32Window owner)
		{
			return base.ShowDialog(owner) ;
		}

		#endregion
	}
}
