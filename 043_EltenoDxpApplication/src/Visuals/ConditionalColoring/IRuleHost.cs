using Elteno.Dxp.Data.Rules;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Hosts a <see cref="PlaceHolderColumn"/>. Used for parsing and binding expressions.
	/// </summary>
	internal interface IRuleHost
	{
		/// <summary>
		/// Placeholder column that rule expressions are parsed and bound against.
		/// </summary>
		PlaceHolderColumn PlaceHolderColumn { get; }
	}
}
