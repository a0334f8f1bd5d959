using System.Collections.Generic;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	/// <summary>
	/// A script identity that also carries the approval stamps used to decide whether the script
	/// may run.
	/// </summary>
	internal interface IApprovedScriptTrustIdentity : IScriptTrustIdentity
	{
		/// <summary>
		/// Extra stamps beyond the primary one; may be empty.
		/// </summary>
		IEnumerable<string> AdditionalApprovalStamps { get; }
		/// <summary>
		/// Primary approval stamp recorded for this identity.
		/// </summary>
		string ApprovalStamp { get; }

		/// <summary>
		/// Specifies whether this script have been created programmatically and therefore should always be trusted in certain situations without looking at user preferences.
		/// </summary>
		bool CreatedProgrammatically { get; }

		/// <summary>
		/// Specifies whether to always trust the script in this approved trust identity even though it might
		/// not be trusted according to user preferences etc.
		/// </summary>
		/// <param name="preferences">The preferences that indicate whether to ignore trust checks or not.</param>
		/// <returns>bool indicating whether this identity should run in a context that requires trusted scripts.</returns>
		bool IgnoreTrustCheck(IImmutablePreferences preferences);
	}
}
