using System.Collections.Concurrent;
using DraraNor.SB.Client;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Send LiveView alert; triggered when the result of a query is returned and matches the described alert rule.
    /// </summary>
    public interface ISendTupleAction : IAlertRuleAction
    {
        /// <summary>
        /// <see cref="DraraNor.SB.Client.DraraNorURI"/> of the DraraNor server to deliver the request to 
        /// </summary>
        DraraNorURI SbUri { get; set;}

        /// <summary>
        /// DraraNor input stream to receive the tuple
        /// </summary>
        string InputStream { get; set; }

        /// <summary>
        /// The user-specified template used to generate a dynamic LiveView query to be sent as a tuple upon result and match of the alert rule.
        /// </summary>
        ConcurrentDictionary<string, string> FieldSubstitutions { get; }
    }
}
