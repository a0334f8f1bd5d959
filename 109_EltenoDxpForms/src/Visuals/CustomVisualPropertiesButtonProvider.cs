/*
 * Supplies panel header buttons for a custom visual. It returns one properties button when a
 * properties form is registered for the visual's type, otherwise none, and never any notification
 * buttons. The first click opens the form; later clicks bring that same form to the front until it
 * is disposed, after which a click opens a new one. Dispose disposes a form that is still open.
 */
using Elteno.Dxp.Application.Extension;
#nullable disable
namespace Elteno.Dxp.Forms.Visuals
{
	using Framework;
	using Internal;
	using Elteno.Dxp.Framework.DocumentModel;
	using Web.Forms;
	using Web.Forms.Framework;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using Web.Forms.Visuals.Plots;
	using Elteno.Dxp.Application.Extension;
	using Web;

	/// <summary>
	/// A provider of visual properties buttons.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CustomVisualPropertiesButtonProvider : IPanelViewHeaderButtonProvider
	{
		private readonly CustomVisual model;

		/// <summary>
		/// Shared by the click handler and Dispose. It stays null if ShowPropertiesDialog returned
		/// null, so the next click tries to open the form again.
		/// </summary>
		private Form propertiesForm;

		/// <summary>
		/// Constructs a new instance of <see cref="CustomVisualPropertiesButtonProvider"/>.
		/// </summary>
		/// <param name="model">Custom visual</param>
		public CustomVisualPropertiesButtonProvider(CustomVisual model)
		{
			this.model = model;
		}

		/// <inheritdoc />
		public bool IsAttached
		{
			get { return this.model.IsAttached; }
		}

		/// <inheritdoc />
		public void Dispose()
		{
			if (propertiesForm != null && !propertiesForm.IsDisposed)
			{
				propertiesForm.Dispose();
				propertiesForm = null;
			}
		}

		/// <inheritdoc />
		public IList<ButtonWebControl> GetPanelViewHeaderButtons()
		{
			List<ButtonWebControl> buttons = new List<ButtonWebControl>();
			// Registration is checked on every call, so a provider can return no button at one
			// time and a button at another.
			if (this.model.HasRegisteredPropertiesDialog())
			{
				var propertiesButton = new ButtonWebControl
				{
					CssClass = "properties-button",
					Tooltip = Web.WebControlResources.PropertiesMenuItemTitle,
					SvgImage = "Images/Buttons/Properties.svg",
					RenderClientSide = true
				};
				propertiesButton.Click += (sender, args) =>
				{
					if (propertiesForm == null || propertiesForm.IsDisposed)
					{
						propertiesForm = this.model.ShowPropertiesDialog();
					}
					else
					{
						propertiesForm.BringToFront();
					}
				};
				buttons.Add(propertiesButton);
			}
			return buttons;
		}

		/// <inheritdoc />
		public IEnumerable<ButtonSpecification> GetPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget)
		{
			// Yields an empty sequence.
			yield break;
		}
	}
}
