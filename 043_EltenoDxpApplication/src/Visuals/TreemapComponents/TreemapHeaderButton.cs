/*
 * A clickable header button bound to one treemap header label. On hover it repaints the header
 * background for its layout node and redraws the whole composite header with its own label
 * underlined. On click it sets the treemap's hierarchy zoom path from the zoom level stored in
 * that label's tag.
 */
using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	[DoNotUseOutsideAssembly]
	internal class TreemapHeaderButton : Plot2dButton
	{
		#region Private members

		private DocumentNodeHandle<Treemap> treemapHandle;
		private TreemapLayout layout;
		private TreemapNode node;
		private TreemapCompositeHeaderLabel compositeHeaderLabel;
		private TreemapHeaderLabel selectedLabel;

		#endregion

		#region Constructor

		/// <summary>
		/// selectedLabel is dereferenced in the base constructor call, so it must not be null; the
		/// hit area is the label's bounds at construction time, and the key is a hex hash of the
		/// label text and tooltip.
		/// </summary>
		public TreemapHeaderButton(Treemap treeMap, TreemapLayout layout, TreemapCompositeHeaderLabel compositeHeaderLabel, TreemapHeaderLabel selectedLabel, TreemapNode layoutNode, string toolTip)
			: base(new RenderedLabel(selectedLabel.Bounds, toolTip, toolTip, HashValueBuilder.CreateHashValueForDataValues(selectedLabel.Text, toolTip).AsHexString()))
		{
			this.treemapHandle = new DocumentNodeHandle<Treemap>(treeMap);
			this.layout = layout;
			this.compositeHeaderLabel = compositeHeaderLabel;
			this.selectedLabel = selectedLabel;
			this.node = layoutNode;
		}

		#endregion

		#region Properties

		public TreemapNode Node
		{
			get
			{
				return node;
			}
		}

		public TreemapHeaderLabel Label
		{
			get
			{
				return selectedLabel;
			}
		}

		#endregion

		#region Public methods

		public override void RenderHighlight(Plot2dViewContext viewContext, RenderContext renderContext)
		{
			base.RenderHighlight(viewContext, renderContext);

			// After the base highlight, stops when the handle no longer yields a treemap, so no
			// header is repainted for it.
			if (treemapHandle.Node == null)
				return;

			// Background
			layout.DrawHeaderBackground(renderContext, node.NodeIndex);

			// The label with a new text rendering method
			compositeHeaderLabel.Render(renderContext, selectedLabel);
		}

		public override bool CanRenderHighlight
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Protected methods

		protected override void OnClick(EventArgs e)
		{
			var treemap = treemapHandle.LiveNode;
			if (treemap == null)
				return;
			// Change the zoom level
			CategoryKey zoomPath = ((TreemapZoomLevel)selectedLabel.Tag).Path;
			treemap.HierarchyAxis.ZoomPath = zoomPath;
		}
		#endregion
	}
}
