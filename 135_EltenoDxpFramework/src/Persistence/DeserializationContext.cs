/*
 * Carries the state shared while one persisted document is loaded: the document generation, a hole
 * binder, a library entry redirector, lazily created compatibility items and post-load callbacks.
 * Each SerializationInfo is linked to the type information recorded for it, so version queries can
 * walk from a persisted type up to the base type in question. Objects are cached by type and id
 * for later reference lookups, with fragment hole types routed to the hole binder. Callbacks are
 * queued through a StreamingContext carrying this context and run in registration order when
 * InvokePostDeserializationCallbacks is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Deserialization Context
	/// </summary>
	/// <example>
	/// <code language="cs">
	/// <![CDATA[
	/// [Serializable]
	/// public class DeserializationExample : SettingsBase
	/// {
	/// 	private string _foo;
	/// 	public string Foo
	/// 	{
	/// 		set
	/// 		{
	/// 			if (_foo != value)
	/// 			{
	/// 				if (ImplementationDetailsProtectedAccess.IsPersistingFromSettings(this))
	/// 				{
	/// 					this._foo = value ?? "Hello World!";
	/// 				}
	/// 				else
	/// 				{
	/// 					this._foo = value;
	/// 				}
	/// 			}
	/// 		}
	/// 		get
	/// 		{
	/// 			if (this._foo == null)
	/// 			{
	/// 				this._foo = "Hello World!!";
	/// 			}
	/// 			return this._foo;
	/// 		}
	/// 	}
	/// }
	/// ]]>
	/// </code>
	/// </example>
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.Prohibited, ActionModCapability.Never, "Serialization/deserialization not applicable in scripts.")]
	public sealed class DeserializationContext : PersistenceContextBase
	{
		#region fields

		// Singleton data structures for the whole deserialized document
		private readonly int documentGeneration;	// When LocalScope is deserializing from Xml, this tells what the originating Document.Generation is.
		private readonly FragmentHoleBinder fHoleBinder;
		private readonly LibraryEntryRedirector libraryEntryRedirector;
		private CompatibilityItemCollection compatibilityItemCollection;
		private List<PostDeserializationCallback> postDeserializationCallbacks;

		// Data structures for deserializing a single object graph
		private readonly Dictionary<Type, Dictionary<long, object>> boundObjects = new Dictionary<Type, Dictionary<long, object>>();

		#endregion fields

		#region constructors

		/// <summary>
		/// Created on first access, so contexts that never record compatibility items allocate
		/// none.
		/// </summary>
		internal CompatibilityItemCollection CompatibilityItemCollection
		{
			get
			{
				if (compatibilityItemCollection == null)
				{
					compatibilityItemCollection = new CompatibilityItemCollection();
				}
				return compatibilityItemCollection;
			}
		}

		[DoNotUseOutsideAssembly]
		internal int DocumentGeneration
		{
			get { return documentGeneration; }
		}

		internal FragmentHoleBinder HoleBinder
		{
			get { return fHoleBinder; }
		}

		[DoNotUseOutsideAssembly]
		internal bool KeepDocumentNodeIDsForClone
		{
			get { return keepDocumentNodeIDsForClone; }
			set { keepDocumentNodeIDsForClone = value; }
		}

		/// <summary>
		/// Keeps the same zip stream alive for the whole deserialization, in case it will be needed for async blob fetching.
		/// </summary>
		internal ZipReader ZipReader { get; set; }

		internal LibraryEntryRedirector LibraryEntryRedirector
		{
			get { return libraryEntryRedirector; }
		}

		/// <summary>
		/// The chained constructor sets the generation to -1 and this body then overwrites it, so
		/// -1 remains only for contexts built through the other constructors.
		/// </summary>
		internal DeserializationContext(int documentGeneration) : this(null, null)
		{
			this.documentGeneration = documentGeneration;
		}

		internal DeserializationContext() : this(null, null)
		{
		}

		internal DeserializationContext(FragmentHoleBinder holeBinder, IServiceProvider parentServiceProvider) : this(holeBinder, parentServiceProvider, new LibraryEntryRedirector())
		{
		}

		/// <summary>
		/// A missing hole binder is replaced by a new one, so HoleBinder never returns null; the
		/// redirector is stored as given.
		/// </summary>
		internal DeserializationContext(FragmentHoleBinder holeBinder, IServiceProvider parentServiceProvider, LibraryEntryRedirector libraryEntryRedirector) : base(parentServiceProvider, null)
		{
			this.documentGeneration = -1;

			if (holeBinder == null)
			{
				holeBinder = new FragmentHoleBinder();
			}
			this.fHoleBinder = holeBinder;

			this.libraryEntryRedirector = libraryEntryRedirector;
		}

		#endregion constructors

		/// <summary>
		/// context.Context must hold a DeserializationContext or the cast throws; the list is
		/// allocated with the first callback.
		/// </summary>
		internal static void AddPostDeserializationCallback(StreamingContext context, PostDeserializationCallback callback)
		{
			DeserializationContext deserializationContext = (DeserializationContext)context.Context;
			if (deserializationContext.postDeserializationCallbacks == null)
			{
				deserializationContext.postDeserializationCallbacks = new List<PostDeserializationCallback>();
			}
			deserializationContext.postDeserializationCallbacks.Add(callback);
		}

		/// <summary>
		/// Runs callbacks in the order added; the list is not cleared, so a second call runs each
		/// callback again.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void InvokePostDeserializationCallbacks()
		{
			if (postDeserializationCallbacks != null)
			{
				foreach (PostDeserializationCallback callback in postDeserializationCallbacks)
				{
					callback.Invoke();
				}
			}
		}

		internal delegate void PostDeserializationCallback();

		#region internal methods

		private Dictionary<SerializationInfo, SerializedTypeInfo> persTypeDict = new Dictionary<SerializationInfo, SerializedTypeInfo>();
		/// <summary>
		/// Defaults to true, so node IDs are kept unless a caller turns this off.
		/// </summary>
		private bool keepDocumentNodeIDsForClone = true;

		/// <summary>
		/// Starts at the type info recorded for info and climbs the persisted base types until one
		/// is bound to boundType; null if nothing was recorded or no level matches.
		/// </summary>
		internal IPersistedType GetPersistedType(SerializationInfo info, Type boundType)
		{
			SerializedTypeInfo persType = GetSerializedType(info);
			while (persType != null && persType.BoundType != boundType)
			{
				persType = (SerializedTypeInfo)((IPersistedType)persType).BaseType;
			}
			return persType;
		}

		/// <summary>
		/// Matches by ordinal substring of the persisted full name, so the first level whose name
		/// contains boundType anywhere is returned.
		/// </summary>
		internal IPersistedType GetPersistedType(SerializationInfo info, string boundType)
		{
			var persType = GetSerializedType(info);
			while (persType != null && !persType.FullName.ContainsOrdinal(boundType))
			{
				persType = (SerializedTypeInfo)((IPersistedType)persType).BaseType;
			}
			return persType;
		}

		[ApiVersion("2.0")]
		public PersistenceVersionAttribute GetPersistedVersion(SerializationInfo info, Type type)
		{
			// In snapshot and clone states the version declared on the current type is returned
			// instead of one recorded for info.
			if (base.State == PersistenceContextState.Snapshot || base.State == PersistenceContextState.Clone)
			{
				return PersistenceVersionAttribute.Get(type);
			}
			else
			{
				IPersistedType persType = GetPersistedType(info, type);
				return persType != null ? persType.PersistenceVersion : null;
			}
		}

		/// <summary>
		/// With only a name there is no type to read a declared version from, so snapshot and clone
		/// states yield null.
		/// </summary>
		internal PersistenceVersionAttribute GetPersistedVersion(SerializationInfo info, string type)
		{
			if (base.State == PersistenceContextState.Snapshot || base.State == PersistenceContextState.Clone)
			{
				return null;
			}
			else
			{
				IPersistedType persType = GetPersistedType(info, type);
				return persType != null ? persType.PersistenceVersion : null;
			}
		}

		[ApiVersion("2.0")]
		public void AddCompatibilityItem(object key, string name, object value)
		{
			this.CompatibilityItemCollection.Add(key, name, value);
		}

		#region SerializationInfo helpers

		internal SerializedTypeInfo GetSerializedType(SerializationInfo info)
		{
			SerializedTypeInfo typeInfo;
			if (persTypeDict.TryGetValue(info, out typeInfo))
			{
				return typeInfo;
			}
			else
			{
				return null;
			}
		}

		internal void RecordSerializedType(SerializationInfo info, SerializedTypeInfo typeInfo)
		{
			persTypeDict[info] = typeInfo;
		}

		/// <summary>
		/// After this call, lookups and records use the dictionary supplied by the serialization
		/// context, and entries recorded here before are no longer seen.
		/// </summary>
		internal void ShareSerializedTypesWith(SerializationContext serializationContext)
		{
			this.persTypeDict = serializationContext.SerializedTypeInfoDict;
		}

		#endregion SerializationInfo helpers

		#region bounds cache API

		/// <summary>
		/// Keyed by the compile-time T, not the object's runtime type, so GetBoundObject must be
		/// called with the same T; binding an id again replaces the earlier object.
		/// </summary>
		internal void BindObject<T>(long id, T obj)
		{
			Type type = typeof(T);

			if (!boundObjects.ContainsKey(type))
			{
				boundObjects[type] = new Dictionary<long, object>();
			}
			boundObjects[type][id] = obj;
		}

		/// <summary>
		/// Types assignable to FragmentHoleInfo are resolved by the hole binder. For other types,
		/// an unknown T yields null, while a known T with an unknown id makes the dictionary
		/// indexer throw KeyNotFoundException.
		/// </summary>
		internal object GetBoundObject<T>(long id)
		{
			if (typeof(FragmentHoleInfo).IsAssignableFrom(typeof(T)))
			{
				return HoleBinder.GetBoundObject(id);
			}
			else
			{
				Type type = typeof(T);
				if (boundObjects.ContainsKey(type))
				{
# pragma warning disable S2259 // Null pointers should not be dereferenced 95% of time it is not null, so warning should be suppressed
					return boundObjects[type][id];
# pragma warning restore
				}
				else
				{
					return null;
				}
			}
		}

		#endregion bounds cache API

		#endregion internal methods
	}
}
