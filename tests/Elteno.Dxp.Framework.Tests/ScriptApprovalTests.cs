using System.Collections.Generic;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Whether a script counts as approved by the current user, from the approval stamps it carries.
	/// </summary>
	public class ScriptApprovalTests
	{
		/// <summary>
		/// A script as a document holds it once its author revoked the primary approval and only
		/// the other approvals stayed.
		/// </summary>
		private sealed class Script : IApprovedScriptTrustIdentity
		{
			public Script(string code, string approvalStamp, params string[] additionalApprovalStamps)
			{
				Hash = HashComputer.Compute(code);
				ApprovalStamp = approvalStamp;
				AdditionalApprovalStamps = additionalApprovalStamps;
			}

			public string Hash { get; }
			public string ApprovalStamp { get; }
			public IEnumerable<string> AdditionalApprovalStamps { get; }
			public bool CreatedProgrammatically => false;
			public bool IsPythonScript => true;
			public bool IsRScript => false;
			public bool IsDaldatroScript => false;
			public bool IsBuiltInDataFunction => false;
			public string LanguageName => "Python";
			public string Name => "Clean rows";
			public ScriptTrustService.ScriptType ScriptType => ScriptTrustService.ScriptType.OldScripts;
			public bool IgnoreTrustCheck(IImmutablePreferences preferences) => false;
		}

		[Fact]
		public void AnAdditionalStampOfTheCurrentUserApprovesAScriptWithoutPrimaryStamp()
		{
			const string code = "table.remove_empty_rows()";
			var stamp = Elteno.Dxp.Framework.ScriptTrust.ApprovalStamp.Create(HashComputer.Compute(code));

			var script = new Script(code, string.Empty, stamp);

			Assert.True(script.IsApprovedByCurrentUser(ClientType.Client));
		}
	}
}
