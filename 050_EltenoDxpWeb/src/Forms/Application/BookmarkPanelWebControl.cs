/*
 * Renders the bookmark panel as a docked layout: a titled header with an undock button at the top,
 * and a canvas filling the rest where client-side script draws the bookmark list. The canvas only
 * emits scripts: it initializes the client widget once and notifies it on every resize.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Web.Forms.Visuals;
using System;
using System.Drawing;

namespace Elteno.Dxp.Web.Forms.Application {
	/// <summary>
	/// A control that shows the Bookmark panel
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkPanelWebControl : PanelWebControl
	{
		private readonly AnalysisBookmarkPanelNode panel;

		/// <summary>
		/// Constructs a bookmark panel control for a bookmark panel node in the analytic item model.
		/// </summary>
		/// <param name="panel">The panel node in the analytic item model.</param>
		public BookmarkPanelWebControl(AnalysisBookmarkPanelNode panel) : base(panel) {
			this.panel = panel;
		}

		internal override void AttachChildren() {
			base.AttachChildren();
			// The header is docked to the top before the canvas fills the remaining area, so the
			// canvas gets whatever space the header leaves.
			AddControl(new BookmarkPanelHeaderWebControl(panel), DockStyle.Top);
			AddControl(new BookmarkPanelCanvas(), DockStyle.Fill);
		}

		private class BookmarkPanelCanvas : WebControlBase {
			protected override void GetContentInitializationScripts(ScriptChanges scripts) {
				base.GetContentInitializationScripts(scripts);
				// Passes the client the element whose id matches this control, so the script binds
				// to this canvas only.
				scripts.Add(new ScriptChange("Elteno.BookmarkPanel.initialize($('#{0}'));", Id));
			}

			protected override void OnResize(Rectangle availableArea) {
				base.OnResize(availableArea);
				// Raises a custom panelResize event on the canvas element so the client can lay
				// itself out again after the server-side size changes.
				EnqueueScript("Resize", sb => sb.AppendFormat("$('#{0}').trigger('panelResize');", Id));
			}

			protected override Elteno.Dxp.Application.Visuals.Styles.Box CreateBoxCore(Elteno.Dxp.Application.Visuals.Styles.Box parentBox) {
				return new WebControlBox(ContainmentModel.PanelContent, this, parentBox);
			}
		}

		private class BookmarkPanelHeaderWebControl : PanelHeaderWebControl {
			public BookmarkPanelHeaderWebControl(AnalysisBookmarkPanelNode panel) : base(panel, Resources.BookmarkPanelTitle) { }

			protected override Boolean ShowUndockButton {
				get { return true; }
			}
		}
	}
}
