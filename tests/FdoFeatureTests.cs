/*
 * Tests the FDO_Com component on a host that registers three database-backed layers for areas
 * (PARTICELLE), lines (CONDOTTE) and points (POZZI) and connects them. Each test builds its own
 * host through Started and disposes it at the end. Shapes come from FdoHost.Shape, where the first
 * number of each contour array is that contour's parent id: -1 for an outer ring, and the index of
 * the outer ring for a hole. Features are inserted and then read back as WKT, measures, existence
 * codes, checkout state and polyline operations. Each call's integer code is asserted for good
 * keys, missing keys, unknown layers and wrong geometry types.
 */
using System.Linq;
using FDO_Com;
using Xunit;

namespace Program.Tests
{
	/// <summary>The features of the layers' classes, through FDO_Com.</summary>
	[Collection("FDO")]
	public class FdoFeatureTests
	{
		/// <summary>
		/// Contour 0 is the 10×10 outer ring (parent -1) and contour 1 is a 2×2 hole inside it
		/// (parent 0), so the area is 100 - 4 = 96, as several tests assert.
		/// </summary>
		static readonly CADObject SquareWithHole = FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10), FdoHost.Square(0, 4, 4, 2));
		/// <summary>
		/// The leading 0 is the parent id that Shape gives every point, and the pairs after it are
		/// (0,0), (10,0), (10,10): two segments of length 10, so 20 in all.
		/// </summary>
		static readonly CADObject Line = FdoHost.Shape(CADGeomtryType.PL, new double[] { 0, 0, 0, 10, 0, 10, 10 });

		/// <summary>The host with the database's classes PARTICELLE (areas), CONDOTTE (lines) and POZZI (points) connected.</summary>
		static FdoHost Started()
		{
			var host = new FdoHost();
			// Layer adds each layer to host.Data before Start passes that registry to Init. Start
			// asserts that each Connect returns 0, so a layer that fails to connect fails the test
			// here.
			host.Start(host.Layer("PARTICELLE", "POL"), host.Layer("CONDOTTE", "PL"), host.Layer("POZZI", "BLK"));
			return host;
		}

		[Fact]
		public void InsertFeatureWritesPointsLinesPolygonsWithHolesAndMultipolygonsAndUpdatesThem()
		{
			using (FdoHost host = Started())
			{
				// The point shape {0, 1, 2} is parent 0 followed by one pair, the point (1, 2),
				// which GetWKT gives back as "POINT (1 2)".
				Assert.Equal(0, host.Fdo.InsertFeature("POZZI", "W1", FdoHost.Shape(CADGeomtryType.PNT, new double[] { 0, 1, 2 }), false));
				Assert.Equal(0, host.Fdo.InsertFeature("CONDOTTE", "C1", Line, false));
				Assert.Equal(0, host.Fdo.InsertFeature("PARTICELLE", "P1", SquareWithHole, false));
				// Both squares have parent -1, so they are two separate outer rings: 2×2 + 3×3 =
				// 13.
				Assert.Equal(0, host.Fdo.InsertFeature("PARTICELLE", "P2", FdoHost.Shape(CADGeomtryType.MPG, FdoHost.Square(-1, 0, 0, 2), FdoHost.Square(-1, 5, 5, 3)), false));
				Assert.Equal("POINT (1 2)", host.Fdo.GetWKT("POZZI", "W1"));
				Assert.Equal(20, host.Fdo.GetLength("CONDOTTE", "C1"));
				Assert.Equal(96, host.Fdo.GetArea("PARTICELLE", "P1"));
				Assert.Equal(13, host.Fdo.GetArea("PARTICELLE", "P2"));

				// With the last argument true, P1 is replaced by a square with no hole, so the
				// area goes from 96 to 100.
				Assert.Equal(0, host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10)), true));
				Assert.Equal(100, host.Fdo.GetArea("PARTICELLE", "P1"));
				// A polyline with no contours has no points, and InsertFeature returns 2 instead
				// of 0.
				Assert.Equal(2, host.Fdo.InsertFeature("CONDOTTE", "C2", FdoHost.Shape(CADGeomtryType.PL), false));
			}
		}

		[Fact]
		public void RemoveFeatureDeletesTheFeature()
		{
			using (FdoHost host = Started())
			{
				host.Fdo.InsertFeature("CONDOTTE", "C1", Line, false);
				Assert.Equal(0, host.Fdo.RemoveFeature("CONDOTTE", "C1"));
				// After the removal there is no record left, which CheckFeatureExistence reports
				// as -1.
				Assert.Equal(-1, host.Fdo.CheckFeatureExistence("CONDOTTE", "C1"));
			}
		}

		[Fact]
		public void FeaturesAreListedAndCheckedForTheirGeometry()
		{
			using (FdoHost host = Started())
			{
				host.Fdo.InsertFeature("PARTICELLE", "P1", SquareWithHole, false);
				// AddRecord writes only the CODICE key, so P2 exists as a record without a
				// geometry.
				FdoHost.AddRecord("PARTICELLE", "P2");
				string[] keys = null;
				// Geometry-less records are still listed: the return value is the count, and keys
				// is filled in key order.
				Assert.Equal(2, host.Fdo.GetLayerFeatures("PARTICELLE", ref keys));
				Assert.Equal(new[] { "P1", "P2" }, keys);
				Assert.True(host.Fdo.CheckLayerFDO("PARTICELLE"));
				// STRADE was never registered or connected.
				Assert.False(host.Fdo.CheckLayerFDO("STRADE"));

				// The codes are 0 for a record with a geometry, 1 for a record without one, -1 for
				// no record, and 2 for a layer that is not connected.
				Assert.Equal(0, host.Fdo.CheckFeatureExistence("PARTICELLE", "P1"));
				Assert.Equal(1, host.Fdo.CheckFeatureExistence("PARTICELLE", "P2"));
				Assert.Equal(-1, host.Fdo.CheckFeatureExistence("PARTICELLE", "P9"));
				Assert.Equal(2, host.Fdo.CheckFeatureExistence("STRADE", "S1"));

				keys = new[] { "P1", "P2", "", "P9" };
				// Only P2, the record without a geometry, is given back at the front. P1 has a
				// geometry, and the empty key and P9 have no record. The array keeps its length,
				// the other slots are blanked, and the return value is the count.
				Assert.Equal(1, host.Fdo.CheckFeatures("PARTICELLE", 4, ref keys));
				Assert.Equal(new[] { "P2", "", "", "" }, keys);
				Assert.Equal(-1, host.Fdo.CheckFeatures("STRADE", 1, ref keys));
			}
		}

		[Fact]
		public void GetFeatureGivesTheVerticesWithTheirContoursAndGetWktTheText()
		{
			using (FdoHost host = Started())
			{
				// The three contours are an outer ring (id 0), a hole in it (id 1, parent 0) and a
				// second outer ring (id 2, parent -1), with five points each, which makes the 15
				// points read back.
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.MPG, FdoHost.Square(-1, 0, 0, 10), FdoHost.Square(0, 4, 4, 2), FdoHost.Square(-1, 20, 0, 3)), false);
				CADObject read = new CADObject();
				Assert.Equal(0, host.Fdo.GetFeature("PARTICELLE", "P1", ref read));
				Assert.Equal(CADGeomtryType.MPG, read.GetGeometryType());
				Assert.Equal(15, read.GetLength());
				double x = 0, y = 0;
				int id = 0, parentId = 0;
				// Points 0-4 belong to contour 0, so index 5 is the first point of the hole:
				// (4,4), id 1, parent 0.
				read.GetPoint(5, ref x, ref y, ref id, ref parentId);
				Assert.Equal(new[] { 4.0, 4, 1, 0 }, new[] { x, y, id, parentId });
				// Index 11 is the second point of contour 2 (indices 10-14): (23,0), id 2, parent
				// -1.
				read.GetPoint(11, ref x, ref y, ref id, ref parentId);
				Assert.Equal(new[] { 23.0, 0, 2, -1 }, new[] { x, y, id, parentId });
				// In the WKT the hole stays inside its parent's polygon, and the second outer ring
				// becomes a polygon of its own.
				Assert.Equal("MULTIPOLYGON (((0 0, 10 0, 10 10, 0 10, 0 0), (4 4, 6 4, 6 6, 4 6, 4 4)), ((20 0, 23 0, 23 3, 20 3, 20 0)))",
					host.Fdo.GetWKT("PARTICELLE", "P1"));
				Assert.Equal(-1, host.Fdo.GetFeature("PARTICELLE", "P9", ref read));
			}
		}

		[Fact]
		public void ACADObjectReusedForASecondFeatureGivesThatFeatureAlone()
		{
			using (FdoHost host = Started())
			{
				CADObject shape = FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10), FdoHost.Square(0, 1, 1, 2), FdoHost.Square(0, 5, 5, 2));
				host.Fdo.InsertFeature("PARTICELLE", "P1", shape, false);
				// Init on the reused object drops the first shape's rings and holes, so P2's WKT
				// holds only the triangle added next.
				shape.Init(CADGeomtryType.PG);
				shape.AddPoint(70, 0, 0, -1);
				shape.AddPoint(76, 0, 0, -1);
				shape.AddPoint(70, 8, 0, -1);
				shape.AddPoint(70, 0, 0, -1);
				host.Fdo.InsertFeature("PARTICELLE", "P2", shape, false);
				Assert.Equal("POLYGON ((70 0, 76 0, 70 8, 70 0))", host.Fdo.GetWKT("PARTICELLE", "P2"));
			}
		}

		[Fact]
		public void AFeatureIsMeasured()
		{
			using (FdoHost host = Started())
			{
				// The 10×10 square from (1,2) with a 2×2 hole gives an area of 96 and a perimeter
				// of 40 + 8 = 48. For this polygon GetLength gives the same value.
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 1, 2, 10), FdoHost.Square(0, 4, 4, 2)), false);
				Assert.Equal(96, host.Fdo.GetArea("PARTICELLE", "P1"));
				Assert.Equal(48, host.Fdo.GetPerimeter("PARTICELLE", "P1"));
				Assert.Equal(48, host.Fdo.GetLength("PARTICELLE", "P1"));
				Assert.Equal(10, host.Fdo.GetHeight("PARTICELLE", "P1"));
				Assert.Equal(10, host.Fdo.GetWidth("PARTICELLE", "P1"));
				Assert.Equal(0, host.Fdo.GetDepth("PARTICELLE", "P1"));
				double lX = 0, lY = 0, tX = 0, tY = 0;
				// GetEnvelope writes the lower-left corner and then the upper-right corner: (1,2)
				// and (11,12).
				Assert.True(host.Fdo.GetEnvelope(ref lX, ref lY, ref tX, ref tY, "PARTICELLE", "P1"));
				Assert.Equal(new[] { 1.0, 2, 11, 12 }, new[] { lX, lY, tX, tY });

				// For a missing key the measures give -1, the envelope gives false and the WKT is
				// empty text.
				Assert.Equal(-1, host.Fdo.GetArea("PARTICELLE", "P9"));
				Assert.Equal(-1, host.Fdo.GetHeight("PARTICELLE", "P9"));
				Assert.False(host.Fdo.GetEnvelope(ref lX, ref lY, ref tX, ref tY, "PARTICELLE", "P9"));
				Assert.Equal("", host.Fdo.GetWKT("PARTICELLE", "P9"));
			}
		}

		[Fact]
		public void ACheckedOutFeatureIsHeldUntilItsCheckoutIsUndoneOrCommitted()
		{
			using (FdoHost host = Started())
			{
				// GetCheckedOutFeatures takes the layer object, which is looked up here by code,
				// map and the number 0.
				LorraLinLayer parcels = host.Data.GetLayerFromCode("PARTICELLE", FdoHost.Map, 0);
				host.Fdo.InsertFeature("PARTICELLE", "P1", SquareWithHole, false);
				long handle;
				Assert.Equal(0, host.Fdo.FeatureCheckout("PARTICELLE", "P1", out handle));
				// This first checkout on a new host yields handle 1.
				Assert.Equal(1, handle);
				string[] keys = null;
				Assert.Equal(1, host.Fdo.GetCheckedOutFeatures(parcels, ref keys));
				Assert.Equal(new[] { "P1" }, keys);
				// Undoing the checkout releases P1, and so does a commit below. After the commit
				// the geometry is still there, with area 96.
				Assert.Equal(0, host.Fdo.FeatureUndoCheckout("PARTICELLE", "P1"));
				Assert.Equal(0, host.Fdo.GetCheckedOutFeatures(parcels, ref keys));

				host.Fdo.FeatureCheckout("PARTICELLE", "P1", out handle);
				Assert.Equal(0, host.Fdo.FeatureCommit("PARTICELLE", "P1"));
				Assert.Equal(0, host.Fdo.GetCheckedOutFeatures(parcels, ref keys));
				Assert.Equal(96, host.Fdo.GetArea("PARTICELLE", "P1"));

				Assert.Equal(-1, host.Fdo.FeatureCheckout("PARTICELLE", "P9", out handle));
				// A failed checkout sets the out handle to 0.
				Assert.Equal(0, handle);
				Assert.Equal(-1, host.Fdo.FeatureCommit("STRADE", "S1"));
				// STRADE is added to the registry only now, after Start, so it was never connected
				// and the call gives -1.
				Assert.Equal(-1, host.Fdo.GetCheckedOutFeatures(host.Layer("STRADE", "PL"), ref keys));
			}
		}

		[Fact]
		public void APolylineIsSplitItsClosestPointFoundAndPointsOrderedAlongIt()
		{
			using (FdoHost host = Started())
			{
				host.Fdo.InsertFeature("CONDOTTE", "C1", Line, false);
				host.Fdo.InsertFeature("CONDOTTE", "C3", Line, false);
				FdoHost.AddRecord("CONDOTTE", "C2");
				// (10.5, 4) lies 0.5 off the second segment. The split snaps it to (10, 4) and
				// writes that point back through the refs.
				double x = 10.5, y = 4;
				// C1 keeps the part up to the split point, and C2, a record without a geometry,
				// receives the rest.
				Assert.Equal(0, host.Fdo.SplitPolyline("CONDOTTE", "C1", "C2", ref x, ref y));
				Assert.Equal(new[] { 10.0, 4 }, new[] { x, y });
				Assert.Equal("LINESTRING (0 0, 10 0, 10 4)", host.Fdo.GetWKT("CONDOTTE", "C1"));
				Assert.Equal("LINESTRING (10 4, 10 10)", host.Fdo.GetWKT("CONDOTTE", "C2"));

				bool isEndPoint = true;
				x = 3; y = -2;
				// (3, -2) projects onto the first segment at (3, 0), which is not an end, so
				// isEndPoint becomes false.
				Assert.Equal(0, host.Fdo.ClosestPointFromLine("CONDOTTE", "C1", ref x, ref y, ref isEndPoint));
				Assert.Equal(new[] { 3.0, 0 }, new[] { x, y });
				Assert.False(isEndPoint);
				x = 12; y = 5;
				// C1 now ends at (10, 4). From (12, 5) the nearest point is that end, so
				// isEndPoint is set to true.
				host.Fdo.ClosestPointFromLine("CONDOTTE", "C1", ref x, ref y, ref isEndPoint);
				Assert.Equal(new[] { 10.0, 4 }, new[] { x, y });
				Assert.True(isEndPoint);

				// A point off the line comes last.
				CADObject points = FdoHost.Shape(CADGeomtryType.PNT, new double[] { 0, 10, 5, 20, 20, 3, 0, 7, 0 });
				Assert.Equal(0, host.Fdo.OrderPointsByLineFlow("CONDOTTE", "C3", points));
				Assert.Equal(new[] { 3.0, 7, 10, 20 }, points.points.Select(p => p.x));

				host.Fdo.InsertFeature("PARTICELLE", "P1", SquareWithHole, false);
				// The codes differ between methods: a polygon layer gives -1 for SplitPolyline but
				// -2 for ClosestPointFromLine, and a missing line key gives -2 for SplitPolyline
				// but -1 for the other two.
				Assert.Equal(-1, host.Fdo.SplitPolyline("PARTICELLE", "P1", "P2", ref x, ref y));
				Assert.Equal(-2, host.Fdo.SplitPolyline("CONDOTTE", "C9", "C10", ref x, ref y));
				Assert.Equal(-2, host.Fdo.ClosestPointFromLine("PARTICELLE", "P1", ref x, ref y, ref isEndPoint));
				Assert.Equal(-1, host.Fdo.ClosestPointFromLine("CONDOTTE", "C9", ref x, ref y, ref isEndPoint));
				Assert.Equal(-1, host.Fdo.OrderPointsByLineFlow("CONDOTTE", "C9", points));
			}
		}
	}
}
