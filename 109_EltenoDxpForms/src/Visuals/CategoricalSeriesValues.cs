/*
 * Serves the rows of series categories to a streaming list view and applies series type and color
 * edits to the enclosing combination chart. Reads go through the snapshot's Read callback, which
 * supplies a categorical color rule: the rule's ancestor ColorAxis maps row indexes to category
 * keys and formats them, and the rule itself maps a key to its color. Writes go through the live
 * node's ancestor CombinationChart inside one ExecuteTransaction call. A null selection list
 * stands for all categories.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// Handles the values for the series categories
/// </summary>
[DoNotUseOutsideAssembly]
internal sealed class CategoricalSeriesValues : CategoricalValues<CategoryKey, SeriesAttributes>
{
	/// <summary>
	/// Owned by this object and disposed with it; its Value is what Count reports, and that value
	/// may be null.
	/// </summary>
	private readonly StreamingSnapshotResult<CategoricalColorRule, int?> streamingSnapshotResult;

	public CategoricalSeriesValues(StreamingSnapshotResult<CategoricalColorRule, int?> streamingSnapshotResult)
	{
		this.streamingSnapshotResult = streamingSnapshotResult;
	}

	/// <inheritdoc />
	public override int? Count => streamingSnapshotResult.Value;

	/// <inheritdoc />
	public override void Dispose()
	{
		streamingSnapshotResult.Dispose();
	}

	/// <summary>
	/// With a null list, clears every indexed entry and sets only the root value instead of writing
	/// each key; otherwise each listed key gets its own entry.
	/// </summary>
	public void SetSeriesTypeForSelectedCategories(IList<CategoryKey> selectedCategoryKeys, CombinationChartSeriesType seriesType)
	{
		var plot = streamingSnapshotResult.LiveNode.Context.GetAncestor<CombinationChart>();

		plot.Transactions.ExecuteTransaction(() =>
		{
			if (selectedCategoryKeys == null)
			{
				plot.IndexedSeriesType.Clear();
				plot.IndexedSeriesType.RootValue = seriesType;
			}
			else
			{
				foreach (var key in selectedCategoryKeys)
				{
					plot.IndexedSeriesType[key] = seriesType;
				}
			}
		});
	}

	/// <summary>
	/// A null list is first filled with every key of the color axis, read through the snapshot
	/// before the transaction starts, so each category is then colored one key at a time through
	/// SetSeriesColor.
	/// </summary>
	public void SetSeriesColorForSelectedCategories(ChunkedList<CategoryKey> selectedCategoryKeys, Color color)
	{
		if (selectedCategoryKeys == null)
		{
			selectedCategoryKeys = new();

			streamingSnapshotResult.Read(rule => AddAllCategoryKeys(rule, selectedCategoryKeys));
		}

		var plot = streamingSnapshotResult.LiveNode.Context.GetAncestor<CombinationChart>();

		plot.Transactions.ExecuteTransaction(() =>
		{
			foreach (var key in selectedCategoryKeys)
			{
				plot.SetSeriesColor(key, color);
			}
		});
	}

	/// <summary>
	/// Appends the color axis keys to the given list; both callers pass a new empty list, so it
	/// ends up holding exactly those keys.
	/// </summary>
	private static void AddAllCategoryKeys(CategoricalColorRule rule, ChunkedList<CategoryKey> categoryKeys)
	{
		var colorAxis = rule.Context.GetAncestor<ColorAxis>();

		categoryKeys.AddRange(colorAxis.GetCategoryKeys());
	}

	public override CategoryKey GetEntry(int rowIndex)
	{
		// Stays CategoryKey.Empty unless the Read callback assigns it.
		var categoryKey = CategoryKey.Empty;

		streamingSnapshotResult.Read(rule =>
		{
			var colorAxis = rule.Context.GetAncestor<ColorAxis>();
			categoryKey = colorAxis.GetCategoryKeyForRowIndex(rowIndex);
		});

		return categoryKey;
	}

	public override KeyValuePair<string, SeriesAttributes> GetDisplayEntry(int rowIndex)
	{
		string formattedCategoryKey = null;
		SeriesAttributes seriesAttributes = null;

		streamingSnapshotResult.Read(rule =>
		{
			var colorAxis = rule.Context.GetAncestor<ColorAxis>();
			var categoryKey = colorAxis.GetCategoryKeyForRowIndex(rowIndex);

			// The Empty key gets no formatted text, so the Key of the result stays null, but its
			// series type and color are still looked up.
			if (ReferenceEquals(categoryKey, CategoryKey.Empty) == false)
			{
				formattedCategoryKey = colorAxis.FormatCategoryKey(categoryKey);
			}

			var combinationChartSeriesType = rule.Context.GetAncestor<CombinationChart>().IndexedSeriesType[categoryKey];
			var colorOfSeries = rule[categoryKey];

			seriesAttributes = new SeriesAttributes(combinationChartSeriesType, colorOfSeries);
		});

		return new(formattedCategoryKey, seriesAttributes);
	}

	/// <summary>
	/// Returns the shared color when every selected category has the same one, and null otherwise;
	/// for colors red, red, blue the loop sets null at the third key and stops. An empty list also
	/// returns null. A null list is replaced inside the Read callback by all axis keys.
	/// </summary>
	public Color? GetColorForSelectedCategories(ChunkedList<CategoryKey> selectedCategories)
	{
		Color? color = null;

		streamingSnapshotResult.Read(rule =>
		{
			if (selectedCategories == null)
			{
				selectedCategories = new();

				AddAllCategoryKeys(rule, selectedCategories);
			}

			foreach (var key in selectedCategories)
			{
				if (color == null)
				{
					color = rule[key];
				}
				else
				{
					var currentColor = rule[key];
					if (color != currentColor)
					{
						color = null;
						break;
					}
				}
			}
		});

		return color;
	}

	/// <summary>
	/// Returns the common series type, or null when the selection is mixed; for types A, A, B the
	/// third key resets it to null. With a null list, the root value is used only when
	/// ContainsSameValue reports that all entries agree.
	/// </summary>
	public CombinationChartSeriesType? GetSeriesTypeForSelectedCategories(ChunkedList<CategoryKey> selectedCategories)
	{
		CombinationChartSeriesType? seriesType = null;

		streamingSnapshotResult.Read(rule =>
		{
			var plot = rule.Context.GetAncestor<CombinationChart>();

			if (selectedCategories == null)
			{
				if (plot.IndexedSeriesType.ContainsSameValue())
				{
					seriesType = plot.IndexedSeriesType.RootValue;
				}
			}
			else
			{
				foreach (var key in selectedCategories)
				{
					if (seriesType == null)
					{
						seriesType = plot.IndexedSeriesType[key];
					}
					else
					{
						if (seriesType != plot.IndexedSeriesType[key])
						{
							seriesType = null;
							break;
						}
					}
				}
			}
		});

		return seriesType;
	}
}
