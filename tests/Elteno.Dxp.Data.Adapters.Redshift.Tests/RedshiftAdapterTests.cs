using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Redshift.Tests
{
	public class RedshiftAdapterTests
	{
		/// <summary>
		/// The driver's Unicode option is the key UseUnicode with the value 1 or 0.
		/// </summary>
		[Fact]
		public void ConnectionStringCarriesTheDriversUseUnicodeKey()
		{
			var builder = RedshiftAdapter.BuildConnectionString("Amazon Redshift (x64)", new AdapterCredentialsValue("ana", "secret"), "db.example:5439", "dev", SslMode.Disable, null, false, new CustomConnectionSettings(), null, null);

			Assert.True(builder.TryGetValue("UseUnicode", out var useUnicode));
			Assert.Equal("0", useUnicode);
			Assert.False(builder.ContainsKey("Use Unicode"));
		}
	}
}
