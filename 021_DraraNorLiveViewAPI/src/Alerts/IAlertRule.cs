using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DraraNor.SB.Client;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// An Alert Rule specifies criteria and action on a table and is a persisted object in the server.
    /// Manage alert rules using the implementer of <see cref="IAlertManager"/> that provides this object
    /// </summary>
    public interface IAlertRule
    {
        #region General Info

        /// <summary>A GUID that uniquely identifies the alert rule</summary>
        Guid GUID { get; }

        /// <summary>A status message assigned by the server - watch for things like a value of "Invalid Rule" indicating that your rule is invalid.</summary>
        string StatusMessage { get; set; }

        /// <summary>A Configuration object that specifies the query returns the information that will trigger alert actions.</summary>
        QueryConfig AlertQueryConfig { get; set; }

        /// <summary>A textual description of the rule</summary>
        string Description { get; set; }

        /// <summary>The message template will be injected into the values provided at <see cref="IPublishAlertAction.FieldSubstitutions"/>
        /// this is to allow construction of a replacement string that will be inserted into the publish table, for instance,
        /// a value of "A very bad $errorcode has been detected on device $device for rule $rulename" would produce a resulting
        /// string of "A very bad (some error code) has been detected on device (some device) for rule (some rule name)</summary>
        string MessageTemplate { get; set; }

        /// <summary>The name of this alert rule</summary>
        string Name { get; set; }

        /// <summary>Sets the quiescence interval of the alert in milliseconds.
        /// The quiescence is the time the alert must remain not updated before the alert action will fire.
        /// If the alert is updated before the quiescence expires the alert timer is restarted.</summary>
        int Quiescence { get; set; }

        /// <summary>Indicates whether or not this rule is enabled and active in the server</summary>
        bool IsEnabled { get; set; }

        /// <summary>The owner of the rule, which may or may not be the same as the creating client, depending on 
        /// the authentication mechanism for a given deployment</summary>
        string Owner { get; set; }

        /// <summary>The time of creation</summary>
        DateTime CreationTime { get; }

        /// <summary>The time of last modification</summary>
        DateTime LastModificationTime { get; }

        /// <summary> Whether the alert rule is currently determined to be valid or not. This value can become stale, use 
        /// <see cref="IAlertManager.ValidateAlertRule"/> to update this between server states that would validate or invalidate the rule.</summary>
        bool IsValid { get; set; }

        /// <summary>The internal version number. This is an internal property. Attempts to manipulate this value will fail.</summary>
        int PersistedVersion { get; set; }

        /// <summary>An enum specifying whether or not this rule will be UpdateEvent driven (a stream query) or a a periodic
        /// query based on a cron-like string specification. Most queries will use QueryAlert. Automatically set when using 
        /// query classes.</summary>
        AlertType AlertType { get; set; }

        /// <summary>If this alert rule is cron-based, this contains the cron string (example "* * * * *"). This field is ignored 
        /// if <see cref="AlertType"/> != <see cref="AlertType.CronAlert"/>.</summary>
        string CronString { get; set; }

        /// <summary>If set, this alert will be placed into this group, which allows external alert rule management to clear 
        /// all alerts in a group at one time, used in cluster management</summary>
        string AlertGroup { get; set; }

        #endregion

        /// <summary>
        /// A list of actions to perform when this rule is triggered.
        /// 
        /// Note that you will typically create these using some of the *NewAction* methods on IAlertRule, rather than trying
        /// to manipulate these directly. The *NewAction* methods make it easier for you to understand what options are 
        /// available to you without having to use documentation to navigate around the different actions.
        /// </summary>
        IList<IAlertRuleAction> Actions { get; }

        /// <summary>
        /// Create and populate a new Send Java Action
        /// </summary>
        /// <returns>The newly created action</returns>
        IExecuteJavaAction NewExecuteJavaAction();

        /// <summary>
        /// Create and populate a new Execute OS Command Action
        /// </summary>
        /// <returns>The newly created action</returns>
        IExecuteOSCommandAction NewExecuteOSCommandAction();

        /// <summary>
        /// Create a new issue a delete query on a table when conditions are met.
        /// </summary>
        /// <returns>The newly created action</returns>
        IIssueDeleteQueryAction NewIssueDeleteQueryAction();

        /// <summary>
        /// Create and populate a new Publish Alert Action
        /// </summary>
        /// <returns>The newly created action</returns>
        IPublishAlertAction NewPublishAlertAction();

        /// <summary>
        /// Create and populate a new LiveView Publish Alert Action
        /// </summary>
        /// <returns>The newly created action</returns>
        ILVPublishAlertAction NewLVPublishAlertAction();

        /// <summary>
        /// Create and populate a new Send Email Action
        /// </summary>
        /// <returns>The newly created action</returns>
        ISendEmailAction NewSendEmailAction();

        /// <summary>
        /// Create and populate a new Send Tuple Action
        /// </summary>
        /// <returns>The newly created action</returns>
        ISendTupleAction NewSendTupleAction();

        /// <summary>
        /// Send Http Alert Action
        /// </summary>
        /// <returns>The newly created action</returns>
        IInvokeHttpAction NewInvokeHttpAction();
    }
}
