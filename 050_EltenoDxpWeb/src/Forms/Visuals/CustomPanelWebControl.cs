using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Web control implementation of custom panel.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CustomPanelWebControl : PanelWebControl
	{
		/// <summary>
		/// Parent view.
		/// </summary>
		private readonly CustomPanelView view;

		/// <summary>
		/// Constructs a new instance of <see cref="CustomPanelWebControl"/>.
		/// </summary>
		/// <param name="view">View.</param>
		/// <param name="panel">Panel.</param>
		public CustomPanelWebControl(CustomPanelView view, Panel panel)
			: base(panel)
		{
			// The view serves as the facade of the custom view control added in AttachChildren.
			this.view = view;
		}

		/// <summary>
		/// Attaches children.
		/// </summary>
		internal override void AttachChildren()
		{
			base.AttachChildren();
			// The title is docked first, so it takes the top strip before the custom view fills
			// the rest.
			this.AddControl(new Title(this.Panel), DockStyle.Top);
			this.AddControl(new CustomViewWebControl<CustomPanel>(this.view), DockStyle.Fill);
		}

		/// <summary>
		/// Inner title control.
		/// </summary>
		private class Title : PanelHeaderWebControl
		{
			/// <summary>
			/// Constructs a new instance of <see cref="Title"/>.
			/// </summary>
			/// <param name="panel">Panel.</param>
			public Title(Panel panel)
				: base(panel, panel.Title)
			{
			}
		}
	}
}
