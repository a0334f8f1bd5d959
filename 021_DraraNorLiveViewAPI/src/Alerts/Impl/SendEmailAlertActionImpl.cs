/*
 * Wraps a send-email action element, exposing subject and body directly and the to, cc and bcc
 * address arrays as editable lists. One constructor builds a new action holding an empty
 * send-email item; the other takes an existing action and rejects any other item type. Each list
 * is copied from its array on its first read, and a null array is first replaced by an empty one.
 * Complete copies back only the lists that were read. List edits therefore reach the element only
 * after Complete, while subject and body changes apply at once.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    internal class SendEmailAlertActionImpl : BaseAlertRuleAction, 
        ISendEmailAction
    {
        /// <summary>
        /// Typed view of the base action's item; Subject and Body read and write it directly.
        /// </summary>
        private alertruleActionSendemail sendemail;
        /// <summary>
        /// Each list stays null until its getter runs; Complete relies on that null to leave the
        /// matching array unchanged.
        /// </summary>
        private List<String> toList;
        private List<String> ccList;
        private List<String> bccList;

        public SendEmailAlertActionImpl() : base(CreateSendEmailAction())
        {
            // The base action came from CreateSendEmailAction, so this cast returns the item
            // created there.
            sendemail = action.Item as alertruleActionSendemail;
        }

        public SendEmailAlertActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionSendemail se = act.Item as alertruleActionSendemail;
            // A null result means the action holds some other item type; both type names go into
            // the message.
            if (se == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR,
                    String.Format("Provided alertruleAction was of type {0} (expected type {1})",
                        act.Item.GetType().ToString(), typeof(alertruleActionSendemail).ToString()));
            }

            sendemail = se;
        }

        public override ActionType ActionType
        {
            get
            {
                return ActionType.SEND_EMAIL;
            }
        }

        private static alertruleAction CreateSendEmailAction()
        {
            alertruleAction action = new alertruleAction();
            alertruleActionSendemail send = new alertruleActionSendemail();
            action.Item = send;
            return action;
        }

        public string Subject
        {
            get
            {
                return sendemail.subject;
            }

            set
            {
                sendemail.subject = value;
            }
        }

        public string Body
        {
            get
            {
                return sendemail.body;
            }

            set
            {
                sendemail.body = value;
            }
        }

        public IList<string> To
        {
            get
            {
                // Copy made once. Example: to = {"x", "y"} gives the list [x, y]; adding "z"
                // changes only the list until Complete stores {"x", "y", "z"}.
                if (toList == null)
                {
                    toList = new List<String>();
                    // Even a read with no edits replaces a null array with an empty one on the
                    // element.
                    if (sendemail.to == null)
                    {
                        sendemail.to = new string[0];
                    }
                    foreach (string str in sendemail.to)
                    {
                        toList.Add(str);
                    }
                }
                return toList;
            }
        }

        public IList<string> Cc
        {
            get
            {
                if (ccList == null)
                {
                    ccList = new List<String>();
                    if (sendemail.cc == null)
                    {
                        sendemail.cc = new string[0];
                    }
                    foreach (string str in sendemail.cc)
                    {
                        ccList.Add(str);
                    }
                }
                return ccList;
            }
        }

        public IList<string> Bcc
        {
            get
            {
                if (bccList == null)
                {
                    bccList = new List<String>();
                    if (sendemail.bcc == null)
                    {
                        sendemail.bcc = new string[0];
                    }
                    foreach (string str in sendemail.bcc)
                    {
                        bccList.Add(str);
                    }
                }
                return bccList;
            }
        }

        public override void Complete()
        {
            base.Complete();

            // Lists that were never read are skipped, so their arrays keep whatever they held,
            // null included.
            if (toList != null)
            {
                sendemail.to = toList.ToArray();
            }

            if(ccList != null)
            {
                sendemail.cc = ccList.ToArray();
            }
            if(bccList != null)
            {
                sendemail.bcc = bccList.ToArray();
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", Subject: ").Append(Subject);
            sb.Append(", Body: ").Append(Body);
            sb.Append(", To: ");
            // Reading To, Cc and Bcc here creates all three lists, so a later Complete writes all
            // three arrays back.
            foreach(String str in To)
            {
                sb.Append(str).Append(" ");
            }
            sb.Append(", Cc: ");
            foreach (String str in Cc)
            {
                sb.Append(str).Append(" ");
            }
            sb.Append(", Bcc: ");
            foreach (String str in Bcc)
            {
                sb.Append(str).Append(" ");
            }

            return sb.ToString();
        }

    }
}
