/*
 * Gives a script trust error notification a single button. Clicking the button sends client script
 * that opens the manage trust dialog through the context's ExecuteScript callback.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Notifications
{
	/// <summary>
	/// Message view for script trust errors.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ScriptTrustErrorMessageView : INotificationMessageView
	{
		private readonly NotificationButton button;

		/// <summary>
		/// Construct view for script trust error message.
		/// </summary>
		public ScriptTrustErrorMessageView(ScriptTrustError scriptTrustError, NotificationViewContext notificationViewContext)
		{
			// The same resource string serves as text and tooltip, and shouldDismiss keeps its
			// default of false.
			this.button = new NotificationButton(WebControlResources.NotificationButtonManageTrust, WebControlResources.NotificationButtonManageTrust, () =>
			{
				var bundle = new JsonBundle();
				// The empty bundle is serialized as the dialog's argument.
				notificationViewContext.ExecuteScript($"Elteno.Application.ManageTrustControl.showDialog({bundle.ToJson()});");
			});
		}

		/// <inheritdoc/>
		public string GetAdditionalDetails() => null;

		/// <inheritdoc/>
		public IEnumerable<NotificationButton> GetButtons()
		{
			// The button is built once in the constructor, so each enumeration yields the same
			// instance and Id.
			yield return button;
		}
	}
}
