/*
 * Exposes the delete-alert payload of an alert action as two strings, the table name and the
 * delete predicate. Each is passed straight through to the wire object, with no caching and no
 * Complete override. One constructor creates a fresh payload for a new rule; the other wraps an
 * action read from the server and rejects any other payload type.
 */
using System;
using DraraNor.LiveView.API.Alerts;
using DraraNor.LiveView.API.Alerts.Impl;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    class IssueDeleteQueryActionImpl : BaseAlertRuleAction, IIssueDeleteQueryAction
    {
        alertruleActionDeletealert deleteAlert;

        public IssueDeleteQueryActionImpl() : base(CreateIssueDeleteQueryAction())
        {
            deleteAlert = action.Item as alertruleActionDeletealert;
        }

        public IssueDeleteQueryActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionDeletealert da = act.Item as alertruleActionDeletealert;
            if (da == null)
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR, 
                    string.Format("Provided alertruleAction was of type {0} (expected type {1})", 
                    act.Item.GetType().ToString(), typeof(alertruleActionDeletealert).ToString()));
            deleteAlert = da;
        }

        public override ActionType ActionType {
            get {
                return ActionType.ISSUE_DELETE_QUERY;
            }
        }

        /// <summary>
        /// Builds an empty wire action whose Item is a new delete-alert payload, so the as-cast in
        /// the parameterless constructor cannot yield null.
        /// </summary>
        static alertruleAction CreateIssueDeleteQueryAction()
        {
            alertruleAction act = new alertruleAction();
            alertruleActionDeletealert del = new alertruleActionDeletealert();
            act.Item = del;
            return act;
        }

        public string Table { 
            get {
                return deleteAlert.table;
            }
            set {
                deleteAlert.table = value;
            }
        }
        public string Predicate {
            get {
                return deleteAlert.deletepredicate;
            }
            set {
                deleteAlert.deletepredicate = value;
            }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", Table: ").Append(this.Table);
            sb.Append(", Predicate: ").Append(this.Predicate);
            return sb.ToString();
        }
    }
}
