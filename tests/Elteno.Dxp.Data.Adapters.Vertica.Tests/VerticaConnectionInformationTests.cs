using System.Data.Common;
using Elteno.Dxp.Data.Access.Adapters;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Vertica.Tests
{
    /// <summary>
    /// The Vertica adapter's connection string: host and port from the data source, load
    /// balancing, and the user's credentials, database and timeout.
    /// </summary>
    public sealed class VerticaConnectionInformationTests
    {
        private static DbConnectionStringBuilder Parse(string connectionString)
        {
            return new DbConnectionStringBuilder { ConnectionString = connectionString };
        }

        [Fact]
        public void ConnectionStringNamesHostPortUserAndDatabase()
        {
            var information = new VerticaConnectionInformation("vertica1:5434", new AdapterCredentialsValue("dbadmin", "secret"), true);

            var builder = Parse(information.ConnectionString);
            Assert.Equal("vertica1", builder["Host"]);
            Assert.Equal("5434", builder["Port"].ToString());
            Assert.Equal("1", builder["ConnectionLoadBalance"].ToString());
            Assert.Equal("dbadmin", builder["User"]);
            Assert.Equal("secret", builder["Password"]);
            // The database is the user's own.
            Assert.Equal("dbadmin", builder["Database"]);
            Assert.Equal("120", builder["ConnectionTimeout"].ToString());
        }

        [Fact]
        public void DataSourceWithoutANumericPortAndNoCredentials()
        {
            // A port that is no number leaves the whole data source as the host.
            var builder = Parse(new VerticaConnectionInformation("vertica1:abc", null, false).ConnectionString);
            Assert.Equal("vertica1:abc", builder["Host"]);
            Assert.False(builder.ContainsKey("Port"));
            // Load balancing is written even without credentials; the user settings are not.
            Assert.Equal("0", builder["ConnectionLoadBalance"].ToString());
            Assert.False(builder.ContainsKey("User"));
            Assert.False(builder.ContainsKey("Database"));
            Assert.False(builder.ContainsKey("ConnectionTimeout"));

            Assert.Equal("vertica2", Parse(new VerticaConnectionInformation("vertica2", null, false).ConnectionString)["Host"]);
        }
    }
}
