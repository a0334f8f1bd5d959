/*
 * Remembers recently used sandbox URLs and user ids as two server-scoped, single-user preference
 * lists under Adapters/SalesforceMru. Each list starts empty, and the Add methods only update the
 * in-memory values; the caller must call Save to persist them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce
{
	/// <summary>
	/// User preferences for Salesforce adapter
	/// </summary>
	[PersistenceVersion(2, 0)]
	internal sealed class SalesforceMru : Dxp.Application.Extension.CustomPreference
	{
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IReadOnlyList<string>> sandboxUrls;
		private readonly PreferenceProperty<IReadOnlyList<string>> userIds;

		public SalesforceMru()
		{
			this.sandboxUrls = AddPreference<IReadOnlyList<string>>(new PreferenceProperty<IReadOnlyList<string>>("SalesforceSandboxUrls", "1.0",
				PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<string>()));

			this.userIds = AddPreference<IReadOnlyList<string>>(new PreferenceProperty<IReadOnlyList<string>>("SalesforceUserIds", "1.0",
				PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<string>()));
		}

		/// <inheritdoc />
		public override string Category
		{
			get { return "Adapters"; }
		}

		/// <inheritdoc />
		public override string SubCategory
		{
			get { return "SalesforceMru"; }
		}

		internal IReadOnlyList<String> SandboxUrls
		{
			get { return sandboxUrls.Value; }
		}

		internal IReadOnlyList<String> UserIds
		{
			get { return userIds.Value; }
		}

		internal void AddSandboxUrl(string url)
		{
			// The new URL goes first, any earlier entry equal to it ignoring case is dropped, and
			// the list is cut to MaxItemCount. For example, [B, a, C] plus "A" gives [A, B, C].
			this.sandboxUrls.Value = new[] { url }
				.Concat(sandboxUrls.Value.Where(u => !u.Equals(url, StringComparison.OrdinalIgnoreCase)))
				.Take(MaxItemCount)
				.ToList();
		}

		/// <summary>
		/// Same rule as for URLs, so index 0 always holds the latest user id.
		/// </summary>
		internal void AddUserId(string userId)
		{
			this.userIds.Value = new[] { userId }
				.Concat(userIds.Value.Where(u => !u.Equals(userId, StringComparison.OrdinalIgnoreCase)))
				.Take(MaxItemCount)
				.ToList();
		}
	}
}
