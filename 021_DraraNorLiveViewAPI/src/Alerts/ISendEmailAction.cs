using System.Collections.Generic;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Send an email, which will use the mail server specified in your system configuration - this is a server specfication and not client specified.
    /// </summary>
    public interface ISendEmailAction : IAlertRuleAction
    {
        /// <summary>Subject of the email</summary>
        string Subject { get; set; }

        /// <summary>Body of the email</summary>
        string Body { get; set; }

        /// <summary>List of email addresses to send the alert to</summary>
        IList<string> To { get; }

        /// <summary>List of email addresses to cc on the alert</summary>
        IList<string> Cc { get; }

        /// <summary>List of email addresses to bcc on the alert</summary>
        IList<string> Bcc { get; }
    }
}
