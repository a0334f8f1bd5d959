/*
 * Lists the category scales of a multiple-scale axis that are not configured on every given axis
 * configuration, with paging and search. GetCount and GetSlice both read the scale type of the
 * first configuration. For color or trellis types they draw from GetUnConfiguredOrIndeterminate,
 * which takes categories from the first configuration's scales result and filters them by the
 * search pattern. It then merges each category's configured state across all configurations
 * through MergeIsConfigured and drops categories configured everywhere. Color slices add formatted
 * names and HTML colors from the first configuration's color result; trellis slices use the
 * category names.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal sealed class UnConfiguredScaleIdentifierCollection : ScaleIdentifierCollection
    {
        public UnConfiguredScaleIdentifierCollection(ScaleAxisConfiguration[] scaleAxisConfigurations) : base(scaleAxisConfigurations)
        {
        }

        public override int GetCount(string searchPattern = "")
        {
            // Only the first configuration's scale type decides the result; the type is null when
            // the array is empty.
            var type = ScaleAxisConfigurations.FirstOrDefault()?.GetCurrentScaleType();

            if (type is null or ScaleType.SingleScale or ScaleType.DualScale)
            {
                return 0;
            }

            return GetUnConfiguredOrIndeterminate(searchPattern).Count();
        }

        public override ScaleIdentifier[] GetSlice(int startIndex, int count, string searchPattern)
        {
            var type = ScaleAxisConfigurations.FirstOrDefault()?.GetCurrentScaleType();

            return type switch
            {
                ScaleType.MultipleColor => GetUnConfiguredColorScales(startIndex, count, searchPattern),
                ScaleType.MultipleTrellis => GetUnConfiguredTrellisScales(startIndex, count, searchPattern),
                _ => null
            };
        }

        /// <summary>
        /// A key counts as configured when the axis holds it in its reversed, transform-type or
        /// range index, or when its base settings from the Y-axis formatting node are not default.
        /// </summary>
        private static bool IsConfigured(ScaleAxisConfiguration scaleAxisConfiguration, CategoryKey key)
        {
            var scaleAxis = scaleAxisConfiguration.Axis;

            var isConfiguredFromAxis = scaleAxis.IndexedReversed.Contains(key) ||
                                       scaleAxis.IndexedTransformType.Contains(key) ||
                                       scaleAxis.IndexedRange.Contains(key);

            if (isConfiguredFromAxis)
            {
                return true;
            }

            var isConfigured = scaleAxisConfiguration.GetFormattingNode(AxisFormattingKey.YAxisFormatting)?
                .CreateBaseSettings(scaleAxis, key)
                .IsDefault;

            // A missing formatting node leaves isConfigured null, and null == false is false, so
            // the key counts as not configured.
            return isConfigured == false;
        }

        private ScaleIdentifier[] GetUnConfiguredColorScales(int startIndex, int count, string searchPattern)
        {
            var unConfiguredOrIndeterminate = GetUnConfiguredOrIndeterminate(searchPattern).ToArray();

            // The ScaleIdentifier's last argument is true when the key is set on only some
            // configurations, marking that scale as indeterminate.
            return ScaleAxisConfigurations[0].ColorComputerResult
                .Read((colorAxis, axis) =>
                    unConfiguredOrIndeterminate
                        .Skip(startIndex)
                        .Take(count)
                        .Select(tuple => new ScaleIdentifier(tuple.namedCategoryKey.CategoryKey.ToString(),
                            colorAxis.FormatCategoryKey(tuple.namedCategoryKey.CategoryKey),
                            System.Drawing.ColorTranslator.ToHtml(colorAxis.Coloring
                                .GetColorForCategory(tuple.namedCategoryKey.CategoryKey)),
                            !tuple.isConfigured.HasValue))
                        .ToArray());
        }

        private IEnumerable<(NamedCategoryKey namedCategoryKey, bool? isConfigured)> GetUnConfiguredOrIndeterminate(
            string searchString)
        {
            var scalesComputerResult = ScaleAxisConfigurations[0].ScalesComputerResult;
            // A missing scales result or value yields no categories, so counts come out 0 and
            // slices come out empty.
            var categories =
                scalesComputerResult?.Value?.Select(pair => new NamedCategoryKey(pair.Key, pair.Value)) ??
                new List<NamedCategoryKey>();

            return SearchableCollection.FindAll(searchString, categories)
                .Select(namedCategoryKey => (namedCategoryKey, isConfigured: MergeIsConfigured(namedCategoryKey.CategoryKey)))
                .Where(t => t.isConfigured != true);
        }

        private ScaleIdentifier[] GetUnConfiguredTrellisScales(int startIndex, int count, string searchString)
        {
            var unConfiguredOrIndeterminate = GetUnConfiguredOrIndeterminate(searchString);

            return unConfiguredOrIndeterminate
                .Skip(startIndex)
                .Take(count)
                .Select(valueTuple => new ScaleIdentifier(valueTuple.namedCategoryKey.CategoryKey.ToString(),
                    valueTuple.namedCategoryKey.Name,
                    null,
                    !valueTuple.isConfigured.HasValue))
                .ToArray();
        }

        /// <summary>
        /// With three configurations, a key configured on two gives a count of 2, so null; on all
        /// three, true; on none, false.
        /// </summary>
        private bool? MergeIsConfigured(CategoryKey key)
        {
            var countIsConfigured = ScaleAxisConfigurations.Count(c => IsConfigured(c, key));
            if (countIsConfigured == ScaleAxisConfigurations.Length)
            {
                return true;
            }

            if (countIsConfigured == 0)
            {
                return false;
            }

            return null;
        }
    }
}
