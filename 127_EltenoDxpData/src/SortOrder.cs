/*
 * Public sort direction. Ascending is 0 and so is the default value of the type, and both members
 * are released to scripts and persisted.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	[PersistenceVersion(2, 0)]
	public enum SortOrder
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		Ascending,

		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		Descending,
	}
}
