namespace Elteno.Dxp.Application.Visuals
{
	///<summary>
	/// Common interface for xy-axes.
	///</summary>
	internal interface IXyAxes
	{
		/// <summary>
		/// Both axes are exposed so callers can treat X and Y alike.
		/// </summary>
		ScaleAxis XAxis { get; }
		ScaleAxis YAxis { get; }
	}
}
