/*
 * Read-only text of a notification, split into a title, a short summary and longer details.
 */
namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal interface INotificationMessage
    {
        string Title { get; }

        string Summary { get; }

        string Details { get; }
    }
}
