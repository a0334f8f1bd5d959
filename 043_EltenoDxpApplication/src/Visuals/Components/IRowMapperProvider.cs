using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Base-interface for retrieving mapped row nodes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IRowMapperProvider
	{
		/// <summary>
		/// Returns the numeric row mapper for the given target object.
		/// </summary>
		INumericRowMapper GetRowMapper(object target);
	}
}
