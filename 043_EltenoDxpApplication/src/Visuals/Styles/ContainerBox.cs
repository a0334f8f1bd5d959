using static Elteno.Dxp.Framework.Styles.ContainmentModel;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	using Elteno.Dxp.Framework.Styles;

	/// <summary>
	/// Represents a styled box element containing other elements.
	/// </summary>
	internal abstract class ContainerBox : Box
	{
		/// <summary>
		/// Initializes a new instance of the ContainerBox class.
		/// </summary>
		/// <param name="styleNode">The style node for this element.</param>
		/// <param name="parent">The optional parent box.</param>
		protected ContainerBox(INode styleNode, Box parent)
		: base(styleNode, parent)
		{
		}

		/// <summary>
		/// Forwards to the Box constructor that resolves the style node from the parent's style
		/// node.
		/// </summary>
		protected ContainerBox(IIndexedNode styleNode, Box parent)
			: base(styleNode, parent)
		{
		}
	}
}
