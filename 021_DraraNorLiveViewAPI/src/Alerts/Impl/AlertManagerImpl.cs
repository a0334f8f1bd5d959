/*
 * Manages alert rules on a LiveView server through request/response calls on a shared connection.
 * Each operation that talks to the server first checks that the connection is open. It then builds
 * a typed request body, wraps it with MakeRequest under a choice tag, posts it with DoHTTPPost and
 * checks the response tag before reading the payload. Rules come back from the server as wire
 * alertrule objects wrapped in AlertRuleImpl, which shares the same connection. Outgoing rules are
 * unwrapped through GetRule, which first writes the wrapper's cached state back into the wire
 * object.
 */
using System.Xml.Serialization;
using DraraNor.LiveView.API.Impl;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    /// <summary>
    /// Implementation of LiveView alert rule management.
    /// </summary>
    class AlertManagerImpl : IAlertManager
    {
        /// <summary>
        /// Request endpoint built from the connection URI plus the service-requests suffix.
        /// </summary>
        string serviceResource;
        LiveViewConnectionWebServiceImpl conn;

        public AlertManagerImpl(LiveViewConnectionWebServiceImpl connection)
        {
            this.conn = connection;
            this.serviceResource = conn.ConnectionURI + LiveViewConnectionWebServiceImpl.SERVICE_REQUESTS;
            // Keeps serviceResource in step with the connection: the Uri in the event argument
            // replaces the old base and the same suffix is appended again.
            conn.UriUpdated += (o,a) => {
                serviceResource = a.Uri + LiveViewConnectionWebServiceImpl.SERVICE_REQUESTS;
            };
        }

        XmlSerializer getAlertRulesResponseSerializer = new XmlSerializer(typeof(responseGetalertrule));
        /// <summary>
        /// Fetches the rules the server returns for the user filter and wraps each one in
        /// AlertRuleImpl. A null alertrule array in the response yields an empty list rather than
        /// an error.
        /// </summary>
        public IList<IAlertRule> GetAlertRules(string user)
        {
            if (!conn.IsConnected())
                throw new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, "Connection is closed");

            // A null, empty or whitespace-only user is sent as "*".
            if (string.IsNullOrWhiteSpace(user))
                user = "*";

            requestGetalertrule rall = new requestGetalertrule();
            rall.user = user;
            request req = conn.MakeRequest(ItemChoiceType.getalertrule, rall);
            response resp = conn.DoHTTPPost(req);

            // Any reply other than getalertrule, an error element included, is raised as
            // UNEXPECTED, with the formatted response in the message.
            if (resp.ItemElementName != ItemChoiceType2.getalertrule)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType,
                    "GetAlertRules()", ItemChoiceType2.getalertrule, resp.ItemElementName.ToString(), resp.FormatResponse()));

            responseGetalertrule rr = resp.Item as responseGetalertrule;
            IList<IAlertRule> ret = new List<IAlertRule>();
            if(rr.alertrule != null)
            {
                foreach(alertrule rule in rr.alertrule)
                {
                    ret.Add(new AlertRuleImpl(rule, this.conn));
                }
            }

            return ret;
        }

        XmlSerializer setAlertRulesSerializer = new XmlSerializer(typeof(requestSetalertrule));
        XmlSerializer setAlertRulesResponseSerializer = new XmlSerializer(typeof(responseSetalertrule));
        /// <summary>
        /// Looks up one rule by GUID in the hyphenated "D" form, which has 32 hex digits grouped
        /// 8-4-4-4-12. The same string is reused in the not-found message.
        /// </summary>
        public IAlertRule GetAlertRule(Guid alertGUID)
        {
            string targetGUID = alertGUID.ToString("D");
            requestGetalertrule rall = new requestGetalertrule();
            rall.guid = targetGUID;

            return ExecuteGetAlertRule(rall, targetGUID);
        }

        /// <summary>
        /// Posts the lookup, insists on a getalertrule reply and returns only the first rule in it.
        /// A missing or empty rule array raises UNEXPECTED naming the id.
        /// </summary>
        IAlertRule ExecuteGetAlertRule(requestGetalertrule reqgar, string id)
        {
            if (!conn.IsConnected())
                throw new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, "Connection is closed");

            request req = conn.MakeRequest(ItemChoiceType.getalertrule, reqgar);
            response resp = conn.DoHTTPPost(req);
            if (resp.ItemElementName != ItemChoiceType2.getalertrule)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType, "GetAlertRule()", ItemChoiceType2.getalertrule, resp.ItemElementName.ToString(), resp.FormatResponse()));

            responseGetalertrule rr = resp.Item as responseGetalertrule;
            if (rr.alertrule == null || rr.alertrule.Length == 0)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format("Rule {0} not found", id));

            return new AlertRuleImpl(rr.alertrule[0], this.conn);
        }

        /// <summary>
        /// Version number and version string stamped into every rule built by CreateAlertRule.
        /// </summary>
        public static readonly int LIVEVIEW_ALERT_VERSION = 1;        
        public static readonly string LIVEVIEW_ALERT_VERSIONSTRING = "1.2";
        /// <summary>
        /// Builds an unsaved rule locally without contacting the server. The empty query matters
        /// because AlertRuleImpl builds its QueryConfig only when alertqueryconfig is non-null, and
        /// SetAlertRule reads that QueryConfig's queryString.
        /// </summary>
        public IAlertRule CreateAlertRule()
        {
            alertrule rule = new alertrule();
            rule.actions = new alertruleAction[] { };
            rule.version = new versiontype();
            rule.version.versionnumber = LIVEVIEW_ALERT_VERSION;
            rule.version.versionstring = LIVEVIEW_ALERT_VERSIONSTRING;
            rule.alertqueryconfig = new query();
            return new AlertRuleImpl(rule, this.conn);
        }

        /// <summary>
        /// Sends a rule to the server and returns a new wrapper around the rule in the response,
        /// leaving the argument as it was. The rule must be an AlertRuleImpl, since the cast below
        /// throws InvalidCastException for any other IAlertRule.
        /// </summary>
        public IAlertRule SetAlertRule(IAlertRule rule)
        {
            if (!conn.IsConnected())
                throw new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, "Connection is closed");

            if (rule == null)
                throw new LiveViewException(LiveViewExceptionCode.INVALID_REQUEST, "Supplied rule cannot be null");

            QueryConfig config = rule.AlertQueryConfig;
            // When the server lacks ALERT_WITH_QUERY_STRING, a config with a non-blank query
            // string is rejected before any request is built.
            if (!conn.HasServerCapability(ServerCapability.ALERT_WITH_QUERY_STRING) &&
                !string.IsNullOrWhiteSpace(config.queryString))
                    throw new LiveViewException(LiveViewExceptionCode.ALERT_QUERY_CONFIG_WITH_QUERY_STRING_NOT_ALLOWED,
                        "QueryConfig objects set here must not have explicitly set their QueryConfig.QueryString property (connected server does not support it)");

            requestSetalertrule reqsar = new requestSetalertrule();
            // GetRule flushes the cached query config, the actions (running each one's Complete)
            // and the alert type into the wire rule before it is serialized.
            reqsar.alertrule = ((AlertRuleImpl)rule).GetRule();
            request req = conn.MakeRequest(ItemChoiceType.setalertrule, reqsar);

            response resp = conn.DoHTTPPost(req);

            if (resp.ItemElementName != ItemChoiceType2.setalertrule)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType, "SetAlertRule()", ItemChoiceType2.setalertrule, resp.ItemElementName.ToString(), resp.FormatResponse()));

            responseSetalertrule rr = resp.Item as responseSetalertrule;
            if (rr.alertrule == null)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, "Null rule returned by SetAlertRule()");

            return new AlertRuleImpl(rr.alertrule, this.conn);
        }

        XmlSerializer deleteAlertRulesSerializer = new XmlSerializer(typeof(requestDeletealertrule));
        /// <summary>
        /// Deletes by GUID, formatted in the same "D" form as GetAlertRule.
        /// </summary>
        public void DeleteAlertRule(Guid alertGUID)
        {
            requestDeletealertrule rdar = new requestDeletealertrule();
            rdar.guid = alertGUID.ToString("D");

            ExecuteDeleteAlertRule(rdar);
        }

        private void ExecuteDeleteAlertRule(requestDeletealertrule reqdar)
        {
            if (!conn.IsConnected())
                throw new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, "Connection is closed");

            request req = conn.MakeRequest(ItemChoiceType.deletealertrule, reqdar);
            response resp = conn.DoHTTPPost(req);
            // Only an error element raises here. Any other response type counts as success, and
            // nothing else in the response is read.
            if (resp.ItemElementName == ItemChoiceType2.error)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType,
                    "DeleteAlertRule()", ItemChoiceType2.deletealertrule, resp.ItemElementName.ToString(), resp.FormatResponse()));
        }

        XmlSerializer validateAlertRulesSerializer = new XmlSerializer(typeof(requestValidatealertrule));
        /// <summary>
        /// Asks the server to check a rule and returns nothing, so success is simply the absence of
        /// an error reply. Like SetAlertRule, it needs an AlertRuleImpl and flushes it through
        /// GetRule.
        /// </summary>
        public void ValidateAlertRule(IAlertRule rule)
        {
            if (!conn.IsConnected())
                throw new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, "Connection is closed");

            requestValidatealertrule reqvar = new requestValidatealertrule();
            reqvar.alertrule = ((AlertRuleImpl)rule).GetRule();
            request req = conn.MakeRequest(ItemChoiceType.validatealertrule, reqvar);

            response resp = conn.DoHTTPPost(req);
            if (resp.ItemElementName == ItemChoiceType2.error)
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType,
                    "ValidateAlertRule()", ItemChoiceType2.validatealertrule, resp.ItemElementName.ToString(), resp.FormatResponse()));
        }
    }
}
