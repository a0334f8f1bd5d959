/*
 * Reports whether the host may be recycled and why. The reason is serialized as its enum name
 * under "ReasonString" and parsed back with Enum.Parse, which throws on unknown names.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class RecycleStatusLifeCycleEvent : LifeCycleEvent
    {
        public RecycleStatusLifeCycleEvent(bool mayBeRecycled, RecycleReason reason)
        {
            RecycleReason = reason;
            MayBeRecycled = mayBeRecycled;
        }


        [IgnoreDataMember]
        public RecycleReason RecycleReason { get; set; }

        [DataMember(Name = "MayBeRecycled")]
        public bool MayBeRecycled { get; set; }

        [DataMember(Name = "ReasonString")]
        public string ReasonString
        {
            get { return Enum.GetName(typeof(RecycleReason), RecycleReason); }
            set { RecycleReason = (RecycleReason)Enum.Parse(typeof(RecycleReason), value); }
        }

        /// <summary>
        /// The log line carries only the flag and the reason, without the base type text.
        /// </summary>
        internal override string Contents
        {
            get
            {
                return $"MemoryStatusChangedMonitoringEvent: MayBeRecycled {MayBeRecycled}, ReasonString: {ReasonString}.";
            }
        }
    }
}
