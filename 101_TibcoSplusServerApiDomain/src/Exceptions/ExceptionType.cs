/*
 * Names one value per kind of API exception; each exception class returns its own value from
 * GetExceptionType so callers can branch without type checks.
 */
namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    public enum ExceptionType
    {
        JobDoesNotExist,
        SessionDoesNotExist,
        UnableToAllocateSession,
        NotAuthenticated,
        ServerNotResponding,
        UnableToConnect,
        Storage,
        Generic,
        Client,
        ServerCreation,
        ColumnDoesNotExist,
        NoMoreRows,
        NoRows,
        WrongNumber
    }
}
