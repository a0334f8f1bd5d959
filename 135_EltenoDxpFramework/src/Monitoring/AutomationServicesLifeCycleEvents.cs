/*
 * Data-contract records for monitoring events. The abstract analysis event has an action string
 * that its subclass sets once through the constructor. The job event carries a status and a
 * sequence number. Each overrides Contents to render its fields as one line, and the analysis
 * event prefixes base.Contents in parentheses. The analysis modification time is serialized only
 * as a formatted string, and the DateTime property converts to and from it.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal abstract class AnalysisLifeCycleEvent : UserLifeCycleEvent
    {
        /// <summary>
        /// Action has a private setter, so this constructor is the only shown code that assigns it.
        /// </summary>
        protected AnalysisLifeCycleEvent(string action)
        {
            Action = action;
        }

        [DataMember]
        public string WebAnalysisId { get; set; }

        [DataMember]
        public string AnalysisLibraryPath { get; set; }

        [DataMember]
        public string AnalysisLibraryId { get; set; }
        
        /// <summary>
        /// Not serialized itself; it reads and writes FormattedAnalysisModified with one shared
        /// format string. DateTime.MinValue is stored as an empty string, and an empty or
        /// whitespace string reads back as MinValue. A non-empty string in any other layout makes
        /// ParseExact throw.
        /// </summary>
        [IgnoreDataMember]
        public DateTime AnalysisModified
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(FormattedAnalysisModified))
                {
                    return DateTime.ParseExact(FormattedAnalysisModified, "yyyy-MM-ddTHH\\:mm\\:ss.fffzzz", CultureInfo.InvariantCulture);
                }
                
                return DateTime.MinValue;
            }

            set
            {
                FormattedAnalysisModified = DateTime.MinValue == value ? string.Empty : value.ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffzzz", CultureInfo.InvariantCulture);
            }
        }

        [DataMember]
        public string Action { get; private set; }

        [DataMember]
        public Guid JobDefinitionId { get; set; }

        [DataMember]
        public Guid JobInstanceId { get; set; }

        /// <summary>
        /// Serialized under the name AnalysisModified, so the stored name matches the public
        /// DateTime property while the value stays a string.
        /// </summary>
        [DataMember(Name = "AnalysisModified")]
        private string FormattedAnalysisModified { get; set; }

        internal override string Contents
        {
            get { return string.Format("AnalysisLifeCycleEvent: ({0}) Action {1}, AnalysisLibraryId {2}, AnalysisLibraryPath {3}, JobDefinitionId {4}, JobInstanceId {5}, AnalysisModified {6}, WebAnalysisId {7}", base.Contents, this.Action, this.AnalysisLibraryId, this.AnalysisLibraryPath, this.JobDefinitionId, this.JobInstanceId, this.FormattedAnalysisModified, this.WebAnalysisId); }
        }
    }

    [DataContract]
    class AutomationServicesJobLifeCycleEvent : LifeCycleEvent
    {
        [DataMember]
        public string JobId { get; set; }

        [DataMember]
        public string JobStatus { get; set; }

        [DataMember]
        public string JobStatusText { get; set; }

        [DataMember]
        public int SequenceNumber { get; set; }

        internal override string Contents
        {
            // Unlike the analysis event, this text does not include base.Contents.
            get { return $"AutomationServicesJobLifeCycleEvent: JobId {JobId}, JobStatus {JobStatus}, JobStatusText {JobStatusText}, SequenceNumber {SequenceNumber}."; }
        }
    }
}
