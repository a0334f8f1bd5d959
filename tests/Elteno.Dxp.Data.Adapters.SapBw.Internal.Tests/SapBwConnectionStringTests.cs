using System.Data.Common;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Tests
{
	/// <summary>
	/// The OLE DB connection string for SAP BW carries a password with a semicolon or quotes as
	/// one value, whether the connection goes to an application server or a load balancer.
	/// </summary>
	public class SapBwConnectionStringTests
	{
		private const string Password = "se;cr\"et";

		private static void AssertCredentialsReadBack(string connectionString)
		{
			var parsed = new DbConnectionStringBuilder { ConnectionString = connectionString };
			Assert.Equal("bw user", parsed["User ID"]);
			Assert.Equal(Password, parsed["Password"]);
			Assert.Equal("MDrmSap.2", parsed["Provider"]);
			Assert.Equal("4", parsed["Prompt"]);
		}

		[Fact]
		public void ApplicationServerConnectionKeepsThePasswordWhole()
		{
			var settings = new ApplicationServerConnectionSettings("bw01", "100", "00", "EN", null, null,
				new AuthenticationSettings(false, "bw user", Password));

			AssertCredentialsReadBack(settings.BuildConnectionString());
		}

		[Fact]
		public void LoadBalancerConnectionKeepsThePasswordWhole()
		{
			var settings = new LoadBalancerConnectionSettings("bw01", "PUBLIC", "ms01", "100", "BWP", "EN", null, null,
				new AuthenticationSettings(false, "bw user", Password));

			AssertCredentialsReadBack(settings.BuildConnectionString());
		}
	}
}
