// Stand-in for the MapGuide platform API's foundation classes (OSGeo.MapGuide): resource ids, byte
// readers, string collections, service bases and exceptions, as FDO_Com calls them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("AutoCAD")]
[assembly: InternalsVisibleTo("MapGuideStudio")]

namespace OSGeo.MapGuide
{
	public class MgDisposable : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class MgException : Exception
	{
		public MgException(string message) : base(message)
		{
		}
	}

	public class MgObjectNotFoundException : MgException
	{
		public MgObjectNotFoundException(string message) : base(message)
		{
		}
	}

	public class MgResourceNotFoundException : MgException
	{
		public MgResourceNotFoundException(string message) : base(message)
		{
		}
	}

	public class MgNullArgumentException : MgException
	{
		public MgNullArgumentException(string message) : base(message)
		{
		}
	}

	public class MgResourceIdentifier : MgDisposable
	{
		readonly string id;

		public MgResourceIdentifier(string resource)
		{
			id = resource;
		}

		public override string ToString()
		{
			return id;
		}
	}

	/// <summary>Bytes read back whole; as text they are UTF-8.</summary>
	public class MgByteReader : MgDisposable
	{
		internal readonly byte[] Bytes;

		internal MgByteReader(byte[] bytes)
		{
			Bytes = bytes;
		}

		public override string ToString()
		{
			return Encoding.UTF8.GetString(Bytes);
		}
	}

	public class MgByteSource : MgDisposable
	{
		readonly byte[] bytes;

		public MgByteSource(byte[] buffer, int length)
		{
			bytes = new byte[length];
			Array.Copy(buffer, bytes, length);
		}

		public MgByteReader GetReader()
		{
			return new MgByteReader(bytes);
		}
	}

	public class MgStringCollection : MgDisposable
	{
		internal readonly List<string> Items = new List<string>();

		public string GetItem(int index)
		{
			return Items[index];
		}
	}

	public static class MgServiceType
	{
		public const int ResourceService = 0;
		public const int FeatureService = 1;
	}

	public abstract class MgService : MgDisposable
	{
	}

	public class MgColor : MgDisposable
	{
		public MgColor(string color)
		{
			Color = color;
		}

		/// <summary>The colour as the hex text it was made from (AARRGGBB).</summary>
		public string Color { get; private set; }
	}
}
