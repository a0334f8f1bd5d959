/*
 * Gives the untrusted scripts warning a single button that opens the client's manage trust dialog
 * through the context's ExecuteScript callback. Its additional details report how many untrusted
 * scripts and entities the warning holds.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Notifications
{
	/// <summary>
	/// Message view for the scripting notification warning.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class UntrustedScriptsWarningView : INotificationMessageView
	{
		private readonly NotificationButton button;
		/// <summary>
		/// Kept for GetAdditionalDetails, which reads its counts on each call.
		/// </summary>
		private readonly UntrustedScriptsWarning warning;

		/// <summary>
		/// Construct view for scripting notification warning.
		/// </summary>
		public UntrustedScriptsWarningView(UntrustedScriptsWarning warning, NotificationViewContext notificationViewContext)
		{
			this.warning = warning;
			this.button = new NotificationButton(WebControlResources.NotificationButtonManageTrust, WebControlResources.NotificationButtonManageTrust, () =>
			{
				var bundle = new JsonBundle();
				// The serialized empty bundle is the dialog's only argument.
				notificationViewContext.ExecuteScript($"Elteno.Application.ManageTrustControl.showDialog({bundle.ToJson()});");
			});
		}

		/// <inheritdoc/>
		public string GetAdditionalDetails()
		{
			// A warning with 2 untrusted scripts and 1 untrusted entity passes 3 into the resource
			// format.
			return WebControlResources.UntrustedScriptsNotificationDetails.Printf(warning.UntrustedScripts.Length + warning.UntrustedEntities.Length);
		}

		/// <inheritdoc/>
		public IEnumerable<NotificationButton> GetButtons()
		{
			// This yields the same button instance built in the constructor on every call, so its
			// Id stays stable.
			yield return button;
		}
	}
}
