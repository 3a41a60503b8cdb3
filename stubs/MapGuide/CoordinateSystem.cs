// Stand-in for the MapGuide platform API's coordinate systems (OSGeo.MapGuide MgCoordinateSystem*):
// a small dictionary of systems held as data here (code, EPSG code, extent, WKT) and its catalog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OSGeo.MapGuide
{
	public class MgCoordinateSystem : MgDisposable
	{
		internal MgCoordinateSystem(string code, int epsg, double minX, double minY, double maxX, double maxY, string wkt)
		{
			CsCode = code;
			EpsgCode = epsg;
			MinX = minX;
			MinY = minY;
			MaxX = maxX;
			MaxY = maxY;
			Wkt = wkt;
		}

		public string CsCode { get; private set; }
		public int EpsgCode { get; private set; }
		public double MinX { get; private set; }
		public double MinY { get; private set; }
		public double MaxX { get; private set; }
		public double MaxY { get; private set; }
		internal string Wkt { get; private set; }
	}

	public class MgCoordinateSystemFactory : MgDisposable
	{
		const string Wgs84 = "DATUM[\"WGS84\",SPHEROID[\"WGS84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.0174532925199433]";

		/// <summary>
		/// Only these five codes exist here, unlike the MapGuide coordinate system dictionary,
		/// which holds thousands. Any other code makes CreateFromCode throw, and it is left out of
		/// GetSize and of the enumeration.
		/// </summary>
		internal static readonly Dictionary<string, MgCoordinateSystem> Systems = new[]
		{
			new MgCoordinateSystem("LL", 4326, -180, -90, 180, 90, Geographic("LL")),
			new MgCoordinateSystem("LL84", 4326, -180, -90, 180, 90, Geographic("LL84")),
			new MgCoordinateSystem("UTM84-32N", 32632, 166021.44, 0, 833978.56, 9329005.18, Utm(32)),
			new MgCoordinateSystem("UTM84-33N", 32633, 166021.44, 0, 833978.56, 9329005.18, Utm(33)),
			new MgCoordinateSystem("WGS84.PseudoMercator", 3857, -20037508.34, -20048966.1, 20037508.34, 20048966.1,
				Projected("WGS84.PseudoMercator", "Popular Visualisation Pseudo Mercator", 0, 1, 0)),
		}.ToDictionary(cs => cs.CsCode);

		static string Geographic(string code)
		{
			return "GEOGCS[\"" + code + "\"," + Wgs84 + "]";
		}

		static string Utm(int zone)
		{
			return Projected("UTM84-" + zone + "N", "Transverse_Mercator", 6 * zone - 183, 0.9996, 500000);
		}

		static string Projected(string code, string projection, double centralMeridian, double scale, double falseEasting)
		{
			return string.Format(CultureInfo.InvariantCulture, "PROJCS[\"{0}\",{1},PROJECTION[\"{2}\"],PARAMETER[\"false_easting\",{3}]," +
				"PARAMETER[\"false_northing\",0],PARAMETER[\"central_meridian\",{4}],PARAMETER[\"scale_factor\",{5}]," +
				"PARAMETER[\"latitude_of_origin\",0],UNIT[\"Meter\",1]]", code, Geographic("LL84"), projection, falseEasting, centralMeridian, scale);
		}

		public MgCoordinateSystem CreateFromCode(string code)
		{
			MgCoordinateSystem cs;
			if (!Systems.TryGetValue(code, out cs))
				throw new MgException("Unknown coordinate system " + code);
			return cs;
		}

		public MgCoordinateSystemCatalog GetCatalog()
		{
			return new MgCoordinateSystemCatalog();
		}
	}

	public class MgCoordinateSystemCatalog : MgDisposable
	{
		public MgCoordinateSystemDictionary GetCoordinateSystemDictionary()
		{
			return new MgCoordinateSystemDictionary();
		}
	}

	public class MgCoordinateSystemDictionary : MgDisposable
	{
		public MgCoordinateSystemEnum GetEnum()
		{
			return new MgCoordinateSystemEnum();
		}

		public int GetSize()
		{
			return MgCoordinateSystemFactory.Systems.Count;
		}
	}

	/// <summary>Walks the codes of the dictionary in order.</summary>
	public class MgCoordinateSystemEnum : MgDisposable
	{
		int position;

		public MgStringCollection NextName(int count)
		{
			var names = new MgStringCollection();
			names.Items.AddRange(MgCoordinateSystemFactory.Systems.Keys.Skip(position).Take(count));
			position += names.Items.Count;
			return names;
		}
	}
}
