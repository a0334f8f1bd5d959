/*
 * Public join kinds used by scripts and in persisted documents. The values are implicit, from
 * InnerJoin as 0 to RightSingleMatchJoin as 5. The two single-match kinds carry a later API
 * version and sit last, so the first four keep values 0 to 3. Reordering the members would change
 * what is stored, and unlike the internal join kinds there is no CrossJoin.
 */
using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public enum JoinType
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		InnerJoin,
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		LeftOuterJoin,
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		RightOuterJoin,
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		FullOuterJoin,
		[ApiVersion("5.5.0", Status = ScriptApiStatus.Released)]
		LeftSingleMatchJoin,
		[ApiVersion("5.5.0", Status = ScriptApiStatus.Released)]
		RightSingleMatchJoin,
	}
}
