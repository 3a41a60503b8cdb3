// Stand-in for FDO's provider registry (OSGeo.FDO.ClientServices): the providers FDO_Com asks for,
// named Company.LocalName.Version, as FDO names them.
using System.Collections.Generic;

namespace OSGeo.FDO.ClientServices
{
	public static class FeatureAccessManager
	{
		static readonly IProviderRegistry registry = new ProviderRegistry();

		public static IProviderRegistry GetProviderRegistry()
		{
			return registry;
		}
	}

	public interface IProviderRegistry
	{
		object GetProviders();
	}

	class ProviderRegistry : IProviderRegistry
	{
		readonly ProviderCollection providers = new ProviderCollection();

		/// <summary>
		/// The four providers are fixed here, whereas FDO's registry lists those actually
		/// installed.
		/// </summary>
		public ProviderRegistry()
		{
			foreach (string name in new[] { "OSGeo.SQLServerSpatial.1.0", "OSGeo.SDF.1.0", "OSGeo.SHP.1.0", "Autodesk.Raster.1.0" })
				providers.Add(new Provider(name));
		}

		public object GetProviders()
		{
			return providers;
		}
	}

	public class ProviderCollection : List<Provider>
	{
	}

	public class Provider
	{
		public Provider(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>The parts of a provider name: Company.LocalName.Major.Minor.</summary>
	public class ProviderNameTokens
	{
		readonly string[] tokens;

		public ProviderNameTokens(string name)
		{
			tokens = name.Split('.');
		}

		public string GetLocalName()
		{
			return tokens.Length > 1 ? tokens[1] : "";
		}
	}
}
