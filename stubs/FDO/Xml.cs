// Stand-in for FDO's memory stream and XML writers (OSGeo.FDO.Common.Io, OSGeo.FDO.Common.Xml,
// OSGeo.FDO.Xml): a configuration document with a DataStore root holding spatial contexts and schemas.
using System.Globalization;
using System.IO;

namespace OSGeo.FDO.Common.Io
{
	public class IoMemoryStream
	{
		internal readonly MemoryStream Stream = new MemoryStream();

		public long Length
		{
			get { return Stream.Length; }
		}

		public void Reset()
		{
			Stream.Position = 0;
		}

		public long Read(byte[] buffer, uint count)
		{
			return Stream.Read(buffer, 0, (int)count);
		}

		public void Close()
		{
			Stream.Dispose();
		}
	}
}

namespace OSGeo.FDO.Common.Xml
{
	public class XmlWriter
	{
		internal readonly System.Xml.XmlWriter Writer;

		public XmlWriter(Io.IoMemoryStream stream)
		{
			Writer = System.Xml.XmlWriter.Create(stream.Stream, new System.Xml.XmlWriterSettings { Indent = true, CloseOutput = false });
			Writer.WriteStartElement("DataStore");
		}

		public void Close()
		{
			Writer.WriteEndElement();
			Writer.Close();
		}
	}
}

namespace OSGeo.FDO.Xml
{
	public class XmlSpatialContextWriter
	{
		readonly Common.Xml.XmlWriter writer;

		public XmlSpatialContextWriter(Common.Xml.XmlWriter writer)
		{
			this.writer = writer;
		}

		public string Name { get; set; }

		/// <summary>The extent as the bytes of a geometry from FgfGeometryFactory.</summary>
		public byte[] Extent { get; set; }

		public void WriteSpatialContext()
		{
			System.Xml.XmlWriter w = writer.Writer;
			w.WriteStartElement("SpatialContext");
			w.WriteElementString("Name", Name);
			var env = Geometry.FgfGeometryFactory.ReadEnvelope(Extent);
			w.WriteStartElement("Extent");
			w.WriteElementString("MinX", env.MinX.ToString(CultureInfo.InvariantCulture));
			w.WriteElementString("MinY", env.MinY.ToString(CultureInfo.InvariantCulture));
			w.WriteElementString("MaxX", env.MaxX.ToString(CultureInfo.InvariantCulture));
			w.WriteElementString("MaxY", env.MaxY.ToString(CultureInfo.InvariantCulture));
			w.WriteEndElement();
			w.WriteEndElement();
		}
	}
}
