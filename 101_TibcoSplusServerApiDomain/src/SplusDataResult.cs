/*
 * Holds a job result read from XML: attributes carry ids, timings, flags and status, and elements
 * carry the error text, return value, text output and warnings. HasException and GetException turn
 * ErrorCode into an exception. The Get*Time methods turn epoch-millisecond attributes into local
 * DateTimes. Status and IntStatus share the status and intStatus fields, so the numeric status
 * attribute stored during deserialization becomes the SplusStatus enum the first time Status is
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain.Exceptions;
using Tibco.SplusServer.Api.Domain.Json;
using Tibco.SplusServer.Api.Domain.Representation;

namespace Tibco.SplusServer.Api.Domain
{
    public class SplusDataResult : ISplusResult
    {
        /// <summary>
        /// Casts the element at index of the returned list to T. A null ReturnValue or SplusValue
        /// throws NullReferenceException, and an element of another type throws
        /// InvalidCastException.
        /// </summary>
        public T ExtractReturnValue<T>(int index) where T : SplusObject
        {
            return (T) ReturnValue.SplusValue.Value[index];
        }

        public bool HasException()
        {
            // Compares the codes numerically, so any defined code other than SUCCESS (0) counts,
            // since all the others are 100 or above.
            return ErrorCode > ResponseCode.SUCCESS;
        }

        public Exception GetException()
        {
            // Does not test HasException, so SUCCESS, like GENERAL_ERROR and NOT_ENOUGH_RESOURCES,
            // reaches the default branch and gives a GenericException; check HasException before
            // calling.
            switch (ErrorCode)
            {
                case ResponseCode.ID_NOT_FOUND:
                    return new JobDoesNotExistException(Error);

                case ResponseCode.ID_NOT_SPECIFIED:
                case ResponseCode.ID_INVALID:
                case ResponseCode.WRONG_VERSION:
                    // Id and version problems with the request are all reported as
                    // ArgumentException with the server's text.
                    return new ArgumentException(Error);

                case ResponseCode.FORBIDDEN:
                    return new NotAuthenticatedException(Error);

                default:
                    // The server's text in Error is dropped here in favour of a fixed message.
                    return new GenericException("Internal server failure occurred");
            }
        }

        public DateTime GetCreatedTime()
        {
            // A zero or negative count returns default(DateTime), 0001-01-01, rather than the
            // epoch.
            DateTime result = new DateTime();
            if (CreatedMillis > 0)
            {
                result = CreateDateTimeFromJavaTimeMillis(CreatedMillis);
            }
            return result;
        }

        public DateTime GetScheduledTime()
        {
            DateTime result = new DateTime();
            if (ScheduledMillis > 0)
            {
                result = CreateDateTimeFromJavaTimeMillis(ScheduledMillis);
            }
            return result;
        }
        private static DateTime CreateDateTimeFromJavaTimeMillis(long javaTimeMillis)
        {
            // 1/1/1970, since Java uses UTC millis since 1/1/1970, used as a base for DateTime
            // DateTimes use 100-nanoseconds for ticks.
            DateTime javaEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // For example, 86400000 ms gives 1970-01-02 00:00 UTC.
            DateTime utc = javaEpoch.AddMilliseconds(javaTimeMillis);

            // Converts with the host's time zone, so the same millis show different clock times on
            // machines in different zones.
            DateTime local = utc.ToLocalTime();
            return local;
        }

        [XmlAttribute("created")]
        public string Created { get; set; }

        [XmlAttribute("createdMillis")]
        public long CreatedMillis { get; set; }

        [XmlAttribute("createdBy")]
        public string CreatedBy { get; set; }
        [XmlElement("SplusError")]
        public string Error { get; set; }

		public bool Finished
		{
			// Only Running, Waiting and SessionScheduled count as unfinished; every other status,
			// Failed and Interrupted included, reads as finished. Reading Status here can also
			// resolve a pending intStatus.
			get { return !SplusStatus.Running.Equals(Status) && !SplusStatus.Waiting.Equals(Status) && !SplusStatus.SessionScheduled.Equals(Status); }
		}

        [XmlAttribute("hasError")]
        public bool HasError
        {
            // Each Has* property ORs its stored flag with whether its element is present, and its
            // setter stores the flag only while that element is null. HasReturnValue,
            // HasTextOutput and HasWarnings follow the same rule, so a present element always
            // reads true.
            get { return hasError || Error != null; }
            set
            {
                if (Error == null)
                    hasError = value;
            }
        }

        [XmlAttribute("hasReturnValue")]
        public bool HasReturnValue
        {
            get { return hasReturnValue || ReturnValue != null; }
            set
            {
                if (ReturnValue == null)
                    hasReturnValue = value;
            }
        }

        [XmlAttribute("hasTextOutput")]
        public bool HasTextOutput
        {
            get { return hasTextOutput || TextOutput != null; }
            set
            {
                if (TextOutput == null)
                    hasTextOutput = value;
            }
        }

        [XmlAttribute("hasWarnings")]
        public bool HasWarnings
        {
            get { return hasWarnings || Warnings != null; }
            set
            {
                if (Warnings == null)
                    hasWarnings = value;
            }
        }

        /**
         * Must be public, since otherwise serializer doesn't find it.
         */
        [XmlAttribute("status")]
        public int IntStatus
        {
            // Reads Status first; once it is not Waiting, its number is copied into intStatus. A
            // fresh object that is still Waiting returns -9.
            get
            {
                if (!SplusStatus.Waiting.Equals(Status))
                {
                    intStatus = (int) Status;
                }
                return intStatus;
            }
            set
            {
                // Accepted only while Status reads Waiting. Trace: a new object receives status
                // "2"; Status is Waiting and intStatus is -9, so 2 is stored, and the next Status
                // read gives Done. If Status was already set to Running, the value is ignored.
                if (SplusStatus.Waiting.Equals(Status))
                {
                    intStatus = value;
                }
            }
        }

        [XmlAttribute("jobId")]
        public string JobId { get; set; }

        [XmlAttribute("serverTime")]
        public long ServerTime { get; set; }

        [XmlAttribute("prepTime")]
        public long PrepTime { get; set; }

        [XmlAttribute("engineTime")]
        public long EngineTime { get; set; }

        [XmlAttribute("queuedTime")]
        public long QueuedTime { get; set; }

        public string ResultsDir
        {
            get { return resultsDir; }
            // Stores the trimmed text; assigning null throws NullReferenceException. The Code
            // setter behaves the same way.
            set { resultsDir = value.Trim(); }
        }

        [XmlAttribute("scheduled")]
        public string Scheduled { get; set; }

        [XmlAttribute("scheduledMillis")]
        public long ScheduledMillis { get; set; }

        [XmlAttribute("errorCode")]
        public ResponseCode ErrorCode { get; set; }

        public SplusStatus Status
        {
            get
            {
                // A Waiting status is replaced by any stored number other than -9. The cast
                // accepts any int, even one with no named member.
                if (SplusStatus.Waiting.Equals(status) && intStatus != -9)
                {
                    status = (SplusStatus) intStatus;
                }
                return status;
            }
            set { status = value; }
        }

        [XmlElement("SplusReturnValue")]
        public SplusReturnValue ReturnValue { get; set; }

        [XmlElement("SplusTextOutput")]
        public string TextOutput { get; set; }

        public string Code
        {
            get { return code; }
            set
            {
                code = value.Trim();
            }
        }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("SplusWarnings")]
        public string Warnings { get; set; }

        public IList<string> WarningList
        {
            get
            {
                if (Warnings == null)
                {
                    return null;
                }
                // Warnings is JSON text decoded on every read; a result that is not a Hashtable
                // gives null.
                Hashtable decodeResult = JsonUtils.JsonDecode(Warnings) as Hashtable;
                if (decodeResult != null)
                {
                    Hashtable warnings = decodeResult;
                    // Unboxed as double, so a missing or non-double count throws.
                    double count = (double) warnings["count"];

                    // nothing to do, there are no warnings
                    if (count == 0)
                    {
                        return null;
                    }

                    if (count == 1)
                    {
                        // One warning is expected as a bare string and several as an ArrayList.
                        // For example, count 2 with warnings ["a","b"] returns a new list holding
                        // a and b.
                        return new List<string>(new[] {(string) warnings["warnings"]});
                    }
                    ArrayList warningArray = (ArrayList) warnings["warnings"];
                    List<string> outputList = new List<string>();
                    foreach (string warning in warningArray)
                    {
                        outputList.Add(warning);
                    }
                    return outputList;
                }
                return null;
            }
        }

        [XmlAttribute("serverInstance")]
        public string ServerInstance { get; set; }

        /// <summary>
        /// Ignored by XmlSerializer, so it is neither written nor read.
        /// </summary>
        [XmlIgnore]
        public ValueRepresentation ReturnValueRepresentation { get; set; }

        private string code;

        private bool hasError;
        private bool hasReturnValue;
        private bool hasTextOutput;
        private bool hasWarnings;
        /// <summary>
        /// -9 marks that no numeric status has been stored yet; Status ignores intStatus while it
        /// holds -9.
        /// </summary>
        private int intStatus = -9;
        private string resultsDir;

        /// <summary>
        /// Starts as Waiting (0), the enum default, which is what lets IntStatus accept the
        /// incoming attribute.
        /// </summary>
        private SplusStatus status;
    }

    /// <summary>
    /// Wraps the "S-PLUS" XML element whose value list ExtractReturnValue reads.
    /// </summary>
    public class SplusReturnValue
    {
        [XmlElement("S-PLUS")]
        public Splus SplusValue { get; set; }
    }
}
