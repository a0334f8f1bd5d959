/*
 * Supplies a notification message's additional detail text and its buttons.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Notifications
{
    internal interface INotificationMessageView
    {
        string GetAdditionalDetails();
        IEnumerable<NotificationButton> GetButtons();
    }
}
