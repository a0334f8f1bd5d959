using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend shape item for client rendering (custom protocol).
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(1, 1)]
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Already public in 7.0.")]
	public sealed class LegendMarkerShapeItem : LegendAxisItem, IClientRenderedLegendItem
	{
		#region Constructors

		internal LegendMarkerShapeItem(bool visible)
			: base(visible)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		public override string Title
		{
			get { return Resources.DisplayName_Shape; }
		}

		#endregion

		#region Serialization And Cloning

		private LegendMarkerShapeItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region IClientRenderedLegendItem Members

		IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper, bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
		{
			// When values are not rendered the item yields no group at all, so
			// CreateSubItemSection sees an empty sequence and returns null.
			if (!renderValues)
			{
				yield break;
			}

			ShapeAxis shapeAxis = (ShapeAxis)Axis;
			Visualization visualization = Context.GetAncestor<Visualization>();
			// Marked rows are only looked up when there is a shape axis and the plot view is a
			// hierarchical data view; otherwise null is passed on to the tag bundle.
			var markedRows = shapeAxis != null && visualization.PlotDataModel.View is DataView2WithHierarchies view
				? view.GetMarkedRows_DoNotUseForNewCode()
				: null;

			VerticalSequenceContainerBox subItemSectionContainerBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);
			var subsetInfo = GetInteractiveSubsetsAndSubsetLevel();
			// The visible shapes are capped at the legend's MaxValuesPerLegendItem, so the
			// sub-item count never exceeds that setting.
			IList<Box> subItems = LegendShapeUtilities.CreateShapeSubItems(subItemSectionContainerBox, this.MarkerShapeAxis.CreateShapeMapper().GetVisibleShapes(), visualization.Legend.MaxValuesPerLegendItem);

			foreach (Box item in subItems)
			{
				// Only sub-items carrying ShapeInfo data get a tag; any other boxes are added to
				// the container untagged.
				if (item.Data is Elteno.Dxp.Application.Visuals.ShapeInfo shapeInfo)
				{
					var json = CreateBaseTagJsonBundle(visualization, "Shape", shapeInfo.key, () => GetViewIndexSetForCategoryKey(shapeInfo.key, shapeAxis.Name, visualization, -1), () => GetSubsetNameForKey(shapeInfo.key, subsetInfo.Item2), subsetInfo.Item1, markedRows, categoryKeyMapper);

					// Since we use HTML to render the shapes we need to pass along some additional information inherited from the viewer - in this case shape types and the shape neutral color (are not part of the json).
					// value is neutralMarkerColor + '|' + shapeMarkerType + '|' + shapeMarkerUrl
					json["currentvalue"] = Localization.FormatInvariant("{0}|{1}|{2}", ColorPalette.NeutralMarkerColor.ToCssColor(), (int)shapeInfo.shape.MarkerType, LegendShapeUtilities.GetMarkerUrl(shapeInfo.shape.MarkerType));
					// Indicate that axis should get a role - that is, used for highlighting and exclusion.
					json["role"] = shapeInfo.key.IsEmpty ? "other" : null;
					// Without a key mapper, as in CreateSubItemSection, every entry gets the
					// identifier -1.
					json["identifier"] = categoryKeyMapper != null ? categoryKeyMapper(shapeInfo.key) : -1;
					// Missing values should not be excluded in this case, hence giving them "1" opacity. This is a potential concern in case of a LargeScatterPlot with a lot of missing values.
					json["overrideOpacity"] = 1d;
					item.Tag = json;
				}
			}

			subItemSectionContainerBox.AddChildren(subItems);

			// The group is yielded only when at least one sub-item was added, so an axis with no
			// visible shapes yields nothing.
			if (subItemSectionContainerBox.HasChildren)
			{
				yield return subItemSectionContainerBox;
			}
		}

		#endregion

		#region Private Properties

		private ShapeAxis MarkerShapeAxis
		{
			get { return (ShapeAxis)Axis; }
		}

		#endregion

		#region ILegendItem Members

		/// <summary>
		/// Gets a boolean value indicating whether the legend item can be positioned in both vertical parts of the legend.
		/// </summary>
		public override bool CanBeHorizontal
		{
			[ApiVersion("12.0.0")]
			get { return true; }
		}

		#endregion

		#region Public internal methods

		internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
		{
			return new LegendViewContext<RenderedLabel>(markerSizeState);
		}

		internal override Size OnGetPreferredSize(LegendViewContext viewContext, Elteno.Dxp.Drawing.SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			int height = 0;
			// Exported output draws the axis and title above the shapes, so their height is
			// reserved only for export.
			if (purpose == RenderPurpose.Export)
			{
				height += GetAxisAndTitleHeightForExports(graphics);
			}

			// The section is rebuilt for each measurement; a null section adds no height, giving
			// zero height on screen when there are no shapes.
			VerticalSequenceContainerBox subItemSectionContainerBox = CreateSubItemSection(itemBox);
			if (subItemSectionContainerBox != null)
			{
				height += subItemSectionContainerBox.GetPreferredOuterSize(proposedSize).Height;
			}

			return new Size(proposedSize.Width, height);
		}

		/// <summary>
		/// Create subsection box for the subitem group contained in a shape axis.
		/// </summary>
		/// <param name="itemBox">Item's own box</param>
		/// <returns>Subsection box for the shape subitem group. Null if no subitems.</returns>
		internal VerticalSequenceContainerBox CreateSubItemSection(Box itemBox)
		{
			VerticalSequenceContainerBox verticalSequenceContainerBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
			// Values and axis trays are always requested here, with no key mapper, tray factory or
			// view context.
			List<Box> subItemGroups = ((IClientRenderedLegendItem)this).GetSubItemGroups(verticalSequenceContainerBox, null, true, true, null, null).ToList();

			if (!subItemGroups.Any())
			{
				return null;
			}

			verticalSequenceContainerBox.AddChildren(subItemGroups);
			// Pseudo-classes are assigned only after all groups are attached, so the whole subtree
			// is covered.
			verticalSequenceContainerBox.AssignPseudoClassesInSubtree();

			return verticalSequenceContainerBox;
		}

		internal override void OnRender(LegendViewContext viewContext, Elteno.Dxp.Drawing.SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			if (purpose == RenderPurpose.Export)
			{
				// On export the axis is drawn first and the returned bounds are what remains below
				// it for the shapes.
				bounds = RenderAxis(graphics, bounds, itemBox);
			}

			VerticalSequenceContainerBox subItemSectionContainerBox = CreateSubItemSection(itemBox);
			if (subItemSectionContainerBox == null)
			{
				return;
			}

			LegendShapeUtilities.RenderSubItemSection(viewContext, graphics, bounds, subItemSectionContainerBox);
		}

		#endregion
	}
}
