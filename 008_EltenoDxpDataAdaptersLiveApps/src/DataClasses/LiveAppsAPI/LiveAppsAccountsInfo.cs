using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI
{
    /// <summary>
    /// The accounts that a cloud user can sign in to, as the login service answers them.
    /// </summary>
    public sealed class LiveAppsAccountsInfo
    {
        /// <summary>
        /// Gets or sets the accounts of the user.
        /// </summary>
        [JsonProperty("accountsInfo")]
        public List<AccountInformation> AccountsInfo { get; set; } = new List<AccountInformation>();

        /// <summary>
        /// One account of the user.
        /// </summary>
        public sealed class AccountInformation
        {
            [JsonProperty("accountDisplayName")]
            public string AccountDisplayName { get; set; }

            [JsonProperty("accountId")]
            public string AccountId { get; set; }

            [JsonProperty("loggedInUserRole")]
            public string LoggedInUserRole { get; set; }

            [JsonProperty("subscriptionId")]
            public string SubscriptionId { get; set; }

            [JsonProperty("regions")]
            public List<string> Regions { get; set; }

            /// <summary>
            /// Returns the display name, which is what account lists show.
            /// </summary>
            public override string ToString()
            {
                return this.AccountDisplayName ?? string.Empty;
            }
        }

        /// <summary>
        /// The answer of the login service for a user with a single account.
        /// </summary>
        public sealed class SingleAccountUser
        {
            [JsonProperty("orgName")]
            public string OrgName { get; set; }
        }
    }
}
