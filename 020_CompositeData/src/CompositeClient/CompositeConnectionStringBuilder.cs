/*
 * Collects connection options for a client driver, keeping each one both in a private field and in
 * the base DbConnectionStringBuilder dictionary, so designers and ConnectionString see the same
 * values. ParseConnectionString splits a connection string with a temporary builder and routes
 * each key through setProperty, which rejects unknown keys. The password and a parsed access token
 * are held in encoded hex form by encodePassword, and are turned back into bytes only when encode
 * writes the login rows. setAndValidateCertificate must supply the server certificate before
 * encode runs for a password login, and Validate checks the required options for each
 * authentication type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using Composite.Data.Common;
using Composite.Data.Security;
using Console = System.Console;
using Convert = System.Convert;

namespace Composite.Data.CompositeClient
{
    public class CompositeConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// These six int options use -1 to mean not set. Their getters then return the matching
        /// DEFAULT_ constant, while the int overload of encode writes nothing for -1. For example,
        /// with no port key Port reads 9401, but no port row is sent.
        /// </summary>
        private int port = -1;
        private int requestTimeout = -1;
        private int connectTimeout = -1;
        private int sessionTimeout = -1;
        private int pingInterval = -1;
        private int pingTimeoutWindow = -1;
        /// <summary>
        /// Holds the exact text given to the string constructor and is what GetConnectionString
        /// returns; the parameterless constructor leaves it empty.
        /// </summary>
        private readonly string localConnectionString = "";
        private string ssoType = "";
        private string spn = "";
        /// <summary>
        /// Unlike most options, these two start enabled or as text. encode writes enableFlood
        /// through bool.ToString and writes stripDuplicates exactly as stored.
        /// </summary>
        private bool enableFlood = true;
        private string stripDuplicates = "false";
        /// <summary>
        /// Default TLS version; the TlsVersion getter also falls back to TLSV12 when the field is
        /// set to null.
        /// </summary>
        private string tlsVersion = TLSV12;

        /// <summary>
        /// Message lookup that supplies the text of the exceptions thrown by ParseConnectionString,
        /// encode and ConvertToBool.
        /// </summary>
        private static readonly ADONetMessages rb =
            ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

        /// <summary>
        /// Passed to each TEAV that encodePassword and decodePasswordBytes construct, so encoding
        /// and decoding start from the same array.
        /// </summary>
        private static readonly sbyte[] STR = new sbyte[16];
        private const int DEFAULT_PORT = 9401;
        private const int DEFAULT_FETCH_ROWS = 500;
        private const int DEFAULT_FETCH_BYTES = 131072;
        private const int DEFAULT_REQUEST_TIMEOUT = 0;
        private const int DEFAULT_CONNECT_TIMEOUT = 30;
        private const int DEFAULT_SESSION_TIMEOUT = 0;
        private const int DEFAULT_PING_INTERVAL = 0;
        private const int DEFAULT_PING_TIMEOUT_WINDOW = 0;

        /// <summary>
        /// Read by the TraceLevel getter only when the field is null.
        /// </summary>
        private static readonly string DEFAULT_TRACE_LEVEL = LoggerFields.OFF;

        public static readonly string SSO_KERBEROS = "Kerberos";
        public static readonly string SSO_NTLM = "NTLM";
        public static readonly string SSO_DISABLED = "(Disabled)";
        public static readonly string TLSV1 = "TLSv1";
        public static readonly string TLSV11 = "TLSv1.1";
        public static readonly string TLSV12 = "TLSv1.2";

        /// <summary>
        /// Clear empties the base dictionary before Init writes the defaults through the property
        /// setters. The order matters because DelegateOauth2flowToServer reads only its dictionary
        /// entry, so that entry must exist before anything reads it.
        /// </summary>
        public CompositeConnectionStringBuilder()
        {
            Clear();
            Init();
        }

        /// <summary>
        /// Backing fields for the properties below. Each setter writes the field and mirrors the
        /// value into the base dictionary. encode reads the fields directly, so a null field means
        /// the option is left out of the wire rows.
        /// </summary>
        private string host;
        private string user;
        private string password;
        private string certificate;
        private string domain;
        private string catalog;
        private string dataSource;
        private string traceLevel;
        private string traceFolder;
        private bool isErrorLoggingEnabled;
        private int statusInterval;
        private string tracePerf;
        private string testMode;
        private string locale;
        private string paramMode;
        private string sessionToken;
        private string user_Tokens;
        private string alternateSecurityCredentials;
        private string unsupportedMode;
        private string commitFailure;
        private string compensate;
        private string commitInterrupt;
        private string registerOutputCursors;
        private bool encrypt;
        private bool validateRemoteCert;
        private bool enableKeepAlive;
        private bool validateRemoteHostname;
        private string caseSensitive;
        private string ignoreTrailingSpaces;
        private string enableReconnectOnError;
        private bool pooling;
        private uint minPoolSize;
        private uint maxPoolSize;
        private uint connectionLifetime;
        private string reservedKeywords;
        private bool nometadata;
        private bool enableFastExec;
        private bool stripTrailingZeros;
        private string keyStoreFile;
        private string keyStorePass;
        private string accessToken;
        private string idToken;
        private string refreshToken;
        /// <summary>
        /// Dictionary key for the one option that has no backing field; the property and
        /// setProperty both use this name.
        /// </summary>
        private const string PROP_DelegateOauth2flowToServer = "DelegateOauth2flowToServer";

        [Category("Connection")]
        [Description("The host of TIBCO Data Virtualization Server")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Host
        {
            get { return host; }
            // Assigning null through the base indexer removes the key from the dictionary, so a
            // null Host leaves no Host entry in ConnectionString.
            set
            {
                host = value;
                this["Host"] = value;
            }
        }

        [Category("Connection")]
        [DisplayName("Port")]
        [Description("The port number")]
        [DefaultValue(DEFAULT_PORT)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int Port
        {
            // Falls back to DEFAULT_PORT only while the field holds -1. Any other value, including
            // 0, is returned as set.
            get
            {
                if (port != -1)
                {
                    return port;
                }
                return DEFAULT_PORT;
            }
            set
            {
                port = value;
                this["Port"] = value;
            }
        }

        [Category("Connection")]
        [Description("The user name for login")]
        [ReadOnly(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string User
        {
            get { return user; }
            set
            {
                user = value;
                this["User"] = value;
            }
        }

        [Category("Connection")]
        [Description("The password for login")]
        [ReadOnly(false)]
        [PasswordPropertyText(true)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Password
        {
            // The getter returns the encoded hex form held in the field. The setter stores the
            // encoded form in the field and writes the dictionary entry.
            get { return password; }
            set
            {
                password = value == null ? null : encodePassword(value);
                this["Password"] = value;
            }
        }

        [Category("Connection")]
        [Description("The domain name")]
        [ReadOnly(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Domain
        {
            get { return domain; }
            set
            {
                domain = value;
                this["Domain"] = value;
            }
        }

        [Category("Connection")]
        [DisplayName("Catalog")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Catalog
        {
            get { return catalog; }
            set
            {
                catalog = value;
                this["Catalog"] = value;
            }
        }

        [Category("Connection")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                this["DataSource"] = value;
            }
        }

        [Category("Test")]
        [Description("if true,it will in the test mode")]
        [Browsable(false)]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string TestMode
        {
            get { return testMode; }
            set
            {
                testMode = value;
                this["TestMode"] = value;
            }
        }

        [Category("Debug")]
        [Description("There're six levels:'off','fatal','error','warn','info','debug','all'")]
        [DefaultValue("off")]
        [TypeConverter(typeof(TraceLevelConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string TraceLevel
        {
            // Returns DEFAULT_TRACE_LEVEL only when the field is null. Init sets the field to off,
            // so after construction null arises only from an explicit null assignment.
            get
            {
                if (traceLevel != null)
                {
                    return traceLevel;
                }

                return DEFAULT_TRACE_LEVEL;
            }
            set
            {
                traceLevel = value;
                this["TraceLevel"] = value;
            }
        }

        [Category("Debug")]
        [Description("")]
        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string TraceFolder
        {
            // Reading never gives null, because a null field becomes an empty string. encode reads
            // the field instead and omits the row when it is null.
            get
            {
                if (traceFolder != null)
                {
                    return traceFolder;
                }

                return "";
            }
            set
            {
                traceFolder = value;
                this["TraceFolder"] = value;
            }
        }

        /// <summary>
        /// ParseConnectionString checks this flag to decide whether to echo an unknown key to the
        /// console before throwing. setProperty sets the field directly, so a parsed value leaves
        /// no dictionary entry.
        /// </summary>
        [Category("Debug")]
        [Description("")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool ErrorLoggingEnabled
        {
            get { return isErrorLoggingEnabled; }
            set
            {
                isErrorLoggingEnabled = value;
                this["ErrorLoggingEnabled"] = value;
            }
        }

        [Category("Debug")]
        [Description("")]
        [DefaultValue(0)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int StatusInterval
        {
            get { return statusInterval; }
            set
            {
                statusInterval = value;
                this["StatusInterval"] = value;
            }
        }

        /// <summary>
        /// True only when TraceLevel equals LoggerFields.DEBUG or LoggerFields.ALL under
        /// case-sensitive string.Equals; debug uses it to decide whether to print.
        /// </summary>
        [Category("Debug")]
        [Description("This value is readonly.")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool DebugEnabled => TraceLevel.Equals(LoggerFields.DEBUG) || TraceLevel.Equals(LoggerFields.ALL);

        [Category("Debug")]
        [Description("This value is for performance trace.")]
        [DefaultValue("off")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string TracePerf
        {
            get { return tracePerf; }
            set
            {
                tracePerf = value;
                this["TracePerf"] = value;
            }
        }

        /// <summary>
        /// When set through setProperty, the field holds the hex form from encodePassword, which is
        /// the form encode decodes. This property setter stores its value unchanged.
        /// </summary>
        [Category("Advanced")]
        [Description("OAuth2 AccessToken")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string AccessToken
        {
            get { return accessToken; }
            set
            {
                accessToken = value;
                this["AccessToken"] = value;
            }
        }

        [Category("Advanced")]
        [Description("OAuth2 ID Token")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string IdToken
        {
            get { return idToken; }
            set
            {
                idToken = value;
                this["IdToken"] = value;
            }
        }

        [Category("Advanced")]
        [Description("OAuth2 Refresh Token")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string RefreshToken
        {
            get { return refreshToken; }
            set
            {
                refreshToken = value;
                this["RefreshToken"] = value;
            }
        }

        [Category("Advanced")]
        [Description("Delegate Oauth2flow To Server")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool DelegateOauth2flowToServer
        {
            // Converts whatever object the dictionary entry holds with Convert.ToBoolean. It
            // relies on Init having written false first, because reading the base indexer for a
            // missing key throws.
            get { return Convert.ToBoolean(this[PROP_DelegateOauth2flowToServer]); }
            set { this[PROP_DelegateOauth2flowToServer] = value; }
        }

        [Category("Advanced")]
        [Description("Request timeout")]
        [DefaultValue(DEFAULT_REQUEST_TIMEOUT)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int RequestTimeout
        {
            // Reads 0 by default. encode uses the field instead, so the requestTimeout row is sent
            // only after a value has been set.
            get
            {
                if (requestTimeout != -1)
                {
                    return requestTimeout;
                }

                return DEFAULT_REQUEST_TIMEOUT;
            }
            set
            {
                requestTimeout = value;
                this["RequestTimeout"] = value;
            }
        }

        [Category("Advanced")]
        [Description("Connection timeout")]
        [DefaultValue(DEFAULT_CONNECT_TIMEOUT)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int ConnectTimeout
        {
            // Example: when unset this reads 30; after ConnectTimeout = 15 it reads 15, and encode
            // sends connectTimeout as 15.
            get
            {
                if (connectTimeout != -1)
                {
                    return connectTimeout;
                }

                return DEFAULT_CONNECT_TIMEOUT;
            }
            set
            {
                connectTimeout = value;
                this["ConnectTimeout"] = value;
            }
        }

        [Category("Advanced")]
        [Description("Session timeout")]
        [DefaultValue(DEFAULT_SESSION_TIMEOUT)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int SessionTimeout
        {
            get
            {
                if (sessionTimeout != -1)
                {
                    return sessionTimeout;
                }

                return DEFAULT_SESSION_TIMEOUT;
            }
            set
            {
                sessionTimeout = value;
                this["SessionTimeout"] = value;
            }
        }

        [Category("Advanced")]
        [Description("locale value")]
        [DefaultValue("en-us")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Locale
        {
            get { return locale; }
            set
            {
                locale = value;
                this["Locale"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string ParamMode
        {
            get { return paramMode; }
            set
            {
                paramMode = value;
                this["ParamMode"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string SessionToken
        {
            get { return sessionToken; }
            set
            {
                sessionToken = value;
                this["SessionToken"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string UnsupportedMode
        {
            get { return unsupportedMode; }
            set
            {
                unsupportedMode = value;
                this["UnsupportedMode"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string CommitFailure
        {
            get { return commitFailure; }
            set
            {
                commitFailure = value;
                this["CommitFailure"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Compensate
        {
            get { return compensate; }
            set
            {
                compensate = value;
                this["Compensate"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string CommitInterrupt
        {
            get { return commitInterrupt; }
            set
            {
                commitInterrupt = value;
                this["CommitInterrupt"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string RegisterOutputCursors
        {
            get { return registerOutputCursors; }
            set
            {
                registerOutputCursors = value;
                this["RegisterOutputCursors"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string ReservedKeywords
        {
            get { return reservedKeywords; }
            // The only setter here that does not write the dictionary. setProperty accepts the
            // reservedkeywords key without storing it, so this value comes only from code.
            set { reservedKeywords = value; }
        }

        [Category("Advanced")]
        [Description("Enable Connection KeepAlive")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool EnableKeepAlive
        {
            get { return enableKeepAlive; }
            set
            {
                enableKeepAlive = value;
                this["EnableKeepAlive"] = value;
            }
        }

        [Category("Security")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string AlternateSecurityCredentials
        {
            get { return alternateSecurityCredentials; }
            set
            {
                alternateSecurityCredentials = value;
                this["AlternateSecurityCredentials"] = value;
            }
        }

        [Category("Security")]
        [Description("If use SSL, the value should be true ,else false.")]
        [Browsable(true)]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool Encrypt
        {
            get { return encrypt; }
            set
            {
                encrypt = value;
                this["Encrypt"] = value;
            }
        }

        [Category("Security")]
        [Description("")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string User_Tokens
        {
            get { return user_Tokens; }
            set
            {
                user_Tokens = value;
                this["User_Tokens"] = value;
            }
        }

        [Category("Security")]
        [Description("Three Values: '(Disabled)', 'Kerberos', 'NTLM'.")]
        [DefaultValue("(Disabled)")]
        [TypeConverter(typeof(IntegratedSecurityConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Integrated_Authentication
        {
            // setProperty assigns ssoType directly for the integrated_authentication and sso keys,
            // bypassing this setter. Parsed values therefore reach the platform check, encode and
            // GetProperties, but not the dictionary.
            get
            {
                if (ssoType != null)
                {
                    return ssoType;
                }

                return SSO_DISABLED;
            }
            set
            {
                ssoType = value;
                this["Integrated_Authentication"] = value;
            }
        }

        [Category("Security")]
        [Description("Only for 'Kerberos' option.")]
        [ReadOnly(true)]
        [DisplayName("Kerberos SPN")]
        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Spn
        {
            get { return spn; }
            set
            {
                spn = value;
                // The dictionary key is the display name Kerberos SPN rather than the property
                // name, the same name GetProperties matches descriptors on.
                this["Kerberos SPN"] = value;
            }
        }

        [Category("Security")]
        [Description("Three Values: 'TLSv1.2', 'TLSv1.1', 'TLSv1'.")]
        [DefaultValue("TLSv1.2")]
        [TypeConverter(typeof(TlsVersionConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string TlsVersion
        {
            set
            {
                tlsVersion = value;
                // Writes the dictionary under the key tlsVersion, spelled with a lowercase first
                // letter unlike the other keys.
                this["tlsVersion"] = value;
            }
            get
            {
                if (tlsVersion != null)
                {
                    return tlsVersion;
                }

                return TLSV12;
            }
        }

        [Category("Security")]
        [Description("If validate remote server certification, the value should be true, else false.")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool ValidateRemoteCert
        {
            get { return validateRemoteCert; }
            set
            {
                validateRemoteCert = value;
                this["ValidateRemoteCert"] = value;
            }
        }

        [Category("Security")]
        [Description("If validate remote host name, the value should be true ,else false.")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool ValidateRemoteHostname
        {
            get { return validateRemoteHostname; }
            set
            {
                validateRemoteHostname = value;
                this["ValidateRemoteHostname"] = value;
            }
        }

        [Category("Security")]
        [Description("Keystore file for encrypt connection.")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string KeyStoreFile
        {
            get { return keyStoreFile; }
            set
            {
                keyStoreFile = value;
                this["KeyStoreFile"] = value;
            }
        }

        [Category("Security")]
        [Description("Keystore file password.")]
        [PasswordPropertyText(true)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string KeyStorePass
        {
            get { return keyStorePass; }
            set
            {
                keyStorePass = value;
                this["KeyStorePass"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string CaseSensitive
        {
            get { return caseSensitive; }
            set
            {
                caseSensitive = value;
                this["CaseSensitive"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string IgnoreTrailingSpaces
        {
            get { return ignoreTrailingSpaces; }
            set
            {
                ignoreTrailingSpaces = value;
                this["IgnoreTrailingSpaces"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool EnableFastExec
        {
            get { return enableFastExec; }
            set
            {
                enableFastExec = value;
                this["EnableFastExec"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool NoMetadata
        {
            get { return nometadata; }
            set
            {
                nometadata = value;
                this["NoMetadata"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool EnableFlood
        {
            get { return enableFlood; }
            set
            {
                enableFlood = value;
                this["EnableFlood"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string StripDuplicates
        {
            get { return stripDuplicates; }
            set
            {
                stripDuplicates = value;
                this["StripDuplicates"] = value;
            }
        }

        [Category("Advanced")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool StripTrailingZeros
        {
            get { return stripTrailingZeros; }
            set
            {
                stripTrailingZeros = value;
                this["StripTrailingZeros"] = value;
            }
        }

        [Category("Advanced")]
        [DefaultValue("false")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string EnableReconnectOnError
        {
            get { return enableReconnectOnError; }
            set
            {
                enableReconnectOnError = value;
                this["EnableReconnectOnError"] = value;
            }
        }

        [Category("Advanced")]
        [DefaultValue(DEFAULT_PING_INTERVAL)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int PingInterval
        {
            get
            {
                if (pingInterval != -1)
                {
                    return pingInterval;
                }

                return DEFAULT_PING_INTERVAL;
            }
            set
            {
                pingInterval = value;
                this["PingInterval"] = value;
            }
        }

        [Category("Advanced")]
        [DefaultValue(DEFAULT_PING_TIMEOUT_WINDOW)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int PingTimeoutWindow
        {
            get
            {
                if (pingTimeoutWindow != -1)
                {
                    return pingTimeoutWindow;
                }

                return DEFAULT_PING_TIMEOUT_WINDOW;
            }
            set
            {
                pingTimeoutWindow = value;
                this["PingTimeoutWindow"] = value;
            }
        }

        /// <summary>
        /// MinPoolSize, MaxPoolSize and ConnectionLifetime are unsigned, so uint.Parse in
        /// setProperty throws on negative text such as -1. encode writes none of the three.
        /// </summary>
        [Category("Pooling")]
        [DisplayName("MinPoolSize")]
        [Description("The minimum number of connections allowed in the pool.")]
        [DefaultValue(0)]
        [RefreshProperties(RefreshProperties.All)]
        public uint MinimumPoolSize
        {
            get { return minPoolSize; }
            set
            {
                minPoolSize = value;
                this["MinPoolSize"] = value;
            }
        }

        [Category("Pooling")]
        [DisplayName("MaxPoolSize")]
        [Description("The maximum number of connections allowed in the pool.")]
        [DefaultValue(100)]
        [RefreshProperties(RefreshProperties.All)]
        public uint MaximumPoolSize
        {
            get { return maxPoolSize; }
            set
            {
                maxPoolSize = value;
                this["MaxPoolSize"] = value;
            }
        }

        [Category("Pooling")]
        [DisplayName("ConnectionLifetime")]
        [Description("The minimum amount of time (in seconds) for this connection to live in the pool before being destroyed.")]
        [DefaultValue(0)]
        [RefreshProperties(RefreshProperties.All)]
        public uint ConnectionLifeTime
        {
            get { return connectionLifetime; }
            set
            {
                connectionLifetime = value;
                this["ConnectionLifetime"] = value;
            }
        }

        [Category("Pooling")]
        [Description("When true, the connection object is drawn from the appropriate pool, or if necessary, is created and added to the appropriate pool.")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public bool Pooling
        {
            get { return pooling; }
            set
            {
                pooling = value;
                this["Pooling"] = value;
            }
        }

        /// <summary>
        /// Gives property grids a fixed drop-down of the three authentication choices; returning
        /// true from GetStandardValuesExclusive limits the choice to those values. The collection
        /// is built on the first request and cached in the converter instance.
        /// </summary>
        private sealed class IntegratedSecurityConverter : StringConverter
        {
            private StandardValuesCollection standardValues;

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                StandardValuesCollection values = standardValues;
                if (values == null)
                {
                    values = new StandardValuesCollection(new[] {SSO_DISABLED, SSO_KERBEROS, SSO_NTLM});
                    standardValues = values;
                }

                return values;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// Same pattern as IntegratedSecurityConverter, listing the seven LoggerFields levels from
        /// OFF to ALL.
        /// </summary>
        private sealed class TraceLevelConverter : StringConverter
        {
            private StandardValuesCollection standardValues;

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                StandardValuesCollection values = standardValues;
                if (values == null)
                {
                    values = new StandardValuesCollection(new[]
                                                              {
                                                                LoggerFields.OFF, LoggerFields.FATAL, LoggerFields.ERROR, LoggerFields.WARN, LoggerFields.INFO,
                                                                LoggerFields.DEBUG, LoggerFields.ALL
                                                              });
                    standardValues = values;
                }

                return values;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// Same pattern again, listing TLS versions newest first so TLSv1.2 heads the list.
        /// </summary>
        private sealed class TlsVersionConverter : StringConverter
        {
            private StandardValuesCollection standardValues;

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                StandardValuesCollection values = standardValues;
                if (values == null)
                {
                    values = new StandardValuesCollection(new[]
                    {
                        TLSV12, TLSV11, TLSV1
                    });
                    standardValues = values;
                }

                return values;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// Splits the text with a plain DbConnectionStringBuilder, so quoting and escaping follow
        /// its standard rules, then hands each pair to setProperty to apply to this builder.
        /// Options not named in the string keep their current values.
        /// </summary>
        public void ParseConnectionString(string connectionString)
        {
            var builder = new DbConnectionStringBuilder();
            // Assigning ConnectionString parses the whole text and throws ArgumentException for
            // malformed syntax before any option is applied.
            builder.ConnectionString = connectionString;

            foreach (var key in builder.Keys)
            {
                var strkey = Convert.ToString(key);

                // Keys that convert to empty text are skipped, and every other key must be known.
                // The first unknown key stops parsing with SQLException, and the keys before it
                // stay applied; for example, Host=h;Colour=red sets Host and then throws for
                // Colour=red.
                if (!string.IsNullOrEmpty(strkey))
                {
                    var strvalue = Convert.ToString(builder[strkey]);

                    // A malformed number such as Port=abc makes int.Parse inside setProperty throw
                    // FormatException instead of returning false, so that exception escapes here
                    // unchanged.
                    if (!setProperty(strkey, strvalue))
                    {
                        if (ErrorLoggingEnabled)
                        {
                            // Printed before the throw, so the rejected pair shows on the console
                            // whenever error logging is on.
                            Console.Out.WriteLine("Unknown property: key=" + strkey + ";value=" + strvalue);
                        }

                        throw new SQLException("Unknown connection option: " + strkey + "=" + strvalue + ".");
                    }
                }
            }

            // Checked after all keys are applied, so the final authentication type is the one
            // tested. Kerberos or NTLM, in any letter case, is refused on a non-Windows platform.
            if ((SSO_KERBEROS.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase) ||
                 SSO_NTLM.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase)) && !SupportClass.IsWindows)
            {
                throw new NotSupportedException(rb.msg(ADONetMessageKeysFields.PropertyNotSuuportedOnPlatform));
            }
        }

        /// <summary>
        /// this() runs first, so Clear and Init set the defaults before the string's keys override
        /// them. The text is recorded only after parsing returns; if parsing throws, the
        /// constructor fails.
        /// </summary>
        public CompositeConnectionStringBuilder(string connectionString) : this()
        {
            ParseConnectionString(connectionString);
            localConnectionString = connectionString;
        }

        /// <summary>
        /// Each default goes through its property setter, so it also lands in the dictionary. Host,
        /// port, timeouts, user and password are not set here and stay unset.
        /// </summary>
        private void Init()
        {
            TraceLevel = "off";
            TracePerf = "off";
            Locale = "en-us";
            Encrypt = false;
            ValidateRemoteCert = false;
            ValidateRemoteHostname = false;
            EnableReconnectOnError = "false";
            Pooling = true;
            MinimumPoolSize = 0;
            MaximumPoolSize = 100;
            ConnectionLifeTime = 0;
            EnableKeepAlive = false;
            Integrated_Authentication = SSO_DISABLED;
            DelegateOauth2flowToServer = false;
        }

        /// <summary>
        /// Returns the text given to the constructor, not the base ConnectionString, so later
        /// property changes do not show in it.
        /// </summary>
        public string GetConnectionString()
        {
            return localConnectionString;
        }

        /// <summary>
        /// Writes the options to the encoder as rows of key and value strings. The int overload
        /// drops -1, the string overloads drop null, and the bool overload always writes, so the
        /// set of rows depends on what was configured.
        /// </summary>
        internal virtual void encode(WireEncoder encoder)
        {
            encode(encoder, "clientType", "ADO.NET");
            encode(encoder, "host", host);
            encode(encoder, "port", port);

            // The user, session key and password rows are sent only for password or token logins.
            // Kerberos and NTLM skip this whole block, including the certificate check.
            if (!(SSO_KERBEROS.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase) ||
                  SSO_NTLM.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase)))
            {
                // setAndValidateCertificate must have been called first. Otherwise a password
                // login fails here, after the clientType, host and port rows but before any
                // credential row.
                if (certificate == null)
                {
                    throw new UnexpectedException(rb.msg(ADONetMessageKeysFields.MissingServerCertificate));
                }

                // With an access token, the builder's own User becomes x-token-auth, and the
                // password field is replaced by the token: the stored hex form is decoded and then
                // encoded again, so the steps below send the token as the password. Both changes
                // remain on the builder after encode returns.
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    User = "x-token-auth";
                    var sb = new StringBuilder();
                    sb.Append(decodePasswordStr(accessToken));
                    password = encodePassword(sb.ToString());
                }

                // passwordBytes is declared outside the try so that the finally block can wipe the
                // decoded bytes even when GetEncryptedKeyPassword throws.
                byte[] passwordBytes = null;
                string sessionKey;
                string passwordOut;
                try
                {
                    // Password returns the encoded hex field. decodePasswordBytes turns it back
                    // into bytes, and Encryption wraps those bytes with the certificate, producing
                    // the session key and the password text to send.
                    passwordBytes = decodePasswordBytes(Password);
                    Encryption.GetEncryptedKeyPassword(certificate, passwordBytes, out sessionKey,
                                                       out passwordOut);
                }
                finally
                {
                    SupportClass.WipeArray.Invoke(passwordBytes);
                }

                // SecurityProperty is raised only around the password row and lowered right after,
                // so the user and sessionKey rows are written without it.
                encode(encoder, "user", user);
                encode(encoder, "sessionKey", sessionKey);
                encoder.SecurityProperty = true;
                // What goes on the wire is the output of Encryption, not the stored hex form.
                encode(encoder, "password", passwordOut);
                encoder.SecurityProperty = false;
            }

            encode(encoder, "domain", domain);
            encode(encoder, "catalog", catalog);
            encode(encoder, "dataSource", dataSource);
            encode(encoder, "traceLevel", traceLevel);
            encode(encoder, "traceFolder", traceFolder);
            encode(encoder, "tracePerf", tracePerf);
            encode(encoder, "testMode", testMode);
            // These read the fields, not the getters, so an unset timeout or ping setting is
            // omitted rather than sent as its default.
            encode(encoder, "requestTimeout", requestTimeout);
            encode(encoder, "connectTimeout", connectTimeout);
            encode(encoder, "sessionTimeout", sessionTimeout);
            encode(encoder, "locale", locale);
            encode(encoder, "paramMode", paramMode);
            encode(encoder, "sessionToken", sessionToken);
            encode(encoder, "commitFailure", commitFailure);
            encode(encoder, "compensate", compensate);
            encode(encoder, "commitInterrupt", commitInterrupt);
            encode(encoder, "registerOutputCursors", registerOutputCursors);
            // bool.ToString gives True or False with a capital first letter, unlike the bool
            // overload of encode, which writes lowercase true or false.
            encode(encoder, "encrypt", encrypt.ToString());
            encode(encoder, "validateRemoteCert", validateRemoteCert.ToString());
            encode(encoder, "caseSensitive", caseSensitive);
            encode(encoder, "ignoreTrailingSpaces", ignoreTrailingSpaces);
            encode(encoder, "enableReconnectOnError", enableReconnectOnError);
            encode(encoder, "passThru1", "true");
            encode(encoder, "pingInterval", pingInterval);
            encode(encoder, "pingTimeoutWindow", pingTimeoutWindow);
            // Every row from user_tokens through refreshToken is written with SecurityProperty
            // set. The two token lists are URL-encoded first, while idToken and refreshToken go
            // through the plain string overload.
            encoder.SecurityProperty = true;
            encodeUserTokens(encoder, "user_tokens", user_Tokens);
            encodeUserTokens(encoder, "alternateSecurityCredentials", alternateSecurityCredentials);
            encode(encoder, "idToken", IdToken);
            encode(encoder, "refreshToken", RefreshToken);
            encoder.SecurityProperty = false;
            encode(encoder, "sendWarnings", "true");
            encode(encoder, "requestNanosecond", "true");
            encode(encoder, "stripTrailingZeros", stripTrailingZeros.ToString());
            encode(encoder, "terminateUTF", "false");
            encode(encoder, "enableRow2", "true");
            encode(encoder, "enableFlood", enableFlood.ToString());
            encode(encoder, "stripDuplicates", stripDuplicates);
            encode(encoder, "zigzagString", "true");
            // Uses the bool overload, so this row is always present, as lowercase true or false.
            encode(encoder, "delegateOauth2flowToServer", DelegateOauth2flowToServer);
        }

        /// <summary>
        /// Returns the raw field, which can differ from Integrated_Authentication: when the field
        /// is null, the getter gives (Disabled) but this returns null.
        /// </summary>
        public string getSSOType()
        {
            return ssoType;
        }

        public string getSPN()
        {
            return spn;
        }

        /// <summary>
        /// Skips null like encode, but first percent-encodes the value as UTF-8 with
        /// HttpUtility.UrlEncode; for example, a b&amp;c becomes a+b%26c.
        /// </summary>
        private void encodeUserTokens(WireEncoder encoder, string key, string value)
        {
            if (value != null)
            {
                encoder.writeRow();
                encoder.writeString(key);
                value = HttpUtility.UrlEncode(value, Encoding.UTF8);
                encoder.writeString(value);
            }
        }

        private void encode(WireEncoder encoder, string key, string value)
        {
            if (value != null)
            {
                encoder.writeRow();
                encoder.writeString(key);
                encoder.writeString(value);
            }
        }

        /// <summary>
        /// -1 is the not-set marker for the int fields, so it is never written. Every other number,
        /// including 0 and other negatives, is sent as decimal text.
        /// </summary>
        private void encode(WireEncoder encoder, string key, int value)
        {
            if (value != -1)
            {
                encoder.writeRow();
                encoder.writeString(key);
                encoder.writeString(Convert.ToString(value));
            }
        }

        private void encode(WireEncoder encoder, string key, bool value)
        {
            encoder.writeRow();
            encoder.writeString(key);
            encoder.writeString(value ? "true" : "false");
        }

        /// <summary>
        /// Applies one key and value to this builder and returns false only for a key it does not
        /// recognise. The key is trimmed and lowercased first, so both the case-insensitive and the
        /// plain comparisons below match; for example, " Port " becomes port, and its value goes to
        /// int.Parse, whose FormatException or OverflowException reaches the caller.
        /// </summary>
        public bool setProperty(string key, string value)
        {
            key = key.Trim().ToLower();

            if (string.Compare(key, "host", true) == 0)
            {
                Host = value;
            }
            else if (string.Compare(key, "port", true) == 0)
            {
                Port = int.Parse(value);
            }
            else if (string.Compare(key, "user", true) == 0)
            {
                User = value;
            }
            else if (string.Compare(key, "password", true) == 0)
            {
                // The password goes straight into the field in encoded form. The Password setter
                // is not used for this.
                encryptAndSetPassword(ref value);
            }
            else if (string.Compare(key, "domain", true) == 0)
            {
                Domain = value;
            }
            else if (string.Compare(key, "catalog", true) == 0)
            {
                Catalog = value;
            }
            else if (string.Compare(key, "datasource", true) == 0)
            {
                DataSource = value;
            }
            else if (string.Compare(key, "tracelevel", true) == 0)
            {
                TraceLevel = value;
            }
            else if (string.Compare(key, "tracefolder", true) == 0)
            {
                TraceFolder = value;
            }
            else if (string.Compare(key, "errorloggingenabled", true) == 0)
            {
                // These two set fields directly, so parsed values do not appear in the dictionary.
                isErrorLoggingEnabled = bool.Parse(value);
            }
            else if (string.Compare(key, "statusinterval", true) == 0)
            {
                statusInterval = int.Parse(value);
            }
            else if (string.Compare(key, "traceperf", true) == 0)
            {
                TracePerf = value;
            }
            else if (string.Compare(key, "testmode", true) == 0)
            {
                TestMode = value;
            }
            else if (string.Compare(key, "requesttimeout", true) == 0)
            {
                RequestTimeout = int.Parse(value);
            }
            else if (string.Compare(key, "connecttimeout", true) == 0)
            {
                ConnectTimeout = int.Parse(value);
            }
            else if (string.Compare(key, "sessiontimeout", true) == 0)
            {
                SessionTimeout = int.Parse(value);
            }
            else if (string.Compare(key, "locale", true) == 0)
            {
                Locale = value;
            }
            else if (string.Compare(key, "parammode", true) == 0)
            {
                ParamMode = value;
            }
            else if (string.Compare(key, "unsupportedmode", true) == 0)
            {
                UnsupportedMode = value;
            }
            else if (string.Compare(key, "commitfailure", true) == 0)
            {
                CommitFailure = value;
            }
            else if (string.Compare(key, "compensate", true) == 0)
            {
                Compensate = value;
            }
            else if (string.Compare(key, "commitinterrupt", true) == 0)
            {
                CommitInterrupt = value;
            }
            else if (string.Compare(key, "registeroutputcursors", true) == 0)
            {
                RegisterOutputCursors = value;
            }
            else if (string.Compare(key, "encrypt", true) == 0)
            {
                // ConvertToBool accepts yes or no as well as true or false, in any letter case.
                // The bool.Parse branches further down accept only true or false.
                Encrypt = ConvertToBool(value);
            }
            else if (string.Compare(key, "validateremotecert", true) == 0)
            {
                ValidateRemoteCert = ConvertToBool(value);
            }
            else if (string.Compare(key, "validateremotehostname", true) == 0)
            {
                ValidateRemoteHostname = ConvertToBool(value);
            }
            else if (string.Compare(key, "casesensitive", true) == 0)
            {
                CaseSensitive = value;
            }
            else if (string.Compare(key, "ignoreTrailingSpaces", true) == 0)
            {
                IgnoreTrailingSpaces = value;
            }
            else if (string.Compare(key, "enablereconnectonerror", true) == 0)
            {
                EnableReconnectOnError = value;
            }
            else if (string.Compare(key, "pinginterval", true) == 0)
            {
                PingInterval = int.Parse(value);
            }
            else if (string.Compare(key, "pingtimeoutwindow", true) == 0)
            {
                PingTimeoutWindow = int.Parse(value);
            }
            else if (string.Compare(key, "sessiontoken", true) == 0)
            {
                SessionToken = value;
            }
            else if (key.ToLower().Equals("pooling"))
            {
                Pooling = ConvertToBool(value);
            }
            else if (key.Trim().ToLower().Equals("minpoolsize"))
            {
                MinimumPoolSize = uint.Parse(value);
            }
            else if (key.Trim().ToLower().Equals("maxpoolsize"))
            {
                MaximumPoolSize = uint.Parse(value);
            }
            else if (key.Trim().ToLower().Equals("connectionlifetime"))
            {
                ConnectionLifeTime = uint.Parse(value);
            }
            else if (string.Compare(key, "user_tokens", true) == 0)
            {
                User_Tokens = value;
            }
            else if (string.Compare(key, "alternatesecuritycredentials", true) == 0)
            {
                AlternateSecurityCredentials = value;
            }
            else if (!(key.Equals("pooling") || key.Equals("reservedkeywords")))
            {
                if (string.Compare(key, "integrated_authentication", true) == 0)
                {
                    // Both integrated_authentication and sso set ssoType without the setter, so
                    // neither writes the dictionary.
                    ssoType = value;
                }
                else if (string.Compare(key, "sso", true) == 0)
                {
                    ssoType = value;
                }
                else if ((string.Compare(key, "spn", true) == 0) || string.Compare(key, "kerberos spn") == 0)
                {
                    // kerberos spn, with its space, is accepted alongside spn. Since the key was
                    // lowercased, the case-sensitive compare still matches Kerberos SPN written in
                    // any letter case.
                    Spn = value;
                    spn = value;
                }
                else if (string.Compare(key, "enableFastExec", true) == 0)
                {
                    EnableFastExec = bool.Parse(value);
                }
                else if (string.Compare(key, "stripDuplicates", true) == 0)
                {
                    StripDuplicates = value;
                }
                else if (string.Compare(key, "enableFlood", true) == 0)
                {
                    EnableFlood = bool.Parse(value);
                }
                else if (string.Compare(key, "nometadata", true) == 0)
                {
                    NoMetadata = bool.Parse(value);
                }
                else if (string.Compare(key, "stripTrailingZeros", true) == 0)
                {
                    StripTrailingZeros = bool.Parse(value);
                }
                else if (string.Compare(key, "keyStoreFile", true) == 0)
                {
                    KeyStoreFile = value;
                }
                else if (string.Compare(key, "keyStorePass", true) == 0)
                {
                    KeyStorePass = value;
                }
                else if (string.Compare(key, "tlsVersion", true) == 0)
                {
                    TlsVersion = value;
                }
                else if (string.Compare(key, "accessToken", true) == 0)
                {
                    // The access token is stored encoded like a password, the form encode expects
                    // when it decodes it. idToken and refreshToken are stored as given.
                    accessToken = encodePassword(value);
                }
                else if (string.Compare(key, "idToken", true) == 0)
                {
                    idToken = value;
                }
                else if (string.Compare(key, "refreshToken", true) == 0)
                {
                    refreshToken = value;
                }
                else if (string.Compare(key, "enableKeepAlive", true) == 0)
                {
                    EnableKeepAlive = ConvertToBool(value);
                }
                else if (string.Compare(key, PROP_DelegateOauth2flowToServer, true) == 0)
                {
                    DelegateOauth2flowToServer = ConvertToBool(value);
                }
                else
                {
                    // Only keys matching none of the branches reach here; ParseConnectionString
                    // turns this false into SQLException.
                    return false;
                }
            }

            return true;
        }

        public virtual void encryptAndSetPassword(ref string pwd)
        {
            // Stores the encoded form of pwd in the field without touching the dictionary; the
            // caller's string is not reassigned despite the ref.
            password = encodePassword(pwd);
        }

        /// <summary>
        /// Turns a string into hex text. The UTF-8 bytes, reinterpreted as sbyte, go through
        /// TEAV.encode, and binToHex writes the resulting int array as hex. The intermediate arrays
        /// are wiped in finally after the hex string is built, so only that string outlives the
        /// call.
        /// </summary>
        public static string encodePassword(string password)
        {
            var teav = new TEAV(STR);
            sbyte[] encryptedBytes;
            try
            {
                // A null password throws ArgumentNullException from GetBytes before TEAV is used;
                // the Password setter avoids this by passing null through unencoded.
                encryptedBytes = SupportClass.ToSByteArray(Encoding.GetEncoding("utf-8").GetBytes(password));
            }
            catch (IOException io)
            {
                throw new UnexpectedException(io.ToString());
            }

            // bin is declared before the try so that the finally block can wipe whatever encode
            // produced.
            int[] bin = null;
            try
            {
                bin = teav.encode(encryptedBytes, encryptedBytes.Length);
                return teav.binToHex(bin);
            }
            finally
            {
                SupportClass.WipeArray.Invoke(encryptedBytes);
                SupportClass.WipeArray.Invoke(bin);
            }
        }

        /// <summary>
        /// Decodes the hex form back to bytes and reads them as UTF-8. encode uses this to recover
        /// the stored access token before encoding it again as the password.
        /// </summary>
        public static string decodePasswordStr(string password)
        {
            return Encoding.UTF8.GetString(
                decodePasswordBytes(password),
                0,
                decodePasswordBytes(password).Length
                );
        }

        /// <summary>
        /// Reverses the steps of encodePassword: hex to an int array, TEAV.decode to sbytes, then
        /// each sbyte cast to byte. Array.ConvertAll builds a new array, so wiping outBytes in
        /// finally leaves the returned bytes intact, and the caller must wipe those itself.
        /// </summary>
        public static byte[] decodePasswordBytes(string password)
        {
            var teav = new TEAV(STR);
            int[] bin = null;
            sbyte[] outBytes = null;
            try
            {
                bin = teav.hexToBin(password);
                outBytes = teav.decode(bin);
                return Array.ConvertAll(outBytes, value => (byte) value);
            }
            finally
            {
                SupportClass.WipeArray.Invoke(bin);
                SupportClass.WipeArray.Invoke(outBytes);
            }
        }

        /// <summary>
        /// Always stores the certificate that encode needs for password logins; the remote checks
        /// run only when ValidateRemoteHostname or ValidateRemoteCert is set. The hostname check
        /// uses Host, so Host should be set before this call, and it runs before the chain check.
        /// Any failure propagates after the Encryption object is disposed.
        /// </summary>
        public void setAndValidateCertificate(string certificateB64)
        {
            certificate = certificateB64;
            if (ValidateRemoteCert || ValidateRemoteHostname)
            {
                try
                {
                    using (var encryption = new Encryption(certificateB64))
                    {
                        if (ValidateRemoteHostname)
                        {
                            encryption.validateHostName(Host);
                        }

                        if (ValidateRemoteCert)
                        {
                            encryption.validateCertificateChain();
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public virtual void debug(string msg)
        {
            // Prints only when TraceLevel is debug or all, as decided by DebugEnabled.
            if (DebugEnabled)
            {
                Console.Out.WriteLine(msg);
            }
        }

        /// <summary>
        /// Strings are lowercased and matched against yes, true, no and false; any other text, such
        /// as 1 or on, throws ArgumentException. Other objects go through IConvertible with the
        /// invariant culture, so a boxed int 0 gives false and 1 gives true. An
        /// InvalidCastException there becomes ArgumentException.
        /// </summary>
        private static bool ConvertToBool(object value)
        {
            if (value is string)
            {
                string s = value.ToString().ToLower();
                if (s == "yes" || s == "true")
                {
                    return true;
                }

                if (s == "no" || s == "false")
                {
                    return false;
                }

                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, value.ToString(), "bool"));
            }

            try
            {
                return (value as IConvertible).ToBoolean(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.ConvertObjectToOtherType, value.ToString(), "bool"));
            }
        }

        /// <summary>
        /// Uses reflection to overwrite the private isReadOnly field of the given
        /// ReadOnlyAttribute, changing that attribute instance in place rather than replacing it; a
        /// null attribute is ignored.
        /// </summary>
        public void MakeAttributeReadOnly(ReadOnlyAttribute attr, bool readOnly)
        {
            if (attr != null)
            {
                attr.GetType().GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attr, readOnly,
                                                                                         BindingFlags.Instance | BindingFlags.NonPublic, null, null);
            }
        }

        /// <summary>
        /// Before the base builder fills the descriptor table, sets the ReadOnly attribute of the
        /// User, Password, Kerberos SPN and Domain properties to match the current authentication
        /// type, so a property grid locks the credentials the chosen type does not use.
        /// </summary>
        protected override void GetProperties(Hashtable propertyDescriptors)
        {
            string[] hiddenPropertyDescriptors = {"User", "Password", "Kerberos SPN", "Domain"};
            var propertes = new ArrayList();
            propertes.AddRange(hiddenPropertyDescriptors);

            var propertyDescriptorsToAdd = new Hashtable();
            string getCurrentSSOType = null;
            // Passing true bypasses this builder's own custom type descriptor, so this override is
            // not re-entered while it lists its own properties. Descriptors are matched by
            // DisplayName, which is why the Spn property is found as Kerberos SPN.
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(this, true))
            {
                string name = propertyDescriptor.DisplayName;

                // The read-only state follows the current authentication type, so values edited
                // since construction are kept.
                if (name == "Integrated_Authentication")
                {
                    getCurrentSSOType = ssoType;
                }

                if (propertes.Contains(name))
                {
                    propertyDescriptorsToAdd.Add(name, propertyDescriptor);
                }
            }

            // Nothing changes if no Integrated_Authentication descriptor was found or ssoType is
            // null. NTLM makes all four read-only; Kerberos makes User, Password and Domain
            // read-only but leaves Kerberos SPN editable; any other value, such as (Disabled),
            // makes only Kerberos SPN read-only.
            if (getCurrentSSOType != null)
            {
                foreach (DictionaryEntry descriptor in propertyDescriptorsToAdd)
                {
                    var readOnlyValue = false;
                    if (string.Compare(getCurrentSSOType, SSO_NTLM, true) == 0)
                    {
                        if (string.Compare((string) descriptor.Key, "User") == 0 ||
                            string.Compare((string) descriptor.Key, "Password") == 0 ||
                            string.Compare((string) descriptor.Key, "Kerberos SPN") == 0 ||
                            string.Compare((string) descriptor.Key, "Domain") == 0)
                        {
                            readOnlyValue = true;
                        }
                    }
                    else if (string.Compare(getCurrentSSOType, SSO_KERBEROS, true) == 0)
                    {
                        if (string.Compare((string) descriptor.Key, "User") == 0 ||
                            string.Compare((string) descriptor.Key, "Password") == 0 ||
                            string.Compare((string) descriptor.Key, "Domain") == 0)
                        {
                            readOnlyValue = true;
                        }
                    }
                    else if (string.Compare((string) descriptor.Key, "Kerberos SPN") == 0)
                    {
                        readOnlyValue = true;
                    }

                    // Every collected descriptor is set on each call, so switching from NTLM back
                    // to (Disabled) makes User editable again.
                    MakeAttributeReadOnly((ReadOnlyAttribute) ((PropertyDescriptor) descriptor.Value).Attributes[typeof(ReadOnlyAttribute)], readOnlyValue);
                }
            }

            base.GetProperties(propertyDescriptors);
        }

        /// <summary>
        /// Collects one line per missing option and throws a single Exception containing all of
        /// them, so callers see every problem at once. For example, with no host, no data source
        /// and a password login without a domain, the message is Invalid Host, Invalid DataSource
        /// and Invalid Domain, each ending in a newline.
        /// </summary>
        internal void Validate()
        {
            string missedRequiredProperty = "";
            if (string.IsNullOrEmpty(Host))
            {
                missedRequiredProperty += "Invalid Host\n";
            }

            if (string.IsNullOrEmpty(Port.ToString()))
            {
                missedRequiredProperty += "Invalid Port\n";
            }

            if (string.IsNullOrEmpty(DataSource))
            {
                missedRequiredProperty += "Invalid DataSource\n";
            }

            // Kerberos needs only an SPN and NTLM needs nothing more. For any other type, user,
            // password and domain are required only when no access token is set.
            if (SSO_KERBEROS.Equals(getSSOType(), StringComparison.InvariantCultureIgnoreCase) ||
                SSO_NTLM.Equals(getSSOType(), StringComparison.InvariantCultureIgnoreCase))
            {
                if (SSO_KERBEROS.Equals(getSSOType(), StringComparison.InvariantCultureIgnoreCase) &&
                    string.IsNullOrEmpty(Spn))
                {
                    missedRequiredProperty += "Invalid SPN\n";
                }
            }
            else if (string.IsNullOrEmpty(AccessToken))
            {
                if (string.IsNullOrEmpty(User))
                {
                    missedRequiredProperty += "Invalid User\n";
                }

                // Password reads the encoded field, which stays null until a password is supplied
                // through the setter or setProperty.
                if (string.IsNullOrEmpty(Password))
                {
                    missedRequiredProperty += "Invalid Password\n";
                }

                if (string.IsNullOrEmpty(Domain))
                {
                    missedRequiredProperty += "Invalid Domain\n";
                }
            }

            if (missedRequiredProperty.Length != 0)
            {
                throw new Exception(missedRequiredProperty);
            }
        }
    }
}
