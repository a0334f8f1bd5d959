/*
 * Holds a job's status, error messages and id, and converts them to and from a JsonBundle. A
 * missing status is a null JobStatus in memory and an empty string in the bundle.
 */
namespace Elteno.Dxp.Data.Access
{
    using System;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Json;

    internal sealed class JobStatusResult
    {
        public JobStatusResult()
        {
            this.Status = null;
        }

        public JobStatusResult(JsonBundle bundle)
        {
            // An empty bundle is rejected outright. A bundle with keys but no Status still loads,
            // with a null status.
            if (bundle.IsEmpty)
            {
                throw new ArgumentException("Empty bundle");
            }

            var statusString = bundle.GetString("Status");
            if (string.IsNullOrEmpty(statusString))
            {
                this.Status = null;
            }
            else
            {
                // Enum.Parse matches the stored name case-sensitively and throws ArgumentException
                // for a name that is not a JobStatus member.
                this.Status = (JobStatus)Enum.Parse(typeof(JobStatus), bundle.GetString("Status"));
            }

            this.ErrorDetailedMessage = bundle.GetString("ErrorDetailedMessage");
            this.ErrorMessage = bundle.GetString("ErrorMessage");
            this.JobId = bundle.GetInt("JobId");
        }

        public JobStatus? Status { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorDetailedMessage { get; set; }

        public int JobId { get; set; }

        public JsonBundle ToBundle()
        {
            return new JsonBundle
            {
                ["ErrorMessage"] = this.ErrorMessage,
                ["ErrorDetailedMessage"] = this.ErrorDetailedMessage,
                ["Status"] = this.Status.HasValue ? this.Status.ToString() : string.Empty,
                ["JobId"] = this.JobId
            };
        }
    }
}
