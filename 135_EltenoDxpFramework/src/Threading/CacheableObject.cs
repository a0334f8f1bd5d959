using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Holds objects that are put into the cache and the size of the object in bytes.
	/// </summary>
	[ApiVersion("3.0.0")]
	public class CacheableObject: IDataCacheValueType
	{
		/// <summary>
		/// A shared instance whose wrapped object equals only itself.
		/// </summary>
		private static readonly CacheableObject PrivateConstant = new CacheableObject(new object(), 4);
		private readonly object wrappedObject;
		private readonly int totalSizeInBytes;

		/// <summary>
		/// Creates a new cachable object based on the object to wrap and the size of it.
		/// </summary>
		/// <param name="objectToWrap">Will supply the object that is put into the cache or shared between workers.
		/// Will also supply the IComparable used to know if to different workers are doing the same job and can share.</param>
		/// <param name="sizeInBytes">The size in bytes of the wrapped object. This is only an estimation done by the caller to have control of the size
		/// and is not calculated by the framework.</param>
		/// <returns>A new <see cref="CacheableObject"/></returns>
		[ApiVersion("3.0.0")]
		public static CacheableObject Create(object objectToWrap, int sizeInBytes)
		{
			return new CacheableObject(objectToWrap, sizeInBytes);
		}

		internal static CacheableObject Constant => PrivateConstant;

		internal static CacheableObject Combine(CacheableObject key1, CacheableObject key2)
		{
			// Each part's size already includes its 8-byte overhead, and the pair adds 8 more. Two
			// ints give (12) + (12) + 8 = 32.
			return new CacheableObject(new PairWithEqualsImplemented(key1, key2), key1.SizeInBytes + key2.SizeInBytes);
		}

		internal static CacheableObject AsCachableObject(object obj)
		{
			// An instance that is already a CacheableObject is returned as is, so the overhead is
			// not added twice.
			if (obj is CacheableObject cacheableObject)
				return cacheableObject;

			return new CacheableObject(obj, SizeOf(obj));
		}

		internal CacheableObject(object cachableObject, int sizeInBytes)
		{
			wrappedObject = cachableObject;
			// Adds 8 bytes of overhead per wrapper; Create(x, 100) reports 108.
			totalSizeInBytes = sizeInBytes + 8;
		}

		public override bool Equals(object obj)
		{
			var cachableObject = obj as CacheableObject;
			if (cachableObject == null)
			{
				return false;
			}
			if (wrappedObject == null)
			{
				return cachableObject.WrappedObject == null;
			}
			return (wrappedObject.Equals(cachableObject.WrappedObject));
		}

		public override int GetHashCode()
		{
			if (wrappedObject == null)
			{
				return 0;
			}
			return wrappedObject.GetHashCode();
		}

		#region Implemenentation of IDataCacheValueType

		int IDataCacheValueType.ByteSize => totalSizeInBytes;

		bool IDataCacheValueType.Immutable => true;

		int IDataCacheValueType.SizeWithChildren => totalSizeInBytes;

		#endregion

		internal object WrappedObject => wrappedObject;

		internal int SizeInBytes => totalSizeInBytes;

		/// <summary>
		/// Rough byte sizes for supported primitives and cache-aware types. Any other type throws
		/// ArgumentException.
		/// </summary>
		internal static int SizeOf(object obj)
		{
			if (obj == null)
            {
                return 4;
            }
			if (obj is string outputString)
            {
                // 4 bytes plus two bytes per UTF-16 char; "abc" gives 10.
                return 4 + outputString.Length * 2;
            }
			if (obj is int || obj is uint)
            {
                return 4;
            }
			if(obj is short)
            {
                return 2;
            }
			if (obj is ushort)
            {
                return 2;
            }
			if (obj is byte)
            {
                return 1;
            }
			if (obj is DateTime)
            {
                return 8;
            }
			if (obj is double)
            {
                return 8;
            }
			if (obj is decimal)
            {
                return 16;
            }
			if (obj is long)
            {
                return 8;
            }
			if (obj is bool)
            {
                return 1;
            }
			if (obj is float)
            {
                return 4;
            }
			if (obj is TimeSpan)
            {
                return 8;
            }
			if (obj is Guid)
            {
                return 16;
            }
			if (obj is IDataCacheValueType dataCacheValueType)
            {
                return dataCacheValueType.SizeWithChildren;
            }
			throw ExceptionHelper.Argument("The type {0} is not supported by cacheable objects.", obj.GetType());
		}

		private class PairWithEqualsImplemented : Pair<CacheableObject, CacheableObject>
		{
			public PairWithEqualsImplemented(CacheableObject key1, CacheableObject key2) : base(key1, key2)
			{
			}

			public override bool Equals(object obj)
			{
				var pair = obj as PairWithEqualsImplemented;
				if (pair == null)
				{
					return false;
				}
				return First.Equals(pair.First) && Second.Equals(pair.Second);
			}

			public override int GetHashCode()
			{
				// Order matters: (a, b) and (b, a) hash differently.
				return ((23 * 37 + First.GetHashCode()) * 37 + Second.GetHashCode());
			}
		}
	}
}
