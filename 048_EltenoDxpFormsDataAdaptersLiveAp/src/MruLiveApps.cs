using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.LiveApps
{
    /// <summary>
    /// The most recently used Live Apps users, each with the region it last connected to.
    /// </summary>
    [PersistenceVersion(1, 0)]
    internal sealed class MruLiveApps : CustomPreference
    {
        /// <summary>
        /// Entries beyond this count are dropped when a user is added.
        /// </summary>
        private const int MaxItemCount = 8;

        /// <summary>
        /// Entries are kept newest first, and a user name appears at most once, compared
        /// case-insensitively.
        /// </summary>
        private readonly PreferenceProperty<IList<RecentUser>> mostRecentlyUsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="MruLiveApps"/> class.
        /// </summary>
        public MruLiveApps()
        {
            mostRecentlyUsed = AddPreference(
                new PreferenceProperty<IList<RecentUser>>("MruLiveApps", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentUser>()));
        }

        /// <inheritdoc />
        public override string Category => "Adapters";

        /// <inheritdoc />
        public override string SubCategory => "MostRecentLiveApps";

        /// <summary>
        /// Gets the most recently used users, the most recent first.
        /// </summary>
        public IList<RecentUser> MostRecentUsers => mostRecentlyUsed.Value.ToList();

        /// <summary>
        /// Puts <paramref name="recentUser"/> first in the list, replacing an earlier entry of the
        /// same user name.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="recentUser">The user and the region it connected to.</param>
        public void AddUsed(string username, RecentUser recentUser)
        {
            IList<RecentUser> mru = mostRecentlyUsed.Value;
            RecentUser matched = mru.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            if (matched != null)
            {
                mru.Remove(matched);
            }

            mru.Insert(0, recentUser);
            mostRecentlyUsed.Value = mru.Take(MaxItemCount).ToList();
        }

        /// <summary>
        /// Gets the entry of <paramref name="username"/>, or null when the user is not in the list.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <returns>The entry, or null.</returns>
        public RecentUser GetMostRecentUser(string username)
        {
            return mostRecentlyUsed.Value.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A Live Apps user and the region it last connected to.
        /// </summary>
        [Serializable]
        [PersistenceVersion(1, 0)]
        internal class RecentUser
        {
            public string Username { get; set; }

            public string Region { get; set; }
        }
    }
}
