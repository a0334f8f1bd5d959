using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// This class is an internal implementation of the global DataTransformation registry.
	/// It tracks which DataTransformations are registered globally.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GlobalDataTransformationRegistry : ReadOnlyService
	{
		/// <summary>
		/// Registration order is kept; duplicates are not added.
		/// </summary>
		readonly List<DataTransformationFactory> transformationFactories;

		[DoNotUseOutsideAssemblyAttribute]
		internal GlobalDataTransformationRegistry()
		{
			transformationFactories = new List<DataTransformationFactory>();
		}

		internal void Register(DataTransformationFactory factory)
		{
			Robustness.ValidateArgumentNotNull("factory", factory);
			// Registration fails once the service no longer allows changes.
			ValidateModificationAllowed();

			//Avoid duplicates. 
			if (transformationFactories.Contains(factory)) return;

			transformationFactories.Add(factory);
		}

		/// <summary>
		/// Get DataTransformations.
		/// </summary>
		/// <param name="licenseManager">
		/// If licenseManager != NULL, only return the external data functions that the license manager has licensed. 
		/// </param>
		[DoNotUseOutsideAssembly]
		internal IList<DataTransformationFactory> GetLicensedDataTransformations(LicenseManager licenseManager)
		{
			ValidateReadingAllowed();

			List<DataTransformationFactory> result = new List<DataTransformationFactory>();
			foreach (DataTransformationFactory factory in transformationFactories)
			{
				// Each factory decides its own licensing, also when licenseManager is null.
				bool licensed = factory.IsLicensed(licenseManager);
				if (licensed) result.Add(factory);
			}

			// A new read-only list; later registrations do not appear in it.
			return result.AsReadOnly();
		}
		/// <summary>
		/// Get all DataTransformations.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IList<DataTransformationFactory> GetAllDataTransformations()
		{
			ValidateReadingAllowed();

			// A read-only view of the live list, so later registrations do appear in it.
			return transformationFactories.AsReadOnly();
		}
	}
}
