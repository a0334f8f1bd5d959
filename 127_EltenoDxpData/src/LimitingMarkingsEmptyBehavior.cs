/*
 * What to show when the limiting markings are empty: everything, nothing or a message. The enum is
 * public, persisted and released to scripts, with implicit values 0 to 2, so member order must not
 * change.
 */
using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("5.5.0", Status = ScriptApiStatus.Released)]
	public enum LimitingMarkingsEmptyBehavior
	{
		[ApiVersion("5.5.0", Status = ScriptApiStatus.Released)]
		ShowAll,

		[ApiVersion("5.5.0", Status = ScriptApiStatus.Released)]
		ShowEmpty,

		[ApiVersion("5.5.0", Status = ScriptApiStatus.Released)]
		ShowMessage
	}
}
