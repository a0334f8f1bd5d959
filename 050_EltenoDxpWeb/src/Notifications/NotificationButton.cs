using System;

namespace Elteno.Dxp.Web.Notifications
{
	/// <summary>
	/// Contains information about a notification button.
	/// </summary>
	internal sealed class NotificationButton
	{
		private readonly Action action;

		/// <summary>
		/// Constructs a new instance with the specified text and action.
		/// </summary>
		/// <param name="text">The text for the button on the client.</param>
		/// <param name="tooltip">The tooltip for the button on the client.</param>
		/// <param name="action">The action that should be triggered when the client clicks the button.</param>
		/// <param name="shouldDismiss">true if the notification should be dismissed on click, false otherwise.</param>
		public NotificationButton(string text, string tooltip, Action action, bool shouldDismiss = false)
		{
			// A fresh random id per button, formatted as 32 hex digits without dashes, lets the
			// client refer back to exactly this button when it is clicked.
			Id = Guid.NewGuid().ToString("N");
			Text = text;
			Tooltip = tooltip;
			ShouldDismiss = shouldDismiss;
			this.action = action;
		}

		/// <summary>
		/// Gets the Id of the button.
		/// </summary>
		public string Id { get; }

        /// <summary>
        /// Gets whether the notification should be dismissed when the button is clicked.
        /// </summary>
        public bool ShouldDismiss { get; }

		/// <summary>
		/// Gets the text of the button.
		/// This is the text that will be presented to the user.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// Gets the tooltip of the button.
		/// This is the text that will be presented to the user as a tooltip.
		/// </summary>
		public string Tooltip { get; }

		/// <summary>
		/// Invokes the action that should be triggered when the client clicks the button.
		/// </summary>
		public void Invoke()
		{
			// Runs on whatever thread calls Invoke; the web view wraps the call in a document view
			// scope before invoking it.
			this.action();
		}
	}
}
