namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// An action to be performed when an alert rule is triggered. Implementers of this interface control how an alert will respond
    /// to different types of events, including sending email, running java, running operating system commands, etc.
    /// 
    /// Do not use this directly, instead use the *NewAction* methods in <see cref="IAlertRule"/>
    /// </summary>
    public interface IAlertRuleAction
    {
        /// <summary> The type of the action. Determined by operations called in the alert definition. Do not alter this after constructing the action</summary>
        ActionType ActionType { get; }

        /// <summary>Description of the Action</summary>
        string Description { get; set; }

        /// <summary> Indicates whether or not this action is enabled</summary>
        bool IsEnabled { get; set; }
    }
}
