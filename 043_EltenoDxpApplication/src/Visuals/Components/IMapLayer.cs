using System.Drawing;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Represents a map plot layer that works with a map.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface IMapLayer : ILayer
	{
		/// <summary>
		/// Initializes the map layer.
		/// </summary>
		/// <param name="viewContext"></param>
		void Init(Plot2dViewContext viewContext);

		/// <summary>
		/// Try to get the x and y input cursors for this layer based on the property of the layer
		/// </summary>
		/// <param name="cursorBuilder"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		bool TryGetInputCursors(Plot2dViewContext viewContext, DataRowCursorBuilder cursorBuilder, out ExpressionCursor<double> x, out ExpressionCursor<double> y);

		/// <summary>
		/// Try to compute the map layer location for the x and y value.
		/// </summary>
		/// <param name="bounds"></param>
		/// <param name="mapLayout"></param>
		/// <param name="viewContext"></param>
		/// <param name="keepPrecision"></param>
		/// <param name="xVal"></param>
		/// <param name="yVal"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		bool TryMapValues(RectangleF bounds, MapLayout mapLayout, Plot2dViewContext viewContext, bool keepPrecision, double xVal, double yVal, out float x, out float y);
	}
}
