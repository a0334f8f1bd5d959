/*
 * Builds the web control for a portfolio list panel. It puts a header labelled with the list panel
 * display name along the top and lets the list panel view fill the remaining space. Its layout box
 * is a re-rooted copy of the parent box that uses the light theme, wrapped as a panel-contained
 * web control box.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Forms.Visuals;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Web.Forms.Application {
	[DoNotUseOutsideAssembly]
	internal sealed class ListPanelWebControl : PanelWebControl {

		private readonly PortfolioPanel listPanel;
		public ListPanelWebControl(PortfolioPanel listPanel) : base(listPanel) {
			this.listPanel = listPanel;
		}

		internal override void AttachChildren() {
			// The base children are attached before the header and the list view are added with
			// their docking.
			base.AttachChildren();
			AddControl<Header>(new Header(listPanel), Forms.DockStyle.Top);
			AddControl<ListPanelWebViewControl>(new ListPanelWebViewControl(listPanel), Forms.DockStyle.Fill);
		}

		protected override Box CreateBoxCore(Box parentBox) {
			// Re-rooting on the light theme gives this panel its own light styling, whatever theme
			// the parent box uses.
			Box reRootedBox = Box.CreateReRootedBoxUsingLightTheme(parentBox);
			return new WebControlBox(ContainmentModel.Panel, this, reRootedBox, null, null, null);
		}
		
		private class Header : PanelHeaderWebControl {
			public Header(Dxp.Application.Panel panel) : base(panel, WebControlResources.ListPanelDisplayName) {
			}
		}
	}
}
