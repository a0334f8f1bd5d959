/*
 * Serves the rows of shape categories to a single-select list view and writes a marker shape for a
 * category. Reads go through the snapshot's Read callback, which hands over a ShapeAxis that maps
 * row indexes to keys, keys to indexes and keys to shapes. Writes go straight to the live node's
 * ShapeMap. The snapshot is owned here and disposed with this object.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// Handles the values for the shape categories
/// </summary>
[DoNotUseOutsideAssembly]
internal sealed class CategoricalShapeValues : SingeSelectCategoricalValues<MarkerShape>
{
	private readonly StreamingSnapshotResult<ShapeAxis, int?> streamingSnapshotResult;

	public CategoricalShapeValues(StreamingSnapshotResult<ShapeAxis, int?> streamingSnapshotResult)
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

	/// <inheritdoc />
	public override int GetIndexOfCategoryKey(CategoryKey categoryKey)
	{
		// Stays -1 when the key is null, since Read is then skipped, and also when the callback
		// does not assign it.
		var rowIndex = -1;

		if (categoryKey != null)
		{
			streamingSnapshotResult.Read(shapeAxis =>
			{
				rowIndex = shapeAxis.GetIndexOfCategoryKey(categoryKey);
			});
		}

		return rowIndex;
	}

	/// <inheritdoc />
	public override void SetAttribute(CategoryKey categoryKey, MarkerShape shape)
	{
		// Writes through LiveNode directly, not inside a Read callback.
		streamingSnapshotResult.LiveNode.ShapeMap[categoryKey] = shape;
	}

	/// <inheritdoc />
	public override CategoryKey GetEntry(int rowIndex)
	{
		// Starts at null, unlike the series values, which start at CategoryKey.Empty.
		CategoryKey categoryKey = null;

		streamingSnapshotResult.Read(shapeAxis =>
		{
			categoryKey = shapeAxis.GetCategoryKeyForRowIndex(rowIndex);
		});

		return categoryKey;
	}

	/// <inheritdoc />
	public override KeyValuePair<string, MarkerShape> GetDisplayEntry(int rowIndex)
	{
		string formattedCategoryKey = null;
		MarkerShape shape = null;

		streamingSnapshotResult.Read(shapeAxis =>
		{
			var categoryKey = shapeAxis.GetCategoryKeyForRowIndex(rowIndex);

			// For the Empty key both the formatted text and the shape stay null.
			if (ReferenceEquals(categoryKey, CategoryKey.Empty) == false)
			{
				shape = shapeAxis.ShapeMap[categoryKey];
				formattedCategoryKey = shapeAxis.FormatCategoryKey(categoryKey);
			}
		});

		return new KeyValuePair<string, MarkerShape>(formattedCategoryKey, shape);
	}
}
