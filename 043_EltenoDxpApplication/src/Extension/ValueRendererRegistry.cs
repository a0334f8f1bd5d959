using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utilities = Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// A registry of all available value renderers in the application, and helper functions to find these factories based on various criteria.
/// </summary>
internal sealed class ValueRendererRegistry : ExtensionRegistry
{
	private readonly List<ValueRendererFactory> factories;

	/// <summary>
	/// Create a new instance of the <see cref="ValueRendererRegistry"/> class. This is usually done during application start-up.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal ValueRendererRegistry()
	{
		factories = new List<ValueRendererFactory>();
	}

	/// <summary>
	/// Finds a factory based on the provided type identifier.
	/// </summary>
	/// <param name="typeId">The type identifier for the factory to find.</param>
	/// <returns>A factory, if a matching one is found; otherwise, null.</returns>
	internal ValueRendererFactory FindFactory(TypeIdentifier typeId)
	{
		// Returns the first factory with an equal TypeId; Register rejects duplicates, so there is
		// at most one.
		ValidateReadingAllowed();
		foreach (ValueRendererFactory factory in factories)
		{
			if (factory.TypeId == typeId)
			{
				return factory;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds the factory that gives the highest matching score for the provided <see cref="DataValueProperties"/> combined with user preferences.
	/// </summary>
	/// <param name="dataValueProperties">Data value properties used to find a matching registered value renderer factory.</param>
	/// <param name="preferenceManager">User settings.</param>
	/// <param name="rendererSettings">if the preferenceManager contained custom setting for value renders, also presenting a custom setting for the found value renderer.</param>
	/// <returns>The corresponding <see cref="ValueRendererFactory"/>; otherwise, null.</returns>
	internal ValueRendererFactory FindFactory(DataValueProperties dataValueProperties, PreferenceManager preferenceManager, out ValueRendererSettings rendererSettings)
	{
		// The user's preferred renderers come first. The first preference whose content type
		// matches (case-insensitive, invariant culture) and whose factory is registered wins, and
		// the caller gets a duplicate of its settings so the stored preference is not changed.
		rendererSettings = null;
		var defaultValueRenderers = preferenceManager.GetPreference<ApplicationPreferences>().DefaultValueRenderers;
		if (defaultValueRenderers != null && defaultValueRenderers.Count > 0)
		{
			foreach (ValueRendererPreference valueRendererPreference in defaultValueRenderers)
			{
				if (string.Compare(dataValueProperties.ContentType, valueRendererPreference.ContentType, true, Localization.InvariantCulture) == 0)
				{
					ValueRendererFactory factory = FindFactory(valueRendererPreference.Settings.TypeId);
					if (factory != null)
					{
						rendererSettings = valueRendererPreference.Settings.Duplicate();
						return factory;
					}
				}
			}
		}

		// With no usable preference, the highest match score wins. The comparison is strict, so on
		// a tie the earliest-registered factory is kept; for example, scores 0.5, 0.7 and 0.7
		// select the second factory. rendererSettings stays null on this path.
		IList<ValueRendererFactory> factories = FindFactories(dataValueProperties);
		if (factories.Count == 0)
		{
			return null;
		}

		ValueRendererFactory bestFactory = factories[0];
		float bestScore = bestFactory.GetRendererMatch(dataValueProperties);

		foreach (ValueRendererFactory factory in factories)
		{
			float score = factory.GetRendererMatch(dataValueProperties);
			if (score > bestScore)
			{
				bestScore = score;
				bestFactory = factory;
			}
		}
		return bestFactory;
	}

	/// <summary>
	/// Finds the preferred factory for the provided <see cref="DataValueProperties"/> combined with user preferences.
	/// </summary>
	/// <param name="dataValueProperties">Data value properties used to find a matching registered value renderer factory.</param>
	/// <param name="preferenceManager">User settings.</param>
	/// <param name="rendererSettings">if the preferenceManager contained custom setting for value renders, also presenting a custom setting for the found value renderer.</param>
	/// <returns>The corresponding <see cref="ValueRendererFactory"/>, matching the provided settings and datavalueproperties, or null if no match is found.</returns>
	internal ValueRendererFactory FindPreferedFactory(DataValueProperties dataValueProperties, PreferenceManager preferenceManager, out ValueRendererSettings rendererSettings)
	{
		// Same preference lookup as FindFactory, but without the score fallback: if no preference
		// applies, the result is null.
		rendererSettings = null;
		var defaultValueRenderers = preferenceManager.GetPreference<ApplicationPreferences>().DefaultValueRenderers;
		if (defaultValueRenderers != null && defaultValueRenderers.Count > 0)
		{
			foreach (ValueRendererPreference valueRendererPreference in defaultValueRenderers)
			{
				if (string.Compare(dataValueProperties.ContentType, valueRendererPreference.ContentType, true, Localization.InvariantCulture) == 0)
				{
					ValueRendererFactory factory = FindFactory(valueRendererPreference.Settings.TypeId);
					if (factory != null)
					{
						rendererSettings = valueRendererPreference.Settings.Duplicate();
						return factory;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Finds the factory that gives the highest matching score for the provided <see cref="DataValueProperties"/> combined with user preferences.
	/// </summary>
	/// <param name="dataValueProperties">Data value properties used to find a matching registered value renderer factory.</param>
	/// <param name="preferenceManager">User settings.</param>
	/// <returns>The corresponding <see cref="ValueRendererFactory"/>, matching the provided settings and user preferences. If not match is found it will return null.</returns>
	internal ValueRendererFactory FindFactory(DataValueProperties dataValueProperties, PreferenceManager preferenceManager)
	{
		// Convenience overload that throws away the preferred settings.
		ValueRendererSettings VRSettings;
		return FindFactory(dataValueProperties, preferenceManager, out VRSettings);
	}

	/// <summary>
	/// Finds all factories that support these data values.
	/// </summary>
	/// <param name="dataValueProperties">The data values to match.</param>
	/// <returns>An <see cref="ReadOnlyCollection{T}"/> containing the factories matching the provided settings.</returns>
	internal IList<ValueRendererFactory> FindFactories(DataValueProperties dataValueProperties)
	{
		// Wraps the single value in a list and passes no service provider, so user preferences are
		// ignored here.
		var values = new List<DataValueProperties>();
		values.Add(dataValueProperties);
		return FindFactories(values, null);
	}

	/// <summary>
	/// Find factories to display a particular set of values, given multiple different possible matches.
	/// </summary>
	/// <param name="dataValuePropertiesList">Data value properties used to find matching registered value renderer factories.</param>
	/// <param name="serviceProvider">Used to find user preferences.</param>
	/// <returns>An <see cref="ReadOnlyCollection{T}"/> containing the factories matching the provided settings.</returns>
	internal IList<ValueRendererFactory> FindFactories(IList<DataValueProperties> dataValuePropertiesList, IServiceProvider serviceProvider)
	{
		ValidateReadingAllowed();
		var foundList = new List<ValueRendererFactory>();
		// An empty list returns an empty result rather than every factory.
		if (dataValuePropertiesList.Count == 0)
		{
			return foundList;
		}

		ReadOnlyCollection<ValueRendererPreference> defaultValueRenderers = null;
		if (serviceProvider != null)
		{
			var preferenceManager = serviceProvider.GetService<PreferenceManager>();
			if (preferenceManager != null)
			{
				defaultValueRenderers = preferenceManager.GetPreference<ApplicationPreferences>().DefaultValueRenderers;
			}
		}

		// A factory is kept only if it accepts every value in the list: either through a matching
		// preference entry, or through its own score being above the threshold. One failing value
		// drops the factory.
		foreach (ValueRendererFactory factory in factories)
		{
			bool matchesValues = true;
			foreach (DataValueProperties dataValueProperties in dataValuePropertiesList)
			{
				bool matches = false;
				if (defaultValueRenderers != null && defaultValueRenderers.Count > 0)
				{
					foreach (ValueRendererPreference valueRendererPreference in defaultValueRenderers)
					{
						// A preference counts only when its TypeIdentifier is this factory and its
						// content type matches; the score is then taken from the factory named by
						// the preference's settings.
						if (factory.TypeId == valueRendererPreference.TypeIdentifier && string.Compare(dataValueProperties.ContentType, valueRendererPreference.ContentType, true, Localization.InvariantCulture) == 0)
						{
							ValueRendererFactory useFactory = FindFactory(valueRendererPreference.Settings.TypeId);
							if (useFactory != null && useFactory.GetRendererMatch(dataValueProperties) > 7e-44f)
							{
								matches = true;
								break;
							}
						}
					}
				}

				if (!matches && factory.GetRendererMatch(dataValueProperties) <= 7e-44f)
				{
					matchesValues = false;
					break;
				}
			}

			if (matchesValues)
			{
				foundList.Add(factory);
			}
		}

		return foundList;
	}

	/// <summary>
	/// Adds a <see cref="ValueRendererFactory"/> to this registry. This method will usually be called from the constructor of an <see cref="ApplicationExtension"/>.
	/// </summary>
	/// <param name="factory">The instance of <see cref="ValueRendererFactory"/> to register.</param>
	/// <exception cref="ArgumentNullException"><paramref name="factory"/> is null.</exception>
	/// <exception cref="ArgumentException">A factory with the same <see cref="ValueRendererFactory.TypeId"/> has already been registered.</exception>
	[DoNotUseOutsideAssembly]
	internal void Register(ValueRendererFactory factory, bool validate)
	{
		// When validate is false, both the modification-allowed check and the null check are
		// skipped; a null factory then fails at the TypeId access below instead of with
		// ArgumentNullException.
		if (validate)
		{
			ValidateModificationAllowed();
			Utilities.Robustness.ValidateArgumentNotNullAfterContractBlock("factory", factory);
		}
		// Duplicate TypeIds are rejected, which keeps the single-result lookup in FindFactory
		// consistent.
		foreach (ValueRendererFactory registeredFactory in factories)
		{
			if (registeredFactory.TypeId == factory.TypeId)
			{
				throw new ArgumentException(Localization.Format("The type name \"{0}\" has already been registered.", factory.TypeId));
			}
		}
		factories.Add(factory);
	}

	/// <summary>
	/// Adds a <see cref="ValueRendererFactory"/> to this registry. This method will usually be called from the constructor of an <see cref="ApplicationExtension"/>.
	/// </summary>
	/// <param name="factory">The instance of <see cref="ValueRendererFactory"/> to register.</param>
	/// <exception cref="ArgumentNullException"><paramref name="factory"/> is null.</exception>
	/// <exception cref="ArgumentException">A factory with the same <see cref="ValueRendererFactory.TypeId"/> has already been registered.</exception>
	internal void Register(ValueRendererFactory factory)
	{
		Register(factory, true);
	}

	/// <summary>
	/// Gets the factories registered in the registry.
	/// </summary>
	internal IList<ValueRendererFactory> Factories => factories.AsReadOnly();
}
