/*
 * Serializes an axis-based legend item for the client. It fills the shared sub-item section, with
 * an axis tray for each sub-item group, and sets an image-visibility flag. It can also add a
 * standalone axis selector tray.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	using System;

	using Elteno.Dxp.Application.Layout;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Framework.DocumentModel;

	/// <summary>
	/// Client rendered axis item.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class LegendAxisItemPart : LegendItemPart<LegendAxisItem>
	{
		public LegendAxisItemPart(LegendAxisItem item, SequenceContainerBox box, Orientation legendOrientation, bool renderImage)
			: base(item, box, legendOrientation, renderImage, true)
		{
		}

		public override bool HasContent
		{
			get
			{
				// Author mode makes the part report content even for an empty item, which keeps
				// ImageHidden false.
				return this.IsInAuthorMode() || base.HasContent;
			}
		}

		protected override void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
		{
			// This work lives only in the view-context overload, so a Populate call without a view
			// context adds none of it.
			this.PopulateClientRenderedItem(bundle, categoryKeyMapper, this.CreateAxisTrayForSubItemGroup, viewContext);

			if (this.RenderImage)
			{
				bundle["ImageHidden"] = !this.HasContent;
			}

			// The selector tray appears only in non-horizontal legends; CreateAxisTraySettings
			// throws if no web view is registered for the axis.
			if (this.Item.HasAxisSelector && this.Item.ShowAxisSelector && this.LegendOrientation != Orientation.Horizontal)
			{
				var axisTraySettings = this.CreateAxisTraySettings((DocumentNode)this.Item.Axis);
				bundle["AxisTrays"] = new[] { axisTraySettings };
			}
		}
	}
}
