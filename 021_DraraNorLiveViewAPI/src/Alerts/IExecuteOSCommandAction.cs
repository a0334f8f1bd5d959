namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Represents an action that will be executed when the alert rule is triggered. This action executes an operating
    /// system command using the Java <code>Runtime.exec</code> method.
    /// </summary>
    public interface IExecuteOSCommandAction : IAlertRuleAction
    {
        /// <summary>The operating system command that will be executed. Interpretation depends on operating system type.</summary>
        string Command { get; set; }
    }
}
