using System;
using Elteno.Dxp.Data.Access.Adapters;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Whether a data source's resource is covered by a token the user already holds.
	/// </summary>
	public class AdapterTokenConsentTests
	{
		/// <summary>
		/// A token issued for a resource counts as consented for that resource, with nothing
		/// recorded beside it.
		/// </summary>
		[Fact]
		public void ATokenIssuedForAResourceIsConsentedForIt()
		{
			AdapterToken token = AdapterToken.CreateIntegrated("oauth2", new Uri("https://login.example.com/"), null, "access", null,
				OAuth2Scope.Empty, OAuth2Resource.Create("https://db.example.com/"), DateTime.UtcNow.AddHours(1));

			Assert.True(new AdapterTokenWrapper(token).IsResourceConsented("https://db.example.com/"));
		}
	}
}
