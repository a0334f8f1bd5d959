/*
 * Wraps one monitoring event with its sender for serialization, under the names "payload" and
 * "sender".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Elteno.Dxp.Framework.Monitoring
{
    /// <summary>
    /// The payload is declared as the abstract LifeCycleEvent, so each concrete event type that may
    /// be sent is listed here for the serializer to recognise. A new event type needs its own
    /// entry.
    /// </summary>
    [DataContract]
    [KnownType(typeof(RegisterResourceLifeCycleEvent))]
    [KnownType(typeof(NotificationLifeCycleEvent))]
    [KnownType(typeof(AnalysisLifeCycleEvent))]
    [KnownType(typeof(ClosedAnalysisLifeCycleEvent))]
    [KnownType(typeof(ClosingAnalysisLifeCycleEvent))]
    [KnownType(typeof(OpenedAnalysisLifeCycleEvent))]
    [KnownType(typeof(OpeningAnalysisLifeCycleEvent))]
    [KnownType(typeof(ReleaseCachedAnalysisLifeCycleEvent))]
    [KnownType(typeof(CreatedUserSessionLifeCycleEvent))]
    [KnownType(typeof(RemovedUserSessionLifeCycleEvent))]
    [KnownType(typeof(MemoryStatusChangedMonitoringEvent))]
    [KnownType(typeof(ScheduledUpdatesStatusLifeCycleEvent))]
    [KnownType(typeof(RecycleStatusLifeCycleEvent))]
    [KnownType(typeof(AutomationServicesJobLifeCycleEvent))]
    internal class MessageEnvelop
    {
        /// <summary>
        /// Neither argument is checked: both are stored as given and can only be read afterwards.
        /// </summary>
        public MessageEnvelop(LifeCycleEvent lifeCycleEvent, EventSender sender)
        {
            LifeCycleEvent = lifeCycleEvent;
            EventSender = sender;
        }

        [DataMember(Name = "payload")]
        public LifeCycleEvent LifeCycleEvent { get; private set; }

        [DataMember(Name = "sender")]
        public EventSender EventSender { get; private set; }
    }
}
