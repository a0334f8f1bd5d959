using System.IO;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class ModsTrustServerSigningService : ModsTrustServerSigningServiceBase
	{
		private readonly UserTrustService trustService;

		public ModsTrustServerSigningService(ServerInformation server)
		{
			this.trustService = new UserTrustService(server);
		}

		/// <param name="manifest">The manifest to sign.</param>
		public override byte[] Sign(string manifest)
		{
			// The stream is disposed when the block exits. ToArray copies the written bytes
			// into a new array, so the bytes stay usable after disposal.
			using (var chunkedMemoryStream = trustService.Sign(manifest))
			{
				// The cast requires the returned stream to derive from MemoryStream; otherwise an
				// InvalidCastException is thrown.
				return ((MemoryStream)chunkedMemoryStream).ToArray();
			}
		}
	}
}
