// Stand-in for the MapGuide platform API's map classes (OSGeo.MapGuide): map and layer bases, layer
// and group collections, and a selection of features by layer.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace OSGeo.MapGuide
{
	public class MgMapBase : MgDisposable
	{
		readonly MgLayerCollection layers = new MgLayerCollection();
		readonly MgLayerGroupCollection groups = new MgLayerGroupCollection();

		protected MgMapBase(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public MgLayerCollection GetLayers()
		{
			return layers;
		}

		public MgLayerGroupCollection GetLayerGroups()
		{
			return groups;
		}
	}

	public class MgLayerGroup : MgDisposable
	{
		protected MgLayerGroup(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class MgLayerBase : MgDisposable
	{
		protected MgResourceIdentifier layerDefinition;
		protected string featureSourceId, featureClassName, geometryName;
		bool visible = true;

		public string Name { get; private set; }
		public MgLayerGroup Group { get; private set; }
		internal bool Selectable { get; private set; }

		public MgResourceIdentifier GetLayerDefinition() { return layerDefinition; }
		public string GetFeatureSourceId() { return featureSourceId; }
		/// <summary>The feature class as the layer definition names it, e.g. "dbo:PARCELS".</summary>
		public string GetFeatureClassName() { return featureClassName; }
		public string GetFeatureGeometryName() { return geometryName; }
		public bool GetVisible() { return visible; }
		public void SetVisible(bool value) { visible = value; }
		public void SetName(string name) { Name = name; }
		public void SetGroup(MgLayerGroup group) { Group = group; }
		public void SetSelectable(bool value) { Selectable = value; }
	}

	public class MgLayerCollection : Collection<MgLayerBase>
	{
		public int GetCount() { return Count; }
		public MgLayerBase GetItem(int index) { return this[index]; }
	}

	public class MgReadOnlyLayerCollection : ReadOnlyCollection<MgLayerBase>
	{
		internal MgReadOnlyLayerCollection(IList<MgLayerBase> layers) : base(layers)
		{
		}
	}

	public class MgLayerGroupCollection : Collection<MgLayerGroup>
	{
		public int GetCount() { return Count; }

		public MgLayerGroup GetItem(string name)
		{
			MgLayerGroup group = this.FirstOrDefault(g => g.Name == name);
			if (group == null)
				throw new MgObjectNotFoundException("No layer group " + name);
			return group;
		}
	}

	/// <summary>Selected features, kept by layer in the order they were added.</summary>
	public class MgSelectionBase : MgDisposable
	{
		readonly List<MgLayerBase> layers = new List<MgLayerBase>();
		readonly Dictionary<MgLayerBase, List<IDictionary<string, object>>> features = new Dictionary<MgLayerBase, List<IDictionary<string, object>>>();

		public MgSelectionBase(MgMapBase map)
		{
		}

		/// <summary>Adds up to nFeatures features read from the reader (0: all of them).</summary>
		public void AddFeatures(MgLayerBase layer, MgFeatureReader reader, int nFeatures)
		{
			if (!features.ContainsKey(layer))
			{
				layers.Add(layer);
				features[layer] = new List<IDictionary<string, object>>();
			}
			for (int n = 0; (nFeatures == 0 || n < nFeatures) && reader.ReadNext(); n++)
				features[layer].Add(reader.Current);
		}

		/// <summary>The layers with selected features, or null when nothing is selected.</summary>
		public MgReadOnlyLayerCollection GetLayers()
		{
			return layers.Count == 0 ? null : new MgReadOnlyLayerCollection(layers);
		}

		public MgFeatureReader GetSelectedFeatures(MgLayerBase layer, string className, bool mappedOnly)
		{
			return new MgFeatureReader(features[layer]);
		}
	}
}
