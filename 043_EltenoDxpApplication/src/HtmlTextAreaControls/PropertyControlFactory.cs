using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A <see cref="HtmlTextAreaControlFactory{PropertyControl}"/> for <see cref="PropertyControl" />s.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PropertyControlFactory : HtmlTextAreaControlFactory<PropertyControl>
	{
		/// <summary>
		/// Initializes an instance of the <see cref="PropertyControlFactory"/> class.
		/// </summary>
		/// <param name="typeIdentifier">Type identifier for a <see cref="HtmlTextAreaControl"/>.</param>
		public PropertyControlFactory(TypeIdentifier typeIdentifier)
			: base(typeof(PropertyControl), typeIdentifier)
		{
		}

		/// <summary>
		/// Creates a new <see cref="PropertyControl" /> with its associated data property.
		/// </summary>
		/// <param name="label">The label of the <see cref="PropertyControl"/>.</param>
		/// <returns>Returns a <see cref="PropertyControl"/>.</returns>
		public override PropertyControl CreateControlCore(string label)
		{
            // The render type comes from the factory's type identifier, so each registered
            // identifier creates its own kind of control.
            return new PropertyControl { RenderType = HtmlTextAreaControlTypeIdentifiers.TypeIdentifierToRenderType(this.TypeId) };
		}
	}
}
