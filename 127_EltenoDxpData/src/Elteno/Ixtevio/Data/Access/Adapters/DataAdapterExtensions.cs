using Elteno.Ixtevio.Data.Properties;
using Elteno.Ixtevio.Framework.ApplicationModel;

namespace Elteno.Ixtevio.Data.Access.Adapters
{
    internal static class DataAdapterExtensions
    {
        public static void AddDetailedErrorNotification(this DataAdapterError error, NotificationService notificationService)
        {
            notificationService?.AddErrorNotification(Resources.DataAdapterErrorNotification, error.GetShortDisplayMessage(), error.GetErrorDetails());
        }
    }
}
