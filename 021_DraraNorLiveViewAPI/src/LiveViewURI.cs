using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// LiveViewURI class is a convenience helper class used for parsing LiveView connection URI's.
    /// URI syntax is:
    ///     scheme://[username[:password]@]host[:port][?key=val[&amp;key=val...]][/path]
    ///
    /// The URI's scheme can be any of the following (not case-sensitive): lv, lvs, http, or https.
    /// URI's with scheme lv or http will use non-secure (SSL disabled) TCP connections when creating a LiveView connection.
    /// URI's with scheme lvs or https will use secure (SSL enabled) TCP connections.
    /// URI's secure enabled property may also be overridden by user properties directly.
    ///
    /// A couple of sample URI's are:
    ///    lv://127.0.0.1:11080/trafficFacts
    ///    lv://user:password@127.0.0.1:11080/trafficFacts
    ///    lv://user:password@some-host.example:11081/trafficFacts
    ///    http://some-host.example:11082
    ///    lvs://some-host.example:11083
    /// </summary>
    public class LiveViewURI
    {
        /// <summary>
        /// Default URI object
        /// </summary>
        public static LiveViewURI DEFAULT = new LiveViewURI();

        /// <summary>
        ///  Default port used if no port specified in URI.
        /// </summary>
        public static readonly int DEFAULT_PORT = 11080;

        /// <summary>
        ///  Default SSL port used if no port specified in URI and SSL enabled.
        /// </summary>
        public static readonly int DEFAULT_SSL_PORT = 10443;

        private const string LV_PROTOCOL = "lv://";
        private const string LVSSL_PROTOCOL = "lvs://";
        private const string HTTP_PROTOCOL = "http://";
        private const string HTTPS_PROTOCOL = "https://";
        /// <summary>
        /// INVALID_PORT (-1) doubles as the "not found" result of IndexOf, which is why the parser
        /// compares string indexes against it.
        /// </summary>
        private const int INVALID_PORT = -1;

        private string hostname = "localhost";
        /// <summary>
        /// A port of -1 means "not set"; the Port getter then picks DEFAULT_PORT or
        /// DEFAULT_SSL_PORT based on UseSSL at read time.
        /// </summary>
        private int port = INVALID_PORT;
        /// <summary>
        /// Once true, every property setter throws through Modify; only Clone can set this field.
        /// </summary>
        private bool frozen = false;
        private string path;
        private bool ssl = false;
        private string user;
        private string pass;
        /// <summary>
        /// Parameters is exposed directly and is not guarded by Modify, so a frozen object's
        /// dictionary can still be changed.
        /// </summary>
        private IDictionary<string, string> parameters = new Dictionary<string, string>();

        /// <summary>
        /// Empty constructor. Best usage pattern is to construct empty, then set any desired properties.
        /// Doing this will set all internal values to their respective defaults.
        /// </summary>
        public LiveViewURI()
        {
        }

        /// <summary>
        /// Constructor with host name and port number.
        /// </summary>
        /// <param name="host">Host name or IP address.</param>
        /// <param name="portnum">Port number. If &lt; 0, default port number (effectively the same as if this were not specified).</param>
        public LiveViewURI(string host, int portnum) : this(host, portnum, null)
        {
        }

        /// <summary>
        /// Constructor with host name, port number, and path.
        /// </summary>
        /// <param name="host">Host name or IP address.</param>
        /// <param name="portnum">Port number. If &lt; 0, default port number (effectively the same as if this were not specified).</param>
        /// <param name="pathname">Server path (i.e. deployed pattern on server.)
        /// e.g. "trafficFacts" in lv://127.0.0.1:11080/trafficFacts</param>
        public LiveViewURI(string host, int portnum, string pathname)
        {
            // IdnMapping.GetAscii turns an internationalized host name into its ASCII (punycode)
            // form, and throws on a null or otherwise invalid host.
            this.hostname = new IdnMapping().GetAscii(host);
            // This stores the value directly and bypasses the 1..65535 check in the Port setter,
            // so a negative value here keeps the "use default" meaning.
            this.port = portnum;
            this.Path = pathname;
        }

        /// <summary>
        /// Parse supplied URI string and return a new LiveViewURI object.
        /// Successful parsing will populate all applicable fields of LiveViewURI.
        /// </summary>
        /// <param name="uriString">The LiveView connection string to parse.</param>
        /// <returns>A new LiveViewURI object.</returns>
        /// <exception cref="LiveViewURIException">Thrown if the supplied URI can't be parsed.</exception>
        public static LiveViewURI FromString(string uriString)
        {
            int indexOfColonInHost = INVALID_PORT;
            int indexOfProtocol = 0;

            LiveViewURI uri = new LiveViewURI();

            if (uriString.StartsWith(LVSSL_PROTOCOL, StringComparison.OrdinalIgnoreCase))
            {
                uri.UseSSL = true;
                indexOfProtocol = LVSSL_PROTOCOL.Length;
            }
            else if (uriString.StartsWith(LV_PROTOCOL, StringComparison.OrdinalIgnoreCase))
            {
                indexOfProtocol = LV_PROTOCOL.Length;
            }
            else if (uriString.StartsWith(HTTPS_PROTOCOL, StringComparison.OrdinalIgnoreCase))
            {
                uri.UseSSL = true;
                indexOfProtocol = HTTPS_PROTOCOL.Length;
            }
            else if (uriString.StartsWith(HTTP_PROTOCOL, StringComparison.OrdinalIgnoreCase))
            {
                indexOfProtocol = HTTP_PROTOCOL.Length;
            }
            else
            {
                throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Expected URI to start with 'lv://' or 'lvs://'");
            }

            if (uriString.Length == indexOfProtocol)
            {
                return uri;
            }

            // get rid of the protocol prefix
            string hostNameAndPort = uriString.Substring(indexOfProtocol);

            // Now potentially get the username and password.
            if (hostNameAndPort.Contains('@'))
            {
                // indexOfProtocol is reused here to hold the position of the first '@'. A second
                // '@' stays in the host part.
                indexOfProtocol = hostNameAndPort.IndexOf('@');
                string unamePassPair = hostNameAndPort.Substring(0, indexOfProtocol);
                if (unamePassPair.Length == 0)
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Expected 'username[:password]' before '@'");
                }
                // Splitting on ':' means a password containing a raw colon is rejected as more
                // than two parts; it must be percent-encoded instead.
                string[] unumPwd = unamePassPair.Split(new char[] { ':' });
                if (unumPwd.Length == 1)
                {
                    uri.UserName = Uri.UnescapeDataString(unamePassPair);
                }
                else if (unumPwd.Length > 2)
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Error parsing 'username[:password]@' after '//'");
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(unumPwd[0]))
                    {
                        throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Expected username before ':password@'");
                    }
                    uri.UserName = Uri.UnescapeDataString(unumPwd[0]);
                    // "user:" gives an empty password rather than null.
                    uri.Password = Uri.UnescapeDataString(unumPwd[1]);
                }
                // Skips the user info and the '@'. For example, "u:p@h:1" becomes "h:1".
                hostNameAndPort = hostNameAndPort.Substring(indexOfProtocol + 1);
            }

            // look for parameters
            int indexOfQueryParm = hostNameAndPort.IndexOf("?");
            // A path written after "?k=v" is split off the query and moved back onto the host
            // part. For "h?a=b/p", the parameter "a" gets "b" and the path is "p".
            if (indexOfQueryParm != INVALID_PORT)
            {
                if (hostNameAndPort.Length == (indexOfQueryParm + 1))
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Expected 'key=value[&key=value...] after '?'");
                }
                // Keys and values are taken as they stand, with no unescaping. A value containing
                // '=' makes the split give three parts and is rejected.
                string queryString = hostNameAndPort.Substring(indexOfQueryParm + 1);
                string pathAfterQuery = string.Empty;
                int indexOfPathInQuery = queryString.IndexOf('/');
                if (indexOfPathInQuery != INVALID_PORT)
                {
                    pathAfterQuery = queryString.Substring(indexOfPathInQuery);
                    queryString = queryString.Substring(0, indexOfPathInQuery);
                }
                string[] queryProps = queryString.Split('&');
                foreach (string param in queryProps)
                {
                    if (string.IsNullOrWhiteSpace(param))
                    {
                        throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Error parsing 'key=value[&key=value...]' pairs after '?'");
                    }

                    string[] p = param.Split(new char[] { '=' });
                    if (p.Length != 2 || string.IsNullOrWhiteSpace(p[0]) || string.IsNullOrWhiteSpace(p[1]))
                    {
                        throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, string.Format("Error parsing 'key=value' pair '{0}'", param));
                    }
                    // Dictionary.Add throws ArgumentException on a duplicate key, for example
                    // "?a=1&a=2". That exception escapes as-is, not as a LiveViewURIException.
                    uri.Parameters.Add(p[0], p[1]);
                }
                // lop off the parameters
                hostNameAndPort = hostNameAndPort.Substring(0, indexOfQueryParm) + pathAfterQuery;
            }

            // Remove potentially trailing '/'
            if (hostNameAndPort.EndsWith("/"))
            {
                // Only one trailing slash is removed; "h//" leaves "h/".
                hostNameAndPort = hostNameAndPort.Substring(0, hostNameAndPort.Length - 1);
            }

            // and now potential path
            int indexOfPath = hostNameAndPort.IndexOf("/");
            // A slash remains at the last position only if the input ended in "//". That case is
            // skipped, so the slash stays part of the host string.
            if (indexOfPath != INVALID_PORT && indexOfPath != hostNameAndPort.Length - 1)
            {
                uri.Path = hostNameAndPort.Substring(indexOfPath + 1);
                hostNameAndPort = hostNameAndPort.Substring(0, indexOfPath);
            }

            indexOfColonInHost = hostNameAndPort.IndexOf(':');
            if (indexOfColonInHost != INVALID_PORT)
            {
                // The host is taken up to the first ':'. A bracketed IPv6 literal therefore cannot
                // be parsed, because its colons are read as the port separator.
                uri.HostName = hostNameAndPort.Substring(0, indexOfColonInHost);
                if (string.IsNullOrWhiteSpace(uri.HostName))
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, string.Format("Expected host name before ':'"));
                }
                if ((indexOfColonInHost + 1) >= hostNameAndPort.Length)
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, string.Format("Expected port number after '{0}:'", uri.HostName));
                }

                try
                {
                    // int.Parse failures are wrapped below. An out-of-range number such as 70000
                    // parses and then throws from the Port setter, which is caught and wrapped
                    // too.
                    uri.Port = int.Parse(hostNameAndPort.Substring(indexOfColonInHost + 1));
                }
                catch (Exception)
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, string.Format("Invalid port number after '{0}:'", uri.HostName));
                }
            }
            else
            {
                if ((string.IsNullOrWhiteSpace(hostNameAndPort)) && uri.UserName!=null)
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidURI, uriString, "Expected hostname");
                }
                uri.HostName = hostNameAndPort;
            }
            return uri;
        }

        /// <summary>
        /// Returns the URI string representation.
        /// </summary>
        /// <returns>The normalized URI string.</returns>
        public override string ToString()
        {
            // Output always uses the lv/lvs scheme, even for input parsed from http/https.
            string stringVal = UseSSL ? LVSSL_PROTOCOL : LV_PROTOCOL;

            if (!string.IsNullOrWhiteSpace(UserName))
            {
                stringVal += UserName;
                if (!string.IsNullOrWhiteSpace(Password))
                {
                    // The user name and password are written unescaped. A name containing ':' or
                    // '@' will not round-trip through FromString.
                    stringVal = stringVal + ":" + Password;
                }
                stringVal += "@";
            }

            // The Port getter always supplies a number, so the output always carries an explicit
            // port. For example, an SSL URI with no port prints ":10443".
            stringVal = stringVal + HostName + ":" + Port.ToString();

            if (Parameters.Count > 0)
            {
                stringVal += "?";
                bool first = true;
                foreach (var kvp in Parameters)
                {
                    if (!first)
                        stringVal += "&";
                    first = false;
                    stringVal = stringVal + kvp.Key + "=" + kvp.Value;
                }
            }

            // The path is written after the query, which matches the syntax in the class summary.
            // FromString reads such a path back as the path.
            if (Path != null)
            {
                stringVal = stringVal + "/" + Path;
            }

            return stringVal;
        }

        /// <summary>
        /// This is the http/https form handed to the connection layer. It carries no credentials
        /// and no parameters.
        /// </summary>
        internal string ToConnectionString()
        {
            string stringVal = UseSSL ? HTTPS_PROTOCOL : HTTP_PROTOCOL;
            stringVal = stringVal + hostname + ":" + Port.ToString();

            if (Path != null)
            {
                stringVal = stringVal + "/" + Path;
            }

            return stringVal;
        }

        /// <summary>
        /// Returns or sets the hostname property.
        /// </summary>
        public string HostName
        {
            get { return hostname; }
            // IdnMapping.GetAscii throws on null or empty values. FromString only reaches this for
            // a host it has already checked or kept as-is, so an empty host reaching here can
            // still throw.
            set { Modify(); hostname = new IdnMapping().GetAscii(value); }
        }

        /// <summary>
        /// Returns or sets the port number to use.
        /// If &lt; 0, default port number will be used.
        /// </summary>
        public int Port
        {
            // The default is resolved on each read, so changing UseSSL after construction changes
            // the effective default port.
            get { return port == INVALID_PORT ? (UseSSL ? DEFAULT_SSL_PORT : DEFAULT_PORT) : port; }
            set
            {
                Modify();

                // Valid ports are 1 to 65535. The -1 "use default" value can only be set through
                // the constructors, never through this setter.
                if (value < 1 || value > 0xffff)
                {
                    throw new LiveViewURIException(LiveViewExceptionCode.INVALID_CONNECT_URI, Strings.LVEInvalidPortNumber, value);
                }

                port = value;
            }
        }

        /// <summary>
        /// Returns or sets the server path (i.e. deployed pattern on server.)
        /// e.g. "trafficFacts" in lv://127.0.0.1:11080/trafficFacts
        /// </summary>
        public string Path
        {
            get { return path; }
            set { Modify(); path = value; }
        }

        /// <summary>
        /// Returns or sets whether SSL (secure) connection should be used.
        /// Default is false.
        /// </summary>
        public bool UseSSL
        {
            get { return ssl; }
            set { Modify(); ssl = value; }
        }

        /// <summary>
        /// Returns or sets the user name.
        /// </summary>
        public string UserName
        {
            get { return user; }
            set { Modify(); user = value; }
        }

        /// <summary>
        /// Returns or sets the password.
        /// </summary>
        public string Password
        {
            get { return pass; }
            set { Modify(); pass = value; }
        }

        /// <summary>
        /// Returns dictionary of additional, optional connection parameters.
        /// </summary>
        public IDictionary<string, string> Parameters { get { return parameters; } }

        private void Modify()
        {
            if (frozen)
            {
                throw new InvalidOperationException("Object has been frozen and is immutable. Use Clone(false) to get a mutable object");
            }
        }

        /// <summary>
        /// If parameters contain a key = "k", return it, else null
        /// </summary>
        public string TcdsToken
        {
            get
            {
                if (Parameters.ContainsKey("k"))
                {
                    return Parameters["k"];
                }
                return null;
            }
        }

        /// <summary>
        /// Makes a clone of the current object, optionally returning a frozen object if desired.
        /// This is useful when reusing a URI object in concurrent code. After calling Clone(true), 
        /// the resulting object cannot be mutated. This will improve performance and avoid concurrent access issues. 
        /// </summary>
        /// <param name="frozen">Whether to return a frozen (immutable) object</param>
        /// <returns>A clone of this object (optionally frozen).</returns>
        public LiveViewURI Clone(bool frozen)
        {
            // The raw field is passed, not Port, so an unset port stays unset in the clone and
            // keeps following UseSSL.
            LiveViewURI result = new LiveViewURI(HostName, port, Path);
            result.Password = Password;
            result.UserName = UserName;
            result.UseSSL = UseSSL;
            // frozen is set last because every setter above calls Modify and would throw if the
            // clone were already frozen.
            result.frozen = frozen;

            // Entries are copied one by one, so the clone has its own dictionary. The string
            // values themselves are shared.
            foreach (var item in parameters)
            {
                result.Parameters[item.Key] = item.Value;
            }

            return result;
        }
    }
}
