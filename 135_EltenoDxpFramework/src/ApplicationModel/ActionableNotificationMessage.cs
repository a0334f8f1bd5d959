/*
 * Holds a notification message: a title, summary, details text and a set of actions. All of them
 * are fixed in the constructor and exposed through read-only properties.
 */
using System.Linq;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal sealed class ActionableNotificationMessage : INotificationMessage
    {
        private readonly string title;
        private readonly string summary;
        private readonly string details;
        private readonly NotificationAction[] actions;

        public ActionableNotificationMessage(string title, string summary, string details,
            params NotificationAction[] actions)
        {
            this.title = Robustness.ValidateNotNullOrEmpty(title);
            // Summary and details are stored without any check, so either may be null or empty.
            this.summary = summary;
            this.details = details;
            // Select passes each action through Robustness.ValidateNotNull, and ToArray copies the
            // results into a new array, so the caller's params array is not kept. Passing an
            // explicit null array makes Select throw.
            this.actions = actions.Select(a => Robustness.ValidateNotNull(a)).ToArray();
        }

        public string Title
        {
            get { return this.title; }
        }

        public string Summary
        {
            get { return this.summary; }
        }

        public string Details
        {
            get { return this.details; }
        }

        public NotificationAction[] Actions
        {
            get { return this.actions; }
        }
    }
}
