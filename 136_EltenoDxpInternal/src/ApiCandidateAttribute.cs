using System;
using System.Diagnostics;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Attribute which is used to mark code that is in Beta, and is displayed under the
	/// <c>#if API_BETA</c> preprocessor symbol.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	[Conditional("UNIT_TEST")]
	internal sealed class ApiCandidateAttribute : Attribute
	{
		///<summary>Creates a new BETA API candidate attribute.</summary>
		public ApiCandidateAttribute()
		{
		}
	}
}
