using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Different style elements that can be used to differentiate styles of panels and visuals.
	/// </summary>
	[ApiVersion("7.5.0")]
	public sealed class StyleElement
	{
		private readonly INode node;

		/// <summary>
		/// The private constructor limits instances to the fixed set of static fields below, so
		/// elements can be compared by reference.
		/// </summary>
		private StyleElement(INode node)
		{
			this.node = node;
		}

		/// <summary>
		/// Each element wraps one node of the style containment model; the public fields map one to
		/// one onto those nodes.
		/// </summary>
		internal INode Node => node;

		/// <summary>
		/// Style element for panels.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly StyleElement Panel = new StyleElement(ContainmentModel.Panel);

		/// <summary>
		/// Style element for the header of panels.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly StyleElement PanelHeader = new StyleElement(ContainmentModel.PanelHeader);

		/// <summary>
		/// Style element for the content of panels.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly StyleElement PanelContent = new StyleElement(ContainmentModel.PanelContent);

		/// <summary>
		/// Style element for the visuals.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly StyleElement Visual = new StyleElement(ContainmentModel.Visual);

		/// <summary>
		/// Style element for the title of visuals.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly StyleElement VisualTitle = new StyleElement(ContainmentModel.VisualTitle);

		/// <summary>
		/// Style element for the content of visuals.
		/// </summary>
		[ApiVersion("7.5.0")]
		public static readonly StyleElement VisualContent = new StyleElement(ContainmentModel.VisualContent);
	}
}
