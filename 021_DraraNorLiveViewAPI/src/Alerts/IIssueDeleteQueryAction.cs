namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Represents an action that will be executed when the alert rule is triggered. This action takes a table parameter and a
    /// predicate which will delete all rows that match the described predicate, if table capability <see cref="TableCapability.DELETE"/> is true
    /// for the table identified by this action.
    /// </summary>
    public interface IIssueDeleteQueryAction : IAlertRuleAction
    {
        /// <summary>The name of the table the filter expression is to be applied to.</summary>
        string Table { get; set; }

        /// <summary>The filter expression in LiveView syntax to apply to the specified table.</summary>
        string Predicate { get; set; }
    }
}
