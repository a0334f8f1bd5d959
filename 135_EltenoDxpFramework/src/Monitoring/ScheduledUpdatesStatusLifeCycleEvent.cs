/*
 * Serializable status snapshot of scheduled updates: the slot counts plus one ScheduledUpdatesRule
 * per rule. Contents turns the snapshot into a single line of text, joining each rule's own
 * Contents after the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class ScheduledUpdatesStatusLifeCycleEvent : LifeCycleEvent
    {
        [DataMember]
        public int AvailableSlots { get; set; }

        [DataMember]
        public int Capacity { get; set; }

        [DataMember]
        public List<ScheduledUpdatesRule> Rules { get; set; }

        internal override string Contents
        {
            get
            {
                // Rules must be assigned before Contents is read. An empty list gives an empty
                // rulesString and a count of 0.
                string rulesString = string.Join(",", Rules.Select(rule => rule.Contents));
                return $"{nameof(ScheduledUpdatesStatusLifeCycleEvent)}: AvailableSlots {AvailableSlots}, Capacity {Capacity} Rules ({Rules.Count}) {rulesString}.";
            }
        }

        public ScheduledUpdatesStatusLifeCycleEvent()
        {
        }

        /// <summary>
        /// Status of one scheduled update rule, with its library path, job ids, loading flags and
        /// last load result.
        /// </summary>
        [DataContract]
        internal class ScheduledUpdatesRule
        {
            [DataMember]
            public string Path { get; set; }

            [DataMember]
            public string LibraryId { get; set; }

            [DataMember]
            public string Status { get; set; }

            [DataMember]
            public string JobDefinitionId { get; set; }

            [DataMember]
            public string JobInstanceId { get; set; }

            [DataMember]
            public bool CurrentlyLoading { get; set; }

            [DataMember]
            public bool LastUpdateSucceeded { get; set; }

            [DataMember]
            public string LastOpenedResult { get; set; }

            [DataMember]
            public TimeSpan LastLoadTime { get; set; }

            /// <summary>
            /// Exposes LastLoadTime as a plain number of seconds. A 90-second TimeSpan reads as 90,
            /// and setting 2.5 stores a TimeSpan of 2.5 seconds.
            /// </summary>
            [DataMember]
            public double LastLoadTimeSeconds
            {
                get
                {
                    return LastLoadTime.TotalSeconds;
                }
                set
                {
                    LastLoadTime = TimeSpan.FromSeconds(value);
                }
            }

            /// <summary>
            /// Lists every field as name and value, giving the load time in seconds rather than as
            /// a TimeSpan.
            /// </summary>
            internal string Contents
            {
                get
                {
                    return
                        "Rule: " +
                        $"{nameof(Path)} {Path}, " +
                        $"{nameof(LibraryId)} {LibraryId}, " +
                        $"{nameof(Status)} {Status}, " +
                        $"{nameof(JobDefinitionId)} {JobDefinitionId}, " +
                        $"{nameof(JobInstanceId)} {JobInstanceId}, " +
                        $"{nameof(CurrentlyLoading)} {CurrentlyLoading}, " +
                        $"{nameof(LastUpdateSucceeded)} {LastUpdateSucceeded}, " +
                        $"{nameof(LastOpenedResult)} {LastOpenedResult}, " +
                        $"{nameof(LastLoadTimeSeconds)} {LastLoadTimeSeconds}.";
                }
            }
        }
    }
}
