/*
 * Pairs a Google OAuth client id with its client secret as read-only values.
 */
namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal class GoogleClientSecrets
	{
		public string ClientId { get; }
		public string ClientSecret { get; }

		public GoogleClientSecrets(
			string clientId,
			string clientSecret)
		{
			ClientId = clientId;
			ClientSecret = clientSecret;
		}
	}
}
