/*
 * Packs an account id and password into a JSON string and back with Newtonsoft.Json. The
 * JsonConstructor attribute lets deserialization fill the read-only properties through the
 * constructor.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	internal class SharepointCredentialsWrapper
	{
		[JsonConstructor]
		public SharepointCredentialsWrapper(string password, string accountId)
		{
			Password = password;
			AccountId = accountId;
		}

		public string Password { get; }

		public string AccountId { get; }

		public static SharepointCredentialsWrapper Deserialize(string json)
		{
			return JsonConvert.DeserializeObject<SharepointCredentialsWrapper>(json);
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
