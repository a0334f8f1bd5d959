using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    /// <summary>
    /// Builder for the <see cref="ColumnHeuristicsRegistry"/>.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ColumnHeuristicsRegistryBuilder
    {
        /// <summary>
        /// Pre-populated with one empty list per available data type, so Register never hits a
        /// missing key.
        /// </summary>
        private readonly Dictionary<DataType, List<ColumnHeuristic>> heuristics;

        private readonly ColumnHeuristicsStorage storage;

        private readonly Dictionary<DataType, List<CategoryMatcherHeuristicBuilder>> categoryMatcherHeuristicBuilders;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnHeuristicsRegistryBuilder"/> class.
        /// </summary>
        public ColumnHeuristicsRegistryBuilder(ColumnHeuristicsStorage storage)
        {
            this.storage = storage;
            heuristics = new Dictionary<DataType, List<ColumnHeuristic>>();
            categoryMatcherHeuristicBuilders = new Dictionary<DataType, List<CategoryMatcherHeuristicBuilder>>();
            foreach (var dataType in DataType.AvailableDataTypes)
            {
                heuristics.Add(dataType, new List<ColumnHeuristic>());
                categoryMatcherHeuristicBuilders.Add(dataType, new List<CategoryMatcherHeuristicBuilder>());
            }
        }

        /// <summary>
        /// Register a heuristic.
        /// </summary>
        /// <param name="heuristic">Heuristic to register.</param>
        public void Register(ColumnHeuristic heuristic) =>
            heuristics[heuristic.MatchDataType].Add(heuristic);

        /// <summary>
        /// Register a group heuristic for categorical matching. Matching means comparing the values in the values-array with the the values
        /// in a data column, and in that way determine which values-array that should be applied (if any).
        /// If it matched the column gets a list comparer for the values, and the category is set to the argument given - if a known category is given.
        /// </summary>
        /// <param name="dataType">Data type that this heuristic is for/the values are in.</param>
        /// <param name="values">The values that are used for matching/comparison</param>
        /// <param name="category">The category to set on matching columns.</param>
        public void RegisterListComparer<T>(DataType dataType, T[] values, ColumnCategory category)
        {
            // One constant origin per value, combined into a single origin describing the whole
            // values list.
            var origins = new ImmutableListBuilder<ColumnOrigin>();
            foreach (var value in values)
            {
                origins.Add(ColumnOrigin.ValidConstant(dataType, value));
            }

            var valuesOrigin = ColumnOrigin.Combine(origins.Build());

            // The comparer is shared through storage, so registering the same data type and values
            // twice yields the same cached Lazy comparer.
            var comparer = storage.GetComparer(values, dataType, valuesOrigin);

            Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties> propertiesUpdater = p =>
            {
                var builder = new ImmutableDataColumnPropertiesBuilder(p);
                // Reading Value builds the ListComparer on first use, which is a column match
                // rather than registration.
                builder.Comparer = comparer.Value;
                if (category != ColumnCategory.Automatic)
                {
                    // Only a known category sets the property; ColumnCategory.Automatic leaves the
                    // column's category as it was.
                    builder.SetProperty("EltenoDefaultCategory", category.ToString());
                }

                return builder.Build();
            };

            // Only columns still using the type's default comparer are candidates, so a column
            // that already has a custom comparer is never overwritten.
            Predicate<ImmutableDataColumnProperties> isApplicable = p => p.Comparer.Equals(dataType.DefaultComparer);

            RegisterCategoryMatcher(dataType, values, propertiesUpdater, isApplicable, valuesOrigin);
        }

        /// <summary>
        /// Build returns a new immutable instance of the registry.
        /// </summary>
        public ImmutableDictionary<DataType, ImmutableList<ColumnHeuristic>> Build()
        {
            var builder = new ImmutableDictionaryBuilder<DataType, ImmutableList<ColumnHeuristic>>();

            foreach (var typeEntry in heuristics)
            {
                var type = typeEntry.Key;
                var list = new ImmutableListBuilder<ColumnHeuristic>(typeEntry.Value);
                // Every type gets exactly one combined category heuristic appended after the
                // directly registered ones, even when no list comparers were registered for it.
                list.Add(type.Accept(new HeuristicsCombiner(storage, categoryMatcherHeuristicBuilders[type])));
                builder.Add(type, list.Build());
            }

            return builder.Build();
        }

        private void RegisterCategoryMatcher<T>(
            DataType matchDataType,
            T[] values,
            Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties> propertiesUpdater,
            Predicate<ImmutableDataColumnProperties> isApplicable,
            ColumnOrigin valuesOrigin)
        {
            categoryMatcherHeuristicBuilders[matchDataType].Add(
                new CategoryMatcherHeuristicBuilder<T>(matchDataType, values, propertiesUpdater, isApplicable, valuesOrigin));
        }

        // Make sure not to capture anything (like the `this` instance) in lambdas/delegates unless absolutely necessary!
        private sealed class HeuristicsCombiner : DataTypeVisitorAdapter<ColumnHeuristic>
        {
            private readonly ColumnHeuristicsStorage storage;

            private readonly List<CategoryMatcherHeuristicBuilder> heuristicParts;

            public HeuristicsCombiner(
                ColumnHeuristicsStorage storage,
                List<CategoryMatcherHeuristicBuilder> heuristicParts)
            {
                this.storage = storage;
                this.heuristicParts = heuristicParts;
            }

            protected override ColumnHeuristic Visit<T>(DataType dataType)
            {
                var valuesBuilder = new ImmutableListBuilder<T[]>();
                var propertiesUpdaterBuilder = new ImmutableListBuilder<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>>();
                var isApplicableBuilder = new ImmutableListBuilder<Predicate<ImmutableDataColumnProperties>>();
                var origins = new ImmutableListBuilder<ColumnOrigin>();
                // The foreach casts each part to the generic subtype, so all parts registered for
                // this type must use the same T or the cast throws.
                foreach (CategoryMatcherHeuristicBuilder<T> matcherBuilder in heuristicParts)
                {
                    valuesBuilder.Add(matcherBuilder.Values);
                    origins.Add(matcherBuilder.ValuesOrigin);
                    propertiesUpdaterBuilder.Add(matcherBuilder.PropertiesUpdater);
                    isApplicableBuilder.Add(matcherBuilder.IsApplicable);
                }

                return new MultipleCategoryMatcherHeuristic<T>(
                    storage,
                    "Execute Multiple",
                    dataType,
                    valuesBuilder.Build(),
                    propertiesUpdaterBuilder.Build(),
                    isApplicableBuilder.Build(),
                    origins.Build());
            }
        }
    }
}
