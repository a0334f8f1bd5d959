using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Remembers the areas and labels that a scale area drew in its last render, so that a pick
	/// can find the label or the scale under the pointer.
	/// </summary>
	internal sealed class RenderedScaleAreas
	{
		private readonly List<RenderedArea> areas = new List<RenderedArea>();

		/// <summary>
		/// Gets the labels drawn, in drawing order.
		/// </summary>
		public List<RenderedLabel> RenderedLabels { get; } = new List<RenderedLabel>();

		/// <summary>
		/// Records an area drawn for the scale of <paramref name="categoryKey"/>; the mappers are
		/// null where nothing was mapped in it.
		/// </summary>
		public void AddRenderedArea(RectangleF bounds, RenderedScaleAreaCoordinateMappers mappers, CategoryKey categoryKey)
		{
			this.areas.Add(new RenderedArea(bounds, mappers, categoryKey));
		}

		/// <summary>
		/// Picks at the position of <paramref name="pickInfo"/>: within a recorded area the picked
		/// value is given from its mappers, and the result is the label under the position (the
		/// last drawn where labels overlap) or else the scale itself with no label.
		/// </summary>
		public void Pick(Plot2dLayout layout, Plot2dPickInfo pickInfo, ScaleAreaBase scaleArea)
		{
			PointF position = pickInfo.Position;
			foreach (RenderedArea area in this.areas)
			{
				if (!area.Bounds.Contains(position))
				{
					continue;
				}

				if (area.Mappers != null && area.Mappers.DeviceMapper != null)
				{
					float devicePosition = layout.IsTransposed ? position.X : position.Y;
					pickInfo.YCoordinateDetails = Plot2dPickInfo.CoordinateDetails.Create(area.Mappers.DeviceMapper, area.Mappers.RowMapper, devicePosition, area.Mappers.CategoryKey);
				}

				RenderedLabel pickedLabel = null;
				foreach (RenderedLabel label in this.RenderedLabels)
				{
					if (label.Bounds.Contains(position))
					{
						pickedLabel = label;
					}
				}

				pickInfo.SetResult(pickedLabel, scaleArea.Scale);
				pickInfo.ScaleAreaBase = scaleArea;
				return;
			}
		}

		private sealed class RenderedArea
		{
			public RenderedArea(RectangleF bounds, RenderedScaleAreaCoordinateMappers mappers, CategoryKey categoryKey)
			{
				this.Bounds = bounds;
				this.Mappers = mappers;
				this.CategoryKey = categoryKey;
			}

			public RectangleF Bounds { get; }

			public RenderedScaleAreaCoordinateMappers Mappers { get; }

			public CategoryKey CategoryKey { get; }
		}
	}
}
