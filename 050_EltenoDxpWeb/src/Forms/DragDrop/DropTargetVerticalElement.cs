using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	/// <summary>
	/// Represents an element with a set of drop targets.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class DropTargetVerticalElement
	{
		/// <summary>
		/// Gets all the contained drop targets.
		/// </summary>
		public abstract IEnumerable<DropTarget> GetTargets();

		/// <summary>
		/// Lays out the object in the specified location, and returns its size.
		/// </summary>
		public abstract Rectangle Layout(Point location);

		/// <summary>
		/// Converts this element into a JSON bundle.
		/// </summary>
		public abstract JsonBundle ToBundle();
	}
}
