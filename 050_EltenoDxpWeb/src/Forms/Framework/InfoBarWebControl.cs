/*
 * Builds the style box tree for a document's page navigation bar and sizes the bar from it. The
 * constructor keeps the document and passes the top-placement flag to the view. CreateBoxCore
 * nests a page navigation bar, a tab control and a tab group, then adds one page tab per page,
 * each holding a text box with the page title and a button box. GetPreferredInnerSize uses that
 * box tree's measurement when a box exists and never returns a height below 32.
 */
using System;
using System.Drawing;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.Framework
{
	/// <summary>
	/// A small bar showing the page navigation tabs of a document.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class InfoBarWebControl : WebViewControl<Document, InfoBarWebView>
	{
		/// <summary>
		/// Kept so CreateBoxCore can enumerate the document's pages when building tabs.
		/// </summary>
		private readonly Document model;
		
		public InfoBarWebControl(Document model, bool renderAtTop = false) : base(model)
		{
			this.model = model;
			View.RenderAtTop = renderAtTop;
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			Box box = Box;
			// The base result is used only when no box has been created yet; otherwise the box
			// measurement replaces it.
			Size preferredSize = base.GetPreferredInnerSize(proposedInnerSize);
			if (box != null)
			{
				preferredSize = box.GetPreferredInnerSize(proposedInnerSize);
			}
			// Only the height is clamped: a measured height of 20 becomes 32, while 40 stays 40.
			preferredSize.Height = Math.Max(32, preferredSize.Height);
			return preferredSize;
		}

		/// <inheritdoc/>
		protected override Box CreateBoxCore(Box parentBox)
		{
			HorizontalSequenceContainerBox pageNavigationbarContainer = new HorizontalSequenceContainerBox(ContainmentModel.PageNavigationBar, parentBox);

			HorizontalSequenceContainerBox tabControlContainer = new HorizontalSequenceContainerBox(ContainmentModel.TabControl, pageNavigationbarContainer);
			pageNavigationbarContainer.AddChild(tabControlContainer);

			HorizontalSequenceContainerBox tabGroupContainer = new HorizontalSequenceContainerBox(ContainmentModel.TabGroup, tabControlContainer);
			tabControlContainer.AddChild(tabGroupContainer);

			foreach (Page page in model.Pages)
			{
				HorizontalSequenceContainerBox pageTabContainer = new HorizontalSequenceContainerBox(ContainmentModel.PageTab, tabGroupContainer);
				tabGroupContainer.AddChild(pageTabContainer);

				pageTabContainer.AddChild(new TextValueBox(ContainmentModel.TextBox, pageTabContainer, page.Title));

				pageTabContainer.AddChild(new Box(ContainmentModel.Button, pageTabContainer, null));
			}

			// Ensure even if no pages, the tab is present
			if (!tabGroupContainer.HasChildren)
			{
				HorizontalSequenceContainerBox pageTabContainer = new HorizontalSequenceContainerBox(ContainmentModel.PageTab, tabGroupContainer);
				tabGroupContainer.AddChild(pageTabContainer);

				pageTabContainer.AddChild(new TextValueBox(ContainmentModel.TextBox, pageTabContainer, string.Empty));

				pageTabContainer.AddChild(new Box(ContainmentModel.Button, pageTabContainer, null));
			}

			// Runs after every tab is added, so the pseudo-class assignment covers the complete
			// subtree.
			pageNavigationbarContainer.AssignPseudoClassesInSubtree();
			return pageNavigationbarContainer;
		}
	}
}
