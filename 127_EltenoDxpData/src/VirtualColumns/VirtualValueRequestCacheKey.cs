/*
 * Keys that identify a cached virtual value. InputCacheKey compares requests by their input hash,
 * and ObjectCacheKey compares any wrapped object by that object's Equals. MultipleCacheKey
 * compares an ordered list of keys position by position. IgnoreCacheKey is one shared instance:
 * when a producer's model key equals it, PreProcessVirtualValueRequest uses the input key alone.
 */
namespace Elteno.Dxp.Data.VirtualColumns {
	using Elteno.Dxp.Internal;
	using System.Collections.Generic;
	using Elteno.Dxp.Data.Collections;

	[DoNotUseOutsideAssembly]
	abstract class VirtualValueRequestCacheKey {
		/// <summary>
		/// IgnoreCacheKeyClass overrides neither Equals nor GetHashCode, so only this single
		/// instance equals IgnoreCacheKey.
		/// </summary>
		private static readonly VirtualValueRequestCacheKey ignoreCacheKey = new IgnoreCacheKeyClass();

		internal static VirtualValueRequestCacheKey IgnoreCacheKey {
			get { return ignoreCacheKey; }
		}

		protected VirtualValueRequestCacheKey() {}

		private class IgnoreCacheKeyClass : VirtualValueRequestCacheKey {}
	}

	[DoNotUseOutsideAssembly]
	sealed class MultipleCacheKey : VirtualValueRequestCacheKey, System.IEquatable<MultipleCacheKey> {
		private readonly List<VirtualValueRequestCacheKey> keys;

		internal MultipleCacheKey(IEnumerable<VirtualValueRequestCacheKey> keys) {
			this.keys = new List<VirtualValueRequestCacheKey>(keys);
		}

		internal MultipleCacheKey(VirtualValueRequestCacheKey first, VirtualValueRequestCacheKey second) {
			this.keys = new List<VirtualValueRequestCacheKey>();
			this.keys.Add(first);
			this.keys.Add(second);
		}

		public override bool Equals(object obj) {
			return Equals(obj as MultipleCacheKey);
		}

		/// <summary>
		/// Member hashes are added in list order, matching Equals, which compares members by
		/// position.
		/// </summary>
		public override int GetHashCode() {
			HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
			foreach (VirtualValueRequestCacheKey key in keys) {
				builder.Add(key.GetHashCode());
			}
			return builder.Build().GetHashCode();
		}

		public bool Equals(MultipleCacheKey other) {
			if (other == null) {
				return false;
			}
			// Lists of different lengths never match. For example, an input key combined with a
			// model key never equals the same input key combined with two other keys.
			if (this.keys.Count != other.keys.Count) {
				return false;
			}
			for (int i = 0; i < keys.Count; i++) {
				if (!keys[i].Equals(other.keys[i])) {
					return false;
				}
			}
			return true;
		}
	}

	[DoNotUseOutsideAssembly]
	sealed class InputCacheKey : VirtualValueRequestCacheKey, System.IEquatable<InputCacheKey> {
		private readonly HashValue hash;

		internal InputCacheKey(VirtualValueRequest request) {
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("request", request);
			// Reading HashValue builds the request's hash if it is not built yet, and the key
			// keeps that value from then on.
			hash = request.HashValue;
		}

		public override bool Equals(object obj) {
			return Equals(obj as InputCacheKey);
		}

		public override int GetHashCode() {
			return hash.GetHashCode();
		}

		public bool Equals(InputCacheKey other) {
			if (other == null) {
				return false;
			}
			return hash.Equals(other.hash);
		}
	}
	[DoNotUseOutsideAssembly]
	sealed class ObjectCacheKey : VirtualValueRequestCacheKey, System.IEquatable<ObjectCacheKey> {
		private readonly object cacheObject;

		internal ObjectCacheKey(object cacheObject) {
			this.cacheObject = cacheObject;
		}

		public override bool Equals(object obj) {
			return Equals(obj as ObjectCacheKey);
		}

		public override int GetHashCode() {
			return cacheObject.GetHashCode();
		}
		public bool Equals(ObjectCacheKey other) {
			if (other == null) {
				return false;
			}
			// Equality is decided entirely by the wrapped object's own Equals.
			return cacheObject.Equals(other.cacheObject);
		}
	}
}
