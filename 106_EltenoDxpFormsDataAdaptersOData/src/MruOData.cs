using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.OData;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.OData {
    /// <summary>
    /// List most recently used OData Resource.
    /// </summary>
    [PersistenceVersion(1, 0)]
    sealed class MruOData : CustomPreference {
        /// <summary>
        /// Entries beyond this count are dropped when a service is added.
        /// </summary>
        private const int MaxItemCount = 8;

        /// <summary>
        /// Entries are kept newest first, and a service address appears at most once, compared
        /// case-insensitively.
        /// </summary>
        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MruOData() : base() {
            mostRecentlyUsed = AddPreference(
                new PreferenceProperty<IList<RecentServer>>("MruOData", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
        }

        /// <summary>
        /// Override Category property
        /// </summary>
        public override string Category {
            get {
                return "Adapters";
            }
        }

        /// <summary>
        /// Returns the most recently used server
        /// </summary>
        public IList<string> MostRecentServers {
            get {
                // Index 0 is the most recently used service, which the dialog selects by default.
                return this.mostRecentlyUsed.Value.Select(x => x.ServiceUrl).ToList();
            }
        }

        /// <summary>
        /// Override SubCategory property
        /// </summary>
        public override string SubCategory {
            get {
                return "MostRecentODada";
            }
        }

        /// <summary>
        /// Adds a server name last used.
        /// </summary>
        public void AddUsed(string serviceURL, ODataAuthenticationMethod authenticationMethod, string userName) {
            // A repeated address is moved to the front with its latest method and user name rather
            // than added again, so the list never holds a duplicate.
            IList<RecentServer> mru = mostRecentlyUsed.Value;
            RecentServer matched = mru.Where(x => x.ServiceUrl.Equals(serviceURL, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (matched != null) {
                matched.AuthenticationMethod = (int)authenticationMethod;
                matched.UserName = userName;
                mru.Remove(matched);
                mru.Insert(0, matched);
            } else {
                RecentServer newRecentServer = new RecentServer();
                newRecentServer.ServiceUrl = serviceURL;
                newRecentServer.AuthenticationMethod = (int)authenticationMethod;
                newRecentServer.UserName = userName;
                mru.Insert(0, newRecentServer);
            }
            // With 8 entries and a new address, the new one goes to index 0 and the former last
            // entry is dropped.
            mostRecentlyUsed.Value = mru.Take(MaxItemCount).ToList();
        }

        /// <summary>
        /// Get the most recently used authentication by service url.
        /// </summary>
        /// <param name="serviceURL"></param>
        /// <returns></returns>
        public ODataAuthenticationMethod GetMostRecentAuthenticationByServiceURL(string serviceURL) {
            // An unknown address or an empty list gives Anonymous.
            var result = mostRecentlyUsed.Value.Where(x => x.ServiceUrl.Equals(serviceURL, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (result != null) {
                return (ODataAuthenticationMethod)result.AuthenticationMethod;
            } else {
                return ODataAuthenticationMethod.Anonymous;
            }
        }

        /// <summary>
        /// Get the most recently used user name by service url.
        /// </summary>
        /// <param name="serviceURL"></param>
        /// <returns></returns>
        public string GetMostRecentUserNameByServiceURL(string serviceURL) {
            var result = mostRecentlyUsed.Value.Where(x => x.ServiceUrl.Equals(serviceURL, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (result != null) {
                return result.UserName;
            } else {
                // An unknown address gives an empty string, never null.
                return string.Empty;
            }
        }

        /// <summary>
        /// Most recently used OData service with authentication information and user name.
        /// </summary>
        [Serializable]
        [PersistenceVersion(1, 0)]
        internal class RecentServer {
            public string ServiceUrl { get; set; }
            /// <summary>
            /// Stored as the integer value of ODataAuthenticationMethod and cast back when read.
            /// </summary>
            public int AuthenticationMethod { get; set; }
            public string UserName { get; set; }
        }
    }
}
