using Elteno.Dxp.Framework.Scripting;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Linq;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Describes an action associated with a Notification.
    /// </summary>
    [ApiVersion("11.5.0")]
    public sealed class NotificationAction
    {
        readonly Action action;
        readonly string scriptNameFromContext;

        bool dismissWhenInvoked;
        string text;
        string longText;

        NotificationAction(string text, string longText, bool dismissWhenInvoked, Action action)
        {
            // Both texts must be non-null and non-empty; the short Create overload reuses the text
            // as the long text.
            this.Text = Robustness.ValidateNotNullOrEmpty(text);
            this.LongText = Robustness.ValidateNotNullOrEmpty(longText);
            this.DismissWhenInvoked = dismissWhenInvoked;
            this.action = Robustness.ValidateNotNull(action);
            // The script name is captured at creation, so invoking later still runs under that
            // script's context.
            this.scriptNameFromContext = ScriptExecutionContext.CurrentContext?.ScriptName;
        }

        /// <summary>
        /// Gets a value indicating whether the notification should be removed from the notification service when invoked.
        /// </summary>
        [ApiVersion("11.5.0")]
        public bool DismissWhenInvoked
        {
            get
            {
                return this.dismissWhenInvoked;
            }
            private set
            {
                this.dismissWhenInvoked = value;
            }
        }

        /// <summary>
        /// Gets the action text.
        /// </summary>
        [ApiVersion("11.5.0")]
        public string Text
        {
            get
            {
                return this.text;
            }
            private set
            {
                this.text = value;
            }
        }

        /// <summary>
        /// Gets the action long text.
        /// </summary>
        [ApiVersion("11.5.0")]
        public string LongText
        {
            get
            {
                return this.longText;
            }
            private set
            {
                this.longText = value;
            }
        }

        /// <summary>
        /// Performs the action.
        /// </summary>
        [ApiVersion("11.5.0")]
        public void Invoke()
        {
            // With no captured script, using(null) just runs the action. Exceptions from the
            // action go to the caller.
            using (scriptNameFromContext != null ? ScriptExecutionContext.Create(scriptNameFromContext) : null)
                action();
        }

		/// <summary>
		/// Creates a <see cref="NotificationAction"/> with no long text and no dismiss when invoked.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="action">The action.</param>
		[ApiVersion("11.5.0")]
        public static NotificationAction Create(string text, Action action)
        {
            return new NotificationAction(text, text, dismissWhenInvoked: false, action: action);
        }

		/// <summary>
		/// Creates a <see cref="NotificationAction"/>.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="longText">The long text.</param>
		/// <param name="dismissWhenInvoked">If <see langword="true"/>, the notification containing this action should be dismissed after this action is invoked.</param>
		/// <param name="action">The action.</param>
		[ApiVersion("11.5.0")]
        public static NotificationAction Create(string text, string longText, bool dismissWhenInvoked, Action action)
        {
            return new NotificationAction(text, longText, dismissWhenInvoked, action);
        }
    }
}
