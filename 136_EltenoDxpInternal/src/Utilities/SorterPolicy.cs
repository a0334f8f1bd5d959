namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// What a Sorter favours: keeping equal items in their order, using little memory, or speed.
	/// </summary>
	internal enum SorterPolicy
	{
		Stable,
		ConserveMemory,
		Speed
	}
}
