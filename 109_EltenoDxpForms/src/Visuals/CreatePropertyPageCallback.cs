using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Creates a property page for a model.
	/// </summary>
	internal delegate Control CreatePropertyPageCallback(object model);

	/// <summary>
	/// What happens when an item is dropped.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum DropAction
	{
		/// <summary>
		/// Insert adds the dropped item; Merge combines it with the target.
		/// </summary>
		Insert = 0,
		Merge = 1
	}
}
