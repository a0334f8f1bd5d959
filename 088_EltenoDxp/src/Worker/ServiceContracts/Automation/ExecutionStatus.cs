#region Usings

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Net;
using System.IO;
using System.Text;
using Elteno.Dxp.Internal;
using System.Globalization;

#endregion

namespace Elteno.Dxp.Web.Worker.Automation
{
    /// <summary>
    /// Represents the status of an automation service job.
    /// </summary>
	[EltenoInternal]
	[DataContract(Namespace = "http://schemas.worker.example/worker/Automation/ExecutionStatus/700")]
    public class ExecutionStatus
    {
        internal ExecutionStatus(string jobId, ExecutionStatusCode statusCode, string message)
        {
            JobId = jobId;
            StatusCode = statusCode;
            Message = message;
        }

        /// <summary>
        /// Private so that only Create and serialization build an instance without a job id.
        /// </summary>
        ExecutionStatus()
        {
            JobId = string.Empty;
            StatusCode = ExecutionStatusCode.NotSet;
            Message = string.Empty;
        }

        /// <summary>
        /// Gets the status code of the job.
        /// </summary>
        [DataMember]
        public ExecutionStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Gets the message of the result if any. 
        /// </summary>
		[DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets the ID of the Job.</summary>
        [DataMember]
        public string JobId { get; private set; }

        /// <summary>
        /// Gets if the job has finished. Finished means that the job completed in some way. (Even if it failed) 
        /// </summary>
        public bool Finished
        {
            // NotSet, Missing, Busy and Canceled all count as finished here, so polling loops stop
            // on them as well as on Finished and Failed.
            get { return StatusCode != ExecutionStatusCode.InProgress && StatusCode != ExecutionStatusCode.Queued; }
        }

        /// <inheritdoc /> 
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, '{2}'", JobId, StatusCode, Message);
        }

        /// <summary>
        /// Helper method to create an execution status from the response to a web request.
        /// </summary>
        internal static ExecutionStatus Create(WebResponse response)
        {
            using (response)
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null) throw new WebException("Response contained no data.");

                    // Keys missing from the reply keep the defaults set here, so an empty object
                    // yields NotSet with empty strings.
                    var result = new ExecutionStatus();
                    var serializer = new JavaScriptSerializer();
                    using (var sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        var json = sr.ReadToEnd();

                        // The cast assumes the reply is a JSON object; an array or bare value
                        // makes it throw InvalidCastException instead of a SerializationException.
                        var dict = (Dictionary<string, object>)serializer.DeserializeObject(json);
                        foreach (var keyValuePair in dict)
                        {
                            switch (keyValuePair.Key)
                            {
                                case "StatusCode":
                                    // Enum.Parse is case-sensitive and matches member names, so
                                    // "InProgress" parses but "inprogress" throws
                                    // ArgumentException; a null value also throws rather than
                                    // defaulting to NotSet.
                                    result.StatusCode = (ExecutionStatusCode)Enum.Parse(typeof(ExecutionStatusCode), (string)keyValuePair.Value);
                                    break;
                                case "Message":
                                    // A JSON null arrives as a null object, and the fallback keeps
                                    // Message non-null as the parameterless constructor does.
                                    result.Message = (string)keyValuePair.Value ?? string.Empty;
                                    break;
                                case "JobId":
                                    result.JobId = (string)keyValuePair.Value ?? string.Empty;
                                    break;
                                case "ExecutionFinishTime":
                                    //ignore this one it is part of the contract but in a JSON serialized R we should not need to remember it.
                                    break;
                                // Any key not listed fails the whole reply, so a new field added
                                // by the server must get a case here before it is sent.
                                default:
                                    throw new SerializationException(string.Format(CultureInfo.InvariantCulture,"Unknown Execution result property from server '{0}', value '{1}'.", keyValuePair.Key, keyValuePair.Value));
                            }
                        }
						return result;
                    }
                }
            }
        }
    }
}
