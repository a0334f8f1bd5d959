/*
 * A button that toggles whether the page containing a visual shows its active visual maximized. It
 * makes that visual the active one first, so the toggle applies to it.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class MaximizeActiveVisualButtonWebControl : ButtonWebControl
	{
		private readonly Visual visual;

		public MaximizeActiveVisualButtonWebControl(Visual visual) : base("maximize-visual-button")
		{
			this.visual = visual;
			Click += OnClick;
			// The tooltip is chosen once, from the page state at construction, while GetSvgUrl
			// reads the current state each time it is called.
			Tooltip = visual.Context.GetAncestor<Page>().ShowActiveVisualMaximized ? WebControlResources.MaximizedVisualButtonRestore : WebControlResources.ArrangeVisualizationsMaximizeActive;
		}

		protected override string GetSvgUrl()
		{
			return visual.Context.GetAncestor<Page>().ShowActiveVisualMaximized ? "Images/Buttons/MinimizeVisual.svg" : "Images/Buttons/MaximizeVisual.svg";
		}

		private void OnClick(object sender, EventArgs<System.Drawing.Point> e)
		{
			var page = visual.Context.GetAncestor<Page>();
			// Setting the active visual before flipping the flag makes the maximize apply to this
			// visual rather than to whichever visual was active before.
			page.ActiveVisualReference = visual;
			page.ShowActiveVisualMaximized = !page.ShowActiveVisualMaximized;
		}
	}
}
