// Stand-in for the MapGuide platform API's resource and feature classes (OSGeo.MapGuide): service
// bases, query options, feature readers over rows of named values, properties and feature commands.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OSGeo.MapGuide
{
	/// <summary>
	/// Only these three resource calls are declared, unlike the MapGuide resource service, which
	/// also sets, copies, moves and deletes resources.
	/// </summary>
	public abstract class MgResourceService : MgService
	{
		public abstract bool ResourceExists(MgResourceIdentifier resource);
		public abstract MgByteReader GetResourceContent(MgResourceIdentifier resource);
		public abstract MgByteReader EnumerateResources(MgResourceIdentifier resource, int depth, string type);
	}

	/// <summary>
	/// Only GetSchemas is declared, unlike the MapGuide feature service, which also describes
	/// schemas and selects and updates features.
	/// </summary>
	public abstract class MgFeatureService : MgService
	{
		public abstract MgStringCollection GetSchemas(MgResourceIdentifier resource);
	}

	public static class MgFeatureGeometricType
	{
		public const int Point = 1;
		public const int Curve = 2;
		public const int Surface = 4;
	}

	public class MgFeatureQueryOptions : MgDisposable
	{
		internal string Filter;

		public void SetFilter(string filter)
		{
			Filter = filter;
		}
	}

	public class MgClassDefinition : MgDisposable
	{
		internal MgClassDefinition(string geometryName)
		{
			DefaultGeometryPropertyName = geometryName;
		}

		public string DefaultGeometryPropertyName { get; private set; }
	}

	public class MgTransaction : MgDisposable
	{
		/// <summary>The stand-in's feature writes take effect at once, so there is nothing left to commit.</summary>
		public void Commit()
		{
		}

		/// <summary>Nor is there anything held back to undo.</summary>
		public void Rollback()
		{
		}
	}

	/// <summary>Reads features given as rows of property name to value (text, number, or geometry bytes).</summary>
	public class MgFeatureReader : MgDisposable
	{
		readonly IList<IDictionary<string, object>> rows;
		int position = -1;

		internal MgFeatureReader(IList<IDictionary<string, object>> rows)
		{
			this.rows = rows;
		}

		internal IDictionary<string, object> Current
		{
			get { return rows[position]; }
		}

		public bool ReadNext()
		{
			return ++position < rows.Count;
		}

		public bool IsNull(string propertyName)
		{
			object value;
			return !Current.TryGetValue(propertyName, out value) || value == null;
		}

		object Get(string propertyName)
		{
			if (IsNull(propertyName))
				throw new MgException("No value for property " + propertyName);
			return Current[propertyName];
		}

		public string GetString(string propertyName)
		{
			return Convert.ToString(Get(propertyName), System.Globalization.CultureInfo.InvariantCulture);
		}

		public MgByteReader GetGeometry(string propertyName)
		{
			return new MgByteReader((byte[])Get(propertyName));
		}

		/// <summary>The rows are in memory: there is no cursor or connection to release.</summary>
		public void Close()
		{
		}
	}

	public class MgProperty : MgDisposable
	{
		internal readonly string Name;
		internal readonly object Value;

		internal MgProperty(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}

	public class MgStringProperty : MgProperty
	{
		public MgStringProperty(string name, string value) : base(name, value)
		{
		}
	}

	public class MgGeometryProperty : MgProperty
	{
		public MgGeometryProperty(string name, MgByteReader value) : base(name, value.Bytes)
		{
		}
	}

	public class MgPropertyCollection : Collection<MgProperty>
	{
	}

	public class MgBatchPropertyCollection : Collection<MgPropertyCollection>
	{
	}

	public abstract class MgFeatureCommand : MgDisposable
	{
		internal readonly string ClassName;
		internal readonly string Filter;

		internal MgFeatureCommand(string className, string filter)
		{
			ClassName = className;
			Filter = filter;
		}
	}

	public class MgFeatureCommandCollection : Collection<MgFeatureCommand>
	{
	}

	public class MgInsertFeatures : MgFeatureCommand
	{
		internal readonly MgPropertyCollection Properties;

		public MgInsertFeatures(string className, MgPropertyCollection properties) : base(className, null)
		{
			Properties = properties;
		}
	}

	public class MgUpdateFeatures : MgFeatureCommand
	{
		internal readonly MgPropertyCollection Properties;

		public MgUpdateFeatures(string className, MgPropertyCollection properties, string filter) : base(className, filter)
		{
			Properties = properties;
		}
	}

	public class MgDeleteFeatures : MgFeatureCommand
	{
		public MgDeleteFeatures(string className, string filter) : base(className, filter)
		{
		}
	}

	public class MgLockFeatures : MgFeatureCommand
	{
		public MgLockFeatures(string className, string filter) : base(className, filter)
		{
		}
	}

	public class MgUnlockFeatures : MgFeatureCommand
	{
		public MgUnlockFeatures(string className, string filter) : base(className, filter)
		{
		}
	}
}
