/*
 * Builds the exception type for user-directory failures, each instance wrapping a
 * ServiceException. The constant strings name the server fault codes the directory can report, all
 * under the Server.UserDirectoryService prefix. Because the constructor is private, instances come
 * only from the two static factories. CreateCustomException converts any exception through the
 * base class's generic helper. CreateUserNotFound builds a no-such-principal fault on the client
 * side.
 */
using System;
using ZALVINIA = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.UserDirectory
{
    /// <summary>
    /// Marked Serializable; the class adds no instance fields of its own, only constants.
    /// </summary>
    [Serializable]
    internal class UserDirectoryServiceException : ServiceException
    {
        public const string InternalErrorFaultCode = "Server.UserDirectoryService.InternalError";
        public const string ReadOnlyDirectoryErrorFaultCode = "Server.UserDirectoryService.ReadOnlyDirectoryError";
        /// <summary>
        /// CreateUserNotFound reuses this code, so a client-built not-found shares its fault code
        /// with the server's own error.
        /// </summary>
        public const string NoSuchPrincipalErrorFaultCode = "Server.UserDirectoryService.NoSuchPrincipalError";
        public const string PrincipalAlreadyExistsErrorFaultCode = "Server.UserDirectoryService.PrincipalAlreadyExistsError";
        public const string InvalidRegularExpressionErrorFaultCode = "Server.UserDirectoryService.InvalidRegularExpressionError";
        public const string InvalidGuidErrorFaultCode = "Server.UserDirectoryService.InvalidGuidError";
        public const string NullArgumentErrorFaultCode = "Server.UserDirectoryService.NullArgumentError";
        public const string PrincipalNameMismatchErrorFaultCode = "Server.UserDirectoryService.PrincipalNameMismatchError";
        public const string InvalidPrincipalTypeErrorFaultCode = "Server.UserDirectoryService.InvalidPrincipalTypeError";
        public const string NoAdministratorPrivilegesErrorFaultCode = "Server.UserDirectoryService.NoAdministratorPrivilegesError";
        public const string ClientNotAuthenticatedErrorFaultCode = "Server.UserDirectoryService.ClientNotAuthenticatedError";
        public const string InvalidPasswordErrorFaultCode = "Server.UserDirectoryService.InvalidPasswordError";
        public const string InvalidPrincipalNameErrorFaultCode = "Server.UserDirectoryService.InvalidPrincipalNameError";
        public const string CircularMembershipErrorFaultCode = "Server.UserDirectoryService.CircularMembershipError";
        public const string InvalidPrimaryGroupErrorFaultCode = "Server.UserDirectoryService.InvalidPrimaryGroupError";
        public const string MissingSearchResultErrorFaultCode = "Server.UserDirectoryService.MissingSearchResultError";
        public const string UnauthorizedPasswordModificationError = "Server.UserDirectoryService.UnauthorizedPasswordModificationError";

        #region Constructors and Destructors

        /// <summary>
        /// Private, so only the static factories below can wrap a ServiceException in this type.
        /// </summary>
        private UserDirectoryServiceException(ServiceException serviceException)
            : base(serviceException)
        {
        }

        #endregion

        #region Methods

        public static Exception CreateCustomException(Exception exception)
        {
            // The type arguments fix the result type and FaultInfo as the fault detail type; the
            // lambda is how the helper wraps its ServiceException, and the last argument is null.
            return CreateCustomException<UserDirectoryServiceException, ZALVINIA.FaultInfo>(
                exception,
                serviceException => new UserDirectoryServiceException(serviceException),
                null);
        }

        /// <summary>
        /// Returns the exception without throwing it; its message ends with a client-generated
        /// marker, which distinguishes it from the same fault code when sent by the server.
        /// </summary>
        public static UserDirectoryServiceException CreateUserNotFound()
        {
            return new UserDirectoryServiceException(
                CreateSpecificServiceException(NoSuchPrincipalErrorFaultCode, "The principal does not exist. [Client generated]"));
        }

        #endregion
    }
}
