/*
 * Exposes the LiveView publish-alert payload: a target LiveView URI, a table name and a
 * field-substitution map. The URI is stored on the wire as a string and converted on each get or
 * set, and the table name maps straight through. Substitutions are kept in a dictionary built
 * lazily from the wire array and written back by Complete when AlertRuleImpl flushes its actions.
 */
using DraraNor.LiveView.API.Alerts;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    class LVPublishAlertActionImpl : BaseAlertRuleAction, ILVPublishAlertAction
    {
        alertruleActionLvpublishalert pubAlert;
        /// <summary>
        /// Null until FieldSubstitutions is first read. Complete skips the write-back while it
        /// stays null.
        /// </summary>
        ConcurrentDictionary<string, string> fieldSubs;

        public LVPublishAlertActionImpl() : base(CreateLVPublishAlertAction())
        {
            pubAlert = action.Item as alertruleActionLvpublishalert;
        }

        public LVPublishAlertActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionLvpublishalert plv = act.Item as alertruleActionLvpublishalert;
            if(plv == null)
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR, 
                    string.Format("Provided alertruleAction was of type {0} (expected type {1})", 
                    act.Item.GetType().ToString(), typeof(alertruleActionLvpublishalert).ToString()));
            pubAlert = plv;
        }

        public override ActionType ActionType {
            get {
                return ActionType.LV_PUBLISH_ALERT;
            }
        }

        static alertruleAction CreateLVPublishAlertAction()
        {
            alertruleAction act = new alertruleAction();
            alertruleActionLvpublishalert act2 = new alertruleActionLvpublishalert();
            act.Item = act2;
            return act;
        }

        public ConcurrentDictionary<string, string> FieldSubstitutions {
            get {
                // The first read copies the wire fields keyed by id. A null wire array becomes an
                // empty one, and a repeated id keeps its first value.
                if (this.fieldSubs == null)
                {
                    this.fieldSubs = new ConcurrentDictionary<string, string>();
                    if (pubAlert.fieldsubstitutions == null)
                    {
                        pubAlert.fieldsubstitutions = new fieldsubstitutionstypeField[0];
                    }
                    foreach (fieldsubstitutionstypeField f in pubAlert.fieldsubstitutions)
                    {
                        this.fieldSubs.TryAdd(f.id, f.Value);
                    }
                }
                return this.fieldSubs;
            }
        }

        public override void Complete()
        {
            base.Complete();
            if(this.fieldSubs != null)
            {
                List<fieldsubstitutionstypeField> fields = new List<fieldsubstitutionstypeField>();
                foreach(string key in this.fieldSubs.Keys)
                {
                    fieldsubstitutionstypeField field = new fieldsubstitutionstypeField();
                    field.id = key;
                    field.Value = this.fieldSubs[key];
                    fields.Add(field);
                }
                pubAlert.fieldsubstitutions = fields.ToArray();
            }
        }

        public LiveViewURI LVURI {
            get {
                // Parsed from the stored string through LiveViewURI.FromString on every read.
                return LiveViewURI.FromString(pubAlert.lvuri);
            } 
            set {
                // Stored as the URI's string form; assigning null throws NullReferenceException
                // from the ToString call.
                pubAlert.lvuri = value.ToString();
            }
        }
        public string TableName {
            get {
                return pubAlert.tablename;
            }
            set {
                pubAlert.tablename = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", LVURI: ").Append(this.LVURI.ToString());
            sb.Append(", TableName: ").Append(this.TableName);
            // Enumerating FieldSubstitutions builds the dictionary on first use, which also
            // replaces a null wire array with an empty one.
            foreach(string key in this.FieldSubstitutions.Keys)
            {
                sb.Append("\n    FieldSub ID: ").Append(key).Append(", Value: ").Append(FieldSubstitutions[key]);
            }
            return sb.ToString();
        }
    }
}
