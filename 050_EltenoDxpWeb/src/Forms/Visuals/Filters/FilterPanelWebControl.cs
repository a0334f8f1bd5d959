/*
 * Builds the browser view of a filter panel from two children: a header docked at the top and a
 * canvas that fills the rest. The header offers an undock button and a reset button. The canvas
 * passes its own element to the client-side filter panel when it is initialized, and fires a
 * panelResize event on each resize so the client code can lay itself out again.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class FilterPanelWebControl : PanelWebControl
	{
		private readonly FilterPanel filterPanel;

		public FilterPanelWebControl(FilterPanel filterPanel) : base(filterPanel)
		{
			this.filterPanel = filterPanel;
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();

			AddControl(new FilterPanelHeaderWebControl(filterPanel), DockStyle.Top);
			AddControl(new FilterPanelCanvas(), DockStyle.Fill);
		}

		private class FilterPanelCanvas : WebControlBase
		{
			protected override void GetContentInitializationScripts(ScriptChanges scripts)
			{
				base.GetContentInitializationScripts(scripts);

				// The canvas Id fills the {0} in the jQuery selector, so the client code gets this
				// canvas element.
				scripts.Add(new ScriptChange("Elteno.FilterPanel.initialize($('#{0}'));", new object[] { Id }));
			}

			protected override void OnResize(Rectangle availableArea)
			{
				base.OnResize(availableArea);

				EnqueueScript("Resize", (StringBuilder sb) => sb.AppendFormat("$('#{0}').trigger('panelResize');", Id));
			}
		}

		private class FilterPanelHeaderWebControl : PanelHeaderWebControl
		{
			public FilterPanelHeaderWebControl(FilterPanel filterPanel)
				: base(filterPanel, Elteno.Dxp.Application.Properties.Resources.FilterPanelTitle)
			{
			}

			protected override bool ShowUndockButton => true;

			protected override IEnumerable<PanelButtonWebControl> CreateAdditionalButtons()
			{
				// Clicking this button runs only the client-side reset script.
				yield return new PanelButtonWebControl(Elteno.Dxp.Application.Properties.Resources.FilterPanelReset, "ResetButton", "Images/Panel/ResetFilters.svg") { ClickActionClient = "Elteno.FilterPanel.reset();" };
			}
		}
	}
}
