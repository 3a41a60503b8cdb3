// Stand-in for AutoCAD Map 3D's feature service (Autodesk.Gis.Map.Platform.AcMapFeatureService): an
// in-memory store of features per feature source and class (a class named "schema:class" or "class"),
// filled from the source's SHP file through NetTopologySuite.IO.Esri.Shapefile, other sources starting
// empty; it evaluates the filters FDO_Com builds: FIELD = 'value' and FIELD in ('a', 'b').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;
using OSGeo.FDO.ClientServices;
using OSGeo.FDO.Connections;
using OSGeo.MapGuide;

namespace Autodesk.Gis.Map.Platform
{
	public class AcMapFeatureService : MgFeatureService
	{
		/// <summary>The names the store gives a feature's geometry and its own identity.</summary>
		internal const string GeometryName = "Geometry", IdName = "FeatId";

		class FeatureClass
		{
			public readonly List<IDictionary<string, object>> Rows = new List<IDictionary<string, object>>();
			public int LastId;
		}

		class Source
		{
			public string Provider, File;
			public readonly Dictionary<string, FeatureClass> Classes = new Dictionary<string, FeatureClass>(StringComparer.OrdinalIgnoreCase);
		}

		class Connection : IConnection
		{
			public ConnectionState ConnectionState { get; private set; }

			public ConnectionState Open()
			{
				return ConnectionState = ConnectionState.ConnectionState_Open;
			}

			public void Close()
			{
				ConnectionState = ConnectionState.ConnectionState_Closed;
			}
		}

		static readonly Regex equalFilter = new Regex(@"^\s*(\w+)\s*=\s*'((?:[^']|'')*)'\s*$");
		static readonly Regex inFilter = new Regex(@"^\s*(\w+)\s+in\s*\((.*)\)\s*$", RegexOptions.IgnoreCase);
		static readonly Regex quoted = new Regex(@"'((?:[^']|'')*)'");

		readonly AcMapResourceService resources;
		readonly Dictionary<string, Source> sources = new Dictionary<string, Source>();
		readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();

		internal AcMapFeatureService(AcMapResourceService resources)
		{
			this.resources = resources;
		}

		public IConnection GetFdoConnection(MgResourceIdentifier resource)
		{
			Connection c;
			if (!connections.TryGetValue(resource.ToString(), out c))
				connections[resource.ToString()] = c = new Connection();
			return c;
		}

		/// <summary>The schemas of the source's configuration document, or the file providers' "Default".</summary>
		public override MgStringCollection GetSchemas(MgResourceIdentifier resource)
		{
			var names = new MgStringCollection();
			XmlDocument config = GetConfiguration(resource);
			if (config == null)
				names.Items.Add("Default");
			else
				foreach (XmlNode schema in config.SelectNodes("//FeatureSchema"))
					names.Items.Add(schema.Attributes["name"].Value);
			return names;
		}

		public MgStringCollection GetClasses(MgResourceIdentifier resource, string schemaName)
		{
			var names = new MgStringCollection();
			XmlDocument config = GetConfiguration(resource);
			if (config == null)
				names.Items.AddRange(GetSource(resource.ToString()).Classes.Keys);
			else
				foreach (XmlNode c in config.SelectNodes("//FeatureSchema[@name='" + schemaName + "']/Class"))
					names.Items.Add(c.Attributes["name"].Value);
			return names;
		}

		public MgClassDefinition GetClassDefinition(MgResourceIdentifier resource, string schemaName, string className)
		{
			// The stub ignores schemaName and className and builds the definition from the
			// geometry name alone, whereas MapGuide describes the named class with its properties.
			GetSource(resource.ToString());
			return new MgClassDefinition(GeometryName);
		}

		public MgFeatureReader SelectFeatures(MgResourceIdentifier resource, string className, MgFeatureQueryOptions options)
		{
			// Only the options' Filter is read here; MapGuide also applies the options' spatial
			// filter and the properties they name.
			return new MgFeatureReader(Select(resource.ToString(), className, options.Filter));
		}

		public MgTransaction BeginTransaction(MgResourceIdentifier resource)
		{
			GetSource(resource.ToString());
			return new MgTransaction();
		}

		/// <summary>Inserts, updates and deletes features at once (a transaction changes nothing here).</summary>
		public void UpdateFeatures(MgResourceIdentifier resource, MgFeatureCommandCollection commands, bool useTransaction)
		{
			// useTransaction is ignored, and each command is applied at once in order. MapGuide,
			// given true, runs the batch in one transaction.
			foreach (MgFeatureCommand command in commands)
				Apply(resource.ToString(), command);
		}

		internal void Apply(string resource, MgFeatureCommand command)
		{
			FeatureClass fc = GetClass(resource, command.ClassName);
			if (command is MgInsertFeatures)
				Set(NewRow(fc), ((MgInsertFeatures)command).Properties);
			else if (command is MgUpdateFeatures)
				foreach (var row in Select(resource, command.ClassName, command.Filter))
					Set(row, ((MgUpdateFeatures)command).Properties);
			else if (command is MgDeleteFeatures)
				foreach (var row in Select(resource, command.ClassName, command.Filter))
					fc.Rows.Remove(row);
		}

		internal List<IDictionary<string, object>> Select(string resource, string className, string filter)
		{
			Func<IDictionary<string, object>, bool> match = Matcher(filter);
			return GetClass(resource, className).Rows.Where(match).ToList();
		}

		static void Set(IDictionary<string, object> row, MgPropertyCollection properties)
		{
			foreach (MgProperty p in properties)
				row[p.Name] = p.Value;
		}

		static IDictionary<string, object> NewRow(FeatureClass fc)
		{
			var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			row[IdName] = ++fc.LastId;
			fc.Rows.Add(row);
			return row;
		}

		static Func<IDictionary<string, object>, bool> Matcher(string filter)
		{
			if (string.IsNullOrWhiteSpace(filter))
				return row => true;
			List<string> values;
			Match m = equalFilter.Match(filter);
			if (m.Success)
				values = new List<string> { m.Groups[2].Value.Replace("''", "'") };
			else if ((m = inFilter.Match(filter)).Success)
				values = quoted.Matches(m.Groups[2].Value).Cast<Match>().Select(v => v.Groups[1].Value.Replace("''", "'")).ToList();
			else
				throw new MgException("Filter not understood: " + filter);
			string field = m.Groups[1].Value;
			return row =>
			{
				object value;
				return row.TryGetValue(field, out value) && value != null && values.Contains(Convert.ToString(value, CultureInfo.InvariantCulture));
			};
		}

		FeatureClass GetClass(string resource, string className)
		{
			Source source = GetSource(resource);
			string name = className.Substring(className.LastIndexOf(':') + 1);
			FeatureClass fc;
			if (!source.Classes.TryGetValue(name, out fc))
				source.Classes[name] = fc = new FeatureClass();
			return fc;
		}

		/// <summary>The source as its FeatureSource document describes it; a file source's class is named after the file.</summary>
		Source GetSource(string resource)
		{
			Source source;
			if (sources.TryGetValue(resource, out source))
				return source;
			var doc = new XmlDocument();
			doc.LoadXml(resources.GetResourceContent(new MgResourceIdentifier(resource)).ToString());
			source = new Source { Provider = new ProviderNameTokens(doc.SelectSingleNode("//Provider").InnerText).GetLocalName() };
			foreach (XmlNode p in doc.SelectNodes("//Parameter"))
				if (p["Name"].InnerText == "DefaultFileLocation" || p["Name"].InnerText == "File")
					source.File = p["Value"].InnerText;
			if (source.File != null)
			{
				var fc = new FeatureClass();
				source.Classes[Path.GetFileNameWithoutExtension(source.File)] = fc;
				if (source.Provider == "SHP")
					foreach (var feature in Shapefile.ReadAllFeatures(source.File))
					{
						IDictionary<string, object> row = NewRow(fc);
						foreach (string name in feature.Attributes.GetNames())
							row[name] = feature.Attributes[name];
						row[GeometryName] = new WKBWriter().Write(feature.Geometry);
					}
			}
			sources[resource] = source;
			return source;
		}

		XmlDocument GetConfiguration(MgResourceIdentifier resource)
		{
			byte[] bytes = resources.GetResourceData(resource.ToString(), "config.xml");
			if (bytes == null)
				return null;
			var doc = new XmlDocument();
			using (var stream = new MemoryStream(bytes))
				doc.Load(stream);
			return doc;
		}
	}
}
