namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;

    /// <summary>
    /// Defines the SqlServer preferences.
    /// </summary>
    [PersistenceVersion(1, 0)]
    internal sealed class SqlServerPreferences : CustomPreference
    {
        /// <summary>
        /// The timeout property name.
        /// </summary>
        private const string ConnectionTimeoutProperty = "ConnectionTimeout";
        /// <summary>
        /// Key under which the command timeout is stored; renaming it would lose values already
        /// saved under the old key.
        /// </summary>
        private const string CommandTimeoutProperty = "CommandTimeout";

        /// <summary>
        /// The <c>TimeOut</c> preference property.
        /// </summary>
        private readonly PreferenceProperty<int> connectionTimeout;
        /// <summary>
        /// The command timeout preference, stored alongside the connection timeout.
        /// </summary>
        private readonly PreferenceProperty<int> commandTimeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerPreferences"/> class.
        /// </summary>
        public SqlServerPreferences()
        {
            // Defaults to 120 when no value is saved; the value is stored in a file and shown to
            // users.
            this.connectionTimeout = this.AddPreference<int>(new PreferenceProperty<int>(ConnectionTimeoutProperty, "1.0", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, 120));
            // Defaults to 1800 when no value is saved, fifteen times the connection timeout
            // default.
            this.commandTimeout = this.AddPreference<int>(new PreferenceProperty<int>(CommandTimeoutProperty, "1.0", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, 1800));
        }

        /// <inheritdoc />
        public override string SubCategory
        {
            // Together with Category, this decides where the settings show up in the preferences.
            get { return "Microsoft SQL Server"; }
        }

        /// <inheritdoc />
        public override string Category
        {
            get { return "Connectors"; }
        }

        /// <summary>
        /// Gets the connection timeout.
        /// </summary>
        public int ConnectionTimeout
        {
            get
            {
                return this.connectionTimeout.Value;
            }
        }

        /// <summary>
        /// Gets the command timeout.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return this.commandTimeout.Value;
            }
        }
    }
}
