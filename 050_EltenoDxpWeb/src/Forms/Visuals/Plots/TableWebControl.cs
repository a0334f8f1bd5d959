/*
 * Hosts a table plot in the web form. The constructor creates one `TablePlotWebViewControl`, and
 * `AttachChildren` docks it to fill the plot area. The base class reaches that control, its view
 * and its view id through the overrides here. The properties control depends on `IsProfessional`.
 * The context menu returns the base items first and then, for a click on a cell, appends the
 * licensed tools that can act on that cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Tools;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Web.Utilities;

	[DoNotUseOutsideAssembly]
	internal sealed class TableWebControl : ExportableTabularPlotWebControl<TablePlot>
	{
		private readonly TablePlot plot;
		private readonly TablePlotWebViewControl webViewControl;

		public TableWebControl(TablePlot plot) : base(plot)
		{
			this.plot = plot;
			// Created once per control, so the docked control, its view and the reported view id
			// all belong to the same instance.
			webViewControl = new TablePlotWebViewControl(this.plot);
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddPlotControl(this.webViewControl, DockStyle.Fill);
		}

		/// <summary>
		/// Subclasses must implement this method to construct the control used for properties.
		/// </summary>
		/// <returns>The <see cref="VisualPropertiesWebControl{TVisual}"/> control.</returns>
		protected override VisualPropertiesWebControl<TablePlot> CreatePropertiesControl()
		{
			if (this.IsProfessional)
			{
				// Professional mode gets the generic simple properties button instead of the
				// table-specific one.
				return new VisualContentSimplePropertiesButton<TablePlot>(this.VisualContent, this.GetPlotWebViewId());
			}
			
			return new TablePlotPropertiesButton(this.VisualContent, this.GetPlotWebViewId());
		}

		/// <summary>
		/// Subclasses must implement this method to provide the html web view control.
		/// </summary>
		/// <returns>The web view control.</returns>
		protected override WebControlBase GetPlotWebViewControl()
		{
			return this.webViewControl;
		}

		protected override TabularWebView<TablePlot> GetWebView()
		{
			return this.webViewControl.View;
		}

		protected override IEnumerable<DropDownMenuItem> GenerateContextMenuItems(Point point)
		{
			foreach (DropDownMenuItem item in base.GenerateContextMenuItems(point))
			{
				yield return item;
			}

			// `Point.IsEmpty` is also true for a click at exactly (0,0), so such a point yields
			// only the base items.
			if (point.IsEmpty)
			{
				yield break;
			}
				
			var registry = this.GetService<ToolRegistry>();
			var licenseManager = this.GetService<LicenseManager>();
			var toolHandler = this.GetService<IToolHandler>();

			// Looks the cell up again on every call and returns null when no cell lies under the
			// point. The result is a context pairing the plot with that cell's column and value.
			object GetContext()
			{
				TableCell cell = this.GetCellAtPoint(point);

				if (cell == null)
				{
					return null;
				}

				return new TablePlotCellContext(this.plot, cell.TableColumn, cell.DataValue);
			}
			
			// Keeps tools licensed for the cell context in the two categories that support
			// prompting and report themselves visible. `GetContext` runs once per candidate tool
			// during filtering.
			var cellTools = registry.GetLicensedTools(licenseManager, typeof(TablePlotCellContext), MenuCategory.Default, MenuCategory.EngineeringInternal)
				.Where(t => t.SupportsPrompting)
				.Where(t => t.InternalIsVisible(GetContext()));
			
			foreach (Tool t in cellTools)
			{
				// Passes `GetContext` as a delegate, not a built context, so the item can build
				// the context itself.
				DropDownMenuItem item = new ToolDropDownMenuItem(t, toolHandler, GetContext);
				yield return item;
			}
		}

		protected override Guid GetPlotWebViewId()
		{
			return this.webViewControl.View.Id;
		}
	}
}
