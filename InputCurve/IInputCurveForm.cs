/*
 * Declares the data-entry dialog's late-bound COM surface: showing it, edit permissions, change
 * tracking, columns and data points, highlights by index, and access to its grid and graph.
 */
using System;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace InputCurve
{
	/// <summary>
	/// COM default interface of InputCurveForm. Late-bound callers resolve members by DispId, so
	/// each overload has its own.
	/// </summary>
	[Guid("6C1F0B52-3E7A-4F0D-9B1C-2A7E5D4C8F11")]
	[ComVisible(true)]
	public interface IInputCurveForm
	{
		[DispId(1)]
		DialogResult DialogResult { get; set; }
		[DispId(2)]
		Icon Icon { get; set; }
		[DispId(3)]
		DialogResult ShowDialog();
		[DispId(4)]
		DialogResult ShowDialog(IWin32Window owner);
		[DispId(5)]
		bool AllowDelete { get; set; }
		[DispId(6)]
		bool AllowEdit { get; set; }
		[DispId(7)]
		bool AllowNew { get; set; }
		[DispId(8)]
		bool DataChanged { get; set; }
		[DispId(9)]
		bool ConfirmClosing { get; set; }
		[DispId(10)]
		int RequiredHighlights { get; set; }
		[DispId(11)]
		void ResetRequiredHighlights();
		/// <summary>
		/// Columns can be added by name alone, with a CLR type, or with a ColType.
		/// </summary>
		[DispId(12)]
		void AddColumn(string name);
		[DispId(13)]
		void AddColumn(string name, Type type);
		[DispId(14)]
		void AddColumn(string name, ColType colType);
		/// <summary>
		/// AddData takes either an X and Y pair, with X as object or double, or any number of
		/// doubles.
		/// </summary>
		[DispId(15)]
		void AddData(object x, double y);
		[DispId(16)]
		void AddData(double x, double y);
		[DispId(17)]
		void AddData(params double[] data);
		[DispId(18)]
		DataRow GetRow(int index);
		[DispId(19)]
		double GetData(int index, int column);
		[DispId(20)]
		int GetDataCount();
		[DispId(21)]
		DataRowCollection Data { get; }
		[DispId(22)]
		DataGrid DataGrid { get; }
		/// <summary>
		/// Graph returns the concrete InputCurveControl rather than IInputCurveControl.
		/// </summary>
		[DispId(23)]
		InputCurveControl Graph { get; }
		[DispId(24)]
		bool GetHighlight(int index);
		[DispId(25)]
		void SetHighlight(int index, bool flag);
		/// <summary>
		/// This ResetHighlights has DispId 26 while the graph's own ResetHighlights has 5; each
		/// interface numbers its members independently.
		/// </summary>
		[DispId(26)]
		void ResetHighlights();
	}
}
