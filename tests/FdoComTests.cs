/*
 * Exercises the FDO_Com session object and the FeatureData layer registry against an FdoHost
 * fixture that each test creates and disposes in its own using block. Layers are made by
 * host.Layer from a code and a geometry kind, connected either step by step (Init, AddMap,
 * Connect) or through host.Start. Results are then read back from the layer definitions in
 * FdoHost.Resources and from the layers of host.CurrentMap. Because FdoHost exposes static members
 * that every test touches (Resources, Features, Map, Connection), the class joins the "FDO" xUnit
 * collection, so its tests never run in parallel with others of that collection.
 */
using System;
using System.IO;
using System.Xml;
using Autodesk.Gis.Map.Platform;
using FDO_Com;
using OSGeo.FDO.Connections;
using OSGeo.MapGuide;
using Xunit;

namespace Program.Tests
{
	/// <summary>Session, maps, layers and the layer registry, through FDO_Com.</summary>
	[Collection("FDO")]
	public class FdoComTests
	{
		static MgResourceIdentifier LayerId(string code)
		{
			return new MgResourceIdentifier("Library://IES_" + FdoHost.Map + "_" + code + "_0.LayerDefinition");
		}

		/// <summary>
		/// The definition is returned as raw XML text, so the tests look for substrings such as a
		/// Filter or FeatureName element instead of parsing it.
		/// </summary>
		static string Definition(string code)
		{
			return FdoHost.Resources.GetResourceContent(LayerId(code)).ToString();
		}

		[Fact]
		public void InitPurgesTheLayersOfAnEarlierSessionAndCloseConnectionClosesTheSources()
		{
			using (var host = new FdoHost())
			{
				host.Start(host.Layer("PARTICELLE", "POL"));
				host.Fdo.CloseConnection();
				Assert.Equal(ConnectionState.ConnectionState_Closed, FdoHost.Features.GetFdoConnection(FdoHost.Database).ConnectionState);

				// A second FDO_Com with an empty registry, initialised on the same connection,
				// must delete the layer resource and the map that the first session left behind.
				new FDO_Com.FDO_Com().Init(new FeatureData(), FdoHost.Connection);
				Assert.False(FdoHost.Resources.ResourceExists(LayerId("PARTICELLE")));
				Assert.False(host.Maps.GetMaps().Contains(FdoHost.Map));
			}
		}

		[Fact]
		public void InitWithoutServerAndCatalogThrowsNamingBoth()
		{
			using (var host = new FdoHost())
			{
				// The connection string has neither key, and both asserts are needed: a message
				// that named only the first missing key would fail the second.
				var e = Assert.Throws<ArgumentException>(() => host.Fdo.Init(host.Data, "User ID=u;Password=p"));
				Assert.Contains("\"Data Source\"", e.Message);
				Assert.Contains("\"Initial Catalog\"", e.Message);
			}
		}

		[Fact]
		public void InitWithABoxFiltersTheLayersThatItConnectsButShowsTheirStyleWithoutTheBox()
		{
			using (var host = new FdoHost())
			{
				LorraLinLayer layer = host.Layer("PARTICELLE", "POL");
				// The four numbers are the box corners 10,20 and 110,120; they reappear at 241 as
				// the closed ring (10 20), (10 120), (110 120), (110 20), (10 20), each with Z 0.
				host.Fdo.Init(host.Data, FdoHost.Connection, 10, 20, 110, 120);
				host.Fdo.AddMap(FdoHost.Map);
				Assert.Equal(0, host.Fdo.Connect(layer));

				string box = "GEOM INSIDE GeomFromText('POLYGON XYZ ((10 20 0, 10 120 0, 110 120 0, 110 20 0, 10 20 0))')";
				Assert.Contains("<Filter>" + box + "</Filter>", Definition("PARTICELLE"));
				// The stored definition carries the box filter, but the style handed to the caller
				// must not.
				Assert.DoesNotContain("<Filter>", host.Fdo.GetLayerXML(layer));

				// Filters as edited in the drawing: the box alone first, then a rule within the box, then
				// one without it (shown in a message box and kept as it is).
				FdoHost.PutResource(LayerId("PARTICELLE").ToString(), Definition("PARTICELLE")
					.Replace("<Filter>" + box + "</Filter>", "<Filter>TIPO = 3</Filter>")
					.Replace("</FeatureNameType>", "</FeatureNameType><Filter>" + box + "</Filter>")
					.Replace("<CompositeRule>", "<CompositeRule><Filter>TIPO = 1 AND " + box + "</Filter>"));
				// Initialised so the lambda can assign it; Drive runs the call and closes any
				// message box it raises.
				string style = null;
				WindowDriver.Drive(() => style = host.Fdo.GetLayerXML(layer), message => message.Close());
				// Each filter loses its box: the box-only filter disappears, TIPO = 1 AND box
				// becomes TIPO = 1, and TIPO = 3 is untouched.
				Assert.DoesNotContain("INSIDE", style);
				Assert.Contains("<Filter>TIPO = 1</Filter>", style);
				Assert.Contains("<Filter>TIPO = 3</Filter>", style);
			}
		}

		[Fact]
		public void AMapIsActiveOnceItHasBecomeCurrentAndGivesItsRegisteredLayers()
		{
			using (var host = new FdoHost())
			{
				LorraLinLayer parcels = host.Layer("PARTICELLE", "POL"), pipes = host.Layer("CONDOTTE", "PL");
				host.Fdo.Init(host.Data, FdoHost.Connection);
				Assert.True(host.Fdo.AddMap(FdoHost.Map));
				host.Fdo.Connect(parcels);
				host.Fdo.Connect(pipes);
				// Adding the map and connecting layers is not enough to make either active; its
				// first layer is still hidden until the map becomes current.
				Assert.False(host.Fdo.IsMapActive(FdoHost.Map));
				Assert.False(host.Fdo.IsLayerActive(parcels));
				Assert.False(host.CurrentMap.GetLayers()[0].GetVisible());

				host.Maps.SetCurrentMap(host.CurrentMap);
				Assert.True(host.Fdo.IsMapActive(FdoHost.Map));
				Assert.True(host.Fdo.IsLayerActive(parcels));
				Assert.True(host.CurrentMap.GetLayers()[0].GetVisible());
				// Both connected layers are returned in registry order, in which the line layer
				// CONDOTTE sorts ahead of the area layer PARTICELLE.
				FeatureData current = host.Fdo.GetCurrentLayers(FdoHost.Map);
				Assert.Equal(2, current.GetLength());
				Assert.Same(pipes, current.GetLayer(0));
				// A map that was never added gives null, not an empty registry.
				Assert.Null(host.Fdo.GetCurrentLayers("Altra"));
			}
		}

		[Fact]
		public void ConnectAddsADatabaseLayerInItsGroupOnceAndDisconnectRemovesIt()
		{
			using (var host = new FdoHost())
			{
				LorraLinLayer layer = host.Layer("PARTICELLE", "POL");
				host.Start(layer);
				MgLayerBase mapLayer = host.CurrentMap.GetLayers()[0];
				Assert.Equal("Gruppo", mapLayer.Group.Name);
				Assert.Equal("dbo:PARTICELLE", mapLayer.GetFeatureClassName());
				// A second Connect of a layer already in the map returns 1 and adds no duplicate.
				Assert.Equal(1, host.Fdo.Connect(layer));

				// Disconnect with true both removes the map layer and deletes its library
				// resource.
				Assert.Equal(0, host.Fdo.Disconnect(layer, true));
				Assert.Empty(host.CurrentMap.GetLayers());
				Assert.False(FdoHost.Resources.ResourceExists(LayerId("PARTICELLE")));
			}
		}

		[Fact]
		public void ConnectReadsAShapeFileWhoseClassIsNamedAfterItAndGivesTwoWhenTheFileIsMissing()
		{
			using (var host = new FdoHost())
			{
				string path = Path.Combine(host.Folder, "pozzi.shp");
				NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { new NetTopologySuite.Features.Feature(
					new NetTopologySuite.Geometries.Point(3, 4), new NetTopologySuite.Features.AttributesTable { { "CODICE", "W1" } }) }, path);
				LorraLinLayer wells = host.Layer("POZZI", "BLK", "SHP", path), missing = host.Layer("FOSSI", "PL", "SHP", path + "x");
				// Blanking the geometry field name still lets the shapefile's geometry be found,
				// as the WKT read at 315 shows.
				wells.Source.sGeomField = "";
				host.Start(wells);

				Assert.Contains("<FeatureName>Default:pozzi</FeatureName>", Definition("POZZI"));
				Assert.Equal("POINT (3 4)", host.Fdo.GetWKT("POZZI", "W1"));
				// A shapefile path that does not exist gives 2.
				Assert.Equal(2, host.Fdo.Connect(missing));

				// A feature inserted in the layer goes to its own file source.
				Assert.Equal(0, host.Fdo.InsertFeature("POZZI", "W2", FdoHost.Shape(CADGeomtryType.PNT, new double[] { 0, 5, 6 }), false));
				Assert.Equal("POINT (5 6)", host.Fdo.GetWKT("POZZI", "W2"));
			}
		}

		[Fact]
		public void ConnectAddsARasterFileOrFolderAsAGridLayerAndGivesThreeForAnUnknownProvider()
		{
			using (var host = new FdoHost())
			{
				string file = Path.Combine(host.Folder, "orto.tif"), folder = Path.Combine(host.Folder, "tavole");
				// An empty file is enough for the raster layer to be defined; its content is never
				// read in this test.
				File.WriteAllBytes(file, new byte[0]);
				Directory.CreateDirectory(folder);
				LorraLinLayer image = host.Layer("ORTO", "", "Raster", file), sheets = host.Layer("TAVOLE", "", "Raster", folder);
				host.Start(image, sheets);

				var xml = new XmlDocument();
				xml.LoadXml(Definition("ORTO"));
				Assert.Equal("GridLayerDefinition", xml.DocumentElement.FirstChild.Name);
				Assert.Equal("Raster:orto", xml.GetElementsByTagName("FeatureName")[0].InnerText);
				Assert.Contains("<FeatureName>Raster:tavole</FeatureName>", Definition("TAVOLE"));
				// A raster path that does not exist gives 2, as for a missing shapefile; an
				// unknown provider gives 3.
				Assert.Equal(2, host.Fdo.Connect(host.Layer("CARTA", "", "Raster", folder + "x")));
				Assert.Equal(3, host.Fdo.Connect(host.Layer("ALTRO", "POL", "Oracle")));
			}
		}

		[Fact]
		public void NameStyleAndVisibilityOfALayerAreSetReadAndComparedWithItsRecord()
		{
			using (var host = new FdoHost())
			{
				LorraLinLayer layer = host.Layer("PARTICELLE", "POL");
				host.Start(layer);
				// A freshly connected layer counts as changed until its state is saved.
				Assert.True(host.Fdo.CheckStyleChanged(layer));
				Assert.Equal(0, host.Fdo.SaveLayerState(layer));
				Assert.False(host.Fdo.CheckStyleChanged(layer));

				Assert.Equal(0, host.Fdo.SetLayerName(layer, "Lotti"));
				Assert.Equal("Lotti", host.Fdo.GetLayerName(layer));
				string style = host.Fdo.GetLayerXML(layer).Replace("<MinScale>10000</MinScale>", "<MinScale>500</MinScale>");
				Assert.Equal(0, host.Fdo.SetLayerXML(layer, style));
				Assert.Contains("<MinScale>500</MinScale>", host.Fdo.GetLayerXML(layer));

				Assert.Equal(0, host.Fdo.SetLayerVisible(layer, false));
				// Visibility is read back as an int, 0 when hidden and 2 when shown, not as a
				// bool.
				Assert.Equal(0, host.Fdo.GetLayerVisible(layer));
				Assert.Equal(0, host.Fdo.SetLayerVisible(layer, true));
				Assert.Equal(2, host.Fdo.GetLayerVisible(layer));
				// CONDOTTE was never connected, so setting its style fails with -1.
				Assert.Equal(-1, host.Fdo.SetLayerXML(host.Layer("CONDOTTE", "PL"), style));

				// The saved style connects the layer again as it was.
				Assert.Equal(0, host.Fdo.SaveLayerState(layer));
				// After a disconnect with false, reconnecting must restore the saved MinScale of
				// 500 rather than the default 10000.
				Assert.Equal(0, host.Fdo.Disconnect(layer, false));
				Assert.Equal(0, host.Fdo.Connect(layer));
				Assert.Contains("<MinScale>500</MinScale>", host.Fdo.GetLayerXML(layer));
			}
		}

		[Fact]
		public void RefreshClassRereadsTheLayerDefinitionAndDiscardChangesDropsTheEditSet()
		{
			using (var host = new FdoHost())
			{
				LorraLinLayer layer = host.Layer("PARTICELLE", "POL");
				host.Start(layer);
				// Square(-1, 0, 0, 10) is a 10 by 10 square, hence the area of 100 asserted below.
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10)), false);
				long handle;
				host.Fdo.FeatureCheckout("PARTICELLE", "P1", out handle);
				Assert.Equal(0, host.Fdo.DiscardChanges("PARTICELLE"));
				string[] keys = null;
				Assert.Equal(0, host.Fdo.GetCheckedOutFeatures(layer, ref keys));

				// The geometry property is renamed in the style only; the area at 391 is still 100
				// because the class has not yet been reread.
				host.Fdo.SetLayerXML(layer, host.Fdo.GetLayerXML(layer).Replace("<Geometry>GEOM</Geometry>", "<Geometry>SHAPE</Geometry>"));
				Assert.Equal(100, host.Fdo.GetArea("PARTICELLE", "P1"));
				Assert.Equal(0, host.Fdo.RefreshClass("PARTICELLE"));
				Assert.Equal("SHAPE", host.CurrentMap.GetLayers()[0].GetFeatureGeometryName());
				// Once the class reads SHAPE, the area of P1 can no longer be computed and -1
				// comes back.
				Assert.Equal(-1, host.Fdo.GetArea("PARTICELLE", "P1"));
			}
		}

		[Fact]
		public void TheRegistryKeepsLayersSortedByMapGeometryAndViewOrder()
		{
			// The registry is used on its own here, outside any FDO_Com session.
			var data = new FeatureData();
			using (var host = new FdoHost())
			{
				LorraLinLayer area = host.Layer("A", "POL", viewOrder: 1), line = host.Layer("L", "PL", viewOrder: 5),
					point = host.Layer("P", "BLK", viewOrder: 9), other = host.Layer("O", "TXT"), early = host.Layer("E", "POL", map: "AA");
				foreach (LorraLinLayer layer in new[] { area, line, point, other, early })
					data.AddLayer(layer);
				// Map AA comes before the host map; within a map blocks (BLK) precede lines (PL),
				// areas (POL), then text (TXT), so view orders 9, 5, 1 do not outrank geometry.
				Assert.Equal(new[] { early, point, line, area, other }, new[] { data.GetLayer(0), data.GetLayer(1), data.GetLayer(2), data.GetLayer(3), data.GetLayer(4) });
				Assert.Same(line, data.GetLayerFromCode("L", FdoHost.Map, 0));
				// The last argument must match the layer; L has no layer for 1.
				Assert.Null(data.GetLayerFromCode("L", FdoHost.Map, 1));
				Assert.Same(area.Source, data.GetSource("A"));
				// An unknown code throws instead of returning null.
				Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => data.GetSource("Z"));

				Assert.True(data.Remove(line));
				Assert.False(data.Remove(line));
				Assert.True(data.RemoveAt(0));
				// After removing two of five, index 3 is past the last of the three left, so
				// RemoveAt refuses it.
				Assert.False(data.RemoveAt(3));
				Assert.Equal(3, data.GetLength());
				data.Clear();
				Assert.Equal(0, data.GetLength());
			}
		}

		[Fact]
		public void RefreshViewOrderTakesTheOrderOfTheMapLayers()
		{
			using (var host = new FdoHost())
			{
				LorraLinLayer first = host.Layer("PRIMA", "PL", viewOrder: 7), second = host.Layer("SECONDA", "PL", viewOrder: 3);
				host.Start(first, second);
				Assert.Same(second, host.Data.GetLayer(0));

				// View orders are rewritten from the map's layer positions, PRIMA 0 and SECONDA 1,
				// which re-sorts PRIMA to the front.
				host.Data.RefreshViewOrder();
				Assert.Equal(0, first.iViewOrder);
				Assert.Equal(1, second.iViewOrder);
				Assert.Same(first, host.Data.GetLayer(0));
			}
		}
	}
}
