/*
 * Exposes the execute-java payload of an alert action: a class name held directly in the wire
 * object and a parameter map built lazily from its key/value array. Parameters are edited in the
 * dictionary and copied back into the wire array only when Complete runs. AlertRuleImpl runs
 * Complete whenever it flushes its action list.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Collections.Generic;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    class ExecuteJavaActionImpl : BaseAlertRuleAction, IExecuteJavaAction
    {
        alertruleActionExecjava execJavaAction;
        /// <summary>
        /// Null until Parameters is first read. While it stays null, Complete leaves the wire
        /// parameter array untouched.
        /// </summary>
        ConcurrentDictionary<string, string> parameters;

        public ExecuteJavaActionImpl() : base(CreateExecuteJavaAction())
        {
            execJavaAction = action.Item as alertruleActionExecjava;
        }

        /// <summary>
        /// Throws ALERT_VALIDATION_ERROR, naming both types, when Item is not an execute-java
        /// payload.
        /// </summary>
        public ExecuteJavaActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionExecjava aj = act.Item as alertruleActionExecjava;
            if (aj == null)
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR, 
                    string.Format("Provided alertruleAction was of type {0} (expected type {1})", 
                    act.Item.GetType().ToString(), typeof(alertruleActionExecjava).ToString()));
            execJavaAction = aj;
        }

        public override ActionType ActionType {
            get {
                return ActionType.EXECUTE_JAVA;
            }
        }

        private static alertruleAction CreateExecuteJavaAction()
        {
            alertruleAction act = new alertruleAction();
            alertruleActionExecjava execJava = new alertruleActionExecjava();
            act.Item = execJava;
            return act;
        }

        public ConcurrentDictionary<string, string> Parameters {
            get {
                // The first read copies the wire array into the dictionary and replaces a null
                // array with an empty one, so this read changes the wire payload. A duplicate key
                // keeps its first value, because TryAdd skips keys already present.
                if(parameters == null)
                {
                    parameters = new ConcurrentDictionary<string, string>();
                    if (execJavaAction.parameters == null)
                        execJavaAction.parameters = new alertruleActionExecjavaParameter[0];

                    foreach(alertruleActionExecjavaParameter param in execJavaAction.parameters)
                    {
                        parameters.TryAdd(param.key, param.Value);
                    }
                }
                return parameters;
            }
        }
        public string Clazz {
            get {
                return execJavaAction.@class;
            }
            set {
                execJavaAction.@class = value;
            }
        }

        public override void Complete()
        {
            base.Complete();
            if (parameters != null)
            {
                List<alertruleActionExecjavaParameter> jp = new List<alertruleActionExecjavaParameter>();
                // The rebuilt array follows the dictionary's enumeration order, which need not
                // match the original wire order.
                foreach (string key in this.parameters.Keys)
                {
                    alertruleActionExecjavaParameter newParam = new alertruleActionExecjavaParameter();
                    newParam.key = key;
                    newParam.Value = this.parameters[key];
                    jp.Add(newParam);
                }
                execJavaAction.parameters = jp.ToArray();
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", Clazz: ").Append(this.Clazz);
            sb.Append(", Params:");
            // Reading Parameters here builds the dictionary if it was not yet built.
            foreach (string key in Parameters.Keys)
            {
                sb.Append("\n    Key: ").Append(key).Append(", Value: ").Append(Parameters[key]);
            }
            return sb.ToString();
        }
    }
}
