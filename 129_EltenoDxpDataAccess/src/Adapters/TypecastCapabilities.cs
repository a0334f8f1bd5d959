/*
 * Stores, for each source data value type, the types it can be cast to. It is built from a
 * dictionary of sets or from a JSON bundle, and it can be written back to a bundle. The
 * constructor normalizes every entry so that lookups never need to add the identity cast. Queries
 * return new sets, so callers cannot change the stored lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// An array of <see cref="DataValueType"/>s.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class TypecastCapabilities
    {
        private readonly IReadOnlyDictionary<DataValueType, ReadOnlyCollection<DataValueType>> supportedTypeCasts;

        internal TypecastCapabilities(IDictionary<DataValueType, HashSet<DataValueType>> supportedTypeCasts)
        {
            var dictionary = new Dictionary<DataValueType, ReadOnlyCollection<DataValueType>>();

            foreach (var kvp in supportedTypeCasts)
            {
                // Cast to self is always possible for a given data value type so we
                // always add the original value type to the supported cast list.
                // In addition, we remove any duplicates.
                var availableTypesForKey = kvp.Value.Concat(new[] { kvp.Key })
                                                    .Distinct()
                                                    .ToList()
                                                    .AsReadOnly();

                // A type whose only target is itself is dropped. For example, {Int: {}} or {Int:
                // {Int}} each leave an empty dictionary, so IsEmpty is true.
                if (availableTypesForKey.Count > 1)
                {
                    dictionary[kvp.Key] = availableTypesForKey;
                }
            }

            this.supportedTypeCasts = new ReadOnlyDictionary<DataValueType, ReadOnlyCollection<DataValueType>>(dictionary);
        }

        internal TypecastCapabilities(JsonBundle bundle)
            : this(DeserializeDictionary(bundle))
        {
        }

        internal bool IsEmpty => supportedTypeCasts.Count == 0;

        internal ISet<DataValueType> GetSupportedCasts(DataValueType fromType)
        {
            ReadOnlyCollection<DataValueType> typeCapabilities;
            if (!this.supportedTypeCasts.TryGetValue(fromType, out typeCapabilities))
            {
                // A type with no entry gets an empty set, not a set holding itself.
                return new HashSet<DataValueType>();
            }

            return new HashSet<DataValueType>(typeCapabilities);
        }

        internal ISet<DataValueType> GetSupportedCasts(IEnumerable<DataValueType> fromTypes)
        {
            // The result holds only casts that every given type supports. For example, A→{A,B,C}
            // and B→{B,A} give {A,B}. An empty input keeps the seed, so it returns all types.
            return new HashSet<DataValueType>(fromTypes.Aggregate<DataValueType, IEnumerable<DataValueType>>(
                DataValueType.AllTypes, /* Aggregation starts with all DataValueTypes as seed value */ 
                (agg, x) => agg.Intersect(this.GetSupportedCasts(x))));
        }

        internal JsonBundle ToJsonBundle()
        {
            var data = new JsonBundle();

            foreach (var typecasts in this.supportedTypeCasts)
            {
                // Each written list already includes the key's own type. On reading, Distinct
                // absorbs it, so a round trip gives the same entries.
                data[typecasts.Key.TypeName] = typecasts.Value.Select(t => t.TypeName);
            }

            return data;
        }

        private static IDictionary<DataValueType, HashSet<DataValueType>> DeserializeDictionary(JsonBundle bundle)
        {
            var returnValue = new Dictionary<DataValueType, HashSet<DataValueType>>();
            foreach (var key in bundle.GetKeys())
            {
                var castStrings = bundle.GetStringArray(key, true);
                // Keys that do not yield a string array are skipped.
                if (castStrings != null)
                {
                    returnValue[DataValueType.FromTypeName(key)] = new HashSet<DataValueType>(castStrings.Select(DataValueType.FromTypeName));
                }
            }

            return returnValue;
        }
    }
}
