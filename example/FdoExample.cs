/*
 * Runs the host side and the desktop side of the FDO_Com calls against one map, in sequence. Run
 * writes a shapefile of three wells into a fresh temporary folder, stores the database's feature
 * source in the host repository and builds a registry of three layers. It then initializes FDO_Com
 * with that registry, adds and activates the map and connects the layers before exercising names,
 * styles and visibility. Features and Exports continue on the same connected instance, and Run
 * ends by disconnecting each layer, closing the connection and deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Gis.Map.Platform;
using FDO_Com;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using OSGeo.MapGuide;

namespace Example
{
	/// <summary>
	/// What AutoCAD Map (the host) and the desktop application do with FDO_Com: a drawing
	/// whose repository holds the database's feature source, a registry of layers (two classes of
	/// the database and a SHP file of wells written here), then session, maps, layers and features.
	/// </summary>
	static class FdoExample
	{
		/// <summary>
		/// The map name is shared by AddMap, every layer's sMap, the repository folder and the
		/// published mapfile.
		/// </summary>
		const string Map = "Catasto";

		public static int Run(string[] args)
		{
			// A GUID in "N" format gives each run its own folder; Run deletes it recursively at
			// the end.
			string folder = Path.Combine(Path.GetTempPath(), "fdo-example-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string wells = Path.Combine(folder, "pozzi.shp");
			// The wells are points at 2 3, 8 1 and 5 9, each with an ID attribute, the key the
			// wells layer is set to below.
			Shapefile.WriteAllFeatures(new[] { Well("W1", 2, 3), Well("W2", 8, 1), Well("W3", 5, 9) }, wells);

			// The host: the drawing's repository already holds the database's feature source.
			var resources = (AcMapResourceService)AcMapServiceFactory.GetService(MgServiceType.ResourceService);
			PutResource(resources, "Library://catasto.FeatureSource",
				"<FeatureSource><Provider>OSGeo.SQLServerSpatial</Provider></FeatureSource>");
			AcMapMapManagementService maps = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);

			// The desktop application: its layer registry.
			FeatureData data = new FeatureData();
			// View orders 2, 1 and 0 are the reverse of the order in which the layers are added,
			// so the printed registry shows the order FeatureData keeps.
			LorraLinLayer parcels = Layer(Source("PARTICELLE", "SQLServerSpatial", "POL", "PARTICELLE", "Catasto"), "Particelle", 2);
			LorraLinLayer pipes = Layer(Source("CONDOTTE", "SQLServerSpatial", "PL", "CONDOTTE", "Reti"), "Condotte", 1);
			// For the SHP source the file path takes the place of the table; the ID field and an
			// empty geometry field replace the defaults set by Source.
			LorraLinLayer wellLayer = Layer(Source("POZZI", "SHP", "BLK", wells, "Reti"), "Pozzi", 0);
			wellLayer.Source.sIdField = "ID";
			wellLayer.Source.sGeomField = "";
			LorraLinLayer[] layers = { parcels, pipes, wellLayer };
			foreach (LorraLinLayer layer in layers)
				data.AddLayer(layer);
			Console.WriteLine("Registry ({0} layers, sorted):", data.GetLength());
			for (int i = 0; i < data.GetLength(); i++)
				Console.WriteLine("  {0}: {1} {2}", i, data.GetLayer(i).Source.sCode, data.GetLayer(i).Source.sGeomType);

			FDO_Com.FDO_Com fdo = new FDO_Com.FDO_Com();
			fdo.Init(data, "Data Source=gisserver;Initial Catalog=CATASTO;User ID=gis;Password=gis");
			// Format arguments are evaluated left to right, so AddMap runs before the first
			// IsMapActive.
			Console.WriteLine("AddMap({0}) = {1}, IsMapActive = {2}", Map, fdo.AddMap(Map), fdo.IsMapActive(Map));
			foreach (LorraLinLayer layer in layers)
				Console.WriteLine("Connect({0}) = {1}", layer.Source.sCode, fdo.Connect(layer));
			// Connecting the same layer a second time prints the result of a repeated Connect.
			Console.WriteLine("Connect(POZZI) again = {0}", fdo.Connect(wellLayer));
			// The user makes the new map current.
			maps.SetCurrentMap(maps.GetMaps().GetItem(Map));
			// IsMapActive is printed again after the host makes the map current, for comparison
			// with the value printed after AddMap.
			Console.WriteLine("IsMapActive = {0}, IsLayerActive(PARTICELLE) = {1}", fdo.IsMapActive(Map), fdo.IsLayerActive(parcels));
			foreach (LorraLinLayer layer in layers)
				PrintLayer(fdo, layer);
			string[] keys = new string[0];
			// GetLayerFeatures fills keys by reference before string.Join reads it, again because
			// arguments are evaluated left to right.
			Console.WriteLine("POZZI keys, read from the SHP file ({0}): {1}; W3 is {2}", fdo.GetLayerFeatures("POZZI", ref keys),
				string.Join(", ", keys), fdo.GetWKT("POZZI", "W3"));
			fdo.SetLayerName(pipes, "Condotte idriche");
			Console.WriteLine("SetLayerName(CONDOTTE): {0}, style changed: {1}", fdo.GetLayerName(pipes), fdo.CheckStyleChanged(pipes));
			fdo.SaveLayerState(pipes);
			Console.WriteLine("SaveLayerState(CONDOTTE): style changed: {0}", fdo.CheckStyleChanged(pipes));
			fdo.SetLayerVisible(parcels, false);
			Console.Write("SetLayerVisible(PARTICELLE, false): visible {0}", fdo.GetLayerVisible(parcels));
			fdo.SetLayerVisible(parcels, true);
			Console.WriteLine("; true: visible {0}", fdo.GetLayerVisible(parcels));

			Features(fdo, resources, data);
			Exports(fdo, resources, data, folder);

			foreach (LorraLinLayer layer in layers)
				Console.WriteLine("Disconnect({0}) = {1}", layer.Source.sCode, fdo.Disconnect(layer, true));
			fdo.CloseConnection();
			// The recursive delete removes the shapefile together with everything Exports wrote.
			Directory.Delete(folder, true);
			return 0;
		}

		/// <summary>The features: insert, measure, read, split, check out and commit, remove, list.</summary>
		static void Features(FDO_Com.FDO_Com fdo, AcMapResourceService resources, FeatureData data)
		{
			// Ring 0, with parent -1, is the outer 10 by 10 square and ring 1, with parent 0, a 2
			// by 2 hole, so the rings enclose 100 - 4 = 96 with 40 + 8 = 48 of boundary; each ring
			// repeats its first point to close.
			CADObject parcel = new CADObject();
			parcel.Init(CADGeomtryType.PG);
			AddRing(parcel, 0, -1, 0, 0, 10, 0, 10, 10, 0, 10, 0, 0);
			AddRing(parcel, 1, 0, 4, 4, 6, 4, 6, 6, 4, 6, 4, 4);
			CADObject pipe = new CADObject();
			pipe.Init(CADGeomtryType.PL);
			// The polyline runs 0 0, 10 0, 10 10: two segments of 10, length 20.
			AddRing(pipe, 0, 0, 0, 0, 10, 0, 10, 10);
			Console.WriteLine("InsertFeature(PARTICELLE, P1) = {0}, InsertFeature(CONDOTTE, C1) = {1}",
				fdo.InsertFeature("PARTICELLE", "P1", parcel, false), fdo.InsertFeature("CONDOTTE", "C1", pipe, false));
			double lX = 0, lY = 0, tX = 0, tY = 0;
			fdo.GetEnvelope(ref lX, ref lY, ref tX, ref tY, "PARTICELLE", "P1");
			Console.WriteLine("P1: area {0}, perimeter {1}, envelope ({2} {3}, {4} {5}), height {6}, width {7}",
				fdo.GetArea("PARTICELLE", "P1"), fdo.GetPerimeter("PARTICELLE", "P1"), lX, lY, tX, tY,
				fdo.GetHeight("PARTICELLE", "P1"), fdo.GetWidth("PARTICELLE", "P1"));
			Console.WriteLine("P1: {0}", fdo.GetWKT("PARTICELLE", "P1"));
			Console.WriteLine("C1: length {0}, {1}", fdo.GetLength("CONDOTTE", "C1"), fdo.GetWKT("CONDOTTE", "C1"));
			CADObject read = new CADObject();
			fdo.GetFeature("PARTICELLE", "P1", ref read);
			// In the points added above, the sixth is the first point of ring 1, at 4 4.
			Console.WriteLine("GetFeature(P1): type {0}, {1} vertices, the 6th in contour {2} of parent {3}",
				read.GetGeometryType(), read.GetLength(), read.points[5].id, read.points[5].parentId);

			// The database already holds the record of the new piece, without a geometry yet.
			var features = (AcMapFeatureService)AcMapServiceFactory.GetService(MgServiceType.FeatureService);
			// CODICE is the sIdField that Source sets, so this record carries the key C2 used by
			// the calls below.
			features.UpdateFeatures(new MgResourceIdentifier("Library://catasto.FeatureSource"), new MgFeatureCommandCollection
				{ new MgInsertFeatures("CONDOTTE", new MgPropertyCollection { new MgStringProperty("CODICE", "C2") }) }, false);
			Console.WriteLine("CheckFeatureExistence(C2) = {0}", fdo.CheckFeatureExistence("CONDOTTE", "C2"));
			double x = 10.5, y = 4;
			// The point 10.5 4 lies 0.5 off the second segment; x and y go by reference and are
			// printed after the call, since arguments are evaluated in order.
			Console.WriteLine("SplitPolyline(C1, C2, at 10.5 4) = {0}, split at {1} {2}", fdo.SplitPolyline("CONDOTTE", "C1", "C2", ref x, ref y), x, y);
			Console.WriteLine("  C1: {0} (length {1})", fdo.GetWKT("CONDOTTE", "C1"), fdo.GetLength("CONDOTTE", "C1"));
			Console.WriteLine("  C2: {0} (length {1})", fdo.GetWKT("CONDOTTE", "C2"), fdo.GetLength("CONDOTTE", "C2"));
			x = 3; y = -2;
			bool end = false;
			// x, y and end are outputs by reference; x and y hold the point 3 -2 on the way in.
			fdo.ClosestPointFromLine("CONDOTTE", "C1", ref x, ref y, ref end);
			Console.WriteLine("Closest point of C1 to 3 -2: {0} {1} (end point: {2})", x, y, end);

			long handle;
			LorraLinLayer parcels = data.GetLayerFromCode("PARTICELLE", Map, 0);
			string[] keys = new string[0];
			Console.WriteLine("FeatureCheckout(P1) = {0}, handle {1}", fdo.FeatureCheckout("PARTICELLE", "P1", out handle), handle);
			Console.WriteLine("Checked out: {0} ({1})", fdo.GetCheckedOutFeatures(parcels, ref keys), string.Join(", ", keys));
			// FeatureCommit runs before the second GetCheckedOutFeatures, so the count printed is
			// the one after the commit.
			Console.WriteLine("FeatureCommit(P1) = {0}, checked out: {1}", fdo.FeatureCommit("PARTICELLE", "P1"), fdo.GetCheckedOutFeatures(parcels, ref keys));
			Console.WriteLine("RemoveFeature(C2) = {0}", fdo.RemoveFeature("CONDOTTE", "C2"));
			Console.WriteLine("CONDOTTE keys ({0}): {1}", fdo.GetLayerFeatures("CONDOTTE", ref keys), string.Join(", ", keys));
		}

		/// <summary>
		/// Export to a folder standing in for the MapGuide server and its layouts, publish
		/// a MapServer mapfile, the coordinate-system codes, and select objects by handles read from standard input.
		/// </summary>
		static void Exports(FDO_Com.FDO_Com fdo, AcMapResourceService resources, FeatureData data, string folder)
		{
			// The host: the map's coordinate system, and the drawing's repository keeps a folder per map.
			AcMapMap.GetCurrentMap().CoordinateSystem = new MgCoordinateSystemFactory().CreateFromCode("UTM84-32N");
			PutResource(resources, "Library://" + Map + "/" + Map + ".MapDefinition", "<MapDefinition />");
			string server = Path.Combine(folder, "server");
			Directory.CreateDirectory(server);
			// The first export points at a folder that is never created, printing that result
			// before the real one; both targets are given as file URIs.
			Console.WriteLine("ExportToMapGuide(a folder that is not there) = {0}",
				fdo.ExportToMapGuide(new Uri(Path.Combine(folder, "none")).AbsoluteUri, "admin", "admin", "Comune", "FFFFFFFF", "UTM84-32N"));
			Console.WriteLine("ExportToMapGuide(Comune) = {0}", fdo.ExportToMapGuide(new Uri(server).AbsoluteUri, "admin", "admin", "Comune", "FFFFFFFF", "UTM84-32N"));
			Console.WriteLine("Basic layout: {0}", fdo.GetBasicLayout("").Trim());
			Console.WriteLine("Flexible layout: {0}", fdo.GetFlexibleLayout("slate", ""));
			PrintFiles(server);
			XmlDocument map = new XmlDocument();
			// The map definition is read from server/Comune/Maps, where this example expects the
			// export to have written it.
			map.Load(Path.Combine(server, "Comune", "Maps", Map + ".MapDefinition"));
			foreach (XmlNode layer in map.SelectNodes("//MapLayer"))
				Console.WriteLine("  map layer {0} -> {1}", layer["Name"].InnerText, layer["ResourceId"].InnerText);

			string published = Path.Combine(folder, "mapserver") + Path.DirectorySeparatorChar;
			data.PublishMap("gis", "gis", 0, 0, 10, 10, published, Map, new[] { "CONDOTTE" });
			Console.WriteLine("PublishMap({0}) without CONDOTTE:", Map);
			PrintFiles(published);
			foreach (string line in File.ReadAllLines(Path.Combine(published, Map, Map + ".map")))
				if (line.Contains("EXTENT") || line.Contains("INCLUDE") || line.Contains("init="))
					Console.WriteLine("  {0}", line.Trim());

			string[] codes = new string[0];
			Console.WriteLine("GetReferenceSystems = {0}: {1}", fdo.GetReferenceSystems(ref codes), string.Join(", ", codes));

			long handle;
			Console.WriteLine("FeatureCheckout(C1) = {0}, handle {1}", fdo.FeatureCheckout("CONDOTTE", "C1", out handle), handle);
			long[] handles = new long[0];
			string[] classes = new string[0];
			string[,] keys = new string[0, 0];
			// SelectObjects prompts and reads entity handles from standard input, filling the
			// three arrays by reference; C1 is checked out before it and its checkout is undone
			// after.
			int count = fdo.SelectObjects(ref handles, ref classes, ref keys, "Select objects (entity handles, e.g. 1 2):", false);
			Console.WriteLine();
			Console.WriteLine("SelectObjects = {0}, handles: {1}, classes: {2}", count, string.Join(", ", handles), string.Join(", ", classes));
			// keys has one row per entry of classes, so row i is printed with classes[i].
			for (int i = 0; i < keys.GetLength(0); i++)
				for (int k = 0; k < keys.GetLength(1); k++)
					Console.WriteLine("  {0}: {1}", classes[i], keys[i, k]);
			fdo.FeatureUndoCheckout("CONDOTTE", "C1");
		}

		static void PrintFiles(string folder)
		{
			// The ordinal sort keeps the listing stable, and paths are printed relative to the
			// listed folder.
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				Console.WriteLine("  {0}", file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar));
		}

		static void PrintLayer(FDO_Com.FDO_Com fdo, LorraLinLayer layer)
		{
			XmlDocument xml = new XmlDocument();
			// Each lookup takes the first matching element; a layer XML without ResourceId,
			// FeatureName or Geometry makes [0] null and the line throws.
			xml.LoadXml(fdo.GetLayerXML(layer));
			Console.WriteLine("{0}: name \"{1}\", visible {2}, {3} on {4} {5}, geometry {6}", layer.Source.sCode, fdo.GetLayerName(layer),
				fdo.GetLayerVisible(layer), xml.DocumentElement.FirstChild.Name, xml.GetElementsByTagName("ResourceId")[0].InnerText,
				xml.GetElementsByTagName("FeatureName")[0].InnerText, xml.GetElementsByTagName("Geometry")[0].InnerText);
		}

		static void AddRing(CADObject obj, int id, int parentId, params double[] xy)
		{
			// xy holds x, y pairs; an odd count throws at xy[i + 1].
			for (int i = 0; i < xy.Length; i += 2)
				obj.AddPoint(xy[i], xy[i + 1], id, parentId);
		}

		static void PutResource(AcMapResourceService resources, string id, string xml)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(xml);
			resources.SetResource(new MgResourceIdentifier(id), new MgByteSource(bytes, bytes.Length).GetReader(), null);
		}

		static Feature Well(string id, double x, double y)
		{
			return new Feature(new Point(x, y), new AttributesTable { { "ID", id } });
		}

		static LorraLinSource Source(string code, string provider, string geomType, string source, string group)
		{
			// The table name repeats the code, and every source keys on CODICE with its geometry
			// in GEOM unless changed afterwards.
			return new LorraLinSource { sCode = code, sProvider = provider, sGeomType = geomType, sSource = source, sTableName = code,
				sGroup = group, sIdField = "CODICE", sGeomField = "GEOM", sTooltipField = "", bIsPublishable = true };
		}

		static LorraLinLayer Layer(LorraLinSource source, string label, int viewOrder)
		{
			// Every layer is placed on Map and starts selectable, with an empty style.
			return new LorraLinLayer { Source = source, sMap = Map, sLabel = label, sStyle = "", iVisible = 2, bSelectable = true, iViewOrder = viewOrder };
		}
	}
}
