using System;

namespace Elteno.Dxp.Web.Forms.Application
{
	using System.Collections.Generic;
	using System.Drawing;
	using Elteno.Dxp.Application.Collaboration;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Web.Forms.Visuals;

	/// <summary>
	/// Represents web control for a web page panel.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class WebPagePanelWebControl : PanelWebControl
	{
		private readonly CollaborationPanel panel;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebPagePanelWebControl"/> class.
		/// </summary>
		/// <param name="panel">the panel to visualize.</param>
		/// <exception cref="ArgumentNullException">panel is null.</exception>
		public WebPagePanelWebControl(CollaborationPanel panel)
			: base(panel)
		{
			this.panel = panel;
		}

		/// <summary>
		/// Called when the control is attached.
		/// </summary>
		internal override void AttachChildren()
		{
			base.AttachChildren();

			// The header is added before the canvas so the top dock is laid out first and the
			// canvas fills what remains.
			this.AddControl(new WebPagePanelHeaderWebControl(this.panel), DockStyle.Top);
			this.AddControl(new WebPagePanelCanvas(), DockStyle.Fill);
		}

		/// <summary>
		/// Represents a web control for the content area of a panel.
		/// </summary>
		private class WebPagePanelCanvas : WebControlBase
		{
			/// <inheritdoc />
			protected override void GetContentInitializationScripts(ScriptChanges scripts)
			{
				base.GetContentInitializationScripts(scripts);
				// The client script binds to the canvas element by its Id, so the update and
				// resize scripts reach this element.
				scripts.Add(new ScriptChange("Elteno.WebPagePanel.initialize($('#{0}'));", this.Id));
			}

			/// <inheritdoc />
			protected override void OnResize(Rectangle availableArea)
			{
				base.OnResize(availableArea);

				// The client is told of size changes through a custom panelResize event on the
				// canvas element, not a direct call.
				this.EnqueueScript("Resize", sb => sb.AppendFormat("$('#{0}').trigger('panelResize');", this.Id));
			}
		}

		/// <summary>
		/// Represents a web control for top of a panel.
		/// </summary>
		private class WebPagePanelHeaderWebControl : PanelHeaderWebControl
		{
			public WebPagePanelHeaderWebControl(CollaborationPanel panel)
				: base(panel, Resources.WebPagePanelDisplayName)
			{
			}

			/// <inheritdoc />
			protected override IEnumerable<PanelButtonWebControl> CreateAdditionalButtons()
			{
				// The configure button needs both a professional client and an enabled author
				// license; failing either check yields no extra buttons.
				if (!IsProfessional)
					yield break;

				var licenseManager = this.RequireService<LicenseManager>();
				if (!Dxp.Framework.Licenses.AnyAuthorLicensedFeature.Instance.IsEnabled(licenseManager))
					yield break;

				const string createKpiIconPath = "Images/Buttons/EditTextArea.svg";
				yield return new PanelButtonWebControl(Resources.WebPagePanelConfigure, "ConfigButton", createKpiIconPath)
				{
					ClickActionClient = "Elteno.PageBus.publish('elteno.application.webpagepanel.configure',{});",
				};
			}
		}
	}
}
