/*
 * A client-side request to receive notifications, identified by client IP and port. It stores
 * optional e-mail delivery settings as attributes in the Notification table. CreateFromString
 * parses one prefixed, "|"-separated string and requires the type, client IP and port.
 * ParseNotificationRequests does the same for a ";"-separated batch and skips invalid entries. The
 * full constructor applies a process-wide default e-mail set through the static helpers.
 */
using System.Collections.Generic;
using System;
using Tibco.SplusServer.Api.Domain;

namespace Tibco.SplusServer.Api.Domain
{
    public class NotificationRequest : Notification
    {
        /// <summary>
        /// Shared by all instances; useDefaultEmail and noDefaultEmail change it, and the full
        /// constructor applies it.
        /// </summary>
        private static string defaultEmail = null;

        public static int DefaultPort = 9909;
        private static string DefaultClientIP = System.Environment.MachineName;

        public NotificationRequest()
            : base()
        {
        }

        public NotificationRequest(DateTime time, String clientIP, int port,
                eNotificationMessageType type, NotificationType notificationType) : base()
        {
            this.Time = time;
            this.ClientIP = clientIP;
            // A negative port is ignored by the setter, leaving the "p" attribute absent, so the
            // request would fail the required-attribute check when parsed back.
            this.Port = port;
            this.Type = type;
            this.NotificationType = notificationType;
            // A null default leaves e-mail off; otherwise the request is set to e-mail on all
            // events.
            this.SetEmail(DefaultEmail);
        }
        protected override string[] GetRequiredAttributes()
        {
            String[] attrs = { NotificationRequest.ATTR_NOTIFICATION_MESSAGE_TYPE,
                NotificationRequest.ATTR_CLIENT_IP,
                NotificationRequest.ATTR_PORT };
            return attrs;
        }

        protected override string[] GetSignatureAttributes()
        {
            String[] attrs = { NotificationRequest.ATTR_NOTIFICATION_MESSAGE_TYPE,
                NotificationRequest.ATTR_CLIENT_IP,
                NotificationRequest.ATTR_PORT,
                NotificationRequest.ATTR_NOTIFICATION_TYPE};
            return attrs;
        }

        public static NotificationRequest CreateFromString(String str)
        {
            if (str == null || !str.StartsWith(NotificationPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            char[] seps = { NotificationSeparator };
            String[] strTokens = str.Split(seps);
            NotificationRequest nr = new NotificationRequest();

            // Reuses the separator array to split key=value pairs. Pairs with other than two parts
            // are skipped. A repeated key overwrites the earlier value instead of throwing.
            seps[0] = NotificationAttributeSeparator;
            for (int i = 1; i < strTokens.Length; i++)
            {
                String[] attrValuePair = strTokens[i].Split(seps);
                if (attrValuePair.Length == 2)
                {
                    nr.SetAttributeValue(attrValuePair[0].Trim(), attrValuePair[1].Trim());
                }
            }
            if (!nr.HasAllRequiredAttributesSpecified())
            {
                return null;
            }

            return nr;
        }

        public static List<NotificationRequest> ParseNotificationRequests(String str)
        {
            List<NotificationRequest> result = new List<NotificationRequest>();

            char[] seps = {NotificationObjectSeparator};
            String[] strTokens = str.Split(seps);

            foreach (String strVal in strTokens)
            {
                NotificationRequest nr = CreateFromString(strVal);
                if (nr != null)
                {
                    result.Add(nr);
                }
            }
            return result;
        }

        public void SetEmail(string email)
        {
            // Passing null removes the address but keeps any earlier "et" value.
            SetAttributeValue(ATTR_EMAIL, email);
            if(email != null)
                SetEmailOnAll();
        }

        public string GetEmail()
        {
            return GetAttributeValue(ATTR_EMAIL);
        }

        public bool HasEmail()
        {
            return (GetEmail() != null);
        }

        private string GetEmailType()
        {
            return GetAttributeValue(ATTR_EMAIL_ON_TYPE);
        }

        private void SetEmailType(string type)
        {
            this.SetAttributeValue(ATTR_EMAIL_ON_TYPE, type);
        }

        public void SetEmailOnAll()
        {
            this.SetEmailType(ATTR_VALUE_EMAIL_ON_ALL);
        }

        public void SetEmailOnDone()
        {
            this.SetEmailType(ATTR_VALUE_EMAIL_ON_DONE);
        }

        public void SetEmailOnFailed()
        {
            this.SetEmailType(ATTR_VALUE_EMAIL_ON_FAILED);
        }

        public void SetEmailOnInterrupted()
        {
            this.SetEmailType(ATTR_VALUE_EMAIL_ON_INTERRUPTED);
        }

        /// <summary>
        /// Each EmailOn check needs an address. The code "a" matches every event, and each specific
        /// code matches only itself; for example "d" makes EmailOnDone true and EmailOnFailed
        /// false.
        /// </summary>
        public bool EmailOnAll()
        {
            if (HasEmail())
            {
                string emailOnType = GetEmailType();
                if (emailOnType != null)
                {
                    return emailOnType.Equals(ATTR_VALUE_EMAIL_ON_ALL);
                }
            }
            return false;
        }

        public bool EmailOnDone()
        {
            if (HasEmail())
            {
                string emailOnType = GetEmailType();
                if (emailOnType != null)
                {
                    return (emailOnType.Equals(ATTR_VALUE_EMAIL_ON_ALL)
                            || emailOnType.Equals(ATTR_VALUE_EMAIL_ON_DONE));
                }
            }
            return false;
        }

        public bool EmailOnFailed()
        {
            if (HasEmail())
            {
                string emailOnType = GetEmailType();
                if (emailOnType != null)
                {
                    return (emailOnType.Equals(ATTR_VALUE_EMAIL_ON_ALL)
                            || emailOnType.Equals(ATTR_VALUE_EMAIL_ON_FAILED));
                }
            }
            return false;
        }

        public bool EmailOnInterrupted()
        {
            if (HasEmail())
            {
                string emailOnType = GetEmailType();
                if (emailOnType != null)
                {
                    return (emailOnType.Equals(ATTR_VALUE_EMAIL_ON_ALL)
                            || emailOnType.Equals(ATTR_VALUE_EMAIL_ON_INTERRUPTED));
                }
            }
            return false;
        }

        public static string DefaultEmail
        {
            get
            {
                return defaultEmail;
            }
            set
            {
                defaultEmail = value;
            }
        }

        public static void useDefaultEmail()
        {
            // Builds the address from the process user name, "@", the user domain name and ".com".
            DefaultEmail = System.Environment.UserName + "@" + System.Environment.UserDomainName + ".com";
        }

        public static void noDefaultEmail()
        {
            DefaultEmail = null;
        }
    }
}
