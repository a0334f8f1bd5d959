namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using System;
    using System.Net;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Internals;

    /// <summary>
    /// Class to handle the URLs for Salesforce
    /// </summary>
    internal class SalesforceUrls
    {
        /// <summary>
        /// One version string feeds the SOAP login paths, the REST paths (with a "v" prefix, e.g.
        /// "v54.0") and the async bulk paths (without it), so changing it moves every endpoint at
        /// once.
        /// </summary>
        internal const string ApiVersion = "54.0";

        private readonly Uri serverUrl;
        private readonly string sessionId;
        private readonly string userLocale;
        private readonly string username;
        private readonly string fullName;

        /// <summary>Initializes a new instance of the <see cref="SalesforceUrls"/> class.</summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="sessionId">The session id.</param>
        /// <param name="username">The username.</param>
        /// <param name="fullName">The full name.</param>
        /// <param name="userLocale">The user locale (provided to simplify mocking).</param>
        public SalesforceUrls(string serverUrl, string sessionId, string username, string fullName, string userLocale = "")
        {
            // Both values are checked before the Uri is built, so a missing server or session
            // fails with an argument error rather than a Uri parse error.
            Robustness.ValidateArgumentNotNullOrEmptyString("serverUrl", serverUrl);
            Robustness.ValidateArgumentNotNullOrEmptyString("sessionId", sessionId);

            this.serverUrl = new Uri(serverUrl);
            this.sessionId = sessionId;
            this.username = username;
            this.fullName = fullName;
            this.userLocale = userLocale;
        }

        /// <summary>Gets the session id.</summary>
        public string SessionId => this.sessionId;

        /// <summary>Gets the instance name.</summary>
        public string InstanceName => this.serverUrl.Scheme + "://" + this.serverUrl.Host;

        /// <summary>Gets the username.</summary>
        public string Username => this.username;

        /// <summary>Gets the full name.</summary>
        public string FullName => this.fullName;

        /// <summary>Gets the UserLocale If user did not specify a locale, return Salesforce's default userLocale.</summary>
        public string UserLocale => string.IsNullOrEmpty(this.userLocale) ? "en-US" : Internals.Common.Strings.ReplaceOrdinal(this.userLocale, "_", "-");

        /// <summary>Gets or sets the job id.</summary>
        public string JobId { get; set; }

        /// <summary>
        /// The host alone, with no scheme, because a cookie domain takes a bare host name.
        /// </summary>
        private string Domain => this.serverUrl.Host;

        /// <summary>Returns a LoginUrl used for Soap logging in.</summary>
        /// <returns>The login URL.</returns>
        public static string LoginUrl()
        {
            return Localization.FormatInvariant("https://login.salesforce.com/services/Soap/u/{0}", ApiVersion);
        }

        /// <summary>Returns a LoginSandboxUrl used for Soap logging in.</summary>
        /// <returns>The login URL.</returns>
        public static string LoginSandboxUrl()
        {
            return Localization.FormatInvariant("https://test.salesforce.com/services/Soap/u/{0}", ApiVersion);
        }

        /// <summary>Returns the Tables URL.</summary>
        /// <returns>The Tables URL.</returns>
        public string Tables()
        {
            return Localization.FormatInvariant("{0}/services/data/v{1}/sobjects/", this.InstanceName, ApiVersion);
        }

        /// <summary>Returns the Reports URL.</summary>
        /// <returns>The Reports URL.</returns>
        public string Reports()
        {
            // This URL carries the session id in its query string, not in a header or cookie.
            return Localization.FormatInvariant("{0}/servlet/servlet.ReportList?sessionId={1}", this.InstanceName, this.sessionId);
        }

        /// <summary>Returns the Table Query URL.</summary>
        /// <param name="query">The query to use in this REST call.</param>
        /// <returns>The Table Query URL.</returns>
        public string TableQuery(string query)
        {
            // The query is URL-encoded, so spaces become "+" and characters such as "=" and "&"
            // are escaped before going into the q parameter.
            return Localization.FormatInvariant("{0}/services/data/v{1}/query/?q={2}", this.InstanceName, ApiVersion, WebUtility.UrlEncode(query));
        }

        /// <summary>Returns the Custom Report Query URL.</summary>
        /// <param name="reportName">The name of the report to use in this REST call.</param>
        /// <returns>The Custom Report Query URL.</returns>
        public string CustomReportQuery(string reportName)
        {
            // The report name is inserted after a slash as it is, with no encoding, so it must
            // already be a valid path segment.
            return Localization.FormatInvariant("{0}/{1}?export=1&enc=UTF-8&xf=csv&isdtp=p1", this.InstanceName, reportName);
        }

        /// <summary>Returns the Standard Report Query URL.</summary>
        /// <param name="reportUrl">The Url of the report to use in this REST call.</param>
        /// <returns>The Custom Report Query URL.</returns>
        public string StandardReportQuery(string reportUrl)
        {
            // The report URL is appended right after the host with no slash, and "&export" follows
            // it, so it must start with "/" and already contain a "?" query.
            return Localization.FormatInvariant("{0}{1}&export=1&enc=UTF-8&xf=csv&isdtp=p1", this.InstanceName, reportUrl);
        }

        /// <summary>Returns the Schema URL.</summary>
        /// <param name="table">The table to use in this REST call.</param>
        /// <returns>The Schema URL.</returns>
        public string SchemaUrl(TableIdentifier table)
        {
            // Custom is tested before standard, so a table carrying both markers is treated as a
            // custom report.
            var isCustom = table.Attributes.ContainsKey("IsCustomReport");
            var isStandard = table.Attributes.ContainsKey("IsStandardReport");

            string tableId;
            // If the attribute is missing, tableId stays null and is formatted as an empty
            // segment, not rejected.
            table.Attributes.TryGetValue("SalesforceObjectName", out tableId);

            if (isCustom)
            {
                return this.CustomReportSchema(tableId);
            }
            else if (isStandard)
            {
                // The indexer throws if a standard report has no ReportURL attribute.
                var reportUrl = table.Attributes["ReportURL"];
                return this.StandardReportSchema(reportUrl);
            }

            // Anything not marked as a report is described as an sobject.
            return this.TableSchema(tableId);
        }

        /// <summary>Returns the nextRecordUrl.</summary>
        /// <param name="nextRecordUrl">The nextRecordUrl to use in this REST call.</param>
        /// <returns>The nextRecordUrl.</returns>
        public string NextRecordUrl(string nextRecordUrl)
        {
            // The next-records value is expected to be a server-relative path starting with "/",
            // and it is joined to the host unchanged.
            return Localization.FormatInvariant("{0}{1}", this.InstanceName, nextRecordUrl);
        }

        /// <summary>Handles the SalesForce cookie.</summary>
        /// <returns>The SalesForce cookie.</returns>
        public Cookie SalesforceCookie()
        {
            // The session id is sent as the "sid" cookie, scoped to the instance host.
            return new Cookie("sid", this.sessionId) { Domain = this.Domain };
        }

        /// <summary>Creates a job.</summary>
        /// <returns>The created job.</returns>
        public string CreateJob()
        {
            // This is the only bulk URL that does not need JobId. JobId must be set from the
            // created job before any of the URLs below are built.
            return Localization.FormatInvariant("{0}/services/async/{1}/job", this.InstanceName, ApiVersion);
        }

        /// <summary>Adds a batch.</summary>
        /// <returns>The added batch.</returns>
        public string AddBatch()
        {
            // This is the same URL as GetBatchIds; the HTTP method used by the caller tells adding
            // a batch apart from listing batches. A null JobId gives ".../job//batch".
            return Localization.FormatInvariant("{0}/services/async/{1}/job/{2}/batch", this.InstanceName, ApiVersion, this.JobId);
        }

        /// <summary>Retrieve the batch Ids.</summary>
        /// <returns>A string representing the Ids of the batches.</returns>
        public string GetBatchIds()
        {
            return Localization.FormatInvariant("{0}/services/async/{1}/job/{2}/batch", this.InstanceName, ApiVersion, this.JobId);
        }

        /// <summary>Checks the batch state.</summary>
        /// <param name="batchId">The batch Id.</param>
        /// <returns>The state of the batch.</returns>
        public string CheckBatchState(string batchId)
        {
            // batchId is inserted without encoding.
            return Localization.FormatInvariant("{0}/services/async/{1}/job/{2}/batch/{3}", this.InstanceName, ApiVersion, this.JobId, batchId);
        }

        /// <summary>Retrieves the result Id.</summary>
        /// <param name="batchId">The batch Id.</param>
        /// <returns>The result Id.</returns>
        public string RetrieveResultId(string batchId)
        {
            return Localization.FormatInvariant("{0}/services/async/{1}/job/{2}/batch/{3}/result", this.InstanceName, ApiVersion, this.JobId, batchId);
        }

        /// <summary>Retrieves the results.</summary>
        /// <param name="batchId">The batch Id.</param>
        /// <param name="resultId">The result Id.</param>
        /// <returns>The result.</returns>
        public string RetrieveResult(string batchId, string resultId)
        {
            // Both ids go into the path unencoded, after JobId and batchId.
            return Localization.FormatInvariant("{0}/services/async/{1}/job/{2}/batch/{3}/result/{4}", this.InstanceName, ApiVersion, this.JobId, batchId, resultId);
        }

        /// <summary>Closes the job.</summary>
        /// <returns>The closed job.</returns>
        public string CloseJob()
        {
            // This is the job resource itself; closing depends on what the caller sends to it.
            return Localization.FormatInvariant("{0}/services/async/{1}/job/{2}", this.InstanceName, ApiVersion, this.JobId);
        }

        /// <summary>Gets the table schema.</summary>
        /// <param name="tableName">The table Name.</param>
        /// <returns>The table Schema.</returns>
        public string TableSchema(string tableName)
        {
            // tableName is not encoded, so it must be a plain API object name.
            return Localization.FormatInvariant("{0}/services/data/v{1}/sobjects/{2}/describe", this.InstanceName, ApiVersion, tableName);
        }

        private string CustomReportSchema(string tableId)
        {
            return Localization.FormatInvariant("{0}/services/data/v{1}/analytics/reports/{2}/describe", this.InstanceName, ApiVersion, tableId);
        }

        private string StandardReportSchema(string reportUrl)
        {
            // This builds the same URL as StandardReportQuery, so a standard report's schema is
            // read from its CSV export.
            return Localization.FormatInvariant("{0}{1}&export=1&enc=UTF-8&xf=csv&isdtp=p1", this.InstanceName, reportUrl);
        }
    }
}
