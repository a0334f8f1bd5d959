/*
 * Analysis lifecycle event with the action "Released", carrying a serialized ReferenceCount that
 * its Contents text appends after the base event's contents.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class ReleaseCachedAnalysisLifeCycleEvent : AnalysisLifeCycleEvent
    {
        [DataMember]
        public int ReferenceCount { get; set; }

        public ReleaseCachedAnalysisLifeCycleEvent()
            : base("Released")
        {
        }

        internal override string Contents
        {
            get
            {
                return $"{nameof(ReleaseCachedAnalysisLifeCycleEvent)}: ({base.Contents}) ReferenceCount {ReferenceCount}.";
            }
        }
    }
}
