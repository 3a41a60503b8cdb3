// Stand-in for the MapGuide platform API's geometry classes (OSGeo.MapGuide Mg* geometry): each
// geometry wraps a NetTopologySuite geometry, which does the measuring; AGF bytes are WKB here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace OSGeo.MapGuide
{
	public class MgCoordinate : MgDisposable
	{
		internal readonly Coordinate Nts;

		internal MgCoordinate(Coordinate c)
		{
			Nts = c;
		}

		public double X { get { return Nts.X; } }
		public double Y { get { return Nts.Y; } }
		public double GetX() { return Nts.X; }
		public double GetY() { return Nts.Y; }
	}

	public class MgCoordinateCollection : Collection<MgCoordinate>
	{
		internal Coordinate[] ToNts()
		{
			return this.Select(c => c.Nts).ToArray();
		}
	}

	public class MgCoordinateIterator : MgDisposable
	{
		readonly Coordinate[] coordinates;
		int position = -1;

		internal MgCoordinateIterator(Coordinate[] coordinates)
		{
			this.coordinates = coordinates;
		}

		public bool MoveNext()
		{
			return ++position < coordinates.Length;
		}

		public MgCoordinate GetCurrent()
		{
			return new MgCoordinate(coordinates[position]);
		}
	}

	/// <summary>GeometryType codes: 1 point, 2 line string, 3 polygon, 4/5/6 their multi forms.</summary>
	public class MgGeometry : MgDisposable
	{
		internal readonly Geometry Nts;

		internal MgGeometry(Geometry g)
		{
			Nts = g;
		}

		internal static MgGeometry Wrap(Geometry g)
		{
			// Multi points, multi line strings and collections come back as plain MgGeometry here,
			// unlike MapGuide, which has the MgMultiPoint, MgMultiLineString and MgMultiGeometry
			// classes for them.
			if (g is Point) return new MgPoint((Point)g);
			if (g is LinearRing) return new MgLinearRing((LinearRing)g);
			if (g is LineString) return new MgLineString((LineString)g);
			if (g is Polygon) return new MgPolygon((Polygon)g);
			if (g is MultiPolygon) return new MgMultiPolygon((MultiPolygon)g);
			return new MgGeometry(g);
		}

		public int GeometryType
		{
			get { return (int)Nts.OgcGeometryType; }
		}

		public int GetGeometryType()
		{
			return GeometryType;
		}

		public MgEnvelope Envelope()
		{
			return new MgEnvelope(Nts.EnvelopeInternal);
		}

		public double GetArea()
		{
			return Nts.Area;
		}

		/// <summary>The length of a line, or the boundary length of an area.</summary>
		public double GetLength()
		{
			return Nts.Length;
		}
	}

	public class MgPoint : MgGeometry
	{
		internal MgPoint(Point p) : base(p)
		{
		}

		public MgCoordinate GetCoordinate()
		{
			return new MgCoordinate(Nts.Coordinate);
		}
	}

	public class MgLineString : MgGeometry
	{
		internal MgLineString(LineString l) : base(l)
		{
		}

		public MgCoordinateIterator GetCoordinates()
		{
			return new MgCoordinateIterator(Nts.Coordinates);
		}

		public MgCoordinate StartCoordinate
		{
			get { return new MgCoordinate(((LineString)Nts).StartPoint.Coordinate); }
		}

		public MgCoordinate EndCoordinate
		{
			get { return new MgCoordinate(((LineString)Nts).EndPoint.Coordinate); }
		}
	}

	public class MgLinearRing : MgLineString
	{
		internal MgLinearRing(LinearRing r) : base(r)
		{
		}
	}

	public class MgLinearRingCollection : Collection<MgLinearRing>
	{
	}

	public class MgPolygon : MgGeometry
	{
		internal MgPolygon(Polygon p) : base(p)
		{
		}

		public MgLinearRing GetExteriorRing()
		{
			return new MgLinearRing(((Polygon)Nts).Shell);
		}

		public int GetInteriorRingCount()
		{
			return ((Polygon)Nts).NumInteriorRings;
		}

		public MgLinearRing GetInteriorRing(int index)
		{
			return new MgLinearRing(((Polygon)Nts).Holes[index]);
		}
	}

	public class MgPolygonCollection : Collection<MgPolygon>
	{
	}

	public class MgMultiPolygon : MgGeometry
	{
		internal MgMultiPolygon(MultiPolygon m) : base(m)
		{
		}

		public int GetCount()
		{
			return Nts.NumGeometries;
		}

		public MgPolygon GetPolygon(int index)
		{
			return new MgPolygon((Polygon)Nts.GetGeometryN(index));
		}
	}

	/// <summary>An XY envelope; geometries are kept in XY, so Depth is 0.</summary>
	public class MgEnvelope : MgDisposable
	{
		internal readonly Envelope Nts;

		internal MgEnvelope(Envelope e)
		{
			Nts = e;
		}

		public MgEnvelope(double lowerLeftX, double lowerLeftY, double upperRightX, double upperRightY)
			: this(new Envelope(lowerLeftX, upperRightX, lowerLeftY, upperRightY))
		{
		}

		public double Width { get { return Nts.Width; } }
		public double Height { get { return Nts.Height; } }
		public double Depth { get { return 0; } }

		public MgCoordinate LowerLeftCoordinate
		{
			get { return new MgCoordinate(new Coordinate(Nts.MinX, Nts.MinY)); }
		}

		public MgCoordinate UpperRightCoordinate
		{
			get { return new MgCoordinate(new Coordinate(Nts.MaxX, Nts.MaxY)); }
		}

		public MgCoordinate GetLowerLeftCoordinate()
		{
			return LowerLeftCoordinate;
		}

		public MgCoordinate GetUpperRightCoordinate()
		{
			return UpperRightCoordinate;
		}
	}

	public class MgGeometryFactory : MgDisposable
	{
		static readonly GeometryFactory nts = GeometryFactory.Default;

		public MgCoordinate CreateCoordinateXY(double x, double y)
		{
			return new MgCoordinate(new Coordinate(x, y));
		}

		public MgCoordinate CreateCoordinateXYZ(double x, double y, double z)
		{
			return new MgCoordinate(new CoordinateZ(x, y, z));
		}

		public MgPoint CreatePoint(MgCoordinate coordinate)
		{
			return new MgPoint(nts.CreatePoint(coordinate.Nts));
		}

		public MgLineString CreateLineString(MgCoordinateCollection coordinates)
		{
			return new MgLineString(nts.CreateLineString(coordinates.ToNts()));
		}

		public MgLinearRing CreateLinearRing(MgCoordinateCollection coordinates)
		{
			return new MgLinearRing(nts.CreateLinearRing(coordinates.ToNts()));
		}

		public MgPolygon CreatePolygon(MgLinearRing outerRing, MgLinearRingCollection innerRings)
		{
			LinearRing[] holes = innerRings.Select(r => (LinearRing)r.Nts).ToArray();
			return new MgPolygon(nts.CreatePolygon((LinearRing)outerRing.Nts, holes));
		}

		public MgMultiPolygon CreateMultiPolygon(MgPolygonCollection polygons)
		{
			return new MgMultiPolygon(nts.CreateMultiPolygon(polygons.Select(p => (Polygon)p.Nts).ToArray()));
		}

		// Arcs and curve strings: used by the MapServer export only.
		public MgCurveSegment CreateArcSegment(MgCoordinate start, MgCoordinate end, MgCoordinate control)
		{
			return new MgCurveSegment(start, control, end);
		}

		public MgCurveString CreateCurveString(MgCurveSegmentCollection segments)
		{
			// Each arc becomes two straight segments through its start, control and end points.
			// Lengths measured here are therefore not arc lengths, as they are in MapGuide. The
			// result also reports geometry type 2, a line string, where MapGuide reports its own
			// curve string type.
			return new MgCurveString(nts.CreateLineString(segments.SelectMany(s => s.Points).ToArray()));
		}
	}

	/// <summary>An arc segment: its start, control and end coordinates.</summary>
	public class MgCurveSegment : MgDisposable
	{
		internal readonly Coordinate[] Points;

		internal MgCurveSegment(MgCoordinate start, MgCoordinate control, MgCoordinate end)
		{
			Points = new[] { start.Nts, control.Nts, end.Nts };
		}
	}

	/// <summary>A curve string, kept as the line through its segments' points; not a line string.</summary>
	public class MgCurveString : MgGeometry
	{
		internal MgCurveString(LineString l) : base(l)
		{
		}
	}

	public class MgCurveSegmentCollection : Collection<MgCurveSegment>
	{
	}

	/// <summary>Geometry to and from bytes; the bytes are WKB, which this class reads back.</summary>
	public class MgAgfReaderWriter : MgDisposable
	{
		public MgGeometry Read(MgByteReader agf)
		{
			return MgGeometry.Wrap(new WKBReader().Read(agf.Bytes));
		}

		public MgByteReader Write(MgGeometry geometry)
		{
			if (geometry == null)
				throw new MgNullArgumentException("MgAgfReaderWriter.Write: no geometry");
			return new MgByteReader(new WKBWriter().Write(geometry.Nts));
		}
	}

	public class MgWktReaderWriter : MgDisposable
	{
		public string Write(MgGeometry geometry)
		{
			return new WKTWriter().Write(geometry.Nts);
		}
	}
}
