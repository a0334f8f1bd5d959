/*
 * Holds what a login progress prompt shows, namely the server, a progress message and the product
 * name taken from cobranding, together with the token source used to cancel the login.
 */
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Login {
	internal class LoginProgressPromptModel {

		public LoginProgressPromptModel(ServerInformation serverInformation, CobrandingService cobranding, string progressMessage, CancellationTokenSource cancellationTokenSource) {
			TokenSource = cancellationTokenSource;
			ServerInformation = serverInformation;
			ProgressMessage = progressMessage;
			// The product name is read once here, so later changes in the cobranding service do
			// not reach this model.
			ProductCaption = cobranding.ProductName;
		}

		public ServerInformation ServerInformation { get; private set; }
		public string ProgressMessage { get; private set; }
		public string ProductCaption { get; private set; }
		/// <summary>
		/// This is the caller's own token source, not a new one, so cancelling through it cancels
		/// whatever the caller linked to it.
		/// </summary>
		public CancellationTokenSource TokenSource { get; private set; }
	}
}
