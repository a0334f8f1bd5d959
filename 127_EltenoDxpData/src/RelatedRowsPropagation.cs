/*
 * Three public choices for related rows: keep only the matching ones, include the non-matching
 * ones, or ignore them. The values are implicit, so member order fixes the numbers that scripts
 * see.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public enum RelatedRowsPropagation
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		OnlyMatching,

		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		IncludeNonMatching,
		
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		Ignore
	}
}
