/*
 * Records that an analysis was closed, with the reason, error message, error code, error details
 * and whether a retry is possible. It renders these as a log line after the base analysis text.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class ClosedAnalysisLifeCycleEvent : AnalysisLifeCycleEvent
    {
        public ClosedAnalysisLifeCycleEvent()
            : base("Closed")
        { }

        [IgnoreDataMember]
        public ClosedReason ClosedReason { get; set; }

        /// <summary>
        /// The reason is written as its enum name, and Enum.GetName gives null for an undefined
        /// value. Reading it back uses case-sensitive Enum.Parse, which throws on a name the enum
        /// lacks.
        /// </summary>
        [DataMember(Name = "ClosedReason")]
        public string ClosedReasonString
        {
            get { return Enum.GetName(typeof(ClosedReason), ClosedReason);  }
            set { ClosedReason = (ClosedReason) Enum.Parse(typeof(ClosedReason), value); }
        }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string ErrorDetails { get; set; }

        [DataMember]
        public bool CanRetry { get; set; }

        internal override string Contents
        {
            get
            {
                return string.Format("ClosedAnalysisLifeCycleEvent: ({0}) Reason {1}, ErrorMessage {2}, ErrorCode {3}, ErrorDetails {4}, CanRetry {5}.", base.Contents, ClosedReasonString, ErrorMessage, ErrorCode, ErrorDetails, CanRetry);
            }
        }
    }
}
