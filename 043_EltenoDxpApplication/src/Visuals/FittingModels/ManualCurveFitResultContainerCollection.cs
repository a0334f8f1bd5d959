using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Contains a manual curve fit result.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ManualCurveFitResultContainer : ICurveFitResultContainer
    {
        /// <summary>
        /// Holds one fit result together with its category index and trellis panel; all three are
        /// fixed at construction.
        /// </summary>
        private int category;
        private CurveFitResult result;
        private TrellisPanelInfo trellisPanelInfo;

        public ManualCurveFitResultContainer(int category, CurveFitResult result, TrellisPanelInfo trellisPanelInfo)
        {
            this.category = category;
            this.result = result;
            this.trellisPanelInfo = trellisPanelInfo;
        }

        /// <summary>
        /// Category for this result.
        /// </summary>
        public int Category
        {
            get
            {
                return this.category;
            }
        }

        /// <summary>
        /// Panel information for this result in case of a a trellised curve fit.
        /// </summary>
        public TrellisPanelInfo TrellisPanelInfo
        {
            get
            {
                return this.trellisPanelInfo;
            }
        }

        /// <summary>
        /// Result for this category.
        /// </summary>
        public CurveFitResult Result
        {
            get
            {
                return this.result;
            }
        }
    }

    /// <summary>
    /// Contains a collection of ManualCurveFitResultContainer objects.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ManualCurveFitResultContainerCollection : ICurveFitResultContainerCollection
    {
        /// <summary>
        /// An instance is in one of two modes. The parameterless constructor uses only
        /// manuallyAddedResults. The dictionary constructor uses dictionary, categoryToFeature and
        /// featureMap, and leaves manuallyAddedResults null.
        /// </summary>
        IDictionary<CategoryKey, CurveFitResult> dictionary;
        Dictionary<CategoryKey, int> categoryToFeature;
        FeatureMap featureMap;
        IList<ICurveFitResultContainer> manuallyAddedResults;

        /// <summary>
        /// Constructor
        /// </summary>
        public ManualCurveFitResultContainerCollection()
        {
            manuallyAddedResults = new List<ICurveFitResultContainer>();
        }

        /// <summary>
        /// Adds a result to this collection. Should not be called if this collection was constructed from a dictionary of curve fit results.
        /// </summary>
        /// <param name="resultContainer"></param>
        public void Add(ICurveFitResultContainer resultContainer)
        {
            // With the dictionary constructor the list is null, so Add silently ignores the item.
            if (manuallyAddedResults != null)
            {
                manuallyAddedResults.Add(resultContainer);
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manualResults">Dictionary of results per category.</param>
        /// <param name="featureMap">FeatureMap used for interpreting category keys. Might be null in case of non-trellised curve fitting.</param>
        public ManualCurveFitResultContainerCollection(IDictionary<CategoryKey, CurveFitResult> manualResults, FeatureMap featureMap)
        {
            categoryToFeature = new Dictionary<CategoryKey, int>();
            this.featureMap = featureMap;

            // Maps each feature key to its index; without a feature map, only CategoryKey.Empty
            // maps, and it maps to -1.
            if (this.featureMap != null)
            {
                for (int i = 0; i < this.featureMap.FeatureCount; i++)
                {
                    categoryToFeature.Add(CategoryKey.Create(this.featureMap.GetKey(i)), i);
                }
            }
            else
            {
                categoryToFeature.Add(CategoryKey.Empty, -1);
            }

            dictionary = manualResults;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<ICurveFitResultContainer> GetEnumerator()
        {
            // The timing block stays open until enumeration ends or the enumerator is disposed.
            using (Elteno.Dxp.Internal.Utilities.Timing.BeginBlock("Manual.GetEnumerator"))
            {
                // Manually added results take precedence, and the dictionary is never enumerated
                // in that mode.
                if (manuallyAddedResults != null)
                {
                    foreach (var result in manuallyAddedResults)
                    {
                        yield return result;
                    }
                    yield break;
                }

                foreach (var keyValuePair in dictionary)
                {
                    int category = -1;
                    // Results whose key has no matching feature are skipped.
                    if (categoryToFeature.TryGetValue(keyValuePair.Key, out category))
                    {
                        if (featureMap != null)
                        {
                            // Deduce trellising mode from the feature map.
                            bool hasPanels;
                            bool hasRowsAndColumns;
                            // The trellising mode is recomputed for every result even though the
                            // feature map is the same each time.
                            FittingModel.GetTrellisingMode(featureMap, out hasPanels, out hasRowsAndColumns);

                            // Stays null when the map has neither panels nor rows and columns.
                            TrellisPanelInfo trellisPanelInfo = null;
                            if (hasPanels)
                            {
                                trellisPanelInfo = FittingModel.CreateTrellisPanelInfoForPanels(featureMap, category);
                            }
                            else if (hasRowsAndColumns)
                            {
                                trellisPanelInfo = FittingModel.CreateTrellisPanelInfoForRowsColumns(featureMap, category);
                            }
                            yield return new ManualCurveFitResultContainer(category, keyValuePair.Value, trellisPanelInfo);
                        }
                        else
                        {
                            // With no feature map the category is -1 and there is no panel info.
                            yield return new ManualCurveFitResultContainer(category, keyValuePair.Value, null);
                        }
                    }
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

}
