/*
 * Carries the state of one serialization run: a map from each SerializationInfo to the
 * SerializedTypeInfo recorded for it, the compatibility version, and two id schedulers, one for
 * fragment holes and one for embedded resources. When an oldContext is passed in, the schedulers
 * are shared with it, so nested contexts number into one sequence. Objects registered through
 * ScheduleDispose are released only when Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// The serialization context.
	/// </summary>
	[ApiVersion("2.0"), ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.DataAndState, "Serialization/deserialization not applicable in scripts.")]
	public class SerializationContext : PersistenceContextBase
	{
		/// <summary>
		/// Assigns each distinct object a dense id equal to the dictionary size at its first
		/// insertion, so the first object gets 0 and the second gets 1. Scheduling an object again
		/// returns its existing id. It has no locking of its own, so callers lock on the instance.
		/// </summary>
		class Scheduler<T> where T : class
		{
			Dictionary<T, long> scheduledObjects = new Dictionary<T, long>();

			public long Schedule(T obj)
			{
				long id;

				if (!scheduledObjects.TryGetValue(obj, out id))
				{
					id = scheduledObjects.Count;
					scheduledObjects.Add(obj, id);
				}

				return id;
			}

			/// <summary>
			/// Inverts the dictionary into (id, object) pairs so readers can find items by the ids
			/// written into the stream.
			/// </summary>
			public KeyValuePair<long, T>[] GetIdToScheduledItemsMap()
			{
				List<KeyValuePair<long, T>> result = new List<KeyValuePair<long, T>>();
				foreach (KeyValuePair<T, long> entry in scheduledObjects)
				{
					result.Add(new KeyValuePair<long, T>(entry.Value, entry.Key));
				}
				return result.ToArray();
			}

			public T[] GetScheduledItems()
			{
				return new List<T>(scheduledObjects.Keys).ToArray();
			}
		}

		private readonly Dictionary<SerializationInfo, SerializedTypeInfo> serializedTypeInfoDict = new Dictionary<SerializationInfo, SerializedTypeInfo>();
		private readonly PersistenceVersionAttribute compatibilityVersion;
		private readonly Scheduler<EmbeddedResource> embeddedResourceScheduler;
		private readonly Scheduler<FragmentHoleInfo> fragmentHoleInfoScheduler;
		private readonly List<IDisposable> toDispose = new List<IDisposable>();

		internal SerializationContext(IServiceProvider parentServiceProvider, PersistenceVersionAttribute compatibilityVersion = null, SerializationContext oldContext = null)
			: base(parentServiceProvider, oldContext)
		{
			this.compatibilityVersion = compatibilityVersion;
			// Sharing the scheduler instances with oldContext keeps ids unique across both
			// contexts. The type-info map and the dispose list stay per context.
			if (oldContext != null)
			{
				this.embeddedResourceScheduler = oldContext.embeddedResourceScheduler;
				this.fragmentHoleInfoScheduler = oldContext.fragmentHoleInfoScheduler;
			}
			else
			{
				this.embeddedResourceScheduler = new Scheduler<EmbeddedResource>();
				this.fragmentHoleInfoScheduler = new Scheduler<FragmentHoleInfo>();
			}
		}

		internal FragmentHoleReference Schedule(FragmentHoleInfo fragmentHole)
		{
			// The lock is taken on the scheduler, which may be shared with other contexts, so
			// every context using it serializes access to the same counter.
			lock (this.fragmentHoleInfoScheduler)
			{
				FragmentHoleReference fragmentHoleRef = new FragmentHoleReference(this.fragmentHoleInfoScheduler.Schedule(fragmentHole));
				// Writing the id onto the hole lets GetScheduledHoles return bare holes whose ids
				// are still known.
				fragmentHole.Id = fragmentHoleRef.Id;
				return fragmentHoleRef;
			}
		}

		/// <summary>
		/// For internal use only
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal Dictionary<SerializationInfo, SerializedTypeInfo> SerializedTypeInfoDict
		{
			get
			{
				return this.serializedTypeInfoDict;
			}
		}

		internal SerializedTypeInfo GetSerializedType(SerializationInfo info)
		{
			// Throws KeyNotFoundException if RecordSerializedType was never called for this info.
			return this.serializedTypeInfoDict[info];
		}

		internal void SerializationInfoCloned(SerializationInfo originalInfo, SerializationInfo cloneInfo)
		{
			SerializedTypeInfo serializedTypeInfo;
			if (this.serializedTypeInfoDict.TryGetValue(originalInfo, out serializedTypeInfo))
			{
				// A clone inherits a type only if one was recorded for the original.
				// Dictionary.Add throws if the clone is already in the map.
				this.serializedTypeInfoDict.Add(cloneInfo, serializedTypeInfo);
			}
		}

		internal void RecordSerializedType(SerializationInfo info, SerializedTypeInfo typeInfo)
		{
			// Indexer assignment replaces any type recorded earlier for the same info.
			this.serializedTypeInfoDict[info] = typeInfo;
		}

		internal FragmentHoleInfo[] GetScheduledHoles()
		{
			lock (this.fragmentHoleInfoScheduler)
			{
				return this.fragmentHoleInfoScheduler.GetScheduledItems();
			}
		}

		internal ObjectReference<EmbeddedResource> Schedule(EmbeddedResource er)
		{
			lock (this.embeddedResourceScheduler)
			{
				return new ObjectReference<EmbeddedResource>(this.embeddedResourceScheduler.Schedule(er));
			}
		}

		internal KeyValuePair<long, EmbeddedResource>[] GetScheduledEmbeddedResources()
		{
			lock (this.embeddedResourceScheduler)
			{
				return this.embeddedResourceScheduler.GetIdToScheduledItemsMap();
			}
		}

		/// <summary>
		/// Gets or sets the zip writer attached to the context.
		/// </summary>
		internal ZipWriter ZipWriter { get; set; }

		/// <summary>
		/// For internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PersistenceVersionAttribute CompatibilityVersion
		{
			get { return compatibilityVersion; }
		}

		internal void ScheduleDispose(IDisposable item)
		{
			toDispose.Add(item);
		}

		internal void Dispose()
		{
			// Items are disposed in the order they were scheduled. An exception from one item ends
			// the loop before Clear runs, so the list stays intact. After Clear, a second call
			// does nothing.
			toDispose.ForEach((item) => item.Dispose());
			toDispose.Clear();
		}

        /// <summary>
        /// Returns the version number of the persistence format used for the current
        /// serialization and deserialization.
        /// </summary>
        /// <param name="context"></param>
        [ApiVersion("7.5.0")]
        public static PersistenceVersionAttribute GetPersistingVersion(StreamingContext context)
        {
            return StreamingContextExtensions.GetPersistingVersion(context);
        }
    }
}
