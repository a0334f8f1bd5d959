using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.Rules {
	/// <summary>
	/// Identifies a combination of a base key (i.e. a category key), and a feature key.
	/// </summary>
	[Immutable]
	internal sealed class RuleResultKey {
		private readonly ICategoryKey baseKey;
		private readonly int featureKey;

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="baseKey"> the base key. </param>
		/// <param name="featureKey"> the feature key. </param>
		public RuleResultKey(ICategoryKey baseKey, int featureKey) {
			this.baseKey = baseKey;
			this.featureKey = featureKey;
		}

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="baseKey"> the base key. </param>
		public RuleResultKey(ICategoryKey baseKey)
			: this(baseKey, 0) {
		}

		/// <summary>
		/// Gets the base key.
		/// </summary>
		public ICategoryKey BaseKey {
			get { return baseKey; }
		}

		/// <summary>
		/// Gets the feature key.
		/// </summary>
		public int FeatureKey {
			get { return featureKey; }
		}

		/// <summary>
		/// Determines whether the specified object is equal to this object.
		/// </summary>
		/// <param name="obj"> the object to compare against. </param>
		/// <returns> true if object is equal to this, false otherwise. </returns>
		public override bool Equals(object obj) {
			var other = obj as RuleResultKey;
			if (other == null) {
				return false;
			}
			// object.Equals handles null base keys, so two shared keys with the same feature
			// compare equal.
			return object.Equals(baseKey, other.baseKey)
				&& (featureKey == other.featureKey);
		}

		/// <summary>
		/// Gets the hashcode value of the object.
		/// </summary>
		/// <returns> an int representing the hashcode of the object. </returns>
		public override int GetHashCode() {
			// The hash includes the base key only when it is non-null, so a null base key hashes
			// from the feature alone. This stays consistent with Equals.
			int result = 23;
			if (baseKey != null)
				result = result * 37 + baseKey.GetHashCode();
			result = result * 37 + featureKey.GetHashCode();
			return result;
		}
	}
}
