/*
 * Fills the dialog with a date column and a value column, shows it, then prints every row back
 * with its highlight flag.
 */
using System;
using InputCurve;

namespace Example
{
	/// <summary>
	/// What a COM caller of the curve-input dialog does, through its default interface.
	/// </summary>
	static class CurveExample
	{
		public static int Run(string[] args)
		{
			IInputCurveForm form = new InputCurveForm();
			form.AddColumn("Data", ColType.date);
			form.AddColumn("Portata");
			DateTime day = new DateTime(2024, 3, 1);
			double[] values = { 2.5, 4, 7.25, 6, 3.5 };
			for (int i = 0; i < values.Length; i++)
				form.AddData(day.AddDays(i).ToOADate(), values[i]);
			form.RequiredHighlights = 1;

			Console.WriteLine("DialogResult = {0}", form.ShowDialog());
			for (int i = 0; i < form.GetDataCount(); i++)
				Console.WriteLine("{0}: {1:d} {2}{3}", i, DateTime.FromOADate(form.GetData(i, 0)),
					form.GetData(i, 1), form.GetHighlight(i) ? " marked" : "");
			return 0;
		}
	}
}
