namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Which axis selectors an exported visualization shows.
	/// </summary>
	internal enum AxisSelectorsVisible
	{
		None,
		Some,
		All
	}
}
