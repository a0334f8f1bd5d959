/*
 * Builds the two axis trays a line connection legend item needs, one for the connect-by axis and
 * one for the order-by axis, each with a localized title.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	using Elteno.Dxp.Application.Layout;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;

	[DoNotUseOutsideAssembly]
	class LegendLineConnectionItemPart : LegendItemPart<LegendLineConnectionItem>
	{
		public LegendLineConnectionItemPart(LegendLineConnectionItem item, SequenceContainerBox box, Orientation legendOrientation)
			: base(item, box, legendOrientation, false, true)
		{
		}

		protected override void PopulateCore(JsonBundle bundle)
		{
			// Both trays are added as children of this part's box, and CreateAxisTraySettings
			// throws if either axis has no registered web view.
			var connectAxisTray = this.CreateAxisTraySettings(this.Item.LineConnection.ConnectionAxis);
			connectAxisTray["title"] = Elteno.Dxp.Application.Properties.Resources.LegendLineConnectionConnectByTitle;
			var titleBox = new Box(ContainmentModel.Title, this.Box, null);
			// The same title box is serialized for both trays, so they share one title style.
			connectAxisTray["titleBox"] = titleBox.ToBundle(true);

			var orderAxisTray = this.CreateAxisTraySettings(this.Item.LineConnection.OrderAxis);
			orderAxisTray["title"] = Elteno.Dxp.Application.Properties.Resources.LegendLineConnectionOrderByTitle;
			orderAxisTray["titleBox"] = titleBox.ToBundle(true);

			// The client receives the trays in a fixed order: the connect-by tray first, then the
			// order-by tray.
			bundle["AxisTrays"] = new[] { connectAxisTray, orderAxisTray };
		}
	}
}
