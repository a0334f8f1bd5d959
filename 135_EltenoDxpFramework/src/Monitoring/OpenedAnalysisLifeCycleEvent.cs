/*
 * Records the outcome of opening an analysis: reason, result, load time, document node count, data
 * size and, when present, the id of a canceled library item. Reason and result are serialized as
 * enum names, and the load time goes out both as a TimeSpan and as seconds.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class OpenedAnalysisLifeCycleEvent : AnalysisLifeCycleEvent
    {
        public OpenedAnalysisLifeCycleEvent()
            : base("Opened")
        { }


        [IgnoreDataMember]
        public OpenedReason OpenedReason { get; set; }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws on unknown names, so a payload naming a reason
        /// missing from OpenedReason cannot be read back.
        /// </summary>
        [DataMember(Name = "OpenedReason")]
        public string OpenedReasonString
        {
            get { return Enum.GetName(typeof(OpenedReason), OpenedReason); }
            set { OpenedReason = (OpenedReason) Enum.Parse(typeof(OpenedReason), value); }
        }

        [IgnoreDataMember]
        public OpenedResult OpenedResult { get; set; }

        [DataMember(Name = "OpenedResult")]
        public string OpenedResultString
        {
            get { return Enum.GetName(typeof(OpenedResult), OpenedResult); }
            set { OpenedResult = (OpenedResult) Enum.Parse(typeof(OpenedResult), value); }
        }

        /// <summary>
        /// LoadTime and LoadTimeSeconds share one value. When both are read in, whichever the
        /// serializer sets last wins, and setting 1.5 seconds makes LoadTime one and a half
        /// seconds.
        /// </summary>
        [DataMember]
        public TimeSpan LoadTime { get; set; }

        [DataMember]
        public double LoadTimeSeconds
        {
            get { return LoadTime.TotalSeconds; }
            set { LoadTime = TimeSpan.FromSeconds(value); }
        }

        [DataMember]
        public string CanceledAnalysisLibraryId { get; set; }

        [DataMember]
        public long DocumentNodes { get; internal set; }

        [DataMember]
        public double DataSizeMb { get; set; }

        internal override string Contents
        {
            get
            {
                // The canceled id is appended only when it is non-empty, so lines without it end
                // after DataSizeMb.
                string canceledAnalysisLibraryIdContent = string.IsNullOrEmpty(CanceledAnalysisLibraryId) ? string.Empty : $", CanceledAnalysisLibraryId {CanceledAnalysisLibraryId}";
                return $"OpenedAnalysisLifeCycleEvent: ({base.Contents}) Reason {OpenedReasonString}, OpenedResult {OpenedResultString}, LoadTimeSeconds {LoadTimeSeconds}, DocumentNodes {DocumentNodes}, DataSizeMb {DataSizeMb}{canceledAnalysisLibraryIdContent}.";
            }
        }
    }
}
