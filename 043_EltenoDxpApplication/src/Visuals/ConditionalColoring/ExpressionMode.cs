using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Enumeration of possible expression modes.
	/// </summary>
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal enum ExpressionMode
	{
		/// <summary>
		/// Normal mode, where the result of the rule evaluation can be any allowed type.
		/// </summary>
		Normal = 0,
		/// <summary>
		/// Boolean mode, where the result of the rule evaluation must be a boolean value.
		/// </summary>
		Boolean = 1
	}
}
