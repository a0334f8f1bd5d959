/*
 * Checks how RedshiftCredentialSettings serializes and which SSL mode each authentication method
 * demands.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Authentication;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Redshift.Tests
{
	public class RedshiftAuthenticationTests
	{
		[Fact]
		public void CredentialSettingsSurviveSerializationWithThePassword()
		{
			var settings = new RedshiftCredentialSettings(new Dictionary<string, string> { { "DbUser", "ana" }, { "Region", "eu-north-1" } }, "secret");

			// Serialize and Deserialize round-trip the settings. Username is read from the DbUser
			// entry, and the password survives.
			RedshiftCredentialSettings read = RedshiftCredentialSettings.Deserialize(settings.Serialize());

			Assert.Equal("ana", read.Username);
			Assert.Equal("eu-north-1", read["Region"]);
			Assert.Equal("secret", read.Password);
		}

		[Fact]
		public void LegacyPasswordIsKeptWholeAndOnlyStandardLoginGoesWithoutSsl()
		{
			// A legacy value that is not settings text, here an unclosed brace, is kept whole as
			// the password and serializes back unchanged.
			RedshiftCredentialSettings legacy = RedshiftCredentialSettings.Deserialize("{not json");
			Assert.Equal("{not json", legacy.Password);
			Assert.Equal("{not json", legacy.Serialize());

			// Standard disables SSL, while the other two methods shown require it. The last of
			// them maps to the name require.
			Assert.Equal(SslMode.Disable, RedshiftAuthenticationMethod.Standard.GetAuthMethodSslMode());
			Assert.Equal(SslMode.RequireOrThrow, RedshiftAuthenticationMethod.Okta.GetAuthMethodSslMode());
			Assert.Equal("require", PostgreSqlBaseAdapter.GetSslModeName(RedshiftAuthenticationMethod.AwsIamCredentials.GetAuthMethodSslMode()));
		}
	}
}
