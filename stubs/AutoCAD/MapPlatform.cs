// Stand-in for AutoCAD Map 3D's platform (Autodesk.Gis.Map.Platform): per drawing, an in-memory
// resource repository, maps with their layers and groups, and the map events; a plain stand-in of
// the CAD host, with no screen (zooming, screen refresh and draw order do nothing).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using OSGeo.MapGuide;

namespace Autodesk.Gis.Map.Platform
{
	/// <summary>The services of the working drawing.</summary>
	public static class AcMapServiceFactory
	{
		public static MgService GetService(int serviceType)
		{
			Database db = HostApplicationServices.WorkingDatabase;
			if (serviceType == MgServiceType.ResourceService)
				return db.ResourceService ?? (db.ResourceService = new AcMapResourceService());
			if (serviceType == MgServiceType.FeatureService)
				return db.FeatureService ?? (db.FeatureService = new AcMapFeatureService((AcMapResourceService)GetService(MgServiceType.ResourceService)));
			throw new MgException("No service of type " + serviceType);
		}
	}

	/// <summary>The drawing's resource repository, held in memory: contents and named data by resource id.</summary>
	public class AcMapResourceService : MgResourceService
	{
		readonly Dictionary<string, byte[]> contents = new Dictionary<string, byte[]>();
		readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();

		public override bool ResourceExists(MgResourceIdentifier resource)
		{
			return contents.ContainsKey(resource.ToString());
		}

		public override MgByteReader GetResourceContent(MgResourceIdentifier resource)
		{
			byte[] bytes;
			if (!contents.TryGetValue(resource.ToString(), out bytes))
				throw new MgResourceNotFoundException("No resource " + resource);
			return new MgByteReader(bytes);
		}

		public void SetResource(MgResourceIdentifier resource, MgByteReader content, MgByteReader header)
		{
			contents[resource.ToString()] = content.Bytes;
		}

		public void DeleteResource(MgResourceIdentifier resource)
		{
			string id = resource.ToString();
			contents.Remove(id);
			foreach (string key in data.Keys.Where(k => k.StartsWith(id + "|")).ToList())
				data.Remove(key);
		}

		public void SetResourceData(MgResourceIdentifier resource, string dataName, string dataType, MgByteReader data)
		{
			this.data[resource + "|" + dataName] = data.Bytes;
		}

		internal byte[] GetResourceData(string resource, string dataName)
		{
			byte[] bytes;
			return data.TryGetValue(resource + "|" + dataName, out bytes) ? bytes : null;
		}

		/// <summary>
		/// Lists a folder itself (depth 0) and what lies under it down to depth levels (-1 for all), of
		/// the given type ("Folder" or a resource type such as "FeatureSource"; empty for all) as
		/// ResourceId elements.
		/// </summary>
		public override MgByteReader EnumerateResources(MgResourceIdentifier resource, int depth, string type)
		{
			string folder = resource.ToString();
			var ids = new SortedSet<string>();
			Func<int, string, bool> listed = (level, resourceType) => (depth < 0 || level <= depth) && (string.IsNullOrEmpty(type) || type == resourceType);
			if (listed(0, "Folder"))
				ids.Add(folder);
			foreach (string id in contents.Keys.Where(k => k.StartsWith(folder)))
			{
				int level = 1;
				for (int slash = id.IndexOf('/', folder.Length); slash >= 0; slash = id.IndexOf('/', slash + 1), level++)
					if (listed(level, "Folder"))
						ids.Add(id.Substring(0, slash + 1));
				if (listed(level, id.Substring(id.LastIndexOf('.') + 1)))
					ids.Add(id);
			}
			var list = new XElement("ResourceList", ids.Select(id => new XElement("Resource", new XElement("ResourceId", id))));
			return new MgByteSource(Encoding.UTF8.GetBytes(list.ToString()), Encoding.UTF8.GetByteCount(list.ToString())).GetReader();
		}
	}

	public class AcMapMappingEventArgs : EventArgs
	{
		internal AcMapMappingEventArgs(AcMapMap map)
		{
			Map = map;
		}

		public AcMapMap Map { get; private set; }
	}

	/// <summary>The maps of a drawing and which of them is current.</summary>
	public class AcMapMapManagementService
	{
		readonly AcMapMapCollection maps;
		AcMapMap current;

		AcMapMapManagementService()
		{
			maps = new AcMapMapCollection(this);
		}

		public static AcMapMapManagementService GetInstance(Database database)
		{
			return database.MapService ?? (database.MapService = new AcMapMapManagementService());
		}

		public event EventHandler<AcMapMappingEventArgs> MapAdded;
		public event EventHandler<AcMapMappingEventArgs> MapBecameCurrent;

		public AcMapMapCollection Maps
		{
			get { return maps; }
		}

		public AcMapMapCollection GetMaps()
		{
			return maps;
		}

		public AcMapMap CreateNewMap(string name)
		{
			return new AcMapMap(name);
		}

		internal AcMapMap CurrentMap
		{
			get { return current; }
		}

		/// <summary>Makes a map of the drawing current, as the user does in the host.</summary>
		public void SetCurrentMap(AcMapMap map)
		{
			current = map;
			if (MapBecameCurrent != null)
				MapBecameCurrent(this, new AcMapMappingEventArgs(map));
		}

		internal void OnMapAdded(AcMapMap map)
		{
			if (MapAdded != null)
				MapAdded(this, new AcMapMappingEventArgs(map));
		}

		internal void OnMapRemoved(AcMapMap map)
		{
			if (current == map)
				current = null;
		}
	}

	public class AcMapMapCollection
	{
		readonly List<AcMapMap> maps = new List<AcMapMap>();
		readonly AcMapMapManagementService service;

		internal AcMapMapCollection(AcMapMapManagementService service)
		{
			this.service = service;
		}

		public int Count
		{
			get { return maps.Count; }
		}

		public int GetCount()
		{
			return maps.Count;
		}

		public AcMapMap this[int index]
		{
			get { return maps[index]; }
		}

		public bool Contains(string name)
		{
			return GetItem(name) != null;
		}

		/// <summary>The map of that name, or null.</summary>
		public AcMapMap GetItem(string name)
		{
			return maps.FirstOrDefault(m => m.Name == name);
		}

		public void Add(AcMapMap map)
		{
			maps.Add(map);
			service.OnMapAdded(map);
		}

		public void Remove(AcMapMap map)
		{
			maps.Remove(map);
			service.OnMapRemoved(map);
		}
	}

	public class AcMapMap : MgMapBase
	{
		internal AcMapMap(string name) : base(name)
		{
		}

		public static AcMapMap GetCurrentMap()
		{
			return AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase).CurrentMap;
		}

		/// <summary>The map's coordinate system, set by the host; null when it has none.</summary>
		public MgCoordinateSystem CoordinateSystem { get; set; }

		/// <summary>The stand-in reads a layer's features when asked, so loading is never deferred.</summary>
		public void SetSynchronousLoading(bool value)
		{
		}

		/// <summary>The extent of the features of the map's layers.</summary>
		public MgEnvelope GetMapExtent()
		{
			var env = new NetTopologySuite.Geometries.Envelope();
			var agf = new MgAgfReaderWriter();
			foreach (AcMapLayer layer in GetLayers().OfType<AcMapLayer>())
			{
				MgFeatureReader reader = layer.SelectFeatures(new MgFeatureQueryOptions());
				while (reader.ReadNext())
					if (!reader.IsNull(layer.GetFeatureGeometryName()))
						env.ExpandToInclude(agf.Read(reader.GetGeometry(layer.GetFeatureGeometryName())).Envelope().Nts);
			}
			return new MgEnvelope(env);
		}

		/// <summary>No screen: there is no view to move.</summary>
		public void ZoomToExtent(MgEnvelope extent)
		{
		}

		public static void ForceScreenRefresh()
		{
		}
	}

	public class AcMapLayerGroup : MgLayerGroup
	{
		public AcMapLayerGroup(string name) : base(name)
		{
		}
	}

	public static class AcMapDisplayManagementService
	{
		/// <summary>No screen: nothing is drawn, in any order.</summary>
		public static void DisableGroupsViewDrawOrder()
		{
		}
	}
}

namespace Autodesk.Gis.Map.Platform.Interop
{
	/// <summary>Turns selected features into entities of the working drawing, kept there by handle.</summary>
	public static class AcMapFeatureEntityService
	{
		public static SelectionSet AddFeaturesToSelectionSet(SelectionSet selectionSet, MgSelectionBase selection)
		{
			Database db = HostApplicationServices.WorkingDatabase;
			var ids = new List<ObjectId>(selectionSet == null ? new ObjectId[0] : selectionSet.GetObjectIds());
			MgReadOnlyLayerCollection layers = selection.GetLayers();
			if (layers != null)
				foreach (MgLayerBase layer in layers)
				{
					MgFeatureReader reader = selection.GetSelectedFeatures(layer, layer.GetFeatureClassName(), false);
					while (reader.ReadNext())
						ids.Add(db.AddEntity(layer, reader.Current));
				}
			return new SelectionSet(ids.ToArray());
		}

		/// <summary>The features of the selected entities, by layer.</summary>
		public static MgSelectionBase GetSelection(SelectionSet selectionSet)
		{
			Database db = HostApplicationServices.WorkingDatabase;
			var selection = new MgSelectionBase(AcMapMap.GetCurrentMap());
			foreach (var layer in selectionSet.GetObjectIds().Select(id => db.Entities[id.Handle.Value]).GroupBy(e => e.Key))
				selection.AddFeatures(layer.Key, new MgFeatureReader(layer.Select(e => e.Value).ToList()), 0);
			return selection;
		}
	}
}
