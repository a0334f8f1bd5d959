/*
 * An XML admin result that holds notification request strings, each as its own string element. The
 * single-string constructor wraps one request, and GetNotificationRequest returns the first entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    [XmlRoot]
    public class NotificationRequestAdminResult : AdminResult
    {
        [XmlElement(typeof(string))]
        public List<string> NotificationRequests { get; set; }

        public NotificationRequestAdminResult()
        {
        }

        public NotificationRequestAdminResult(string notificationRequest)
        {
            this.NotificationRequests = new List<string>();
            this.NotificationRequests.Add(notificationRequest);
        }

        public NotificationRequestAdminResult(List<string> notificationRequests)
        {
            // A null list leaves NotificationRequests null.
            if (notificationRequests != null)
                this.NotificationRequests = notificationRequests;
        }

        public NotificationRequestAdminResult(string errorMessage, ResponseCode responseCode)
            : base(errorMessage, responseCode)
        {
        }

        public string GetNotificationRequest()
        {
            // Requires NotificationRequests to be set, which the parameterless and error
            // constructors do not do; an empty list gives null.
            if(NotificationRequests.Count > 0)
                return this.NotificationRequests[0];
            else
                return null;
        }
    }
}
