using Elteno.Dxp.Data;

namespace Elteno.Dxp.Forms.Data.Transformations.Common
{
	/// <summary>
	/// A delegate to call when querying to retrieve a value to add to a list.
	/// </summary>
	/// <param name="column">The currently considered column</param>
	internal delegate string ItemGetter(IDataColumn column);

	/// <summary>
	/// A callback that switches to another tab; it takes no arguments and returns nothing.
	/// </summary>
	internal delegate void SwitchTab();
}
