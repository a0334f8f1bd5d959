/*
 * Adds an error notification for a data adapter error, with a fixed title, the error's short
 * message and its details. A null notification service makes the call do nothing.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal static class DataAdapterExtensions
    {
        public static void AddDetailedErrorNotification(this DataAdapterError error, NotificationService notificationService)
        {
            notificationService?.AddErrorNotification(Resources.DataAdapterErrorNotification, error.GetShortDisplayMessage(), error.GetErrorDetails());
        }
    }
}
