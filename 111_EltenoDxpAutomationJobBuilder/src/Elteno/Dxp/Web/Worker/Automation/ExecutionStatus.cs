/*
 * Holds the state of one Automation job run and builds it from a server's HTTP reply. Create reads
 * the whole response body as UTF-8 JSON and starts from the private default instance, which has an
 * empty job id and message and a NotSet code. It then overwrites each field the reply names, so
 * keys absent from the reply keep those defaults. Finished treats every code other than InProgress
 * and NotSet as terminal. ToString joins the three fields into one line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Web.Script.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Worker.Automation
{
    /// <summary>
    /// Contains information about the status of an Automation job execution.
    /// </summary>
    [EltenoInternal, DataContract(Namespace = "http://schemas.elteno.tibco.com/worker/Automation/ExecutionStatus/700")]
    public class ExecutionStatus
    {
        internal ExecutionStatus(string jobId, ExecutionStatusCode statusCode, string message)
        {
            JobId = jobId;
            StatusCode = statusCode;
            Message = message;
        }


        /// <summary>
        /// These defaults are what Create keeps for any property the JSON omits.
        /// </summary>
        private ExecutionStatus()
            : this(string.Empty, ExecutionStatusCode.NotSet, string.Empty)
        {
        }


        /// <summary>
        /// The status code of the job.
        /// </summary>
        [DataMember]
        public ExecutionStatusCode StatusCode { get; private set; }


        /// <summary>
        /// An explanation for the current status, this may be empty.
        /// </summary>
        [DataMember]
        public string Message { get; set; }


        /// <summary>
        /// The job Id the status belongs to.
        /// </summary>
        [DataMember]
        public string JobId { get; private set; }


        /// <summary>
        /// Returns true if the job is finished.
        /// </summary>
        public bool Finished
        {
            // A default-built instance reports false, as does one still InProgress.
            get { return (StatusCode != ExecutionStatusCode.InProgress) && (StatusCode != ExecutionStatusCode.NotSet); }
        }


        /// <inheritdoc/>
        public override string ToString()
        {
            // For example, JobId "42", StatusCode InProgress and an empty Message give 42,
            // InProgress, ''.
            return
                string.Format(CultureInfo.InvariantCulture, "{0}, {1}, '{2}'", JobId, StatusCode, Message);
        }


        internal static ExecutionStatus Create(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            {
                // A missing body is raised as a WebException, like a failed transfer.
                if (stream == null)
                    throw new WebException("Response contained no data.");

                ExecutionStatus result = new ExecutionStatus();
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string data = reader.ReadToEnd();
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var o = serializer.DeserializeObject(data);

                    // JavaScriptSerializer returns a Dictionary<string, object> for a JSON object,
                    // so a body whose top level is an array or a scalar fails this cast with
                    // InvalidCastException.
                    var properties = (System.Collections.Generic.Dictionary<string, object>)o;
                    foreach (var property in properties)
                    {
                        switch (property.Key)
                        {
                            case "StatusCode":
                                // The value must be a JSON string naming an ExecutionStatusCode
                                // member, matched case-sensitively; an unknown name makes
                                // Enum.Parse throw.
                                result.StatusCode = (ExecutionStatusCode)Enum.Parse(typeof(ExecutionStatusCode), (string)property.Value);
                                break;
                            case "Message":
                                // A JSON null becomes an empty string, keeping Message non-null as
                                // the constructor left it.
                                result.Message = (string)property.Value ?? string.Empty;
                                break;
                            case "JobId":
                                result.JobId = (string)property.Value ?? string.Empty;
                                break;
                            // This key is accepted but its value is discarded, so it does not
                            // reach the default case.
                            case "ExecutionFinishTime":
                                break;
                            default:
                                // Any other key aborts the whole parse, so a reply carrying an
                                // extra field throws here instead of being partly read.
                                throw new SerializationException(
                                        string.Format(CultureInfo.InvariantCulture, "Unknown Execution result property from server '{0}', value '{1}'.",
                                                      property.Key, property.Value));
                        }
                    }
                    return result;
                }
            }
        }
    }
}
