/*
 * Exposes the execute-OS-command payload of an alert action; its only field is the command string,
 * read and written straight through to the wire object. The parameterless constructor builds a
 * fresh wire action for rules created locally. The other constructor wraps an existing action and
 * checks its payload type.
 */
using System.Text;

namespace DraraNor.LiveView.API.Alerts.Impl
{
    class ExecuteOSCommandActionImpl : BaseAlertRuleAction, IExecuteOSCommandAction
    {
        alertruleActionExecoscommand execCmdAction;

        public ExecuteOSCommandActionImpl() : base(CreateExecuteOSCommandAction())
        {
            execCmdAction = action.Item as alertruleActionExecoscommand;
        }

        /// <summary>
        /// Throws ALERT_VALIDATION_ERROR, naming both types, when Item holds any other payload
        /// type.
        /// </summary>
        public ExecuteOSCommandActionImpl(alertruleAction act) : base(act)
        {
            alertruleActionExecoscommand eoc = act.Item as alertruleActionExecoscommand;
            if (eoc == null)
                throw new LiveViewException(LiveViewExceptionCode.ALERT_VALIDATION_ERROR, 
                    string.Format("Provided alertruleAction was of type {0} (expected type {1})", 
                    act.Item.GetType().ToString(), typeof(alertruleActionExecoscommand).ToString()));
            execCmdAction = eoc;
        }

        public override ActionType ActionType {
            get {
                return ActionType.EXECUTE_OS_COMMAND;
            }
        }

        private static alertruleAction CreateExecuteOSCommandAction()
        {
            alertruleAction act = new alertruleAction();
            alertruleActionExecoscommand execCmd = new alertruleActionExecoscommand();
            act.Item = execCmd;
            return act;
        }

        public string Command {
            get {
                return execCmdAction.command;
            }
            set {
                execCmdAction.command = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", Command: ").Append(this.Command);
            return sb.ToString();
        }
    }
}
