// Stand-in for the MapGuide Studio site API (Autodesk.MapGuide.Studio.Site) that the exporter uses to
// reach a MapGuide server. Only its shape so far: the export to a server is not yet stood in for.
using System;
using System.IO;

namespace Autodesk.MapGuide.Studio.Site
{
	public enum ConnectionStatus
	{
	}

	public enum ResourceType
	{
		Layer,
		Map
	}

	public class SiteManager
	{
		public static SiteManager GetInstance()
		{
			throw new NotImplementedException();
		}

		public SiteConnection CreateConnection(string url, string user, string password, out ConnectionStatus status)
		{
			throw new NotImplementedException();
		}
	}

	public class SiteConnection
	{
		public string SiteUrl
		{
			get { throw new NotImplementedException(); }
		}

		public string CsConvertCoordinateSystemCodeToWkt(string code) { throw new NotImplementedException(); }
		public ResourceInfo NewResourceInfo(string id) { throw new NotImplementedException(); }
		public ResourceInfo NewResourceInfo(string id, ResourceType type) { throw new NotImplementedException(); }
		public FeatureSourceInfo NewFeatureSourceInfo(string id) { throw new NotImplementedException(); }
		public LayerInfo NewLayerInfo(string id) { throw new NotImplementedException(); }
		public MapInfo NewMapInfo(string id) { throw new NotImplementedException(); }
		public WebLayoutInfo NewWebLayoutInfo(string id) { throw new NotImplementedException(); }
		public ApplicationDefinitionInfo NewApplicationDefinitionInfo(string id) { throw new NotImplementedException(); }
	}

	public class ResourceInfo
	{
		public bool Exists
		{
			get { throw new NotImplementedException(); }
		}

		public void Open(Stream content) { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
		public void Save(Stream content) { throw new NotImplementedException(); }
	}

	public class FeatureSourceInfo : ResourceInfo { }
	public class LayerInfo : ResourceInfo { }
	public class MapInfo : ResourceInfo { }
	public class WebLayoutInfo : ResourceInfo { }
	public class ApplicationDefinitionInfo : ResourceInfo { }
}
