using System.Collections.Concurrent;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>An alert action that invokes an external HTTP service</summary>
    public interface IInvokeHttpAction : IAlertRuleAction
    {
        /// <summary>A list of key value pairs of header information for the http request</summary>
        ConcurrentDictionary<string, string> Headers { get; }

        /// <summary>A list of key value pairs of query parameters for the http request</summary>
        ConcurrentDictionary<string, string> QueryParameters { get; }

        /// <summary>The HTTP external endpoint to call</summary>
        string URL { get; set; }

        /// <summary>The content body for this HTTP request. This will usually be JSON if the ContentType specified in the Headers
        /// is anything other than text</summary>
        string Body { get; set; }

        /// <summary>The HTTP Verb for this request, for instance POST, GET, PUT, etc</summary>
        string Method { get; set; }
    }
}
