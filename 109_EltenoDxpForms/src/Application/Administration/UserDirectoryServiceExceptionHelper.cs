/*
 * Turns a UserDirectoryServiceException into a user-facing error message by choosing a localized
 * cause from its FaultCode. Most cases put the attempted action, formatted with the concerned
 * principal name, in front of the cause. A fault code that is not listed falls back to the
 * exception's own Message as the cause.
 */
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal static class UserDirectoryServiceExceptionHelper
    {
        internal static string GetMessage(UserDirectoryServiceException exception, string attemptedAction)
        {
            // When no principal name is given, the action is formatted with an empty string as its
            // argument.
            return GetMessage(exception, attemptedAction, string.Empty);
        }

        internal static string GetMessage(UserDirectoryServiceException exception, string attemptedAction, string concernedPrincipalName)
        {
            switch (exception.FaultCode)
            {
                // Circular membership is the only case that returns the cause alone, without the
                // attempted action in front of it.
                case "Server.UserDirectoryService.CircularMembershipError":
                    return Properties.Resources.AdminFailedCauseCircularMembership;

                // These two fault codes share the same internal error cause.
                case "Server.InternalServerError":
                case "Server.UserDirectoryService.InternalError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseInternalError);

                case "Server.UserDirectoryService.InvalidPasswordError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseInvalidPassword);

                case "Server.UserDirectoryService.InvalidPrincipalNameError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseInvalidName);

                case "Server.UserDirectoryService.NoSuchPrincipalError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCausePrincipalNotFound);

                case "Server.UserDirectoryService.NullArgumentError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseInvalidExpression);

                case "Server.UserDirectoryService.PrincipalAlreadyExistsError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseNameTaken);

                case "Server.UserDirectoryService.ReadOnlyDirectoryError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseReadOnly);

                case "Client.Offline":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseClientOffline);

                case "Server.UserDirectoryService.NoAdministratorPrivilegesError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.AdminFailedCauseUserNotAnAdministrator);

                // This case takes the general InvalidSearchExpression resource rather than one of
                // the AdminFailedCause texts.
                case "Server.UserDirectoryService.InvalidRegularExpressionError":
                    return Combine(attemptedAction, concernedPrincipalName, Properties.Resources.InvalidSearchExpression);

                // Any other fault code uses the exception's Message as the cause, so the text is
                // whatever the exception carries.
                default:
                    return Combine(attemptedAction, concernedPrincipalName, exception.Message);
            }
        }

        private static string Combine(string action, string actionArgument, string cause)
        {
            // The action goes to Localization.Format with the principal name as its argument, and
            // then a single space and the cause are appended, giving text of the form formatted
            // action, space, cause.
            return Localization.Format(action, actionArgument) + " " + cause;
        }
    }
}
