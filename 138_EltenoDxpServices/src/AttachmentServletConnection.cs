using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// The connection to one server's attachment servlet, through which files are uploaded to and
	/// downloaded from the server.
	/// </summary>
	internal sealed class AttachmentServletConnection
	{
		/// <summary>
		/// Creates the connection to the attachment servlet of a server.
		/// </summary>
		/// <param name="serverInformation">The server.</param>
		internal AttachmentServletConnection(ServerInformation serverInformation)
		{
			Robustness.ValidateArgumentNotNull(nameof(serverInformation), serverInformation);

			ServerInformation = serverInformation;
		}

		/// <summary>
		/// The server the connection goes to.
		/// </summary>
		public ServerInformation ServerInformation { get; }
	}
}
