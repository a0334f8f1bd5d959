/*
 * Wraps a send-tuple action element holding a target URI, an input stream name and field
 * substitutions. One constructor builds a new action holding an empty send-tuple item; the other
 * takes an existing action and rejects any other item type. The URI is stored as a string and
 * rebuilt as a new URI object on each read. Field substitutions are copied into a dictionary on
 * first read and written back as a new array only by Complete, so edits made through the
 * dictionary need a Complete call to reach the element.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    internal class SendTupleActionImpl : BaseAlertRuleAction, 
        ISendTupleAction
    {
        /// <summary>
        /// Typed view of the base action's item; every property reads or writes through it.
        /// </summary>
        private alertruleActionSendtuple sendTuple;

        /// <summary>
        /// Null until FieldSubstitutions is first read; Complete returns early while it is null.
        /// </summary>
        private ConcurrentDictionary<String, String> fieldSubs;

        public SendTupleActionImpl() : base(CreateSendTupleAction())
        {
            // The base action came from CreateSendTupleAction, so the cast returns the item made
            // there.
            sendTuple = action.Item as alertruleActionSendtuple;
        }

        public SendTupleActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionSendtuple st = act.Item as alertruleActionSendtuple;
            // A null result means the action's item has another type; the message names both
            // types.
            if (st == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR,
                    String.Format("Provided alertruleAction was of type {0} (expected type {1})",
                        act.Item.GetType().ToString(), typeof(alertruleActionSendtuple).ToString()));
            }

            sendTuple = st;
        }

        public override ActionType ActionType
        {
            get
            {
                return ActionType.SEND_TUPLE;
            }
        }

        private static alertruleAction CreateSendTupleAction()
        {
            alertruleAction action = new alertruleAction();
            alertruleActionSendtuple send = new alertruleActionSendtuple();
            action.Item = send;
            return action;
        }

        public ConcurrentDictionary<string, string> FieldSubstitutions
        {
            get
            {
                if (fieldSubs == null)
                {
                    fieldSubs = new ConcurrentDictionary<string, string>();
                    if (sendTuple.fieldsubstitutions == null)
                    {
                        // Replacing a null array here changes the element on first read, even with
                        // no edits.
                        sendTuple.fieldsubstitutions = new fieldsubstitutionstypeField[0];
                    }
                    foreach (fieldsubstitutionstypeField fs in sendTuple.fieldsubstitutions)
                    {
                        // A repeated id keeps its first value; later entries with the same id are
                        // dropped.
                        fieldSubs.TryAdd(fs.id, fs.Value);
                    }
                }
                return fieldSubs;
            }
        }

        public override void Complete()
        {
            base.Complete();
            if (fieldSubs == null)
            {
                return;
            }
            // The array is rebuilt from the dictionary keys, so removed keys disappear and the
            // order follows the dictionary's enumeration.
            List<fieldsubstitutionstypeField> fields = new List<fieldsubstitutionstypeField>();
            foreach (String fieldSubStr in fieldSubs.Keys)
            {
                fieldsubstitutionstypeField fieldSub = new fieldsubstitutionstypeField();
                fieldSub.id = fieldSubStr;
                fieldSub.Value = fieldSubs[fieldSubStr];
                fields.Add(fieldSub);
            }
            sendTuple.fieldsubstitutions = fields.ToArray();
        }

        /// <summary>
        /// Stored as a string; each get parses it into a new DraraNorURI, and set stores
        /// value.ToString().
        /// </summary>
        public DraraNor.SB.Client.DraraNorURI SbUri
        {
            get
            {
                return new DraraNor.SB.Client.DraraNorURI(sendTuple.sburi);
            }

            set
            {
                sendTuple.sburi = value.ToString();
            }
        }

        public string InputStream
        {
            get
            {
                return sendTuple.inputstream;
            }

            set
            {
                sendTuple.inputstream = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            // Reading SbUri parses the stored string into a new URI object on every call.
            sb.Append(", SBURI: ").Append(SbUri);
            sb.Append(", InputStream: ").Append(InputStream);
            // Reading FieldSubstitutions here creates the dictionary, so a later Complete rewrites
            // the array.
            foreach (String fieldSub in FieldSubstitutions.Keys)
            {
                sb.Append("\n    FieldSub ID: ").Append(fieldSub).Append(", Value: ").Append(FieldSubstitutions[fieldSub]);
            }

            return sb.ToString();
        }
    }
}
