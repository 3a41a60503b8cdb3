/*
 * Drives export, publishing and selection through FDO_Com, with host.Folder given as the server
 * and as the output folder so every result can be read back as a file. Helpers mark layers as
 * publishable, call ExportToMapGuide with fixed credentials and a coordinate-system code, load the
 * written XML relative to host.Folder and collect node texts for XPath queries. Map files are
 * checked line by line after trimming, and the SVG symbols are checked by their viewBox. Selection
 * tests redirect Console.In so that SelectObjects reads a typed answer as if it came from the
 * command line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Gis.Map.Platform;
using Autodesk.Gis.Map.Platform.Interop;
using FDO_Com;
using OSGeo.MapGuide;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Export to a MapGuide server (a folder stands in for it) with its layouts, publish a
	/// MapServer mapfile, coordinate-system codes and the selection of objects in the drawing, through FDO_Com.
	/// </summary>
	[Collection("FDO")]
	public class FdoExportTests
	{
		/// <summary>
		/// Only layers with this flag are exported; POZZI is left unmarked at 493 and has no
		/// definition written at 507.
		/// </summary>
		static LorraLinLayer Publishable(LorraLinLayer layer)
		{
			layer.Source.bIsPublishable = true;
			return layer;
		}

		/// <summary>
		/// The server path becomes a file: URL through Uri.AbsoluteUri; passing a null project lets
		/// a test check the refusal at 523.
		/// </summary>
		static int Export(FdoHost host, string server, string project = "Progetto")
		{
			return host.Fdo.ExportToMapGuide(new Uri(server).AbsoluteUri, "admin", "pw", project, "FFFFFFFF", "UTM84-32N");
		}

		/// <summary>
		/// Paths are relative to host.Folder, which also receives the export, so the written
		/// resources can be parsed directly.
		/// </summary>
		static XmlDocument Load(FdoHost host, string file)
		{
			var xml = new XmlDocument();
			xml.LoadXml(File.ReadAllText(Path.Combine(host.Folder, file)));
			return xml;
		}

		/// <summary>
		/// Texts come back in document order, which several asserts depend on.
		/// </summary>
		static string[] Texts(XmlDocument xml, string xpath)
		{
			return xml.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
		}

		[Fact]
		public void ExportToMapGuideWritesTheConnectionTheLayersAndTheMapWithItsExtentsAndCoordinateSystem()
		{
			using (var host = new FdoHost())
			{
				host.Start(Publishable(host.Layer("PARTICELLE", "POL")), Publishable(host.Layer("CONDOTTE", "PL")), host.Layer("POZZI", "BLK"));
				// The square of side 10 at 100,200 sets the map extents asserted at 500: 100, 110,
				// 200, 210.
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 100, 200, 10)), false);

				Assert.Equal(0, Export(host, host.Folder));
				XmlDocument map = Load(host, "Progetto/Maps/Carta.MapDefinition");
				// Map layers are named map/code_0, and CONDOTTE is listed before PARTICELLE.
				Assert.Equal(new[] { "Carta/CONDOTTE_0", "Carta/PARTICELLE_0" }, Texts(map, "//MapLayer/Name"));
				Assert.Equal("Library://Progetto/Layers/Gruppo/Carta/PARTICELLE_0.LayerDefinition", map.SelectSingleNode("//MapLayer[Name='Carta/PARTICELLE_0']/ResourceId").InnerText);
				Assert.Equal(new[] { "100", "110", "200", "210" }, Texts(map, "//Extents/*"));
				// The WKT is built from the code UTM84-32N, and zone 32 has a central meridian of
				// 9 degrees.
				Assert.StartsWith("PROJCS[\"UTM84-32N\"", map.SelectSingleNode("//CoordinateSystem").InnerText);
				Assert.Contains("PARAMETER[\"central_meridian\",9]", map.SelectSingleNode("//CoordinateSystem").InnerText);

				XmlDocument layer = Load(host, "Progetto/Layers/Gruppo/Carta/PARTICELLE_0.LayerDefinition");
				// Each exported layer points at the single shared data connection rather than at a
				// source of its own.
				Assert.Equal("Library://Progetto/Data/DataConnection.FeatureSource", layer.GetElementsByTagName("ResourceId")[0].InnerText);
				Assert.Equal("dbo:PARTICELLE", layer.GetElementsByTagName("FeatureName")[0].InnerText);
				Assert.False(File.Exists(Path.Combine(host.Folder, "Progetto/Layers/Gruppo/Carta/POZZI_0.LayerDefinition")));
				// The feature source takes its provider and its user, password, server and catalog
				// from the session's connection string.
				Assert.Equal(new[] { "OSGeo.SQLServerSpatial", "Username", "u", "Password", "p", "Service", "server", "DataStore", "CATASTO" },
					Texts(Load(host, "Progetto/Data/DataConnection.FeatureSource"), "//Provider|//Parameter/*"));
			}
		}

		[Fact]
		public void AnExportIsRefusedWhenNoServerAnswersOrItsMapIsNotWritten()
		{
			using (var host = new FdoHost())
			{
				host.Start(Publishable(host.Layer("PARTICELLE", "POL")));
				// A folder that does not exist is refused with -1, and nothing at all is written
				// into host.Folder.
				Assert.Equal(-1, Export(host, Path.Combine(host.Folder, "none")));
				Assert.Empty(Directory.GetFileSystemEntries(host.Folder));

				// Without a project no map is written, and the export says so.
				Assert.Equal(-1, Export(host, host.Folder, null));
				// The search covers all subfolders, so a Maps folder written at any depth would
				// fail the test.
				Assert.Empty(Directory.GetDirectories(host.Folder, "Maps", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void TheLayoutsOfTheExportedMapAreWrittenAndGiveTheViewerUrls()
		{
			using (var host = new FdoHost())
			{
				host.Start(Publishable(host.Layer("PARTICELLE", "POL")));
				// Before any export there is no layout, and an empty string is returned.
				Assert.Equal("", host.Fdo.GetBasicLayout(""));
				// The drawing's repository keeps a folder per map.
				FdoHost.PutResource("Library://Carta/Carta.MapDefinition", "<MapDefinition />");
				Export(host, host.Folder);
				string url = new Uri(host.Folder).AbsoluteUri;

				// The viewer URL is built on the server URL and the exported web layout, and ends
				// with a newline.
				Assert.Equal(url + "/mapviewerajax/?WEBLAYOUT=Library://Progetto/Carta.WebLayout&LOCALE=it\n", host.Fdo.GetBasicLayout(""));
				XmlDocument layout = Load(host, "Progetto/Carta.WebLayout");
				Assert.Equal(new[] { "Progetto", "Library://Progetto/Maps/Carta.MapDefinition" }, Texts(layout, "//Title|//Map/ResourceId"));

				// The application definition id is URL-escaped in lowercase hex (%3a%2f%2f) inside
				// the query string.
				Assert.Equal(url + "/fusion/templates/mapguide/slate/index.html?ApplicationDefinition=Library%3a%2f%2fProgetto.ApplicationDefinition",
					host.Fdo.GetFlexibleLayout("slate", ""));
				XmlDocument application = Load(host, "Progetto.ApplicationDefinition");
				Assert.Equal(new[] { "fusion/templates/mapguide/slate/index.html", "Carta", "Library://Progetto/Maps/Carta.MapDefinition", "Carta" },
					Texts(application, "//TemplateUrl|//MapGroup/@id|//MapGroup//ResourceId|//MapWidget/MapId"));
			}
		}

		[Fact]
		public void PublishMapWritesTheMapfileWithItsExtentAndAFileForEachVisibleLayerWithFeatures()
		{
			using (var host = new FdoHost())
			{
				host.Start(host.Layer("PARTICELLE", "POL"), host.Layer("CONDOTTE", "PL"), host.Layer("POZZI", "BLK"), host.Layer("FOSSI", "PL"));
				// UTM84-33N makes the mapfile's projection epsg:32633 (573) and gives the layer
				// data srid 32633 (577).
				host.CurrentMap.CoordinateSystem = new MgCoordinateSystemFactory().CreateFromCode("UTM84-33N");
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10)), false);
				host.Fdo.InsertFeature("CONDOTTE", "C1", FdoHost.Shape(CADGeomtryType.PL, new double[] { 0, 0, 0, 10, 0 }), false);
				host.Fdo.InsertFeature("POZZI", "W1", FdoHost.Shape(CADGeomtryType.PNT, new double[] { 0, 1, 2 }), false);

				// The user's culture writes decimals with a comma; the files keep the dot.
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				// Under it-IT, 1.5 would print as 1,5; the extent line at 572 proves the files
				// still use invariant numbers.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
				// CONDOTTE is listed in the last argument, and no file is written for it; FOSSI
				// has no features and gets none either.
				try { host.Data.PublishMap("u", "p", 1, 2, 30, 40, host.Folder + "/", FdoHost.Map, new[] { "CONDOTTE" }); }
				finally { Thread.CurrentThread.CurrentCulture = culture; }
				string folder = Path.Combine(host.Folder, FdoHost.Map);
				// Ordinal order puts upper case first, so Carta.map and P_... sort before dbo_...
				// and symbols.sym.
				Assert.Equal(new[] { "Carta.map", "P_dbo_POZZI_Circle_0.svg", "dbo_PARTICELLE.layer", "dbo_POZZI.layer", "symbols.sym" },
					Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
				string[] mapfile = File.ReadAllLines(Path.Combine(folder, "Carta.map")).Select(l => l.Trim()).ToArray();
				Assert.Contains("EXTENT 1 2 30 40", mapfile);
				Assert.Contains("\"init=epsg:32633\"", mapfile);
				Assert.Equal(new[] { "INCLUDE \"dbo_PARTICELLE.layer\"", "INCLUDE \"dbo_POZZI.layer\"" }, mapfile.Where(l => l.StartsWith("INCLUDE")));
				string parcels = File.ReadAllText(Path.Combine(folder, "dbo_PARTICELLE.layer"));
				// A layer is named code_0_schema_class, and its TYPE follows on the next line
				// after a tab.
				Assert.Contains("NAME \"PARTICELLE_0_dbo_PARTICELLE\"\n\tTYPE POLYGON", parcels);
				Assert.Contains("DATA \"GEOM FROM PARTICELLE  USING srid=32633\"", parcels);
				Assert.Contains("TYPE POINT", File.ReadAllText(Path.Combine(folder, "dbo_POZZI.layer")));
				// The symbol is a circle of radius 1 drawn by two arcs, scaled by 10 and given half as much room again around it.
				Assert.Contains("viewBox=\"0 0 30 30\"", File.ReadAllText(Path.Combine(folder, "P_dbo_POZZI_Circle_0.svg")));

				// For a map that is not in the session nothing is written, not even its folder.
				host.Data.PublishMap("u", "p", 1, 2, 30, 40, host.Folder + "/", "Altra", null);
				Assert.False(Directory.Exists(Path.Combine(host.Folder, "Altra")));
			}
		}

		[Fact]
		public void PublishMapWritesTheLayersWhoseSymbolsHaveArcsOrText_EachLayerOfAClassInAFileOfItsOwn()
		{
			using (var host = new FdoHost())
			{
				// lots and names are the second layers of PARTICELLE and POZZI, which is why they
				// get files of their own.
				LorraLinLayer parcels = host.Layer("PARTICELLE", "POL"), pipes = host.Layer("CONDOTTE", "PL"), wells = host.Layer("POZZI", "BLK"), lots = host.Layer("PARTICELLE", "POL", prCode: 1),
					names = host.Layer("POZZI", "BLK", prCode: 1);
				host.Start(parcels, pipes, wells, lots, names);
				// The area symbol gets an arc, and its scale range a second type style.
				string area = host.Fdo.GetLayerXML(parcels).Replace("h 100.0 v 100.0 h -100.0 z", "h 100.0 A 50,50 0 0 1 0.0,0.0 z");
				// The whole first CompositeTypeStyle is copied and inserted right after itself,
				// giving the scale range two type styles.
				int start = area.IndexOf("<CompositeTypeStyle>"), end = area.IndexOf("</CompositeTypeStyle>") + "</CompositeTypeStyle>".Length;
				host.Fdo.SetLayerXML(parcels, area.Insert(end, area.Substring(start, end - start)));
				host.Fdo.SetLayerXML(pipes, host.Fdo.GetLayerXML(pipes).Replace("M 0.0,0.0 h 4.0", "M 0.0,0.0 h 4.0 A 2,2 0 0 1 8.0,0.0"));
				// Half a circle of radius 1, drawn by a relative arc.
				host.Fdo.SetLayerXML(wells, host.Fdo.GetLayerXML(wells).Replace("M -1,0 A 1,1 0 1 1 1,0 A 1,1 0 1 1 -1,0", "M -1,0 a 1,1 0 0 1 2,0"));
				// The graphics of the second well layer are replaced by a single text, Pozzo A, so
				// its symbol is written as text instead of a path.
				host.Fdo.SetLayerXML(names, Regex.Replace(host.Fdo.GetLayerXML(names), "<Graphics>.*?</Graphics>",
					"<Graphics><Text><Content>'Pozzo A'</Content><FontName>'Arial'</FontName><Height>2.0</Height><TextColor>ff000000</TextColor></Text></Graphics>", RegexOptions.Singleline));
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10)), false);
				host.Fdo.InsertFeature("CONDOTTE", "C1", FdoHost.Shape(CADGeomtryType.PL, new double[] { 0, 0, 0, 10, 0 }), false);
				host.Fdo.InsertFeature("POZZI", "W1", FdoHost.Shape(CADGeomtryType.PNT, new double[] { 0, 1, 2 }), false);

				host.Data.PublishMap("u", "p", 1, 2, 30, 40, host.Folder + "/", FdoHost.Map, null);
				string folder = Path.Combine(host.Folder, FdoHost.Map);
				// The second layers of a class are written to files whose names carry a numeric
				// prefix, apart from the class's own file.
				Assert.Equal(new[] { "INCLUDE \"1_dbo_POZZI.layer\"", "INCLUDE \"4_dbo_PARTICELLE.layer\"", "INCLUDE \"dbo_CONDOTTE.layer\"", "INCLUDE \"dbo_PARTICELLE.layer\"", "INCLUDE \"dbo_POZZI.layer\"" },
					File.ReadAllLines(Path.Combine(folder, "Carta.map")).Select(l => l.Trim()).Where(l => l.StartsWith("INCLUDE")).OrderBy(l => l, StringComparer.Ordinal));
				string[] parcelLayer = File.ReadAllLines(Path.Combine(folder, "dbo_PARTICELLE.layer"));
				// Two type styles in one scale range still give a single LAYER block in the class
				// file.
				Assert.Equal(new[] { 1, 1 }, new[] { parcelLayer.Count(l => l == "LAYER"), parcelLayer.Count(l => l == "END #LAYER") });
				// The area symbol's points run on through the arc's end.
				Assert.Contains("100.00 0.00\n\t\t\t0.00 0.00\n", File.ReadAllText(Path.Combine(folder, "symbols.sym")));
				string[] svgs = Directory.GetFiles(folder, "P_dbo_POZZI_*.svg").Select(File.ReadAllText).ToArray();
				// The half circle is 2 wide and 1 high; scaled by 10 and given half as much room
				// again, that makes 30 by 15.
				Assert.Contains("viewBox=\"0 0 30 15\"", svgs.Single(svg => svg.Contains("<path")));
				// The text takes 12 units a character.
				Assert.Contains("viewBox=\"-42 11 84 11\"", svgs.Single(svg => svg.Contains(">Pozzo A<")));
			}
		}

		[Fact]
		public void GetReferenceSystemsGivesTheCodesOfTheCatalog()
		{
			using (var host = new FdoHost())
			{
				string[] codes = null;
				// The catalog holds five codes; their count is returned and the array is filled in
				// sorted order.
				Assert.Equal(5, host.Fdo.GetReferenceSystems(ref codes));
				Assert.Equal(new[] { "LL", "LL84", "UTM84-32N", "UTM84-33N", "WGS84.PseudoMercator" }, codes);
			}
		}

		static int Select(FdoHost host, string answer, bool single, ref long[] handles, ref string[] classes, ref string[,] keys)
		{
			// Console.In is restored in finally, so a failing call does not leave later tests
			// reading this answer.
			TextReader input = Console.In;
			Console.SetIn(new StringReader(answer + "\n"));
			try
			{
				return host.Fdo.SelectObjects(ref handles, ref classes, ref keys, "Seleziona:", single);
			}
			finally
			{
				Console.SetIn(input);
			}
		}

		[Fact]
		public void SelectObjectsGivesTheHandlesClassesAndKeysOfTheEntitiesNamedOnTheCommandLine()
		{
			using (var host = new FdoHost())
			{
				host.Start(host.Layer("PARTICELLE", "POL"), host.Layer("CONDOTTE", "PL"), host.Layer("PARTICELLE", "POL", prCode: 1));
				long p1, c1, p2;
				host.Fdo.InsertFeature("PARTICELLE", "P1", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 0, 0, 10)), false);
				host.Fdo.InsertFeature("PARTICELLE", "P2", FdoHost.Shape(CADGeomtryType.PG, FdoHost.Square(-1, 20, 0, 10)), false);
				host.Fdo.InsertFeature("CONDOTTE", "C1", FdoHost.Shape(CADGeomtryType.PL, new double[] { 0, 0, 0, 10, 0 }), false);
				host.Fdo.FeatureCheckout("PARTICELLE", "P1", out p1);
				host.Fdo.FeatureCheckout("CONDOTTE", "C1", out c1);
				host.Fdo.FeatureCheckout("PARTICELLE", "P2", out p2);
				long[] handles = null;
				string[] classes = null;
				string[,] keys = null;

				// Rows of keys by class, as long as the longest; handles beyond one per layer count as objects too.
				Assert.Equal(4, Select(host, p1 + " " + c1 + " " + p2, false, ref handles, ref classes, ref keys));
				Assert.Equal(new[] { p1, c1, p2 }, handles);
				Assert.Equal(new[] { "PARTICELLE", "CONDOTTE" }, classes);
				// Keys are rows by class, with the CONDOTTE row padded with null to the length of
				// PARTICELLE's two keys.
				Assert.Equal(new[,] { { "P1", "P2" }, { "C1", null } }, keys);

				// With single set, only the first handle typed, c1, is taken.
				Assert.Equal(1, Select(host, c1 + " " + p1, true, ref handles, ref classes, ref keys));
				Assert.Equal(new[] { c1 }, handles);
				Assert.Equal(new[,] { { "C1" } }, keys);

				// No entity has handle 99, so 0 is returned and the arrays keep what the previous
				// call put there.
				Assert.Equal(0, Select(host, "99", false, ref handles, ref classes, ref keys));
				Assert.Equal(new[] { c1 }, handles);

				// The user picks P2 on the class's second layer: each layer gives its own row.
				AcMapLayer lots = host.CurrentMap.GetLayers().Cast<AcMapLayer>().Single(l => l.GetLayerDefinition().ToString().EndsWith("PARTICELLE_1.LayerDefinition"));
				var query = new MgFeatureQueryOptions();
				query.SetFilter("CODICE = 'P2'");
				var picked = new MgSelectionBase(host.CurrentMap);
				picked.AddFeatures(lots, lots.SelectFeatures(query), 0);
				// P2 is put into the drawing's selection from that layer, and the handle of the
				// entity made for it is what the user types.
				long p2Lots = AcMapFeatureEntityService.AddFeaturesToSelectionSet(null, picked).GetObjectIds()[0].Handle.Value;
				Select(host, p1 + " " + p2Lots, false, ref handles, ref classes, ref keys);
				// The class appears once for each of its layers, so PARTICELLE is listed twice.
				Assert.Equal(new[] { "PARTICELLE", "PARTICELLE" }, classes);
				Assert.Equal(new[,] { { "P1" }, { "P2" } }, keys);

				// Once another drawing is the active one, the prompt is answered there.
				Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Add();
				// The new drawing does not hold p1, so nothing is selected there.
				Assert.Equal(0, Select(host, p1.ToString(), false, ref handles, ref classes, ref keys));
			}
		}
	}
}
