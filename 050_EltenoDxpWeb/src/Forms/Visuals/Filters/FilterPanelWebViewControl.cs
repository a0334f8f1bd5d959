/*
 * Builds the web control for the filter panel: the panel view plus two script-node children, a
 * filter overview and a filter popout, placed in a page, panel-area, panel box chain. The overview
 * is created with the popout's id so it can address it, and the panel view is given the overview's
 * id. The panel view's VisibilityChanged event shows or hides the overview. The overview's
 * expanded state is read from the user's filter panel preferences and saved back there.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using System;

namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class FilterPanelWebViewControl : WebViewControl<Document, FilterPanelWebView>
	{
		FilterPanelFilterOverviewWebControl filterOverviewControl;

		public FilterPanelWebViewControl(Document document, bool isInAuthorMode)
			: base(document)
		{
			View.IsInAuthorMode = isInAuthorMode;
		}

		protected override bool IsScriptNode { get { return true; } }

		internal override void AttachChildren()
		{
			base.AttachChildren();

			// The popout is built first because the overview's constructor needs the popout's
			// WebViewId.
			var filterPopoutWebViewControl = new FilterPopoutWebViewControl(View.Model, View.IsInAuthorMode);
			filterOverviewControl = new FilterPanelFilterOverviewWebControl(View.Model, View.IsInAuthorMode, filterPopoutWebViewControl);
			View.FilterOverviewId = filterOverviewControl.WebViewId;

			AddControl(filterOverviewControl, DockStyle.None);
			AddControl(filterPopoutWebViewControl, DockStyle.None);
			// The handler is subscribed before IsVisible is checked, so a panel that is already
			// visible when the children attach still gets its overview shown.
			View.VisibilityChanged += HandleVisibilityChanged;
			if (View.IsVisible)
			{
				filterOverviewControl.View.Show();
			}
		}

		void HandleVisibilityChanged(object sender, bool visible)
		{
			if (visible)
			{
				filterOverviewControl.View.Show();
				return;
			}
			filterOverviewControl.View.Hide();
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			// The boxes nest Page, then PanelArea, then Panel. Only the innermost box refers to
			// this control.
			var pageBox = new Box(ContainmentModel.Page, parentBox, null);
			var panelAreaBox = new Box(ContainmentModel.PanelArea, pageBox, null);
			return new WebControlBox(ContainmentModel.Panel, this, panelAreaBox, null, null, null);
		}

		/// <summary>
		/// The overview child is bound to the filter panel preferences and to the popout's view id.
		/// </summary>
		class FilterPanelFilterOverviewWebControl : WebViewControl<Document, FilterOverviewWebView>
		{

			public FilterPanelFilterOverviewWebControl(Document model, bool isInAuthorMode, FilterPopoutWebViewControl filterPopoutWebViewControl)
				: base(model)
			{
				// Preferences come from the document context's PreferenceManager service.
				var service = ((DocumentNode)model).Context.GetService<PreferenceManager>();
				var filterPanelPreferences = service.GetPreference<FilterPanelPreferences>();

				// The getter reads FilterOverviewExpanded on each call. The setter writes the new
				// value and calls Save on every change.
				View.Initialize(isInAuthorMode, () => filterPanelPreferences.FilterOverviewExpanded, value =>
				{
					filterPanelPreferences.FilterOverviewExpanded = value;
					filterPanelPreferences.Save();
				}, filterPopoutWebViewControl.WebViewId);
			}

			internal Guid WebViewId => View.Id;

			protected override bool IsScriptNode { get { return true; } }
		}
	}
}
