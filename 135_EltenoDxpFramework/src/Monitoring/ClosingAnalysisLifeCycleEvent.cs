/*
 * Records that an analysis is closing and carries only the reason. The reason is written as its
 * enum name, and the log text wraps the base analysis text in parentheses.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class ClosingAnalysisLifeCycleEvent : AnalysisLifeCycleEvent
    {
        public ClosingAnalysisLifeCycleEvent()
            : base("Closing")
        { }


        [IgnoreDataMember]
        public ClosingReason ClosingReason { get; set; }

        /// <summary>
        /// Enum.Parse here throws on an unknown or differently cased name.
        /// </summary>
        [DataMember(Name = "ClosingReason")]
        public string ClosingReasonString
        {
            get { return System.Enum.GetName(typeof(ClosingReason), ClosingReason); }
            set { ClosingReason = (ClosingReason) System.Enum.Parse(typeof(ClosingReason), value); }
        }

        internal override string Contents => "ClosingAnalysisLifeCycleEvent: (" + base.Contents + ") Reason " + ClosingReasonString + ".";
    }
}
