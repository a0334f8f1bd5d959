/*
 * Tests the Forms controls that show OAuth2 token sign-in prompts. One test checks that Initialize
 * on both the plain and the Information Services control writes help ids into a script builder.
 * The others press "SignIn" through Read over and over against BrowserService. That stub counts
 * its browser sign-ins and hands out tokens "access1", "access2" and so on. Every other member of
 * the stub throws, so a control that takes any path besides browser sign-in or the server address
 * lookup fails the test.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The OAuth2 sign-in prompts of data connections (Forms UI): their settings for the page, and
	/// repeated presses of the sign-in button.
	/// </summary>
	public class TokenSignInPromptControlTests
	{
		/// <summary>A token service whose browser sign-in hands out a new token each time.</summary>
		private sealed class BrowserService : ITokenAuthenticationService
		{
			/// <summary>
			/// Tests read this to count how often the browser was opened, and it also numbers each
			/// token handed out.
			/// </summary>
			public int BrowserSignIns;

			public AdapterToken AuthenticateUsingBrowser(TokenAuthenticationSettings authenticationSettings, CancellationToken cancellationToken)
			{
				// Incremented before the token is built, so the first sign-in yields "access1" and
				// the second "access2"; the rejecting validator below keys on "access1".
				BrowserSignIns++;
				return AdapterToken.CreateExternal("oauth2", new Uri("https://idp.example.com/"), "access" + BrowserSignIns, null, null, null, null, null);
			}

			// The server has no public address.
			public Uri GetServerPublicUri() => null;

			/// <summary>
			/// These members throw NotSupportedException, so any use of them by the control
			/// surfaces as a test failure instead of a silent default.
			/// </summary>
			public string GetAuthenticationRedirectAddress(string protocol, string host) => throw new NotSupportedException();
			public TokenWebAuthenticationInfo GetWebAuthenticationInfo(TokenAuthenticationSettings authenticationSettings, string redirectAddress) => throw new NotSupportedException();
			public AdapterToken ExchangeAuthorizationCodeForToken(string authorizationCode, TokenAuthenticationSettings authenticationSettings, string redirectAddress, string codeVerifier, CancellationToken cancellationToken) => throw new NotSupportedException();
			public TokenResult GetCurrentToken(TokenAuthenticationSettings tokenSettings) => throw new NotSupportedException();
			public DataAdapterMethodError TryRefreshToken(TokenAuthenticationSettings tokenSettings, AdapterToken expiredToken, out AdapterToken refreshedToken) => throw new NotSupportedException();
			public DataAdapterException GetTokenByIdFromEltenoServer(TokenAuthenticationSettings settings, string getTokenByIdEndpoint, string id, out AdapterToken token) => throw new NotSupportedException();
			public void AddResourceToStoredToken(TokenAuthenticationSettings settings, AdapterToken token) => throw new NotSupportedException();
			public DataAdapterException AddResourceToTokenFromEltenoServer(string tokenId, TokenAuthenticationSettings tokenSettings) => throw new NotSupportedException();
			public DataAdapterException AddResourceToToken(TokenAuthenticationSettings tokenSettings) => throw new NotSupportedException();
			public void InvalidateIntegratedToken(AdapterToken token) => throw new NotSupportedException();
		}

		/// <summary>
		/// Shared prompt options for every model here: the name "Sales", both flags false and no
		/// localized pairs.
		/// </summary>
		private static CredentialsPromptOptions Options() =>
			new CredentialsPromptOptions("Sales", false, false, new LocalizedKeyValuePair[0]);

		/// <summary>
		/// The page callback ignores its failure flag and message and always returns the same HTML,
		/// so these tests check control behaviour and not the rendered page.
		/// </summary>
		private static InformationServicesTokenCredentialsPromptModel InformationServicesModel(ITokenAuthenticationService service) =>
			new InformationServicesTokenCredentialsPromptModel(service,
				new TokenAuthenticationSettings("oauth2", new Uri("https://idp.example.com/"), null, null, null, null, null, null, null, null, null, false, null),
				(failed, message) => "<html></html>", Options());

		[Fact]
		public void SignInPromptsBuildTheirPageSettingsWithTheHelpIds()
		{
			// One builder collects the script of both controls, so each Contains assertion shows
			// only that at least one of them wrote that id.
			var script = new StringBuilder();
			using (var forms = new FormsTokenCredentialsControl(new TokenCredentialsPromptModel(new BrowserService(), ct => null, Options(), (token, ct) => null, false)))
				forms.Initialize(Guid.NewGuid(), script);
			using (var informationServices = new InformationServicesFormsTokenCredentialsControl(InformationServicesModel(new BrowserService())))
				informationServices.Initialize(Guid.NewGuid(), script);

			Assert.Contains("\"webHelpContextId\":\"209010\"", script.ToString());
			Assert.Contains("\"formsHelpTopicId\":\"209010\"", script.ToString());
		}

		[Fact]
		public void SignInAgainAfterARejectedOrAnUsedTokenOpensTheBrowserAgain()
		{
			// The validator returns an error only for "access1" and null, meaning accepted, for
			// every later token.
			var service = new BrowserService();
			// The data source rejects the first account the user signs in with.
			var model = new TokenCredentialsPromptModel(service, ct => null, Options(),
				(token, ct) => token.AccessToken == "access1" ? new DataAccessServiceError(DataAccessServiceError.ErrorCode.NoServices, "denied") : null, false);
			using (var control = new FormsTokenCredentialsControl(model))
			{
				// The first press gets "access1", which is rejected, so success is false; the
				// second press opens the browser again and gets "access2", which is accepted.
				Assert.False(((JsonBundle)control.Read("SignIn", "{}")).GetBool("success"));
				Assert.True(((JsonBundle)control.Read("SignIn", "{}")).GetBool("success"));
				Assert.Equal(2, service.BrowserSignIns);

				// A request right after a sign-in takes its token; the one after that signs in anew.
				Assert.True(((JsonBundle)control.Read("SignIn", "{}")).GetBool("success"));
				// The count is still 2, so no browser was opened for this press.
				Assert.Equal(2, service.BrowserSignIns);
				// The fourth press finds no unused token left and opens the browser a third time,
				// which yields "access3".
				Assert.True(((JsonBundle)control.Read("SignIn", "{}")).GetBool("success"));
				Assert.Equal(3, service.BrowserSignIns);
			}
		}

		[Fact]
		public void InformationServicesSignInWithoutAServerAddressCanBeRepeated()
		{
			using (var control = new InformationServicesFormsTokenCredentialsControl(InformationServicesModel(new BrowserService())))
			{
				// Two rounds show that a second sign-in works after the first, even though
				// GetServerPublicUri returns null.
				for (int i = 0; i < 2; i++)
				{
					// Read runs on the thread pool with a 10-second wait, so a sign-in that never
					// returns fails with a message instead of stalling the test run.
					var signIn = Task.Run(() => (JsonBundle)control.Read("SignIn", "{}"));
					Assert.True(signIn.Wait(TimeSpan.FromSeconds(10)), "Sign-in " + (i + 1) + " does not return.");
					Assert.True(signIn.Result.GetBool("success"));
				}
			}
		}
	}
}
