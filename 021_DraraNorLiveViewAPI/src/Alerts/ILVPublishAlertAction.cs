using System.Collections.Concurrent;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Performs an action on a LiveView table that is triggered by an alert. An example use: if someone pulls the fire alarm near your desk, write to
    /// a LiveView Table and have a dashboard show the fire alarm.
    /// 
    /// The string defined by <see cref="IPublishAlertAction.MessageTemplate"/> will be generated using the field substitutions to form dynamic strings.
    /// </summary>
    public interface ILVPublishAlertAction : IAlertRuleAction
    {
        /// <summary>
        /// Indicates the LiveView server target of this publish action.
        /// </summary>
        LiveViewURI LVURI { get; set; }

        /// <summary>
        /// Indicates the LiveView table destination of this publish action.
        /// </summary>
        string TableName { get; set; }

        /// <summary>
        /// A collection of key/value pairs to substitute into the message string.
        /// </summary>
        ConcurrentDictionary<string, string> FieldSubstitutions { get; }
    }
}
