/*
 * Wraps a wire alertrule so callers can edit it through typed properties, with the wire object as
 * the store for most fields. Simple properties read and write the wire fields directly. The alert
 * type, query config and action list are cached in fields, and their setters write them back into
 * the wire rule; GetRule repeats those writes just before the rule is sent. The constructor turns
 * wire actions into typed wrappers, and the New methods append fresh actions to the cached list
 * and re-flush it to the wire array at once.
 */
using DraraNor.LiveView.API.Impl;
using System;
using System.Collections.Generic;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    /// <summary>
    /// Alert Rule implementation
    /// </summary>
    class AlertRuleImpl : IAlertRule
    {
        /// <summary>
        /// Wire object that every property reads or writes. GetRule hands this same instance to the
        /// request.
        /// </summary>
        alertrule rule;
        ILiveViewConnection conn;
        /// <summary>
        /// Set to CronAlert only when the wire type is cronalert; otherwise it keeps the enum's
        /// default value. Any value other than CronAlert maps back to queryalert.
        /// </summary>
        AlertType alertType;
        /// <summary>
        /// Null when the wire rule has no alertqueryconfig.
        /// </summary>
        QueryConfig config;
        /// <summary>
        /// Typed wrappers in the same order as the wire actions array. Actions returns this list
        /// itself, so adding or removing items reaches the wire only at the next Actions assignment
        /// or GetRule.
        /// </summary>
        IList<IAlertRuleAction> actions;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ar">The web service alertrule object</param>
        /// <param name="connection">The connection</param>
        public AlertRuleImpl(alertrule ar, ILiveViewConnection connection)
        {
            rule = ar;
            conn = connection;
            if (rule.type == alerttype.cronalert)
                alertType = AlertType.CronAlert;
            if (rule.alertqueryconfig != null)
                config = new QueryConfig(rule.alertqueryconfig);
            actions = new List<IAlertRuleAction>();
            if (rule.actions != null)
                foreach (alertruleAction action in rule.actions)
                {
                    IAlertRuleAction newAct;
                    // Dispatch compares the exact runtime type of Item, so a subclass of a known
                    // payload type falls through to the unknown-type error. Each branch's
                    // constructor checks the type again with an as-cast.
                    if(action.Item.GetType() == typeof(alertruleActionDeletealert))
                    {
                        newAct = new IssueDeleteQueryActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionExecjava))
                    {
                        newAct = new ExecuteJavaActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionExecoscommand))
                    {
                        newAct = new ExecuteOSCommandActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionPublishalert))
                    {
                        newAct = new PublishAlertActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionLvpublishalert))
                    {
                        newAct = new LVPublishAlertActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionSendemail))
                    {
                        newAct = new SendEmailAlertActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionSendtuple))
                    {
                        newAct = new SendTupleActionImpl(action);
                    }
                    else if(action.Item.GetType() == typeof(alertruleActionInvokeHTTP))
                    {
                        newAct = new InvokeHttpActionImpl(action);
                    }
                    else
                        throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR, 
                            "Unknown alert rule action type: "+ action.Item.GetType().ToString());
                    actions.Add(newAct);
                }
        }

        /// <summary>
        /// Must run before the wire rule is sent. It pushes the cached config through the
        /// capability check and conversion in AlertQueryConfig and rebuilds the actions array so
        /// that pending dictionary edits are completed.
        /// </summary>
        internal alertrule GetRule()
        {
            this.AlertQueryConfig = this.config;
            this.Actions = this.actions;
            // The type is cached locally and loaded from the wire rule, so this write-back
            // rewrites rule.type from that cache and keeps the type the server returned.
            this.AlertType = this.alertType;

            return rule;
        }
        /// <summary>
        /// Parses the wire guid in "D" form. A null or unparsable value yields Guid.Empty, because
        /// TryParseExact sets the out value to Guid.Empty on failure.
        /// </summary>
        public Guid GUID {
            get {
                Guid g = Guid.Empty;
                Guid.TryParseExact(rule.guid, "D", out g);
                return g;
            }
            protected set {
                rule.guid = value.ToString("D");
            }
        }
        public string StatusMessage {
            get {
                return rule.statusmessage;
            }
            set {
                rule.statusmessage = value;
            }
        }
        public string CronString {
            get {
                return rule.cronstring;
            }
            set {
                rule.cronstring = value;
                // A non-null cron string switches the rule to a cron alert. Assigning null clears
                // the string but leaves the type as it was.
                if(value != null)
                {
                    AlertType = AlertType.CronAlert;
                }
            }
        }
        public AlertType AlertType {
            get {
                return alertType;
            }
            set {
                // The cache and the wire field are always written together, so the getter and
                // GetRule agree; any non-null CronString passes through here and stores cronalert.
                alertType = value;
                if (alertType == AlertType.CronAlert)
                {
                    rule.type = alerttype.cronalert;
                }
                else
                {
                    rule.type = alerttype.queryalert;
                }
            }
        }
        public QueryConfig AlertQueryConfig {
            get {
                return config;
            }
            set {
                // When the server lacks ALERT_WITH_QUERY_STRING, a non-blank query string is
                // rejected before anything is assigned, so a failed set leaves both the cache and
                // the wire config unchanged.
                if (!conn.HasServerCapability(ServerCapability.ALERT_WITH_QUERY_STRING) &&
                    !string.IsNullOrWhiteSpace(value.queryString))
                    throw new LiveViewException(LiveViewExceptionCode.ALERT_QUERY_CONFIG_WITH_QUERY_STRING_NOT_ALLOWED,
                        "QueryConfig objects set here must not have explicitly set their QueryConfig.QueryString property (connected server does not support it)");
                config = value;
                if (rule.alertqueryconfig == null)
                    rule.alertqueryconfig = new query();
                // The wire config is replaced with the result of ToHTTPQueryConfig, built with
                // this rule's connection. GetRule calls this setter again, so the wire copy is
                // rebuilt from the cached QueryConfig before sending.
                rule.alertqueryconfig = value.ToHTTPQueryConfig(this.conn);
            }
        }
        public string Description {
            get {
                return rule.description;
            }
            set {
                rule.description = value;
            }
        }
        public string MessageTemplate {
            get {
                return rule.messagetemplate;
            }
            set {
                rule.messagetemplate = value;
            }
        }
        public string Name {
            get {
                return rule.name;
            }
            set {
                rule.name = value;
            }
        }
        public string AlertGroup {
            get {
                return rule.alertgroup;
            }
            set {
                rule.alertgroup = value;
            }
        }
        /// <summary>
        /// Setting quiescenceSpecified makes XmlSerializer emit this value-type field; while the
        /// flag is false the field is left out of the request. The getter returns the stored int
        /// whether or not the flag is set.
        /// </summary>
        public int Quiescence {
            get {
                return rule.quiescence;
            }
            set {
                rule.quiescence = value;
                rule.quiescenceSpecified = true;
            }
        }
        public bool IsEnabled {
            get {
                return this.rule.enabled;
            }
            set {
                this.rule.enabled = value;
            }
        }
        public string Owner {
            get {
                return this.rule.owner;
            }
            set {
                this.rule.owner = value;
            }
        }
        /// <summary>
        /// When the wire rule has no created value, default(DateTime), which equals
        /// DateTime.MinValue, is returned instead.
        /// </summary>
        public DateTime CreationTime {
            get {
                if (this.rule.createdSpecified)
                    return this.rule.created;
                else
                    return new DateTime();
            }
        }
        /// <summary>
        /// Same fallback as CreationTime: DateTime.MinValue when lastupdated is not specified.
        /// </summary>
        public DateTime LastModificationTime {
            get {
                if (this.rule.lastupdatedSpecified)
                    return this.rule.lastupdated;
                else
                    return new DateTime();
            }

        }
        /// <summary>
        /// Reads true only for statustype.valid; every other status reads false. Setting false
        /// always writes invalid.
        /// </summary>
        public bool IsValid {
            get {
                if (this.rule.status == statustype.valid)
                    return true;
                else
                    return false;
            }
            set {
                if (value)
                    this.rule.status = statustype.valid;
                else
                    this.rule.status = statustype.invalid;
            }
        }

        /// <summary>
        /// As with Quiescence, the Specified flag is set so that the serializer includes the
        /// version.
        /// </summary>
        public int PersistedVersion {
            get {
                return this.rule.persistedversion;
            }
            set {
                this.rule.persistedversion = value;
                this.rule.persistedversionSpecified = true;
            }
        }
        
        /// <summary>
        /// NOTE: setting this replaces all actions on this alert!
        /// </summary>
        public IList<IAlertRuleAction> Actions {
            get {
                return this.actions;
            }
            // Every element must derive from BaseAlertRuleAction, or the foreach cast throws
            // InvalidCastException. An empty list writes null rather than an empty array, so
            // XmlSerializer emits no actions element.
            internal set {
                this.actions = value;
                if (actions.Count == 0)
                {
                    this.rule.actions = null;
                    return;
                }
                List<alertruleAction> acts = new List<alertruleAction>();
                foreach (BaseAlertRuleAction ra in actions)
                {
                    // Complete lets each action copy its lazily built dictionaries into its wire
                    // payload before the payload is collected.
                    ra.Complete();
                    acts.Add(ra.Action);
                }
                this.rule.actions = acts.ToArray();
            }
        }
        /// <summary>
        /// Each New method appends a fresh action and reassigns Actions, so the wire array already
        /// holds its payload. Scalar properties set later on the returned action write straight
        /// into that payload, but its dictionary edits need the next Actions assignment or GetRule.
        /// </summary>
        public IExecuteJavaAction NewExecuteJavaAction()
        {
            IExecuteJavaAction ret = new ExecuteJavaActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }
        public IExecuteOSCommandAction NewExecuteOSCommandAction()
        {
            IExecuteOSCommandAction ret = new ExecuteOSCommandActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }
        public IIssueDeleteQueryAction NewIssueDeleteQueryAction()
        {
            IIssueDeleteQueryAction ret = new IssueDeleteQueryActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }
        public IPublishAlertAction NewPublishAlertAction()
        {
            IPublishAlertAction ret = new PublishAlertActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }
        public ILVPublishAlertAction NewLVPublishAlertAction()
        {
            ILVPublishAlertAction ret = new LVPublishAlertActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }
        public ISendEmailAction NewSendEmailAction()
        {
            ISendEmailAction ret = new SendEmailAlertActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }
        public ISendTupleAction NewSendTupleAction()
        {
            ISendTupleAction ret = new SendTupleActionImpl();
            actions.Add(ret);
            Actions = actions;

            return ret;
        }

        public IInvokeHttpAction NewInvokeHttpAction()
        {
            IInvokeHttpAction ret = new InvokeHttpActionImpl();
            actions.Add(ret);
            Actions = actions;
        
            return ret;
        }

        /// <summary>
        /// Builds a text summary without any network call and shows &lt;null&gt; for a missing
        /// config. Some action ToString overrides build their lazy dictionaries as a side effect.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("ID: ");
            sb.Append(this.GUID);
            sb.Append(", Name: ");
            sb.Append(this.Name);
            sb.Append(", Enabled: ");
            sb.Append(this.IsEnabled);
            sb.Append(", Owner: ");
            sb.Append(this.Owner);
            sb.Append(", Config: ");
            sb.Append(this.AlertQueryConfig != null ? this.AlertQueryConfig.QueryString : "<null>");
            sb.Append(", Actions:\n");
            foreach (IAlertRuleAction act in this.Actions)
            {
                sb.Append("    - ").Append(act.ToString()).Append("\n");
            }
            return sb.ToString();
        }
    }
}
