/*
 * Builds a read-only description of a data source type in one of two ways: from the record
 * returned by the server's SOAP service, or as a placeholder that carries only a type name the
 * server does not know. The SOAP constructor copies the plain fields directly. It passes the three
 * free-text settings through case-insensitive parsers that map them onto enums, and missing or
 * unrecognised text becomes Unknown instead of failing. The placeholder constructor sets every
 * enum to Unknown and fills the display name and URL pattern with localized text built from the
 * type name.
 */
using System.Globalization;

namespace Elteno.Dxp.Data.InformationModel
{
    internal sealed class DataSourceType
    {
        /// <summary>
        /// Shared by the three static parsers, which use it to log unrecognised server values at
        /// error level.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataSourceType));

        /// <summary>
        /// Unknown is produced when the server sends blank or unrecognised text, and it is always
        /// used for placeholder types.
        /// </summary>
        internal enum UserAuthenticationBehaviorType
        {
            Required,
            Supported,
            Unsupported,
            Unknown
        }

        /// <summary>
        /// Has the same four values as the user authentication enum and is parsed the same way from
        /// the server's username/password setting.
        /// </summary>
        internal enum UsernamePasswordBehaviorType
        {
            Required,
            Supported,
            Unsupported,
            Unknown
        }

        /// <summary>
        /// Marks the type as present on the server. The ping command, sizes and timeout are taken
        /// as sent, while the three text settings go through the Create* parsers, so a bad value
        /// becomes Unknown.
        /// </summary>
        [Internal.DoNotUseOutsideAssemblyAttribute]
        internal DataSourceType(Services.ZalviniaSoapServices.DataSourceType type)
        {
            TypeName = type.typeName;
            DisplayName = type.displayName;
            UrlPattern = type.urlPattern;
            PingCommand = type.pingCommand;
            BatchSize = type.batchSize;
            FetchSize = type.fetchSize;
            IsPresentOnTheServer = true;
            CredentialsTimeout = type.credentialsTimeout;
            AuthenticationMethod = CreateAuthenticationMethod(type.authenticationMethod);
            UserAuthenticationBehavior = CreateUserAuthenticationBehavior(type.userAuthentication);
            UsernamePasswordBehavior = CreateUsernamePasswordBehavior(type.usernamePassword);
        }

        internal DataSourceType(string typeName)
        {
            // Used for a type name the server does not know. PingCommand stays null and FetchSize,
            // BatchSize and CredentialsTimeout stay 0, so IsPresentOnTheServer tells callers
            // whether those values mean anything.
            TypeName = typeName;
            DisplayName = Internal.Utilities.Localization.Format(Data.Properties.Resources.IsDataSourceTypeNotPresentOnServerDisplayName, typeName);
            UrlPattern = Internal.Utilities.Localization.Format(Data.Properties.Resources.IsDataSourceTypeNotPresentOnServerExplanation, typeName);
            IsPresentOnTheServer = false;
            AuthenticationMethod = AuthenticationMethod.Unknown;
            UserAuthenticationBehavior = UserAuthenticationBehaviorType.Unknown;
            UsernamePasswordBehavior = UsernamePasswordBehaviorType.Unknown;
        }

        public string TypeName { get; }

        public string DisplayName { get; }

        public string UrlPattern { get; }

        public string PingCommand { get; }

        public int FetchSize { get; }

        public int BatchSize { get; }

        public bool IsPresentOnTheServer { get; }

        public int CredentialsTimeout { get; }

        public AuthenticationMethod AuthenticationMethod { get; }

        public UserAuthenticationBehaviorType UserAuthenticationBehavior { get; }

        public UsernamePasswordBehaviorType UsernamePasswordBehavior { get; }

        private static AuthenticationMethod CreateAuthenticationMethod(string authenticationMethod)
        {
            // Null or blank text counts as not set and returns Unknown without logging.
            if (string.IsNullOrWhiteSpace(authenticationMethod))
            {
                return Data.InformationModel.AuthenticationMethod.Unknown;
            }

            // ToUpperInvariant makes the match case-insensitive and independent of culture, so
            // "OAuth2" and "oauth2" both reach the OAUTH2 case.
            switch (authenticationMethod.ToUpperInvariant())
            {
                case "USERNAME-PASSWORD":
                    return Data.InformationModel.AuthenticationMethod.UsernamePassword;
                case "OAUTH2":
                    return Data.InformationModel.AuthenticationMethod.OAuth2;
                case "KERBEROS":
                    return Data.InformationModel.AuthenticationMethod.Kerberos;
                case "CUSTOM":
                    return Data.InformationModel.AuthenticationMethod.Custom;
            }

            // Any other text falls through to here, including the literal "Unknown". For example,
            // "basic" is logged when error logging is on and mapped to Unknown rather than raising
            // an error.
            if (Logger.IsErrorEnabled)
            {
                Logger.ErrorFormat(CultureInfo.InvariantCulture, "'{0}' is an unknown authentication method", authenticationMethod);
            }

            return Data.InformationModel.AuthenticationMethod.Unknown;
        }

        private static UserAuthenticationBehaviorType CreateUserAuthenticationBehavior(string userAuthenticationBehavior)
        {
            if (string.IsNullOrWhiteSpace(userAuthenticationBehavior))
            {
                return UserAuthenticationBehaviorType.Unknown;
            }

            // Matches on the invariant upper-case form. For example, "required" gives Required,
            // while "optional" falls through, is logged when error logging is on, and yields
            // Unknown.
            switch (userAuthenticationBehavior.ToUpperInvariant())
            {
                case "REQUIRED":
                    return UserAuthenticationBehaviorType.Required;
                case "SUPPORTED":
                    return UserAuthenticationBehaviorType.Supported;
                case "UNSUPPORTED":
                    return UserAuthenticationBehaviorType.Unsupported;
            }

            if (Logger.IsErrorEnabled)
            {
                Logger.ErrorFormat(CultureInfo.InvariantCulture, "'{0}' is an unknown user authentication value ", userAuthenticationBehavior);
            }

            return UserAuthenticationBehaviorType.Unknown;
        }

        private static UsernamePasswordBehaviorType CreateUsernamePasswordBehavior(string usernamePasswordBehavior)
        {
            // Parsed exactly like the user authentication setting: blank input gives Unknown
            // silently, the three known words match regardless of case, and anything else becomes
            // Unknown.
            if (string.IsNullOrWhiteSpace(usernamePasswordBehavior))
            {
                return UsernamePasswordBehaviorType.Unknown;
            }

            switch (usernamePasswordBehavior.ToUpperInvariant())
            {
                case "REQUIRED":
                    return UsernamePasswordBehaviorType.Required;
                case "SUPPORTED":
                    return UsernamePasswordBehaviorType.Supported;
                case "UNSUPPORTED":
                    return UsernamePasswordBehaviorType.Unsupported;
            }

            if (Logger.IsErrorEnabled)
            {
                Logger.ErrorFormat(CultureInfo.InvariantCulture, "'{0}' is an unknown user authentication value ", usernamePasswordBehavior);
            }

            return UsernamePasswordBehaviorType.Unknown;
        }
    }
}
