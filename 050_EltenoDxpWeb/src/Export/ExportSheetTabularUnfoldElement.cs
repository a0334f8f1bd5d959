/*
 * Single-visual counterpart of the tabular unfold area element. It builds a single-visual view for
 * the snapshot's Visual and finds the tabular view with the stored node id through
 * ExportSheetTabularUnfoldAreaElement.FindTabularWebView. That view is given the viewport size,
 * scroll position and header-repeat flags before the outer view is returned.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Web.Export
{
	[DoNotUseOutsideAssembly]
	internal class ExportSheetTabularUnfoldElement : ExportSheetVisualizationElement<Visual>
	{
		private readonly System.Guid visualizationNodeId;
		private readonly System.Drawing.Size viewportSize;
		private readonly PixelPoint scrollPosition;


		public ExportSheetTabularUnfoldElement(Snapshot<Visual> snapshot, Guid visualizationNodeId, Box box, System.Drawing.Size viewportSize, PixelPoint scrollPosition, ExportSettings settings)
			: base(snapshot, box, settings)
		{
			this.visualizationNodeId = visualizationNodeId;
			this.viewportSize = viewportSize;
			this.scrollPosition = scrollPosition;
		}


		protected override IWebView CreateSheetContentView(Visual visual)
		{
			// Unfold settings come from the details-on-demand settings only for that export kind,
			// and from the active-visualization settings otherwise.
			UnfoldSettings settings = this.Settings.Exported == ExportSettings.WhatToExport.DetailsOnDemand
				? this.Settings.DetailsOnDemandSettings.UnfoldSettings
				: this.Settings.ActiveVisualizationSettings.UnfoldSettings;

			ExportSheetSingleVisualElementView view = ExportSheetSingleVisualElementView.Create(
				visual, Box, Settings, trellisPageIndex: -1);

			// This throws if no tabular view with the stored id exists under the newly built view.
			var export = ExportSheetTabularUnfoldAreaElement.FindTabularWebView(view, this.visualizationNodeId);
			export.ExportSettings = new Dxp.Application.WebView.Plots.TabularWebViewExportSettings(this.viewportSize, this.scrollPosition,
				settings.RepeatColumnHeaders, settings.RepeatRowHeaders);
			return view;
		}
	}
}
