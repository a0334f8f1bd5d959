/*
 * Keeps a registry that maps each preference type to the factory that creates it, with a lock
 * around the dictionary. Registration checks that changes are allowed and that the type carries
 * the persistence version attribute, then adds the factory, so the first factory for a type wins.
 * Queries check that reading is allowed, then look up a type or copy every factory out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Maintains a list of registered preferences.
	/// </summary>
	internal class PreferenceRegistrationService : ReadOnlyService
	{
		private void AddPreferenceFactoryToMap(PreferenceFactory factory)
		{
			// A later factory for a type already present is dropped without error; callers hold
			// lockObject.
			if (type2FactoryMap.ContainsKey(factory.PreferenceType) == false)
				type2FactoryMap.Add(factory.PreferenceType, factory);
		}

		readonly object lockObject = new object();

		readonly Dictionary<System.Type, PreferenceFactory> type2FactoryMap = new Dictionary<System.Type, PreferenceFactory>();

		[DoNotUseOutsideAssembly]
		internal PreferenceRegistrationService()
		{
		}

		internal bool PreferenceExists(System.Type type)
		{
			ValidateReadingAllowed();
			lock (lockObject)
			{
				return type2FactoryMap.ContainsKey(type);
			}
		}

		[DoNotUseOutsideAssembly]
		internal ReadOnlyCollection<PreferenceFactory> GetRegistrations()
		{
			ValidateReadingAllowed();
			// The values are copied under the lock, so callers can enumerate the result without
			// holding it.
			List<PreferenceFactory> list = new List<PreferenceFactory>();
			lock (lockObject)
			{
				foreach (KeyValuePair<System.Type, PreferenceFactory> keyValuePair in type2FactoryMap)
				{
					list.Add(keyValuePair.Value);
				}
			}

			return list.AsReadOnly();
		}

		internal void RegisterPreference(PreferenceFactory preferenceFactory)
		{
			Robustness.ValidateArgumentNotNull("preferenceFactory", preferenceFactory);
			ValidateModificationAllowed();

			// A type without the attribute is rejected with an ArgumentException before the lock
			// is taken.
			if (!PersistenceVersionAttribute.IsMarkedWithPersistenceVersion(preferenceFactory.PreferenceType))
			{
				throw new System.ArgumentException(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(
					"The preference type {0} must define the PersistenceVersion attribute.", preferenceFactory.PreferenceType));
			}

			lock (lockObject)
			{
				AddPreferenceFactoryToMap(preferenceFactory);
			}
		}

		public bool PreferenceExists<T>() where T : PreferenceBase
		{
			return PreferenceExists(typeof(T));
		}
	}
}
