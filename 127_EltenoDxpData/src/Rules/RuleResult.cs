using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Rules {
	/// <summary>
	/// Result from rule evaluation.
	/// </summary>
	[Immutable]
	internal sealed class RuleResult {

		private readonly ImmutableDictionary<RuleResultKey, ImmutableList<DataValue>> additionalValues;
		private readonly bool hasAdditionalValuesPerCategory;

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="builder"> a builder specifying what to build. </param>
		public RuleResult(RuleResultBuilder builder) {
			// Each mutable list is wrapped in an ImmutableList, so this result does not depend on
			// the builder's lists after construction.
			ImmutableDictionaryBuilder<RuleResultKey, ImmutableList<DataValue>> immutableDictionaryBuilder = new ImmutableDictionaryBuilder<RuleResultKey, ImmutableList<DataValue>>(builder.AdditionalValues.Count);
			foreach (KeyValuePair<RuleResultKey, List<DataValue>> entry in builder.AdditionalValues) {
				immutableDictionaryBuilder.Add(entry.Key, new ImmutableList<DataValue>(entry.Value));
			}
			this.additionalValues = new ImmutableDictionary<RuleResultKey, ImmutableList<DataValue>>(immutableDictionaryBuilder);

			// The flag is copied from the builder. Every later lookup decides by it whether the
			// category part of a key is dropped.
			this.hasAdditionalValuesPerCategory = builder.HasAdditionalValuesPerCategory;
		}

		/// <summary>
		/// Gets the keys identifying all additional values.
		/// </summary>
		public IEnumerable<RuleResultKey> AdditionalValueKeys {
			get { return additionalValues.Keys; }
		}

		/// <summary>
		/// Gets whether or not there are per category additional values
		/// </summary>
		public bool HasAdditionalValuesPerCategory {
			get { return hasAdditionalValuesPerCategory; }
		}

		/// <summary>
		/// Tests if additional values are defined for the specified key, as a category key.
		/// </summary>
		/// <param name="key"> the key. </param>
		/// <returns> true if additional values are defined for <paramref name="key"/>, false otherwise. </returns>
		public bool HasAdditionalValues(RuleResultKey key)
		{
			return additionalValues.ContainsKey(PruneKeyIfShared(key));
		}

		/// <summary>
		/// Shared values are stored under a null base key. Any category key is therefore reduced to
		/// (null, feature) before the lookup, and all categories read the same entry. For example,
		/// (someCategory, 2) is looked up as (null, 2).
		/// </summary>
		private RuleResultKey PruneKeyIfShared(RuleResultKey key)
		{
			return (!hasAdditionalValuesPerCategory) ? new RuleResultKey(null, key.FeatureKey) : key;
		}

		/// <summary>
		/// Gets the additional values for the specified key, as a category key.
		/// </summary>
		/// <param name="key"> the key. </param>
		/// <returns> the additional values for the specified key, or null if there are no additional values for the specified key. </returns>
		public ImmutableList<DataValue> GetAdditionalValues(RuleResultKey key) {
			// This uses the dictionary indexer, so a missing key is handled by ImmutableDictionary
			// and not by a null check here. Use TryGetAdditionalValues when absence is expected.
			return additionalValues[PruneKeyIfShared(key)];
		}

		/// <summary>
		/// Tries to get the additional values for the specified typed key, as a category key.
		/// </summary>
		/// <param name="key"> the key. </param>
		/// <param name="additionalValues"> the additional values for key, or null if there are no additional values for the specified key. </param>
		/// <returns> true if additional values were successfully returned from dictionary, false otherwise. </returns>
		public bool TryGetAdditionalValues(RuleResultKey key, out ImmutableList<DataValue> additionalValues) {
			return this.additionalValues.TryGetValue(PruneKeyIfShared(key), out additionalValues);
		}
	}

	/// <summary>
	/// A builder class for easily creating specialized instances of an <see cref="RuleResult"/> class.
	/// </summary>
	internal class RuleResultBuilder
	{
		private readonly Dictionary<RuleResultKey, List<DataValue>> additionalValues;
		private readonly bool hasAdditionalValuesPerCategory = false;

		/// <summary>
		/// Create a RuleResultBuilder that can create values either per category, or applying to all categories evaluated at once (Trellis or no categories)
		/// </summary>
		/// <param name="hasAdditionalValuesPerCategory"> bool telling whether the RuleResult will contain additional values per category or not</param>
		internal RuleResultBuilder(bool hasAdditionalValuesPerCategory)
		{
			this.additionalValues = new Dictionary<RuleResultKey, List<DataValue>>();
			this.hasAdditionalValuesPerCategory = hasAdditionalValuesPerCategory;
		}

		/// <summary>
		/// Gets whether or not the built result will contain per category additional values
		/// </summary>
		public bool HasAdditionalValuesPerCategory
		{
			get { return hasAdditionalValuesPerCategory; }
		}

		/// <summary>
		/// Gets the additional values being built.
		/// </summary>
		public Dictionary<RuleResultKey, List<DataValue>> AdditionalValues {
			get { return additionalValues; }
		}
	}
}
