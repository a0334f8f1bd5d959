using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// The facts about the connected server that the diagnostics dialog shows, each given as text,
	/// with a placeholder text for what the server did not tell.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ServerDiagnostics
	{
		private readonly ServerInformation server;
		private readonly string unavailableText;

		/// <param name="server">The connected server.</param>
		/// <param name="unavailableText">Shown for a value the server did not tell.</param>
		public ServerDiagnostics(ServerInformation server, string unavailableText)
		{
			this.server = server;
			this.unavailableText = unavailableText;
		}

		/// <summary>
		/// The product version of the server.
		/// </summary>
		public string ServerProductVersion => string.IsNullOrEmpty(server?.ProductVersion) ? unavailableText : server.ProductVersion;

		/// <summary>
		/// The technical version of the server.
		/// </summary>
		public string ServerTechnicalVersion => server?.TechnicalVersion == null ? unavailableText : server.TechnicalVersion.ToString();
	}
}
