using System;

using log4net;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    /// <summary>
    /// Provides configuration setting values that control execution of
    /// data functions when using the S-PLUS execution engine.
    /// </summary>
    /// <seealso cref="Elteno.Dxp.Framework.Preferences.PreferenceBase" />
    [PersistenceVersion(8, 0), DoNotUseOutsideAssembly]
    internal sealed class SPlusExecutorSettingsPreference : PreferenceBase
    {
        readonly PreferenceProperty<string> snextUrl;

        readonly PreferenceProperty<string> splusUrl;

        readonly PreferenceProperty<string> rlangUrl;

        readonly PreferenceProperty<string> sasUrl;

        readonly PreferenceProperty<string> matlabUrl;

        /// <summary>
        /// Default value for <see cref="ConnectTimeout"/>, in seconds.
        /// </summary>
        public const int DefaultConnectionTimeoutSeconds = 10;

        /// <summary>
        /// Stored in seconds; ConnectTimeout converts it to a TimeSpan.
        /// </summary>
        readonly PreferenceProperty<int> connectTimeoutSeconds;

        public SPlusExecutorSettingsPreference()
        {
            // Every server URL defaults to empty, which IsEnabled in the executor reads as no
            // configured server.
            snextUrl = AddPreference(new PreferenceProperty<string>("TIBCO Enterprise Runtime for R URL", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
            splusUrl = AddPreference(new PreferenceProperty<string>("S-PLUS URL", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
            rlangUrl = AddPreference(new PreferenceProperty<string>("R URL", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
            sasUrl = AddPreference(new PreferenceProperty<string>("SAS® Software URL", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
            matlabUrl = AddPreference(new PreferenceProperty<string>("MATLAB® URL", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
            connectTimeoutSeconds = AddPreference(new PreferenceProperty<int>("Server Connect Timeout Seconds", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultConnectionTimeoutSeconds));
        }

        /// <summary>
        /// The TIBCO Enterprise Runtime for R server URL.
        /// </summary>
        public string SnextUrl
        {
            get { return snextUrl.Value; }
        }

        /// <summary>
        /// The S-PLUS server URL.
        /// </summary>
        public string SUrl
        {
            get { return splusUrl.Value; }
        }

        /// <summary>
        /// The GNU R server URL.
        /// </summary>
        public string RUrl
        {
            get { return rlangUrl.Value; }
        }

        /// <summary>
        /// The SAS server URL.
        /// </summary>
        public string SasUrl
        {
            get { return sasUrl.Value; }
        }

        /// <summary>
        /// The MATLAB server URL.
        /// </summary>
        public string MatlabUrl
        {
            get { return matlabUrl.Value; }
        }

        /// <summary>
        /// The maximum amount of time to allow for connecting to a remote
        /// statistics server.
        /// </summary>
        public TimeSpan ConnectTimeout => TimeSpan.FromSeconds(this.connectTimeoutSeconds.Value);

        public override string Category { get { return "Elteno Statistics Services"; } }
        public override string SubCategory { get { return "StatisticsServices"; } }
    }
}
