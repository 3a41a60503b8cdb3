// Stand-in for FDO's geometry factory (OSGeo.FDO.Geometry): envelopes and their geometry as bytes,
// handed on to NetTopologySuite (the bytes are WKB, which the FDO stand-in also reads back).
using NetTopologySuite.IO;

namespace OSGeo.FDO.Geometry
{
	public interface IEnvelope
	{
		double MinX { get; }
		double MinY { get; }
		double MaxX { get; }
		double MaxY { get; }
	}

	public interface IGeometry
	{
	}

	public class FgfGeometryFactory
	{
		class Envelope : IEnvelope
		{
			public double MinX { get; set; }
			public double MinY { get; set; }
			public double MaxX { get; set; }
			public double MaxY { get; set; }
		}

		class Geometry : IGeometry
		{
			public NetTopologySuite.Geometries.Geometry Nts;
		}

		public IEnvelope CreateEnvelopeXY(double minX, double minY, double maxX, double maxY)
		{
			return new Envelope { MinX = minX, MinY = minY, MaxX = maxX, MaxY = maxY };
		}

		public IGeometry CreateGeometry(IEnvelope envelope)
		{
			var env = new NetTopologySuite.Geometries.Envelope(envelope.MinX, envelope.MaxX, envelope.MinY, envelope.MaxY);
			return new Geometry { Nts = NetTopologySuite.Geometries.GeometryFactory.Default.ToGeometry(env) };
		}

		public byte[] GetFgf(IGeometry geometry)
		{
			return new WKBWriter().Write(((Geometry)geometry).Nts);
		}

		internal static NetTopologySuite.Geometries.Envelope ReadEnvelope(byte[] bytes)
		{
			return new WKBReader().Read(bytes).EnvelopeInternal;
		}
	}
}
