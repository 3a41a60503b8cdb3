// Stand-in for the MapGuide platform API's coordinate systems (OSGeo.MapGuide MgCoordinateSystem*):
// the systems the part names, held as data here (code, EPSG code, extent).
using System;
using System.Collections.Generic;

namespace OSGeo.MapGuide
{
	public class MgCoordinateSystem : MgDisposable
	{
		internal MgCoordinateSystem(string code, int epsg, double minX, double minY, double maxX, double maxY)
		{
			CsCode = code;
			EpsgCode = epsg;
			MinX = minX;
			MinY = minY;
			MaxX = maxX;
			MaxY = maxY;
		}

		public string CsCode { get; private set; }
		public int EpsgCode { get; private set; }
		public double MinX { get; private set; }
		public double MinY { get; private set; }
		public double MaxX { get; private set; }
		public double MaxY { get; private set; }
	}

	public class MgCoordinateSystemFactory : MgDisposable
	{
		static readonly Dictionary<string, MgCoordinateSystem> systems = new Dictionary<string, MgCoordinateSystem>
		{
			{ "LL", new MgCoordinateSystem("LL", 4326, -180, -90, 180, 90) },
		};

		public MgCoordinateSystem CreateFromCode(string code)
		{
			MgCoordinateSystem cs;
			if (!systems.TryGetValue(code, out cs))
				throw new MgException("Unknown coordinate system " + code);
			return cs;
		}

		// The catalog is read by GetReferenceSystems only (not yet stood in for).
		public MgCoordinateSystemCatalog GetCatalog()
		{
			throw new NotImplementedException();
		}
	}

	public class MgCoordinateSystemCatalog : MgDisposable
	{
		public MgCoordinateSystemDictionary GetCoordinateSystemDictionary()
		{
			throw new NotImplementedException();
		}
	}

	public class MgCoordinateSystemDictionary : MgDisposable
	{
		public MgCoordinateSystemEnum GetEnum()
		{
			throw new NotImplementedException();
		}

		public int GetSize()
		{
			throw new NotImplementedException();
		}
	}

	public class MgCoordinateSystemEnum : MgDisposable
	{
		public MgStringCollection NextName(int count)
		{
			throw new NotImplementedException();
		}
	}
}
