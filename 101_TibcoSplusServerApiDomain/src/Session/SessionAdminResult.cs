/*
 * Holds the result of a session admin call, the new session token or an error, and turns error
 * codes into session-specific exceptions. It builds on AdminResult's message and code handling.
 * Only the resource-shortage and id-not-found cases are specialised here; every other code goes to
 * the base class.
 */
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain.Exceptions;

namespace Tibco.SplusServer.Api.Domain.Session
{
    [XmlRoot]
    public class SessionAdminResult : AdminResult
    {
        /// <summary>
        /// A parameterless constructor is required by XmlSerializer.
        /// </summary>
        public SessionAdminResult() {}

        /// <summary>
        /// Success case: only the token is set, and the base error fields keep their defaults.
        /// </summary>
        public SessionAdminResult(string sessionToken) { SessionToken = sessionToken; }

        public SessionAdminResult(string errorMessage, ResponseCode responseCode) : base(errorMessage, responseCode) {}

        [XmlAttribute("sessionToken")]
        public string SessionToken { get; set; }

        /// <summary>
        /// An unknown id here means a session, so this raises SessionDoesNotExistException carrying
        /// the server's ErrorMessage.
        /// </summary>
        protected override System.Exception GetIdNotFoundException()
        {
            return new SessionDoesNotExistException(ErrorMessage);
        }

        public override System.Exception GetException()
        {
            System.Exception returnException;
            switch (ResponseCode)
            {
                case ResponseCode.NOT_ENOUGH_RESOURCES:
                    // The server's ErrorMessage is not used; the exception always carries this
                    // fixed text.
                    returnException = new UnableToAllocateSessionException("Session allocation failed");
                    break;

                default:
                    returnException = base.GetException();
                    break;
            }
            return returnException;
        }
    }
}
