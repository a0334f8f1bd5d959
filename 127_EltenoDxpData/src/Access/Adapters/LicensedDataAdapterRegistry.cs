using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Represents a <see cref="GlobalDataAdapterRegistry"/> bound to the local license state.
	/// </summary>
	internal sealed class LicensedDataAdapterRegistry
	{
		private readonly GlobalDataAdapterRegistry dataAdapterRegistry;
		private readonly LicenseManager licenseManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="LicensedDataAdapterRegistry"/> class.
		/// </summary>
		public LicensedDataAdapterRegistry(GlobalDataAdapterRegistry dataAdapterRegistry, LicenseManager licenseManager)
		{
			this.dataAdapterRegistry = dataAdapterRegistry;
			this.licenseManager = licenseManager;
		}

		/// <summary>
		/// Gets the adapter factories.
		/// </summary>
		public IEnumerable<DataAdapterFactory> DataAdapterFactories
		{
			get
			{
				// The licence filter is applied on every read, and nothing is cached here.
				return dataAdapterRegistry.GetLicensedDataAdapterFactories(licenseManager);
			}
		}

		/// <summary>
		/// Try to find a factory for the specified type id.
		/// </summary>
		/// <param name="typeId">The type id to look for.</param>
		/// <param name="factory">The factory or <c>null</c> if none was found.</param>
		/// <returns>True if a factory was found.</returns>
		public bool TryGetFactory(string typeId, out DataAdapterFactory factory)
		{
			// The match is ordinal and case-sensitive on TypeId.Name, and the first match wins. A
			// registered but unlicensed adapter is not found.
			factory = DataAdapterFactories.FirstOrDefault(f => f.TypeId.Name.Equals(typeId, StringComparison.Ordinal));
			return factory != null;
		}

		/// <summary>
		/// Retrieves the factory for the given type id.
		/// </summary>
		/// <param name="typeId">The type id of the adapter.</param>
		/// <returns>The adapter factory.</returns>
		/// <exception cref="ArgumentException">Thrown if no factory was found.</exception>
		public DataAdapterFactory GetFactory(DataAdapterTypeIdentifier typeId)
		{
			DataAdapterFactory factory;
			// Fails both for unknown type ids and for adapters the current licence excludes.
			Robustness.Validate(TryGetFactory(typeId.Name, out factory), "Could not find factory '" + typeId.Name + "'.");
			return factory;
		}
	}
}
