/*
 * Drives the horizontal variant of the legend web view. The constructor fixes the orientation, and
 * the two trigger overrides add the visualization's HorizontalLegend properties to the base render
 * and invalidate triggers. InvokeModifyImpl handles two client commands, docking and alignment,
 * and passes every other command to the base. GetRowHeight measures one legend row by building a
 * temporary chain of nested style boxes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	internal sealed class HorizontalLegendWebView : LegendWebView
	{
		public HorizontalLegendWebView(Legend legend) : base(legend)
		{
			// The orientation is assigned before InitializeTriggers runs, so the base trigger
			// setup already sees a horizontal legend.
			this.LegendOrientation = Orientation.Horizontal;

			this.InitializeTriggers();
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override Trigger GetRenderTrigger()
		{
			// GetAncestor's result is used without a null check, so the legend must sit inside a
			// Visualization when triggers are built.
			Visualization visualization = this.Model.Context.GetAncestor<Visualization>();

			// Re-renders when the base conditions fire or when ContentAlignment or RowCount
			// changes; a Dock change alone does not re-render.
			var renderTrigger = Trigger.CreateCompositeTrigger(
				base.GetRenderTrigger(),
				Trigger.CreatePropertyTrigger(visualization.HorizontalLegend, HorizontalLegend.PropertyNames.ContentAlignment),
				Trigger.CreatePropertyTrigger(visualization.HorizontalLegend, HorizontalLegend.PropertyNames.RowCount)
				);

			return renderTrigger;
		}

		protected override Trigger GetInvalidateTrigger()
		{
			Visualization visualization = this.Model.Context.GetAncestor<Visualization>();

			// Dock is watched only here, next to the two properties that also re-render.
			var invalidateTrigger = Trigger.CreateCompositeTrigger(
				base.GetInvalidateTrigger(),
				Trigger.CreatePropertyTrigger(visualization.HorizontalLegend, HorizontalLegend.PropertyNames.Dock),
				Trigger.CreatePropertyTrigger(visualization.HorizontalLegend, HorizontalLegend.PropertyNames.ContentAlignment),
				Trigger.CreatePropertyTrigger(visualization.HorizontalLegend, HorizontalLegend.PropertyNames.RowCount)
				);

			return invalidateTrigger;
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
            // Method names are matched by ordinal comparison, so case matters; a name that matches
            // nothing falls through to the base.
            if ("HorizontalLegendToggleDock".Equals(method, StringComparison.Ordinal))
			{
				Visualization visualization = this.Model.GetAncestor<Visualization>();
				if (visualization != null)
				{
					// Any dock other than Top becomes Top, and Top becomes Bottom.
					var newDock = visualization.HorizontalLegend.Dock == HorizontalLegendDock.Top
						  ? HorizontalLegendDock.Bottom
						  : HorizontalLegendDock.Top;

					visualization.HorizontalLegend.Dock = newDock;

					// The logged text is read back after the assignment, so it reports the dock
					// actually stored.
					AnalysisApplication.LogAction(AnalysisAction.HorizontalLegendDock, true, visualization.HorizontalLegend.Dock == HorizontalLegendDock.Bottom ? "bottom" : "top");
				}

				// Returns even when there is no Visualization ancestor, so the command is dropped
				// rather than passed to the base.
				return;
			}

            if ("HorizontalLegendAlign".Equals(method, StringComparison.Ordinal))
			{
				Visualization visualization = this.Model.GetAncestor<Visualization>();
				if (visualization != null)
				{
					HorizontalAlignment alignment;
					// args must be exactly "Right", "Center" or "Left". Any other value, null
					// included, throws ArgumentException before ContentAlignment is touched. The
					// action is logged before the property is set.
					switch (args)
					{
						case "Right":
							alignment = HorizontalAlignment.Right;
							AnalysisApplication.LogAction(AnalysisAction.HorizontalLegendAlignment, true, "right");
							break;
						case "Center":
							alignment = HorizontalAlignment.Center;
							AnalysisApplication.LogAction(AnalysisAction.HorizontalLegendAlignment, true, "center");
							break;
						case "Left":
							alignment = HorizontalAlignment.Left;
							AnalysisApplication.LogAction(AnalysisAction.HorizontalLegendAlignment, true, "left");
							break;
						default:
							throw new ArgumentException("Alignment: " + args);
					}

					visualization.HorizontalLegend.ContentAlignment = alignment;
				}

				return;
			}

			base.InvokeModifyImpl(method, args);
		}

		public int RowHeight
		{
			// Measured against the current ContainerBox each time it is read.
			get { return GetRowHeight(base.ContainerBox); }
		}

		/// <summary>
		/// Nests LegendItem, SubItemSection, SubItemGroup, SubItem and TextBox boxes under
		/// legendBox so each box gets the styling for its depth. The boxes are used only for
		/// measuring.
		/// </summary>
		internal static int GetRowHeight(Box legendBox)
		{
			Box legendItemBox = new Box(Elteno.Dxp.Framework.Styles.ContainmentModel.LegendItem, legendBox, null);
			Box subItemSectionBox = new Box(Elteno.Dxp.Framework.Styles.ContainmentModel.SubItemSection, legendItemBox, null);
			Box subItemGroupBox = new Box(Elteno.Dxp.Framework.Styles.ContainmentModel.SubItemGroup, subItemSectionBox, null);
			Box subItemBox = new Box(Elteno.Dxp.Framework.Styles.ContainmentModel.SubItem, subItemGroupBox, null);
			Box textBox = new Box(Elteno.Dxp.Framework.Styles.ContainmentModel.TextBox, subItemBox, null);

			// For example, a text box outer height of 14, a sub-item outer height of 18 and a font
			// height of 12 give a row height of 44.
			int rowHeight = textBox.OuterSize.Height + subItemBox.OuterSize.Height + subItemBox.GetFontHeight();
			return rowHeight;
		}
	}
}
