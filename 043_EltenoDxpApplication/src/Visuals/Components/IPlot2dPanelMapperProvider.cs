using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Used by a plot 2D area that renders a panel and needs panel mappers.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPlot2dPanelMapperProvider
	{
		/// <summary>
		/// Draws gridlines using the device mapper produced by CreateDeviceMapper.
		/// </summary>
		void RenderGridlines(RenderContext ctx, DeviceMapper deviceMapper, DrawArea drawArea, Plot2dViewContext viewContext);

		/// <summary>
		/// Returns the <see cref="INumericRowMapper"/> for the IPlot2dPanelMapperProvider.
		/// </summary>
		INumericRowMapper RowMapper { get; }

		/// <summary>
		/// Creates a mapper from data values onto the given device range.
		/// </summary>
		DeviceMapper CreateDeviceMapper(RenderContext ctx, RangeF deviceRange);
	}
}
