namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// An object holding values by type, as the unit test hooks pass it: Property&lt;T&gt;() gives
	/// the value of type T.
	/// </summary>
	internal interface ITable
	{
		T Property<T>();
	}
}
