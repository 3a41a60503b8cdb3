/*
 * Drives the InputCurve dialog and its graph through the IInputCurveForm interface. ShowDialog
 * shows a form modally through WindowDriver, runs the test's steps inside the shown dialog, and
 * answers each message box in turn while recording its caption. Paint renders the graph to a
 * bitmap and finds the centres of the point marks. Near checks whether a clearly red or blue pixel
 * lies close to a spot, which is how line colours and the parabola are asserted. The tests cover
 * date and time conversion, the required number of highlighted points on OK, close confirmation,
 * colour switching, hit testing and parabola drawing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using InputCurve;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The curve dialog and its graph, driven as a COM caller and a user would.
	/// </summary>
	public class InputCurveTests
	{
		/// <summary>
		/// Shows the dialog modally, runs the steps once it is shown, and answers the message boxes it
		/// opens with the answers in turn, recording their captions. A failing step closes the dialog.
		/// </summary>
		static DialogResult ShowDialog(IInputCurveForm form, Action<InputCurveForm> steps, List<string> captions, params DialogResult[] answers)
		{
			// The steps run inside the dialog's message loop, so an exception is caught there and
			// kept here, then rethrown once ShowDialog has returned.
			Exception failed = null;
			// The first window handled is the dialog itself. On failure, confirmation and the
			// required highlights are switched off so that Close is not held back by a question or
			// a count check.
			List<Action<Form>> windows = new List<Action<Form>> { f => {
				try { steps((InputCurveForm)f); }
				catch (Exception e) { failed = e; ((InputCurveForm)f).ConfirmClosing = false; ((InputCurveForm)f).ResetRequiredHighlights(); f.Close(); }
			} };
			// Each answer handles one further window in order. Setting DialogResult closes the
			// message box, and its caption is recorded first.
			foreach (DialogResult answer in answers)
				windows.Add(box => { captions.Add(box.Text); box.DialogResult = answer; });
			DialogResult result = DialogResult.None;
			// The error that Drive raises after a failing step is swallowed only when a step did
			// fail. Dispose is needed because a modal form is only hidden when it closes.
			try { WindowDriver.Drive(() => result = form.ShowDialog(), windows.ToArray()); }
			catch (Exception) when (failed != null) { }
			finally { ((Form)form).Dispose(); }
			if (failed != null) throw new Exception("A step failed while the dialog was shown.", failed);
			return result;
		}

		/// <summary>
		/// Only the form's top-level controls are searched, and every button with that DialogResult
		/// is clicked.
		/// </summary>
		static void Click(Form form, DialogResult button)
		{
			foreach (Control c in form.Controls)
				if (c is Button && ((Button)c).DialogResult == button) ((Button)c).PerformClick();
		}

		static void Raise(Control control, string method, MouseEventArgs e)
		{
			// Calls the protected On… handler by reflection, so mouse input is simulated without
			// moving the real mouse.
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// Paints the graph and returns the centres of its point marks (clusters of MarkColor), left
		/// to right.
		/// </summary>
		static List<Point> Paint(InputCurveControl graph, out Bitmap bitmap)
		{
			bitmap = new Bitmap(graph.Width, graph.Height);
			graph.DrawToBitmap(bitmap, new Rectangle(0, 0, graph.Width, graph.Height));
			List<Point> marks = new List<Point>();
			bool[,] seen = new bool[bitmap.Width, bitmap.Height];
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
				{
					// Each unseen pixel of MarkColor starts a flood fill, so each mark is
					// collected once.
					if (seen[x, y] || bitmap.GetPixel(x, y).ToArgb() != graph.MarkColor.ToArgb()) continue;
					Rectangle box = new Rectangle(x, y, 0, 0);
					Stack<Point> todo = new Stack<Point>();
					todo.Push(new Point(x, y));
					seen[x, y] = true;
					while (todo.Count > 0)
					{
						Point p = todo.Pop();
						// The box grows from zero size to cover each pixel popped. Its centre is
						// taken as the mark's position.
						box = Rectangle.Union(box, new Rectangle(p.X, p.Y, 0, 0));
						// The lines drawn over a mark may cut its outline: join pixels up to 3 apart.
						for (int dx = -3; dx <= 3; dx++)
							for (int dy = -3; dy <= 3; dy++)
							{
								int nx = p.X + dx, ny = p.Y + dy;
								if (nx < 0 || ny < 0 || nx >= bitmap.Width || ny >= bitmap.Height || seen[nx, ny]) continue;
								if (bitmap.GetPixel(nx, ny).ToArgb() != graph.MarkColor.ToArgb()) continue;
								seen[nx, ny] = true;
								todo.Push(new Point(nx, ny));
							}
					}
					marks.Add(new Point(box.X + box.Width / 2, box.Y + box.Height / 2));
				}
			// Sorting by X makes the indices follow the data order when X increases, as in every
			// curve used here.
			marks.Sort((a, b) => a.X - b.X);
			return marks;
		}

		/// <summary>
		/// True when a pixel near (x, y) is clearly of the colour's dominant channel.
		/// </summary>
		static bool Near(Bitmap b, double x, double y, Color color)
		{
			for (int dx = -2; dx <= 2; dx++)
				for (int dy = -2; dy <= 2; dy++)
				{
					// A 5×5 window around the rounded spot is checked. Only Red and Blue are
					// recognised, and a pixel counts only when that channel beats the other two by
					// more than 80, so grey or mixed pixels are ignored.
					int px = (int)Math.Round(x) + dx, py = (int)Math.Round(y) + dy;
					if (px < 0 || py < 0 || px >= b.Width || py >= b.Height) continue;
					Color p = b.GetPixel(px, py);
					if (color == Color.Red && p.R - Math.Max(p.G, p.B) > 80) return true;
					if (color == Color.Blue && p.B - Math.Max(p.R, p.G) > 80) return true;
				}
			return false;
		}

		/// <summary>
		/// X keeps the default column type and Y is typed double. Values come in pairs, and the
		/// fixed 320×240 size gives the graph room to draw.
		/// </summary>
		static IInputCurveForm NumberCurve(params double[] xy)
		{
			IInputCurveForm form = new InputCurveForm();
			form.AddColumn("X");
			form.AddColumn("Y", typeof(double));
			for (int i = 0; i < xy.Length; i += 2)
				form.AddData(xy[i], xy[i + 1]);
			form.Graph.Size = new Size(320, 240);
			return form;
		}

		[Fact]
		public void CollectCurve_ReadsBackValuesInTheFormsAddDataTakes()
		{
			IInputCurveForm form = new InputCurveForm();
			form.AddColumn("Quando", ColType.datetime);
			form.AddColumn("Livello");
			DateTime t0 = new DateTime(2024, 5, 6, 7, 30, 0);
			// A date column takes either an OLE Automation date number or a DateTime object.
			// GetData gives back the number, and GetRow gives back the DateTime.
			form.AddData(t0.ToOADate(), 1.5);
			form.AddData((object)t0.AddHours(2), 2.25);
			Assert.Equal(2, form.GetDataCount());
			Assert.Equal(t0.ToOADate(), form.GetData(0, 0), 9);
			Assert.Equal(t0.AddHours(2).ToOADate(), form.GetData(1, 0), 9);
			Assert.Equal(2.25, form.GetData(1, 1));
			Assert.Equal(t0.AddHours(2), form.GetRow(1)[0]);

			IInputCurveForm times = new InputCurveForm();
			times.AddColumn("Durata", typeof(TimeSpan));
			times.AddColumn("Valore");
			// In a TimeSpan column a number is taken as seconds: 90 becomes 90 s, and GetData
			// gives back 3600.5 unchanged.
			times.AddData(90.0, 4);
			times.AddData(3600.5, 5);
			Assert.Equal(TimeSpan.FromSeconds(90), times.Data[0][0]);
			Assert.Equal(3600.5, times.GetData(1, 0));

			List<string> boxes = new List<string>();
			// With no required highlights, OK closes the dialog without any message box.
			Assert.Equal(DialogResult.OK, ShowDialog(form, f => {
				Assert.Equal(2.25, f.DataGrid[1, 1]);
				Assert.True(f.DataGrid.GetCellBounds(1, 1).Width > 0);
				Click(f, DialogResult.OK);
			}, boxes));
			Assert.Empty(boxes);
			// A string column is rejected with NotSupportedException.
			Assert.Throws<NotSupportedException>(() => times.AddColumn("Testo", typeof(string)));
		}

		[Fact]
		public void Marks_OkNeedsExactlyTheRequiredCount_CancelAlwaysCloses()
		{
			IInputCurveForm form = NumberCurve(0, 0, 1, 2, 2, 1, 3, 3);
			form.RequiredHighlights = 2;
			List<string> boxes = new List<string>();
			DialogResult result = ShowDialog(form, f => {
				// OK with none of the two required points highlighted opens an "Errore" box
				// (answered OK), and the dialog stays open.
				Click(f, DialogResult.OK);
				Assert.True(f.Visible);

				Bitmap bitmap;
				List<Point> marks = Paint(f.Graph, out bitmap);
				// Clicking 3 px right of and 3 px above mark 1 still hits it and highlights point
				// 1.
				Raise(f.Graph, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, marks[1].X + 3, marks[1].Y - 3, 0));
				Rectangle cell = f.DataGrid.GetCellBounds(3, 0);
				// The double-click 5 px left of the bounds GetCellBounds(3, 0) gives highlights
				// point 3, as the next asserts show.
				Raise(f.DataGrid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, cell.X - 5, cell.Y + cell.Height / 2, 0));
				Assert.True(f.GetHighlight(1) && f.GetHighlight(3));
				Assert.False(f.GetHighlight(0) || f.GetHighlight(2));

				// A third highlight makes the count 3, not exactly 2, so OK gives the second
				// "Errore" box.
				f.SetHighlight(0, true);
				Click(f, DialogResult.OK);
				Assert.True(f.Visible);
				// Double-clicking the same spot again clears point 3, which leaves exactly points
				// 0 and 1, so OK now closes.
				Raise(f.DataGrid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, cell.X - 5, cell.Y + cell.Height / 2, 0));
				Click(f, DialogResult.OK);
			}, boxes, DialogResult.OK, DialogResult.OK);
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(new[] { "Errore", "Errore" }, boxes);

			IInputCurveForm cancelled = NumberCurve(0, 0, 1, 1);
			cancelled.RequiredHighlights = 1;
			boxes.Clear();
			// Cancel closes the dialog even with the required count unmet, and shows no box.
			Assert.Equal(DialogResult.Cancel, ShowDialog(cancelled, f => Click(f, DialogResult.Cancel), boxes));
			Assert.Empty(boxes);
		}

		[Fact]
		public void ConfirmClosing_AsksWhenDataChanged_AndNoKeepsTheDialogOpen()
		{
			IInputCurveForm form = NumberCurve(0, 0, 1, 1);
			form.ConfirmClosing = true;
			// Data added through AddData leaves DataChanged set.
			Assert.True(form.DataChanged);
			List<string> boxes = new List<string>();
			DialogResult result = ShowDialog(form, f => {
				// The first Cancel asks "Conferma", is answered No, and the dialog stays open. The
				// second is answered Yes, and the dialog closes with Cancel.
				Click(f, DialogResult.Cancel);
				Assert.True(f.Visible);
				Click(f, DialogResult.Cancel);
			}, boxes, DialogResult.No, DialogResult.Yes);
			Assert.Equal(DialogResult.Cancel, result);
			Assert.Equal(new[] { "Conferma", "Conferma" }, boxes);

			IInputCurveForm unchanged = NumberCurve(0, 0, 1, 1);
			unchanged.ConfirmClosing = true;
			// With DataChanged cleared no confirmation is asked.
			unchanged.DataChanged = false;
			boxes.Clear();
			Assert.Equal(DialogResult.OK, ShowDialog(unchanged, f => Click(f, DialogResult.OK), boxes));
			Assert.Empty(boxes);
		}

		[Fact]
		public void Graph_LineSwitchesColourAfterEachMark_AndHitTestFindsThePoints()
		{
			IInputCurveForm form = NumberCurve(0, 0, 1, 2, 2, 1, 3, 3);
			form.SetHighlight(1, true);
			form.SetHighlight(2, true);
			InputCurveControl graph = form.Graph;
			// Even with a tolerance of 1000 nothing is hit before the first paint, so HitTest
			// works on the positions of the last paint.
			Assert.Equal(-1, graph.HitTest(new Point(10, 10), 1000));

			Bitmap bitmap;
			List<Point> marks = Paint(graph, out bitmap);
			Assert.Equal(4, marks.Count);
			for (int i = 0; i < 4; i++)
				Assert.Equal(i, graph.HitTest(marks[i], 2));
			Assert.Equal(-1, graph.HitTest(new Point(marks[0].X + 20, marks[0].Y), 5));
			// The Y values 2, 1 and 0 appear from top to bottom, so screen Y grows as the data Y
			// falls.
			Assert.True(marks[1].Y < marks[2].Y && marks[2].Y < marks[0].Y);

			// Checks the colour at the midpoint between mark i and mark i+1.
			Func<int, Color, bool> segment = (i, c) => Near(bitmap, (marks[i].X + marks[i + 1].X) / 2.0, (marks[i].Y + marks[i + 1].Y) / 2.0, c);
			// The line starts red, turns blue after highlighted point 1, and turns red again after
			// highlighted point 2.
			Assert.True(segment(0, Color.Red) && !segment(0, Color.Blue));
			Assert.True(segment(1, Color.Blue) && !segment(1, Color.Red));
			Assert.True(segment(2, Color.Red) && !segment(2, Color.Blue));

			// Emptied data leaves no point to hit after the next paint.
			form.Data.Clear();
			Paint(graph, out bitmap);
			Assert.Equal(-1, graph.HitTest(marks[0], 2));

			// A single date at midnight still spans an X range, so its point is drawn.
			IInputCurveForm day = new InputCurveForm();
			day.AddColumn("Giorno", ColType.date);
			day.AddColumn("Valore");
			day.AddData(new DateTime(2024, 5, 6).ToOADate(), 2);
			day.Graph.Size = new Size(320, 240);
			Assert.Single(Paint(day.Graph, out bitmap));
		}

		[Fact]
		public void Graph_ParabolaThroughThreePointsOrInferredFromOne()
		{
			IInputCurveForm form = NumberCurve(0, 0, 1, 1, 2, 0);
			form.Graph.Parabola = true;
			Bitmap bitmap;
			List<Point> m = Paint(form.Graph, out bitmap);
			// The midpoint between the first two marks is x = 0.5.
			double px = (m[0].X + m[1].X) / 2.0;
			// y = -x² + 2x: 0.75 at x = 0.5, where the chord is at 0.5.
			Assert.True(Near(bitmap, px, m[0].Y + 0.75 * (m[1].Y - m[0].Y), Color.Red));
			// The straight chord's midpoint has no red, which shows that the curve, not a segment,
			// is drawn.
			Assert.False(Near(bitmap, px, m[0].Y + 0.5 * (m[1].Y - m[0].Y), Color.Red));

			IInputCurveForm single = NumberCurve(2, 3);
			single.Graph.Parabola = true;
			m = Paint(single.Graph, out bitmap);
			Assert.Single(m);
			// -y/(3x²)·X² + 4y/3 through (2, 3) falls as X grows: above the point on its left,
			// below it on its right. Without the parabola a single point draws no line at all.
			Assert.True(Near(bitmap, m[0].X, m[0].Y, Color.Red));
			// Scans one pixel column from the top and returns the first Y with red near it, or -1
			// if there is none.
			Func<int, int> redAt = x => {
				for (int y = 0; y < bitmap.Height; y++)
					if (Near(bitmap, x, y, Color.Red)) return y;
				return -1;
			};
			// The red line lies at least 3 px above the mark 15 px to its left, and at least 3 px
			// below it 15 px to its right.
			Assert.InRange(redAt(m[0].X - 15), 0, m[0].Y - 3);
			Assert.InRange(redAt(m[0].X + 15), m[0].Y + 3, bitmap.Height);
		}
	}
}
