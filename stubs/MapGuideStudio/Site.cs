// Stand-in for the MapGuide Studio site API (Autodesk.MapGuide.Studio.Site): a folder on this machine,
// named by the server URL (a file: URL or a path), stands in for the MapGuide server; each resource is a file under it.
using System;
using System.IO;
using OSGeo.MapGuide;

namespace Autodesk.MapGuide.Studio.Site
{
	public enum ConnectionStatus
	{
		Success,
		ServerNotResponding
	}

	public enum ResourceType
	{
		Layer,
		Map
	}

	public class SiteManager
	{
		static readonly SiteManager instance = new SiteManager();

		public static SiteManager GetInstance()
		{
			return instance;
		}

		/// <summary>A URL naming no existing folder is refused, as a server that does not answer; a folder has no users to check.</summary>
		public SiteConnection CreateConnection(string url, string user, string password, out ConnectionStatus status)
		{
			Uri uri;
			string folder = Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : url;
			status = Directory.Exists(folder) ? ConnectionStatus.Success : ConnectionStatus.ServerNotResponding;
			return status == ConnectionStatus.Success ? new SiteConnection(url, folder) : null;
		}
	}

	public class SiteConnection
	{
		readonly string folder;

		internal SiteConnection(string url, string folder)
		{
			SiteUrl = url;
			this.folder = folder;
		}

		public string SiteUrl { get; private set; }

		public string CsConvertCoordinateSystemCodeToWkt(string code)
		{
			return new MgCoordinateSystemFactory().CreateFromCode(code).Wkt;
		}

		/// <summary>The file of a resource id such as Library://Project/Maps/Map.MapDefinition.</summary>
		string FileOf(string id, string type = "")
		{
			string path = id.Substring(id.IndexOf("://", StringComparison.Ordinal) + 3).TrimStart('/') + type;
			return Path.Combine(folder, path.Replace('/', Path.DirectorySeparatorChar));
		}

		public ResourceInfo NewResourceInfo(string id) { return new ResourceInfo { File = FileOf(id) }; }
		public ResourceInfo NewResourceInfo(string id, ResourceType type) { return NewResourceInfo(id + (type == ResourceType.Layer ? ".LayerDefinition" : ".MapDefinition")); }
		public FeatureSourceInfo NewFeatureSourceInfo(string id) { return new FeatureSourceInfo { File = FileOf(id, ".FeatureSource") }; }
		public LayerInfo NewLayerInfo(string id) { return new LayerInfo { File = FileOf(id, ".LayerDefinition") }; }
		public MapInfo NewMapInfo(string id) { return new MapInfo { File = FileOf(id, ".MapDefinition") }; }
		public WebLayoutInfo NewWebLayoutInfo(string id) { return new WebLayoutInfo { File = FileOf(id, ".WebLayout") }; }
		public ApplicationDefinitionInfo NewApplicationDefinitionInfo(string id) { return new ApplicationDefinitionInfo { File = FileOf(id, ".ApplicationDefinition") }; }
	}

	public class ResourceInfo
	{
		internal string File;

		public bool Exists
		{
			get { return System.IO.File.Exists(File); }
		}

		/// <summary>Copies the resource's content into the stream and rewinds it for reading.</summary>
		public void Open(Stream content)
		{
			using (FileStream file = System.IO.File.OpenRead(File))
				file.CopyTo(content);
			content.Position = 0;
		}

		public void Delete()
		{
			System.IO.File.Delete(File);
		}

		public void Save(Stream content)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			using (FileStream file = System.IO.File.Create(File))
				content.CopyTo(file);
		}
	}

	public class FeatureSourceInfo : ResourceInfo { }
	public class LayerInfo : ResourceInfo { }
	public class MapInfo : ResourceInfo { }
	public class WebLayoutInfo : ResourceInfo { }
	public class ApplicationDefinitionInfo : ResourceInfo { }
}
