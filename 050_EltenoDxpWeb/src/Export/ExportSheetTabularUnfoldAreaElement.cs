/*
 * Exports a tabular visualization that sits inside a page's visualization area. It builds the
 * whole area view for the page, then finds the tabular view whose model id matches the stored node
 * id. That view is given the viewport size, scroll position and header-repeat flags. The area
 * view, not the tabular view, is returned. FindTabularWebView is also used by the single-visual
 * variant.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Export;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Visualization area element used by Tabular Unfold export.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportSheetTabularUnfoldAreaElement : ExportSheetVisualizationElement<Page>
	{
		readonly PixelPoint scrollPosition;
		readonly System.Drawing.Size viewportSize;
		readonly System.Guid visualizationNodeId;


		public ExportSheetTabularUnfoldAreaElement(Snapshot<Page> splitterLayout, Guid visualizationNodeId, Box box,
			System.Drawing.Size viewportSize, PixelPoint scrollPosition, ExportSettings settings)
			: base(splitterLayout, box, settings)
		{
			this.viewportSize = viewportSize;
			this.scrollPosition = scrollPosition;
			this.visualizationNodeId = visualizationNodeId;
		}


		protected override IWebView CreateSheetContentView(Page splitterLayout)
		{
			// Details-on-demand exports read their unfold settings from the details-on-demand
			// settings. Every other export kind uses the active-visualization settings.
			UnfoldSettings settings = this.Settings.Exported == ExportSettings.WhatToExport.DetailsOnDemand
				? this.Settings.DetailsOnDemandSettings.UnfoldSettings
				: this.Settings.ActiveVisualizationSettings.UnfoldSettings;

			var visualizationAreaView = ExportSheetVisualizationAreaElementView.Create(
				splitterLayout, Box, Settings);

			var view = FindTabularWebView(visualizationAreaView, this.visualizationNodeId);
			view.ExportSettings = new TabularWebViewExportSettings(viewportSize, scrollPosition, settings.RepeatColumnHeaders, settings.RepeatRowHeaders);
			return visualizationAreaView;
		}


		internal static ITabularExportView FindTabularWebView(INestingWebView nestingView, Guid visualizationNodeId)
		{
			ITabularExportView tabularWebView = null;
			// Every descendant is visited. A view that matches the id but is not tabular is
			// skipped, and if several views match, the last one visited is kept.
			nestingView.ForEachDescendant(view =>
			{
				var documentNodeWebView = view as IDocumentNodeWebView;
				if (documentNodeWebView != null && documentNodeWebView.ModelId == visualizationNodeId)
				{
					var export = documentNodeWebView as ITabularExportView;
					if (export != null)
					{
						tabularWebView = export;
					}
				}
			});

			// A missing match throws instead of returning null, so callers can set ExportSettings
			// on the result directly.
			if (tabularWebView == null)
			{
				throw ExceptionHelper.InvalidOperation("No ITabularExportView found.");
			}
			return tabularWebView;
		}
	}
}
