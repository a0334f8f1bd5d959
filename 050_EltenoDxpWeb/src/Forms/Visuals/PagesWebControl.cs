/*
 * Hosts the document's active page as one child control that fills the container, and swaps that
 * control whenever the active page reference changes. The first page control is built when
 * children attach. A branding logo is docked at the bottom when the analysis configuration enables
 * it.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Container control for the active page.
	/// </summary>
	internal sealed class PagesWebControl : WebControlBase
	{
		private readonly Document document;

		private PageWebControl activePageWebControl;

		public PagesWebControl(Document document)
		{
			this.document = document;

			// After attachment, only this property trigger drives page swaps.
			EventManager.AddEventHandler(this.OnActivePageChanged, Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActivePageReference));
		}

		/// <summary>
		/// Gets the active page web control.
		/// </summary>
		internal PageWebControl ActivePageWebControl
		{
			get { return this.activePageWebControl; }
		}

		/// <summary>
		/// Attaches children.
		/// </summary>
		internal override void AttachChildren()
		{
			base.AttachChildren();

			// Runs once here so the page active at load gets its control before the branding logo
			// is added.
			this.OnActivePageChanged();

			var analysis = this.GetService<IWebAnalysis>();
			if (analysis.Configuration.ShowBrandingLogo)
			{
				this.AddControl(new BrandingWebControl(), DockStyle.Bottom);
			}
		}

		protected override HtmlDiv GetContent()
		{
			var outerDiv = base.GetContent();
			outerDiv.AddClass("PagesWebControl");
			return outerDiv;
		}

		/// <summary>
		/// Invokes when the active page has changed.
		/// </summary>
		private void OnActivePageChanged()
		{
			// The old control is removed and disposed before a new one is created, so at most one
			// page control is held.
			if (this.activePageWebControl != null)
			{
				this.RemoveControl(this.activePageWebControl);
				this.activePageWebControl.Dispose();
				this.activePageWebControl = null;
			}

			var page = this.document.ActivePageReference;
			// With no active page the container stays empty but is still invalidated so the old
			// page disappears from the client.
			if (page != null)
			{
				this.activePageWebControl = new PageWebControl(page);
				this.AddControl(this.activePageWebControl, DockStyle.Fill);
			}

			this.InvalidateContent();
		}
	}
}
