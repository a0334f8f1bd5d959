using System.Linq;
using Google.Apis.Auth.OAuth2.Responses;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon.Tests
{
    public class GoogleTokenDataStoreTests
    {
        /// <summary>
        /// A connection saved with a token gets back the token that a refresh stored later, in
        /// any store made from the saved token; a store made without a token keeps the first token
        /// stored into it.
        /// </summary>
        [Fact]
        public void RefreshedTokenReplacesTheSavedOneForEveryStoreOfIt()
        {
            var first = new GoogleTokenDataStore();
            first.StoreAsync("user", new TokenResponse { AccessToken = "a1", RefreshToken = "r1" }).Wait();
            string saved = Google.Apis.Json.NewtonsoftJsonSerializer.Instance.Serialize(first.GetAsync<TokenResponse>("user").Result);
            Assert.Equal("a1", first.GetAsync<TokenResponse>("user").Result.AccessToken);

            var reopened = new GoogleTokenDataStore(saved);
            reopened.StoreAsync("user", new TokenResponse { AccessToken = "a2", RefreshToken = "r1" }).Wait();

            Assert.Equal("a2", new GoogleTokenDataStore(saved).GetAsync<TokenResponse>("user").Result.AccessToken);
            Assert.Null(new GoogleTokenDataStore().GetAsync<TokenResponse>("user").Result);
        }

        /// <summary>
        /// The state and verifier of the sign-in are random base64url text without padding.
        /// </summary>
        [Fact]
        public void RandomStateIsUrlSafeBase64WithoutPadding()
        {
            string state = GoogleAuthorizationBroker.GetRandomBase64Url(32);

            Assert.Equal(43, state.Length);
            Assert.True(state.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_'));
            Assert.NotEqual(state, GoogleAuthorizationBroker.GetRandomBase64Url(32));
        }
    }
}
