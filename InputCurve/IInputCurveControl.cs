/*
 * Declares the graph control's late-bound COM surface: its data table and highlights, five colors,
 * axis labels, mark and tick sizes, two parabola flags and a hit test.
 */
using System.Collections;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace InputCurve
{
	/// <summary>
	/// COM default interface of InputCurveControl, one DispId a member.
	/// </summary>
	[Guid("9A4D2E61-7B35-4C8E-A0F2-5D1B3C6E7F22")]
	[ComVisible(true)]
	public interface IInputCurveControl
	{
		/// <summary>
		/// Clients bind to these numbers, so renumbering or reusing one breaks callers built
		/// against the old numbers.
		/// </summary>
		[DispId(1)]
		DataTable DataTable { get; set; }
		/// <summary>
		/// ShouldSerializeX and ResetX follow the Windows Forms designer convention: the first
		/// tells the designer whether to persist X, the second restores its default.
		/// </summary>
		[DispId(2)]
		void ResetDataTable();
		[DispId(3)]
		bool ShouldSerializeDataTable();
		[DispId(4)]
		Hashtable Highlights { get; set; }
		[DispId(5)]
		void ResetHighlights();
		[DispId(6)]
		bool ShouldSerializeHighlights();
		/// <summary>
		/// BorderStyle and the members from XLabel on have no Reset or ShouldSerialize pair here.
		/// </summary>
		[DispId(7)]
		BorderStyle BorderStyle { get; set; }
		[DispId(8)]
		Color LineColor { get; set; }
		[DispId(9)]
		void ResetLineColor();
		[DispId(10)]
		bool ShouldSerializeLineColor();
		[DispId(11)]
		Color LineColor2 { get; set; }
		[DispId(12)]
		void ResetLineColor2();
		[DispId(13)]
		bool ShouldSerializeLineColor2();
		[DispId(14)]
		Color MarkColor { get; set; }
		[DispId(15)]
		void ResetMarkColor();
		[DispId(16)]
		bool ShouldSerializeMarkColor();
		[DispId(17)]
		Color AxisColor { get; set; }
		[DispId(18)]
		void ResetAxisColor();
		[DispId(19)]
		bool ShouldSerializeAxisColor();
		[DispId(20)]
		Color GridColor { get; set; }
		[DispId(21)]
		void ResetGridColor();
		[DispId(22)]
		bool ShouldSerializeGridColor();
		[DispId(23)]
		string XLabel { get; set; }
		[DispId(24)]
		string YLabel { get; set; }
		[DispId(25)]
		int MarkSize { get; set; }
		[DispId(26)]
		int TickSize { get; set; }
		[DispId(27)]
		bool Parabola { get; set; }
		[DispId(28)]
		bool ParabolaToZero { get; set; }
		[DispId(29)]
		int HitTest(Point position, int range);
	}
}
