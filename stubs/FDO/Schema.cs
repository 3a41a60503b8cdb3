// Stand-in for FDO's schema classes (OSGeo.FDO.Schema): a feature schema with its classes and
// properties, written as XML (FeatureSchema/Class/DataProperty|RasterProperty).
using System.Collections.Generic;
using System.Globalization;

namespace OSGeo.FDO.Schema
{
	public enum DataType
	{
		DataType_String
	}

	public abstract class PropertyDefinition
	{
		public string Name { get; set; }
		public bool Nullable { get; set; }

		internal abstract void Write(System.Xml.XmlWriter w, bool identity);
	}

	public class DataPropertyDefinition : PropertyDefinition
	{
		public DataPropertyDefinition(string name, string description)
		{
			Name = name;
		}

		public DataType DataType { get; set; }
		public int Length { get; set; }

		internal override void Write(System.Xml.XmlWriter w, bool identity)
		{
			w.WriteStartElement("DataProperty");
			w.WriteAttributeString("name", Name);
			w.WriteAttributeString("dataType", DataType.ToString().Replace("DataType_", ""));
			w.WriteAttributeString("length", Length.ToString(CultureInfo.InvariantCulture));
			w.WriteAttributeString("nullable", Nullable ? "true" : "false");
			w.WriteAttributeString("identity", identity ? "true" : "false");
			w.WriteEndElement();
		}
	}

	public class RasterPropertyDefinition : PropertyDefinition
	{
		public int DefaultImageXSize { get; set; }
		public int DefaultImageYSize { get; set; }
		public string SpatialContextAssociation { get; set; }

		internal override void Write(System.Xml.XmlWriter w, bool identity)
		{
			w.WriteStartElement("RasterProperty");
			w.WriteAttributeString("name", Name);
			w.WriteAttributeString("sizeX", DefaultImageXSize.ToString(CultureInfo.InvariantCulture));
			w.WriteAttributeString("sizeY", DefaultImageYSize.ToString(CultureInfo.InvariantCulture));
			w.WriteAttributeString("nullable", Nullable ? "true" : "false");
			w.WriteAttributeString("spatialContext", SpatialContextAssociation);
			w.WriteEndElement();
		}
	}

	public class PropertyDefinitionCollection : List<PropertyDefinition>
	{
	}

	public class DataPropertyDefinitionCollection : List<DataPropertyDefinition>
	{
	}

	public class ClassDefinition
	{
		readonly PropertyDefinitionCollection properties = new PropertyDefinitionCollection();
		readonly DataPropertyDefinitionCollection identity = new DataPropertyDefinitionCollection();

		public string Name { get; set; }

		public PropertyDefinitionCollection Properties
		{
			get { return properties; }
		}

		public DataPropertyDefinitionCollection IdentityProperties
		{
			get { return identity; }
		}
	}

	public class FeatureClass : ClassDefinition
	{
	}

	public class ClassCollection : List<ClassDefinition>
	{
	}

	public class FeatureSchema
	{
		readonly ClassCollection classes = new ClassCollection();
		readonly string name;

		/// <summary>
		/// The description is ignored here, unlike FDO, which keeps it on the schema.
		/// </summary>
		public FeatureSchema(string name, string description)
		{
			this.name = name;
		}

		public ClassCollection Classes
		{
			get { return classes; }
		}

		/// <summary>
		/// FDO writes a schema as an XML Schema document; this stub writes its own FeatureSchema
		/// elements.
		/// </summary>
		public void WriteXml(Common.Xml.XmlWriter writer)
		{
			System.Xml.XmlWriter w = writer.Writer;
			w.WriteStartElement("FeatureSchema");
			w.WriteAttributeString("name", name);
			foreach (ClassDefinition c in classes)
			{
				w.WriteStartElement("Class");
				w.WriteAttributeString("name", c.Name);
				foreach (PropertyDefinition p in c.Properties)
					p.Write(w, p is DataPropertyDefinition && c.IdentityProperties.Contains((DataPropertyDefinition)p));
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}
	}
}
