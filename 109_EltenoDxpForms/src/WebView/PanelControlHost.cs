using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// A panel control host.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PanelControlHost : PanelWebControl, IControlHostWebControl
	{
		private readonly ControlHostWebControl host;
		private readonly Panel panel;

		/// <summary>
		/// Creates a new panel control host.
		/// </summary>
		/// <param name="panel">The panel.</param>
		public PanelControlHost(Panel panel) : base(panel)
		{
			this.panel = panel;
			// TryCreate may leave host null; the rest of the class treats null as "no hosted
			// content".
			ControlHostWebControl.TryCreate(panel, out host);
		}

		/// <summary>
		/// Controls the visibility of this panel. 
		/// </summary>
		public override bool Visible
		{
			get
			{
				// Tear-off floating panels will have a host whereas panels in the main control panel won't have a host
				return host != null;
			}
		}
	
		#region Private methods

		internal override void AttachChildren()
		{
			base.AttachChildren();
			// The header is docked first so it takes the top edge and the hosted content fills the
			// remaining space.
			AddControl(new Header(panel), DockStyle.Top);
			// Panels without a host get only the header.
			if (host != null)
			{
				AddControl(host, DockStyle.Fill);
			}
		}

		private class Header : PanelHeaderWebControl
		{
			public Header(Panel panel) : base(panel, panel.Title) { }
		}

		#endregion
	}
}
