/*
 * Keeps loaded mod definitions in memory, keyed by their content hash, and loads missing ones from
 * library entries. Every dictionary access locks on the dictionary itself. TryLoad also holds a
 * second lock across the lookup, load and insert, so concurrent loads run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	[DoNotUseOutsideAssembly]
	internal sealed class ModDefinitionCache
	{
		/// <summary>
		/// Keyed by ModDefinition.Hash; the dictionary also serves as the lock object for every
		/// access.
		/// </summary>
		private readonly Dictionary<string, ModDefinition> cachedModDefinitions =
			new Dictionary<string, ModDefinition>();

		private readonly object serializedLoadLock = new object();

		/// <summary>
		/// The first definition added for a hash is kept; later ones with the same hash are
		/// ignored.
		/// </summary>
		public void Add(ModDefinition modDefinition)
		{
			Robustness.ValidateArgumentNotNull("modDefinition", modDefinition);
			lock (cachedModDefinitions)
			{
				if (!cachedModDefinitions.ContainsKey(modDefinition.Hash))
				{
					cachedModDefinitions[modDefinition.Hash] = modDefinition;
				}
			}
		}

		/// <summary>
		/// Linear scan under the lock; with several matches, whichever the dictionary enumerates
		/// first is returned.
		/// </summary>
		public bool Find(Func<ModDefinition, bool> matches, out ModDefinition result)
		{
			lock (cachedModDefinitions)
			{
				result = cachedModDefinitions.Values.FirstOrDefault(matches);
				return result != null;
			}
		}

		public bool TryGet(string hash, out ModDefinition modDefinition)
		{
			lock (cachedModDefinitions)
			{
				return cachedModDefinitions.TryGetValue(hash, out modDefinition);
			}
		}

		/// <summary>
		/// Returns true on a cache hit or when the loaded result is valid. On a hash mismatch it
		/// returns false with the exception set and result still holding the loaded data. When the
		/// load yields no definition, it returns false with the exception left null.
		/// </summary>
		public bool TryLoad(InternalLibraryManager libraryManager, LibraryEntry libraryEntry,
			out ModDefinition.ReadResult result, out Exception exception)
		{
			exception = null;
			try
			{
				// Serializes loads so two threads asking for the same entry do not both load it;
				// the dictionary lock is taken nested inside this one.
				lock (serializedLoadLock)
				{
					ModMetadata modMetadata = libraryEntry.GetModMetadata();
					ModDefinition modDefinition;
					if (TryGet(modMetadata.Hash, out modDefinition))
					{
						result = ModDefinition.ReadResult.Create(modDefinition);
						return true;
					}

					result = libraryEntry.LoadModDefinition(libraryManager);
					modDefinition = result.ModDefinition;
					if (modDefinition != null)
					{
						// The hash stored on the library entry must match the loaded content; a
						// mismatching definition is refused and not cached.
						if (!modMetadata.Hash.EqualsOrdinal(modDefinition.Hash))
						{
							exception = ExceptionHelper.InvalidOperation(
								"The hash on the library entry does not match the hash of the mod definition",
								Array.Empty<object>());
							return false;
						}

						Add(modDefinition);
					}
				}

				return result.IsValid;
			}
			catch (SerializationException serializationException)
			{
				exception = serializationException;
			}
			catch (InvalidOperationException invalidOperationException)
			{
				exception = invalidOperationException;
			}
			catch (TargetInvocationException targetInvocationException)
			{
				exception = targetInvocationException;
			}

			// Reached only from the catch blocks above: serialization, invalid-operation and
			// invocation errors become a false return, while other exception types propagate.
			result = null;
			return false;
		}
	}
}
