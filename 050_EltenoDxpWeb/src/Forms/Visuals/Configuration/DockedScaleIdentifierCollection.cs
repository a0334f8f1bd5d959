/*
 * Lists the categories of the first scale axis configuration that are docked at one given dock, as
 * a searchable and pageable set of identifiers. Each identifier holds the key text, a display name
 * and an HTML colour. Count and slice both switch on that configuration's current scale type. Dual
 * scale takes its keys from the colour result and formats their names, while multiple colour takes
 * key and name pairs from the scales result. Both filter by the axis's indexed dock before the
 * search is applied.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Data.Collections;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration {
	internal sealed class DockedScaleIdentifierCollection : ScaleIdentifierCollection {
		/// <summary>
		/// Only categories whose scale dock equals this value are listed.
		/// </summary>
		private readonly ScaleDock dock;

		public DockedScaleIdentifierCollection(ScaleDock dock, ScaleAxisConfiguration[] scaleAxisConfigurations) : base(scaleAxisConfigurations) {
			this.dock = dock;
		}

		/// <summary>
		/// Only the first configuration's scale type decides the count; no configuration, scale
		/// types other than DualScale and MultipleColor, or missing results, give 0.
		/// </summary>
		public override int GetCount(string searchPattern = "") {
			return ScaleAxisConfigurations.FirstOrDefault()?.GetCurrentScaleType() switch {
				ScaleType.DualScale => GetNamedCategoryKeysDual(searchPattern)?.Length ?? 0,
				ScaleType.MultipleColor => GetNamedCategoryKeysMultiColor(searchPattern)?.Length ?? 0,
				_ => 0
			};
		}

		/// <summary>
		/// Returns null rather than an empty array when there are no configurations or the scale
		/// type has no docked categories.
		/// </summary>
		public override ScaleIdentifier[] GetSlice(int startIndex, int count, string searchPattern) {
			return ScaleAxisConfigurations.FirstOrDefault()?.GetCurrentScaleType() switch {
				ScaleType.DualScale => GetScalePositionsDual(startIndex, count, searchPattern),
				ScaleType.MultipleColor => GetScalePositionsMultiColor(startIndex, count, searchPattern),
				_ => null
			};
		}

		private NamedCategoryKey[] GetNamedCategoryKeysDual(string searchString) {
			var keys = ScaleAxisConfigurations[0].ColorComputerResult;
			// The colour axis formats each kept key into its display name.
			return keys?.Read((colorAxis, axis) => {
				var values = keys.Value;
				var namesOfRelevantKeys = values?.Where(categoryKey => axis.Scale.IndexedDock[categoryKey] == dock).Select(categoryKey => new NamedCategoryKey(categoryKey, colorAxis.FormatCategoryKey(categoryKey)));
				return SearchableCollection.FindAll(searchString, namesOfRelevantKeys).ToArray();
			});
		}

		private NamedCategoryKey[] GetNamedCategoryKeysMultiColor(string searchString) {
			var scaleAndColors = ScaleAxisConfigurations[0].ScalesComputerResult;
			if (scaleAndColors is null) {
				return null;
			}

			// Assigned only inside the Read callback, so it stays null if the callback does not
			// run.
			NamedCategoryKey[] namedCategoryKeys = null!;
			scaleAndColors.Read(axis => {
				// Names come from the dictionary values, not from formatting.
				var namesOfRelevantKeys = scaleAndColors.Value.Where(kvp => axis.Scale.IndexedDock[kvp.Key] == dock).Select(pair => new NamedCategoryKey(pair.Key, pair.Value));
				namedCategoryKeys = SearchableCollection.FindAll(searchString, namesOfRelevantKeys).ToArray();
			});

			return namedCategoryKeys;
		}

		private ScaleIdentifier[] GetScalePositionsDual(int startIndex, int count, string searchString) {
			var colors = ScaleAxisConfigurations[0].ColorComputerResult;
			var namedCategoryKeys = GetNamedCategoryKeysDual(searchString);
			// Paging applies after the dock filter and the search, so indices refer to the
			// filtered list: with 12 matches, start 10 and count 5 give 2 identifiers.
			return colors?.Read((colorAxis, axis) => namedCategoryKeys.Skip(startIndex).Take(count).Select(named => new ScaleIdentifier(named.CategoryKey.ToString(), named.Name, ColorTranslator.ToHtml(colorAxis.Coloring.GetColorForCategory(named.CategoryKey)))).ToArray());
		}

		private ScaleIdentifier[] GetScalePositionsMultiColor(int startIndex, int count, string searchString) {
			var scalesWithCorrectDock = GetNamedCategoryKeysMultiColor(searchString);
			if (scalesWithCorrectDock == null) {
				return null;
			}
			var colors = ScaleAxisConfigurations[0].ColorComputerResult;
			// The search matched on the scales-result names, but the displayed name is formatted
			// again by the colour axis.
			return colors?.Read((colorAxis, axis) => scalesWithCorrectDock.Skip(startIndex).Take(count).Select(namedCategoryKey => new ScaleIdentifier(namedCategoryKey.CategoryKey.ToString(), colorAxis.FormatCategoryKey(namedCategoryKey.CategoryKey), ColorTranslator.ToHtml(colorAxis.Coloring.GetColorForCategory(namedCategoryKey.CategoryKey)))).ToArray());
		}
	}
}
