using System;
using System.IO;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Gis.Map.Platform;
using FDO_Com;
using OSGeo.MapGuide;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The host's and the desktop application's part for the FDO_Com tests: a new drawing whose
	/// repository holds the database's feature source (Library://catasto.FeatureSource), the layer
	/// registry, and FDO_Com started on them.
	/// </summary>
	class FdoHost : IDisposable
	{
		public const string Map = "Carta";
		public const string Connection = "Data Source=server;Initial Catalog=CATASTO;User ID=u;Password=p";
		public readonly FeatureData Data;
		public readonly FDO_Com.FDO_Com Fdo;
		public readonly AcMapMapManagementService Maps;
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "fdo-test-" + Guid.NewGuid().ToString("N"));

		public FdoHost()
		{
			Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Add();
			// The registry is made in the open drawing (its publisher reads that drawing's repository).
			Data = new FeatureData();
			Maps = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
			PutResource(Database.ToString(), "<FeatureSource><Provider>OSGeo.SQLServerSpatial</Provider></FeatureSource>");
			Directory.CreateDirectory(Folder);
			Fdo = new FDO_Com.FDO_Com();
		}

		public static MgResourceIdentifier Database
		{
			get { return new MgResourceIdentifier("Library://catasto.FeatureSource"); }
		}

		public static void PutResource(string id, string content)
		{
			byte[] xml = Encoding.UTF8.GetBytes(content);
			Resources.SetResource(new MgResourceIdentifier(id), new MgByteSource(xml, xml.Length).GetReader(), null);
		}

		public static AcMapResourceService Resources
		{
			get { return (AcMapResourceService)AcMapServiceFactory.GetService(MgServiceType.ResourceService); }
		}

		public static AcMapFeatureService Features
		{
			get { return (AcMapFeatureService)AcMapServiceFactory.GetService(MgServiceType.FeatureService); }
		}

		public AcMapMap CurrentMap
		{
			get { return Maps.GetMaps().GetItem(Map); }
		}

		/// <summary>A registered layer of a database table named as its code, keyed by CODICE.</summary>
		public LorraLinLayer Layer(string code, string geomType, string provider = "SQLServerSpatial", string source = "", int viewOrder = 0, string map = Map, int prCode = 0)
		{
			var src = new LorraLinSource { sCode = code, sProvider = provider, sGeomType = geomType, sSource = source, sTableName = code,
				sGroup = "Gruppo", sIdField = "CODICE", sGeomField = "GEOM", sTooltipField = "" };
			var layer = new LorraLinLayer { Source = src, sMap = map, sLabel = code.ToLower(), sStyle = "", iVisible = 2, iViewOrder = viewOrder, iPrCode = prCode };
			Data.AddLayer(layer);
			return layer;
		}

		/// <summary>Init, AddMap, connects the layers and makes the map current, as the user would.</summary>
		public void Start(params LorraLinLayer[] layers)
		{
			Fdo.Init(Data, Connection);
			Fdo.AddMap(Map);
			foreach (LorraLinLayer layer in layers)
				Assert.Equal(0, Fdo.Connect(layer));
			Maps.SetCurrentMap(CurrentMap);
		}

		/// <summary>A record of the database without a geometry (as the desktop application writes it).</summary>
		public static void AddRecord(string table, string key)
		{
			Features.UpdateFeatures(Database, new MgFeatureCommandCollection
				{ new MgInsertFeatures(table, new MgPropertyCollection { new MgStringProperty("CODICE", key) }) }, false);
		}

		public static CADObject Shape(int type, params double[][] contours)
		{
			var obj = new CADObject();
			obj.Init(type);
			for (int id = 0; id < contours.Length; id++)
				for (int i = 0; i + 2 < contours[id].Length; i += 2)
					obj.AddPoint(contours[id][i + 1], contours[id][i + 2], id, (int)contours[id][0]);
			return obj;
		}

		/// <summary>A closed square ring: parent id, then its corners from (x, y) with side d.</summary>
		public static double[] Square(int parentId, double x, double y, double d)
		{
			return new[] { parentId, x, y, x + d, y, x + d, y + d, x, y + d, x, y };
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}
