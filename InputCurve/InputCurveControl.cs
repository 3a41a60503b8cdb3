/*
 * Draws a line or parabola graph from the first two columns of a DataTable, with column 0 as X and
 * column 1 as Y. OnPaint strips the border, title, X label and rotated Y label from the client
 * area, then passes what is left to drawPoints. drawPoints reads the rows and works out axis
 * ranges and ticks, drawing the grid, labels, marks and curve. It then rewrites the shared points
 * array in pixel coordinates, and HitTest reads that array. Every property setter calls
 * Invalidate, so any change redraws the graph.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Data;
using InputCurve;
using ExtMath;

namespace InputCurve
{
	[ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IInputCurveControl)),
	Guid("2BE64473-B2D7-4F54-9199-F896BEB771DE")]
	public class InputCurveControl : System.Windows.Forms.Control, IInputCurveControl
	{
		/// <summary>
		/// Tick steps for date axes, in OLE Automation date units (days): one minute, one hour, one
		/// day and one week. The trailing 0 ends the search loop in drawPoints.
		/// </summary>
		static double[] DateIntervals = {1/1440d, 1/24d, 1, 7, 0};
		/// <summary>
		/// Tick steps for time axes, in seconds, from one second up to one day. The trailing 0 ends
		/// the search loop.
		/// </summary>
		static double[] TimeIntervals = {1, 10, 60, 600, 3600, 21600, 86400, 0};

		private DataTable m_dataTable = null;
		/// <summary>
		/// Keyed by DataRow; the bool value marks that row's point as highlighted.
		/// </summary>
		private Hashtable m_highlights = null;
		private string m_xLabel = "";
		private string m_yLabel = "";
		private int m_markSize = 2;
		private int m_tickSize = 4;
		private bool m_flagParabola = false;
		private bool m_flagParabolaToZero = false;
		private BorderStyle m_borderStyle = BorderStyle.Fixed3D;
		private Color m_lineColor = Color.Red;
		private Color m_lineColor2 = Color.Blue;
		private Color m_markColor = Color.Green;
		private Color m_axisColor = Color.Gray;
		private Color m_gridColor = Color.LightGray;
		/// <summary>
		/// One row per data point, holding [x, y]. It is filled with data values first and then
		/// overwritten in place with pixel coordinates while painting.
		/// </summary>
		private double[,] points = null;

		public InputCurveControl()
		{
		}

		[Category("Data")]
		public DataTable DataTable
		{
			get { return(m_dataTable); }
			set { m_dataTable = value; Invalidate(); }
		}
		/// <summary>
		/// Reset and ShouldSerialize pairs follow the WinForms designer convention for resetting a
		/// property and deciding whether to persist it.
		/// </summary>
		public void ResetDataTable()
		{
			m_dataTable = null;
		}
		public bool ShouldSerializeDataTable()
		{
			return(m_dataTable!=null);
		}
		[Browsable(false)]
		public Hashtable Highlights
		{
			get { return(m_highlights); }
			set { m_highlights = value; Invalidate(); }
		}
		public void ResetHighlights()
		{
			m_highlights = null;
		}
		public bool ShouldSerializeHighlights()
		{
			return(m_highlights!=null);
		}
		[Category("Appearance"),DefaultValue(BorderStyle.Fixed3D)]	
		public BorderStyle BorderStyle
		{
			get { return(m_borderStyle); }
			set 
			{ 
				if(m_borderStyle!=value)
				{
					m_borderStyle = value; Invalidate(); 
				}
			}
		}
		
		[Category("Appearance"),Description("The line color used to draw the graph.")]
		public virtual Color LineColor
		{
			get { return(m_lineColor); }
			set 
			{ 
				if(m_lineColor!=value)
				{
					m_lineColor = value; Invalidate(); 
				}
			}
		}
		public void ResetLineColor()
		{
			LineColor = Color.Red;
		}
		public bool ShouldSerializeLineColor()
		{
			return(LineColor!=Color.Red);
		}
		
		[Category("Appearance"),Description("Alternate line color for segments between highlighted points.")]
		public virtual Color LineColor2
		{
			get { return(m_lineColor2); }
			set 
			{ 
				if(m_lineColor2!=value)
				{
					m_lineColor2 = value; Invalidate(); 
				}
			}
		}
		public void ResetLineColor2()
		{
			LineColor2 = Color.Blue;
		}
		public bool ShouldSerializeLineColor2()
		{
			return(LineColor2!=Color.Blue);
		}

		[Category("Appearance"),Description("The mark color used to draw the input points.")]
		public virtual Color MarkColor
		{
			get { return(m_markColor); }
			set 
			{ 
				if(m_markColor!=value)
				{
					m_markColor = value; Invalidate(); 
				}
			}
		}
		public void ResetMarkColor()
		{
			MarkColor = Color.Green;
		}
		public bool ShouldSerializeMarkColor()
		{
			return(MarkColor!=Color.Green);
		}
		
		[Category("Appearance"),Description("The axis color used to draw the axes.")]
		public virtual Color AxisColor
		{
			get { return(m_axisColor); }
			set 
			{ 
				if(m_axisColor!=value)
				{
					m_axisColor = value; Invalidate(); 
				}
			}
		}
		public void ResetAxisColor()
		{
			AxisColor = Color.Gray;
		}
		public bool ShouldSerializeAxisColor()
		{
			return(AxisColor!=Color.Gray);
		}
		
		[Category("Appearance"),Description("The grid color.")]
		public virtual Color GridColor
		{
			get { return(m_gridColor); }
			set 
			{ 
				if(m_gridColor!=value)
				{
					m_gridColor = value; Invalidate(); 
				}
			}
		}
		public void ResetGridColor()
		{
			GridColor = Color.LightGray;
		}
		public bool ShouldSerializeGridColor()
		{
			return(GridColor!=Color.LightGray);
		}
	
		[Category("Axes"),DefaultValue(""),Description("The X axis label.")]
		public string XLabel
		{
			get { return(m_xLabel); }
			set 
			{ 
				if(m_xLabel!=value)
				{
					m_xLabel = value; Invalidate(); 
				}
			}
		}
		[Category("Axes"),DefaultValue(""),Description("The Y axis label.")]
		public string YLabel
		{
			get { return(m_yLabel); }
			set 
			{ 
				if(m_yLabel!=value)
				{
					m_yLabel = value; Invalidate(); 
				}
			}
		}
		[Category("Appearance"),DefaultValue(2),Description("The mark size for the points.")]
		public int MarkSize
		{
			get { return(m_markSize); }
			set 
			{ 
				if(m_markSize!=value)
				{
					m_markSize = value; Invalidate(); 
				}
			}
		}
		
		[Category("Axes"),DefaultValue(4),Description("The tick size for the axes.")]
		public int TickSize
		{
			get { return(m_tickSize); }
			set 
			{ 
				if(m_tickSize!=value)
				{
					m_tickSize = value; Invalidate(); 
				}
			}
		}
		[Category("Behavior"),DefaultValue(false),Description("Draw a parabola when there are 3 points or 1 point? (with 1 point, infer the other two)")]
		public bool Parabola
		{
			get { return(m_flagParabola); }
			set 
			{ 
				if(m_flagParabola!=value)
				{
					m_flagParabola = value; Invalidate(); 
				}
			}
		}
		[Category("Behavior"),DefaultValue(false),Description("Extend the X range to include the rightmost 0 of the parabola?")]
		public bool ParabolaToZero
		{
			get { return(m_flagParabolaToZero); }
			set 
			{ 
				if(m_flagParabolaToZero!=value)
				{
					m_flagParabolaToZero = value; Invalidate(); 
				}
			}
		}
		/// <summary>
		/// Returns the index of the first point whose pixel position lies within range pixels of
		/// position on both axes, or -1. It relies on points having been converted to pixels by the
		/// most recent paint.
		/// </summary>
		public int HitTest(Point position, int range)
		{
			int npoints, i;
			
			if(points!=null)
			{
				npoints = points.GetLength(0);
				for(i=0;i<npoints;i++)
				{
					if(Math.Abs(position.X-points[i,0])<=range && Math.Abs(position.Y-points[i,1])<=range)
					{
						return(i);
					}
				}	
			}
			return(-1);
		}
		/// <summary>
		/// Widens [min, max] outward to round values and picks a power-of-ten tick. For example,
		/// min=3 and max=87 give range 84 and log10 1.92. The rounding step is 10^floor(1.22)=10,
		/// so min becomes 0 and max becomes 90, and tick=10^floor(1.72)=10.
		/// </summary>
		private static void adjust(ref double min, ref double max, ref double tick)
		{
			double range = max-min;
			double e;

			if(range>0)
			{
				e = Math.Log10(range);
				min = Math.Floor(min/Math.Pow(10,Math.Floor(e-.7)))*Math.Pow(10,Math.Floor(e-.7));
				max = Math.Ceiling(max/Math.Pow(10,Math.Floor(e-.7)))*Math.Pow(10,Math.Floor(e-.7));
				tick = Math.Pow(10,Math.Floor(e - .2));
			}
			else
			{
				// A zero range, such as 5..5, becomes 4..6 so the span is never zero, and tick 0
				// turns off grid lines.
				min = Math.Floor(min-.001);
				max = Math.Ceiling(max+.001);
				tick = 0;
			}
		}
		/// <summary>
		/// Fits y = a*x^2 + b*x + c exactly through the first three points by solving the 3x3
		/// system whose rows are [x^2, x, 1] against y.
		/// </summary>
		private void evalParabola(double[,] points, ref double a, ref double b, ref double c)
		{

			Matrix A = new Matrix(3,3);
			Matrix B = new Matrix(3,1);
			int i;
			Matrix X;

			for(i=0;i<3;i++)
			{
				A[i,0] = points[i,0]*points[i,0];
				A[i,1] = points[i,0];
				A[i,2] = 1;
				B[i,0] = points[i,1];
			}
			X = A.Solve(B);
			a = X[0,0];
			b = X[1,0];
			c = X[2,0];
		}
		/// <summary>
		/// Formats an axis value according to the X column type. Dates and datetimes are OA dates,
		/// and times are seconds.
		/// </summary>
		private string formatLabel(double value, ColType colType)
		{
			switch(colType)
			{
				case ColType.number: 
					break;
				case ColType.date:
				{
					return(DateTime.FromOADate(value).ToString("d"));
				}
				case ColType.time: 
				{
					return(TimeSpan.FromSeconds(value).ToString());
				}
				case ColType.datetime:
				{
					// The space between date and time parts becomes a line break, so the label
					// stacks onto two lines.
					return(DateTime.FromOADate(value).ToString("G").Replace(' ','\n'));
				}
			}
			return(value.ToString());
		}
		/// <summary>
		/// Numeric labels are centred below the anchor point. The other types are drawn rotated,
		/// reading upward and ending at the anchor, so they hang below the axis.
		/// </summary>
		private void drawLabel(Graphics g, string label, SolidBrush textBrush, float x, float y, ColType colType)
		{
			StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
			switch(colType)
			{
				case ColType.number: 
				{
					sf.Alignment = StringAlignment.Center;
					g.DrawString(label, this.Font, textBrush, x, y, sf);
					break;
				}
				default:
				{
					sf.Alignment = StringAlignment.Far;
					sf.LineAlignment = StringAlignment.Center;
					// After a -90 degree rotation, drawing at (-y, x) lands the anchor back at
					// screen point (x, y).
					g.RotateTransform(-90);
					g.DrawString(label, this.Font, textBrush, -y, x, sf);
					g.ResetTransform();
					break;
				}
			}
		}
		/// <summary>
		/// Builds the graph inside rectangle r. x0..x1 and y1..y2 hold the data extents and are
		/// widened for the parabola and rounded to ticks before being mapped to pixels.
		/// </summary>
		private void drawPoints(Graphics g, Rectangle r, SolidBrush textBrush)
		{
			Pen[] linePens;
			Pen markPen = new Pen(m_markColor);
			Pen axisPen = new Pen(m_axisColor);
			Pen gridPen = new Pen(m_gridColor);
			
			int i, npoints = 0;
			double x = 0, x0 = 0, x1 = 0, x2 = 0;
			double y = 0, y0 = 0, y1 = 0, y2 = 0;
			double A = 0, B = 0, C = 0;
			double xTick = 0, yTick = 0;
			DataRow row;
			ColType colType = ColType.number;
			bool[] highlighted = null;
			double[] intervals = null;
			object val;


			linePens = new Pen[2];
			linePens[0] = new Pen(m_lineColor);
			linePens[1] = new Pen(m_lineColor2);
			// Cleared first so that HitTest finds nothing when the table is empty or missing.
			points = null;
			if(m_dataTable!=null)
			{
				if(m_dataTable.Columns.Count>0)
				{
					// The X column type comes from column 0's ColType extended property and
					// defaults to number.
					val = m_dataTable.Columns[0].ExtendedProperties["ColType"]; 
					if(val!=null)
					{
						colType = (ColType)val;
					}
				}
				npoints = m_dataTable.Rows.Count;
				if(npoints>0)
				{
					points = new double[npoints,2];
					highlighted = new bool[npoints];
				}
			}
			for(i=0;i<npoints;i++)
			{
				row = m_dataTable.Rows[i];
				switch(colType)
				{
					case ColType.number: 
									// These casts throw if the cell types do not match the column
									// type. OnPaint catches that and prints the message.
									x = (double)row[0]; 
									break;
					case ColType.date:
					case ColType.datetime: 
									x = ((DateTime)row[0]).ToOADate();
									break;
					case ColType.time: 
									x = ((TimeSpan)row[0]).TotalSeconds;
									break;
					default: 
									throw(new NotSupportedException());
				}
				y = (double)row[1];
				points[i,0] = x;
				points[i,1] = y;
				// Rows missing from the highlight table count as not highlighted.
				if(m_highlights!=null && m_highlights.Contains(row))
				{
					highlighted[i] = (bool)m_highlights[row];
				}
				else
				{
					highlighted[i] = false;
				}
				
				if(i==0)
				{
					x0 = x1 = x;
					y1 = y2 = y;
				}
				else
				{
					if(x<x0)
					{
						x0 = x;
					}
					if(y<y1)
					{
						y1 = y;
					}
					if(x>x1)
					{
						x1 = x;
					}
					if(y>y2)
					{
						y2 = y;
					}
				}
			}
			if(m_flagParabola)
			{
				switch(npoints)
				{
					case 0: 
					{
						if(this.DesignMode)
						{
							A = -1;
							B = 1;
							C = 1;
							x0 = -1;
							x1 = 1;
							y1 = -1;
							y2 = 1;
						}
						break;
					}
					case 1: 
					{
						// A single positive point infers a downward parabola through it, with its
						// vertex on the Y axis. For the point (2, 3) this gives A=-0.25, B=0 and
						// C=4. The curve passes through (2, 3), peaks at (0, 4) and reaches zero
						// at x=4, which sets the ranges 0..4 and 0..4.
						if(x>0 && y>0)
						{
							A = -y/3/x/x;
							B = 0;
							C = 4*y/3;
							
							x0 = 0;
							x1 = 2*x;
							y1 = 0;
							y2 = C;
						}
						break;
					}
					case 3: 
					{
						// With exactly three points, the curve passes through all of them. Any
						// other count leaves A at 0, so the polyline is drawn instead.
						evalParabola(points, ref A, ref B, ref C);
						break;
					}
				}
				// The single-point case already set its own ranges, so it skips the root and
				// vertex widening below.
				if(A!=0 && npoints!=1)
				{
					if(m_flagParabolaToZero)
					{
						// Extends the X range to the larger root of A*x^2+B*x+C=0 and pulls the Y
						// range to include 0.
						double xroot = Math.Sqrt(B*B - 4*A*C);
						double x1root = (-B+xroot)/2/A;
						double x2root = (-B-xroot)/2/A;
						x = Math.Max(x1root,x2root);
						if(x>x1)
						{
							x1 = x;
							if(y1>0)
							{
								y1 = 0;
							}
							if(y2<0)
							{
								y2 = 0;
							}
						}
					}
					// The vertex lies at x=-B/2A with y=C-B^2/4A. It widens the Y range only when
					// it falls inside the X range.
					x = -B/2/A;
					if(x>x0 && x<x1)
					{
						y = C - B*B/4/A;
						if(y<y1)
						{
							y1 = y;
						}
						if(y>y2)
						{
							y2 = y;
						}
					}
				}
			}
			if(colType==ColType.number)
			{
				adjust(ref x0, ref x1, ref xTick);
			}
			else
			{
				double range = x1-x0;

				switch(colType)
				{
					case ColType.date: 
					case ColType.datetime: 
					{
						// This is the fallback for ranges too wide for any entry in DateIntervals.
						// For example, a range of 100 days gives a tick of 13 days.
						xTick = Math.Ceiling(range/8);	// Maximum 8 date labels along X axis
						intervals = DateIntervals;
						break;
					}
					case ColType.time: 
					{
						x0 = Math.Floor(x0);
						x1 = Math.Ceiling(x1);
						// The fallback is a whole number of days. For example, a range of
						// 1,000,000 s gives ceil(1.45)*86400 = 172800.
						xTick = Math.Ceiling(range/(8*86400))*86400;
						intervals = TimeIntervals;
						break;
					}
				}
				// Picks the first interval whose tenfold value covers the range. For example, a
				// time range of 5000 s gives 600, and a 3-day date range gives 1.
				for(i=0;intervals[i]!=0;i++)
				{
					if(range<=intervals[i]*10)
					{
						xTick = intervals[i];
						break;
					}
				}
				// Snaps both ends outward to tick multiples. If they coincide, the end is pushed
				// one tick further so xSpan is never divided by zero.
				x0 = Math.Floor(x0/xTick)*xTick;
				x1 = Math.Ceiling(x1/xTick)*xTick;
				if(x1==x0)
				{
					x1 = x0+xTick;
				}
			}
			adjust(ref y1, ref y2, ref yTick);
			
			string minX = formatLabel(x0, colType);
			string maxX = formatLabel(x1, colType);
			string minY = y1.ToString();
			string maxY = y2.ToString();
			
			SizeF sizeMinX = g.MeasureString(minX, this.Font, r.Width);
			SizeF sizeMaxX = g.MeasureString(maxX, this.Font, r.Width);
			SizeF sizeMinY = g.MeasureString(minY, this.Font, r.Width);
			SizeF sizeMaxY = g.MeasureString(maxY, this.Font, r.Width);

			// The widest Y label sets the left margin. Half the top label height keeps the top
			// label from being clipped at its centred position.
			float axisOffset = Math.Max(sizeMinY.Width, sizeMaxY.Width);
			StringFormat centerFormat = new StringFormat(StringFormatFlags.NoWrap);
			StringFormat rightMiddleFormat = new StringFormat(StringFormatFlags.NoWrap);
			centerFormat.Alignment = StringAlignment.Center;
			rightMiddleFormat.Alignment = StringAlignment.Far;
			rightMiddleFormat.LineAlignment = StringAlignment.Center;
			
			float left = r.Left+axisOffset+m_tickSize;
			float top = r.Top+sizeMaxY.Height/2;
			float right = r.Right-(sizeMaxX.Width/2)-4;
			float bottom = r.Bottom-sizeMinX.Height-m_tickSize;
			
			switch(colType)
			{
				case ColType.date: 
				case ColType.datetime: 
				case ColType.time: 
				{
					// Rotated X labels swap width and height, so the bottom margin must fit the
					// longer label's width.
					right = r.Right-(sizeMaxX.Height/2)-4;
					bottom = r.Bottom-Math.Max(sizeMinX.Width, sizeMaxX.Width)-m_tickSize;
					break;
				}
			}
			drawLabel(g,minX,textBrush,left,bottom+m_tickSize,colType);
			drawLabel(g,maxX,textBrush,right,bottom+m_tickSize,colType);
			g.DrawString(minY,this.Font,textBrush,r.Left+axisOffset,bottom,rightMiddleFormat);
			g.DrawString(maxY,this.Font,textBrush,r.Left+axisOffset,top,rightMiddleFormat);
			// xSpan and ySpan are pixels per data unit, used to map every value in the plot.
			double xSpan = (right-left)/(x1-x0);
			double ySpan = (bottom-top)/(y2-y1);
			if(xTick!=0)
			{
				// Grid lines step out from max(x0, 0) upward and from min(x1, 0) downward,
				// stopping short of the ends, which get their own labels. Zero is drawn separately
				// below.
				x = Math.Max(x0,0)+xTick;
				while(x<x1)
				{
					float px = (float)(left+(x-x0)*xSpan);
					drawLabel(g, formatLabel(x, colType),textBrush, px, bottom+m_tickSize, colType);
					g.DrawLine(gridPen,px,top,px,bottom+m_tickSize);
					x+=xTick;
				}
				x = Math.Min(x1,0)-xTick;
				while(x>x0)
				{

					float px = (float)(left+(x-x0)*xSpan);
					drawLabel(g, formatLabel(x, colType),textBrush, px, bottom+m_tickSize, colType);
					g.DrawLine(gridPen,px,top,px,bottom+m_tickSize);
					x-=xTick;
				}
			}
			if(yTick!=0)
			{
				y = Math.Max(y1,0)+yTick;
				while(y<y2)
				{
					float py = (float)(bottom-(y-y1)*ySpan);
					g.DrawString(y.ToString(),this.Font,textBrush,r.Left+axisOffset,py,rightMiddleFormat);
					g.DrawLine(gridPen,left-m_tickSize,py,right,py);
					y+=yTick;
				}
				y = Math.Min(y2,0)-yTick;
				while(y>y1)
				{
					float py = (float)(bottom-(y-y1)*ySpan);
					g.DrawString(y.ToString(),this.Font,textBrush,r.Left+axisOffset,py,rightMiddleFormat);
					g.DrawLine(gridPen,left-m_tickSize,py,right,py);
					y-=yTick;
				}
			}
			g.DrawLine(axisPen, left,top,left,bottom+m_tickSize);
			g.DrawLine(axisPen, left-m_tickSize,top,right,top);
			g.DrawLine(axisPen, right,top,right,bottom+m_tickSize);
			g.DrawLine(axisPen, left-m_tickSize,bottom,right,bottom);
			// When the range spans zero, a zero axis line is drawn in the axis color.
			if(x0<0 && x1>0)
			{
				x = left + (0-x0)*xSpan;
				drawLabel(g, formatLabel(0, colType),textBrush, (float)x, (float)(bottom+m_tickSize), colType);
				g.DrawLine(axisPen,(float)x, (float)(top), (float)x, (float)(bottom+m_tickSize));
			}
			if(y1<0 && y2>0)
			{
				y = bottom - (0-y1)*ySpan;
				g.DrawString("0",this.Font,textBrush,r.Left+axisOffset,(float)y,rightMiddleFormat);
				g.DrawLine(axisPen,left-m_tickSize,(float)y,right,(float)y);
			}
			for(i=0;i<npoints;i++)
			{
				// Converts each point to pixels in place, flipping Y because screen Y grows
				// downward. HitTest later reads these values.
				points[i,0] = left+(points[i,0]-x0)*xSpan;
				points[i,1] = bottom-(points[i,1]-y1)*ySpan;
				
				g.DrawRectangle(markPen, (float)(points[i,0]-m_markSize),(float)(points[i,1]-m_markSize),(float)(m_markSize*2),(float)(m_markSize*2));
				// A highlighted point gets a second square twice the size around its mark.
				if(highlighted[i])
				{
					g.DrawRectangle(markPen, (float)(points[i,0]-m_markSize*2),(float)(points[i,1]-m_markSize*2),(float)(m_markSize*4),(float)(m_markSize*4));
				}
			}
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			if(m_flagParabola && A!=0)
			{
				double xa = left, ya = 0, xb = left, yb = 0;

				g.SetClip(RectangleF.FromLTRB(left,top,right+1,bottom+1));
				// Samples the curve every 8 pixels and clips it to the plot area. The first pass
				// only seeds ya, since xb equals xa.
				for(xb=left;xb<right;xb+=8)
				{
					x = (xb-left)/xSpan + x0;
					y = A*x*x+B*x+C;
					yb = bottom-(y-y1)*ySpan;
					if(xb!=xa)
					{
						g.DrawLine(linePens[0], (float)xa, (float)ya, (float)xb, (float)yb);
					}
					xa = xb;
					ya = yb;
				}
				// Closes the last partial step by evaluating the curve exactly at x1.
				if(xa<right)
				{
					y = A*x1*x1+B*x1+C;
					yb = bottom-(y-y1)*ySpan;
					g.DrawLine(linePens[0], (float)xa, (float)ya, (float)right, (float)yb);
				}
			}
			else
			{
				int lineNo;
				
				// The pen switches at each highlighted point. For example, if point 2 is
				// highlighted, segments 0-1 and 1-2 use LineColor and the segments from 2 onward
				// use LineColor2, until the next highlighted point.
				for(lineNo=i=0;i<npoints-1;i++)
				{
					if(highlighted[i])
					{
						lineNo++;
					}
					g.DrawLine(linePens[lineNo%2], (float)points[i,0], (float)points[i,1], (float)points[i+1,0], (float)points[i+1,1]);
				}
			}
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			markPen.Dispose();
			axisPen.Dispose();
			gridPen.Dispose();
			linePens[0].Dispose();
			linePens[1].Dispose();
		}
		/// <summary>
		/// Each decoration takes its space from r in turn: the border, then Text at the top, then
		/// XLabel at the bottom, then YLabel down the left side.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);

			SolidBrush textBrush = new SolidBrush(this.ForeColor);
			Rectangle r = this.ClientRectangle;
			RectangleF rf;
			SizeF size;
			StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap);
			
			fmt.Alignment = StringAlignment.Center;
			fmt.Trimming = StringTrimming.EllipsisCharacter;
			if(m_borderStyle!=BorderStyle.None)
			{
				int hSize = SystemInformation.Border3DSize.Width;
				int vSize = SystemInformation.Border3DSize.Height;
				
				ControlPaint.DrawBorder3D(pe.Graphics, r, m_borderStyle==BorderStyle.Fixed3D? Border3DStyle.Sunken : Border3DStyle.Flat);
				r = Rectangle.FromLTRB(r.Left+hSize, r.Top+vSize, r.Right-hSize, r.Bottom-vSize);
			}
			if(this.Text.Length>0)
			{
				size = pe.Graphics.MeasureString(this.Text, this.Font, r.Width, fmt);
				pe.Graphics.DrawString(this.Text, this.Font, textBrush, r, fmt);
				r = Rectangle.FromLTRB(r.Left, r.Top+(int)size.Height, r.Right, r.Bottom);
			}
			if(m_xLabel!=null && m_xLabel.Length>0)
			{
				size = pe.Graphics.MeasureString(m_xLabel, this.Font, r.Width, fmt);
				rf = new RectangleF((r.Left+(r.Width-size.Width)/2),r.Bottom-size.Height,size.Width,size.Height);
				pe.Graphics.DrawString(m_xLabel, this.Font, textBrush, rf, fmt);
				r = Rectangle.FromLTRB(r.Left,r.Top,r.Right,r.Bottom-(int)size.Height);
			}
			if(m_yLabel!=null && m_yLabel.Length>0)
			{
				size = pe.Graphics.MeasureString(m_yLabel, this.Font, r.Height);
				// In rotated coordinates, the negative X centres the label vertically on the
				// remaining area, and r.Left becomes its screen X.
				rf = new RectangleF(((r.Height-size.Width)/2-r.Bottom),r.Left,size.Width,size.Height);
				pe.Graphics.RotateTransform(-90);
				pe.Graphics.DrawString(m_yLabel, this.Font, textBrush, rf);
				pe.Graphics.ResetTransform();
				r = Rectangle.FromLTRB(r.Left+(int)size.Height,r.Top,r.Right,r.Bottom);
			}
			// Drawing errors, such as a bad cell cast, are shown as text in the control instead of
			// being raised from the paint event.
			try
			{
				this.drawPoints(pe.Graphics, r, textBrush);
			}
			catch(Exception e)
			{
				pe.Graphics.DrawString(e.Message+"\n"+e.StackTrace, this.Font, textBrush, r);
			}
			textBrush.Dispose();
			fmt.Dispose();
		}

		/// <summary>
		/// The layout depends on the client size and the title, so both changes force a full
		/// redraw.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			this.Invalidate();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
			this.Invalidate();
		}
	}
}
