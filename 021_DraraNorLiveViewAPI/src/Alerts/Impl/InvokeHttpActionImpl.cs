/*
 * Exposes the invoke-HTTP payload of an alert action. URL, method and body map straight onto the
 * wire object, while headers and query parameters are edited as dictionaries built lazily from
 * their wire arrays. Complete copies each dictionary back into its array, but only for
 * dictionaries that were actually built, so untouched arrays keep their wire contents.
 */
using DraraNor.LiveView.API.Alerts;
using DraraNor.LiveView.API.Alerts.Impl;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    class InvokeHttpActionImpl : BaseAlertRuleAction, IInvokeHttpAction
    {
        alertruleActionInvokeHTTP invokeHTTP;
        /// <summary>
        /// Both maps stay null until their property is first read, and Complete checks each one
        /// separately.
        /// </summary>
        ConcurrentDictionary<string, string> headers;
        ConcurrentDictionary<string, string> queryparams;
        
        /// <summary>
        /// Chains to the wrapping constructor, so a fresh payload passes the same type check as one
        /// read from the server.
        /// </summary>
        public InvokeHttpActionImpl() : this(InvokeHttpActionImpl.CreateAction()) { }

        public InvokeHttpActionImpl(alertruleAction act) : base(act)
        {
            invokeHTTP = act.Item as alertruleActionInvokeHTTP;
            if (invokeHTTP == null)
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR,
                    string.Format("Provided alertruleAction was of type {0} (expected type {1})",
                    act.Item.GetType().ToString(), typeof(alertruleActionInvokeHTTP).ToString()));
        }

        public override ActionType ActionType {
            get {
                return ActionType.INVOKE_HTTP;
            }
        }

        public string Body {
            get {
                return invokeHTTP.body;
            }
            set {
                invokeHTTP.body = value;
            }
        }
        public ConcurrentDictionary<string, string> Headers {
            get {
                // The first read copies the wire headers into the dictionary. A repeated header
                // key keeps its first value, since TryAdd skips duplicates.
                if (this.headers == null)
                {
                    this.headers = new ConcurrentDictionary<string, string>();
                    if (invokeHTTP.headers == null)
                        //seed w/ empty, if nothing is here
                        invokeHTTP.headers = new headerkeyvaluetypeHeader[0];

                    foreach(headerkeyvaluetypeHeader hdr in invokeHTTP.headers)
                    {
                        this.headers.TryAdd(hdr.headerkey, hdr.Value);
                    }
                }
                return this.headers;
            }
        }
        public string Method {
            get {
                return invokeHTTP.method;
            }
            set {
                invokeHTTP.method = value;
            }
        }
        public ConcurrentDictionary<string, string> QueryParameters {
            get {
                // Same lazy build as Headers, keyed by querykey; the first read also replaces a
                // null wire array with an empty one.
                if (this.queryparams == null)
                {
                    this.queryparams = new ConcurrentDictionary<string, string>();
                    if (invokeHTTP.queryparameters == null)
                        //seed w/ empty, if nothing is here
                        invokeHTTP.queryparameters = new queryparameterkeyvaluetypeQueryparameter[0];

                    foreach(queryparameterkeyvaluetypeQueryparameter qp in invokeHTTP.queryparameters)
                    {
                        queryparams.TryAdd(qp.querykey, qp.Value);
                    }
                }
                return queryparams;
            }
        }
        public string URL {
            get {
                return invokeHTTP.URL;
            }
            set {
                invokeHTTP.URL = value;
            }
        }            

        /// <summary>
        /// Rebuilds each built map into a fresh array. For example, if Headers gains one entry on a
        /// payload that had two distinct keys, the wire headers array ends up holding three, in
        /// dictionary order.
        /// </summary>
        public override void Complete()
        {
            base.Complete();
            if (this.headers != null)
            {
                List<headerkeyvaluetypeHeader> heads = new List<headerkeyvaluetypeHeader>();
                foreach (string key in this.headers.Keys)
                {
                    headerkeyvaluetypeHeader newHead = new headerkeyvaluetypeHeader();
                    newHead.headerkey = key;
                    newHead.Value = this.headers[key];
                    heads.Add(newHead);
                }
                invokeHTTP.headers = heads.ToArray();
            }
            if(this.queryparams != null)
            {
                List<queryparameterkeyvaluetypeQueryparameter> qps = new List<queryparameterkeyvaluetypeQueryparameter>();
                foreach(string key in this.queryparams.Keys)
                {
                    queryparameterkeyvaluetypeQueryparameter newQp = new queryparameterkeyvaluetypeQueryparameter();
                    newQp.querykey = key;
                    newQp.Value = this.queryparams[key];
                    qps.Add(newQp);
                }
                invokeHTTP.queryparameters = qps.ToArray();
            }
        }

        static alertruleAction CreateAction()
        {
            alertruleAction act = new alertruleAction();
            alertruleActionInvokeHTTP invHTTP = new alertruleActionInvokeHTTP();
            act.Item = invHTTP;
            return act;
        }
    }
}
