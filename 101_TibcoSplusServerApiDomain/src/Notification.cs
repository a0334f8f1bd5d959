/*
 * Base class for notifications encoded as flat strings. Each instance keeps its attributes in a
 * Hashtable that maps short keys to trimmed, non-empty string values. The typed properties read
 * and write through that table, and Time, Type and Port also cache parsed values in fields that
 * are filled from the table on first read. GetCanonicalString writes every attribute in sorted key
 * order. ToString writes only the signature attributes chosen by the subclass, in the form
 * prefix|key=value|key=value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public abstract class Notification
    {
        /// <summary>
        /// Subclass parsers accept only strings that start with this prefix, compared
        /// case-insensitively.
        /// </summary>
        public static string NotificationPrefix = "S+SN";

        /// <summary>
        /// The separators nest: ";" between notifications, "|" between attributes, "=" between key
        /// and value, and ":" between the elements of the data attribute.
        /// </summary>
        public static char NotificationSeparator = '|';
        public static char NotificationAttributeSeparator = '=';
        public static char NotificationDataSeparator = ':';
        public static char NotificationObjectSeparator = ';';

        public static string ATTR_JOB_ID = "jid";
        public static string ATTR_NOTIFICATION_ID = "nid";
        public static string ATTR_CLIENT_IP = "ip";
        public static string ATTR_PORT = "p";
        public static string ATTR_SERVER_ID = "sid";
        public static string ATTR_NOTIFICATION_MESSAGE_TYPE = "t";
        public static string ATTR_NOTIFICATION_TYPE = "nt";
        public static string ATTR_DATE = "d";
        public static string ATTR_DATA = "da";

        // email properties
        public static string ATTR_EMAIL = "ea";
        public static string ATTR_EMAIL_ON_TYPE = "et";

        public static string ATTR_VALUE_EMAIL_ON_ALL = "a";
        public static string ATTR_VALUE_EMAIL_ON_DONE = "d";
        public static string ATTR_VALUE_EMAIL_ON_FAILED = "f";
        public static string ATTR_VALUE_EMAIL_ON_INTERRUPTED = "i";

        /// <summary>
        /// The position in this array is the eNotificationMessageType value, so the order must
        /// match the enum; for example "JobStatus" at position 2 parses to the enum value 2.
        /// </summary>
        private static string[] NotificationTypeConstants = { "NA", "Job", "JobStatus", "JobProgress", "JobLog", "MonitoringUpdated" };

        /// <summary>
        /// Never assigned, so it holds default(DateTime) and marks a time that has not been set or
        /// read.
        /// </summary>
        protected static readonly DateTime NullDate;

        private Hashtable properties = new Hashtable();
        private eNotificationMessageType type;
        private DateTime time = NullDate;
        /// <summary>
        /// -1 means the port has not been read yet; the Port getter fills it from the "p"
        /// attribute.
        /// </summary>
        private int _port = -1;

        public string GetAttributeValue(string attr)
        {
            // Hashtable indexing returns null for an absent key, so a missing attribute reads as
            // null.
            return (string)properties[attr];
        }

        public string GetAttributeValuePair(string attr)
        {
            string str = GetAttributeValue(attr);
            if (str == null)
            {
                return null;
            }
            return attr + NotificationAttributeSeparator + str;
        }

        /// <summary>
        /// Values that are null, empty or whitespace only remove the key, so a blank attribute and
        /// an absent one look the same; stored values are trimmed.
        /// </summary>
        public void SetAttributeValue(string attr, string value)
        {
            if (value != null)
            {
                value = value.Trim();
                if (value.Length > 0)
                {
                    properties[attr] = value;
                    return;
                }
            }

            properties.Remove(attr);
        }

        public DateTime Time
        {
            get
            {
                // On first read the time is parsed from the "d" attribute, which holds
                // milliseconds.
                if (time == NullDate)
                {
                    time = LongStringToDateTime(GetAttributeValue(ATTR_DATE));
                }
                return time;
            }
            set
            {
                // Assigning NullDate clears the cache but leaves the stored attribute, so the next
                // read parses the old value again.
                if (value != NullDate)
                {
                    // Stored as milliseconds since DateTime.MinValue (ticks divided by 10,000),
                    // not since the Unix epoch; for example, one second after MinValue is stored
                    // as 1000.
                    long millis = value.Ticks / TimeSpan.TicksPerMillisecond;
                    SetAttributeValue(ATTR_DATE, "" + millis);
                }
                time = value;
            }
        }

        public List<string> GetAttributeList()
        {
            List<string> result = new List<string>();
            IDictionaryEnumerator de = properties.GetEnumerator();
            while(de.MoveNext()) {
                result.Add((string) de.Key);
            }
            // Sorting gives a fixed key order, independent of the Hashtable's internal order.
            result.Sort();

            return result;
        }


        public eNotificationMessageType Type
        {
            get
            {
                // The cached field is trusted only when it differs from eUnspecified; otherwise
                // the "t" attribute is looked up again on each read, and an unknown code keeps it
                // eUnspecified.
                if (type == eNotificationMessageType.eUnspecified)
                {
                    string attributeValue = GetAttributeValue(ATTR_NOTIFICATION_MESSAGE_TYPE);
                    if (attributeValue != null)
                    {
                        type = GetNotificationMessageType(attributeValue);
                    }
                }
                return type;
            }
            set
            {
                // Writes the text code to the table and caches the enum, keeping the two in step.
                this.SetAttributeValue(ATTR_NOTIFICATION_MESSAGE_TYPE, GetNotificationTypeValue(value));
                this.type = value;
            }
        }

        public NotificationType NotificationType
        {
            get
            {
                string attributeValue = GetAttributeValue(ATTR_NOTIFICATION_TYPE);
                if (attributeValue != null)
                {
                    // Stored as the enum's integer text; a missing attribute reads as UdpCallback,
                    // and non-numeric text throws FormatException.
                    return (NotificationType) Int32.Parse(attributeValue);
                }
                return NotificationType.UdpCallback;
            }
            set
            {
                this.SetAttributeValue(ATTR_NOTIFICATION_TYPE, ((Int32)value).ToString());
            }
        }

        public string JobId
        {
            get
            {
                string str = GetAttributeValue(ATTR_JOB_ID);
                return str;
            }
            set
            {
                SetAttributeValue(ATTR_JOB_ID, value);
            }
        }

        public bool IsJobStatusNotification()
        {
            return this.Type == eNotificationMessageType.eJobStatusChanged;
        }

        /// <summary>
        /// Searches the code table with an exact, case-sensitive match; unknown text yields
        /// eUnspecified.
        /// </summary>
        public static eNotificationMessageType GetNotificationMessageType(string val)
        {
            int index = 0;
            foreach (string curr in NotificationTypeConstants)
            {
                if (val == curr)
                {
                    return (eNotificationMessageType)index;
                }
                index++;
            }
            return eNotificationMessageType.eUnspecified;
        }

        public static string GetNotificationTypeValue(eNotificationMessageType type)
        {
            int index = (int)type;
            // Values past the end of the table fall back to the code for eUnspecified.
            if (index < NotificationTypeConstants.Length)
            {
                return NotificationTypeConstants[index];
            }
            return NotificationTypeConstants[(int)eNotificationMessageType.eUnspecified];
        }

        public string GetNotificationTypeValue()
        {
            return GetNotificationTypeValue(this.Type);
        }

        /// <summary>
        /// Subclass parsers use the required list to reject incomplete strings; the signature list
        /// chooses what ToString writes.
        /// </summary>
        protected virtual string[] GetRequiredAttributes()
        {
            String[] attrs = {ATTR_NOTIFICATION_MESSAGE_TYPE, ATTR_CLIENT_IP};
            return attrs;
        }

        protected virtual string[] GetSignatureAttributes()
        {
            String[] attrs = { ATTR_NOTIFICATION_MESSAGE_TYPE, ATTR_CLIENT_IP };
            return attrs;
        }

        /// <summary>
        /// Checks presence only; blank values are never stored, so any attribute that is present is
        /// non-empty.
        /// </summary>
        public bool HasAllRequiredAttributesSpecified()
        {
            bool result = true;

            String[] attrs = GetRequiredAttributes();
            for (int i = 0; i < attrs.Length; i++)
            {
                String val = GetAttributeValue(attrs[i]);
                if (val == null)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Null, zero and negative milliseconds all give NullDate; text that is not a number throws
        /// FormatException; for example "1000" gives one second after DateTime.MinValue.
        /// </summary>
        internal static DateTime LongStringToDateTime(string str)
        {
            DateTime time = NullDate;
            if (str == null)
            {
                return time;
            }
            long millis = -1;
            if (str != null)
            {
                millis = Int64.Parse(str, CultureInfo.InvariantCulture);
            }
            if (millis > 0)
            {
                DateTime aTime = new DateTime(millis * TimeSpan.TicksPerMillisecond);
                time = aTime;
            }
            return time;
        }

        public string ClientIP
        {
            get
            {
                return GetAttributeValue(ATTR_CLIENT_IP);
            }
            set
            {
                SetAttributeValue(ATTR_CLIENT_IP, value);
            }
        }

        public string NotificationId
        {
            get
            {
                return GetAttributeValue(ATTR_NOTIFICATION_ID);
            }
            set
            {
                SetAttributeValue(ATTR_NOTIFICATION_ID, value);
            }
        }

        public int Port
        {
            get
            {
                // Values of zero or less count as unread, so a port of 0 is parsed from the
                // attribute again on every read.
                if (_port <= 0)
                {
                    string val = GetAttributeValue(ATTR_PORT);
                    if (val != null)
                    {
                        _port = Int32.Parse((string)val, CultureInfo.InvariantCulture);
                    }
                }
                return _port;
            }
            set
            {
                // Negative values are ignored, leaving both the field and the attribute unchanged.
                if (value >= 0)
                {
                    _port = value;
                    this.SetAttributeValue(ATTR_PORT, "" + value);
                }
            }
        }

        /// <summary>
        /// Example: with t=Job and jid=5 stored, the result is S+SN|jid=5|t=Job.
        /// </summary>
        public string GetCanonicalString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(NotificationPrefix);

            List<string> keys = GetAttributeList();
            foreach (string curr in keys)
            {
                string keyVal = GetAttributeValuePair(curr);
                if (keyVal != null)
                {
                    sb.Append(NotificationSeparator);
                    sb.Append(keyVal);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keeps the order of the signature list and skips attributes that are absent.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(NotificationPrefix);

            String[] keys = GetSignatureAttributes();
            foreach (string curr in keys)
            {
                string keyVal = GetAttributeValuePair(curr);
                if (keyVal != null)
                {
                    sb.Append(NotificationSeparator);
                    sb.Append(keyVal);
                }
            }

            return sb.ToString();
        }
    }
}
