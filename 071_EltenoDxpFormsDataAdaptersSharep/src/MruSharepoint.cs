using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Sharepoint;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Sharepoint
{
	/// <summary>
	/// Used by the
	/// <see cref="T:Elteno.Dxp.Forms.Data.Adapters.Sharepoint.SharepointUi" />
	/// to remember recently used values such as server urls.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class MruSharepoint : CustomPreference
	{
		/// <summary>
		/// Used by the
		/// <see cref="T:Elteno.Dxp.Forms.Data.Adapters.Sharepoint.SharepointUi" />
		/// to remember recently used values such as server urls.
		/// </summary>
		[Serializable]
		[PersistenceVersion(1, 0)]
		internal class RecentSite
		{
			/// <summary>
			/// Gets a value indicating whether this site is selected.
			/// </summary>
			public bool IsSelected { get; }

			/// <summary>
			/// Gets the site.
			/// </summary>
			public SharepointSiteInfo Site { get; }

			/// <summary>
			/// Gets the ID of the authenticated user. Each app user has a separate list of recent sites.
			/// This value is configured when authenticating the app user.
			/// </summary>
			public string UserId { get; }

			/// <summary>
			/// Creates a recently used site.
			/// </summary>
			/// <param name="siteInfo">The information about a site.</param>
			/// <param name="isSelected">A value indicating whether this site is selected.</param>
			/// <param name="userId">The ID of the authenticated user.</param>
			public RecentSite(SharepointSiteInfo siteInfo, bool isSelected, string userId)
			{
				Site = siteInfo;
				IsSelected = isSelected;
				UserId = userId;
			}
		}
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IEnumerable<RecentSite>> mostRecentlyUsed;

		/// <summary>
		/// Used by the
		/// <see cref="T:Elteno.Dxp.Forms.Data.Adapters.Sharepoint.SharepointUi" />
		/// to remember recently used values such as server urls.
		/// </summary>
		public MruSharepoint()
		{
			// The empty list is the default, so a user with no history gets an empty result.
			mostRecentlyUsed = AddPreference<IEnumerable<RecentSite>>(new PreferenceProperty<IEnumerable<RecentSite>>("MostRecentSharepoint", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentSite>()));
		}

		/// <summary>
		/// Gets the category of the preference property.
		/// </summary>
		public override string Category => "Adapters";

		/// <summary>
		/// Gets the subcategory of the preference property.
		/// </summary>
		public override string SubCategory => "MostRecentSharepoint";

		/// <summary>
		/// Gets the list of the most recent used sites.
		/// </summary>
		/// <param name="userId">The ID of the authenticated user.</param>
		/// <returns>The list of the most recent used sites.</returns>
		public IList<RecentSite> GetMostRecentSites(string userId)
		{
			// Matching is by exact string equality, so a null userId matches only entries stored
			// with a null user. The result is a new list, so changing it does not change the
			// stored preference.
			return (from x in mostRecentlyUsed.Value where x.UserId == userId select x).ToList();
		}

		/// <summary>
		/// Adds information about a site that has been used recently.
		/// </summary>
		/// <param name="recentSite">The recently used site.</param>
		/// <param name="isChecked">A value indicating whether this site is selected.</param>
		/// <param name="userId">The ID of the authenticated user.</param>
		public void AddUsed(SharepointSiteInfo recentSite, bool isChecked, string userId)
		{
			IEnumerable<RecentSite> enumerable = mostRecentlyUsed.Value;
			RecentSite item = new RecentSite(recentSite, isChecked, userId);
			// Drops any earlier entry for the same site and user, so using a site again moves it
			// to the front instead of adding a duplicate. Entries of other users with the same
			// site ID are kept.
			IEnumerable<RecentSite> source = from x in enumerable
				where x.Site.Id != recentSite.Id || x.UserId != userId
				select x;
			// Putting the new item ahead of the rest keeps the list newest first.
			enumerable = new RecentSite[1] { item }.Concat(source);
			// The cap counts the entries of all users together, because filtering by user happens
			// only when reading. With eight entries stored for one user, adding a site for another
			// user pushes out the oldest of those eight. ToList stores a finished list rather than
			// a query that still reads the previous value.
			mostRecentlyUsed.Value = enumerable.Take(8).ToList();
		}
	}
}
