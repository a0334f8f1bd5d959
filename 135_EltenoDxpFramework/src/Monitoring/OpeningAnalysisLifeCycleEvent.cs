/*
 * Records that an analysis is starting to open and carries only the reason, which is serialized as
 * its enum name. Contents wraps the base analysis text.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class OpeningAnalysisLifeCycleEvent : AnalysisLifeCycleEvent
    {
        public OpeningAnalysisLifeCycleEvent()
            : base("Opening")
        { }

        [IgnoreDataMember]
        public OpeningReason OpeningReason { get; set; }

        /// <summary>
        /// Reading back uses case-sensitive Enum.Parse, which throws on a name OpeningReason lacks.
        /// </summary>
        [DataMember(Name = "OpeningReason")]
        public string OpeningReasonString
        {
            get { return Enum.GetName(typeof(OpeningReason), OpeningReason); }
            set { OpeningReason = (OpeningReason) Enum.Parse(typeof(OpeningReason), value); }
        }

        internal override string Contents =>  "OpeningAnalysisLifeCycleEvent: (" + base.Contents + ") Reason " + OpeningReasonString + ".";
    }
}
