/*
 * Carries a notification of a given type and seriousness, with a numeric value and a free-text
 * explanation. Unlike the analysis events, the enums are serialized directly rather than as name
 * strings, and Contents leaves out the base type text.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class NotificationLifeCycleEvent : LifeCycleEvent
    {
        /// <summary>
        /// All four values are stored as given, without validation.
        /// </summary>
        public NotificationLifeCycleEvent(NotificationType notificationType, Elteno.Dxp.Framework.Monitoring.Seriousness seriousness, double value, string explanation)
        {
            NotificationType = notificationType;
            Seriousness = seriousness;
            Value = value;
            Explanation = explanation;
        }


        [DataMember(Name = "NotificationType")]
        public NotificationType NotificationType { get; set; }

        [DataMember(Name = "Value")]
        public double Value { get; set; }

        [DataMember(Name = "Explanation")]
        public string Explanation { get; set; }

        [DataMember(Name = "Seriousness")]
        public Seriousness Seriousness { get; set; }

        internal override string Contents
        {
            get { return $"NotificationLifeCycleEvent: NotificationType {NotificationType}, Seriousness {Seriousness}, Value {Value}, Explanation: {Explanation}"; }
        }
    }
}
