using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Web.Notifications;

namespace Elteno.Dxp.Web.Notifications
{
	/// <summary>
	/// Message view for notifications that is build adapt an <see cref="ActionableNotificationMessage"/> instance
	/// into a <see cref="INotificationMessageView"/>.
	/// Since the message contains its own handlers for performing the action, we simply build a view that wraps
	/// the message
	/// </summary>
	internal sealed class ActionableNotificationMessageView : INotificationMessageView
	{
		private readonly NotificationButton[] buttons;

		/// <summary>
		/// Construct a new instance of the view, capturing the contents of the message.
		/// </summary>
		/// <param name="message">The message whose actions become buttons.</param>
		public ActionableNotificationMessageView(ActionableNotificationMessage message)
		{
			// Buttons are built once here, so their ids stay the same across reads; a click can
			// only be matched to a button that was sent to the client earlier.
			this.buttons = message.Actions.Select(a => new NotificationButton(a.Text, a.LongText, a.Invoke, a.DismissWhenInvoked)).ToArray();
		}

		/// <inheritdoc/>
		public string GetAdditionalDetails() => null;

		/// <inheritdoc/>
		public IEnumerable<NotificationButton> GetButtons()
		{
			return buttons;
		}
	}
}
