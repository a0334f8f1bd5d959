/*
 * Severity levels for notifications; None is first and so is the enum's default value zero.
 */
namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal enum NotificationType
    {
        None,
        Information,
        Warning,
        Error
    }
}
