/*
 * Provides the web view control for the visualization properties panel, whose width is kept in
 * user preferences. GetProposedWidth returns the saved width only in author mode with the panel
 * set to visible, and returns 0 otherwise. GetPreferredInnerSize forces that width onto any
 * proposed size while keeping the proposed height. SetWidth, which RootWebControl's splitter
 * callback calls, writes the width to preferences and saves it.
 */
using System.Drawing;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Web.Forms.Visuals.Configuration;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms
{
	internal sealed class VisualizationPropertiesPanelWebControl : WebViewControl<Document, VisualizationPropertiesPanelWebView>
	{
		private readonly Document document;

		private readonly VisualizationPropertiesPanelPreferences preferences;

		private readonly IWebAnalysis webAnalysis;

		public VisualizationPropertiesPanelWebControl(Document document, IWebAnalysis webAnalysis) : base(document)
		{
			this.document = document;
			this.webAnalysis = webAnalysis;
			// The preference object is looked up once, in the constructor, and the constructor
			// requires a PreferenceManager service to be present.
			this.preferences = webAnalysis.RequireService<PreferenceManager>().GetPreference<VisualizationPropertiesPanelPreferences>();
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			var proposedWidth = GetProposedWidth();
			var size = proposedInnerSize;
			size.Width = proposedWidth;
			return size;
		}

		internal int GetProposedWidth()
		{
			return webAnalysis.IsInAuthorMode && preferences.IsVisible ? preferences.Width : 0;
		}

		internal void SetWidth(int width)
		{
			preferences.Width = width;
			preferences.Save();
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			// The box uses dialog containment and the document's style sheet, and it is tagged
			// with the "highlight-root" class.
			var box = (Box) new WebControlBox(ContainmentModel.Dialog, document.StyleManager.StyleSheet);
			box.AddClass("highlight-root");
			return box;
		}

		protected override bool HideOverflow => false;

	}
}
