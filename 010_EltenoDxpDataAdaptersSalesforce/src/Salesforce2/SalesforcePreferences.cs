/*
 * Declares three server-scoped string preferences under Connectors/Salesforce: consumer key,
 * consumer secret and redirect ports. Each one defaults to an empty string, and its current value
 * is exposed through a read-only property.
 */
namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;

    [PersistenceVersion(1, 0)]
    internal sealed class SalesforcePreferences : CustomPreference
    {
        private const string CategoryName = "Connectors";
        private const string SubCategoryName = "Salesforce";
        /// <summary>
        /// The stored names differ from the C# property names, so ClientId is registered as
        /// "ConsumerKey" and ClientSecret as "ConsumerSecret".
        /// </summary>
        private const string ClientIdProperty = "ConsumerKey";
        private const string ClientSecretProperty = "ConsumerSecret";
        private const string RedirectPortsProperty = "RedirectPorts";

        private readonly PreferenceProperty<string> clientId;
        private readonly PreferenceProperty<string> clientSecret;
        private readonly PreferenceProperty<string> redirectPorts;

        public SalesforcePreferences()
        {
            // AddPreference returns the registered property, which is kept in a field so the
            // getters below can read its Value. All three properties use version "1.0", Server
            // scope, UserGroup usage and an empty-string default.
            this.clientId =  this.AddPreference(new PreferenceProperty<string>(ClientIdProperty, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, string.Empty));
            this.clientSecret = this.AddPreference(new PreferenceProperty<string>(ClientSecretProperty, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, string.Empty));
            this.redirectPorts = this.AddPreference(new PreferenceProperty<string>(RedirectPortsProperty, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, string.Empty));
        }

        /// <inheritdoc />
        public override string Category
        {
            get
            {
                return CategoryName;
            }
        }

        /// <inheritdoc />
        public override string SubCategory
        {
            get
            {
                return SubCategoryName;
            }
        }

        public string ClientId
        {
            // Unless a value has been set, this yields the empty-string default rather than null.
            get { return this.clientId.Value; }
        }

        public string ClientSecret
        {
            get { return this.clientSecret.Value; }
        }

        public string RedirectPorts
        {
            get { return this.redirectPorts.Value; }
        }
    }
}
