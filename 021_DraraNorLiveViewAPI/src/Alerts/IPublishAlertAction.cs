using System.Collections.Concurrent;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Sends a JMS (ActiveMQ) alert message to topic "activespaces" by default when an alert will be triggered.
    /// </summary>
    public interface IPublishAlertAction : IAlertRuleAction
    {
        /// <summary>The message template will be injected into the values provided at <see cref="IPublishAlertAction.FieldSubstitutions"/>
        /// this is to allow construction of a replacement string that will be inserted into the publish table, for instance,
        /// a value of "A very bad $errorcode has been detected on device $device for rule $rulename" would produce a resulting
        /// string of "A very bad (some error code) has been detected on device (some device) for rule (some rule name)</summary>
        string MessageTemplate { get; set; }

        /// <summary>
        /// A collection of key/value pairs to substitute into the message string. key = 'macro'
        /// </summary>
        ConcurrentDictionary<string, string> FieldSubstitutions { get; }

        /// <summary>The key that will be used to route the alert via a JMS channel</summary>
        string AlertKey { get; set; }

        /// <summary>
        /// The recipients that will receive the alert
        /// </summary>
        string AlertRecipient { get; set; }
    }
}
