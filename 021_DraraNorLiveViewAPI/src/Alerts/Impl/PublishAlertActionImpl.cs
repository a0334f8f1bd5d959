/*
 * Wraps a publish-alert action element so callers can read and edit its message template, alert
 * key, recipient and field substitutions. One constructor builds a new action holding an empty
 * publish-alert item; the other takes an existing action and rejects any other item type. Field
 * substitutions are copied into a dictionary the first time they are read. Edits stay in that
 * dictionary until Complete writes it back as a new array, so Complete must run after editing for
 * the changes to reach the element.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{

    internal class PublishAlertActionImpl : BaseAlertRuleAction, IPublishAlertAction
    {
        /// <summary>
        /// Typed view of the base action's item; the string properties read and write straight
        /// through it, so their changes need no Complete call.
        /// </summary>
        private alertruleActionPublishalert pubAlert;

        /// <summary>
        /// Stays null until FieldSubstitutions is first read; Complete uses that null to leave the
        /// element's array untouched.
        /// </summary>
        private ConcurrentDictionary<String, String> fieldSubs;

        public PublishAlertActionImpl() : base(CreatePublishAlertAction())
        {
            // The base action was built by CreatePublishAlertAction, so this cast returns the item
            // created there.
            pubAlert = action.Item as alertruleActionPublishalert;
        }

        public PublishAlertActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionPublishalert pa = act.Item as alertruleActionPublishalert;
            // A null result from the as-cast means the item is another type; the message names
            // both the found and the expected type.
            if (pa == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR,
                    String.Format("Provided alertruleAction was of type {0} (expected type {1})",
                        act.Item.GetType().ToString(), typeof(alertruleActionPublishalert).ToString()));
            }

            pubAlert = pa;
        }

        public override ActionType ActionType
        {
            get
            {
                return ActionType.PUBLISH_ALERT;
            }
        }

        private static alertruleAction CreatePublishAlertAction()
        {
            alertruleAction action = new alertruleAction();
            alertruleActionPublishalert pub = new alertruleActionPublishalert();
            action.Item = pub;
            return action;
        }

        public ConcurrentDictionary<string, string> FieldSubstitutions
        {
            get
            {
                if (fieldSubs == null)
                {
                    fieldSubs = new ConcurrentDictionary<string, string>();
                    // A null array on the element is replaced by an empty one, so the first read
                    // changes the element even if nothing is edited.
                    if (pubAlert.fieldsubstitutions == null)
                    {
                        pubAlert.fieldsubstitutions = new fieldsubstitutionstypeField[0];
                    }
                    foreach (fieldsubstitutionstypeField fs in pubAlert.fieldsubstitutions)
                    {
                        // TryAdd keeps the first value for a repeated id. For example, entries
                        // ("a", "1") and ("a", "2") leave only a = "1".
                        fieldSubs.TryAdd(fs.id, fs.Value);
                    }
                }
                return fieldSubs;
            }
        }

        public override void Complete()
        {
            base.Complete();
            // With no dictionary there is nothing to write back, and the existing array is kept as
            // it is.
            if (fieldSubs == null) {
                return;
            }
            // Rebuilds the whole array from the dictionary, so removed keys drop out and the order
            // follows the dictionary's enumeration.
            List<fieldsubstitutionstypeField> fields = new List<fieldsubstitutionstypeField>();
            foreach (String fieldSubStr in fieldSubs.Keys) {
                fieldsubstitutionstypeField fieldSub = new fieldsubstitutionstypeField();
                fieldSub.id = fieldSubStr;
                fieldSub.Value = fieldSubs[fieldSubStr];
                fields.Add(fieldSub);
            }
            pubAlert.fieldsubstitutions = fields.ToArray();
        }

        public string MessageTemplate
        {
            get
            {
                return pubAlert.messagetemplate;
            }

            set
            {
                pubAlert.messagetemplate = value;
            }
        }

        public string AlertKey
        {
            get
            {
                return pubAlert.alertkey;
            }

            set
            {
                pubAlert.alertkey = value;
            }
        }

        public string AlertRecipient
        {
            get
            {
                return pubAlert.alertrecipient;
            }

            set
            {
                pubAlert.alertrecipient = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", AlertKey: ").Append(AlertKey);
            sb.Append(", AlertRecipient: ").Append(AlertRecipient);
            sb.Append(", MessageTemplate: ").Append(MessageTemplate);
            // Reading FieldSubstitutions here creates the dictionary, so a later Complete will
            // rewrite the array.
            foreach (String fieldSub in FieldSubstitutions.Keys) {
                sb.Append("\n    FieldSub ID: ").Append(fieldSub).Append(", Value: ").Append(FieldSubstitutions[fieldSub]);
            }
            return sb.ToString();
        }
    }
}
