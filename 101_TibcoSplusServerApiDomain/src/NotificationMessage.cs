/*
 * A server-to-client notification that adds a server id, a job id and a colon-joined data list to
 * the Notification attribute table. Parsing splits a ";"-separated batch into entries and each
 * entry into "|"-separated key=value pairs. It builds a MonitoringNotificationMessage when the
 * type code is the monitoring one, and it drops entries that lack the type or the date. The Data
 * property caches its array and keeps it in step with the "da" attribute.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Globalization;
using Tibco.SplusServer.Api.Domain.Monitor;


namespace Tibco.SplusServer.Api.Domain
{
    public class NotificationMessage : Notification
    {

        private string[] data;

        public NotificationMessage()
            : base()
        {
        }

        public NotificationMessage(DateTime time, string serverId,
                eNotificationMessageType type, NotificationType notificationType, string jobId,
                string[] data)
            : base()
        {

            // Each setter writes its own attribute; null ids, null data and NullDate leave the
            // matching attribute absent.
            this.Time = time;
            this.ServerId = serverId;
            this.Type = type;
            this.JobId = jobId;
            this.Data = data;
            this.NotificationType = notificationType;
        }

        public static NotificationMessage CreateFromString(String str)
        {
            // A null string or one without the prefix yields null instead of throwing.
            if (str == null || !str.StartsWith(NotificationPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            char[] seps = { NotificationSeparator };
            string[] strTokens = str.Split(seps);

            Dictionary<String, String> attributeMap = GetAttributeMap(strTokens);

            // A message without the "t" attribute yields null.
            String notificationTypeStr;
            if (!attributeMap.TryGetValue(ATTR_NOTIFICATION_MESSAGE_TYPE, out notificationTypeStr))
            {
                return null;
            }
            eNotificationMessageType notificationType = GetNotificationMessageType(notificationTypeStr);
		
            // Only the monitoring type gets the subclass, so MonitoringInfo works only on those
            // entries.
            NotificationMessage nm = (eNotificationMessageType.eJobMonitoringUpdated.Equals(notificationType)) ?
                    new MonitoringNotificationMessage() :
                    new NotificationMessage();

            foreach(String key in attributeMap.Keys)
            {
                // Blank values are dropped here, so an entry like d= counts as missing the date
                // and fails the required check.
                nm.SetAttributeValue(key, attributeMap[key]);
            }

            if (!nm.HasAllRequiredAttributesSpecified())
            {
                return null;
            }

            return nm;
        }

        protected static Dictionary<String, String> GetAttributeMap(String[] values)
        {
            char[] seps = { NotificationAttributeSeparator };
            Dictionary<String, String> attributeMap = new Dictionary<string, string>();
            // Starts at 1 to skip the prefix token. Pairs that do not split into exactly two
            // parts, such as a=b=c or a bare key, are ignored. A repeated key throws
            // ArgumentException from Dictionary.Add.
            for (int i = 1; i < values.Length; i++)
            {
                String[] attrValuePair = values[i].Split(seps);
                if (attrValuePair.Length == 2)
                {
                    attributeMap.Add(attrValuePair[0].Trim(), attrValuePair[1].Trim());
                }
            }
            return attributeMap;
        }

        public SplusStatus? JobStatus
        {
            get
            {
                if (Type == eNotificationMessageType.eJobStatusChanged)
                {
                    // Reads the first data element as an integer status; without a data attribute
                    // Data is empty and indexing it throws IndexOutOfRangeException.
                    return (SplusStatus) Convert.ToInt32(Data[0], CultureInfo.InvariantCulture);
                }
                return null;
            }
        }

        public string ServerId
        {
            get
            {
                return GetAttributeValue(ATTR_SERVER_ID);
            }
            set
            {
                this.SetAttributeValue(ATTR_SERVER_ID, value);
            }
        }

        public string[] Data
        {
            get
            {
                // When the attribute is absent, a fresh empty array is returned without caching,
                // so a value written to the attribute later is still picked up.
                if (this.data == null)
                {
                    String str = GetAttributeValue(ATTR_DATA);
                    if (str == null)
                    {
                        return new string[0];
                    }
                    char[] seps = { NotificationDataSeparator };
                    string[] result = str.Split(seps);
                    this.data = result;
                    return result;
                }
                return this.data;
            }
            set
            {
                // Example: {"3","7"} is stored as "3:7"; an empty array produces an empty string,
                // which removes the attribute.
                if (value != null)
                {
                    StringBuilder sb = new StringBuilder();
                    int len = value.Length;
                    if (len > 0)
                    {
                        sb.Append(value[0]);
                        for (int i = 1; i < len; i++)
                        {
                            sb.Append(NotificationDataSeparator);
                            sb.Append(value[i]);
                        }
                    }
                    SetAttributeValue(ATTR_DATA, sb.ToString());
                }

                // After assigning null the old "da" attribute stays, so the next read splits it
                // again.
                this.data = value;
            }
        }

        /// <summary>
        /// Messages need only the type and the date; unlike the base class, the client IP is not
        /// required.
        /// </summary>
        protected override string[] GetRequiredAttributes()
        {
            String[] attrs = { NotificationMessage.ATTR_NOTIFICATION_MESSAGE_TYPE,
                NotificationMessage.ATTR_DATE };
            return attrs;
        }

        protected override string[] GetSignatureAttributes()
        {
            String[] attrs = {NotificationMessage.ATTR_NOTIFICATION_MESSAGE_TYPE,
                NotificationMessage.ATTR_SERVER_ID,
                NotificationMessage.ATTR_DATE,
                NotificationMessage.ATTR_CLIENT_IP,
                NotificationMessage.ATTR_NOTIFICATION_TYPE,
                NotificationMessage.ATTR_JOB_ID,
                NotificationMessage.ATTR_DATA
                };
            return attrs;
        }

        public static List<NotificationMessage> ParseNotificationMessages(String str)
        {
            List<NotificationMessage> result = new List<NotificationMessage>();

            char[] seps = { NotificationObjectSeparator };
            // A null argument throws NullReferenceException; entries that fail to parse are
            // skipped.
            string[] strTokens = str.Split(seps);

            foreach (String strVal in strTokens)
            {
                NotificationMessage nm = CreateFromString(strVal);
                if (nm != null)
                {
                    result.Add(nm);
                }
            }
            return result;
        }
    }
}
