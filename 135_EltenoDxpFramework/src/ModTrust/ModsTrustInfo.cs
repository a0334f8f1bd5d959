/*
 * Base for displayed trust information, holding the trusted flag, the toggle flag and a detailed
 * message. CreateBundle writes these three keys first and then calls the subclass's AddToBundle,
 * whose keys can overwrite the common ones.
 */
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal abstract class ModsTrustInfo
	{
		private readonly bool isTrusted;
		private readonly bool canToggleTrust;
		private readonly string detailedMessage;


		protected abstract void AddToBundle(JsonBundle bundle);

		protected ModsTrustInfo(bool isTrusted, bool canToggleTrust, string detailedMessage)
		{
			this.isTrusted = isTrusted;
			this.canToggleTrust = canToggleTrust;
			this.detailedMessage = detailedMessage;
		}

		public bool IsTrusted { get { return isTrusted; } }
		public bool CanToggleTrust { get { return canToggleTrust; } }
		public string DetailedMessage { get { return detailedMessage; } }

		public JsonBundle CreateBundle()
		{
			var bundle = new JsonBundle();
			bundle["IsTrusted"] = isTrusted;
			bundle["DetailedMessage"] = detailedMessage;
			bundle["CanToggleTrust"] = canToggleTrust;
			AddToBundle(bundle);

			return bundle;
		}
	}
}
