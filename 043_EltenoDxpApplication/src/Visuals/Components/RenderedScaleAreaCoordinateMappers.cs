using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// The mappers that a rendered scale area was drawn with, kept so that a pick in the area can
	/// be turned back into a value of the scale.
	/// </summary>
	internal sealed class RenderedScaleAreaCoordinateMappers
	{
		public RenderedScaleAreaCoordinateMappers(DeviceMapper deviceMapper, ContinuousRowMapper rowMapper, CategoryKey categoryKey)
		{
			this.DeviceMapper = deviceMapper;
			this.RowMapper = rowMapper;
			this.CategoryKey = categoryKey;
		}

		/// <summary>
		/// Gets the mapper between scale values and device positions.
		/// </summary>
		public DeviceMapper DeviceMapper { get; }

		/// <summary>
		/// Gets the mapper between rows and scale values.
		/// </summary>
		public ContinuousRowMapper RowMapper { get; }

		/// <summary>
		/// Gets the key of the scale (its dock or color category) the area shows.
		/// </summary>
		public CategoryKey CategoryKey { get; }
	}
}
