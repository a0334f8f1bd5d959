using Elteno.Dxp.Framework.Persistence;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// IsoYear and IsoWeek were added at persistence version 58, so they must stay last to keep
	/// older values stable.
	/// </summary>
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityEnumValueAdded(58, 0, "IsoYear")]
	[PersistenceCompatibilityEnumValueAdded(58, 0, "IsoWeek")]
	internal enum TimeHierarchyLevel
	{
		Year,
		Quarter,
		Month,
		Week,
		DayOfYear,
		DayOfMonth,
		DayOfWeek,
		Hour,
		Minute,
		Second,
		Millisecond,
		YearAndWeek,
		IsoYear,
		IsoWeek,
		/// <summary>
		/// A level whose method is none of the levels above.
		/// </summary>
		Other
	}
}
