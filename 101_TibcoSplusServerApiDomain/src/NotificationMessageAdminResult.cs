/*
 * An XML admin result that carries notification message strings, each serialized as its own string
 * element. The error constructor passes the message and the code to AdminResult instead.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain;

namespace Tibco.SplusServer.Api.Domain
{
    [XmlRoot]
    public class NotificationMessageAdminResult : AdminResult
    {
        [XmlElement(typeof(string))]
        public List<string> NotificationMessages { get; set; }

        public NotificationMessageAdminResult()
        {
        }

        public NotificationMessageAdminResult(List<string> notificationMessages)
        {
            // A null list leaves NotificationMessages null, so readers must handle null.
            if(notificationMessages != null)
                this.NotificationMessages = notificationMessages;
        }

        public NotificationMessageAdminResult(string errorMessage, ResponseCode responseCode)
                : base(errorMessage, responseCode)
        {
        }
    }
}
