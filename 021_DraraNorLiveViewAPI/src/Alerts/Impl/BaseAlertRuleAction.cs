/*
 * Holds the part shared by every alert action: a wire alertruleAction whose description and
 * enabled flag are exposed directly, with the type-specific payload left in its Item for
 * subclasses. AlertRuleImpl calls Complete and then reads Action to build the rule's wire array,
 * so a subclass can flush any state it keeps outside the payload.
 */
using System;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    abstract class BaseAlertRuleAction : IAlertRuleAction
    {
        protected alertruleAction action;
        public abstract ActionType ActionType { get; }
        public alertruleAction Action {
            get {
                return action;
            }
        }

        public BaseAlertRuleAction(alertruleAction act)
        {
            action = act;
        }

        public string Description {
            get {
                return action.description;
            }
            set {
                action.description = value;
            }
        }
        public bool IsEnabled {
            get {
                return action.enabled;
            }
            set {
                action.enabled = value;
            }
        }
        
        /// <summary>
        /// The base hook does nothing. Overrides call it first and then write their dictionaries
        /// into the payload.
        /// </summary>
        public virtual void Complete() {}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Type: ");
            sb.Append(this.ActionType);
            sb.Append(", Enabled: ");
            sb.Append(this.IsEnabled);
            sb.Append(", Description: ");
            sb.Append(this.Description);
            return sb.ToString();
        }
    }
}
