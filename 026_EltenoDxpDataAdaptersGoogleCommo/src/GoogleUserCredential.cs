/*
 * Pairs a UserCredential with a user id, and serializes its token to JSON once at construction.
 * That serialized token is the form later returned as the password.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Json;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal class GoogleUserCredential
	{
		public GoogleUserCredential(UserCredential userCredential, string userId)
		{
			UserCredential = userCredential;
			Token = NewtonsoftJsonSerializer.Instance.Serialize(UserCredential.Token);
			UserId = userId;
		}

		public UserCredential UserCredential { get; }

		public string Token { get; }

		public string UserId { get; }
	}
}
