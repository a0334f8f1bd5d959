/*
 * Checks the Impala ODBC connection string and the detection of the installed driver. Each test
 * gets its own temp folder with an odbcinst.ini that declares the Cloudera driver, and ODBCSYSINI
 * points at that folder. Dispose restores the previous variable and removes the folder. Build
 * passes the test's values plus fixed realm and host values to
 * ImpalaAdapter.BuildConnectionString. It parses the result with OdbcConnectionStringBuilder so
 * single keys can be checked.
 */
using System;
using System.Data.Odbc;
using System.IO;
using Elteno.Dxp.Data.Access.Adapters;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Impala.Tests
{
    /// <summary>
    /// The Impala adapter's ODBC connection string: the installed Cloudera driver (from an
    /// odbcinst.ini that ODBCSYSINI points at), the server, database and authentication settings.
    /// </summary>
    public sealed class ImpalaConnectionStringTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// folder name.
        /// </summary>
        private readonly string iniDirectory = Path.Combine(Path.GetTempPath(), "impala-odbc-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read as the field is initialized, before the constructor changes the variable, so
        /// Dispose can put back the value from before the test, including null.
        /// </summary>
        private readonly string previousSysIni = Environment.GetEnvironmentVariable("ODBCSYSINI");

        public ImpalaConnectionStringTests()
        {
            Directory.CreateDirectory(this.iniDirectory);
            // The [ODBC Drivers] section marks the driver as installed, and its own section gives
            // the library path.
            File.WriteAllText(Path.Combine(this.iniDirectory, "odbcinst.ini"), "[ODBC Drivers]\nCloudera ODBC Driver for Impala=Installed\n\n[Cloudera ODBC Driver for Impala]\nDriver=/opt/cloudera/impalaodbc/lib/libclouderaimpalaodbc.so\n");
            // The variable is process-wide, so code that reads odbcinst.ini during the test finds
            // this file.
            Environment.SetEnvironmentVariable("ODBCSYSINI", this.iniDirectory);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ODBCSYSINI", this.previousSysIni);
            // Recursive delete, because a test may have rewritten the ini inside the folder.
            Directory.Delete(this.iniDirectory, true);
        }

        private static OdbcConnectionStringBuilder Build(AdapterCredentialsValue credentials, string dataSource, string database, ImpalaAuthenticationType authentication,
            bool useSsl = false, ImpalaTransportType transport = ImpalaTransportType.Binary, string serviceName = null, string httpPath = null)
        {
            // The realm "EXAMPLE.COM" and host "impala1.example.com" are always passed, so the
            // Kerberos checks can expect exactly these values.
            return new OdbcConnectionStringBuilder(ImpalaAdapter.BuildConnectionString(credentials, dataSource, database, authentication, false, useSsl,
                "EXAMPLE.COM", "impala1.example.com", serviceName, transport, httpPath));
        }

        [Fact]
        public void ConnectionStringNamesTheInstalledDriverServerDatabaseAndUser()
        {
            var builder = Build(new AdapterCredentialsValue("analyst", "secret"), "impala1:21051", "sales", ImpalaAuthenticationType.UserNamePasswordAuthentication, useSsl: true);

            // The braces are trimmed because the builder may return the driver name wrapped in
            // braces.
            Assert.Equal("Cloudera ODBC Driver for Impala", builder.Driver.Trim('{', '}'));
            // The data source "impala1:21051" is split at the colon into separate Host and Port
            // keys.
            Assert.Equal("impala1", builder["Host"]);
            Assert.Equal("21051", builder["Port"]);
            Assert.Equal("sales", builder["Database"]);
            Assert.Equal("analyst", builder["UID"]);
            Assert.Equal("secret", builder["PWD"]);
            // User name and password authentication gives AuthMech 3, and UID and PWD carry the
            // credentials.
            Assert.Equal("3", builder["AuthMech"]);
            Assert.Equal("1", builder["SSL"]);
            // With SSL on, the string also sets AllowSelfSignedServerCert to 1.
            Assert.Equal("1", builder["AllowSelfSignedServerCert"]);
        }

        [Fact]
        public void DefaultsAndAuthenticationBranches()
        {
            // No port and no database: the Impala port and the "default" database.
            var plain = Build(null, "impala1", null, ImpalaAuthenticationType.NoAuthentication);
            // A data source with no port gets 21050, and a null database becomes "default".
            Assert.Equal("21050", plain["Port"]);
            Assert.Equal("default", plain["Database"]);
            Assert.Equal("0", plain["SSL"]);
            // With no authentication and null credentials, no UID key is written at all, not even
            // an empty one.
            Assert.False(plain.ContainsKey("UID"));
            Assert.False(plain.ContainsKey("KrbServiceName"));
            Assert.False(plain.ContainsKey("transportMode"));

            // Kerberos names the realm and host, and the "impala" service unless another is given.
            var kerberos = Build(null, "impala1", "sales", ImpalaAuthenticationType.KerberosAuthentication);
            Assert.Equal("1", kerberos["AuthMech"]);
            Assert.Equal("EXAMPLE.COM", kerberos["KrbRealm"]);
            Assert.Equal("impala1.example.com", kerberos["KrbFQDN"]);
            // Kerberos adds realm, FQDN and a service name; the name defaults to "impala" and is
            // replaced when serviceName is given.
            Assert.Equal("impala", kerberos["KrbServiceName"]);
            Assert.Equal("impalad", Build(null, "impala1", "sales", ImpalaAuthenticationType.KerberosAuthentication, serviceName: "impalad")["KrbServiceName"]);

            // HTTP transport adds its mode and path.
            var http = Build(null, "impala1", "sales", ImpalaAuthenticationType.NoAuthentication, transport: ImpalaTransportType.Http, httpPath: "cliservice");
            // transportMode and httpPath are written only for the HTTP transport; the plain binary
            // case above has neither.
            Assert.Equal("http", http["transportMode"]);
            Assert.Equal("cliservice", http["httpPath"]);
        }

        [Fact]
        public void DriverIsFoundOnlyWhenInstalled()
        {
            // The driver name comes from the [ODBC Drivers] section of the ini file that
            // ODBCSYSINI points at.
            Assert.Equal("Cloudera ODBC Driver for Impala", ImpalaAdapterFactory.InstalledDriver);

            // Rewriting the ini changes the next result, so InstalledDriver reads the file on each
            // access rather than keeping an earlier answer.
            File.WriteAllText(Path.Combine(this.iniDirectory, "odbcinst.ini"), "[ODBC Drivers]\nPostgreSQL Unicode=Installed\n\n[PostgreSQL Unicode]\nDriver=psqlodbcw.so\n");
            // The ini now lists only another driver, so no Impala driver is found and the property
            // is null.
            Assert.Null(ImpalaAdapterFactory.InstalledDriver);
        }
    }
}
