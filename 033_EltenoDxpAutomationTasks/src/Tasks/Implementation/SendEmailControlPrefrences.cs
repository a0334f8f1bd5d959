/*
 * Declares six preference values for the send-email dialog's directory search and registers each
 * one with the base CustomPreference in the constructor. Each value is exposed through a read-only
 * property. All six are server-scoped client preferences at version "1.0", with their defaults set
 * here, and the node sits under "Automation Services" / "Send Email". The class offers no setters
 * of its own.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// Holds settings for sendemaildialog.
    /// </summary>
    [PersistenceVersionAttribute(8, 0)]
    class SendEmailControlPrefrences : CustomPreference
    {
        //
        // Fields
        //

        private readonly PreferenceProperty<string[]> searchDisplayNameFields;

        /// <summary>
        /// Defaults to a one-element array holding "mail", in the same way the display-name fields
        /// default to "displayname".
        /// </summary>
        private readonly PreferenceProperty<string[]> searchMailFields;

        /// <summary>
        /// Defaults to a filter template containing a {0} placeholder; this class returns it
        /// unformatted through SearchExpression.
        /// </summary>
        private readonly PreferenceProperty<string> searchExpression;

        /// <summary>
        /// Defaults to 100 results.
        /// </summary>
        private readonly PreferenceProperty<int> searchMaxResultCount;

        /// <summary>
        /// Defaults to true.
        /// </summary>
        private readonly PreferenceProperty<bool> isSearchEnabled;

        /// <summary>
        /// Defaults to false.
        /// </summary>
        private readonly PreferenceProperty<bool> searchAllDomains;

        //
        // Properties
        //

        /// <summary>
        /// The search display name fields.
        /// </summary>
        public string[] SearchDisplayNameFields
        {
            // Each getter reads the registered preference's Value on every call; nothing is cached
            // in this class.
            get { return searchDisplayNameFields.Value; }
        }

        /// <summary>
        /// The search mail fields.
        /// </summary>
        public string[] SearchMailFields
        {
            get { return searchMailFields.Value; }
        }

        /// <summary>
        /// The search expression.
        /// </summary>
        public string SearchExpression
        {
            get { return searchExpression.Value; }
        }

        /// <summary>
        /// The maximum size of the result set returned when searching.
        /// </summary>
        public int SearchMaxResultCount
        {
            get { return searchMaxResultCount.Value; }
        }

        /// <summary>
        /// Specifies whether to search the directory by default or not.
        /// </summary>
        public bool IsSearchEnabled
        {
            get { return isSearchEnabled.Value; }
        }

        /// <summary>
        /// Specifies whether to search all domains.
        /// </summary>
        public bool SearchAllDomains
        {
            get { return searchAllDomains.Value; }
        }

        /// <summary>
        /// Defines the category of the preference node.
        /// </summary>
        public override string Category
        {
            get
            {
                // TaskViewsPreferences returns the same category string, so both nodes share one
                // category.
                return "Automation Services";
            }
        }

        /// <summary>
        /// Defines the sub category of the preference node.
        /// </summary>
        public override string SubCategory
        {
            get
            {
                return "Send Email";
            }
        }

        //
        // Construction
        //

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public SendEmailControlPrefrences()
        {
            // Every field is readonly and assigned only here, so a new preference needs both a
            // field and an AddPreference call in this constructor. A getter whose field was never
            // assigned would throw NullReferenceException.
            searchDisplayNameFields = base.AddPreference<string[]>(
                new PreferenceProperty<string[]>(
                    "SearchDisplayNameFields",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    new[] { "displayname" }));

            searchMailFields = base.AddPreference<string[]>(
                new PreferenceProperty<string[]>(
                    "SearchMailFields",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    new[] { "mail" }));

            // Built as a local first so the IgnoreUserValue initializer is set before
            // registration. Only this entry and SearchMaxResultCount set that flag.
            var searchExp = new PreferenceProperty<string>(
                    "SearchExpression",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    "(&(objectCategory=person)(displayname=*{0}*)(homemdb=*)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))")
            {
                IgnoreUserValue = true
            };
            searchExpression = base.AddPreference<string>(searchExp);

            // Same pattern as the search expression: IgnoreUserValue is set before AddPreference,
            // with a default of 100.
            var maxSearch = new PreferenceProperty<int>(
                    "SearchMaxResultCount",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    100)
            {
                IgnoreUserValue = true
            };

            searchMaxResultCount = base.AddPreference<int>(maxSearch);

            // The type argument for AddPreference is inferred from the PreferenceProperty<bool>
            // argument, so no explicit <bool> is needed here.
            isSearchEnabled = AddPreference(
                new PreferenceProperty<bool>(
                    "IsSearchEnabled",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    true));

            // Registered last with a default of false and without IgnoreUserValue, like the other
            // three plain entries.
            searchAllDomains = AddPreference(
                new PreferenceProperty<bool>(
                    "SearchAllDomains",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    false));
        }
    }
}
