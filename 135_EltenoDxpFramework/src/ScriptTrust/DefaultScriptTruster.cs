using System.Collections.Generic;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	/// <summary>
	/// Default script trust identity, for scripts which doesn't have a scripttrust.xml file containing information about
	/// trusted scripts.
	/// Hashing and script name must be provided when instantiating the DefaultScriptTruster class, and are then immutable.
	/// </summary>
	internal sealed class DefaultScriptTruster : IApprovedScriptTrustIdentity
	{

		/// <summary>
		/// Constructor for the DefaultScriptTruster class.
		/// </summary>
		/// <param name="scriptCode">Source code of script or external expression</param>
		/// <param name="name">Name of script or external expression</param>
		/// <param name="scriptType">Script type.</param>
		/// <param name="approvalStamp">The approval stamp for this script</param>
		public DefaultScriptTruster(string scriptCode, string name, ScriptTrustService.ScriptType scriptType, string approvalStamp)
		{
			Hash = HashComputer.Compute(scriptCode);
			Name = name;
			ApprovalStamp = approvalStamp;
			ScriptType = scriptType;
		}

		/// <summary>
		/// Gets the hash of a script.
		/// </summary>
		public string Hash { get; }

		/// <summary>
		/// Gets a value indicating whether the language of the script is DALDATRO.
		/// </summary>
		public bool IsDaldatroScript => false;

		/// <summary>
		/// Gets a value indicating whether the language of the script is Python.
		/// </summary>
		public bool IsPythonScript => false;

		/// <summary>
		/// Gets a value indicating whether the language of the script is R.
		/// </summary>
		public bool IsRScript => false;

		/// <summary>
		/// Gets a value indicating whether the script is a built-in data function.
		/// </summary>
		public bool IsBuiltInDataFunction => false;

		/// <summary>
		/// Gets the name of a script.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The language name is the enum member name of the script type, for example "OldScripts".
		/// </summary>
		string IScriptTrustIdentity.LanguageName => ScriptType.ToString();

		/// <summary>
		/// Gets a enum representing the types of scripts.
		/// </summary>
		public ScriptTrustService.ScriptType ScriptType { get; }

		/// <summary>
		/// Computes the unencrypted approval stamp based on a hash of the given <paramref name="theScript"/>. The result is a string that should be the same on all machines or OSes.
		/// </summary>
		/// <param name="theScript">The script to compute approval for.</param>
		public static string ComputeApprovalFromScript(string theScript)
		{
			var hash = HashComputer.Compute(theScript);
			return ComputeApprovalFromHash(hash);
		}

		/// <summary>
		/// The stamp is stored as given and is not checked against the hash here; validation
		/// happens when approval is queried.
		/// </summary>
		public string ApprovalStamp { get; }

		/// <summary>
		/// This identity never carries additional stamps, so approval rests on the primary stamp
		/// alone.
		/// </summary>
		public IEnumerable<string> AdditionalApprovalStamps
		{
			get { yield break; }
		}

		/// <summary>
		/// Always false, so trust checks are never bypassed as programmatic creation.
		/// </summary>
		bool IApprovedScriptTrustIdentity.CreatedProgrammatically => false;

		/// <summary>
		/// Preferences are ignored; this identity never skips the trust check.
		/// </summary>
		public bool IgnoreTrustCheck(IImmutablePreferences preferences)
		{
			return false;
		}

		/// <summary>
		/// The stamp is the hash encrypted for the current user, the same as ApprovalStamp.Create,
		/// so stamps from either path decrypt to the same hash.
		/// </summary>
		private static string ComputeApprovalFromHash(string theHash)
		{
			return Cryptography.Encrypt(theHash, Cryptography.ApplicationType.SingleUser);
		}
	}
}
