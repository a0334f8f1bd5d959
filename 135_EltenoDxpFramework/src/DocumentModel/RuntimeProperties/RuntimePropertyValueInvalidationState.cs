using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Flags enum stored as uint, so both bits can be set at once, as 3.
	/// </summary>
	[Flags]
	[DoNotUseOutsideAssembly]
	enum RuntimePropertyValueInvalidationState : uint
	{
		/// <summary>
		/// No invalidation flag set.
		/// </summary>
		None = 0,
		Invalid = 1, // also in user or removed detached branch
		InvalidDueToUserOrDetached = 1 << 1, // also in removed detached branch
	}
}
