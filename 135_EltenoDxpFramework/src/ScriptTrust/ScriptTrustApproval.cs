using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	/// <summary>
	/// Represents a hash, approval stamp and additional stamps. The purpose of this type is to allow creation of new instances with updated stamps. Multiple stamps are created during the migration to SHA2-based hash computation.
	/// </summary>
	internal sealed class ScriptTrustApproval
	{
		public ScriptTrustApproval(string hash, string approvalStamp, string additionalApprovalStampsJoined)
		{
			// Null inputs become empty strings so later comparisons and joins never see null.
			Hash = hash ?? string.Empty;
			ApprovalStamp = approvalStamp ?? string.Empty;
			// Additional stamps are stored comma-joined; this relies on encrypted stamps never
			// containing a comma, otherwise a round trip through AdditionalApprovalStampsJoined
			// would split one stamp into several.
			AdditionalApprovalStamps = string.IsNullOrEmpty(additionalApprovalStampsJoined)
				? ImmutableList<string>.Empty
				: new ImmutableList<string>(additionalApprovalStampsJoined.Split(','));
		}

		public ScriptTrustApproval(string hash, string approvalStamp, ImmutableList<string> additionalApprovalStamps)
		{
			Hash = hash ?? string.Empty;
			ApprovalStamp = approvalStamp ?? string.Empty;
			AdditionalApprovalStamps = additionalApprovalStamps ?? ImmutableList<string>.Empty;
		}

		internal string Hash { get; }
		public string ApprovalStamp { get; }
		public ImmutableList<string> AdditionalApprovalStamps { get; }
		public string AdditionalApprovalStampsJoined => string.Join(",", AdditionalApprovalStamps);

		private bool IsCurrentUsersStamp(string stamp)
		{
			// Decryption can be slow, so each check runs as a reported progress subtask.
			return ProgressService.CurrentProgress.ExecuteSubtask(Resources.ScriptTrustApproval_IsCurrentUsersStampProgressMessage, () =>
			{
				// A stamp belongs to the current user only if it decrypts for this user and to
				// exactly this hash; a stamp for another hash counts as someone else's.
				return Elteno.Dxp.Framework.ScriptTrust.ApprovalStamp.TryDecryptApprovalStamp(stamp, out string hash) && Hash == hash;
			});
		}

		internal ScriptTrustApproval WithAdditionalApproval()
		{
			// Without a service provider the approval is returned unchanged rather than failing.
			if (!ScriptTrustExtensions.TryGetServiceProvider(out IServiceProvider serviceProvider))
				return this;
			var scriptTrustService = serviceProvider.GetService<ScriptTrustService>();
			if (scriptTrustService == null || scriptTrustService.ClientType != ClientType.Client)
				return this; // Don't modify approval stamps in non-interactive mode

			// The stamp is created before knowing whether it is needed; it is discarded when the
			// user already has a stamp.
			var newStamp = Elteno.Dxp.Framework.ScriptTrust.ApprovalStamp.Create(Hash);
			var primaryApprovalStamp = ApprovalStamp;

			// The new stamp becomes the primary stamp if none is set; otherwise it is added unless the current user already has a stamp
			var newStamps = new List<string>(AdditionalApprovalStamps);
			if (string.IsNullOrEmpty(primaryApprovalStamp))
				primaryApprovalStamp = newStamp;
			else if (!IsCurrentUsersStamp(primaryApprovalStamp) && newStamps.All(s => !IsCurrentUsersStamp(s)))
				newStamps.Add(newStamp);
			return new ScriptTrustApproval(Hash, primaryApprovalStamp, new ImmutableList<string>(newStamps));
		}

		/// <summary>
		/// Only stamps that belong to the current user are removed; other users' stamps are kept.
		/// </summary>
		internal ScriptTrustApproval WithRevokedApproval()
		{
			var primaryApprovalStamp = ApprovalStamp;
			if (IsCurrentUsersStamp(primaryApprovalStamp))
				primaryApprovalStamp = null;
			return new ScriptTrustApproval(Hash, primaryApprovalStamp, new ImmutableList<string>(AdditionalApprovalStamps.Where(s => !IsCurrentUsersStamp(s))));
		}

		/// <summary>
		/// Creates a <see cref="ScriptTrustApproval"/> with no stamps.
		/// </summary>
		/// <param name="hashInput">Input to the hash computation performed by <see cref="HashComputer.Compute"/>.</param>
		public static ScriptTrustApproval CreateUntrustedFromHashInput(string hashInput) => new ScriptTrustApproval(HashComputer.Compute(hashInput), string.Empty, ImmutableList<string>.Empty);
		public static ScriptTrustApproval CreateApprovedFromHashInput(string hashInput, string approvalStamp, string additionalApprovalStampsJoined) => new ScriptTrustApproval(HashComputer.Compute(hashInput), approvalStamp, additionalApprovalStampsJoined);
	}
}
