// Stand-in for AutoCAD Map 3D's layer (Autodesk.Gis.Map.Platform.AcMapLayer): a layer made from a layer
// definition in the repository, reading the features of its source and class from the feature
// service. The definition's own Filter is left unapplied. Lock, unlock and delete commands wait in the
// layer's edit set until SaveFeatureChanges applies those that match (or DiscardFeatureChanges drops them).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using OSGeo.MapGuide;

namespace Autodesk.Gis.Map.Platform
{
	public class AcMapLayer : MgLayerBase
	{
		readonly AcMapResourceService resources;
		readonly List<MgFeatureCommand> editSet = new List<MgFeatureCommand>();

		AcMapLayer(MgResourceIdentifier layerDefinitionId, AcMapResourceService resourceService)
		{
			layerDefinition = layerDefinitionId;
			resources = resourceService;
			ForceRefresh();
			// A layer in a map keeps its source's connection open.
			Features.GetFdoConnection(new MgResourceIdentifier(featureSourceId)).Open();
		}

		public static AcMapLayer Create(MgResourceIdentifier layerDefinitionId, AcMapResourceService resourceService)
		{
			return new AcMapLayer(layerDefinitionId, resourceService);
		}

		static AcMapFeatureService Features
		{
			get { return (AcMapFeatureService)AcMapServiceFactory.GetService(MgServiceType.FeatureService); }
		}

		public bool Visible
		{
			get { return GetVisible(); }
			set { SetVisible(value); }
		}

		public string FeatureSourceId
		{
			get { return featureSourceId; }
		}

		/// <summary>Reads the layer definition again (its source, feature class and geometry).</summary>
		public void ForceRefresh()
		{
			var doc = new XmlDocument();
			doc.LoadXml(resources.GetResourceContent(layerDefinition).ToString());
			featureSourceId = doc.GetElementsByTagName("ResourceId")[0].InnerText;
			featureClassName = doc.GetElementsByTagName("FeatureName")[0].InnerText;
			geometryName = doc.GetElementsByTagName("Geometry")[0].InnerText;
		}

		public MgFeatureReader SelectFeatures(MgFeatureQueryOptions options)
		{
			return new MgFeatureReader(Features.Select(featureSourceId, featureClassName, options.Filter));
		}

		public void UpdateFeatures(MgFeatureCommandCollection commands)
		{
			editSet.AddRange(commands);
		}

		/// <summary>Applies the waiting commands that touch a feature the options select (all of them when null).</summary>
		public void SaveFeatureChanges(MgFeatureQueryOptions options)
		{
			List<IDictionary<string, object>> saved = options == null ? null : Features.Select(featureSourceId, featureClassName, options.Filter);
			foreach (MgFeatureCommand command in editSet.ToList())
				if (saved == null || Targets(command).Intersect(saved).Any())
				{
					Features.Apply(featureSourceId, command);
					editSet.Remove(command);
				}
		}

		public void DiscardFeatureChanges()
		{
			editSet.Clear();
		}

		/// <summary>The ids of the features the edit set holds: locked or to be deleted, and not unlocked since.</summary>
		public MgBatchPropertyCollection GetIdsOfEditSetFeatures()
		{
			var ids = new List<object>();
			foreach (MgFeatureCommand command in editSet)
			{
				var targets = Targets(command).Select(row => row[AcMapFeatureService.IdName]).ToList();
				if (command is MgUnlockFeatures)
					ids.RemoveAll(targets.Contains);
				else
					ids.AddRange(targets.Except(ids));
			}
			var batch = new MgBatchPropertyCollection();
			foreach (object id in ids)
				batch.Add(new MgPropertyCollection { new MgProperty(AcMapFeatureService.IdName, id) });
			return batch;
		}

		public MgFeatureReader GetFeatures(MgBatchPropertyCollection ids)
		{
			var wanted = ids.Select(properties => properties[0].Value).ToList();
			return new MgFeatureReader(Features.Select(featureSourceId, featureClassName, null)
				.Where(row => wanted.Contains(row[AcMapFeatureService.IdName])).ToList());
		}

		List<IDictionary<string, object>> Targets(MgFeatureCommand command)
		{
			return Features.Select(featureSourceId, command.ClassName, command.Filter);
		}
	}
}
