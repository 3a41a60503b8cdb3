// Stand-in for AutoCAD's 2D geometry (Autodesk.AutoCAD.Geometry): points, tolerances and the closest
// point of a polyline to a given point.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
	public struct Point2d
	{
		public Point2d(double x, double y) : this()
		{
			X = x;
			Y = y;
		}

		public double X { get; private set; }
		public double Y { get; private set; }

		internal double GetDistanceTo(Point2d point)
		{
			return Math.Sqrt((X - point.X) * (X - point.X) + (Y - point.Y) * (Y - point.Y));
		}

		public bool IsEqualTo(Point2d point, Tolerance tolerance)
		{
			return GetDistanceTo(point) <= tolerance.EqualPoint;
		}

		public static bool operator ==(Point2d a, Point2d b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Point2d a, Point2d b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Point2d && this == (Point2d)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ Y.GetHashCode();
		}
	}

	public class Point2dCollection : List<Point2d>
	{
	}

	public struct Tolerance
	{
		/// <summary>Only points are compared here, so only the point tolerance is kept.</summary>
		public Tolerance(double equalVector, double equalPoint) : this()
		{
			EqualPoint = equalPoint;
		}

		internal double EqualPoint { get; private set; }
	}

	public class PointOnCurve2d
	{
		internal PointOnCurve2d(Point2d point)
		{
			Point = point;
		}

		public Point2d Point { get; private set; }
	}

	public class PolylineCurve2d
	{
		readonly Point2d[] vertices;

		public PolylineCurve2d(Point2dCollection points)
		{
			vertices = points.ToArray();
		}

		/// <summary>The point of the polyline nearest to the given one (the first such on a tie).</summary>
		public PointOnCurve2d GetClosestPointTo(Point2d point)
		{
			Point2d best = vertices[0];
			for (int i = 0; i + 1 < vertices.Length; i++)
			{
				Point2d a = vertices[i], b = vertices[i + 1];
				double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
				double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / len2));
				Point2d p = new Point2d(a.X + t * dx, a.Y + t * dy);
				if (p.GetDistanceTo(point) < best.GetDistanceTo(point))
					best = p;
			}
			return new PointOnCurve2d(best);
		}
	}
}
