using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Provides caching of data to allow for big sets of cached data shared across the application that is removed
	/// when there is not enough space in the cache.
	/// <para class="sectionHeading">Warning!</para>
	/// <para><span class="caps">IMPORTANT!</span> All objects cached must be <i>IMMUTABLE</i>, i.e.
	/// not change after they have been added to the cache. If a cached object is changed, the stored value will have its
	/// data size incorrectly calculated.</para>
	/// <para>The cache treats the following data types as constant size:<br/>
	/// Double, Integer, DateTime, Decimal, Boolean, Guid, Long, TimeSpan, Float</para>
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class DataCache<TKey, TValue> : IDataCache, IDisposable
	{
        /// <summary>
        /// When false, reads leave the storage timestamp unchanged, so access does not keep an item
        /// from aging out.
        /// </summary>
        private readonly bool updateItemTimestampOnAccess;
        private readonly Dictionary<TKey, DataCacheStorageLink> objects;

		private DataCacheStorage backEndStorage;
		private bool disposed;
		private bool isConstantSize;
		private int typeSize;
		private TimeSpan defaultMaxAge;
		private ObjectSizeCalculator sizeCalculator;
		private GetNonConstantSize<TValue> getSize;
		private bool forceDisposePayloadOnRemoval;

		/// <summary>
		/// Creates a new DataCache instance that updates item timestamps on access
		/// and uses the default max age set on the DataCacheStorage when creating
		/// this instance.
		/// </summary>
		/// <exception cref="ArgumentException">For unsupported value types.</exception>
		[ApiVersion("2.2.0")]
		public DataCache()
			: this(true, false)
		{
		}

		/// <summary>
		/// Creates a new DataCache instance that uses the default max age set on the
		///  DataCacheStorage when creating this instance.
		/// </summary>
		/// <param name="updateItemTimestampOnAccess">Whether to update item timestamps when items are
		/// accessed in the cache.</param>
		/// <param name="forceDisposePayloadOnRemoval">Whether payloads are disposed when they are removed from the cache.</param>
		/// <exception cref="ArgumentException">For unsupported value types.</exception>
		/// <remarks>
		/// The <c>updateItemTimestampOnAccess</c> value is
		/// <c>true</c> for <see cref="DataCache{TKey,TValue}()"/>, a parameterless constructor.
		/// </remarks>
		internal DataCache(bool updateItemTimestampOnAccess, bool forceDisposePayloadOnRemoval = false)
		{

			// Also picks the size strategy; the fields it sets are read by every Set.
			if (!ValidateType(typeof(TValue)))
			{
				throw new ArgumentException("Unsupported type for DataCache");
			}

			DataCachePerformanceCounters.DataCache.CacheInstanceWasCreated();

			objects = new Dictionary<TKey, DataCacheStorageLink>();
			backEndStorage = DataCacheStorage.Instance;
			// Copied once; later changes to the storage default do not affect this cache.
			defaultMaxAge = DataCacheStorage.Instance.DefaultMaxAge;
            this.updateItemTimestampOnAccess = updateItemTimestampOnAccess;
            this.forceDisposePayloadOnRemoval = forceDisposePayloadOnRemoval;
		}

		/// <summary>
		/// Number of objects in the cache.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Count
		{
		    [ApiVersion("2.2.0")]
			get { lock (objects) { return objects.Count; } }
		}

		object IDataCache.SyncRoot
		{
			get { return objects; }
		}

	    internal TimeSpan DefaultMaxAge
	    {
	        get { return defaultMaxAge; }
	        set { defaultMaxAge = value; }
	    }

	    /// <summary>
	    /// Sets an item in the cache. If the item did not exist in the cache, it will be added. If the item exists in the cache,
	    /// the stored item will be replaced by the supplied object.
	    /// <para><span class="caps">IMPORTANT!</span> All objects cached must be immutable, i.e.
	    /// not change after they have been added to the cache. If a cached object is changed, the object will have an incorrect
	    /// data size calculated.</para>
	    /// </summary>
	    /// <param name="key">The key associated with the object in the cache.</param>
	    /// <param name="value">The object to add to the cache.</param>
	    /// <exception cref="ArgumentNullException"/>
		[ApiVersion("2.2.0")]
	    public void Set(TKey key, TValue value)
		{
			int sizeWithChildren;
			// Sizes are computed outside the lock, which relies on values being immutable.
			int objectMemorySize = CalcSizes(value, out sizeWithChildren);

			AddOrReplace(key, value, objectMemorySize, sizeWithChildren);
		}

		/// <summary>
		/// Remove an item from the cache.
		/// </summary>
		/// <param name="key">Key to the item.</param>
		[ApiVersion("2.2.0")]
		public void Remove(TKey key)
		{
			bool keyFound = false;
			DataCacheStorageLink dataCacheStorageLink = null;

			lock (objects)
			{
				keyFound = objects.TryGetValue(key, out dataCacheStorageLink);
				if(keyFound)
				{
					objects.Remove(key);
				}
			}

			if (keyFound)
			{
				// Storage removal is done outside the lock on objects.
				backEndStorage.Remove(dataCacheStorageLink,forceDisposePayloadOnRemoval);
			}
		}

		/// <summary>
		/// Tries to return the item associated with the given key in <c>value</c>.
		/// </summary>
		/// <param name="key">The key associated with the item to retrieve.</param>
		/// <param name="value">The item associated with the specified key or the default value if the item was not found in the cache.</param>
		/// <returns>-<code>true</code>- if the object is found, else -<code>false</code>-
		/// </returns>
		[ApiVersion("2.2.0")]
		public bool TryGetValue(TKey key, out TValue value)
		{
		    value = default(TValue);
			DataCacheStorageLink dataCacheStorageLink = null;

			lock (objects)
			{
				if (objects.TryGetValue(key, out dataCacheStorageLink))
				{
					object objectValue;
					// The storage may have evicted the item already; the stale key is dropped here
					// so later lookups miss quickly.
					if (!backEndStorage.Get(dataCacheStorageLink, updateItemTimestampOnAccess, out objectValue))
					{
						objects.Remove(key);
						return false;
					}

				    // The storage returns an object, so this cast depends on only TValue values
				    // being added under this cache.
				    value = (TValue)objectValue;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clears the cache.
		/// </summary>
		[ApiVersion("2.2.0")]
		public void Clear()
		{
			lock (objects)
			{
				foreach (var dataCacheStorageLink in objects)
				{
					backEndStorage.Remove(dataCacheStorageLink.Value,forceDisposePayloadOnRemoval);
				}
				objects.Clear();
			}
		}

		/// <summary>
		/// Called to dispose of a DataCache object and clear any references to this DataCache stored in the backend storage.
		/// </summary>
		[ApiVersion("2.2.0")]
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		void IDataCache.ObjectWasRemovedFromCache(object objectKey)
		{
			// Called by storage on eviction; the key is removed only if still present, so a
			// duplicate notice is harmless.
			if (objectKey == null)
				return;

			TKey key = (TKey)objectKey;
			lock (objects)
			{
				if (objects.ContainsKey(key))
				{
					objects.Remove(key);
				}
			}
		}

		internal TKey[] GetKeys()
		{
			lock (objects)
			{
				return objects.Keys.ToArray();
			}
		}

		internal bool TryGetMaxAge(TKey key, out TimeSpan maxAge)
		{
			lock (objects)
			{
				DataCacheStorageLink dataCacheStorageLink;
				if (objects.TryGetValue(key, out dataCacheStorageLink))
				{
					maxAge = dataCacheStorageLink.MaxAge;
					return true;
				}
			}
			maxAge = default(TimeSpan);
			return false;
		}

		internal void SetMaxAge(TKey key, TimeSpan maxAge)
		{
			DataCacheStorageLink dataCacheStorageLink = null;
			lock (objects)
			{
				if (objects.TryGetValue(key, out dataCacheStorageLink))
				{
					dataCacheStorageLink.MaxAge = maxAge;
				}
			}
		}

		private static bool IsIDataCacheValueType(Type type)
		{
			if (type == typeof(IDataCacheValueType))
				return true;

			var interfaces = type.GetInterfaces();
			foreach (var interfaceType in interfaces)
			{
				if (interfaceType.Equals(typeof(IDataCacheValueType)))
				{
					return true;
				}
			}
			return false;
		}

		private void AddOrReplace(TKey key, TValue value, int	objectMemorySize, int sizeWithChildren)
		{
			lock (objects)
			{
				DataCacheStorageLink dataCacheStorageLink = null;
				var updated = false;

				if (objects.TryGetValue(key, out dataCacheStorageLink))
				{
					// Replacing in place keeps the link; when storage refuses, the old key is
					// dropped and a new link is added below.
					updated = DataCacheStorage.Instance.UpdateObject(dataCacheStorageLink, value, objectMemorySize, sizeWithChildren);

					if (!updated)
					{// Storage could not update the object, so it is added anew.
						objects.Remove(key);
					}
				}

				if (!updated)
				{
					dataCacheStorageLink = backEndStorage.AddObject(key, value, this, objectMemorySize, sizeWithChildren, defaultMaxAge);
					// The key was removed above when update failed, so Add cannot hit a duplicate
					// key.
					objects.Add(key, dataCacheStorageLink);
				}
			}
		}

		private bool ValidateType(Type type)
		{
			if (IsIDataCacheValueType(type))
			{
				getSize = ObjectSizeCalculator.GetIDataCacheValueTypeSize<IDataCacheValueType>;
				return true;
			}

			if (type == typeof(double))
			{
				isConstantSize = true;
				typeSize = 8;
				return true;
			}

			if (type == typeof(int))
			{
				isConstantSize = true;
				typeSize = 4;
				return true;
			}

			if (type == typeof(DateTime))
			{
				isConstantSize = true;
				typeSize = 8;
				return true;
			}

			if (type == typeof(decimal))
			{
				isConstantSize = true;
				typeSize = 16;
				return true;
			}

			if (type == typeof(string))
			{
				getSize = ObjectSizeCalculator.GetStringSize<string>;
				return true;
			}

			if (type == typeof(bool))
			{
				isConstantSize = true;
				typeSize = 1;
				return true;
			}

			if (type == typeof(Guid))
			{
				isConstantSize = true;
				typeSize = 16;
				return true;
			}

			if (type == typeof(long))
			{
				isConstantSize = true;
				typeSize = 8;
				return true;
			}

			if (type == typeof(TimeSpan))
			{
				isConstantSize = true;
				typeSize = 8;
				return true;
			}

			if (type == typeof(float))
			{
				isConstantSize = true;
				typeSize = 4;
				return true;
			}

			// DataValue types are sized per object via getSize, with typeSize as the payload size
			// plus a fixed overhead.
			if (type == typeof(DataValue<double>))
			{
				isConstantSize = false;
				typeSize = 8;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<double>;
				return true;
			}

			if (type == typeof(DataValue<int>))
			{
				isConstantSize = false;
				typeSize = 4;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<int>;
				return true;
			}

			if (type == typeof(DataValue<DateTime>))
			{
				isConstantSize = false;
				typeSize = 8;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<DateTime>;
				return true;
			}

			if (type == typeof(DataValue<decimal>))
			{
				isConstantSize = false;
				typeSize = 16;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<decimal>;
				return true;
			}

			// String and blob DataValues leave typeSize unused; their sizes come from the payload
			// itself.
			if (type == typeof(DataValue<string>))
			{
				getSize = ObjectSizeCalculator.GetDataValueStringSize<string>;
				return true;
			}

			if (type == typeof(DataValue<BinaryLargeObject>))
			{
				getSize = ObjectSizeCalculator.GetDataValueBlobSize<BinaryLargeObject>;
				return true;
			}

			if (type == typeof(DataValue<bool>))
			{
				isConstantSize = false;
				typeSize = 1;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<bool>;
				return true;
			}

			if (type == typeof(DataValue<long>))
			{
				isConstantSize = false;
				typeSize = 8;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<long>;
				return true;
			}

			if (type == typeof(DataValue<TimeSpan>))
			{
				isConstantSize = false;
				typeSize = 8;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<TimeSpan>;
				return true;
			}

			if (type == typeof(DataValue<float>))
			{
				isConstantSize = false;
				typeSize = 4;
				sizeCalculator = new ObjectSizeCalculator(typeSize);
				getSize = sizeCalculator.GetDataValueSimpleSize<float>;
				return true;
			}

			return false;
		}

		private delegate int GetNonConstantSize<T>(object value, out int sizeWithChildren);

		private int CalcSizes(TValue value, out int sizeWithChildren)
		{
		    int objectMemorySize = 0;

			if (isConstantSize)
			{
				objectMemorySize = typeSize;
				sizeWithChildren = typeSize;
			}
			else
			{
				// Null values are charged 4 bytes by every size function.
				objectMemorySize = getSize(value, out sizeWithChildren);
			}

			return objectMemorySize;
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Clear();
				}

				disposed = true;
			}
			// Runs on every call, including repeated Dispose, so the removed counter can be
			// decremented more than once.
			DataCachePerformanceCounters.DataCache.CacheInstanceWasRemoved();
		}

		private class ObjectSizeCalculator
		{
			/// <summary>
			/// Fixed per-DataValue charge; for example DataValue&lt;int&gt; is 4 + 34 = 38 bytes.
			/// </summary>
			private const int DataValueOverheadSize = 34;

			private readonly int typeSize;

			public ObjectSizeCalculator(int typeSize)
			{
				this.typeSize = typeSize;
			}

			public static int GetIDataCacheValueTypeSize<T>(object value, out int sizeWithChildren)
			{
				var objectType = (IDataCacheValueType)value;
				if (objectType == null)
				{
					sizeWithChildren = 4;
					return 4; // The null value
				}

				// Mutable values are rejected, since their size would go stale after caching.
				if (!objectType.Immutable)
				{
					throw new ArgumentException("Attempt to add a mutable object to DataCache");
				}

				sizeWithChildren = objectType.SizeWithChildren;
				return objectType.ByteSize;
			}

			public static int GetStringSize<T>(object value, out int sizeWithChildren)
			{
				if (value == null)
				{
					sizeWithChildren = 4;
					return 4; // The null value
				}

				sizeWithChildren = DataType.SizeOf(value as string);
				return sizeWithChildren;
			}

			public static int GetDataValueStringSize<T>(object value, out int sizeWithChildren)
			{
				int dataValueStringSize;
				var dataValue = value as DataValue<T>;

				if (dataValue == null)
				{
					sizeWithChildren = 4;
					return 4; // The null value
				}

				// The inner string size goes to the unused out value; the returned size is
				// overhead plus string size.
				sizeWithChildren = GetDataValueOverhead(dataValue) + GetStringSize<T>(dataValue.ValidValue, out dataValueStringSize);
				return sizeWithChildren;
			}

			public static int GetDataValueBlobSize<T>(object value, out int sizeWithChildren)
			{
				sizeWithChildren = 0;

				// A hard cast here, unlike the as casts elsewhere, so a wrong type throws instead
				// of being sized as null.
				var dataValue = (DataValue<BinaryLargeObject>)value;
				if (dataValue == null)
				{
					sizeWithChildren = 4;
					return 4; // The null value
				}

				var dataValueOverHead = GetDataValueOverhead<BinaryLargeObject>(dataValue);
				sizeWithChildren += dataValueOverHead;

				IDataCacheValueType validValue = dataValue.ValidValue;
				if (validValue == null)
				{
					sizeWithChildren += 4;
					dataValueOverHead += 4;
				}
				else
				{
					// Returns overhead plus ByteSize, while sizeWithChildren uses
					// SizeWithChildren; a null blob adds 4 to both.
					sizeWithChildren = validValue.SizeWithChildren + dataValueOverHead;
					dataValueOverHead += validValue.ByteSize;
				}

				return dataValueOverHead;
			}

			public static int GetDataValueOverhead<T>(DataValue<T> dataValue)
			{
				if (dataValue == null)
				{
					return 0;
				}

				return DataValueOverheadSize;
			}

			public int GetDataValueSimpleSize<T>(object value, out int sizeWithChildren)
			{
				var dataValue = value as DataValue<T>;
				if (dataValue == null)
				{
					sizeWithChildren = 4;
					return 4;// The null value
				}

				sizeWithChildren = typeSize + GetDataValueOverhead(dataValue);
				return sizeWithChildren;
			}
		}
	}
}
