using System;
using System.Collections.Generic;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Methods to read and manage alert rules
    /// </summary>
    public interface IAlertManager
    {
        /// <summary>
        /// Get a list of alert rules. Specifying a blank string returns all of the alert rules
        /// </summary>
        /// <param name="user">Owner of the query. 
        /// Null or Service returns all the alert rules owned by system.
        /// Blank string returns all of the alert rules.
        /// Specifying a user name returns the alert rules owned by the user. 
        /// </param>
        /// <returns>The list of alert rules</returns>
        IList<IAlertRule> GetAlertRules(string user);

        /// <summary>
        /// Get an alert rule by GUID
        /// </summary>
        /// <param name="alertGUID">The GUID of the alert rule</param>
        /// <returns>The alert rule with the corresponding GUID, or null if none exists</returns>
        IAlertRule GetAlertRule(Guid alertGUID);

        /// <summary>
        /// Create a new alert rule.
        /// Note that this does not save or persist the alert rule, it only creates the object so that you can populate it
        /// with the necessary data.
        /// </summary>
        /// <returns>The newly created alert rule</returns>
        IAlertRule CreateAlertRule();

        /// <summary>
        /// Save an alert rule
        /// </summary>
        /// <param name="rule">The alert rule to save</param>
        /// <returns>The alert rule that has been saved</returns>
        IAlertRule SetAlertRule(IAlertRule rule);

        /// <summary>
        /// Delete the alert rule with the corresponding GUID
        /// </summary>
        /// <param name="alertGUID">The GUID of the alert rule to delete</param>
        void DeleteAlertRule(Guid alertGUID);

        /// <summary>
        /// Validate the alert rule on the server. This includes checking correctness of any embedded queries,
        /// presence of required fields, etc. Sets <see cref="IAlertRule.IsValid"/> and <see cref="IAlertRule.StatusMessage"/>
        /// </summary>
        /// <param name="rule">The alert rule to validate</param>
        void ValidateAlertRule(IAlertRule rule);
    }
}
