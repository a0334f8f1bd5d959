/*
 * Describes when and how a server job should start and turns that choice into request parameters.
 * JobStartup declares the parameter names. ImmediateJobStartup covers starting now, either
 * asynchronously or synchronously with a timeout; ScheduledJobStartup starts later and is never
 * synchronous. Each GetRequestParameterMap builds a fresh dictionary, and SynchronousJobStartup
 * extends the base map rather than replacing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Tibco.SplusServer.Api.Domain.Job
{
    public abstract class JobStartup
    {
        public const String PARAMETER_ASYNC = "async";
        public const String PARAMETER_START_TIME = "at";
        public const String PARAMETER_TIMEOUT_MILLIS = "TimeoutMillis";
        public const String PARAMETER_SESSION_ID = "sessionId";
        public abstract bool IsSynchronous();
        public abstract Dictionary<String, String> GetRequestParameterMap();

    }

    public abstract class  ImmediateJobStartup : JobStartup
    {
        /// <summary>
        /// Shared instances handed out by GetInstance; the synchronous one uses a timeout of 0.
        /// </summary>
        public static readonly ImmediateJobStartup ASYNCHRONOUS = new AsynchronousJobStartup();
        public static readonly ImmediateJobStartup SYNCHRONOUS = new SynchronousJobStartup(0);

        private readonly bool _isAsync;

        protected ImmediateJobStartup(bool isAsync)
        {
            _isAsync = isAsync;
        }

        public bool IsAsync
        {
            get
            {
                return _isAsync;
            }
        }

        /// <summary>
        /// Returns one of the two shared instances, never a new object.
        /// </summary>
        public static ImmediateJobStartup GetInstance(bool isAsync)
        {
            if (!isAsync)
            {
                return SYNCHRONOUS;
            }

            return ASYNCHRONOUS;
        }

        public override bool  IsSynchronous()
        {
            return !IsAsync;
        }
        public override Dictionary<string ,string > GetRequestParameterMap()
        {
            var ret = new Dictionary<String, String>();
            // bool.ToString gives "True" or "False", so the map holds, for example, async=False.
            ret[PARAMETER_ASYNC] = IsAsync.ToString();
            return ret;
        }
    }
   
   
    public class AsynchronousJobStartup : ImmediateJobStartup
    {
        public AsynchronousJobStartup()
            : base(true)
        {
        }

    }

    public class ScheduledJobStartup : JobStartup 
    {
        private readonly DateTime _scheduledAt;

        public ScheduledJobStartup(DateTime scheduledAt)
        {
            _scheduledAt = scheduledAt;
        }

        public DateTime ScheduledAt
        {
            get
            {
                return _scheduledAt;
            }
        }
        public override bool IsSynchronous()
        {
            return false;
        }
        public override Dictionary<string ,string> GetRequestParameterMap()
        {
            Dictionary<String, String> ret = new Dictionary<String, String>();
            // The start time is sent as milliseconds since the Unix epoch in UTC, e.g. a time
            // exactly one day after the epoch gives "86400000".
            ret[PARAMETER_START_TIME] = TimeInMilliSeconds(ScheduledAt).ToString(CultureInfo.InvariantCulture);
            return ret;
        }

        private static long TimeInMilliSeconds(DateTime time)
        {
            // Values not already of UTC kind are treated as local time and shifted to UTC before
            // the difference is taken.
            DateTime universalTime = TimeZone.CurrentTimeZone.ToUniversalTime(time);
            return (long)(universalTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
    
    public class SynchronousJobStartup : ImmediateJobStartup
    {
        private readonly long _timeoutMillis;

        public SynchronousJobStartup(long timeoutMillis)
            : base(false)
        {
            _timeoutMillis = timeoutMillis;
        }

        public long TimeoutMillis
        {
            get
            {
                return _timeoutMillis;
            }
        }

        /// <summary>
        /// Equivalent to a timeout of 0, the value the shared SYNCHRONOUS instance uses.
        /// </summary>
        public SynchronousJobStartup() : this(0)
        {
        }

        public override Dictionary<string ,string> GetRequestParameterMap()
        {
            Dictionary<String, String> ret = base.GetRequestParameterMap();
            // Adds the timeout to the async flag, so SYNCHRONOUS yields async=False and
            // TimeoutMillis=0.
            ret[PARAMETER_TIMEOUT_MILLIS] = TimeoutMillis.ToString(CultureInfo.InvariantCulture);
            return ret;
        }
    }
}
